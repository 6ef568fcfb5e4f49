/*
 * Wraps an IList<T> so that every change made through this wrapper can raise CollectionChanged,
 * which lets a bound view refresh. Each mutating member forwards to the inner list first and then,
 * if ChangedEventEnabled is true, calls OnCollectionChanged, which always sends a Reset with no
 * item details. Reads and CopyTo forward without any event. The Sort overloads run List<T>.Sort
 * through SortInnerList, which works in place or on a copy that is written back, and then notify
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace PelroVik.Mango.Collections
{
    public class ObservableList<T> : IList<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// Every member reads and writes through this list, which may be a list the caller still
        /// holds.
        /// </summary>
        private IList<T> _list;
        /// <summary>
        /// Checked after each change; while false, changes are made silently and no event is queued
        /// for later.
        /// </summary>
        private bool _changedEventEnabled = true;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Public so a caller can notify by hand, for example after a batch made with
        /// ChangedEventEnabled off; handlers get only Reset and must re-read the whole list.
        /// </summary>
        public void OnCollectionChanged()
        {
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IList<T> InnerList
        {
            get { return _list; }
        }

        #region IList<T> Members

        public ObservableList()
        {
            ChangedEventEnabled = true;
            _list = new List<T>();
        }

        /// <summary>
        /// Keeps the given list rather than copying it, so changes made through that list directly
        /// raise no event.
        /// </summary>
        public ObservableList(IList<T> list)
        {
            _list = list;
        }

        /// <summary>
        /// Copies the items, so later changes to the source collection are not seen here.
        /// </summary>
        public ObservableList(IEnumerable<T> collection)
        {
            ChangedEventEnabled = true;
            _list = new List<T>(collection);
        }

        public int IndexOf(T item)
        {
            return _list.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            // If the inner list throws, for example on an index past Count, the exception leaves
            // before the event, so no event is raised.
            _list.Insert(index, item);

            if (_changedEventEnabled)
                OnCollectionChanged();
        }

        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);

            if (_changedEventEnabled)
                OnCollectionChanged();
        }

        public T this[int index]
        {
            get { return _list[index]; }
            set
            {
                // Raises the event even when the new value equals the old one.
                _list[index] = value;

                if (_changedEventEnabled)
                    OnCollectionChanged();
            }
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            _list.Add(item);

            if (_changedEventEnabled)
                OnCollectionChanged();
        }

        public void Clear()
        {
            _list.Clear();

            if (_changedEventEnabled)
                OnCollectionChanged();
        }

        public bool Contains(T item)
        {
            return _list.Contains(item);
        }

        /// <summary>
        /// Copying out does not change this list, so it raises no event.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            get { return _list.IsReadOnly; }
        }

        public bool Remove(T item)
        {
            bool retVal = _list.Remove(item);

            // No event when the item was not found, since nothing changed.
            if (retVal && _changedEventEnabled)
                OnCollectionChanged();

            return retVal;
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        public bool ChangedEventEnabled
        {
            get { return _changedEventEnabled; }
            set { _changedEventEnabled = value; }
        }

        public void Sort()
        {
            SortInnerList(list => list.Sort());

            if (_changedEventEnabled)
                OnCollectionChanged();
        }

        public void Sort(IComparer<T> comparer)
        {
            SortInnerList(list => list.Sort(comparer));

            if (_changedEventEnabled)
                OnCollectionChanged();
        }

        public void Sort(Comparison<T> comparison)
        {
            SortInnerList(list => list.Sort(comparison));

            if (_changedEventEnabled)
                OnCollectionChanged();
        }

        /// <summary>
        /// The range is checked by List&lt;T&gt;.Sort; even a partial sort is reported as one Reset
        /// of the whole list.
        /// </summary>
        public void Sort(int index, int count, IComparer<T> comparer)
        {
            SortInnerList(list => list.Sort(index, count, comparer));

            if (_changedEventEnabled)
                OnCollectionChanged();
        }

        /// <summary>
        /// Sorts a List&lt;T&gt; in place; any other inner list, such as an array, is sorted as a
        /// copy that is then written back item by item.
        /// </summary>
        private void SortInnerList(Action<List<T>> sort)
        {
            // For an inner T[] of 3 items, a new List<T> copy is sorted and its 3 items are
            // written back at indexes 0 to 2.
            List<T> list = _list as List<T> ?? new List<T>(_list);

            sort(list);

            if (!(_list is List<T>))
            {
                for (int i = 0; i < list.Count; i++)
                    _list[i] = list[i];
            }
        }
    }
}

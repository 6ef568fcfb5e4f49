// Stand-in for the phone SDK: the System.Windows.Controls (Silverlight) types that the project uses.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Imitates the Silverlight controls with plain properties and events instead of dependency
    /// properties. Content and item collections set each element's Parent, and ItemsControl
    /// rebuilds its whole list of containers on every change.
    /// </summary>
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// This always returns true and raises GotFocus at once, even for a disabled control. In
        /// Silverlight, Focus returns false when the control cannot take focus.
        /// </summary>
        public bool Focus()
        {
            RaiseGotFocus();
            return true;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                FrameworkElement element = value as FrameworkElement;
                if (element != null)
                    element.Parent = this;
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                UIElement element = Content as UIElement;
                return element != null ? new UIElement[] { element } : new UIElement[0];
            }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal override void PerformTap()
        {
            if (IsEnabled && Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class CheckBox : ContentControl
    {
        private bool? _isChecked = false;

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                // A null IsChecked raises Unchecked here. Silverlight's CheckBox raises its
                // separate Indeterminate event for null.
                RoutedEventHandler handler = value == true ? Checked : Unchecked;
                if (handler != null)
                    handler(this, new RoutedEventArgs());
            }
        }

        internal override void PerformTap()
        {
            if (IsEnabled)
                IsChecked = IsChecked != true;
        }
    }

    public class TextBox : Control
    {
        public TextBox()
        {
            Text = string.Empty;
        }

        public string Text { get; set; }

        /// <summary>
        /// This is an empty body, so nothing is selected. In Silverlight, SelectAll selects the
        /// whole text of the box.
        /// </summary>
        public void SelectAll()
        {
        }
    }

    public class TextBlock : FrameworkElement
    {
        /// <summary>
        /// FontSize and Foreground stay at 0 and null here. Silverlight gives a TextBlock a nonzero
        /// default size and a default brush.
        /// </summary>
        public TextBlock()
        {
            Text = string.Empty;
            FontStyle = FontStyles.Normal;
        }

        public string Text { get; set; }
        public double FontSize { get; set; }
        public FontStyle FontStyle { get; set; }
        public TextDecorationCollection TextDecorations { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public Brush Foreground { get; set; }
    }

    /// <summary>
    /// A panel's children; adding one makes the panel its parent.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement _owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            FrameworkElement element = item as FrameworkElement;
            if (element != null)
                element.Parent = _owner;
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        private readonly UIElementCollection _children;

        public Panel()
        {
            _children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _children; }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    /// <summary>
    /// The items of an ItemsControl: its own, or those of its ItemsSource.
    /// </summary>
    public class ItemCollection : Collection<object>
    {
        private readonly ItemsControl _owner;
        internal bool Refreshing;

        internal ItemCollection(ItemsControl owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, object item)
        {
            base.InsertItem(index, item);
            FrameworkElement element = item as FrameworkElement;
            if (element != null)
                element.Parent = _owner;
            if (!Refreshing)
                _owner.ItemsChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            if (!Refreshing)
                _owner.ItemsChanged();
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private readonly ItemCollection _items;
        private IEnumerable _itemsSource;

        /// <summary>
        /// What is shown for each item: the element its template made, or the item itself.
        /// </summary>
        internal readonly List<object> Containers = new List<object>();

        public ItemsControl()
        {
            _items = new ItemCollection(this);
        }

        public ItemCollection Items
        {
            get { return _items; }
        }

        public DataTemplate ItemTemplate { get; set; }
        public string DisplayMemberPath { get; set; }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                INotifyCollectionChanged old = _itemsSource as INotifyCollectionChanged;
                if (old != null)
                    old.CollectionChanged -= ItemsSource_CollectionChanged;
                _itemsSource = value;
                INotifyCollectionChanged observable = value as INotifyCollectionChanged;
                if (observable != null)
                    observable.CollectionChanged += ItemsSource_CollectionChanged;
                RefreshFromSource();
            }
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshFromSource();
        }

        private void RefreshFromSource()
        {
            // Setting ItemsSource quietly discards any items added to Items before. In
            // Silverlight, setting ItemsSource while Items is not empty throws
            // InvalidOperationException, and so does changing Items while ItemsSource is in use.
            _items.Refreshing = true;
            _items.Clear();
            if (_itemsSource != null)
            {
                foreach (object item in _itemsSource)
                    _items.Add(item);
            }
            _items.Refreshing = false;
            ItemsChanged();
        }

        internal void ItemsChanged()
        {
            Containers.Clear();
            foreach (object item in _items)
            {
                if (item is UIElement || ItemTemplate == null)
                {
                    Containers.Add(item);
                    continue;
                }
                FrameworkElement container = (FrameworkElement)ItemTemplate.LoadContent();
                container.Parent = this;
                container.DataContext = item;
                Containers.Add(container);
            }
            OnItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// The text a person sees for the item at this index.
        /// </summary>
        internal string ItemText(int index)
        {
            FrameworkElement container = Containers[index] as FrameworkElement;
            if (container != null && container != _items[index])
                return VisibleText(container);
            object item = _items[index];
            if (!string.IsNullOrEmpty(DisplayMemberPath) && item != null)
                return Convert.ToString(item.GetType().GetProperty(DisplayMemberPath).GetValue(item, null));
            return Convert.ToString(item);
        }

        private static string VisibleText(UIElement element)
        {
            if (element.Visibility != Visibility.Visible)
                return string.Empty;
            TextBlock textBlock = element as TextBlock;
            if (textBlock != null)
                return textBlock.Text;
            string text = string.Empty;
            foreach (UIElement child in element.VisualChildren)
            {
                string childText = VisibleText(child);
                text += (text.Length > 0 && childText.Length > 0 && !text.EndsWith(" ") ? " - " : string.Empty) + childText;
            }
            return text;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Selector : ItemsControl
    {
        private int _selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { Select(value, true); }
        }

        public object SelectedItem
        {
            get { return _selectedIndex >= 0 && _selectedIndex < Items.Count ? Items[_selectedIndex] : null; }
            set { Select(Items.IndexOf(value), true); }
        }

        internal void Select(int index, bool raise)
        {
            if (index >= Items.Count)
                throw new ArgumentOutOfRangeException("index");
            if (index == _selectedIndex)
                return;
            object removed = SelectedItem;
            _selectedIndex = index;
            object added = SelectedItem;
            if (raise && SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionChangedEventArgs(
                    removed != null ? new object[] { removed } : new object[0],
                    added != null ? new object[] { added } : new object[0]));
            }
        }

        /// <summary>
        /// A selected item that is still there stays selected; one that is gone is unselected.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_selectedIndex < 0)
                return;
            object selected = _selectedIndex < Items.Count ? Items[_selectedIndex] : null;
            int index = selected != null ? Items.IndexOf(selected) : -1;
            if (index < 0)
            {
                _selectedIndex = Math.Min(_selectedIndex, Items.Count);
                Select(-1, true);
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class ListBox : System.Windows.Controls.Primitives.Selector
    {
    }
}

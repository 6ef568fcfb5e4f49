// Stand-in for the phone toolkit: the controls and gestures that the project uses.
using System;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    /// <summary>
    /// This adds nothing to Panel, so children are not wrapped into rows as the toolkit's WrapPanel
    /// wraps them.
    /// </summary>
    public class WrapPanel : Panel
    {
    }

    public class PerformanceProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    /// <summary>
    /// A picker of one item; it picks the first item as soon as it has items.
    /// </summary>
    public class ListPicker : Selector
    {
        public object Header { get; set; }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0)
                SelectedIndex = 0;
        }
    }

    public class MenuItem : ItemsControl
    {
        public object Header { get; set; }
        public object CommandParameter { get; set; }

        public event RoutedEventHandler Click;

        /// <summary>
        /// Only Click is raised here, whereas the toolkit's MenuItem also closes its context menu
        /// and runs its Command.
        /// </summary>
        internal override void PerformTap()
        {
            if (IsEnabled && Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class ContextMenu : ItemsControl
    {
    }

    public static class ContextMenuService
    {
        private static readonly ConditionalWeakTable<DependencyObject, ContextMenu> _menus = new ConditionalWeakTable<DependencyObject, ContextMenu>();

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            ContextMenu menu;
            return _menus.TryGetValue(element, out menu) ? menu : null;
        }

        /// <summary>
        /// The menu takes the element's data context.
        /// </summary>
        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            _menus.AddOrUpdate(element, value);
            value.Parent = element;
        }
    }

    public class GestureEventArgs : EventArgs
    {
        private readonly Point _position;

        internal GestureEventArgs(object originalSource, Point position)
        {
            OriginalSource = originalSource;
            _position = position;
        }

        public object OriginalSource { get; private set; }

        /// <summary>
        /// Where the finger was, relative to the content of the element listening.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            // relativeTo is ignored and the same point comes back for every element, whereas the
            // toolkit converts the point to that element's coordinates.
            return _position;
        }
    }

    public class GestureListener
    {
        public event EventHandler<GestureEventArgs> DoubleTap;

        internal void RaiseDoubleTap(GestureEventArgs e)
        {
            if (DoubleTap != null)
                DoubleTap(this, e);
        }
    }

    public static class GestureService
    {
        private static readonly ConditionalWeakTable<DependencyObject, GestureListener> _listeners = new ConditionalWeakTable<DependencyObject, GestureListener>();

        public static GestureListener GetGestureListener(DependencyObject element)
        {
            return _listeners.GetValue(element, key => new GestureListener());
        }

        public static void SetGestureListener(DependencyObject element, GestureListener value)
        {
            _listeners.AddOrUpdate(element, value);
        }
    }
}

/*
 * Turns any WPF element into a drag source or drop target through attached properties, and routes
 * the drag to the element's own handler or to a shared default handler. Left button down records a
 * pending drag in static state. A later mouse move past the system drag distance asks the handler
 * to fill in the payload and effects, then starts a native drag that carries the payload under a
 * private data format. While the mouse is over a target, each drag-over builds a fresh DropInfo
 * from the event and the pending drag. The target handler sets the allowed effects, and an
 * insertion adorner is kept in step with them. A drop removes the adorner and lets the handler
 * act.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.DragDropFramework
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Attached properties that make a control a drag source or a drop target. A control's handler
    /// (a view model implementing IDragSource or IDropTarget) decides what is dragged and what a
    /// drop does; without one the default handlers move items between bound collections.
    /// </summary>
    public static class DragDrop
    {
        /// <summary>
        /// Both sides use this one name: the source stores the payload under it, and every DropInfo
        /// is given it to read the payload back. Changing it on one side only would stop the two
        /// sides from matching.
        /// </summary>
        private const string DataFormatName = "Dorleren.Cartography.MapUpdate.Client.renu.DragDropFramework";

        /// <summary>
        /// One instance of each default handler serves every element that has no DragHandler or
        /// DropHandler of its own.
        /// </summary>
        private static readonly IDragSource s_defaultDragHandler = new DefaultDragHandler();
        private static readonly IDropTarget s_defaultDropHandler = new DefaultDropHandler();

        /// <summary>
        /// The pending drag. It is set on a single left click over a UIElement and cleared on
        /// button up, after a drag attempt, or on a click that starts nothing. Being static, only
        /// one drag is pending at a time, and drop targets read it as the source side of the drag;
        /// it can be null when a drag-over arrives with no pending drag.
        /// </summary>
        private static DragInfo s_dragInfo;
        /// <summary>
        /// At most one adorner is shown at a time; it belongs to the element currently under the
        /// drag.
        /// </summary>
        private static DropTargetAdorner s_dropTargetAdorner;

        #region Attached properties

        /// <summary>
        /// Setting this to true wires the mouse handlers that can start a drag, and setting it to
        /// false unwires them.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
                new UIPropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
                new UIPropertyMetadata(false, IsDropTargetChanged));

        /// <summary>
        /// When left unset, the getter returns null and the shared default drag handler is used.
        /// </summary>
        public static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target)
        {
            return (bool)target.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static bool GetIsDropTarget(UIElement target)
        {
            return (bool)target.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        public static IDragSource GetDragHandler(UIElement target)
        {
            return (IDragSource)target.GetValue(DragHandlerProperty);
        }

        public static void SetDragHandler(UIElement target, IDragSource value)
        {
            target.SetValue(DragHandlerProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement target)
        {
            return (IDropTarget)target.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        #endregion

        #region Property change handlers

        /// <summary>
        /// WPF calls this only when the effective value really changes, so setting true twice does
        /// not subscribe twice. The cast throws if the property is attached to a DependencyObject
        /// that is not a UIElement.
        /// </summary>
        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;

            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
            else
            {
                element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
                element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            }
        }

        /// <summary>
        /// AllowDrop must be true or WPF raises no drag events on the element. Turning the property
        /// off also resets any AllowDrop set elsewhere to false.
        /// </summary>
        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;

            if ((bool)e.NewValue)
            {
                element.AllowDrop = true;
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDragLeave += DropTarget_PreviewDragLeave;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
            else
            {
                element.AllowDrop = false;
                element.PreviewDragOver -= DropTarget_PreviewDragOver;
                element.PreviewDragLeave -= DropTarget_PreviewDragLeave;
                element.PreviewDrop -= DropTarget_PreviewDrop;
            }
        }

        #endregion

        #region Drag source events

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on a scroll bar or any other non-item part starts no drag.
            if (e.ClickCount != 1 || !(e.OriginalSource is UIElement))
            {
                s_dragInfo = null;
                return;
            }

            s_dragInfo = new DragInfo(sender, e);
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button before the threshold is crossed cancels the drag, so a plain
            // click never drags.
            s_dragInfo = null;
        }

        /// <summary>
        /// The drag starts once the mouse has moved further than the system's drag distance with
        /// the button held.
        /// </summary>
        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The field is read once, so the same DragInfo is checked, handed to the handler and
            // used for DoDragDrop, even though the field is cleared at the end.
            var dragInfo = s_dragInfo;
            if (dragInfo == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Point position = e.GetPosition(null);
            // Both distances must stay under the system minimum for the drag to be held back. If
            // both minimums are 4 and the press was at (100,100), a move to (102,103) returns
            // here, while a move to (105,100) gives an X distance of 5 and starts the drag.
            if (Math.Abs(position.X - dragInfo.DragStartPosition.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(position.Y - dragInfo.DragStartPosition.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            var handler = GetDragHandler((UIElement)sender) ?? s_defaultDragHandler;
            // The handler decides what to drag by setting Effects and Data on dragInfo; the checks
            // below read what it set.
            handler.StartDrag(dragInfo);

            // The handler refuses a drag by leaving Effects at None or Data null; without a
            // VisualSource there is no element to start the drag from.
            if (dragInfo.Effects != DragDropEffects.None && dragInfo.Data != null && dragInfo.VisualSource != null)
            {
                var data = new DataObject(DataFormatName, dragInfo.Data);
                // DoDragDrop blocks until the drop or cancel ends. Target events therefore run
                // while s_dragInfo still holds this drag.
                System.Windows.DragDrop.DoDragDrop(dragInfo.VisualSource, data, dragInfo.Effects);
            }

            // Cleared whether or not a drag ran, so moving on with the button still held starts no
            // second drag until the next press.
            s_dragInfo = null;
        }

        #endregion

        #region Drop target events

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Drag-over repeats as the mouse moves, and each time a new DropInfo is built so the
            // handler sees the current position.
            var dropInfo = new DropInfo(sender, e, s_dragInfo, DataFormatName);
            var handler = GetDropHandler((UIElement)sender) ?? s_defaultDropHandler;
            handler.DragOver(dropInfo);

            // The handler's choice becomes the cursor feedback. Marking the preview event handled
            // keeps the paired bubbling DragOver from reaching ordinary handlers that could change
            // Effects again.
            e.Effects = dropInfo.Effects;
            e.Handled = true;

            UpdateDropTargetAdorner(dropInfo);
        }

        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // Only the adorner is removed; the next drag-over on a target draws it again.
            RemoveDropTargetAdorner();
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            var dropInfo = new DropInfo(sender, e, s_dragInfo, DataFormatName);
            var handler = GetDropHandler((UIElement)sender) ?? s_defaultDropHandler;

            // The adorner goes before the handler runs, so it is gone even if Drop throws.
            RemoveDropTargetAdorner();
            handler.Drop(dropInfo);
            e.Handled = true;
        }

        #endregion

        #region Adorner

        /// <summary>
        /// The insertion line is drawn only where the handler allows a drop.
        /// </summary>
        private static void UpdateDropTargetAdorner(DropInfo dropInfo)
        {
            // When the handler allows nothing, or there is no element to draw on, any insertion
            // line is hidden.
            if (dropInfo.Effects == DragDropEffects.None || dropInfo.VisualTarget == null)
            {
                RemoveDropTargetAdorner();
                return;
            }

            // A new adorner is made only when the target element changes. Over the same element
            // the existing one is reused and only redrawn with the new DropInfo.
            if (s_dropTargetAdorner == null || s_dropTargetAdorner.AdornedElement != dropInfo.VisualTarget)
            {
                RemoveDropTargetAdorner();
                s_dropTargetAdorner = DropTargetAdorner.Create(typeof(DropTargetAdorner), dropInfo.VisualTarget);
            }

            s_dropTargetAdorner.DropInfo = dropInfo;
            s_dropTargetAdorner.InvalidateVisual();
        }

        private static void RemoveDropTargetAdorner()
        {
            if (s_dropTargetAdorner != null)
            {
                // Detaches the adorner from its element before the reference is dropped, so no
                // stale line stays on screen.
                s_dropTargetAdorner.Detatch();
                s_dropTargetAdorner = null;
            }
        }

        #endregion
    }
}

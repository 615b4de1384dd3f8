namespace Dorleren.Cartography.MapUpdate.Client.renu.DragDropFramework
{
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;

    using Utilities;

    /// <summary>
    /// Contains information about a drop, or a possible drop while dragging over a target: what is
    /// dragged, where it would go in the target collection, and the effect the handler allows.
    /// </summary>
    public class DropInfo
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The drop target under the mouse</param>
        /// <param name="e">Event arguments of the drag event</param>
        /// <param name="dragInfo">The drag started in this program, or null for one from outside</param>
        /// <param name="dataFormat">The format the dragged data is stored under</param>
        public DropInfo(object sender, DragEventArgs e, DragInfo dragInfo, string dataFormat)
        {
            this.DragInfo = dragInfo;
            this.Data = (dragInfo != null && dragInfo.Data != null) ? dragInfo.Data : e.Data.GetData(dataFormat);
            this.Effects = DragDropEffects.None;
            this.VisualTarget = sender as UIElement;
            this.DropPosition = this.VisualTarget != null ? e.GetPosition(this.VisualTarget) : new Point();

            var itemsControl = sender as ItemsControl;
            if (itemsControl != null)
            {
                UIElement item = itemsControl.GetItemContainerAt(this.DropPosition);

                if (item != null)
                {
                    // The item may belong to an ItemsControl nested in the target, so the
                    // collection and index are read from the item's own owner.
                    var itemParent = ItemsControl.ItemsControlFromItemContainer(item);
                    this.VisualTargetItem = item;
                    this.VisualTargetOrientation = itemParent.GetItemsPanelOrientation();
                    this.TargetCollection = (IEnumerable)(itemParent.ItemsSource ?? itemParent.Items);
                    this.InsertIndex = itemParent.ItemContainerGenerator.IndexFromContainer(item);

                    // Dropping on the second half of an item inserts after it.
                    Point itemPosition = e.GetPosition(item);
                    if (this.VisualTargetOrientation == Orientation.Vertical
                            ? itemPosition.Y > item.RenderSize.Height / 2
                            : itemPosition.X > item.RenderSize.Width / 2)
                    {
                        this.InsertIndex++;
                    }
                }
                else
                {
                    // Below or beside all items: the drop goes at the end.
                    this.VisualTargetOrientation = itemsControl.GetItemsPanelOrientation();
                    this.TargetCollection = (IEnumerable)(itemsControl.ItemsSource ?? itemsControl.Items);
                    this.InsertIndex = itemsControl.Items.Count;
                }
            }
        }

        /// <summary>
        /// Gets the dragged data
        /// </summary>
        public object Data { get; private set; }

        /// <summary>
        /// Gets the drag information, null for a drag from outside the program
        /// </summary>
        public DragInfo DragInfo { get; private set; }

        /// <summary>
        /// Gets the mouse position relative to the target
        /// </summary>
        public Point DropPosition { get; private set; }

        /// <summary>
        /// Gets or sets the effect the drop handler allows
        /// </summary>
        public DragDropEffects Effects { get; set; }

        /// <summary>
        /// Gets the index in TargetCollection at which the data goes
        /// </summary>
        public int InsertIndex { get; private set; }

        /// <summary>
        /// Gets the collection the data goes into
        /// </summary>
        public IEnumerable TargetCollection { get; private set; }

        /// <summary>
        /// Gets the target control
        /// </summary>
        public UIElement VisualTarget { get; private set; }

        /// <summary>
        /// Gets the item container under the mouse, or null
        /// </summary>
        public UIElement VisualTargetItem { get; private set; }

        /// <summary>
        /// Gets the orientation of the target's items panel
        /// </summary>
        public Orientation VisualTargetOrientation { get; private set; }
    }
}

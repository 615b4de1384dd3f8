namespace Dorleren.Cartography.MapUpdate.Client.renu.DragDropFramework
{
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Utilities;

    /// <summary>
    /// Contains information about the drag operation.
    /// </summary>
    public class DragInfo
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Sender instance</param>
        /// <param name="e">Event arguments</param>
        public DragInfo(object sender, MouseButtonEventArgs e)
        {
            this.DragStartPosition = e.GetPosition(null);
            this.Effects = DragDropEffects.None;
            this.MouseButton = e.ChangedButton;
            // VisualSource is null when the sender is not a UIElement. All item fields stay null
            // when the sender is not an ItemsControl.
            this.VisualSource = sender as UIElement;

            if (sender is ItemsControl)
            {
                ItemsControl itemsControl = (ItemsControl)sender;
                // OriginalSource must be a UIElement here, because the cast throws for anything
                // else.
                UIElement container = ItemsControlExtensions.GetItemContainer(itemsControl, (UIElement)e.OriginalSource);

                if (container != null)
                {
                    // The owning control may be nested inside the sender, so the collection and
                    // item are read from it and not from the sender.
                    var parent = ItemsControl.ItemsControlFromItemContainer(container);
                    // A bound ItemsSource takes precedence. Items is used only when nothing is
                    // bound.
                    this.SourceCollection = (IEnumerable)(parent.ItemsSource ?? parent.Items);
                    this.SourceItem = parent.ItemContainerGenerator.ItemFromContainer(container);
                    this.SourceItems = itemsControl.GetSelectedItems();

                    // With zero or one selected item, the clicked item is dragged, even when the
                    // selection holds a different item.
                    if (this.SourceItems.Count <= 1)
                    {
                        this.SourceItems = new ArrayList() { this.SourceItem };
                    }

                    this.VisualSourceItem = container;
                }
                else
                {
                    // When the click is outside any item container, SourceItem, SourceItems and
                    // VisualSourceItem stay null, so DefaultDragHandler sets no data.
                    this.SourceCollection = (IEnumerable)(itemsControl.ItemsSource ?? itemsControl.Items);
                }
            }
        }

        /// <summary>
        /// Source collection
        /// </summary>
        public IEnumerable SourceCollection { get; private set; }

        /// <summary>
        /// Source item single
        /// </summary>
        public object SourceItem { get; private set; }

        /// <summary>
        /// Source items collection
        /// </summary>
        public ArrayList SourceItems { get; private set; }

        /// <summary>
        /// User interface (UI) element visual source
        /// </summary>
        public UIElement VisualSource { get; private set; }

        /// <summary>
        /// User interface (UI) element visualized source item
        /// </summary>
        public UIElement VisualSourceItem { get; private set; }

        /// <summary>
        /// Gets or sets the data to be dragged
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Gets the drag start position
        /// </summary>
        public Point DragStartPosition { get; private set; }

        /// <summary>
        /// Gets or sets the drag/drop operation effect
        /// </summary>
        public DragDropEffects Effects { get; set; }

        /// <summary>
        /// Gets the mouse button used for dragging
        /// </summary>
        public MouseButton MouseButton { get; private set; }
    }
}

namespace Dorleren.Cartography.MapUpdate.Client.renu.DragDropFramework
{
    using System.Windows;

    /// <summary>
    /// Default drag handler implementation
    /// </summary>
    public class DefaultDragHandler : IDragSource
    {
        /// <summary>
        /// Generic method called when drag of an item is started in the UI.
        /// </summary>
        /// <param name="dragInfo">Drag infotmation</param>
        public virtual void StartDrag(DragInfo dragInfo)
        {
            if (dragInfo.SourceItems != null)
            {
                // A single item is dragged as the item itself and several as the whole list. An
                // empty list leaves Data unchanged.
                int itemCount = dragInfo.SourceItems.Count;
                if (itemCount == 1)
                {
                    dragInfo.Data = dragInfo.SourceItems[0];
                }
                else if (itemCount > 1)
                {
                    dragInfo.Data = dragInfo.SourceItems;
                }
            }

            // A drag with no data offers no effect.
            dragInfo.Effects = (dragInfo.Data != null) ? DragDropEffects.Copy | DragDropEffects.Move : DragDropEffects.None;
        }
    }
}

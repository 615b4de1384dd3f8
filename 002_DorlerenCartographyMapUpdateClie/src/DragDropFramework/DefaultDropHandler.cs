namespace Dorleren.Cartography.MapUpdate.Client.renu.DragDropFramework
{
    using System.Collections;
    using System.Windows;

    /// <summary>
    /// Default drop handler implementation
    /// </summary>
    internal class DefaultDropHandler : IDropTarget
    {
        /// <summary>
        /// Generic method called when an item is dragged over a registered target in the UI
        /// </summary>
        /// <param name="dropInfo">Drop information</param>
        public virtual void DragOver(DropInfo dropInfo)
        {
            // Only Move is ever offered here. When the data cannot be accepted, Effects is left as
            // it was.
            if (CanAcceptData(dropInfo))
            {
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Generic method called when an item is dropped onto a registered target in the UI
        /// </summary>
        /// <param name="dropInfo">Drop information</param>
        public virtual void Drop(DropInfo dropInfo)
        {
            if (!CanAcceptData(dropInfo))
            {
                return;
            }

            int insertIndex = dropInfo.InsertIndex;
            IList destinationList = GetList(dropInfo.TargetCollection);
            IEnumerable data = ExtractData(dropInfo.Data);

            // dragging items in the same UI container
            if (dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget)
            {
                // Within one container the items are removed from their old place first, so the
                // insert below moves them instead of duplicating them.
                IList sourceList = GetList(dropInfo.DragInfo.SourceCollection);
                foreach (object o in data)
                {
                    int index = sourceList.IndexOf(o);
                    if (index != -1)
                    {
                        sourceList.RemoveAt(index);

                        // if the item is being moved within the same observablecollection, and
                        // the new location is after the old one, the insert location needs to be updated
                        if (sourceList == destinationList && index < insertIndex)
                        {
                            // Each removal before the insert point shifts later items down by one.
                            // For example, moving the item at index 1 to insert index 4 leaves the
                            // target slot at 3 after removal.
                            insertIndex--;
                        }
                    }
                }
            }

            // insert the data in the target ObservableCollection
            foreach (object o in data)
            {
                // The post-increment keeps several dropped items in their dragged order.
                destinationList.Insert(insertIndex++, o);
            }
        }

        /// <summary>
        /// Determines whether any and all data can be mutated in any way. If this method returns false, no
        /// actions will be taken nor any handlers called.
        /// </summary>
        /// <param name="dropInfo">Drop information</param>
        /// <returns>true or false</returns>
        internal static bool CanAcceptData(DropInfo dropInfo)
        {
            if (dropInfo == null || dropInfo.DragInfo == null)
            {
                return false;
            }

            // if drag source is a copy then don't check for removal
            if (dropInfo.DragInfo != null && dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
            {
                // Reordering within one collection only requires that it resolves to an IList.
                return GetList(dropInfo.TargetCollection) != null;
            }

            // A source filled through Items rather than a bound ItemsSource is refused when
            // dropping into another collection.
            if (dropInfo.DragInfo.SourceCollection is System.Windows.Controls.ItemCollection)
            {
                return false;
            }

            return true;
        }

        internal static ArrayList ExtractData(object data)
        {
            // Only an ArrayList passes through as a list. Any other object, including other list
            // types, is wrapped as a single element.
            if (data is ArrayList && !(data is string))
            {
                return (ArrayList)data;
            }

            return ArrayList.Repeat(data, 1);
        }

        internal static IList GetList(IEnumerable enumerable)
        {
            // For a collection view, the underlying source is edited, so a view over a non-IList
            // source yields null.
            if (enumerable is System.ComponentModel.ICollectionView)
            {
                return ((System.ComponentModel.ICollectionView)enumerable).SourceCollection as IList;
            }

            return enumerable as IList;
        }
    }
}

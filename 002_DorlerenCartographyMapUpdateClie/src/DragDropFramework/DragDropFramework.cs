/*
 * Two drag-and-drop contracts: a source starts a drag, and a target handles hovering and dropping.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.renu.DragDropFramework
{
    public interface IDragSource
    {
        void StartDrag(DragInfo dragInfo);
    }

    public interface IDropTarget
    {
        void DragOver(DropInfo dropInfo);
        void Drop(DropInfo dropInfo);
    }
}

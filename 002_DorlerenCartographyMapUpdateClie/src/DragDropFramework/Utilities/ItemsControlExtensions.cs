using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Dorleren.Cartography.MapUpdate.Client.renu.DragDropFramework.Utilities
{
    /// <summary>
    /// Helpers for finding item containers, the items panel's orientation and the selected items
    /// of an ItemsControl.
    /// </summary>
    public static class ItemsControlExtensions
    {
        /// <summary>
        /// The item container holding child, searching upwards from child itself and stopping at
        /// the ItemsControl; null when child is in no item container.
        /// </summary>
        public static UIElement GetItemContainer(this ItemsControl itemsControl, UIElement child)
        {
            DependencyObject current = child;
            while (current != null && current != itemsControl)
            {
                if (current is UIElement && ItemsControl.ItemsControlFromItemContainer(current) != null)
                {
                    return (UIElement)current;
                }

                current = VisualTreeHelper.GetParent(current);
            }

            return null;
        }

        /// <summary>
        /// The item container under a point given relative to the ItemsControl, or null.
        /// </summary>
        public static UIElement GetItemContainerAt(this ItemsControl itemsControl, Point position)
        {
            var hit = itemsControl.InputHitTest(position) as UIElement;
            return hit == null ? null : GetItemContainer(itemsControl, hit);
        }

        /// <summary>
        /// The orientation of the panel that lays out the items; vertical when it has none.
        /// </summary>
        public static Orientation GetItemsPanelOrientation(this ItemsControl itemsControl)
        {
            var panel = FindItemsHost(itemsControl);

            var stackPanel = panel as StackPanel;
            if (stackPanel != null)
            {
                return stackPanel.Orientation;
            }

            var virtualizingStackPanel = panel as VirtualizingStackPanel;
            if (virtualizingStackPanel != null)
            {
                return virtualizingStackPanel.Orientation;
            }

            var wrapPanel = panel as WrapPanel;
            if (wrapPanel != null)
            {
                return wrapPanel.Orientation;
            }

            return Orientation.Vertical;
        }

        /// <summary>
        /// The selected items of a selector (all of them where several can be selected); empty for
        /// other ItemsControls.
        /// </summary>
        public static ArrayList GetSelectedItems(this ItemsControl itemsControl)
        {
            var listBox = itemsControl as ListBox;
            if (listBox != null)
            {
                return new ArrayList(listBox.SelectedItems);
            }

            var multiSelector = itemsControl as MultiSelector;
            if (multiSelector != null)
            {
                return new ArrayList(multiSelector.SelectedItems);
            }

            var selector = itemsControl as Selector;
            if (selector != null && selector.SelectedItem != null)
            {
                return new ArrayList { selector.SelectedItem };
            }

            return new ArrayList();
        }

        private static Panel FindItemsHost(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var panel = child as Panel;
                if (panel != null && panel.IsItemsHost)
                {
                    return panel;
                }

                var found = FindItemsHost(child);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}

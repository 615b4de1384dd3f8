/*
 * Extension methods that walk the WPF visual tree through VisualTreeHelper, either upward to find
 * the nearest ancestor by type or downward to enumerate or pick matching descendants. None of them
 * tests the starting object itself.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using System;

namespace Dorleren.Cartography.MapUpdate.Client.renu.DragDropFramework.Utilities
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Returns the nearest ancestor assignable to T, subclasses included, or null once the root
        /// has been passed.
        /// </summary>
        public static T GetVisualAncestor<T>(this DependencyObject d) where T : class
        {
            DependencyObject parent = VisualTreeHelper.GetParent(d);
            while (parent != null)
            {
                T typed = parent as T;
                if (typed != null)
                    return typed;

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        public static DependencyObject GetVisualAncestor(this DependencyObject d, Type type)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(d);
            while (parent != null)
            {
                // Only an exact type match counts, so a subclass of type is skipped.
                if (parent.GetType() == type)
                    return parent;

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }
        public static T GetVisualDescendent<T>(this DependencyObject d) where T : DependencyObject
        {
            return d.GetVisualDescendents<T>().FirstOrDefault();
        }

        /// <summary>
        /// Lazily yields matches depth-first, each child before that child's own descendants, so
        /// GetVisualDescendent returns the first such match or null.
        /// </summary>
        public static IEnumerable<T> GetVisualDescendents<T>(this DependencyObject d) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(d);

            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(d, i);
                if (child is T)
                {
                    yield return (T)child;
                }

                foreach (T match in child.GetVisualDescendents<T>())
                {
                    yield return match;
                }
            }
        }
    }
}

/*
 * Draws a drop-position line over an adorned element while something is dragged onto it. A
 * DropTargetAdorner joins its element's adorner layer when it is constructed and leaves that layer
 * through Detatch. Between those calls a caller sets DropInfo, and each render reads its target
 * control, target item, insert index and orientation to place a two-pixel highlight-colored line
 * at the insertion point.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.renu.DragDropFramework
{
    public class DropTargetAdorner : Adorner
    {
        private static readonly Pen s_pen;
        private readonly AdornerLayer m_adornerLayer;

        protected DropTargetAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            m_adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            m_adornerLayer.Add(this);
            // Turning off hit testing keeps the overlay from catching mouse and drag events meant
            // for the element beneath it.
            IsHitTestVisible = false; 
        }

        public DropInfo DropInfo { get; set; }

        static DropTargetAdorner()
        {
            s_pen = new Pen(SystemColors.HighlightBrush, 2);
            // A frozen pen can't change, so one instance serves every adorner and may be used
            // across threads.
            s_pen.Freeze();
        }

        internal static DropTargetAdorner Create(Type type, UIElement adornedElement)
        {
            return new DropTargetAdorner(adornedElement);
        }

        public void Detatch()
        {
            m_adornerLayer.Remove(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (DropInfo.VisualTarget is ItemsControl)
            {
                var itemsControl = DropInfo.VisualTarget as ItemsControl;

                // Item counts and containers come from the ItemsControl that owns the hovered item
                // container, falling back to the target control itself.
                var element = DropInfo.VisualTargetItem != null
                    ? ItemsControl.ItemsControlFromItemContainer(DropInfo.VisualTargetItem)
                    : itemsControl;

                var listCount = element.Items.Count - 1;

                // Clamping lets an insert past the end reuse the last container: with three items
                // and InsertIndex 3, container 2 is measured and the line is then moved past its
                // far edge.
                var itemIndex = Math.Min(DropInfo.InsertIndex, listCount);
                var indicatorItem = element.ItemContainerGenerator.ContainerFromIndex(itemIndex) as UIElement;
                if (indicatorItem != null)
                {
                    // TranslatePoint puts the item's origin into the adorned element's
                    // coordinates, where the drawing happens.
                    var rect = new Rect(indicatorItem.TranslatePoint(new Point(), AdornedElement),
                        indicatorItem.RenderSize);

                    Point startPoint;
                    Point endPoint;

                    if (DropInfo.VisualTargetOrientation == Orientation.Vertical)
                    {
                        if (DropInfo.InsertIndex == element.Items.Count)
                        {
                            rect.Y += indicatorItem.RenderSize.Height;
                        }
                        startPoint = new Point(rect.X, rect.Y);
                        endPoint = new Point(rect.Right, rect.Y);
                    }
                    else
                    {
                        if (DropInfo.InsertIndex == element.Items.Count)
                        {
                            rect.X += indicatorItem.RenderSize.Width;
                        }
                        startPoint = new Point(rect.X, rect.Y);
                        endPoint = new Point(rect.X, rect.Bottom);
                    }

                    drawingContext.DrawLine(s_pen, startPoint, endPoint);
                }
            }
        }
    }
}

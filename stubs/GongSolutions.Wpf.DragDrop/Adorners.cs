// Stand-in for the gong-wpf-dragdrop package (not served here): only the members PrivoDor calls.
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// The adorner types a drop handler chooses from in DragOver.
    /// </summary>
    public static class DropTargetAdorners
    {
        public static Type Highlight => typeof(DropTargetHighlightAdorner);

        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        public IDropInfo DropInfo { get; set; }

        protected static readonly Pen Pen = new Pen(SystemColors.HighlightBrush, 2);

        /// <summary>The target item's bounds in the adorned element, or Rect.Empty.</summary>
        protected Rect TargetItemBounds()
        {
            UIElement item = DropInfo?.VisualTargetItem;
            if (item == null || !AdornedElement.IsAncestorOf(item))
                return Rect.Empty;
            return item.TransformToAncestor(AdornedElement).TransformBounds(new Rect(item.RenderSize));
        }
    }

    /// <summary>A frame around the item under the mouse.</summary>
    public class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect bounds = TargetItemBounds();
            if (!bounds.IsEmpty)
                drawingContext.DrawRectangle(null, Pen, bounds);
        }
    }

    /// <summary>A line at the edge of the item where the drop inserts.</summary>
    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect bounds = TargetItemBounds();
            if (bounds.IsEmpty)
                return;
            double y = DropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) ? bounds.Bottom : bounds.Top;
            drawingContext.DrawLine(Pen, new Point(bounds.Left, y), new Point(bounds.Right, y));
        }
    }
}

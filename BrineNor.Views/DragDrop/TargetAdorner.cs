/*
 * Draws corner brackets around an element to mark it as a drop target. At each of the four
 * corners, two lines of the given length meet at that corner. The size is read from the element's
 * ActualWidth and ActualHeight at render time.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BrineNor.Views.DragDrop
{
    public class TargetAdorner : Adorner
    {
        private readonly FrameworkElement adornedElement;
        private readonly int length;
        private readonly Pen pen;

        public TargetAdorner(FrameworkElement adornedElement, Pen pen, int length) : base(adornedElement)
        {
            this.adornedElement = adornedElement;
            this.pen = pen ?? throw new ArgumentNullException(nameof(pen));
            // Length in device-independent units of each bracket arm, measured from the corner
            // along one edge.
            this.length = length;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            ArgumentNullException.ThrowIfNull(drawingContext, nameof(drawingContext));

            // For a 100 by 40 element with length 5, the top-right corner gets lines
            // (95,0)-(100,0) and (100,0)-(100,5). The bottom-left corner gets (5,40)-(0,40) and
            // (0,40)-(0,35).
            var width = this.adornedElement.ActualWidth;
            var height = this.adornedElement.ActualHeight;

            drawingContext.DrawLine(this.pen, new Point(0, this.length), new Point(0, 0));
            drawingContext.DrawLine(this.pen, new Point(0, 0), new Point(this.length, 0));

            drawingContext.DrawLine(this.pen, new Point(width - this.length, 0), new Point(width, 0));
            drawingContext.DrawLine(this.pen, new Point(width, 0), new Point(width, this.length));

            drawingContext.DrawLine(this.pen, new Point(width, height - this.length), new Point(width, height));
            drawingContext.DrawLine(this.pen, new Point(width, height), new Point(width - this.length, height));

            drawingContext.DrawLine(this.pen, new Point(this.length, height), new Point(0, height));
            drawingContext.DrawLine(this.pen, new Point(0, height), new Point(0, height - this.length));
        }
    }
}

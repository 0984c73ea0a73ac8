using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PrivoDor.CustomControls.MfaAuthTimer
{
    /// <summary>
    /// An arc of the circle that fits the shape's size, drawn clockwise from StartAngle to
    /// EndAngle (degrees; 0 points right, -90 up). MfaAuthTimerControl animates EndAngle, so the
    /// arc grows as the seconds of the code run out; a sweep of 360 degrees or more is the full
    /// circle.
    /// </summary>
    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register(nameof(StartAngle), typeof(double), typeof(Arc),
                new FrameworkPropertyMetadata(-90.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty EndAngleProperty =
            DependencyProperty.Register(nameof(EndAngle), typeof(double), typeof(Arc),
                new FrameworkPropertyMetadata(-90.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // The stroke is kept inside the bounds of the shape.
                double radiusX = Math.Max(0, (RenderSize.Width - StrokeThickness) / 2);
                double radiusY = Math.Max(0, (RenderSize.Height - StrokeThickness) / 2);
                Point center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
                double sweep = EndAngle - StartAngle;

                if (sweep >= 360)
                    return new EllipseGeometry(center, radiusX, radiusY);
                if (sweep <= 0 || radiusX == 0 || radiusY == 0)
                    return Geometry.Empty;

                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(PointAt(center, radiusX, radiusY, StartAngle), false, false);
                    context.ArcTo(PointAt(center, radiusX, radiusY, EndAngle), new Size(radiusX, radiusY), 0,
                        sweep > 180, SweepDirection.Clockwise, true, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }

        private static Point PointAt(Point center, double radiusX, double radiusY, double angleInDegrees)
        {
            double radians = angleInDegrees * Math.PI / 180;
            return new Point(center.X + radiusX * Math.Cos(radians), center.Y + radiusY * Math.Sin(radians));
        }
    }
}

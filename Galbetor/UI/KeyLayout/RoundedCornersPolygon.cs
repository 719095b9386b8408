using System;
using System.Windows;
using System.Windows.Media;

namespace CustomRoundedCornersPolygon
{
    /// <summary>
    /// A polygon whose corners are rounded off; Data is its outline. Each corner is cut back along
    /// both sides by ArcRoundness, or by half the side where the side is shorter, and joined by a
    /// curve through the corner.
    /// </summary>
    public class RoundedCornersPolygon
    {
        public PointCollection Points { get; set; }

        public double ArcRoundness { get; set; }

        public bool IsClosed { get; set; }

        public Geometry Data
        {
            get
            {
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    var count = Points.Count;
                    for (var i = 0; i < count; i++)
                    {
                        var corner = Points[i];
                        var start = Towards(corner, Points[(i + count - 1) % count]);
                        if (i == 0)
                            context.BeginFigure(start, true, IsClosed);
                        else
                            context.LineTo(start, true, false);
                        context.QuadraticBezierTo(corner, Towards(corner, Points[(i + 1) % count]), true, false);
                    }
                }
                geometry.Freeze();
                return geometry;
            }
        }

        private Point Towards(Point corner, Point other)
        {
            var side = other - corner;
            return side.Length == 0 ? corner : corner + side * (Math.Min(ArcRoundness, side.Length / 2) / side.Length);
        }
    }
}

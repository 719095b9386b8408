/*
 * Builds a fixed list of seven rectangles, filled once by the static constructor and stacked in a
 * single column. Each is 240 wide and 40 tall with a 10-unit gap between them, and they carry
 * indices 0 to 6 from top to bottom.
 */
namespace Galbetor.UI.KeyLayout.Mutation
{
    using System.Collections.Generic;
    using System.Windows;

    public class Mouse7
    {
        /// <summary>
        /// The static constructor fills this before the class is first used. Entries are added in
        /// index order, so each entry's list position equals the index passed to its rectangle.
        /// </summary>
        public static List<IKeyLayoutLocation> Locations;

        static Mouse7()
        {
            Locations = new List<IKeyLayoutLocation>();
            GenerateLayout();
        }

        protected static void GenerateLayout()
        {

            double x = 0;
            double y = 0;
            double rw = 240d;
            double rh = 40d;
            // This is the vertical gap between rectangles. Each top lies rh + yv = 50 below the
            // previous one, giving tops at 0, 50, 100 and so on up to 300 for index 6.
            double yv = 10d;
            int i = 0;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            y += rh;
            y += yv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            y += rh;
            y += yv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            y += rh;
            y += yv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            y += rh;
            y += yv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            y += rh;
            y += yv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            y += rh;
            y += yv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            y += rh;
            y += yv;
        }
    }
}

/*
 * Builds a fixed list of eight rectangles, filled once by the static constructor and stacked in a
 * single column. Each is 240 wide and 40 tall with a 10-unit gap, and they carry indices 0 to 7
 * from top to bottom.
 */
namespace Galbetor.UI.KeyLayout.Mutation
{
    using System.Collections.Generic;
    using System.Windows;

    public class Mouse8
    {
        /// <summary>
        /// The static constructor fills this before the class is first used. Entries are added in
        /// index order, so each list position equals the index passed to that rectangle.
        /// </summary>
        public static List<IKeyLayoutLocation> Locations;

        static Mouse8()
        {
            Locations = new List<IKeyLayoutLocation>();
            GenerateLayout();
        }

        protected static void GenerateLayout()
        {

            double x = 0;
            double y = 0;
            double rw = 240;
            double rh = 40;
            // This is the gap added after each rectangle's height. Tops step by 40 + 10 = 50, so
            // the eight rectangles start at y 0, 50 and so on up to 350.
            double yv = 10;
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

            // Index 7 is the eighth rectangle, with its top at 7 * 50 = 350 and its bottom at 390.
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            y += rh;
            y += yv;
        }
    }
}

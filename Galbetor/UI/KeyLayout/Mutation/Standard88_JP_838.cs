/*
 * Lays out a keyboard's key rectangles as 89 entries indexed 0 to 88, built once by the static
 * constructor. A cursor x walks across six rows whose tops step 42 apart. Most keys are 35.8
 * squares on a 42 pitch (key plus 6.2 gap); wider keys set rww, and extra gaps of 21 or 22 split
 * the key groups. Five entries use literal coordinates instead of the cursor, three of them small
 * 32 by 23 rectangles stacked at x 648. Entries are added in index order, so list position equals
 * index.
 */
namespace Galbetor.UI.KeyLayout.Mutation
{
    using System.Collections.Generic;
    using System.Windows;

    public class Standard88_JP_838
    {
        /// <summary>
        /// The static constructor fills this before the class is first used, with indices 0 to 88
        /// in list order.
        /// </summary>
        public static List<IKeyLayoutLocation> Locations;

        static Standard88_JP_838()
        {
            Locations = new List<IKeyLayoutLocation>();
            GenerateLayout();
        }

        protected static void GenerateLayout()
        {
            double x = 0;
            double y = 0;
            double rw = 35.8d;
            double rh = 35.8d;
            // kv is the gap between keys and rwv the gap between rows, so x advances 42 per key
            // and y 42 per row. rhv is the wider 22 gap before a separate key block.
            double kv = 6.2d;
            double rwv = 6.2d;
            double rhv = 22;
            double rww = 0;
            int i = 0;

            //Esc
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rw;
            x += kv;

            x += rw;
            x += kv;
            // Keys 1 to 4 start at x 84, because the Esc step and the extra rw + kv above leave
            // one empty key slot.
            for (int xix = 0; xix < 4; xix++)
            {
                Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
                x += rw;
                x += kv;
            }

            // The group gap of 21 is added on top of kv, so keys 5 to 8 start at 252 + 21 = 273,
            // and keys 9 to 12 at 462.
            x += 21;

            for (int xix = 0; xix < 4; xix++)
            {
                Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
                x += rw;
                x += kv;
            }

            x += 21;

            for (int xix = 0; xix < 4; xix++)
            {
                Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
                x += rw;
                x += kv;
            }

            // Index 13 is a small 32 by 23 rectangle at literal coordinates, so it does not move
            // the cursor. Its negative y puts it above row zero.
            Locations.Add(new KeyLayoutRectLocation(i++, 648, -14, 32, 23, VerticalAlignment.Center, HorizontalAlignment.Center));

            x = 0;
            y += rh + rwv;

            for (int v = 0; v < 14; v++)
            {
                Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
                x += rw;
                x += kv;
            }

            rww = rw;
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rww, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rww;
            x += rhv;
            x -= kv;
            x += 18.2;


            x = 0;
            y += rh + rwv;

            rww = 49.7;
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rww, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rww;
            x += kv;

            for (int v = 0; v < 12; v++)
            {
                Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
                x += rw;
                x += kv;
            }

            rww = 63.5;
            // Index 42 is two rows tall plus the row gap, 35.8 * 2 + 6.2 = 77.8, so it reaches
            // down through the next row. x then moves 63.5 + 22 to 645.4 for index 43.
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rww, rh * 2d + kv, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rww;
            x += rhv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rw;
            x += kv;

            x = 0;
            y += rh + rwv;

            rww = 68;
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rww, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rww;
            x += kv;

            for (int v = 0; v < 12; v++)
            {
                Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
                x += rw;
                x += kv;
            }


            // No rectangle is added for this 45-wide step. x moves from 578.2 by 45 + 22 to 645.2
            // for index 57, on the row that the two-row key 42 reaches into.
            rww = 45;
            x += rww;
            x += rhv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rw;
            x += kv;

            x = 0;
            y += rh + rwv;

            rww = 93;
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rww, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rww;
            x += kv;

            for (int v = 0; v < 14; v++)
            {
                Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
                x += rw;
                x += kv;
            }


            x = 0;
            y += rh + rwv;

            rww = 52;
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rww, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rww;
            x += kv;

            rww = 41;
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rww, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rww;
            x += kv;

            rww = 49;
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rww, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rww;
            x += kv;


            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rw;
            x += kv;


            double xv;
            xv = 184;
            double wvx;
            wvx = xv + rw + kv;
            // Index 77 starts one key pitch back, at 202.6 - 42 = 160.6, and is 184 + 42 = 226
            // wide, so it covers index 76 and the 184 span after it. x then skips that span to
            // 392.8.
            Locations.Add(new KeyLayoutRectLocation(i++, x - rw - kv, y, wvx, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += xv;
            x += kv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rw;
            x += kv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rw;
            x += kv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rw;
            x += kv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rw;
            x += kv;

            // Indices 82 to 84 sit at x 560.8, 602.8 and 644.8, which leaves i at 85 to match the
            // literal indices below.
            for (int xxi = 0; xxi < 3; xxi++)
            {
                Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
                x += rw;
                x += kv;
            }






            x -= kv;
            x += 18.2;
            // Literal indices 85 to 88 continue the count from i, so they must be renumbered by
            // hand if any key above is added or removed.
            Locations.Add(new KeyLayoutRectLocation(85, 645.8, 42, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));

            x = 648;
            // rw and rh are reassigned to the small 32 by 23 size used by indices 86 and 87.
            rw = 32;
            rh = 23;
            // Indices 86 and 87 share x 648 with index 13 and form a column with tops at -39.5,
            // -14 and 12.
            Locations.Add(new KeyLayoutRectLocation(86, x, 12, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));

            Locations.Add(new KeyLayoutRectLocation(87, x, -39.5, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));

            // Index 88 covers the 184-wide span from x 202.6 to 386.6 on the bottom row, the same
            // span that index 77 reaches over.
            Locations.Add(new KeyLayoutRectLocation(88, 202.6, 210, 184, 35.8, VerticalAlignment.Center, HorizontalAlignment.Center));
        }
    }
}

/*
 * Lays out a six-row key grid as 89 entries indexed 0 to 88, built once by the static constructor.
 * A cursor x advances by a 42 pitch (35.8 key plus 6.2 gap), and each row's top by 42. Unlike the
 * grid built above, row zero holds only the 13 cursor-placed keys, and the two-row key is placed
 * by literal coordinates while row three is built. The bottom row has an extra rectangle, and
 * three small 32 by 23 rectangles at x 648 come last. Entries are added in index order, with i
 * stepped by hand past the literal entry to keep list position equal to index.
 */
namespace Galbetor.UI.KeyLayout.Mutation
{
    using System.Collections.Generic;
    using System.Windows;

    public class Standard89_JP_837
    {
        /// <summary>
        /// The static constructor fills this before the class is first used, with indices 0 to 88
        /// in list order.
        /// </summary>
        public static List<IKeyLayoutLocation> Locations;

        static Standard89_JP_837()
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
            // kv is the gap between keys and rwv the gap between rows, giving a 42 step in both x
            // and y. rhv is the wider 22 gap before a separate key block.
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
            // Keys 1 to 4 start at x 84, which leaves one empty key slot after Esc.
            for (int xix = 0; xix < 4; xix++)
            {
                Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
                x += rw;
                x += kv;
            }

            // The group gap of 21 is added on top of kv, so keys 5 to 8 start at 273 and keys 9 to
            // 12 at 462.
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

            // Index 28 follows the 22 gap, at 588 + 35.8 + 22 = 645.8, as a separate block beside
            // the number row.
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rw;
            x += kv;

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


            // No rectangle is added for the 64-wide step. x moves from 559.9 by 64 + 22 to 645.9
            // for index 42, leaving the span that the two-row key 56 occupies.
            rww = 64;
            x += rww;
            x += rhv;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rw;
            x += kv;

            x = 0;
            y += rh + rwv;

            rww = 69.5;
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rww, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rww;
            x += kv;



            for (int v = 0; v < 12; v++)
            {
                // i is 44 when the loop starts and rises to 55, so the check never fails and all
                // twelve keys are added. If i were 43 here, that pass and every later one would
                // add nothing, since i would stop advancing.
                if (i != 43)
                {
                    Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
                    x += rw;
                    x += kv;
                }
            }

            // Index 56 is placed at the row-two position, x 559.9 and y 84. Its width is rww,
            // still 69.5 from the first key of this row, and its height is 35.8 * 2 + 6.2 = 77.8,
            // so it spans rows two and three. It does not move the cursor.
            Locations.Add(new KeyLayoutRectLocation(56, 559.9, 84, rww, rh * 2 + kv, VerticalAlignment.Center, HorizontalAlignment.Center));

            // x goes from 579.7 to 646.7, placing index 57 beside the two-row key and under the
            // block keys at 645.8 and 645.9.
            x += 67;
            // i was 56, the index just used literally, so stepping it keeps the next index at 57.
            i++;

            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rw;
            x += kv;


            x = 0;
            y += rh + rwv;

            rww = 95;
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

            rww = 44.7;
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rww, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rww;
            x += kv;

            rww = 52;
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rww, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rww;
            x += kv;


            Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            x += rw;
            x += kv;

            double xv;
            xv = 179.8;
            double wvx;
            wvx = xv + rw + kv;
            // Index 77 starts one key pitch back, at 209.3 - 42 = 167.3, and is 179.8 + 42 = 221.8
            // wide, overlapping index 76. Index 78 then covers just the 179.8 span from 209.3, and
            // x skips past it to 395.3.
            Locations.Add(new KeyLayoutRectLocation(i++, x - rw - kv, y, wvx, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            Locations.Add(new KeyLayoutRectLocation(i++, x, y, xv, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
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

            // Indices 83 to 85 land at x 563.3, 605.3 and 647.3, leaving i at 86 for the last
            // three entries.
            for (int xxi = 0; xxi < 3; xxi++)
            {
                Locations.Add(new KeyLayoutRectLocation(i++, x, y, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
                x += rw;
                x += kv;
            }


            x -= kv;
            x += 18.2;

            // The last three entries reuse rw and rh as a small 32 by 23 size at the fixed x 648.
            // They are stacked at tops -39.5, -14 and 12, the first two above row zero, and take
            // indices 86 to 88 from i.
            x = 648;
            rw = 32;
            rh = 23;

            Locations.Add(new KeyLayoutRectLocation(i++, x, -39.5, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            Locations.Add(new KeyLayoutRectLocation(i++, x, -14, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
            Locations.Add(new KeyLayoutRectLocation(i++, x, 12, rw, rh, VerticalAlignment.Center, HorizontalAlignment.Center));
        }
    }
}

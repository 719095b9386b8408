/*
 * Builds fixed key outlines for three keyboard layouts, each a class whose static constructor
 * fills a public static list of IKeyLayoutLocation entries when the type is first used. Each
 * GenerateLayout walks the keys row by row with a running x and y cursor. For every key it adds a
 * rectangle and moves x on by the key's width plus a gap; at the end of a row it resets x to 0 and
 * moves y down by a row height plus a gap. Ids mostly come from a running counter, but a few are
 * set by hand. The two larger layouts also build one non-rectangular outline on the WPF dispatcher
 * thread.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Galbetor.UI.KeyLayout;

namespace Galbetor.UI.KeyLayout.Mutation
{
    /// <summary>
    /// Holds 107 entries whose ids cover 0 to 106 exactly once. Ids 50, 70, 104, 105 and 106 are
    /// set by hand, and the counter steps past 50 and 70 so no id repeats.
    /// </summary>
    public class Standard107
    {
        /// <summary>
        /// Entries are stored in build order, not id order, so position 50 holds id 70, the two-row
        /// path outline.
        /// </summary>
        public static List<IKeyLayoutLocation> Locations = new List<IKeyLayoutLocation>();

        /// <summary>
        /// Runs once, before the first access to Locations. If it throws, for example because
        /// Application.Current is null when no WPF Application exists, every later use of the type
        /// fails with TypeInitializationException.
        /// </summary>
        static Standard107()
        {
            GenerateLayout();
        }

        /// <summary>
        /// Appends to Locations without clearing it, so a second call would add another full set of
        /// entries. Rows start at y 0, 48, 82, 116, 150 and 184.
        /// </summary>
        protected static void GenerateLayout()
        {
            double originX = 0.0;
            double originY = 0.0;
            // A standard key is 28.8 square, and keys in a group sit 5.2 apart, so each step along
            // a group is 34.
            double rowHeight = 28.8;
            double colWidth = 28.8;
            double smallGap = 5.2;
            double rowGap = 5.2;

            // Running id counter. It ends at 104 unused, so the hand-set ids 104 to 106 never
            // collide with it.
            int index = 0;

            // Functions
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            // The 26.2 group gap puts id 1 at x 55.
            originX += 26.2;

            // Each pass adds a key and steps x by 34, which leaves one trailing gap. The
            // subtraction after the loop removes that gap before the wider group gap is added.
            // Traced: ids 1-4 land at 55, 89, 123 and 157, then x becomes 191 - 5.2 + 26.2 = 212.
            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 26.2;

            // Ids 5-8 run from x 212 to 314, and the next group starts at 369.
            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 26.2;

            // Ids 9-12 start at x 369. The 18.2 gap after them puts ids 13-15 at 518, 552 and 586.
            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 18.2;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }

            // Numpad Magic numbers are included as doubles, as these sizes do not adhere to any 
            // chosen grid pixel magnitude.
            originX = 0.0;
            // The first row is followed by 19.2 rather than rowGap, so this row sits at y 48
            // instead of 34.
            originY += rowHeight + 19.2;

            // Ids 16-28 run from x 0 to 408. The 56.6-wide id 29 follows at 442, then ids 30-32
            // start at 516.9 and ids 33-36 start at 631.9.
            for (int i = 0; i < 13; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 56.6, rowHeight));
            originX += 56.6;
            originX += 18.2;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 18.2;

            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }

            originX = 0.0;
            // Third row at y 82.
            originY += rowHeight + rowGap;

            // Id 37 is 42.7 wide, so ids 38-49 start at 47.9 and the cursor ends at 455.9.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 42.7, rowHeight));
            originX += 42.7;
            originX += smallGap;

            for (int i = 0; i < 12; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            // Steps past id 50, which is assigned by hand on the next row and so must not be
            // handed out here as well.
            index++;

            // 70 
            // Instead of hardcoding the temporary height of the polygon, calling the vars defined for standard heights is preferred.
            // This allows for easier mutation if we wish to change the size of the rows in the KLR.
            double t_tempHeight = rowHeight * 2 + rowGap;

            // The outline's height is two rows plus the gap between them, 62.8, so it spans this
            // row and the next.
            Geometry t_tempPathGeometry = null;
            // Dispatcher.Invoke runs the lambda synchronously on the thread that owns the
            // application's dispatcher. The call returns only after the lambda has assigned the
            // geometry, so the geometry is ready for the Add that follows.
            Application.Current.Dispatcher.Invoke(() => {
                // The six points give a shape 42.7 wide over the top half and 30 wide (x 12.7 to
                // 42.7) over the bottom half, with the cut on the left. With a height of 62.8, the
                // step sits at y 31.4.
                CustomRoundedCornersPolygon.RoundedCornersPolygon tempPoly = new CustomRoundedCornersPolygon.RoundedCornersPolygon()
                {
                    Points = new PointCollection
                    {
                        new Point(0, 0),
                        new Point(42.7, 0),
                        new Point(42.7, t_tempHeight),
                        new Point(12.7, t_tempHeight),
                        new Point(12.7, (t_tempHeight / 2 )),
                        new Point(0, (t_tempHeight / 2 )),
                    },
                    ArcRoundness = 3,
                    IsClosed = true
                };
                // Only the Data geometry leaves the lambda. The polygon object is not kept.
                t_tempPathGeometry = tempPoly.Data;
            }
            );

            // Uses the fixed id 70 instead of index, which is 51 here; the counter steps past 70
            // on the next row. The width and height match the polygon's bounds.
            Locations.Add(new KeyLayoutPathLocation(70, originX, originY, 42.7, (rowHeight * 2) + rowGap, t_tempPathGeometry));
            originX += 42.7;
            // The 18.2 gap after the outline puts ids 51-53 at 516.8, 550.8 and 584.8, then ids
            // 54-56 at 631.8, 665.8 and 699.8.
            originX += 18.2;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 18.2;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
			}
            // Id 57 closes the row at x 733.8 with normal height here; Standard105 makes the same
            // key 62.5 tall. The cursor changes after it are overwritten by the reset below.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += 42.7;
            originX += 18.2;

            // Numpad
            originX = 0.0;
            originY += rowHeight + rowGap;

            // Fourth row at y 116. Id 58 is 56 wide, so ids 59-69 start at 61.2 and the cursor
            // ends at 435.2.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 56, rowHeight));
            originX += 56;
            originX += smallGap;

			for (int i = 0; i < 11; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            // Fixed id 50, the value skipped on the row above, placed at x 435.2.
            Locations.Add(new KeyLayoutRectLocation(50, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;
            // Moves the counter from 70 to 71, because 70 already belongs to the path outline.
            // Without this step, two entries would carry id 70.
            index++;

            // Leaves one empty key width plus 133.4, so ids 71-73 start at 631.4.
            originX += colWidth;
            originX += 133.4;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            // Fixed id 106 ends the row at x 733.4. Index stays at 74 for the next row.
            Locations.Add(new KeyLayoutRectLocation(106, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;

            originX = 0.0;
            originY += rowHeight + rowGap;

            // Fifth row at y 150. Id 74 is 37.7 wide and the fixed id 104 sits at 42.9, so the ten
            // keys ids 75-84 run from 76.9 to 382.9.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;

            Locations.Add(new KeyLayoutRectLocation(104, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;

            for (int i = 0; i < 10; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }

            // Fixed id 105 sits at x 416.9, then id 85, 46 wide, at 450.9.
            Locations.Add(new KeyLayoutRectLocation(105, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 46, rowHeight));
            originX += 46;
            // The 52.6 gaps on both sides of id 86 place it at 549.5, and ids 87-89 at 630.9,
            // 664.9 and 698.9.
            originX += 52.6;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += 52.6;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }

            // Id 90 sits at x 732.9 and is 62.5 tall, reaching into the next row, which starts 34
            // lower. Its width stays 28.8.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, 62.5));
            originX += 42.7;
            originX += 18.2;

            // Numpad
            originX = 0.0;
            originY += rowHeight + rowGap;

            // Last row at y 184, starting with three 37.7-wide keys, ids 91-93, at 0, 42.9 and
            // 85.8.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;
            // Id 94 is 194.6 wide at x 128.7, but the cursor advances 197.6, so id 95 starts at
            // 331.5, 8.2 after it ends.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 194.6, rowHeight));
            originX += 197.6;
            originX += smallGap;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            // The 18.2 gap after id 98 puts ids 99-101 at 516.1, 550.1 and 584.1.
            originX += 18.2;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 18.2;

            // Id 102 is 62.5 wide at x 631.1, and id 103 follows at 698.8.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 62.5, rowHeight));
            originX += 62.5;
            originX += smallGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;
        }
    }

    /// <summary>
    /// Holds 105 entries with ids 0 to 104, each used once. Compared with Standard107, it has no
    /// ids 105 or 106, passes VerticalAlignment.Top for the path outline, and makes ids 57 and 90
    /// both 62.5 tall.
    /// </summary>
    public class Standard105
    {
        /// <summary>
        /// As in Standard107, entries are in build order, so position 50 holds the path outline id
        /// 70.
        /// </summary>
        public static List<IKeyLayoutLocation> Locations = new List<IKeyLayoutLocation>();

        /// <summary>
        /// Does the same one-time fill as Standard107 and likewise needs Application.Current to
        /// exist.
        /// </summary>
        static Standard105()
        {
            GenerateLayout();
        }

        /// <summary>
        /// Follows the Standard107 walk for the first three rows; the later rows differ in gaps,
        /// widths and key count.
        /// </summary>
        protected static void GenerateLayout()
        {
            double originX = 0.0;
            double originY = 0.0;
            double rowHeight = 28.8;
            double colWidth = 28.8;
            double smallGap = 5.2;
            double rowGap = 5.2;

            int index = 0;

            // Functions
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += 26.2; //148.8 = 18% margin

            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 26.2; //148.8 = 18% margin

            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 26.2; //148.8 = 18% margin

            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 18.2;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            
            // Numpad
            // Magic numbers are included as doubles, as these sizes do not adhere to any 
            // chosen grid pixel magnitude.
            originX = 0.0;
            // Uses the same 19.2 spacing after the first row, so the second row is at y 48.
            originY += rowHeight + 19.2;

            for (int i = 0; i < 13; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 56.6, rowHeight));
            originX += 56.6;
            originX += 18.2;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 18.2;

            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }

            originX = 0.0;
            originY += rowHeight + rowGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 42.7, rowHeight));
            originX += 42.7;
            originX += smallGap;

            for (int i = 0; i < 12; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            // Steps past id 50, as in Standard107, because the next row assigns it by hand.
            index++;

            // 70 
            // Instead of hardcoding the temporary height of the polygon, calling the vars defined for standard heights is preferred.
            // This allows for easier mutation if we wish to change the size of the rows in the KLR.
            double t_tempHeight = rowHeight * 2 + rowGap;

            Geometry t_tempPathGeometry = null;
            // The call is synchronous, so the geometry is set before the Add below reads it.
            Application.Current.Dispatcher.Invoke(() => {
                CustomRoundedCornersPolygon.RoundedCornersPolygon tempPoly = new CustomRoundedCornersPolygon.RoundedCornersPolygon()
                {
                    Points = new PointCollection
                    {
                        new Point(0, 0),
                        new Point(42.7, 0),
                        new Point(42.7, t_tempHeight),
                        new Point(12.7, t_tempHeight),
                        new Point(12.7, (t_tempHeight / 2 )),
                        new Point(0, (t_tempHeight / 2 )),
                    },
                    ArcRoundness = 3,
                    IsClosed = true
                };
                t_tempPathGeometry = tempPoly.Data;
            }
            );

            // Same id 70 and 42.7 by 62.8 bounds as Standard107, plus a VerticalAlignment.Top
            // argument.
            Locations.Add(new KeyLayoutPathLocation(70, originX, originY, 42.7, (rowHeight * 2) + rowGap, t_tempPathGeometry, System.Windows.VerticalAlignment.Top));
            originX += 42.7;
            originX += 18.2;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 18.2;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            // Id 57 at x 733.8 is 62.5 tall here, spanning into the fourth row.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, 62.5));
            originX += 42.7;
            originX += 18.2;

            // Numpad
            originX = 0.0;
            originY += rowHeight + rowGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 56, rowHeight));
            originX += 56;
            originX += smallGap;

            for (int i = 0; i < 11; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            // Fixed id 50 at x 435.2. The index++ after it moves the counter from 70 to 71.
            Locations.Add(new KeyLayoutRectLocation(50, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;
            index++;

            originX += colWidth;
            // This 134.4 is one more than in Standard107, so ids 71-73 start at 632.4, and no key
            // follows them on this row.
            originX += 134.4;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }

            originX = 0.0;
            originY += rowHeight + rowGap;

            // Fifth row at y 150, laid out as in Standard107 up to id 84 at x 382.9.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;

            Locations.Add(new KeyLayoutRectLocation(104, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;

            for (int i = 0; i < 10; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }

            // Where Standard107 has the fixed id 105 and a 46-wide key, this layout has a single
            // 80.4-wide id 85 at 416.9. It ends at 497.3, so id 86 lands at 549.9 and ids 87-89 at
            // 631.3, 665.3 and 699.3.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 80.4, rowHeight));
            originX += 80.4;
            originX += 52.6;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += 52.6;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }

            // Id 90 at x 733.3 is 62.5 tall, like id 57 in the row above.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, 62.5));
            originX += 42.7;
            originX += 18.2;

            // Numpad
            originX = 0.0;
            originY += rowHeight + rowGap;

			// Sixth row at y 184, with ids 91-93 placed as in Standard107.
			Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;
            // Id 94 is 200.6 wide, but the cursor advances only 196.6, so it ends at 329.3 and id
            // 95 starts at 330.5, 1.2 after it.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 200.6, rowHeight));
            originX += 196.6;
            originX += smallGap;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            originX += smallGap;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 37.7, rowHeight));
            originX += 37.7;
            // Ids 99-101 follow at 515.1, 549.1 and 583.1, then id 102 (62.5 wide) at 630.1 and id
            // 103 at 697.8.
            originX += 18.2;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 18.2;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, 62.5, rowHeight));
            originX += 62.5;
            originX += smallGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;
        }
    }

    /// <summary>
    /// Holds 71 entries, ids 0 to 70 each used once, on a 35.8 grid with 6.2 gaps. Each step along
    /// a row is 42, and rows start at y 0, 42, 84, 126 and 168.
    /// </summary>
    public class Standard71_JP_836
    {
        /// <summary>
        /// Unlike the other two layouts, each entry's list position here equals its id.
        /// </summary>
        public static List<IKeyLayoutLocation> Locations = new List<IKeyLayoutLocation>();

        /// <summary>
        /// Does the same one-time fill. This layout does not use Application.Current.
        /// </summary>
        static Standard71_JP_836()
        {
            GenerateLayout();
        }

        /// <summary>
        /// Appends without clearing, like the other builders. bigGap separates the last key of each
        /// of the top two rows from the keys before it.
        /// </summary>
        protected static void GenerateLayout()
        {
            double originX = 0.0;
            double originY = 0.0;
            double rowHeight = 35.8;
            double colWidth = 35.8;
            double smallGap = 6.2;
            double rowGap = 6.2;
            double bigGap = 12.5;

            int index = 0;
            // Holds the width of the next non-standard key or blank space.
            double tempWidth = 0.0;

            //**************************** Esc
            for (int i = 0; i < 14; i++)
            {
                // Ids 0-13 run from x 0 to 546 in steps of 42.
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }

            tempWidth = colWidth;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, tempWidth, rowHeight));
            originX += tempWidth;
            // BigGap splits id 14 at x 588 from id 15 at 636.3.
            originX += bigGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;
            originX -= smallGap;
            originX += 18.2;
            originX = 0.0;
            originY += rowHeight + rowGap;

            //**************************** F-Keys
            tempWidth = 49.7;
            // Second row at y 42. Id 16 is 49.7 wide, so ids 17-28 start at 55.9 and the cursor
            // ends at 559.9.
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, tempWidth, rowHeight));
            originX += tempWidth;
            originX += smallGap;

            for (int i = 0; i < 12; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            // Skips 64 plus bigGap with no key added, leaving space that the tall id 43 from the
            // next row fills, from x 559.7 to 623.2. Id 29 then sits at 636.4.
            tempWidth = 64.0;
            originX += tempWidth;
            originX += bigGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;
            //////////////////////////
            // 2nd rows
            //// ` 1 2 3 4 5 6
            originX = 0;
            originY += rowHeight + rowGap;

            // Third row at y 84. Id 30 is 68.5 wide, so the loop starts at 74.7.
            tempWidth = 68.5;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, tempWidth, rowHeight));
            originX += tempWidth;
            originX += smallGap;

            for (int i = 0; i < 13; i++)
            {
                // The first twelve passes add ids 31-42, and index reaches 43 exactly on the
                // thirteenth. That pass neither moves x nor increments index. If 43 came on an
                // earlier pass, each remaining pass would add another id 43; if it never came, no
                // id 43 would exist.
                if (index == 43)
                {
                    // Id 43 is placed one row up at y 42 and shifted 19 left to x 559.7. It is
                    // 63.5 wide and 77.8 tall (two rows plus a gap), so it fills the space left in
                    // the second row and reaches down into this one.
                    Locations.Add(new KeyLayoutRectLocation(43, originX - 19, originY - rowHeight - rowGap, 63.5, (rowHeight * 2) + smallGap));
                }
                else
                {
                    Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                    originX += colWidth;
                    originX += smallGap;
                }
            }
            // The cursor is still 578.7 from id 42. Adding 57 and stepping index past 43 puts id
            // 44 at 635.7.
            originX += 57;
            index++;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;

            //4 1 5 6 7
            //3rd row Tab Q W E
            originX = 0;
            originY += rowHeight + rowGap;

            // Fourth row at y 126. Id 45 is 85 wide, then ids 46-59 run from x 91.2 to 637.2.
            tempWidth = 85.0;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, tempWidth, rowHeight));
            originX += tempWidth;
            originX += smallGap;

            for (int i = 0; i < 14; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }

            /////////////////////////
            // 4th row 1 
            originX = 0;
            originY += rowHeight + rowGap;
            // Last row at y 168, starting with three 44.7-wide keys, ids 60-62, at 0, 50.9 and
            // 101.8.
            tempWidth = 44.7;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, tempWidth, rowHeight));
            originX += tempWidth;
            originX += smallGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, tempWidth, rowHeight));
            originX += tempWidth;
            originX += smallGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, tempWidth, rowHeight));
            originX += tempWidth;
            originX += smallGap;

            // Id 63 is 227 wide at x 152.7, so ids 64-70 follow from 385.9 to 637.9 in steps of
            // 42.
            tempWidth = 227.0;
            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, tempWidth, rowHeight));
            originX += tempWidth;
            originX += smallGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;

            Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
            originX += colWidth;
            originX += smallGap;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, originX, originY, colWidth, rowHeight));
                originX += colWidth;
                originX += smallGap;
            }
            originX -= smallGap;
            originX += 18.2;
        }
    }
}

/*
 * Builds a fixed table of key rectangles for one keyboard layout and exposes it through the static
 * Locations list. The static constructor creates the list and then calls GenerateLayout, so the
 * list is filled once, before any code first reads Locations. GenerateLayout moves a baseX/baseY
 * cursor row by row. Each key is added at the cursor, and the cursor then advances by the key
 * width plus a 6.2 gap. Each new row resets baseX to 0 and moves baseY down by 42.0 (35.8 + 6.2).
 * GenerateLayout never clears the list, so calling it a second time would append a second copy of
 * every entry.
 */
using System.Windows;

namespace Galbetor.UI.KeyLayout.Mutation
{
    public class Standard85_JP_838
    {
        /// <summary>
        /// Shared by every reader of this class. Once the static constructor has run it holds 86
        /// entries, ids 0 to 85, and each entry's list index equals its id.
        /// </summary>
        public static System.Collections.Generic.List<IKeyLayoutLocation> Locations;

        static Standard85_JP_838()
        {
            // The list must exist before GenerateLayout runs, because GenerateLayout only appends
            // to it.
            Locations = new System.Collections.Generic.List<IKeyLayoutLocation>();
            GenerateLayout();
        }

        protected static void GenerateLayout()
        {
            // The cursor starts at the top-left corner. Keys default to 35.8 by 35.8, and the id
            // counter starts at 0 and goes up by one for each key added.
            double baseX = 0.0;
            double baseY = 0.0;
            double keyBoardWidth= 35.8;
            double keyBoardHeight = 35.8;
            int id = 0;
            // Id 0 is the only key placed before the gap sizes are declared. It sits alone at the
            // origin.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center,HorizontalAlignment.Center));
            
            // The same 6.2 gap is used between keys and between rows, so the pitch is 35.8 + 6.2 =
            // 42.0 in both directions.
            double keyBoardSpaceX = 6.2;
            double keyBoardSpaceY = 6.2;
            
            // Skips one empty key slot after id 0: 0 + 2 × 42.0 = 84.0, which is where id 1
            // starts.
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            
            // Ids 1 to 4 go at x = 84, 126, 168 and 210, leaving the cursor at 252.0.
            for (int x = 0; x < 4; x++)
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }
            // An extra 21.0 on top of the normal gap separates the groups. The next group, ids 5
            // to 8, starts at 252.0 + 21.0 = 273.0, and the one after, ids 9 to 12, starts at
            // 462.0.
            baseX += 21.0;
            for (int x = 0; x < 4; x++)
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }
            baseX += 21.0;
            for (int x = 0; x < 4; x++)
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }
            // Second row, y = 42.0: 14 keys with ids 13 to 26 at x = 0 to 546, leaving the cursor
            // at 14 × 42.0 = 588.0.
            baseX = 0.0;
            baseY += keyBoardHeight + keyBoardSpaceY;
            for (int x = 0; x < 14;x++)
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }
            
            double keyBoardWidthTmp = keyBoardWidth;
            keyBoardWidthTmp = keyBoardWidth;
            
            // Id 27 closes the second row at x = 588.0, so its right edge is at 623.8.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += 22.0;
            
            baseX -= keyBoardSpaceX;
            
            baseX +=18.2;
            
            // Third row, y = 84.0: id 28 is 49.7 wide, so the 12 standard keys after it (ids 29 to
            // 40) start at 49.7 + 6.2 = 55.9. The cursor ends at 55.9 + 12 × 42.0 = 559.9.
            baseX = 0.0;
            baseY += keyBoardHeight + keyBoardSpaceY;
            keyBoardWidthTmp = 49.7;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            for (int x = 0; x < 12;x++)
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }

            keyBoardWidthTmp = 63.5;
            // Id 41 starts at x = 559.9, is 63.5 wide and is 2 × 35.8 + 6.2 = 77.8 tall, so it
            // covers this row and the next. The fourth row adds no key of its own at that
            // position.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight * 2 + keyBoardSpaceY, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            
            // A 22.0 gap replaces the usual 6.2 here, placing id 42 at 559.9 + 63.5 + 22.0 =
            // 645.4.
            baseX += 22.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            
            // Fourth row, y = 126.0: id 43 is 68.0 wide, ids 44 to 55 start at 74.2, and the
            // cursor ends at 74.2 + 12 × 42.0 = 578.2.
            baseX = 0.0;
            baseY += keyBoardHeight + keyBoardSpaceY;
            keyBoardWidthTmp = 68.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            for (int x = 0; x < 12;x++)
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }
            keyBoardWidthTmp = 45.0;
            // Advances 45.0 without adding a key. With the 22.0 after it, id 56 lands at 578.2 +
            // 45.0 + 22.0 = 645.2.
            baseX += keyBoardWidthTmp;
            
            baseX += 22.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            
            // Fifth row, y = 168.0: id 57 is 93.0 wide, and ids 58 to 71 follow from x = 99.2.
            baseX = 0.0;
            baseY += keyBoardHeight + keyBoardSpaceY;
            keyBoardWidthTmp = 93.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            for (int x = 0; x < 14;x++)
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }
            
            // Bottom row, y = 210.0: ids 72, 73 and 74 are 52.0, 41.0 and 49.0 wide, at x = 0,
            // 58.2 and 105.4. Id 75 then sits at 160.6, and the cursor reaches 202.6.
            baseX = 0.0;
            baseY += keyBoardHeight + keyBoardSpaceY;
            keyBoardWidthTmp = 52.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            keyBoardWidthTmp = 41.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            keyBoardWidthTmp = 49.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;

            var tmpWidth = 184.0;
            // keyBoardSpaceY equals keyBoardSpaceX here (both 6.2), so this width is 184.0 + 35.8
            // + 6.2 = 226.0.
            var tmpWidth2 = tmpWidth + keyBoardWidth + keyBoardSpaceY;
            
            
            // Id 76 starts one pitch back, at 202.6 − 42.0 = 160.6, on top of id 75. It ends at
            // 160.6 + 226.0 = 386.6, the same x the cursor reaches after skipping 184.0 below.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX - keyBoardWidth - keyBoardSpaceX, baseY, tmpWidth2, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            // The cursor passes over the 184.0 span without adding a key here. The last entry in
            // the method fills that span.
            baseX += tmpWidth;
            
            baseX += keyBoardSpaceX;
            
            // Ids 77 to 80 go at 392.8, 434.8, 476.8 and 518.8. The loop that follows adds ids 81
            // to 83 at 560.8, 602.8 and 644.8, leaving the counter at 84.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            for (int x = 0; x < 3; x++ )
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }
            baseX -= keyBoardSpaceX;
            
            baseX +=18.2;
            // Id 84 is placed with literal values in the second row. Its x of 645.8 is 588.0 +
            // 35.8 + 22.0, just right of id 27, and its y of 42.0 is that row's top. The id is
            // written out, so it matches the list index only while the counter above ends at 84.
            Locations.Add(new KeyLayoutRectLocation(84, 645.8, keyBoardHeight + keyBoardSpaceY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            // Id 85 covers the 184.0 span the cursor skipped in the bottom row. Its x of 202.6 and
            // y of 210.0 repeat the cursor values there, so these literals have to be changed by
            // hand if any earlier width or gap changes.
            Locations.Add(new KeyLayoutRectLocation(85,  202.6, 210.0, 184, 35.8, VerticalAlignment.Center, HorizontalAlignment.Center));
        }
    }
}

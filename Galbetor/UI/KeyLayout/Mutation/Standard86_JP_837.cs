/*
 * Builds a fixed table of key rectangles into the static Locations list, which the static
 * constructor creates and fills once through GenerateLayout. GenerateLayout moves a baseX/baseY
 * cursor across six rows on a 42.0 pitch (a 35.8 key plus a 6.2 gap). At each new row it resets
 * baseX to 0 and adds 42.0 to baseY. Ids mostly come from a running counter, but the tall key of
 * the third row gets id 56 directly, and the counter later steps over 56. All 86 ids from 0 to 85
 * appear exactly once.
 */
using System.Windows;

namespace Galbetor.UI.KeyLayout.Mutation
{
    public class Standard86_JP_837
    {
        /// <summary>
        /// Holds 86 entries once built. List positions 42 to 56 do not match ids, because the tall
        /// key with id 56 is added at position 42. From id 57 on, position and id agree again.
        /// </summary>
        public static System.Collections.Generic.List<IKeyLayoutLocation> Locations;

        static Standard86_JP_837()
        {
            // The list must exist before GenerateLayout runs, because GenerateLayout only appends
            // to it.
            Locations = new System.Collections.Generic.List<IKeyLayoutLocation>();
            GenerateLayout();
        }

        protected static void GenerateLayout()
        {
            double baseX = 0.0;
            double baseY = 0.0;
            double keyBoardWidth= 35.8;
            double keyBoardHeight = 35.8;
            int id = 0;
            // Id 0 is the only key placed before the gap sizes are declared, alone at the origin.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center,HorizontalAlignment.Center));
            
            double keyBoardSpaceX = 6.2;
            double keyBoardSpaceY = 6.2;
            
            // Skips one empty slot after id 0: 2 × 42.0 = 84.0, which is where id 1 starts.
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            
            for (int x = 0; x < 4; x++)
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }
            // An extra 21.0 on top of the normal gap starts the next groups at 273.0 (ids 5 to 8)
            // and 462.0 (ids 9 to 12).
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
            baseX = 0.0;
            // Second row at y = 42.0: ids 13 to 26 at x = 0 to 546, leaving the cursor at 14 ×
            // 42.0 = 588.0.
            baseY += keyBoardHeight + keyBoardSpaceY;
            for (int x = 0; x < 14;x++)
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }
            
            double keyBoardWidthTmp = keyBoardWidth;

            // Id 27 sits at 588.0. The cursor then moves by 35.8 + 22.0, so id 28 lands at 645.8,
            // set apart from the rest of the row.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));  
            baseX += keyBoardWidthTmp;
            baseX += 22.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            baseX -= keyBoardSpaceX;
            
            baseX +=18.2;
            // Third row at y = 84.0: id 29 is 49.7 wide, and ids 30 to 41 follow from x = 55.9,
            // leaving the cursor at 55.9 + 12 × 42.0 = 559.9.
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

            keyBoardWidthTmp = 64.0;
            // The tall key starts at x = 559.9, is 64.0 wide and is 2 × 35.8 + 6.2 = 77.8 tall, so
            // it spans this row and the next. Its id 56 is written out and the counter is not
            // advanced, so id 42 goes to the next key.
            Locations.Add(new KeyLayoutRectLocation(56, baseX, baseY, keyBoardWidthTmp, keyBoardHeight * 2 + keyBoardSpaceY, VerticalAlignment.Center, HorizontalAlignment.Center));
            baseX += keyBoardWidthTmp;
            
            // A 22.0 gap replaces the usual 6.2, placing id 42 at 559.9 + 64.0 + 22.0 = 645.9.
            baseX += 22.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            
            // Fourth row at y = 126.0: id 43 is 69.5 wide. The counter enters the loop at 44, the
            // 12 keys start at 75.7 and take ids 44 to 55, and the cursor ends at 75.7 + 12 × 42.0
            // = 579.7.
            baseX = 0.0;
            baseY += keyBoardHeight + keyBoardSpaceY;
            keyBoardWidthTmp = 69.5;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            for (int x = 0; x < 12;x++)
            {
                if (id != 43)
                {
                    Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                    
                    baseX += keyBoardWidth;
                    baseX += keyBoardSpaceX;
                }
            }
            
            // Moves 67.0 without adding a key, to 646.7, past the tall key's right edge at 559.9 +
            // 64.0 = 623.9.
            baseX += 67.0;
            // Steps the counter from 56 to 57, because id 56 already belongs to the tall key.
            // Without this step two entries would carry id 56 and the highest id would be 84.
            id++;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            
            // Fifth row at y = 168.0: id 58 is 95.0 wide, and ids 59 to 72 follow from x = 95.0 +
            // 6.2 = 101.2.
            baseX = 0.0;
            baseY += keyBoardHeight + keyBoardSpaceY;
            keyBoardWidthTmp = 95.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            for (int x = 0; x < 14;x++)
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }
            
            // Bottom row at y = 210.0: ids 73, 74 and 75 are 52.0, 44.7 and 52.0 wide, at x = 0,
            // 58.2 and 109.1. Id 76 follows at 167.3, leaving the cursor at 209.3.
            baseX = 0.0;
            baseY += keyBoardHeight + keyBoardSpaceY;
            keyBoardWidthTmp = 52.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            keyBoardWidthTmp = 44.7;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            keyBoardWidthTmp = 52.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;

            var tmpWidth = 179.8;
            // The sum uses keyBoardSpaceY, which equals keyBoardSpaceX (6.2), giving 179.8 + 35.8
            // + 6.2 = 221.8.
            var tmpWidth2 = tmpWidth + keyBoardWidth + keyBoardSpaceY;
            
            
            // Id 77 starts one pitch back at 209.3 − 42.0 = 167.3, over id 76, and is 221.8 wide.
            // Id 78 starts at the cursor and is 179.8 wide, so both end at 389.1.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX - keyBoardWidth - keyBoardSpaceX, baseY, tmpWidth2, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            Locations.Add(new KeyLayoutRectLocation(id++, baseX , baseY, tmpWidth , keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            // The cursor passes over the span already taken by id 78. After the gap, the next key
            // starts at 389.1 + 6.2 = 395.3.
            baseX += tmpWidth;
            
            baseX += keyBoardSpaceX;
            
            // Ids 79 to 82 go at 395.3, 437.3, 479.3 and 521.3. The loop then adds ids 83 to 85 at
            // 563.3, 605.3 and 647.3, giving the highest id, 85.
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
        }
    }
}

/*
 * Builds a fixed table of 87 key rectangles, ids 0 to 86, into the static Locations list. The
 * static constructor creates the list and fills it once through GenerateLayout. GenerateLayout
 * moves a baseX/baseY cursor along six rows on a 42.0 pitch (a 35.8 key plus a 6.2 gap), adding
 * each key at the cursor. At each new row it resets baseX to 0 and raises baseY by 42.0. Keys
 * wider than 35.8 set keyBoardWidthTmp before being added. After the rows, three smaller 32.0 by
 * 23.0 entries are placed at literal coordinates in one column at x = 648.0. All ids come from a
 * single counter, so each entry's list index equals its id.
 */
using System.Windows;

namespace Galbetor.UI.KeyLayout.Mutation
{
    public class Standard87_ur_837
    {
        /// <summary>
        /// Holds 87 entries after the static constructor has run, with each entry's list index
        /// equal to its id.
        /// </summary>
        public static System.Collections.Generic.List<IKeyLayoutLocation> Locations;

        static Standard87_ur_837()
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
            // Id 0 is added at the origin before the gap sizes are declared.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center,HorizontalAlignment.Center));
            
            double keyBoardSpaceX = 6.2;
            double keyBoardSpaceY = 6.2;
            
            // Skips one empty slot after id 0, so id 1 starts at 2 × 42.0 = 84.0.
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
            // An extra 21.0 beyond the normal gap starts the later groups at 273.0 (ids 5 to 8)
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
            // Second row at y = 42.0 holds 13 standard keys, ids 13 to 25, leaving the cursor at
            // 13 × 42.0 = 546.0.
            baseX = 0.0;
            baseY += keyBoardHeight + keyBoardSpaceY;
            for (int x = 0; x < 13; x++)
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }

            // Id 26 spans two key widths and the gap between them, plus 0.5: 2 × 35.8 + 6.2 + 0.5
            // = 78.3. It therefore ends at 546.0 + 78.3 = 624.3.
            double keyBoardWidthTmp = keyBoardWidth * 2.0 + keyBoardSpaceX + 0.5;
            
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            baseX += keyBoardWidthTmp;
            // A 22.0 gap replaces the usual 6.2, placing id 27 at 624.3 + 22.0 = 646.3.
            baseX += 22.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            baseX -= keyBoardSpaceX;
            
            baseX +=18.2;
            // Third row at y = 84.0: id 28 is 49.7 wide, ids 29 to 40 follow from 55.9, and the
            // cursor reaches 559.9.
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

            keyBoardWidthTmp = 63.0;
            // Id 41 is 63.0 wide but only one row high (35.8), so the fourth row keeps its own key
            // at this end.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            baseX += keyBoardWidthTmp;
            
            // Id 42 lands at 559.9 + 63.0 + 22.0 = 644.9.
            baseX += 22.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            
            // Fourth row at y = 126.0: id 43 is 69.5 wide, and the 11 keys after it, ids 44 to 54,
            // start at 75.7. The cursor then stands at 75.7 + 11 × 42.0 = 537.7.
            baseX = 0.0;
            baseY += keyBoardHeight + keyBoardSpaceY;
            keyBoardWidthTmp = 69.5;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            for (int x = 0; x < 11;x++)
            {
                Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                
                baseX += keyBoardWidth;
                baseX += keyBoardSpaceX;
            }
            
            keyBoardWidthTmp = 85.0;
            // Id 55 is 85.0 wide at 537.7. With the 22.0 gap that follows, id 56 lands at 537.7 +
            // 85.0 + 22.0 = 644.7.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            
            baseX += 22.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidth;
            baseX += keyBoardSpaceX;
            
            // Fifth row at y = 168.0: id 57 is 93.0 wide, and the loop starts at x = 99.2.
            baseX = 0.0;
            baseY += keyBoardHeight + keyBoardSpaceY;
            keyBoardWidthTmp = 93.0;
            Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += keyBoardWidthTmp;
            baseX += keyBoardSpaceX;
            
            for (int x = 0; x < 13;x++)
            {
                // Pass 10, which adds id 68, makes a 78.0-wide key at x = 99.2 + 10 × 42.0 =
                // 519.2. This shifts ids 69 and 70 to 603.4 and 645.4. Every other pass adds a
                // 35.8-wide key on the normal pitch.
                if (x == 10)
                {
                    keyBoardWidthTmp = 78.0;
                    Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidthTmp, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                    
                    baseX += keyBoardWidthTmp;
                    baseX += keyBoardSpaceX;
                }
                else
                {
                    Locations.Add(new KeyLayoutRectLocation(id++, baseX, baseY, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                    
                    baseX += keyBoardWidth;
                    baseX += keyBoardSpaceX;
                }
            }
            
            // Bottom row at y = 210.0: ids 71, 72 and 73 are 52.0, 41.0 and 49.0 wide, at x = 0,
            // 58.2 and 105.4. Id 74 follows at 160.6, and the cursor reaches 202.6.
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
            // The sum uses keyBoardSpaceY, equal to keyBoardSpaceX at 6.2, giving 184.0 + 35.8 +
            // 6.2 = 226.0.
            var tmpWidth2 = tmpWidth + keyBoardWidth + keyBoardSpaceY;
            
            
            // Id 75 starts one pitch back at 160.6, over id 74, and is 226.0 wide. Id 76 starts at
            // 202.6 and is 184.0 wide, so both end at 386.6.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX - keyBoardWidth - keyBoardSpaceX, baseY, tmpWidth2, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            Locations.Add(new KeyLayoutRectLocation(id++, baseX , baseY, tmpWidth , keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
            baseX += tmpWidth;
            
            baseX += keyBoardSpaceX;
            
            // Ids 77 to 80 go at 392.8, 434.8, 476.8 and 518.8. The loop below then adds ids 81 to
            // 83 at 560.8, 602.8 and 644.8.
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
            
            // Overwrites the cursor and the default key size for the three small entries. These
            // assignments must stay after every row, because any key added later with
            // keyBoardWidth or keyBoardHeight would get 32.0 by 23.0.
            baseX = 648.0;
            keyBoardWidth = 32.0;
            keyBoardHeight = 23.0;
            
            // Ids 84 to 86 are stacked at x = 648.0 with y values of −39.5, −14.0 and 12.0. The
            // steps between them are 25.5 and 26.0, which is 2.5 and 3.0 more than their 23.0
            // height, and only the last has a positive y, inside the first row's 0 to 35.8 range.
            Locations.Add(new KeyLayoutRectLocation(id++, baseX , -39.5, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            Locations.Add(new KeyLayoutRectLocation(id++, baseX , -14.0, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            Locations.Add(new KeyLayoutRectLocation(id++, baseX  , 12.0, keyBoardWidth, keyBoardHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            
        }
    }
}

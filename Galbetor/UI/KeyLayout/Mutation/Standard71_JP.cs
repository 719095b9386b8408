/*
 * Builds the key rectangles for a five-row layout by the same cursor method as the other tables.
 * The static constructor creates Locations and fills it once. GenerateLayout adds each key's width
 * plus a 6.2 gap to currentX, then resets the cursor and moves down a 42 pitch for each new row.
 * Row 2 holds one key two rows tall, and row 3 jumps 57 units before its last key. A
 * post-incremented counter gives 71 entries whose IDs 0 to 70 match their list index.
 */
using System.Collections.Generic;
using System.Windows;

namespace Galbetor.UI.KeyLayout.Mutation
{
    public class Standard71_JP
    {
        /// <summary>
        /// Filled once by the static constructor. GenerateLayout only appends, so a second call
        /// would duplicate entries with IDs starting again at 0.
        /// </summary>
        public static List<IKeyLayoutLocation> Locations;

        static Standard71_JP()
        {
            // Created first because GenerateLayout only adds to it.
            Locations = new List<IKeyLayoutLocation>();
            GenerateLayout();
        }

        protected static void GenerateLayout()
        {
            #region Row 1

            double currentX = 0;
            double currentY = 0;
            // Standard keys are 35.8 square with 6.2 gaps, giving a 42 pitch in both directions.
            double keyWidth = 35.8;
            double keyHeight = 35.8;
            double keySpacingX = 6.2;
            double keySpacingY = 6.2;
            double specialSpacingX = 12.5;

            double widthUsed = 0;

            int currentID = 0;
            // Fourteen standard keys start at x = 0 to 546, and the cursor ends at 588.
            for (int i = 0; i < 14; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }

            // This key is standard width. It spans 588 to 623.8, and the 12.5 gap puts the last
            // key of the row at 636.3.
            widthUsed = keyWidth;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;

            currentX += specialSpacingX;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;

            currentX -= keySpacingX;//row is done becase there is a right margin too.
            currentX += 18.2;
            #endregion
            #region row 2

            currentX = 0;
            currentY += keyHeight + keySpacingY;
            widthUsed = 49.7;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;
            for (int i = 0; i < 12; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            // A height of keyHeight * 2 + keySpacingY = 77.8 makes this 64-wide key run from y =
            // 42 to 119.8, the bottom of row 3. It spans x 559.9 to 623.9, and the row's last key
            // lands at 636.4.
            widthUsed = 64;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight * 2 + keySpacingY, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;

            currentX += specialSpacingX;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;

            #endregion
            #region row 3

            currentX = 0;
            currentY += keyHeight + keySpacingY;

            widthUsed = 69.5;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            // Twelve keys starting at 75.7 bring the cursor to 579.7.
            for (int i = 0; i < 12; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            currentX += 57;//compensate for the fact that this row has 1 less keys
            // After the 57 jump this key sits at 636.7, within 0.4 of the right-hand keys of rows
            // 1 and 2.
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;
            #endregion
            #region row 4

            currentX = 0;
            currentY += keyHeight + keySpacingY;

            // An 85 key plus a 6.2 gap starts fourteen standard keys at 91.2, so the last is at
            // 637.2. This row has no separate right-hand key.
            widthUsed = 85;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;
            for (int i = 0; i < 14; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            #endregion
            #region row 5

            currentX = 0;
            currentY += keyHeight + keySpacingY;
            // widthUsed stays 44.7 for the next two adds, so the three 44.7 keys sit at 0, 50.9
            // and 101.8.
            widthUsed = 44.7;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            // The 227-wide key spans 152.7 to 379.7, which leaves four standard keys at 385.9,
            // 427.9, 469.9 and 511.9.
            widthUsed = 227;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;

            #endregion
            #region arrows
            // The arrows stay on row 5 (y = 168) at 553.9, 595.9 and 637.9, so the last one sits
            // under row 4's key at 637.2.
            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            #endregion
            currentX -= keySpacingX;//row is done becase there is a right margin too.
            currentX += 18.2;
        }
    }
}

/*
 * Builds the key rectangles for a six-row layout with a separate top row, using 28.8 keys and 5.2
 * gaps for a 34 pitch. The static constructor creates Locations and fills it once. GenerateLayout
 * moves a cursor across each row, adding width plus gap per key and larger fixed gaps between
 * groups, then resets the cursor and steps down. Row 2 contains a key two rows tall that reaches
 * the bottom of row 3. A post-incremented counter gives 90 entries whose IDs 0 to 89 match their
 * list index.
 */
using System.Collections.Generic;
using System.Windows;

namespace Galbetor.UI.KeyLayout.Mutation
{
    public class Standard87_JP
    {
        /// <summary>
        /// Filled once by the static constructor. GenerateLayout appends, so a repeat call would
        /// add duplicates with IDs starting again at 0.
        /// </summary>
        public static List<IKeyLayoutLocation> Locations;

        static Standard87_JP()
        {
            // Must exist before GenerateLayout, which only adds to it.
            Locations = new List<IKeyLayoutLocation>();
            GenerateLayout();
        }

        protected static void GenerateLayout()
        {
            #region F row

            double currentX = 0;
            double currentY = 0;
            // Keys are 28.8 with 5.2 gaps, so the pitch is 34 across and down.
            double keyWidth = 28.8;
            double keyHeight = 28.8;
            double keySpacingX = 5.2;
            double keySpacingY = 5.2;

            // Width of the current non-standard key, reassigned before each new width.
            double widthUsed = 0;

            int currentID = 0;
            // A lone key at 0 is followed by a 31.2 gap, wider than the 26.2 between later groups,
            // so the first group of four starts at 60.
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += 31.2;

            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            // Removing the loop's trailing 5.2 and adding 26.2 starts the groups at 60, 217 and
            // 374. The later 18.2 gap starts the three-key block at 523.
            currentX -= keySpacingX;
            currentX += 26.2;

            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            currentX -= keySpacingX;
            currentX += 26.2;

            for(int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            currentX -= keySpacingX;
            currentX += 18.2;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            #endregion
            #region row 1
            // Row 1 is at y = 48 (28.8 + 19.2), and the later rows are 34 apart.
            currentX = 0;
            currentY += keyHeight + 19.2;

            // Fifteen standard keys run from 0 to 504.8, and the 18.2 gap puts the three-key block
            // at 523, 557 and 591, matching the top row.
            for (int i = 0; i < 15; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            currentX -= keySpacingX;
            currentX += 18.2;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            currentX -= keySpacingX;
            currentX += 18.2;
            #endregion
            #region row 2

            currentX = 0;
            currentY += keyHeight + keySpacingY;
            // A 42.7 key plus a 5.2 gap starts twelve keys at 47.9, leaving the cursor at 455.9.
            widthUsed = 42.7;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            for (int i = 0; i < 12; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }

            widthUsed = 49;
            // A height of 28.8 * 2 + 5.2 = 62.8 makes this 49-wide key span y 82 to 144.8, the
            // bottom of row 3. It ends at x 504.9, so the block after the 18.2 gap starts at
            // 523.1.
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight * 2 + keySpacingY, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;

            currentX += 18.2;
            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            currentX -= keySpacingX;
            currentX += 18.2;
            #endregion
            #region row 3

            currentX = 0;
            currentY += keyHeight + keySpacingY;
            // A 52.5 key plus a 5.2 gap starts twelve keys at 57.7, and this row holds only these
            // thirteen keys.
            widthUsed = 52.5;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            for (int i = 0; i < 12; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            #endregion
            #region row 4

            currentX = 0;
            currentY += keyHeight + keySpacingY;
            // A 71.5 key plus a 5.2 gap starts eleven keys at 76.7, and the 55 key then spans
            // 450.7 to 505.7.
            widthUsed = 71.5;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            for (int i = 0; i < 11; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }

            widthUsed = 55;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            // The 52.6 gap sets the single key at 558.3, above the middle arrow at 558.2.
            currentX += 52.6;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;

            currentX += 52.6;
            #endregion
            #region row 5
            currentX = 0;
            // keySpacingX and keySpacingY are both 5.2, so this row still lands 34 below row 4, at
            // y = 184.
            currentY += keyHeight + keySpacingX;
            // Keys in order: a 47.7 key at 0, a standard key at 52.9, a 47.7 key at 86.9, then the
            // 170 key from 139.8 to 309.8.
            widthUsed = 47.7;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;

            widthUsed = 47.7;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            widthUsed = 170;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            // Four standard keys at 315, 349, 383 and 417 leave the cursor at 451 for the closing
            // 55 key, which ends at 506.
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

            widthUsed = 55;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;

            // No gap follows the 55 key, so the 18.2 alone sets the first arrow at 524.2.
            currentX += 18.2;
            #endregion
            #region arrows
            // The arrows stay on row 5 at 524.2, 558.2 and 592.2, and take the last IDs, up to 89.
            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            currentX -= keySpacingX;//row is done becase there is a right margin too.
            currentX += 18.2;
            #endregion
        }
    }
}

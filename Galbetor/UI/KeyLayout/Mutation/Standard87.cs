/*
 * Builds the key rectangles for a six-row layout with a separate top row, using 28.8 keys and 5.2
 * gaps for a 34 pitch. The static constructor creates Locations and fills it once through
 * GenerateLayout. GenerateLayout moves a cursor rightward, adding each key's width and gap, and
 * inserts larger fixed gaps between key groups and before a three-key right-hand block. A 19.2 gap
 * separates the top row from the rows below, which are 34 apart. A post-incremented counter gives
 * 87 entries whose IDs 0 to 86 match their list index.
 */
using System.Collections.Generic;
using System.Windows;

namespace Galbetor.UI.KeyLayout.Mutation
{
    public class Standard87
    {
        /// <summary>
        /// Filled once by the static constructor. GenerateLayout appends, so calling it again would
        /// add duplicates with IDs starting again at 0.
        /// </summary>
        public static List<IKeyLayoutLocation> Locations;

        static Standard87()
        {
            // Must be created before GenerateLayout, which only calls Add on it.
            Locations = new List<IKeyLayoutLocation>();
            GenerateLayout();
        }

        protected static void GenerateLayout()
        {
            #region F row

            double currentX = 0;
            double currentY = 0;
            // Keys are 28.8 with 5.2 gaps, a 34 pitch. Wide keys here pass their widths as
            // literals to both the constructor and the cursor, so each width must be changed in
            // both places together.
            double keyWidth = 28.8;
            double keyHeight = 28.8;
            double keySpacingX = 5.2;
            double keySpacingY = 5.2;

            int currentID = 0;
            // A lone key at 0 is followed by a 26.2 gap, which puts the first group of four at 55.
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += 26.2;

            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            // Subtracting the loop's trailing 5.2 and adding 26.2 makes the gap between groups
            // exactly 26.2, so the groups start at 55, 212 and 369.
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

            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            // An 18.2 gap places the three-key block at 518, 552 and 586.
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
            // Row 1 sits at y = 28.8 + 19.2 = 48, and the later rows follow at 82, 116, 150 and
            // 184.
            currentX = 0;
            currentY += keyHeight + 19.2;

            for (int i = 0; i < 13; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            // The 56.6 key at 442 ends at 498.6, and the 18.2 gap puts the three-key block at
            // 516.8, 550.8 and 584.8, about 1.2 left of the top row's block.
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 56.6, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 56.6;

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
            // A 42.7 key plus a 5.2 gap starts twelve keys at 47.9. The closing 42.7 key spans
            // 455.9 to 498.6, the same right edge as row 1, so the block again starts at 516.8.
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 42.7, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 42.7;
            currentX += keySpacingX;

            for (int i = 0; i < 12; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 42.7, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 42.7;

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
            // A 62.5 key plus a 5.2 gap starts eleven keys at 67.7. The 56.6 key then ends at
            // 498.3, and the row has no keys further right.
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 62.5, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 62.5;
            currentX += keySpacingX;

            for (int i = 0; i < 11; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 56.6, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 56.6;
            currentX += 133.4;
            #endregion
            #region row 4
            currentX = 0;
            currentY += keyHeight + keySpacingY;

            // A 76.4 key plus a 5.2 gap starts ten keys at 81.6. The second 76.4 key spans 421.6
            // to 498.
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 76.4, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 76.4;
            currentX += keySpacingX;

            for (int i = 0; i < 10; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 76.4, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 76.4;

            // The 52.6 gap sets this single key at 550.6, 0.2 left of the middle key of row 1's
            // three-key block.
            currentX += 52.6;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;

            currentX += 52.6;
            #endregion
            #region row 5
            currentX = 0;
            currentY += keyHeight + keySpacingY;
            // Three 37.7 keys advance 42.9 each, and then the 198 key spans 128.7 to 326.7. Four
            // more 37.7 keys start at 331.9, and the last of them ends at 498.3.
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 37.7, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 37.7;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 37.7, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 37.7;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 37.7, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 37.7;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 198, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 198;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 37.7, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 37.7;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 37.7, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 37.7;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 37.7, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 37.7;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, 37.7, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += 37.7;

            // No 5.2 gap follows the last 37.7 key, so the 18.2 alone sets the first arrow at
            // 516.5.
            currentX += 18.2;
            #endregion
            #region arrows
            // The arrows share row 5 (y = 184) at 516.5, 550.5 and 584.5, so the middle one sits
            // under the row 4 key at 550.6.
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

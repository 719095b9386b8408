/*
 * Builds the key rectangles for one fixed five-row keyboard layout. The static constructor creates
 * the shared Locations list and fills it once through GenerateLayout before any code can read it.
 * GenerateLayout walks the rows top to bottom. In each row it moves a cursor currentX rightward by
 * each key's width plus a gap, then resets the cursor and moves currentY down by one key height
 * plus a gap. A post-incremented counter numbers the keys, so the list holds 68 entries whose IDs
 * 0 to 67 equal their list index. Every key is centered vertically and horizontally.
 */
using System.Collections.Generic;
using System.Windows;

namespace Galbetor.UI.KeyLayout.Mutation
{
    public class Standard68
    {
        /// <summary>
        /// Filled only by the static constructor. GenerateLayout appends rather than replaces, so
        /// calling it a second time would add another full set with IDs starting again at 0.
        /// </summary>
        public static List<IKeyLayoutLocation> Locations;

        static Standard68()
        {
            // The list must exist before GenerateLayout runs, because every step of it calls
            // Locations.Add.
            Locations = new List<IKeyLayoutLocation>();
            GenerateLayout();
        }

        protected static void GenerateLayout()
        {
            #region Row 1

            // Layout units: a standard key is 35.8 square, and keys advance by a 42 pitch (35.8 +
            // 6.2) both across and down, so row n sits at y = 42 * n.
            double currentX = 0;
            double currentY = 0;
            double keyWidth = 35.8;
            double keyHeight = 35.8;
            double keySpacingX = 6.2;
            double keySpacingY = 6.2;
            // This gap replaces the normal 6.2 before the separate right-hand key in rows 1 to 3.
            double specialSpacingX = 12.5;

            // Holds the width of the wide key being placed, and is reassigned before each new
            // width.
            double widthUsed = 0;

            // Post-incremented at each Add, so IDs follow placement order from 0 and match the
            // list index.
            int currentID = 0;
            // Thirteen standard keys start at x = 0, 42, ..., 504, and the cursor ends at 546.
            for (int i = 0; i < 13; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }

            // This 71.6-wide key spans 546 to 617.6. Adding 12.5 with no 6.2 gap puts the next key
            // at 630.1.
            widthUsed = 71.6;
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

            // Each row restarts at the left edge and moves down one 42 pitch.
            currentX = 0;
            currentY += keyHeight + keySpacingY;
            // A 49.7 key plus a 6.2 gap starts the standard keys at 55.9, and twelve of them bring
            // the cursor to 559.9.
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
            // This 57.7 key ends at 617.6, the same right edge as row 1's wide key, so the last
            // key again lands at 630.1.
            widthUsed = 57.7;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;

            currentX += specialSpacingX;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;
            #endregion
            #region row 3

            currentX = 0;
            currentY += keyHeight + keySpacingY;

            // A 69.5 key plus a 6.2 gap starts eleven standard keys at 75.7, leaving the cursor at
            // 537.7.
            widthUsed = 69.5;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            for (int i = 0; i < 11; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }
            // This 78.6 key ends at 616.3, so the key after the 12.5 gap lands at 628.8 rather
            // than 630.1.
            widthUsed = 78.6;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;

            currentX += specialSpacingX;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;
            #endregion
            #region row 4

            currentX = 0;
            currentY += keyHeight + keySpacingY;

            // An 88.4 key plus a 6.2 gap starts ten standard keys at 94.6, leaving the cursor at
            // 514.6 for the 66-wide key.
            widthUsed = 88.4;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;
            for (int i = 0; i < 10; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
                currentX += keyWidth;
                currentX += keySpacingX;
            }

            widthUsed = 66;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            // These two keys use the normal gap after the 66 key and land at 586.8 and 628.8,
            // directly above the second and third arrow keys.
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;


            #endregion
            #region row 5

            currentX = 0;
            currentY += keyHeight + keySpacingY;
            // Three 44.7 keys advance 50.9 each, at 0, 50.9 and 101.8. The second and third reuse
            // widthUsed because it is not reassigned between them.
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

            // The 251-wide key spans 152.7 to 403.7.
            widthUsed = 251;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            // Resetting widthUsed is required here, or this key would take the 251 width.
            widthUsed = 44.7;
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, widthUsed, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += widthUsed;
            currentX += keySpacingX;

            // Two standard keys at 460.8 and 502.8 leave the cursor at 544.8 for the arrows.
            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;

            Locations.Add(new KeyLayoutRectLocation(currentID++, currentX, currentY, keyWidth, keyHeight, VerticalAlignment.Center, HorizontalAlignment.Center));
            currentX += keyWidth;
            currentX += keySpacingX;
            #endregion
            #region arrows
            // The arrows continue on row 5 (y = 168) at 544.8, 586.8 and 628.8 instead of forming
            // a row of their own.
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

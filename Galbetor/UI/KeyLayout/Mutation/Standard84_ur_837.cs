/*
 * Computes key rectangles for a keyboard layout in six rows, filled once by the static constructor
 * into the shared Locations list. Within a row a running startLeft advances by each key's width
 * plus a 6.2 gap. Between rows startTop advances by 42 (35.8 + 6.2). Entries are indexed 0 to 83
 * in generation order. Wider keys use literal widths, and a 22-unit gap sets the single right-hand
 * key of the number row and the next two rows apart from the main block.
 */
using DynamicData;
using DynamicData.Kernel;
using Galbetor.Utility;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Galbetor.UI.KeyLayout.Mutation
{
    public class Standard84_ur_837
    {
        /// <summary>
        /// x, y, w, h
        /// </summary>
        public static List<IKeyLayoutLocation> Locations;

        static Standard84_ur_837()
        {



            Locations = new List<IKeyLayoutLocation>();
            GenerateLayout();
        }

        protected static void GenerateLayout()
        {
            var startTop = 0.0;
            var startLeft = 0.0;
            var normalWidth = 35.8;
            var normalHeight = 35.8;
            // rowMargin is the horizontal gap between keys and colMargin the vertical gap between
            // rows. Both are 6.2, so a normal key plus its gap takes 42.
            var rowMargin = 6.2;
            var colMargin = 6.2;
            var largeMargin = 22.0;
            var width = 0.0;
            var height = 35.8;
            var index = 0;
            width = normalWidth;

            //esc row
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += normalWidth; startLeft += rowMargin;

            // Skips one key slot with no entry, so the first four-key group starts at 84 after the
            // key at 0 (index 0).
            startLeft += normalWidth; startLeft += rowMargin;

            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
                startLeft += normalWidth; startLeft += rowMargin;
            }
            // An extra 21 separates the groups: the first ends at 252, so the second starts at 273
            // and the third at 462. That gives 13 entries, indices 0 to 12.
            startLeft += 21;
            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
                startLeft += normalWidth; startLeft += rowMargin;
            }
            startLeft += 21;
            for (int i = 0; i < 4; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
                startLeft += normalWidth; startLeft += rowMargin;
            }

            //number row

            startLeft = 0;
            // Number row at top 42: 13 keys from left 0 in 42 steps (indices 13 to 25), then a key
            // of 2 * 35.8 + 6.2 + 0.5 = 78.1 at 546 (index 26).
            startTop += height; startTop += colMargin;
            for (int i = 0; i < 13; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
                startLeft += normalWidth; startLeft += rowMargin;
            }
            width = normalWidth * 2 + rowMargin + 0.5;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += width;
            // The right-hand key lands at 546 + 78.1 + 22 = 646.1 (index 27).
            startLeft += largeMargin;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, normalWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += normalWidth;
            startLeft += rowMargin;
            startLeft -= rowMargin;
            startLeft += 18.2;
            //Row 1
            startLeft = 0;
            startTop += height; startTop += colMargin;
            // Row at top 84: a 49.7 key, twelve normal keys from 55.9 (indices 29 to 40), a 63 key
            // at 559.9, and the right-hand key at 644.9 (index 42).
            width = 49.7;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += width;
            startLeft += rowMargin;

            for (int i = 0; i < 12; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, normalWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
                startLeft += normalWidth; startLeft += rowMargin;
            }
            width = 63;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += width;
            startLeft += largeMargin;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, normalWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += normalWidth;
            startLeft += rowMargin;

            startLeft = 0;
            //Row 2
            startTop += height; startTop += colMargin;
            // Row at top 126: a 69.5 key, eleven normal keys from 75.7 (indices 44 to 54), an 85
            // key at 537.7, and the right-hand key at 644.7 (index 56).
            width = 69.5;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += width;
            startLeft += rowMargin;

            for (int i = 0; i < 11; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, normalWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
                startLeft += normalWidth; startLeft += rowMargin;
            }
            width = 85;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += width;
            startLeft += largeMargin;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, normalWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += normalWidth;
            startLeft += rowMargin;

            startLeft = 0;
            //Row 3
            startTop += height; startTop += colMargin;
            // Row at top 168 has no right-hand single key: a 93 key, then 13 loop entries from
            // 99.2 (indices 58 to 70).
            width = 93;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += width;
            startLeft += rowMargin;

            for (int i = 0; i < 13; i++)
            {
                // The eleventh loop entry (index 68) is 78 wide at 519.2, which pushes the last
                // two normal keys to 603.4 and 645.4.
                if (i == 10)
                {
                    width = 78;
                    Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
                    startLeft += width;
                    startLeft += rowMargin;
                    continue;
                }
                Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, normalWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
                startLeft += normalWidth; startLeft += rowMargin;
            }
            //Row 4
            startLeft = 0;
            startTop += height; startTop += colMargin;
            // Bottom row at top 210 begins with keys 52, 41 and 49 wide at 0, 58.2 and 105.4, then
            // a normal key at 160.6 (index 74).
            width = normalWidth + 16.2;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += width;
            startLeft += rowMargin;

            width = 41;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += width;
            startLeft += rowMargin;

            width = normalWidth + 13.2;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += width;
            startLeft += rowMargin;

            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, normalWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += normalWidth;
            startLeft += rowMargin;

            width = 184;
            // 184 + 35.8 + 6.2 = 226.
            var barWidth = width + normalWidth + rowMargin;
            // Index 75 starts back at the previous key's left, 160.6, and reaches 386.6. It
            // therefore overlaps both index 74 and the 184-wide index 76 at 202.6, and all three
            // stay in the list.
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft - normalWidth - rowMargin, startTop, barWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += width;
            startLeft += rowMargin;

            // The remaining seven normal keys run from 392.8 in 42 steps to 644.8 (indices 77 to
            // 83), for 84 entries in all.
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, normalWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += normalWidth;
            startLeft += rowMargin;

            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, normalWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += normalWidth;
            startLeft += rowMargin;

            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, normalWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += normalWidth;
            startLeft += rowMargin;

            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, normalWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startLeft += normalWidth;
            startLeft += rowMargin;

            for (int i = 0; i < 3; i++)
            {
                Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, normalWidth, height, VerticalAlignment.Center, HorizontalAlignment.Center));
                startLeft += normalWidth; startLeft += rowMargin;
            }
            startLeft -= rowMargin;
            startLeft += 18.2;
        }
    }
}

/*
 * Builds a fixed list of six button locations stacked vertically, filled once by the static
 * constructor into the shared Locations list. Each is 240 wide and 40 high, centered both ways, at
 * left 0.
 */
using DynamicData;
using DynamicData.Kernel;
using Galbetor.Utility;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Galbetor.UI.KeyLayout.Mutation
{
    public class Mouse6
    {
        /// <summary>
        /// x, y, w, h
        /// </summary>
        public static List<IKeyLayoutLocation> Locations;

        static Mouse6()
        {
            Locations = new List<IKeyLayoutLocation>();
            GenerateLayout();
        }

        protected static void GenerateLayout()
        {
            var startTop = 0.0;
            var startLeft = 0.0;
            // Width spans six 40-unit cells, and each location's index equals its position in the
            // list.
            var width = 40 * 6;
            var height = 40;
            var margin = 10;
            var index = 0;

            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            // Each step adds the height plus a 10-unit gap, so tops run 0, 50, 100, 150, 200 and
            // 250 for indices 0 through 5.
            startTop += height; startTop += margin;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startTop += height; startTop += margin;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startTop += height; startTop += margin;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startTop += height; startTop += margin;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startTop += height; startTop += margin;
            Locations.Add(new KeyLayoutRectLocation(index++, startLeft, startTop, width, height, VerticalAlignment.Center, HorizontalAlignment.Center));
            startTop += height; startTop += margin;
        }
    }
}

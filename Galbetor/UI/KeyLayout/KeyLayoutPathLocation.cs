/*
 * Adds a fixed border geometry to a rectangular key location. Offset, position, size and alignment
 * all go to the base constructor, and the path is set once in the constructor and never changed.
 */
using System.Windows;
using System.Windows.Media;

namespace Galbetor.UI.KeyLayout
{
    public class KeyLayoutPathLocation : KeyLayoutRectLocation
    {
        public KeyLayoutPathLocation(int offset, double x, double y, double width, double height, Geometry path, VerticalAlignment vertical = VerticalAlignment.Center,
            HorizontalAlignment horizontal = HorizontalAlignment.Center) : base(offset, x, y, width, height, vertical, horizontal)
        {
            BorderPath = path;
        }

        public Geometry BorderPath { get;}
    }
}

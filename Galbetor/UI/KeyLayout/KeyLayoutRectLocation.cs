/*
 * Immutable placement of one key in a layout: an offset, a rectangle, and a content alignment that
 * defaults to centred on both axes.
 */
using System.Windows;

namespace Galbetor.UI.KeyLayout
{
    public class KeyLayoutRectLocation : IKeyLayoutLocation
    {
        public Rect Location { get; }
        public int Offset { get; }
        public VerticalAlignment Vertical { get; }
        public HorizontalAlignment Horizontal { get; }
        
        public KeyLayoutRectLocation(
            int offset,
            double x, double y, double width, double height,
            VerticalAlignment vertical = VerticalAlignment.Center,
            HorizontalAlignment horizontal = HorizontalAlignment.Center
            )
        {
            this.Offset = offset;
            // System.Windows.Rect rejects a negative width or height with an ArgumentException.
            this.Location = new Rect(x, y, width, height);
            this.Vertical = vertical;
            this.Horizontal = horizontal;
        }
    }
}

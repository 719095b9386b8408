using System.Windows.Media;
using Galbetor.Database;

namespace Galbetor.UI.KeyLayout
{
    /// <summary>
    /// The colours last chosen for a lighting effect, kept in LiteDB.
    /// </summary>
    public class ColorHistory : BaseModel
    {
        public int Effect { get; set; }

        public int Channel { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public byte RAlt { get; set; }

        public byte GAlt { get; set; }

        public byte BAlt { get; set; }

        public Color CreateColor() => Color.FromRgb(R, G, B);

        public Color CreateAltColor() => Color.FromRgb(RAlt, GAlt, BAlt);
    }
}

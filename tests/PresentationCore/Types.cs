// Test helper: the PresentationCore types the program's protocol code uses or names, for Mono.
namespace System.Windows.Input
{
    /// <summary>
    /// The declared order fixes the values, from Left = 0 through XButton2 = 4.
    /// </summary>
    public enum MouseButton { Left, Middle, Right, XButton1, XButton2 }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        /// <summary>
        /// Alpha is set to 0xff, so this colour equals a FromArgb colour only when alpha there is
        /// 0xff too.
        /// </summary>
        public static Color FromRgb(byte r, byte g, byte b) => new Color { A = 0xff, R = r, G = g, B = b };

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public static bool operator ==(Color x, Color y) => x.Equals(y);

        public static bool operator !=(Color x, Color y) => !x.Equals(y);

        /// <summary>
        /// All four channels are compared, alpha included.
        /// </summary>
        public override bool Equals(object obj) => obj is Color c && c.A == A && c.R == R && c.G == G && c.B == B;

        /// <summary>
        /// Packs ARGB into one int. With A of 0x80 or more the result is negative; for example,
        /// FromRgb(0x11, 0x22, 0x33) gives 0xFF112233 as a negative int.
        /// </summary>
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
    }
}

namespace System.Windows.Media
{
    public abstract class ImageSource { }
}

namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        /// <summary>
        /// The Uri is ignored, and no image is loaded.
        /// </summary>
        public BitmapImage(Uri uriSource) { }
    }
}

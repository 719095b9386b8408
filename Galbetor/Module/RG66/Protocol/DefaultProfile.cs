namespace Galbetor.Module.RG66.Protocol
{
    /// <summary>
    /// The receiver's profile a new or lost profile starts from: its 25-byte lighting block (the
    /// layout is told in Lighting).
    /// </summary>
    public static class DefaultProfile
    {
        public static readonly byte[] Raw =
        {
            // channel 0: static, red, blue
            0x01, 0xFF, 0x00, 0x00, 0x00, 0x00, 0xFF,
            // channel 1: static, red, blue
            0x01, 0xFF, 0x00, 0x00, 0x00, 0x00, 0xFF,
            // speed 2, no random colour, all five mouse buttons lit, USB backlight on
            0x02, 0x00, 0x1F, 0x01,
            // low-battery warning on; its colours red and orange
            0x01, 0xFF, 0x00, 0x00, 0xFF, 0x80, 0x00,
        };
    }
}

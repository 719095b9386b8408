namespace Galbetor.Module.KG828URJP
{
    /// <summary>
    /// Codes of the key event packet, as the siblings read them.
    /// </summary>
    public enum DeviceButtonCode : ushort
    {
        Fn = 0x0000,
    }

    /// <summary>
    /// Fn combinations the keyboard reports: GameMode turns game mode off and NormalMode turns it
    /// on; Brightness steps the lighting brightness.
    /// </summary>
    public enum VirtualButtonCode : ushort
    {
        GameMode = 0x0224,
        NormalMode = 0x0225,
        Brightness = 0x0C03,
    }
}

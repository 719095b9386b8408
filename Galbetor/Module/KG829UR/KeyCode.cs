namespace Galbetor.Module.KG829UR
{
    /// <summary>
    /// Codes of the key event packet, as the siblings read them.
    /// </summary>
    public enum KG_FUNC_KEY_CODE : ushort
    {
        KEY_FN_1 = 0x0000,
    }

    /// <summary>
    /// Fn combinations the keyboard reports: LED_Effect_Switch turns game mode off and WIN_Lock
    /// turns it on.
    /// </summary>
    public enum KG_DIV_KEY_CODE : ushort
    {
        LED_Effect_Switch = 0x0224,
        WIN_Lock = 0x0225,
    }

    public enum KG_RGB_KEY_CODE : ushort
    {
        RGB_BR_SWITCH = 0x0C03,
    }
}

using System.Collections.Generic;
using Legion.Haller;

namespace Galbetor.UI.KeyAction.Keyboard
{
    /// <summary>
    /// A keyboard key given by its USB HID usage, which is its Scancode, and named after it with
    /// the labels the key views know. Under the Japanese culture the keys of the JIS layout carry
    /// their JIS labels.
    /// </summary>
    public class KBAction : KBBaseAction
    {
        private static readonly Dictionary<byte, string> Names = new Dictionary<byte, string>
        {
            { 0x28, "Enter" }, { 0x29, "Esc" }, { 0x2A, "Backspace" }, { 0x2B, "Tab" }, { 0x2C, "Space" },
            { 0x2D, "-" }, { 0x2E, "=" }, { 0x2F, "[" }, { 0x30, "]" }, { 0x31, "\\" }, { 0x32, "#" },
            { 0x33, ";" }, { 0x34, "'" }, { 0x35, "`" }, { 0x36, "," }, { 0x37, "." }, { 0x38, "/" },
            { 0x39, "Caps Lock" }, { 0x46, "Prnt Scrn" }, { 0x47, "Scroll Lock" }, { 0x48, "Pause" },
            { 0x49, "Insert" }, { 0x4A, "Home" }, { 0x4B, "Page Up" }, { 0x4C, "Delete" }, { 0x4D, "End" },
            { 0x4E, "Page Down" }, { 0x4F, "Right" }, { 0x50, "Left" }, { 0x51, "Down" }, { 0x52, "Up" },
            { 0x53, "NL" }, { 0x54, "Num /" }, { 0x55, "Num *" }, { 0x56, "Num -" }, { 0x57, "Num +" },
            { 0x58, "Num Enter" }, { 0x62, "Num 0" }, { 0x63, "Num ." }, { 0x64, "\\" }, { 0x65, "Application" },
            { 0x87, "\\" }, { 0x88, "Kana" }, { 0x89, "¥" }, { 0x8A, "変換" }, { 0x8B, "無変換" },
            { 0xE0, "Control" }, { 0xE1, "Shift" }, { 0xE2, "Alt" }, { 0xE3, "L-Windows" },
            { 0xE4, "Control" }, { 0xE5, "Shift" }, { 0xE6, "Alt" }, { 0xE7, "R-Windows" },
        };

        private static readonly Dictionary<byte, string> JisNames = new Dictionary<byte, string>
        {
            { 0x2E, "^" }, { 0x2F, "@" }, { 0x30, "[" }, { 0x32, "]" }, { 0x34, ":" }, { 0x35, "半角/全角" },
        };

        public KBAction(byte[] code, bool usbHid = true) : base(code, NameOf(code[0]))
        {
        }

        /// <summary>
        /// The label of a HID usage: letters, digits, F1 to F12 and the numeric pad by rule, the
        /// others from the tables, and an unknown usage as its hex value.
        /// </summary>
        public static string NameOf(byte usage)
        {
            if (usage >= 0x04 && usage <= 0x1D) return ((char)('A' + usage - 0x04)).ToString();
            if (usage >= 0x1E && usage <= 0x26) return (usage - 0x1D).ToString();
            if (usage == 0x27) return "0";
            if (usage >= 0x3A && usage <= 0x45) return "F" + (usage - 0x39);
            if (usage >= 0x59 && usage <= 0x61) return "Num " + (usage - 0x58);
            if (Internationalization.CurrentCultureName == "ja" && JisNames.TryGetValue(usage, out var jis)) return jis;
            return Names.TryGetValue(usage, out var name) ? name : usage.ToString("X2");
        }

        internal static string NameOfDeviceCode(byte[] code)
        {
            switch (code[1])
            {
                case 0x00:
                case 0x08:
                    return NameOf(code[0]);
                case 0x06:
                    switch (code[0])
                    {
                        case 0x02: return Internationalization.FindString("Legion.Keyboard.PlayPause");
                        case 0x03: return Internationalization.FindString("Legion.Keyboard.NextTrack");
                        case 0x04: return Internationalization.FindString("Legion.Keyboard.PreviouseTrack");
                        case 0x06: return Internationalization.FindString("Legion.Keyboard.Mute");
                        case 0x07: return Internationalization.FindString("Legion.Keyboard.VolumeUp");
                        case 0x08: return Internationalization.FindString("Legion.Keyboard.VolumeDown");
                    }
                    break;
            }
            return code[0] == 0xFC && code[1] == 0x0C ? "Fn" : "";
        }
    }
}

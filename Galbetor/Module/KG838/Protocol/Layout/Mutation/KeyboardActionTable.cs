/*
 * Keeps a fixed table that pairs button actions with two-byte codes, plus a separate table of
 * one-byte codes for macro mouse buttons. Named actions are built once as static fields, each
 * pairing a two-byte code with a display label, and KeyMatrixMap lists those codes again next to
 * generic single-byte key actions. Three static lookups scan that map linearly: action to bytes,
 * bytes to action, and bytes to position in the enumeration. Nothing is cached and no instance
 * state exists, so every result reflects whatever the map holds, and the map field is public and
 * not readonly.
 */
using Legion.Haller;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Galbetor.Module.KG838.Protocol.Layout.Mutation
{
    /// <summary>
    /// Every member is static, so the class is used through its type name; creating an instance
    /// gains nothing, because no member reads instance state.
    /// </summary>
    public class KeyboardActionTable
    {
        /// <summary>
        /// Each field below pairs a two-byte code with a label. Labels are either literal strings
        /// or the result of Internationalization.FindString for a resource key, which runs once
        /// while the type initializes. An exception there would surface as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        public static readonly IBareButtonAction GameMode = new KBBaseAction(new byte[2] { 1, 12 }, "Game Mode");
        public static readonly IBareButtonAction Backlight = new KBBaseAction(new byte[2] { 3, 12 }, "Backlight");
        /// <summary>
        /// The media actions use first bytes 144 to 150 with a zero second byte. PrevTrack takes
        /// 150 and NextTrack takes 149, so the numeric order does not follow the field order.
        /// </summary>
        public static readonly IBareButtonAction VolUp = new KBBaseAction(new byte[2] { 144, 0 }, Internationalization.FindString("Legion.Keyboard.VolumeUp"));
        public static readonly IBareButtonAction VolDown = new KBBaseAction(new byte[2] { 145, 0 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"));
        public static readonly IBareButtonAction VolMute = new KBBaseAction(new byte[2] { 146, 0 }, Internationalization.FindString("Legion.Keyboard.Mute"));
        public static readonly IBareButtonAction PlayPause = new KBBaseAction(new byte[2] { 147, 0 }, Internationalization.FindString("Legion.Keyboard.PlayPause"));
        public static readonly IBareButtonAction PrevTrack = new KBBaseAction(new byte[2] { 150, 0 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"));
        public static readonly IBareButtonAction NextTrack = new KBBaseAction(new byte[2] { 149, 0 }, Internationalization.FindString("Legion.Keyboard.NextTrack"));
        /// <summary>
        /// new byte[2] gives a code of two zero bytes. DisableFn below has the same code, so a
        /// reverse lookup by bytes cannot tell the two apart.
        /// </summary>
        public static readonly IBareButtonAction Disable = new KBBaseAction(new byte[2], Internationalization.FindString("Legion.Action.Disable"));
        /// <summary>
        /// Several actions share first byte 254 and differ only in the second byte: profiles use
        /// 160–163, IME uses 144–145, and the others use 165, 219 and 251. Any comparison must use
        /// both bytes to tell them apart.
        /// </summary>
        public static readonly IBareButtonAction LightingSwitch = new KBBaseAction(new byte[2] { 254, 219 }, Internationalization.FindString("Legion.Mouse.LightingSwitch"));
        public static readonly IBareButtonAction LightingNoOff = new KBBaseAction(new byte[2] { 254, 251 }, Internationalization.FindString("Legion.Mouse.LightingNoOff"));
        /// <summary>
        /// Fn uses first byte 251 with a zero second byte. It is repeated with the same pair in
        /// KeyMatrixMap.
        /// </summary>
        public static readonly IBareButtonAction Fn = new KBBaseAction(new byte[2] { 251, 0 }, "Fn");
        public static readonly IBareButtonAction GameModeNoOff = new KBBaseAction(new byte[2] { 254, 165 }, "Gaming mode");
        /// <summary>
        /// Its code {138, 0} is also the value of the generic single-byte entry 138 in
        /// KeyMatrixMap. GetKeyMatrixAction on that pair therefore yields the generic KBAction
        /// entry, not this field. The same holds for NoChange and 139.
        /// </summary>
        public static readonly IBareButtonAction Change = new KBBaseAction(new byte[2] { 138, 0 }, Internationalization.FindString("Legion.Keyboard.ChangeKey"));
        public static readonly IBareButtonAction NoChange = new KBBaseAction(new byte[2] { 139, 0 }, Internationalization.FindString("Legion.Keyboard.NotChangeKey"));
        /// <summary>
        /// The mouse-click actions use first bytes 176 to 185 with a zero second byte. Mouse4 takes
        /// 180 and Mouse5 takes 179. These codes are separate from the 240–247 bytes in
        /// MacroMouseButtonMap.
        /// </summary>
        public static readonly IBareButtonAction MouseLeft = new KBBaseAction(new byte[2] { 176, 0 }, Internationalization.FindString("sytemex.Keyboard.MouseLeft"));
        public static readonly IBareButtonAction MouseRight = new KBBaseAction(new byte[2] { 177, 0 }, Internationalization.FindString("sytemex.Keyboard.MouseRight"));
        public static readonly IBareButtonAction MouseMiddle = new KBBaseAction(new byte[2] { 178, 0 }, Internationalization.FindString("sytemex.Keyboard.MouseMiddle"));
        public static readonly IBareButtonAction Mouse4 = new KBBaseAction(new byte[2] { 180, 0 }, Internationalization.FindString("sytemex.Keyboard.Mouse4"));
        public static readonly IBareButtonAction Mouse5 = new KBBaseAction(new byte[2] { 179, 0 }, Internationalization.FindString("sytemex.Keyboard.Mouse5"));
        public static readonly IBareButtonAction MouseUp = new KBBaseAction(new byte[2] { 181, 0 }, Internationalization.FindString("sytemex.Keyboard.Mouseup"));
        public static readonly IBareButtonAction MouseDown = new KBBaseAction(new byte[2] { 182, 0 }, Internationalization.FindString("sytemex.Keyboard.Mousedown"));
        public static readonly IBareButtonAction MouseDouble = new KBBaseAction(new byte[2] { 185, 0 }, "Double");
        /// <summary>
        /// Profile1 to Profile3 and ProfileCycle take second bytes 160, 161, 162 and 163 under
        /// first byte 254. KeyMatrixMap repeats exactly these pairs.
        /// </summary>
        public static readonly IBareButtonAction Profile1 = new KBBaseAction(new byte[2] { 254, 160 }, Internationalization.FindString("sytemex.Keyboard.Profile1"));
        public static readonly IBareButtonAction Profile2 = new KBBaseAction(new byte[2] { 254, 161 }, Internationalization.FindString("sytemex.Keyboard.Profile2"));
        public static readonly IBareButtonAction Profile3 = new KBBaseAction(new byte[2] { 254, 162 }, Internationalization.FindString("sytemex.Keyboard.Profile3"));
        public static readonly IBareButtonAction ProfileCycle = new KBBaseAction(new byte[2] { 254, 163 }, Internationalization.FindString("sytemex.Keyboard.Cycle"));
        /// <summary>
        /// ImeOn and ImeOff share first byte 254 and differ only in the second byte, 144 versus
        /// 145.
        /// </summary>
        public static readonly IBareButtonAction ImeOn = new KBBaseAction(new byte[2] { 254, 144 }, "IME ON");
        public static readonly IBareButtonAction ImeOff = new KBBaseAction(new byte[2] { 254, 145 }, "IME OFF");
        /// <summary>
        /// Shares the all-zero code with Disable.
        /// </summary>
        public static readonly IBareButtonAction DisableFn = new KBBaseAction(new byte[2], Internationalization.FindString("sytemex.Keyboard.DisableFn"));
        /// <summary>
        /// This is the only action whose two bytes are equal: both are 187.
        /// </summary>
        public static readonly IBareButtonAction BB = new KBBaseAction(new byte[2] { 187, 187 }, "");
        /// <summary>
        /// First byte 221 with a zero second byte. Its label is a literal string rather than a
        /// resource lookup.
        /// </summary>
        public static readonly IBareButtonAction DD = new KBBaseAction(new byte[2] { 221, 0 }, "Bluetooth");

        /// <summary>
        /// The generic entries build a KBAction from one byte x, with true as the second argument,
        /// and map it to the pair {x, 0}. For example, byte 41 gives {41, 0}. The named fields then
        /// follow with their own pairs. Static initializers run in textual order, so the action
        /// fields above are already set when this initializer runs. Moving it above them would pass
        /// null keys, and Dictionary throws on a null key. Key uniqueness uses the default equality
        /// comparer, that is, the Equals and GetHashCode of KBAction and KBBaseAction. Two keys
        /// judged equal make Add throw ArgumentException during type initialization.
        /// </summary>
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap = new Dictionary<IBareButtonAction, byte[]>
        {
            {
                new KBAction(new byte[1] { 41 }, true),
                new byte[2] { 41, 0 }
            },
            {
                new KBAction(new byte[1] { 58 }, true),
                new byte[2] { 58, 0 }
            },
            {
                new KBAction(new byte[1] { 59 }, true),
                new byte[2] { 59, 0 }
            },
            {
                new KBAction(new byte[1] { 60 }, true),
                new byte[2] { 60, 0 }
            },
            {
                new KBAction(new byte[1] { 61 }, true),
                new byte[2] { 61, 0 }
            },
            {
                new KBAction(new byte[1] { 62 }, true),
                new byte[2] { 62, 0 }
            },
            {
                new KBAction(new byte[1] { 63 }, true),
                new byte[2] { 63, 0 }
            },
            {
                new KBAction(new byte[1] { 64 }, true),
                new byte[2] { 64, 0 }
            },
            {
                new KBAction(new byte[1] { 65 }, true),
                new byte[2] { 65, 0 }
            },
            {
                new KBAction(new byte[1] { 66 }, true),
                new byte[2] { 66, 0 }
            },
            {
                new KBAction(new byte[1] { 67 }, true),
                new byte[2] { 67, 0 }
            },
            {
                new KBAction(new byte[1] { 68 }, true),
                new byte[2] { 68, 0 }
            },
            {
                new KBAction(new byte[1] { 69 }, true),
                new byte[2] { 69, 0 }
            },
            {
                new KBAction(new byte[1] { 70 }, true),
                new byte[2] { 70, 0 }
            },
            {
                new KBAction(new byte[1] { 71 }, true),
                new byte[2] { 71, 0 }
            },
            {
                new KBAction(new byte[1] { 72 }, true),
                new byte[2] { 72, 0 }
            },
            {
                new KBAction(new byte[1] { 53 }, true),
                new byte[2] { 53, 0 }
            },
            {
                new KBAction(new byte[1] { 30 }, true),
                new byte[2] { 30, 0 }
            },
            {
                new KBAction(new byte[1] { 31 }, true),
                new byte[2] { 31, 0 }
            },
            {
                new KBAction(new byte[1] { 32 }, true),
                new byte[2] { 32, 0 }
            },
            {
                new KBAction(new byte[1] { 33 }, true),
                new byte[2] { 33, 0 }
            },
            {
                new KBAction(new byte[1] { 34 }, true),
                new byte[2] { 34, 0 }
            },
            {
                new KBAction(new byte[1] { 35 }, true),
                new byte[2] { 35, 0 }
            },
            {
                new KBAction(new byte[1] { 36 }, true),
                new byte[2] { 36, 0 }
            },
            {
                new KBAction(new byte[1] { 37 }, true),
                new byte[2] { 37, 0 }
            },
            {
                new KBAction(new byte[1] { 38 }, true),
                new byte[2] { 38, 0 }
            },
            {
                new KBAction(new byte[1] { 39 }, true),
                new byte[2] { 39, 0 }
            },
            {
                new KBAction(new byte[1] { 45 }, true),
                new byte[2] { 45, 0 }
            },
            {
                new KBAction(new byte[1] { 46 }, true),
                new byte[2] { 46, 0 }
            },
            {
                new KBAction(new byte[1] { 42 }, true),
                new byte[2] { 42, 0 }
            },
            {
                new KBAction(new byte[1] { 73 }, true),
                new byte[2] { 73, 0 }
            },
            {
                new KBAction(new byte[1] { 74 }, true),
                new byte[2] { 74, 0 }
            },
            {
                new KBAction(new byte[1] { 75 }, true),
                new byte[2] { 75, 0 }
            },
            {
                new KBAction(new byte[1] { 43 }, true),
                new byte[2] { 43, 0 }
            },
            {
                new KBAction(new byte[1] { 20 }, true),
                new byte[2] { 20, 0 }
            },
            {
                new KBAction(new byte[1] { 26 }, true),
                new byte[2] { 26, 0 }
            },
            {
                new KBAction(new byte[1] { 8 }, true),
                new byte[2] { 8, 0 }
            },
            {
                new KBAction(new byte[1] { 21 }, true),
                new byte[2] { 21, 0 }
            },
            {
                new KBAction(new byte[1] { 23 }, true),
                new byte[2] { 23, 0 }
            },
            {
                new KBAction(new byte[1] { 28 }, true),
                new byte[2] { 28, 0 }
            },
            {
                new KBAction(new byte[1] { 24 }, true),
                new byte[2] { 24, 0 }
            },
            {
                new KBAction(new byte[1] { 12 }, true),
                new byte[2] { 12, 0 }
            },
            {
                new KBAction(new byte[1] { 18 }, true),
                new byte[2] { 18, 0 }
            },
            {
                new KBAction(new byte[1] { 19 }, true),
                new byte[2] { 19, 0 }
            },
            {
                new KBAction(new byte[1] { 47 }, true),
                new byte[2] { 47, 0 }
            },
            {
                new KBAction(new byte[1] { 48 }, true),
                new byte[2] { 48, 0 }
            },
            {
                new KBAction(new byte[1] { 76 }, true),
                new byte[2] { 76, 0 }
            },
            {
                new KBAction(new byte[1] { 77 }, true),
                new byte[2] { 77, 0 }
            },
            {
                new KBAction(new byte[1] { 78 }, true),
                new byte[2] { 78, 0 }
            },
            {
                new KBAction(new byte[1] { 57 }, true),
                new byte[2] { 57, 0 }
            },
            {
                new KBAction(new byte[1] { 4 }, true),
                new byte[2] { 4, 0 }
            },
            {
                new KBAction(new byte[1] { 22 }, true),
                new byte[2] { 22, 0 }
            },
            {
                new KBAction(new byte[1] { 7 }, true),
                new byte[2] { 7, 0 }
            },
            {
                new KBAction(new byte[1] { 9 }, true),
                new byte[2] { 9, 0 }
            },
            {
                new KBAction(new byte[1] { 10 }, true),
                new byte[2] { 10, 0 }
            },
            {
                new KBAction(new byte[1] { 11 }, true),
                new byte[2] { 11, 0 }
            },
            {
                new KBAction(new byte[1] { 13 }, true),
                new byte[2] { 13, 0 }
            },
            {
                new KBAction(new byte[1] { 14 }, true),
                new byte[2] { 14, 0 }
            },
            {
                new KBAction(new byte[1] { 15 }, true),
                new byte[2] { 15, 0 }
            },
            {
                new KBAction(new byte[1] { 51 }, true),
                new byte[2] { 51, 0 }
            },
            {
                new KBAction(new byte[1] { 52 }, true),
                new byte[2] { 52, 0 }
            },
            {
                new KBAction(new byte[1] { 50 }, true),
                new byte[2] { 50, 0 }
            },
            {
                new KBAction(new byte[1] { 40 }, true),
                new byte[2] { 40, 0 }
            },
            {
                new KBAction(new byte[1] { 225 }, true),
                new byte[2] { 225, 0 }
            },
            {
                new KBAction(new byte[1] { 29 }, true),
                new byte[2] { 29, 0 }
            },
            {
                new KBAction(new byte[1] { 27 }, true),
                new byte[2] { 27, 0 }
            },
            {
                new KBAction(new byte[1] { 6 }, true),
                new byte[2] { 6, 0 }
            },
            {
                new KBAction(new byte[1] { 25 }, true),
                new byte[2] { 25, 0 }
            },
            {
                new KBAction(new byte[1] { 5 }, true),
                new byte[2] { 5, 0 }
            },
            {
                new KBAction(new byte[1] { 17 }, true),
                new byte[2] { 17, 0 }
            },
            {
                new KBAction(new byte[1] { 16 }, true),
                new byte[2] { 16, 0 }
            },
            {
                new KBAction(new byte[1] { 54 }, true),
                new byte[2] { 54, 0 }
            },
            {
                new KBAction(new byte[1] { 55 }, true),
                new byte[2] { 55, 0 }
            },
            {
                new KBAction(new byte[1] { 56 }, true),
                new byte[2] { 56, 0 }
            },
            {
                new KBAction(new byte[1] { 229 }, true),
                new byte[2] { 229, 0 }
            },
            {
                new KBAction(new byte[1] { 224 }, true),
                new byte[2] { 224, 0 }
            },
            {
                new KBAction(new byte[1] { 227 }, true),
                new byte[2] { 227, 0 }
            },
            {
                new KBAction(new byte[1] { 226 }, true),
                new byte[2] { 226, 0 }
            },
            {
                new KBAction(new byte[1] { 44 }, true),
                new byte[2] { 44, 0 }
            },
            {
                new KBAction(new byte[1] { 230 }, true),
                new byte[2] { 230, 0 }
            },
            {
                new KBAction(new byte[1] { 101 }, true),
                new byte[2] { 101, 0 }
            },
            {
                new KBAction(new byte[1] { 228 }, true),
                new byte[2] { 228, 0 }
            },
            {
                new KBAction(new byte[1] { 82 }, true),
                new byte[2] { 82, 0 }
            },
            {
                new KBAction(new byte[1] { 80 }, true),
                new byte[2] { 80, 0 }
            },
            {
                new KBAction(new byte[1] { 81 }, true),
                new byte[2] { 81, 0 }
            },
            {
                new KBAction(new byte[1] { 79 }, true),
                new byte[2] { 79, 0 }
            },
            {
                new KBAction(new byte[1] { 100 }, true),
                new byte[2] { 100, 0 }
            },
            {
                new KBAction(new byte[1] { 133 }, true),
                new byte[2] { 133, 0 }
            },
            {
                new KBAction(new byte[1] { 135 }, true),
                new byte[2] { 135, 0 }
            },
            {
                new KBAction(new byte[1] { 136 }, true),
                new byte[2] { 136, 0 }
            },
            {
                new KBAction(new byte[1] { 137 }, true),
                new byte[2] { 137, 0 }
            },
            {
                new KBAction(new byte[1] { 138 }, true),
                new byte[2] { 138, 0 }
            },
            {
                new KBAction(new byte[1] { 139 }, true),
                new byte[2] { 139, 0 }
            },
            {
                new KBAction(new byte[1] { 50 }, true),
                new byte[2] { 50, 0 }
            },
            {
                new KBAction(new byte[1] { 83 }, true),
                new byte[2] { 83, 0 }
            },
            {
                new KBAction(new byte[1] { 84 }, true),
                new byte[2] { 84, 0 }
            },
            {
                new KBAction(new byte[1] { 85 }, true),
                new byte[2] { 85, 0 }
            },
            {
                new KBAction(new byte[1] { 86 }, true),
                new byte[2] { 86, 0 }
            },
            {
                new KBAction(new byte[1] { 95 }, true),
                new byte[2] { 95, 0 }
            },
            {
                new KBAction(new byte[1] { 96 }, true),
                new byte[2] { 96, 0 }
            },
            {
                new KBAction(new byte[1] { 97 }, true),
                new byte[2] { 97, 0 }
            },
            {
                new KBAction(new byte[1] { 87 }, true),
                new byte[2] { 87, 0 }
            },
            {
                new KBAction(new byte[1] { 92 }, true),
                new byte[2] { 92, 0 }
            },
            {
                new KBAction(new byte[1] { 93 }, true),
                new byte[2] { 93, 0 }
            },
            {
                new KBAction(new byte[1] { 94 }, true),
                new byte[2] { 94, 0 }
            },
            {
                new KBAction(new byte[1] { 89 }, true),
                new byte[2] { 89, 0 }
            },
            {
                new KBAction(new byte[1] { 90 }, true),
                new byte[2] { 90, 0 }
            },
            {
                new KBAction(new byte[1] { 91 }, true),
                new byte[2] { 91, 0 }
            },
            {
                new KBAction(new byte[1] { 88 }, true),
                new byte[2] { 88, 0 }
            },
            {
                new KBAction(new byte[1] { 98 }, true),
                new byte[2] { 98, 0 }
            },
            {
                new KBAction(new byte[1] { 99 }, true),
                new byte[2] { 99, 0 }
            },
            {
                Profile1,
                new byte[2] { 254, 160 }
            },
            {
                Profile2,
                new byte[2] { 254, 161 }
            },
            {
                Profile3,
                new byte[2] { 254, 162 }
            },
            {
                ProfileCycle,
                new byte[2] { 254, 163 }
            },
            {
                Fn,
                new byte[2] { 251, 0 }
            },
            {
                Backlight,
                new byte[2] { 3, 0 }
            },
            {
                VolUp,
                new byte[2] { 144, 0 }
            },
            {
                VolDown,
                new byte[2] { 145, 0 }
            },
            {
                VolMute,
                new byte[2] { 146, 0 }
            },
            {
                PlayPause,
                new byte[2] { 147, 0 }
            },
            {
                PrevTrack,
                new byte[2] { 150, 0 }
            },
            {
                NextTrack,
                new byte[2] { 149, 0 }
            },
            {
                Disable,
                new byte[2]
            },
            {
                LightingSwitch,
                new byte[2] { 254, 219 }
            },
            {
                LightingNoOff,
                new byte[2] { 254, 251 }
            },
            {
                GameModeNoOff,
                new byte[2] { 254, 165 }
            },
            {
                MouseLeft,
                new byte[2] { 176, 0 }
            },
            {
                MouseRight,
                new byte[2] { 177, 0 }
            },
            {
                MouseMiddle,
                new byte[2] { 178, 0 }
            },
            {
                Mouse4,
                new byte[2] { 180, 0 }
            },
            {
                Mouse5,
                new byte[2] { 179, 0 }
            },
            {
                MouseUp,
                new byte[2] { 181, 0 }
            },
            {
                MouseDown,
                new byte[2] { 182, 0 }
            },
            {
                MouseDouble,
                new byte[2] { 185, 0 }
            },
            {
                ImeOn,
                new byte[2] { 254, 144 }
            },
            {
                ImeOff,
                new byte[2] { 254, 145 }
            },
            {
                DisableFn,
                new byte[2]
            },
            {
                BB,
                new byte[2] { 187, 187 }
            },
            {
                DD,
                new byte[2] { 221, 0 }
            }
        };

        /// <summary>
        /// Maps WPF MouseButton values to one macro byte each, in the range 240 to 247. XButton1
        /// takes 245 and XButton2 takes 244. The last two keys come from MouseButtonAction and are
        /// used as MouseButton keys. They must differ from the five WPF values already listed, or
        /// the initializer throws on a duplicate key.
        /// </summary>
        public static IDictionary<MouseButton, byte> MacroMouseButtonMap = new Dictionary<MouseButton, byte>
        {
            {
                MouseButton.Left,
                240
            },
            {
                MouseButton.Right,
                241
            },
            {
                MouseButton.Middle,
                242
            },
            {
                MouseButton.XButton1,
                245
            },
            {
                MouseButton.XButton2,
                244
            },
            {
                MouseButtonAction.ScrollUp,
                246
            },
            {
                MouseButtonAction.ScrollDown,
                247
            }
        };

        /// <summary>
        /// Finds the stored two-byte code for an action by walking every entry and testing equality
        /// itself, rather than using the dictionary's hashed lookup. It returns null when bk is
        /// null, when bk is not a KBBaseAction, or when no KBBaseAction key equals it.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // This is a linear scan, so the cost grows with the size of the map. The first match
            // in enumeration order ends the loop.
            foreach (KeyValuePair<IBareButtonAction, byte[]> keyMatrix in KeyMatrixMap)
            {
                // A pattern test is false for null, so a null bk never matches. Keys that are not
                // KBBaseAction are skipped even if another type's Equals would accept them. Equals
                // is called on bk with the key as the argument, so bk's override decides the
                // match.
                if (bk is KBBaseAction kBBaseAction 
                    && keyMatrix.Key is KBBaseAction kBBaseAction2 
                    && kBBaseAction.Equals(kBBaseAction2))
                {
                    // Returns the array object held in the map, not a copy. Writing into it
                    // changes the table for all later lookups. For example,
                    // GetKeyMatrixRaw(Profile2) hands back the stored {254, 161} array itself.
                    return keyMatrix.Value;
                }
            }
            // Null is the only sign of no match, so callers must check for it before indexing the
            // result.
            return null;
        }

        /// <summary>
        /// Reverse lookup by content: each stored value is compared element by element with raw,
        /// and the first matching key in enumeration order is returned. Length counts, so {41} does
        /// not match the stored {41, 0}. For example, {254, 163} yields ProfileCycle and {41, 0}
        /// yields the generic KBAction built from 41.
        /// </summary>
        public static IBareButtonAction GetKeyMatrixAction(byte[] raw)
        {
            // This scan follows the same enumeration as the other two lookups, so all three agree
            // on which entry counts as first.
            foreach (KeyValuePair<IBareButtonAction, byte[]> keyMatrix in KeyMatrixMap)
            {
                // SequenceEqual compares contents, so a freshly built array finds its entry. It
                // throws ArgumentNullException when raw is null, so a null input is not treated as
                // no match.
                if (keyMatrix.Value.SequenceEqual(raw))
                {
                    // When several entries hold the same pair, such as the all-zero code of
                    // Disable and DisableFn, only the first one enumerated is returned. Dictionary
                    // does not formally promise any enumeration order.
                    return keyMatrix.Key;
                }
            }
            // Returned when no entry holds exactly these bytes, for example {254, 200}.
            return null;
        }

        /// <summary>
        /// Counts how many entries are enumerated before the first one whose value equals raw.
        /// Because it walks the same enumeration and stops at the first match, a result i points at
        /// the entry GetKeyMatrixAction would return for the same bytes, provided the map is not
        /// changed in between.
        /// </summary>
        public static int GetKeyMatrixIndex(byte[] raw)
        {
            // Starts at zero, so a match on the very first enumerated entry yields 0.
            int result = 0;
            // The count follows enumeration order, not any ordering of the codes themselves. The
            // generic entry for 41 is listed first, but the index depends on how the dictionary
            // enumerates.
            foreach (KeyValuePair<IBareButtonAction, byte[]> keyMatrix in KeyMatrixMap)
            {
                // As in GetKeyMatrixAction, a null raw throws rather than counting as a miss.
                if (keyMatrix.Value.SequenceEqual(raw))
                {
                    // Leaves at once, so later duplicates of the same pair never change the index.
                    return result;
                }
                // Advances only after a miss, so the value always equals the number of entries
                // already passed.
                result++;
            }
            // With no match, the loop ends with the count equal to the number of entries, one past
            // the last valid index. For a map of N entries, an unknown pair yields N rather than
            // -1, so callers must compare the result with KeyMatrixMap.Count to detect a miss.
            return result;
        }
    }
}

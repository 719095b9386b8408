/*
 * Translates between button actions and the raw bytes that encode them. KeyMatrixMap pairs each
 * mouse button, special function and multimedia key with a five-byte code, except gaming mode,
 * which has a two-byte code. GetKeyMatrixRaw encodes by scanning that map, and GetKeyMatrixAction
 * decodes bytes back into an action. MacroMouseButtonMap separately numbers the five mouse buttons
 * for macros, with conversions both ways.
 */
using System.Collections.Generic;
using System.Linq;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyAction.Keyboard;
using static Legion.Haller.Internationalization;
using BareAction = Galbetor.UI.KeyAction.Interface.IBareButtonAction;
using Button = System.Windows.Input.MouseButton;


namespace Galbetor.Module.MG638.Protocol.Layout.Mutation
{
    public class MouseActionTable
    {
        #region Multimedia keys
        // Player related
        public static readonly BareAction PlayPause = new KBBaseAction(new byte[] { 0x02, 0x06 }, FindString("Legion.Keyboard.PlayPause"));
        public static readonly BareAction PrevTrack = new KBBaseAction(new byte[] { 0x04, 0x06 }, FindString("Legion.Keyboard.PreviouseTrack"));
        public static readonly BareAction NextTrack = new KBBaseAction(new byte[] { 0x03, 0x06 }, FindString("Legion.Keyboard.NextTrack"));
        // Volume control
        public static readonly BareAction VolUp = new KBBaseAction(new byte[] { 0x07, 0x06 }, FindString("Legion.Keyboard.VolumeUp"));
        public static readonly BareAction VolDown = new KBBaseAction(new byte[] { 0x08, 0x06 }, FindString("Legion.Keyboard.VolumeDown"));
        public static readonly BareAction VolMute = new KBBaseAction(new byte[] { 0x06, 0x06 }, FindString("Legion.Keyboard.Mute"));

        // Gaming mode
        public static readonly BareAction GameModeNoOff = new KBBaseAction(new byte[] { 0x01, 0x0c }, "Gaming mode");


        #endregion

        /// <summary>
        /// Decoding relies on first bytes being distinct, apart from 0x01, which Disable2 and
        /// GameModeNoOff share.
        /// </summary>
        public static IDictionary<BareAction, byte[]> KeyMatrixMap = new Dictionary<BareAction, byte[]>
        {
            // #1 block
            { new MouseButtonAction(Button.Left), new byte[] { 176, 0x0, 0x0, 0x0, 0x0 }},
            { new MouseButtonAction(Button.Right), new byte[] { 177, 0x0, 0x0, 0x0, 0x0 }},
            { new MouseButtonAction(Button.Middle), new byte[] { 178, 0x0, 0x0, 0x0, 0x0 }},
            { new MouseButtonAction(Button.XButton2), new byte[] { 179, 0x0, 0x0, 0x0, 0x0 }},
            { new MouseButtonAction(Button.XButton1), new byte[] { 180, 0x0, 0x0, 0x0, 0x0 }},
            { new MouseButtonAction(MouseButtonAction.ScrollUp), new byte[] { 181, 0x0, 0x0, 0x0, 0x0 }}, //scroll-up
            { new MouseButtonAction(MouseButtonAction.ScrollDown), new byte[] { 182, 0x0, 0x0, 0x0, 0x0 }}, //scroll-down

            // #2 block
            { new MouseButtonAction(MouseButtonAction.LightingNoOff), new byte[] { 208, 0x0, 0x0, 0x0, 0x0 }}, // Lighting not off
            { new MouseButtonAction(MouseButtonAction.LightingSwitch), new byte[] { 200, 0x0, 0x0, 0x0, 0x0}}, // Lighting switch
            { new MouseButtonAction(MouseButtonAction.DPISwitch), new byte[] { 193, 0x0, 0x0, 0x0, 0x0}}, // DPI Switch
            { new MouseButtonAction(MouseButtonAction.Disable1), new byte[] { 0x0, 0x0, 0x0, 0x0, 0x0} },
            { new MouseButtonAction(MouseButtonAction.Disable2), new byte[] { 0x01, 0x0, 0x0, 0x0, 0x0} },
            {PlayPause,new byte[]{0x93,0x0, 0x0, 0x0, 0x0}},
            {PrevTrack,new byte[]{0x95,0x0, 0x0, 0x0, 0x0}},
            {NextTrack,new byte[]{0x96,0x0, 0x0, 0x0, 0x0}},
            {VolUp,new byte[]{0x90,0x0, 0x0, 0x0, 0x0}},
            {VolDown,new byte[]{0x91, 0x0, 0x0, 0x0, 0x0}},
            {VolMute,new byte[]{0x92, 0x0, 0x0, 0x0, 0x0}},
            {GameModeNoOff,new byte[]{0x01, 0x0c}},
        };

        public static IDictionary<Button, byte> MacroMouseButtonMap = new Dictionary<Button, byte>
        {
            {Button.Left,1},
            {Button.Right,2 },
            {Button.Middle,3 },
            {Button.XButton1,4 },
            {Button.XButton2,5 },
        };
        public static Button ConvertMacroMouseButton(byte d)
        {
            // The reverse lookup scans the entries. An unknown code such as 9 yields the default
            // KeyValuePair, whose Key is Button.Left, the same result as code 1.
            return MacroMouseButtonMap.Where(o => o.Value == d).FirstOrDefault().Key;
        }
        public static byte ConvertMacroMouseButton(Button d)
        {
            return MacroMouseButtonMap[d];
        }

        /// <summary>
        /// Comparison only happens within the same action kind: a MouseButtonAction is checked
        /// against MouseButtonAction keys and a KBBaseAction against KBBaseAction keys. Any other
        /// action type gets null.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(BareAction bk)
        {
            foreach (var mapping in KeyMatrixMap)
            {
                if (bk is MouseButtonAction target1 && mapping.Key is MouseButtonAction same1 && target1.Equals(same1))
                {
                    // This is the stored array itself, not a copy, so writing to it changes the
                    // table. For example, VolUp returns {0x90,0,0,0,0}.
                    return mapping.Value;
                }
                else if (bk is KBBaseAction target2 && mapping.Key is KBBaseAction same2 && target2.Equals(same2))
                {
                    return mapping.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// A two-byte code is tried first and must match the first two bytes. A code starting
        /// 0xF2 must match in full, and one starting 0xFE matches on its second byte. Any other
        /// code matches on its first byte alone. A null raw throws.
        /// </summary>
        public static BareAction GetKeyMatrixAction(byte[] raw)
        {
            foreach (var mapping in KeyMatrixMap)
            {
                // The two-byte pass runs first because GameModeNoOff and Disable2 both start with
                // 0x01. Raw {0x01,0x0c,...} must give gaming mode, which the first-byte pass could
                // resolve to Disable2.
                if (mapping.Value.Length == 2 && raw.Length >= 2 && mapping.Value[0] == raw[0] && mapping.Value[1] == raw[1])
                {
                    return mapping.Key;
                }
            }
            foreach (var mapping in KeyMatrixMap)
            {
                // An entry starting 0xF2 must equal raw in both length and content, so trailing
                // bytes matter here.
                if (mapping.Value[0] == 0xF2)
                {
                    if (mapping.Value.SequenceEqual<byte>(raw))
                    {
                        return mapping.Key;
                    }
                }
                else if (mapping.Value[0] == 0xFE)
                {
                    // Only the second byte is compared, which requires raw to hold at least two
                    // bytes.
                    if (mapping.Value[1] == raw[1])
                    {
                        return mapping.Key;
                    }

                }
                else if (mapping.Value[0] == raw[0])
                {
                    return mapping.Key;
                }
            }
            // Reached when no first byte matches, for example raw starting 0x50.
            return null;
        }
    }
}

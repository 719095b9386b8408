/*
 * Converts in both directions between button actions and the raw byte codes the device layout
 * uses, and between mouse buttons and one-byte macro codes. The media and gaming-mode actions are
 * built once as static KBBaseAction instances, so they serve as keys in KeyMatrixMap and can be
 * returned by decoding. GetKeyMatrixRaw encodes by scanning for an equal action.
 * GetKeyMatrixAction decodes mainly by the code's first byte, and checks gaming mode first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using Legion.Haller;

namespace Galbetor.Module.MG622A.Protocol.Layout.Mutation {
    public class MouseActionTable {
        public static readonly IBareButtonAction PlayPause = new KBBaseAction(new byte[] { 0x02, 0x06 },
            Internationalization.FindString("Legion.Keyboard.PlayPause"));

        public static readonly IBareButtonAction PrevTrack = new KBBaseAction(new byte[] { 0x04, 0x06 },
            Internationalization.FindString("Legion.Keyboard.PreviouseTrack"));

        public static readonly IBareButtonAction NextTrack = new KBBaseAction(new byte[] { 0x03, 0x06 },
            Internationalization.FindString("Legion.Keyboard.NextTrack"));

        public static readonly IBareButtonAction VolUp = new KBBaseAction(new byte[] { 0x07, 0x06 },
            Internationalization.FindString("Legion.Keyboard.VolumeUp"));

        public static readonly IBareButtonAction VolDown = new KBBaseAction(new byte[] { 0x08, 0x06 },
            Internationalization.FindString("Legion.Keyboard.VolumeDown"));

        public static readonly IBareButtonAction VolMute = new KBBaseAction(new byte[] { 0x06, 0x06 },
            Internationalization.FindString("Legion.Keyboard.Mute"));

        /// <summary>
        /// Unlike the media actions, this label is a fixed literal and not looked up through
        /// Internationalization.
        /// </summary>
        public static readonly IBareButtonAction GameModeNoOff = new KBBaseAction(new byte[] { 0x01, 0x0C },
            "Gaming mode");

        /// <summary>
        /// Most codes are five bytes long and differ in their first byte, which is all that
        /// decoding usually compares; GameModeNoOff's code is two bytes and shares its first byte,
        /// 0x01, with Disable2.
        /// </summary>
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap = new Dictionary<IBareButtonAction, byte[]> {
            {new MouseButtonAction(MouseButton.Left), new byte[] {0xB0, 0x00, 0x00, 0x00, 0x00}},
            {new MouseButtonAction(MouseButton.Right), new byte[] {0xB1, 0x00, 0x00, 0x00, 0x00}},
            {new MouseButtonAction(MouseButton.Middle), new byte[] {0xB2, 0x00, 0x00, 0x00, 0x00}},
            {new MouseButtonAction(MouseButton.XButton2), new byte[] {0xB3, 0x00, 0x00, 0x00, 0x00}},
            {new MouseButtonAction(MouseButton.XButton1), new byte[] {0xB4, 0x00, 0x00, 0x00, 0x00}},
            {new MouseButtonAction(MouseButtonAction.ScrollUp), new byte[] {0xB5, 0x00, 0x00, 0x00, 0x00}},
            {new MouseButtonAction(MouseButtonAction.ScrollDown), new byte[] {0xB6, 0x00, 0x00, 0x00, 0x00}},
            {new MouseButtonAction(MouseButtonAction.LightingNoOff), new byte[] {0xD0, 0x00, 0x00, 0x00, 0x00}},
            {new MouseButtonAction(MouseButtonAction.LightingSwitch), new byte[] {0xC8, 0x00, 0x00, 0x00, 0x00}},
            {new MouseButtonAction(MouseButtonAction.DPISwitch), new byte[] {0xC1, 0x00, 0x00, 0x00, 0x00}},
            {new MouseButtonAction(MouseButtonAction.Disable1), new byte[] {0x00, 0x00, 0x00, 0x00, 0x00}},
            {new MouseButtonAction(MouseButtonAction.Disable2), new byte[] {0x01, 0x00, 0x00, 0x00, 0x00}},
            {PlayPause, new byte[] {0x93, 0x00, 0x00, 0x00, 0x00}},
            {PrevTrack, new byte[] {0x95, 0x00, 0x00, 0x00, 0x00}},
            {NextTrack, new byte[] {0x96, 0x00, 0x00, 0x00, 0x00}},
            {VolUp, new byte[] {0x90, 0x00, 0x00, 0x00, 0x00}},
            {VolDown, new byte[] {0x91, 0x00, 0x00, 0x00, 0x00}},
            {VolMute, new byte[] {0x92, 0x00, 0x00, 0x00, 0x00}},
            {GameModeNoOff, new byte[] {0x01, 0x0C}},
        };

        /// <summary>
        /// Returns the stored array itself rather than a copy, so writing into the result changes
        /// the table; the result is null when nothing matches or when bk is neither a
        /// MouseButtonAction nor a KBBaseAction.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk) {
            foreach (var km in KeyMatrixMap) {
                MouseButtonAction ma;
                // Each comparison is type-gated, so a mouse action can only match a mouse key and
                // a keyboard action can only match a keyboard key.
                if ((ma = bk as MouseButtonAction) != null) {
                    MouseButtonAction m;
                    if ((m = km.Key as MouseButtonAction) != null && ma.Equals(m)) {
                        return km.Value;
                    }
                }

                KBBaseAction kba;
                if ((kba = bk as KBBaseAction) != null) {
                    KBBaseAction k;
                    if ((k = km.Key as KBBaseAction) != null && kba.Equals(k)) {
                        return km.Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first entry in enumeration order that matches. Disable2 and GameModeNoOff
        /// both start with 0x01, so GameModeNoOff is checked first against its full two-byte code.
        /// raw must be non-null and non-empty.
        /// </summary>
        public static IBareButtonAction GetKeyMatrixAction(byte[] raw) {
            var gm = GetKeyMatrixRaw(GameModeNoOff);
            if (gm != null && raw.Length >= gm.Length && raw.Take(gm.Length).SequenceEqual(gm))
                return GameModeNoOff;

            // Any entry that reaches this loop is matched with the rules below, so raw should have
            // at least two bytes if an entry starting with 0xFE can be reached.
            foreach (var m in KeyMatrixMap) {
                // An entry whose code starts with 0xF2 needs an exact match over the whole array,
                // length included.
                if (m.Value[0] == 0XF2) {
                    if (!m.Value.SequenceEqual(raw))
                        continue;
                    return m.Key;
                }

                // An entry whose code starts with 0xFE is matched on the second byte only.
                if (m.Value[0] == 0XFE) {
                    if (m.Value[1] != raw[1])
                        continue;
                    return m.Key;
                }

                // This is the first-byte match. For example, raw {0xB5, 0, 0, 0, 0} returns
                // ScrollUp. Raw {0x01, 0x00, ...} fails the gaming-mode check and returns the
                // first entry in enumeration order whose code starts with 0x01.
                if (m.Value[0] != raw[0])
                    continue;

                return m.Key;
            }

            // Reached when no first byte matches, e.g. for a raw code starting with 0xB7.
            return null;
        }

        /// <summary>
        /// These macro codes run from 0x01 to 0x05 and are separate from the layout codes in
        /// KeyMatrixMap.
        /// </summary>
        public static IDictionary<MouseButton, byte> MacroMouseButtonMap = new Dictionary<MouseButton, byte> {
            {MouseButton.Left, 0x01},
            {MouseButton.Right, 0x02},
            {MouseButton.Middle, 0x03},
            {MouseButton.XButton1, 0x04},
            {MouseButton.XButton2, 0x05},
        };

        public static MouseButton ConvertMacroMouseButton(byte d) {
            // For an unknown byte, FirstOrDefault gives a default pair whose Key is
            // MouseButton.Left (enum value 0). An unmapped code is therefore indistinguishable
            // from 0x01.
            KeyValuePair<MouseButton, byte> match1 = MacroMouseButtonMap.Where(o => o.Value == d).FirstOrDefault();
            return match1.Key;
        }

        public static byte ConvertMacroMouseButton(MouseButton d) {
            // The indexer throws KeyNotFoundException for any button that is missing from the map.
            return MacroMouseButtonMap[d];
        }
    }
}

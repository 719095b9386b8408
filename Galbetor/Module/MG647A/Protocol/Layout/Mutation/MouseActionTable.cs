/*
 * Translates between button actions and the device's raw key codes in both directions. It also
 * converts between WPF mouse buttons and one-byte macro button codes. Media keys and gaming mode
 * are KBBaseAction instances built once here and reused as dictionary keys; mouse actions are
 * separate MouseButtonAction objects matched by Equals. GetKeyMatrixRaw encodes an action by
 * scanning KeyMatrixMap. GetKeyMatrixAction decodes a raw code by scanning the same table, mostly
 * on its first byte.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.RightsManagement;
using System.Windows.Input;
using Legion.Haller;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;

namespace Galbetor.Module.MG647A.Protocol.Layout.Mutation {
    public class MouseActionTable {
        // Dictionary 不保证顺序, List 需要cache

        public static readonly IBareButtonAction PlayPause = new KBBaseAction(new byte[] { 0x02, 0x06 }, Internationalization.FindString("Legion.Keyboard.PlayPause"));
        public static readonly IBareButtonAction PrevTrack = new KBBaseAction(new byte[] { 0x04, 0x06 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"));
        public static readonly IBareButtonAction NextTrack = new KBBaseAction(new byte[] { 0x03, 0x06 }, Internationalization.FindString("Legion.Keyboard.NextTrack"));
        public static readonly IBareButtonAction VolUp = new KBBaseAction(new byte[] { 0x07, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeUp"));
        public static readonly IBareButtonAction VolDown = new KBBaseAction(new byte[] { 0x08, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"));
        public static readonly IBareButtonAction VolMute = new KBBaseAction(new byte[] { 0x06, 0x06 }, Internationalization.FindString("Legion.Keyboard.Mute"));
        /// <summary>
        /// Unlike the media keys, its name is a fixed English string. Its two bytes are also the
        /// whole raw code it maps to in KeyMatrixMap, where the other entries have five.
        /// </summary>
        public static readonly IBareButtonAction GameModeNoOff = new KBBaseAction(new byte[] { 0x01, 0x0c }, "Gaming mode");

        /// <summary>
        /// 把鼠标按键操作对应raw信息
        /// </summary>
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap = new Dictionary<IBareButtonAction, byte[]>() {
            { new MouseButtonAction(MouseButton.Left), new byte[] { 0xb0, 0x00, 0x00, 0x00, 0x00 } },
            { new MouseButtonAction(MouseButton.Right), new byte[] { 0xb1, 0x00, 0x00, 0x00, 0x00 } },
            { new MouseButtonAction(MouseButton.Middle), new byte[] { 0xb2, 0x00, 0x00, 0x00, 0x00 } },
            { new MouseButtonAction(MouseButton.XButton2), new byte[] { 0xb3, 0x00, 0x00, 0x00, 0x00 } },
            { new MouseButtonAction(MouseButton.XButton1), new byte[] { 0xb4, 0x00, 0x00, 0x00, 0x00 } },
            { new MouseButtonAction(MouseButtonAction.ScrollUp), new byte[] { 0xb5, 0x00, 0x00, 0x00, 0x00 } },
            { new MouseButtonAction(MouseButtonAction.ScrollDown), new byte[] { 0xb6, 0x00, 0x00, 0x00, 0x00 } },  
            { new MouseButtonAction(MouseButtonAction.LightingNoOff), new byte[] { 0xd0, 0x00, 0x00, 0x00, 0x00 } },  
            { new MouseButtonAction(MouseButtonAction.LightingSwitch), new byte[] { 0xc8, 0x00, 0x00, 0x00, 0x00 } }, 
            { new MouseButtonAction(MouseButtonAction.DPISwitch), new byte[] { 0xc1, 0x00, 0x00, 0x00, 0x00 } },
            { new MouseButtonAction(MouseButtonAction.Disable1), new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00 } },
            { new MouseButtonAction(MouseButtonAction.Disable2), new byte[] { 0x01, 0x00, 0x00, 0x00, 0x00 } }, 
            // 媒体键
            {PlayPause, new byte[]{0x93, 0x00, 0x00, 0x00, 0x00} },
            {PrevTrack, new byte[]{0x95, 0x00, 0x00, 0x00, 0x00} },
            {NextTrack, new byte[]{0x96, 0x00, 0x00, 0x00, 0x00} },
            {VolUp, new byte[]{0x90, 0x00, 0x00, 0x00, 0x00} },
            {VolDown, new byte[]{0x91, 0x00, 0x00, 0x00, 0x00} },
            {VolMute, new byte[]{0x92, 0x00, 0x00, 0x00, 0x00} },
            {GameModeNoOff, new byte[]{0x01, 0x0c} },
        };

        /// <summary>
        /// Linear scan that compares only keys of the same kind as bk: mouse with mouse,
        /// KBBaseAction with KBBaseAction. Any other action type, or an action with no entry,
        /// returns null. The returned array is the table's own rather than a copy, so writing into
        /// it changes the table.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk) {
            foreach (var item in KeyMatrixMap) {
                if (bk is MouseButtonAction m_btn_action
                    && item.Key is MouseButtonAction m
                    && m_btn_action.Equals(m)) {
                    return item.Value;
                }
                if (bk is KBBaseAction k_action 
                    && item.Key is KBBaseAction k
                    && k_action.Equals(k)) {
                    return item.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// GameModeNoOff is checked first on its full two-byte code, since Disable2 shares its
        /// first byte. Other entries match on the first byte alone, so the rest of raw is ignored.
        /// A 0xf2 entry needs the whole sequence to be equal, and a 0xfe entry matches on the
        /// second byte; no entry shown starts with either. raw must hold at least one byte, and
        /// two once a 0xfe entry is reached.
        /// </summary>
        public static IBareButtonAction GetKeyMatrixAction(byte[] raw) { //General data
            // Taking the code from the table keeps this check in step with the GameModeNoOff
            // entry; here it yields {0x01, 0x0c}.
            var game_mode = GetKeyMatrixRaw(GameModeNoOff);
            // Example: raw {0x01, 0x0c, 0x00} returns GameModeNoOff here. A one-byte raw such as
            // {0x01} fails the length test and goes on to the loop.
            if (game_mode != null && raw.Length >= game_mode.Length && Enumerable.SequenceEqual(game_mode, raw.Take(game_mode.Length))) {
                return GameModeNoOff;
            }
            // Example: a raw code beginning 0xc1 returns DPISwitch, and one beginning 0xb3 returns
            // XButton2. A first byte found in no entry ends the loop and returns null.
            foreach (var item in KeyMatrixMap) {
                    if (item.Value[0] == 0xf2) {
                        if (Enumerable.SequenceEqual(item.Value, raw)) {
                            return item.Key;
                        }
                        continue;
                    }
                    else if (item.Value[0] == 0xfe) {
                        if (item.Value[1] != raw[1]) {
                            continue;
                        }
                        return item.Key;
                    }
                    else if (item.Value[0] != raw[0]) {
                        continue;
                    }
                    return item.Key;
            }
            return null;
        }

        /// <summary>
        /// Codes 1 to 5 stand for mouse buttons inside macros. Here XButton1 is 4 and XButton2 is
        /// 5, while KeyMatrixMap gives XButton2 the lower code 0xb3.
        /// </summary>
        public static IDictionary<MouseButton, byte> MacroMouseButtonMap = new Dictionary<MouseButton, byte>() {
            { MouseButton.Left, 1 },
            { MouseButton.Right, 2 },
            { MouseButton.Middle, 3 },
            { MouseButton.XButton1, 4 },
            { MouseButton.XButton2, 5 },
        };

        /// <summary>
        /// Reverse lookup by value. A byte with no entry, such as 0 or 6, makes FirstOrDefault
        /// return a default pair. That pair's Key is default(MouseButton), which is
        /// MouseButton.Left, so the result cannot be told apart from code 1.
        /// </summary>
        public static MouseButton ConvertMacroMouseButton(byte d) {
            return MacroMouseButtonMap.Where(o => o.Value == d).FirstOrDefault().Key;
        }

        public static byte ConvertMacroMouseButton(MouseButton d) {
           // All five MouseButton members have entries, so only a value outside the enum throws
           // KeyNotFoundException.
           return MacroMouseButtonMap[d];
        }
    }
}

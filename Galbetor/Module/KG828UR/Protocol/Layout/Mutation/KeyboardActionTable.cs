using System.Collections.Generic;
using System.Linq;
using Legion.Haller;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;

namespace Galbetor.Module.KG828UR.Protocol.Layout.Mutation
{
    /// <summary>
    /// Two-way lookup between button actions and the two-byte codes of the key matrix of the
    /// KG828 and KG829 keyboards. The second byte is a group: 0x00 for a key, whose HID usage is
    /// the first byte; 0x08 for a modifier, whose first byte is its bit (0x01 left Control, 0x02
    /// left Shift, 0x04 left Alt, 0x08 left Windows, 0x10 to 0x80 the right ones); 0x06 for media;
    /// 0x0C for Fn, gaming mode and lighting; 0xFF for disabled.
    /// </summary>
    public class KeyboardActionTable
    {
        public static readonly IBareButtonAction PlayPause = new KBBaseAction(new byte[] { 0x02, 0x06 }, Internationalization.FindString("Legion.Keyboard.PlayPause"));
        public static readonly IBareButtonAction PrevTrack = new KBBaseAction(new byte[] { 0x04, 0x06 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"));
        public static readonly IBareButtonAction NextTrack = new KBBaseAction(new byte[] { 0x03, 0x06 }, Internationalization.FindString("Legion.Keyboard.NextTrack"));
        public static readonly IBareButtonAction VolUp = new KBBaseAction(new byte[] { 0x07, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeUp"));
        public static readonly IBareButtonAction VolDown = new KBBaseAction(new byte[] { 0x08, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"));
        public static readonly IBareButtonAction VolMute = new KBBaseAction(new byte[] { 0x06, 0x06 }, Internationalization.FindString("Legion.Keyboard.Mute"));
        public static readonly IBareButtonAction Disable = new KBBaseAction(new byte[] { 0x00, 0xFF }, Internationalization.FindString("Legion.Action.Disable"));
        public static readonly IBareButtonAction LightingSwitch = new KBBaseAction(new byte[] { 0x02, 0x0C }, Internationalization.FindString("Legion.Mouse.LightingSwitch"));
        public static readonly IBareButtonAction LightingNoOff = new KBBaseAction(new byte[] { 0x05, 0x0C }, Internationalization.FindString("Legion.Mouse.LightingNoOff"));
        public static readonly IBareButtonAction GameModeNoOff = new KBBaseAction(new byte[] { 0x01, 0x0C }, "Gaming mode");
        public static readonly IBareButtonAction Fn = new KBBaseAction(new byte[] { 0x00, 0x0C }, "Fn");
        /// <summary>
        /// The JIS conversion keys by name; the map holds their codes as the plain keys 0x8A and 0x8B.
        /// </summary>
        public static readonly IBareButtonAction Change = new KBBaseAction(new byte[] { 0x8A, 0x00 }, Internationalization.FindString("Legion.Keyboard.ChangeKey"));
        public static readonly IBareButtonAction NoChange = new KBBaseAction(new byte[] { 0x8B, 0x00 }, Internationalization.FindString("Legion.Keyboard.NotChangeKey"));

        /// <summary>
        /// The actions above must stay declared before this map, as static fields are set in text
        /// order.
        /// </summary>
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap = CreateKeyMatrixMap();

        private static IDictionary<IBareButtonAction, byte[]> CreateKeyMatrixMap()
        {
            var map = new Dictionary<IBareButtonAction, byte[]>();
            // Letters to Application, and the JIS keys Ro, Kana, Yen, Henkan and Muhenkan.
            foreach (var usage in Enumerable.Range(0x04, 0x65 - 0x04 + 1).Concat(Enumerable.Range(0x87, 5)))
            {
                map.Add(new KBAction(new byte[] { (byte)usage }, true), new byte[] { (byte)usage, 0x00 });
            }
            // Left Control (0xE0) to right Windows (0xE7), one bit each.
            for (var bit = 0; bit < 8; bit++)
            {
                map.Add(new KBAction(new byte[] { (byte)(0xE0 + bit) }, true), new byte[] { (byte)(1 << bit), 0x08 });
            }
            foreach (var action in new[] { PlayPause, PrevTrack, NextTrack, VolUp, VolDown, VolMute, Disable, LightingSwitch, LightingNoOff, GameModeNoOff, Fn })
            {
                map.Add(action, ((KBBaseAction)action).Scancode);
            }
            return map;
        }

        /// <summary>
        /// Encodes an action to its two-byte code, or null when the table lacks it. Only keyboard
        /// actions match, compared by their code bytes.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk)
        {
            foreach (var item in KeyMatrixMap)
            {
                if (bk is KBBaseAction baseAction && item.Key is KBBaseAction kbAction && baseAction.Equals(kbAction))
                {
                    return item.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Decodes a two-byte code back to its action, or null when the table lacks it.
        /// </summary>
        public static IBareButtonAction GetKeyMatrixAction(byte[] raw)
        {
            foreach (var item in KeyMatrixMap)
            {
                if (item.Value.SequenceEqual(raw))
                {
                    return item.Key;
                }
            }
            return null;
        }
    }
}

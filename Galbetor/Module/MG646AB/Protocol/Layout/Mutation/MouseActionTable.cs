/*
 * Translates between UI button actions and the two-byte codes stored in the mouse's key matrix,
 * and between mouse buttons and one-byte macro codes. KeyMatrixMap is the shared table:
 * GetKeyMatrixRaw looks up a code from an action, and GetKeyMatrixAction looks up an action from a
 * code. The named static actions are reused as map keys, so callers can compare against them
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Legion.Haller;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyAction.Keyboard;

namespace Galbetor.Module.MG646AB.Protocol.Layout.Mutation
{
    public class MouseActionTable
    {
        public readonly static IBareButtonAction PlayPause = new KBBaseAction(new byte[] { 0xb3, 0x0 }, Internationalization.FindString("Legion.Keyboard.PlayPause"));
        public readonly static IBareButtonAction PrevTrack = new KBBaseAction(new byte[] { 0xb1, 0x0 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"));
        public readonly static IBareButtonAction NextTrack = new KBBaseAction(new byte[] { 0xb0, 0x0 }, Internationalization.FindString("Legion.Keyboard.NextTrack"));
        public readonly static IBareButtonAction VolUp = new KBBaseAction(new byte[] { 0xaf, 0x0 }, Internationalization.FindString("Legion.Keyboard.VolumeUp"));
        public readonly static IBareButtonAction VolDown = new KBBaseAction(new byte[] { 0xae, 0x0 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"));
        public readonly static IBareButtonAction VolMute = new KBBaseAction(new byte[] { 0xad, 0x0 }, Internationalization.FindString("Legion.Keyboard.Mute"));
        public readonly static IBareButtonAction Disable = new KBBaseAction(new byte[2], Internationalization.FindString("Legion.Action.Disable"));
        public readonly static IBareButtonAction ReportRate = new KBBaseAction(new byte[] { 0xb8, 0x0 }, Internationalization.FindString("sytemex.Mouse.ReportRateSet"));
        public readonly static IBareButtonAction Accelerator = new KBBaseAction(new byte[] { 0x9a, 0x1 }, Internationalization.FindString("sytemex.Mouse.KeyMultiple"));

        /// <summary>
        /// Every lookup scans the entries and compares with Equals or byte values rather than using
        /// the dictionary's hashing. In this table every value has a different first byte.
        /// </summary>
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap = new Dictionary<IBareButtonAction, byte[]>
        {
            {  new MouseButtonAction(MouseButton.Left), new byte[] { 0x1, 0x0 } },
            {  new MouseButtonAction(MouseButton.Right), new byte[] { 0x2, 0x0 } },
            {  new MouseButtonAction(MouseButton.Middle), new byte[] { 0x4, 0x0 } },
            {  new MouseButtonAction(MouseButton.XButton1), new byte[] { 0x5, 0x0 } },
            {  new MouseButtonAction(MouseButton.XButton2), new byte[] { 0x6, 0x0 } },
            {  new MouseButtonAction(MouseButtonAction.DPISwitch), new byte[] { 0x8e, 0x0 } },
            {  PlayPause, new byte[] { 0xb3, 0x0 } },
            {  PrevTrack, new byte[] { 0xb1, 0x0 } },
            {  NextTrack, new byte[] { 0xb0, 0x0 } },
            {  VolUp, new byte[] { 0xaf, 0x0 } },
            {  VolDown, new byte[] { 0xae, 0x0 } },
            {  VolMute, new byte[] { 0xad, 0x0 } },
            {  Disable, new byte[2] },
            {  ReportRate, new byte[] { 0xb8, 0x0 } },
            {  Accelerator, new byte[] { 0x9a, 0x1 } }
        };

        public static IDictionary<MouseButton, byte> MacroMouseButtonMap = new Dictionary<MouseButton, byte>
        {
            {  MouseButton.Left, 0x01 },
            {  MouseButton.Right, 0x02 },
            {  MouseButton.Middle, 0x03 },
            {  MouseButton.XButton1, 0x04 },
            {  MouseButton.XButton2, 0x05 },
        };


        /// <summary>
        /// Matches only when both the argument and the entry are MouseButtonAction, or both are
        /// KBBaseAction. Any other action type, or no match, returns null. The returned array is
        /// the one stored in the map, so writing to it changes the table.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk)
        {
            foreach (var d in KeyMatrixMap) 
            {
                if (bk is MouseButtonAction mbk && d.Key is MouseButtonAction mak)
                {
                    if (mbk.Equals(mak))
                    {
                        return d.Value;
                    }
                }
                if (bk is KBBaseAction kba && d.Key is KBBaseAction kka)
                {
                    if (kba.Equals(kka))
                    {
                        return d.Value;
                    }
                }
            }

            return null;
        }

        public static IBareButtonAction GetKeyMatrixAction(byte[] raw)
        {
            foreach (var d in KeyMatrixMap)
            {
                // Entries whose first byte is 0xf2 must match the whole sequence. Entries whose
                // first byte is 0xfe match on the second byte only. No entry in the current table
                // starts with either byte, so every lookup reaches the final branch.
                if (d.Value[0] == 0xf2)
                    {
                    if (d.Value.SequenceEqual(raw))
                    {
                        return d.Key;
                    }

                }
                else if (d.Value[0] == 0xfe)
                {
                    if (d.Value[1] != raw[1])
                        continue;

                    return d.Key;

                }
                else
                {
                    // Only the first byte is compared. For example, raw {0x4, 0x7} returns the
                    // Middle button action because the second byte is ignored. raw must hold at
                    // least one byte, and two if a 0xfe entry is checked.
                    if (d.Value[0] != raw[0])
                        continue;

                    return d.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// An unknown byte finds nothing, so the default pair's Key is returned, which is
        /// MouseButton.Left.
        /// </summary>
        public static MouseButton ConvertMacroMouseButton(byte d) =>                         MacroMouseButtonMap.Where(o =>
                            {
                                return o.Value == d;
                            }).FirstOrDefault().Key;

        /// <summary>
        /// The map covers all five MouseButton values, so the indexer throws only for values cast
        /// from outside the enum.
        /// </summary>
        public static byte ConvertMacroMouseButton(MouseButton d) => MacroMouseButtonMap[d];
    }
}

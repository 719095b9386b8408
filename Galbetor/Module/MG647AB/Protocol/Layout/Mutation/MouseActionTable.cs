/*
 * Translates mouse button assignments between action objects and two-byte codes, and translates
 * macro mouse buttons between MouseButton values and single bytes. The static media, volume,
 * disable, report-rate and accelerator actions are built once and reused as keys in KeyMatrixMap.
 * GetKeyMatrixRaw reads that map from action to bytes, and GetKeyMatrixAction reads it from bytes
 * to action. Both ConvertMacroMouseButton overloads use MacroMouseButtonMap the same way. All
 * members are static, so every caller shares the same tables.
 */
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Legion.Haller;

namespace Galbetor.Module.MG647AB.Protocol.Layout.Mutation
{
    public class MouseActionTable
    {
        /// <summary>
        /// Each shared action pairs a two-byte code with a localized label, and KeyMatrixMap
        /// repeats the same bytes for these instances.
        /// </summary>
        public static readonly IBareButtonAction PlayPause = new KBBaseAction(
            new byte[2] { 0xB3, 0x00 }, Internationalization.FindString("Legion.Keyboard.PlayPause"));

        public static readonly IBareButtonAction PrevTrack = new KBBaseAction(
            new byte[2] { 0xB1, 0x00 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"));

        public static readonly IBareButtonAction NextTrack = new KBBaseAction(
            new byte[2] { 0xB0, 0x00 }, Internationalization.FindString("Legion.Keyboard.NextTrack"));

        public static readonly IBareButtonAction VolUp = new KBBaseAction(
            new byte[2] { 0xAF, 0x00 }, Internationalization.FindString("Legion.Keyboard.VolumeUp"));

        public static readonly IBareButtonAction VolDown = new KBBaseAction(
            new byte[2] { 0xAE, 0x00 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"));

        public static readonly IBareButtonAction VolMute = new KBBaseAction(
            new byte[2] { 0xAD, 0x00 }, Internationalization.FindString("Legion.Keyboard.Mute"));

        public static readonly IBareButtonAction Disable = new KBBaseAction(
            new byte[2] { 0x00, 0x00 }, Internationalization.FindString("Legion.Action.Disable"));

        public static readonly IBareButtonAction ReportRate = new KBBaseAction(
            new byte[2] { 0xB8, 0x00 }, Internationalization.FindString("sytemex.Mouse.ReportRateSet"));

        public static readonly IBareButtonAction Accelerator = new KBBaseAction(
            new byte[2] { 0x9A, 0x01 }, Internationalization.FindString("sytemex.Mouse.KeyMultiple"));

        /// <summary>
        /// Declared after the action fields it uses because static initializers run in textual
        /// order; any field still null here would make the Dictionary initializer throw on a null
        /// key.
        /// </summary>
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap = new Dictionary<IBareButtonAction, byte[]>
        {
            {
                new MouseButtonAction(MouseButton.Left),
                new byte[2]{ 0x01, 0x00}
            },
            {
                new MouseButtonAction(MouseButton.Right),
                new byte[2]{ 0x02, 0x00}
            },
            {
                new MouseButtonAction(MouseButton.Middle),
                new byte[2]{ 0x04, 0x00}
            },
            {
                new MouseButtonAction(MouseButton.XButton1),
                new byte[2]{ 0x05, 0x00}
            },
            {
                new MouseButtonAction(MouseButton.XButton2),
                new byte[2]{ 0x06, 0x00}
            },
            {
                new MouseButtonAction(MouseButtonAction.DPISwitch),
                new byte[2]{ 0x8E, 0x00}
            },
            {
                PlayPause,  new byte[2]{ 0xB3, 0x00}
            },
            {
                PrevTrack,  new byte[2]{ 0xB1, 0x00}
            },
            {
                NextTrack,  new byte[2]{ 0xB0, 0x00}
            },
            {
                VolUp,  new byte[2]{ 0xAF, 0x00}
            },
            {
                VolDown,  new byte[2]{ 0xAE, 0x00}
            },
            {
                VolMute,  new byte[2]{ 0xAD, 0x00}
            },
            {
                Disable,  new byte[2]{ 0x00, 0x00}
            },
            {
                ReportRate, new byte[2] {0xB8, 0x00}
            },
            {
                Accelerator, new byte[2]{ 0x9A, 0x01 }
            }
        };

        /// <summary>
        /// Scans every entry instead of indexing. A match needs bk and the key to both be
        /// MouseButtonAction or both be KBBaseAction, and Equals must also hold. Any other action
        /// type, or no match, returns null.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk)
        {
            foreach (var kp in KeyMatrixMap)
            {
                if (bk is MouseButtonAction m && kp.Key is MouseButtonAction km && m.Equals(km))
                {
                    return kp.Value;
                }
                else if (bk is KBBaseAction kb && kp.Key is KBBaseAction kk && kb.Equals(kk))
                {
                    return kp.Value;
                }
            }
            return null;
        }

        public static IBareButtonAction GetKeyMatrixAction(byte[] raw)
        {
            foreach (var p in KeyMatrixMap)
            {
                // The stored code's first byte picks the rule: 0xF2 entries need the whole array
                // to be equal, 0xFE entries compare only the second byte, and all other entries
                // compare only the first byte. For example, raw {0x9A, 0x01} and raw {0x9A, 0x07}
                // both return Accelerator. raw needs at least one byte, or two once an 0xFE entry
                // is reached, or indexing throws.
                if (p.Value[0] == 0xF2)
                {
                    if (Enumerable.SequenceEqual(p.Value, raw))
                    {
                        return p.Key;
                    }
                }
                else if (p.Value[0] == 0xFE)
                {
                    if (p.Value[1] == raw[1])
                    {
                        return p.Key;
                    }
                }
                else if (p.Value[0] == raw[0])
                {
                    return p.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Macro byte codes 1 to 5 for the five MouseButton values.
        /// </summary>
        public static IDictionary<MouseButton, byte> MacroMouseButtonMap = new Dictionary<MouseButton, byte>
        {
            {
                MouseButton.Left, 1
            },
            {
                MouseButton.Right, 2
            },
            {
                MouseButton.Middle, 3
            },
            {
                MouseButton.XButton1, 4
            },
            {
                MouseButton.XButton2, 5
            }
        };

        public static MouseButton ConvertMacroMouseButton(byte d)
        {
            // On a miss, FirstOrDefault yields a default pair whose Key is default(MouseButton),
            // which is MouseButton.Left, so bytes such as 0 or 9 come back as Left, just like byte
            // 1.
            return MacroMouseButtonMap.Where(o => o.Value == d).FirstOrDefault().Key;
        }

        public static byte ConvertMacroMouseButton(MouseButton d)
        {
            // Every MouseButton value is a key here, so the indexer finds each one; for example,
            // XButton1 gives 4.
            return MacroMouseButtonMap[d];
        }
    }
}

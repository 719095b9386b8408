/*
 * Converts button actions to their raw byte codes and back, and converts macro mouse buttons to
 * single-byte codes and back. Actions come in two kinds, MouseButtonAction and the KBBaseAction
 * media and game-mode keys defined here, and both kinds sit in one table. GetKeyMatrixRaw scans
 * that table by equality, GetKeyMatrixAction reads it in reverse by first-byte rules, and the
 * macro pair uses a separate five-entry map.
 */
namespace Galbetor.Module.MG646A.Protocol.Layout.Mutation
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    using Galbetor.UI.KeyAction.Interface;
    using Galbetor.UI.KeyAction.Keyboard;
    using Galbetor.UI.KeyAction.Mouse;
    using Galbetor.UI.KeyLayout;

    using Legion.Haller;

    public class MouseActionTable
    {
        /// <summary>
        /// Media keys carry a two-byte payload and a localized label; the label is looked up once,
        /// when the class is first used.
        /// </summary>
        public static readonly IBareButtonAction PlayPause = new KBBaseAction(new byte[] { 0x02, 0x06 }, Internationalization.FindString("Legion.Keyboard.PlayPause"));

        public static readonly IBareButtonAction PrevTrack = new KBBaseAction(new byte[] { 0x04, 0x06 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"));

        public static readonly IBareButtonAction NextTrack = new KBBaseAction(new byte[] { 0x03, 0x06 }, Internationalization.FindString("Legion.Keyboard.NextTrack"));

        public static readonly IBareButtonAction VolUp = new KBBaseAction(new byte[] { 0x07, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeUp"));

        public static readonly IBareButtonAction VolDown = new KBBaseAction(new byte[] { 0x08, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"));

        public static readonly IBareButtonAction VolMute = new KBBaseAction(new byte[] { 0x06, 0x06 }, Internationalization.FindString("Legion.Keyboard.Mute"));

        public static readonly IBareButtonAction GameModeNoOff = new KBBaseAction(new byte[] { 0x01, 0x0C }, "Gaming mode");

        /// <summary>
        /// Codes are five bytes with the meaning in the first byte. GameModeNoOff is the exception:
        /// its code is only two bytes and starts with 0x01, like Disable2. No listed entry starts
        /// with 0xF2 or 0xFE, so those branches of GetKeyMatrixAction apply only to entries added
        /// to this public, non-readonly table.
        /// </summary>
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap = new Dictionary<IBareButtonAction, byte[]>
                                {
                                    { new MouseButtonAction(MouseButton.Left), new byte[] { 0xB0, 0x00, 0x00, 0x00, 0x00 } },
                                    { new MouseButtonAction(MouseButton.Right), new byte[] { 0xB1, 0x00, 0x00, 0x00, 0x00 } },
                                    { new MouseButtonAction(MouseButton.Middle), new byte[] { 0xB2, 0x00, 0x00, 0x00, 0x00 } },
                                    { new MouseButtonAction(MouseButton.XButton2), new byte[] { 0xB3, 0x00, 0x00, 0x00, 0x00 } },
                                    { new MouseButtonAction(MouseButton.XButton1), new byte[] { 0xB4, 0x00, 0x00, 0x00, 0x00 } },
                                    { new MouseButtonAction(MouseButtonAction.ScrollUp), new byte[] { 0xB5, 0x00, 0x00, 0x00, 0x00 } },
                                    { new MouseButtonAction(MouseButtonAction.ScrollDown), new byte[] { 0xB6, 0x00, 0x00, 0x00, 0x00 } },
                                    { new MouseButtonAction(MouseButtonAction.LightingNoOff), new byte[] { 0xD0, 0x00, 0x00, 0x00, 0x00 } },
                                    { new MouseButtonAction(MouseButtonAction.LightingSwitch), new byte[] { 0xC8, 0x00, 0x00, 0x00, 0x00 } },
                                    { new MouseButtonAction(MouseButtonAction.DPISwitch), new byte[] { 0xC1, 0x00, 0x00, 0x00, 0x00 } },
                                    { new MouseButtonAction(MouseButtonAction.Disable1), new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00 } },
                                    { new MouseButtonAction(MouseButtonAction.Disable2), new byte[] { 0x01, 0x00, 0x00, 0x00, 0x00 } },
                                    { PlayPause, new byte[] { 0x93, 0x00, 0x00, 0x00, 0x00 } },
                                    { PrevTrack, new byte[] { 0x95, 0x00, 0x00, 0x00, 0x00 } },
                                    { NextTrack, new byte[] { 0x96, 0x00, 0x00, 0x00, 0x00 } },
                                    { VolUp, new byte[] { 0x90, 0x00, 0x00, 0x00, 0x00 } },
                                    { VolDown, new byte[] { 0x91, 0x00, 0x00, 0x00, 0x00 } },
                                    { VolMute, new byte[] { 0x92, 0x00, 0x00, 0x00, 0x00 } },
                                    { GameModeNoOff, new byte[] { 0x01, 0x0C } }
                                };

        /// <summary>
        /// Macro buttons use codes 1 to 5; 0 is not assigned.
        /// </summary>
        public static IDictionary<MouseButton, byte> MacroMouseButtonMap = new Dictionary<MouseButton, byte>
                                    {
                                        { MouseButton.Left, 0x01 },
                                        { MouseButton.Right, 0x02 },
                                        { MouseButton.Middle, 0x03 },
                                        { MouseButton.XButton1, 0x04 },
                                        { MouseButton.XButton2, 0x05 }
                                    };

        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // Scans the entries instead of indexing the dictionary, and only compares keys of the
            // same concrete type as bk. The stored array itself is returned, so changing it
            // changes the table. Any other action type, or an unlisted action, gives null.
            foreach (KeyValuePair<IBareButtonAction, byte[]> kvp in KeyMatrixMap)
            {
                if (bk is MouseButtonAction a && kvp.Key is MouseButtonAction b && a.Equals(b))
                {
                    return kvp.Value;
                }

                if (bk is KBBaseAction c && kvp.Key is KBBaseAction d && c.Equals(d))
                {
                    return kvp.Value;
                }
            }

            return null;
        }

        public static IBareButtonAction GetKeyMatrixAction(byte[] raw)
        {
            // GameModeNoOff is checked first and must match raw on all of its bytes. Entries
            // starting with 0xF2 must equal raw exactly, entries starting with 0xFE match
            // on the second byte, and all others match on the first byte only, so raw {0xB0, 0x12,
            // ...} still gives Left. raw needs at least one byte, and two once a 0xFE entry is
            // checked. Returns null when nothing matches.
            byte[] gameMode = GetKeyMatrixRaw(GameModeNoOff);
            // gameMode is {0x01, 0x0C}, so raw {0x01, 0x0C, 0x00, 0x00, 0x00} returns
            // GameModeNoOff here. This check runs first because the first-byte loop below could
            // otherwise return Disable2, whose code also starts with 0x01.
            if (gameMode != null && raw.Length >= gameMode.Length && raw.Take(gameMode.Length).SequenceEqual(gameMode))
            {
                return GameModeNoOff;
            }

            // Dictionary enumeration order decides which entry wins when two entries share a first
            // byte.
            foreach (KeyValuePair<IBareButtonAction, byte[]> kvp in KeyMatrixMap)
            {
                if (kvp.Value[0] == 0xF2)
                {
                    if (kvp.Value.SequenceEqual(raw))
                    {
                        return kvp.Key;
                    }
                }
                else if (kvp.Value[0] == 0xFE)
                {
                    if (kvp.Value[1] == raw[1])
                    {
                        return kvp.Key;
                    }
                }
                else if (kvp.Value[0] == raw[0])
                {
                    // For raw {0xB5, ...} this returns ScrollUp.
                    return kvp.Key;
                }
            }

            return null;
        }

        public static MouseButton ConvertMacroMouseButton(byte d)
        {
            // Reverse lookup by value. A byte not in the map gives the default pair, whose Key is
            // default(MouseButton), which is MouseButton.Left, so 0x00 and 0x01 both give Left.
            return MacroMouseButtonMap.Where(o => o.Value == d).FirstOrDefault().Key;
        }

        public static byte ConvertMacroMouseButton(MouseButton d)
        {
            // The indexer throws KeyNotFoundException for any value outside the five mapped
            // buttons.
            return MacroMouseButtonMap[d];
        }
    }
}

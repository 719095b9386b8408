/*
 * Maps key-remapping actions to the two-byte codes that stand for them, in both directions, and
 * maps mouse buttons to the single-byte codes used in macros. The named special actions are built
 * once as static fields. Each gets its own two-byte code and a display label, and some labels are
 * looked up through Internationalization.FindString. KeyMatrixMap then pairs the standard keyboard
 * keys, plus most of those named actions, with a byte pair. GetKeyMatrixRaw turns an action into
 * its byte pair and GetKeyMatrixAction turns bytes back into an action. Both scan the shared map
 * from the start and return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using Legion.Haller;

namespace Galbetor.Module.KG837URJP.Protocol.Layout.Mutation
{
    /// <summary>
    /// All members are static, and the static field initializers run in textual order. The named
    /// action fields therefore exist before KeyMatrixMap, declared below them, uses them as keys.
    /// If the map were moved above them, those keys would still be null when it is built, and
    /// adding a null key to a Dictionary throws.
    /// </summary>
    public class KeyboardActionTable
    {
        /// <summary>
        /// GameMode has the same bytes as GameModeNoOff, but only GameModeNoOff is a key in
        /// KeyMatrixMap. So GetKeyMatrixAction(new byte[] { 0x01, 0x0C }) returns GameModeNoOff.
        /// Whether GetKeyMatrixRaw(GameMode) finds that entry depends on how KBBaseAction.Equals
        /// compares the two.
        /// </summary>
        public static readonly IBareButtonAction GameMode = new KBBaseAction(new byte[] { 0x01, 0x0C }, "Game Mode");
        /// <summary>
        /// Second byte 0x06 groups PlayPause, PrevTrack, NextTrack, VolUp, VolDown and VolMute, and
        /// the first byte tells them apart. Their map entries repeat the same pairs given here, so
        /// the constructor bytes and the map values have to be edited together.
        /// </summary>
        public static readonly IBareButtonAction PlayPause = new KBBaseAction(new byte[] { 0x02, 0x06 }, Internationalization.FindString("Legion.Keyboard.PlayPause"));
        /// <summary>
        /// Backlight {0x03,0x0C} and NextTrack {0x03,0x06} share the first byte 0x03. Only the full
        /// pair separates them, which is why GetKeyMatrixAction compares whole sequences rather
        /// than a single byte.
        /// </summary>
        public static readonly IBareButtonAction Backlight = new KBBaseAction(new byte[] { 0x03, 0x0C }, "Backlight");
        public static readonly IBareButtonAction PrevTrack = new KBBaseAction(new byte[] { 0x04, 0x06 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"));
        public static readonly IBareButtonAction NextTrack = new KBBaseAction(new byte[] { 0x03, 0x06 }, Internationalization.FindString("Legion.Keyboard.NextTrack"));
        public static readonly IBareButtonAction VolUp = new KBBaseAction(new byte[] { 0x07, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeUp"));
        public static readonly IBareButtonAction VolDown = new KBBaseAction(new byte[] { 0x08, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"));
        public static readonly IBareButtonAction VolMute = new KBBaseAction(new byte[] { 0x06, 0x06 }, Internationalization.FindString("Legion.Keyboard.Mute"));
        /// <summary>
        /// Disable {0x00,0xFF} and DisableFn {0xFF,0xFF} differ only in the first byte, so both
        /// bytes must be kept when a disable code is written or read back.
        /// </summary>
        public static readonly IBareButtonAction Disable = new KBBaseAction(new byte[] { 0x00, 0xFF }, Internationalization.FindString("Legion.Action.Disable"));
        /// <summary>
        /// Second byte 0x0C groups these actions by first byte: GameMode and GameModeNoOff use
        /// 0x01, LightingSwitch 0x02, Backlight 0x03, LightingNoOff 0x05 and Fn 0xFC.
        /// </summary>
        public static readonly IBareButtonAction LightingSwitch = new KBBaseAction(new byte[] { 0x02, 0x0C }, Internationalization.FindString("Legion.Mouse.LightingSwitch"));
        public static readonly IBareButtonAction LightingNoOff = new KBBaseAction(new byte[] { 0x05, 0x0C }, Internationalization.FindString("Legion.Mouse.LightingNoOff"));
        /// <summary>
        /// Written 0xFC here and 0xfc in the map. It is the same value, so SequenceEqual treats the
        /// two arrays as equal.
        /// </summary>
        public static readonly IBareButtonAction Fn = new KBBaseAction(new byte[] { 0xFC, 0x0C }, "Fn");
        public static readonly IBareButtonAction GameModeNoOff = new KBBaseAction(new byte[] { 0x01, 0x0C }, "Gaming mode");
        /// <summary>
        /// Change and NoChange end in 0x00 like ordinary key entries and are not keys in
        /// KeyMatrixMap. Their first bytes 0x8A and 0x8B equal the codes of the KBAction entries
        /// listed as Henkan and Muhenkan. So GetKeyMatrixAction(new byte[] { 0x8A, 0x00 }) returns
        /// that KBAction, not Change.
        /// </summary>
        public static readonly IBareButtonAction Change = new KBBaseAction(new byte[] { 0x8A, 0x00 }, Internationalization.FindString("Legion.Keyboard.ChangeKey"));
        public static readonly IBareButtonAction NoChange = new KBBaseAction(new byte[] { 0x8B, 0x00 }, Internationalization.FindString("Legion.Keyboard.NotChangeKey"));
        /// <summary>
        /// Second byte 0x07 marks the eight mouse actions, numbered 0x00 for MouseLeft through 0x07
        /// for MouseDouble. These pairs are separate from the single-byte codes in
        /// MacroMouseButtonMap.
        /// </summary>
        public static readonly IBareButtonAction MouseLeft = new KBBaseAction(new byte[] { 0x00, 0x07 }, Internationalization.FindString("sytemex.Keyboard.MouseLeft"));
        public static readonly IBareButtonAction MouseRight = new KBBaseAction(new byte[] { 0x01, 0x07 }, Internationalization.FindString("sytemex.Keyboard.MouseRight"));
        public static readonly IBareButtonAction MouseMiddle = new KBBaseAction(new byte[] { 0x02, 0x07 }, Internationalization.FindString("sytemex.Keyboard.MouseMiddle"));
        public static readonly IBareButtonAction Mouse4 = new KBBaseAction(new byte[] { 0x03, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mouse4"));
        public static readonly IBareButtonAction Mouse5 = new KBBaseAction(new byte[] { 0x04, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mouse5"));
        public static readonly IBareButtonAction MouseUp = new KBBaseAction(new byte[] { 0x05, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mouseup"));
        public static readonly IBareButtonAction MouseDown = new KBBaseAction(new byte[] { 0x06, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mousedown"));
        public static readonly IBareButtonAction MouseDouble = new KBBaseAction(new byte[] { 0x07, 0x07 }, "Double");
        /// <summary>
        /// The first bytes 0x3A to 0x3D are the same codes used for the F1 to F4 entries. The
        /// second byte 0x02, instead of 0x00, keeps Profile1 {0x3A,0x02} apart from plain F1
        /// {0x3A,0x00}.
        /// </summary>
        public static readonly IBareButtonAction Profile1 = new KBBaseAction(new byte[] { 0x3A, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile1"));
        public static readonly IBareButtonAction Profile2 = new KBBaseAction(new byte[] { 0x3B, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile2"));
        public static readonly IBareButtonAction Profile3 = new KBBaseAction(new byte[] { 0x3C, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile3"));
        public static readonly IBareButtonAction ProfileCycle = new KBBaseAction(new byte[] { 0x3D, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Cycle"));
        /// <summary>
        /// ImeOn {0x90,0x00} and ImeOff {0x91,0x00} use the same 0x00 second byte as ordinary keys.
        /// Their first bytes do not match any KBAction code listed in KeyMatrixMap, so reverse
        /// lookup lands on these two actions.
        /// </summary>
        public static readonly IBareButtonAction ImeOn = new KBBaseAction(new byte[] { 0x90, 0x00 }, "IME ON");
        public static readonly IBareButtonAction ImeOff = new KBBaseAction(new byte[] { 0x91, 0x00 },"IME OFF");

        /// <summary>
        /// Both bytes are 0xFF. This is the only pair in the table whose second byte is 0xFF other
        /// than Disable's.
        /// </summary>
        public static readonly IBareButtonAction DisableFn = new KBBaseAction(new byte[] { 0xff, 0xff }, Internationalization.FindString("sytemex.Keyboard.DisableFn"));

        /// <summary>
        /// RTn carries n minus 1 in its first byte and 0x0e in its second. For example, RT1 is
        /// {0x00,0x0e}, RT10 is {0x09,0x0e} and RT20 is {0x13,0x0e} (0x13 = 19).
        /// </summary>
        public static readonly IBareButtonAction RT1 = new KBBaseAction(new byte[] { 0x00, 0x0e }, "RT1");
        public static readonly IBareButtonAction RT2 = new KBBaseAction(new byte[] { 0x01, 0x0e }, "RT2");
        public static readonly IBareButtonAction RT3 = new KBBaseAction(new byte[] { 0x02, 0x0e }, "RT3");
        public static readonly IBareButtonAction RT4 = new KBBaseAction(new byte[] { 0x03, 0x0e }, "RT4");
        public static readonly IBareButtonAction RT5 = new KBBaseAction(new byte[] { 0x04, 0x0e }, "RT5");
        public static readonly IBareButtonAction RT6 = new KBBaseAction(new byte[] { 0x05, 0x0e }, "RT6");
        public static readonly IBareButtonAction RT7 = new KBBaseAction(new byte[] { 0x06, 0x0e }, "RT7");
        public static readonly IBareButtonAction RT8 = new KBBaseAction(new byte[] { 0x07, 0x0e }, "RT8");
        public static readonly IBareButtonAction RT9 = new KBBaseAction(new byte[] { 0x08, 0x0e }, "RT9");
        public static readonly IBareButtonAction RT10 = new KBBaseAction(new byte[] { 0x09, 0x0e }, "RT10");
        public static readonly IBareButtonAction RT11 = new KBBaseAction(new byte[] { 0x0a, 0x0e }, "RT11");
        public static readonly IBareButtonAction RT12 = new KBBaseAction(new byte[] { 0x0b, 0x0e }, "RT12");
        public static readonly IBareButtonAction RT13 = new KBBaseAction(new byte[] { 0x0c, 0x0e }, "RT13");
        public static readonly IBareButtonAction RT14 = new KBBaseAction(new byte[] { 0x0d, 0x0e }, "RT14");
        public static readonly IBareButtonAction RT15 = new KBBaseAction(new byte[] { 0x0e, 0x0e }, "RT15");
        public static readonly IBareButtonAction RT16 = new KBBaseAction(new byte[] { 0x0f, 0x0e }, "RT16");
        public static readonly IBareButtonAction RT17 = new KBBaseAction(new byte[] { 0x10, 0x0e }, "RT17");
        public static readonly IBareButtonAction RT18 = new KBBaseAction(new byte[] { 0x11, 0x0e }, "RT18");
        public static readonly IBareButtonAction RT19 = new KBBaseAction(new byte[] { 0x12, 0x0e }, "RT19");
        public static readonly IBareButtonAction RT20 = new KBBaseAction(new byte[] { 0x13, 0x0e }, "RT20");

        /// <summary>
        /// RAn uses the same first-byte index as RTn, with second byte 0x0f, so RA10 is
        /// {0x09,0x0f}. The labels repeat "RT1" to "RT20", so the display text alone does not tell
        /// an RA action from the matching RT action; only the byte pair does.
        /// </summary>
        public static readonly IBareButtonAction RA1 = new KBBaseAction(new byte[] { 0x00, 0x0f }, "RT1");
        public static readonly IBareButtonAction RA2 = new KBBaseAction(new byte[] { 0x01, 0x0f }, "RT2");
        public static readonly IBareButtonAction RA3 = new KBBaseAction(new byte[] { 0x02, 0x0f }, "RT3");
        public static readonly IBareButtonAction RA4 = new KBBaseAction(new byte[] { 0x03, 0x0f }, "RT4");
        public static readonly IBareButtonAction RA5 = new KBBaseAction(new byte[] { 0x04, 0x0f }, "RT5");
        public static readonly IBareButtonAction RA6 = new KBBaseAction(new byte[] { 0x05, 0x0f }, "RT6");
        public static readonly IBareButtonAction RA7 = new KBBaseAction(new byte[] { 0x06, 0x0f }, "RT7");
        public static readonly IBareButtonAction RA8 = new KBBaseAction(new byte[] { 0x07, 0x0f }, "RT8");
        public static readonly IBareButtonAction RA9 = new KBBaseAction(new byte[] { 0x08, 0x0f }, "RT9");
        public static readonly IBareButtonAction RA10 = new KBBaseAction(new byte[] { 0x09, 0x0f }, "RT10");
        public static readonly IBareButtonAction RA11 = new KBBaseAction(new byte[] { 0x0a, 0x0f }, "RT11");
        public static readonly IBareButtonAction RA12 = new KBBaseAction(new byte[] { 0x0b, 0x0f }, "RT12");
        public static readonly IBareButtonAction RA13 = new KBBaseAction(new byte[] { 0x0c, 0x0f }, "RT13");
        public static readonly IBareButtonAction RA14 = new KBBaseAction(new byte[] { 0x0d, 0x0f }, "RT14");
        public static readonly IBareButtonAction RA15 = new KBBaseAction(new byte[] { 0x0e, 0x0f }, "RT15");
        public static readonly IBareButtonAction RA16 = new KBBaseAction(new byte[] { 0x0f, 0x0f }, "RT16");
        public static readonly IBareButtonAction RA17 = new KBBaseAction(new byte[] { 0x10, 0x0f }, "RT17");
        public static readonly IBareButtonAction RA18 = new KBBaseAction(new byte[] { 0x11, 0x0f }, "RT18");
        public static readonly IBareButtonAction RA19 = new KBBaseAction(new byte[] { 0x12, 0x0f }, "RT19");
        public static readonly IBareButtonAction RA20 = new KBBaseAction(new byte[] { 0x13, 0x0f }, "RT20");

        /// <summary>
        /// Maps to {0xBB,0xBB} in KeyMatrixMap, the same pair given here.
        /// </summary>
        public static readonly IBareButtonAction BB = new KBBaseAction(new byte[] { 0xBB, 0xBB }, "");

        /// <summary>
        /// Returns the byte pair stored for bk by walking KeyMatrixMap and returning the value of
        /// the first key that KBBaseAction.Equals matches. It returns null when bk is null, is not
        /// a KBBaseAction, or matches no key.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // This is a linear scan over all entries rather than a dictionary lookup, so matching
            // relies on KBBaseAction.Equals instead of the dictionary's own key comparison.
            foreach (var entry in KeyMatrixMap)
            {
                // The type test on bk is repeated on every pass. When it fails, no entry can match
                // and the loop simply runs to the end. Keys that are not KBBaseAction are skipped
                // by the pattern test.
                if (bk is KBBaseAction)
                    if (entry.Key is KBBaseAction ba && ((KBBaseAction)bk).Equals(ba))
                    {
                        // Returns the array held in the map itself, not a copy. A caller that
                        // writes into it changes the stored entry, and later lookups in both
                        // directions see the change.
                        return entry.Value;
                    }
            }
            // Reached when no entry matched, so callers must handle null before sending or
            // indexing the result.
            return null;
        }

        /// <summary>
        /// Finds the action whose stored bytes equal raw, scanning KeyMatrixMap from the start and
        /// stopping at the first match. It returns null when no entry matches.
        /// </summary>
        public static IBareButtonAction GetKeyMatrixAction(byte[] raw)
        {
            foreach (var entry in KeyMatrixMap)
            {
                // SequenceEqual requires the same length and the same bytes in order. A one-byte
                // input like {0x29} never matches the two-byte entry {0x29,0x00}. A null raw makes
                // SequenceEqual throw ArgumentNullException rather than return null.
                if (entry.Value.SequenceEqual(raw))
                {
                    // If two entries hold equal byte arrays, this returns whichever one the
                    // enumeration reaches first.
                    return entry.Key;
                }
            }
            // No stored pair matched raw. Callers get null rather than a default action.
            return null;
        }

        /// <summary>
        /// Standard keys are KBAction instances built from one code byte and true. Their value is
        /// that code followed by 0x00, except the modifier codes 0xE0 to 0xE6, which get 0x08:
        /// LSHIFT 0xE1 maps to {0xE1,0x08}. The single-byte codes follow the USB HID keyboard usage
        /// IDs noted beside them, such as 0x04 for A and 0x29 for Esc. The named actions come after
        /// the standard keys, each paired with the bytes it was built with. The field is public and
        /// not readonly, so replacing the dictionary or adding to it changes what both lookup
        /// methods return for all callers.
        /// </summary>
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap = new Dictionary<IBareButtonAction, byte[]>
        {
            { new KBAction(new byte[] { 0x29 },true), new byte[] { 0x29, 0x00 } }, // KEY_ESC
            { new KBAction(new byte[] { 0x3A },true), new byte[] { 0x3A, 0x00 } }, // KEY_F1
            { new KBAction(new byte[] { 0x3B },true), new byte[] { 0x3B, 0x00 } }, // KEY_F2
            { new KBAction(new byte[] { 0x3C },true), new byte[] { 0x3C, 0x00 } }, // KEY_F3
            { new KBAction(new byte[] { 0x3D },true), new byte[] { 0x3D, 0x00 } }, // KEY_F4
            { new KBAction(new byte[] { 0x3E },true), new byte[] { 0x3E, 0x00 } }, // KEY_F5
            { new KBAction(new byte[] { 0x3F },true), new byte[] { 0x3F, 0x00 } }, // KEY_F6
            { new KBAction(new byte[] { 0x40 },true), new byte[] { 0x40, 0x00 } }, // KEY_F7

            { new KBAction(new byte[] { 0x41 },true), new byte[] { 0x41, 0x00 } }, // KEY_F8
            { new KBAction(new byte[] { 0x42 },true), new byte[] { 0x42, 0x00 } }, // KEY_F9
            { new KBAction(new byte[] { 0x43 },true), new byte[] { 0x43, 0x00 } }, // KEY_F10
            { new KBAction(new byte[] { 0x44 },true), new byte[] { 0x44, 0x00 } }, // KEY_F11
            { new KBAction(new byte[] { 0x45 },true), new byte[] { 0x45, 0x00 } }, // KEY_F12
            { new KBAction(new byte[] { 0x46 },true), new byte[] { 0x46, 0x00 } }, // KEY_PRINTSCREEN
            { new KBAction(new byte[] { 0x47 },true), new byte[] { 0x47, 0x00 } }, // KEY_SCROLLLOCK
            { new KBAction(new byte[] { 0x48 },true), new byte[] { 0x48, 0x00 } }, // KEY_PAUSE

            { new KBAction(new byte[] { 0x35 },true), new byte[] { 0x35, 0x00 } }, // KEY_`~

            { new KBAction(new byte[] { 0x1E },true), new byte[] { 0x1E, 0x00 } }, // KEY_1!
            { new KBAction(new byte[] { 0x1F },true), new byte[] { 0x1F, 0x00 } }, // KEY_2@
            { new KBAction(new byte[] { 0x20 },true), new byte[] { 0x20, 0x00 } }, // KEY_3#
            { new KBAction(new byte[] { 0x21 },true), new byte[] { 0x21, 0x00 } }, // KEY_4$
            { new KBAction(new byte[] { 0x22 },true), new byte[] { 0x22, 0x00 } }, // KEY_5%
            { new KBAction(new byte[] { 0x23 },true), new byte[] { 0x23, 0x00 } }, // KEY_6^
            { new KBAction(new byte[] { 0x24 },true), new byte[] { 0x24, 0x00 } }, // KEY_7&
            { new KBAction(new byte[] { 0x25 },true), new byte[] { 0x25, 0x00 } }, // KEY_8*
            { new KBAction(new byte[] { 0x26 },true), new byte[] { 0x26, 0x00 } }, // KEY_9(
            { new KBAction(new byte[] { 0x27 },true), new byte[] { 0x27, 0x00 } }, // KEY_0)
            { new KBAction(new byte[] { 0x2D },true), new byte[] { 0x2D, 0x00 } }, // KEY_-_
            { new KBAction(new byte[] { 0x2E },true), new byte[] { 0x2E, 0x00 } }, // KEY_+=

            { new KBAction(new byte[] { 0x2A },true), new byte[] { 0x2A, 0x00 } }, // KEY_BackSpace

            { new KBAction(new byte[] { 0x49 },true), new byte[] { 0x49, 0x00 } }, // KEY_INS
            { new KBAction(new byte[] { 0x4A },true), new byte[] { 0x4A, 0x00 } }, // KEY_HOME
            { new KBAction(new byte[] { 0x4B },true), new byte[] { 0x4B, 0x00 } }, // KEY_PAGEUP

            { new KBAction(new byte[] { 0x2B },true), new byte[] { 0x2B, 0x00 } }, // KEY_TAB

            { new KBAction(new byte[] { 0x14 },true), new byte[] { 0x14, 0x00 } }, // KEY_Q
            { new KBAction(new byte[] { 0x1A },true), new byte[] { 0x1A, 0x00 } }, // KEY_W
            { new KBAction(new byte[] { 0x08 },true), new byte[] { 0x08, 0x00 } }, // KEY_E
            { new KBAction(new byte[] { 0x15 },true), new byte[] { 0x15, 0x00 } }, // KEY_R
            { new KBAction(new byte[] { 0x17 },true), new byte[] { 0x17, 0x00 } }, // KEY_T
            { new KBAction(new byte[] { 0x1C },true), new byte[] { 0x1C, 0x00 } }, // KEY_Y
            { new KBAction(new byte[] { 0x18 },true), new byte[] { 0x18, 0x00 } }, // KEY_U
            { new KBAction(new byte[] { 0x0C },true), new byte[] { 0x0C, 0x00 } }, // KEY_I
            { new KBAction(new byte[] { 0x12 },true), new byte[] { 0x12, 0x00 } }, // KEY_O
            { new KBAction(new byte[] { 0x13 },true), new byte[] { 0x13, 0x00 } }, // KEY_P

            { new KBAction(new byte[] { 0x2F },true), new byte[] { 0x2F, 0x00 } }, // KEY_[{
            { new KBAction(new byte[] { 0x30 },true), new byte[] { 0x30, 0x00 } }, // KEY_]}

            { new KBAction(new byte[] { 0x4C },true), new byte[] { 0x4C, 0x00 } }, // KEY_DEL
            { new KBAction(new byte[] { 0x4D },true), new byte[] { 0x4D, 0x00 } }, // KEY_END
            { new KBAction(new byte[] { 0x4E },true), new byte[] { 0x4E, 0x00 } }, // KEY_PAGEDOWN

            { new KBAction(new byte[] { 0x39 },true), new byte[] { 0x39, 0x00 } }, // KEY_Caps
            { new KBAction(new byte[] { 0x04 },true), new byte[] { 0x04, 0x00 } }, // KEY_A
            { new KBAction(new byte[] { 0x16 },true), new byte[] { 0x16, 0x00 } }, // KEY_S
            { new KBAction(new byte[] { 0x07 },true), new byte[] { 0x07, 0x00 } }, // KEY_D
            { new KBAction(new byte[] { 0x09 },true), new byte[] { 0x09, 0x00 } }, // KEY_F
            { new KBAction(new byte[] { 0x0A },true), new byte[] { 0x0A, 0x00 } }, // KEY_G
            { new KBAction(new byte[] { 0x0B },true), new byte[] { 0x0B, 0x00 } }, // KEY_H
            { new KBAction(new byte[] { 0x0D },true), new byte[] { 0x0D, 0x00 } }, // KEY_J
            { new KBAction(new byte[] { 0x0E },true), new byte[] { 0x0E, 0x00 } }, // KEY_K
            { new KBAction(new byte[] { 0x0F },true), new byte[] { 0x0F, 0x00 } }, // KEY_L

            { new KBAction(new byte[] { 0x33 },true), new byte[] { 0x33, 0x00 } }, // KEY_;:
            { new KBAction(new byte[] { 0x34 },true), new byte[] { 0x34, 0x00 } }, // KEY_'"

            { new KBAction(new byte[] { 0x32 },true), new byte[] { 0x32, 0x00 } }, // KEY_#~

            { new KBAction(new byte[] { 0x28 },true), new byte[] { 0x28, 0x00 } }, // KEY_ENTER

            { new KBAction(new byte[] { 0xE1 },true), new byte[] { 0xE1, 0x08 } }, // KEY_LSHIFT

            { new KBAction(new byte[] { 0x1D },true), new byte[] { 0x1D, 0x00 } }, // KEY_Z
            { new KBAction(new byte[] { 0x1B },true), new byte[] { 0x1B, 0x00 } }, // KEY_X
            { new KBAction(new byte[] { 0x06 },true), new byte[] { 0x06, 0x00 } }, // KEY_C
            { new KBAction(new byte[] { 0x19 },true), new byte[] { 0x19, 0x00 } }, // KEY_V
            { new KBAction(new byte[] { 0x05 },true), new byte[] { 0x05, 0x00 } }, // KEY_B
            { new KBAction(new byte[] { 0x11 },true), new byte[] { 0x11, 0x00 } }, // KEY_N
            { new KBAction(new byte[] { 0x10 },true), new byte[] { 0x10, 0x00 } }, // KEY_M

            { new KBAction(new byte[] { 0x36 },true), new byte[] { 0x36, 0x00 } }, // KEY_,<
            { new KBAction(new byte[] { 0x37 },true), new byte[] { 0x37, 0x00 } }, // KEY_.>
            { new KBAction(new byte[] { 0x38 },true), new byte[] { 0x38, 0x00 } }, // KEY_/?

            { new KBAction(new byte[] { 0xE5 },true), new byte[] { 0xE5, 0x08 } }, // KEY_RSHIFT
            { new KBAction(new byte[] { 0xE0 },true), new byte[] { 0xE0, 0x08 } }, // KEY_LCTRL
            { new KBAction(new byte[] { 0xE3 },true), new byte[] { 0xE3, 0x08 } }, // KEY_WinLeft
            { new KBAction(new byte[] { 0xE2 },true), new byte[] { 0xE2, 0x08 } }, // KEY_LALT
            { new KBAction(new byte[] { 0x2C },true), new byte[] { 0x2C, 0x00 } }, // KEY_SPACE
            { new KBAction(new byte[] { 0xE6 },true), new byte[] { 0xE6, 0x08 } }, // KEY_RALT
            { new KBAction(new byte[] { 0x65 },true), new byte[] { 0x65, 0x00 } }, // KEY_Menu
            { new KBAction(new byte[] { 0xE4 },true), new byte[] { 0xE4, 0x08 } }, // KEY_RCTRL

            { new KBAction(new byte[] { 0x52 },true), new byte[] { 0x52, 0x00 } }, // KEY_U
            { new KBAction(new byte[] { 0x50 },true), new byte[] { 0x50, 0x00 } }, // KEY_L
            { new KBAction(new byte[] { 0x51 },true), new byte[] { 0x51, 0x00 } }, // KEY_D
            { new KBAction(new byte[] { 0x4F },true), new byte[] { 0x4F, 0x00 } }, // KEY_R

            { new KBAction(new byte[] { 0x64 },true), new byte[] { 0x64, 0x00 } }, // KEY_102ND, left of Z

            { new KBAction(new byte[] { 0x85 },true), new byte[] { 0x85, 0x00 } }, // KEY_KPComma
            { new KBAction(new byte[] { 0x87 },true), new byte[] { 0x87, 0x00 } }, // ?/Int1
            { new KBAction(new byte[] { 0x88 },true), new byte[] { 0x88, 0x00 } }, // KEY_ひらがな
            { new KBAction(new byte[] { 0x89 },true), new byte[] { 0x89, 0x00 } }, // KEY_Int3
            { new KBAction(new byte[] { 0x8A },true), new byte[] { 0x8A, 0x00 } }, // KEY_Henkan
            { new KBAction(new byte[] { 0x8B },true), new byte[] { 0x8B, 0x00 } }, // KEY_Muhenkan - (Japanese Layout)

            // Numpad keys
            { new KBAction(new byte[] { 0x32 },true), new byte[] { 0x32, 0x00 } }, // KEY_NonUSHash

            { new KBAction(new byte[] { 0x53 },true), new byte[] { 0x53, 0x00 } }, // KEY_Numlock
            { new KBAction(new byte[] { 0x54 },true), new byte[] { 0x54, 0x00 } }, // KEY_KP/
            { new KBAction(new byte[] { 0x55 },true), new byte[] { 0x55, 0x00 } }, // KEY_KP*
            { new KBAction(new byte[] { 0x56 },true), new byte[] { 0x56, 0x00 } }, // KEY_KP-

            { new KBAction(new byte[] { 0x5F },true), new byte[] { 0x5F, 0x00 } }, // KEY_KP7
            { new KBAction(new byte[] { 0x60 },true), new byte[] { 0x60, 0x00 } }, // KEY_KP8
            { new KBAction(new byte[] { 0x61 },true), new byte[] { 0x61, 0x00 } }, // KEY_KP9

            { new KBAction(new byte[] { 0x57 },true), new byte[] { 0x57, 0x00 } }, // KEY_KP+

            { new KBAction(new byte[] { 0x5C },true), new byte[] { 0x5C, 0x00 } }, // KEY_KP4
            { new KBAction(new byte[] { 0x5D },true), new byte[] { 0x5D, 0x00 } }, // KEY_KP5
            { new KBAction(new byte[] { 0x5E },true), new byte[] { 0x5E, 0x00 } }, // KEY_KP6

            { new KBAction(new byte[] { 0x59 },true), new byte[] { 0x59, 0x00 } }, // KEY_KP1
            { new KBAction(new byte[] { 0x5A },true), new byte[] { 0x5A, 0x00 } }, // KEY_KP2
            { new KBAction(new byte[] { 0x5B },true), new byte[] { 0x5B, 0x00 } }, // KEY_KP3
            { new KBAction(new byte[] { 0x58 },true), new byte[] { 0x58, 0x00 } }, // KEY_KPEnter

            { new KBAction(new byte[] { 0x62 },true), new byte[] { 0x62, 0x00 } }, // KEY_KP0

            { new KBAction(new byte[] { 0x63 },true), new byte[] { 0x63, 0x00 } }, // KEY_KP.

            { PlayPause, new byte[] { 0x02, 0x06 } }, // KEY_PLAYPAUSE
            { Backlight, new byte[] { 0x03, 0x0C } }, // KEY_ILLUM_DOWN
            { PrevTrack, new byte[] { 0x04, 0x06 } }, // KEY_PREVIOUSSONG
            { NextTrack, new byte[] { 0x03, 0x06 } }, // KEY_NEXTSONG
            { VolUp, new byte[] { 0x07, 0x06 } }, // KEY_AUDIOUP
            { VolDown, new byte[] { 0x08, 0x06 } }, // KEY_VOLUMEDOWN
            { VolMute, new byte[] { 0x06, 0x06 } }, // KEY_MUTE
            { Disable, new byte[] { 0x00, 0xFF } }, // Disable Key

            { LightingSwitch, new byte[] { 0x02, 0x0C } }, //_MEDIA
            { LightingNoOff, new byte[] { 0x05, 0x0C } }, //_MEDIA
            { GameModeNoOff, new byte[] { 0x01, 0x0C } }, //_MEDIA, instead of off it changes light source

            { Fn, new byte[] { 0xfc, 0x0C } },
            
            { MouseLeft, new byte[] { 0x00, 0x07 } }, // MACRO
            { MouseRight, new byte[] { 0x01, 0x07 } }, // MACRO
            { MouseMiddle, new byte[] { 0x02, 0x07 } }, // MACRO
            { Mouse4, new byte[] { 0x03, 0x07 } }, // MACRO
            { Mouse5, new byte[] { 0x04, 0x07 } }, // MACRO
            { MouseUp, new byte[] { 0x05, 0x07 } }, // MACRO
            { MouseDown, new byte[] { 0x06, 0x07 } }, // MACRO
            { MouseDouble, new byte[] { 0x07, 0x07 } }, // MACRO

            { Profile1, new byte[] { 0x3A, 0x02 } }, // KEY_F1+Fn
            { Profile2, new byte[] { 0x3B, 0x02 } }, // KEY_F2+Fn
            { Profile3, new byte[] { 0x3C, 0x02 } }, // KEY_F3+Fn
            { ProfileCycle, new byte[] { 0x3D, 0x02 } }, // KEY_F4+Fn
            { ImeOn, new byte[]{0x90, 0x00} },
            { ImeOff, new byte[]{0x91, 0x00} },

            { DisableFn, new byte[] { 0xff, 0xff } }, //_NO
            
            { RT1, new byte[] { 0x00, 0x0e } }, //_RT1
            { RT2, new byte[] { 0x01, 0x0e } }, //_RT2
            { RT3, new byte[] { 0x02, 0x0e } }, //_RT3
            { RT4, new byte[] { 0x03, 0x0e } }, //_RT4
            { RT5, new byte[] { 0x04, 0x0e } }, //_RT5
            { RT6, new byte[] { 0x05, 0x0e } }, //_RT6
            { RT7, new byte[] { 0x06, 0x0e } }, //_RT7
            { RT8, new byte[] { 0x07, 0x0e } }, //_RT8
            { RT9, new byte[] { 0x08, 0x0e } }, //_RT9
            { RT10, new byte[] { 0x09, 0x0e } }, //_RT10
            { RT11, new byte[] { 0x0a, 0x0e } }, //_RT11
            { RT12, new byte[] { 0x0b, 0x0e } }, //_RT12
            { RT13, new byte[] { 0x0c, 0x0e } }, //_RT13
            { RT14, new byte[] { 0x0d, 0x0e } }, //_RT14
            { RT15, new byte[] { 0x0e, 0x0e } }, //_RT15
            { RT16, new byte[] { 0x0f, 0x0e } }, //_RT16
            { RT17, new byte[] { 0x10, 0x0e } }, //_RT17
            { RT18, new byte[] { 0x11, 0x0e } }, //_RT18
            { RT19, new byte[] { 0x12, 0x0e } }, //_RT19
            { RT20, new byte[] { 0x13, 0x0e } }, //_RT20

            { RA1, new byte[] { 0x00, 0x0f } }, //_RT1
            { RA2, new byte[] { 0x01, 0x0f } }, //_RT2
            { RA3, new byte[] { 0x02, 0x0f } }, //_RT3
            { RA4, new byte[] { 0x03, 0x0f } }, //_RT4
            { RA5, new byte[] { 0x04, 0x0f } }, //_RT5
            { RA6, new byte[] { 0x05, 0x0f } }, //_RT6
            { RA7, new byte[] { 0x06, 0x0f } }, //_RT7
            { RA8, new byte[] { 0x07, 0x0f } }, //_RT8
            { RA9, new byte[] { 0x08, 0x0f } }, //_RT9
            { RA10, new byte[] { 0x09, 0x0f } }, //_RT10
            { RA11, new byte[] { 0x0a, 0x0f } }, //_RT11
            { RA12, new byte[] { 0x0b, 0x0f } }, //_RT12
            { RA13, new byte[] { 0x0c, 0x0f } }, //_RT13
            { RA14, new byte[] { 0x0d, 0x0f } }, //_RT14
            { RA15, new byte[] { 0x0e, 0x0f } }, //_RT15
            { RA16, new byte[] { 0x0f, 0x0f } }, //_RT16
            { RA17, new byte[] { 0x10, 0x0f } }, //_RT17
            { RA18, new byte[] { 0x11, 0x0f } }, //_RT18
            { RA19, new byte[] { 0x12, 0x0f } }, //_RT19
            { RA20, new byte[] { 0x13, 0x0f } }, //_RT20

            { BB, new byte[] { 0xBB, 0xBB } }, //_BB

        };

        /// <summary>
        /// Maps mouse buttons to single-byte macro codes from 240 to 247. XButton1 gets 245 and
        /// XButton2 gets 244, so the numbers do not follow enum order, and 243 is not assigned.
        /// ScrollUp and ScrollDown come from MouseButtonAction but are stored as MouseButton keys
        /// next to the enum members. A button missing from the map makes a dictionary indexer
        /// lookup throw KeyNotFoundException.
        /// </summary>
        public static IDictionary<MouseButton, byte> MacroMouseButtonMap = new Dictionary<MouseButton, byte>
        {
            { MouseButton.Left, 240 },
            { MouseButton.Right, 241 },
            { MouseButton.Middle, 242 },
            { MouseButton.XButton1, 245 },
            { MouseButton.XButton2, 244 },
            { MouseButtonAction.ScrollUp, 246 },
            { MouseButtonAction.ScrollDown, 247 },
        };

    }
}

/*
 * Converts between button-action objects and two-byte raw codes in both directions, using one
 * static table, KeyMatrixMap. GetKeyMatrixRaw scans the table's keys to find the code for an
 * action. GetKeyMatrixAction scans its values to find the action for a code. Both walk the whole
 * table linearly and return null when nothing matches. The named static action fields are built
 * first and then reused as table keys, so the order of the static declarations matters. A separate
 * table maps mouse buttons to one-byte macro codes and is not read by either lookup.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using static Legion.Haller.Internationalization;

namespace Galbetor.Module.KG839U.Protocol.Layout.Mutation
{
    /// <summary>
    /// Every member is static, so the class keeps no per-instance state and every lookup reads the
    /// shared dictionaries declared below.
    /// </summary>
    public class KeyboardActionTable
    {
        /// <summary>
        /// Scans KeyMatrixMap instead of indexing it, so KBBaseAction.Equals decides the match
        /// rather than the dictionary's own key comparison. Only a KBBaseAction argument can ever
        /// match; for any other IBareButtonAction, or null, the method returns null. The array
        /// returned is the one stored in the table, not a copy, so writing into it changes that
        /// entry for every later lookup.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // Stops at the first key that compares equal in the dictionary's enumeration order, so
            // if two keys are equal under KBBaseAction.Equals, whichever is enumerated first wins.
            foreach (var kv in KeyMatrixMap)
            {
                // The type test sits inside the loop, so an argument that is not a KBBaseAction
                // still costs one full pass over every entry before null is returned.
                if (bk is KBBaseAction kb)
                {
                    // Keys that are not KBBaseAction become null here and are skipped by the check
                    // below instead of throwing.
                    var res = kv.Key as KBBaseAction;
                    // The null test filters out keys that failed the cast. The match itself
                    // depends entirely on kb.Equals, so changing that method changes which entry,
                    // if any, is found.
                    if (res!=null && kb.Equals(res))
                    {
                        return kv.Value;
                    }
                }
            }

            // No match gives null, and using the result as an array without a null check throws
            // NullReferenceException.
            return null;
        }
        
        /// <summary>
        /// Returns the action whose stored code equals raw element by element, or null when none
        /// does. Enumerable.SequenceEqual also compares length, so {0x29} does not match the ESC
        /// row's {0x29, 0x00}. A null raw makes SequenceEqual throw ArgumentNullException on the
        /// first entry instead of returning null.
        /// </summary>
        public static IBareButtonAction GetKeyMatrixAction(byte[] raw)
        {
            // The scan order matters only when two entries hold equal codes; in that case the
            // first one enumerated is returned.
            foreach (var kv in KeyMatrixMap)
            {
                // For example, raw {0x3a, 0x02} fails against the F1 row {0x3a, 0x00} on the
                // second byte and matches the Profile1 entry, so Profile1 is returned. Raw {0x3a,
                // 0x00} would instead return the KBAction built for F1.
                if (kv.Value.SequenceEqual(raw))
                {
                    // Returns the key object exactly as stored, so for named entries the result is
                    // the static field itself and can be compared by reference.
                    return kv.Key;
                }
            }

            // Reached when no stored code equals raw, which includes an empty array, since every
            // stored code has two bytes.
            return null;
        }
        
        
        /// <summary>
        /// Each named action gets a byte pair in its constructor that equals the code written for
        /// it in KeyMatrixMap wherever it is a key. A change to one pair needs the same change in
        /// the other, or the constructor bytes and GetKeyMatrixRaw's result will disagree. GameMode
        /// is not a table key, and its bytes {0x1, 0xC} equal those of GameModeNoOff, so
        /// GetKeyMatrixAction on that pair yields GameModeNoOff.
        /// </summary>
        public static readonly IBareButtonAction GameMode = new KBBaseAction(new byte[] {0x1, 0xC}, "Game Mode");
        public static readonly IBareButtonAction PlayPause = new KBBaseAction(new byte[] {0x2, 0x6}, FindString("Legion.Keyboard.PlayPause"));
        public static readonly IBareButtonAction Backlight = new KBBaseAction(new byte[] {0x3, 0xC}, "Backlight");
        public static readonly IBareButtonAction PrevTrack = new KBBaseAction(new byte[] {0x4, 0x6}, FindString("Legion.Keyboard.PreviouseTrack"));
        public static readonly IBareButtonAction NextTrack = new KBBaseAction(new byte[] {0x3, 0x6}, FindString("Legion.Keyboard.NextTrack"));
        public static readonly IBareButtonAction VolUp = new KBBaseAction(new byte[] {0x7, 0x6}, FindString("Legion.Keyboard.VolumeUp"));
        public static readonly IBareButtonAction VolDown = new KBBaseAction(new byte[] {0x8, 0x6}, FindString("Legion.Keyboard.VolumeDown"));
        public static readonly IBareButtonAction VolMute = new KBBaseAction(new byte[] {0X6, 0x6}, FindString("Legion.Keyboard.Mute"));
        /// <summary>
        /// Disable {0x0, 0xff} and DisableFn {0xff, 0xff} share the second byte and differ only in
        /// the first, so both bytes must stay distinct for the reverse lookup to tell them apart.
        /// </summary>
        public static readonly IBareButtonAction Disable = new KBBaseAction(new byte[] {0x0, 0xff}, FindString("Legion.Action.Disable"));
        public static readonly IBareButtonAction LightingSwitch = new KBBaseAction(new byte[] {0x02, 0x0C}, FindString("Legion.Mouse.LightingSwitch"));
        public static readonly IBareButtonAction LightingNoOff = new KBBaseAction(new byte[] {0x05, 0x0c}, FindString("Legion.Mouse.LightingNoOff"));
        
        /// <summary>
        /// Fn shares the second byte 0x0C with Backlight, LightingSwitch, LightingNoOff and
        /// GameModeNoOff. Within that group, only the first byte separates the entries; for
        /// example, Backlight is 0x3 and LightingSwitch is 0x02.
        /// </summary>
        public static readonly IBareButtonAction Fn = new KBBaseAction(new byte[] {0xfc, 0xc}, "Fn");
        public static readonly IBareButtonAction GameModeNoOff = new KBBaseAction(new byte[] {0x01, 0x0c}, "Gaming mode");

        /// <summary>
        /// Change and NoChange carry {138, 0} and {139, 0}, which equal the codes {0x8a, 0x00} and
        /// {0x8b, 0x00} of two KBAction rows in the table. GetKeyMatrixAction on those bytes
        /// therefore returns the KBAction rows, not these fields, which are not table keys.
        /// </summary>
        public static readonly IBareButtonAction Change = new KBBaseAction(new byte[]{138, 0}, FindString("Legion.Keyboard.ChangeKey"));
        public static readonly IBareButtonAction NoChange = new KBBaseAction(new byte[]{139, 0}, FindString("Legion.Keyboard.NotChangeKey"));
        
        /// <summary>
        /// The mouse-named actions all use second byte 0x7 and first bytes 0x0 through 0x7. Mouse4
        /// takes 0x4 and Mouse5 takes 0x3, so their first bytes run opposite to their names, and
        /// the table entries repeat that same pairing.
        /// </summary>
        public static readonly IBareButtonAction MouseLeft = new KBBaseAction(new byte[] {0x0, 0x7}, FindString("sytemex.Keyboard.MouseLeft"));
        public static readonly IBareButtonAction MouseRight = new KBBaseAction(new byte[] {0x1, 0x7}, FindString("sytemex.Keyboard.MouseRight"));
        public static readonly IBareButtonAction MouseMiddle = new KBBaseAction(new byte[] {0x2, 0x7}, FindString("sytemex.Keyboard.MouseMiddle"));
        public static readonly IBareButtonAction Mouse4 = new KBBaseAction(new byte[] {0x4, 0x7}, FindString("sytemex.Keyboard.Mouse4"));
        public static readonly IBareButtonAction Mouse5 = new KBBaseAction(new byte[] {0x3, 0x7}, FindString("sytemex.Keyboard.Mouse5"));
        public static readonly IBareButtonAction MouseUp = new KBBaseAction(new byte[] {0x5, 0x7}, FindString("sytemex.Keyboard.Mouseup"));
        public static readonly IBareButtonAction MouseDown = new KBBaseAction(new byte[] {0x6, 0x7}, FindString("sytemex.Keyboard.Mousedown"));
        public static readonly IBareButtonAction MouseDouble = new KBBaseAction(new byte[] {0x7, 0x7}, "Double");

        /// <summary>
        /// The profile codes reuse first bytes 0x3a through 0x3d, the same as the F1 to F4 rows,
        /// and differ only in the second byte 0x2. Any lookup that compared only the first byte
        /// would confuse the two sets.
        /// </summary>
        public static readonly IBareButtonAction Profile1 = new KBBaseAction(new byte[] {0x3a, 0x2}, FindString("sytemex.Keyboard.Profile1"));
        public static readonly IBareButtonAction Profile2 = new KBBaseAction(new byte[] {0x3b, 0x2}, FindString("sytemex.Keyboard.Profile2"));
        public static readonly IBareButtonAction Profile3 = new KBBaseAction(new byte[] {0x3c, 0x2}, FindString("sytemex.Keyboard.Profile3"));
        public static readonly IBareButtonAction ProfileCycle = new KBBaseAction(new byte[] {0x3d, 0x2}, FindString("sytemex.Keyboard.Cycle"));
        /// <summary>
        /// ImeOn and ImeOff use second byte 0x0, like the plain key rows. Their first bytes 0x90
        /// and 0x91 appear in no KBAction row, so the reverse lookup resolves these codes to these
        /// fields.
        /// </summary>
        public static readonly IBareButtonAction ImeOn = new KBBaseAction(new byte[] {0x90, 0x0}, "IME ON");
        public static readonly IBareButtonAction ImeOff = new KBBaseAction(new byte[] {0x91, 0x0}, "IME OFF");
        public static readonly IBareButtonAction DisableFn = new KBBaseAction(new byte[] {0xff, 0xff}, FindString("sytemex.Keyboard.DisableFn"));
        
        /// <summary>
        /// RT1 through RT20 take first bytes 0x0 through 0x13 with second byte 0x0E; for example,
        /// RT20 is {0x13, 0x0E}, where 0x13 is 19, the twentieth value counting from zero. The RA
        /// series below uses the same first bytes, so only the second byte separates the two
        /// series.
        /// </summary>
        public static readonly IBareButtonAction RT1 = new KBBaseAction(new byte[] {0x0, 0x0E}, "RT1");
        public static readonly IBareButtonAction RT2 = new KBBaseAction(new byte[] {0x1, 0x0E}, "RT2");
        public static readonly IBareButtonAction RT3 = new KBBaseAction(new byte[] {0x2, 0x0E}, "RT3");
        public static readonly IBareButtonAction RT4 = new KBBaseAction(new byte[] {0x3, 0x0E}, "RT4");
        public static readonly IBareButtonAction RT5 = new KBBaseAction(new byte[] {0x4, 0x0E}, "RT5");
        public static readonly IBareButtonAction RT6 = new KBBaseAction(new byte[] {0x5, 0x0E}, "RT6");
        public static readonly IBareButtonAction RT7 = new KBBaseAction(new byte[] {0x6, 0x0E}, "RT7");
        public static readonly IBareButtonAction RT8 = new KBBaseAction(new byte[] {0x7, 0x0E}, "RT8");
        public static readonly IBareButtonAction RT9 = new KBBaseAction(new byte[] {0x8, 0x0E}, "RT9");
        public static readonly IBareButtonAction RT10 = new KBBaseAction(new byte[] {0x9, 0x0E}, "RT10");
        public static readonly IBareButtonAction RT11 = new KBBaseAction(new byte[] {0xa, 0x0E}, "RT11");
        public static readonly IBareButtonAction RT12 = new KBBaseAction(new byte[] {0xb, 0x0E}, "RT12");
        public static readonly IBareButtonAction RT13 = new KBBaseAction(new byte[] {0xc, 0x0E}, "RT13");
        public static readonly IBareButtonAction RT14 = new KBBaseAction(new byte[] {0xd, 0x0E}, "RT14");
        public static readonly IBareButtonAction RT15 = new KBBaseAction(new byte[] {0xe, 0x0E}, "RT15");
        public static readonly IBareButtonAction RT16 = new KBBaseAction(new byte[] {0xf, 0x0E}, "RT16");
        public static readonly IBareButtonAction RT17 = new KBBaseAction(new byte[] {0x10, 0x0E}, "RT17");
        public static readonly IBareButtonAction RT18 = new KBBaseAction(new byte[] {0x11, 0x0E}, "RT18");
        public static readonly IBareButtonAction RT19 = new KBBaseAction(new byte[] {0x12, 0x0E}, "RT19");
        public static readonly IBareButtonAction RT20 = new KBBaseAction(new byte[] {0x13, 0x0E}, "RT20");
        
        /// <summary>
        /// The RA series uses second byte 0x0F with the same first-byte run as RT, so RA5 is {0x4,
        /// 0x0F} while RT5 is {0x4, 0x0E}.
        /// </summary>
        public static readonly IBareButtonAction RA1 = new KBBaseAction(new byte[] {0x0, 0x0F}, "RT1");
        public static readonly IBareButtonAction RA2 = new KBBaseAction(new byte[] {0x1, 0x0F}, "RT2");
        public static readonly IBareButtonAction RA3 = new KBBaseAction(new byte[] {0x2, 0x0F}, "RT3");
        public static readonly IBareButtonAction RA4 = new KBBaseAction(new byte[] {0x3, 0x0F}, "RT4");
        public static readonly IBareButtonAction RA5 = new KBBaseAction(new byte[] {0x4, 0x0F}, "RT5");
        public static readonly IBareButtonAction RA6 = new KBBaseAction(new byte[] {0x5, 0x0F}, "RT6");
        public static readonly IBareButtonAction RA7 = new KBBaseAction(new byte[] {0x6, 0x0F}, "RT7");
        public static readonly IBareButtonAction RA8 = new KBBaseAction(new byte[] {0x7, 0x0F}, "RT8");
        public static readonly IBareButtonAction RA9 = new KBBaseAction(new byte[] {0x8, 0x0F}, "RT9");
        public static readonly IBareButtonAction RA10 = new KBBaseAction(new byte[] {0x9, 0x0F}, "RT10");
        public static readonly IBareButtonAction RA11 = new KBBaseAction(new byte[] {0xa, 0x0F}, "RT11");
        public static readonly IBareButtonAction RA12 = new KBBaseAction(new byte[] {0xb, 0x0F}, "RT12");
        public static readonly IBareButtonAction RA13 = new KBBaseAction(new byte[] {0xc, 0x0F}, "RT13");
        public static readonly IBareButtonAction RA14 = new KBBaseAction(new byte[] {0xd, 0x0F}, "RT14");
        public static readonly IBareButtonAction RA15 = new KBBaseAction(new byte[] {0xe, 0x0F}, "RT15");
        public static readonly IBareButtonAction RA16 = new KBBaseAction(new byte[] {0xf, 0x0F}, "RT16");
        public static readonly IBareButtonAction RA17 = new KBBaseAction(new byte[] {0x10, 0x0F}, "RT17");
        public static readonly IBareButtonAction RA18 = new KBBaseAction(new byte[] {0x11, 0x0F}, "RT18");
        public static readonly IBareButtonAction RA19 = new KBBaseAction(new byte[] {0x12, 0x0F}, "RT19");
        public static readonly IBareButtonAction RA20 = new KBBaseAction(new byte[] {0x13, 0x0F}, "RT20");

        /// <summary>
        /// BB is the only entry that uses 0xbb in both bytes, and because it is a table key, the
        /// pair {0xbb, 0xbb} maps back to it.
        /// </summary>
        public static readonly IBareButtonAction BB = new KBBaseAction(new byte[] {0xbb, 0xbb}, "");
        
        /// <summary>
        /// Static initializers run in declaration order, so every named field used as a key must be
        /// declared above this map. If a field were moved below it, the field would still be null
        /// here, and Dictionary.Add would throw ArgumentNullException during type initialization.
        /// In each KBAction row, the single key byte equals the first stored byte. The second
        /// stored byte is 0x00, except in the rows keyed 0xE0 through 0xE6, which carry 0x08. The
        /// field is public and not readonly, so entries added or a whole dictionary assigned
        /// elsewhere change what both lookups see.
        /// </summary>
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap = new Dictionary<IBareButtonAction, byte[]>
        {
            { new KBAction(new byte[] { 0x29 }, true), new byte[] { 0x29, 0x00 } }, //ESC
            { new KBAction(new byte[] { 0x3a }, true), new byte[] { 0x3a, 0x00 } }, //F1
            { new KBAction(new byte[] { 0x3b }, true), new byte[] { 0x3b, 0x00 } }, //F2
            { new KBAction(new byte[] { 0x3c }, true), new byte[] { 0x3c, 0x00 } }, //F3
            { new KBAction(new byte[] { 0x3d }, true), new byte[] { 0x3d, 0x00 } }, //F4
            { new KBAction(new byte[] { 0x3e }, true), new byte[] { 0x3e, 0x00 } }, //F5
            { new KBAction(new byte[] { 0x3f }, true), new byte[] { 0x3f, 0x00 } }, //F6
            { new KBAction(new byte[] { 0x40 }, true), new byte[] { 0x40, 0x00 } }, //F7
            { new KBAction(new byte[] { 0x41 }, true), new byte[] { 0x41, 0x00 } },  //F8
            { new KBAction(new byte[] { 0x42 }, true), new byte[] { 0x42, 0x00 } },  //F9
            { new KBAction(new byte[] { 0x43 }, true), new byte[] { 0x43, 0x00 } },  //F10
            { new KBAction(new byte[] { 0x44 }, true), new byte[] { 0x44, 0x00 } },  //F11
            { new KBAction(new byte[] { 0x45 }, true), new byte[] { 0x45, 0x00 } },  //F12
            { new KBAction(new byte[] { 0x46 }, true), new byte[] { 0x46, 0x00 } },  //PrintScreen
            { new KBAction(new byte[] { 0x47 }, true), new byte[] { 0x47, 0x00 } },  //SCROLL LOCK
            { new KBAction(new byte[] { 0x48 }, true), new byte[] { 0x48, 0x00 } },  //PAUSE BREAK

            { new KBAction(new byte[] { 0x35 }, true), new byte[] { 0x35, 0x00 } },  //半角 / 全角
            { new KBAction(new byte[] { 0x1e }, true), new byte[] { 0x1e, 0x00 } },  //1
            { new KBAction(new byte[] { 0x1f }, true), new byte[]    { 0x1f, 0x00 } }, //2
            { new KBAction(new byte[] { 0x20 }, true), new byte[]    { 0x20, 0x00 } }, //3
            { new KBAction(new byte[] { 0x21 }, true), new byte[]    { 0x21, 0x00 } }, //4
            { new KBAction(new byte[] { 0x22 }, true), new byte[]    { 0x22, 0x00 } }, //5
            { new KBAction(new byte[] { 0x23 }, true), new byte[]    { 0x23, 0x00 } }, //6
            { new KBAction(new byte[] { 0x24 }, true), new byte[]    { 0x24, 0x00 } },  //7
            { new KBAction(new byte[] { 0x25 }, true), new byte[]    { 0x25, 0x00 } },  //8
            { new KBAction(new byte[] { 0x26 }, true), new byte[]    { 0x26, 0x0 } },  //9
            { new KBAction(new byte[] { 0x27 }, true), new byte[]    { 0x27, 0x00 } }, //0
            { new KBAction(new byte[] { 0x2d }, true), new byte[]    { 0x2d, 0x00 } },  //-
            { new KBAction(new byte[] { 0x2e }, true), new byte[]    { 0x2e, 0x00 } },  //=
            { new KBAction(new byte[] { 0x2a }, true), new byte[]    { 0x2a, 0x00 } }, //BackSpace
            { new KBAction(new byte[] { 0x49 }, true), new byte[]    { 0x49, 0x00 } },    //Insert
            { new KBAction(new byte[] { 0x4a }, true), new byte[]    { 0x4a, 0x00 } },   //Home
            { new KBAction(new byte[] { 0x4b }, true), new byte[]    { 0x4b, 0x00 } },   //PgUp
            { new KBAction(new byte[] { 0x2b }, true), new byte[]    { 0x2b, 0x00 } },  //Tab
            { new KBAction(new byte[] { 0x14 }, true), new byte[]    { 0x14, 0x00 } },  //Q
            { new KBAction(new byte[] { 0x1a }, true), new byte[]    { 0x1a, 0x00 } }, //W
            { new KBAction(new byte[] { 0x08 }, true), new byte[]    { 0x08, 0x00 } },  //E
            { new KBAction(new byte[] { 0x15 }, true), new byte[]    { 0x15, 0x00 } },  //R
            { new KBAction(new byte[] { 0x17 }, true), new byte[]    { 0x17, 0x00 } },  //T
            { new KBAction(new byte[] { 0x1c }, true), new byte[]    { 0x1c, 0x00 } }, //Y
            { new KBAction(new byte[] { 0x18 }, true), new byte[]    { 0x18, 0x00 } },  //U
            { new KBAction(new byte[] { 0x0c }, true), new byte[]    { 0x0c, 0x00 } },  //I
            { new KBAction(new byte[] { 0x12 }, true), new byte[]    { 0x12, 0x00 } },  //O
            { new KBAction(new byte[] { 0x13 }, true), new byte[]    { 0x13, 0x00 } }, //P
            { new KBAction(new byte[] { 0x2f }, true), new byte[]    { 0x2f, 0x00 } },  //[
            { new KBAction(new byte[] { 0x30 }, true), new byte[]    { 0x30, 0x00 } },  //]
            { new KBAction(new byte[] { 0x4c }, true), new byte[]    { 0x4c, 0x00 } },  //Del
            { new KBAction(new byte[] { 0x4d }, true), new byte[]    { 0x4d, 0x00 } }, //End
            { new KBAction(new byte[] { 0x4e }, true), new byte[]    { 0x4e, 0x00 } },  //PgDn
            { new KBAction(new byte[] { 0x39 }, true), new byte[]    { 0x39, 0x00 } },  //Caps Lock
            { new KBAction(new byte[] { 0x04 }, true), new byte[]    { 0x04, 0x00 } },  //A
            { new KBAction(new byte[] { 0x16 }, true), new byte[]    { 0x16, 0x00 } },  //S
            { new KBAction(new byte[] { 0x07 }, true), new byte[]    { 0x07, 0x00 } }, //D
            { new KBAction(new byte[] { 0x09 }, true), new byte[]    { 0x09, 0x00 } },  //F
            { new KBAction(new byte[] { 0x0a }, true), new byte[]    { 0x0a, 0x00 } },  //G
            { new KBAction(new byte[] { 0x0B }, true), new byte[]    { 0x0B, 0x00 } },  //H
            { new KBAction(new byte[] { 0x0d }, true), new byte[]    { 0x0d, 0x00 } }, //J
            { new KBAction(new byte[] { 0x0e }, true), new byte[]    { 0x0e, 0x00 } },  //K
            { new KBAction(new byte[] { 0x0f }, true), new byte[]    { 0x0f, 0x00 } },  //L
            { new KBAction(new byte[] { 0x33 }, true), new byte[]    { 0x33, 0x00 } },  //;
            { new KBAction(new byte[] { 0x34 }, true), new byte[]    { 0x34, 0x00 } }, //'
            { new KBAction(new byte[] { 0x32 }, true), new byte[]    { 0x32, 0x00 } },  //#
            { new KBAction(new byte[] { 0x28 }, true), new byte[]    { 0x28, 0x00 } },  //Enter
            { new KBAction(new byte[] { 0xE1 }, true), new byte[]    { 0xE1, 0x08 } },  //左shift
            { new KBAction(new byte[] { 0x1d }, true), new byte[]    { 0x1d, 0x00 } },   //Z
            { new KBAction(new byte[] { 0x1b }, true), new byte[]    { 0x1b, 0x00 } }, //X
            { new KBAction(new byte[] { 0x06 }, true), new byte[]    { 0x06, 0x00 } },  //C
            { new KBAction(new byte[] { 0x19 }, true), new byte[]    { 0x19, 0x00 } },  //V
            { new KBAction(new byte[] { 0x05 }, true), new byte[]    { 0x05, 0x00 } },  //B
            { new KBAction(new byte[] { 0x11 }, true), new byte[]    { 0x11, 0x00 } }, //N
            { new KBAction(new byte[] { 0x10 }, true), new byte[]    { 0x10, 0x00 } },  //M
            { new KBAction(new byte[] { 0x36 }, true), new byte[]    { 0x36, 0x00 } },  //,
            { new KBAction(new byte[] { 0x37 }, true), new byte[]    { 0x37, 0x00 } },  //.
            { new KBAction(new byte[] { 0x38 }, true), new byte[]    { 0x38, 0x00 } },
            { new KBAction(new byte[] { 0xE5 }, true), new byte[]    { 0xE5, 0x08 } }, //右shift
            { new KBAction(new byte[] { 0xE0 }, true), new byte[]    { 0xE0, 0x08 } },  //左ctrl
            { new KBAction(new byte[] { 0xE3 }, true), new byte[]    { 0xE3, 0x08 } },  //win
            { new KBAction(new byte[] { 0xE2 }, true), new byte[]    { 0xE2, 0x08 } },  //alt
            { new KBAction(new byte[] { 0x2c }, true), new byte[]    { 0x2c, 0x00 } },  //space
            { new KBAction(new byte[] { 0xE6 }, true), new byte[]    { 0xE6, 0x08 } }, //右alt
            { new KBAction(new byte[] { 0x65 }, true), new byte[]    { 0x65, 0x00 } },   //app
            { new KBAction(new byte[] { 0xE4 }, true), new byte[]    { 0xE4, 0x08 } },  //右ctrl
            { new KBAction(new byte[] { 0x52 }, true), new byte[]    { 0x52, 0x00 } },  //上方向
            { new KBAction(new byte[] { 0x50 }, true), new byte[]    { 0x50, 0x00 } },  //左方向
            { new KBAction(new byte[] { 0x51 }, true), new byte[]    { 0x51, 0x00 } }, //下方向
            { new KBAction(new byte[] { 0x4f }, true), new byte[]    { 0x4f, 0x00 } },  //右方向
            { new KBAction(new byte[] { 0x64 }, true), new byte[]    { 0x64, 0x00 } },

            { new KBAction(new byte[] { 0x85 }, true), new byte[]    { 0x85, 0x00 } }, // _ /(JIS)
            { new KBAction(new byte[] { 0x87 }, true), new byte[]    { 0x87, 0x00 } }, // ＼(JIS)
            { new KBAction(new byte[] { 0x88 }, true), new byte[]    { 0x88, 0x00 } }, // カタ/ひら(JIS)
            { new KBAction(new byte[] { 0x89 }, true), new byte[]    { 0x89, 0x00 } }, // \ _(JIS)
            { new KBAction(new byte[] { 0x8a }, true), new byte[]    { 0x8a, 0x00 } }, // 変換(JIS)
            { new KBAction(new byte[] { 0x8b }, true), new byte[]    { 0x8b, 0x00 } }, // 無変換(JIS)
            { new KBAction(new byte[] { 0x8c }, true), new byte[]    { 0x8c, 0x00 } }, // ０（億）(JIS)
            { new KBAction(new byte[] { 0x8d }, true), new byte[]    { 0x8d, 0x00 } }, // ．（兆)(JIS)
            { new KBAction(new byte[] { 0x32 }, true), new byte[]    { 0x32, 0x00 } }, // #
            { new KBAction(new byte[] { 0x53 }, true), new byte[]    { 0x53, 0x00 } }, // NumLock
            { new KBAction(new byte[] { 0x54 }, true), new byte[]    { 0x54, 0x00 } }, // //NumPad/
            { new KBAction(new byte[] { 0x55 }, true), new byte[]    { 0x55, 0x00 } }, // */NumPad*
            { new KBAction(new byte[] { 0x56 }, true), new byte[]    { 0x56, 0x00 } }, // -/NumPad-

            { new KBAction(new byte[] { 0x5f }, true), new byte[]    { 0x5f, 0x00 } }, // 7/Home
            { new KBAction(new byte[] { 0x60 }, true), new byte[]    { 0x60, 0x00 } }, // 8/NumPad8
            { new KBAction(new byte[] { 0x61 }, true), new byte[]    { 0x61, 0x00 } }, // 9/PgUp
            { new KBAction(new byte[] { 0x57 }, true), new byte[]    { 0x57, 0x00 } }, // +/NumPad+
            { new KBAction(new byte[] { 0x5c }, true), new byte[]    { 0x5c, 0x00 } }, // 4/Left←
            { new KBAction(new byte[] { 0x5d }, true), new byte[]    { 0x5d, 0x00 } }, // 5/Clear
            { new KBAction(new byte[] { 0x5e }, true), new byte[]    { 0x5e, 0x00 } }, // 6/Right→
            { new KBAction(new byte[] { 0x59 }, true), new byte[]    { 0x59, 0x00 } }, // 1/End
            { new KBAction(new byte[] { 0x5a }, true), new byte[]    { 0x5a, 0x00 } }, // 2/Down↓
            { new KBAction(new byte[] { 0x5b }, true), new byte[]    { 0x5b, 0x00 } }, // 3/PgDn
            { new KBAction(new byte[] { 0x58 }, true), new byte[]    { 0x58, 0x00 } }, // Enter
            { new KBAction(new byte[] { 0x62 }, true), new byte[]    { 0x62, 0x00 } }, // 0/Ins
            { new KBAction(new byte[] { 0x63 }, true), new byte[]    { 0x63, 0x00 } }, // ./Del

            { PlayPause, new byte[] {0x2, 0x6} },
            { Backlight, new byte[] {0x3, 0xC} },
            { PrevTrack, new byte[] {0x4, 0x6} },
            { NextTrack, new byte[] {0x3, 0x6} },
            { VolUp, new byte[] {0x7, 0x6} },
            { VolDown, new byte[] {0x8, 0x6} },
            { VolMute, new byte[] {0X6, 0x6} },
            { Disable, new byte[] { 0x0, 0xff } },
            { LightingSwitch, new byte[] {0x02, 0x0C} },
            { LightingNoOff, new byte[] { 0x05, 0x0c } },
            { GameModeNoOff, new byte[] { 0x01, 0x0c } },
            { Fn, new byte[] {0xfc, 0xc} },
            { MouseLeft, new byte[] { 0x0, 0x7 } },
            { MouseRight, new byte[] { 0x1, 0x7 } },
            { MouseMiddle, new byte[] { 0x2, 0x7 } },
            { Mouse4, new byte[] { 0x4, 0x7 } },
            { Mouse5, new byte[] { 0x3, 0x7 } },
            { MouseUp, new byte[] { 0x5, 0x7 } },
            { MouseDown, new byte[] { 0x6, 0x7 } },
            { MouseDouble, new byte[] { 0x7, 0x7 } },
            { Profile1, new byte[] { 0x3a, 0x2 } },
            { Profile2, new byte[] { 0x3b, 0x2 } },
            { Profile3, new byte[] { 0x3c, 0x2 } },
            { ProfileCycle, new byte[] { 0x3d, 0x2 } },

            { ImeOn, new byte[] { 0x90, 0x0 } },
            { ImeOff, new byte[] { 0x91, 0x0 } },
            { DisableFn, new byte[] { 0xff, 0xff } },

            { RT1, new byte[] {0x0, 0x0E} },
            { RT2, new byte[] {0x1, 0x0E} },
            { RT3, new byte[] {0x2, 0x0E} },
            { RT4, new byte[] {0x3, 0x0E} },
            { RT5, new byte[] {0x4, 0x0E} },
            { RT6, new byte[] {0x5, 0x0E} },
            { RT7, new byte[] {0x6, 0x0E} },
            { RT8, new byte[] {0x7, 0x0E} },
            { RT9, new byte[] {0x8, 0x0E} },
            { RT10, new byte[] {0x9, 0x0E} },
            { RT11, new byte[] {0xa, 0x0E} },
            { RT12, new byte[] {0xb, 0x0E} },
            { RT13, new byte[] {0xc, 0x0E} },
            { RT14, new byte[] {0xd, 0x0E} },
            { RT15, new byte[] {0xe, 0x0E} },
            { RT16, new byte[] {0xf, 0x0E} },
            { RT17, new byte[] {0x10, 0x0E} },
            { RT18, new byte[] {0x11, 0x0E} },
            { RT19, new byte[] {0x12, 0x0E} },
            { RT20, new byte[] {0x13, 0x0E} },
            
            { RA1, new byte[] {0x0, 0x0F} },
            { RA2, new byte[] {0x1, 0x0F} },
            { RA3, new byte[] {0x2, 0x0F} },
            { RA4, new byte[] {0x3, 0x0F} },
            { RA5, new byte[] {0x4, 0x0F} },
            { RA6, new byte[] {0x5, 0x0F} },
            { RA7, new byte[] {0x6, 0x0F} },
            { RA8, new byte[] {0x7, 0x0F} },
            { RA9, new byte[] {0x8, 0x0F} },
            { RA10, new byte[] {0x9, 0x0F} },
            { RA11, new byte[] {0xa, 0x0F} },
            { RA12, new byte[] {0xb, 0x0F} },
            { RA13, new byte[] {0xc, 0x0F} },
            { RA14, new byte[] {0xd, 0x0F} },
            { RA15, new byte[] {0xe, 0x0F} },
            { RA16, new byte[] {0xf, 0x0F} },
            { RA17, new byte[] {0x10, 0x0F} },
            { RA18, new byte[] {0x11, 0x0F} },
            { RA19, new byte[] {0x12, 0x0F} },
            { RA20, new byte[] {0x13, 0x0F} },
            
            { BB, new byte[] { 0xbb, 0xbb } },
        };

        /// <summary>
        /// Maps mouse buttons to one-byte codes in the range 0xf0 to 0xf7, with 0xf3 left unused.
        /// Neither lookup method reads this table. XButton1 gets 0xf5 and XButton2 gets 0xf4, so
        /// the codes do not follow enum order. The two scroll keys come from MouseButtonAction and
        /// must be MouseButton values distinct from the five members above, because the
        /// initializer's Add throws ArgumentException on a repeated key during type initialization.
        /// Like KeyMatrixMap, this field is public and not readonly.
        /// </summary>
        public static IDictionary<MouseButton, byte> MacroMouseButtonMap= new Dictionary<MouseButton, byte>
        {
            {MouseButton.Left, 0xf0},
            {MouseButton.Right, 0xf1},
            {MouseButton.Middle, 0xf2},
            {MouseButton.XButton1, 0xf5},
            {MouseButton.XButton2, 0xf4},
            {MouseButtonAction.ScrollUp, 0xf6},
            {MouseButtonAction.ScrollDown, 0xf7},
        };
    }
}

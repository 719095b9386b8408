/*
 * Keeps the fixed two-way table between button actions and the two-byte codes used in the
 * keyboard's layout data, plus a one-byte code table for mouse buttons in macros. Each action is a
 * static KBBaseAction that carries its own byte pair and label. KeyMatrixMap is the table the
 * lookups actually use. GetKeyMatrixRaw walks the map from action to bytes, and GetKeyMatrixAction
 * walks it from bytes back to action. Both scan every entry on each call instead of using a hashed
 * lookup, so the result depends on entry equality, not on dictionary hashing. All members are
 * static and are built once, when the type is first touched.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Legion.Haller;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;

namespace Galbetor.Module.KG836URJP.Protocol.Layout.Mutation
{
    /// <summary>
    /// Static holder of action constants and lookup tables. Every field is initialized in textual
    /// order during type initialization, and the map further down relies on that order.
    /// </summary>
    public class KeyboardActionTable
    {
         /// <summary>
         /// Each constant pairs a two-byte code with a display label. Labels written as string
         /// literals, such as "Game Mode" here, are shown as written, while the others come from
         /// Internationalization.FindString. GameMode and GameModeNoOff carry the same bytes
         /// {0x01,0x0C}, but only GameModeNoOff is listed in KeyMatrixMap, so GetKeyMatrixAction on
         /// those bytes returns GameModeNoOff.
         /// </summary>
         public static readonly IBareButtonAction GameMode = new KBBaseAction(new byte[] { 0x01, 0x0C }, "Game Mode");
        /// <summary>
        /// FindString runs once, inside the static initializer, so the label text is fixed in
        /// whatever language was current when the class was first used. Later language changes do
        /// not reach these fields.
        /// </summary>
        public static readonly IBareButtonAction PlayPause = new KBBaseAction(new byte[] { 0x02, 0x06 }, Internationalization.FindString("Legion.Keyboard.PlayPause"));
        public static readonly IBareButtonAction Backlight = new KBBaseAction(new byte[] { 0x03, 0x0C }, "Backlight");
        public static readonly IBareButtonAction PrevTrack = new KBBaseAction(new byte[] { 0x04, 0x06 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"));
        public static readonly IBareButtonAction NextTrack = new KBBaseAction(new byte[] { 0x03, 0x06 }, Internationalization.FindString("Legion.Keyboard.NextTrack"));
        public static readonly IBareButtonAction VolUp = new KBBaseAction(new byte[] { 0x07, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeUp"));
        public static readonly IBareButtonAction VolDown = new KBBaseAction(new byte[] { 0x08, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"));
        public static readonly IBareButtonAction VolMute = new KBBaseAction(new byte[] { 0x06, 0x06 }, Internationalization.FindString("Legion.Keyboard.Mute"));
        /// <summary>
        /// The constructor gets {0xFF,0xFF}, the same pair as DisableFn, but the map pairs Disable
        /// with {0x00,0xFF}. As a result, GetKeyMatrixAction returns Disable for {0x00,0xFF} and
        /// DisableFn for {0xFF,0xFF}.
        /// </summary>
        public static readonly IBareButtonAction Disable = new KBBaseAction(new byte[] { 0xFF, 0xFF }, Internationalization.FindString("Legion.Action.Disable"));
        public static readonly IBareButtonAction LightingSwitch = new KBBaseAction(new byte[] { 0x02, 0x0C }, Internationalization.FindString("Legion.Mouse.LightingSwitch"));
        public static readonly IBareButtonAction LightingNoOff = new KBBaseAction(new byte[] { 0x05, 0x0C }, Internationalization.FindString("Legion.Mouse.LightingNoOff"));
        /// <summary>
        /// Fn and the lighting and game-mode entries share the second byte 0x0C, while the media
        /// keys above share 0x06. In each group only the first byte differs, e.g. PrevTrack
        /// {0x04,0x06} versus NextTrack {0x03,0x06}.
        /// </summary>
        public static readonly IBareButtonAction Fn = new KBBaseAction(new byte[] { 0xFC, 0x0C }, "Fn");
        public static readonly IBareButtonAction GameModeNoOff = new KBBaseAction(new byte[] { 0x01, 0x0C }, "Gaming mode");
        /// <summary>
        /// Change and NoChange are declared with second byte 0x00 but have no entry in
        /// KeyMatrixMap. For these two, GetKeyMatrixAction returns null on their bytes.
        /// </summary>
        public static readonly IBareButtonAction Change = new KBBaseAction(new byte[]{ 0x8A, 0x00 }, Internationalization.FindString("Legion.Keyboard.ChangeKey"));
        public static readonly IBareButtonAction NoChange = new KBBaseAction(new byte[]{ 0x8B, 0x00 }, Internationalization.FindString("Legion.Keyboard.NotChangeKey"));

        /// <summary>
        /// Mouse actions all use second byte 0x07, with first bytes counting from 0x00 (MouseLeft)
        /// to 0x07 (MouseDouble). Each byte pair is repeated in its KeyMatrixMap entry.
        /// </summary>
        public static readonly IBareButtonAction MouseLeft = new KBBaseAction(new byte[] { 0x00, 0x07 }, Internationalization.FindString("sytemex.Keyboard.MouseLeft"));
        public static readonly IBareButtonAction MouseRight = new KBBaseAction(new byte[] { 0x01, 0x07 }, Internationalization.FindString("sytemex.Keyboard.MouseRight"));
        public static readonly IBareButtonAction MouseMiddle = new KBBaseAction(new byte[] { 0x02, 0x07 }, Internationalization.FindString("sytemex.Keyboard.MouseMiddle"));
        public static readonly IBareButtonAction Mouse4 = new KBBaseAction(new byte[] { 0x03, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mouse4"));
        public static readonly IBareButtonAction Mouse5 = new KBBaseAction(new byte[] { 0x04, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mouse5"));
        public static readonly IBareButtonAction MouseUp = new KBBaseAction(new byte[] { 0x05, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mouseup"));
        public static readonly IBareButtonAction MouseDown = new KBBaseAction(new byte[] { 0x06, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mousedown"));
        /// <summary>
        /// "Double" is a fixed literal label rather than a FindString lookup.
        /// </summary>
        public static readonly IBareButtonAction MouseDouble = new KBBaseAction(new byte[] { 0x07, 0x07 }, "Double");
        
        /// <summary>
        /// Profile actions use second byte 0x02 and first bytes 0x3A through 0x3D in declaration
        /// order. ProfileCycle takes the last one, 0x3D.
        /// </summary>
        public static readonly IBareButtonAction Profile1 = new KBBaseAction(new byte[] { 0x3A, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile1"));
        public static readonly IBareButtonAction Profile2 = new KBBaseAction(new byte[] { 0x3B, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile2"));
        public static readonly IBareButtonAction Profile3 = new KBBaseAction(new byte[] { 0x3C, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile3"));
        public static readonly IBareButtonAction ProfileCycle = new KBBaseAction(new byte[] { 0x3D, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Cycle"));
        
        /// <summary>
        /// IME entries use second byte 0x00, like the plain keys in the map. Their first bytes 0x90
        /// and 0x91 do not occur among the plain-key entries, so reverse lookup stays unambiguous.
        /// </summary>
        public static readonly IBareButtonAction ImeOn = new KBBaseAction(new byte[] { 0x90, 0x00 }, "IME ON");
        public static readonly IBareButtonAction ImeOff = new KBBaseAction(new byte[] { 0x91, 0x00 }, "IME OFF");
        
        /// <summary>
        /// Same bytes as Disable's constructor argument. KeyMatrixMap keeps {0xFF,0xFF} for this
        /// entry only, so it is the action returned when those bytes are read back.
        /// </summary>
        public static readonly IBareButtonAction DisableFn = new KBBaseAction(new byte[] { 0xFF, 0xFF }, Internationalization.FindString("sytemex.Keyboard.DisableFn"));

        /// <summary>
        /// RT actions use second byte 0x0E, and RTn has first byte n−1. For example, RT12 →
        /// {0x0B,0x0E} and RT20 → {0x13,0x0E}, the last of the twenty.
        /// </summary>
        public static readonly IBareButtonAction RT1 = new KBBaseAction(new byte[] { 0x00, 0x0E }, "RT1");
        public static readonly IBareButtonAction RT2 = new KBBaseAction(new byte[] { 0x01, 0x0E }, "RT2");
        public static readonly IBareButtonAction RT3 = new KBBaseAction(new byte[] { 0x02, 0x0E }, "RT3");
        public static readonly IBareButtonAction RT4 = new KBBaseAction(new byte[] { 0x03, 0x0E }, "RT4");
        public static readonly IBareButtonAction RT5 = new KBBaseAction(new byte[] { 0x04, 0x0E }, "RT5");
        public static readonly IBareButtonAction RT6 = new KBBaseAction(new byte[] { 0x05, 0x0E }, "RT6");
        public static readonly IBareButtonAction RT7 = new KBBaseAction(new byte[] { 0x06, 0x0E }, "RT7");
        public static readonly IBareButtonAction RT8 = new KBBaseAction(new byte[] { 0x07, 0x0E }, "RT8");
        public static readonly IBareButtonAction RT9 = new KBBaseAction(new byte[] { 0x08, 0x0E }, "RT9");
        public static readonly IBareButtonAction RT10 = new KBBaseAction(new byte[] { 0x09, 0x0E }, "RT10");
        public static readonly IBareButtonAction RT11 = new KBBaseAction(new byte[] { 0x0A, 0x0E }, "RT11");
        public static readonly IBareButtonAction RT12 = new KBBaseAction(new byte[] { 0x0B, 0x0E }, "RT12");
        public static readonly IBareButtonAction RT13 = new KBBaseAction(new byte[] { 0x0C, 0x0E }, "RT13");
        public static readonly IBareButtonAction RT14 = new KBBaseAction(new byte[] { 0x0D, 0x0E }, "RT14");
        public static readonly IBareButtonAction RT15 = new KBBaseAction(new byte[] { 0x0E, 0x0E }, "RT15");
        public static readonly IBareButtonAction RT16 = new KBBaseAction(new byte[] { 0x0F, 0x0E }, "RT16");
        public static readonly IBareButtonAction RT17 = new KBBaseAction(new byte[] { 0x10, 0x0E }, "RT17");
        public static readonly IBareButtonAction RT18 = new KBBaseAction(new byte[] { 0x11, 0x0E }, "RT18");
        public static readonly IBareButtonAction RT19 = new KBBaseAction(new byte[] { 0x12, 0x0E }, "RT19");
        public static readonly IBareButtonAction RT20 = new KBBaseAction(new byte[] { 0x13, 0x0E }, "RT20");

        /// <summary>
        /// RA actions repeat the RT first bytes with second byte 0x0F, e.g. RA12 → {0x0B,0x0F}.
        /// Their labels are the same "RTn" text as the matching RT entry, so only the second byte
        /// distinguishes an RA action from its RT twin.
        /// </summary>
        public static readonly IBareButtonAction RA1 = new KBBaseAction(new byte[] { 0x00, 0x0F }, "RT1");
        public static readonly IBareButtonAction RA2 = new KBBaseAction(new byte[] { 0x01, 0x0F }, "RT2");
        public static readonly IBareButtonAction RA3 = new KBBaseAction(new byte[] { 0x02, 0x0F }, "RT3");
        public static readonly IBareButtonAction RA4 = new KBBaseAction(new byte[] { 0x03, 0x0F }, "RT4");
        public static readonly IBareButtonAction RA5 = new KBBaseAction(new byte[] { 0x04, 0x0F }, "RT5");
        public static readonly IBareButtonAction RA6 = new KBBaseAction(new byte[] { 0x05, 0x0F }, "RT6");
        public static readonly IBareButtonAction RA7 = new KBBaseAction(new byte[] { 0x06, 0x0F }, "RT7");
        public static readonly IBareButtonAction RA8 = new KBBaseAction(new byte[] { 0x07, 0x0F }, "RT8");
        public static readonly IBareButtonAction RA9 = new KBBaseAction(new byte[] { 0x08, 0x0F }, "RT9");
        public static readonly IBareButtonAction RA10 = new KBBaseAction(new byte[] { 0x09, 0x0F }, "RT10");
        public static readonly IBareButtonAction RA11 = new KBBaseAction(new byte[] { 0x0A, 0x0F }, "RT11");
        public static readonly IBareButtonAction RA12 = new KBBaseAction(new byte[] { 0x0B, 0x0F }, "RT12");
        public static readonly IBareButtonAction RA13 = new KBBaseAction(new byte[] { 0x0C, 0x0F }, "RT13");
        public static readonly IBareButtonAction RA14 = new KBBaseAction(new byte[] { 0x0D, 0x0F }, "RT14");
        public static readonly IBareButtonAction RA15 = new KBBaseAction(new byte[] { 0x0E, 0x0F }, "RT15");
        public static readonly IBareButtonAction RA16 = new KBBaseAction(new byte[] { 0x0F, 0x0F }, "RT16");
        public static readonly IBareButtonAction RA17 = new KBBaseAction(new byte[] { 0x10, 0x0F }, "RT17");
        public static readonly IBareButtonAction RA18 = new KBBaseAction(new byte[] { 0x11, 0x0F }, "RT18");
        public static readonly IBareButtonAction RA19 = new KBBaseAction(new byte[] { 0x12, 0x0F }, "RT19");
        public static readonly IBareButtonAction RA20 = new KBBaseAction(new byte[] { 0x13, 0x0F }, "RT20");

        /// <summary>
        /// Returns the map's byte pair for an action by scanning every entry. A match needs both
        /// the argument and the entry key to be KBBaseAction instances that satisfy
        /// KBBaseAction.Equals. Any other action type, or null, yields null. The array returned is
        /// the one stored in the map, so writing into it changes the table for later calls.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // Enumeration order of a Dictionary is not specified, so if Equals treats two keys as
            // equal, which entry wins is not fixed. Callers should not rely on a particular one.
            foreach (var pair in KeyMatrixMap)
            {
                // The pattern checks run before Equals, so a null bk fails the first test and the
                // loop simply moves on without throwing.
                if (bk is KBBaseAction action && pair.Key is KBBaseAction key && action.Equals(key)) return pair.Value;
            }
            // Reached when no key matched, including every case where bk is not a KBBaseAction.
            // Callers must handle the null.
            return null;
        }

        /// <summary>
        /// Reverse lookup by content: returns the key whose stored byte array equals raw element by
        /// element. For example, {0x07,0x06} returns VolUp and {0x00,0x0F} returns RA1. The
        /// comparison is exact on length too, so a one-byte or three-byte input never matches the
        /// two-byte values.
        /// </summary>
        public static IBareButtonAction GetKeyMatrixAction(byte[] raw)
        {
            foreach (var pair in KeyMatrixMap)
            {
                // SequenceEqual compares contents rather than references, so a freshly read buffer
                // can match. Enumerable.SequenceEqual throws ArgumentNullException when raw is
                // null, so callers must pass a non-null array.
                if (pair.Value.SequenceEqual(raw))
                {
                    return pair.Key;    
                }
            }

            // Returned for any pair with no entry, e.g. the Change and NoChange bytes or an
            // unmapped code read from the device.
            return null;
        }
        
        /// <summary>
        /// Public mutable static field that both lookup methods read on every call, so reassigning
        /// it or adding entries changes their results immediately. Plain-key entries hold a
        /// KBAction over one byte and a value whose first byte repeats that byte. The second byte
        /// is 0x00, except 0x08 for the entries 0xE0 through 0xE6. The named-action entries further
        /// down reuse the static fields above. That only works because those fields are initialized
        /// earlier in textual order; moved above them, this initializer would see nulls, and
        /// Dictionary rejects null keys.
        /// </summary>
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap =
            new Dictionary<IBareButtonAction, byte[]>()
            {
                {new KBAction( new byte[]{0x29}, true), new byte[]{0x29, 0x00}},
                {new KBAction( new byte[]{0x3a}, true), new byte[]{0x3a, 0x00}},
                {new KBAction( new byte[]{0x3b}, true), new byte[]{0x3b, 0x00}},
                {new KBAction( new byte[]{0x3c}, true), new byte[]{0x3c, 0x00}},
                {new KBAction( new byte[]{0x3d}, true), new byte[]{0x3d, 0x00}},
                {new KBAction( new byte[]{0x3e}, true), new byte[]{0x3e, 0x00}},
                {new KBAction( new byte[]{0x3f}, true), new byte[]{0x3f, 0x00}},
                {new KBAction( new byte[]{0x40}, true), new byte[]{0x40, 0x00}},
                {new KBAction( new byte[]{0x41}, true), new byte[]{0x41, 0x00}},
                {new KBAction( new byte[]{0x42}, true), new byte[]{0x42, 0x00}},
                {new KBAction( new byte[]{0x43}, true), new byte[]{0x43, 0x00}},
                {new KBAction( new byte[]{0x44}, true), new byte[]{0x44, 0x00}},
                {new KBAction( new byte[]{0x45}, true), new byte[]{0x45, 0x00}},
                {new KBAction( new byte[]{0x46}, true), new byte[]{0x46, 0x00}},
                {new KBAction( new byte[]{0x47}, true), new byte[]{0x47, 0x00}},
                {new KBAction( new byte[]{0x48}, true), new byte[]{0x48, 0x00}},
                {new KBAction( new byte[]{0x35}, true), new byte[]{0x35, 0x00}},
                {new KBAction( new byte[]{0x1e}, true), new byte[]{0x1e, 0x00}},
                {new KBAction( new byte[]{0x1f}, true), new byte[]{0x1f, 0x00}},
                {new KBAction( new byte[]{0x20}, true), new byte[]{0x20, 0x00}},
                {new KBAction( new byte[]{0x21}, true), new byte[]{0x21, 0x00}},
                {new KBAction( new byte[]{0x22}, true), new byte[]{0x22, 0x00}},
                {new KBAction( new byte[]{0x23}, true), new byte[]{0x23, 0x00}},
                {new KBAction( new byte[]{0x24}, true), new byte[]{0x24, 0x00}},
                {new KBAction( new byte[]{0x25}, true), new byte[]{0x25, 0x00}},
                {new KBAction( new byte[]{0x26}, true), new byte[]{0x26, 0x00}},
                {new KBAction( new byte[]{0x27}, true), new byte[]{0x27, 0x00}},
                {new KBAction( new byte[]{0x2d}, true), new byte[]{0x2d, 0x00}},
                {new KBAction( new byte[]{0x2e}, true), new byte[]{0x2e, 0x00}},
                {new KBAction( new byte[]{0x2a}, true), new byte[]{0x2a, 0x00}},
                {new KBAction( new byte[]{0x49}, true), new byte[]{0x49, 0x00}},
                {new KBAction( new byte[]{0x4a}, true), new byte[]{0x4a, 0x00}},
                {new KBAction( new byte[]{0x4b}, true), new byte[]{0x4b, 0x00}},
                {new KBAction( new byte[]{0x2b}, true), new byte[]{0x2b, 0x00}},
                {new KBAction( new byte[]{0x14}, true), new byte[]{0x14, 0x00}},
                {new KBAction( new byte[]{0x1a}, true), new byte[]{0x1a, 0x00}},
                {new KBAction( new byte[]{0x08}, true), new byte[]{0x08, 0x00}},
                {new KBAction( new byte[]{0x15}, true), new byte[]{0x15, 0x00}},
                {new KBAction( new byte[]{0x17}, true), new byte[]{0x17, 0x00}},
                {new KBAction( new byte[]{0x1C}, true), new byte[]{0x1C, 0x00}},
                {new KBAction( new byte[]{0x18}, true), new byte[]{0x18, 0x00}},
                {new KBAction( new byte[]{0x0c}, true), new byte[]{0x0c, 0x00}},
                {new KBAction( new byte[]{0x12}, true), new byte[]{0x12, 0x00}},
                {new KBAction( new byte[]{0x13}, true), new byte[]{0x13, 0x00}},
                {new KBAction( new byte[]{0x2f}, true), new byte[]{0x2f, 0x00}},
                {new KBAction( new byte[]{0x30}, true), new byte[]{0x30, 0x00}},
                {new KBAction( new byte[]{0x4c}, true), new byte[]{0x4c, 0x00}},
                {new KBAction( new byte[]{0x4d}, true), new byte[]{0x4d, 0x00}},
                {new KBAction( new byte[]{0x4e}, true), new byte[]{0x4e, 0x00}},
                {new KBAction( new byte[]{0x39}, true), new byte[]{0x39, 0x00}},
                {new KBAction( new byte[]{0x04}, true), new byte[]{0x04, 0x00}},
                {new KBAction( new byte[]{0x16}, true), new byte[]{0x16, 0x00}},
                {new KBAction( new byte[]{0x07}, true), new byte[]{0x07, 0x00}},
                {new KBAction( new byte[]{0x09}, true), new byte[]{0x09, 0x00}},
                {new KBAction( new byte[]{0x0a}, true), new byte[]{0x0a, 0x00}},
                {new KBAction( new byte[]{0x0b}, true), new byte[]{0x0b, 0x00}},
                {new KBAction( new byte[]{0x0d}, true), new byte[]{0x0d, 0x00}},
                {new KBAction( new byte[]{0x0e}, true), new byte[]{0x0e, 0x00}},
                {new KBAction( new byte[]{0x0f}, true), new byte[]{0x0f, 0x00}},
                {new KBAction( new byte[]{0x33}, true), new byte[]{0x33, 0x00}},
                {new KBAction( new byte[]{0x34}, true), new byte[]{0x34, 0x00}},
                {new KBAction( new byte[]{0x32}, true), new byte[]{0x32, 0x00}},
                {new KBAction( new byte[]{0x28}, true), new byte[]{0x28, 0x00}},
                {new KBAction( new byte[]{0xe1}, true), new byte[]{0xe1, 0x08}},
                {new KBAction( new byte[]{0x1d}, true), new byte[]{0x1d, 0x00}},
                {new KBAction( new byte[]{0x1B}, true), new byte[]{0x1B, 0x00}},
                {new KBAction( new byte[]{0x06}, true), new byte[]{0x06, 0x00}},
                {new KBAction( new byte[]{0x19}, true), new byte[]{0x19, 0x00}},
                {new KBAction( new byte[]{0x05}, true), new byte[]{0x05, 0x00}},
                {new KBAction( new byte[]{0x11}, true), new byte[]{0x11, 0x00}},
                {new KBAction( new byte[]{0x10}, true), new byte[]{0x10, 0x00}},
                {new KBAction( new byte[]{0x36}, true), new byte[]{0x36, 0x00}},
                {new KBAction( new byte[]{0x37}, true), new byte[]{0x37, 0x00}},
                {new KBAction( new byte[]{0x38}, true), new byte[]{0x38, 0x00}},
                {new KBAction( new byte[]{0xe5}, true), new byte[]{0xe5, 0x08}},
                {new KBAction( new byte[]{0xe0}, true), new byte[]{0xe0, 0x08}},
                {new KBAction( new byte[]{0xe3}, true), new byte[]{0xe3,0x08}},
                {new KBAction( new byte[]{0xe2}, true), new byte[]{0xe2,0x08}},
                {new KBAction( new byte[]{0x2C}, true), new byte[]{0x2C,0x00}},
                {new KBAction( new byte[]{0xe6}, true), new byte[]{0xe6,0x08}},
                {new KBAction( new byte[]{0x65}, true), new byte[]{0x65,0x00}},
                {new KBAction( new byte[]{0xe4}, true), new byte[]{0xe4,0x08}},
                {new KBAction( new byte[]{0x52}, true), new byte[]{0x52,0x00}},
                {new KBAction( new byte[]{0x50}, true), new byte[]{0x50,0x00}},
                {new KBAction( new byte[]{0x51}, true), new byte[]{0x51,0x00}},
                {new KBAction( new byte[]{0x4F}, true), new byte[]{0x4F,0x00}},
                {new KBAction( new byte[]{0x64}, true), new byte[]{0x64,0x00}},
                {new KBAction( new byte[]{0x85}, true), new byte[]{0x85,0x00}},
                {new KBAction( new byte[]{0x87}, true), new byte[]{0x87,0x00}},
                {new KBAction( new byte[]{0x88}, true), new byte[]{0x88,0x00}},
                {new KBAction( new byte[]{0x89}, true), new byte[]{0x89,0x00}},
                {new KBAction( new byte[]{0x8a}, true), new byte[]{0x8a,0x00}},
                {new KBAction( new byte[]{0x8b}, true), new byte[]{0x8b,0x00}},
                {new KBAction( new byte[]{0x32}, true), new byte[]{0x32,0x00}},
                {new KBAction( new byte[]{0x53}, true), new byte[]{0x53,0x00}},
                {new KBAction( new byte[]{0x54}, true), new byte[]{0x54,0x00}},
                {new KBAction( new byte[]{0x55}, true), new byte[]{0x55,0x00}},
                {new KBAction( new byte[]{0x56}, true), new byte[]{0x56,0x00}},
                {new KBAction( new byte[]{0x5F}, true), new byte[]{0x5F,0x00}},
                {new KBAction( new byte[]{0x60}, true), new byte[]{0x60,0x00}},
                {new KBAction( new byte[]{0x61}, true), new byte[]{0x61,0x00}},
                {new KBAction( new byte[]{0x57}, true), new byte[]{0x57,0x00}},
                {new KBAction( new byte[]{0x5C}, true), new byte[]{0x5C,0x00}},
                {new KBAction( new byte[]{0x5D}, true), new byte[]{0x5D,0x00}},
                {new KBAction( new byte[]{0x5E}, true), new byte[]{0x5E,0x00}},
                {new KBAction( new byte[]{0x59}, true), new byte[]{0x59,0x00}},
                {new KBAction( new byte[]{0x5A}, true), new byte[]{0x5A,0x00}},
                {new KBAction( new byte[]{0x5B}, true), new byte[]{0x5B,0x00}},
                {new KBAction( new byte[]{0x58}, true), new byte[]{0x58,0x00}},
                {new KBAction( new byte[]{0x62}, true), new byte[]{0x62,0x00}},
                {new KBAction( new byte[]{0x63}, true), new byte[]{0x63,0x00}},
                {PlayPause, new byte[] { 0x02, 0x06 } },
                {Backlight, new byte[] { 0x03, 0x0C } },
                {PrevTrack, new byte[] { 0x04, 0x06 } },
                {NextTrack, new byte[] { 0x03, 0x06 } },
                {VolUp, new byte[] { 0x07, 0x06 } },
                {VolDown, new byte[] { 0x08, 0x06 } },
                {VolMute, new byte[] { 0x06, 0x06 } },
                {Disable, new byte[] { 0x00, 0xFF } },
                {LightingSwitch , new byte[] {0x02, 0x0C } },
                {LightingNoOff , new byte[] {0x05, 0x0C } },
                {GameModeNoOff  , new byte[] {0x01, 0x0C } },
                {Fn,  new byte[]{0xFC, 0x0C } },
                {MouseLeft, new byte[]{0x00, 0x07 } },
                {MouseRight, new byte[]{0x01, 0x07 } },
                {MouseMiddle, new byte[]{0x02, 0x07 }},
                {Mouse4, new byte[]{0x03, 0x07 } },
                {Mouse5, new byte[]{0x04, 0x07 } },
                {MouseUp, new byte[]{0x05, 0x07 } },
                {MouseDown, new byte[]{0x06, 0x07 } },
                {MouseDouble, new byte[]{0x07, 0x07 } },
                {Profile1,new byte[]{0x3A, 0x02} },
                {Profile2 ,new byte[]{0x3B, 0x02} },
                {Profile3 ,new byte[]{0x3C, 0x02} },
                {ProfileCycle,new byte[]{0x3D, 0x02} },
                {ImeOn , new byte[]{0x90, 0x00}},
                {ImeOff , new byte[]{0x91, 0x00}},
                {DisableFn , new byte[]{0xFF, 0xFF} },
                
                {RT1 , new byte[]{0x00, 0x0E}},
                {RT2 , new byte[]{0x01, 0x0E}},
                {RT3 , new byte[]{0x02, 0x0E}},
                {RT4 , new byte[]{0x03, 0x0E}},
                {RT5 , new byte[]{0x04, 0x0E}},
                {RT6 , new byte[]{0x05, 0x0E}},
                {RT7 , new byte[]{0x06, 0x0E}},
                {RT8 , new byte[]{0x07, 0x0E}},
                {RT9 , new byte[]{0x08, 0x0E}},
                {RT10 , new byte[]{0x09, 0x0E}},
                {RT11 , new byte[]{0x0A, 0x0E}},
                {RT12 , new byte[]{0x0B, 0x0E}},
                {RT13 , new byte[]{0x0C, 0x0E}},
                {RT14 , new byte[]{0x0D, 0x0E}},
                {RT15 , new byte[]{0x0E, 0x0E}},
                {RT16 , new byte[]{0x0F, 0x0E}},
                {RT17 , new byte[]{0x10, 0x0E}},
                {RT18 , new byte[]{0x11, 0x0E}},
                {RT19 , new byte[]{0x12, 0x0E}},
                {RT20 , new byte[]{0x13, 0x0E}},

                {RA1 , new byte[]{0x00, 0x0F}},
                {RA2 , new byte[]{0x01, 0x0F}},
                {RA3 , new byte[]{0x02, 0x0F}},
                {RA4 , new byte[]{0x03, 0x0F}},
                {RA5 , new byte[]{0x04, 0x0F}},
                {RA6 , new byte[]{0x05, 0x0F}},
                {RA7 , new byte[]{0x06, 0x0F}},
                {RA8 , new byte[]{0x07, 0x0F}},
                {RA9 , new byte[]{0x08, 0x0F}},
                {RA10 , new byte[]{0x09, 0x0F}},
                {RA11 , new byte[]{0x0A, 0x0F}},
                {RA12 , new byte[]{0x0B, 0x0F}},
                {RA13 , new byte[]{0x0C, 0x0F}},
                {RA14 , new byte[]{0x0D, 0x0F}},
                {RA15 , new byte[]{0x0E, 0x0F}},
                {RA16 , new byte[]{0x0F, 0x0F}},
                {RA17 , new byte[]{0x10, 0x0F}},
                {RA18 , new byte[]{0x11, 0x0F}},
                {RA19 , new byte[]{0x12, 0x0F}},
                {RA20 , new byte[]{0x13, 0x0F}}
            };

        /// <summary>
        /// Maps mouse buttons to the single byte used for them in macros. Left, Right and Middle
        /// take 0xF0 to 0xF2, while XButton1 takes 0xF5 and XButton2 takes 0xF4, in that crossed
        /// order. The two scroll entries are keyed by MouseButtonAction members, and 0xF3 is not
        /// assigned. The collection initializer adds entries with Add, so any two keys that compare
        /// equal would throw during type initialization.
        /// </summary>
        public static IDictionary<MouseButton, byte> MacroMouseButtonMap =
            new Dictionary<MouseButton, byte>()
            {
                {MouseButton.Left, 0xF0},
                {MouseButton.Right, 0xF1},
                {MouseButton.Middle, 0xF2},
                {MouseButton.XButton1, 0xF5},
                {MouseButton.XButton2, 0xF4},
                {MouseButtonAction.ScrollUp, 0xF6 },
                {MouseButtonAction.ScrollDown, 0xF7 }
            };
    }
}

/*
 * Maps the keys of a keyboard layout to their position numbers and back. The single static set
 * KeyMatrix pairs each position with a KBBaseAction holding a two-byte scancode and a display
 * name, and every method reads it. One lookup finds an entry by its raw scancode bytes, the other
 * by an action object, and the list method gathers every entry's DeviceOffset. All lookups scan
 * the set in full, so a missing key costs one pass and gives -1.
 */
using Legion.Haller;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;

namespace Galbetor.Module.KG839US.Protocol.Layout.Mutation
{
    /// <summary>
    /// Holds only static members, so its lookups and its key set are shared by every caller without
    /// creating an instance.
    /// </summary>
    public class US86LayoutFunction
    {
        /// <summary>
        /// Finds the DeviceOffset of the entry whose scancode starts with the same two bytes as the
        /// input; bytes must have at least two elements or indexing throws, and any bytes past the
        /// second are ignored.
        /// </summary>
        public static int GetKeyMatrixRaw(byte[] bytes)
        {
            foreach (var b in KeyMatrix)
            {
                // Both bytes must match because many entries share a first byte: {4, 0} matches
                // the entry at position 44, while {4, 6} matches the previous-track entry at
                // position 10. The cast needs every KeyAction in the set to be a KBBaseAction,
                // which holds for every entry shown.
                if (bytes[0] == ((KBBaseAction)b.KeyAction).Scancode[0] && bytes[1] == ((KBBaseAction)b.KeyAction).Scancode[1])
                {
                    // When two entries carry the same scancode, such as {1, 12} at positions 75
                    // and 76 or {78, 0} at positions 70 and 82, the result is whichever one the
                    // set enumerates first.
                    return b.DeviceOffset;
                }
            }
            // Returned when no entry matches, for example for input {99, 0}, which no scancode in
            // the set starts with.
            return -1;
        }

        /// <summary>
        /// Looks up a position by action object rather than by raw bytes, and returns Offset
        /// instead of DeviceOffset; in every entry shown, the two numbers passed to KeyPosition are
        /// equal.
        /// </summary>
        public static int GetKeyMatrixRaw(IBareButtonAction bk)
        {
            foreach (var b in KeyMatrix)
            {
                // Both checks must pass, so an action that Equals an entry's action but carries a
                // different Name is not matched. The first matching entry in enumeration order
                // wins.
                if (bk.Equals(b.KeyAction) && bk.Name == b.KeyAction.Name)
                {
                    return b.Offset;
                }
            }
            // Returned when no entry satisfies both the Equals check and the name check.
            return -1;
        }

        /// <summary>
        /// Builds a fresh list of each entry's DeviceOffset, so callers can change the result
        /// without touching KeyMatrix.
        /// </summary>
        public static List<int> GetKeyIndexList()
        {
            var list = new List<int>();
            // The list follows the set's enumeration order rather than sorted position order, and
            // an entry appears once for each element the set holds.
            foreach (var b in KeyMatrix)
            {
                list.Add(b.DeviceOffset);
            }
            return list;
        }

        /// <summary>
        /// Entries are built once, when the class is first used, and most carry an empty name. Some
        /// names are fixed strings such as "Insert", and others come from
        /// Internationalization.FindString at that point, so they reflect the lookup results at
        /// that moment. A pair such as {58, 2} differs from {58, 0} only in the second byte, which
        /// is why both lookups above compare the full pair.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition> {
            new KeyPosition(0,0,new KBBaseAction(new byte[]{41, 0},"")),
            new KeyPosition(1,1,new KBBaseAction(new byte[]{58, 2 }, Internationalization.FindString("sytemex.Keyboard.Profile1"))),
            new KeyPosition(2,2,new KBBaseAction(new byte[]{59, 2 }, Internationalization.FindString("sytemex.Keyboard.Profile2"))),
            new KeyPosition(3,3,new KBBaseAction(new byte[] { 60, 2 }, Internationalization.FindString("sytemex.Keyboard.Profile3"))),
            new KeyPosition(4,4,new KBBaseAction(new byte[]{61, 2 }, Internationalization.FindString("sytemex.Keyboard.Cycle"))),
            new KeyPosition(5,5,new KBBaseAction(new byte[]{62, 0 },"")),
            new KeyPosition(6,6,new KBBaseAction(new byte[]{63, 0},"")),
            new KeyPosition(7,7,new KBBaseAction(new byte[]{64, 0 },"")),
            new KeyPosition(8,8,new KBBaseAction(new byte[]{65, 0 },"")),
            new KeyPosition(9,9,new KBBaseAction(new byte[] { 5, 12 }, Internationalization.FindString("Legion.Mouse.LightingNoOff"))),
            new KeyPosition(10,10,new KBBaseAction(new byte[]{ 4, 6 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"))),
            new KeyPosition(11,11,new KBBaseAction(new byte[]{2, 6 }, Internationalization.FindString("Legion.Keyboard.PlayPause"))),
            new KeyPosition(12,12,new KBBaseAction(new byte[]{3, 6 }, Internationalization.FindString("Legion.Keyboard.NextTrack"))),
            new KeyPosition(13,13,new KBBaseAction(new byte[]{53, 0 },"")),
            new KeyPosition(14,14,new KBBaseAction(new byte[]{30, 0 },"")),
            new KeyPosition(15,15,new KBBaseAction(new byte[]{31, 0 },"")),
            new KeyPosition(16,16,new KBBaseAction(new byte[]{32, 0 },"")),
            new KeyPosition(17,17,new KBBaseAction(new byte[]{33, 0 },"")),
            new KeyPosition(18,18,new KBBaseAction(new byte[]{34, 0 },"")),
            new KeyPosition(19,19,new KBBaseAction(new byte[]{35, 0 },"")),
            new KeyPosition(20,20,new KBBaseAction(new byte[]{36, 0 },"")),
            new KeyPosition(21,21,new KBBaseAction(new byte[]{37, 0 },"")),
            new KeyPosition(22,22,new KBBaseAction(new byte[]{38, 0 },"")),
            new KeyPosition(23,23,new KBBaseAction(new byte[]{39, 0 },"")),
            new KeyPosition(24,24,new KBBaseAction(new byte[]{45, 0 },"")),
            new KeyPosition(25,25,new KBBaseAction(new byte[]{46, 0 },"")),
            new KeyPosition(26,26,new KBBaseAction(new byte[]{42, 0 },"")),
            new KeyPosition(27,27,new KBBaseAction(new byte[]{73, 0 },"Insert")),
            new KeyPosition(28,28,new KBBaseAction(new byte[]{43, 0 },"")),
            new KeyPosition(29,29,new KBBaseAction(new byte[]{20, 0 },"")),
            new KeyPosition(30,30,new KBBaseAction(new byte[]{26, 0 },"")),
            new KeyPosition(31,31,new KBBaseAction(new byte[]{8, 0 },"")),
            new KeyPosition(32,32,new KBBaseAction(new byte[]{21, 0 },"")),
            new KeyPosition(33,33,new KBBaseAction(new byte[]{23, 0 },"")),
            new KeyPosition(34,34,new KBBaseAction(new byte[]{28, 0 },"")),
            new KeyPosition(35,35,new KBBaseAction(new byte[]{24, 0 },"")),
            new KeyPosition(36,36,new KBBaseAction(new byte[]{12, 0 },"")),
            new KeyPosition(37,37,new KBBaseAction(new byte[]{18, 0 },"")),
            new KeyPosition(38,38,new KBBaseAction(new byte[]{19, 0 },"")),
            new KeyPosition(39,39,new KBBaseAction(new byte[]{47, 0 },"")),
            new KeyPosition(40,40,new KBBaseAction(new byte[]{48, 0 },"")),
            new KeyPosition(41,41,new KBBaseAction(new byte[]{49, 0 },"")),
            new KeyPosition(42,42,new KBBaseAction(new byte[]{71, 0 },"Scroll Lock")),
            new KeyPosition(43,43,new KBBaseAction(new byte[]{57, 0 },"")),
            new KeyPosition(44,44,new KBBaseAction(new byte[]{4, 0 },"")),
            new KeyPosition(45,45,new KBBaseAction(new byte[]{22, 0 },"")),
            new KeyPosition(46,46,new KBBaseAction(new byte[]{7, 0 },"")),
            new KeyPosition(47,47,new KBBaseAction(new byte[]{9, 0 },"")),
            new KeyPosition(48,48,new KBBaseAction(new byte[]{10, 0 },"")),
            new KeyPosition(49,49,new KBBaseAction(new byte[]{11, 0 },"")),
            new KeyPosition(50,50,new KBBaseAction(new byte[]{13, 0 },"")),
            new KeyPosition(51,51,new KBBaseAction(new byte[]{14, 0 },"")),
            new KeyPosition(52,52,new KBBaseAction(new byte[]{15, 0 },"")),
            new KeyPosition(53,53,new KBBaseAction(new byte[]{51, 0 },"")),
            new KeyPosition(54,54,new KBBaseAction(new byte[]{52, 0 },"")),
            new KeyPosition(55,55,new KBBaseAction(new byte[]{40, 0 },"")),
            new KeyPosition(56,56,new KBBaseAction(new byte[]{72, 0 },"Pause")),
            new KeyPosition(57,57,new KBBaseAction(new byte[]{225, 8 },"")),
            new KeyPosition(58,58,new KBBaseAction(new byte[]{29, 0 },"")),
            new KeyPosition(59,59,new KBBaseAction(new byte[]{27, 0 },"")),
            new KeyPosition(60,60,new KBBaseAction(new byte[]{6, 0 },"")),
            new KeyPosition(61,61,new KBBaseAction(new byte[]{25, 0 },"")),
            new KeyPosition(62,62,new KBBaseAction(new byte[]{5, 0 },"")),
            new KeyPosition(63,63,new KBBaseAction(new byte[]{17, 0 },"")),
            new KeyPosition(64,64,new KBBaseAction(new byte[]{16, 0 },"")),
            new KeyPosition(65,65,new KBBaseAction(new byte[]{54, 0 },"")),
            new KeyPosition(66,66,new KBBaseAction(new byte[]{55, 0 },"")),
            new KeyPosition(67,67,new KBBaseAction(new byte[]{56, 0 },"")),
            new KeyPosition(68,68,new KBBaseAction(new byte[]{229, 8 },"")),
            new KeyPosition(69,69,new KBBaseAction(new byte[]{75, 0 },"Page Up")),
            new KeyPosition(70,70,new KBBaseAction(new byte[]{78, 0 },"")),
            new KeyPosition(71,71,new KBBaseAction(new byte[]{224, 8 },"")),
            new KeyPosition(72,72,new KBBaseAction(new byte[]{227, 8 },"")),
            new KeyPosition(73,73,new KBBaseAction(new byte[]{226, 8 },"")),
            new KeyPosition(74,74,new KBBaseAction(new byte[]{187, 187 },"")),
            new KeyPosition(75,75,new KBBaseAction(new byte[]{1, 12 },"Gaming mode")),
            new KeyPosition(76,76,new KBBaseAction(new byte[]{1, 12 },"Gaming mode")),
            new KeyPosition(77,77,new KBBaseAction(new byte[]{230, 8 },"")),
            new KeyPosition(78,78,new KBBaseAction(new byte[]{252, 12 },"")),
            new KeyPosition(79,79,new KBBaseAction(new byte[]{101, 0 },"")),
            new KeyPosition(80,80,new KBBaseAction(new byte[]{228, 8 },"")),
            new KeyPosition(81,81,new KBBaseAction(new byte[]{74, 0 },"Home")),
            new KeyPosition(82,82,new KBBaseAction(new byte[]{78, 0 },"Page Down")),
            new KeyPosition(83,83,new KBBaseAction(new byte[]{77, 0 },"End")),
            new KeyPosition(84,84,new KBBaseAction(new byte[]{7, 6 },"")),
            new KeyPosition(85,85,new KBBaseAction(new byte[]{6, 6 },"")),
            new KeyPosition(86,86,new KBBaseAction(new byte[]{8, 6 },"")),
        };
    }
}

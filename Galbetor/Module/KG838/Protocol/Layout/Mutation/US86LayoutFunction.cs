/*
 * Holds one shared table that pairs each key slot of a keyboard layout with a two-byte code and a
 * display name, and answers lookups against that table. Callers either turn a raw two-byte code or
 * an action object into a slot number, getting -1 when nothing matches, or list every slot number,
 * or fetch an entry by its place in the set's enumeration. Every lookup is a linear scan of the
 * same public static set. The set is built once by the static initializer and can be changed by
 * any caller, so a change shows in every later lookup.
 */
using static Legion.Haller.Internationalization;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System;
using System.Collections.Generic;

namespace Galbetor.Module.KG838.Protocol.Layout.Mutation
{
    public class US86LayoutFunction 
    {
        /// <summary>
        /// For most entries the second code byte is 0, while entries whose first byte is 0xfe are
        /// told apart by their second byte. Names are empty, literal text, or FindString results,
        /// and the FindString results are fetched once, when this initializer runs. The entries for
        /// slots 72 and 83 share the code 0x4e,0, and the entries for slots 77 and 88 share
        /// 0xfe,0xa5, so a lookup by code alone cannot tell those pairs apart.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>() {
                new KeyPosition(0,  0, new KBBaseAction(new byte[] { 0x29, 0 }, "")),
                new KeyPosition(1,  1, new KBBaseAction(new byte[] { 0xfe, 0xa0 }, FindString("sytemex.Keyboard.Profile1"))),
                new KeyPosition(2,  2, new KBBaseAction(new byte[] { 0xfe, 0xa1 }, FindString("sytemex.Keyboard.Profile2"))),
                new KeyPosition(3,  3, new KBBaseAction(new byte[] { 0xfe, 0xa2 }, FindString("sytemex.Keyboard.Profile3"))),
                new KeyPosition(4,  4, new KBBaseAction(new byte[] { 0xfe, 0xa3 }, FindString("sytemex.Keyboard.Cycle"))),
                new KeyPosition(5,  5, new KBBaseAction(new byte[] { 0x3e, 0 }, "")),
                new KeyPosition(6,  6, new KBBaseAction(new byte[] { 0x3f, 0 }, "")),
                new KeyPosition(7,  7, new KBBaseAction(new byte[] { 0x40, 0 }, "")),
                new KeyPosition(8,  8, new KBBaseAction(new byte[] { 0xfe, 0xdb }, FindString("Legion.Mouse.LightingSwitch"))),
                new KeyPosition(9,  9, new KBBaseAction(new byte[] { 0xfe, 0xfb }, FindString("Legion.Mouse.LightingNoOff"))),
                new KeyPosition(10, 10, new KBBaseAction(new byte[] { 0x96, 0 }, FindString("Legion.Keyboard.PreviouseTrack"))),
                new KeyPosition(11, 11, new KBBaseAction(new byte[] { 0x93, 0 }, FindString("Legion.Keyboard.PlayPause"))),
                new KeyPosition(12, 12, new KBBaseAction(new byte[] { 0x95, 0 }, FindString("Legion.Keyboard.NextTrack"))),
                new KeyPosition(13, 13, new KBBaseAction(new byte[] { 0x92, 0 }, "")),
                new KeyPosition(14, 14, new KBBaseAction(new byte[] { 0x35, 0 }, "")),
                new KeyPosition(15, 15, new KBBaseAction(new byte[] { 0xdd, 0 }, "Bluetooth")),
                new KeyPosition(16, 16, new KBBaseAction(new byte[] { 0x1f, 0 }, "")),
                new KeyPosition(17, 17, new KBBaseAction(new byte[] { 0x20, 0 }, "")),
                new KeyPosition(18, 18, new KBBaseAction(new byte[] { 0x21, 0 }, "")),
                new KeyPosition(19, 19, new KBBaseAction(new byte[] { 0x22, 0 }, "")),
                new KeyPosition(20, 20, new KBBaseAction(new byte[] { 0x23, 0 }, "")),
                new KeyPosition(21, 21, new KBBaseAction(new byte[] { 0x24, 0 }, "")),
                new KeyPosition(22, 22, new KBBaseAction(new byte[] { 0x25, 0 }, "")),
                new KeyPosition(23, 23, new KBBaseAction(new byte[] { 0x26, 0 }, "")),
                new KeyPosition(24, 24, new KBBaseAction(new byte[]{ 0x27, 0 }, "")),
                new KeyPosition(25, 25, new KBBaseAction(new byte[] { 0x2d, 0 }, "")),
                new KeyPosition(26, 26, new KBBaseAction(new byte[] { 0x2e, 0 }, "")),
                new KeyPosition(27, 27, new KBBaseAction(new byte[] { 0x89, 0 }, "")),
                new KeyPosition(28, 28, new KBBaseAction(new byte[] { 0x2a, 0 }, "")),
                new KeyPosition(29, 29, new KBBaseAction(new byte[] { 0x2b, 0 }, "")),
                new KeyPosition(30, 30, new KBBaseAction(new byte[] { 0x14, 0 }, "")),
                new KeyPosition(31, 31, new KBBaseAction(new byte[] { 0x1a, 0 }, "")),
                new KeyPosition(32, 32, new KBBaseAction(new byte[] { 0x08, 0 }, "")),
                new KeyPosition(33, 33, new KBBaseAction(new byte[] { 0x15, 0 }, "")),
                new KeyPosition(34, 34, new KBBaseAction(new byte[] { 0x17, 0 }, "")),
                new KeyPosition(35, 35, new KBBaseAction(new byte[] { 0x1c, 0 }, "")),
                new KeyPosition(36, 36, new KBBaseAction(new byte[] { 0x18, 0 }, "")),
                new KeyPosition(37, 37, new KBBaseAction(new byte[] { 0x0c, 0 }, "")),
                new KeyPosition(38, 38, new KBBaseAction(new byte[] { 0x12, 0 }, "")),
                new KeyPosition(39, 39, new KBBaseAction(new byte[] { 0x13, 0 }, "")),
                new KeyPosition(40, 40, new KBBaseAction(new byte[] { 0x2f, 0 }, "")),
                new KeyPosition(41, 41, new KBBaseAction(new byte[] { 0x30, 0 }, "")),
                new KeyPosition(42, 42, new KBBaseAction(new byte[] { 0x28, 0 }, "")),
                new KeyPosition(43, 43, new KBBaseAction(new byte[] { 0x47, 0 }, "Scroll Lock")),
                new KeyPosition(44, 44, new KBBaseAction(new byte[] { 0x39, 0 }, "")),
                new KeyPosition(45, 45, new KBBaseAction(new byte[] { 0x04, 0 }, "")),
                new KeyPosition(46, 46, new KBBaseAction(new byte[] { 0x16, 0 }, "")),
                new KeyPosition(47, 47, new KBBaseAction(new byte[] { 0x07, 0 }, "")),
                new KeyPosition(48, 48, new KBBaseAction(new byte[] { 0x09, 0 }, "")),
                new KeyPosition(49, 49, new KBBaseAction(new byte[] { 0x0a, 0 }, "")),
                new KeyPosition(50, 50, new KBBaseAction(new byte[] { 0x0b, 0 }, "")),
                new KeyPosition(51, 51, new KBBaseAction(new byte[] { 0x0d, 0 }, "")),
                new KeyPosition(52, 52, new KBBaseAction(new byte[] { 0x0e, 0 }, "")),
                new KeyPosition(53, 53, new KBBaseAction(new byte[] { 0x0f, 0 }, "")),
                new KeyPosition(54, 54, new KBBaseAction(new byte[] { 0x33, 0 }, "")),
                new KeyPosition(55, 55, new KBBaseAction(new byte[] { 0x34, 0 }, "")),
                new KeyPosition(56, 56, new KBBaseAction(new byte[] { 0x32, 0 }, "")),
                new KeyPosition(57, 57, new KBBaseAction(new byte[] { 0x48, 0 }, "Pause")),
                new KeyPosition(58, 58, new KBBaseAction(new byte[] { 0xe1, 0 }, "")),
                new KeyPosition(59, 59, new KBBaseAction(new byte[] { 0x1d, 0 }, "")),
                new KeyPosition(60, 60, new KBBaseAction(new byte[] { 0x1b, 0 }, "")),
                new KeyPosition(61, 61, new KBBaseAction(new byte[] { 0x06, 0 }, "")),
                new KeyPosition(62, 62, new KBBaseAction(new byte[] { 0x19, 0 }, "")),
                new KeyPosition(63, 63, new KBBaseAction(new byte[] { 0x05, 0 }, "")),
                new KeyPosition(64, 64, new KBBaseAction(new byte[] { 0x11, 0 }, "")),
                new KeyPosition(65, 65, new KBBaseAction(new byte[] { 0x10, 0 }, "")),
                new KeyPosition(66, 66, new KBBaseAction(new byte[] { 0x36, 0 }, "")),
                new KeyPosition(67, 67, new KBBaseAction(new byte[] { 0x37, 0 }, "")),
                new KeyPosition(68, 68, new KBBaseAction(new byte[] { 0x38, 0 }, "")),
                new KeyPosition(69, 69, new KBBaseAction(new byte[] { 0x87, 0 }, "")),
                new KeyPosition(70, 70, new KBBaseAction(new byte[] { 0xe5, 0 }, "")),
                new KeyPosition(71, 71, new KBBaseAction(new byte[] { 0x4b, 0 }, "Page Up")),
                new KeyPosition(72, 72, new KBBaseAction(new byte[] { 0x4e, 0 }, "")),
                new KeyPosition(73, 73, new KBBaseAction(new byte[] { 0xe0, 0 }, "")),
                new KeyPosition(74, 74, new KBBaseAction(new byte[] { 0xe3, 0 }, "")),
                new KeyPosition(75, 75, new KBBaseAction(new byte[] { 0xe2, 0 }, "")),
                new KeyPosition(76, 76, new KBBaseAction(new byte[] { 0x8b, 0 }, "")),
                new KeyPosition(77, 77, new KBBaseAction(new byte[] { 0xfe, 0xa5 }, "Gaming mode")),
                new KeyPosition(78, 78, new KBBaseAction(new byte[] { 0x8a, 0 }, "")),
                new KeyPosition(79, 79, new KBBaseAction(new byte[] { 0xe6, 0 }, "")),
                new KeyPosition(80, 80, new KBBaseAction(new byte[] { 0xfb, 0 }, "")),
                new KeyPosition(81, 81, new KBBaseAction(new byte[] { 0xe4, 0 }, "")),
                new KeyPosition(82, 82, new KBBaseAction(new byte[] { 0x4a, 0 }, "Home")),
                new KeyPosition(83, 83, new KBBaseAction(new byte[] { 0x4e, 0 }, "Page Down")),
                new KeyPosition(84, 84, new KBBaseAction(new byte[] { 0x4d, 0 }, "End")),
                new KeyPosition(85, 85, new KBBaseAction(new byte[] { 0x49, 0 }, "Insert")),
                new KeyPosition(87, 87, new KBBaseAction(new byte[] { 0x90, 0 }, "")),
                new KeyPosition(86, 86, new KBBaseAction(new byte[] { 0x91, 0 }, "")),
                new KeyPosition(88, 88, new KBBaseAction(new byte[] { 0xfe, 0xa5 }, "Gaming mode")),

            };
        /// <summary>
        /// Maps a raw two-byte code to the DeviceOffset of the entry holding that code, or returns
        /// -1 when no entry holds it.
        /// </summary>
        public static int GetKeyMatrixRaw(byte[] bytes)
        {
            // The bytes array must have at least two elements, or the index reads throw; any bytes
            // past the second are ignored.
            foreach (var k in KeyMatrix) {
                // The cast holds for every entry built above, since each one is constructed with a
                // KBBaseAction, but it throws for any other action type added to the set later.
                if (bytes[0] == ((KBBaseAction)k.KeyAction).Scancode[0]
                    && bytes[1] == ((KBBaseAction)k.KeyAction).Scancode[1]) {
                    // When two entries share a code, the first one met in the set's enumeration
                    // wins, so a code such as 0x4e,0 yields only one of its two slots.
                    return k.DeviceOffset;
                }
            }

            // -1 marks "no matching entry", and callers must check for it before using the result
            // as a slot.
            return -1;
        }

        /// <summary>
        /// Maps an action object to the Offset of the entry it matches, or returns -1; unlike the
        /// byte overload, this one also compares names.
        /// </summary>
        public static int GetKeyMatrixRaw(IBareButtonAction bk)
        {
            foreach (var k in KeyMatrix)
            {
                // Both tests must pass: an action that Equals an entry but has a different Name
                // falls through. A null bk throws here before any comparison runs.
                if (bk.Equals(k.KeyAction) && bk.Name == k.KeyAction.Name)
                {
                    // This overload returns Offset, not DeviceOffset as the byte overload does.
                    return (int)k.Offset;
                }
            }

            // Same -1 sentinel as the byte overload.
            return -1;
        }

        /// <summary>
        /// Collects the DeviceOffset of each entry into a new list, so changing the list does not
        /// touch the table.
        /// </summary>
        public static List<int> GetKeyIndexList()
        {
            var a = new List<int>();
            foreach (var k in KeyMatrix)
            {
                // The list follows the HashSet's enumeration order, which that type does not
                // promise to match the order the entries are written in above.
                a.Add(k.DeviceOffset);
            }

            return a;
        }

        /// <summary>
        /// Returns the entry found at position index while walking the set, which pairs with
        /// GetKeyIndexList only when both see the same enumeration order.
        /// </summary>
        public static KeyPosition GetButtonAction(int index)
        {
            KeyPosition res = null;
            int i = 0;
            foreach (var k in KeyMatrix)
            {
                // i counts entries as they are met, so index 0 gives the first entry enumerated
                // and index 3 gives the fourth.
                if (i == index)
                {
                    return k;
                }

                i++;
            }

            // res is never reassigned, so a negative index or one at or past the entry count
            // returns null.
            return res;
        }
    }
}

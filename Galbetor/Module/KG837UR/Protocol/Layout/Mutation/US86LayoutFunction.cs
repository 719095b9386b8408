/*
 * Maps keys on one keyboard layout to the numeric positions the device protocol uses, through a
 * single static table of key entries. Each entry pairs two integer positions with a keyboard
 * action that carries a two-byte scancode and, for some entries, a display name. Both
 * GetKeyMatrixRaw overloads scan that table linearly and return -1 when nothing matches: one looks
 * up by the raw scancode bytes and returns DeviceOffset, the other looks up by action and returns
 * Offset. GetKeyIndexList collects every entry's DeviceOffset. All members are static and share
 * the one table, so no instance or setup call is needed.
 */
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG837UR.Protocol.Layout.Mutation {
    using System.Collections.Generic;


    using Legion.Haller;


    /// <summary>
    /// Holds only static members. The class has no state besides the shared KeyMatrix table, so
    /// callers use it without creating an instance.
    /// </summary>
    public class US86LayoutFunction {
        /// <summary>
        /// Gets the DeviceOffset
        /// </summary>
        /// <returns>The DeviceOffset</returns>
        public static int GetKeyMatrixRaw(byte[] bytes) {
            // Linear scan over the whole set. Because KeyMatrix is a HashSet, the order of visits
            // is not the order the entries are written in.
            foreach (var v in KeyMatrix) {
                // Requires bytes to have at least two elements, or indexing throws. Only the first
                // two bytes are compared, so longer arrays match on their prefix. The cast assumes
                // every KeyAction in the table is a KBBaseAction, as all entries built below are.
                // If two entries share the same two bytes, as the entries built with 0x01, 0x0C
                // do, the result is whichever one the set yields first.
                if (bytes[0] == ((KBBaseAction)v.KeyAction).Scancode[0] && bytes[1] == ((KBBaseAction)v.KeyAction).Scancode[1]) {
                    // Returns DeviceOffset, whereas the overload taking an action returns Offset.
                    // Callers must not assume the two overloads give the same kind of number.
                    return v.DeviceOffset;
                }
            }

            // -1 marks a scancode with no table entry. Callers must check for it before using the
            // result as a position.
            return -1;
        }

        /// <summary>
        /// Gets the Offset
        /// </summary>
        /// <returns>The Offset</returns>
        public static int GetKeyMatrixRaw(IBareButtonAction bk) {
            // bk must not be null, because bk.Equals is called on it directly.
            foreach (var keyMatrix in KeyMatrix) {
                // Both checks must pass. Equality as KeyAction defines it is not enough: the Name
                // must also match by ordinal string comparison. This lets entries with equal
                // actions but different names be told apart.
                if (bk.Equals(keyMatrix.KeyAction) && bk.Name == keyMatrix.KeyAction.Name) {
                    // Returns the entry's Offset rather than its DeviceOffset. In every entry
                    // built below, the two integers passed to KeyPosition are equal.
                    return keyMatrix.Offset;
                }
            }

            // -1 means no entry matched both the action and its name.
            return -1;
        }

        /// <summary>
        /// Find a list of key numbers
        /// </summary>
        /// <returns>A list of key numbers</returns>
        public static List<int> GetKeyIndexList() {
            // A new list is built on each call, so callers may change it without touching
            // KeyMatrix.
            var indexList = new List<int>();
            // Entries are added in set enumeration order, not sorted by position, and nothing
            // removes repeated values. The list length therefore always equals the number of
            // entries in KeyMatrix.
            foreach (var v in KeyMatrix) {
                indexList.Add(v.DeviceOffset);
            }

            // Returns an empty list only if KeyMatrix has been emptied or replaced, because the
            // initializer fills it.
            return indexList;
        }
        /// <summary>
        /// Shared, publicly writable static table that every method here reads. Reassigning it or
        /// adding to it changes every later lookup. Its initializer runs once when the type is
        /// first used, so each Internationalization.FindString call resolves its text only at that
        /// moment, and later language changes do not update these names. Entries that pass a second
        /// argument set a display name; the rest pass only the scancode bytes.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
            {
                new KeyPosition(0, 0, new KBBaseAction(new byte[] { 0x29, 0x00 })),
                new KeyPosition(1, 1,
                    new KBBaseAction(new byte[] { 0x3A, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile1"))),
                new KeyPosition(2, 2,
                    new KBBaseAction(new byte[] { 0x3B, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile2"))),
                new KeyPosition(3, 3,
                    new KBBaseAction(new byte[] { 0x3C, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile3"))),
                new KeyPosition(4, 4,
                    new KBBaseAction(new byte[] { 0x3D, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Cycle"))),
                new KeyPosition(5, 5, new KBBaseAction(new byte[] { 0x3E, 0x00 })),
                new KeyPosition(6, 6, new KBBaseAction(new byte[] { 0x3F, 0x00 })),
                new KeyPosition(7, 7, new KBBaseAction(new byte[] { 0x40, 0x00 })),
                new KeyPosition(8, 8, new KBBaseAction(new byte[] { 0x41, 0x00 })),
                new KeyPosition(9, 9,
                    new KBBaseAction(new byte[] { 0x05, 0x0C }, Internationalization.FindString("Legion.Mouse.LightingNoOff"))),
                new KeyPosition(10, 10,
                    new KBBaseAction(new byte[] { 0x04, 0x06 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"))),
                new KeyPosition(11, 11,
                    new KBBaseAction(new byte[] { 0x02, 0x06 }, Internationalization.FindString("Legion.Keyboard.PlayPause"))),
                new KeyPosition(12, 12,
                    new KBBaseAction(new byte[] { 0x03, 0x06 }, Internationalization.FindString("Legion.Keyboard.NextTrack"))),
                new KeyPosition(13, 13, new KBBaseAction(new byte[] { 0x35, 0x00 })),
                new KeyPosition(14, 14, new KBBaseAction(new byte[] { 0x1E, 0x00 })),
                new KeyPosition(15, 15, new KBBaseAction(new byte[] { 0x1F, 0x00 })),
                new KeyPosition(16, 16, new KBBaseAction(new byte[] { 0x20, 0x00 })),
                new KeyPosition(17, 17, new KBBaseAction(new byte[] { 0x21, 0x00 })),
                new KeyPosition(18, 18, new KBBaseAction(new byte[] { 0x22, 0x00 })),
                new KeyPosition(19, 19, new KBBaseAction(new byte[] { 0x23, 0x00 })),
                new KeyPosition(20, 20, new KBBaseAction(new byte[] { 0x24, 0x00 })),
                new KeyPosition(21, 21, new KBBaseAction(new byte[] { 0x25, 0x00 })),
                new KeyPosition(22, 22, new KBBaseAction(new byte[] { 0x26, 0x00 })),
                new KeyPosition(23, 23, new KBBaseAction(new byte[] { 0x27, 0x00 })),
                new KeyPosition(24, 24, new KBBaseAction(new byte[] { 0x2D, 0x00 })),
                new KeyPosition(25, 25, new KBBaseAction(new byte[] { 0x2E, 0x00 })),
                new KeyPosition(26, 26, new KBBaseAction(new byte[] { 0x2A, 0x00 })),
                new KeyPosition(27, 27, new KBBaseAction(new byte[] { 0x49, 0x00 }, "Insert")),
                new KeyPosition(28, 28, new KBBaseAction(new byte[] { 0x2B, 0x00 })),
                new KeyPosition(29, 29, new KBBaseAction(new byte[] { 0x14, 0x00 })),
                new KeyPosition(30, 30, new KBBaseAction(new byte[] { 0x1A, 0x00 })),
                new KeyPosition(31, 31, new KBBaseAction(new byte[] { 0x08, 0x00 })),
                new KeyPosition(32, 32, new KBBaseAction(new byte[] { 0x15, 0x00 })),
                new KeyPosition(33, 33, new KBBaseAction(new byte[] { 0x17, 0x00 })),
                new KeyPosition(34, 34, new KBBaseAction(new byte[] { 0x1C, 0x00 })),
                new KeyPosition(35, 35, new KBBaseAction(new byte[] { 0x18, 0x00 })),
                new KeyPosition(36, 36, new KBBaseAction(new byte[] { 0x0C, 0x00 })),
                new KeyPosition(37, 37, new KBBaseAction(new byte[] { 0x12, 0x00 })),
                new KeyPosition(38, 38, new KBBaseAction(new byte[] { 0x13, 0x00 })),
                new KeyPosition(39, 39, new KBBaseAction(new byte[] { 0x2F, 0x00 })),
                new KeyPosition(40, 40, new KBBaseAction(new byte[] { 0x30, 0x00 })),
                new KeyPosition(41, 41, new KBBaseAction(new byte[] { 0x31, 0x00 })),
                new KeyPosition(42, 42, new KBBaseAction(new byte[] { 0x47, 0x00 }, "Scroll Lock")),
                new KeyPosition(43, 43, new KBBaseAction(new byte[] { 0x39, 0x00 })),
                new KeyPosition(44, 44, new KBBaseAction(new byte[] { 0x04, 0x00 })),
                new KeyPosition(45, 45, new KBBaseAction(new byte[] { 0x16, 0x00 })),
                new KeyPosition(46, 46, new KBBaseAction(new byte[] { 0x07, 0x00 })),
                new KeyPosition(47, 47, new KBBaseAction(new byte[] { 0x09, 0x00 })),
                new KeyPosition(48, 48, new KBBaseAction(new byte[] { 0x0A, 0x00 })),
                new KeyPosition(49, 49, new KBBaseAction(new byte[] { 0x0B, 0x00 })),
                new KeyPosition(50, 50, new KBBaseAction(new byte[] { 0x0D, 0x00 })),
                new KeyPosition(51, 51, new KBBaseAction(new byte[] { 0x0E, 0x00 })),
                new KeyPosition(52, 52, new KBBaseAction(new byte[] { 0x0F, 0x00 })),
                new KeyPosition(53, 53, new KBBaseAction(new byte[] { 0x33, 0x00 })),
                new KeyPosition(54, 54, new KBBaseAction(new byte[] { 0x34, 0x00 })),
                new KeyPosition(55, 55, new KBBaseAction(new byte[] { 0x28, 0x00 })),
                new KeyPosition(56, 56, new KBBaseAction(new byte[] { 0x48, 0x00 }, "Pause")),
                new KeyPosition(57, 57, new KBBaseAction(new byte[] { 0xE1, 0x08 })),
                new KeyPosition(58, 58, new KBBaseAction(new byte[] { 0x1D, 0x00 })),
                new KeyPosition(59, 59, new KBBaseAction(new byte[] { 0x1B, 0x00 })),
                new KeyPosition(60, 60, new KBBaseAction(new byte[] { 0x06, 0x00 })),
                new KeyPosition(61, 61, new KBBaseAction(new byte[] { 0x19, 0x00 })),
                new KeyPosition(62, 62, new KBBaseAction(new byte[] { 0x05, 0x00 })),
                new KeyPosition(63, 63, new KBBaseAction(new byte[] { 0x11, 0x00 })),
                new KeyPosition(64, 64, new KBBaseAction(new byte[] { 0x10, 0x00 })),
                new KeyPosition(65, 65, new KBBaseAction(new byte[] { 0x36, 0x00 })),
                new KeyPosition(66, 66, new KBBaseAction(new byte[] { 0x37, 0x00 })),
                new KeyPosition(67, 67, new KBBaseAction(new byte[] { 0x38, 0x00 })),
                new KeyPosition(68, 68, new KBBaseAction(new byte[] { 0xE5, 0x08 })),
                new KeyPosition(69, 69, new KBBaseAction(new byte[] { 0x4B, 0x00 }, "Page Up")),
                new KeyPosition(70, 70, new KBBaseAction(new byte[] { 0x4E, 0x00 })),
                new KeyPosition(71, 71, new KBBaseAction(new byte[] { 0xE0, 0x08 })),
                new KeyPosition(72, 72, new KBBaseAction(new byte[] { 0xE3, 0x08 })),
                new KeyPosition(73, 73, new KBBaseAction(new byte[] { 0xE2, 0x08 })),
                new KeyPosition(74, 74, new KBBaseAction(new byte[] { 0xBB, 0xBB })),
                new KeyPosition(75, 75, new KBBaseAction(new byte[] { 0x01, 0x0C }, "Gaming mode")),
                new KeyPosition(76, 76, new KBBaseAction(new byte[] { 0x01, 0x0C }, "Gaming mode")),
                new KeyPosition(77, 77, new KBBaseAction(new byte[] { 0xE6, 0x08 })),
                new KeyPosition(78, 78, new KBBaseAction(new byte[] { 0xFC, 0x0C })),
                new KeyPosition(79, 79, new KBBaseAction(new byte[] { 0x65, 0x00 })),
                new KeyPosition(80, 80, new KBBaseAction(new byte[] { 0xE4, 0x08 })),
                new KeyPosition(81, 81, new KBBaseAction(new byte[] { 0x4A, 0x00 }, "Home")),
                new KeyPosition(82, 82, new KBBaseAction(new byte[] { 0x4E, 0x00 }, "Page Down")),
                new KeyPosition(83, 83, new KBBaseAction(new byte[] { 0x4D, 0x00 }, "End")),
                new KeyPosition(84, 84, new KBBaseAction(new byte[] { 0x07, 0x06 })),
                new KeyPosition(85, 85, new KBBaseAction(new byte[] { 0x06, 0x06 })),
                new KeyPosition(86, 86, new KBBaseAction(new byte[] { 0x08, 0x06 })),
            };
    }
}

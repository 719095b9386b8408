/*
 * Holds a fixed table that pairs each key of one layout with two integers and an action carrying a
 * scancode byte sequence, and offers two read-only lookups over it. GetKeyMatrixRaw scans the
 * table to turn an action's scancode into the matching entry's DeviceOffset, while GetKeyIndexList
 * gathers the DeviceOffset of every entry. Both only read the shared static KeyMatrix, so they
 * need no call order.
 */
using System.Collections.Generic;
using System.Linq;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG838.Protocol.Layout.Mutation
{
    /// <summary>
    /// Only static members are declared, so the class is used through its name rather than through
    /// an instance.
    /// </summary>
    public class US86LayoutTrigger
    {
        #region KEY_MATRIX
        /// <summary>
        /// Each entry passes two integers and an action: the first counts up by one from 0, while
        /// the second rises with gaps. Most actions carry a single scancode byte, one carries two
        /// bytes with the label "Fn", and the entries at 77 and 78 carry the same byte. As a
        /// HashSet, the set does not promise to iterate in the listed order.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>() {
            new KeyPosition(00, 04, new KBAction(new byte[] { 41 }, true)), new KeyPosition(01, 06, new KBAction(new byte[] { 58 }, true)), new KeyPosition(02, 07, new KBAction(new byte[] { 59 }, true)), new KeyPosition(03, 08, new KBAction(new byte[] { 60 }, true)), new KeyPosition(04, 09, new KBAction(new byte[] { 61 }, true)), new KeyPosition(05, 10, new KBAction(new byte[] { 62 }, true)), new KeyPosition(06, 11, new KBAction(new byte[] { 63 }, true)), new KeyPosition(07, 12, new KBAction(new byte[] { 64 }, true)), new KeyPosition(08, 13, new KBAction(new byte[] { 65 }, true)), new KeyPosition(09, 14, new KBAction(new byte[] { 66 }, true)), new KeyPosition(10, 15, new KBAction(new byte[] { 67 }, true)), new KeyPosition(11, 16, new KBAction(new byte[] { 68 }, true)), new KeyPosition(12, 17, new KBAction(new byte[] { 69 }, true)), new KeyPosition(13, 25, new KBAction(new byte[] { 53 }, true)), new KeyPosition(14, 26, new KBAction(new byte[] { 30 }, true)), new KeyPosition(15, 27, new KBAction(new byte[] { 31 }, true)), new KeyPosition(16, 28, new KBAction(new byte[] { 32 }, true)), new KeyPosition(17, 29, new KBAction(new byte[] { 33 }, true)), new KeyPosition(18, 30, new KBAction(new byte[] { 34 }, true)), new KeyPosition(19, 31, new KBAction(new byte[] { 35 }, true)), new KeyPosition(20, 32, new KBAction(new byte[] { 36 }, true)), new KeyPosition(21, 33, new KBAction(new byte[] { 37 }, true)), new KeyPosition(22, 34, new KBAction(new byte[] { 38 }, true)), new KeyPosition(23, 35, new KBAction(new byte[] { 39 }, true)), new KeyPosition(24, 36, new KBAction(new byte[] { 45 }, true)), new KeyPosition(25, 37, new KBAction(new byte[] { 46 }, true)), new KeyPosition(26, 38, new KBAction(new byte[] { 137 }, true)), new KeyPosition(27, 39, new KBAction(new byte[] { 42 }, true)), new KeyPosition(28, 40, new KBAction(new byte[] { 70 }, true)),
            new KeyPosition(29, 68, new KBAction(new byte[] { 43 }, true)), new KeyPosition(30, 69, new KBAction(new byte[] { 20 }, true)), new KeyPosition(31, 70, new KBAction(new byte[] { 26 }, true)), new KeyPosition(32, 71, new KBAction(new byte[] { 8 }, true)), new KeyPosition(33, 72, new KBAction(new byte[] { 21 }, true)), new KeyPosition(34, 73, new KBAction(new byte[] { 23 }, true)), new KeyPosition(35, 74, new KBAction(new byte[] { 28 }, true)), new KeyPosition(36, 75, new KBAction(new byte[] { 24 }, true)), new KeyPosition(37, 76, new KBAction(new byte[] { 12 }, true)), new KeyPosition(38, 77, new KBAction(new byte[] { 18 }, true)), new KeyPosition(39, 78, new KBAction(new byte[] { 19 }, true)), new KeyPosition(40, 79, new KBAction(new byte[] { 47 }, true)), new KeyPosition(41, 80, new KBAction(new byte[] { 48 }, true)), new KeyPosition(42, 83, new KBAction(new byte[] { 76 }, true)), new KeyPosition(43, 89, new KBAction(new byte[] { 57 }, true)), new KeyPosition(44, 90, new KBAction(new byte[] { 4 }, true)), new KeyPosition(45, 91, new KBAction(new byte[] { 22 }, true)), new KeyPosition(46, 92, new KBAction(new byte[] { 7 }, true)), new KeyPosition(47, 93, new KBAction(new byte[] { 9 }, true)), new KeyPosition(48, 94, new KBAction(new byte[] { 10 }, true)), new KeyPosition(49, 95, new KBAction(new byte[] { 11 }, true)), new KeyPosition(50, 96, new KBAction(new byte[] { 13 }, true)), new KeyPosition(51, 97, new KBAction(new byte[] { 14 }, true)), new KeyPosition(52, 98, new KBAction(new byte[] { 15 }, true)), new KeyPosition(53, 99, new KBAction(new byte[] { 51 }, true)), new KeyPosition(54, 100, new KBAction(new byte[] { 52 }, true)), new KeyPosition(55, 101, new KBAction(new byte[] { 50 }, true)), new KeyPosition(56, 102, new KBAction(new byte[] { 40 }, true)), new KeyPosition(57, 104, new KBAction(new byte[] { 75 }, true)),
            new KeyPosition(58, 132, new KBAction(new byte[] { 225 }, true)), new KeyPosition(59, 134, new KBAction(new byte[] { 29 }, true)), new KeyPosition(60, 135, new KBAction(new byte[] { 27 }, true)), new KeyPosition(61, 136, new KBAction(new byte[] { 6 }, true)), new KeyPosition(62, 137, new KBAction(new byte[] { 25 }, true)), new KeyPosition(63, 138, new KBAction(new byte[] { 5 }, true)), new KeyPosition(64, 139, new KBAction(new byte[] { 17 }, true)), new KeyPosition(65, 140, new KBAction(new byte[] { 16 }, true)), new KeyPosition(66, 141, new KBAction(new byte[] { 54 }, true)), new KeyPosition(67, 142, new KBAction(new byte[] { 55 }, true)), new KeyPosition(68, 143, new KBAction(new byte[] { 56 }, true)), new KeyPosition(69, 144, new KBAction(new byte[] { 135 }, true)), new KeyPosition(70, 145, new KBAction(new byte[] { 229 }, true)), new KeyPosition(71, 146, new KBAction(new byte[] { 82 }, true)), new KeyPosition(72, 147, new KBAction(new byte[] { 78 }, true)),
            new KeyPosition(73, 153, new KBAction(new byte[] { 224 }, true)), new KeyPosition(74, 154, new KBAction(new byte[] { 227 }, true)), new KeyPosition(75, 155, new KBAction(new byte[] { 226 }, true)), new KeyPosition(76, 156, new KBAction(new byte[] { 139 }, true)), new KeyPosition(77, 159, new KBAction(new byte[] { 44 }, true)), new KeyPosition(78, 160, new KBAction(new byte[] { 44 }, true)), new KeyPosition(79, 162, new KBAction(new byte[] { 138 }, true)), new KeyPosition(80, 163, new KBAction(new byte[] { 230 }, true)), new KeyPosition(81, 164, new KBBaseAction(new byte[] { 252, 12 }, "Fn")), new KeyPosition(82, 165, new KBAction(new byte[] { 228 }, true)), new KeyPosition(83, 166, new KBAction(new byte[] { 80 }, true)), new KeyPosition(84, 167, new KBAction(new byte[] { 81 }, true)), new KeyPosition(85, 168, new KBAction(new byte[] { 79 }, true))
        };
        #endregion
        /// <summary>
        /// Returns the DeviceOffset of the first entry, in set iteration order, whose action
        /// scancode equals the scancode of bk byte for byte.
        /// </summary>
        public static int GetKeyMatrixRaw(KBBaseAction bk) {
            // The scan is linear, so each call costs time in proportion to the table size.
            foreach (var km in KeyMatrix) {
                // SequenceEqual needs equal length and equal bytes in order, so a one-byte
                // scancode never matches the two-byte "Fn" entry. A null bk throws, and so does
                // any entry whose action cannot be cast to KBBaseAction.
                if (bk.Scancode.SequenceEqual(((KBBaseAction)km.KeyAction).Scancode)) {
                    // For a scancode of { 44 }, two entries match, and only the one met first is
                    // returned.
                    return km.DeviceOffset;
                }
            }
            // The value 0 signals that no entry matched, so a caller cannot tell it from a match
            // on an entry whose DeviceOffset is 0.
            return 0;
        }

        /// <summary>
        /// Builds a fresh list on every call, so a caller may change it without affecting
        /// KeyMatrix.
        /// </summary>
        public static List<int> GetKeyIndexList() {
            List<int> list = new List<int>();
            // 获取所有key
            foreach (var km in KeyMatrix) {
                // Adds one value per entry in set iteration order, and repeated offsets are kept
                // rather than merged.
                list.Add(km.DeviceOffset);
            }
            return list;
        }
    }
}

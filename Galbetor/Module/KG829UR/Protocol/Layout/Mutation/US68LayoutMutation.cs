/*
 * Two static tables describe the same 68 keys, and each entry pairs a key index and an action with
 * an offset. One table holds positions in the key-assignment matrix and the other holds lighting
 * positions. Because both tables use the same index and action for a given key, an entry can be
 * joined across them by either value, but never by offset. GetKeyMatrixRaw is the only lookup
 * here, and it searches the assignment table alone. Both KeyMatrix sets are static fields that are
 * filled once, when their class is first used, and then shared by every caller, so any entry that
 * code adds to or removes from them changes every later lookup. The assignment class has no access
 * modifier, which makes it internal to its assembly, while the lighting class is public.
 */
using System.Collections.Generic;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG829UR.Protocol.Layout.Mutation
    {
        /// <summary>
        /// Key-assignment table for the 68 keys. The first number of each entry is the key's index.
        /// US68LayoutLighting uses the same index and action for the same key, so an added or moved
        /// key must be changed in both tables. The second number is the key's place in the
        /// assignment matrix.
        /// </summary>
        class US68LayoutKeyboard{
        /// <summary>
        /// Along a row of keys the offsets step by 8, e.g. 9, 17, 25, 33. Offsets 0, 2, 3, 4 and 5
        /// are the first keys of successive rows. No action repeats in this table. A repeated
        /// action would make GetKeyMatrixRaw's answer depend on HashSet enumeration order. Fn is
        /// the only two-byte KBBaseAction entry.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
        {
            new KeyPosition(0, 0, new KBAction(new byte[] {0x29} )),
            new KeyPosition(1, 9, new KBAction(new byte[] {0x1E} )),
            new KeyPosition(2, 17, new KBAction(new byte[] {0x1F} )),
            new KeyPosition(3, 25, new KBAction(new byte[] {0x20} )),
            new KeyPosition(4, 33, new KBAction(new byte[] {0x21} )),
            new KeyPosition(5, 41, new KBAction(new byte[] {0x22} )),
            new KeyPosition(6, 49, new KBAction(new byte[] {0x23} )),
            new KeyPosition(7, 57, new KBAction(new byte[] {0x24} )),
            new KeyPosition(8, 65, new KBAction(new byte[] {0x25} )),
            new KeyPosition(9, 73, new KBAction(new byte[] {0x26} )),
            new KeyPosition(10, 81, new KBAction(new byte[] {0x27} )),
            new KeyPosition(11, 89, new KBAction(new byte[] {0x2D} )),
            new KeyPosition(12, 97, new KBAction(new byte[] {0x2E} )),
            new KeyPosition(13, 105, new KBAction(new byte[] {0x2A} )),
            new KeyPosition(14, 104, new KBAction(new byte[] {0x46} )),
            new KeyPosition(15, 2, new KBAction(new byte[] {0x2B} )),
            new KeyPosition(16, 10, new KBAction(new byte[] {0x14} )),
            new KeyPosition(17, 18, new KBAction(new byte[] {0x1A} )),
            new KeyPosition(18, 26, new KBAction(new byte[] {0x08} )),
            new KeyPosition(19, 34, new KBAction(new byte[] {0x15} )),
            new KeyPosition(20, 42, new KBAction(new byte[] {0x17} )),
            new KeyPosition(21, 50, new KBAction(new byte[] {0x1C} )),
            new KeyPosition(22, 58, new KBAction(new byte[] {0x18} )),
            new KeyPosition(23, 66, new KBAction(new byte[] {0x0C} )),
            new KeyPosition(24, 74, new KBAction(new byte[] {0x12} )),
            new KeyPosition(25, 82, new KBAction(new byte[] {0x13} )),
            new KeyPosition(26, 90, new KBAction(new byte[] {0x2F} )),
            new KeyPosition(27, 98, new KBAction(new byte[] {0x30} )),
            new KeyPosition(28, 106, new KBAction(new byte[] {0x31} )),
            new KeyPosition(29, 114, new KBAction(new byte[] {0x4C} )),
            new KeyPosition(30, 3, new KBAction(new byte[] {0x39} )),
            new KeyPosition(31, 11, new KBAction(new byte[] {0x04} )),
            new KeyPosition(32, 19, new KBAction(new byte[] {0x16} )),
            new KeyPosition(33, 27, new KBAction(new byte[] {0x07} )),
            new KeyPosition(34, 35, new KBAction(new byte[] {0x09} )),
            new KeyPosition(35, 43, new KBAction(new byte[] {0x0A} )),
            new KeyPosition(36, 51, new KBAction(new byte[] {0x0B} )),
            new KeyPosition(37, 59, new KBAction(new byte[] {0x0D} )),
            new KeyPosition(38, 67, new KBAction(new byte[] {0x0E} )),
            new KeyPosition(39, 75, new KBAction(new byte[] {0x0F} )),
            new KeyPosition(40, 83, new KBAction(new byte[] {0x33} )),
            new KeyPosition(41, 91, new KBAction(new byte[] {0x34} )),
            new KeyPosition(42, 99, new KBAction(new byte[] {0x28} )),
            new KeyPosition(43, 115, new KBAction(new byte[] {0x4B} )),
            new KeyPosition(44, 4, new KBAction(new byte[] {0xE1} )),
            new KeyPosition(45, 12, new KBAction(new byte[] {0x1D} )),
            new KeyPosition(46, 20, new KBAction(new byte[] {0x1B} )),
            new KeyPosition(47, 28, new KBAction(new byte[] {0x06} )),
            new KeyPosition(48, 36, new KBAction(new byte[] {0x19} )),
            new KeyPosition(49, 44, new KBAction(new byte[] {0x05} )),
            new KeyPosition(50, 52, new KBAction(new byte[] {0x11} )),
            new KeyPosition(51, 60, new KBAction(new byte[] {0x10} )),
            new KeyPosition(52, 68, new KBAction(new byte[] {0x36} )),
            new KeyPosition(53, 76, new KBAction(new byte[] {0x37} )),
            new KeyPosition(54, 84, new KBAction(new byte[] {0x38} )),
            new KeyPosition(55, 92, new KBAction(new byte[] {0xE5} )),
            new KeyPosition(56, 116, new KBAction(new byte[] {0x52} )),
            new KeyPosition(57, 123, new KBAction(new byte[] {0x4E} )),
            new KeyPosition(58, 5, new KBAction(new byte[] {0xE0} )),
            new KeyPosition(59, 13, new KBAction(new byte[] {0xE3} )),
            new KeyPosition(60, 21, new KBAction(new byte[] {0xE2} )),
            new KeyPosition(61, 45, new KBAction(new byte[] {0x2C} )),
            new KeyPosition(62, 69, new KBAction(new byte[] {0xE6} )),
            new KeyPosition(63, 61, new KBBaseAction(new byte[] {0x00, 0x0C}, "Fn" )),
            new KeyPosition(64, 93, new KBAction(new byte[] {0xE4} )),
            new KeyPosition(65, 117, new KBAction(new byte[] {0x50} )),
            new KeyPosition(66, 125, new KBAction(new byte[] {0x51} )),
            new KeyPosition(67, 124, new KBAction(new byte[] {0x4F} )),
        };
        /// <summary>
        /// Returns the Offset of the entry whose action equals bk, or -1 when nothing matches.
        /// Callers must test for -1 before using the result as a matrix position. Matching calls
        /// bk.Equals, so a null bk throws NullReferenceException.
        /// </summary>
        public static int GetKeyMatrixRaw(Galbetor.UI.KeyAction.Interface.IBareButtonAction bk) {
            // Linear scan of all 68 entries, because the set is not keyed by action.
            foreach (Galbetor.UI.KeyLayout.KeyPosition kp in KeyMatrix) {
                // The comparison runs bk's own Equals against each stored action, so the runtime
                // type of bk decides what counts as a match. If that type keeps the default
                // Object.Equals, only the very instance held in this set matches, and a new
                // KBAction built with the same bytes returns -1. The Fn entry is a KBBaseAction,
                // not a KBAction, so matching it also depends on how bk's Equals treats that type.
                // Any other exception that Equals throws propagates out of this method unchanged.
                if (bk.Equals(kp.KeyAction)) {
                    // The method returns the Offset, which is the second constructor argument, not
                    // the key index. For example, an action equal to the entry built as
                    // KeyPosition(15, 2, …) yields 2, not 15. The same key sits at 32 in
                    // US68LayoutLighting, so this result must not address the lighting table. The
                    // scan stops at the first match in HashSet enumeration order, which need not
                    // follow the order of the initializer.
                    return kp.Offset;
                }
            }
            // The method reaches this line only after all entries have been compared without a
            // match, which also covers an emptied set. Every real offset in the table lies between
            // 0 and 125, so -1 cannot clash with one. The value 0 is a genuine result, belonging
            // to the entry with index 0, so a caller that treats 0 as "not found" will drop that
            // key. No two entries share an offset, so reading the table back from an offset is
            // unambiguous.
            return -1;
            }
        }

        /// <summary>
        /// Lighting table for the same 68 keys, with the same indexes and actions as
        /// US68LayoutKeyboard; only the offsets differ. Rows fill blocks of 16, e.g. 16–29, 32–46,
        /// 48–62, 64–75, 80–95. Three keys sit outside their row's block: index 14 at 13, index 57
        /// at 63 and index 67 at 79.
        /// </summary>
        public class US68LayoutLighting
        {
            /// <summary>
            /// This class has no lookup method, so code that wants a lighting offset must scan this
            /// set itself, either by action or by the index shared with US68LayoutKeyboard. Offsets
            /// are unique here as well, but the blocks leave gaps: 30, 31, 47, 61, 76, 77, 83, 84,
            /// 86, 87, 89, 90 and 93 belong to no key. Offsets from the two tables cannot be
            /// swapped. For example, Fn (index 63) is at 61 in the assignment table and at 92 here,
            /// and 92 in the assignment table belongs to index 55. Within a row, the offset rises
            /// by 1 per key, e.g. indexes 15, 16 and 17 sit at 32, 33 and 34.
            /// </summary>
            public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
            {
                new KeyPosition(0, 16, new KBAction(new byte[] {0x29})),
                new KeyPosition(1, 17, new KBAction(new byte[] {0x1E})),
                new KeyPosition(2, 18, new KBAction(new byte[] {0x1F})),
                new KeyPosition(3, 19, new KBAction(new byte[] {0x20})),
                new KeyPosition(4, 20, new KBAction(new byte[] {0x21})),
                new KeyPosition(5, 21, new KBAction(new byte[] {0x22})),
                new KeyPosition(6, 22, new KBAction(new byte[] {0x23})),
                new KeyPosition(7, 23, new KBAction(new byte[] {0x24})),
                new KeyPosition(8, 24, new KBAction(new byte[] {0x25})),
                new KeyPosition(9, 25, new KBAction(new byte[] {0x26})),
                new KeyPosition(10, 26, new KBAction(new byte[] {0x27})),
                new KeyPosition(11, 27, new KBAction(new byte[] {0x2D})),
                new KeyPosition(12, 28, new KBAction(new byte[] {0x2E})),
                new KeyPosition(13, 29, new KBAction(new byte[] {0x2A})),
                new KeyPosition(14, 13, new KBAction(new byte[] {0x46})),
                new KeyPosition(15, 32, new KBAction(new byte[] {0x2B})),
                new KeyPosition(16, 33, new KBAction(new byte[] {0x14})),
                new KeyPosition(17, 34, new KBAction(new byte[] {0x1A})),
                new KeyPosition(18, 35, new KBAction(new byte[] {0x08})),
                new KeyPosition(19, 36, new KBAction(new byte[] {0x15})),
                new KeyPosition(20, 37, new KBAction(new byte[] {0x17})),
                new KeyPosition(21, 38, new KBAction(new byte[] {0x1C})),
                new KeyPosition(22, 39, new KBAction(new byte[] {0x18})),
                new KeyPosition(23, 40, new KBAction(new byte[] {0x0C})),
                new KeyPosition(24, 41, new KBAction(new byte[] {0x12})),
                new KeyPosition(25, 42, new KBAction(new byte[] {0x13})),
                new KeyPosition(26, 43, new KBAction(new byte[] {0x2F})),
                new KeyPosition(27, 44, new KBAction(new byte[] {0x30})),
                new KeyPosition(28, 45, new KBAction(new byte[] {0x31})),
                new KeyPosition(29, 46, new KBAction(new byte[] {0x4C})),
                new KeyPosition(30, 48, new KBAction(new byte[] {0x39})),
                new KeyPosition(31, 49, new KBAction(new byte[] {0x04})),
                new KeyPosition(32, 50, new KBAction(new byte[] {0x16})),
                new KeyPosition(33, 51, new KBAction(new byte[] {0x07})),
                new KeyPosition(34, 52, new KBAction(new byte[] {0x09})),
                new KeyPosition(35, 53, new KBAction(new byte[] {0x0A})),
                new KeyPosition(36, 54, new KBAction(new byte[] {0x0B})),
                new KeyPosition(37, 55, new KBAction(new byte[] {0x0D})),
                new KeyPosition(38, 56, new KBAction(new byte[] {0x0E})),
                new KeyPosition(39, 57, new KBAction(new byte[] {0x0F})),
                new KeyPosition(40, 58, new KBAction(new byte[] {0x33})),
                new KeyPosition(41, 59, new KBAction(new byte[] {0x34})),
                new KeyPosition(42, 60, new KBAction(new byte[] {0x28})),
                new KeyPosition(43, 62, new KBAction(new byte[] {0x4B})),
                new KeyPosition(44, 64, new KBAction(new byte[] {0xE1})),
                new KeyPosition(45, 65, new KBAction(new byte[] {0x1D})),
                new KeyPosition(46, 66, new KBAction(new byte[] {0x1B})),
                new KeyPosition(47, 67, new KBAction(new byte[] {0x06})),
                new KeyPosition(48, 68, new KBAction(new byte[] {0x19})),
                new KeyPosition(49, 69, new KBAction(new byte[] {0x05})),
                new KeyPosition(50, 70, new KBAction(new byte[] {0x11})),
                new KeyPosition(51, 71, new KBAction(new byte[] {0x10})),
                new KeyPosition(52, 72, new KBAction(new byte[] {0x36})),
                new KeyPosition(53, 73, new KBAction(new byte[] {0x37})),
                new KeyPosition(54, 74, new KBAction(new byte[] {0x38})),
                new KeyPosition(55, 75, new KBAction(new byte[] {0xE5})),
                new KeyPosition(56, 78, new KBAction(new byte[] {0x52})),
                new KeyPosition(57, 63, new KBAction(new byte[] {0x4E})),
                new KeyPosition(58, 80, new KBAction(new byte[] {0xE0})),
                new KeyPosition(59, 81, new KBAction(new byte[] {0xE3})),
                new KeyPosition(60, 82, new KBAction(new byte[] {0xE2})),
                new KeyPosition(61, 85, new KBAction(new byte[] {0x2C})),
                new KeyPosition(62, 88, new KBAction(new byte[] {0xE6})),
                new KeyPosition(63, 92, new KBBaseAction(new byte[] {0x00, 0x0C}, "Fn")),
                new KeyPosition(64, 91, new KBAction(new byte[] {0xE4})),
                new KeyPosition(65, 94, new KBAction(new byte[] {0x50})),
                new KeyPosition(66, 95, new KBAction(new byte[] {0x51})),
                new KeyPosition(67, 79, new KBAction(new byte[] {0x4F})),
            };
        }
}

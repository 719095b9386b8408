/*
 * Holds a fixed table of key positions for one keyboard layout and finds a position from a key
 * action. KeyMatrix pairs each slot with the action that slot sends. GetKeyMatrixRaw scans that
 * table in a straight line and returns the matching entry's Offset, or -1 when nothing matches.
 * The table is built once, when the class's static fields are first initialized, and it is shared
 * by every caller. Any change made to the set through the public field is therefore seen by all
 * later lookups.
 */
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;

namespace Galbetor.Module.KG836URJP.Protocol.Layout.Mutation
{
    internal class US71LayoutKeyboard
    {
        /// <summary>
        /// Every entry passes the same number for both integer arguments, from 0 through 70 with
        /// none skipped. All entries except slot 66 use a single-byte KBAction flagged true; slot
        /// 66 alone is a KBBaseAction with a two-byte code labelled "Fn". When adding a slot, make
        /// sure its action does not compare equal to an existing one. GetKeyMatrixRaw returns on
        /// the first equal action it meets, and a HashSet does not promise any order of
        /// enumeration.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            new KeyPosition(0, 0, new KBAction(new byte[] {0x29}, true)),
            new KeyPosition(1, 1, new KBAction(new byte[] {0x1E}, true)),
            new KeyPosition(2, 2, new KBAction(new byte[] {0x1F}, true)),
            new KeyPosition(3, 3, new KBAction(new byte[] {0x20}, true)),
            new KeyPosition(4, 4, new KBAction(new byte[] {0x21}, true)),
            new KeyPosition(5, 5, new KBAction(new byte[] {0x22}, true)),
            new KeyPosition(6, 6, new KBAction(new byte[] {0x23}, true)),
            new KeyPosition(7, 7, new KBAction(new byte[] {0x24}, true)),
            new KeyPosition(8, 8, new KBAction(new byte[] {0x25}, true)),
            new KeyPosition(9, 9, new KBAction(new byte[] {0x26}, true)),
            new KeyPosition(10, 10, new KBAction(new byte[] {0x27}, true)),
            new KeyPosition(11, 11, new KBAction(new byte[] {0x2D}, true)),
            new KeyPosition(12, 12, new KBAction(new byte[] {0x2E}, true)),
            new KeyPosition(13, 13, new KBAction(new byte[] {0x89}, true)),
            new KeyPosition(14, 14, new KBAction(new byte[] {0x2A}, true)),
            new KeyPosition(15, 15, new KBAction(new byte[] {0x46}, true)),
            new KeyPosition(16, 16, new KBAction(new byte[] {0x2B}, true)),
            new KeyPosition(17, 17, new KBAction(new byte[] {0x14}, true)),
            new KeyPosition(18, 18, new KBAction(new byte[] {0x1A}, true)),
            new KeyPosition(19, 19, new KBAction(new byte[] {0x08}, true)),
            new KeyPosition(20, 20, new KBAction(new byte[] {0x15}, true)),
            new KeyPosition(21, 21, new KBAction(new byte[] {0x17}, true)),
            new KeyPosition(22, 22, new KBAction(new byte[] {0x1C}, true)),
            new KeyPosition(23, 23, new KBAction(new byte[] {0x18}, true)),
            new KeyPosition(24, 24, new KBAction(new byte[] {0x0C}, true)),
            new KeyPosition(25, 25, new KBAction(new byte[] {0x12}, true)),
            new KeyPosition(26, 26, new KBAction(new byte[] {0x13}, true)),
            new KeyPosition(27, 27, new KBAction(new byte[] {0x2F}, true)),
            new KeyPosition(28, 28, new KBAction(new byte[] {0x30}, true)),
            new KeyPosition(29, 29, new KBAction(new byte[] {0x4C}, true)),
            new KeyPosition(30, 30, new KBAction(new byte[] {0x39}, true)),
            new KeyPosition(31, 31, new KBAction(new byte[] {0x04}, true)),
            new KeyPosition(32, 32, new KBAction(new byte[] {0x16}, true)),
            new KeyPosition(33, 33, new KBAction(new byte[] {0x07}, true)),
            new KeyPosition(34, 34, new KBAction(new byte[] {0x09}, true)),
            new KeyPosition(35, 35, new KBAction(new byte[] {0x0A}, true)),
            new KeyPosition(36, 36, new KBAction(new byte[] {0x0B}, true)),
            new KeyPosition(37, 37, new KBAction(new byte[] {0x0D}, true)),
            new KeyPosition(38, 38, new KBAction(new byte[] {0x0E}, true)),
            new KeyPosition(39, 39, new KBAction(new byte[] {0x0F}, true)),
            new KeyPosition(40, 40, new KBAction(new byte[] {0x33}, true)),
            new KeyPosition(41, 41, new KBAction(new byte[] {0x34}, true)),
            new KeyPosition(42, 42, new KBAction(new byte[] {0x32}, true)),
            new KeyPosition(43, 43, new KBAction(new byte[] {0x28}, true)),
            new KeyPosition(44, 44, new KBAction(new byte[] {0x4B}, true)),
            new KeyPosition(45, 45, new KBAction(new byte[] {0xE1}, true)),
            new KeyPosition(46, 46, new KBAction(new byte[] {0x1D}, true)),
            new KeyPosition(47, 47, new KBAction(new byte[] {0x1B}, true)),
            new KeyPosition(48, 48, new KBAction(new byte[] {0x06}, true)),
            new KeyPosition(49, 49, new KBAction(new byte[] {0x19}, true)),
            new KeyPosition(50, 50, new KBAction(new byte[] {0x05}, true)),
            new KeyPosition(51, 51, new KBAction(new byte[] {0x11}, true)),
            new KeyPosition(52, 52, new KBAction(new byte[] {0x10}, true)),
            new KeyPosition(53, 53, new KBAction(new byte[] {0x36}, true)),
            new KeyPosition(54, 54, new KBAction(new byte[] {0x37}, true)),
            new KeyPosition(55, 55, new KBAction(new byte[] {0x38}, true)),
            new KeyPosition(56, 56, new KBAction(new byte[] {0x87}, true)),
            new KeyPosition(57, 57, new KBAction(new byte[] {0xE5}, true)),
            new KeyPosition(58, 58, new KBAction(new byte[] {0x52}, true)),
            new KeyPosition(59, 59, new KBAction(new byte[] {0x4E}, true)),
            new KeyPosition(60, 60, new KBAction(new byte[] {0xE0}, true)),
            new KeyPosition(61, 61, new KBAction(new byte[] {0xE3}, true)),
            new KeyPosition(62, 62, new KBAction(new byte[] {0xE2}, true)),
            new KeyPosition(63, 63, new KBAction(new byte[] {0x2C}, true)),
            new KeyPosition(64, 64, new KBAction(new byte[] {0x35}, true)),
            new KeyPosition(65, 65, new KBAction(new byte[] {0xE6}, true)),
            new KeyPosition(66, 66, new KBBaseAction(new byte[] {0xFC, 0x0C}, "Fn")),
            new KeyPosition(67, 67, new KBAction(new byte[] {0xE4}, true)),
            new KeyPosition(68, 68, new KBAction(new byte[] {0x50}, true)),
            new KeyPosition(69, 69, new KBAction(new byte[] {0x51}, true)),
            new KeyPosition(70, 70, new KBAction(new byte[] {0x4F}, true)),
        };

        /// <summary>
        /// Returns the Offset of the first entry whose KeyAction is accepted by bk's Equals, or -1
        /// when none is, which includes an empty set. The result depends on how bk's runtime type
        /// defines Equals, not on the type of KeyAction. bk must not be null when the set has
        /// entries, because bk.Equals is called on it for each one. Cost grows linearly with the
        /// set size, since no index by action is kept.
        /// </summary>
        public static int GetKeyMatrixRaw(IBareButtonAction bk)
        {
            foreach (var key in KeyMatrix)
            {
                // Returns at the first match. If two entries ever compare equal to bk, which
                // Offset comes back depends on the HashSet's enumeration order, and its contract
                // does not fix that order.
                if (bk.Equals(key.KeyAction)) { return key.Offset; }
            }

            // -1 is the not-found marker, so callers must check for it before using the result as
            // an index.
            return -1;
        }
    }
}

/*
 * Maps key actions to integer offsets for one keyboard layout. A static set of 71 KeyPosition
 * entries pairs each action with two integers, and GetKeyMatrixRaw searches that set for an action
 * and returns the matching entry's Offset. The lookup is a plain linear scan that reads the shared
 * static set on every call, so it needs no setup, and any change made to the set is seen by the
 * next call. A miss yields -1 rather than an exception.
 */
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;

namespace Galbetor.Module.KG829U.Protocol.Layout.Mutation
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal to its assembly. It keeps no
    /// instance state and is used only through its static members.
    /// </summary>
    class US71LayoutKeyboard
    {
        /// <summary>
        /// Entries carry first arguments 0 through 70 in order, each with its own action: one is a
        /// two-byte KBBaseAction labelled "Fn" and the rest are single-byte KBActions. The second
        /// arguments step by 8 along runs of consecutive entries, so within a run the value modulo
        /// 8 stays fixed. For example, entries 1 to 12 go 9, 17, 25 ... 97, and entries 16 to 28 go
        /// 2, 10, 18 ... 98. The field is public, static and not readonly, and ISet allows Add and
        /// Remove, so a change made by any code alters every later lookup.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        { 

                new KeyPosition(0, 0, new KBAction(new byte[] { 0x29 }, true)),
                new KeyPosition(1, 9, new KBAction(new byte[] { 0x1E }, true)),
                new KeyPosition(2, 17, new KBAction(new byte[] { 0x1F }, true)),
                new KeyPosition(3, 25, new KBAction(new byte[] { 0x20 }, true)),
                new KeyPosition(4, 33, new KBAction(new byte[] { 0x21 }, true)),
                new KeyPosition(5, 41, new KBAction(new byte[] { 0x22 }, true)),
                new KeyPosition(6, 49, new KBAction(new byte[] { 0x23 }, true)),
                new KeyPosition(7, 57, new KBAction(new byte[] { 0x24 }, true)),
                new KeyPosition(8, 65, new KBAction(new byte[] { 0x25 }, true)),
                new KeyPosition(9, 73, new KBAction(new byte[] { 0x26 }, true)),
                new KeyPosition(10, 81, new KBAction(new byte[] { 0x27 }, true)),
                new KeyPosition(11, 89, new KBAction(new byte[] { 0x2D }, true)),
                new KeyPosition(12, 97, new KBAction(new byte[] { 0x2E }, true)),
                new KeyPosition(13, 100, new KBAction(new byte[] { 0x89 }, true)),
                new KeyPosition(14, 105, new KBAction(new byte[] { 0x2A }, true)),
                new KeyPosition(15, 104, new KBAction(new byte[] { 0x46 }, true)),
                new KeyPosition(16, 2, new KBAction(new byte[] { 0x2B }, true)),
                new KeyPosition(17, 10, new KBAction(new byte[] { 0x14 }, true)),
                new KeyPosition(18, 18, new KBAction(new byte[] { 0x1A }, true)),
                new KeyPosition(19, 26, new KBAction(new byte[] { 0x08 }, true)),
                new KeyPosition(20, 34, new KBAction(new byte[] { 0x15 }, true)),
                new KeyPosition(21, 42, new KBAction(new byte[] { 0x17 }, true)),
                new KeyPosition(22, 50, new KBAction(new byte[] { 0x1C }, true)),
                new KeyPosition(23, 58, new KBAction(new byte[] { 0x18 }, true)),
                new KeyPosition(24, 66, new KBAction(new byte[] { 0x0C }, true)),
                new KeyPosition(25, 74, new KBAction(new byte[] { 0x12 }, true)),
                new KeyPosition(26, 82, new KBAction(new byte[] { 0x13 }, true)),
                new KeyPosition(27, 90, new KBAction(new byte[] { 0x2F }, true)),
                new KeyPosition(28, 98, new KBAction(new byte[] { 0x30 }, true)),
                new KeyPosition(29, 99, new KBAction(new byte[] { 0x28 }, true)),
                new KeyPosition(30, 114, new KBAction(new byte[] { 0x4C }, true)),
                new KeyPosition(31, 3, new KBAction(new byte[] { 0x39 }, true)),
                new KeyPosition(32, 11, new KBAction(new byte[] { 0x04 }, true)),
                new KeyPosition(33, 19, new KBAction(new byte[] { 0x16 }, true)),
                new KeyPosition(34, 27, new KBAction(new byte[] { 0x07 }, true)),
                new KeyPosition(35, 35, new KBAction(new byte[] { 0x09 }, true)),
                new KeyPosition(36, 43, new KBAction(new byte[] { 0x0A }, true)),
                new KeyPosition(37, 51, new KBAction(new byte[] { 0x0B }, true)),
                new KeyPosition(38, 59, new KBAction(new byte[] { 0x0D }, true)),
                new KeyPosition(39, 67, new KBAction(new byte[] { 0x0E }, true)),
                new KeyPosition(40, 75, new KBAction(new byte[] { 0x0F }, true)),
                new KeyPosition(41, 83, new KBAction(new byte[] { 0x33 }, true)),
                new KeyPosition(42, 91, new KBAction(new byte[] { 0x34 }, true)),
                new KeyPosition(43, 107, new KBAction(new byte[] { 0x32 }, true)),
                new KeyPosition(44, 115, new KBAction(new byte[] { 0x4B }, true)),
                new KeyPosition(45, 4, new KBAction(new byte[] { 0xE1 }, true)),
                new KeyPosition(46, 12, new KBAction(new byte[] { 0x1D }, true)),
                new KeyPosition(47, 20, new KBAction(new byte[] { 0x1B }, true)),
                new KeyPosition(48, 28, new KBAction(new byte[] { 0x06 }, true)),
                new KeyPosition(49, 36, new KBAction(new byte[] { 0x19 }, true)),
                new KeyPosition(50, 44, new KBAction(new byte[] { 0x05 }, true)),
                new KeyPosition(51, 52, new KBAction(new byte[] { 0x11 }, true)),
                new KeyPosition(52, 60, new KBAction(new byte[] { 0x10 }, true)),
                new KeyPosition(53, 68, new KBAction(new byte[] { 0x36 }, true)),
                new KeyPosition(54, 76, new KBAction(new byte[] { 0x37 }, true)),
                new KeyPosition(55, 84, new KBAction(new byte[] { 0x38 }, true)),
                new KeyPosition(56, 108, new KBAction(new byte[] { 0x87 }, true)),
                new KeyPosition(57, 92, new KBAction(new byte[] { 0xE5 }, true)),
                new KeyPosition(58, 116, new KBAction(new byte[] { 0x52 }, true)),
                new KeyPosition(59, 123, new KBAction(new byte[] { 0x4E }, true)),
                new KeyPosition(60, 5, new KBAction(new byte[] { 0xE0 }, true)),
                new KeyPosition(61, 13, new KBAction(new byte[] { 0xE3 }, true)),
                new KeyPosition(62, 21, new KBAction(new byte[] { 0xE2 }, true)),
                new KeyPosition(63, 45, new KBAction(new byte[] { 0x2C }, true)),
                new KeyPosition(64, 1, new KBAction(new byte[] { 0x35 }, true)),
                new KeyPosition(65, 69, new KBAction(new byte[] { 0xE6 }, true)),
                new KeyPosition(66, 61, new KBBaseAction(new byte[] { 0x00, 0x0C }, "Fn")),
                new KeyPosition(67, 93, new KBAction(new byte[] { 0xE4 }, true)),
                new KeyPosition(68, 117, new KBAction(new byte[] { 0x50 }, true)),
                new KeyPosition(69, 125, new KBAction(new byte[] { 0x51 }, true)),
                new KeyPosition(70, 124, new KBAction(new byte[] { 0x4F }, true))
        };

        /// <summary>
        /// Returns the Offset of the first entry whose KeyAction equals bk, or -1 if none does.
        /// Matching calls bk.Equals, so the comparison follows the Equals override of bk's runtime
        /// type, not the entry's. A null bk throws NullReferenceException as soon as the set has an
        /// entry to compare.
        /// </summary>
        public static int GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // HashSet enumeration order is unspecified. If two entries ever held equal actions,
            // which Offset came back would not be fixed. In the shown table every entry has
            // different action bytes.
            foreach (var i in KeyMatrix)
            {
                // Equality here is decided entirely by the action. The KeyPosition's own integers
                // play no part in finding the match.
                if (bk.Equals(i.KeyAction))
                {
                    // Stops at the first match, so the cost is linear in the set's size: at most
                    // 71 comparisons for the shown table.
                    return i.Offset;
                }
            }

            // Every value in the table is zero or positive, so -1 cannot be confused with a real
            // result. Callers must test for it before using the result as an offset.
            return -1;
        }
    }
}

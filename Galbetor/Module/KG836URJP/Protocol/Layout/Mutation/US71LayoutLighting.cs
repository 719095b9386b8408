/*
 * Holds one static table of 71 key positions, with first numbers 0 through 70, each pairing two
 * integers with a key action. The class has no logic of its own, so callers read the set directly.
 * Apart from the Fn entry, each entry has the same first number and action as the matching entry
 * in the US71LayoutTrigger table. Only the second numbers differ between the two tables.
 */
using System.Collections.Generic;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG836URJP.Protocol.Layout.Mutation
{
    /// <summary>
    /// Has no instance state. Every use goes through the static KeyMatrix field, and unlike
    /// US71LayoutTrigger there are no lookup helpers beside it.
    /// </summary>
    public class US71LayoutLighting
    {
        /// <summary>
        /// The second numbers follow a stride of 8 within each row, and the row start moves up by
        /// one per row. The first row runs 0, 8, …, 112, the second 1, 9, …, 113, and so on, so
        /// entry (17, 9) sits one stride after (16, 1). The entry whose first number is 15 is
        /// listed with the second row at 113, out of order by first number. Every entry is a
        /// KBAction holding one byte and true, except the Fn entry, which is a KBBaseAction built
        /// from a two-byte code and a label.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            new(0, 0, new KBAction(new byte[] { 0x29 }, true)),
            new(1, 8, new KBAction(new byte[] { 0x1E }, true)),
            new(2, 16, new KBAction(new byte[] { 0x1F }, true)),
            new(3, 24, new KBAction(new byte[] { 0x20 }, true)),
            new(4, 32, new KBAction(new byte[] { 0x21 }, true)),
            new(5, 40, new KBAction(new byte[] { 0x22 }, true)),
            new(6, 48, new KBAction(new byte[] { 0x23 }, true)),
            new(7, 56, new KBAction(new byte[] { 0x24 }, true)),
            new(8, 64, new KBAction(new byte[] { 0x25 }, true)),
            new(9, 72, new KBAction(new byte[] { 0x26 }, true)),
            new(10, 80, new KBAction(new byte[] { 0x27 }, true)),
            new(11, 88, new KBAction(new byte[] { 0x2D }, true)),
            new(12, 96, new KBAction(new byte[] { 0x2E }, true)),
            new(13, 104, new KBAction(new byte[] { 0x89 }, true)),
            new(14, 112, new KBAction(new byte[] { 0x2A }, true)),
            new(16, 1, new KBAction(new byte[] { 0x2B }, true)),
            new(17, 9, new KBAction(new byte[] { 0x14 }, true)),
            new(18, 17, new KBAction(new byte[] { 0x1A }, true)),
            new(19, 25,new KBAction(new byte[] { 0x08 }, true)),
            new(20, 33,new KBAction(new byte[] { 0x15 }, true)),
            new(21, 41,new KBAction(new byte[] { 0x17 }, true)),
            new(22, 49,new KBAction(new byte[] { 0x1C }, true)),
            new(23, 57,new KBAction(new byte[] { 0x18 }, true)),
            new(24, 65,new KBAction(new byte[] { 0x0C }, true)),
            new(25, 73,new KBAction(new byte[] { 0x12 }, true)),
            new(26, 81,new KBAction(new byte[] { 0x13 }, true)),
            new(27, 89,new KBAction(new byte[] { 0x2F }, true)),
            new(28, 97, new KBAction(new byte[] { 0x30 }, true)),
            new(29, 105, new KBAction(new byte[] { 0x4C }, true)),
            new(15, 113, new KBAction(new byte[] { 0x46 }, true)),
            new(30, 2, new KBAction(new byte[] { 0x39 }, true)),
            new(31, 10, new KBAction(new byte[] { 0x04 }, true)),
            new(32, 18, new KBAction(new byte[] { 0x16 }, true)),
            new(33, 26, new KBAction(new byte[] { 0x07 }, true)),
            new(34, 34, new KBAction(new byte[] { 0x09 }, true)),
            new(35, 42, new KBAction(new byte[] { 0x0A }, true)),
            new(36, 50, new KBAction(new byte[] { 0x0B }, true)),
            new(37, 58, new KBAction(new byte[] { 0x0D }, true)),
            new(38, 66, new KBAction(new byte[] { 0x0E }, true)),
            new(39, 74, new KBAction(new byte[] { 0x0F }, true)),
            new(40, 82, new KBAction(new byte[] { 0x33 }, true)),
            new(41, 90, new KBAction(new byte[] { 0x34 }, true)),
            new(42, 98, new KBAction(new byte[] { 0x32 }, true)),
            new(43, 106, new KBAction(new byte[] { 0x28 }, true)),
            new(44, 114, new KBAction(new byte[] { 0x4B }, true)),
            new(45, 3, new KBAction(new byte[] { 0xE1 }, true)),
            new(46, 11, new KBAction(new byte[] { 0x1D }, true)),
            new(47, 19, new KBAction(new byte[] { 0x1B }, true)),
            new(48, 27, new KBAction(new byte[] { 0x06 }, true)),
            new(49, 35, new KBAction(new byte[] { 0x19 }, true)),
            new(50, 43, new KBAction(new byte[] { 0x05 }, true)),
            new(51, 51, new KBAction(new byte[] { 0x11 }, true)),
            new(52, 59, new KBAction(new byte[] { 0x10 }, true)),
            new(53, 67, new KBAction(new byte[] { 0x36 }, true)),
            new(54, 75, new KBAction(new byte[] { 0x37 }, true)),
            new(55, 83, new KBAction(new byte[] { 0x38 }, true)),
            new(56, 91, new KBAction(new byte[] { 0x87 }, true)),
            new(57, 99, new KBAction(new byte[] { 0xE5 }, true)),
            new(58, 107, new KBAction(new byte[] { 0x52 }, true)),
            new(59, 115, new KBAction(new byte[] { 0x4E }, true)),
            new(60, 4, new KBAction(new byte[] { 0xE0 }, true)),
            new(61, 12, new KBAction(new byte[] { 0xE3 }, true)),
            new(62, 20, new KBAction(new byte[] { 0xE2 }, true)),
            new(63, 28, new KBAction(new byte[] { 0x2C }, true)),
            new(64, 36, new KBAction(new byte[] { 0x35 }, true)),
            new(65, 44, new KBAction(new byte[] { 0xE6 }, true)),
            new(66, 52, new KBBaseAction(new byte[]{0xfc, 0x0C }, "Fn")),
            new(67, 60, new KBAction(new byte[] { 0xE4 }, true)),
            new(68, 68, new KBAction(new byte[] { 0x50 }, true)),
            new(69, 76, new KBAction(new byte[] { 0x51 }, true)),
            new(70, 84, new KBAction(new byte[] { 0x4F }, true)),
        };
    }
}

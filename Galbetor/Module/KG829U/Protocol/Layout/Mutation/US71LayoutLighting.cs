/*
 * Holds a second static table for the same layout. It lists the same 71 actions under the same
 * first arguments as the US71LayoutKeyboard table, but pairs them with different second numbers.
 * The class only stores this table and has no lookup method or instance state, so any search over
 * it is done by whoever reads the public set.
 */
using System.Collections.Generic;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG829U.Protocol.Layout.Mutation
{
    /// <summary>
    /// Public, unlike US71LayoutKeyboard, so code outside this assembly can read KeyMatrix and also
    /// replace or modify it.
    /// </summary>
    public class US71LayoutLighting
    {
        /// <summary>
        /// Each entry differs from the matching US71LayoutKeyboard entry only in its second
        /// argument. For example, entry 1 has 17 here and 9 there, and entry 66 ("Fn") has 92 here
        /// and 61 there. Here the second numbers run in consecutive blocks instead of steps of 8:
        /// entries 1 to 12 take 17 to 28, entries 16 to 28 take 32 to 44, entries 31 to 42 take 48
        /// to 59, entries 45 to 55 take 64 to 74, and entries 60 to 62 take 80 to 82. After the
        /// first block, each block start rises by 16. Some entries sit outside these blocks, such
        /// as entry 13 at 76, entry 15 at 13 and entry 64 at 16. The two tables currently pair
        /// entry for entry, so when editing one, keep each first argument and action in step with
        /// the other. Like the keyboard table, this field is public, static and not readonly.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {

                new KeyPosition(0, 0, new KBAction(new byte[] { 0x29 }, true)),
                new KeyPosition(1, 17, new KBAction(new byte[] { 0x1E }, true)),
                new KeyPosition(2, 18, new KBAction(new byte[] { 0x1F }, true)),
                new KeyPosition(3, 19, new KBAction(new byte[] { 0x20 }, true)),
                new KeyPosition(4, 20, new KBAction(new byte[] { 0x21 }, true)),
                new KeyPosition(5, 21, new KBAction(new byte[] { 0x22 }, true)),
                new KeyPosition(6, 22, new KBAction(new byte[] { 0x23 }, true)),
                new KeyPosition(7, 23, new KBAction(new byte[] { 0x24 }, true)),
                new KeyPosition(8, 24, new KBAction(new byte[] { 0x25 }, true)),
                new KeyPosition(9, 25, new KBAction(new byte[] { 0x26 }, true)),
                new KeyPosition(10, 26, new KBAction(new byte[] { 0x27 }, true)),
                new KeyPosition(11, 27, new KBAction(new byte[] { 0x2D }, true)),
                new KeyPosition(12, 28, new KBAction(new byte[] { 0x2E }, true)),
                new KeyPosition(13, 76, new KBAction(new byte[] { 0x89 }, true)),
                new KeyPosition(14, 29, new KBAction(new byte[] { 0x2A }, true)),
                new KeyPosition(15, 13, new KBAction(new byte[] { 0x46 }, true)),
                new KeyPosition(16, 32, new KBAction(new byte[] { 0x2B }, true)),
                new KeyPosition(17, 33, new KBAction(new byte[] { 0x14 }, true)),
                new KeyPosition(18, 34, new KBAction(new byte[] { 0x1A }, true)),
                new KeyPosition(19, 35, new KBAction(new byte[] { 0x08 }, true)),
                new KeyPosition(20, 36, new KBAction(new byte[] { 0x15 }, true)),
                new KeyPosition(21, 37, new KBAction(new byte[] { 0x17 }, true)),
                new KeyPosition(22, 38, new KBAction(new byte[] { 0x1C }, true)),
                new KeyPosition(23, 39, new KBAction(new byte[] { 0x18 }, true)),
                new KeyPosition(24, 40, new KBAction(new byte[] { 0x0C }, true)),
                new KeyPosition(25, 41, new KBAction(new byte[] { 0x12 }, true)),
                new KeyPosition(26, 42, new KBAction(new byte[] { 0x13 }, true)),
                new KeyPosition(27, 43, new KBAction(new byte[] { 0x2F }, true)),
                new KeyPosition(28, 44, new KBAction(new byte[] { 0x30 }, true)),
                new KeyPosition(29, 60, new KBAction(new byte[] { 0x28 }, true)),
                new KeyPosition(30, 46, new KBAction(new byte[] { 0x4C }, true)),
                new KeyPosition(31, 48, new KBAction(new byte[] { 0x39 }, true)),
                new KeyPosition(32, 49, new KBAction(new byte[] { 0x04 }, true)),
                new KeyPosition(33, 50, new KBAction(new byte[] { 0x16 }, true)),
                new KeyPosition(34, 51, new KBAction(new byte[] { 0x07 }, true)),
                new KeyPosition(35, 52, new KBAction(new byte[] { 0x09 }, true)),
                new KeyPosition(36, 53, new KBAction(new byte[] { 0x0A }, true)),
                new KeyPosition(37, 54, new KBAction(new byte[] { 0x0B }, true)),
                new KeyPosition(38, 55, new KBAction(new byte[] { 0x0D }, true)),
                new KeyPosition(39, 56, new KBAction(new byte[] { 0x0E }, true)),
                new KeyPosition(40, 57, new KBAction(new byte[] { 0x0F }, true)),
                new KeyPosition(41, 58, new KBAction(new byte[] { 0x33 }, true)),
                new KeyPosition(42, 59, new KBAction(new byte[] { 0x34 }, true)),
                new KeyPosition(43, 61, new KBAction(new byte[] { 0x32 }, true)),
                new KeyPosition(44, 62, new KBAction(new byte[] { 0x4B }, true)),
                new KeyPosition(45, 64, new KBAction(new byte[] { 0xE1 }, true)),
                new KeyPosition(46, 65, new KBAction(new byte[] { 0x1D }, true)),
                new KeyPosition(47, 66, new KBAction(new byte[] { 0x1B }, true)),
                new KeyPosition(48, 67, new KBAction(new byte[] { 0x06 }, true)),
                new KeyPosition(49, 68, new KBAction(new byte[] { 0x19 }, true)),
                new KeyPosition(50, 69, new KBAction(new byte[] { 0x05 }, true)),
                new KeyPosition(51, 70, new KBAction(new byte[] { 0x11 }, true)),
                new KeyPosition(52, 71, new KBAction(new byte[] { 0x10 }, true)),
                new KeyPosition(53, 72, new KBAction(new byte[] { 0x36 }, true)),
                new KeyPosition(54, 73, new KBAction(new byte[] { 0x37 }, true)),
                new KeyPosition(55, 74, new KBAction(new byte[] { 0x38 }, true)),
                new KeyPosition(56, 77, new KBAction(new byte[] { 0x87 }, true)),
                new KeyPosition(57, 75, new KBAction(new byte[] { 0xE5 }, true)),
                new KeyPosition(58, 78, new KBAction(new byte[] { 0x52 }, true)),
                new KeyPosition(59, 63, new KBAction(new byte[] { 0x4E }, true)),
                new KeyPosition(60, 80, new KBAction(new byte[] { 0xE0 }, true)),
                new KeyPosition(61, 81, new KBAction(new byte[] { 0xE3 }, true)),
                new KeyPosition(62, 82, new KBAction(new byte[] { 0xE2 }, true)),
                new KeyPosition(63, 85, new KBAction(new byte[] { 0x2C }, true)),
                new KeyPosition(64, 16, new KBAction(new byte[] { 0x35 }, true)),
                new KeyPosition(65, 88, new KBAction(new byte[] { 0xE6 }, true)),
                new KeyPosition(66, 92, new KBBaseAction(new byte[] { 0x00, 0x0C }, "Fn")),
                new KeyPosition(67, 91, new KBAction(new byte[] { 0xE4 }, true)),
                new KeyPosition(68, 94, new KBAction(new byte[] { 0x50 }, true)),
                new KeyPosition(69, 95, new KBAction(new byte[] { 0x51 }, true)),
                new KeyPosition(70, 79, new KBAction(new byte[] { 0x4F }, true))
        };
    }
}

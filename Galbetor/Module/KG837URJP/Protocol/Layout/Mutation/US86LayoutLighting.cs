/*
 * Lists the same 86-key layout as US86LayoutKeyboard, but the second number of each entry differs
 * from the first. For entries 0 to 85, the first number and the action match the keyboard table.
 * The second number equals 8 × n + r, where r stays fixed over a run of consecutive entries and n
 * counts up from 0 within that run. The runs are r = 0 for entries 0–12 (0, 8 … 96), r = 1 for
 * 13–28 (1 … 121), r = 2 for 29–42, r = 3 for 43–57, r = 4 for 58–72 and r = 5 for 73–85 (5 …
 * 101). Entries 86 to 88 take 102, 103 and 104.
 */
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;

namespace Galbetor.Module.KG837URJP.Protocol.Layout.Mutation
{
    /// <summary>
    /// Exposes only the public static set and has no lookup method of its own. Worked example:
    /// entry 30 is the second entry in the r = 2 run, so n = 1 and its second number is 2 + 8 = 10;
    /// entry 44 is the second entry in the r = 3 run, giving 3 + 8 = 11. Actions are not unique
    /// here: entries 85 to 88 are all built from 0x4f, and entries 77 and 78 from 0x2c. A search by
    /// action, such as US86LayoutKeyboard.GetKeyMatrixRaw, could not tell those keys apart if their
    /// actions compare equal. Entries 86 to 88 use plain KBAction without a label, unlike the
    /// labelled KBBaseAction entries of the keyboard table.
    /// </summary>
    public class US86LayoutLighting
    {

        /**
         * The 86 keyboard matrix
         */
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            // Raw 1
            new KeyPosition(0, 0, new KBAction(new byte[] { 0x29})),
            new KeyPosition(1, 8, new KBAction(new byte[] { 0x3a})),
            new KeyPosition(2, 16, new KBAction(new byte[] { 0x3b})),
            new KeyPosition(3, 24, new KBAction(new byte[] { 0x3c})),
            new KeyPosition(4, 32, new KBAction(new byte[] { 0x3d})),
            new KeyPosition(5, 40, new KBAction(new byte[] { 0x3e})),
            new KeyPosition(6, 48, new KBAction(new byte[] { 0x3f})),
            new KeyPosition(7, 56, new KBAction(new byte[] { 0x40})),
            new KeyPosition(8, 64, new KBAction(new byte[] { 0x41})),
            new KeyPosition(9, 72, new KBAction(new byte[] { 0x42})),
            new KeyPosition(10, 80, new KBAction(new byte[] { 0x43})),
            new KeyPosition(11, 88, new KBAction(new byte[] { 0x44})),
            new KeyPosition(12, 96, new KBAction(new byte[] { 0x45})),
            new KeyPosition(13, 1, new KBAction(new byte[] { 0x35})),
            // Raw 2
            new KeyPosition(14, 9, new KBAction(new byte[] { 0x1e})),
            new KeyPosition(15, 17, new KBAction(new byte[] { 0x1f})),
            new KeyPosition(16, 25, new KBAction(new byte[] { 0x20})),
            new KeyPosition(17, 33, new KBAction(new byte[] { 0x21})),
            new KeyPosition(18, 41, new KBAction(new byte[] { 0x22})),
            new KeyPosition(19, 49, new KBAction(new byte[] { 0x23})),
            new KeyPosition(20, 57, new KBAction(new byte[] { 0x24})),
            new KeyPosition(21, 65, new KBAction(new byte[] { 0x25})),
            new KeyPosition(22, 73, new KBAction(new byte[] { 0x26})),
            new KeyPosition(23, 81, new KBAction(new byte[] { 0x27})),
            new KeyPosition(24, 89, new KBAction(new byte[] { 0x2d})),
            new KeyPosition(25, 97, new KBAction(new byte[] { 0x2e})),
            new KeyPosition(26, 105, new KBAction(new byte[] { 0x89})),
            new KeyPosition(27, 113, new KBAction(new byte[] { 0x2a})),
            new KeyPosition(28, 121, new KBAction(new byte[] { 0x46})),
            // Raw 3
            new KeyPosition(29, 2, new KBAction(new byte[] { 0x2b})),
            new KeyPosition(30, 10, new KBAction(new byte[] { 0x14})),
            new KeyPosition(31, 18, new KBAction(new byte[] { 0x1a})),
            new KeyPosition(32, 26, new KBAction(new byte[] { 0x08})),
            new KeyPosition(33, 34, new KBAction(new byte[] { 0x15})),
            new KeyPosition(34, 42, new KBAction(new byte[] { 0x17})),
            new KeyPosition(35, 50, new KBAction(new byte[] { 0x1c})),
            new KeyPosition(36, 58, new KBAction(new byte[] { 0x18})),
            new KeyPosition(37, 66, new KBAction(new byte[] { 0x0c})),
            new KeyPosition(38, 74, new KBAction(new byte[] { 0x12})),
            new KeyPosition(39, 82, new KBAction(new byte[] { 0x13})),
            new KeyPosition(40, 90, new KBAction(new byte[] { 0x2f})),
            new KeyPosition(41, 98, new KBAction(new byte[] { 0x30})),
            new KeyPosition(42, 106, new KBAction(new byte[] { 0x4c})),
            // Raw 4
            new KeyPosition(43, 3, new KBAction(new byte[] { 0x39})),
            new KeyPosition(44, 11, new KBAction(new byte[] { 0x04})),
            new KeyPosition(45, 19, new KBAction(new byte[] { 0x16})),
            new KeyPosition(46, 27, new KBAction(new byte[] { 0x07})),
            new KeyPosition(47, 35, new KBAction(new byte[] { 0x09})),
            new KeyPosition(48, 43, new KBAction(new byte[] { 0x0a})),
            new KeyPosition(49, 51, new KBAction(new byte[] { 0x0b})),
            new KeyPosition(50, 59, new KBAction(new byte[] { 0x0d})),
            new KeyPosition(51, 67, new KBAction(new byte[] { 0x0e})),
            new KeyPosition(52, 75, new KBAction(new byte[] { 0x0f})),
            new KeyPosition(53, 83, new KBAction(new byte[] { 0x33})),
            new KeyPosition(54, 91, new KBAction(new byte[] { 0x34})),
            new KeyPosition(55, 99, new KBAction(new byte[] { 0x32})),
            new KeyPosition(56, 107, new KBAction(new byte[] { 0x28})),
            new KeyPosition(57, 115, new KBAction(new byte[] { 0x4b})),
            // Raw 5
            new KeyPosition(58, 4, new KBAction(new byte[] { 0xe1})),
            new KeyPosition(59, 12, new KBAction(new byte[] { 0x1d})),
            new KeyPosition(60, 20, new KBAction(new byte[] { 0x1b})),
            new KeyPosition(61, 28, new KBAction(new byte[] { 0x06})),
            new KeyPosition(62, 36, new KBAction(new byte[] { 0x19})),
            new KeyPosition(63, 44, new KBAction(new byte[] { 0x05})),
            new KeyPosition(64, 52, new KBAction(new byte[] { 0x11})),
            new KeyPosition(65, 60, new KBAction(new byte[] { 0x10})),
            new KeyPosition(66, 68, new KBAction(new byte[] { 0x36})),
            new KeyPosition(67, 76, new KBAction(new byte[] { 0x37})),
            new KeyPosition(68, 84, new KBAction(new byte[] { 0x38})),
            new KeyPosition(69, 92, new KBAction(new byte[] { 0x87})),
            new KeyPosition(70, 100, new KBAction(new byte[] { 0xe5})),
            new KeyPosition(71, 108, new KBAction(new byte[] { 0x52})),
            new KeyPosition(72, 116, new KBAction(new byte[] { 0x4e})),
            // Raw 6
            new KeyPosition(73, 5, new KBAction(new byte[] { 0xe0})),
            new KeyPosition(74, 13, new KBAction(new byte[] { 0xe3})),
            new KeyPosition(75, 21, new KBAction(new byte[] { 0xe2})),
            new KeyPosition(76, 29, new KBAction(new byte[] { 0x8b})),
            new KeyPosition(77, 37, new KBAction(new byte[] { 0x2c})),
            new KeyPosition(78, 45, new KBAction(new byte[] { 0x2c})),
            new KeyPosition(79, 53, new KBAction(new byte[] { 0x8a})),
            new KeyPosition(80, 61, new KBAction(new byte[] { 0xe6})),
            new KeyPosition(81, 69, new KBBaseAction(new byte[] { 0xfc, 0x0c }, "Fn")),
            new KeyPosition(82, 77, new KBAction(new byte[] { 0xe4})),
            new KeyPosition(83, 85, new KBAction(new byte[] { 0x50})),
            new KeyPosition(84, 93, new KBAction(new byte[] { 0x51})),
            new KeyPosition(85, 101, new KBAction(new byte[] { 0x4f})),
            // Raw 7
            new KeyPosition(86, 102, new KBAction(new byte[] { 0x4f})),
            new KeyPosition(87, 103, new KBAction(new byte[] { 0x4f})),
            new KeyPosition(88, 104, new KBAction(new byte[] { 0x4f})),
        };

    }
}

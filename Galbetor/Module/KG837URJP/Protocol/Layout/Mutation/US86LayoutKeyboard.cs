/*
 * Maps the keys of an 86-key layout to numbered positions and looks up a position from a key
 * action. KeyMatrix holds 89 KeyPosition entries, and each entry pairs two numbers with a KBAction
 * or KBBaseAction. In this table the two numbers of every entry are equal, and they run from 0 to
 * 88 in listing order. GetKeyMatrixRaw scans that set and returns the number stored in the first
 * entry whose action equals the one passed in. The three KBBaseAction labels are fetched through
 * Internationalization.FindString once, when the static field is initialized, so they keep
 * whatever strings were returned at that moment.
 */
using Legion.Haller;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;

namespace Galbetor.Module.KG837URJP.Protocol.Layout.Mutation
{
    /// <summary>
    /// Has only static members, the KeyMatrix set and the lookup over it, so it is used without
    /// creating an instance. C# runs the KeyMatrix initializer before GetKeyMatrixRaw first reads
    /// the field. Entries 0 to 85 carry the same actions under the same numbers as
    /// US86LayoutLighting.KeyMatrix, so a given number picks the same action in both tables;
    /// entries 86 to 88 differ between the two.
    /// </summary>
    class US86LayoutKeyboard
    {
        /**
         * Search in keymatrix by KBBaseAction
         * @see{Galbetor.UI.KeyAction.Keyboard.KBBaseAction}
         */
        public static int GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // Linear scan over every entry, with at most 89 comparisons per call. HashSet defines
            // no enumeration order, so if two entries hold actions equal to bk, the one reported
            // is whichever the set yields first. Entries 77 and 78 are both built from the same
            // single byte, so if their actions compare equal, either 77 or 78 may come back.
            foreach (KeyPosition km in KeyMatrix)
            {
                // The comparison calls bk's own Equals with the entry's action as the argument, so
                // the runtime type of bk decides what counts as a match. bk must not be null:
                // calling Equals on it would throw NullReferenceException at the first entry.
                if (bk.Equals(km.KeyAction))
                {
                    // Returns on the first hit without looking at later entries. Because both
                    // numbers in each entry are equal, the result is the entry's place in the
                    // listing. For example, the entry built from 0x3a gives 1, and the Fn entry
                    // gives 81.
                    return km.Offset;
                }
            }

            // Reached only when no entry matched, which includes any action absent from the table.
            // The value -1 lies outside the 0 to 88 range of real positions, so callers must test
            // for it before using the result as an index.
            return -1;
        }

        /**
         * The 86 keyboard matrix
         */
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            // Raw 1
            new KeyPosition(0, 0, new KBAction(new byte[] { 0x29})),
            new KeyPosition(1, 1, new KBAction(new byte[] { 0x3a})),
            new KeyPosition(2, 2, new KBAction(new byte[] { 0x3b})),
            new KeyPosition(3, 3, new KBAction(new byte[] { 0x3c})),
            new KeyPosition(4, 4, new KBAction(new byte[] { 0x3d})),
            new KeyPosition(5, 5, new KBAction(new byte[] { 0x3e})),
            new KeyPosition(6, 6, new KBAction(new byte[] { 0x3f})),
            new KeyPosition(7, 7, new KBAction(new byte[] { 0x40})),
            new KeyPosition(8, 8, new KBAction(new byte[] { 0x41})),
            new KeyPosition(9, 9, new KBAction(new byte[] { 0x42})),
            new KeyPosition(10, 10, new KBAction(new byte[] { 0x43})),
            new KeyPosition(11, 11, new KBAction(new byte[] { 0x44})),
            new KeyPosition(12, 12, new KBAction(new byte[] { 0x45})),
            new KeyPosition(13, 13, new KBAction(new byte[] { 0x35})),
            // Raw 2
            new KeyPosition(14, 14, new KBAction(new byte[] { 0x1e})),
            new KeyPosition(15, 15, new KBAction(new byte[] { 0x1f})),
            new KeyPosition(16, 16, new KBAction(new byte[] { 0x20})),
            new KeyPosition(17, 17, new KBAction(new byte[] { 0x21})),
            new KeyPosition(18, 18, new KBAction(new byte[] { 0x22})),
            new KeyPosition(19, 19, new KBAction(new byte[] { 0x23})),
            new KeyPosition(20, 20, new KBAction(new byte[] { 0x24})),
            new KeyPosition(21, 21, new KBAction(new byte[] { 0x25})),
            new KeyPosition(22, 22, new KBAction(new byte[] { 0x26})),
            new KeyPosition(23, 23, new KBAction(new byte[] { 0x27})),
            new KeyPosition(24, 24, new KBAction(new byte[] { 0x2d})),
            new KeyPosition(25, 25, new KBAction(new byte[] { 0x2e})),
            new KeyPosition(26, 26, new KBAction(new byte[] { 0x89})),
            new KeyPosition(27, 27, new KBAction(new byte[] { 0x2a})),
            // Raw 3
            new KeyPosition(28, 28, new KBAction(new byte[] { 0x46})),
            new KeyPosition(29, 29, new KBAction(new byte[] { 0x2b})),
            new KeyPosition(30, 30, new KBAction(new byte[] { 0x14})),
            new KeyPosition(31, 31, new KBAction(new byte[] { 0x1a})),
            new KeyPosition(32, 32, new KBAction(new byte[] { 0x08})),
            new KeyPosition(33, 33, new KBAction(new byte[] { 0x15})),
            new KeyPosition(34, 34, new KBAction(new byte[] { 0x17})),
            new KeyPosition(35, 35, new KBAction(new byte[] { 0x1c})),
            new KeyPosition(36, 36, new KBAction(new byte[] { 0x18})),
            new KeyPosition(37, 37, new KBAction(new byte[] { 0x0c})),
            new KeyPosition(38, 38, new KBAction(new byte[] { 0x12})),
            new KeyPosition(39, 39, new KBAction(new byte[] { 0x13})),
            new KeyPosition(40, 40, new KBAction(new byte[] { 0x2f})),
            new KeyPosition(41, 41, new KBAction(new byte[] { 0x30})),
            new KeyPosition(42, 42, new KBAction(new byte[] { 0x4c})),
            // Raw 4
            new KeyPosition(43, 43, new KBAction(new byte[] { 0x39})),
            new KeyPosition(44, 44, new KBAction(new byte[] { 0x04})),
            new KeyPosition(45, 45, new KBAction(new byte[] { 0x16})),
            new KeyPosition(46, 46, new KBAction(new byte[] { 0x07})),
            new KeyPosition(47, 47, new KBAction(new byte[] { 0x09})),
            new KeyPosition(48, 48, new KBAction(new byte[] { 0x0a})),
            new KeyPosition(49, 49, new KBAction(new byte[] { 0x0b})),
            new KeyPosition(50, 50, new KBAction(new byte[] { 0x0d})),
            new KeyPosition(51, 51, new KBAction(new byte[] { 0x0e})),
            new KeyPosition(52, 52, new KBAction(new byte[] { 0x0f})),
            new KeyPosition(53, 53, new KBAction(new byte[] { 0x33})),
            new KeyPosition(54, 54, new KBAction(new byte[] { 0x34})),
            new KeyPosition(55, 55, new KBAction(new byte[] { 0x32})),
            new KeyPosition(56, 56, new KBAction(new byte[] { 0x28})),
            new KeyPosition(57, 57, new KBAction(new byte[] { 0x4b})),
            // Raw 5
            new KeyPosition(58, 58, new KBAction(new byte[] { 0xe1})),
            new KeyPosition(59, 59, new KBAction(new byte[] { 0x1d})),
            new KeyPosition(60, 60, new KBAction(new byte[] { 0x1b})),
            new KeyPosition(61, 61, new KBAction(new byte[] { 0x06})),
            new KeyPosition(62, 62, new KBAction(new byte[] { 0x19})),
            new KeyPosition(63, 63, new KBAction(new byte[] { 0x05})),
            new KeyPosition(64, 64, new KBAction(new byte[] { 0x11})),
            new KeyPosition(65, 65, new KBAction(new byte[] { 0x10})),
            new KeyPosition(66, 66, new KBAction(new byte[] { 0x36})),
            new KeyPosition(67, 67, new KBAction(new byte[] { 0x37})),
            new KeyPosition(68, 68, new KBAction(new byte[] { 0x38})),
            new KeyPosition(69, 69, new KBAction(new byte[] { 0x87})),
            new KeyPosition(70, 70, new KBAction(new byte[] { 0xe5})),
            new KeyPosition(71, 71, new KBAction(new byte[] { 0x52})),
            new KeyPosition(72, 72, new KBAction(new byte[] { 0x4e})),
            // Raw 6
            new KeyPosition(73, 73, new KBAction(new byte[] { 0xe0})),
            new KeyPosition(74, 74, new KBAction(new byte[] { 0xe3})),
            new KeyPosition(75, 75, new KBAction(new byte[] { 0xe2})),
            new KeyPosition(76, 76, new KBAction(new byte[] { 0x8b})),
            new KeyPosition(77, 77, new KBAction(new byte[] { 0x2c})),
            new KeyPosition(78, 78, new KBAction(new byte[] { 0x2c})),
            new KeyPosition(79, 79, new KBAction(new byte[] { 0x8a})),
            new KeyPosition(80, 80, new KBAction(new byte[] { 0xe6})),
            new KeyPosition(81, 81, new KBBaseAction(new byte[] { 0xfc, 0x0c }, "Fn")),
            new KeyPosition(82, 82, new KBAction(new byte[] { 0xe4})),
            new KeyPosition(83, 83, new KBAction(new byte[] { 0x50})),
            new KeyPosition(84, 84, new KBAction(new byte[] { 0x51})),
            new KeyPosition(85, 85, new KBAction(new byte[] { 0x4f})),
            // Raw 7
            new KeyPosition(86, 86, new KBBaseAction(new byte[] { 0x07, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeUp"))),
            new KeyPosition(87, 87, new KBBaseAction(new byte[] { 0x06, 0x06 }, Internationalization.FindString("Legion.Keyboard.Mute"))),
            new KeyPosition(88, 88, new KBBaseAction(new byte[] { 0x08, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"))),

        };
    }
}

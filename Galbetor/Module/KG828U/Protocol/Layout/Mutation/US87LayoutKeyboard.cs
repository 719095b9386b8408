/*
 * Maps keyboard actions to integer positions through one fixed table of 90 KeyPosition entries,
 * and looks up the stored Offset for a given action. GetKeyMatrixRaw walks the shared static
 * KeyMatrix set, compares the given action with each entry's KeyAction, and returns the Offset of
 * the first match, or -1 if nothing matches. No call order is needed. The static field initializer
 * fills KeyMatrix before the first access to any static member of the class, even though the
 * method is declared above the field.
 */
using System;
using System.Collections.Generic;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG828U.Protocol.Layout.Mutation {
    /// <summary>
    /// Holds no instance state, and both members are static, so every caller reads the same
    /// KeyMatrix set. The class is internal, so only code in its own assembly can reach it.
    /// </summary>
    internal class US87LayoutKeyboard {
        /// <summary>
        /// Returns the Offset of the entry whose KeyAction equals bk, or -1 when none does. The
        /// call is bk.Equals(...), so the equality rules are those of the runtime type of the
        /// action passed in. A null bk throws NullReferenceException once the set has at least one
        /// entry. On an empty set the loop body never runs and the result is -1. The scan is
        /// linear, so each call makes up to one comparison per entry, which is 90 with the table
        /// below.
        /// </summary>
        public static int GetKeyMatrixRaw(IBareButtonAction bk) {
            // HashSet enumeration order is not the order of the initializer. If two entries held
            // actions that compare equal, which Offset comes back would depend on that order. The
            // byte codes listed below all differ from one another.
            foreach (var kp in KeyMatrix) {
                // The method returns on the first match and stops, so entries after a hit are
                // never compared. For example, an action that equals new KBAction(new byte[] {
                // 0x3a }, true) under its own Equals matches the entry built as KeyPosition(1, 8,
                // ...), and that entry's Offset is returned.
                if (bk.Equals(kp.KeyAction))
                    return kp.Offset;
            }

            // -1 marks an action that is not in this layout. All numbers in the table are zero or
            // greater, so callers can test for a negative result to detect a missing key.
            return -1;
        }

        /// <summary>
        /// Fixed table of 90 entries, each built from two integers and an action, with the first
        /// integers running from 0 to 89 in order. Entry 82 uses KBBaseAction with two bytes and
        /// the label "Gaming mode". Every other entry uses KBAction with one byte and the flag
        /// true. The second integers are not in order. Across entries 0 to 15 they climb by 8, from
        /// 0 to 120, and entry 16 restarts at 1. HashSet drops any entry that equals one already
        /// added, by KeyPosition's own equality. The field is public and not readonly, so any code
        /// that can see the class can replace or edit the set, and GetKeyMatrixRaw reads whatever
        /// the set holds at call time.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>() {
            new KeyPosition(0, 0, new KBAction(new byte[] { 0x29 }, true)),
            new KeyPosition(1, 8, new KBAction(new byte[] { 0x3a }, true)),
            new KeyPosition(2, 16, new KBAction(new byte[] { 0x3b }, true)),
            new KeyPosition(3, 24, new KBAction(new byte[] { 0x3c }, true)),
            new KeyPosition(4, 32, new KBAction(new byte[] { 0x3d }, true)),
            new KeyPosition(5, 40, new KBAction(new byte[] { 0x3e }, true)),
            new KeyPosition(6, 48, new KBAction(new byte[] { 0x3f }, true)),
            new KeyPosition(7, 56, new KBAction(new byte[] { 0x40 }, true)),
            new KeyPosition(8, 64, new KBAction(new byte[] { 0x41 }, true)),
            new KeyPosition(9, 72, new KBAction(new byte[] { 0x42 }, true)),
            new KeyPosition(10, 80, new KBAction(new byte[] { 0x43 }, true)),
            new KeyPosition(11, 88, new KBAction(new byte[] { 0x44 }, true)),
            new KeyPosition(12, 96, new KBAction(new byte[] { 0x45 }, true)),
            new KeyPosition(13, 104, new KBAction(new byte[] { 0x46 }, true)),
            new KeyPosition(14, 112, new KBAction(new byte[] { 0x47 }, true)),
            new KeyPosition(15, 120, new KBAction(new byte[] { 0x48 }, true)),
            new KeyPosition(16, 1, new KBAction(new byte[] { 0x35 }, true)),
            new KeyPosition(17, 9, new KBAction(new byte[] { 0x1e }, true)),
            new KeyPosition(18, 17, new KBAction(new byte[] { 0x1f }, true)),
            new KeyPosition(19, 25, new KBAction(new byte[] { 0x20 }, true)),
            new KeyPosition(20, 33, new KBAction(new byte[] { 0x21 }, true)),
            new KeyPosition(21, 41, new KBAction(new byte[] { 0x22 }, true)),
            new KeyPosition(22, 49, new KBAction(new byte[] { 0x23 }, true)),
            new KeyPosition(23, 57, new KBAction(new byte[] { 0x24 }, true)),
            new KeyPosition(24, 65, new KBAction(new byte[] { 0x25 }, true)),
            new KeyPosition(25, 73, new KBAction(new byte[] { 0x26 }, true)),
            new KeyPosition(26, 81, new KBAction(new byte[] { 0x27 }, true)),
            new KeyPosition(27, 89, new KBAction(new byte[] { 0x2d }, true)),
            new KeyPosition(28, 97, new KBAction(new byte[] { 0x2e }, true)),
            new KeyPosition(29, 100, new KBAction(new byte[] { 0x89 }, true)),
            new KeyPosition(30, 105, new KBAction(new byte[] { 0x2a }, true)),
            new KeyPosition(31, 113, new KBAction(new byte[] { 0x49 }, true)),
            new KeyPosition(32, 121, new KBAction(new byte[] { 0x4a }, true)),
            new KeyPosition(33, 115, new KBAction(new byte[] { 0x4b }, true)),
            new KeyPosition(34, 2, new KBAction(new byte[] { 0x2b }, true)),
            new KeyPosition(35, 10, new KBAction(new byte[] { 0x14 }, true)),
            new KeyPosition(36, 18, new KBAction(new byte[] { 0x1a }, true)),
            new KeyPosition(37, 26, new KBAction(new byte[] { 0x08 }, true)),
            new KeyPosition(38, 34, new KBAction(new byte[] { 0x15 }, true)),
            new KeyPosition(39, 42, new KBAction(new byte[] { 0x17 }, true)),
            new KeyPosition(40, 50, new KBAction(new byte[] { 0x1c }, true)),
            new KeyPosition(41, 58, new KBAction(new byte[] { 0x18 }, true)),
            new KeyPosition(42, 66, new KBAction(new byte[] { 0x0c }, true)),
            new KeyPosition(43, 74, new KBAction(new byte[] { 0x12 }, true)),
            new KeyPosition(44, 82, new KBAction(new byte[] { 0x13 }, true)),
            new KeyPosition(45, 90, new KBAction(new byte[] { 0x2f }, true)),
            new KeyPosition(46, 98, new KBAction(new byte[] { 0x30 }, true)),
            new KeyPosition(47, 99, new KBAction(new byte[] { 0x28 }, true)),
            new KeyPosition(48, 114, new KBAction(new byte[] { 0x4c }, true)),
            new KeyPosition(49, 122, new KBAction(new byte[] { 0x4d }, true)),
            new KeyPosition(50, 123, new KBAction(new byte[] { 0x4e }, true)),
            new KeyPosition(51, 3, new KBAction(new byte[] { 0x39 }, true)),
            new KeyPosition(52, 11, new KBAction(new byte[] { 0x04 }, true)),
            new KeyPosition(53, 19, new KBAction(new byte[] { 0x16 }, true)),
            new KeyPosition(54, 27, new KBAction(new byte[] { 0x07 }, true)),
            new KeyPosition(55, 35, new KBAction(new byte[] { 0x09 }, true)),
            new KeyPosition(56, 43, new KBAction(new byte[] { 0x0a }, true)),
            new KeyPosition(57, 51, new KBAction(new byte[] { 0x0b }, true)),
            new KeyPosition(58, 59, new KBAction(new byte[] { 0x0d }, true)),
            new KeyPosition(59, 67, new KBAction(new byte[] { 0x0e }, true)),
            new KeyPosition(60, 75, new KBAction(new byte[] { 0x0f }, true)),
            new KeyPosition(61, 83, new KBAction(new byte[] { 0x33 }, true)),
            new KeyPosition(62, 91, new KBAction(new byte[] { 0x34 }, true)),
            new KeyPosition(63, 107, new KBAction(new byte[] { 0x32 }, true)),
            new KeyPosition(64, 4, new KBAction(new byte[] { 0xe1 }, true)),
            new KeyPosition(65, 12, new KBAction(new byte[] { 0x1d }, true)),
            new KeyPosition(66, 20, new KBAction(new byte[] { 0x1b }, true)),
            new KeyPosition(67, 28, new KBAction(new byte[] { 0x06 }, true)),
            new KeyPosition(68, 36, new KBAction(new byte[] { 0x19 }, true)),
            new KeyPosition(69, 44, new KBAction(new byte[] { 0x05 }, true)),
            new KeyPosition(70, 52, new KBAction(new byte[] { 0x11 }, true)),
            new KeyPosition(71, 60, new KBAction(new byte[] { 0x10 }, true)),
            new KeyPosition(72, 68, new KBAction(new byte[] { 0x36 }, true)),
            new KeyPosition(73, 76, new KBAction(new byte[] { 0x37 }, true)),
            new KeyPosition(74, 84, new KBAction(new byte[] { 0x38 }, true)),
            new KeyPosition(75, 108, new KBAction(new byte[] { 0x87 }, true)),
            new KeyPosition(76, 92, new KBAction(new byte[] { 0xe5 }, true)),
            new KeyPosition(77, 116, new KBAction(new byte[] { 0x52 }, true)),
            new KeyPosition(78, 5, new KBAction(new byte[] { 0xe0 }, true)),
            new KeyPosition(79, 13, new KBAction(new byte[] { 0xe3 }, true)),
            new KeyPosition(80, 21, new KBAction(new byte[] { 0xe2 }, true)),
            new KeyPosition(81, 45, new KBAction(new byte[] { 0x2c }, true)),
            new KeyPosition(82, 77, new KBBaseAction(new byte[] { 0x01, 0x0C }, "Gaming mode")),
            new KeyPosition(83, 53, new KBAction(new byte[] { 0x88 }, true)),
            new KeyPosition(84, 69, new KBAction(new byte[] { 0xe6 }, true)),
            new KeyPosition(85, 85, new KBAction(new byte[] { 0x65 }, true)),
            new KeyPosition(86, 93, new KBAction(new byte[] { 0xe4 }, true)),
            new KeyPosition(87, 117, new KBAction(new byte[] { 0x50 }, true)),
            new KeyPosition(88, 125, new KBAction(new byte[] { 0x51 }, true)),
            new KeyPosition(89, 124, new KBAction(new byte[] { 0x4f }, true)),
        };
    }
}

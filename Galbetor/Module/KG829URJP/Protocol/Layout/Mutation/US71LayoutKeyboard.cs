/*
 * Links every key of a 71-entry layout to a driver-side number, and finds that number for a given
 * key action. Each row of the static table holds a button-matrix index, the driver value and the
 * action the key produces, in the order named by the comment inside the table. GetKeyMatrixRaw
 * walks the rows and compares each row's action with the action passed in. It returns the Offset
 * of the match, or -1 when nothing matches. The table is a static field, so it is built once
 * before the class is first used and is shared by every caller.
 */
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;

namespace Galbetor.Module.KG829URJP.Protocol.Layout.Mutation
{
    /// <summary>
    /// Declared without an access modifier, so it is internal and reachable only from this
    /// assembly; it holds no instance state and all its members are static.
    /// </summary>
    class US71LayoutKeyboard
    {
        /// <summary>
        /// Rows run from button-matrix index 0 to 70, and every listed action byte sequence differs
        /// from the others, so in the shown data a lookup by action can match at most one row. Most
        /// rows use KBAction with one byte; index 66 instead uses KBBaseAction with two bytes and
        /// the label Fn, so a lookup for that key matches only if the passed action compares equal
        /// to that KBBaseAction. The driver values do not follow the row order: index 13 gives 100,
        /// index 14 gives 105 and index 15 gives 104. Each value must therefore come from the table
        /// rather than from the index.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            // KeyLayout.Layout.US，US71
            // Button Matrix , Driver index
            new KeyPosition(0,  0,  new KBAction(new byte[] { 41 }, true)),
            new KeyPosition(1,  9,  new KBAction(new byte[] { 30 }, true)),
            new KeyPosition(2,  17, new KBAction(new byte[] { 31 }, true)),
            new KeyPosition(3,  25, new KBAction(new byte[] { 32 }, true)),
            new KeyPosition(4,  33, new KBAction(new byte[] { 33 }, true)),
            new KeyPosition(5,  41, new KBAction(new byte[] { 34 }, true)),
            new KeyPosition(6,  49, new KBAction(new byte[] { 35 }, true)),
            new KeyPosition(7,  57, new KBAction(new byte[] { 36 }, true)),
            new KeyPosition(8,  65, new KBAction(new byte[] { 37 }, true)),
            new KeyPosition(9,  73, new KBAction(new byte[] { 38 }, true)),
            new KeyPosition(10, 81, new KBAction(new byte[] { 39 }, true)),
            new KeyPosition(11, 89, new KBAction(new byte[] { 45 }, true)),
            new KeyPosition(12, 97, new KBAction(new byte[] { 46 }, true)),
            new KeyPosition(13, 100,new KBAction(new byte[] { 137 }, true)),
            new KeyPosition(14, 105,new KBAction(new byte[] { 42 }, true)),
            new KeyPosition(15, 104,new KBAction(new byte[] { 70 }, true)),
            new KeyPosition(16, 2,  new KBAction(new byte[] { 43 }, true)),
            new KeyPosition(17, 10, new KBAction(new byte[] { 20 }, true)),
            new KeyPosition(18, 18, new KBAction(new byte[] { 26 }, true)),
            new KeyPosition(19, 26, new KBAction(new byte[] { 8 }, true)),
            new KeyPosition(20, 34, new KBAction(new byte[] { 21 }, true)),
            new KeyPosition(21, 42, new KBAction(new byte[] { 23 }, true)),
            new KeyPosition(22, 50, new KBAction(new byte[] { 28 }, true)),
            new KeyPosition(23, 58, new KBAction(new byte[] { 24 }, true)),
            new KeyPosition(24, 66, new KBAction(new byte[] { 12 }, true)),
            new KeyPosition(25, 74, new KBAction(new byte[] { 18 }, true)),
            new KeyPosition(26, 82, new KBAction(new byte[] { 19 }, true)),
            new KeyPosition(27, 90, new KBAction(new byte[] { 47 }, true)),
            new KeyPosition(28, 98, new KBAction(new byte[] { 48 }, true)),
            new KeyPosition(29, 99, new KBAction(new byte[] { 40 }, true)),
            new KeyPosition(30, 114,new KBAction(new byte[] { 76 }, true)),
            new KeyPosition(31, 3,  new KBAction(new byte[] { 57 }, true)),
            new KeyPosition(32, 11, new KBAction(new byte[] { 4 }, true)),
            new KeyPosition(33, 19, new KBAction(new byte[] { 22 }, true)),
            new KeyPosition(34, 27, new KBAction(new byte[] { 7 }, true)),
            new KeyPosition(35, 35, new KBAction(new byte[] { 9 }, true)),
            new KeyPosition(36, 43, new KBAction(new byte[] { 10 }, true)),
            new KeyPosition(37, 51, new KBAction(new byte[] { 11 }, true)),
            new KeyPosition(38, 59, new KBAction(new byte[] { 13 }, true)),
            new KeyPosition(39, 67, new KBAction(new byte[] { 14 }, true)),
            new KeyPosition(40, 75, new KBAction(new byte[] { 15 }, true)),
            new KeyPosition(41, 83, new KBAction(new byte[] { 51 }, true)),
            new KeyPosition(42, 91, new KBAction(new byte[] { 52 }, true)),
            new KeyPosition(43, 107,new KBAction(new byte[] { 50 }, true)),
            new KeyPosition(44, 115,new KBAction(new byte[] { 75 }, true)),
            new KeyPosition(45, 4,  new KBAction(new byte[] { 225 }, true)),
            new KeyPosition(46, 12, new KBAction(new byte[] { 29 }, true)),
            new KeyPosition(47, 20, new KBAction(new byte[] { 27 }, true)),
            new KeyPosition(48, 28, new KBAction(new byte[] { 6 }, true)),
            new KeyPosition(49, 36, new KBAction(new byte[] { 25 }, true)),
            new KeyPosition(50, 44, new KBAction(new byte[] { 5 }, true)),
            new KeyPosition(51, 52, new KBAction(new byte[] { 17 }, true)),
            new KeyPosition(52, 60, new KBAction(new byte[] { 16 }, true)),
            new KeyPosition(53, 68, new KBAction(new byte[] { 54 }, true)),
            new KeyPosition(54, 76, new KBAction(new byte[] { 55 }, true)),
            new KeyPosition(55, 84, new KBAction(new byte[] { 56 }, true)),
            new KeyPosition(56, 108,new KBAction(new byte[] { 135 }, true)),
            new KeyPosition(57, 92, new KBAction(new byte[] { 229 }, true)),
            new KeyPosition(58, 116,new KBAction(new byte[] { 82 }, true)),
            new KeyPosition(59, 123,new KBAction(new byte[] { 78 }, true)),
            new KeyPosition(60, 5,  new KBAction(new byte[] { 224 }, true)),
            new KeyPosition(61, 13, new KBAction(new byte[] { 227 }, true)),
            new KeyPosition(62, 21, new KBAction(new byte[] { 226 }, true)),
            new KeyPosition(63, 45, new KBAction(new byte[] { 44 }, true)),
            new KeyPosition(64, 1,  new KBAction(new byte[] { 53 }, true)),
            new KeyPosition(65, 69, new KBAction(new byte[] { 230 }, true)),
            new KeyPosition(66, 61, new KBBaseAction(new byte[] { 0, 12 }, "Fn")),
            new KeyPosition(67, 93, new KBAction(new byte[] { 228 }, true)),
            new KeyPosition(68, 117,new KBAction(new byte[] { 80 }, true)),
            new KeyPosition(69, 125,new KBAction(new byte[] { 81 }, true)),
            new KeyPosition(70, 124,new KBAction(new byte[] { 79 }, true))
        };

        /// <summary>
        /// Returns the driver-side value of the key whose action equals bk, or -1 when no row
        /// matches. Matching uses bk's own Equals, so the result depends on how that action type
        /// defines equality; for instance, passing an action equal to the one at index 13 yields
        /// 100. Callers must check for -1 before using the result as a position.
        /// </summary>
        public static int GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // A linear scan over at most 71 rows. HashSet enumeration order is unspecified, which
            // does not change the result as long as no two rows share an action.
            foreach (KeyPosition kp in KeyMatrix)
            {
                // bk is the receiver of the call, so a null bk throws NullReferenceException here
                // instead of returning -1.
                if (bk.Equals(kp.KeyAction))
                {
                    // The first matching row ends the scan.
                    return kp.Offset;
                }
            }
            // Reached when no row's action equals bk, including actions that belong to no key of
            // this layout.
            return -1;
        }
    }
}

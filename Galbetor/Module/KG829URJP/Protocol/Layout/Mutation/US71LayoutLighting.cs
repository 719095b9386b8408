/*
 * Gives each key of the same 71-key layout a different driver-side number from the one the
 * keyboard table gives, through a static table of rows. Each row holds a button-matrix index, the
 * value and the key's action. The indices and actions repeat those of US71LayoutKeyboard row for
 * row, and only the middle value differs. No lookup method is defined here, so code that needs a
 * value must search KeyMatrix itself, for example by comparing actions the way GetKeyMatrixRaw
 * does for the keyboard table. The set is static and built once before first use.
 */
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;

namespace Galbetor.Module.KG829URJP.Protocol.Layout.Mutation
{
    /// <summary>
    /// Unlike US71LayoutKeyboard, this class is public, so its table can be read from outside this
    /// assembly; the class has only this one static member.
    /// </summary>
    public class US71LayoutLighting
    {
        /// <summary>
        /// The middle values lie between 0 and 95 and mostly climb in steps of one within a key
        /// row: indices 1 to 12 give 17 to 28, and indices 17 to 28 give 33 to 44. A few keys break
        /// the run: index 13 gives 76, index 15 gives 13, index 29 gives 60 and index 64 gives 16.
        /// The same action maps to different numbers in the two tables (index 13 is 100 for the
        /// keyboard but 76 here), so a value taken from one table must not be used with the other.
        /// The Fn key at index 66 again uses KBBaseAction and gives 92, and the last row, index 70,
        /// gives 79.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            // KeyLayout.Layout.US，US71
            // Button Matrix , Driver index
            new KeyPosition(0,  0,  new KBAction(new byte[] { 41 }, true)),
            new KeyPosition(1,  17, new KBAction(new byte[] { 30 }, true)),
            new KeyPosition(2,  18, new KBAction(new byte[] { 31 }, true)),
            new KeyPosition(3,  19, new KBAction(new byte[] { 32 }, true)),
            new KeyPosition(4,  20, new KBAction(new byte[] { 33 }, true)),
            new KeyPosition(5,  21, new KBAction(new byte[] { 34 }, true)),
            new KeyPosition(6,  22, new KBAction(new byte[] { 35 }, true)),
            new KeyPosition(7,  23, new KBAction(new byte[] { 36 }, true)),
            new KeyPosition(8,  24, new KBAction(new byte[] { 37 }, true)),
            new KeyPosition(9,  25, new KBAction(new byte[] { 38 }, true)),
            new KeyPosition(10, 26, new KBAction(new byte[] { 39 }, true)),
            new KeyPosition(11, 27, new KBAction(new byte[] { 45 }, true)),
            new KeyPosition(12, 28, new KBAction(new byte[] { 46 }, true)),
            new KeyPosition(13, 76, new KBAction(new byte[] { 137 }, true)),
            new KeyPosition(14, 29, new KBAction(new byte[] { 42 }, true)),
            new KeyPosition(15, 13, new KBAction(new byte[] { 70 }, true)),
            new KeyPosition(16, 32, new KBAction(new byte[] { 43 }, true)),
            new KeyPosition(17, 33, new KBAction(new byte[] { 20 }, true)),
            new KeyPosition(18, 34, new KBAction(new byte[] { 26 }, true)),
            new KeyPosition(19, 35, new KBAction(new byte[] { 8 }, true)),
            new KeyPosition(20, 36, new KBAction(new byte[] { 21 }, true)),
            new KeyPosition(21, 37, new KBAction(new byte[] { 23 }, true)),
            new KeyPosition(22, 38, new KBAction(new byte[] { 28 }, true)),
            new KeyPosition(23, 39, new KBAction(new byte[] { 24 }, true)),
            new KeyPosition(24, 40, new KBAction(new byte[] { 12 }, true)),
            new KeyPosition(25, 41, new KBAction(new byte[] { 18 }, true)),
            new KeyPosition(26, 42, new KBAction(new byte[] { 19 }, true)),
            new KeyPosition(27, 43, new KBAction(new byte[] { 47 }, true)),
            new KeyPosition(28, 44, new KBAction(new byte[] { 48 }, true)),
            new KeyPosition(29, 60, new KBAction(new byte[] { 40 }, true)),
            new KeyPosition(30, 46, new KBAction(new byte[] { 76 }, true)),
            new KeyPosition(31, 48, new KBAction(new byte[] { 57 }, true)),
            new KeyPosition(32, 49, new KBAction(new byte[] { 4 }, true)),
            new KeyPosition(33, 50, new KBAction(new byte[] { 22 }, true)),
            new KeyPosition(34, 51, new KBAction(new byte[] { 7 }, true)),
            new KeyPosition(35, 52, new KBAction(new byte[] { 9 }, true)),
            new KeyPosition(36, 53, new KBAction(new byte[] { 10 }, true)),
            new KeyPosition(37, 54, new KBAction(new byte[] { 11 }, true)),
            new KeyPosition(38, 55, new KBAction(new byte[] { 13 }, true)),
            new KeyPosition(39, 56, new KBAction(new byte[] { 14 }, true)),
            new KeyPosition(40, 57, new KBAction(new byte[] { 15 }, true)),
            new KeyPosition(41, 58, new KBAction(new byte[] { 51 }, true)),
            new KeyPosition(42, 59, new KBAction(new byte[] { 52 }, true)),
            new KeyPosition(43, 61, new KBAction(new byte[] { 50 }, true)),
            new KeyPosition(44, 62, new KBAction(new byte[] { 75 }, true)),
            new KeyPosition(45, 64, new KBAction(new byte[] { 225 }, true)),
            new KeyPosition(46, 65, new KBAction(new byte[] { 29 }, true)),
            new KeyPosition(47, 66, new KBAction(new byte[] { 27 }, true)),
            new KeyPosition(48, 67, new KBAction(new byte[] { 6 }, true)),
            new KeyPosition(49, 68, new KBAction(new byte[] { 25 }, true)),
            new KeyPosition(50, 69, new KBAction(new byte[] { 5 }, true)),
            new KeyPosition(51, 70, new KBAction(new byte[] { 17 }, true)),
            new KeyPosition(52, 71, new KBAction(new byte[] { 16 }, true)),
            new KeyPosition(53, 72, new KBAction(new byte[] { 54 }, true)),
            new KeyPosition(54, 73, new KBAction(new byte[] { 55 }, true)),
            new KeyPosition(55, 74, new KBAction(new byte[] { 56 }, true)),
            new KeyPosition(56, 77, new KBAction(new byte[] { 135 }, true)),
            new KeyPosition(57, 75, new KBAction(new byte[] { 229 }, true)),
            new KeyPosition(58, 78, new KBAction(new byte[] { 82 }, true)),
            new KeyPosition(59, 63, new KBAction(new byte[] { 78 }, true)),
            new KeyPosition(60, 80, new KBAction(new byte[] { 224 }, true)),
            new KeyPosition(61, 81, new KBAction(new byte[] { 227 }, true)),
            new KeyPosition(62, 82, new KBAction(new byte[] { 226 }, true)),
            new KeyPosition(63, 85, new KBAction(new byte[] { 44 }, true)),
            new KeyPosition(64, 16, new KBAction(new byte[] { 53 }, true)),
            new KeyPosition(65, 88, new KBAction(new byte[] { 230 }, true)),
            new KeyPosition(66, 92, new KBBaseAction(new byte[] { 0, 12 }, "Fn")),
            new KeyPosition(67, 91, new KBAction(new byte[] { 228 }, true)),
            new KeyPosition(68, 94, new KBAction(new byte[] { 80 }, true)),
            new KeyPosition(69, 95, new KBAction(new byte[] { 81 }, true)),
            new KeyPosition(70, 79, new KBAction(new byte[] { 79 }, true))
        };
    }
}

/*
 * Pairs almost the same key actions as the keyboard table with a second number that follows its
 * own pattern. The class is one public static set of KeyPosition entries with no lookup method, so
 * callers read KeyMatrix directly. The first number runs 0 to 85 in order. The second number steps
 * by 8 within a run, and each new run starts one higher. The keyboard table's Mute and two volume
 * entries are absent here. From the key with byte 53 through the one with byte 70, the first
 * number is therefore one less than in the keyboard table. Example: byte 53 is entry 14 there and
 * entry 13 here.
 */
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;

namespace Galbetor.Module.KG839F.Protocol.Layout.Mutation
{
    /// <summary>
    /// Has no state or methods of its own; only the static KeyMatrix is used.
    /// </summary>
    public class US86LayoutLighting
    {
        /// <summary>
        /// Second numbers follow run plus 8 times step. Entries 0–12 give 0, 8 … 96; entries 13–27
        /// give 1, 9 … 113; entries 28–42 give 2 … 114; entries 43–56 give 3 … 107; entries 57–71
        /// give 4 … 116; and entries from 72 onward start at 5. Example: entry 14 is step 1 of run
        /// 1, so 1 + 8 × 1 = 9. The tail breaks the pattern: 82 maps to 93, 83 to 85 and 84 to 101,
        /// while 85 reuses 37 and byte 44, the same as entry 76. Fn here carries 251, 255 instead
        /// of the keyboard table's 251, 0.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            new KeyPosition(0,0, new KBAction(new byte[] { 41 }, true)),
            new KeyPosition(1,8, new KBAction(new byte[] { 58 }, true)),
            new KeyPosition(2,16, new KBAction(new byte[] { 59 }, true)),
            new KeyPosition(3,24, new KBAction(new byte[] { 60 }, true)),
            new KeyPosition(4,32, new KBAction(new byte[] { 61 }, true)),
            new KeyPosition(5,40, new KBAction(new byte[] { 62 }, true)),
            
            new KeyPosition(6,48, new KBAction(new byte[] { 63 }, true)),
            new KeyPosition(7,56, new KBAction(new byte[] { 64 }, true)),
            new KeyPosition(8,64, new KBAction(new byte[] { 65 }, true)),
            new KeyPosition(9,72, new KBAction(new byte[] { 66 }, true)),
            new KeyPosition(10,80, new KBAction(new byte[] { 67 }, true)),
            
            new KeyPosition(11,88, new KBAction(new byte[] { 68 }, true)),
            new KeyPosition(12,96, new KBAction(new byte[] { 69 }, true)),
            new KeyPosition(13,1, new KBAction(new byte[] { 53 }, true)),

            new KeyPosition(14,9, new KBAction(new byte[] { 30 }, true)),
            new KeyPosition(15,17, new KBAction(new byte[] { 31 }, true)),
            new KeyPosition(16,25, new KBAction(new byte[] { 32 }, true)),
            new KeyPosition(17,33, new KBAction(new byte[] { 33 }, true)),
            new KeyPosition(18,41, new KBAction(new byte[] { 34 }, true)),
            new KeyPosition(19,49, new KBAction(new byte[] { 35 }, true)),
            new KeyPosition(20,57, new KBAction(new byte[] { 36 }, true)),
            new KeyPosition(21,65, new KBAction(new byte[] { 37 }, true)),
            new KeyPosition(22,73, new KBAction(new byte[] { 38 }, true)),
            new KeyPosition(23,81, new KBAction(new byte[] { 39 }, true)),
            new KeyPosition(24,89, new KBAction(new byte[] { 45 }, true)),
            new KeyPosition(25,97, new KBAction(new byte[] { 46 }, true)),
            new KeyPosition(26,105, new KBAction(new byte[] { 137 }, true)),
            new KeyPosition(27,113, new KBAction(new byte[] { 42 }, true)),
            new KeyPosition(28,2, new KBAction(new byte[] { 43 }, true)),
            new KeyPosition(29,10, new KBAction(new byte[] { 20 }, true)),
            new KeyPosition(30,18, new KBAction(new byte[] { 26 }, true)),
            new KeyPosition(31,26, new KBAction(new byte[] { 8 }, true)),
            new KeyPosition(32,34, new KBAction(new byte[] { 21 }, true)),
            new KeyPosition(33,42, new KBAction(new byte[] { 23 }, true)),
            new KeyPosition(34,50, new KBAction(new byte[] { 28 }, true)),
            new KeyPosition(35,58, new KBAction(new byte[] { 24 }, true)),
            new KeyPosition(36,66, new KBAction(new byte[] { 12 }, true)),
            new KeyPosition(37,74, new KBAction(new byte[] { 18 }, true)),
            new KeyPosition(38,82, new KBAction(new byte[] { 19 }, true)),
            new KeyPosition(39,90, new KBAction(new byte[] { 47 }, true)),
            new KeyPosition(40,98, new KBAction(new byte[] { 48 }, true)),
            new KeyPosition(41,106, new KBAction(new byte[] { 40 }, true)),
            new KeyPosition(42,114, new KBAction(new byte[] { 76 }, true)),
            new KeyPosition(43,3, new KBAction(new byte[] { 57 }, true)),
            new KeyPosition(44,11, new KBAction(new byte[] { 4 }, true)),
            new KeyPosition(45,19, new KBAction(new byte[] { 22 }, true)),
            new KeyPosition(46,27, new KBAction(new byte[] { 7 }, true)),
            new KeyPosition(47,35, new KBAction(new byte[] { 9 }, true)),
            new KeyPosition(48,43, new KBAction(new byte[] { 10 }, true)),
            new KeyPosition(49,51, new KBAction(new byte[] { 11 }, true)),
            new KeyPosition(50,59, new KBAction(new byte[] { 13 }, true)),
            new KeyPosition(51,67, new KBAction(new byte[] { 14 }, true)),
            new KeyPosition(52,75, new KBAction(new byte[] { 15 }, true)),
            new KeyPosition(53,83, new KBAction(new byte[] { 51 }, true)),
            new KeyPosition(54,91, new KBAction(new byte[] { 52 }, true)),
            new KeyPosition(55,99, new KBAction(new byte[] { 50 }, true)),
            new KeyPosition(56,107, new KBAction(new byte[] { 75 }, true)),
            new KeyPosition(57,4, new KBAction(new byte[] { 225 }, true)),
            new KeyPosition(58,12, new KBAction(new byte[] { 29 }, true)),
            new KeyPosition(59,20, new KBAction(new byte[] { 27 }, true)),
            new KeyPosition(60,28, new KBAction(new byte[] { 6 }, true)),
            new KeyPosition(61,36, new KBAction(new byte[] { 25 }, true)),
            new KeyPosition(62,44, new KBAction(new byte[] { 5 }, true)),
            new KeyPosition(63,52, new KBAction(new byte[] { 17 }, true)),
            new KeyPosition(64,60, new KBAction(new byte[] { 16 }, true)),
            new KeyPosition(65,68, new KBAction(new byte[] { 54 }, true)),
            new KeyPosition(66,76, new KBAction(new byte[] { 55 }, true)),
            new KeyPosition(67,84, new KBAction(new byte[] { 56 }, true)),
            new KeyPosition(68,92, new KBAction(new byte[] { 135 }, true)),
            new KeyPosition(69,100, new KBAction(new byte[] { 229 }, true)),
            new KeyPosition(70,108, new KBAction(new byte[] { 82 }, true)),
            new KeyPosition(71,116, new KBAction(new byte[] { 78 }, true)),
            new KeyPosition(72,5, new KBAction(new byte[] { 224 }, true)),
            new KeyPosition(73,13, new KBAction(new byte[] { 227 }, true)),
            new KeyPosition(74,21, new KBAction(new byte[] { 226 }, true)),
            new KeyPosition(75,29, new KBAction(new byte[] { 139 }, true)),
            new KeyPosition(76,37, new KBAction(new byte[] { 44 }, true)),
            new KeyPosition(77,45, new KBAction(new byte[] { 138 }, true)),
            new KeyPosition(78,53, new KBAction(new byte[] { 230 }, true)),
            new KeyPosition(79,61, new KBBaseAction(new byte[] { 251, 255 }, "Fn")),
            new KeyPosition(80,69, new KBAction(new byte[] { 228 }, true)),
            new KeyPosition(81,77, new KBAction(new byte[] { 80 }, true)),
            new KeyPosition(82,93, new KBAction(new byte[] { 81 }, true)),
            new KeyPosition(83,85, new KBAction(new byte[] { 79 }, true)),

            new KeyPosition(84,101, new KBAction(new byte[] { 70 }, true)),

            new KeyPosition(85,37, new KBAction(new byte[] { 44 }, true))

        };
    }
}

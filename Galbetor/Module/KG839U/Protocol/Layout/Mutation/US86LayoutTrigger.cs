/*
 * Holds a fixed table of keyboard layout entries, each pairing device offsets with the scancode
 * action assigned to that key, and answers lookups over it. GetKeyMatrixRaw searches the table for
 * an action by comparing scancode bytes and returns the matching entry's DeviceOffset.
 * GetKeyIndexList collects every entry's DeviceOffset. Both methods read only the static KeyMatrix
 * set, so their results depend on its contents and its enumeration order.
 */
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;
using System.Linq;

namespace Galbetor.Module.KG839U.Protocol.Layout.Mutation
{
    /// <summary>
    /// Exposes only static members, so no instance is needed to use the table or its lookups.
    /// </summary>
    public class US86LayoutTrigger
    {
        /// <summary>
        /// Each entry pairs a sequential index, a second number and an action. Most actions are
        /// KBAction with one scancode byte and true; the Fn entry is a KBBaseAction with two bytes
        /// and a label. The set is public, static and assignable, so any change made to it
        /// elsewhere affects every later lookup.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            new KeyPosition(0,4,new KBAction(new byte[] {0x29}, true)),//Esc
            new KeyPosition(1,6,new KBAction(new byte[] {0x3a}, true)),//F1
            new KeyPosition(2,7,new KBAction(new byte[] {0x3b}, true)),//F2
            new KeyPosition(3,8,new KBAction(new byte[] {0x3c}, true)),//F3
            new KeyPosition(4,9,new KBAction(new byte[] {0x3d}, true)),//F4
            new KeyPosition(5,10,new KBAction(new byte[] {0x3e}, true)),//F5
            new KeyPosition(6,11,new KBAction(new byte[] {0x3f}, true)),//F6
            new KeyPosition(7,12,new KBAction(new byte[] {0x40}, true)),//F7
            new KeyPosition(8,13,new KBAction(new byte[] {0x41}, true)),//F8
            new KeyPosition(9,14,new KBAction(new byte[] {0x42}, true)),//F9
            new KeyPosition(10,15,new KBAction(new byte[] {0x43}, true)),//F10
            new KeyPosition(11,16,new KBAction(new byte[] {0x44}, true)),//F11
            new KeyPosition(12,17,new KBAction(new byte[] {0x45}, true)),//F12
            new KeyPosition(13,25,new KBAction(new byte[] {0x35}, true)),//~
            new KeyPosition(14,26,new KBAction(new byte[] {0x1e}, true)),//1
            new KeyPosition(15,27,new KBAction(new byte[] {0x1f}, true)),//2
            new KeyPosition(16,28,new KBAction(new byte[] {0x20}, true)),//3
            new KeyPosition(17,29,new KBAction(new byte[] {0x21}, true)),//4
            new KeyPosition(18,30,new KBAction(new byte[] {0x22}, true)),//5
            new KeyPosition(19,31,new KBAction(new byte[] {0x23}, true)),//6
            new KeyPosition(20,32,new KBAction(new byte[] {0x24}, true)),//7
            new KeyPosition(21,33,new KBAction(new byte[] {0x25}, true)),//8
            new KeyPosition(22,34,new KBAction(new byte[] {0x26}, true)),//9
            new KeyPosition(23,35,new KBAction(new byte[] {0x27}, true)),//0
            new KeyPosition(24,36,new KBAction(new byte[] {0x2d}, true)),//-
            new KeyPosition(25,37,new KBAction(new byte[] {0x2e}, true)),//Equal
            new KeyPosition(26,38,new KBAction(new byte[] {0x89}, true)),//JP_YEN
            new KeyPosition(27,39,new KBAction(new byte[] {0x2a}, true)),//Backspace
            new KeyPosition(28,40,new KBAction(new byte[] {0x46}, true)),//Printscreen
            new KeyPosition(29,68,new KBAction(new byte[] {0x2b}, true)),//Tab
            new KeyPosition(30,69,new KBAction(new byte[] {0x14}, true)),//Q
            new KeyPosition(31,70,new KBAction(new byte[] {0x1a}, true)),//W
            new KeyPosition(32,71,new KBAction(new byte[] {0x08}, true)),//E
            new KeyPosition(33,72,new KBAction(new byte[] {0x15}, true)),//R
            new KeyPosition(34,73,new KBAction(new byte[] {0x17}, true)),//T
            new KeyPosition(35,74,new KBAction(new byte[] {0x1c}, true)),//Y
            new KeyPosition(36,75,new KBAction(new byte[] {0x18}, true)),//U
            new KeyPosition(37,76,new KBAction(new byte[] {0x0c}, true)),//I
            new KeyPosition(38,77,new KBAction(new byte[] {0x12}, true)),//O
            new KeyPosition(39,78,new KBAction(new byte[] {0x13}, true)),//P
            new KeyPosition(40,79,new KBAction(new byte[] {0x2f}, true)),//[
            new KeyPosition(41,80,new KBAction(new byte[] {0x30}, true)),//]
            new KeyPosition(42,83,new KBAction(new byte[] {0x4c}, true)),//DEL
            new KeyPosition(43,89,new KBAction(new byte[] {0x39}, true)),//CAPS
            new KeyPosition(44,90,new KBAction(new byte[] {0x04}, true)),//A
            new KeyPosition(45,91,new KBAction(new byte[] {0x16}, true)),//S
            new KeyPosition(46,92,new KBAction(new byte[] {0x07}, true)),//D
            new KeyPosition(47,93,new KBAction(new byte[] {0x09}, true)),//F
            new KeyPosition(48,94,new KBAction(new byte[] {0x0a}, true)),//G
            new KeyPosition(49,95,new KBAction(new byte[] {0x0b}, true)),//H
            new KeyPosition(50,96,new KBAction(new byte[] {0x0d}, true)),//J
            new KeyPosition(51,97,new KBAction(new byte[] {0x0e}, true)),//K
            new KeyPosition(52,98,new KBAction(new byte[] {0x0f}, true)),//L
            new KeyPosition(53,99,new KBAction(new byte[] {0x33}, true)),//;
            new KeyPosition(54,100,new KBAction(new byte[] {0x34}, true)),//'
            new KeyPosition(55,101,new KBAction(new byte[] {0x32}, true)),//Backslash
            new KeyPosition(56,102,new KBAction(new byte[] {0x28}, true)),//Enter
            new KeyPosition(57,104,new KBAction(new byte[] {0x4b}, true)),//Page Up
            new KeyPosition(58,132,new KBAction(new byte[] {0xe1}, true)),//ShiftLeft
            new KeyPosition(59,134,new KBAction(new byte[] {0x1d}, true)),//Z
            new KeyPosition(60,135,new KBAction(new byte[] {0x1b}, true)),//X
            new KeyPosition(61,136,new KBAction(new byte[] {0x06}, true)),//C
            new KeyPosition(62,137,new KBAction(new byte[] {0x19}, true)),//V
            new KeyPosition(63,138,new KBAction(new byte[] {0x05}, true)),//B
            new KeyPosition(64,139,new KBAction(new byte[] {0x11}, true)),//N
            new KeyPosition(65,140,new KBAction(new byte[] {0x10}, true)),//M
            new KeyPosition(66,141,new KBAction(new byte[] {0x36}, true)),//,
            new KeyPosition(67,142,new KBAction(new byte[] {0x37}, true)),//.
            new KeyPosition(68,143,new KBAction(new byte[] {0x38}, true)),///
            new KeyPosition(69,144,new KBAction(new byte[] {0x87}, true)),//JPBackslash
            new KeyPosition(70,145,new KBAction(new byte[] {0xe5}, true)),//ShiftRight
            new KeyPosition(71,146,new KBAction(new byte[] {0x52}, true)),//Up
            new KeyPosition(72,147,new KBAction(new byte[] {0x4e}, true)),//Page Down
            new KeyPosition(73,153,new KBAction(new byte[] {0xe0}, true)),//ControlLeft
            new KeyPosition(74,154,new KBAction(new byte[] {0xe3}, true)),//Win Left
            new KeyPosition(75,155,new KBAction(new byte[] {0xe2}, true)),//AltLeft
            new KeyPosition(76,156,new KBAction(new byte[] {0x8b}, true)),//Muhenkan
            new KeyPosition(77,159,new KBAction(new byte[] {0x2c}, true)),//Space
            new KeyPosition(78,160,new KBAction(new byte[] {0x2c}, true)),//Space
            new KeyPosition(79,162,new KBAction(new byte[] {0x8a}, true)),//Henkan
            new KeyPosition(80,163,new KBAction(new byte[] {0xe6}, true)),//AltRight
            new KeyPosition(81,164,new KBBaseAction(new byte[] {0xfc,0x0c}, "Fn")),//Function
            new KeyPosition(82,165,new KBAction(new byte[] {0xe4}, true)),//ControlRigh
            new KeyPosition(83,166,new KBAction(new byte[] {0x50}, true)),//Left
            new KeyPosition(84,167,new KBAction(new byte[] {0x51}, true)),//Down
            new KeyPosition(85,168,new KBAction(new byte[] {0x4f}, true) )//Right
        };

        /// <summary>
        /// Returns the DeviceOffset of the first entry whose scancode bytes equal those of bk,
        /// scanning in the set's enumeration order. For example, an action with bytes {0xfc, 0x0c}
        /// matches the Fn entry, while {0xfc} alone matches nothing and yields 0.
        /// </summary>
        public static int GetKeyMatrixRaw(KBBaseAction bk)
        {
            // Linear scan over all entries with no index by scancode, so each call takes time in
            // proportion to the table size.
            foreach (var j in KeyMatrix)
            {
                // SequenceEqual needs the same length and the same bytes in the same order. The
                // cast throws InvalidCastException if an entry holds an action that is not a
                // KBBaseAction, and a null bk throws before any comparison. The two Space entries
                // share one code, so for that code only the entry enumerated first can be
                // returned.
                if (bk.Scancode.SequenceEqual(((KBBaseAction)j.KeyAction).Scancode))
                {
                    // Stops at the first match, so later entries with the same scancode are never
                    // checked.
                    return j.DeviceOffset;
                }
            }
            // 0 means no entry matched, and it comes back as an ordinary int with no separate
            // flag.
            return 0;
        }

        /// <summary>
        /// Builds a new list on each call, so callers can change it without touching the table.
        /// </summary>
        public static List<int> GetKeyIndexList()
        {
            List<int> l = new List<int>();
            // Order follows the set's enumeration order, not the index numbers written in the
            // table, and each offset is added as it stands, repeats included.
            foreach (var j in KeyMatrix)
            {
                l.Add(j.DeviceOffset);
            }
            return l;
        }

    }
}

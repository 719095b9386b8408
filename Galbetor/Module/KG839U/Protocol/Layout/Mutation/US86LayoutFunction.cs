/*
 * Holds a fixed table of key entries and offers lookups over it. Each entry pairs two position
 * numbers with a two-byte code and a display name. One lookup goes from a raw two-byte code to the
 * entry's DeviceOffset, and another goes from an action object to its Offset. Both scan the table
 * in enumeration order and return -1 when nothing matches. The other two methods list every
 * DeviceOffset or fetch the entry at a given enumeration position. Every method reads the one
 * static set, so a change to its contents shows up in all of them.
 */
using System.Collections.Generic;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Legion.Haller;
using System.Windows.Input;
using Galbetor.UI.KeyAction.Interface;

namespace Galbetor.Module.KG839U.Protocol.Layout.Mutation
{
    /// <summary>
    /// Static-only helper: no member needs an instance, and all state lives in KeyMatrix.
    /// </summary>
    public class US86LayoutFunction
    {
        /// <summary>
        /// Each entry passes the same number twice to KeyPosition, running from 0 to 88. The second
        /// code byte keeps apart entries that share a first byte, so {0x05, 0x0C} and {0x05, 0} are
        /// different entries, as are {0x04, 0x06} and {0x04, 0}. Names are empty, a literal, or a
        /// string fetched through Internationalization.FindString when the set is built. Some codes
        /// repeat: {0x4E, 0} appears once unnamed and once as "Page Down", and {0x01, 0x0C} "Gaming
        /// mode" appears twice. For such codes a lookup by code returns whichever entry the set
        /// yields first.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {

            new KeyPosition(0,0,new KBBaseAction(new byte[]{(byte)0x29, 0},"")),
            new KeyPosition(1,1,new KBBaseAction(new byte[]{(byte)0x3A, 2},Internationalization.FindString("sytemex.Keyboard.Profile1"))),
            new KeyPosition(2,2,new KBBaseAction(new byte[]{(byte)0x3B, 2},Internationalization.FindString("sytemex.Keyboard.Profile2"))),
            new KeyPosition(3,3,new KBBaseAction(new byte[]{(byte)0x3C, 2},Internationalization.FindString("sytemex.Keyboard.Profile3"))),
            new KeyPosition(4,4,new KBBaseAction(new byte[]{(byte)0x3D, 2},Internationalization.FindString("sytemex.Keyboard.Cycle"))),
            new KeyPosition(5,5,new KBBaseAction(new byte[]{(byte)0x3E, 0},"")),
            new KeyPosition(6,6,new KBBaseAction(new byte[]{(byte)0x3F, 0},"")),
            new KeyPosition(7,7,new KBBaseAction(new byte[]{(byte)0x40, 0},"")),
            new KeyPosition(8,8,new KBBaseAction(new byte[]{(byte)0x41, 0},"")),
            new KeyPosition(9,9,new KBBaseAction(new byte[]{(byte)0x05, 0x0C},Internationalization.FindString("Legion.Mouse.LightingNoOff"))),
            new KeyPosition(10,10,new KBBaseAction(new byte[]{(byte)0x04, 0x06},Internationalization.FindString("Legion.Keyboard.PreviouseTrack"))),
            new KeyPosition(11,11,new KBBaseAction(new byte[]{(byte)0x02, 0x06},Internationalization.FindString("Legion.Keyboard.PlayPause"))),
            new KeyPosition(12,12,new KBBaseAction(new byte[]{(byte)0x03, 0x06},Internationalization.FindString("Legion.Keyboard.NextTrack"))),
            new KeyPosition(13,13,new KBBaseAction(new byte[]{(byte)0x35, 0},"")),
            new KeyPosition(14,14,new KBBaseAction(new byte[]{(byte)0x1E, 0},"")),
            new KeyPosition(15,15,new KBBaseAction(new byte[]{(byte)0x1F, 0},"")),
            new KeyPosition(16,16,new KBBaseAction(new byte[]{(byte)0x20, 0},"")),
            new KeyPosition(17,17,new KBBaseAction(new byte[]{(byte)0x21, 0},"")),
            new KeyPosition(18,18,new KBBaseAction(new byte[]{(byte)0x22, 0},"")),
            new KeyPosition(19,19,new KBBaseAction(new byte[]{(byte)0x23, 0},"")),
            new KeyPosition(20,20,new KBBaseAction(new byte[]{(byte)0x24, 0},"")),
            new KeyPosition(21,21,new KBBaseAction(new byte[]{(byte)0x25, 0},"")),
           new KeyPosition(22,22,new KBBaseAction(new byte[]{(byte)0x26, 0},"")),
            new KeyPosition(23,23,new KBBaseAction(new byte[]{(byte)0x27, 0},"")),
            new KeyPosition(24,24,new KBBaseAction(new byte[]{(byte)0x2D, 0},"")),
            new KeyPosition(25,25,new KBBaseAction(new byte[]{(byte)0x2E, 0},"")),
            new KeyPosition(26,26,new KBBaseAction(new byte[]{(byte)0x89, 0},"")),
            new KeyPosition(27,27,new KBBaseAction(new byte[]{(byte)0x2A, 0},"")),
            new KeyPosition(28,28,new KBBaseAction(new byte[]{(byte)0x49, 0},"Insert")),
            new KeyPosition(29,29,new KBBaseAction(new byte[]{(byte)0x2B, 0},"")),
            new KeyPosition(30,30,new KBBaseAction(new byte[]{(byte)0x14, 0},"")),
            new KeyPosition(31,31,new KBBaseAction(new byte[]{(byte)0x1A, 0},"")),
            new KeyPosition(32,32,new KBBaseAction(new byte[]{(byte)0x08, 0},"")),
            new KeyPosition(33,33,new KBBaseAction(new byte[]{(byte)0x15, 0},"")),
            new KeyPosition(34,34,new KBBaseAction(new byte[]{(byte)0x17, 0},"")),
            new KeyPosition(35,35,new KBBaseAction(new byte[]{(byte)0x1C, 0},"")),
            new KeyPosition(36,36,new KBBaseAction(new byte[]{(byte)0x18, 0},"")),
            new KeyPosition(37,37,new KBBaseAction(new byte[]{(byte)0x0C, 0},"")),
            new KeyPosition(38,38,new KBBaseAction(new byte[]{(byte)0x12, 0},"")),
            new KeyPosition(39,39,new KBBaseAction(new byte[]{(byte)0x13, 0},"")),
            new KeyPosition(40,40,new KBBaseAction(new byte[]{(byte)0x2F, 0},"")),
            new KeyPosition(41,41,new KBBaseAction(new byte[]{(byte)0x30, 0},"")),
            new KeyPosition(42,42,new KBBaseAction(new byte[]{(byte)0x47, 0},"Scroll Lock")),
            new KeyPosition(43,43,new KBBaseAction(new byte[]{(byte)0x39, 0},"")),
            new KeyPosition(44,44,new KBBaseAction(new byte[]{(byte)0x04, 0},"")),
            new KeyPosition(45,45,new KBBaseAction(new byte[]{(byte)0x16, 0},"")),
            new KeyPosition(46,46,new KBBaseAction(new byte[]{(byte)0x07, 0},"")),
            new KeyPosition(47,47,new KBBaseAction(new byte[]{(byte)0x09, 0},"")),
            new KeyPosition(48,48,new KBBaseAction(new byte[]{(byte)0x0A, 0},"")),
            new KeyPosition(49,49,new KBBaseAction(new byte[]{(byte)0x0B, 0},"")),
            new KeyPosition(50,50,new KBBaseAction(new byte[]{(byte)0x0D, 0},"")),
            new KeyPosition(51,51,new KBBaseAction(new byte[]{(byte)0x0E, 0},"")),
            new KeyPosition(52,52,new KBBaseAction(new byte[]{(byte)0x0F, 0},"")),
            new KeyPosition(53,53,new KBBaseAction(new byte[]{(byte)0x33, 0},"")),
            new KeyPosition(54,54,new KBBaseAction(new byte[]{(byte)0x34, 0},"")),
            new KeyPosition(55,55,new KBBaseAction(new byte[]{(byte)0x32, 0},"")),
            new KeyPosition(56,56,new KBBaseAction(new byte[]{(byte)0x28, 0},"")),
            new KeyPosition(57, 57,new KBBaseAction(new byte[]{(byte)0x48, 0},"Pause")),
            new KeyPosition(58, 58,new KBBaseAction(new byte[]{(byte)0xE1, 8},"")),
            new KeyPosition(59, 59,new KBBaseAction(new byte[]{(byte)0x1D, 0},"")),//Z
            new KeyPosition(60, 60,new KBBaseAction(new byte[]{(byte)0x1B, 0},"")),
            new KeyPosition(61, 61,new KBBaseAction(new byte[]{(byte)0x06, 0},"")),
            new KeyPosition(62, 62,new KBBaseAction(new byte[]{(byte)0x19, 0},"")),
            new KeyPosition(63, 63,new KBBaseAction(new byte[]{(byte)0x05, 0},"")),
            new KeyPosition(64, 64,new KBBaseAction(new byte[]{(byte)0x11, 0},"")),
            new KeyPosition(65, 65,new KBBaseAction(new byte[]{(byte)0x10, 0},"")),
            new KeyPosition(66, 66,new KBBaseAction(new byte[]{(byte)0x36, 0},"")),
            new KeyPosition(67, 67,new KBBaseAction(new byte[]{(byte)0x37, 0},"")),
            new KeyPosition(68, 68,new KBBaseAction(new byte[]{(byte)0x38, 0},"")),
            new KeyPosition(69, 69,new KBBaseAction(new byte[]{(byte)0x87, 0},"")),
            new KeyPosition(70, 70,new KBBaseAction(new byte[]{(byte)0xE5, 8},"")),
            new KeyPosition(71, 71,new KBBaseAction(new byte[]{(byte)0x4B, 0},"Page Up")),
            new KeyPosition(72, 72,new KBBaseAction(new byte[]{(byte)0x4E, 0},"")),
            new KeyPosition(73, 73,new KBBaseAction(new byte[]{(byte)0xE0, 8},"")),
            new KeyPosition(74, 74,new KBBaseAction(new byte[]{(byte)0xE3, 8},"")),
            new KeyPosition(75, 75,new KBBaseAction(new byte[]{(byte)0xE2, 8},"")),
            new KeyPosition(76, 76,new KBBaseAction(new byte[]{(byte)0x8B, 0},"")),
            new KeyPosition(77, 77,new KBBaseAction(new byte[]{(byte)0x01, 0x0C},"Gaming mode")),
            new KeyPosition(78, 78,new KBBaseAction(new byte[]{(byte)0x01, 0x0C},"Gaming mode")),
            new KeyPosition(79, 79,new KBBaseAction(new byte[]{(byte)0x8A, 0},"")),
            new KeyPosition(80, 80,new KBBaseAction(new byte[]{(byte)0xE6, 8},"")),
            new KeyPosition(81, 81,new KBBaseAction(new byte[]{(byte)0xFC, 12},"")),
            new KeyPosition(82, 82,new KBBaseAction(new byte[]{(byte)0xE4, 8},"")),
            new KeyPosition(83, 83,new KBBaseAction(new byte[]{(byte)0x4A, 0},"Home")),
            new KeyPosition(84, 84,new KBBaseAction(new byte[]{(byte)0x4E, 0},"Page Down")),
            new KeyPosition(85, 85,new KBBaseAction(new byte[]{(byte)0x4D, 0},"End")),
            new KeyPosition(86, 86,new KBBaseAction(new byte[]{(byte)0x07, 0x06},"")),
            new KeyPosition(87, 87,new KBBaseAction(new byte[]{(byte)0x06, 0x06},"")),
            new KeyPosition(88, 88,new KBBaseAction(new byte[]{(byte)0x08, 0x06},"")),

        };


        /// <summary>
        /// Maps a raw code to the DeviceOffset of the first entry whose two code bytes both match.
        /// bytes must have at least two elements, and anything past the second is ignored. With
        /// {0x3A, 2} it returns the DeviceOffset of the entry built from 1, while {0x3A, 0} matches
        /// nothing and gives -1.
        /// </summary>
        public static int GetKeyMatrixRaw(byte[] bytes)
        {
            foreach (var key in KeyMatrix)
            {
                // The as-cast relies on every entry's action being a KBBaseAction, which holds for
                // all entries built above. An entry of another action type would make the cast
                // yield null and the Scancode access throw.
                if (bytes[0] == (key.KeyAction as KBBaseAction).Scancode[0] &&
                    bytes[1] == (key.KeyAction as KBBaseAction).Scancode[1])
                {
                    return key.DeviceOffset;
                }
            }

            // -1 means no entry carries that code, so callers must check for it before using the
            // result as an offset.
            return -1;
        }

        /// <summary>
        /// Reverse lookup from an action to the matching entry's Offset, not its DeviceOffset as
        /// the byte overload returns. An entry matches only when both Equals and Name agree, so an
        /// action whose Name differs from the entry's gives -1 even when Equals is true.
        /// </summary>
        public static int GetKeyMatrixRaw(IBareButtonAction bk)
        {
            foreach (var key in KeyMatrix)
            {
                // Equals is called on the argument, so bk's own Equals decides the first test.
                // While the set has entries, a null bk throws here instead of returning -1.
                if (bk.Equals(key.KeyAction) && bk.Name == key.KeyAction.Name)
                {
                    return key.Offset;
                }
            }

            return -1;
        }

        /// <summary>
        /// Builds a new list with one DeviceOffset per entry, in enumeration order. Position i in
        /// the list matches the entry GetButtonAction(i) returns, as long as the set is not changed
        /// in between.
        /// </summary>
        public static List<int> GetKeyIndexList()
        {
            List<int> ret = new List<int>();
            foreach (var key in KeyMatrix)
            {
                ret.Add(key.DeviceOffset);
            }

            return ret;
        }

        /// <summary>
        /// Returns the entry at position index in the set's enumeration, counting from 0. A
        /// negative index, or one at or past the number of entries, returns null.
        /// </summary>
        public static KeyPosition GetButtonAction(int index)
        {
            KeyPosition ret = null;
            // The counter walks alongside the foreach because a set has no indexer.
            int curentIndex = 0;
            foreach (var key in KeyMatrix)
            {
                if (curentIndex == index)
                {
                    return key;
                }

                curentIndex++;
            }

            // Reached only when the loop ends before reaching index, so ret is still null.
            return ret;
        }
    }
}

/*
 * Holds a fixed table that links each key position of one keyboard layout to the scancode bytes it
 * sends, and answers two lookups against it. GetKeyMatrixRaw maps a scancode sequence back to the
 * DeviceOffset of the first matching entry, and GetKeyIndexList collects the DeviceOffset of every
 * entry. Both methods only read the shared static KeyMatrix set, so any change made to that public
 * field shows up in their next call. No setup call is needed, since the static initializer fills
 * the set before first use.
 */
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;
using System.Linq;

namespace Galbetor.Module.KG839F.Protocol.Layout.Mutation
{

    public class US86LayoutTrigger
    {
        /// <summary>
        /// Each entry pairs two position numbers with the action it sends, and all but the Fn entry
        /// use a KBAction built from one scancode byte with the flag set to true. As a public
        /// static field, it is shared by every caller and can be replaced or edited from outside.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
        {
            new KeyPosition(0,4,new KBAction(new byte[]{0x29}, true )),//Esc
            new KeyPosition(1,6,new KBAction(new byte[]{0x3a}, true )),//F1
            new KeyPosition(2,7,new KBAction(new byte[]{0x3B}, true )),
            new KeyPosition(3,8,new KBAction(new byte[]{0x3C}, true )),
            new KeyPosition(4,9,new KBAction(new byte[]{0x3D}, true )),
            new KeyPosition(5,10,new KBAction(new byte[]{0x3E}, true )),
            new KeyPosition(6,11,new KBAction(new byte[]{0x3F}, true )),
            new KeyPosition(7,12,new KBAction(new byte[]{0x40}, true )),
            new KeyPosition(8,13,new KBAction(new byte[]{0x41}, true )),
            new KeyPosition(9,14,new KBAction(new byte[]{0x42}, true )),
            new KeyPosition(10,15,new KBAction(new byte[]{0x43}, true )),
            new KeyPosition(11,16,new KBAction(new byte[]{0x44}, true )),
            new KeyPosition(12,17,new KBAction(new byte[]{0x45}, true )),
            new KeyPosition(13,25,new KBAction(new byte[]{0x35}, true )),//`
            new KeyPosition(14,26,new KBAction(new byte[]{0x1E}, true )),//1
            new KeyPosition(15,27,new KBAction(new byte[]{0x1F}, true )),
            new KeyPosition(16,28,new KBAction(new byte[]{0x20}, true )),
            new KeyPosition(17,29,new KBAction(new byte[]{0x21}, true )),
            new KeyPosition(18,30,new KBAction(new byte[]{0x22}, true )),
            new KeyPosition(19,31,new KBAction(new byte[]{0x23}, true )),
            new KeyPosition(20,32,new KBAction(new byte[]{0x24}, true )),
            new KeyPosition(21,33,new KBAction(new byte[]{0x25}, true )),
            new KeyPosition(22,34,new KBAction(new byte[]{0x26}, true )),
            new KeyPosition(23,35,new KBAction(new byte[]{0x27}, true )),
            new KeyPosition(24,36,new KBAction(new byte[]{0x2D}, true )),
            new KeyPosition(25,37,new KBAction(new byte[]{0x2E}, true )),
            new KeyPosition(26,38,new KBAction(new byte[]{0x89}, true )),
            new KeyPosition(27,39,new KBAction(new byte[]{0x2A}, true )),
            new KeyPosition(28,40,new KBAction(new byte[]{0x46}, true )),//PrintScreen
            new KeyPosition(29,68,new KBAction(new byte[]{0x2b}, true )),//Tab
            new KeyPosition(30,69,new KBAction(new byte[]{0x14}, true )),//Q
            new KeyPosition(31,70,new KBAction(new byte[]{0x1A}, true )),
            new KeyPosition(32,71,new KBAction(new byte[]{0x08}, true )),
            new KeyPosition(33,72,new KBAction(new byte[]{0x15}, true )),
            new KeyPosition(34,73,new KBAction(new byte[]{0x17}, true )),
            new KeyPosition(35,74,new KBAction(new byte[]{0x1C}, true )),
            new KeyPosition(36,75,new KBAction(new byte[]{0x18}, true )),
            new KeyPosition(37,76,new KBAction(new byte[]{0x0C}, true )),
            new KeyPosition(38,77,new KBAction(new byte[]{0x12}, true )),
            new KeyPosition(39,78,new KBAction(new byte[]{0x13}, true )),
            new KeyPosition(40,79,new KBAction(new byte[]{0x2F}, true )),
            new KeyPosition(41,80,new KBAction(new byte[]{0x30}, true )),
            new KeyPosition(42,83,new KBAction(new byte[]{0x4C}, true )),//del
            new KeyPosition(43,89,new KBAction(new byte[]{0x39}, true )),//CAPS
            new KeyPosition(44,90,new KBAction(new byte[]{0x4}, true )),
            new KeyPosition(45,91,new KBAction(new byte[]{0x16}, true )),
            new KeyPosition(46,92,new KBAction(new byte[]{0x07}, true )),
            new KeyPosition(47,93,new KBAction(new byte[]{0x09}, true )),
            new KeyPosition(48,94,new KBAction(new byte[]{0x0A}, true )),
            new KeyPosition(49,95,new KBAction(new byte[]{0x0B}, true )),
            new KeyPosition(50,96,new KBAction(new byte[]{0x0D}, true )),
            new KeyPosition(51,97,new KBAction(new byte[]{0x0E}, true )),
            new KeyPosition(52,98,new KBAction(new byte[]{0x0F}, true )),
            new KeyPosition(53,99,new KBAction(new byte[]{0x33}, true )),//;
            new KeyPosition(54,100,new KBAction(new byte[]{0x34}, true )),//'
            new KeyPosition(55,101,new KBAction(new byte[]{0x32}, true )),//#
            new KeyPosition(56,102,new KBAction(new byte[]{0x28}, true )),//⏎
            new KeyPosition(57,104,new KBAction(new byte[]{0x4B}, true )),//Pageup
            new KeyPosition(58,132,new KBAction(new byte[]{0xE1}, true )),//LShift
            new KeyPosition(59,134,new KBAction(new byte[]{0x1D}, true )),//Z
            new KeyPosition(60,135,new KBAction(new byte[]{0x1B}, true )),
            new KeyPosition(61,136,new KBAction(new byte[]{0x06}, true )),
            new KeyPosition(62,137,new KBAction(new byte[]{0x19}, true )),
            new KeyPosition(63,138,new KBAction(new byte[]{0x05}, true )),
            new KeyPosition(64,139,new KBAction(new byte[]{0x11}, true )),
            new KeyPosition(65,140,new KBAction(new byte[]{0x10}, true )),
            new KeyPosition(66,141,new KBAction(new byte[]{0x36}, true )),
            new KeyPosition(67,142,new KBAction(new byte[]{0x37}, true )),
            new KeyPosition(68,143,new KBAction(new byte[]{0x38}, true )),
            new KeyPosition(69,144,new KBAction(new byte[]{0x87}, true )),
            new KeyPosition(70,145,new KBAction(new byte[]{0xE5}, true )),//RShift
            new KeyPosition(71,146,new KBAction(new byte[]{0x52}, true )),//上
            new KeyPosition(72,147,new KBAction(new byte[]{0x4E}, true )),//PageDown
            new KeyPosition(73,153,new KBAction(new byte[]{0xE0}, true )),//LCtrl
            new KeyPosition(74,154,new KBAction(new byte[]{0xE3}, true )),//Windows
            new KeyPosition(75,155,new KBAction(new byte[]{0xE2}, true )),//LAlt
            new KeyPosition(76,156,new KBAction(new byte[]{0x8B}, true )),//[無変換]
            new KeyPosition(77,159,new KBAction(new byte[]{0x2C}, true )),//space
            new KeyPosition(78,160,new KBAction(new byte[]{0x2C}, true )),//space
            new KeyPosition(79,162,new KBAction(new byte[]{0x8A}, true )),//[変換]
            new KeyPosition(80,163,new KBAction(new byte[]{0xE6}, true )),//RAlt
            new KeyPosition(81,164,new KBBaseAction(new byte[]{0xFC,0x0C}, "Fn" )),//Fn
            new KeyPosition(82,165,new KBAction(new byte[]{0xe4}, true )),//RCtrl
            new KeyPosition(83,166,new KBAction(new byte[]{0x50}, true )),
            new KeyPosition(84,167,new KBAction(new byte[]{0x51}, true )),
            new KeyPosition(85,168,new KBAction(new byte[]{0x4f}, true )),
        };

        /// <summary>
        /// Scans the set linearly and compares whole byte sequences, length included. A one-byte
        /// query never matches the two-byte Fn entry, and a two-byte query never matches a one-byte
        /// entry even if its first byte is equal. A null bk throws on the Scancode access.
        /// </summary>
        public static int GetKeyMatrixRaw(KBBaseAction bk)
        {
            foreach (var item in KeyMatrix)
            {
                // Every stored action is cast to KBBaseAction to reach its Scancode, and
                // SequenceEqual compares element by element in order.
                if(bk.Scancode.SequenceEqual(((KBBaseAction)item.KeyAction).Scancode))
                {
                    return item.DeviceOffset;
                }
            }
            // No entry matched, so 0 is returned as the not-found value; callers get no other
            // signal of the miss.
            return 0;
        }
        /// <summary>
        /// Builds a new list on each call, so callers may change it without touching KeyMatrix.
        /// </summary>
        public static List<int> GetKeyIndexList()
        {
            List<int> keyMatrixIndexs = new List<int>();
            // One DeviceOffset is added per set entry, in the set's enumeration order and with no
            // deduplication, so an offset shared by several entries appears more than once.
            foreach (var item in KeyMatrix)
            {
                 keyMatrixIndexs.Add(item.DeviceOffset);
            }
            return keyMatrixIndexs;
        }
    }
}

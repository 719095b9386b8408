/*
 * Holds a static table that pairs each layout entry with the key action it sends, and answers two
 * lookups against it: the device offset for an action's scancode bytes, and the device offsets of
 * every entry. Both methods enumerate the same shared, publicly writable set, so any change to it
 * changes both results. Their order follows HashSet enumeration, which the set does not define.
 */
using System.Collections.Generic;
using System.Linq;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG839US.Protocol.Layout.Mutation
{
    public class US86LayoutTrigger
    {
        /// <summary>
        /// The initializer lists 84 entries, each built from two integers and a key action. Most
        /// actions are single-byte KBAction values; two use KBBaseAction with a two-byte scancode
        /// and a label. Lookups compare entries only by their action's Scancode bytes, so entries
        /// with identical bytes, such as the ones built with 75 and 76, cannot be told apart by
        /// GetKeyMatrixRaw.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
        {
            new KeyPosition(0, 4, new KBAction(new byte[] { 0x29 }, true)),
            new KeyPosition(1, 6, new KBAction(new byte[] { 0x3A }, true)),
            new KeyPosition(2, 7, new KBAction(new byte[] { 0x3B }, true)),
            new KeyPosition(3, 8, new KBAction(new byte[] { 0x3C }, true)),
            new KeyPosition(4, 9, new KBAction(new byte[] { 0x3D }, true)),
            new KeyPosition(5, 10, new KBAction(new byte[] { 0x3E }, true)),
            new KeyPosition(6, 11, new KBAction(new byte[] { 0x3F }, true)),
            new KeyPosition(7, 12, new KBAction(new byte[] { 0x40 }, true)),
            new KeyPosition(8, 13, new KBAction(new byte[] { 0x41 }, true)),
            new KeyPosition(9, 14, new KBAction(new byte[] { 0x42 }, true)),
            new KeyPosition(10, 15, new KBAction(new byte[] { 0x43 }, true)),
            new KeyPosition(11, 16, new KBAction(new byte[] { 0x44 }, true)),
            new KeyPosition(12, 17, new KBAction(new byte[] { 0x45 }, true)),
            new KeyPosition(13, 25, new KBAction(new byte[] { 0x35 }, true)),
            new KeyPosition(14, 26, new KBAction(new byte[] { 0x1E }, true)),
            new KeyPosition(15, 27, new KBAction(new byte[] { 0x1F }, true)),
            new KeyPosition(16, 28, new KBAction(new byte[] { 0x20 }, true)),
            new KeyPosition(17, 29, new KBAction(new byte[] { 0x21 }, true)),
            new KeyPosition(18, 30, new KBAction(new byte[] { 0x22 }, true)),
            new KeyPosition(19, 31, new KBAction(new byte[] { 0x23 }, true)),
            new KeyPosition(20, 32, new KBAction(new byte[] { 0x24 }, true)),
            new KeyPosition(21, 33, new KBAction(new byte[] { 0x25 }, true)),
            new KeyPosition(22, 34, new KBAction(new byte[] { 0x26 }, true)),
            new KeyPosition(23, 35, new KBAction(new byte[] { 0x27 }, true)),
            new KeyPosition(24, 36, new KBAction(new byte[] { 0x2D }, true)),
            new KeyPosition(25, 37, new KBAction(new byte[] { 0x2E }, true)),
            new KeyPosition(26, 39, new KBAction(new byte[] { 0x2A }, true)),
            new KeyPosition(27, 40, new KBAction(new byte[] { 0x46 }, true)),
            new KeyPosition(28, 68, new KBAction(new byte[] { 0x2B }, true)),
            new KeyPosition(29, 69, new KBAction(new byte[] { 0x14 }, true)),
            new KeyPosition(30, 70, new KBAction(new byte[] { 0x1A }, true)),
            new KeyPosition(31, 71, new KBAction(new byte[] { 0x08 }, true)),
            new KeyPosition(32, 72, new KBAction(new byte[] { 0x15 }, true)),
            new KeyPosition(33, 73, new KBAction(new byte[] { 0x17 }, true)),
            new KeyPosition(34, 74, new KBAction(new byte[] { 0x1C }, true)),
            new KeyPosition(35, 75, new KBAction(new byte[] { 0x18 }, true)),
            new KeyPosition(36, 76, new KBAction(new byte[] { 0x0C }, true)),
            new KeyPosition(37, 77, new KBAction(new byte[] { 0x12 }, true)),
            new KeyPosition(38, 78, new KBAction(new byte[] { 0x13 }, true)),
            new KeyPosition(39, 79, new KBAction(new byte[] { 0x2F }, true)),
            new KeyPosition(40, 80, new KBAction(new byte[] { 0x30 }, true)),
            new KeyPosition(41, 81, new KBAction(new byte[] { 0x31 }, true)),
            new KeyPosition(42, 83, new KBAction(new byte[] { 0x4C }, true)),
            new KeyPosition(43, 89, new KBAction(new byte[] { 0x39 }, true)),
            new KeyPosition(44, 90, new KBAction(new byte[] { 0x04 }, true)),
            new KeyPosition(45, 91, new KBAction(new byte[] { 0x16 }, true)),
            new KeyPosition(46, 92, new KBAction(new byte[] { 0x07 }, true)),
            new KeyPosition(47, 93, new KBAction(new byte[] { 0x09 }, true)),
            new KeyPosition(48, 94, new KBAction(new byte[] { 0x0A }, true)),
            new KeyPosition(49, 95, new KBAction(new byte[] { 0x0B }, true)),
            new KeyPosition(50, 96, new KBAction(new byte[] { 0x0D }, true)),
            new KeyPosition(51, 97, new KBAction(new byte[] { 0x0E }, true)),
            new KeyPosition(52, 98, new KBAction(new byte[] { 0x0F }, true)),
            new KeyPosition(53, 99, new KBAction(new byte[] { 0x33 }, true)),
            new KeyPosition(54, 100, new KBAction(new byte[] { 0x34 }, true)),
            new KeyPosition(55, 102, new KBAction(new byte[] { 0x28 }, true)),
            new KeyPosition(56, 104, new KBAction(new byte[] { 0x4B }, true)),
            new KeyPosition(57, 132, new KBAction(new byte[] { 0xE1 }, true)),
            new KeyPosition(58, 134, new KBAction(new byte[] { 0x1D }, true)),
            new KeyPosition(59, 135, new KBAction(new byte[] { 0x1B }, true)),
            new KeyPosition(60, 136, new KBAction(new byte[] { 0x06 }, true)),
            new KeyPosition(61, 137, new KBAction(new byte[] { 0x19 }, true)),
            new KeyPosition(62, 138, new KBAction(new byte[] { 0x05 }, true)),
            new KeyPosition(63, 139, new KBAction(new byte[] { 0x11 }, true)),
            new KeyPosition(64, 140, new KBAction(new byte[] { 0x10 }, true)),
            new KeyPosition(65, 141, new KBAction(new byte[] { 0x36 }, true)),
            new KeyPosition(66, 142, new KBAction(new byte[] { 0x37 }, true)),
            new KeyPosition(67, 143, new KBAction(new byte[] { 0x38 }, true)),
            new KeyPosition(68, 145, new KBAction(new byte[] { 0xE5 }, true)),
            new KeyPosition(69, 146, new KBAction(new byte[] { 0x52 }, true)),
            new KeyPosition(70, 147, new KBAction(new byte[] { 0x4E }, true)),
            new KeyPosition(71, 153, new KBAction(new byte[] { 0xE0 }, true)),
            new KeyPosition(72, 154, new KBAction(new byte[] { 0xE3 }, true)),
            new KeyPosition(73, 155, new KBAction(new byte[] { 0xE2 }, true)),
            new KeyPosition(74, 156, new KBBaseAction(new byte[] { 0xBB, 0xBB }, "")),
            new KeyPosition(75, 159, new KBAction(new byte[] { 0x2C }, true)),
            new KeyPosition(76, 160, new KBAction(new byte[] { 0x2C }, true)),
            new KeyPosition(77, 162, new KBAction(new byte[] { 0xE6 }, true)),
            new KeyPosition(78, 163, new KBBaseAction(new byte[] { 0xFC, 0x0C }, "Fn")),
            new KeyPosition(79, 164, new KBAction(new byte[] { 0x65 }, true)),
            new KeyPosition(80, 165, new KBAction(new byte[] { 0xE4 }, true)),
            new KeyPosition(81, 166, new KBAction(new byte[] { 0x50 }, true)),
            new KeyPosition(82, 167, new KBAction(new byte[] { 0x51 }, true)),
            new KeyPosition(83, 168, new KBAction(new byte[] { 0x4F }, true))
        };

        /// <summary>
        /// Finds the device offset for an action by comparing its Scancode byte for byte against
        /// each entry's and returning at the first match. For example, an action whose Scancode is
        /// the single byte 0x3A matches the entry listed with that byte and yields that entry's
        /// DeviceOffset. A null bk throws NullReferenceException on the first comparison, as long
        /// as the set is not empty.
        /// </summary>
        public static int GetKeyMatrixRaw(KBBaseAction bk)
        {
            // With duplicate scancodes, which entry is reached first depends on set enumeration
            // order, so the offset returned for them is not fixed by the order of the initializer.
            foreach (var kp in KeyMatrix)
            {
                // Each entry's action is cast to KBBaseAction to reach its Scancode, so an entry
                // whose action is not a KBBaseAction makes this cast throw InvalidCastException
                // rather than being skipped. SequenceEqual matches only on equal length and equal
                // bytes in the same order.
                if (bk.Scancode.SequenceEqual(((KBBaseAction)kp.KeyAction).Scancode))
                    return kp.DeviceOffset;
            }

            // Reached when no entry matches, including when the set is empty, so callers must
            // treat 0 as the no-match result.
            return 0;
        }

        /// <summary>
        /// Builds a new list holding each entry's DeviceOffset, one per set element in enumeration
        /// order. Repeated offsets are kept, and the caller may change the list without touching
        /// KeyMatrix.
        /// </summary>
        public static List<int> GetKeyIndexList()
        {
            List<int> result = new List<int>();
            foreach (var kp in KeyMatrix)
            {
                result.Add(kp.DeviceOffset);
            }

            // An empty set yields an empty list, not null.
            return result;
        }
    }
}

/*
 * Holds a fixed static table that pairs each key of the US86 layout with two numbers and the key
 * action it produces, and answers two lookups over that table. GetKeyMatrixRaw goes from an
 * action's scancode bytes to a device offset, and GetKeyIndexList lists every device offset in the
 * table. Both methods only read the shared static KeyMatrix set and nothing here changes it. The
 * field is public and mutable, so any caller that adds or removes entries changes what both
 * methods return.
 */
using System.Collections.Generic;
using System.Linq;

using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG837URJP.Protocol.Layout.Mutation
{
    #region CLASS [US86LayoutTrigger]
    /// <summary>
    /// Each entry in KeyMatrix pairs two numbers with an action. The first number runs from 0 to 85
    /// in listing order. The second rises with gaps, for example 4 then 6 and 17 then 25, so it
    /// cannot be computed from the first and must be looked up. Every action is a one-byte KBAction
    /// except the entry listed 81st, a KBBaseAction with two scancode bytes labelled Fn. The
    /// entries listed 77 and 78 carry the same scancode byte.
    /// </summary>
    public class US86LayoutTrigger
    {
        #region FIELD [KeyMatrix]
        /// <summary>
        /// The key matrix or code index mapping.
        /// The overal key index order, off by 4 bytes in this protocol.
        /// zero to four byte is reserved.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            new KeyPosition(0, 4, new KBAction(new byte[] { 0x29 }, true))
            , new KeyPosition(1, 6, new KBAction(new byte[] { 0x3a }, true))
            , new KeyPosition(2, 7, new KBAction(new byte[] { 0x3b }, true))
            , new KeyPosition(3, 8, new KBAction(new byte[] { 0x3c }, true))
            , new KeyPosition(4, 9, new KBAction(new byte[] { 0x3d }, true))
            , new KeyPosition(5, 10, new KBAction(new byte[] { 0x3e }, true))
            , new KeyPosition(6, 11, new KBAction(new byte[] { 0x3f }, true))
            , new KeyPosition(7, 12, new KBAction(new byte[] { 0x40 }, true))
            , new KeyPosition(8, 13, new KBAction(new byte[] { 0x41 }, true))
            , new KeyPosition(9, 14, new KBAction(new byte[] { 0x42 }, true))
            , new KeyPosition(10, 15, new KBAction(new byte[] { 0x43 }, true))
            , new KeyPosition(11, 16, new KBAction(new byte[] { 0x44 }, true))
            , new KeyPosition(12, 17, new KBAction(new byte[] { 0x45 }, true))
            , new KeyPosition(13, 25, new KBAction(new byte[] { 0x35 }, true))
            , new KeyPosition(14, 26, new KBAction(new byte[] { 0x1e }, true))
            , new KeyPosition(15, 27, new KBAction(new byte[] { 0x1f }, true))
            , new KeyPosition(16, 28, new KBAction(new byte[] { 0x20 }, true))
            , new KeyPosition(17, 29, new KBAction(new byte[] { 0x21 }, true))
            , new KeyPosition(18, 30, new KBAction(new byte[] { 0x22 }, true))
            , new KeyPosition(19, 31, new KBAction(new byte[] { 0x23 }, true))
            , new KeyPosition(20, 32, new KBAction(new byte[] { 0x24 }, true))
            , new KeyPosition(21, 33, new KBAction(new byte[] { 0x25 }, true))
            , new KeyPosition(22, 34, new KBAction(new byte[] { 0x26 }, true))
            , new KeyPosition(23, 35, new KBAction(new byte[] { 0x27 }, true))
            , new KeyPosition(24, 36, new KBAction(new byte[] { 0x2d }, true))
            , new KeyPosition(25, 37, new KBAction(new byte[] { 0x2e }, true))
            , new KeyPosition(26, 38, new KBAction(new byte[] { 0x89 }, true))
            , new KeyPosition(27, 39, new KBAction(new byte[] { 0x2a }, true))
            , new KeyPosition(28, 40, new KBAction(new byte[] { 0x46 }, true))
            , new KeyPosition(29, 68, new KBAction(new byte[] { 0x2b }, true))
            , new KeyPosition(30, 69, new KBAction(new byte[] { 0x14 }, true))
            , new KeyPosition(31, 70, new KBAction(new byte[] { 0x1a }, true))
            , new KeyPosition(32, 71, new KBAction(new byte[] { 0x8 }, true))
            , new KeyPosition(33, 72, new KBAction(new byte[] { 0x15 }, true))
            , new KeyPosition(34, 73, new KBAction(new byte[] { 0x17 }, true))
            , new KeyPosition(35, 74, new KBAction(new byte[] { 0x1c }, true))
            , new KeyPosition(36, 75, new KBAction(new byte[] { 0x18 }, true))
            , new KeyPosition(37, 76, new KBAction(new byte[] { 0xc }, true))
            , new KeyPosition(38, 77, new KBAction(new byte[] { 0x12 }, true))
            , new KeyPosition(39, 78, new KBAction(new byte[] { 0x13 }, true))
            , new KeyPosition(40, 79, new KBAction(new byte[] { 0x2f }, true))
            , new KeyPosition(41, 80, new KBAction(new byte[] { 0x30 }, true))
            , new KeyPosition(42, 83, new KBAction(new byte[] { 0x4c }, true))
            , new KeyPosition(43, 89, new KBAction(new byte[] { 0x39 }, true))
            , new KeyPosition(44, 90, new KBAction(new byte[] { 0x4 }, true))
            , new KeyPosition(45, 91, new KBAction(new byte[] { 0x16 }, true))
            , new KeyPosition(46, 92, new KBAction(new byte[] { 0x7 }, true))
            , new KeyPosition(47, 93, new KBAction(new byte[] { 0x9 }, true))
            , new KeyPosition(48, 94, new KBAction(new byte[] { 0xa }, true))
            , new KeyPosition(49, 95, new KBAction(new byte[] { 0xb }, true))
            , new KeyPosition(50, 96, new KBAction(new byte[] { 0xd }, true))
            , new KeyPosition(51, 97, new KBAction(new byte[] { 0xe }, true))
            , new KeyPosition(52, 98, new KBAction(new byte[] { 0xf }, true))
            , new KeyPosition(53, 99, new KBAction(new byte[] { 0x33 }, true))
            , new KeyPosition(54, 100, new KBAction(new byte[] { 0x34 }, true))
            , new KeyPosition(55, 101, new KBAction(new byte[] { 0x32 }, true))
            , new KeyPosition(56, 102, new KBAction(new byte[] { 0x28 }, true))
            , new KeyPosition(57, 104, new KBAction(new byte[] { 0x4b }, true))
            , new KeyPosition(58, 132, new KBAction(new byte[] { 0xe1 }, true))
            , new KeyPosition(59, 134, new KBAction(new byte[] { 0x1d }, true))
            , new KeyPosition(60, 135, new KBAction(new byte[] { 0x1b }, true))
            , new KeyPosition(61, 136, new KBAction(new byte[] { 0x6 }, true))
            , new KeyPosition(62, 137, new KBAction(new byte[] { 0x19 }, true))
            , new KeyPosition(63, 138, new KBAction(new byte[] { 0x5 }, true))
            , new KeyPosition(64, 139, new KBAction(new byte[] { 0x11 }, true))
            , new KeyPosition(65, 140, new KBAction(new byte[] { 0x10 }, true))
            , new KeyPosition(66, 141, new KBAction(new byte[] { 0x36 }, true))
            , new KeyPosition(67, 142, new KBAction(new byte[] { 0x37 }, true))
            , new KeyPosition(68, 143, new KBAction(new byte[] { 0x38 }, true))
            , new KeyPosition(69, 144, new KBAction(new byte[] { 0x87 }, true))
            , new KeyPosition(70, 145, new KBAction(new byte[] { 0xe5 }, true))
            , new KeyPosition(71, 146, new KBAction(new byte[] { 0x52 }, true))
            , new KeyPosition(72, 147, new KBAction(new byte[] { 0x4e }, true))
            , new KeyPosition(73, 153, new KBAction(new byte[] { 0xe0 }, true))
            , new KeyPosition(74, 154, new KBAction(new byte[] { 0xe3 }, true))
            , new KeyPosition(75, 155, new KBAction(new byte[] { 0xe2 }, true))
            , new KeyPosition(76, 156, new KBAction(new byte[] { 0x8b }, true))
            , new KeyPosition(77, 159, new KBAction(new byte[] { 0x2c }, true))
            , new KeyPosition(78, 160, new KBAction(new byte[] { 0x2c }, true))
            , new KeyPosition(79, 162, new KBAction(new byte[] { 0x8a }, true))
            , new KeyPosition(80, 163, new KBAction(new byte[] { 0xe6 }, true))
            , new KeyPosition(81, 164, new KBBaseAction(new byte[] { 0xfc, 0xc }, "Fn")) // Keyboard Fn
            , new KeyPosition(82, 165, new KBAction(new byte[] { 0xe4 }, true))
            , new KeyPosition(83, 166, new KBAction(new byte[] { 0x50 }, true))
            , new KeyPosition(84, 167, new KBAction(new byte[] { 0x51 }, true))
            , new KeyPosition(85, 168, new KBAction(new byte[] { 0x4f }, true))
        };
        #endregion

        #region FUNC [GetKeyMatrixRaw]
        /// <summary>
        /// Get device offset by scancode
        /// </summary>
        /// <param name="bk">key action</param>
        /// <returns>device offset</returns>
        public static int GetKeyMatrixRaw(KBBaseAction bk)
        {
            // The scan is linear and stops at the first match. Where two entries share a scancode,
            // the offset returned is whichever one HashSet enumeration reaches first, and HashSet
            // does not define that order.
            foreach (var e in US86LayoutTrigger.KeyMatrix)
            {
                // Each stored action is cast through object to KBBaseAction, so an entry whose
                // action is not a KBBaseAction throws InvalidCastException rather than being
                // skipped. SequenceEqual matches only when the length and every byte agree. A
                // one-byte {0x3a} matches only the entry listed with {0x3a}, while a caller must
                // pass both bytes {0xfc, 0xc} to hit the Fn entry. A null bk throws before any
                // comparison is made.
                if (bk.Scancode.SequenceEqual(((KBBaseAction)(object)e.KeyAction).Scancode))
                {
                    // The matched entry's DeviceOffset is returned as is, with no adjustment for
                    // the reserved bytes described on the field.
                    return e.DeviceOffset;
                }
            }
            // 0 is returned when nothing matches, including when the set is empty. Callers must
            // treat 0 as not found, since the return type gives no other way to tell a miss from a
            // real offset.
            return 0;
        }
        #endregion

        #region FUNC [GetKeyIndexList]
        /// <summary>
        /// Emit key indexes list
        /// </summary>
        /// <returns> list of indexes </returns>
        public static List<int> GetKeyIndexList()
        {
            // A new list is built on every call, so callers may sort or change it without touching
            // KeyMatrix.
            var idx = new List<int>();

            // Entries come out in HashSet enumeration order, so the list is not guaranteed to
            // follow the listing order or to be sorted by offset.
            foreach (var e in US86LayoutTrigger.KeyMatrix)
            {
                // Only DeviceOffset is collected and the action is dropped, so mapping an offset
                // back to its key needs a second search of KeyMatrix.
                idx.Add(e.DeviceOffset);
            }

            // An empty set yields an empty list, never null.
            return idx;
        }
        #endregion


    }
    #endregion
}

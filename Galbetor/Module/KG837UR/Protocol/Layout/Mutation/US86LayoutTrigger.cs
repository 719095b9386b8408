/*
 * Holds a fixed table of key positions for one keyboard layout, each pairing two integers with a
 * key action that carries a scancode byte array. GetKeyMatrixRaw scans this table to turn an
 * action's scancode into the DeviceOffset of the matching entry, and GetKeyIndexList collects the
 * DeviceOffset of every entry. Both methods read the same public static set, so a change made to
 * KeyMatrix at runtime is seen by every later call of either. Neither method caches anything, and
 * each call walks the set from the start.
 */
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galbetor.Module.KG837UR.Protocol.Layout.Mutation
{
    public class US86LayoutTrigger
    {
        /// <summary>
        /// Shared table of 84 entries, all but two using a KBAction with a one-byte scancode; the
        /// other two use a KBBaseAction with a two-byte scancode and a label. The field is not
        /// readonly and the set is mutable, so any code can add, remove or replace entries for
        /// every caller.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
        {
            new KeyPosition(0, 0x04, new KBAction(new byte[] { 0x29 }, true)),
            new KeyPosition(1, 0x06, new KBAction(new byte[] { 0x3A }, true)),
            new KeyPosition(2, 0x07, new KBAction(new byte[] { 0x3B }, true)),
            new KeyPosition(3, 0x08, new KBAction(new byte[] { 0x3C }, true)),
            new KeyPosition(4, 0x09, new KBAction(new byte[] { 0x3D }, true)),
            new KeyPosition(5, 0x0A, new KBAction(new byte[] { 0x3E }, true)),
            new KeyPosition(6, 0x0B, new KBAction(new byte[] { 0x3F }, true)),
            new KeyPosition(7, 0x0C, new KBAction(new byte[] { 0x40 }, true)),
            new KeyPosition(8, 0x0D, new KBAction(new byte[] { 0x41 }, true)),
            new KeyPosition(9, 0x0E, new KBAction(new byte[] { 0x42 }, true)),
            new KeyPosition(10, 0x0F, new KBAction(new byte[] { 0x43 }, true)),
            new KeyPosition(11, 0x10, new KBAction(new byte[] { 0x44 }, true)),
            new KeyPosition(12, 0x11, new KBAction(new byte[] { 0x45 }, true)),
            new KeyPosition(13, 0x19, new KBAction(new byte[] { 0x35 }, true)),
            new KeyPosition(14, 0x1A, new KBAction(new byte[] { 0x1E }, true)),
            new KeyPosition(15, 0x1B, new KBAction(new byte[] { 0x1F }, true)),
            new KeyPosition(16, 0x1C, new KBAction(new byte[] { 0x20 }, true)),
            new KeyPosition(17, 0x1D, new KBAction(new byte[] { 0x21 }, true)),
            new KeyPosition(18, 0x1E, new KBAction(new byte[] { 0x22 }, true)),
            new KeyPosition(19, 0x1F, new KBAction(new byte[] { 0x23 }, true)),
            new KeyPosition(20, 0x20, new KBAction(new byte[] { 0x24 }, true)),
            new KeyPosition(21, 0x21, new KBAction(new byte[] { 0x25 }, true)),
            new KeyPosition(22, 0x22, new KBAction(new byte[] { 0x26 }, true)),
            new KeyPosition(23, 0x23, new KBAction(new byte[] { 0x27 }, true)),
            new KeyPosition(24, 0x24, new KBAction(new byte[] { 0x2D }, true)),
            new KeyPosition(25, 0x25, new KBAction(new byte[] { 0x2E }, true)),
            new KeyPosition(26, 0x27, new KBAction(new byte[] { 0x2A }, true)),
            new KeyPosition(27, 0x28, new KBAction(new byte[] { 0x46 }, true)),
            new KeyPosition(28, 0x44, new KBAction(new byte[] { 0x2B }, true)),
            new KeyPosition(29, 0x45, new KBAction(new byte[] { 0x14 }, true)),
            new KeyPosition(30, 0x46, new KBAction(new byte[] { 0x1A }, true)),
            new KeyPosition(31, 0x47, new KBAction(new byte[] { 0x08 }, true)),
            new KeyPosition(32, 0x48, new KBAction(new byte[] { 0x15 }, true)),
            new KeyPosition(33, 0x49, new KBAction(new byte[] { 0x17 }, true)),
            new KeyPosition(34, 0x4A, new KBAction(new byte[] { 0x1C }, true)),
            new KeyPosition(35, 0x4B, new KBAction(new byte[] { 0x18 }, true)),
            new KeyPosition(36, 0x4C, new KBAction(new byte[] { 0x0C }, true)),
            new KeyPosition(37, 0x4D, new KBAction(new byte[] { 0x12 }, true)),
            new KeyPosition(38, 0x4E, new KBAction(new byte[] { 0x13 }, true)),
            new KeyPosition(39, 0x4F, new KBAction(new byte[] { 0x2F }, true)),
            new KeyPosition(40, 0x50, new KBAction(new byte[] { 0x30 }, true)),
            new KeyPosition(41, 0x51, new KBAction(new byte[] { 0x31 }, true)),
            new KeyPosition(42, 0x53, new KBAction(new byte[] { 0x4C }, true)),
            new KeyPosition(43, 0x59, new KBAction(new byte[] { 0x39 }, true)),
            new KeyPosition(44, 0x5A, new KBAction(new byte[] { 0x04 }, true)),
            new KeyPosition(45, 0x5B, new KBAction(new byte[] { 0x16 }, true)),
            new KeyPosition(46, 0x5C, new KBAction(new byte[] { 0x07 }, true)),
            new KeyPosition(47, 0x5D, new KBAction(new byte[] { 0x09 }, true)),
            new KeyPosition(48, 0x5E, new KBAction(new byte[] { 0x0A }, true)),
            new KeyPosition(49, 0x5F, new KBAction(new byte[] { 0x0B }, true)),
            new KeyPosition(50, 0x60, new KBAction(new byte[] { 0x0D }, true)),
            new KeyPosition(51, 0x61, new KBAction(new byte[] { 0x0E }, true)),
            new KeyPosition(52, 0x62, new KBAction(new byte[] { 0x0F }, true)),
            new KeyPosition(53, 0x63, new KBAction(new byte[] { 0x33 }, true)),
            new KeyPosition(54, 0x64, new KBAction(new byte[] { 0x34 }, true)),
            new KeyPosition(55, 0x66, new KBAction(new byte[] { 0x28 }, true)),
            new KeyPosition(56, 0x68, new KBAction(new byte[] { 0x4B }, true)),
            new KeyPosition(57, 0x84, new KBAction(new byte[] { 0xE1 }, true)),
            new KeyPosition(58, 0x86, new KBAction(new byte[] { 0x1D }, true)),
            new KeyPosition(59, 0x87, new KBAction(new byte[] { 0x1B }, true)),
            new KeyPosition(60, 0x88, new KBAction(new byte[] { 0x06 }, true)),
            new KeyPosition(61, 0x89, new KBAction(new byte[] { 0x19 }, true)),
            new KeyPosition(62, 0x8A, new KBAction(new byte[] { 0x05 }, true)),
            new KeyPosition(63, 0x8B, new KBAction(new byte[] { 0x11 }, true)),
            new KeyPosition(64, 0x8C, new KBAction(new byte[] { 0x10 }, true)),
            new KeyPosition(65, 0x8D, new KBAction(new byte[] { 0x36 }, true)),
            new KeyPosition(66, 0x8E, new KBAction(new byte[] { 0x37 }, true)),
            new KeyPosition(67, 0x8F, new KBAction(new byte[] { 0x38 }, true)),
            new KeyPosition(68, 0x91, new KBAction(new byte[] { 0xE5 }, true)),
            new KeyPosition(69, 0x92, new KBAction(new byte[] { 0x52 }, true)),
            new KeyPosition(70, 0x93, new KBAction(new byte[] { 0x4E }, true)),
            new KeyPosition(71, 0x99, new KBAction(new byte[] { 0xE0 }, true)),
            new KeyPosition(72, 0x9A, new KBAction(new byte[] { 0xE3 }, true)),
            new KeyPosition(73, 0x9B, new KBAction(new byte[] { 0xE2 }, true)),
            new KeyPosition(74, 0x9C, new KBBaseAction(new byte[] { 0xBB, 0xBB }, "")),
            new KeyPosition(75, 0x9F, new KBAction(new byte[] { 0x2C }, true)),
            new KeyPosition(76, 0xA0, new KBAction(new byte[] { 0x2C }, true)),
            new KeyPosition(77, 0xA2, new KBAction(new byte[] { 0xE6 }, true)),
            new KeyPosition(78, 0xA3, new KBBaseAction(new byte[] { 0xfc, 0x0c }, "Fn")),
            new KeyPosition(79, 0xA4, new KBAction(new byte[] { 0x65 }, true)),
            new KeyPosition(80, 0xA5, new KBAction(new byte[] { 0xE4 }, true)),
            new KeyPosition(81, 0xA6, new KBAction(new byte[] { 0x50 }, true)),
            new KeyPosition(82, 0xA7, new KBAction(new byte[] { 0x51 }, true)),
            new KeyPosition(83, 0xA8, new KBAction(new byte[] { 0x4F }, true))
        };

        /// <summary>
        /// Returns the DeviceOffset of the first entry, in the set's enumeration order, whose
        /// scancode equals bk's scancode byte for byte. For example, an action whose Scancode is {
        /// 0xfc, 0x0c } matches the "Fn" entry, while { 0xfc } alone matches nothing and gives 0. A
        /// null bk throws as soon as its Scancode is read.
        /// </summary>
        public static int GetKeyMatrixRaw(KBBaseAction bk)
        {
            foreach (var pair in KeyMatrix)
            {
                // SequenceEqual needs equal lengths and equal bytes at each index. The cast
                // through object compiles whatever KeyAction's declared type is; at runtime an
                // entry whose action is not a KBBaseAction throws InvalidCastException, which
                // leaves the method without a result.
                if (bk.Scancode.SequenceEqual(((KBBaseAction)(object)pair.KeyAction).Scancode))
                {
                    return pair.DeviceOffset;
                }
            }
            // Reached when no entry matches, including when KeyMatrix is empty, so a missing
            // scancode gives 0 instead of an exception.
            return 0;
        }

        /// <summary>
        /// Builds a new list on each call, so callers may change it without touching KeyMatrix. The
        /// list's order is simply the order in which the set enumerates its entries.
        /// </summary>
        public static List<int> GetKeyIndexList()
        {
            var indexes = new List<int>();
            foreach (var pair in KeyMatrix)
            {
                // Adds one DeviceOffset per entry, so an empty set yields an empty list and never
                // null.
                indexes.Add(pair.DeviceOffset);
            }
            return indexes;
        }
    }
}

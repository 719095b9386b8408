/*
 * Holds a second slot table and offers lookups from raw two-byte codes or from actions to slot
 * offsets. KeyMatrix is built once at static initialization and shared by all callers. The
 * byte-array overload of GetKeyMatrixRaw matches a code against each entry's Scancode and returns
 * DeviceOffset. The action overload matches by equality plus name and returns Offset.
 * GetKeyIndexList gathers every DeviceOffset. The two lookups scan the set in a straight line and
 * return the first hit they meet, or -1.
 */
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Legion.Haller;
using System.Collections.Generic;

namespace Galbetor.Module.KG836URJP.Protocol.Layout.Mutation
{
    public class US86LayoutFunction
    {
        /// <summary>
        /// Slots 0 to 14 use single-byte KBAction entries; from slot 15 on, each is a KBBaseAction
        /// with a two-byte code and a display name, often empty. Two codes appear twice: {0x4B,
        /// 0x00} at slots 44 and 58, and {0x4E, 0x00} at slots 59 and 69. Each pair differs only by
        /// name, "" against "Page Up" or "Page Down". The names for slots 17 to 20 come from
        /// Internationalization.FindString, evaluated once when the static field is initialized, so
        /// they keep the language in effect at that moment.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            new KeyPosition(0,  0,  new KBAction(new byte[] { 0x35},     true)),
            new KeyPosition(1,  1,  new KBAction(new byte[] { 0x3A},     true)),
            new KeyPosition(2,  2,  new KBAction(new byte[] { 0x3B},     true)),
            new KeyPosition(3,  3,  new KBAction(new byte[] { 0x3C},     true)),
            new KeyPosition(4,  4,  new KBAction(new byte[] { 0x3D},     true)),
            new KeyPosition(5,  5,  new KBAction(new byte[] { 0x3E},     true)),
            new KeyPosition(6,  6,  new KBAction(new byte[] { 0x3F},     true)),
            new KeyPosition(7,  7,  new KBAction(new byte[] { 0x40},     true)),
            new KeyPosition(8,  8,  new KBAction(new byte[] { 0x41},     true)),
            new KeyPosition(9,  9,  new KBAction(new byte[] { 0x42},     true)),
            new KeyPosition(10, 10, new KBAction(new byte[] { 0x43},     true)),
            new KeyPosition(11, 11, new KBAction(new byte[] { 0x44},     true)),
            new KeyPosition(12, 12, new KBAction(new byte[] { 0x45},     true)),
            new KeyPosition(13, 13, new KBAction(new byte[] { 0x47},     true)),
            new KeyPosition(14, 14, new KBAction(new byte[] { 0x48},     true)),
            new KeyPosition(15, 15, new KBBaseAction(new byte[] { 0x49, 0x00 }, "Ins")),
            new KeyPosition(16, 16, new KBBaseAction(new byte[] { 0x2B, 0x00 }, "")),
            new KeyPosition(17, 17, new KBBaseAction(new byte[] { 0x3A, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile1"))),
            new KeyPosition(18, 18, new KBBaseAction(new byte[] { 0x3B, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile2"))),
            new KeyPosition(19, 19, new KBBaseAction(new byte[] { 0x3C, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile3"))),
            new KeyPosition(20, 20, new KBBaseAction(new byte[] { 0x3D, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Cycle"))),
            new KeyPosition(21, 21, new KBBaseAction(new byte[] { 0x17, 0x00 }, "")),
            new KeyPosition(22, 22, new KBBaseAction(new byte[] { 0x1C, 0x00 }, "")),
            new KeyPosition(23, 23, new KBBaseAction(new byte[] { 0x18, 0x00 }, "")),
            new KeyPosition(24, 24, new KBBaseAction(new byte[] { 0x0C, 0x00 }, "")),
            new KeyPosition(25, 25, new KBBaseAction(new byte[] { 0x12, 0x00 }, "")),
            new KeyPosition(26, 26, new KBBaseAction(new byte[] { 0x13, 0x00 }, "")),
            new KeyPosition(27, 27, new KBBaseAction(new byte[] { 0x2F, 0x00 }, "")),
            new KeyPosition(28, 28, new KBBaseAction(new byte[] { 0x30, 0x00 }, "")),
            new KeyPosition(29, 29, new KBBaseAction(new byte[] { 0x4C, 0x00 }, "")),
            new KeyPosition(30, 30, new KBBaseAction(new byte[] { 0x39, 0x00 }, "")),
            new KeyPosition(31, 31, new KBBaseAction(new byte[] { 0x04, 0x00 }, "")),
            new KeyPosition(32, 32, new KBBaseAction(new byte[] { 0x16, 0x00 }, "")),
            new KeyPosition(33, 33, new KBBaseAction(new byte[] { 0x07, 0x00 }, "")),
            new KeyPosition(34, 34, new KBBaseAction(new byte[] { 0x09, 0x00 }, "")),
            new KeyPosition(35, 35, new KBBaseAction(new byte[] { 0x0A, 0x00 }, "")),
            new KeyPosition(36, 36, new KBBaseAction(new byte[] { 0x0B, 0x00 }, "")),
            new KeyPosition(37, 37, new KBBaseAction(new byte[] { 0x0D, 0x00 }, "")),
            new KeyPosition(38, 38, new KBBaseAction(new byte[] { 0x0E, 0x00 }, "")),
            new KeyPosition(39, 39, new KBBaseAction(new byte[] { 0x0F, 0x00 }, "")),
            new KeyPosition(40, 40, new KBBaseAction(new byte[] { 0x33, 0x00 }, "")),
            new KeyPosition(41, 41, new KBBaseAction(new byte[] { 0x34, 0x00 }, "")),
            new KeyPosition(42, 42, new KBBaseAction(new byte[] { 0x32, 0x00 }, "")),
            new KeyPosition(43, 43, new KBBaseAction(new byte[] { 0x28, 0x00 }, "")),
            new KeyPosition(44, 44, new KBBaseAction(new byte[] { 0x4B, 0x00 }, "")),
            new KeyPosition(45, 45, new KBBaseAction(new byte[] { 0xE1, 0x08 }, "")),
            new KeyPosition(46, 46, new KBBaseAction(new byte[] { 0x1D, 0x00 }, "")),
            new KeyPosition(47, 47, new KBBaseAction(new byte[] { 0x1B, 0x00 }, "")),
            new KeyPosition(48, 48, new KBBaseAction(new byte[] { 0x06, 0x00 }, "")),
            new KeyPosition(49, 49, new KBBaseAction(new byte[] { 0x19, 0x00 }, "")),
            new KeyPosition(50, 50, new KBBaseAction(new byte[] { 0x05, 0x00 }, "")),
            new KeyPosition(51, 51, new KBBaseAction(new byte[] { 0x11, 0x00 }, "")),
            new KeyPosition(52, 52, new KBBaseAction(new byte[] { 0x10, 0x00 }, "")),
            new KeyPosition(53, 53, new KBBaseAction(new byte[] { 0x36, 0x00 }, "")),
            new KeyPosition(54, 54, new KBBaseAction(new byte[] { 0x37, 0x00 }, "")),
            new KeyPosition(55, 55, new KBBaseAction(new byte[] { 0x38, 0x00 }, "")),
            new KeyPosition(56, 56, new KBBaseAction(new byte[] { 0x87, 0x00 }, "")),
            new KeyPosition(57, 57, new KBBaseAction(new byte[] { 0xE5, 0x08 }, "")),
            new KeyPosition(58, 58, new KBBaseAction(new byte[] { 0x4B, 0x00 }, "Page Up")),
            new KeyPosition(59, 59, new KBBaseAction(new byte[] { 0x4E, 0x00 }, "")),
            new KeyPosition(60, 60, new KBBaseAction(new byte[] { 0xE0, 0x08 }, "")),
            new KeyPosition(61, 61, new KBBaseAction(new byte[] { 0xE3, 0x08 }, "")),
            new KeyPosition(62, 62, new KBBaseAction(new byte[] { 0xE2, 0x08 }, "")),
            new KeyPosition(63, 63, new KBBaseAction(new byte[] { 0x01, 0x0C }, "Gaming mode")),
            new KeyPosition(64, 64, new KBBaseAction(new byte[] { 0x35, 0x00 }, "")),
            new KeyPosition(65, 65, new KBBaseAction(new byte[] { 0xE6, 0x08 }, "")),
            new KeyPosition(66, 66, new KBBaseAction(new byte[] { 0xFC, 0x0C }, "Fn")),
            new KeyPosition(67, 67, new KBBaseAction(new byte[] { 0xE4, 0x08 }, "")),
            new KeyPosition(68, 68, new KBBaseAction(new byte[] { 0x4A, 0x00 }, "Home")),
            new KeyPosition(69, 69, new KBBaseAction(new byte[] { 0x4E, 0x00 }, "Page Down")),
            new KeyPosition(70, 70, new KBBaseAction(new byte[] { 0x4D, 0x00 }, "End")),
        };

        /// <summary>
        /// Returns the DeviceOffset of an entry whose Scancode starts with bytes[0] and bytes[1],
        /// or -1. Each KeyAction is cast to KBBaseAction, so every entry enumerated before a match
        /// must be that type or derive from it; otherwise the cast throws. bytes needs at least one
        /// element, and two once its first byte matches an entry with a code of two or more bytes.
        /// For example, {0x3C, 0x02} matches only slot 19. {0x4B, 0x00} matches slots 44 and 58,
        /// and which DeviceOffset comes back then rests on the set's enumeration order.
        /// </summary>
        public static int GetKeyMatrixRaw(byte[] bytes)
        {
            foreach (var key in KeyMatrix)
            {
                // The length check sits before the Scancode[1] read, so single-byte codes are
                // skipped rather than indexed past their end. Because && stops at the first false
                // test, bytes[1] is read only when the first two tests pass. Bytes after the
                // second are ignored.
                if (bytes[0] == ((KBBaseAction)key.KeyAction).Scancode[0] && ((KBBaseAction)key.KeyAction).Scancode.Length > 1 && bytes[1] == ((KBBaseAction)key.KeyAction).Scancode[1]) { return key.DeviceOffset; }
            }

            return -1;
        }

        /// <summary>
        /// A match needs both bk.Equals and an equal Name under ordinal string comparison. The name
        /// test tells apart entries such as slots 44 and 58 if their actions compare equal by code
        /// alone. A name looked up through Internationalization must equal the string stored at
        /// initialization. Returns Offset, not DeviceOffset, and bk must not be null.
        /// </summary>
        public static int GetKeyMatrixRaw(IBareButtonAction bk)
        {
            foreach (var key in KeyMatrix)
            {
                if (bk.Equals(key.KeyAction) && bk.Name == key.KeyAction.Name) { return key.Offset; }
            }

            return -1;
        }

        /// <summary>
        /// Builds a fresh list of every entry's DeviceOffset in the set's enumeration order, so
        /// callers can change the list without touching KeyMatrix. The list holds one item per set
        /// element and keeps repeated offsets; an empty set gives an empty list.
        /// </summary>
        public static List<int> GetKeyIndexList()
        {
            List<int> indexList = new List<int>();

            foreach (var key in KeyMatrix)
            {
                indexList.Add(key.DeviceOffset);
            }

            return indexList;
        }
    }
}

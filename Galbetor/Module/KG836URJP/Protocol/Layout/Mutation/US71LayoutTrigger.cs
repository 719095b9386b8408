/*
 * Maps key actions to device-side integer positions for one layout through a static table of 71
 * key positions. GetKeyMatrixRaw finds the entry whose action has the same scancode bytes as a
 * given action and returns that entry's DeviceOffset. GetKeyIndexList collects the DeviceOffset of
 * every entry. Both methods only read the shared static KeyMatrix set and depend on no call order.
 */
using System.Collections.Generic;
using System.Linq;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG836URJP.Protocol.Layout.Mutation
{
    /// <summary>
    /// Pairs its lookup methods with the table they read. Both methods read only the static field,
    /// so the class needs no instance.
    /// </summary>
    public class US71LayoutTrigger
    {
        /// <summary>
        /// Scans the whole set linearly on each call, so the cost grows with the table size. bk
        /// must not be null, because its Scancode is read on the first comparison.
        /// </summary>
        public static int GetKeyMatrixRaw(KBBaseAction bk)
        {
            // HashSet gives no fixed enumeration order. If two entries had equal scancodes, which
            // one is returned would depend on that order.
            foreach (var k in KeyMatrix)
            {
                // Compares the byte contents with SequenceEqual, not array references, so a
                // freshly built array with the same bytes still matches. The cast requires every
                // entry's KeyAction to be a KBBaseAction, and an entry of any other type would
                // throw here.
                if (bk.Scancode.SequenceEqual(((KBBaseAction)k.KeyAction).Scancode))
                {
                    // Returns on the first match and looks at no later entries.
                    return k.DeviceOffset;
                }
            }

            // 0 is the result whenever no entry's scancode matches, including an input with an
            // empty or unknown scancode.
            return 0;
        }

        /// <summary>
        /// Builds a new list on each call, so callers may change it without touching the table.
        /// </summary>
        public static System.Collections.Generic.List<int> GetKeyIndexList()
        {

            System.Collections.Generic.List<int> keyIndexList = new();
            // Appends one value per element in the set. The list order follows the HashSet
            // enumeration order, not the order of the initializer.
            foreach (var k in KeyMatrix)
            {
                keyIndexList.Add(k.DeviceOffset);

            }

            // The list has as many values as the set has elements, and no sorting or
            // de-duplication is applied.
            return keyIndexList;
        }

        /// <summary>
        /// The second numbers are not contiguous. They run 4 through 19, then jump to 25 through
        /// 37, then 40, 68 through 81, 83, 89, 91 through 104, 132 through 134, 138, and 141
        /// through 147. Every entry is a KBAction holding one byte and true, except the Fn entry,
        /// whose KBBaseAction has a two-byte code given as decimal byte casts. GetKeyMatrixRaw can
        /// only find that entry when it is passed those same two bytes.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            new (0, 4, new KBAction(new byte[] { 0x29 }, true)),
            new (1, 5, new KBAction(new byte[] { 0x1E }, true)),
            new (2, 6, new KBAction(new byte[] { 0x1F }, true)),
            new (3, 7, new KBAction(new byte[] { 0x20 }, true)),
            new (4, 8, new KBAction(new byte[] { 0x21 }, true)),
            new (5, 9, new KBAction(new byte[] { 0x22 }, true)),
            new (6, 10, new KBAction(new byte[] { 0x23 }, true)),
            new (7, 11, new KBAction(new byte[] { 0x24 }, true)),
            new (8, 12, new KBAction(new byte[] { 0x25 }, true)),
            new (9, 13, new KBAction(new byte[] { 0x26 }, true)),
            new (10, 14, new KBAction(new byte[] { 0x27 }, true)),
            new (11, 15, new KBAction(new byte[] { 0x2D }, true)),
            new (12, 16, new KBAction(new byte[] { 0x2E }, true)),
            new (13, 17, new KBAction(new byte[] { 0x89 }, true)),
            new (14, 18, new KBAction(new byte[] { 0x2A }, true)),
            new (15, 19, new KBAction(new byte[] { 0x46 }, true)),
            new (16, 25, new KBAction(new byte[] { 0x2B }, true)),
            new (17, 26, new KBAction(new byte[] { 0x14 }, true)),
            new (18, 27, new KBAction(new byte[] { 0x1A }, true)),
            new (19, 28, new KBAction(new byte[] { 0x08 }, true)),
            new (20, 29, new KBAction(new byte[] { 0x15 }, true)),
            new (21, 30, new KBAction(new byte[] { 0x17 }, true)),
            new (22, 31, new KBAction(new byte[] { 0x1C }, true)),
            new (23, 32, new KBAction(new byte[] { 0x18 }, true)),
            new (24, 33, new KBAction(new byte[] { 0x0C }, true)),
            new (25, 34, new KBAction(new byte[] { 0x12 }, true)),
            new (26, 35, new KBAction(new byte[] { 0x13 }, true)),
            new (27, 36, new KBAction(new byte[] { 0x2F }, true)),
            new (28, 37, new KBAction(new byte[] { 0x30 }, true)),
            new (29, 40, new KBAction(new byte[] { 0x4C }, true)),
            new (30, 68, new KBAction(new byte[] { 0x39 }, true)),
            new (31, 69, new KBAction(new byte[] { 0x04 }, true)),
            new (32, 70, new KBAction(new byte[] { 0x16 }, true)),
            new (33, 71, new KBAction(new byte[] { 0x07 }, true)),
            new (34, 72, new KBAction(new byte[] { 0x09 }, true)),
            new (35, 73, new KBAction(new byte[] { 0x0A }, true)),
            new (36, 74, new KBAction(new byte[] { 0x0B }, true)),
            new (37, 75, new KBAction(new byte[] { 0x0D }, true)),
            new (38, 76, new KBAction(new byte[] { 0x0E }, true)),
            new (39, 77, new KBAction(new byte[] { 0x0F }, true)),
            new (40, 78, new KBAction(new byte[] { 0x33 }, true)),
            new (41, 79, new KBAction(new byte[] { 0x34 }, true)),
            new (42, 80, new KBAction(new byte[] { 0x32 }, true)),
            new (43, 81, new KBAction(new byte[] { 0x28 }, true)),
            new (44, 83, new KBAction(new byte[] { 0x4B }, true)),
            new (45, 89, new KBAction(new byte[] { 0xE1 }, true)),
            new (46, 91, new KBAction(new byte[] { 0x1D }, true)),
            new (47, 92, new KBAction(new byte[] { 0x1B }, true)),
            new (48, 93, new KBAction(new byte[] { 0x06 }, true)),
            new (49, 94, new KBAction(new byte[] { 0x19 }, true)),
            new (50, 95, new KBAction(new byte[] { 0x05 }, true)),
            new (51, 96, new KBAction(new byte[] { 0x11 }, true)),
            new (52, 97, new KBAction(new byte[] { 0x10 }, true)),
            new (53, 98, new KBAction(new byte[] { 0x36 }, true)),
            new (54, 99, new KBAction(new byte[] { 0x37 }, true)),
            new (55, 100, new KBAction(new byte[] { 0x38 }, true)),
            new (56, 101, new KBAction(new byte[] { 0x87 }, true)),
            new (57, 102, new KBAction(new byte[] { 0xE5 }, true)),
            new (58, 103, new KBAction(new byte[] { 0x52 }, true)),
            new (59, 104, new KBAction(new byte[] { 0x4E }, true)),
            new (60, 132, new KBAction(new byte[] { 0xE0 }, true)),
            new (61, 133, new KBAction(new byte[] { 0xE3 }, true)),
            new (62, 134, new KBAction(new byte[] { 0xE2 }, true)),
            new (63, 138, new KBAction(new byte[] { 0x2C }, true)),
            new (64, 141, new KBAction(new byte[] { 0x35 }, true)),
            new (65, 142, new KBAction(new byte[] { 0xE6 }, true)),
            new (66, 143, new KBBaseAction(new []{ (byte)252, (byte)12 }, "Fn")),
            new (67, 144, new KBAction(new byte[] { 0xE4 }, true)),
            new (68, 145, new KBAction(new byte[] { 0x50 }, true)),
            new (69, 146, new KBAction(new byte[] { 0x51 }, true)),
            new (70, 147, new KBAction(new byte[] { 0x4F }, true)),
        };
    }
}

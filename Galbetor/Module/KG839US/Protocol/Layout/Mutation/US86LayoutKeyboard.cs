/*
 * Holds a fixed table that pairs each key offset of this layout with the action that key carries,
 * and offers a reverse lookup from an action back to its offset. The table is one static set,
 * built when the class is first used, from 87 entries running 0x00 through 0x56 whose two numbers
 * are equal in every entry. GetKeyMatrixRaw only reads that set, so whatever the set holds at call
 * time decides its answer. Most entries carry a one-byte KBAction; five carry a two-byte
 * KBBaseAction with a label instead.
 */
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;

namespace Galbetor.Module.KG839US.Protocol.Layout.Mutation
{
    /// <summary>
    /// Has no instance state, so callers reach its members through the type name. It has no access
    /// modifier, so it is internal and visible only inside its own assembly.
    /// </summary>
    class US86LayoutKeyboard
    {
        /// <summary>
        /// Both constructor numbers are equal in every entry, so whichever of them Offset exposes,
        /// GetKeyMatrixRaw returns the same value. Offsets 0x4B and 0x4C hold actions built from
        /// the same byte 0x2C, and 0x4A carries an empty label. FindString runs once for each of
        /// the last three entries, during static initialization. The field is public, static and
        /// not readonly, so every caller shares this one set, and any edit or reassignment changes
        /// all later lookups.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>{
            new KeyPosition (0x00, 0x00, new KBAction(new byte[] { 0x29 }, true)),
            new KeyPosition (0x01, 0x01, new KBAction(new byte[] { 0x3A }, true)),
            new KeyPosition (0x02, 0x02, new KBAction(new byte[] { 0x3B }, true)),
            new KeyPosition (0x03, 0x03, new KBAction(new byte[] { 0x3C }, true)),
            new KeyPosition (0x04, 0x04, new KBAction(new byte[] { 0x3D }, true)),
            new KeyPosition (0x05, 0x05, new KBAction(new byte[] { 0x3E }, true)),
            new KeyPosition (0x06, 0x06, new KBAction(new byte[] { 0x3F }, true)),
            new KeyPosition (0x07, 0x07, new KBAction(new byte[] { 0x40 }, true)),
            new KeyPosition (0x08, 0x08, new KBAction(new byte[] { 0x41 }, true)),
            new KeyPosition (0x09, 0x09, new KBAction(new byte[] { 0x42 }, true)),
            new KeyPosition (0x0A, 0x0A, new KBAction(new byte[] { 0x43 }, true)),
            new KeyPosition (0x0B, 0x0B, new KBAction(new byte[] { 0x44 }, true)),
            new KeyPosition (0x0C, 0x0C, new KBAction(new byte[] { 0x45 }, true)),
            new KeyPosition (0x0D, 0x0D, new KBAction(new byte[] { 0x35 }, true)),
            new KeyPosition (0x0E, 0x0E, new KBAction(new byte[] { 0x1E }, true)),
            new KeyPosition (0x0F, 0x0F, new KBAction(new byte[] { 0x1F }, true)),
            new KeyPosition (0x10, 0x10, new KBAction(new byte[] { 0x20 }, true)),
            new KeyPosition (0x11, 0x11, new KBAction(new byte[] { 0x21 }, true)),
            new KeyPosition (0x12, 0x12, new KBAction(new byte[] { 0x22 }, true)),
            new KeyPosition (0x13, 0x13, new KBAction(new byte[] { 0x23 }, true)),
            new KeyPosition (0x14, 0x14, new KBAction(new byte[] { 0x24 }, true)),
            new KeyPosition (0x15, 0x15, new KBAction(new byte[] { 0x25 }, true)),
            new KeyPosition (0x16, 0x16, new KBAction(new byte[] { 0x26 }, true)),
            new KeyPosition (0x17, 0x17, new KBAction(new byte[] { 0x27 }, true)),
            new KeyPosition (0x18, 0x18, new KBAction(new byte[] { 0x2D }, true)),
            new KeyPosition (0x19, 0x19, new KBAction(new byte[] { 0x2E }, true)),
            new KeyPosition (0x1A, 0x1A, new KBAction(new byte[] { 0x2A }, true)),
            new KeyPosition (0x1B, 0x1B, new KBAction(new byte[] { 0x46 }, true)),
            new KeyPosition (0x1C, 0x1C, new KBAction(new byte[] { 0x2B }, true)),
            new KeyPosition (0x1D, 0x1D, new KBAction(new byte[] { 0x14 }, true)),
            new KeyPosition (0x1E, 0x1E, new KBAction(new byte[] { 0x1A }, true)),
            new KeyPosition (0x1F, 0x1F, new KBAction(new byte[] { 0x08 }, true)),
            new KeyPosition (0x20, 0x20, new KBAction(new byte[] { 0x15 }, true)),
            new KeyPosition (0x21, 0x21, new KBAction(new byte[] { 0x17 }, true)),
            new KeyPosition (0x22, 0x22, new KBAction(new byte[] { 0x1C }, true)),
            new KeyPosition (0x23, 0x23, new KBAction(new byte[] { 0x18 }, true)),
            new KeyPosition (0x24, 0x24, new KBAction(new byte[] { 0x0C }, true)),
            new KeyPosition (0x25, 0x25, new KBAction(new byte[] { 0x12 }, true)),
            new KeyPosition (0x26, 0x26, new KBAction(new byte[] { 0x13 }, true)),
            new KeyPosition (0x27, 0x27, new KBAction(new byte[] { 0x2F }, true)),
            new KeyPosition (0x28, 0x28, new KBAction(new byte[] { 0x30 }, true)),
            new KeyPosition (0x29, 0x29, new KBAction(new byte[] { 0x31 }, true)),
            new KeyPosition (0x2A, 0x2A, new KBAction(new byte[] { 0x4C }, true)),
            new KeyPosition (0x2B, 0x2B, new KBAction(new byte[] { 0x39 }, true)),
            new KeyPosition (0x2C, 0x2C, new KBAction(new byte[] { 0x04 }, true)),
            new KeyPosition (0x2D, 0x2D, new KBAction(new byte[] { 0x16 }, true)),
            new KeyPosition (0x2E, 0x2E, new KBAction(new byte[] { 0x07 }, true)),
            new KeyPosition (0x2F, 0x2F, new KBAction(new byte[] { 0x09 }, true)),
            new KeyPosition (0x30, 0x30, new KBAction(new byte[] { 0x0A }, true)),
            new KeyPosition (0x31, 0x31, new KBAction(new byte[] { 0x0B }, true)),
            new KeyPosition (0x32, 0x32, new KBAction(new byte[] { 0x0D }, true)),
            new KeyPosition (0x33, 0x33, new KBAction(new byte[] { 0x0E }, true)),
            new KeyPosition (0x34, 0x34, new KBAction(new byte[] { 0x0F }, true)),
            new KeyPosition (0x35, 0x35, new KBAction(new byte[] { 0x33 }, true)),
            new KeyPosition (0x36, 0x36, new KBAction(new byte[] { 0x34 }, true)),
            new KeyPosition (0x37, 0x37, new KBAction(new byte[] { 0x28 }, true)),
            new KeyPosition (0x38, 0x38, new KBAction(new byte[] { 0x4B }, true)),
            new KeyPosition (0x39, 0x39, new KBAction(new byte[] { 0xE1 }, true)),
            new KeyPosition (0x3A, 0x3A, new KBAction(new byte[] { 0x1D }, true)),
            new KeyPosition (0x3B, 0x3B, new KBAction(new byte[] { 0x1B }, true)),
            new KeyPosition (0x3C, 0x3C, new KBAction(new byte[] { 0x06 }, true)),
            new KeyPosition (0x3D, 0x3D, new KBAction(new byte[] { 0x19 }, true)),
            new KeyPosition (0x3E, 0x3E, new KBAction(new byte[] { 0x05 }, true)),
            new KeyPosition (0x3F, 0x3F, new KBAction(new byte[] { 0x11 }, true)),
            new KeyPosition (0x40, 0x40, new KBAction(new byte[] { 0x10 }, true)),
            new KeyPosition (0x41, 0x41, new KBAction(new byte[] { 0x36 }, true)),
            new KeyPosition (0x42, 0x42, new KBAction(new byte[] { 0x37 }, true)),
            new KeyPosition (0x43, 0x43, new KBAction(new byte[] { 0x38 }, true)),
            new KeyPosition (0x44, 0x44, new KBAction(new byte[] { 0xE5 }, true)),
            new KeyPosition (0x45, 0x45, new KBAction(new byte[] { 0x52 }, true)),
            new KeyPosition (0x46, 0x46, new KBAction(new byte[] { 0x4E }, true)),
            new KeyPosition (0x47, 0x47, new KBAction(new byte[] { 0xE0 }, true)),
            new KeyPosition (0x48, 0x48, new KBAction(new byte[] { 0xE3 }, true)),
            new KeyPosition (0x49, 0x49, new KBAction(new byte[] { 0xE2 }, true)),
            new KeyPosition (0x4A, 0x4A, new KBBaseAction(new byte[] { 0xBB, 0xBB }, "")),
            new KeyPosition (0x4B, 0x4B, new KBAction(new byte[] { 0x2C }, true)),
            new KeyPosition (0x4C, 0x4C, new KBAction(new byte[] { 0x2C }, true)),
            new KeyPosition (0x4D, 0x4D, new KBAction(new byte[] { 0xE6 }, true)),
            new KeyPosition (0x4E, 0x4E, new KBBaseAction(new byte[] { 0xFC, 0x0C }, "Fn")),
            new KeyPosition (0x4F, 0x4F, new KBAction(new byte[] { 0x65 }, true)),
            new KeyPosition (0x50, 0x50, new KBAction(new byte[] { 0xE4 }, true)),
            new KeyPosition (0x51, 0x51, new KBAction(new byte[] { 0x50 }, true)),
            new KeyPosition (0x52, 0x52, new KBAction(new byte[] { 0x51 }, true)),
            new KeyPosition (0x53, 0x53, new KBAction(new byte[] { 0x4F }, true)),
            new KeyPosition (0x54, 0x54, new KBBaseAction(new byte[] { 0x07, 0x06 }, Legion.Haller.Internationalization.FindString("Legion.Keyboard.VolumeUp"))),
            new KeyPosition (0x55, 0x55, new KBBaseAction(new byte[] { 0x06, 0x06 }, Legion.Haller.Internationalization.FindString("Legion.Keyboard.Mute"))),
            new KeyPosition (0x56, 0x56, new KBBaseAction(new byte[] { 0x08, 0x06 }, Legion.Haller.Internationalization.FindString("Legion.Keyboard.VolumeDown"))),
        };

        /// <summary>
        /// Maps an action back to its offset by returning the Offset of an entry whose KeyAction bk
        /// reports as equal, or -1 when none matches. For example, an action equal to the one
        /// stored at offset 0x2C returns 0x2C, which is 44. The comparison calls bk's own Equals,
        /// so that type's equality rules decide what counts as a match, and a null bk throws
        /// NullReferenceException at the first comparison.
        /// </summary>
        public static int GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // This is a linear scan over all 87 entries in the set's enumeration order, which
            // HashSet does not specify. When bk equals the action of more than one entry, the
            // offset returned therefore depends on that order, not on which offset is smaller.
            foreach (var keyPosition in KeyMatrix)
            {
                // The method returns on the first match, so no later entry is checked once one
                // matches.
                if (bk.Equals(keyPosition.KeyAction)) return keyPosition.Offset;
            }

            // -1 means no entry matched, and it lies outside the 0x00 to 0x56 range. Callers must
            // test for it before using the result as an offset.
            return -1;
        }
    }
}

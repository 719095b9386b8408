/*
 * Holds a second static table over the same 87 key offsets, 0x00 through 0x56 in order, where each
 * offset is paired with a second number and an action. Unlike the keyboard table, the two numbers
 * differ, and the second one follows its own stepped sequence. The actions are the same as the
 * keyboard table's for offsets 0x00 through 0x53. The last three entries, 0x54 to 0x56, hold
 * one-byte KBAction values built from 0x4F in place of the labeled two-byte actions. The class
 * defines no lookup method, so code that needs a value reads the set directly.
 */
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;

namespace Galbetor.Module.KG839US.Protocol.Layout.Mutation
{
    /// <summary>
    /// Unlike the keyboard table's class, this one is public, so code outside the assembly can
    /// reach KeyMatrix. It has no instance state either.
    /// </summary>
    public class US86LayoutLighting
    {
        /// <summary>
        /// Each run of second numbers steps by 8 and then restarts one higher. The runs are 0x00 to
        /// 0x60 (13 entries), 0x01 to 0x71 (15), 0x02 to 0x72 (15), 0x03 to 0x6B (14), 0x04 to 0x6C
        /// (14) and 0x05 to 0x65 (13), and the last three follow on by 1 as 0x66, 0x67 and 0x68.
        /// For example, first number 0x0E sits second in its run, so its second number is 0x01 + 8,
        /// which is 0x09. Offsets 0x53 to 0x56 share byte 0x4F, and 0x4B and 0x4C share 0x2C. The
        /// field is public, static and not readonly, so it is one set that every caller shares.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>{
            new KeyPosition (0x00, 0x00, new KBAction(new byte[] { 0x29 }, true)),
            new KeyPosition (0x01, 0x08, new KBAction(new byte[] { 0x3A }, true)),
            new KeyPosition (0x02, 0x10, new KBAction(new byte[] { 0x3B }, true)),
            new KeyPosition (0x03, 0x18, new KBAction(new byte[] { 0x3C }, true)),
            new KeyPosition (0x04, 0x20, new KBAction(new byte[] { 0x3D }, true)),
            new KeyPosition (0x05, 0x28, new KBAction(new byte[] { 0x3E }, true)),
            new KeyPosition (0x06, 0x30, new KBAction(new byte[] { 0x3F }, true)),
            new KeyPosition (0x07, 0x38, new KBAction(new byte[] { 0x40 }, true)),
            new KeyPosition (0x08, 0x40, new KBAction(new byte[] { 0x41 }, true)),
            new KeyPosition (0x09, 0x48, new KBAction(new byte[] { 0x42 }, true)),
            new KeyPosition (0x0A, 0x50, new KBAction(new byte[] { 0x43 }, true)),
            new KeyPosition (0x0B, 0x58, new KBAction(new byte[] { 0x44 }, true)),
            new KeyPosition (0x0C, 0x60, new KBAction(new byte[] { 0x45 }, true)),
            new KeyPosition (0x0D, 0x01, new KBAction(new byte[] { 0x35 }, true)),
            new KeyPosition (0x0E, 0x09, new KBAction(new byte[] { 0x1E }, true)),
            new KeyPosition (0x0F, 0x11, new KBAction(new byte[] { 0x1F }, true)),
            new KeyPosition (0x10, 0x19, new KBAction(new byte[] { 0x20 }, true)),
            new KeyPosition (0x11, 0x21, new KBAction(new byte[] { 0x21 }, true)),
            new KeyPosition (0x12, 0x29, new KBAction(new byte[] { 0x22 }, true)),
            new KeyPosition (0x13, 0x31, new KBAction(new byte[] { 0x23 }, true)),
            new KeyPosition (0x14, 0x39, new KBAction(new byte[] { 0x24 }, true)),
            new KeyPosition (0x15, 0x41, new KBAction(new byte[] { 0x25 }, true)),
            new KeyPosition (0x16, 0x49, new KBAction(new byte[] { 0x26 }, true)),
            new KeyPosition (0x17, 0x51, new KBAction(new byte[] { 0x27 }, true)),
            new KeyPosition (0x18, 0x59, new KBAction(new byte[] { 0x2D }, true)),
            new KeyPosition (0x19, 0x61, new KBAction(new byte[] { 0x2E }, true)),
            new KeyPosition (0x1A, 0x69, new KBAction(new byte[] { 0x2A }, true)),
            new KeyPosition (0x1B, 0x71, new KBAction(new byte[] { 0x46 }, true)),
            new KeyPosition (0x1C, 0x02, new KBAction(new byte[] { 0x2B }, true)),
            new KeyPosition (0x1D, 0x0A, new KBAction(new byte[] { 0x14 }, true)),
            new KeyPosition (0x1E, 0x12, new KBAction(new byte[] { 0x1A }, true)),
            new KeyPosition (0x1F, 0x1A, new KBAction(new byte[] { 0x08 }, true)),
            new KeyPosition (0x20, 0x22, new KBAction(new byte[] { 0x15 }, true)),
            new KeyPosition (0x21, 0x2A, new KBAction(new byte[] { 0x17 }, true)),
            new KeyPosition (0x22, 0x32, new KBAction(new byte[] { 0x1C }, true)),
            new KeyPosition (0x23, 0x3A, new KBAction(new byte[] { 0x18 }, true)),
            new KeyPosition (0x24, 0x42, new KBAction(new byte[] { 0x0C }, true)),
            new KeyPosition (0x25, 0x4A, new KBAction(new byte[] { 0x12 }, true)),
            new KeyPosition (0x26, 0x52, new KBAction(new byte[] { 0x13 }, true)),
            new KeyPosition (0x27, 0x5A, new KBAction(new byte[] { 0x2F }, true)),
            new KeyPosition (0x28, 0x62, new KBAction(new byte[] { 0x30 }, true)),
            new KeyPosition (0x29, 0x6A, new KBAction(new byte[] { 0x31 }, true)),
            new KeyPosition (0x2A, 0x72, new KBAction(new byte[] { 0x4C }, true)),
            new KeyPosition (0x2B, 0x03, new KBAction(new byte[] { 0x39 }, true)),
            new KeyPosition (0x2C, 0x0B, new KBAction(new byte[] { 0x04 }, true)),
            new KeyPosition (0x2D, 0x13, new KBAction(new byte[] { 0x16 }, true)),
            new KeyPosition (0x2E, 0x1B, new KBAction(new byte[] { 0x07 }, true)),
            new KeyPosition (0x2F, 0x23, new KBAction(new byte[] { 0x09 }, true)),
            new KeyPosition (0x30, 0x2B, new KBAction(new byte[] { 0x0A }, true)),
            new KeyPosition (0x31, 0x33, new KBAction(new byte[] { 0x0B }, true)),
            new KeyPosition (0x32, 0x3B, new KBAction(new byte[] { 0x0D }, true)),
            new KeyPosition (0x33, 0x43, new KBAction(new byte[] { 0x0E }, true)),
            new KeyPosition (0x34, 0x4B, new KBAction(new byte[] { 0x0F }, true)),
            new KeyPosition (0x35, 0x53, new KBAction(new byte[] { 0x33 }, true)),
            new KeyPosition (0x36, 0x5B, new KBAction(new byte[] { 0x34 }, true)),
            new KeyPosition (0x37, 0x63, new KBAction(new byte[] { 0x28 }, true)),
            new KeyPosition (0x38, 0x6B, new KBAction(new byte[] { 0x4B }, true)),
            new KeyPosition (0x39, 0x04, new KBAction(new byte[] { 0xE1 }, true)),
            new KeyPosition (0x3A, 0x0C, new KBAction(new byte[] { 0x1D }, true)),
            new KeyPosition (0x3B, 0x14, new KBAction(new byte[] { 0x1B }, true)),
            new KeyPosition (0x3C, 0x1C, new KBAction(new byte[] { 0x06 }, true)),
            new KeyPosition (0x3D, 0x24, new KBAction(new byte[] { 0x19 }, true)),
            new KeyPosition (0x3E, 0x2C, new KBAction(new byte[] { 0x05 }, true)),
            new KeyPosition (0x3F, 0x34, new KBAction(new byte[] { 0x11 }, true)),
            new KeyPosition (0x40, 0x3C, new KBAction(new byte[] { 0x10 }, true)),
            new KeyPosition (0x41, 0x44, new KBAction(new byte[] { 0x36 }, true)),
            new KeyPosition (0x42, 0x4C, new KBAction(new byte[] { 0x37 }, true)),
            new KeyPosition (0x43, 0x54, new KBAction(new byte[] { 0x38 }, true)),
            new KeyPosition (0x44, 0x5C, new KBAction(new byte[] { 0xE5 }, true)),
            new KeyPosition (0x45, 0x64, new KBAction(new byte[] { 0x52 }, true)),
            new KeyPosition (0x46, 0x6C, new KBAction(new byte[] { 0x4E }, true)),
            new KeyPosition (0x47, 0x05, new KBAction(new byte[] { 0xE0 }, true)),
            new KeyPosition (0x48, 0x0D, new KBAction(new byte[] { 0xE3 }, true)),
            new KeyPosition (0x49, 0x15, new KBAction(new byte[] { 0xE2 }, true)),
            new KeyPosition (0x4A, 0x1D, new KBBaseAction(new byte[] { 0xBB, 0xBB }, "")),
            new KeyPosition (0x4B, 0x25, new KBAction(new byte[] { 0x2C }, true)),
            new KeyPosition (0x4C, 0x2D, new KBAction(new byte[] { 0x2C }, true)),
            new KeyPosition (0x4D, 0x35, new KBAction(new byte[] { 0xE6 }, true)),
            new KeyPosition (0x4E, 0x3D, new KBBaseAction(new byte[] { 0xFC, 0x0C }, "Fn")),
            new KeyPosition (0x4F, 0x45, new KBAction(new byte[] { 0x65 }, true)),
            new KeyPosition (0x50, 0x4D, new KBAction(new byte[] { 0xE4 }, true)),
            new KeyPosition (0x51, 0x55, new KBAction(new byte[] { 0x50 }, true)),
            new KeyPosition (0x52, 0x5D, new KBAction(new byte[] { 0x51 }, true)),
            new KeyPosition (0x53, 0x65, new KBAction(new byte[] { 0x4F }, true)),
            new KeyPosition (0x54, 0x66, new KBAction(new byte[] { 0x4F }, true)),
            new KeyPosition (0x55, 0x67, new KBAction(new byte[] { 0x4F }, true)),
            new KeyPosition (0x56, 0x68, new KBAction(new byte[] { 0x4F }, true)),
        };

    }
}

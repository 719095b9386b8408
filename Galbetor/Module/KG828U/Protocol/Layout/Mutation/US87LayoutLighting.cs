/*
 * Defines a second fixed table that lists the same 90 actions, with the same first integers, as
 * US87LayoutKeyboard, but with a different second integer for many of them. It holds only data and
 * has no lookup method, so callers must enumerate KeyMatrix themselves. The static field
 * initializer builds the set before the class is first used, and every reader shares that one
 * instance.
 */
using System.Collections.Generic;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG828U.Protocol.Layout.Mutation {
    /// <summary>
    /// Public, unlike the internal US87LayoutKeyboard, so code outside this assembly can read it.
    /// It has no instance members and serves only to host the static set. The field is public and
    /// not readonly, so any caller can replace the set or add and remove entries, and every other
    /// reader sees the change. HashSet also drops any entry equal to one already present, by
    /// KeyPosition's own equality.
    /// </summary>
    public class US87LayoutLighting {
        /// <summary>
        /// Entries 0 to 28 and 64 to 74 use the same value for both integers. Elsewhere the two
        /// differ: entry 29 pairs with 76 and entry 30 with 29, so the second integer can't be
        /// computed from the first. The action 0x28 is entry 47 in both tables, with 99 in the
        /// keyboard table but 60 here. The 90 second integers here are all distinct and lie between
        /// 0 and 95. Six values in that range, 45, 83, 84, 86, 92 and 93, belong to no entry. Entry
        /// 82 again holds the two-byte KBBaseAction labelled "Gaming mode".
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>() {
            new KeyPosition( 0, 0, new KBAction( new byte[] { 0x29 }, true ) ),
            new KeyPosition( 1, 1, new KBAction( new byte[] { 0x3a }, true ) ),
            new KeyPosition( 2, 2, new KBAction( new byte[] { 0x3b }, true ) ),
            new KeyPosition( 3, 3, new KBAction( new byte[] { 0x3c }, true ) ),
            new KeyPosition( 4, 4, new KBAction( new byte[] { 0x3d }, true ) ),
            new KeyPosition( 5, 5, new KBAction( new byte[] { 0x3e }, true ) ),
            new KeyPosition( 6, 6, new KBAction( new byte[] { 0x3f }, true ) ),
            new KeyPosition( 7, 7, new KBAction( new byte[] { 0x40 }, true ) ),
            new KeyPosition( 8, 8, new KBAction( new byte[] { 0x41 }, true ) ),
            new KeyPosition( 9, 9, new KBAction( new byte[] { 0x42 }, true ) ),
            new KeyPosition( 10, 10, new KBAction( new byte[] { 0x43 }, true ) ),
            new KeyPosition( 11, 11, new KBAction( new byte[] { 0x44 }, true ) ),
            new KeyPosition( 12, 12, new KBAction( new byte[] { 0x45 }, true ) ),
            new KeyPosition( 13, 13, new KBAction( new byte[] { 0x46 }, true ) ),
            new KeyPosition( 14, 14, new KBAction( new byte[] { 0x47 }, true ) ),
            new KeyPosition( 15, 15, new KBAction( new byte[] { 0x48 }, true ) ),
            new KeyPosition( 16, 16, new KBAction( new byte[] { 0x35 }, true ) ),
            new KeyPosition( 17, 17, new KBAction( new byte[] { 0x1e }, true ) ),
            new KeyPosition( 18, 18, new KBAction( new byte[] { 0x1f }, true ) ),
            new KeyPosition( 19, 19, new KBAction( new byte[] { 0x20 }, true ) ),
            new KeyPosition( 20, 20, new KBAction( new byte[] { 0x21 }, true ) ),
            new KeyPosition( 21, 21, new KBAction( new byte[] { 0x22 }, true ) ),
            new KeyPosition( 22, 22, new KBAction( new byte[] { 0x23 }, true ) ),
            new KeyPosition( 23, 23, new KBAction( new byte[] { 0x24 }, true ) ),
            new KeyPosition( 24, 24, new KBAction( new byte[] { 0x25 }, true ) ),
            new KeyPosition( 25, 25, new KBAction( new byte[] { 0x26 }, true ) ),
            new KeyPosition( 26, 26, new KBAction( new byte[] { 0x27 }, true ) ),
            new KeyPosition( 27, 27, new KBAction( new byte[] { 0x2d }, true ) ),
            new KeyPosition( 28, 28, new KBAction( new byte[] { 0x2e }, true ) ),
            new KeyPosition( 29, 76, new KBAction( new byte[] { 0x89 }, true ) ),
            new KeyPosition( 30, 29, new KBAction( new byte[] { 0x2a }, true ) ),
            new KeyPosition( 31, 30, new KBAction( new byte[] { 0x49 }, true ) ),
            new KeyPosition( 32, 31, new KBAction( new byte[] { 0x4a }, true ) ),
            new KeyPosition( 33, 62, new KBAction( new byte[] { 0x4b }, true ) ),
            new KeyPosition( 34, 32, new KBAction( new byte[] { 0x2b }, true ) ),
            new KeyPosition( 35, 33, new KBAction( new byte[] { 0x14 }, true ) ),
            new KeyPosition( 36, 34, new KBAction( new byte[] { 0x1a }, true ) ),
            new KeyPosition( 37, 35, new KBAction( new byte[] { 0x08 }, true ) ),
            new KeyPosition( 38, 36, new KBAction( new byte[] { 0x15 }, true ) ),
            new KeyPosition( 39, 37, new KBAction( new byte[] { 0x17 }, true ) ),
            new KeyPosition( 40, 38, new KBAction( new byte[] { 0x1c }, true ) ),
            new KeyPosition( 41, 39, new KBAction( new byte[] { 0x18 }, true ) ),
            new KeyPosition( 42, 40, new KBAction( new byte[] { 0x0c }, true ) ),
            new KeyPosition( 43, 41, new KBAction( new byte[] { 0x12 }, true ) ),
            new KeyPosition( 44, 42, new KBAction( new byte[] { 0x13 }, true ) ),
            new KeyPosition( 45, 43, new KBAction( new byte[] { 0x2f }, true ) ),
            new KeyPosition( 46, 44, new KBAction( new byte[] { 0x30 }, true ) ),
            new KeyPosition( 47, 60, new KBAction( new byte[] { 0x28 }, true ) ),
            new KeyPosition( 48, 46, new KBAction( new byte[] { 0x4c }, true ) ),
            new KeyPosition( 49, 47, new KBAction( new byte[] { 0x4d }, true ) ),
            new KeyPosition( 50, 63, new KBAction( new byte[] { 0x4e }, true ) ),
            new KeyPosition( 51, 48, new KBAction( new byte[] { 0x39 }, true ) ),
            new KeyPosition( 52, 49, new KBAction( new byte[] { 0x04 }, true ) ),
            new KeyPosition( 53, 50, new KBAction( new byte[] { 0x16 }, true ) ),
            new KeyPosition( 54, 51, new KBAction( new byte[] { 0x07 }, true ) ),
            new KeyPosition( 55, 52, new KBAction( new byte[] { 0x09 }, true ) ),
            new KeyPosition( 56, 53, new KBAction( new byte[] { 0x0a }, true ) ),
            new KeyPosition( 57, 54, new KBAction( new byte[] { 0x0b }, true ) ),
            new KeyPosition( 58, 55, new KBAction( new byte[] { 0x0d }, true ) ),
            new KeyPosition( 59, 56, new KBAction( new byte[] { 0x0e }, true ) ),
            new KeyPosition( 60, 57, new KBAction( new byte[] { 0x0f }, true ) ),
            new KeyPosition( 61, 58, new KBAction( new byte[] { 0x33 }, true ) ),
            new KeyPosition( 62, 59, new KBAction( new byte[] { 0x34 }, true ) ),
            new KeyPosition( 63, 61, new KBAction( new byte[] { 0x32 }, true ) ),
            new KeyPosition( 64, 64, new KBAction( new byte[] { 0xe1 }, true ) ),
            new KeyPosition( 65, 65, new KBAction( new byte[] { 0x1d }, true ) ),
            new KeyPosition( 66, 66, new KBAction( new byte[] { 0x1b }, true ) ),
            new KeyPosition( 67, 67, new KBAction( new byte[] { 0x06 }, true ) ),
            new KeyPosition( 68, 68, new KBAction( new byte[] { 0x19 }, true ) ),
            new KeyPosition( 69, 69, new KBAction( new byte[] { 0x05 }, true ) ),
            new KeyPosition( 70, 70, new KBAction( new byte[] { 0x11 }, true ) ),
            new KeyPosition( 71, 71, new KBAction( new byte[] { 0x10 }, true ) ),
            new KeyPosition( 72, 72, new KBAction( new byte[] { 0x36 }, true ) ),
            new KeyPosition( 73, 73, new KBAction( new byte[] { 0x37 }, true ) ),
            new KeyPosition( 74, 74, new KBAction( new byte[] { 0x38 }, true ) ),
            new KeyPosition( 75, 77, new KBAction( new byte[] { 0x87 }, true ) ),
            new KeyPosition( 76, 75, new KBAction( new byte[] { 0xe5 }, true ) ),
            new KeyPosition( 77, 78, new KBAction( new byte[] { 0x52 }, true ) ),
            new KeyPosition( 78, 80, new KBAction( new byte[] { 0xe0 }, true ) ),
            new KeyPosition( 79, 81, new KBAction( new byte[] { 0xe3 }, true ) ),
            new KeyPosition( 80, 82, new KBAction( new byte[] { 0xe2 }, true ) ),
            new KeyPosition( 81, 85, new KBAction( new byte[] { 0x2c }, true ) ),
            new KeyPosition( 82, 87, new KBBaseAction( new byte[] { 0x01, 0x0C }, "Gaming mode" ) ),
            new KeyPosition( 83, 89, new KBAction( new byte[] { 0x88 }, true ) ),
            new KeyPosition( 84, 88, new KBAction( new byte[] { 0xe6 }, true ) ),
            new KeyPosition( 85, 90, new KBAction( new byte[] { 0x65 }, true ) ),
            new KeyPosition( 86, 91, new KBAction( new byte[] { 0xe4 }, true ) ),
            new KeyPosition( 87, 94, new KBAction( new byte[] { 0x50 }, true ) ),
            new KeyPosition( 88, 95, new KBAction( new byte[] { 0x51 }, true ) ),
            new KeyPosition( 89, 79, new KBAction( new byte[] { 0x4f }, true ) ),
        };
    }
}

/*
 * Builds a static lookup table for an 86-key US layout and lets callers turn a key action back
 * into its matrix position. Each KeyPosition entry passes the same number twice (0 through 88) and
 * pairs it with an action. Most entries use KBAction with a single-byte key code, labelled in the
 * trailing comments. Mute, Fn, Volume+ and Volume- instead use KBBaseAction with a two-byte code
 * and a display name, taken from Internationalization.FindString except for the literal "Fn".
 * Because KeyMatrix is a HashSet, the order of the initializer lines (Volume+ at 87 comes before
 * Volume- at 86) has no effect on lookups. GetKeyMatrixRaw is the only reader shown: it scans this
 * set linearly and returns an Offset.
 */
using System;
using System.Collections.Generic;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Legion.Haller;
namespace Galbetor.Module.KG838.Protocol.Layout.Mutation
{
    /// <summary>
    /// https://source.android.com/devices/input/keyboard-devices
    /// </summary>
    class US86LayoutKeyboard
    {

        /// <summary>
        /// https://developer.apple.com/library/archive/technotes/tn2450/_index.html
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
        {
            new KeyPosition(0,0,new KBAction(new byte[]{ 0x29 }, true)), // Esc
            new KeyPosition(1,1,new KBAction(new byte[]{ 0x3A }, true)), // F1
            new KeyPosition(2,2,new KBAction(new byte[]{ 0x3B }, true)), // F2
            new KeyPosition(3,3,new KBAction(new byte[]{ 0x3C }, true)), // F3
            new KeyPosition(4,4,new KBAction(new byte[]{ 0x3D }, true)), // F4
            new KeyPosition(5,5,new KBAction(new byte[]{ 0x3E }, true)), // F5
            new KeyPosition(6,6,new KBAction(new byte[]{ 0x3F }, true)), // F6
            new KeyPosition(7,7,new KBAction(new byte[]{ 0x40 }, true)), // F7
            new KeyPosition(8,8,new KBAction(new byte[]{ 0x41 }, true)), // F8
            new KeyPosition(9,9,new KBAction(new byte[]{ 0x42 }, true)), // F9
            new KeyPosition(10,10,new KBAction(new byte[]{ 0x43 }, true)), // F10
            new KeyPosition(11,11,new KBAction(new byte[]{ 0x44 }, true)), // F11
            new KeyPosition(12,12,new KBAction(new byte[]{ 0x45 }, true)), // F12
            new KeyPosition(13,13,new KBBaseAction(new byte[]{ 0x92, 0x00 }, Internationalization.FindString("Legion.Keyboard.Mute"))), // Mute
            new KeyPosition(14,14,new KBAction(new byte[]{ 0x35 }, true)), // `~
            new KeyPosition(15,15,new KBAction(new byte[]{ 0x1E }, true)), // 1
            new KeyPosition(16,16,new KBAction(new byte[]{ 0x1F }, true)), // 2@
            new KeyPosition(17,17,new KBAction(new byte[]{ 0x20 }, true)), // 3#
            new KeyPosition(18,18,new KBAction(new byte[]{ 0x21 }, true)), // 4$
            new KeyPosition(19,19,new KBAction(new byte[]{ 0x22 }, true)), // 5%
            new KeyPosition(20,20,new KBAction(new byte[]{ 0x23 }, true)), // 6^
            new KeyPosition(21,21,new KBAction(new byte[]{ 0x24 }, true)), // 7&
            new KeyPosition(22,22,new KBAction(new byte[]{ 0x25 }, true)), // 8*
            new KeyPosition(23,23,new KBAction(new byte[]{ 0x26 }, true)), // 9(
            new KeyPosition(24,24,new KBAction(new byte[]{ 0x27 }, true)), // 0)
            new KeyPosition(25,25,new KBAction(new byte[]{ 0x2D }, true)), // -_
            new KeyPosition(26,26,new KBAction(new byte[]{ 0x2E }, true)), // =+
            new KeyPosition(27,27,new KBAction(new byte[]{ 0x89 }, true)), // ¥|
            new KeyPosition(28,28,new KBAction(new byte[]{ 0x2A }, true)), // Back
            new KeyPosition(29,29,new KBAction(new byte[]{ 0x2B }, true)), // Tab
            new KeyPosition(30,30,new KBAction(new byte[]{ 0x14 }, true)), // Q
            new KeyPosition(31,31,new KBAction(new byte[]{ 0x1A }, true)), // W
            new KeyPosition(32,32,new KBAction(new byte[]{ 0x08 }, true)), // E
            new KeyPosition(33,33,new KBAction(new byte[]{ 0x15 }, true)), // R
            new KeyPosition(34,34,new KBAction(new byte[]{ 0x17 }, true)), // T
            new KeyPosition(35,35,new KBAction(new byte[]{ 0x1C }, true)), // Y
            new KeyPosition(36,36,new KBAction(new byte[]{ 0x18 }, true)), // U
            new KeyPosition(37,37,new KBAction(new byte[]{ 0x0C }, true)), // I
            new KeyPosition(38,38,new KBAction(new byte[]{ 0x12 }, true)), // O
            new KeyPosition(39,39,new KBAction(new byte[]{ 0x13 }, true)), // P
            new KeyPosition(40,40,new KBAction(new byte[]{ 0x2F }, true)), // [{
            new KeyPosition(41,41,new KBAction(new byte[]{ 0x30 }, true)), // ]}
            new KeyPosition(42,42,new KBAction(new byte[]{ 0x28 }, true)), // Enter
            new KeyPosition(43,43,new KBAction(new byte[]{ 0x4C }, true)), // Delete
            new KeyPosition(44,44,new KBAction(new byte[]{ 0x39 }, true)), // CapsLock
            new KeyPosition(45,45,new KBAction(new byte[]{ 0x04 }, true)), // A
            new KeyPosition(46,46,new KBAction(new byte[]{ 0x16 }, true)), // S
            new KeyPosition(47,47,new KBAction(new byte[]{ 0x07 }, true)), // D
            new KeyPosition(48,48,new KBAction(new byte[]{ 0x09 }, true)), // F
            new KeyPosition(49,49,new KBAction(new byte[]{ 0x0A }, true)), // G
            new KeyPosition(50,50,new KBAction(new byte[]{ 0x0B }, true)), // H
            new KeyPosition(51,51,new KBAction(new byte[]{ 0x0D }, true)), // J
            new KeyPosition(52,52,new KBAction(new byte[]{ 0x0E }, true)), // K
            new KeyPosition(53,53,new KBAction(new byte[]{ 0x0F }, true)), // L
            new KeyPosition(54,54,new KBAction(new byte[]{ 0x33 }, true)), // ;:
            new KeyPosition(55,55,new KBAction(new byte[]{ 0x34 }, true)), // '"
            new KeyPosition(56,56,new KBAction(new byte[]{ 0x32 }, true)), // #~
            new KeyPosition(57,57,new KBAction(new byte[]{ 0x4B }, true)), // PageUp
            new KeyPosition(58,58,new KBAction(new byte[]{ 0xE1 }, true)), // Shift
            new KeyPosition(59,59,new KBAction(new byte[]{ 0x1D }, true)), // Z
            new KeyPosition(60,60,new KBAction(new byte[]{ 0x1B }, true)), // X
            new KeyPosition(61,61,new KBAction(new byte[]{ 0x06 }, true)), // C
            new KeyPosition(62,62,new KBAction(new byte[]{ 0x19 }, true)), // V
            new KeyPosition(63,63,new KBAction(new byte[]{ 0x05 }, true)), // B
            new KeyPosition(64,64,new KBAction(new byte[]{ 0x11 }, true)), // N
            new KeyPosition(65,65,new KBAction(new byte[]{ 0x10 }, true)), // M
            new KeyPosition(66,66,new KBAction(new byte[]{ 0x36 }, true)), // <,
            new KeyPosition(67,67,new KBAction(new byte[]{ 0x37 }, true)), // >.
            new KeyPosition(68,68,new KBAction(new byte[]{ 0x38 }, true)), // /
            new KeyPosition(69,69,new KBAction(new byte[]{ 0x87 }, true)), // \_ (Ro)
            new KeyPosition(70,70,new KBAction(new byte[]{ 0xE5 }, true)), // Shift
            new KeyPosition(71,71,new KBAction(new byte[]{ 0x52 }, true)), // ↑
            new KeyPosition(72,72,new KBAction(new byte[]{ 0x4E }, true)), // PageDown
            new KeyPosition(73,73,new KBAction(new byte[]{ 0xE0 }, true)), // Ctrl
            new KeyPosition(74,74,new KBAction(new byte[]{ 0xE3 }, true)), // L Windows
            new KeyPosition(75,75,new KBAction(new byte[]{ 0xE2 }, true)), // Alt
            new KeyPosition(76,76,new KBAction(new byte[]{ 0x8B }, true)), // Muhenkan
            new KeyPosition(77,77,new KBAction(new byte[]{ 0x2C }, true)), // SPACE
            new KeyPosition(78,78,new KBAction(new byte[]{ 0x8A }, true)), // Henkan
            new KeyPosition(79,79,new KBAction(new byte[]{ 0xE6 }, true)), // RAlt
            new KeyPosition(80,80,new KBBaseAction(new byte[]{ 0xFB, 0x00 }, "Fn")), // 缺失的 Fn 按键
            new KeyPosition(81,81,new KBAction(new byte[]{ 0xE4 }, true)), // RCtrl
            new KeyPosition(82,82,new KBAction(new byte[]{ 0x50 }, true)), // ←
            new KeyPosition(83,83,new KBAction(new byte[]{ 0x51 }, true)), // ↓
            new KeyPosition(84,84,new KBAction(new byte[]{ 0x4F }, true)), // →
            new KeyPosition(85,85,new KBAction(new byte[]{ 0x46 }, true)), // PrntScn
            new KeyPosition(87,87,new KBBaseAction(new byte[]{ 0x90, 0x00 }, Internationalization.FindString("Legion.Keyboard.VolumeUp"))), // Volume+
            new KeyPosition(86,86,new KBBaseAction(new byte[]{ 0x91, 0x00 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"))), // Volume-
            new KeyPosition(88,88,new KBAction(new byte[]{ 0x2C }, true)), // SPACE
        };

        /// <summary>
        /// Finds the matrix offset for an action by scanning every entry of KeyMatrix until one
        /// matches. The cost grows with the table size, since the set is not keyed by action. The
        /// action 0x2C (Space) sits at both 77 and 88. HashSet enumeration order is not defined, so
        /// for such a duplicated action the method returns whichever matching entry the scan meets
        /// first. A null bk throws a NullReferenceException on the first Equals call. It does not
        /// return -1 in that case.
        /// </summary>
        public static int GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // Duplicate Key
            foreach (var b in KeyMatrix)
            {
                // Equality is decided by the Equals of the passed action, so what counts as the
                // same key is set by the runtime type of bk. An instance of another action class
                // can match only if that type's Equals allows it. For example, a KBAction with
                // byte 0x29 finds the Esc entry only when its Equals compares the key bytes rather
                // than the reference.
                if (bk.Equals(b.KeyAction))
                {
                    // Returns the Offset of the first match and stops the scan, so later entries
                    // holding an equal action are never reached. This is the number that callers
                    // use as the raw matrix position for the key.
                    return b.Offset;
                }
            }
            // Returned when no entry's action equals bk, for example a key code that this layout
            // never lists. Callers must check for -1 before using the result as an index or
            // writing it into a device report.
            return -1;
        }
    }
}

using System.Collections.Generic;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG838.Protocol.Layout.Mutation
{
    /// <summary>
    /// US布局 支持灯光控制的键盘
    /// </summary>
    public class US86LayoutLighting
    {
        /// <summary>
        /// https://developer.apple.com/library/archive/technotes/tn2450/_index.html
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
        {
            new KeyPosition(0,0,new KBAction(new byte[]{ 0x29 }, true)), // Esc
            new KeyPosition(1,8,new KBAction(new byte[]{ 0x3A }, true)), // F1
            new KeyPosition(2,16,new KBAction(new byte[]{ 0x3B }, true)), // F2
            new KeyPosition(3,24,new KBAction(new byte[]{ 0x3C }, true)), // F3
            new KeyPosition(4,32,new KBAction(new byte[]{ 0x3D }, true)), // F4
            new KeyPosition(5,40,new KBAction(new byte[]{ 0x3E }, true)), // F5
            new KeyPosition(6,48,new KBAction(new byte[]{ 0x3F }, true)), // F6
            new KeyPosition(7,56,new KBAction(new byte[]{ 0x40 }, true)), // F7
            new KeyPosition(8,64,new KBAction(new byte[]{ 0x41 }, true)), // F8
            new KeyPosition(9,72,new KBAction(new byte[]{ 0x42 }, true)), // F9
            new KeyPosition(10,80,new KBAction(new byte[]{ 0x43 }, true)), // F10
            new KeyPosition(11,88,new KBAction(new byte[]{ 0x44 }, true)), // F11
            new KeyPosition(12,96,new KBAction(new byte[]{ 0x45 }, true)), // F12
            new KeyPosition(13,1,new KBAction(new byte[]{ 0x35 }, true)), // `~
            new KeyPosition(14,9,new KBAction(new byte[]{ 0x1E }, true)), // 1
            new KeyPosition(15,17,new KBAction(new byte[]{ 0x1F }, true)), // 2@
            new KeyPosition(16,25,new KBAction(new byte[]{ 0x20 }, true)), // 3#
            new KeyPosition(17,33,new KBAction(new byte[]{ 0x21 }, true)), // 4$
            new KeyPosition(18,41,new KBAction(new byte[]{ 0x22 }, true)), // 5%
            new KeyPosition(19,49,new KBAction(new byte[]{ 0x23 }, true)), // 6^
            new KeyPosition(20,57,new KBAction(new byte[]{ 0x24 }, true)), // 7&
            new KeyPosition(21,65,new KBAction(new byte[]{ 0x25 }, true)), // 8*
            new KeyPosition(22,73,new KBAction(new byte[]{ 0x26 }, true)), // 9(
            new KeyPosition(23,81,new KBAction(new byte[]{ 0x27 }, true)), // 0)
            new KeyPosition(24,89,new KBAction(new byte[]{ 0x2D }, true)), // -_
            new KeyPosition(25,97,new KBAction(new byte[]{ 0x2E }, true)), // =+
            new KeyPosition(26,105,new KBAction(new byte[]{ 0x89 }, true)), // ¥|
            new KeyPosition(27,113,new KBAction(new byte[]{ 0x2A }, true)), // Back
            new KeyPosition(28,2,new KBAction(new byte[]{ 0x2B }, true)), // Tab
            new KeyPosition(29,10,new KBAction(new byte[]{ 0x14 }, true)), // Q
            new KeyPosition(30,18,new KBAction(new byte[]{ 0x1A }, true)), // W
            new KeyPosition(31,26,new KBAction(new byte[]{ 0x08 }, true)), // E
            new KeyPosition(32,34,new KBAction(new byte[]{ 0x15 }, true)), // R
            new KeyPosition(33,42,new KBAction(new byte[]{ 0x17 }, true)), // T
            new KeyPosition(34,50,new KBAction(new byte[]{ 0x1C }, true)), // Y
            new KeyPosition(35,58,new KBAction(new byte[]{ 0x18 }, true)), // U
            new KeyPosition(36,66,new KBAction(new byte[]{ 0x0C }, true)), // I
            new KeyPosition(37,74,new KBAction(new byte[]{ 0x12 }, true)), // O
            new KeyPosition(38,82,new KBAction(new byte[]{ 0x13 }, true)), // P
            new KeyPosition(39,90,new KBAction(new byte[]{ 0x2F }, true)), // [{
            new KeyPosition(40,98,new KBAction(new byte[]{ 0x30 }, true)), // ]}
            new KeyPosition(41,106,new KBAction(new byte[]{ 0x28 }, true)), // Enter
            new KeyPosition(42,114,new KBAction(new byte[]{ 0x4C }, true)), // Delete
            new KeyPosition(43,3,new KBAction(new byte[]{ 0x39 }, true)), // CapsLock
            new KeyPosition(44,11,new KBAction(new byte[]{ 0x04 }, true)), // A
            new KeyPosition(45,19,new KBAction(new byte[]{ 0x16 }, true)), // S
            new KeyPosition(46,27,new KBAction(new byte[]{ 0x07 }, true)), // D
            new KeyPosition(47,35,new KBAction(new byte[]{ 0x09 }, true)), // F
            new KeyPosition(48,43,new KBAction(new byte[]{ 0x0A }, true)), // G
            new KeyPosition(49,51,new KBAction(new byte[]{ 0x0B }, true)), // H
            new KeyPosition(50,59,new KBAction(new byte[]{ 0x0D }, true)), // J
            new KeyPosition(51,67,new KBAction(new byte[]{ 0x0E }, true)), // K
            new KeyPosition(52,75,new KBAction(new byte[]{ 0x0F }, true)), // L
            new KeyPosition(53,83,new KBAction(new byte[]{ 0x33 }, true)), // ;:
            new KeyPosition(54,91,new KBAction(new byte[]{ 0x34 }, true)), // '"
            new KeyPosition(55,99,new KBAction(new byte[]{ 0x32 }, true)), // #~
            new KeyPosition(56,107,new KBAction(new byte[]{ 0x4B }, true)), // PageUp
            new KeyPosition(57,4,new KBAction(new byte[]{ 0xE1 }, true)), // Shift
            new KeyPosition(58,12,new KBAction(new byte[]{ 0x1D }, true)), // Z
            new KeyPosition(59,20,new KBAction(new byte[]{ 0x1B }, true)), // X
            new KeyPosition(60,28,new KBAction(new byte[]{ 0x06 }, true)), // C
            new KeyPosition(61,36,new KBAction(new byte[]{ 0x19 }, true)), // V
            new KeyPosition(62,44,new KBAction(new byte[]{ 0x05 }, true)), // B
            new KeyPosition(63,52,new KBAction(new byte[]{ 0x11 }, true)), // N
            new KeyPosition(64,60,new KBAction(new byte[]{ 0x10 }, true)), // M
            new KeyPosition(65,68,new KBAction(new byte[]{ 0x36 }, true)), // <,
            new KeyPosition(66,76,new KBAction(new byte[]{ 0x37 }, true)), // >.
            new KeyPosition(67,84,new KBAction(new byte[]{ 0x38 }, true)), // /
            new KeyPosition(68,92,new KBAction(new byte[]{ 0x87 }, true)), // \_ (Ro)
            new KeyPosition(69,100,new KBAction(new byte[]{ 0xE5 }, true)), // Shift
            new KeyPosition(70,108,new KBAction(new byte[]{ 0x52 }, true)), // ↑
            new KeyPosition(71,116,new KBAction(new byte[]{ 0x4E }, true)), // PageDown
            new KeyPosition(72,5,new KBAction(new byte[]{ 0xE0 }, true)), // Ctrl
            new KeyPosition(73,13,new KBAction(new byte[]{ 0xE3 }, true)), // L Windows
            new KeyPosition(74,21,new KBAction(new byte[]{ 0xE2 }, true)), // Alt
            new KeyPosition(75,29,new KBAction(new byte[]{ 0x8B }, true)), // Muhenkan
            new KeyPosition(76,37,new KBAction(new byte[]{ 0x2C }, true)), // SPACE
            new KeyPosition(77,45,new KBAction(new byte[]{ 0x8A }, true)), // Henkan
            new KeyPosition(78,53,new KBAction(new byte[]{ 0xE6 }, true)), // RAlt
            new KeyPosition(79,61,new KBBaseAction(new byte[]{ 0xFB, 0xFF }, "Fn")), // 缺失的 Fn 按键
            new KeyPosition(80,69,new KBAction(new byte[]{ 0xE4 }, true)), // RCtrl
            new KeyPosition(81,77,new KBAction(new byte[]{ 0x50 }, true)), // ←
            new KeyPosition(82,85,new KBAction(new byte[]{ 0x51 }, true)), // ↓
            new KeyPosition(83,93,new KBAction(new byte[]{ 0x4F }, true)), // →
            new KeyPosition(84,101,new KBAction(new byte[]{ 0x46 }, true)), // PrntScn
            new KeyPosition(85,37,new KBAction(new byte[]{ 0x2C }, true)), // SPACE
        };

    }
}

using System.Collections.Generic;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyAction.Keyboard;

namespace Galbetor.Module.KG828UR.Protocol.Layout.Mutation
{
    /// <summary>
    /// Lighting-matrix positions for the same 87 keys. The layout id of each key matches its layout id in
    /// US87LayoutKeyboard, so Tab is layout id 33 in both, with device offset 2 there and 32 here. This class
    /// holds only the set and defines no lookup method.
    /// </summary>
    public class US87LayoutLighting
    {
        /// <summary>
        /// Entries are listed roughly in device offset order rather than layout id order, and the two agree only
        /// at the start. Layout ids 0..31 keep the same device offset. Tab through End (layout id 33..48) sit one
        /// lower, Tab at 32. CapsLock through Enter (layout id 50..62) sit two lower, Enter at 60. PageUp
        /// (layout id 32) and PageDown (layout id 49) move to 62 and 63. The Shift row (layout id 63..74) sits one
        /// higher, RightShift at 75. The bottom row and arrows are spread out, for example Space at
        /// 85 and Down at 95, so 61, 76, 77, 83, 84, 86, 87, 89 and 93 stay unused and the highest
        /// device offset is 95. Gaming mode (layout id 81) sits at 92, after Application (90) and RightControl
        /// (91), though its layout id comes before theirs. Each layout id and device offset appears once, and changing
        /// a device offset changes which lighting position that key maps to.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>(new KeyPosition[]{
        new KeyPosition(0, 0, new KBAction(new byte[]{KBKeyboardCode.Esc },true)),
        new KeyPosition(1, 1, new KBAction(new byte[]{KBKeyboardCode.F1 },true)),
        new KeyPosition(2, 2, new KBAction(new byte[]{KBKeyboardCode.F2 },true)),
        new KeyPosition(3, 3, new KBAction(new byte[]{KBKeyboardCode.F3 },true)),
        new KeyPosition(4, 4, new KBAction(new byte[]{KBKeyboardCode.F4 },true)),
        new KeyPosition(5, 5, new KBAction(new byte[]{KBKeyboardCode.F5 },true)),
        new KeyPosition(6, 6, new KBAction(new byte[]{KBKeyboardCode.F6 },true)),
        new KeyPosition(7, 7, new KBAction(new byte[]{KBKeyboardCode.F7 },true)),
        new KeyPosition(8, 8, new KBAction(new byte[]{KBKeyboardCode.F8 },true)),
        new KeyPosition(9, 9, new KBAction(new byte[]{KBKeyboardCode.F9 },true)),
        new KeyPosition(10, 10, new KBAction(new byte[]{KBKeyboardCode.F10 },true)),
        new KeyPosition(11, 11, new KBAction(new byte[]{KBKeyboardCode.F11 },true)),
        new KeyPosition(12, 12, new KBAction(new byte[]{KBKeyboardCode.F12 },true)),
        new KeyPosition(13, 13, new KBAction(new byte[]{KBKeyboardCode.PrintScreen},true)),
        new KeyPosition(14, 14, new KBAction(new byte[]{KBKeyboardCode.ScrollLock },true)),
        new KeyPosition(15, 15, new KBAction(new byte[]{KBKeyboardCode.Pause },true)),
        new KeyPosition(16, 16, new KBAction(new byte[]{KBKeyboardCode.Grave},true)),
        new KeyPosition(17, 17, new KBAction(new byte[]{KBKeyboardCode.One },true)),
        new KeyPosition(18, 18, new KBAction(new byte[]{KBKeyboardCode.Two },true)),
        new KeyPosition(19, 19, new KBAction(new byte[]{KBKeyboardCode.Three },true)),
        new KeyPosition(20, 20, new KBAction(new byte[]{KBKeyboardCode.Four },true)),
        new KeyPosition(21, 21, new KBAction(new byte[]{KBKeyboardCode.Five },true)),
        new KeyPosition(22, 22, new KBAction(new byte[]{KBKeyboardCode.Six },true)),
        new KeyPosition(23, 23, new KBAction(new byte[]{KBKeyboardCode.Seven },true)),
        new KeyPosition(24, 24, new KBAction(new byte[]{KBKeyboardCode.Eight},true)),
        new KeyPosition(25, 25, new KBAction(new byte[]{KBKeyboardCode.Nine },true)),
        new KeyPosition(26, 26, new KBAction(new byte[]{KBKeyboardCode.Zero},true)),
        new KeyPosition(27, 27, new KBAction(new byte[]{KBKeyboardCode.Minus},true)),
        new KeyPosition(28, 28, new KBAction(new byte[]{KBKeyboardCode.Equal},true)),
        new KeyPosition(29, 29, new KBAction(new byte[]{KBKeyboardCode.Backspace},true)),
        new KeyPosition(30, 30, new KBAction(new byte[]{KBKeyboardCode.Insert},true)),
        new KeyPosition(31, 31, new KBAction(new byte[]{KBKeyboardCode.Home },true)),
        new KeyPosition(33, 32, new KBAction(new byte[]{KBKeyboardCode.Tab },true)),
        new KeyPosition(34, 33, new KBAction(new byte[]{KBKeyboardCode.Q},true)),
        new KeyPosition(35, 34, new KBAction(new byte[]{KBKeyboardCode.W},true)),
        new KeyPosition(36, 35, new KBAction(new byte[]{KBKeyboardCode.E},true)),
        new KeyPosition(37, 36, new KBAction(new byte[]{KBKeyboardCode.R},true)),
        new KeyPosition(38, 37, new KBAction(new byte[]{KBKeyboardCode.T},true)),
        new KeyPosition(39, 38, new KBAction(new byte[]{KBKeyboardCode.Y},true)),
        new KeyPosition(40, 39, new KBAction(new byte[]{KBKeyboardCode.U},true)),
        new KeyPosition(41, 40, new KBAction(new byte[]{KBKeyboardCode.I},true)),
        new KeyPosition(42, 41, new KBAction(new byte[]{KBKeyboardCode.O},true)),
        new KeyPosition(43, 42, new KBAction(new byte[]{KBKeyboardCode.P},true)),
        new KeyPosition(44, 43, new KBAction(new byte[]{KBKeyboardCode.OpenSquareBracke},true)),
        new KeyPosition(45, 44, new KBAction(new byte[]{KBKeyboardCode.CloseSquareBracket},true)),
        new KeyPosition(46, 45, new KBAction(new byte[]{KBKeyboardCode.Backslash},true)),
        new KeyPosition(47, 46, new KBAction(new byte[]{KBKeyboardCode.Delete },true)),
        new KeyPosition(48, 47, new KBAction(new byte[]{KBKeyboardCode.End },true)),
        new KeyPosition(50, 48, new KBAction(new byte[]{KBKeyboardCode.CapsLock},true)),
        new KeyPosition(51, 49, new KBAction(new byte[]{KBKeyboardCode.A},true)),
        new KeyPosition(52, 50, new KBAction(new byte[]{KBKeyboardCode.S},true)),
        new KeyPosition(53, 51, new KBAction(new byte[]{KBKeyboardCode.D},true)),
        new KeyPosition(54, 52, new KBAction(new byte[]{KBKeyboardCode.F},true)),
        new KeyPosition(55, 53, new KBAction(new byte[]{KBKeyboardCode.G},true)),
        new KeyPosition(56, 54, new KBAction(new byte[]{KBKeyboardCode.H},true)),
        new KeyPosition(57, 55, new KBAction(new byte[]{KBKeyboardCode.J},true)),
        new KeyPosition(58, 56, new KBAction(new byte[]{KBKeyboardCode.K},true)),
        new KeyPosition(59, 57, new KBAction(new byte[]{KBKeyboardCode.L},true)),
        new KeyPosition(60, 58, new KBAction(new byte[]{KBKeyboardCode.Semicolon},true)),
        new KeyPosition(61, 59, new KBAction(new byte[]{KBKeyboardCode.Quote},true)),
        new KeyPosition(62, 60, new KBAction(new byte[]{KBKeyboardCode.Enter},true)),
        new KeyPosition(32, 62, new KBAction(new byte[]{KBKeyboardCode.PageUp},true)),
        new KeyPosition(49, 63, new KBAction(new byte[]{KBKeyboardCode.PageDown},true)),
        new KeyPosition(63, 64, new KBAction(new byte[]{KBKeyboardCode.LeftShift                 },true)),
        new KeyPosition(64, 65, new KBAction(new byte[]{KBKeyboardCode.Z},true)),
        new KeyPosition(65, 66, new KBAction(new byte[]{KBKeyboardCode.X},true)),
        new KeyPosition(66, 67, new KBAction(new byte[]{KBKeyboardCode.C},true)),
        new KeyPosition(67, 68, new KBAction(new byte[]{KBKeyboardCode.V},true)),
        new KeyPosition(68, 69, new KBAction(new byte[]{KBKeyboardCode.B },true)),
        new KeyPosition(69, 70, new KBAction(new byte[]{KBKeyboardCode.N},true)),
        new KeyPosition(70, 71, new KBAction(new byte[]{KBKeyboardCode.M             },true)),
        new KeyPosition(71, 72, new KBAction(new byte[]{KBKeyboardCode.Comma},true)),
        new KeyPosition(72, 73, new KBAction(new byte[]{KBKeyboardCode.Period },true)),
        new KeyPosition(73, 74, new KBAction(new byte[]{KBKeyboardCode.Slash},true)),
        new KeyPosition(74, 75, new KBAction(new byte[]{KBKeyboardCode.RightShift  },true)),
        new KeyPosition(75, 78, new KBAction(new byte[]{KBKeyboardCode.Up},true)),
        new KeyPosition(86, 79, new KBAction(new byte[]{KBKeyboardCode.Right },true)),
        new KeyPosition(76, 80, new KBAction(new byte[]{KBKeyboardCode.LeftControl  },true)),
        new KeyPosition(77, 81, new KBAction(new byte[]{KBKeyboardCode.LeftGui},true)),
        new KeyPosition(78, 82, new KBAction(new byte[]{KBKeyboardCode.LeftAlt  },true)),
        new KeyPosition(79, 85, new KBAction(new byte[]{KBKeyboardCode.Space     },true)),
        new KeyPosition(80, 88, new KBAction(new byte[]{KBKeyboardCode.RightAlt  },true)),
        new KeyPosition(81, 92, new KBBaseAction(new byte[]{0x1,0x0C},"Gaming mode"  )),
        new KeyPosition(82, 90, new KBAction(new byte[]{KBKeyboardCode.Application },true)),
        new KeyPosition(83, 91, new KBAction(new byte[]{KBKeyboardCode.RightControl },true)),
        new KeyPosition(84, 94, new KBAction(new byte[]{KBKeyboardCode.Left },true)),
        new KeyPosition(85, 95, new KBAction(new byte[]{KBKeyboardCode.Down  },true)),
        });
    }
}

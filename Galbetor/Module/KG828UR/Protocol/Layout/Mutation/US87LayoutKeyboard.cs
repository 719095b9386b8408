using Galbetor.UI.KeyAction.Interface;
using System.Collections.Generic;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyAction.Keyboard;

namespace Galbetor.Module.KG828UR.Protocol.Layout.Mutation
{
    /// <summary>
    /// Assignment-matrix positions for every key of the US 87-key layout. The layout id is the key's index in
    /// reading order and matches the layout id of the same key in US87LayoutLighting, so the layout id carries a
    /// key between the two tables while each table gives its own device offset.
    /// </summary>
    class US87LayoutKeyboard
    {
        /// <summary>
        /// The device offset packs eight slots per column: device offset = column * 8 + row. Esc is 0, F1 is 8
        /// (column 1, row 0), Q is 10 (column 1, row 2) and Down is 125 (column 15, row 5), so
        /// every value fits in 0..127 and rows 6 and 7 are never used. The layout id runs 0..86 without gaps,
        /// but device offset does not follow reading rows for the navigation and arrow keys: PageUp is in
        /// the number row yet sits at 115 (column 14, row 3), and Up and Left follow it at 116 and
        /// 117. Each layout id and each device offset appears once, so a new key must take a free slot or two
        /// keys resolve to the same position. The Gaming mode key is the only entry built as a
        /// KBBaseAction from raw bytes rather than a keyboard code, so only an action equal to that
        /// one finds it.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>(new KeyPosition[]{
        new KeyPosition(0, 0, new KBAction(new byte[]{KBKeyboardCode.Esc },true)),
        new KeyPosition(1, 8, new KBAction(new byte[]{KBKeyboardCode.F1 },true)),
        new KeyPosition(2, 16, new KBAction(new byte[]{KBKeyboardCode.F2 },true)),
        new KeyPosition(3, 24, new KBAction(new byte[]{KBKeyboardCode.F3 },true)),
        new KeyPosition(4, 32, new KBAction(new byte[]{KBKeyboardCode.F4 },true)),
        new KeyPosition(5, 40, new KBAction(new byte[]{KBKeyboardCode.F5 },true)),
        new KeyPosition(6, 48, new KBAction(new byte[]{KBKeyboardCode.F6 },true)),
        new KeyPosition(7, 56, new KBAction(new byte[]{KBKeyboardCode.F7 },true)),
        new KeyPosition(8, 64, new KBAction(new byte[]{KBKeyboardCode.F8 },true)),
        new KeyPosition(9, 72, new KBAction(new byte[]{KBKeyboardCode.F9 },true)),
        new KeyPosition(10, 80, new KBAction(new byte[]{KBKeyboardCode.F10 },true)),
        new KeyPosition(11, 88, new KBAction(new byte[]{KBKeyboardCode.F11 },true)),
        new KeyPosition(12, 96, new KBAction(new byte[]{KBKeyboardCode.F12 },true)),
        new KeyPosition(13, 104, new KBAction(new byte[]{KBKeyboardCode.PrintScreen},true)),
        new KeyPosition(14, 112, new KBAction(new byte[]{KBKeyboardCode.ScrollLock },true)),
        new KeyPosition(15, 120, new KBAction(new byte[]{KBKeyboardCode.Pause },true)),
        new KeyPosition(16, 1, new KBAction(new byte[]{KBKeyboardCode.Grave},true)),
        new KeyPosition(17, 9, new KBAction(new byte[]{KBKeyboardCode.One },true)),
        new KeyPosition(18, 17, new KBAction(new byte[]{KBKeyboardCode.Two },true)),
        new KeyPosition(19, 25, new KBAction(new byte[]{KBKeyboardCode.Three },true)),
        new KeyPosition(20, 33, new KBAction(new byte[]{KBKeyboardCode.Four },true)),
        new KeyPosition(21, 41, new KBAction(new byte[]{KBKeyboardCode.Five },true)),
        new KeyPosition(22, 49, new KBAction(new byte[]{KBKeyboardCode.Six },true)),
        new KeyPosition(23, 57, new KBAction(new byte[]{KBKeyboardCode.Seven },true)),
        new KeyPosition(24, 65, new KBAction(new byte[]{KBKeyboardCode.Eight},true)),
        new KeyPosition(25, 73, new KBAction(new byte[]{KBKeyboardCode.Nine },true)),
        new KeyPosition(26, 81, new KBAction(new byte[]{KBKeyboardCode.Zero},true)),
        new KeyPosition(27, 89, new KBAction(new byte[]{KBKeyboardCode.Minus},true)),
        new KeyPosition(28, 97, new KBAction(new byte[]{KBKeyboardCode.Equal},true)),
        new KeyPosition(29, 105, new KBAction(new byte[]{KBKeyboardCode.Backspace},true)),
        new KeyPosition(30, 113, new KBAction(new byte[]{KBKeyboardCode.Insert},true)),
        new KeyPosition(31, 121, new KBAction(new byte[]{KBKeyboardCode.Home },true)),
        new KeyPosition(32, 115, new KBAction(new byte[]{KBKeyboardCode.PageUp},true)),
        new KeyPosition(33, 2, new KBAction(new byte[]{KBKeyboardCode.Tab },true)),
        new KeyPosition(34, 10, new KBAction(new byte[]{KBKeyboardCode.Q},true)),
        new KeyPosition(35, 18, new KBAction(new byte[]{KBKeyboardCode.W},true)),
        new KeyPosition(36, 26, new KBAction(new byte[]{KBKeyboardCode.E},true)),
        new KeyPosition(37, 34, new KBAction(new byte[]{KBKeyboardCode.R},true)),
        new KeyPosition(38, 42, new KBAction(new byte[]{KBKeyboardCode.T},true)),
        new KeyPosition(39, 50, new KBAction(new byte[]{KBKeyboardCode.Y},true)),
        new KeyPosition(40, 58, new KBAction(new byte[]{KBKeyboardCode.U},true)),
        new KeyPosition(41, 66, new KBAction(new byte[]{KBKeyboardCode.I},true)),
        new KeyPosition(42, 74, new KBAction(new byte[]{KBKeyboardCode.O},true)),
        new KeyPosition(43, 82, new KBAction(new byte[]{KBKeyboardCode.P},true)),
        new KeyPosition(44, 90, new KBAction(new byte[]{KBKeyboardCode.OpenSquareBracke},true)),
        new KeyPosition(45, 98, new KBAction(new byte[]{KBKeyboardCode.CloseSquareBracket},true)),
        new KeyPosition(46, 106, new KBAction(new byte[]{KBKeyboardCode.Backslash},true)),
        new KeyPosition(47, 114, new KBAction(new byte[]{KBKeyboardCode.Delete },true)),
        new KeyPosition(48, 122, new KBAction(new byte[]{KBKeyboardCode.End },true)),
        new KeyPosition(49, 123, new KBAction(new byte[]{KBKeyboardCode.PageDown},true)),
        new KeyPosition(50, 3, new KBAction(new byte[]{KBKeyboardCode.CapsLock},true)),
        new KeyPosition(51, 11, new KBAction(new byte[]{KBKeyboardCode.A},true)),
        new KeyPosition(52, 19, new KBAction(new byte[]{KBKeyboardCode.S},true)),
        new KeyPosition(53, 27, new KBAction(new byte[]{KBKeyboardCode.D},true)),
        new KeyPosition(54, 35, new KBAction(new byte[]{KBKeyboardCode.F},true)),
        new KeyPosition(55, 43, new KBAction(new byte[]{KBKeyboardCode.G},true)),
        new KeyPosition(56, 51, new KBAction(new byte[]{KBKeyboardCode.H},true)),
        new KeyPosition(57, 59, new KBAction(new byte[]{KBKeyboardCode.J},true)),
        new KeyPosition(58, 67, new KBAction(new byte[]{KBKeyboardCode.K},true)),
        new KeyPosition(59, 75, new KBAction(new byte[]{KBKeyboardCode.L},true)),
        new KeyPosition(60, 83, new KBAction(new byte[]{KBKeyboardCode.Semicolon},true)),
        new KeyPosition(61, 91, new KBAction(new byte[]{KBKeyboardCode.Quote},true)),
        new KeyPosition(62, 99, new KBAction(new byte[]{KBKeyboardCode.Enter},true)),
        new KeyPosition(63, 4, new KBAction(new byte[]{KBKeyboardCode.LeftShift                 },true)),
        new KeyPosition(64, 12, new KBAction(new byte[]{KBKeyboardCode.Z},true)),
        new KeyPosition(65, 20, new KBAction(new byte[]{KBKeyboardCode.X},true)),
        new KeyPosition(66, 28, new KBAction(new byte[]{KBKeyboardCode.C},true)),
        new KeyPosition(67, 36, new KBAction(new byte[]{KBKeyboardCode.V},true)),
        new KeyPosition(68, 44, new KBAction(new byte[]{KBKeyboardCode.B },true)),
        new KeyPosition(69, 52, new KBAction(new byte[]{KBKeyboardCode.N},true)),
        new KeyPosition(70, 60, new KBAction(new byte[]{KBKeyboardCode.M             },true)),
        new KeyPosition(71, 68, new KBAction(new byte[]{KBKeyboardCode.Comma},true)),
        new KeyPosition(72, 76, new KBAction(new byte[]{KBKeyboardCode.Period },true)),
        new KeyPosition(73, 84, new KBAction(new byte[]{KBKeyboardCode.Slash},true)),
        new KeyPosition(74, 92, new KBAction(new byte[]{KBKeyboardCode.RightShift  },true)),
        new KeyPosition(75, 116, new KBAction(new byte[]{KBKeyboardCode.Up},true)),
        new KeyPosition(76, 5, new KBAction(new byte[]{KBKeyboardCode.LeftControl  },true)),
        new KeyPosition(77, 13, new KBAction(new byte[]{KBKeyboardCode.LeftGui},true)),
        new KeyPosition(78, 21, new KBAction(new byte[]{KBKeyboardCode.LeftAlt  },true)),
        new KeyPosition(79, 45, new KBAction(new byte[]{KBKeyboardCode.Space     },true)),
        new KeyPosition(80, 69, new KBAction(new byte[]{KBKeyboardCode.RightAlt  },true)),
        new KeyPosition(81, 77, new KBBaseAction(new byte[]{0x1,0x0C},"Gaming mode"  )),
        new KeyPosition(82, 85, new KBAction(new byte[]{KBKeyboardCode.Application },true)),
        new KeyPosition(83, 93, new KBAction(new byte[]{KBKeyboardCode.RightControl },true)),
        new KeyPosition(84, 117, new KBAction(new byte[]{KBKeyboardCode.Left },true)),
        new KeyPosition(85, 125, new KBAction(new byte[]{KBKeyboardCode.Down  },true)),
        new KeyPosition(86, 124, new KBAction(new byte[]{KBKeyboardCode.Right },true)),
        });

        /// <summary>
        /// Returns the layout id of the entry whose KeyAction equals bk, or -1 when
        /// no entry matches. Equality is decided by bk's own Equals, so the passed action must
        /// compare equal to the stored KBAction or KBBaseAction. A null bk throws
        /// NullReferenceException.
        /// </summary>
        public static int GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // Linear scan of all 87 entries. HashSet order is unspecified, so if two entries ever
            // held equal actions, which layout id comes back would not be defined.
            foreach (var item in KeyMatrix)
                if (bk.Equals(item.KeyAction))
                    return item.Offset;
            // -1 means not found and must be checked before the result is used as a slot index.
            return -1;
        }
        
    }
}

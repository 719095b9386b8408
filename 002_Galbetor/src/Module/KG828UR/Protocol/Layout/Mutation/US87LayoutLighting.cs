using System.Collections.Generic;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyAction.Keyboard;

namespace Galbetor.Module.KG828UR.Protocol.Layout.Mutation
{
    /// <summary>
    /// Lighting-matrix positions for the same 87 keys. The Raw of each key matches its Raw in
    /// US87LayoutKeyboard, so Tab is Raw 33 in both, with Offset 2 there and 32 here. This class
    /// holds only the set and defines no lookup method.
    /// </summary>
    public class US87LayoutLighting
    {
        /// <summary>
        /// Entries are listed roughly in Offset order rather than Raw order, and the two agree only
        /// at the start. Raw 0..31 keep the same Offset. Tab through End (Raw 33..48) sit one
        /// lower, Tab at 32. CapsLock through Enter (Raw 50..62) sit two lower, Enter at 60. PageUp
        /// (Raw 32) and PageDown (Raw 49) move to 62 and 63. The Shift row (Raw 63..74) sits one
        /// higher, RightShift at 75. The bottom row and arrows are spread out, for example Space at
        /// 85 and Down at 95, so 61, 76, 77, 83, 84, 86, 87, 89 and 93 stay unused and the highest
        /// Offset is 95. Gaming mode (Raw 81) sits at 92, after Application (90) and RightControl
        /// (91), though its Raw comes before theirs. Each Raw and Offset appears once, and changing
        /// an Offset changes which lighting position that key maps to.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>(new KeyPosition[]{
        new KeyPosition{ Raw=0, Offset=0, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Esc },true) },
        new KeyPosition{ Raw=1, Offset=1, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F1 },true) },
        new KeyPosition{ Raw=2, Offset=2, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F2 },true) },
        new KeyPosition{ Raw=3, Offset=3, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F3 },true) },
        new KeyPosition{ Raw=4, Offset=4, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F4 },true) },
        new KeyPosition{ Raw=5, Offset=5, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F5 },true) },
        new KeyPosition{ Raw=6, Offset=6, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F6 },true) },
        new KeyPosition{ Raw=7, Offset=7, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F7 },true) },
        new KeyPosition{ Raw=8, Offset=8, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F8 },true) },
        new KeyPosition{ Raw=9, Offset=9, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F9 },true) },
        new KeyPosition{ Raw=10, Offset=10, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F10 },true) },
        new KeyPosition{ Raw=11, Offset=11, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F11 },true) },
        new KeyPosition{ Raw=12, Offset=12, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F12 },true) },
        new KeyPosition{ Raw=13, Offset=13, KeyAction=new KBAction(new byte[]{KBKeyboardCode.PrintScreen},true) },
        new KeyPosition{ Raw=14, Offset=14, KeyAction=new KBAction(new byte[]{KBKeyboardCode.ScrollLock },true) },
        new KeyPosition{ Raw=15, Offset=15, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Pause },true) },
        new KeyPosition{ Raw=16, Offset=16, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Grave},true) },
        new KeyPosition{ Raw=17, Offset=17, KeyAction=new KBAction(new byte[]{KBKeyboardCode.One },true) },
        new KeyPosition{ Raw=18, Offset=18, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Two },true) },
        new KeyPosition{ Raw=19, Offset=19, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Three },true) },
        new KeyPosition{ Raw=20, Offset=20, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Four },true) },
        new KeyPosition{ Raw=21, Offset=21, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Five },true) },
        new KeyPosition{ Raw=22, Offset=22, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Six },true) },
        new KeyPosition{ Raw=23, Offset=23, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Seven },true) },
        new KeyPosition{ Raw=24, Offset=24, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Eight},true) },
        new KeyPosition{ Raw=25, Offset=25, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Nine },true) },
        new KeyPosition{ Raw=26, Offset=26, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Zero},true) },
        new KeyPosition{ Raw=27, Offset=27, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Minus},true) },
        new KeyPosition{ Raw=28, Offset=28, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Equal},true) },
        new KeyPosition{ Raw=29, Offset=29, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Backspace},true) },
        new KeyPosition{ Raw=30, Offset=30, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Insert},true) },
        new KeyPosition{ Raw=31, Offset=31, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Home },true) },
        new KeyPosition{ Raw=33, Offset=32, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Tab },true) },
        new KeyPosition{ Raw=34, Offset=33, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Q},true) },
        new KeyPosition{ Raw=35, Offset=34, KeyAction=new KBAction(new byte[]{KBKeyboardCode.W},true) },
        new KeyPosition{ Raw=36, Offset=35, KeyAction=new KBAction(new byte[]{KBKeyboardCode.E},true) },
        new KeyPosition{ Raw=37, Offset=36, KeyAction=new KBAction(new byte[]{KBKeyboardCode.R},true) },
        new KeyPosition{ Raw=38, Offset=37, KeyAction=new KBAction(new byte[]{KBKeyboardCode.T},true) },
        new KeyPosition{ Raw=39, Offset=38, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Y},true) },
        new KeyPosition{ Raw=40, Offset=39, KeyAction=new KBAction(new byte[]{KBKeyboardCode.U},true) },
        new KeyPosition{ Raw=41, Offset=40, KeyAction=new KBAction(new byte[]{KBKeyboardCode.I},true) },
        new KeyPosition{ Raw=42, Offset=41, KeyAction=new KBAction(new byte[]{KBKeyboardCode.O},true) },
        new KeyPosition{ Raw=43, Offset=42, KeyAction=new KBAction(new byte[]{KBKeyboardCode.P},true) },
        new KeyPosition{ Raw=44, Offset=43, KeyAction=new KBAction(new byte[]{KBKeyboardCode.OpenSquareBracke},true) },
        new KeyPosition{ Raw=45, Offset=44, KeyAction=new KBAction(new byte[]{KBKeyboardCode.CloseSquareBracket},true) },
        new KeyPosition{ Raw=46, Offset=45, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Backslash},true) },
        new KeyPosition{ Raw=47, Offset=46, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Delete },true) },
        new KeyPosition{ Raw=48, Offset=47, KeyAction=new KBAction(new byte[]{KBKeyboardCode.End },true) },
        new KeyPosition{ Raw=50, Offset=48, KeyAction=new KBAction(new byte[]{KBKeyboardCode.CapsLock},true) },
        new KeyPosition{ Raw=51, Offset=49, KeyAction=new KBAction(new byte[]{KBKeyboardCode.A},true) },
        new KeyPosition{ Raw=52, Offset=50, KeyAction=new KBAction(new byte[]{KBKeyboardCode.S},true) },
        new KeyPosition{ Raw=53, Offset=51, KeyAction=new KBAction(new byte[]{KBKeyboardCode.D},true) },
        new KeyPosition{ Raw=54, Offset=52, KeyAction=new KBAction(new byte[]{KBKeyboardCode.F},true) },
        new KeyPosition{ Raw=55, Offset=53, KeyAction=new KBAction(new byte[]{KBKeyboardCode.G},true) },
        new KeyPosition{ Raw=56, Offset=54, KeyAction=new KBAction(new byte[]{KBKeyboardCode.H},true) },
        new KeyPosition{ Raw=57, Offset=55, KeyAction=new KBAction(new byte[]{KBKeyboardCode.J},true) },
        new KeyPosition{ Raw=58, Offset=56, KeyAction=new KBAction(new byte[]{KBKeyboardCode.K},true) },
        new KeyPosition{ Raw=59, Offset=57, KeyAction=new KBAction(new byte[]{KBKeyboardCode.L},true) },
        new KeyPosition{ Raw=60, Offset=58, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Semicolon},true) },
        new KeyPosition{ Raw=61, Offset=59, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Quote},true) },
        new KeyPosition{ Raw=62, Offset=60, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Enter},true) },
        new KeyPosition{ Raw=32, Offset=62, KeyAction=new KBAction(new byte[]{KBKeyboardCode.PageUp},true) },
        new KeyPosition{ Raw=49, Offset=63, KeyAction=new KBAction(new byte[]{KBKeyboardCode.PageDown},true) },
        new KeyPosition{ Raw=63, Offset=64, KeyAction=new KBAction(new byte[]{KBKeyboardCode.LeftShift                 },true) },
        new KeyPosition{ Raw=64, Offset=65, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Z},true) },
        new KeyPosition{ Raw=65, Offset=66, KeyAction=new KBAction(new byte[]{KBKeyboardCode.X},true) },
        new KeyPosition{ Raw=66, Offset=67, KeyAction=new KBAction(new byte[]{KBKeyboardCode.C},true) },
        new KeyPosition{ Raw=67, Offset=68, KeyAction=new KBAction(new byte[]{KBKeyboardCode.V},true) },
        new KeyPosition{ Raw=68, Offset=69, KeyAction=new KBAction(new byte[]{KBKeyboardCode.B },true) },
        new KeyPosition{ Raw=69, Offset=70, KeyAction=new KBAction(new byte[]{KBKeyboardCode.N},true) },
        new KeyPosition{ Raw=70, Offset=71, KeyAction=new KBAction(new byte[]{KBKeyboardCode.M             },true) },
        new KeyPosition{ Raw=71, Offset=72, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Comma},true) },
        new KeyPosition{ Raw=72, Offset=73, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Period },true) },
        new KeyPosition{ Raw=73, Offset=74, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Slash},true) },
        new KeyPosition{ Raw=74, Offset=75, KeyAction=new KBAction(new byte[]{KBKeyboardCode.RightShift  },true) },
        new KeyPosition{ Raw=75, Offset=78, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Up},true) },
        new KeyPosition{ Raw=86, Offset=79, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Right },true) },
        new KeyPosition{ Raw=76, Offset=80, KeyAction=new KBAction(new byte[]{KBKeyboardCode.LeftControl  },true) },
        new KeyPosition{ Raw=77, Offset=81, KeyAction=new KBAction(new byte[]{KBKeyboardCode.LeftGui},true) },
        new KeyPosition{ Raw=78, Offset=82, KeyAction=new KBAction(new byte[]{KBKeyboardCode.LeftAlt  },true) },
        new KeyPosition{ Raw=79, Offset=85, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Space     },true) },
        new KeyPosition{ Raw=80, Offset=88, KeyAction=new KBAction(new byte[]{KBKeyboardCode.RightAlt  },true) },
        new KeyPosition{ Raw=81, Offset=92, KeyAction=new KBBaseAction(new byte[]{0x1,0x0C},"Gaming mode"  ) },
        new KeyPosition{ Raw=82, Offset=90, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Application },true) },
        new KeyPosition{ Raw=83, Offset=91, KeyAction=new KBAction(new byte[]{KBKeyboardCode.RightControl },true) },
        new KeyPosition{ Raw=84, Offset=94, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Left },true) },
        new KeyPosition{ Raw=85, Offset=95, KeyAction=new KBAction(new byte[]{KBKeyboardCode.Down  },true) }
        });
    }
}

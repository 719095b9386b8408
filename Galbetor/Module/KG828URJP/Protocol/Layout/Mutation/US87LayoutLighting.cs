/*
 * Holds a second fixed table over the same keys as US87LayoutKeyboard. Its 90 listed KeyPosition
 * entries carry the same first integers (0 to 89), the same actions and the same key labels in the
 * same order, and differ only in their second integer. The class is public with a single static
 * field and no methods, so any lookup against it has to be written by the caller. GetKeyMatrixRaw
 * reads only the keyboard table, never this one. Editing a key here without touching the matching
 * keyboard entry leaves the two tables out of step.
 */
using Galbetor.UI.KeyAction.Keyboard;
using System.Collections.Generic;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG828URJP.Protocol.Layout.Mutation
{
    /// <summary>
    /// Unlike US87LayoutKeyboard, this class is declared public, so its table is reachable from
    /// outside the assembly. It has no instance state, and the field below is its whole content.
    /// That field is a plain static field rather than readonly, so code elsewhere can replace the
    /// set as a whole.
    /// </summary>
    public class US87LayoutLighting
    {
        /// <summary>
        /// Here the second integer mostly tracks the first with shifts. It equals the first from
        /// esc through + = (0 to 28) and from z through :: ? (65 to 74). From tab to } ] it is two
        /// less (tab 34 gives 32, q 35 gives 33), and from caps lock to " ' it is three less (caps
        /// lock 51 gives 48). Other keys break these runs, such as yen 29 giving 76, pg up 33
        /// giving 62 and num 2 89 giving 79. The values reach 95 with gaps: 45, 83, 84, 86, 92 and
        /// 93 belong to no entry. The fn entry again uses KBBaseAction.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {

          //esc
            new KeyPosition(0, 0, new KBAction(new byte[] { 0x29 }, true))
            ,
          //f1            //f1
            new KeyPosition(1, 1, new KBAction(new byte[] { 0x3A }, true))
            ,
          //f2
            new KeyPosition(2, 2, new KBAction(new byte[] { 0x3B }, true))
            ,
          //f3
            new KeyPosition(3, 3, new KBAction(new byte[] { 0x3C }, true))
            ,
          //f4
            new KeyPosition(4, 4, new KBAction(new byte[] { 0x3D }, true))
            ,
          //f5
            new KeyPosition(5, 5, new KBAction(new byte[] { 0x3E }, true))
            ,
          //f6
            new KeyPosition(6, 6, new KBAction(new byte[] { 0x3F }, true))
            ,
          //f7
            new KeyPosition(7, 7, new KBAction(new byte[] { 0x40 }, true))
            ,
          //f8
            new KeyPosition(8, 8, new KBAction(new byte[] { 0x41 }, true))
            ,
          //f9
            new KeyPosition(9, 9, new KBAction(new byte[] { 0x42 }, true))
            ,
          //f10
            new KeyPosition(10, 10, new KBAction(new byte[] { 0x43 }, true))
            ,
          //f11
            new KeyPosition(11, 11, new KBAction(new byte[] { 0x44 }, true))
            ,
          //f12
            new KeyPosition(12, 12, new KBAction(new byte[] { 0x45 }, true))
            ,
          //prt sc
            new KeyPosition(13, 13, new KBAction(new byte[] { 0x46 }, true))
            ,
          //scr lock       //scroll lock
            new KeyPosition(14, 14, new KBAction(new byte[] { 0x47 }, true))
            ,
          //pause break       //pause break
            new KeyPosition(15, 15, new KBAction(new byte[] { 0x48 }, true))
            ,
          //~ `
            new KeyPosition(16, 16, new KBAction(new byte[] { 0x35 }, true))
            ,
          //1
            new KeyPosition(17, 17, new KBAction(new byte[] { 0x1E }, true))
            ,
          //2
            new KeyPosition(18, 18, new KBAction(new byte[] { 0x1F }, true))
            ,
          //3
            new KeyPosition(19, 19, new KBAction(new byte[] { 0x20 }, true))
            ,
          //4
            new KeyPosition(20, 20, new KBAction(new byte[] { 0x21 }, true))
            ,
          //5
            new KeyPosition(21, 21, new KBAction(new byte[] { 0x22 }, true))
            ,
          //6
            new KeyPosition(22, 22, new KBAction(new byte[] { 0x23 }, true))
            ,
          //7
            new KeyPosition(23, 23, new KBAction(new byte[] { 0x24 }, true))
            ,
          //8
            new KeyPosition(24, 24, new KBAction(new byte[] { 0x25 }, true))
            ,
          //9
            new KeyPosition(25, 25, new KBAction(new byte[] { 0x26 }, true))
            ,
          //0
            new KeyPosition(26, 26, new KBAction(new byte[] { 0x27 }, true))
            ,
          //_ -
            new KeyPosition(27, 27, new KBAction(new byte[] { 0x2D }, true))
            ,
          //+ =
            new KeyPosition(28, 28, new KBAction(new byte[] { 0x2E }, true))
            ,
          //yen       //yen
            new KeyPosition(29, 76, new KBAction(new byte[] { 0x89 }, true))
            ,
          //bs
            new KeyPosition(30, 29, new KBAction(new byte[] { 0x2A }, true))
            ,
          //insert
            new KeyPosition(31, 30, new KBAction(new byte[] { 0x49 }, true))
            ,
          //home
            new KeyPosition(32, 31, new KBAction(new byte[] { 0x4A }, true))
            ,
          //pg up
            new KeyPosition(33, 62, new KBAction(new byte[] { 0x4B }, true))
            ,
          //tab
            new KeyPosition(34, 32, new KBAction(new byte[] { 0x2B }, true))
            ,
          //q
            new KeyPosition(35, 33, new KBAction(new byte[] { 0x14 }, true))
            ,
          //w
            new KeyPosition(36, 34, new KBAction(new byte[] { 0x1A }, true))
            ,
          //e
            new KeyPosition(37, 35, new KBAction(new byte[] { 0x08 }, true))
            ,
          //r
            new KeyPosition(38, 36, new KBAction(new byte[] { 0x15 }, true))
            ,
          //t
            new KeyPosition(39, 37, new KBAction(new byte[] { 0x17 }, true))
            ,
          //y
            new KeyPosition(40, 38, new KBAction(new byte[] { 0x1C }, true))
            ,
          //u
            new KeyPosition(41, 39, new KBAction(new byte[] { 0x18 }, true))
            ,
          //i
            new KeyPosition(42, 40, new KBAction(new byte[] { 0x0C }, true))
            ,
          //o
            new KeyPosition(43, 41, new KBAction(new byte[] { 0x12 }, true))
            ,
          //p
            new KeyPosition(44, 42, new KBAction(new byte[] { 0x13 }, true))
            ,
          //{ [
            new KeyPosition(45, 43, new KBAction(new byte[] { 0x2F }, true))
            ,
          //} ]
            new KeyPosition(46, 44, new KBAction(new byte[] { 0x30 }, true))
            ,
          //| \        //| 
            new KeyPosition(47, 60, new KBAction(new byte[] { 0x28 }, true))
            ,
          //page down       // page down
            new KeyPosition(48, 46, new KBAction(new byte[] { 0x4C }, true))
            ,
          //delete
            new KeyPosition(49, 47, new KBAction(new byte[] { 0x4D }, true))
            ,
          //end
            new KeyPosition(50, 63, new KBAction(new byte[] { 0x4E }, true))
            ,
          //caps lock
            new KeyPosition(51, 48, new KBAction(new byte[] { 0x39 }, true))
            ,
          //a
            new KeyPosition(52, 49, new KBAction(new byte[] { 0x04 }, true))
            ,
          //s
            new KeyPosition(53, 50, new KBAction(new byte[] { 0x16 }, true))
            ,
          //d
            new KeyPosition(54, 51, new KBAction(new byte[] { 0x07 }, true))
            ,
          //f
            new KeyPosition(55, 52, new KBAction(new byte[] { 0x09 }, true))
            ,
          //g
            new KeyPosition(56, 53, new KBAction(new byte[] { 0x0A }, true))
            ,
          //h
            new KeyPosition(57, 54, new KBAction(new byte[] { 0x0B }, true))
            ,
          //j
            new KeyPosition(58, 55, new KBAction(new byte[] { 0x0D }, true))
            ,
          //k
            new KeyPosition(59, 56, new KBAction(new byte[] { 0x0E }, true))
            ,
          //l
            new KeyPosition(60, 57, new KBAction(new byte[] { 0x0F }, true))
            ,
          //: ;
            new KeyPosition(61, 58, new KBAction(new byte[] { 0x33 }, true))
            ,
          //" '
            new KeyPosition(62, 59, new KBAction(new byte[] { 0x34 }, true))
            ,
          //enter
            new KeyPosition(63, 61, new KBAction(new byte[] { 0x32 }, true))
            ,
          //left shift
            new KeyPosition(64, 64, new KBAction(new byte[] { 0xE1 }, true))
            ,
          //z
            new KeyPosition(65, 65, new KBAction(new byte[] { 0x1D }, true))
            ,
          //x
            new KeyPosition(66, 66, new KBAction(new byte[] { 0x1B }, true))
            ,
          //c
            new KeyPosition(67, 67, new KBAction(new byte[] { 0x06 }, true))
            ,
          //v
            new KeyPosition(68, 68, new KBAction(new byte[] { 0x19 }, true))
            ,
          //b
            new KeyPosition(69, 69, new KBAction(new byte[] { 0x05 }, true))
            ,
          //n
            new KeyPosition(70, 70, new KBAction(new byte[] { 0x11 }, true))
            ,
          //m
            new KeyPosition(71, 71, new KBAction(new byte[] { 0x10 }, true))
            ,
          //< >        //< ,
            new KeyPosition(72, 72, new KBAction(new byte[] { 0x36 }, true))
            ,
          //? /
            new KeyPosition(73, 73, new KBAction(new byte[] { 0x37 }, true))
            ,
          //:: ?        //:: ;
            new KeyPosition(74, 74, new KBAction(new byte[] { 0x38 }, true))
            ,
          //ろー        //ろー
            new KeyPosition(75, 77, new KBAction(new byte[] { 0x87 }, true))
            ,
          //right shift
            new KeyPosition(76, 75, new KBAction(new byte[] { 0xE5 }, true))
            ,
          //up
            new KeyPosition(77, 78, new KBAction(new byte[] { 0x52 }, true))
            ,
          //left ctrl
            new KeyPosition(78, 80, new KBAction(new byte[] { 0xE0 }, true))
            ,
          //left win     //left win
            new KeyPosition(79, 81, new KBAction(new byte[] { 0xE3 }, true))
            ,
          //left alt
            new KeyPosition(80, 82, new KBAction(new byte[] { 0xE2 }, true))
            ,
          //space
            new KeyPosition(81, 85, new KBAction(new byte[] { 0x2C }, true))
            ,
          //fn <--- function
            new KeyPosition(82, 87, new KBBaseAction(new byte[] { 0x01, 0x0C},"Gaming mode"))
            ,
          //right alt
            new KeyPosition(83, 89, new KBAction(new byte[] { 0x88 }, true))
            ,
          //right ctrl
            new KeyPosition(84, 88, new KBAction(new byte[] { 0xE6 }, true))
            ,
          //left
            new KeyPosition(85, 90, new KBAction(new byte[] { 0x65 }, true))
            ,
          //down
            new KeyPosition(86, 91, new KBAction(new byte[] { 0xE4 }, true))
            ,
          //right
            new KeyPosition(87, 94, new KBAction(new byte[] { 0x50 }, true))
            ,
          //num 3
            new KeyPosition(88, 95, new KBAction(new byte[] { 0x51 }, true))
            ,
          //num 2      
            new KeyPosition(89, 79, new KBAction(new byte[] { 0x4F }, true))
        };
    }
}

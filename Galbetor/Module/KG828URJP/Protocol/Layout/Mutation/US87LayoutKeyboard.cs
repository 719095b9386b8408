/*
 * Holds a fixed table that pairs each listed key with a key action and two integers, and answers
 * reverse lookups on it. Given an action, GetKeyMatrixRaw scans the table and returns the Offset
 * of the first entry whose stored action equals it, or -1 if none does. The table is built once by
 * a static initializer, and nothing in this class changes it afterwards. It lists 90 entries whose
 * first integers run 0 to 89 in listing order. Its actions and first integers match those of
 * US87LayoutLighting entry for entry; only the second integer differs between the two tables.
 */
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using System.Collections.Generic;

namespace Galbetor.Module.KG828URJP.Protocol.Layout.Mutation
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly, and it has only
    /// static members, so no instance is ever needed. The lookup depends solely on KeyMatrix, so
    /// adding or renumbering a key means editing that table. The matching entry in
    /// US87LayoutLighting currently carries the same first integer and action as each entry here.
    /// </summary>
    class US87LayoutKeyboard
    {
        /// <summary>
        /// Each KeyPosition takes two integers and an action. For most keys the second integer
        /// grows by 8 from left to right along a commented row (esc 0, f1 8, f2 16, up to f12 96).
        /// It grows by 1 from row to row at the left edge (esc 0, ~ 1, tab 2, caps lock 3, left
        /// shift 4, left ctrl 5), so q is 10 and a is 11. Keys on the right, such as insert 113,
        /// home 121 and num 3 at 125, fall outside that step. Every action is a one-byte KBAction
        /// built with true, except fn, which is a two-byte KBBaseAction labelled Gaming mode.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            
          //esc
            new KeyPosition(0, 0, new KBAction(new byte[] { 0x29 }, true))
            ,
          //f1            //f1
            new KeyPosition(1, 8, new KBAction(new byte[] { 0x3A }, true))
            ,
          //f2
            new KeyPosition(2, 16, new KBAction(new byte[] { 0x3B }, true))
            ,
          //f3
            new KeyPosition(3, 24, new KBAction(new byte[] { 0x3C }, true))
            ,
          //f4
            new KeyPosition(4, 32, new KBAction(new byte[] { 0x3D }, true))
            ,
          //f5
            new KeyPosition(5, 40, new KBAction(new byte[] { 0x3E }, true))
            ,
          //f6
            new KeyPosition(6, 48, new KBAction(new byte[] { 0x3F }, true))
            ,
          //f7
            new KeyPosition(7, 56, new KBAction(new byte[] { 0x40 }, true))
            ,
          //f8
            new KeyPosition(8, 64, new KBAction(new byte[] { 0x41 }, true))
            ,
          //f9
            new KeyPosition(9, 72, new KBAction(new byte[] { 0x42 }, true))
            ,
          //f10
            new KeyPosition(10, 80, new KBAction(new byte[] { 0x43 }, true))
            ,
          //f11
            new KeyPosition(11, 88, new KBAction(new byte[] { 0x44 }, true))
            ,
          //f12
            new KeyPosition(12, 96, new KBAction(new byte[] { 0x45 }, true))
            ,
          //prt sc
            new KeyPosition(13, 104, new KBAction(new byte[] { 0x46 }, true))
            ,
          //scr lock       //scroll lock
            new KeyPosition(14, 112, new KBAction(new byte[] { 0x47 }, true))
            ,
          //pause break       //pause break
            new KeyPosition(15, 120, new KBAction(new byte[] { 0x48 }, true))
            ,
          //~ `
            new KeyPosition(16, 1, new KBAction(new byte[] { 0x35 }, true))
            ,
          //1
            new KeyPosition(17, 9, new KBAction(new byte[] { 0x1E }, true))
            ,
          //2
            new KeyPosition(18, 17, new KBAction(new byte[] { 0x1F }, true))
            ,
          //3
            new KeyPosition(19, 25, new KBAction(new byte[] { 0x20 }, true))
            ,
          //4
            new KeyPosition(20, 33, new KBAction(new byte[] { 0x21 }, true))
            ,
          //5
            new KeyPosition(21, 41, new KBAction(new byte[] { 0x22 }, true))
            ,
          //6
            new KeyPosition(22, 49, new KBAction(new byte[] { 0x23 }, true))
            ,
          //7
            new KeyPosition(23, 57, new KBAction(new byte[] { 0x24 }, true))
            ,
          //8
            new KeyPosition(24, 65, new KBAction(new byte[] { 0x25 }, true))
            ,
          //9
            new KeyPosition(25, 73, new KBAction(new byte[] { 0x26 }, true))
            ,
          //0
            new KeyPosition(26, 81, new KBAction(new byte[] { 0x27 }, true))
            ,
          //_ -
            new KeyPosition(27, 89, new KBAction(new byte[] { 0x2D }, true))
            ,
          //+ =
            new KeyPosition(28, 97, new KBAction(new byte[] { 0x2E }, true))
            ,
          //yen       //yen
            new KeyPosition(29, 100, new KBAction(new byte[] { 0x89 }, true))
            ,
          //bs
            new KeyPosition(30, 105, new KBAction(new byte[] { 0x2A }, true))
            ,
          //insert
            new KeyPosition(31, 113, new KBAction(new byte[] { 0x49 }, true))
            ,
          //home
            new KeyPosition(32, 121, new KBAction(new byte[] { 0x4A }, true))
            ,
          //pg up
            new KeyPosition(33, 115, new KBAction(new byte[] { 0x4B }, true))
            ,
          //tab
            new KeyPosition(34, 2, new KBAction(new byte[] { 0x2B }, true))
            ,
          //q
            new KeyPosition(35, 10, new KBAction(new byte[] { 0x14 }, true))
            ,
          //w
            new KeyPosition(36, 18, new KBAction(new byte[] { 0x1A }, true))
            ,
          //e
            new KeyPosition(37, 26, new KBAction(new byte[] { 0x08 }, true))
            ,
          //r
            new KeyPosition(38, 34, new KBAction(new byte[] { 0x15 }, true))
            ,
          //t
            new KeyPosition(39, 42, new KBAction(new byte[] { 0x17 }, true))
            ,
          //y
            new KeyPosition(40, 50, new KBAction(new byte[] { 0x1C }, true))
            ,
          //u
            new KeyPosition(41, 58, new KBAction(new byte[] { 0x18 }, true))
            ,
          //i
            new KeyPosition(42, 66, new KBAction(new byte[] { 0x0C }, true))
            ,
          //o
            new KeyPosition(43, 74, new KBAction(new byte[] { 0x12 }, true))
            ,
          //p
            new KeyPosition(44, 82, new KBAction(new byte[] { 0x13 }, true))
            ,
          //{ [
            new KeyPosition(45, 90, new KBAction(new byte[] { 0x2F }, true))
            ,
          //} ]
            new KeyPosition(46, 98, new KBAction(new byte[] { 0x30 }, true))
            ,
          //| \        //| 
            new KeyPosition(47, 99, new KBAction(new byte[] { 0x28 }, true))
            ,
          //page down       // page down
            new KeyPosition(48, 114, new KBAction(new byte[] { 0x4C }, true))
            ,
          //delete
            new KeyPosition(49, 122, new KBAction(new byte[] { 0x4D }, true))
            ,
          //end
            new KeyPosition(50, 123, new KBAction(new byte[] { 0x4E }, true))
            ,
          //caps lock
            new KeyPosition(51, 3, new KBAction(new byte[] { 0x39 }, true))
            ,
          //a
            new KeyPosition(52, 11, new KBAction(new byte[] { 0x04 }, true))
            ,
          //s
            new KeyPosition(53, 19, new KBAction(new byte[] { 0x16 }, true))
            ,
          //d
            new KeyPosition(54, 27, new KBAction(new byte[] { 0x07 }, true))
            ,
          //f
            new KeyPosition(55, 35, new KBAction(new byte[] { 0x09 }, true))
            ,
          //g
            new KeyPosition(56, 43, new KBAction(new byte[] { 0x0A }, true))
            ,
          //h
            new KeyPosition(57, 51, new KBAction(new byte[] { 0x0B }, true))
            ,
          //j
            new KeyPosition(58, 59, new KBAction(new byte[] { 0x0D }, true))
            ,
          //k
            new KeyPosition(59, 67, new KBAction(new byte[] { 0x0E }, true))
            ,
          //l
            new KeyPosition(60, 75, new KBAction(new byte[] { 0x0F }, true))
            ,
          //: ;
            new KeyPosition(61, 83, new KBAction(new byte[] { 0x33 }, true))
            ,
          //" '
            new KeyPosition(62, 91, new KBAction(new byte[] { 0x34 }, true))
            ,
          //enter
            new KeyPosition(63, 107, new KBAction(new byte[] { 0x32 }, true))
            ,
          //left shift
            new KeyPosition(64, 4, new KBAction(new byte[] { 0xE1 }, true))
            ,
          //z
            new KeyPosition(65, 12, new KBAction(new byte[] { 0x1D }, true))
            ,
          //x
            new KeyPosition(66, 20, new KBAction(new byte[] { 0x1B }, true))
            ,
          //c
            new KeyPosition(67, 28, new KBAction(new byte[] { 0x06 }, true))
            ,
          //v
            new KeyPosition(68, 36, new KBAction(new byte[] { 0x19 }, true))
            ,
          //b
            new KeyPosition(69, 44, new KBAction(new byte[] { 0x05 }, true))
            ,
          //n
            new KeyPosition(70, 52, new KBAction(new byte[] { 0x11 }, true))
            ,
          //m
            new KeyPosition(71, 60, new KBAction(new byte[] { 0x10 }, true))
            ,
          //< >        //< ,
            new KeyPosition(72, 68, new KBAction(new byte[] { 0x36 }, true))
            ,
          //? /
            new KeyPosition(73, 76, new KBAction(new byte[] { 0x37 }, true))
            ,
          //:: ?        //:: ;
            new KeyPosition(74, 84, new KBAction(new byte[] { 0x38 }, true))
            ,
          //ろー        //ろー
            new KeyPosition(75, 108, new KBAction(new byte[] { 0x87 }, true))
            ,
          //right shift
            new KeyPosition(76, 92, new KBAction(new byte[] { 0xE5 }, true))
            ,
          //up
            new KeyPosition(77, 116, new KBAction(new byte[] { 0x52 }, true))
            ,
          //left ctrl
            new KeyPosition(78, 5, new KBAction(new byte[] { 0xE0 }, true))
            ,
          //left win     //left win
            new KeyPosition(79, 13, new KBAction(new byte[] { 0xE3 }, true))
            ,
          //left alt
            new KeyPosition(80, 21, new KBAction(new byte[] { 0xE2 }, true))
            ,
          //space
            new KeyPosition(81, 45, new KBAction(new byte[] { 0x2C }, true))
            ,
          //fn <--- function
            new KeyPosition(82, 77, new KBBaseAction(new byte[] { 0x01, 0x0C},"Gaming mode"))
            ,
          //right alt
            new KeyPosition(83, 53, new KBAction(new byte[] { 0x88 }, true))
            ,
          //right ctrl
            new KeyPosition(84, 69, new KBAction(new byte[] { 0xE6 }, true))
            ,
          //left
            new KeyPosition(85, 85, new KBAction(new byte[] { 0x65 }, true))
            ,
          //down
            new KeyPosition(86, 93, new KBAction(new byte[] { 0xE4 }, true))
            ,
          //right
            new KeyPosition(87, 117, new KBAction(new byte[] { 0x50 }, true))
            ,
          //num 3
            new KeyPosition(88, 125, new KBAction(new byte[] { 0x51 }, true))
            ,
          //num 2      
            new KeyPosition(89, 124, new KBAction(new byte[] { 0x4F }, true))

            ,

        };

    /// <summary>
    /// Reverse lookup from an action to the Offset of its entry in KeyMatrix. The int return type
    /// lets -1 mark an action with no entry, so callers must check for -1 before using the value as
    /// a position. Example: an action equal to the f1 entry's KBAction, one byte 0x3A, listed with
    /// integers 1 and 8, yields that entry's Offset.
    /// </summary>
    public static int GetKeyMatrixRaw(IBareButtonAction bk)
    {
      // Linear scan over the set, with at most 90 comparisons per call. HashSet enumeration order
      // is not specified, so if two entries ever held equal actions, which Offset comes back would
      // not be defined. In the listed table, no two actions share the same bytes.
      foreach (var pos in KeyMatrix)
      {
        // Equality is decided by bk's own Equals against each stored action, so a match depends on
        // how that type compares actions. A null bk throws here on the first entry instead of
        // returning -1.
        if (bk.Equals(pos.KeyAction))
        {
          // Returns at the first match; later entries are not examined.
          return pos.Offset;
        }
      }
      // Reached when the set is empty or no entry matches, for example for an action not listed in
      // the table.
      return -1;
    }
  }
}

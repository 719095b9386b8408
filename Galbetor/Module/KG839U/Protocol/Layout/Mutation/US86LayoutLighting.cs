/*
 * Gives the same 89 key indexes a second number that, unlike US86LayoutKeyboard, follows a
 * row-and-column pattern instead of repeating the index. For indexes 0 through 85, each entry
 * carries the same action as the keyboard table's entry at that index, so the index or the action
 * links a key in one table to the same key in the other. Indexes 86 to 88 differ: here they wrap
 * key code 79 in KBAction, while the keyboard table gives them KBBaseAction entries with localized
 * names. The class only holds data and has no lookup method of its own.
 */
using System.Collections.Generic;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG839U.Protocol.Layout.Mutation
{
    /// <summary>
    /// Public and entirely static, so the table is read through the class name and no instance is
    /// created.
    /// </summary>
    public class US86LayoutLighting
    {
        /// <summary>
        /// The second number is column * 8 + row, where rows start at indexes 0, 13, 29, 43, 58 and
        /// 73, and the column counts from the start of that row; the first row is written out as
        /// index * 8. For q at index 30, row 2 starts at 29, so column 1 gives 1*8 + 2 = 10. For b
        /// at index 63, row 4 starts at 58, so column 5 gives 5*8 + 4 = 44. Indexes 86 to 88 leave
        /// the pattern and take 102, 103 and 104, straight after 101 for index 85. All 89 numbers
        /// still differ.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
        {
			new KeyPosition(0,0,new KBAction(new byte[] { 41 },true)),
            new KeyPosition(1,1*8, new KBAction(new byte[]{58},true)),
            new KeyPosition(2, 2*8, new KBAction(new byte[]{59},true)),
            new KeyPosition(3, 3*8, new KBAction(new byte[]{60},true)),
            new KeyPosition(4, 4*8, new KBAction(new byte[]{61},true)),
            new KeyPosition(5, 5*8, new KBAction(new byte[]{62},true)),
            new KeyPosition(6, 6*8, new KBAction(new byte[]{63},true)),
            new KeyPosition(7, 7*8, new KBAction(new byte[]{64},true)),
            new KeyPosition(8, 8*8, new KBAction(new byte[]{65},true)),
            new KeyPosition(9, 9*8, new KBAction(new byte[]{66},true)),
            new KeyPosition(10, 10*8, new KBAction(new byte[]{67},true)),
            new KeyPosition(11, 11*8, new KBAction(new byte[]{68},true)),
            new KeyPosition(12, 12*8, new KBAction(new byte[]{69},true)),
            new KeyPosition(13, 1, new KBAction(new byte[]{53},true)),
            new KeyPosition(14, 9, new KBAction(new byte[]{ 30 },true)),
            new KeyPosition(15, 17, new KBAction(new byte[]{31},true)),
            new KeyPosition(16, 25, new KBAction(new byte[]{32},true)),
            new KeyPosition(17, 33, new KBAction(new byte[]{33},true)),
            new KeyPosition(18, 41, new KBAction(new byte[]{34},true)),
            new KeyPosition(19, 49, new KBAction(new byte[]{35},true)),
            new KeyPosition(20, 57, new KBAction(new byte[]{36},true)),
            new KeyPosition(21, 65, new KBAction(new byte[]{37},true)),
            new KeyPosition(22, 73, new KBAction(new byte[]{38},true)),
            new KeyPosition(23, 81, new KBAction(new byte[]{39},true)),
            new KeyPosition(24, 89, new KBAction(new byte[]{45},true)),
            new KeyPosition(25, 97, new KBAction(new byte[]{46},true)),
            new KeyPosition(26, 105, new KBAction(new byte[]{137},true)),
            new KeyPosition(27, 113, new KBAction(new byte[]{42},true)),
            new KeyPosition(28, 121, new KBAction(new byte[]{70},true)),
            new KeyPosition(29, 2, new KBAction(new byte[]{43},true)),
            new KeyPosition(30, 10, new KBAction(new byte[]{20 },true)),//q
            new KeyPosition(31, 18, new KBAction(new byte[]{26 },true)),
            new KeyPosition(32, 26, new KBAction(new byte[]{8 },true)),
            new KeyPosition(33, 34, new KBAction(new byte[]{21 },true)),
            new KeyPosition(34, 42, new KBAction(new byte[]{23 },true)),
            new KeyPosition(35, 50, new KBAction(new byte[]{28 },true)),
            new KeyPosition(36, 58, new KBAction(new byte[]{24 },true)),
            new KeyPosition(37, 66, new KBAction(new byte[]{12 },true)),
            new KeyPosition(38, 74, new KBAction(new byte[]{18 },true)),
            new KeyPosition(39, 82, new KBAction(new byte[]{19 },true)),
            new KeyPosition(40, 90, new KBAction(new byte[]{47 },true)),
            new KeyPosition(41, 98, new KBAction(new byte[]{48 },true)),
            new KeyPosition(42, 106, new KBAction(new byte[]{76 },true)),
            new KeyPosition(43, 3, new KBAction(new byte[]{57 },true)),
            new KeyPosition(44, 11, new KBAction(new byte[]{4 },true)),
            new KeyPosition(45, 19, new KBAction(new byte[]{22 },true)),
            new KeyPosition(46, 27, new KBAction(new byte[]{7 },true)),
            new KeyPosition(47, 35, new KBAction(new byte[]{9 },true)),
            new KeyPosition(48, 43, new KBAction(new byte[]{10 },true)),
            new KeyPosition(49, 51, new KBAction(new byte[]{11 },true)),
            new KeyPosition(50, 59, new KBAction(new byte[]{13 },true)),
            new KeyPosition(51, 67, new KBAction(new byte[]{14 },true)),
            new KeyPosition(52, 75, new KBAction(new byte[]{15 },true)),
            new KeyPosition(53, 83, new KBAction(new byte[]{51 },true)),
            new KeyPosition(54, 91, new KBAction(new byte[]{52 },true)),
            new KeyPosition(55, 99, new KBAction(new byte[]{50 },true)),
            new KeyPosition(56, 107, new KBAction(new byte[]{40 },true)),
            new KeyPosition(57, 115, new KBAction(new byte[]{75 },true)),
            new KeyPosition(58, 4, new KBAction(new byte[]{225},true)),
            new KeyPosition(59, 12, new KBAction(new byte[]{29 },true)),
            new KeyPosition(60, 20, new KBAction(new byte[]{27 },true)),
            new KeyPosition(61, 28, new KBAction(new byte[]{6 },true)),
            new KeyPosition(62, 36, new KBAction(new byte[]{25 },true)),
            new KeyPosition(63, 44, new KBAction(new byte[]{5 },true)),//b
            new KeyPosition(64, 52, new KBAction(new byte[]{17 },true)),
            new KeyPosition(65, 60, new KBAction(new byte[]{16 },true)),
            new KeyPosition(66, 68, new KBAction(new byte[]{54 },true)),
            new KeyPosition(67, 76, new KBAction(new byte[]{55 },true)),
            new KeyPosition(68, 84, new KBAction(new byte[]{56 },true)),
            new KeyPosition(69, 92,new KBAction(new byte[]{135},true)),
            new KeyPosition(70, 100,new KBAction(new byte[]{229},true)),
            new KeyPosition(71, 108, new KBAction(new byte[]{82 },true)),
            new KeyPosition(72, 116, new KBAction(new byte[]{ 78 },true)),
            new KeyPosition(73, 5, new KBAction(new byte[]{224},true)),
            new KeyPosition(74, 13, new KBAction(new byte[]{227},true)),
            new KeyPosition(75, 21, new KBAction(new byte[]{226},true)),
            new KeyPosition(76, 29, new KBAction(new byte[]{139},true)),
             new KeyPosition(77, 37,new KBAction(new byte[]{44},true)),
            new KeyPosition(78, 45,new KBAction(new byte[]{44},true)),
            new KeyPosition(79, 53,new KBAction(new byte[]{138},true)),
            new KeyPosition(80, 61,new KBAction(new byte[]{230},true)),
            new KeyPosition(81, 69, new KBBaseAction(new byte[]{0xFC, 0x0C}, "Fn")),//Fn
            new KeyPosition(82, 77, new KBAction(new byte[]{228},true)),//right ctrl
            new KeyPosition(83, 85, new KBAction(new byte[]{80 },true)),
            new KeyPosition(84, 93, new KBAction(new byte[]{81 },true)),
            new KeyPosition(85, 101, new KBAction(new byte[]{79 },true)),
            new KeyPosition(86, 102, new KBAction(new byte[]{79 },true)),
            new KeyPosition(87, 103, new KBAction(new byte[]{79 },true)),
            new KeyPosition(88, 104, new KBAction(new byte[]{79 },true)),
        };
		
    }
}

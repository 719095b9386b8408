/*
 * Holds a second table for the same key actions as the keyboard layout, pairing each slot number
 * with a second number that advances in steps of 8. The slots fall into six runs: 0–12, 13–27,
 * 28–42, 43–56, 57–70 and 71–83. In the run with index g (g = 0 to 5), the nth slot (n counting
 * from 0) gets g + 8·n, so each run fills one residue mod 8. Slots 0 to 83 carry the same actions
 * as slots 0 to 83 of the keyboard table, but the tail differs. No lookup method exists here, so
 * other code reads KeyMatrix directly as a public static set.
 */
using System.Collections.Generic;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG837UR.Protocol.Layout.Mutation
{ 
  /// <summary>
  /// This class is public, unlike the keyboard table, and has no methods; it only holds the
  /// KeyMatrix data. Its second numbers span 0 to 114 but leave gaps; for example, 6, 7, 14 and 15
  /// never appear.
  /// </summary>
  public class US86LayoutLighting
  {
    /// <summary>
    /// Worked example: slot 17 is the fifth slot of the run that starts at 13, so its second number
    /// is 1 + 8·4 = 33, and slot 57 opens the fifth run and gets 4. The largest value is 114, at
    /// slot 42. After slot 83 (101), the table skips slot 84 and ends with slots 85, 86 and 87 at
    /// 102, 103 and 104, steps of 1 rather than 8. Those three reuse slot 83's single-byte action
    /// rather than the labeled two-byte actions that the keyboard table gives slots 84 to 86.
    /// </summary>
    public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition> {
      new KeyPosition(0,0,new KBAction(new byte[]{0x29},true)),
      new KeyPosition(1,8,new KBAction(new byte[]{0x3a},true)),
      new KeyPosition(2,16,new KBAction(new byte[]{0x3b},true)),
      new KeyPosition(3,24,new KBAction(new byte[]{0x3c},true)),
      new KeyPosition(4,32,new KBAction(new byte[]{0x3d},true)),
      new KeyPosition(5,40,new KBAction(new byte[]{0x3e},true)),
      new KeyPosition(6,48,new KBAction(new byte[]{0x3f},true)),
      new KeyPosition(7,56,new KBAction(new byte[]{0x40},true)),
      new KeyPosition(8,64,new KBAction(new byte[]{0x41},true)),
      new KeyPosition(9,72,new KBAction(new byte[]{0x42},true)),
      new KeyPosition(10,80,new KBAction(new byte[]{0x43},true)),
      new KeyPosition(11,88,new KBAction(new byte[]{0x44},true)),
      new KeyPosition(12,96,new KBAction(new byte[]{0x45},true)),
      new KeyPosition(13,1,new KBAction(new byte[]{0x35},true)),
      new KeyPosition(14,9,new KBAction(new byte[]{0x1e},true)),
      new KeyPosition(15,17,new KBAction(new byte[]{0x1f},true)),
      new KeyPosition(16,25,new KBAction(new byte[]{0x20},true)),
      new KeyPosition(17,33,new KBAction(new byte[]{0x21},true)),
      new KeyPosition(18,41,new KBAction(new byte[]{0x22},true)),
      new KeyPosition(19,49,new KBAction(new byte[]{0x23},true)),
      new KeyPosition(20,57,new KBAction(new byte[]{0x24},true)),
      new KeyPosition(21,65,new KBAction(new byte[]{0x25},true)),
      new KeyPosition(22,73,new KBAction(new byte[]{0x26},true)),
      new KeyPosition(23,81,new KBAction(new byte[]{0x27},true)),
      new KeyPosition(24,89,new KBAction(new byte[]{0x2d},true)),
      new KeyPosition(25,97,new KBAction(new byte[]{0x2e},true)),
      new KeyPosition(26,105,new KBAction(new byte[]{0x2a},true)),
      new KeyPosition(27,113,new KBAction(new byte[]{0x46},true)),
      new KeyPosition(28,2,new KBAction(new byte[]{0x2b},true)),
      new KeyPosition(29,10,new KBAction(new byte[]{0x14},true)),
      new KeyPosition(30,18,new KBAction(new byte[]{0x1a},true)),
      new KeyPosition(31,26,new KBAction(new byte[]{0x08},true)),
      new KeyPosition(32,34,new KBAction(new byte[]{0x15},true)),
      new KeyPosition(33,42,new KBAction(new byte[]{0x17},true)),
      new KeyPosition(34,50,new KBAction(new byte[]{0x1c},true)),
      new KeyPosition(35,58,new KBAction(new byte[]{0x18},true)),
      new KeyPosition(36,66,new KBAction(new byte[]{0x0c},true)),
      new KeyPosition(37,74,new KBAction(new byte[]{0x12},true)),
      new KeyPosition(38,82,new KBAction(new byte[]{0x13},true)),
      new KeyPosition(39,90,new KBAction(new byte[]{0x2f},true)),
      new KeyPosition(40,98,new KBAction(new byte[]{0x30},true)),
      new KeyPosition(41,106,new KBAction(new byte[]{0x31},true)),
      new KeyPosition(42,114,new KBAction(new byte[]{0x4c},true)),
      new KeyPosition(43,3,new KBAction(new byte[]{0x39},true)),
      new KeyPosition(44,11,new KBAction(new byte[]{0x04},true)),
      new KeyPosition(45,19,new KBAction(new byte[]{0x16},true)),
      new KeyPosition(46,27,new KBAction(new byte[]{0x07},true)),
      new KeyPosition(47,35,new KBAction(new byte[]{0x09},true)),
      new KeyPosition(48,43,new KBAction(new byte[]{0x0a},true)),
      new KeyPosition(49,51,new KBAction(new byte[]{0x0b},true)),
      new KeyPosition(50,59,new KBAction(new byte[]{0x0d},true)),
      new KeyPosition(51,67,new KBAction(new byte[]{0x0e},true)),
      new KeyPosition(52,75,new KBAction(new byte[]{0x0f},true)),
      new KeyPosition(53,83,new KBAction(new byte[]{0x33},true)),
      new KeyPosition(54,91,new KBAction(new byte[]{0x34},true)),
      new KeyPosition(55,99,new KBAction(new byte[]{0x28},true)),
      new KeyPosition(56,107,new KBAction(new byte[]{0x4b},true)),
      new KeyPosition(57,4,new KBAction(new byte[]{0xe1},true)),
      new KeyPosition(58,12,new KBAction(new byte[]{0x1d},true)),
      new KeyPosition(59,20,new KBAction(new byte[]{0x1b},true)),
      new KeyPosition(60,28,new KBAction(new byte[]{0x06},true)),
      new KeyPosition(61,36,new KBAction(new byte[]{0x19},true)),
      new KeyPosition(62,44,new KBAction(new byte[]{0x05},true)),
      new KeyPosition(63,52,new KBAction(new byte[]{0x11},true)),
      new KeyPosition(64,60,new KBAction(new byte[]{0x10},true)),
      new KeyPosition(65,68,new KBAction(new byte[]{0x36},true)),
      new KeyPosition(66,76,new KBAction(new byte[]{0x37},true)),
      new KeyPosition(67,84,new KBAction(new byte[]{0x38},true)),
      new KeyPosition(68,92,new KBAction(new byte[]{0xe5},true)),
      new KeyPosition(69,100,new KBAction(new byte[]{0x52},true)),
      new KeyPosition(70,108,new KBAction(new byte[]{0x4e},true)),
      new KeyPosition(71,5,new KBAction(new byte[]{0xe0},true)),
      new KeyPosition(72,13,new KBAction(new byte[]{0xe3},true)),
      new KeyPosition(73,21,new KBAction(new byte[]{0xe2},true)),
      new KeyPosition(74,29,new KBBaseAction(new byte[]{0xbb,0xbb}, "")),
      new KeyPosition(75,37,new KBAction(new byte[]{0x2c},true)),
      new KeyPosition(76,45,new KBAction(new byte[]{0x2c},true)),
      new KeyPosition(77,53,new KBAction(new byte[]{0xe6},true)),
      new KeyPosition(78,61,new KBBaseAction(new byte[]{0xfc,0x0c},"Fn")),
      new KeyPosition(79,69,new KBAction(new byte[]{0x65},true)),
      new KeyPosition(80,77,new KBAction(new byte[]{0xe4},true)),
      new KeyPosition(81,85,new KBAction(new byte[]{0x50},true)),
      new KeyPosition(82,93,new KBAction(new byte[]{0x51},true)),
      new KeyPosition(83,101,new KBAction(new byte[]{0x4f},true)),
      new KeyPosition(85,102,new KBAction(new byte[]{0x4f},true)),
      new KeyPosition(86,103,new KBAction(new byte[]{0x4f},true)),
      new KeyPosition(87,104,new KBAction(new byte[]{0x4f},true)),
    };
  }
}

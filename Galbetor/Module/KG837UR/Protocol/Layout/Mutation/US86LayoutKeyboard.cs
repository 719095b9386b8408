/*
 * Holds a fixed table that pairs 87 numbered key slots, 0 through 86, with key actions, and
 * provides a reverse lookup from an action to its slot. Most slots carry a single-byte KBAction.
 * Five carry a two-byte KBBaseAction with a label, and three of those labels are fetched through
 * FindString when the static field is initialized. GetKeyMatrixRaw scans the shared KeyMatrix set
 * and returns the Offset of the first entry whose action bk reports as equal, or -1 if none does.
 * The method only reads the set, so any code that alters the public field changes what later
 * lookups return.
 */
using System;
using System.Collections.Generic;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG837UR.Protocol.Layout.Mutation
{ 
  /// <summary>
  /// This class is internal, so the table and its lookup are reachable only from within this
  /// assembly. Unlike the lighting table, every entry here passes the same number twice, from 0,0
  /// through 86,86.
  /// </summary>
  internal class US86LayoutKeyboard
  {
    /// <summary>
    /// This field is static and not readonly, so all callers share one set and any of them can
    /// reassign or edit it at runtime. Entries 75 and 76 build their actions from the same byte
    /// contents, so two slots can hold equal-looking actions.
    /// </summary>
    public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition> {
      new KeyPosition(0,0,new KBAction(new byte[]{0x29},true)),
      new KeyPosition(1,1,new KBAction(new byte[]{0x3a},true)),
      new KeyPosition(2,2,new KBAction(new byte[]{0x3b},true)),
      new KeyPosition(3,3,new KBAction(new byte[]{0x3c},true)),
      new KeyPosition(4,4,new KBAction(new byte[]{0x3d},true)),
      new KeyPosition(5,5,new KBAction(new byte[]{0x3e},true)),
      new KeyPosition(6,6,new KBAction(new byte[]{0x3f},true)),
      new KeyPosition(7,7,new KBAction(new byte[]{0x40},true)),
      new KeyPosition(8,8,new KBAction(new byte[]{0x41},true)),
      new KeyPosition(9,9,new KBAction(new byte[]{0x42},true)),
      new KeyPosition(10,10,new KBAction(new byte[]{0x43},true)),
      new KeyPosition(11,11,new KBAction(new byte[]{0x44},true)),
      new KeyPosition(12,12,new KBAction(new byte[]{0x45},true)),
      new KeyPosition(13,13,new KBAction(new byte[]{0x35},true)),
      new KeyPosition(14,14,new KBAction(new byte[]{0x1e},true)),
      new KeyPosition(15,15,new KBAction(new byte[]{0x1f},true)),
      new KeyPosition(16,16,new KBAction(new byte[]{0x20},true)),
      new KeyPosition(17,17,new KBAction(new byte[]{0x21},true)),
      new KeyPosition(18,18,new KBAction(new byte[]{0x22},true)),
      new KeyPosition(19,19,new KBAction(new byte[]{0x23},true)),
      new KeyPosition(20,20,new KBAction(new byte[]{0x24},true)),
      new KeyPosition(21,21,new KBAction(new byte[]{0x25},true)),
      new KeyPosition(22,22,new KBAction(new byte[]{0x26},true)),
      new KeyPosition(23,23,new KBAction(new byte[]{0x27},true)),
      new KeyPosition(24,24,new KBAction(new byte[]{0x2d},true)),
      new KeyPosition(25,25,new KBAction(new byte[]{0x2e},true)),
      new KeyPosition(26,26,new KBAction(new byte[]{0x2a},true)),
      new KeyPosition(27,27,new KBAction(new byte[]{0x46},true)),
      new KeyPosition(28,28,new KBAction(new byte[]{0x2b},true)),
      new KeyPosition(29,29,new KBAction(new byte[]{0x14},true)),
      new KeyPosition(30,30,new KBAction(new byte[]{0x1a},true)),
      new KeyPosition(31,31,new KBAction(new byte[]{0x08},true)),
      new KeyPosition(32,32,new KBAction(new byte[]{0x15},true)),
      new KeyPosition(33,33,new KBAction(new byte[]{0x17},true)),
      new KeyPosition(34,34,new KBAction(new byte[]{0x1c},true)),
      new KeyPosition(35,35,new KBAction(new byte[]{0x18},true)),
      new KeyPosition(36,36,new KBAction(new byte[]{0x0c},true)),
      new KeyPosition(37,37,new KBAction(new byte[]{0x12},true)),
      new KeyPosition(38,38,new KBAction(new byte[]{0x13},true)),
      new KeyPosition(39,39,new KBAction(new byte[]{0x2f},true)),
      new KeyPosition(40,40,new KBAction(new byte[]{0x30},true)),
      new KeyPosition(41,41,new KBAction(new byte[]{0x31},true)),
      new KeyPosition(42,42,new KBAction(new byte[]{0x4c},true)),
      new KeyPosition(43,43,new KBAction(new byte[]{0x39},true)),
      new KeyPosition(44,44,new KBAction(new byte[]{0x04},true)),
      new KeyPosition(45,45,new KBAction(new byte[]{0x16},true)),
      new KeyPosition(46,46,new KBAction(new byte[]{0x07},true)),
      new KeyPosition(47,47,new KBAction(new byte[]{0x09},true)),
      new KeyPosition(48,48,new KBAction(new byte[]{0x0a},true)),
      new KeyPosition(49,49,new KBAction(new byte[]{0x0b},true)),
      new KeyPosition(50,50,new KBAction(new byte[]{0x0d},true)),
      new KeyPosition(51,51,new KBAction(new byte[]{0x0e},true)),
      new KeyPosition(52,52,new KBAction(new byte[]{0x0f},true)),
      new KeyPosition(53,53,new KBAction(new byte[]{0x33},true)),
      new KeyPosition(54,54,new KBAction(new byte[]{0x34},true)),
      new KeyPosition(55,55,new KBAction(new byte[]{0x28},true)),
      new KeyPosition(56,56,new KBAction(new byte[]{0x4b},true)),
      new KeyPosition(57,57,new KBAction(new byte[]{0xe1},true)),
      new KeyPosition(58,58,new KBAction(new byte[]{0x1d},true)),
      new KeyPosition(59,59,new KBAction(new byte[]{0x1b},true)),
      new KeyPosition(60,60,new KBAction(new byte[]{0x06},true)),
      new KeyPosition(61,61,new KBAction(new byte[]{0x19},true)),
      new KeyPosition(62,62,new KBAction(new byte[]{0x05},true)),
      new KeyPosition(63,63,new KBAction(new byte[]{0x11},true)),
      new KeyPosition(64,64,new KBAction(new byte[]{0x10},true)),
      new KeyPosition(65,65,new KBAction(new byte[]{0x36},true)),
      new KeyPosition(66,66,new KBAction(new byte[]{0x37},true)),
      new KeyPosition(67,67,new KBAction(new byte[]{0x38},true)),
      new KeyPosition(68,68,new KBAction(new byte[]{0xe5},true)),
      new KeyPosition(69,69,new KBAction(new byte[]{0x52},true)),
      new KeyPosition(70,70,new KBAction(new byte[]{0x4e},true)),
      new KeyPosition(71,71,new KBAction(new byte[]{0xe0},true)),
      new KeyPosition(72,72,new KBAction(new byte[]{0xe3},true)),
      new KeyPosition(73,73,new KBAction(new byte[]{0xe2},true)),
      new KeyPosition(74,74,new KBBaseAction(new byte[]{0xbb,0xbb}, "")),
      new KeyPosition(75,75,new KBAction(new byte[]{0x2c},true)),
      new KeyPosition(76,76,new KBAction(new byte[]{0x2c},true)),
      new KeyPosition(77,77,new KBAction(new byte[]{0xe6},true)),
      new KeyPosition(78,78,new KBBaseAction(new byte[]{0xfc,0x0c},"Fn")),
      new KeyPosition(79,79,new KBAction(new byte[]{0x65},true)),
      new KeyPosition(80,80,new KBAction(new byte[]{0xe4},true)),
      new KeyPosition(81,81,new KBAction(new byte[]{0x50},true)),
      new KeyPosition(82,82,new KBAction(new byte[]{0x51},true)),
      new KeyPosition(83,83,new KBAction(new byte[]{0x4f},true)),
      new KeyPosition(84,84,new KBBaseAction(new byte[]{0x07,0x06},Legion.Haller.Internationalization.FindString("Legion.Keyboard.VolumeUp"))),
      new KeyPosition(85,85,new KBBaseAction(new byte[]{0x06,0x06},Legion.Haller.Internationalization.FindString("Legion.Keyboard.Mute"))),
      new KeyPosition(86,86,new KBBaseAction(new byte[]{0x08,0x06},Legion.Haller.Internationalization.FindString("Legion.Keyboard.VolumeDown"))),
    };
    
    /// <summary>
    /// Given an action, this returns the Offset of the matching table entry, or -1 when no entry
    /// matches, so a negative result means not found. Each call is a linear scan over up to 87
    /// entries, with no caching between calls.
    /// </summary>
    public static int GetKeyMatrixRaw(IBareButtonAction bk)
    {
      // HashSet does not promise to enumerate in insertion order. If two entries hold actions that
      // bk reports as equal, as the two built from 0x2c might, which Offset comes back is not set
      // by the order written in the table.
      foreach(KeyPosition matrixElement in KeyMatrix)
      {
        // bk's own Equals decides the match, with bk as the receiver. Because the set is not
        // empty, a null bk throws NullReferenceException on the first entry instead of returning
        // -1.
        if (bk.Equals(matrixElement.KeyAction))
        {
          // The method returns at the first match, so no later entry is examined, even one that
          // also holds an equal action.
          return matrixElement.Offset;
        }
      }
      // This line is reached only after every entry has been compared without a match, or at once
      // if KeyMatrix has been emptied. The value -1 lies outside the slot numbers 0 to 86 that the
      // entries use.
      return -1;
    }
  }
}

/*
 * Holds a fixed table of key positions for one keyboard layout and offers static lookups over it.
 * Each entry pairs two numbers with a two-byte scancode action and an optional label.
 * GetKeyMatrixRaw turns either a raw scancode pair or an action object into a position number,
 * GetKeyIndexList lists every entry's DeviceOffset, and GetButtonAction picks an entry by where it
 * falls when the set is enumerated. Every method reads the one shared static KeyMatrix set, walks
 * it from the start, and returns -1 or null when nothing matches. KeyMatrix is a public field that
 * is not readonly, so any change made to it elsewhere is seen by every lookup here.
 */
using System;
using System.Collections.Generic;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyLayout;
using Legion.Haller;

namespace Galbetor.Module.KG837URJP.Protocol.Layout.Mutation
{
	/// <summary>
	/// Every member is static, so callers use the class without creating an instance, and KeyMatrix
	/// is the only state the methods share.
	/// </summary>
	public class US86LayoutFunction
	{
		/// <summary>
		/// Finds the entry whose scancode equals the first two bytes of the input and returns its
		/// DeviceOffset. For example, {0x1e, 0} matches the entry marked 1 and {0x05, 0x0c} matches
		/// the lighting entry. Both bytes must match, so {0x05, 0} (the B key) and {0x05, 0x0c} are
		/// different entries. A null array or one shorter than two bytes throws before any
		/// comparison.
		/// </summary>
		public static int GetKeyMatrixRaw(byte[] bytes)
		{
			// The scan stops at the first match in enumeration order. Two entries share {0x4e, 0}
			// and two share {0x01, 0x0c}, so for those inputs the result is whichever of the pair
			// the set yields first.
			foreach (KeyPosition bk in KeyMatrix)
			{
				// The cast holds for every entry built in the table below, since each one is a
				// KBBaseAction. Bytes past index 1 in either array are never examined.
				if (bytes[0] == ((Galbetor.UI.KeyAction.Keyboard.KBBaseAction)bk.KeyAction).Scancode[0] && bytes[1] == ((Galbetor.UI.KeyAction.Keyboard.KBBaseAction)bk.KeyAction).Scancode[1])
				{
					// This overload reports DeviceOffset, while the action-based overload reports
					// Offset. Callers must not assume the two return the same property.
					return bk.DeviceOffset;
				}
			}
			// -1 is the no-match result. It also covers valid-looking scancodes that simply have
			// no entry in this layout.
			return -1;
		}

		/// <summary>
		/// Maps an action object back to its table entry and returns that entry's Offset, or -1
		/// when no entry matches. A null argument throws on the Equals call.
		/// </summary>
		public static int GetKeyMatrixRaw(IBareButtonAction bk)
		{
			foreach (KeyPosition k in KeyMatrix)
			{
				// Equals alone is not enough. The Name must also be identical, so an action that
				// Equals an entry but carries a different label gives -1. The labels come from the
				// table, and some are localized strings fetched when the table is built.
				if (bk.Equals(k.KeyAction) && bk.Name == k.KeyAction.Name)
				{
					// The first entry passing both checks wins, so with duplicate actions the
					// result depends on enumeration order.
					return k.Offset;
				}
			}
			// Same -1 sentinel as the scancode overload, so callers can treat a miss from either
			// overload the same way.
			return -1;
		}

		/// <summary>
		/// Builds a new list on each call, so callers may modify it without touching KeyMatrix.
		/// </summary>
		public static List<int> GetKeyIndexList()
		{
			List<int> list = new List<int>();
			// One element is added per entry, so the list length equals the set's count and
			// duplicate offsets are kept. The order follows the set's enumeration, the same order
			// GetButtonAction counts in.
			foreach (KeyPosition k in KeyMatrix)
			{
				list.Add(k.DeviceOffset);
			}
			return list;
		}

		/// <summary>
		/// Returns the entry found at the given position while enumerating KeyMatrix, not an entry
		/// whose stored offset equals the index. Index 0 gives the first entry yielded.
		/// </summary>
		public static KeyPosition GetButtonAction(int index)
		{
			KeyPosition kp = null;
			// count tracks how many entries have been passed. The walk does not stop early, so the
			// cost grows with the index.
			int count = 0;
			foreach (KeyPosition k in KeyMatrix)
			{
				// A negative index never equals count, so it falls through to the null result, as
				// does any index equal to or past the number of entries.
				if (count == index)
				{
					return k;
				}
				count += 1;
			}
			// kp is never assigned after its declaration, so a miss always returns null. Callers
			// must check for null before using the result.
			return kp;
		}
		/// <summary>
		/// The layout table, built once during the class's static initialization. Labels from
		/// Internationalization.FindString are resolved at that moment and do not follow later
		/// changes. In every entry shown, the two leading numbers are equal and run from 0 to 88 in
		/// the written order. Each scancode array holds exactly two bytes, which is what the byte
		/// lookup compares. The second byte is 0 for most keys, with groups of entries using 2, 6,
		/// 8 and 0x0c.
		/// </summary>
		public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
		{
            new KeyPosition(0, 0, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x29,(byte)0}, "")),//ESC
            new KeyPosition(1, 1, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x3a,(byte)2}, Internationalization.FindString("sytemex.Keyboard.Profile1"))),
            new KeyPosition(2, 2, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x3b,(byte)2}, Internationalization.FindString("sytemex.Keyboard.Profile2"))),
            new KeyPosition(3, 3, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x3c,(byte)2}, Internationalization.FindString("sytemex.Keyboard.Profile3"))),
            new KeyPosition(4, 4, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x3d,(byte)2}, Internationalization.FindString("sytemex.Keyboard.Cycle"))),
            new KeyPosition(5, 5, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x3e,(byte)0}, "")),
            new KeyPosition(6, 6, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x3f,(byte)0}, "")),
            new KeyPosition(7, 7, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x40,(byte)0}, "")),
            new KeyPosition(8, 8, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x41,(byte)0}, "")),
            new KeyPosition(9, 9, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x05,(byte)0x0c}, Internationalization.FindString("Legion.Mouse.LightingNoOff"))),//照明
            new KeyPosition(10, 10, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x4,(byte)0x6}, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"))),//前のトラック
            new KeyPosition(11, 11, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x2,(byte)0x6}, Internationalization.FindString("Legion.Keyboard.PlayPause"))),//再生／一時停止
            new KeyPosition(12, 12, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x3,(byte)0x6}, Internationalization.FindString("Legion.Keyboard.NextTrack"))),//次のトラック
            new KeyPosition(13, 13, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x35,(byte)0}, "")),//半角全角
            new KeyPosition(14, 14, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x1e,(byte)0}, "")),//1
            new KeyPosition(15, 15, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x1f,(byte)0}, "")),//2
            new KeyPosition(16, 16, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x20,(byte)0}, "")),//3
            new KeyPosition(17, 17, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x21,(byte)0}, "")),//4
            new KeyPosition(18, 18, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x22,(byte)0}, "")),//5
            new KeyPosition(19, 19, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x23,(byte)0}, "")),//6
            new KeyPosition(20, 20, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x24,(byte)0}, "")),//7
            new KeyPosition(21, 21, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x25,(byte)0}, "")),//8
            new KeyPosition(22, 22, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x26,(byte)0}, "")),//9
            new KeyPosition(23, 23, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x27,(byte)0}, "")),//0
            new KeyPosition(24, 24, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x2d,(byte)0}, "")),//-
            new KeyPosition(25, 25, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x2e,(byte)0}, "")),//=
			new KeyPosition(26, 26, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x89,(byte)0}, "")),//Yen
			new KeyPosition(27, 27, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x2a,(byte)0}, "")),//BackSpace
            new KeyPosition(28, 28, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x49,(byte)0}, "Insert")),//Insert
            new KeyPosition(29, 29, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x2b,(byte)0}, "")),//Tab
            new KeyPosition(30, 30, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x14,(byte)0}, "")),//q
            new KeyPosition(31, 31, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x1a,(byte)0}, "")),//w
            new KeyPosition(32, 32, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x08,(byte)0}, "")),//e
            new KeyPosition(33, 33, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x15,(byte)0}, "")),//r
            new KeyPosition(34, 34, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x17,(byte)0}, "")),//t
            new KeyPosition(35, 35, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x1c,(byte)0}, "")),//y
            new KeyPosition(36, 36, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x18,(byte)0}, "")),//u
            new KeyPosition(37, 37, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x0c,(byte)0}, "")),//i
            new KeyPosition(38, 38, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x12,(byte)0}, "")),//o
            new KeyPosition(39, 39, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x13,(byte)0}, "")),//p
            new KeyPosition(40, 40, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x2f,(byte)0}, "")),//[
            new KeyPosition(41, 41, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x30,(byte)0}, "")),//]
            new KeyPosition(42, 42, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x47,(byte)0}, "Scroll Lock")),//ScrollLock
            new KeyPosition(43, 43, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x39,(byte)0}, "")),//CapsLock
            new KeyPosition(44, 44, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x04,(byte)0}, "")),//a
            new KeyPosition(45, 45, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x16,(byte)0}, "")),//s
            new KeyPosition(46, 46, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x07,(byte)0}, "")),//d
            new KeyPosition(47, 47, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x09,(byte)0}, "")),//f
            new KeyPosition(48, 48, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x0a,(byte)0}, "")),//g
            new KeyPosition(49, 49, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x0b,(byte)0}, "")),//h
            new KeyPosition(50, 50, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x0d,(byte)0}, "")),//j
            new KeyPosition(51, 51, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x0e,(byte)0}, "")),//k
            new KeyPosition(52, 52, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x0f,(byte)0}, "")),//l
            new KeyPosition(53, 53, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x33,(byte)0}, "")),//;
            new KeyPosition(54, 54, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x34,(byte)0}, "")),//'
            new KeyPosition(55, 55, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x32,(byte)0}, "")),//#
            new KeyPosition(56, 56, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x28,(byte)0}, "")),//Enter
            new KeyPosition(57, 57, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x48,(byte)0}, "Pause")),//Pause
            new KeyPosition(58, 58, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0xe1,(byte)8}, "")),//SHIFT
            new KeyPosition(59, 59, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x1d,(byte)0}, "")),//Z
            new KeyPosition(60, 60, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x1b,(byte)0}, "")),//X
            new KeyPosition(61, 61, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x06,(byte)0}, "")),//C
            new KeyPosition(62, 62, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x19,(byte)0}, "")),//V
            new KeyPosition(63, 63, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x05,(byte)0}, "")),//B
            new KeyPosition(64, 64, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x11,(byte)0}, "")),//N
            new KeyPosition(65, 65, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x10,(byte)0}, "")),//M
            new KeyPosition(66, 66, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x36,(byte)0}, "")),//,
            new KeyPosition(67, 67, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x37,(byte)0}, "")),//.
            new KeyPosition(68, 68, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x38,(byte)0}, "")),
            new KeyPosition(69, 69, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x87,(byte)0}, "")),//Backslash
            new KeyPosition(70, 70, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0xe5,(byte)8}, "")),//SHIFT
            new KeyPosition(71, 71, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x4b,(byte)0}, "Page Up")),//PageUp
			new KeyPosition(72, 72, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x4e,(byte)0}, "")),
			new KeyPosition(73, 73, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0xe0,(byte)8}, "")),//Ctrl
			new KeyPosition(74, 74, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0xe3,(byte)8}, "")),//WIN
			new KeyPosition(75, 75, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0xe2,(byte)8}, "")),//ALT
			new KeyPosition(76, 76, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x8b,(byte)0}, "")),
			new KeyPosition(77, 77, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x01,(byte)0x0c}, "Gaming mode")),
            new KeyPosition(78, 78, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x01,(byte)0x0c}, "Gaming mode")),
            new KeyPosition(79, 79, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x8a,(byte)0}, "")),//Convert
            new KeyPosition(80, 80, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0xe6,(byte)8}, "")),//ALT
            new KeyPosition(81, 81, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0xfc,(byte)0x0c}, "")),
            new KeyPosition(82, 82, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0xe4,(byte)8}, "")),//Ctrl
            new KeyPosition(83, 83, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x4a,(byte)0}, "Home")),//HOME
            new KeyPosition(84, 84, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x4e,(byte)0}, "Page Down")),//PageDown
			new KeyPosition(85, 85, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x4d,(byte)0}, "End")),//END
            new KeyPosition(86, 86, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x07,(byte)0x06}, "")),//VolUp
			new KeyPosition(87, 87, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x06,(byte)0x06}, "")),//VolDown
			new KeyPosition(88, 88, new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(new byte[] {(byte)0x08,(byte)0x06}, ""))//Mute
        };
	}
}

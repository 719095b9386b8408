/*
 * Holds the key table for one 89-key layout: a static set of KeyPosition entries, each pairing a
 * key's index with the action that key sends, plus a lookup that goes the other way, from an
 * action back to its Offset. The set is built in the static field initializer, which runs before
 * any static member is first used, so the table is complete by the time GetKeyMatrixRaw first
 * reads it. Most entries wrap a single key code in KBAction. The Fn key and the three volume and
 * mute keys use KBBaseAction instead, with two-byte codes and a display name; three of those names
 * come from Internationalization.FindString.
 */
using System.Collections.Generic;
using Legion.Haller;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG839U.Protocol.Layout.Mutation
{
    /// <summary>
    /// Declared with no access modifier, so it is internal to its assembly, unlike
    /// US86LayoutLighting, which is public. Every member is static and the class keeps no instance
    /// state.
    /// </summary>
    class US86LayoutKeyboard
    {
        /// <summary>
        /// Holds 89 entries for indexes 0 through 88, and each KeyPosition is given the same number
        /// twice, so in this table the two numbers never differ. The field is public, static and
        /// not readonly, so other code can change the set or replace it, and GetKeyMatrixRaw reads
        /// whatever it holds at call time. Indexes 77 and 78 both wrap key code 44; whether the
        /// HashSet keeps both entries depends on how KeyPosition defines equality.
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>
        {
			new KeyPosition(0,0,new KBAction(new byte[] { 41 },true)),
            new KeyPosition(1,1,new KBAction(new byte[] { 58 },true)),
            new KeyPosition(2, 2, new KBAction(new byte[]{59},true)),
            new KeyPosition(3, 3, new KBAction(new byte[]{60},true)),
            new KeyPosition(4, 4, new KBAction(new byte[]{61},true)),
            new KeyPosition(5, 5, new KBAction(new byte[]{62},true)),
            new KeyPosition(6, 6, new KBAction(new byte[]{63},true)),
            new KeyPosition(7, 7, new KBAction(new byte[]{64},true)),
            new KeyPosition(8, 8, new KBAction(new byte[]{65},true)),
            new KeyPosition(9, 9, new KBAction(new byte[]{66},true)),
            new KeyPosition(10, 10, new KBAction(new byte[]{67},true)),
            new KeyPosition(11, 11, new KBAction(new byte[]{68},true)),
            new KeyPosition(12, 12, new KBAction(new byte[]{69},true)),
            new KeyPosition(13, 13, new KBAction(new byte[]{53},true)),
            new KeyPosition(14, 14, new KBAction(new byte[]{30},true)),
            new KeyPosition(15, 15, new KBAction(new byte[]{31},true)),
            new KeyPosition(16, 16, new KBAction(new byte[]{32},true)),
            new KeyPosition(17, 17, new KBAction(new byte[]{33},true)),
            new KeyPosition(18, 18, new KBAction(new byte[]{34},true)),
            new KeyPosition(19, 19, new KBAction(new byte[]{35},true)),
            new KeyPosition(20, 20, new KBAction(new byte[]{36},true)),
            new KeyPosition(21, 21, new KBAction(new byte[]{37},true)),
            new KeyPosition(22, 22, new KBAction(new byte[]{38},true)),
            new KeyPosition(23, 23, new KBAction(new byte[]{39},true)),
            new KeyPosition(24, 24, new KBAction(new byte[]{45},true)),
            new KeyPosition(25, 25, new KBAction(new byte[]{46},true)),
            new KeyPosition(26, 26, new KBAction(new byte[]{137},true)),
            new KeyPosition(27, 27, new KBAction(new byte[]{42 },true)),
            new KeyPosition(28, 28, new KBAction(new byte[]{70},true)),
            new KeyPosition(29, 29, new KBAction(new byte[]{ 43 },true)),//'tab
            new KeyPosition(30, 30, new KBAction(new byte[]{20 },true)),//q
            new KeyPosition(31, 31, new KBAction(new byte[]{26 },true)),
            new KeyPosition(32, 32, new KBAction(new byte[]{8 },true)),
            new KeyPosition(33, 33, new KBAction(new byte[]{21 },true)),
            new KeyPosition(34, 34, new KBAction(new byte[]{23 },true)),
            new KeyPosition(35, 35, new KBAction(new byte[]{28 },true)),
            new KeyPosition(36, 36, new KBAction(new byte[]{24 },true)),
            new KeyPosition(37, 37, new KBAction(new byte[]{12 },true)),
            new KeyPosition(38, 38, new KBAction(new byte[]{18 },true)),
            new KeyPosition(39, 39, new KBAction(new byte[]{19 },true)),
            new KeyPosition(40, 40, new KBAction(new byte[]{47 },true)),
            new KeyPosition(41, 41, new KBAction(new byte[]{48 },true)),
            new KeyPosition(42, 42, new KBAction(new byte[]{76 },true)),
            new KeyPosition(43, 43, new KBAction(new byte[]{ 57 },true)),//CapsLock
            new KeyPosition(44, 44, new KBAction(new byte[]{4 },true)),
            new KeyPosition(45, 45, new KBAction(new byte[]{22 },true)),
            new KeyPosition(46, 46, new KBAction(new byte[]{7 },true)),
            new KeyPosition(47, 47, new KBAction(new byte[]{9 },true)),
            new KeyPosition(48, 48, new KBAction(new byte[]{10 },true)),
            new KeyPosition(49, 49, new KBAction(new byte[]{11 },true)),
            new KeyPosition(50, 50, new KBAction(new byte[]{13 },true)),
            new KeyPosition(51, 51, new KBAction(new byte[]{14 },true)),
            new KeyPosition(52, 52, new KBAction(new byte[]{15 },true)),
            new KeyPosition(53, 53, new KBAction(new byte[]{51 },true)),
            new KeyPosition(54, 54, new KBAction(new byte[]{52 },true)),
            new KeyPosition(55, 55, new KBAction(new byte[]{50 },true)),
            new KeyPosition(56, 56, new KBAction(new byte[]{40 },true)),
            new KeyPosition(57, 57, new KBAction(new byte[]{75 },true)),
            new KeyPosition(58, 58, new KBAction(new byte[]{225},true)),//shift
			new KeyPosition(59, 59, new KBAction(new byte[]{29 },true)),
            new KeyPosition(60, 60, new KBAction(new byte[]{27 },true)),
            new KeyPosition(61, 61, new KBAction(new byte[]{6 },true)),
            new KeyPosition(62, 62, new KBAction(new byte[]{25 },true)),
            new KeyPosition(63, 63, new KBAction(new byte[]{5 },true)),
            new KeyPosition(64, 64, new KBAction(new byte[]{17 },true)),
            new KeyPosition(65, 65, new KBAction(new byte[]{16 },true)),
            new KeyPosition(66, 66, new KBAction(new byte[]{54 },true)),
            new KeyPosition(67, 67, new KBAction(new byte[]{55 },true)),
            new KeyPosition(68, 68, new KBAction(new byte[]{56 },true)),
            new KeyPosition(69, 69, new KBAction(new byte[]{135 },true)),
            new KeyPosition(70, 70, new KBAction(new byte[]{229},true)),//rightshift
            new KeyPosition(71, 71, new KBAction(new byte[]{82 },true)),
            new KeyPosition(72, 72, new KBAction(new byte[]{ 78 },true)),
            new KeyPosition(73, 73, new KBAction(new byte[]{224},true)),//left control
            new KeyPosition(74, 74, new KBAction(new byte[]{227},true)),//left windows
            new KeyPosition(75, 75, new KBAction(new byte[]{226},true)),//left alt
            new KeyPosition(76, 76, new KBAction(new byte[]{139},true)),
            new KeyPosition(77, 77, new KBAction(new byte[]{44},true)),//space
            new KeyPosition(78, 78, new KBAction(new byte[]{44},true)),
            new KeyPosition(79, 79, new KBAction(new byte[]{138},true)),
            new KeyPosition(80, 80, new KBAction(new byte[]{230},true)),
            new KeyPosition(81, 81, new KBBaseAction(new byte[]{0xFC, 0x0C}, "Fn")),//Fn
            new KeyPosition(82, 82, new KBAction(new byte[]{228},true)),//right ctrl
            new KeyPosition(83, 83, new KBAction(new byte[]{80 },true)),
            new KeyPosition(84, 84, new KBAction(new byte[]{81 },true)),
            new KeyPosition(85, 85, new KBAction(new byte[]{79 },true)),
            new KeyPosition(86, 86, new KBBaseAction(new byte[]{7,6 },Internationalization.FindString("Legion.Keyboard.VolumeUp"))),
            new KeyPosition(87, 87, new KBBaseAction(new byte[]{6,6 },Internationalization.FindString("Legion.Keyboard.Mute"))),
            new KeyPosition(88, 88, new KBBaseAction(new byte[]{8,6 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"))),
        };
		
		/// <summary>
		/// Returns the Offset of the first entry found whose KeyAction equals bk, or -1 when no
		/// entry matches, so callers must check for -1 before using the result as an index.
		/// Matching uses bk's own Equals, so it follows whatever that type compares, and falls back
		/// to reference identity only if that type does not override Equals.
		/// </summary>
		public static int GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // Scans all the entries on each call. HashSet enumeration is not guaranteed to follow
            // insertion order, so if more than one entry matches, which Offset comes back is not
            // fixed.
            foreach (var p in KeyMatrix)
            {
                // bk is the receiver of Equals, so a null bk throws NullReferenceException on the
                // first entry instead of returning -1; an entry's KeyAction is only passed as the
                // argument.
                if (bk.Equals(p.KeyAction))
                    return p.Offset;
            }
            // Reached when the set is empty or no entry matched bk, so -1 serves as the not-found
            // result.
            return -1;
        }
    }

}

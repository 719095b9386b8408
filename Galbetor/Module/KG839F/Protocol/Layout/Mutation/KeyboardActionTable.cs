/*
 * Holds a fixed set of button actions, each pairing a two-byte code with a display string, and a
 * shared table that maps assignable actions to a two-byte raw value. Lookups run both ways over
 * that one table: GetKeyMatrixRaw turns an action into bytes, GetKeyMatrixAction turns bytes back
 * into an action, and GetKeyMatrixIndex reports where a byte pair sits in the table's enumeration
 * order. All three scan the table linearly, so the first matching entry in enumeration order wins.
 * A second table gives one-byte codes for mouse buttons used in macros. Every member is static, so
 * the tables are built once when the class is first touched and are shared by all callers.
 */
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Galbetor.Module.KG839F.Protocol.Layout.Mutation
{
    /// <summary>
    /// Has no per-instance state; callers use it only through the type name.
    /// </summary>
    public class KeyboardActionTable
    {
        /// <summary>
        /// Each action takes a two-byte code and a display name. The name is either a literal or
        /// the result of a FindString call made once during static initialization and passed to the
        /// constructor.
        /// </summary>
        public static readonly IBareButtonAction GameMode = new KBBaseAction(new byte[] { 0x01, 0x0C }, "Game Mode");
        public static readonly IBareButtonAction Backlight = new KBBaseAction(new byte[] { 0x03, 0x0C }, "Backlight");
        public static readonly IBareButtonAction VolUp = new KBBaseAction(new byte[] { 0x90, 0x00 }, Legion.Haller.Internationalization.FindString("Legion.Keyboard.VolumeUp"));
        public static readonly IBareButtonAction VolDown = new KBBaseAction(new byte[] { 0x91, 0x00 }, Legion.Haller.Internationalization.FindString("Legion.Keyboard.VolumeDown"));
        public static readonly IBareButtonAction VolMute = new KBBaseAction(new byte[] { 0x92, 0x00 }, Legion.Haller.Internationalization.FindString("Legion.Keyboard.Mute"));
        public static readonly IBareButtonAction PlayPause = new KBBaseAction(new byte[] { 0x93, 0x00 }, Legion.Haller.Internationalization.FindString("Legion.Keyboard.PlayPause"));
        public static readonly IBareButtonAction PrevTrack = new KBBaseAction(new byte[] { 0x96, 0x00 }, Legion.Haller.Internationalization.FindString("Legion.Keyboard.PreviouseTrack"));
        public static readonly IBareButtonAction NextTrack = new KBBaseAction(new byte[] { 0x95, 0x00 }, Legion.Haller.Internationalization.FindString("Legion.Keyboard.NextTrack"));
        /// <summary>
        /// Disable and DisableFn are both built from a fresh two-byte array left at its default
        /// contents. Their map entries hold equal bytes too, so a lookup by bytes cannot tell them
        /// apart.
        /// </summary>
        public static readonly IBareButtonAction Disable = new KBBaseAction(new byte[2], Legion.Haller.Internationalization.FindString("Legion.Action.Disable"));
        public static readonly IBareButtonAction LightingSwitch = new KBBaseAction(new byte[] { 0xFE, 0xDB }, Legion.Haller.Internationalization.FindString("Legion.Mouse.LightingSwitch"));
        public static readonly IBareButtonAction LightingNoOff = new KBBaseAction(new byte[] { 0xFE, 0xFB }, Legion.Haller.Internationalization.FindString("Legion.Mouse.LightingNoOff"));
        /// <summary>
        /// Fn's map entry repeats this same pair, so GetKeyMatrixRaw and the action's own code
        /// agree for it.
        /// </summary>
        public static readonly IBareButtonAction Fn = new KBBaseAction(new byte[] { 0xFB, 0x00 }, "Fn");
        public static readonly IBareButtonAction GameModeNoOff = new KBBaseAction(new byte[] { 0xFE, 0xA5 }, "Gaming mode");
        /// <summary>
        /// Change, NoChange and GameMode have no entry in KeyMatrixMap. GetKeyMatrixRaw finds bytes
        /// for them only if KBBaseAction.Equals matches them to some other key.
        /// </summary>
        public static readonly IBareButtonAction Change = new KBBaseAction(new byte[] { 0x8A, 0x00 }, Legion.Haller.Internationalization.FindString("Legion.Keyboard.ChangeKey"));
        public static readonly IBareButtonAction NoChange = new KBBaseAction(new byte[] { 0x8B, 0x00 }, Legion.Haller.Internationalization.FindString("Legion.Keyboard.NotChangeKey"));

        /// <summary>
        /// Mouse-button actions use a 0xBx first byte and a zero second byte. Mouse4 is 0xB4 while
        /// Mouse5 is 0xB3, the reverse of their declaration order, and the map repeats these same
        /// pairs.
        /// </summary>
        public static readonly IBareButtonAction MouseLeft = new KBBaseAction(new byte[] { 0xB0, 0x00 }, Legion.Haller.Internationalization.FindString("sytemex.Keyboard.MouseLeft"));
        public static readonly IBareButtonAction MouseRight = new KBBaseAction(new byte[] { 0xB1, 0x00 }, Legion.Haller.Internationalization.FindString("sytemex.Keyboard.MouseRight"));
        public static readonly IBareButtonAction MouseMiddle = new KBBaseAction(new byte[] { 0xB2, 0x00 }, Legion.Haller.Internationalization.FindString("sytemex.Keyboard.MouseMiddle"));
        public static readonly IBareButtonAction Mouse4 = new KBBaseAction(new byte[] { 0xB4, 0x00 }, Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Mouse4"));
        public static readonly IBareButtonAction Mouse5 = new KBBaseAction(new byte[] { 0xB3, 0x00 }, Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Mouse5"));
        public static readonly IBareButtonAction MouseUp = new KBBaseAction(new byte[] { 0xB5, 0x00 }, Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Mouseup"));
        public static readonly IBareButtonAction MouseDown = new KBBaseAction(new byte[] { 0xB6, 0x00 }, Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Mousedown"));
        public static readonly IBareButtonAction MouseDouble = new KBBaseAction(new byte[] { 0xB9, 0x00 }, "Double");

        /// <summary>
        /// Profile actions share 0xFE as the first byte and differ only in the second: Profile1 to
        /// Profile3 run 0xA0 to 0xA2, and ProfileCycle follows at 0xA3.
        /// </summary>
        public static readonly IBareButtonAction Profile1 = new KBBaseAction(new byte[] { 0xFE, 0xA0 }, Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Profile1"));
        public static readonly IBareButtonAction Profile2 = new KBBaseAction(new byte[] { 0xFE, 0xA1 }, Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Profile2"));
        public static readonly IBareButtonAction Profile3 = new KBBaseAction(new byte[] { 0xFE, 0xA2 }, Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Profile3"));
        public static readonly IBareButtonAction ProfileCycle = new KBBaseAction(new byte[] { 0xFE, 0xA3 }, Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Cycle"));

        /// <summary>
        /// The IME pair also uses the 0xFE first byte, with second bytes 0x90 and 0x91.
        /// </summary>
        public static readonly IBareButtonAction ImeOn = new KBBaseAction(new byte[] { 0xFE, 0x90 }, "IME ON");
        public static readonly IBareButtonAction ImeOff = new KBBaseAction(new byte[] { 0xFE, 0x91 }, "IME OFF");
        public static readonly IBareButtonAction DisableFn = new KBBaseAction(new byte[2], Legion.Haller.Internationalization.FindString("sytemex.Keyboard.DisableFn"));
        /// <summary>
        /// BB has an empty display name and the repeated pair {0xBB, 0xBB}. DD keeps a zero second
        /// byte like the media and mouse actions.
        /// </summary>
        public static readonly IBareButtonAction BB = new KBBaseAction(new byte[] { 0xBB, 0xBB }, "");
        public static readonly IBareButtonAction DD = new KBBaseAction(new byte[] { 0xDD, 0x00 }, "Bluetooth");
        /// <summary>
        /// Maps each assignable action to the raw pair that GetKeyMatrixRaw returns and the reverse
        /// lookups match against. Plain keys are new KBAction instances whose single byte equals
        /// the first raw byte, with a zero second byte; for example, 0X29 maps to {41,0} because
        /// 0x29 is 41. The collection initializer calls Add for each entry, so a null key, or a key
        /// that compares equal to an earlier one, throws during static initialization. The named
        /// actions must stay declared above this field, since static initializers run in textual
        /// order. GetKeyMatrixIndex exposes positions in this entry order.
        /// </summary>
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap = new Dictionary<IBareButtonAction, byte[]>
        {
            //keyboard key
            {(IBareButtonAction)new KBAction(new byte[]{0X29}, true),new byte[]{41,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X3A}, true),new byte[]{58,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X3B}, true),new byte[]{59,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X3C}, true),new byte[]{60,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X3D}, true),new byte[]{61,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X3E}, true),new byte[]{62,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X3F}, true),new byte[]{63,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X40}, true),new byte[]{64,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X41}, true),new byte[]{65,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X42}, true),new byte[]{66,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X43}, true),new byte[]{67,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X44}, true),new byte[]{68,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X45}, true),new byte[]{69,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X46}, true),new byte[]{70,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X47}, true),new byte[]{71,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X48}, true),new byte[]{72,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X35}, true),new byte[]{53,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X1E}, true),new byte[]{30,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X1F}, true),new byte[]{31,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X20}, true),new byte[]{32,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X21}, true),new byte[]{33,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X22}, true),new byte[]{34,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X23}, true),new byte[]{35,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X24}, true),new byte[]{36,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X25}, true),new byte[]{37,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X26}, true),new byte[]{38,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X27}, true),new byte[]{39,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X2D}, true),new byte[]{45,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X2E}, true),new byte[]{46,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X2A}, true),new byte[]{42,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X49}, true),new byte[]{73,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X4A}, true),new byte[]{74,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X4B}, true),new byte[]{75,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X2B}, true),new byte[]{43,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X14}, true),new byte[]{20,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X1A}, true),new byte[]{26,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X08}, true),new byte[]{8,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X15}, true),new byte[]{21,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X17}, true),new byte[]{23,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X1C}, true),new byte[]{28,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X18}, true),new byte[]{24,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X0C}, true),new byte[]{12,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X12}, true),new byte[]{18,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X13}, true),new byte[]{19,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X2F}, true),new byte[]{47,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X30}, true),new byte[]{48,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X4C}, true),new byte[]{76,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X4D}, true),new byte[]{77,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X4E}, true),new byte[]{78,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X39}, true),new byte[]{57,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X04}, true),new byte[]{4,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X16}, true),new byte[]{22,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X07}, true),new byte[]{7,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X09}, true),new byte[]{9,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X0A}, true),new byte[]{10,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X0B}, true),new byte[]{11,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X0D}, true),new byte[]{13,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X0E}, true),new byte[]{14,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X0F}, true),new byte[]{15,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X33}, true),new byte[]{51,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0x34}, true),new byte[]{52,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0x32}, true),new byte[]{50,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0x28}, true),new byte[]{40,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0XE1}, true),new byte[]{225,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X1D}, true),new byte[]{29,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X1B}, true),new byte[]{27,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X06}, true),new byte[]{6,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X19}, true),new byte[]{25,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X05}, true),new byte[]{5,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X11}, true),new byte[]{17,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X10}, true),new byte[]{16,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X36}, true),new byte[]{54,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X37}, true),new byte[]{55,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X38}, true),new byte[]{56,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0XE5}, true),new byte[]{229,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0XE0}, true),new byte[]{224,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0XE3}, true),new byte[]{227,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0XE2}, true),new byte[]{226,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X2C}, true),new byte[]{44,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0XE6}, true),new byte[]{230,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X65}, true),new byte[]{101,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0XE4}, true),new byte[]{228,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X52}, true),new byte[]{82,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X50}, true),new byte[]{80,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0x51}, true),new byte[]{81,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0x4F}, true),new byte[]{79,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X64}, true),new byte[]{100,0}},  
            {(IBareButtonAction)new KBAction(new byte[]{0X85}, true),new byte[]{133,0}},  
            {(IBareButtonAction)new KBAction(new byte[]{0X87}, true),new byte[]{135,0}},  
            {(IBareButtonAction)new KBAction(new byte[]{0X88}, true),new byte[]{136,0}},  
            {(IBareButtonAction)new KBAction(new byte[]{0X89}, true),new byte[]{137,0}},  
            {(IBareButtonAction)new KBAction(new byte[]{0X8A}, true),new byte[]{138,0}}, 
            {(IBareButtonAction)new KBAction(new byte[]{0X8B}, true),new byte[]{139,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X32}, true),new byte[]{50,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X53}, true),new byte[]{83,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X54}, true),new byte[]{84,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X55}, true),new byte[]{85,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X56}, true),new byte[]{86,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X5F}, true),new byte[]{95,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X60}, true),new byte[]{96,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X61}, true),new byte[]{97,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X57}, true),new byte[]{87,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X5C}, true),new byte[]{92,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X5D}, true),new byte[]{93,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X5E}, true),new byte[]{94,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X59}, true),new byte[]{89,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X5A}, true),new byte[]{90,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X5B}, true),new byte[]{91,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X58}, true),new byte[]{88,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X62}, true),new byte[]{98,0}},
            {(IBareButtonAction)new KBAction(new byte[]{0X63}, true),new byte[]{99,0}},
            //function key
            {Profile1,new byte[] {0xFE,0xA0}},
            {Profile2,new byte[] {0xFE,0xA1}},
            {Profile3,new byte[] {0xFE,0xA2}},
            {ProfileCycle,new byte[] {0xFE,0xA3}},
            {Fn,new byte[]{0xFB,0x00}},
            {Backlight,new byte[]{0x03,0x00}},
            {VolUp,new byte[]{0x90,0x00}},
            {VolDown,new byte[]{0x91,0x00}},
            {VolMute,new byte[]{0x92,0x00}},
            {PlayPause,new byte[]{0x93,0x00}},
            {PrevTrack,new byte[]{0x96,0x00}},
            {NextTrack,new byte[]{0x95,0x00}},
            {Disable,new byte[2]},
            {LightingSwitch,new byte[] { 0xFE, 0xDB }},
            {LightingNoOff,new byte[] { 0xFE, 0xFB}},
            {GameModeNoOff,new byte[] {0xFE,0xA5}},
            //mouse
            {MouseLeft,new byte[]{0xB0,0x00}},
            {MouseRight,new byte[]{0xB1,0x00}},
            {MouseMiddle,new byte[]{0xB2,0x00}},
            {Mouse4,new byte[]{0xB4,0x00}},
            {Mouse5,new byte[]{0xB3,0x00}},
            {MouseUp,new byte[]{0xB5,0x00}},
            {MouseDown,new byte[]{0xB6,0x00}},
            {MouseDouble,new byte[]{0xb9,0x00}},
            //ime
            {ImeOn,new byte[]{0xFE,0x90}},
            {ImeOff,new byte[]{0xFE,0x91}},
            {DisableFn,new byte[2]},
            {BB,new byte[]{0xbb,0xbb}},
            {DD,new byte[]{0xDD,0x00}}
        };
        /// <summary>
        /// Finds an action's raw pair by scanning KeyMatrixMap instead of indexing it, so matching
        /// goes through KBBaseAction.Equals rather than dictionary hashing. The result is the map
        /// value, not the action's own code: Backlight is built with {0x03,0x0C} but yields
        /// {0x03,0x00}. The array returned is the one the map holds, so writing into it changes the
        /// table for every later lookup.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk)
        {
            foreach (KeyValuePair<IBareButtonAction, byte[]> pare in KeyMatrixMap)
            {
                // Only KBBaseAction inputs can match. Any other IBareButtonAction, null included,
                // fails this test on every entry and falls through to the null result.
                if (bk is KBBaseAction bakeb)
                {
                    // Entries whose key is not a KBBaseAction are skipped. The first entry in
                    // enumeration order that Equals accepts is the one returned.
                    if (pare.Key is KBBaseAction bake && bakeb.Equals(bake))
                    {
                        return pare.Value;
                    }
                }

            }
            // No match gives null, so callers must check for it before using the bytes.
            return null;
        }

        /// <summary>
        /// Compares the whole byte sequence, so length matters as well as content: {41} does not
        /// match {41,0}. When several entries hold equal bytes, as Disable and DisableFn do, the
        /// one enumerated first is returned.
        /// </summary>
        public static IBareButtonAction GetKeyMatrixAction(byte[] raw)
        {
            foreach (KeyValuePair<IBareButtonAction, byte[]> pare in KeyMatrixMap)
            {
                // SequenceEqual throws ArgumentNullException when raw is null, so a null argument
                // fails here rather than returning null.
                if (pare.Value.SequenceEqual(raw))
                {
                    return pare.Key;
                }

            }
            // An unknown byte pair gives null rather than a fallback action such as Disable.
            return null;
        }

        /// <summary>
        /// Returns the zero-based position of the first entry whose bytes equal raw, in enumeration
        /// order. For example, {41,0} is the first entry and yields 0, and {58,0} is the second and
        /// yields 1. Inserting or reordering entries in KeyMatrixMap shifts these results.
        /// </summary>
        public static int GetKeyMatrixIndex(byte[] raw)
        {
            int count = 0;
            foreach (KeyValuePair<IBareButtonAction, byte[]> pare in KeyMatrixMap)
            {
                // Same whole-sequence comparison as GetKeyMatrixAction; a null raw throws here
                // too.
                if (pare.Value.SequenceEqual(raw))
                {
                    return count;
                }
                count++;
            }
            // When nothing matches, count has reached the number of entries, so a miss returns one
            // past the last valid index instead of a negative value. Callers detect a miss by
            // comparing the result with KeyMatrixMap.Count.
            return count;
        }
        /// <summary>
        /// One-byte macro codes for mouse buttons, kept apart from the two-byte actions above and
        /// lying in 0xF0 to 0xF7. XButton1 maps to 0xF5 and XButton2 to 0xF4. The two
        /// MouseButtonAction scroll entries are used as MouseButton keys, so they must differ from
        /// the five standard buttons, or Add throws during static initialization.
        /// </summary>
        public static IDictionary<MouseButton, byte> MacroMouseButtonMap = new Dictionary<MouseButton, byte>
        {
            {MouseButton.Left,0xF0},
            {MouseButton.Right,0xF1},
            {MouseButton.Middle,0xF2},
            {MouseButton.XButton1,0xF5},
            {MouseButton.XButton2,0xF4},
            {MouseButtonAction.ScrollUp,0xF6},
            {MouseButtonAction.ScrollDown,0xF7}
        };
    }
}

/*
 * Defines shared two-byte codes for keyboard button actions and converts between actions and those
 * codes. Each named action is a static KBBaseAction instance that carries a byte pair and a
 * display label, and most labels come from Internationalization.FindString. KeyMatrixMap pairs
 * single-byte KBAction keys and most of the named actions with a two-byte array. GetKeyMatrixRaw
 * walks that map from action to bytes, and GetKeyMatrixAction walks it from bytes back to an
 * action. MacroMouseButtonMap is a separate one-byte table keyed by mouse button, and because both
 * maps are public, mutable static fields, any change to them is seen by every later lookup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Legion.Haller;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;

namespace Galbetor.Module.KG839US.Protocol.Layout.Mutation
{
    /// <summary>
    /// All members are static and the class keeps no instance state. C# runs static field
    /// initializers in textual order, and KeyMatrixMap's later entries refer to the named fields,
    /// so those fields must stay above the map; moved below it, they would still be null when the
    /// map is built, and the dictionary would throw on a null key during type initialization.
    /// </summary>
    public class KeyboardActionTable
    {
        // Multimedia
        public static readonly IBareButtonAction GameMode = new KBBaseAction(new byte[] { 0x01, 0x0C }, "Game Mode");
        /// <summary>
        /// The label string passed here is fetched from Internationalization.FindString once, when
        /// the class is first initialized. Within this block the second byte groups the entries:
        /// the media actions use 0x06, and the lighting and mode actions use 0x0C. The first byte
        /// tells entries within a group apart, so PlayPause is {0x02, 0x06} while LightingSwitch is
        /// {0x02, 0x0C}.
        /// </summary>
        public static readonly IBareButtonAction PlayPause = new KBBaseAction(new byte[] { 0x02, 0x06 }, Internationalization.FindString("Legion.Keyboard.PlayPause"));
        /// <summary>
        /// Backlight and NextTrack share the first byte 0x03 but differ in the second, so both
        /// lookups treat them as distinct pairs.
        /// </summary>
        public static readonly IBareButtonAction Backlight = new KBBaseAction(new byte[] { 0x03, 0x0C }, "Backlight");
        /// <summary>
        /// PrevTrack has first byte 0x04 and NextTrack has 0x03, so the media first bytes do not
        /// follow label order. The lookups compare whole pairs, so this order has no effect on
        /// them.
        /// </summary>
        public static readonly IBareButtonAction PrevTrack = new KBBaseAction(new byte[] { 0x04, 0x06 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"));
        public static readonly IBareButtonAction NextTrack = new KBBaseAction(new byte[] { 0x03, 0x06 }, Internationalization.FindString("Legion.Keyboard.NextTrack"));
        public static readonly IBareButtonAction VolUp = new KBBaseAction(new byte[] { 0x07, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeUp"));
        public static readonly IBareButtonAction VolDown = new KBBaseAction(new byte[] { 0x08, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"));
        /// <summary>
        /// VolMute is 0x06, while VolUp and VolDown are 0x07 and 0x08. The 0x06 group therefore
        /// uses first bytes 0x02, 0x03, 0x04, 0x06, 0x07 and 0x08, each exactly once.
        /// </summary>
        public static readonly IBareButtonAction VolMute = new KBBaseAction(new byte[] { 0x06, 0x06 }, Internationalization.FindString("Legion.Keyboard.Mute"));
        /// <summary>
        /// The second byte 0xFF appears only here and in DisableFn, and the two differ only in the
        /// first byte, 0x00 against 0xFF.
        /// </summary>
        public static readonly IBareButtonAction Disable = new KBBaseAction(new byte[] { 0x00, 0xFF }, Internationalization.FindString("Legion.Action.Disable"));
        /// <summary>
        /// LightingSwitch, LightingNoOff, Backlight, GameMode, GameModeNoOff and Fn all share the
        /// second byte 0x0C. Within it, the first bytes 0x02, 0x05, 0x03 and 0xFC are each used
        /// once, while GameMode and GameModeNoOff both use 0x01.
        /// </summary>
        public static readonly IBareButtonAction LightingSwitch = new KBBaseAction(new byte[] { 0x02, 0x0C }, Internationalization.FindString("Legion.Mouse.LightingSwitch"));
        public static readonly IBareButtonAction LightingNoOff = new KBBaseAction(new byte[] { 0x05, 0x0C }, Internationalization.FindString("Legion.Mouse.LightingNoOff"));
        /// <summary>
        /// Fn sits in the 0x0C group and is told apart from the lighting and mode entries only by
        /// its first byte, 0xFC.
        /// </summary>
        public static readonly IBareButtonAction Fn = new KBBaseAction(new byte[] { 0xFC, 0x0C }, "Fn");
        /// <summary>
        /// Carries the same pair as GameMode. GameMode has no entry in KeyMatrixMap, so
        /// GetKeyMatrixAction returns this instance for {0x01, 0x0C}.
        /// </summary>
        public static readonly IBareButtonAction GameModeNoOff = new KBBaseAction(new byte[] { 0x01, 0x0C }, "Gaming mode");

        // Macro
        public static readonly IBareButtonAction Change = new KBBaseAction(new byte[] { 0x8A, 0x00 }, Internationalization.FindString("Legion.Keyboard.ChangeKey"));
        /// <summary>
        /// Change and NoChange are not entries of KeyMatrixMap. The map's KBAction keys for bytes
        /// 0x8A and 0x8B hold the same pairs, {0x8A, 0x00} and {0x8B, 0x00}, so GetKeyMatrixAction
        /// returns those KBAction instances for these bytes rather than these two fields.
        /// </summary>
        public static readonly IBareButtonAction NoChange = new KBBaseAction(new byte[] { 0x8B, 0x00 }, Internationalization.FindString("Legion.Keyboard.NotChangeKey"));

        // Mouse
        public static readonly IBareButtonAction MouseLeft = new KBBaseAction(new byte[] { 0x00, 0x07 }, Internationalization.FindString("sytemex.Keyboard.MouseLeft"));
        /// <summary>
        /// All mouse actions use the second byte 0x07. The first byte runs from 0x00 to 0x07, but
        /// not in label order: Mouse4 is 0x04 and Mouse5 is 0x03.
        /// </summary>
        public static readonly IBareButtonAction MouseRight = new KBBaseAction(new byte[] { 0x01, 0x07 }, Internationalization.FindString("sytemex.Keyboard.MouseRight"));
        public static readonly IBareButtonAction MouseMiddle = new KBBaseAction(new byte[] { 0x02, 0x07 }, Internationalization.FindString("sytemex.Keyboard.MouseMiddle"));
        public static readonly IBareButtonAction Mouse4 = new KBBaseAction(new byte[] { 0x04, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mouse4"));
        public static readonly IBareButtonAction Mouse5 = new KBBaseAction(new byte[] { 0x03, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mouse5"));
        public static readonly IBareButtonAction MouseUp = new KBBaseAction(new byte[] { 0x05, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mouseup"));
        public static readonly IBareButtonAction MouseDown = new KBBaseAction(new byte[] { 0x06, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mousedown"));
        /// <summary>
        /// MouseDouble's label is a fixed string rather than a FindString lookup, as are the labels
        /// of Fn, GameMode, Backlight, the IME entries and the RT and RA entries.
        /// </summary>
        public static readonly IBareButtonAction MouseDouble = new KBBaseAction(new byte[] { 0x07, 0x07 }, "Double");

        // Profile
        public static readonly IBareButtonAction Profile1 = new KBBaseAction(new byte[] { 0x3A, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile1"));
        /// <summary>
        /// The profile first bytes, 0x3A to 0x3D, equal the single-byte KBAction keys 0x3A to 0x3D
        /// in KeyMatrixMap. Only the second byte keeps the pairs apart in GetKeyMatrixAction: 0x02
        /// here, 0x00 there.
        /// </summary>
        public static readonly IBareButtonAction Profile2 = new KBBaseAction(new byte[] { 0x3B, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile2"));
        public static readonly IBareButtonAction Profile3 = new KBBaseAction(new byte[] { 0x3C, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile3"));
        public static readonly IBareButtonAction ProfileCycle = new KBBaseAction(new byte[] { 0x3D, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Cycle"));
        // Special features
        public static readonly IBareButtonAction ImeOn = new KBBaseAction(new byte[] { 0x90, 0x00 }, "IME ON");
        /// <summary>
        /// ImeOn and ImeOff use the second byte 0x00, like the plain key entries. Their first
        /// bytes, 0x90 and 0x91, do not occur among the single-byte KBAction keys, so their pairs
        /// stay unique.
        /// </summary>
        public static readonly IBareButtonAction ImeOff = new KBBaseAction(new byte[] { 0x91, 0x00 }, "IME OFF");
        /// <summary>
        /// DisableFn is the only pair whose two bytes are both 0xFF.
        /// </summary>
        public static readonly IBareButtonAction DisableFn = new KBBaseAction(new byte[] { 0xFF, 0xFF }, Internationalization.FindString("sytemex.Keyboard.DisableFn"));


        // RT
        public static readonly IBareButtonAction RT1 = new KBBaseAction(new byte[] { 0x00, 0x0E }, "RT1");
        /// <summary>
        /// The RT entries use the second byte 0x0E, and RTn has first byte n − 1. So RT1 is {0x00,
        /// 0x0E} and RT20 is {0x13, 0x0E}.
        /// </summary>
        public static readonly IBareButtonAction RT2 = new KBBaseAction(new byte[] { 0x01, 0x0E }, "RT2");
        public static readonly IBareButtonAction RT3 = new KBBaseAction(new byte[] { 0x02, 0x0E }, "RT3");
        public static readonly IBareButtonAction RT4 = new KBBaseAction(new byte[] { 0x03, 0x0E }, "RT4");
        public static readonly IBareButtonAction RT5 = new KBBaseAction(new byte[] { 0x04, 0x0E }, "RT5");
        public static readonly IBareButtonAction RT6 = new KBBaseAction(new byte[] { 0x05, 0x0E }, "RT6");
        public static readonly IBareButtonAction RT7 = new KBBaseAction(new byte[] { 0x06, 0x0E }, "RT7");
        public static readonly IBareButtonAction RT8 = new KBBaseAction(new byte[] { 0x07, 0x0E }, "RT8");
        public static readonly IBareButtonAction RT9 = new KBBaseAction(new byte[] { 0x08, 0x0E }, "RT9");
        public static readonly IBareButtonAction RT10 = new KBBaseAction(new byte[] { 0x09, 0x0E }, "RT10");
        public static readonly IBareButtonAction RT11 = new KBBaseAction(new byte[] { 0x0A, 0x0E }, "RT11");
        public static readonly IBareButtonAction RT12 = new KBBaseAction(new byte[] { 0x0B, 0x0E }, "RT12");
        public static readonly IBareButtonAction RT13 = new KBBaseAction(new byte[] { 0x0C, 0x0E }, "RT13");
        public static readonly IBareButtonAction RT14 = new KBBaseAction(new byte[] { 0x0D, 0x0E }, "RT14");
        public static readonly IBareButtonAction RT15 = new KBBaseAction(new byte[] { 0x0E, 0x0E }, "RT15");
        public static readonly IBareButtonAction RT16 = new KBBaseAction(new byte[] { 0x0F, 0x0E }, "RT16");
        public static readonly IBareButtonAction RT17 = new KBBaseAction(new byte[] { 0x10, 0x0E }, "RT17");
        public static readonly IBareButtonAction RT18 = new KBBaseAction(new byte[] { 0x11, 0x0E }, "RT18");
        public static readonly IBareButtonAction RT19 = new KBBaseAction(new byte[] { 0x12, 0x0E }, "RT19");
        public static readonly IBareButtonAction RT20 = new KBBaseAction(new byte[] { 0x13, 0x0E }, "RT20");

        // RA
        public static readonly IBareButtonAction RA1 = new KBBaseAction(new byte[] { 0x00, 0x0F }, "RT1");
        /// <summary>
        /// The RA block repeats the RT first-byte run, 0x00 to 0x13, but with the second byte 0x0F.
        /// RAn is therefore {n − 1, 0x0F} and never matches an RT pair in either lookup.
        /// </summary>
        public static readonly IBareButtonAction RA2 = new KBBaseAction(new byte[] { 0x01, 0x0F }, "RT2");
        public static readonly IBareButtonAction RA3 = new KBBaseAction(new byte[] { 0x02, 0x0F }, "RT3");
        public static readonly IBareButtonAction RA4 = new KBBaseAction(new byte[] { 0x03, 0x0F }, "RT4");
        public static readonly IBareButtonAction RA5 = new KBBaseAction(new byte[] { 0x04, 0x0F }, "RT5");
        public static readonly IBareButtonAction RA6 = new KBBaseAction(new byte[] { 0x05, 0x0F }, "RT6");
        public static readonly IBareButtonAction RA7 = new KBBaseAction(new byte[] { 0x06, 0x0F }, "RT7");
        public static readonly IBareButtonAction RA8 = new KBBaseAction(new byte[] { 0x07, 0x0F }, "RT8");
        public static readonly IBareButtonAction RA9 = new KBBaseAction(new byte[] { 0x08, 0x0F }, "RT9");
        public static readonly IBareButtonAction RA10 = new KBBaseAction(new byte[] { 0x09, 0x0F }, "RT10");
        public static readonly IBareButtonAction RA11 = new KBBaseAction(new byte[] { 0x0A, 0x0F }, "RT11");
        public static readonly IBareButtonAction RA12 = new KBBaseAction(new byte[] { 0x0B, 0x0F }, "RT12");
        public static readonly IBareButtonAction RA13 = new KBBaseAction(new byte[] { 0x0C, 0x0F }, "RT13");
        public static readonly IBareButtonAction RA14 = new KBBaseAction(new byte[] { 0x0D, 0x0F }, "RT14");
        public static readonly IBareButtonAction RA15 = new KBBaseAction(new byte[] { 0x0E, 0x0F }, "RT15");
        public static readonly IBareButtonAction RA16 = new KBBaseAction(new byte[] { 0x0F, 0x0F }, "RT16");
        public static readonly IBareButtonAction RA17 = new KBBaseAction(new byte[] { 0x10, 0x0F }, "RT17");
        public static readonly IBareButtonAction RA18 = new KBBaseAction(new byte[] { 0x11, 0x0F }, "RT18");
        public static readonly IBareButtonAction RA19 = new KBBaseAction(new byte[] { 0x12, 0x0F }, "RT19");
        public static readonly IBareButtonAction RA20 = new KBBaseAction(new byte[] { 0x13, 0x0F }, "RT20");

        /// <summary>
        /// BB has an empty label and the pair {0xBB, 0xBB}, and it is the last entry added to
        /// KeyMatrixMap below. In that map, each plain key entry pairs a one-byte KBAction with
        /// that byte followed by 0x00. The exception is bytes 0xE0 to 0xE6, which are followed by
        /// 0x08, so 0x29 gives {0x29, 0x00} and 0xE1 gives {0xE1, 0x08}.
        /// </summary>
        public static readonly IBareButtonAction BB = new KBBaseAction(new byte[] { 0xBB, 0xBB }, "");

        // Protocol Map
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap = new Dictionary<IBareButtonAction, byte[]>
        {
            { new KBAction(new byte[]{ 0x29 }, true), new byte[]{ 0x29, 0x00 } },
            { new KBAction(new byte[]{ 0x3A }, true), new byte[]{ 0x3A, 0x00 } },
            { new KBAction(new byte[]{ 0x3B }, true), new byte[]{ 0x3B, 0x00 } },
            { new KBAction(new byte[]{ 0x3C }, true), new byte[]{ 0x3C, 0x00 } },
            { new KBAction(new byte[]{ 0x3D }, true), new byte[]{ 0x3D, 0x00 } },
            { new KBAction(new byte[]{ 0x3E }, true), new byte[]{ 0x3E, 0x00 } },
            { new KBAction(new byte[]{ 0x3F }, true), new byte[]{ 0x3F, 0x00 } },
            { new KBAction(new byte[]{ 0x40 }, true), new byte[]{ 0x40, 0x00 } },
            { new KBAction(new byte[]{ 0x41 }, true), new byte[]{ 0x41, 0x00 } },
            { new KBAction(new byte[]{ 0x42 }, true), new byte[]{ 0x42, 0x00 } },
            { new KBAction(new byte[]{ 0x43 }, true), new byte[]{ 0x43, 0x00 } },
            { new KBAction(new byte[]{ 0x44 }, true), new byte[]{ 0x44, 0x00 } },
            { new KBAction(new byte[]{ 0x45 }, true), new byte[]{ 0x45, 0x00 } },
            { new KBAction(new byte[]{ 0x46 }, true), new byte[]{ 0x46, 0x00 } },
            { new KBAction(new byte[]{ 0x47 }, true), new byte[]{ 0x47, 0x00 } },
            { new KBAction(new byte[]{ 0x48 }, true), new byte[]{ 0x48, 0x00 } },
            { new KBAction(new byte[]{ 0x35 }, true), new byte[]{ 0x35, 0x00 } },
            { new KBAction(new byte[]{ 0x1E }, true), new byte[]{ 0x1E, 0x00 } },
            { new KBAction(new byte[]{ 0x1F }, true), new byte[]{ 0x1F, 0x00 } },
            { new KBAction(new byte[]{ 0x20 }, true), new byte[]{ 0x20, 0x00 } },
            { new KBAction(new byte[]{ 0x21 }, true), new byte[]{ 0x21, 0x00 } },
            { new KBAction(new byte[]{ 0x22 }, true), new byte[]{ 0x22, 0x00 } },
            { new KBAction(new byte[]{ 0x23 }, true), new byte[]{ 0x23, 0x00 } },
            { new KBAction(new byte[]{ 0x24 }, true), new byte[]{ 0x24, 0x00 } },
            { new KBAction(new byte[]{ 0x25 }, true), new byte[]{ 0x25, 0x00 } },
            { new KBAction(new byte[]{ 0x26 }, true), new byte[]{ 0x26, 0x00 } },
            { new KBAction(new byte[]{ 0x27 }, true), new byte[]{ 0x27, 0x00 } },
            { new KBAction(new byte[]{ 0x2D }, true), new byte[]{ 0x2D, 0x00 } },
            { new KBAction(new byte[]{ 0x2E }, true), new byte[]{ 0x2E, 0x00 } },
            { new KBAction(new byte[]{ 0x2A }, true), new byte[]{ 0x2A, 0x00 } },
            { new KBAction(new byte[]{ 0x49 }, true), new byte[]{ 0x49, 0x00 } },
            { new KBAction(new byte[]{ 0x4A }, true), new byte[]{ 0x4A, 0x00 } },
            { new KBAction(new byte[]{ 0x4B }, true), new byte[]{ 0x4B, 0x00 } },
            { new KBAction(new byte[]{ 0x2B }, true), new byte[]{ 0x2B, 0x00 } },
            { new KBAction(new byte[]{ 0x14 }, true), new byte[]{ 0x14, 0x00 } },
            { new KBAction(new byte[]{ 0x1A }, true), new byte[]{ 0x1A, 0x00 } },
            { new KBAction(new byte[]{ 0x08 }, true), new byte[]{ 0x08, 0x00 } },
            { new KBAction(new byte[]{ 0x15 }, true), new byte[]{ 0x15, 0x00 } },
            { new KBAction(new byte[]{ 0x17 }, true), new byte[]{ 0x17, 0x00 } },
            { new KBAction(new byte[]{ 0x1C }, true), new byte[]{ 0x1C, 0x00 } },
            { new KBAction(new byte[]{ 0x18 }, true), new byte[]{ 0x18, 0x00 } },
            { new KBAction(new byte[]{ 0x0C }, true), new byte[]{ 0x0C, 0x00 } },
            { new KBAction(new byte[]{ 0x12 }, true), new byte[]{ 0x12, 0x00 } },
            { new KBAction(new byte[]{ 0x13 }, true), new byte[]{ 0x13, 0x00 } },
            { new KBAction(new byte[]{ 0x2F }, true), new byte[]{ 0x2F, 0x00 } },
            { new KBAction(new byte[]{ 0x30 }, true), new byte[]{ 0x30, 0x00 } },
            { new KBAction(new byte[]{ 0x31 }, true), new byte[]{ 0x31, 0x00 } },
            { new KBAction(new byte[]{ 0x4C }, true), new byte[]{ 0x4C, 0x00 } },
            { new KBAction(new byte[]{ 0x4D }, true), new byte[]{ 0x4D, 0x00 } },
            { new KBAction(new byte[]{ 0x4E }, true), new byte[]{ 0x4E, 0x00 } },
            { new KBAction(new byte[]{ 0x39 }, true), new byte[]{ 0x39, 0x00 } },
            { new KBAction(new byte[]{ 0x04 }, true), new byte[]{ 0x04, 0x00 } },
            { new KBAction(new byte[]{ 0x16 }, true), new byte[]{ 0x16, 0x00 } },
            { new KBAction(new byte[]{ 0x07 }, true), new byte[]{ 0x07, 0x00 } },
            { new KBAction(new byte[]{ 0x09 }, true), new byte[]{ 0x09, 0x00 } },
            { new KBAction(new byte[]{ 0x0A }, true), new byte[]{ 0x0A, 0x00 } },
            { new KBAction(new byte[]{ 0x0B }, true), new byte[]{ 0x0B, 0x00 } },
            { new KBAction(new byte[]{ 0x0D }, true), new byte[]{ 0x0D, 0x00 } },
            { new KBAction(new byte[]{ 0x0E }, true), new byte[]{ 0x0E, 0x00 } },
            { new KBAction(new byte[]{ 0x0F }, true), new byte[]{ 0x0F, 0x00 } },
            { new KBAction(new byte[]{ 0x33 }, true), new byte[]{ 0x33, 0x00 } },
            { new KBAction(new byte[]{ 0x34 }, true), new byte[]{ 0x34, 0x00 } },
            { new KBAction(new byte[]{ 0x32 }, true), new byte[]{ 0x32, 0x00 } },
            { new KBAction(new byte[]{ 0x28 }, true), new byte[]{ 0x28, 0x00 } },
            { new KBAction(new byte[]{ 0xE1 }, true), new byte[]{ 0xE1, 0x08 } },
            { new KBAction(new byte[]{ 0x1D }, true), new byte[]{ 0x1D, 0x00 } },
            { new KBAction(new byte[]{ 0x1B }, true), new byte[]{ 0x1B, 0x00 } },
            { new KBAction(new byte[]{ 0x06 }, true), new byte[]{ 0x06, 0x00 } },
            { new KBAction(new byte[]{ 0x19 }, true), new byte[]{ 0x19, 0x00 } },
            { new KBAction(new byte[]{ 0x05 }, true), new byte[]{ 0x05, 0x00 } },
            { new KBAction(new byte[]{ 0x11 }, true), new byte[]{ 0x11, 0x00 } },
            { new KBAction(new byte[]{ 0x10 }, true), new byte[]{ 0x10, 0x00 } },
            { new KBAction(new byte[]{ 0x36 }, true), new byte[]{ 0x36, 0x00 } },
            { new KBAction(new byte[]{ 0x37 }, true), new byte[]{ 0x37, 0x00 } },
            { new KBAction(new byte[]{ 0x38 }, true), new byte[]{ 0x38, 0x00 } },
            { new KBAction(new byte[]{ 0xE5 }, true), new byte[]{ 0xE5, 0x08 } },
            { new KBAction(new byte[]{ 0xE0 }, true), new byte[]{ 0xE0, 0x08 } },
            { new KBAction(new byte[]{ 0xE3 }, true), new byte[]{ 0xE3, 0x08 } },
            { new KBAction(new byte[]{ 0xE2 }, true), new byte[]{ 0xE2, 0x08 } },
            { new KBAction(new byte[]{ 0x2C }, true), new byte[]{ 0x2C, 0x00 } },
            { new KBAction(new byte[]{ 0xE6 }, true), new byte[]{ 0xE6, 0x08 } },
            { new KBAction(new byte[]{ 0x65 }, true), new byte[]{ 0x65, 0x00 } },
            { new KBAction(new byte[]{ 0xE4 }, true), new byte[]{ 0xE4, 0x08 } },
            { new KBAction(new byte[]{ 0x52 }, true), new byte[]{ 0x52, 0x00 } },
            { new KBAction(new byte[]{ 0x50 }, true), new byte[]{ 0x50, 0x00 } },
            { new KBAction(new byte[]{ 0x51 }, true), new byte[]{ 0x51, 0x00 } },
            { new KBAction(new byte[]{ 0x4F }, true), new byte[]{ 0x4F, 0x00 } },
            { new KBAction(new byte[]{ 0x64 }, true), new byte[]{ 0x64, 0x00 } },
            { new KBAction(new byte[]{ 0x85 }, true), new byte[]{ 0x85, 0x00 } },
            { new KBAction(new byte[]{ 0x87 }, true), new byte[]{ 0x87, 0x00 } },
            { new KBAction(new byte[]{ 0x88 }, true), new byte[]{ 0x88, 0x00 } },
            { new KBAction(new byte[]{ 0x89 }, true), new byte[]{ 0x89, 0x00 } },
            { new KBAction(new byte[]{ 0x8A }, true), new byte[]{ 0x8A, 0x00 } },
            { new KBAction(new byte[]{ 0x8B }, true), new byte[]{ 0x8B, 0x00 } },
            { new KBAction(new byte[]{ 0x32 }, true), new byte[]{ 0x32, 0x00 } },
            { new KBAction(new byte[]{ 0x53 }, true), new byte[]{ 0x53, 0x00 } },
            { new KBAction(new byte[]{ 0x54 }, true), new byte[]{ 0x54, 0x00 } },
            { new KBAction(new byte[]{ 0x55 }, true), new byte[]{ 0x55, 0x00 } },
            { new KBAction(new byte[]{ 0x56 }, true), new byte[]{ 0x56, 0x00 } },
            { new KBAction(new byte[]{ 0x5F }, true), new byte[]{ 0x5F, 0x00 } },
            { new KBAction(new byte[]{ 0x60 }, true), new byte[]{ 0x60, 0x00 } },
            { new KBAction(new byte[]{ 0x61 }, true), new byte[]{ 0x61, 0x00 } },
            { new KBAction(new byte[]{ 0x57 }, true), new byte[]{ 0x57, 0x00 } },
            { new KBAction(new byte[]{ 0x5C }, true), new byte[]{ 0x5C, 0x00 } },
            { new KBAction(new byte[]{ 0x5D }, true), new byte[]{ 0x5D, 0x00 } },
            { new KBAction(new byte[]{ 0x5E }, true), new byte[]{ 0x5E, 0x00 } },
            { new KBAction(new byte[]{ 0x59 }, true), new byte[]{ 0x59, 0x00 } },
            { new KBAction(new byte[]{ 0x5A }, true), new byte[]{ 0x5A, 0x00 } },
            { new KBAction(new byte[]{ 0x5B }, true), new byte[]{ 0x5B, 0x00 } },
            { new KBAction(new byte[]{ 0x58 }, true), new byte[]{ 0x58, 0x00 } },
            { new KBAction(new byte[]{ 0x62 }, true), new byte[]{ 0x62, 0x00 } },
            { new KBAction(new byte[]{ 0x63 }, true), new byte[]{ 0x63, 0x00 } },

            { PlayPause, new byte[]{ 0x02, 0x06 } },
            { Backlight, new byte[]{ 0x03, 0x0C } },
            { PrevTrack, new byte[]{ 0x04, 0x06 } },
            { NextTrack, new byte[]{ 0x03, 0x06 } },
            { VolUp, new byte[]{ 0x07, 0x06 } },
            { VolDown, new byte[]{ 0x08, 0x06 } },
            { VolMute, new byte[]{ 0x06, 0x06 } },
            { Disable, new byte[]{ 0x00, 0xFF } },
            { LightingSwitch, new byte[]{ 0x02, 0x0C } },
            { LightingNoOff, new byte[]{ 0x05, 0x0C } },
            { GameModeNoOff, new byte[]{ 0x01, 0x0C } },
            { Fn, new byte[]{ 0xFC, 0x0C } },
            { MouseLeft, new byte[]{ 0x00, 0x07 } },
            { MouseRight, new byte[]{ 0x01, 0x07 } },
            { MouseMiddle, new byte[]{ 0x02, 0x07 } },
            { Mouse4, new byte[]{ 0x04, 0x07 } },
            { Mouse5, new byte[]{ 0x03, 0x07 } },
            { MouseUp, new byte[]{ 0x05, 0x07 } },
            { MouseDown, new byte[]{ 0x06, 0x07 } },
            { MouseDouble, new byte[]{ 0x07, 0x07 } },
            { Profile1, new byte[]{ 0x3A, 0x02 } },
            { Profile2, new byte[]{ 0x3B, 0x02 } },
            { Profile3, new byte[]{ 0x3C, 0x02 } },
            { ProfileCycle, new byte[]{ 0x3D, 0x02 } },
            { ImeOn, new byte[]{ 0x90, 0x00 } },
            { ImeOff, new byte[]{ 0x91, 0x00 } },
            { DisableFn, new byte[]{ 0xFF, 0xFF } },
            { RT1, new byte[]{ 0x00, 0x0E } },
            { RT2, new byte[]{ 0x01, 0x0E } },
            { RT3, new byte[]{ 0x02, 0x0E } },
            { RT4, new byte[]{ 0x03, 0x0E } },
            { RT5, new byte[]{ 0x04, 0x0E } },
            { RT6, new byte[]{ 0x05, 0x0E } },
            { RT7, new byte[]{ 0x06, 0x0E } },
            { RT8, new byte[]{ 0x07, 0x0E } },
            { RT9, new byte[]{ 0x08, 0x0E } },
            { RT10, new byte[]{ 0x09, 0x0E } },
            { RT11, new byte[]{ 0x0A, 0x0E } },
            { RT12, new byte[]{ 0x0B, 0x0E } },
            { RT13, new byte[]{ 0x0C, 0x0E } },
            { RT14, new byte[]{ 0x0D, 0x0E } },
            { RT15, new byte[]{ 0x0E, 0x0E } },
            { RT16, new byte[]{ 0x0F, 0x0E } },
            { RT17, new byte[]{ 0x10, 0x0E } },
            { RT18, new byte[]{ 0x11, 0x0E } },
            { RT19, new byte[]{ 0x12, 0x0E } },
            { RT20, new byte[]{ 0x13, 0x0E } },
            { RA1, new byte[]{ 0x00, 0x0F } },
            { RA2, new byte[]{ 0x01, 0x0F } },
            { RA3, new byte[]{ 0x02, 0x0F } },
            { RA4, new byte[]{ 0x03, 0x0F } },
            { RA5, new byte[]{ 0x04, 0x0F } },
            { RA6, new byte[]{ 0x05, 0x0F } },
            { RA7, new byte[]{ 0x06, 0x0F } },
            { RA8, new byte[]{ 0x07, 0x0F } },
            { RA9, new byte[]{ 0x08, 0x0F } },
            { RA10, new byte[]{ 0x09, 0x0F } },
            { RA11, new byte[]{ 0x0A, 0x0F } },
            { RA12, new byte[]{ 0x0B, 0x0F } },
            { RA13, new byte[]{ 0x0C, 0x0F } },
            { RA14, new byte[]{ 0x0D, 0x0F } },
            { RA15, new byte[]{ 0x0E, 0x0F } },
            { RA16, new byte[]{ 0x0F, 0x0F } },
            { RA17, new byte[]{ 0x10, 0x0F } },
            { RA18, new byte[]{ 0x11, 0x0F } },
            { RA19, new byte[]{ 0x12, 0x0F } },
            { RA20, new byte[]{ 0x13, 0x0F } },
            { BB, new byte[]{ 0xBB, 0xBB } }
        };

        /// <summary>
        /// Gives one-byte codes to mouse buttons, keyed by the WPF MouseButton enum. The standard
        /// buttons take 0xF0, 0xF1, 0xF2, 0xF5 and 0xF4, so XButton1 has a higher code than
        /// XButton2. The two scroll keys come from MouseButtonAction and must be MouseButton values
        /// for this initializer to compile. Indexing this dictionary with a button it does not list
        /// throws KeyNotFoundException, whereas the lookup methods below return null on a miss.
        /// </summary>
        public static IDictionary<MouseButton, byte> MacroMouseButtonMap = new Dictionary<MouseButton, byte>
        {
            { MouseButton.Left, 0xF0 },
            { MouseButton.Right, 0xF1 },
            { MouseButton.Middle, 0xF2 },
            { MouseButton.XButton1, 0xF5 },
            { MouseButton.XButton2, 0xF4 },
            { MouseButtonAction.ScrollUp, 0xF6 },
            { MouseButtonAction.ScrollDown, 0xF7 }
        };

        /// <summary>
        /// Finds an action's two-byte code by scanning every KeyMatrixMap entry instead of using
        /// the dictionary's own key lookup. A match therefore depends only on KBBaseAction.Equals,
        /// not on hash codes. The method returns the array stored in the map, so a caller that
        /// writes into it changes the table for all later lookups.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // This is a linear pass over the whole map on each call, and the first matching entry
            // in enumeration order wins.
            foreach (KeyValuePair<IBareButtonAction, byte[]> item in KeyMatrixMap)
            {
                // Both the argument and the entry key must be KBBaseAction. A null argument, or
                // one that is not a KBBaseAction, fails the first test on every pass, and entries
                // whose key is not a KBBaseAction are skipped; either way the result can only be
                // null.
                if (bk is KBBaseAction && (item.Key is KBBaseAction thisItem) && ((KBBaseAction)bk).Equals(thisItem))
                {
                    return item.Value;
                }
            }
            // Null means no entry matched, so callers must check for it before sending or indexing
            // the result.
            return null;
        }

        /// <summary>
        /// Returns the first key whose stored array has the same length and bytes as raw, so a
        /// one-byte or three-byte array never matches. For example, {0x3A, 0x00} yields the
        /// KBAction key built from 0x3A, while {0x3A, 0x02} yields Profile1.
        /// </summary>
        public static IBareButtonAction GetKeyMatrixAction(byte[] raw)
        {
            foreach (KeyValuePair<IBareButtonAction, byte[]> item in KeyMatrixMap)
            {
                // SequenceEqual compares the arrays element by element and also compares their
                // lengths. A null raw makes it throw ArgumentNullException instead of reaching the
                // null return.
                if (item.Value.SequenceEqual(raw))
                {
                    // When several keys hold the same pair, only the one reached first is ever
                    // returned, and the others cannot be found from their bytes.
                    return item.Key;
                }
            }
            // Returns null for pairs no entry holds, such as {0x14, 0x0E}, one step past RT20.
            return null;
        }
    }
}

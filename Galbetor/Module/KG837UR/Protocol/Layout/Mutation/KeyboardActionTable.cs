/*
 * Defines the two-byte codes that describe what each key of this keyboard does, and converts
 * between action objects and those codes. Named actions are static fields, each built from a
 * two-byte array and a label, and most labels come from Internationalization.FindString.
 * KeyMatrixMap pairs every assignable action with its code; it holds both plain single-code key
 * actions and most named fields. GetKeyMatrixRaw turns an action into its code, and
 * GetKeyMatrixAction turns a code back into an action, so the one map serves both directions.
 * MacroMouseButtonMap separately gives a one-byte code to each mouse button, and neither lookup
 * method reads it.
 */
using Legion.Haller;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.Module.KG837UR.Protocol.Layout.Mutation;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Galbetor.Module.KG837UR.Protocol.Layout.Mutation
{
    /// <summary>
    /// Every member is static, so an instance of the class carries no state. The public static maps
    /// are shared by every caller in the process.
    /// </summary>
    public class KeyboardActionTable
    {
        //基本媒体键，对应ua的  KeyType.MediaKey = 6
        public static readonly IBareButtonAction GameMode = new KBBaseAction(new byte[2] { 0x01, 0x0C }, "Game Mode");
        /// <summary>
        /// FindString runs once, when the type is first initialized, and the label it returns is
        /// stored in the action. The array {0x02, 0x06} is repeated as this action's value in
        /// KeyMatrixMap, and GetKeyMatrixRaw returns that map value, not this array.
        /// </summary>
        public static readonly IBareButtonAction PlayPause = new KBBaseAction(new byte[2] { 0x02, 0x06 }, Internationalization.FindString("Legion.Keyboard.PlayPause"));
        /// <summary>
        /// Backlight and NextTrack share the first byte 0x03 but differ in the second byte (0x0C
        /// against 0x06). Both lookups compare both bytes, so the two codes never collide.
        /// </summary>
        public static readonly IBareButtonAction Backlight = new KBBaseAction(new byte[2] { 0x03, 0x0C }, "Backlight");
        public static readonly IBareButtonAction PrevTrack = new KBBaseAction(new byte[2] { 0x04, 0x06 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"));
        /// <summary>
        /// NextTrack takes first byte 0x03 and PrevTrack takes 0x04, so the first byte is not in
        /// track order.
        /// </summary>
        public static readonly IBareButtonAction NextTrack = new KBBaseAction(new byte[2] { 0x03, 0x06 }, Internationalization.FindString("Legion.Keyboard.NextTrack"));
        public static readonly IBareButtonAction VolUp = new KBBaseAction(new byte[2] { 0x07, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeUp"));
        public static readonly IBareButtonAction VolDown = new KBBaseAction(new byte[2] { 0x08, 0x06 }, Internationalization.FindString("Legion.Keyboard.VolumeDown"));
        public static readonly IBareButtonAction VolMute = new KBBaseAction(new byte[2] { 0x06, 0x06 }, Internationalization.FindString("Legion.Keyboard.Mute"));
        /// <summary>
        /// Disable pairs first byte 0x00 with second byte 0xFF. DisableFn uses 0xFF in both bytes,
        /// so the two differ only in their first byte.
        /// </summary>
        public static readonly IBareButtonAction Disable = new KBBaseAction(new byte[2] { 0x00, 0xFF }, Internationalization.FindString("Legion.Action.Disable"));
        /// <summary>
        /// LightingSwitch, LightingNoOff, Backlight, GameModeNoOff and Fn all share the second byte
        /// 0x0C and are told apart by the first byte alone.
        /// </summary>
        public static readonly IBareButtonAction LightingSwitch = new KBBaseAction(new byte[2] { 0x02, 0x0C }, Internationalization.FindString("Legion.Mouse.LightingSwitch"));
        public static readonly IBareButtonAction LightingNoOff = new KBBaseAction(new byte[2] { 0x05, 0x0C }, Internationalization.FindString("Legion.Mouse.LightingNoOff"));
        /// <summary>
        /// Fn is {0xFC, 0x0C} and has a literal label rather than a looked-up one.
        /// </summary>
        public static readonly IBareButtonAction Fn = new KBBaseAction(new byte[2] { 0xFC, 0x0C }, "Fn");
        /// <summary>
        /// GameModeNoOff has the same bytes {0x01, 0x0C} as GameMode, and only GameModeNoOff is a
        /// key in KeyMatrixMap. So GetKeyMatrixAction for {0x01, 0x0C} yields GameModeNoOff, never
        /// the GameMode field.
        /// </summary>
        public static readonly IBareButtonAction GameModeNoOff = new KBBaseAction(new byte[2] { 0x01, 0x0C }, "Gaming mode");

        /// <summary>
        /// Change and NoChange are not keys in KeyMatrixMap. Their bytes {0x8A, 0x00} and {0x8B,
        /// 0x00} equal the values of the plain KBAction entries for 0x8A and 0x8B. So reading those
        /// codes back through GetKeyMatrixAction returns a plain key action, not these fields.
        /// </summary>
        public static readonly IBareButtonAction Change = new KBBaseAction(new byte[2] { 0x8A, 0x00 }, Internationalization.FindString("Legion.Keyboard.ChangeKey"));
        /// <summary>
        /// NoChange follows Change at 0x8B with second byte 0x00, so it shares the same
        /// reverse-lookup behaviour.
        /// </summary>
        public static readonly IBareButtonAction NoChange = new KBBaseAction(new byte[2] { 0x8B, 0x00 }, Internationalization.FindString("Legion.Keyboard.NotChangeKey"));
        //扩展鼠标按键
        public static readonly IBareButtonAction MouseLeft = new KBBaseAction(new byte[2] { 0x00, 0x07 }, Internationalization.FindString("sytemex.Keyboard.MouseLeft"));
        /// <summary>
        /// The mouse-button group uses second byte 0x07, and its first byte counts up from 0x00 for
        /// MouseLeft to 0x07 for MouseDouble.
        /// </summary>
        public static readonly IBareButtonAction MouseRight = new KBBaseAction(new byte[2] { 0x01, 0x07 }, Internationalization.FindString("sytemex.Keyboard.MouseRight"));
        public static readonly IBareButtonAction MouseMiddle = new KBBaseAction(new byte[2] { 0x02, 0x07 }, Internationalization.FindString("sytemex.Keyboard.MouseMiddle"));
        public static readonly IBareButtonAction Mouse4 = new KBBaseAction(new byte[2] { 0x03, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mouse4"));
        public static readonly IBareButtonAction Mouse5 = new KBBaseAction(new byte[2] { 0x04, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mouse5"));
        public static readonly IBareButtonAction MouseUp = new KBBaseAction(new byte[2] { 0x05, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mouseup"));
        public static readonly IBareButtonAction MouseDown = new KBBaseAction(new byte[2] { 0x06, 0x07 }, Internationalization.FindString("sytemex.Keyboard.Mousedown"));
        /// <summary>
        /// MouseDouble closes the 0x07 group with first byte 0x07, and its label is a literal
        /// rather than a looked-up string.
        /// </summary>
        public static readonly IBareButtonAction MouseDouble = new KBBaseAction(new byte[2] { 0x07, 0x07 }, "Double");
        //fn+f下的profile 设置
        public static readonly IBareButtonAction Profile1 = new KBBaseAction(new byte[2] { 0x3a, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile1"));
        /// <summary>
        /// The profile actions use second byte 0x02, with first bytes 0x3A to 0x3C and 0x3D for
        /// ProfileCycle. The plain key entry {0x3A, 0x00} has the same first byte as Profile1
        /// {0x3A, 0x02}, so only the second byte separates them.
        /// </summary>
        public static readonly IBareButtonAction Profile2 = new KBBaseAction(new byte[2] { 0x3b, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile2"));
        public static readonly IBareButtonAction Profile3 = new KBBaseAction(new byte[2] { 0x3c, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Profile3"));
        //profile轮替
        public static readonly IBareButtonAction ProfileCycle = new KBBaseAction(new byte[2] { 0x3d, 0x02 }, Internationalization.FindString("sytemex.Keyboard.Cycle"));

        /// <summary>
        /// ImeOn and ImeOff use second byte 0x00 like plain keys. No plain key entry has first byte
        /// 0x90 or 0x91, so their codes map back to these fields uniquely.
        /// </summary>
        public static readonly IBareButtonAction ImeOn = new KBBaseAction(new byte[2] { 0x90, 0x00 }, "IME ON");
        public static readonly IBareButtonAction ImeOff = new KBBaseAction(new byte[2] { 0x91, 0x00 }, "IME OFF");

        /// <summary>
        /// DisableFn is {0xFF, 0xFF} and is listed in KeyMatrixMap under that code.
        /// </summary>
        public static readonly IBareButtonAction DisableFn = new KBBaseAction(new byte[2] { 0xFF, 0xFF }, Internationalization.FindString("sytemex.Keyboard.DisableFn"));

        /// <summary>
        /// In the RT group the first byte is the number minus one and the second byte is always
        /// 0x0E. RT1 is {0x00, 0x0E} and RT20 is {0x13, 0x0E}.
        /// </summary>
        public static readonly IBareButtonAction RT1 = new KBBaseAction(new byte[2] { 0x00, 0x0E }, "RT1");
        public static readonly IBareButtonAction RT2 = new KBBaseAction(new byte[2] { 0x01, 0x0E }, "RT2");
        public static readonly IBareButtonAction RT3 = new KBBaseAction(new byte[2] { 0x02, 0x0E }, "RT3");
        public static readonly IBareButtonAction RT4 = new KBBaseAction(new byte[2] { 0x03, 0x0E }, "RT4");
        public static readonly IBareButtonAction RT5 = new KBBaseAction(new byte[2] { 0x04, 0x0E }, "RT5");
        public static readonly IBareButtonAction RT6 = new KBBaseAction(new byte[2] { 0x05, 0x0E }, "RT6");
        public static readonly IBareButtonAction RT7 = new KBBaseAction(new byte[2] { 0x06, 0x0E }, "RT7");
        public static readonly IBareButtonAction RT8 = new KBBaseAction(new byte[2] { 0x07, 0x0E }, "RT8");
        public static readonly IBareButtonAction RT9 = new KBBaseAction(new byte[2] { 0x08, 0x0E }, "RT9");
        public static readonly IBareButtonAction RT10 = new KBBaseAction(new byte[2] { 0x09, 0x0E }, "RT10");
        public static readonly IBareButtonAction RT11 = new KBBaseAction(new byte[2] { 0x0A, 0x0E }, "RT11");
        public static readonly IBareButtonAction RT12 = new KBBaseAction(new byte[2] { 0x0B, 0x0E }, "RT12");
        public static readonly IBareButtonAction RT13 = new KBBaseAction(new byte[2] { 0x0C, 0x0E }, "RT13");
        public static readonly IBareButtonAction RT14 = new KBBaseAction(new byte[2] { 0x0D, 0x0E }, "RT14");
        public static readonly IBareButtonAction RT15 = new KBBaseAction(new byte[2] { 0x0E, 0x0E }, "RT15");
        public static readonly IBareButtonAction RT16 = new KBBaseAction(new byte[2] { 0x0F, 0x0E }, "RT16");
        public static readonly IBareButtonAction RT17 = new KBBaseAction(new byte[2] { 0x10, 0x0E }, "RT17");
        public static readonly IBareButtonAction RT18 = new KBBaseAction(new byte[2] { 0x11, 0x0E }, "RT18");
        public static readonly IBareButtonAction RT19 = new KBBaseAction(new byte[2] { 0x12, 0x0E }, "RT19");
        public static readonly IBareButtonAction RT20 = new KBBaseAction(new byte[2] { 0x13, 0x0E }, "RT20");

        /// <summary>
        /// The RA fields repeat the RT first bytes 0x00 to 0x13 with second byte 0x0F. They reuse
        /// the labels "RT1" to "RT20", so only the code or the field tells an RA action from the
        /// matching RT one. For example, RA5 is {0x04, 0x0F} while RT5 is {0x04, 0x0E}.
        /// </summary>
        public static readonly IBareButtonAction RA1 = new KBBaseAction(new byte[2] { 0x00, 0x0F }, "RT1");
        public static readonly IBareButtonAction RA2 = new KBBaseAction(new byte[2] { 0x01, 0x0F }, "RT2");
        public static readonly IBareButtonAction RA3 = new KBBaseAction(new byte[2] { 0x02, 0x0F }, "RT3");
        public static readonly IBareButtonAction RA4 = new KBBaseAction(new byte[2] { 0x03, 0x0F }, "RT4");
        public static readonly IBareButtonAction RA5 = new KBBaseAction(new byte[2] { 0x04, 0x0F }, "RT5");
        public static readonly IBareButtonAction RA6 = new KBBaseAction(new byte[2] { 0x05, 0x0F }, "RT6");
        public static readonly IBareButtonAction RA7 = new KBBaseAction(new byte[2] { 0x06, 0x0F }, "RT7");
        public static readonly IBareButtonAction RA8 = new KBBaseAction(new byte[2] { 0x07, 0x0F }, "RT8");
        public static readonly IBareButtonAction RA9 = new KBBaseAction(new byte[2] { 0x08, 0x0F }, "RT9");
        public static readonly IBareButtonAction RA10 = new KBBaseAction(new byte[2] { 0x09, 0x0F }, "RT10");
        public static readonly IBareButtonAction RA11 = new KBBaseAction(new byte[2] { 0x0A, 0x0F }, "RT11");
        public static readonly IBareButtonAction RA12 = new KBBaseAction(new byte[2] { 0x0B, 0x0F }, "RT12");
        public static readonly IBareButtonAction RA13 = new KBBaseAction(new byte[2] { 0x0C, 0x0F }, "RT13");
        public static readonly IBareButtonAction RA14 = new KBBaseAction(new byte[2] { 0x0D, 0x0F }, "RT14");
        public static readonly IBareButtonAction RA15 = new KBBaseAction(new byte[2] { 0x0E, 0x0F }, "RT15");
        public static readonly IBareButtonAction RA16 = new KBBaseAction(new byte[2] { 0x0F, 0x0F }, "RT16");
        public static readonly IBareButtonAction RA17 = new KBBaseAction(new byte[2] { 0x10, 0x0F }, "RT17");
        public static readonly IBareButtonAction RA18 = new KBBaseAction(new byte[2] { 0x11, 0x0F }, "RT18");
        public static readonly IBareButtonAction RA19 = new KBBaseAction(new byte[2] { 0x12, 0x0F }, "RT19");
        public static readonly IBareButtonAction RA20 = new KBBaseAction(new byte[2] { 0x13, 0x0F }, "RT20");

        /// <summary>
        /// BB is {0xBB, 0xBB} and is the last entry added to KeyMatrixMap.
        /// </summary>
        public static readonly IBareButtonAction BB = new KBBaseAction(new byte[2] { 0xBB, 0xBB }, "");


        /// <summary>
        /// Static field initializers run in textual order, so this map must stay below the action
        /// fields it uses. If it were moved above them, those fields would still be null, and
        /// Dictionary rejects null keys with ArgumentNullException during type initialization. The
        /// collection initializer calls Add for each entry, so keys must be distinct under their
        /// own Equals and GetHashCode. Plain entries map one code byte c to {c, 0x00}, except codes
        /// 0xE0 to 0xE6, which map to {c, 0x08}. Named entries repeat their constructor bytes, so a
        /// change to one must be made to both. The field is public and writable, so changes made by
        /// any caller affect both lookups.
        /// </summary>
        public static IDictionary<IBareButtonAction, byte[]> KeyMatrixMap
        =
        new Dictionary<IBareButtonAction, byte[]>
        {
                { new KBAction(new byte[] { 0x29}, true), new byte[2] { 0x29, 0x00} },
                { new KBAction(new byte[] { 0x3A}, true), new byte[2] { 0x3A, 0x00} },
                { new KBAction(new byte[] { 0x3B}, true), new byte[2] { 0x3B, 0x00} },
                { new KBAction(new byte[] { 0x3C}, true), new byte[2] { 0x3C, 0x00} },
                { new KBAction(new byte[] { 0x3D}, true), new byte[2] { 0x3D, 0x00} },
                { new KBAction(new byte[] { 0x3E}, true), new byte[2] { 0x3E, 0x00} },
                { new KBAction(new byte[] { 0x3F}, true), new byte[2] { 0x3F, 0x00} },
                { new KBAction(new byte[] { 0x40}, true), new byte[2] { 0x40, 0x00} },
                { new KBAction(new byte[] { 0x41}, true), new byte[2] { 0x41, 0x00} },
                { new KBAction(new byte[] { 0x42}, true), new byte[2] { 0x42, 0x00} },
                { new KBAction(new byte[] { 0x43}, true), new byte[2] { 0x43, 0x00} },
                { new KBAction(new byte[] { 0x44}, true), new byte[2] { 0x44, 0x00} },
                { new KBAction(new byte[] { 0x45}, true), new byte[2] { 0x45, 0x00} },
                { new KBAction(new byte[] { 0x46}, true), new byte[2] { 0x46, 0x00} },
                { new KBAction(new byte[] { 0x47}, true), new byte[2] { 0x47, 0x00} },
                { new KBAction(new byte[] { 0x48}, true), new byte[2] { 0x48, 0x00} },

                { new KBAction(new byte[] { 0x35}, true), new byte[2] { 0x35, 0x00} },
                { new KBAction(new byte[] { 0x1E}, true), new byte[2] { 0x1E, 0x00} },
                { new KBAction(new byte[] { 0x1F}, true), new byte[2] { 0x1F, 0x00} },
                { new KBAction(new byte[] { 0x20}, true), new byte[2] { 0x20, 0x00} },
                { new KBAction(new byte[] { 0x21}, true), new byte[2] { 0x21, 0x00} },
                { new KBAction(new byte[] { 0x22}, true), new byte[2] { 0x22, 0x00} },
                { new KBAction(new byte[] { 0x23}, true), new byte[2] { 0x23, 0x00} },
                { new KBAction(new byte[] { 0x24}, true), new byte[2] { 0x24, 0x00} },
                { new KBAction(new byte[] { 0x25}, true), new byte[2] { 0x25, 0x00} },
                { new KBAction(new byte[] { 0x26}, true), new byte[2] { 0x26, 0x00} },
                { new KBAction(new byte[] { 0x27}, true), new byte[2] { 0x27, 0x00} },
                { new KBAction(new byte[] { 0x2D}, true), new byte[2] { 0x2D, 0x00} },
                { new KBAction(new byte[] { 0x2E}, true), new byte[2] { 0x2E, 0x00} },

                { new KBAction(new byte[] { 0x2A}, true), new byte[2] { 0x2A, 0x00} },
                { new KBAction(new byte[] { 0x49}, true), new byte[2] { 0x49, 0x00} },
                { new KBAction(new byte[] { 0x4A}, true), new byte[2] { 0x4A, 0x00} },
                { new KBAction(new byte[] { 0x4B}, true), new byte[2] { 0x4B, 0x00} },

                { new KBAction(new byte[] { 0x2B}, true), new byte[2] { 0x2B, 0x00} },
                { new KBAction(new byte[] { 0x14}, true), new byte[2] { 0x14, 0x00} },
                { new KBAction(new byte[] { 0x1A}, true), new byte[2] { 0x1A, 0x00} },
                { new KBAction(new byte[] { 0x08}, true), new byte[2] { 0x08, 0x00} },
                { new KBAction(new byte[] { 0x15}, true), new byte[2] { 0x15, 0x00} },
                { new KBAction(new byte[] { 0x17}, true), new byte[2] { 0x17, 0x00} },
                { new KBAction(new byte[] { 0x1C}, true), new byte[2] { 0x1C, 0x00} },
                { new KBAction(new byte[] { 0x18}, true), new byte[2] { 0x18, 0x00} },
                { new KBAction(new byte[] { 0x0C}, true), new byte[2] { 0x0C, 0x00} },
                { new KBAction(new byte[] { 0x12}, true), new byte[2] { 0x12, 0x00} },
                { new KBAction(new byte[] { 0x13}, true), new byte[2] { 0x13, 0x00} },

                { new KBAction(new byte[] { 0x2F}, true), new byte[2] { 0x2F, 0x00} },
                { new KBAction(new byte[] { 0x30}, true), new byte[2] { 0x30, 0x00} },
                { new KBAction(new byte[] { 0x31}, true), new byte[2] { 0x31, 0x00} },

                { new KBAction(new byte[] { 0x4C}, true), new byte[2] { 0x4C, 0x00} },
                { new KBAction(new byte[] { 0x4D}, true), new byte[2] { 0x4D, 0x00} },
                { new KBAction(new byte[] { 0x4E}, true), new byte[2] { 0x4E, 0x00} },
                { new KBAction(new byte[] { 0x39}, true), new byte[2] { 0x39, 0x00} },

                { new KBAction(new byte[] { 0x04}, true), new byte[2] { 0x04, 0x00} },
                { new KBAction(new byte[] { 0x16}, true), new byte[2] { 0x16, 0x00} },
                { new KBAction(new byte[] { 0x07}, true), new byte[2] { 0x07, 0x00} },
                { new KBAction(new byte[] { 0x09}, true), new byte[2] { 0x09, 0x00} },
                { new KBAction(new byte[] { 0x0A}, true), new byte[2] { 0x0A, 0x00} },
                { new KBAction(new byte[] { 0x0B}, true), new byte[2] { 0x0B, 0x00} },
                { new KBAction(new byte[] { 0x0D}, true), new byte[2] { 0x0D, 0x00} },
                { new KBAction(new byte[] { 0x0E}, true), new byte[2] { 0x0E, 0x00} },
                { new KBAction(new byte[] { 0x0F}, true), new byte[2] { 0x0F, 0x00} },

                { new KBAction(new byte[] { 0x33}, true), new byte[2] { 0x33, 0x00} },
                { new KBAction(new byte[] { 0x34}, true), new byte[2] { 0x34, 0x00} },
                { new KBAction(new byte[] { 0x32}, true), new byte[2] { 0x32, 0x00} },
                { new KBAction(new byte[] { 0x28}, true), new byte[2] { 0x28, 0x00} },

                { new KBAction(new byte[] { 0xe1}, true), new byte[2] { 0xE1, 0x08} },

                { new KBAction(new byte[] { 0x1D}, true), new byte[2] { 0x1D, 0x00} },
                { new KBAction(new byte[] { 0x1B}, true), new byte[2] { 0x1B, 0x00} },
                { new KBAction(new byte[] { 0x06}, true), new byte[2] { 0x06, 0x00} },
                { new KBAction(new byte[] { 0x19}, true), new byte[2] { 0x19, 0x00} },
                { new KBAction(new byte[] { 0x05}, true), new byte[2] { 0x05, 0x00} },
                { new KBAction(new byte[] { 0x11}, true), new byte[2] { 0x11, 0x00} },
                { new KBAction(new byte[] { 0x10}, true), new byte[2] { 0x10, 0x00} },

                { new KBAction(new byte[] { 0x36}, true), new byte[2] { 0x36, 0x00} },
                { new KBAction(new byte[] { 0x37}, true), new byte[2] { 0x37, 0x00} },
                { new KBAction(new byte[] { 0x38}, true), new byte[2] { 0x38, 0x00} },
                { new KBAction(new byte[] { 0xE5}, true), new byte[2] { 0xE5, 0x08} },

                { new KBAction(new byte[] { 0xE0}, true), new byte[2] { 0xE0, 0x08} },
                { new KBAction(new byte[] { 0xe3}, true), new byte[2] { 0xE3, 0x08} },
                { new KBAction(new byte[] { 0xE2}, true), new byte[2] { 0xE2, 0x08} },

                { new KBAction(new byte[] { 0x2C}, true), new byte[2] { 0x2C, 0x00} },
                { new KBAction(new byte[] { 0xe6}, true), new byte[2] { 0xE6, 0x08} },
                { new KBAction(new byte[] { 0x65}, true), new byte[2] { 0x65, 0x00} },
                { new KBAction(new byte[] { 0xE4}, true), new byte[2] { 0xE4, 0x08} },

                { new KBAction(new byte[] { 0x52}, true), new byte[2] { 0x52, 0x00} },
                { new KBAction(new byte[] { 0x50}, true), new byte[2] { 0x50, 0x00} },
                { new KBAction(new byte[] { 0x51}, true), new byte[2] { 0x51, 0x00} },
                { new KBAction(new byte[] { 0x4F}, true), new byte[2] { 0x4F, 0x00} },

                { new KBAction(new byte[] { 0x64}, true), new byte[2] { 0x64, 0x00} },

                { new KBAction(new byte[] { 0x85}, true), new byte[2] { 0x85, 0x00} },
                { new KBAction(new byte[] { 0x87}, true), new byte[2] { 0x87, 0x00} },
                { new KBAction(new byte[] { 0x88}, true), new byte[2] { 0x88, 0x00} },
                { new KBAction(new byte[] { 0x89}, true), new byte[2] { 0x89, 0x00} },
                { new KBAction(new byte[] { 0x8A}, true), new byte[2] { 0x8A, 0x00} },
                { new KBAction(new byte[] { 0x8B}, true), new byte[2] { 0x8B, 0x00} },
                { new KBAction(new byte[] { 0x32}, true), new byte[2] { 0x32, 0x00} },
                { new KBAction(new byte[] { 0x53}, true), new byte[2] { 0x53, 0x00} },
                { new KBAction(new byte[] { 0x54}, true), new byte[2] { 0x54, 0x00} },
                { new KBAction(new byte[] { 0x55}, true), new byte[2] { 0x55, 0x00} },
                { new KBAction(new byte[] { 0x56}, true), new byte[2] { 0x56, 0x00} },
                { new KBAction(new byte[] { 0x5F}, true), new byte[2] { 0x5F, 0x00} },
                { new KBAction(new byte[] { 0x60}, true), new byte[2] { 0x60, 0x00} },
                { new KBAction(new byte[] { 0x61}, true), new byte[2] { 0x61, 0x00} },
                { new KBAction(new byte[] { 0x57}, true), new byte[2] { 0x57, 0x00} },
                { new KBAction(new byte[] { 0x5C}, true), new byte[2] { 0x5C, 0x00} },
                { new KBAction(new byte[] { 0x5D}, true), new byte[2] { 0x5D, 0x00} },
                { new KBAction(new byte[] { 0x5E}, true), new byte[2] { 0x5E, 0x00} },
                { new KBAction(new byte[] { 0x59}, true), new byte[2] { 0x59, 0x00} },
                { new KBAction(new byte[] { 0x5A}, true), new byte[2] { 0x5A, 0x00} },
                { new KBAction(new byte[] { 0x5B}, true), new byte[2] { 0x5B, 0x00} },
                { new KBAction(new byte[] { 0x58}, true), new byte[2] { 0x58, 0x00} },
                { new KBAction(new byte[] { 0x62}, true), new byte[2] { 0x62, 0x00} },
                { new KBAction(new byte[] { 0x63}, true), new byte[2] { 0x63, 0x00} },

                { PlayPause, new byte[2] { 0x02, 0x06} },
                { Backlight, new byte[2] { 0x03, 0x0C} },
                { PrevTrack, new byte[2] { 0x04, 0x06} },
                { NextTrack, new byte[2] { 0x03, 0x06} },
                { VolUp, new byte[2] { 0x07, 0x06} },
                { VolDown, new byte[2] { 0x08, 0x06} },
                { VolMute, new byte[2] { 0x06, 0x06} },

                { Disable, new byte[2] { 0x00, 0xFF} },
                { LightingSwitch, new byte[2] { 0x02, 0x0C} },
                { LightingNoOff, new byte[2] { 0x05, 0x0C} },
                { GameModeNoOff, new byte[2] { 0x01, 0x0C} },

                { Fn, new byte[2] { 0xFC, 0x0C} },

                { MouseLeft, new byte[2] { 0x00, 0x07} },
                { MouseRight, new byte[2] { 0x01, 0x07} },
                { MouseMiddle, new byte[2] { 0x02, 0x07} },
                { Mouse4, new byte[2] { 0x03, 0x07} },
                { Mouse5, new byte[2] { 0x04, 0x07} },
                { MouseUp, new byte[2] { 0x05, 0x07} },
                { MouseDown, new byte[2] { 0x06, 0x07} },
                { MouseDouble, new byte[2] { 0x07, 0x07} },

                { Profile1, new byte[2] { 0x3a, 0x02} },
                { Profile2, new byte[2] { 0x3b, 0x02} },
                { Profile3, new byte[2] { 0x3c, 0x02} },
                { ProfileCycle, new byte[2] { 0x3d, 0x02} },

                { ImeOn, new byte[2] { 0x90, 0x00} },
                { ImeOff, new byte[2] { 0x91, 0x00} },

                { DisableFn, new byte[2] { 0xFF, 0xFF} },

                { RT1, new byte[2] { 0x00, 0x0E} },
                { RT2, new byte[2] { 0x01, 0x0E} },
                { RT3, new byte[2] { 0x02, 0x0E} },
                { RT4, new byte[2] { 0x03, 0x0E} },
                { RT5, new byte[2] { 0x04, 0x0E} },
                { RT6, new byte[2] { 0x05, 0x0E} },
                { RT7, new byte[2] { 0x06, 0x0E} },
                { RT8, new byte[2] { 0x07, 0x0E} },
                { RT9, new byte[2] { 0x08, 0x0E} },
                { RT10, new byte[2] { 0x09, 0x0E} },
                { RT11, new byte[2] { 0x0A, 0x0E} },
                { RT12, new byte[2] { 0x0B, 0x0E} },
                { RT13, new byte[2] { 0x0C, 0x0E} },
                { RT14, new byte[2] { 0x0D, 0x0E} },
                { RT15, new byte[2] { 0x0E, 0x0E} },
                { RT16, new byte[2] { 0x0F, 0x0E} },
                { RT17, new byte[2] { 0x10, 0x0E} },
                { RT18, new byte[2] { 0x11, 0x0E} },
                { RT19, new byte[2] { 0x12, 0x0E} },
                { RT20, new byte[2] { 0x13, 0x0E} },

                { RA1, new byte[2] { 0x00, 0x0F} },
                { RA2, new byte[2] { 0x01, 0x0F} },
                { RA3, new byte[2] { 0x02, 0x0F} },
                { RA4, new byte[2] { 0x03, 0x0F} },
                { RA5, new byte[2] { 0x04, 0x0F} },
                { RA6, new byte[2] { 0x05, 0x0F} },
                { RA7, new byte[2] { 0x06, 0x0F} },
                { RA8, new byte[2] { 0x07, 0x0F} },
                { RA9, new byte[2] { 0x08, 0x0F} },
                { RA10, new byte[2] { 0x09, 0x0F} },
                { RA11, new byte[2] { 0x0A, 0x0F} },
                { RA12, new byte[2] { 0x0B, 0x0F} },
                { RA13, new byte[2] { 0x0C, 0x0F} },
                { RA14, new byte[2] { 0x0D, 0x0F} },
                { RA15, new byte[2] { 0x0E, 0x0F} },
                { RA16, new byte[2] { 0x0F, 0x0F} },
                { RA17, new byte[2] { 0x10, 0x0F} },
                { RA18, new byte[2] { 0x11, 0x0F} },
                { RA19, new byte[2] { 0x12, 0x0F} },
                { RA20, new byte[2] { 0x13, 0x0F} },

                { BB, new byte[2] { 0xBB, 0xBB} }
    };

        /// <summary>
        /// Each button maps to a single byte in 0xF0 to 0xF7. XButton1 maps to 0xF5 and XButton2 to
        /// 0xF4, and no entry uses 0xF3. MouseButtonAction.ScrollUp and ScrollDown are used as
        /// MouseButton keys, so they must differ from the five standard buttons or Add would throw
        /// when the type initializes. Like KeyMatrixMap, this field is public and writable.
        /// </summary>
        public static IDictionary<MouseButton, byte> MacroMouseButtonMap =
    new Dictionary<MouseButton, byte>
    {
                {System.Windows.Input.MouseButton.Left, 0xF0 },
                {System.Windows.Input.MouseButton.Right, 0xF1 },
                {System.Windows.Input.MouseButton.Middle, 0xF2 },
                {System.Windows.Input.MouseButton.XButton1, 0xF5 },
                {System.Windows.Input.MouseButton.XButton2, 0xF4 },
                {MouseButtonAction.ScrollUp, 0xF6 },
                {MouseButtonAction.ScrollDown, 0xF7 },
    };

        /// <summary>
        /// Finds an action's code by scanning KeyMatrixMap in order, not by hashing into it. An
        /// entry matches only when both bk and the entry's key are KBBaseAction and
        /// baseAction.Equals(kbAction) is true. Entries whose key is not a KBBaseAction are passed
        /// over here, although GetKeyMatrixAction can still return them. For example, passing
        /// PlayPause returns {0x02, 0x06}. A null or non-KBBaseAction bk fails the pattern test on
        /// every entry, so it returns null instead of throwing.
        /// </summary>
        public static byte[] GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // The scan walks the dictionary's enumeration order, and the first entry that matches
            // decides the result.
            foreach (var item in KeyboardActionTable.KeyMatrixMap)
            {
                //处理不了multi key
                if (bk is KBBaseAction baseAction && item.Key is KBBaseAction kbAction && baseAction.Equals(kbAction))
                {
                    // This is the array stored in the map, not a copy, because arrays are
                    // reference types. Writing into the result changes the table for every later
                    // lookup in both directions.
                    return item.Value;
                }
            }
            // Null means no entry matched; callers must check for it before sending or indexing
            // the bytes.
            return null;
        }

        /// <summary>
        /// Reverse lookup that turns a code back into an action. It compares each stored value with
        /// raw using SequenceEqual, so length counts as well as content. For example, {0x02} does
        /// not match {0x02, 0x06}. Unlike GetKeyMatrixRaw, any key type can be returned, including
        /// the plain KBAction entries. So {0xE1, 0x08} gives the KBAction built from 0xE1, while
        /// {0xE1, 0x00} gives null. If raw is null, Enumerable.SequenceEqual throws
        /// ArgumentNullException.
        /// </summary>
        public static IBareButtonAction GetKeyMatrixAction(byte[] raw)
        {
            foreach (var item in KeyboardActionTable.KeyMatrixMap)
            {
                // When several entries hold equal values, for example the two entries that both
                // map to {0x32, 0x00}, the one reached first in enumeration is returned.
                if (item.Value.SequenceEqual(raw))
                {
                    // The key object stored in the map comes back, which for named entries is the
                    // static field itself. For example, {0x13, 0x0E} returns the RT20 instance.
                    return item.Key;
                }
            }
            // Null means the code has no entry in the map, for example GameMode's twin code before
            // GameModeNoOff was listed, or any unknown pair. Callers must handle it.
            return null;
        }
    }

}

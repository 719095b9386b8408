/*
 * Holds one keyboard layout as a shared static set of key positions, each pairing two index
 * numbers with a two-byte code action and a display name, and offers lookups over that set.
 * Display names from Internationalization.FindString are read once, when the static set is first
 * initialized. Every method scans KeyMatrix from the start on each call, so any change made to the
 * public field is seen by all of them. Two reverse lookups map a byte pair or an action back to a
 * number, and two further methods list or pick entries by the order in which the set enumerates
 * them.
 */
using System;
using System.Collections.Generic;
using Galbetor.UI.KeyAction.Keyboard;
using Legion.Haller;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyAction.Interface;

namespace Galbetor.Module.KG839F.Protocol.Layout.Mutation
{
    /// <summary>
    /// 布局 按键的索引
    /// </summary>
    public class US86LayoutFunction
    {
        /// <summary>
        /// 键位数据 
        /// </summary>
        public static ISet<KeyPosition> KeyMatrix = new HashSet<KeyPosition>()
        {
            #region
                
            //0
            new KeyPosition(0, 0, new KBBaseAction(new byte[] { 0x29, 0x00 }, "")),
            //1 Profile1
             new KeyPosition(1, 1, new KBBaseAction(new byte[] { 0xFE, 0xA0 }, Internationalization.FindString("sytemex.Keyboard.Profile1"))) ,
                    //2  Profile2
             new KeyPosition(2, 2, new KBBaseAction(new byte[] { 0xFE, 0xA1 }, Internationalization.FindString("sytemex.Keyboard.Profile2"))),
                //3 profile3
             new KeyPosition(3, 3, new KBBaseAction(new byte[] { 0xFE, 0xA2 }, Internationalization.FindString("sytemex.Keyboard.Profile3"))),
                    //4  Cycle
             new KeyPosition(4, 4, new KBBaseAction(new byte[] { 0xFE, 0xA3 }, Internationalization.FindString("sytemex.Keyboard.Cycle"))),
                      //5
             new KeyPosition(5,5, new KBBaseAction(new byte[] { 0x3E, 0x00 }, "")),
                    //6
             new KeyPosition(6, 6, new KBBaseAction(new byte[] { 0x3F, 0x00 }, "")),
                          //7
             new KeyPosition(7, 7, new KBBaseAction(new byte[] { 0x40, 0x00 }, "")),
                              //8 light
             new KeyPosition(8, 8, new KBBaseAction(new byte[] { 0xFE, 0xDB }, Internationalization.FindString("Legion.Mouse.LightingSwitch"))),
                    //9 closeLight
             new KeyPosition(9, 9, new KBBaseAction(new byte[] { 0xFE, 0xFB }, Internationalization.FindString("Legion.Mouse.LightingNoOff"))),
                    //10 上一首
             new KeyPosition(10, 10, new KBBaseAction(new byte[] { 0x96, 0x00 }, Internationalization.FindString("Legion.Keyboard.PreviouseTrack"))),
                    //11播放/暂停
             new KeyPosition(11, 11, new KBBaseAction(new byte[] { 0x93, 0x00 }, Internationalization.FindString("Legion.Keyboard.PlayPause"))),
                      //12 下一首
             new KeyPosition(12, 12, new KBBaseAction(new byte[] { 0x95, 0x00 }, Internationalization.FindString("Legion.Keyboard.NextTrack"))),
                    //13
             new KeyPosition(13, 13, new KBBaseAction(new byte[] { 0x92, 0x00 }, "")),
                //14
             new KeyPosition(14, 14, new KBBaseAction(new byte[] { 0x35, 0x00 }, "")),
        //15 BT
        new KeyPosition(15, 15, new KBBaseAction(new byte[] { 0xDD, 0x00 }, "Bluetooth")),

        //16 2
        new KeyPosition(16, 16, new KBBaseAction(new byte[] { 0x1F,0x00 }, "")),

        //17 3
        new KeyPosition(17, 17, new KBBaseAction(new byte[] { 0x20, 0x00 }, "")),
        //18 4
        new KeyPosition(18, 18, new KBBaseAction(new byte[] { 0x21, 0x00 }, "")),
        //19 5
        new KeyPosition(19, 19, new KBBaseAction(new byte[] { 0x22, 0x00 }, "")),
        //20 6
        new KeyPosition(20, 20, new KBBaseAction(new byte[] { 0x23, 0x00 }, "")),
        //21 7
        new KeyPosition(21, 21, new KBBaseAction(new byte[] { 0x24, 0x00 }, "")),
        //22 8
        new KeyPosition(22, 22, new KBBaseAction(new byte[] { 0x25, 0x00 }, "")),
        //23 9
        new KeyPosition(23, 23, new KBBaseAction(new byte[] { 0x26, 0x00 }, "")),
        //24 0
        new KeyPosition(24, 24, new KBBaseAction(new byte[] { 0x27, 0x00 }, "")),
        //25 -
        new KeyPosition(25, 25, new KBBaseAction(new byte[] { 0x2D, 0x00 }, "")),
        //26 =
        new KeyPosition(26, 26, new KBBaseAction(new byte[] { 0x2E, 0x00 }, "")),
        //27 \
        new KeyPosition(27, 27, new KBBaseAction(new byte[] { 0x89, 0x00 }, "")),
        //28 退格
        new KeyPosition(28, 28, new KBBaseAction(new byte[] { 0x2A, 0x00 }, "")),
        //29 Tab
        new KeyPosition(29, 29, new KBBaseAction(new byte[] { 0x2B, 0x00 }, "")),
        //30 Q
        new KeyPosition(30, 30, new KBBaseAction(new byte[] { 0x14, 0x00 }, "")),
        //31 W
        new KeyPosition(31, 31, new KBBaseAction(new byte[] { 0x1A, 0x00 }, "")),
        //32 E
        new KeyPosition(32, 32, new KBBaseAction(new byte[] { 0x08, 0x00 }, "")),
        //33 R
        new KeyPosition(33, 33, new KBBaseAction(new byte[] { 0x15, 0x00 }, "")),
        //34 T
        new KeyPosition(34, 34, new KBBaseAction(new byte[] { 0x17, 0x00 }, "")),
        //35 Y
        new KeyPosition(35, 35, new KBBaseAction(new byte[] { 0x1C, 0x00 }, "")),
        //36 U
        new KeyPosition(36, 36, new KBBaseAction(new byte[] { 0x18, 0x00 }, "")),
        //37 I
        new KeyPosition(37, 37, new KBBaseAction(new byte[] { 0x0C, 0x00 }, "")),
        //38 O
        new KeyPosition(38, 38, new KBBaseAction(new byte[] { 0x12, 0x00 }, "")),
        //39  P
        new KeyPosition(39, 39, new KBBaseAction(new byte[] { 0x13, 0x00 }, "")),
        //40   [
        new KeyPosition(40, 40, new KBBaseAction(new byte[] { 0x2F, 0x00 }, "")),

        //41 ]
        new KeyPosition(41, 41, new KBBaseAction(new byte[] { 0x30, 0x00 }, "")),
        //42 Enter
        new KeyPosition(42, 42, new KBBaseAction(new byte[] { 0x28, 0x00 }, "")),
        //43 Scroll Lock
        new KeyPosition(43, 43, new KBBaseAction(new byte[] { 0x47, 0x00 }, "Scroll Lock")),
        //44 Caps
        new KeyPosition(44, 44, new KBBaseAction(new byte[] { 0x39, 0x00 }, "")),
        //45 A
        new KeyPosition(45, 45, new KBBaseAction(new byte[] { 0x04, 0x00 }, "")),
        //46
        new KeyPosition(46, 46, new KBBaseAction(new byte[] { 0x16, 0x00 }, "")),
        //47 
        new KeyPosition(47, 47, new KBBaseAction(new byte[] { 0x07, 0x00 }, "")),
        //48
        new KeyPosition(48, 48, new KBBaseAction(new byte[] { 0x09,0x00 }, "")),
        //49
        new KeyPosition(49, 49, new KBBaseAction(new byte[] { 0x0A, 0x00 }, "")),
        //50
        new KeyPosition(50, 50, new KBBaseAction(new byte[] { 0x0B, 0x00 }, "")),
        //51
        new KeyPosition(51, 51, new KBBaseAction(new byte[] { 0x0D, 0x00 }, "")),
        //52
        new KeyPosition(52, 52, new KBBaseAction(new byte[] { 0x0E, 0x00 }, "")),
        //53
        new KeyPosition(53, 53, new KBBaseAction(new byte[] { 0x0F, 0x00 }, "")),
        //54
        new KeyPosition(54, 54, new KBBaseAction(new byte[] { 0x33, 0x00 }, "")),
        //55
        new KeyPosition(55, 55, new KBBaseAction(new byte[] { 0x34, 0x00 }, "")),
        //56
        new KeyPosition(56, 56, new KBBaseAction(new byte[] { 0x32, 0x00 }, "")),
        //57
        new KeyPosition(57, 57, new KBBaseAction(new byte[] { 0x48, 0x00 }, "Pause")),
        //58左Shift
        new KeyPosition(58, 58, new KBBaseAction(new byte[] { 0xE1, 0x00 }, "")),
        //59 Z
        new KeyPosition(59, 59, new KBBaseAction(new byte[] { 0x1D, 0x00 }, "")),
        //60 X
        new KeyPosition(60, 60, new KBBaseAction(new byte[] { 0x1B, 0x00 }, "")),
        //61 C
        new KeyPosition(61, 61, new KBBaseAction(new byte[] { 0x06, 0x00 }, "")),
        //62
        new KeyPosition(62, 62, new KBBaseAction(new byte[] { 0x19, 0x00 }, "")),
        //63
        new KeyPosition(63, 63, new KBBaseAction(new byte[] { 0x05, 0x00 }, "")),
        //64
        new KeyPosition(64, 64, new KBBaseAction(new byte[] { 0x11, 0x00 }, "")),
        //65
        new KeyPosition(65, 65, new KBBaseAction(new byte[] { 0x10, 0x00 }, "")),//m
        //66
        new KeyPosition(66, 66, new KBBaseAction(new byte[] { 0x36, 0x00 }, "")),
        //67
        new KeyPosition(67, 67, new KBBaseAction(new byte[] { 0x37, 0x00 }, "")),
        //68
        new KeyPosition(68, 68, new KBBaseAction(new byte[] { 0x38, 0x00 }, "")),
        //69
        new KeyPosition(69, 69, new KBBaseAction(new byte[] { 0x87, 0x00 }, "")),
        //70右Shift
        new KeyPosition(70, 70, new KBBaseAction(new byte[] { 0xE5, 0x00 }, "")),
        //71 
        new KeyPosition(71, 71, new KBBaseAction(new byte[] { 0x4B, 0x00 }, "Page Up")),
        //72
        new KeyPosition(72, 72, new KBBaseAction(new byte[] { 0x4E, 0x00 }, "")),

        //73
        new KeyPosition(73, 73, new KBBaseAction(new byte[] { 0xE0, 0x00 }, "")),
        //74
        new KeyPosition(74, 74, new KBBaseAction(new byte[] { 0xE3, 0x00 }, "")),
        //75
        new KeyPosition(75, 75, new KBBaseAction(new byte[] { 0xE2, 0x00 }, "")),
        //76
        new KeyPosition(76, 76, new KBBaseAction(new byte[] { 0x8B, 0x00 }, "")),
        //77 
        new KeyPosition(77, 77, new KBBaseAction(new byte[] { 254, 0xA5 }, "Gaming mode")),
        //78
        new KeyPosition(78, 78, new KBBaseAction(new byte[] { 0x8A, 0x00 }, "")),
        //79右Alt
        new KeyPosition(79, 79, new KBBaseAction(new byte[] { 0xE6, 0x00 }, "")),
        //80
        new KeyPosition(80, 80, new KBBaseAction(new byte[] { 0xFB, 0x00 }, "")),
        //81右Ctrl
        new KeyPosition(81, 81, new KBBaseAction(new byte[] { 0xE4, 0x00 }, "")),
        //82
        new KeyPosition(82, 82, new KBBaseAction(new byte[] { 0x4A, 0x00 }, "Home")),
        //83
        new KeyPosition(83, 83, new KBBaseAction(new byte[] { 0x4E, 0x00 }, "Page Down")),
        //84
        new KeyPosition(84, 84, new KBBaseAction(new byte[] { 0x4D, 0x00 }, "End")),
        //85
        new KeyPosition(85, 85, new KBBaseAction(new byte[] { 0x49, 0x00 }, "Insert")),
        //87
        new KeyPosition(87, 87, new KBBaseAction(new byte[] { 0x90, 0x00 }, "")),
        //86
        new KeyPosition(86, 86, new KBBaseAction(new byte[] { 0x91, 0x00 }, "")),
        //88 game
        new KeyPosition(88, 88, new KBBaseAction(new byte[] { 254, 0xA5 }, "Gaming mode")),
            #endregion
        };

        /// <summary>
        /// 根据键值获取DeviceOffset 原始 [10 0 0 0 0 0 0 0]
        /// </summary>
        public static Int32 GetKeyMatrixRaw(byte[] bytes)
        {
            // Linear scan over the whole set. The first entry whose two code bytes match wins, so
            // where two entries carry the same pair (0x4E,0x00 at 72 and 83, or 254,0xA5 at 77 and
            // 88) only the one the set enumerates first can be found.
            foreach (var m in KeyMatrix)
            {
                // Only bytes[0] and bytes[1] are compared, so longer arrays are accepted and the
                // extra bytes are ignored. An array shorter than two bytes throws. The 'as' cast
                // relies on every entry holding a KBBaseAction, which all listed entries do; any
                // other action type would throw here.
                if (bytes[0] == (m.KeyAction as KBBaseAction).Scancode[0] && bytes[1] == (m.KeyAction as KBBaseAction).Scancode[1])
                {

                    // Returns DeviceOffset, whereas the action-based overload below returns
                    // Offset, so the two lookups answer with different properties of the same
                    // entry.
                    return m.DeviceOffset;

                }
            }
            // -1 signals that no entry carries this byte pair, so callers must check for it before
            // using the result as an index.
            return -1;
        }


        /// <summary>
        /// 根据bk是否相等 获取DeviceOffset
        /// </summary>
        /// <param name="bk"></param>
        /// <returns></returns>
        public static Int32 GetKeyMatrixRaw(IBareButtonAction bk)
        {
            // Same first-match linear scan as the byte overload, but it matches on the action
            // itself instead of raw bytes. Passing a null bk throws at the Equals call.
            foreach (var m in KeyMatrix)
            {
                // Both tests must pass. An action that Equals reports as equal but that has a
                // different Name is not found. Entries 77 and 88 share both their bytes and the
                // name "Gaming mode", so only the first of them reached in enumeration can be
                // matched.
                if (bk.Equals(m.KeyAction) && bk.Name == m.KeyAction.Name)
                {

                    // Returns Offset, not DeviceOffset, unlike the byte-array overload above.
                    return m.Offset;

                }
            }
            // -1 when no entry matches both the action and its name.
            return -1;
        }

        /// <summary>
        /// 获取键盘布局索引列表
        /// </summary>
        /// <returns></returns>
        public static List<int> GetKeyIndexList()
        {
            // A fresh list is built on each call, so callers may change it without touching
            // KeyMatrix.
            List<int> list = new List<int>();
            // The list follows the set's enumeration order, not sorted offset order. It has one
            // element per entry in the set, so offsets shared by several entries appear once for
            // each of them.
            foreach (var m in KeyMatrix)
            {

                // Collects DeviceOffset, the same value the byte-array lookup returns, so its
                // results can be compared with items of this list.
                list.Add(m.DeviceOffset);

            }
            // An empty set yields an empty list, not null.
            return list;
        }


        /// <summary>
        /// 根据键盘索引 keymatrix index获取对应的KeyPosition，如果非法
        /// 返回null
        /// </summary>
        public static KeyPosition GetButtonAction(int index)
        {
            // Stays null, and is returned as is, when index lies outside the set.
            KeyPosition result = null;

            // Counts entries in enumeration order. The index is therefore a position in the set,
            // not an Offset or DeviceOffset value.
            int accumulator = 0;

            // The position counted here depends on the order in which the set enumerates its
            // entries, which is the same order GetKeyIndexList uses. Position n here therefore
            // pairs with element n of that list while the set is unchanged.
            foreach (var keypos in KeyMatrix)
            {
                // Example: index 2 skips the first two enumerated entries, since the counter is 0
                // and then 1, and returns the third once the counter reaches 2.
                if (accumulator == index)
                {
                    // Returns the stored KeyPosition itself, so changes made to it by the caller
                    // are seen by every later lookup.
                    return keypos;
                }
                // Counting stops at the set's size. A negative index or one equal to or greater
                // than the count never matches.
                accumulator++;
            }

            // Reached only when no position matched, so the result is null and callers must test
            // for it.
            return result;
        }


    }
}

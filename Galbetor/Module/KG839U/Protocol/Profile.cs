/*
 * Holds one keyboard profile read from a device byte stream and turns setting changes into
 * messages for that device. The constructor parses fixed-size sections (key actions, lighting,
 * game mode, key codes, trigger points, reset points and the Fn layer), then an optional per-key
 * set and one optional trailing byte. GetRawPacket writes the same sections back in the same
 * order. Most setters change the in-memory bytes and then send a Base64 or integer payload through
 * the MessageBus registered under the device path. Trigger and reset points are stored as tenths
 * in byte arrays indexed by key, and a global value is applied to every key that is not listed as
 * individually overridden.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galbetor.Module.KG839U.Protocol.Layout.Mutation;
using Galbetor.UI;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using NLog;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.KG839U.Protocol
{
    public class Profile
    {
        /// <summary>
        /// Built in Parse from the first 320 bytes of the stream; GetTriggerCode and
        /// GetTriggerCode_Count read its Matrix as 160 two-byte pairs.
        /// </summary>
        public KeyMatrix KeyActions;
        public Lighting LightingParam;
        /// <summary>
        /// Set only in Parse from GameMode[11]; GetAntiMalfunction and SetAntiMalfunction work on
        /// GameMode[11] directly.
        /// </summary>
        public byte AntiMalfunction;
        public byte UsbBackLight;
        /// <summary>
        /// Taken from the byte after the key set, or 0 when the stream ends before it; GetRawPacket
        /// writes it last.
        /// </summary>
        public byte LongSpace;
        private DeviceClient CurrentDeviceClient;

        public byte[] Name { get; set; }

        public byte[] GameMode { get; set; }

        /// <summary>
        /// 256 bytes made of four 64-byte blocks, each a 4-byte header followed by five 12-byte key
        /// entries (see SetAction_KeyCode_All and SetData).
        /// </summary>
        public byte[] Action_KeyCode_All { get; set; }

        public byte[] Action_ResetPoint_All { get; set; }

        /// <summary>
        /// 192 bytes with one point per key position, in tenths; positions come from mKeyIndexList.
        /// </summary>
        public byte[] Action_TriggerPoint1_All { get; set; }

        /// <summary>
        /// 1704 bytes forming 71 records of 24 bytes; byte 0 is a key index (0 means empty), and
        /// bytes 1, 14 and 17 are flags read by UpdateCurr_ChangeList.
        /// </summary>
        public byte[] Action_KeySet_Curr { get; set; }

        public byte[] Fn_Matrix { get; set; }

        /// <summary>
        /// Global trigger value, taken at parse time as the value shared by more than 20 keys (see
        /// GetArrayData).
        /// </summary>
        public byte TriggerPoint1 { get; set; }

        public byte ResetPoint { get; set; }

        public static byte[] pDefaultData { get; set; }

        /// <summary>
        /// Static, so it is shared by every Profile instance and holds the value from whichever
        /// profile was parsed or set last.
        /// </summary>
        public static byte pTriggerPoint { get; set; }

        public static byte pResetPoint { get; set; }

        /// <summary>
        /// Concatenates the sections in the order Parse reads them, so a parsed profile can be sent
        /// back with any edits made since.
        /// </summary>
        public byte[] GetRawPacket()
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write(KeyActions.Matrix);
            bw.Write(LightingParam.LightParam);
            bw.Write(GameMode);
            bw.Write(Action_KeyCode_All);
            bw.Write(Action_TriggerPoint1_All);
            bw.Write(Action_ResetPoint_All);
            bw.Write(Fn_Matrix);
            bw.Write(Action_KeySet_Curr);
            bw.Write(LongSpace);
            // GetBuffer can return a buffer larger than the bytes written, so only the first
            // Length bytes are kept.
            return ms.GetBuffer().Take((int)ms.Length).ToArray();
        }

        #region profile define

        /// <summary>
        /// Positions in the 192-byte point arrays that belong to real keys; it must be filled
        /// before Parse, because GetArrayData and UpdateCurr_ChangeList iterate it.
        /// </summary>
        private List<int> mKeyIndexList = new List<int>();
        /// <summary>
        /// Key indices with their own override, rebuilt by UpdateCurr_ChangeList; SetArrayData
        /// leaves the trigger and reset entries in these lists untouched.
        /// </summary>
        private readonly List<int> mActionKey2_ChangeList = new List<int>();
        private readonly List<int> mTriggerPoint_ChangeList = new List<int>();
        private readonly List<int> mResetPoint_ChangeList = new List<int>();

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public Profile(DeviceClient deviceClient, BinaryReader reader)
        {
            CurrentDeviceClient = deviceClient;
            // CurrentDeviceClient and the key index list are both used inside Parse, so they must
            // be assigned first.
            mKeyIndexList = US86LayoutTrigger.GetKeyIndexList();
            Parse(reader,
                KG839UExtra.GetDeviceMatrixOfLighting(CurrentDeviceClient.Device),
                KG839UExtra.GetDeviceMatrixOfAction(CurrentDeviceClient.Device));
        }

        private void Parse(BinaryReader reader, ISet<KeyPosition> lighting_key_matrix, ISet<KeyPosition> action_key_matrix)
        {
            // Sections are read in stream order, which must match the write order in GetRawPacket.
            var mKeyCodePairs = reader.ReadBytes(320); //Main KeyActions 320
            // Lighting reads its own bytes from the same reader, so it must run between the key
            // actions and the game mode block.
            LightingParam = new Lighting(reader, lighting_key_matrix, CurrentDeviceClient.Device); //Lighting 32
            GameMode = reader.ReadBytes(64); //Game Mode 64
            // The field becomes 1 only for an exact 1, while GetAntiMalfunction treats any nonzero
            // byte as on.
            if (GameMode[11] == 1)
            {
                AntiMalfunction = 1;
            }
            else
            {
                AntiMalfunction = 0;
            }

            if (LightingParam.GetLigthingData()[5] == 1)
            {
                UsbBackLight = 1;
            }
            else
            {
                UsbBackLight = 0;
            }

            Action_KeyCode_All = reader.ReadBytes(256); //Key Code Pairs 256
            Action_TriggerPoint1_All = reader.ReadBytes(192); //Trigger 192
            Action_ResetPoint_All = reader.ReadBytes(192); //Reset 192
            Fn_Matrix = reader.ReadBytes(320); //FN 320

            // The key set and LongSpace are optional trailing data. If the stream is too short, a
            // zeroed key set with no overrides and a LongSpace of 0 are used. The test counts the
            // bytes left after the fixed part.
            var longSpace = reader.BaseStream.Length - reader.BaseStream.Position;
            var keySetSize = 1704;
            if (longSpace >= keySetSize)
            {
                Action_KeySet_Curr = reader.ReadBytes(keySetSize); //Key Set
            }
            else
            {
                Action_KeySet_Curr = new byte[keySetSize];
            }

            // The trailing byte is read only when at least 1705 bytes remained; with exactly 1704
            // the key set is read and LongSpace stays 0.
            if (longSpace >= keySetSize + 1)
            {
                LongSpace = reader.ReadBytes(1)[0];
            }
            else
            {
                LongSpace = 0x00;
            }


            // The global values must be set before UpdateCurr_ChangeList, which marks every key
            // whose point differs from them as overridden.
            TriggerPoint1 = GetArrayData(Action_TriggerPoint1_All);
            pTriggerPoint = TriggerPoint1;
            ResetPoint = GetArrayData(Action_ResetPoint_All);
            pResetPoint = ResetPoint;
            UpdateCurr_ChangeList();
            var mActionValues = new List<byte>();
            KeyActions = new KeyMatrix(CurrentDeviceClient.Device, CurrentDeviceClient.CurrentMacroManager as MacroManager,
                mKeyCodePairs, mActionValues.ToArray(), action_key_matrix);
        }

        #endregion

        #region profile property settings

        internal bool GetGameModeDisableWin()
        {
            return GameMode[2] != 0x00;
        }

        internal bool GetGameModeDisableAltTab()
        {
            return GameMode[3] != 0x00;
        }

        internal bool GetGameModeDisableAltF4()
        {
            return GameMode[4] != 0x00;
        }

        internal bool GetGameModeDisableShiftTab()
        {
            return GameMode[5] != 0x00;
        }

        internal bool GetGameModeDisableEJ()
        {
            return GameMode[6] != 0x00;
        }

        internal bool GetGameModeDisableChange()
        {
            return GameMode[7] != 0x00;
        }

        internal bool GetGameModeDisableNotChange()
        {
            return GameMode[8] != 0x00;
        }

        internal bool GetGameModeDisableCapsLock()
        {
            return GameMode[9] != 0x00;
        }

        internal bool GetGameModeDisableROMA()
        {
            return GameMode[10] != 0x00;
        }

        internal bool GetAntiMalfunction()
        {
            return GameMode[11] != 0x00;
        }

        /// <summary>
        /// This overwrites GameMode[0] in place, so later GetRawPacket output also carries 0x15 in
        /// that byte.
        /// </summary>
        internal string GetGameModePacket()
        {
            GameMode[0] = 0x15;
            return Convert.ToBase64String(GameMode);
        }

        internal bool GetUsbBackLight()
        {
            return UsbBackLight != 0x00;
        }

        internal int GetLongSpace()
        {
            return LongSpace;
        }

        internal string GetTriggerPoint1()
        {
            return GetPointData(TriggerPoint1);
        }

        internal string GetResetPoint()
        {
            return GetPointData(ResetPoint);
        }

        private void WriteUsbLightingPacket(int intUsbBackLight)
        {
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath)
                .SendMessage(intUsbBackLight, "WriteUsbBackLightPacket");
        }

        private void WriteGameModePacket(string game_mode_packet)
        {
            // Sends the Base64 of the whole 64-byte GameMode block with byte 0 set by
            // GetGameModePacket.
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath)
                .SendMessage(GetGameModePacket(), "WriteGameModePacket");
        }

        internal void SetUsbBackLight(bool disabled)
        {
            // Passing true stores 1, and the stored byte is also sent as an integer.
            var value = disabled ? (byte)0x01 : (byte)0x00;
            UsbBackLight = value;
            var intUsbBackLight = Convert.ToUInt16(UsbBackLight);
            WriteUsbLightingPacket(intUsbBackLight);
            // Mirroring the value into LightParam makes GetRawPacket carry it.
            LightingParam.LightParam[5] = UsbBackLight;
        }

        internal void SetLongSpace(int index)
        {
            // The int is truncated to a byte (256 becomes 0), and nothing is sent until the raw
            // packet is written.
            var value = (byte)index;
            LongSpace = value;
        }

        internal void SetAntiMalfunction(bool disabled)
        {
            var value = disabled ? (byte)0x01 : (byte)0x00;
            // A packet goes out only when the flag actually changes, as in every
            // SetGameModeDisable method.
            if (GameMode[11] != value)
            {
                GameMode[11] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        //设置重置点
        internal void SetResetPoint(string resetPoint)
        {
            // Applies the new global reset point to every key without an override, then sends the
            // whole 192-byte array and updates both the static and the instance value.
            Action_ResetPoint_All =
                SetArrayData(Action_ResetPoint_All, SetPointData(resetPoint), mResetPoint_ChangeList);
            WriteWriteActionPoint(Action_ResetPoint_All);
            pResetPoint = SetPointData(resetPoint);
            ResetPoint = pResetPoint;
        }

        internal void SetResetPoint_Curr(int index, string resetPoint)
        {
            // Per-key change: it sends the full array only when the stored byte differs; the
            // change lists are not updated here.
            if (Action_ResetPoint_All[index] != SetPointData(resetPoint))
            {
                Action_ResetPoint_All[index] = SetPointData(resetPoint);
                // Index 0x9f also writes position 0xa0, which is within the 192-byte array.
                if (index == 0x9f)
                {
                    Action_ResetPoint_All[index + 1] = SetPointData(resetPoint);
                }

                WriteWriteActionPoint(Action_ResetPoint_All);
            }
        }

        internal void SetTriggerPoint1(string triggerPoint1)
        {
            Action_TriggerPoint1_All =
                SetArrayData(Action_TriggerPoint1_All, SetPointData(triggerPoint1), mTriggerPoint_ChangeList);
            WriteWriteActionPoint(Action_TriggerPoint1_All);
            pTriggerPoint = SetPointData(triggerPoint1);
            TriggerPoint1 = pTriggerPoint;
        }

        internal void SetTriggerPoint1(int index, string point1)
        {
            // Same per-key rule as SetResetPoint_Curr, including the extra write at 0xa0 for index
            // 0x9f.
            if (Action_TriggerPoint1_All[index] != SetPointData(point1))
            {
                Action_TriggerPoint1_All[index] = SetPointData(point1);
                if (index == 0x9f)
                {
                    Action_TriggerPoint1_All[index + 1] = SetPointData(point1);
                }

                WriteWriteActionPoint(Action_TriggerPoint1_All);
            }
        }

        internal void SetKeyChange(byte index, byte[] keyBytes)
        {
            // Packet layout: 0x1e, key index, 0x0c, 0x00, then the key bytes from offset 4; more
            // than 60 key bytes overflow the 64-byte buffer and throw IndexOutOfRangeException.
            var mdata = new byte[64];
            mdata[0] = 0x1e;
            mdata[1] = index;
            mdata[2] = 0x0c;
            mdata[3] = 0x00;
            var j = 3;
            foreach (var keyByte in keyBytes)
            {
                j++;
                mdata[j] = keyByte;
            }

            // The local copy is updated before sending, so GetKeySet_Two sees the new bytes
            // without a re-read.
            SetAction_KeyCode_All(index, keyBytes);
            WriteWriteActionPoint(mdata);
        }

        internal void WriteWriteActionPoint(byte[] mdata)
        {
            // Any byte array is sent as Base64 under the same message name, whether it is a point
            // array or a key-change packet.
            var mdata_64 = Convert.ToBase64String(mdata);
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath)
                .SendMessage(mdata_64, "WriteWriteActionPoint");
        }

        internal void SetGameModeDisableWin(bool disabled)
        {
            var value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[2] != value)
            {
                GameMode[2] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableAltTab(bool disabled)
        {
            var value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[3] != value)
            {
                GameMode[3] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableAltF4(bool disabled)
        {
            var value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[4] != value)
            {
                GameMode[4] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableShiftTab(bool disabled)
        {
            var value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[5] != value)
            {
                GameMode[5] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableEJ(bool disabled)
        {
            var value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[6] != value)
            {
                GameMode[6] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableChange(bool disabled)
        {
            var value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[7] != value)
            {
                GameMode[7] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableNotChange(bool disabled)
        {
            var value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[8] != value)
            {
                GameMode[8] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableCapsLock(bool disabled)
        {
            var value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[9] != value)
            {
                GameMode[9] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableROMA(bool disabled)
        {
            var value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[10] != value)
            {
                GameMode[10] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeEnable(bool enable)
        {
            // Only the local byte changes; no packet is sent.
            GameMode[1] = enable ? (byte)0x01 : (byte)0x00;
        }

        internal bool GetGameModelEnable()
        {
            return GameMode[1] != 0x00;
        }

        internal void ToggleGameMode()
        {
            SetGameModeEnable(!GetGameModelEnable());
        }

        #endregion

        #region private method settings

        public string GetPointData(byte mdata)
        {
            // Turns stored tenths into text, for example 23 becomes "2.3", using the current
            // culture's decimal separator.
            return (mdata * 0.1).ToString("f1");
        }

        //设置点
        public byte SetPointData(string mdata)
        {
            // Inverse of GetPointData: "1.5" becomes 15, which formats as "0f" and parses back to
            // 15; inputs above 25.5 give more than two hex digits and Convert.ToByte throws
            // OverflowException.
            var r = Convert.ToInt16(Convert.ToDouble(mdata) * 10);
            return Convert.ToByte(r.ToString("x2"), 16);
        }

        //去掉变动值的其他键值设置成重置点的键值
        private byte[] SetArrayData(byte[] mdata, byte mbyte, List<int> mCurr_list)
        {
            // Writes into the passed array and returns the same array rather than a copy.
            foreach (var mIndex in mKeyIndexList)
            {
                if (!mCurr_list.Contains(mIndex))
                {
                    mdata[mIndex] = mbyte;
                }
            }

            return mdata;
        }

        /// <summary>
        /// Returns the first key value that occurs on more than 20 key positions, or 0 when none
        /// does; for example, 60 keys at 20 and 5 at 15 give 20.
        /// </summary>
        private byte GetArrayData(byte[] mdata)
        {
            byte result = 0;
            var byteList = new List<byte>();
            foreach (var mIndex in mKeyIndexList)
            {
                byteList.Add(mdata[mIndex]);
            }

            foreach (var mBtye in byteList)
            {
                if (byteList.Count((p) => p == mBtye) > 20)
                {
                    return mBtye;
                }
            }

            return result;
        }

        //获取第一个非变化的键
        private byte GetArrayData(byte[] mdata, List<int> mCurr_list)
        {
            byte result = 0;
            foreach (var mIndex in mKeyIndexList)
            {
                if (!mCurr_list.Contains(mIndex))
                {
                    return mdata[mIndex];
                }
            }

            return result;
        }

        /// <summary>
        /// Scans the 24-byte records for one whose first byte equals keyIndex and returns a copy of
        /// the first match, or null when there is none.
        /// </summary>
        public byte[] GetActionKey_Curr(int keyIndex)
        {
            var temp24Byte = new byte[24];
            var isGet = false;
            for (var i = 0; i < Action_KeySet_Curr.Length / 24; i++)
            {
                if (keyIndex == Action_KeySet_Curr[i * 24])
                {
                    isGet = true;
                    Array.Copy(Action_KeySet_Curr, i * 24, temp24Byte, 0, 24);
                    break;
                }
            }

            if (isGet)
            {
                return temp24Byte;
            }

            return null;
        }

        /// <summary>
        /// Strips the block headers with SetData, then takes entry keyIndex from the packed data;
        /// indices 0 to 19 map to the 20 stored entries.
        /// </summary>
        public byte[] GetKeySet_Two(int keyIndex)
        {
            var temp12Byte = new byte[12];
            Array.Copy(SetData(Action_KeyCode_All), keyIndex * 12, temp12Byte, 0, 12);
            return temp12Byte;
        }

        /// <summary>
        /// Packs each 64-byte block's 60 payload bytes after its 4-byte header into consecutive
        /// 60-byte runs; for 256 input bytes the result is 240 packed bytes followed by 16 zeros.
        /// </summary>
        public byte[] SetData(byte[] mBytes)
        {
            var temp256Byte = new byte[mBytes.Length];
            for (var i = 0; i < mBytes.Length / 64; i++)
            {
                Array.Copy(mBytes, 4 + i * 64, temp256Byte, i * 60, 60);
            }

            return temp256Byte;
        }

        public void UpdateCurr_ChangeList()
        {
            mActionKey2_ChangeList.Clear();
            mTriggerPoint_ChangeList.Clear();
            mResetPoint_ChangeList.Clear();
            // The loop adds 23 and then 1, so it steps 24 bytes from one record to the next.
            for (int i = 0; i < Action_KeySet_Curr.Length; i += 23, i++)
            {
                var temp = Action_KeySet_Curr[i];
                // Records with key index 0 are empty slots and are skipped; the lists never hold
                // duplicates.
                if (temp != 0x00)
                {
                    if (Action_KeySet_Curr[i + 1] == 0x01)
                    {
                        if (!mActionKey2_ChangeList.Contains(temp))
                        {
                            mActionKey2_ChangeList.Add(temp);
                        }
                    }

                    if (Action_KeySet_Curr[i + 14] == 0x01)
                    {
                        if (!mTriggerPoint_ChangeList.Contains(temp))
                        {
                            mTriggerPoint_ChangeList.Add(temp);
                        }
                    }

                    if (Action_KeySet_Curr[i + 17] == 0x01)
                    {
                        if (!mResetPoint_ChangeList.Contains(temp))
                        {
                            mResetPoint_ChangeList.Add(temp);
                        }
                    }
                }
            }

            // Any key whose stored point differs from the global value also counts as overridden,
            // even without a flagged record.
            foreach (var index in mKeyIndexList)
            {
                if (Action_TriggerPoint1_All[index] != TriggerPoint1)
                {
                    if (!mTriggerPoint_ChangeList.Contains(index))
                    {
                        mTriggerPoint_ChangeList.Add(index);
                    }
                }

                if (Action_ResetPoint_All[index] != ResetPoint)
                {
                    if (!mResetPoint_ChangeList.Contains(index))
                    {
                        mResetPoint_ChangeList.Add(index);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the first byte of every pair whose second byte is 14 or 15, skipping the pair
        /// at offset 0x0f0, and returns -1 when there are 20 or more.
        /// </summary>
        public int GetTriggerCode()
        {
            var i = 0;
            var triggerCodeList = new List<byte>();
            for (int j = 0; j < 160; j++)
            {
                var temp = KeyActions.Matrix[i + 1];
                if (temp == 14 || temp == 15)
                {
                    if (i != 0x0f0)
                    {
                        triggerCodeList.Add(KeyActions.Matrix[i]);
                    }
                }

                i += 2;
            }

            if (triggerCodeList.Count >= 20)
            {
                return -1; //连发按键大于20个 不操作
            }

            // After sorting, returns the smallest code not in use: {0,1,3} gives 2, {0,1,2} gives
            // 3, and an empty list gives 0.
            var count = 0;
            triggerCodeList.Sort();
            foreach (var triggerCode in triggerCodeList)
            {
                if (count != triggerCode)
                {
                    return count;
                }

                count++;
            }

            return count;
        }

        /// <summary>
        /// Counts pairs whose second byte is 14 or 15; unlike GetTriggerCode, this count includes
        /// the pair at offset 0x0f0.
        /// </summary>
        public int GetTriggerCode_Count()
        {
            var i = 0;
            var count = 0;
            for (int j = 0; j < 160; j++)
            {
                var temp = KeyActions.Matrix[i + 1];
                if (temp == 14 || temp == 15)
                {
                    count++;
                }

                i += 2;
            }

            return count;
        }

        public void SetAction_KeyCode_All(int index, byte[] keyBytes)
        {
            //计算起始位置 保护数据头部，去掉16字节固定值
            var startIndex = (index / 5 + 1) * 4 + index * 12;
            // Each block holds five keys after a 4-byte header: index 7 gives (1+1)*4 + 84 = 92,
            // which is block 1 (start 64) plus header 4 plus 2*12; index 19 ends exactly at byte
            // 256.
            var j = 0;
            foreach (var keyByte in keyBytes)
            {
                Action_KeyCode_All[startIndex + j] = keyByte;
                j++;
            }
        }

        #endregion
    }
}

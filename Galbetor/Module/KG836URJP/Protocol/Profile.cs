using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galbetor.Module.KG836URJP.Protocol.Layout.Mutation;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.KG836URJP.Protocol
{
    /// <summary>
    /// The 1408-byte profile, 22 HID blocks of 64 bytes each starting with its report id: key
    /// matrix 320 (12 01..05), lighting 64 (14 01), game mode 64 (15), key sets 256 (1C 01..04),
    /// trigger points 192 (19 01..03), reset points 192 (1A 01..03), Fn matrix 320 (1F 01..05);
    /// the stored copy appends the 24-byte per-key trigger records.
    /// </summary>
    public class Profile
    {
        public KeyMatrix KeyActions;

        public Lighting LightingParam;
        public byte[] GameMode { get; set; }

        public byte UsbBackLight;

        public byte[] Action_KeyCode_All { get; set; }

        public byte[] Action_ResetPoint_All { get; set; }
        public byte[] Action_TriggerPoint1_All { get; set; }

        public byte[] Action_KeySet_Curr { get; set; }

        public byte[] Fn_Matrix { get; set; }

        public byte TriggerPoint1 { get; set; }
        public byte ResetPoint { get; set; }

        /// <summary>
        /// The device's 1408-byte default profile, shared by every Profile; the Fn defaults are
        /// its bytes 1088 to 1407.
        /// </summary>
        public static byte[] pDefaultData { get; set; }

        private DeviceClient CurrentDeviceClient;

        private List<int> mKeyIndexList = new();
        private List<int> mTriggerPoint_ChangeList = new();
        private List<int> mResetPoint_ChangeList = new();

        public Profile(DeviceClient deviceClient, BinaryReader reader)
        {
            CurrentDeviceClient = deviceClient;
            // Set before Parse, which reads the common depths at these key indexes.
            mKeyIndexList = US71LayoutTrigger.GetKeyIndexList();
            Parse(reader, KG836URJPExtra.GetDeviceMatrixOfLighting(CurrentDeviceClient.Device), KG836URJPExtra.GetDeviceMatrixOfAction(CurrentDeviceClient.Device));
        }

        private void Parse(BinaryReader reader, ISet<KeyPosition> lighting_key_matrix, ISet<KeyPosition> action_key_matrix)
        {
            byte[] matrix = reader.ReadBytes(320);
            LightingParam = new(reader, lighting_key_matrix, CurrentDeviceClient.Device);
            GameMode = reader.ReadBytes(64);
            UsbBackLight = LightingParam.GetLigthingData()[5] == 1 ? (byte)1 : (byte)0;
            Action_KeyCode_All = reader.ReadBytes(256);
            Action_TriggerPoint1_All = reader.ReadBytes(192);
            Action_ResetPoint_All = reader.ReadBytes(192);
            Fn_Matrix = reader.ReadBytes(320);

            // The records follow only in a stored copy; a device packet leaves them all empty.
            const int bufferlen = 1704;
            if (reader.BaseStream.Length - 1408 >= bufferlen)
                Action_KeySet_Curr = reader.ReadBytes(bufferlen);
            else
                Action_KeySet_Curr = new byte[bufferlen];

            TriggerPoint1 = GetArrayData(Action_TriggerPoint1_All);
            ResetPoint = GetArrayData(Action_ResetPoint_All);
            UpdateCurr_ChangeList();

            KeyActions = new KeyMatrix(CurrentDeviceClient.Device, CurrentDeviceClient.CurrentMacroManager as MacroManager, matrix, new byte[0], action_key_matrix);
        }

        public byte[] GetRawPacket()
        {
            var memstream = new MemoryStream();
            var writer = new BinaryWriter(memstream);
            writer.Write(KeyActions.Matrix);
            writer.Write(LightingParam.LightParam);
            writer.Write(GameMode);
            writer.Write(Action_KeyCode_All);
            writer.Write(Action_TriggerPoint1_All);
            writer.Write(Action_ResetPoint_All);
            writer.Write(Fn_Matrix);
            writer.Write(Action_KeySet_Curr);
            return memstream.ToArray();
        }

        internal bool GetGameModeDisableWin() { return GameMode[2] != 0; }
        internal bool GetGameModeDisableAltTab() { return GameMode[3] != 0; }
        internal bool GetGameModeDisableAltF4() { return GameMode[4] != 0; }
        internal bool GetGameModeDisableShiftTab() { return GameMode[5] != 0; }
        internal bool GetGameModeDisableEJ() { return GameMode[6] != 0; }
        internal bool GetGameModeDisableChange() { return GameMode[7] != 0; }
        internal bool GetGameModeDisableNotChange() { return GameMode[8] != 0; }
        internal bool GetGameModeDisableCapsLock() { return GameMode[9] != 0; }
        internal bool GetGameModeDisableROMA() { return GameMode[10] != 0; }
        internal bool GetAntiMalfunction() { return GameMode[11] != 0; }
        internal bool GetUsbBackLight() { return UsbBackLight != 0; }
        internal string GetTriggerPoint1() { return GetPointData(TriggerPoint1); }
        internal string GetResetPoint() { return GetPointData(ResetPoint); }

        internal string GetGameModePacket()
        {
            GameMode[0] = 0x15;
            return Convert.ToBase64String(GameMode);
        }

        private MessageBus Bus => Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath);

        /// <summary>
        /// Game-mode flags are sent only when they change.
        /// </summary>
        private void SetGameModeFlag(int index, bool disabled)
        {
            byte flag = disabled ? (byte)1 : (byte)0;
            if (GameMode[index] != flag)
            {
                GameMode[index] = flag;
                Bus.SendMessage(GetGameModePacket(), "WriteGameModePacket");
            }
        }

        internal void SetGameModeDisableWin(bool disabled) { SetGameModeFlag(2, disabled); }
        internal void SetGameModeDisableAltTab(bool disabled) { SetGameModeFlag(3, disabled); }
        internal void SetGameModeDisableAltF4(bool disabled) { SetGameModeFlag(4, disabled); }
        internal void SetGameModeDisableShiftTab(bool disabled) { SetGameModeFlag(5, disabled); }
        internal void SetGameModeDisableEJ(bool disabled) { SetGameModeFlag(6, disabled); }
        internal void SetGameModeDisableChange(bool disabled) { SetGameModeFlag(7, disabled); }
        internal void SetGameModeDisableNotChange(bool disabled) { SetGameModeFlag(8, disabled); }
        internal void SetGameModeDisableCapsLock(bool disabled) { SetGameModeFlag(9, disabled); }
        internal void SetGameModeDisableROMA(bool disabled) { SetGameModeFlag(10, disabled); }
        internal void SetAntiMalfunction(bool disabled) { SetGameModeFlag(11, disabled); }

        /// <summary>
        /// Local only: the keyboard switches game mode itself.
        /// </summary>
        internal void SetGameModeEnable(bool enable)
        {
            GameMode[1] = enable ? (byte)1 : (byte)0;
        }

        internal void SetUsbBackLight(bool enable)
        {
            UsbBackLight = enable ? (byte)1 : (byte)0;
            Bus.SendMessage((int)UsbBackLight, "WriteUsbBackLightPacket");
            LightingParam.LightParam[5] = UsbBackLight;
        }

        internal void SetTriggerPoint1(string triggerPoint1)
        {
            Action_TriggerPoint1_All = SetArrayData(Action_TriggerPoint1_All, SetPointData(triggerPoint1), mTriggerPoint_ChangeList);
            WriteWriteActionPoint(Action_TriggerPoint1_All);
            TriggerPoint1 = SetPointData(triggerPoint1);
        }

        internal void SetTriggerPoint1(int index, string point1)
        {
            if (Action_TriggerPoint1_All[index] != SetPointData(point1))
            {
                Action_TriggerPoint1_All[index] = SetPointData(point1);
                WriteWriteActionPoint(Action_TriggerPoint1_All);
            }
        }

        internal void SetResetPoint(string resetPoint)
        {
            Action_ResetPoint_All = SetArrayData(Action_ResetPoint_All, SetPointData(resetPoint), mResetPoint_ChangeList);
            WriteWriteActionPoint(Action_ResetPoint_All);
            ResetPoint = SetPointData(resetPoint);
        }

        internal void SetResetPoint_Curr(int index, string resetPoint)
        {
            if (Action_ResetPoint_All[index] != SetPointData(resetPoint))
            {
                Action_ResetPoint_All[index] = SetPointData(resetPoint);
                WriteWriteActionPoint(Action_ResetPoint_All);
            }
        }

        /// <summary>
        /// Sends [0x1E, slot, 12, 0, the 12 key bytes] and keeps the key set in Action_KeyCode_All.
        /// </summary>
        internal void SetKeyChange(byte index, byte[] keyBytes)
        {
            byte[] requestBytes = new byte[64];
            requestBytes[0] = 0x1E;
            requestBytes[1] = index;
            requestBytes[2] = 12;
            Array.Copy(keyBytes, 0, requestBytes, 4, keyBytes.Length);
            SetAction_KeyCode_All(index, keyBytes);
            WriteWriteActionPoint(requestBytes);
        }

        internal void WriteWriteActionPoint(byte[] mdata)
        {
            Bus.SendMessage(Convert.ToBase64String(mdata), "WriteWriteActionPoint");
        }

        /// <summary>
        /// A depth in tenths of a millimetre: "1.5" gives 15, and 15 gives "1.5".
        /// </summary>
        public string GetPointData(byte mdata)
        {
            return ((double)mdata * 0.1).ToString("f1");
        }

        public byte SetPointData(string mdata)
        {
            return Convert.ToByte(Math.Round(Convert.ToDouble(mdata) * 10));
        }

        /// <summary>
        /// Keys with their own depth keep it; every other key takes the common depth.
        /// </summary>
        private byte[] SetArrayData(byte[] mdata, byte mbyte, List<int> mCurr_list)
        {
            foreach (var item in mKeyIndexList)
            {
                if (!mCurr_list.Contains(item))
                {
                    mdata[item] = mbyte;
                }
            }
            return mdata;
        }

        /// <summary>
        /// The common depth: the first value that more than 20 keys share, else 0.
        /// </summary>
        private byte GetArrayData(byte[] mdata)
        {
            List<byte> mList = mKeyIndexList.Select(keyIndex => mdata[keyIndex]).ToList();
            foreach (var mByte in mList)
            {
                if (mList.Count(p => p == mByte) > 20)
                {
                    return mByte;
                }
            }
            return 0;
        }

        /// <summary>
        /// The 24-byte record whose first byte is keyIndex, or null.
        /// </summary>
        public byte[] GetActionKey_Curr(int keyIndex)
        {
            for (int i = 0; i < Action_KeySet_Curr.Length / 24; i++)
            {
                if (Action_KeySet_Curr[i * 24] == keyIndex)
                {
                    byte[] Action_bytes = new byte[24];
                    Array.Copy(Action_KeySet_Curr, i * 24, Action_bytes, 0, 24);
                    return Action_bytes;
                }
            }
            return null;
        }

        /// <summary>
        /// The 12 key bytes of rapid-trigger slot keyIndex (0 to 19).
        /// </summary>
        public byte[] GetKeySet_Two(int keyIndex)
        {
            byte[] Action_bytes = new byte[12];
            Array.Copy(SetData(Action_KeyCode_All), keyIndex * 12, Action_bytes, 0, 12);
            return Action_bytes;
        }

        /// <summary>
        /// Drops the 4-byte header of each 64-byte block and packs the 60-byte payloads.
        /// </summary>
        public byte[] SetData(byte[] mBytes)
        {
            byte[] mbyte = new byte[mBytes.Length];
            for (int i = 0; i < mBytes.Length / 64; i++)
            {
                Array.Copy(mBytes, 4 + i * 64, mbyte, i * 60, 60);
            }
            return mbyte;
        }

        /// <summary>
        /// Keys whose depth is their own: flagged in a record (trigger at +14, reset at +17), or
        /// differing from the common depth.
        /// </summary>
        public void UpdateCurr_ChangeList()
        {
            mTriggerPoint_ChangeList.Clear();
            mResetPoint_ChangeList.Clear();
            for (int i = 0; i < Action_KeySet_Curr.Length; i += 24)
            {
                int mData = Action_KeySet_Curr[i];
                if (mData != 0)
                {
                    if (Action_KeySet_Curr[i + 14] == 1 && !mTriggerPoint_ChangeList.Contains(mData))
                        mTriggerPoint_ChangeList.Add(mData);
                    if (Action_KeySet_Curr[i + 17] == 1 && !mResetPoint_ChangeList.Contains(mData))
                        mResetPoint_ChangeList.Add(mData);
                }
            }
            foreach (var item in mKeyIndexList)
            {
                if (Action_TriggerPoint1_All[item] != TriggerPoint1 && !mTriggerPoint_ChangeList.Contains(item))
                    mTriggerPoint_ChangeList.Add(item);
                if (Action_ResetPoint_All[item] != ResetPoint && !mResetPoint_ChangeList.Contains(item))
                    mResetPoint_ChangeList.Add(item);
            }
        }

        /// <summary>
        /// The lowest rapid-trigger slot that no key of the matrix uses (codes xx 0E and xx 0F),
        /// or -1 when all 20 are taken.
        /// </summary>
        public int GetTriggerCode()
        {
            var triggerCodeList = new List<byte>();
            for (int i = 0; i < KeyActions.Matrix.Length; i += 2)
            {
                byte keyType = KeyActions.Matrix[i + 1];
                if (keyType == 0x0E || keyType == 0x0F)
                {
                    triggerCodeList.Add(KeyActions.Matrix[i]);
                }
            }
            if (triggerCodeList.Count >= 20)
            {
                return -1;
            }
            int count = 0;
            triggerCodeList.Sort();
            foreach (var code in triggerCodeList)
            {
                if (count != code)
                {
                    return count;
                }
                count++;
            }
            return count;
        }

        /// <summary>
        /// Stores the key set of slot index: five 12-byte sets after the 4-byte header of each
        /// 64-byte block.
        /// </summary>
        public void SetAction_KeyCode_All(int index, byte[] keyBytes)
        {
            Array.Copy(keyBytes, 0, Action_KeyCode_All, (index / 5 + 1) * 4 + index * 12, keyBytes.Length);
        }
    }
}

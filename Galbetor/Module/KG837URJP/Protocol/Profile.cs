/*
 * Holds one keyboard profile. It is parsed from a binary reader as fixed-size blocks (name,
 * lighting, game mode, key codes, trigger points, reset points, Fn matrix, per-key action records
 * and an optional long-space byte), and GetRawPacket writes the blocks back out. Each setter edits
 * the in-memory block and then sends a Base64 or integer payload over the ReactiveUI MessageBus
 * that is registered under the device path. Trigger and reset travel depth are stored as tenths in
 * one byte per key. A global value goes to every key that has no per-key override, and the change
 * lists track which keys have an override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Splat;

namespace Galbetor.Module.KG837URJP.Protocol
{
    /// <summary>
    /// Abstracts HID Packet.
    /// </summary>
    public class Profile
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Name: Max Length 7 bytes.
        /// </summary>
        public byte[] Name { get; set; }

        /// <summary>
        /// Built last in Parse. GetTriggerCode reads its Matrix as (code, type) byte pairs, and
        /// GetRawPacket writes that Matrix first.
        /// </summary>
        public KeyMatrix KeyActions;

        #region Động Cơ

        public Lighting LightingParam;
        public byte[] GameMode { get; set; }

        /// <summary>
        /// Copied from GameMode[11] during Parse only; SetAntiMalfunction updates GameMode[11] but
        /// not this field.
        /// </summary>
        public byte AntiMalfunction;
        #endregion


        #region cắm cáp

        /// <summary>
        /// Parse takes this from byte 5 of the lighting data, and SetUsbBackLight writes it back
        /// into LightParam[5].
        /// </summary>
        public byte UsbBackLight;

        #endregion

        #region Phím chuyển đổi

        public byte LongSpace;

        #endregion


        #region Cấu hình phím
        /// <summary>
        /// Laid out as 64-byte blocks, each a 4-byte header followed by 60 bytes holding five
        /// 12-byte key entries; see SetAction_KeyCode_All and SetData.
        /// </summary>
        public byte[] Action_KeyCode_All { get; set; }
        #endregion

        #region Trình kích hoạt
        /// <summary>
        /// Indexed by the key indices from mKeyIndexList, one byte per key in tenths of a unit.
        /// </summary>
        public byte[] Action_ResetPoint_All { get; set; }
        public byte[] Action_TriggerPoint1_All { get; set; }

        /// <summary>
        /// 1704 bytes read as 71 records of 24 bytes: byte 0 is the target key, and bytes 1, 14 and
        /// 17 are flags used by UpdateCurr_ChangeList.
        /// </summary>
        public byte[] Action_KeySet_Curr { get; set; }
        #endregion

        #region Phím FN
        public byte[] Fn_Matrix { get; set; }
        #endregion


        /// <summary>
        /// Global trigger value, found by GetArrayData as the value most keys share; 0 if no value
        /// is common enough.
        /// </summary>
        public byte TriggerPoint1 { get; set; }
        public byte ResetPoint { get; set; }

        /// <summary>
        /// These are static, so every Profile instance shares them, and the most recent Parse or
        /// point setter overwrites them.
        /// </summary>
        public static byte[] pDefaultData { get; set; }
        public static byte pTriggerPoint { get; set; }
        public static byte pResetPoint { get; set; }

        /// <summary>
        /// Tạo gói HID từ cấu hình này
        /// Gói tin được tạo ở đây có thể dụng để đăng nhập vào bàn phím, v.v.
        /// </summary>
        /// <returns></returns>
        public byte[] GetRawPacket()
        {
            // The blocks are written in the order below with no separators, so the reader of the
            // packet depends on each block keeping its length.
            var memstream = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(memstream);

            writer.Write(this.KeyActions.Matrix);
            writer.Write(this.LightingParam.LightParam);
            writer.Write(this.GameMode);               // 64
            writer.Write(this.Action_KeyCode_All);   //256
            writer.Write(this.Action_TriggerPoint1_All);  //192
            writer.Write(this.Action_ResetPoint_All);  //192
            writer.Write(this.Fn_Matrix);  //320
            writer.Write(this.Action_KeySet_Curr);  //1704
            writer.Write(this.LongSpace); //1

            // GetBuffer returns the stream's whole internal array, which can be longer than the
            // data written, so only the first Length bytes are returned.
            byte[] bytes = memstream.GetBuffer();

            return bytes.Take((int)memstream.Length).ToArray();
        }

        #region Attribute

        /// <summary>
        /// Key positions of the layout; these are the only indices GetArrayData, SetArrayData and
        /// UpdateCurr_ChangeList look at in the point arrays.
        /// </summary>
        private List<int> mKeyIndexList = new();
        /// <summary>
        /// Keys whose action record has flag byte 1 set; filled by UpdateCurr_ChangeList.
        /// </summary>
        private List<int> mActionKey2_ChangeList = new();
        /// <summary>
        /// Keys that keep their own trigger point, so SetArrayData skips them when a global value
        /// is applied.
        /// </summary>
        private List<int> mTriggerPoint_ChangeList = new();
        private List<int> mResetPoint_ChangeList = new();
      
        #endregion


        /// <summary>
        /// CurrentDeviceClient and mKeyIndexList must be set before Parse, because Parse reads the
        /// device matrices and the key index list.
        /// </summary>
        public Profile(DeviceClient deviceClient, System.IO.BinaryReader reader)
        {
            CurrentDeviceClient = deviceClient;
            mKeyIndexList = Layout.Mutation.US86LayoutTrigger.GetKeyIndexList();
            this.Parse(reader, CurrentDeviceClient.Device.GetDeviceMatrixOfLighting(), CurrentDeviceClient.Device.GetDeviceMatrixOfAction());
        }

       

     

        #region 设备客户端
        DeviceClient CurrentDeviceClient;
        #endregion

        /// <summary>
        /// Reads the blocks in stream order, and each read moves the reader forward. The Lighting
        /// constructor consumes its own part of the stream, so it must run between the name and the
        /// game mode.
        /// </summary>
        private void Parse(System.IO.BinaryReader reader, ISet<UI.KeyLayout.KeyPosition> lighting_key_matrix, ISet<UI.KeyLayout.KeyPosition> action_key_matrix)
        {
            // These 320 bytes are not kept as Name; they are passed to KeyMatrix at the end of
            // Parse.
            byte[] name = reader.ReadBytes(320);
          
            //1. 发光
            LightingParam = new(reader, lighting_key_matrix, this.CurrentDeviceClient.Device);


            //2. 游戏模式
            GameMode = reader.ReadBytes(64);

            if (this.GameMode[11] == 1)
            {
                this.AntiMalfunction = 1;
            }
            else
            {
                this.AntiMalfunction = 0;
            }
            if (this.LightingParam.GetLigthingData()[5] == 1)
            {
                this.UsbBackLight = 1;
            }
            else
            {
                this.UsbBackLight = 0;
            }


            Action_KeyCode_All = reader.ReadBytes(256);//256

            Action_TriggerPoint1_All = reader.ReadBytes(192);//192

            Action_ResetPoint_All = reader.ReadBytes(192);//192
            Fn_Matrix = reader.ReadBytes(320);
            
            // Remaining length is measured once, before the action records are read. A shorter
            // stream gets all-zero records, and LongSpace is read only if at least 1705 bytes
            // remain.
            long len = reader.BaseStream.Length - reader.BaseStream.Position;
            long bufferlen = 1704;
            if (len >= bufferlen)
                Action_KeySet_Curr = reader.ReadBytes((int)bufferlen);
            else
                Action_KeySet_Curr = new byte[bufferlen];
            
            if (len >= (bufferlen + 1))   // Check for future (2.2)(actually nothing)
                this.LongSpace = reader.ReadBytes(1)[0];
            else
                this.LongSpace = 0;

            // Must come before UpdateCurr_ChangeList, which marks keys whose stored point differs
            // from these global values.
            this.TriggerPoint1 = GetArrayData(this.Action_TriggerPoint1_All);
            pTriggerPoint = TriggerPoint1;
            this.ResetPoint = GetArrayData(this.Action_ResetPoint_All);
            pResetPoint = this.ResetPoint;
            UpdateCurr_ChangeList();

            //5. 主键

            var key = new List<byte>();

            // The key code array passed here is always empty.
            this.KeyActions = new KeyMatrix(this.CurrentDeviceClient.Device, this.CurrentDeviceClient.CurrentMacroManager as UI.Macro.MacroManager, name, key.ToArray(),action_key_matrix);
        }
        /// <summary>
        /// GameMode layout used below: byte 0 is the protocol code, byte 1 is the enable flag,
        /// bytes 2 to 10 are per-combination disable flags, and byte 11 is anti-malfunction.
        /// </summary>
        internal bool GetGameModeDisableWin() { return this.GameMode[2] != 0; }
        internal bool GetGameModeDisableAltTab() { return this.GameMode[3] != 0; }
        internal bool GetGameModeDisableAltF4() { return this.GameMode[4] != 0; }
        internal bool GetGameModeDisableShiftTab() { return this.GameMode[5] != 0; }
        internal bool GetGameModeDisableEJ() { return this.GameMode[6] != 0; }
        internal bool GetGameModeDisableChange() { return this.GameMode[7] != 0; }
        internal bool GetGameModeDisableNotChange() { return this.GameMode[8] != 0; }
        internal bool GetGameModeDisableCapsLock() { return this.GameMode[9] != 0; }
        internal bool GetGameModeDisableROMA() { return this.GameMode[10] != 0; }
        internal bool GetAntiMalfunction() { return this.GameMode[11] != 0; }
        /// <summary>
        /// Writes the protocol code into byte 0 of the stored array itself before encoding, so
        /// GameMode keeps that change.
        /// </summary>
        internal string GetGameModePacket()
        {
            this.GameMode[0] = (byte)ProtocolCode.GameMode;
            return Convert.ToBase64String(this.GameMode);
        }
        internal bool GetUsbBackLight() { return this.UsbBackLight != 0; } //检索 根据芯片确定是否需要发送
        internal int GetLongSpace() { return this.LongSpace; }  //检索 根据芯片确定是否需要发送
        internal string GetTriggerPoint1()
        {
            return GetPointData(this.TriggerPoint1);
        }
        internal string GetResetPoint()
        {
            return GetPointData(this.ResetPoint);
        }
        /// <summary>
        /// Posts only the 0/1 value; the MessageBus subscriber registered for this device builds
        /// the actual packet.
        /// </summary>
        void WriteUsbLightingPacket(int intUsbBackLight)
        {
            //写入照明包
            Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage(intUsbBackLight, MessageBusEvent.WriteUsbBackLightPacket);
        }
        /// <summary>
        /// Sends a freshly built packet from GetGameModePacket; the string argument is not read.
        /// </summary>
        void WriteGameModePacket(string game_mode_packet)
        {
            
             //写入GameMode Packet
            Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage(this.GetGameModePacket(), MessageBusEvent.WriteGameModePacket);
        }
        /// <summary>
        /// Sends the packet on every call, even if the value has not changed, and then mirrors the
        /// flag into LightParam[5] so GetRawPacket carries it.
        /// </summary>
        internal void SetUsbBackLight(bool disabled)
        {
            byte flag = disabled ? (byte)1 : (byte)0; //发现和更改标志
            this.UsbBackLight = flag;
            int intUsbBackLight = Convert.ToUInt16(this.UsbBackLight);
            WriteUsbLightingPacket(intUsbBackLight);   
            this.LightingParam.LightParam[5] = this.UsbBackLight;
        }
        /// <summary>
        /// Only stores the value cast to a byte, so values above 255 wrap; nothing is sent to the
        /// device here.
        /// </summary>
        internal void SetLongSpace(int index)
        { 
            byte flag = (byte)index; //发现和更改标志
            this.LongSpace = flag; 
        }

        #region Khu vực điều chỉnh

        /// <summary>
        /// Like the game-mode setters below, it sends a packet only when the flag actually changes.
        /// </summary>
        internal void SetAntiMalfunction(bool disabled)
        {
            //防止误动作
            byte flag = (byte)(disabled ? 1 : 0); //发现和更改标志
            if (this.GameMode[11] != flag)
            {
                this.GameMode[11] = flag;
                WriteGameModePacket(GetGameModePacket());
                
            }
            
        }
        /// <summary>
        /// Applies the value to every key without a reset-point override, then sends the whole
        /// 192-byte array.
        /// </summary>
        internal void SetResetPoint(string resetPoint)
        {
            this.Action_ResetPoint_All = SetArrayData(Action_ResetPoint_All,SetPointData(resetPoint), mResetPoint_ChangeList);

            WriteWriteActionPoint(this.Action_ResetPoint_All);
            pResetPoint = SetPointData(resetPoint);
            this.ResetPoint = pResetPoint;

        }
        internal void SetResetPoint_Curr(int index, string resetPoint)
        {
            // Changes one key and sends only if its value differs. Index 159 also writes 160, so
            // both slots hold the same value.
            if (this.Action_ResetPoint_All[index] != SetPointData(resetPoint))
            {
                this.Action_ResetPoint_All[index] = SetPointData(resetPoint);
                if (index == 159)
                {
                    this.Action_ResetPoint_All[index + 1] = SetPointData(resetPoint);
                }
                WriteWriteActionPoint(this.Action_ResetPoint_All);
            }
        }
        /// <summary>
        /// Same flow as SetResetPoint, applied to the trigger array and mTriggerPoint_ChangeList.
        /// </summary>
        internal void SetTriggerPoint1(string triggerPoint1)
        {
            this.Action_TriggerPoint1_All = SetArrayData(Action_TriggerPoint1_All, SetPointData(triggerPoint1), mTriggerPoint_ChangeList);
            WriteWriteActionPoint(this.Action_TriggerPoint1_All);
            pTriggerPoint = SetPointData(triggerPoint1);
            this.TriggerPoint1 = pTriggerPoint;
        }
        internal void SetTriggerPoint1(int index, string point1)
        {

            if (this.Action_TriggerPoint1_All[index] != SetPointData(point1))
            {
                this.Action_TriggerPoint1_All[index] = SetPointData(point1);
                if (index == 159)
                {
                    Action_TriggerPoint1_All[index + 1] = SetPointData(point1);
                }
                WriteWriteActionPoint(this.Action_TriggerPoint1_All);
            }
            
        }
        /// <summary>
        /// Builds a 64-byte request: code, key index, 12, 0, then the key bytes from offset 4. More
        /// than 60 key bytes would run past the end of the array.
        /// </summary>
        internal void SetKeyChange(byte index, byte[] keyBytes)
        {
            byte[] requestBytes = new byte[64];
            requestBytes[0] = (byte)ProtocolCode.KeyChange;
            requestBytes[1] = index;
            requestBytes[2] = 12;
            requestBytes[3] = 0;
            int i = 3;
            foreach (var item in keyBytes)
            {
                i++;
                requestBytes[i] = item;
            }
            // Keeps the local key code block matching what is sent, so later reads through
            // GetKeySet_Two return the new bytes.
            SetAction_KeyCode_All(index, keyBytes);
            WriteWriteActionPoint(requestBytes);
        }
        internal void WriteWriteActionPoint(byte[] mdata)
        {
            var securePathData = Convert.ToBase64String(mdata);
            //写入WriteActionPoint()数据包
            Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage(securePathData, MessageBusEvent.WriteWriteActionPoint);
        }
        internal void SetGameModeDisableWin(bool disabled)
        {
            byte flag = disabled ? (byte)1 : (byte)0; //发现和更改标志
            if (this.GameMode[2] != flag)
            {
                this.GameMode[2] = flag;
                WriteGameModePacket(GetGameModePacket());
            }
           
        }
        internal void SetGameModeDisableAltTab(bool disabled)
        {
            byte flag = disabled ? (byte)1 : (byte)0; //发现和更改标志
            if (this.GameMode[3] != flag)
            {
                this.GameMode[3] = flag;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableAltF4(bool disabled)
        {
            byte flag = (byte)(disabled ? 1 : 0); //发现和更改标志
            if (this.GameMode[4] != flag)
            {
                this.GameMode[4] = flag;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableShiftTab(bool disabled)
        {
            byte flag = (byte)(disabled ? 1 : 0); //发现和更改标志
            if (this.GameMode[5] != flag)
            {
                this.GameMode[5] = flag;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableEJ(bool disabled)
        {
            byte flag = disabled ? (byte)1 : (byte)0; //发现和更改标志
            if (this.GameMode[6] != flag)
            {
                this.GameMode[6] = flag;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableChange(bool disabled)
        {
            byte flag = disabled ? (byte)1 : (byte)0; //发现和更改标志
            if (this.GameMode[7] != flag)
            {
                this.GameMode[7] = flag;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableNotChange(bool disabled)
        {
            byte flag = disabled ? (byte)1 : (byte)0; //发现和更改标志
            if (this.GameMode[8] != flag)
            {
                this.GameMode[8] = flag;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableCapsLock(bool disabled)
        {
            byte flag = disabled ? (byte)1 : (byte)0; //发现和更改标志
            if (this.GameMode[9] != flag)
            {
                this.GameMode[9] = flag;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableROMA(bool disabled)
        {
            byte flag = disabled ? (byte)1 : (byte)0; //发现和更改标志
            if (this.GameMode[10] != flag)
            {
                this.GameMode[10] = flag;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        /// <summary>
        /// Only flips the flag in memory; unlike the disable setters, it sends no packet.
        /// </summary>
        internal void SetGameModeEnable(bool enable)
        {
            this.GameMode[1] = enable ? (byte)1 : (byte)0;
        }
        internal bool GetGameModelEnable()
        {
            return this.GameMode[1] != 0; //检索
        }
        internal void ToggleGameMode()
        {
            SetGameModeEnable(!GetGameModelEnable());

        }
        #endregion
        #region Phương pháp chung

        /// <summary>
        /// Converts a stored byte in tenths to one decimal place, e.g. 15 becomes "1.5".
        /// </summary>
        public string GetPointData(byte mdata)
        {
            return ((double)mdata * 0.1).ToString("f1");
        }
        /// <summary>
        /// Reverse of GetPointData: "1.5" becomes 15.0, then Int16 15, then hex "0f", then byte 15.
        /// A value over 25.5 gives n above 255, and Convert.ToByte throws OverflowException.
        /// </summary>
        public byte SetPointData(string mdata)
        {
            int n = Convert.ToInt16(Convert.ToDouble(mdata) * 10);
            byte h = Convert.ToByte(n.ToString("x2"), 16);
            return h;
        }
        /// <summary>
        /// Changes the array passed in and returns that same array, so the caller's assignment only
        /// rebinds the same reference.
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
        /// 找到出现超过20次的值
        /// </summary>
        /// <param name="mdata"></param>
        /// <returns></returns>
        private byte GetArrayData(byte[] mdata)
        {
            byte result = 0;
            List<byte> mList = new List<byte>();
            foreach (var keyIndex in mKeyIndexList)
            {
                mList.Add(mdata[keyIndex]);
            }
            {
                foreach (var mBtye in mList)
                {
                    if (mList.Count(p => p == mBtye) > 20)
                    {
                        return mBtye;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Returns the value at the first layout key that has no override, or 0 if every key is in
        /// the list.
        /// </summary>
        private byte GetArrayData(byte[] mdata, List<int> mCurr_list)
        {
            byte result = 0;
            
            foreach (var item in mKeyIndexList)
            {
                if (!mCurr_list.Contains(item))
                {
                    return mdata[item];
                }

            }
            return result;
        }

        /// <summary>
        /// Scans the 24-byte records and returns a copy of the first one whose byte 0 equals
        /// keyIndex, or null if none does. For keyIndex 0, an all-zero record matches.
        /// </summary>
        public byte[] GetActionKey_Curr(int keyIndex)
        {
            byte[] Action_bytes = new byte[24];
            bool b = false;
            for (int i = 0; i < Action_KeySet_Curr.Length / 24; i++)
            {
                //Vị trí chính
                if (Action_KeySet_Curr[i * 24] == keyIndex)
                {
                    b = true;
                    Array.Copy(Action_KeySet_Curr, i * 24, Action_bytes, 0, 24);
                    break;
                }
            }
            if (b)
            {
                return Action_bytes;
            }
            return null;
        }
        /// <summary>
        /// 获取键缓存区位置具体值
        /// </summary>
        /// <param name="keyIndex"></param>
        /// <returns></returns>
        public byte[] GetKeySet_Two(int keyIndex)
        {
            byte[] Action_bytes = new byte[12];

            Array.Copy(SetData(Action_KeyCode_All), keyIndex * 12, Action_bytes, 0, 12);

            return Action_bytes;
        }
        /// <summary>
        /// Drops the 4-byte header of each full 64-byte block and packs the 60-byte bodies
        /// together. The result keeps the input length, so for 256 bytes the last 16 bytes stay
        /// zero.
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
        /// Rebuilds all three override lists from scratch, so the result depends only on the
        /// current records and point arrays.
        /// </summary>
        public void UpdateCurr_ChangeList()
        {
            mActionKey2_ChangeList.Clear();
            mTriggerPoint_ChangeList.Clear();
            mResetPoint_ChangeList.Clear();
            // The two increments step i by 24, one action record at a time.
            for (int i = 0; i < Action_KeySet_Curr.Length; i += 23, i++)
            {
                int mData = Action_KeySet_Curr[i];//目标键
                // A zero target byte marks an empty record, which is skipped.
                if (mData != 0)
                {
                    {
                        //一种

                        if (Action_KeySet_Curr[i + 1] == 1 && !mActionKey2_ChangeList.Contains(mData))
                        {
                            mActionKey2_ChangeList.Add(mData);
                        }
                        //二、触发点
                        if (Action_KeySet_Curr[i + 14] == 1 && !mTriggerPoint_ChangeList.Contains(mData))
                        {
                            mTriggerPoint_ChangeList.Add(mData);
                        }
                        //三、重置

                        if (Action_KeySet_Curr[i + 17] == 1 && !mResetPoint_ChangeList.Contains(mData))
                        {
                            mResetPoint_ChangeList.Add(mData);
                        }

                    }
                }


            }
            // A key whose stored point differs from the global value also counts as overridden,
            // even without a record flag.
            foreach (var item in mKeyIndexList)
            {
                if (Action_TriggerPoint1_All[item] != TriggerPoint1 && !mTriggerPoint_ChangeList.Contains(item))
                {
                    mTriggerPoint_ChangeList.Add(item);
                }
                if (Action_ResetPoint_All[item] != ResetPoint && !mResetPoint_ChangeList.Contains(item))
                {
                    mResetPoint_ChangeList.Add(item);
                }

            }
                        
        }
        /// <summary>
        /// Collects the codes of pairs whose type is 14 or 15, skipping the pair at array index
        /// 240, which is pair 120.
        /// </summary>
        public int GetTriggerCode()
        {
            int mArrayIndex = 0;

            var triggerCodeList = new List<byte>();
            //Tìm tất cả các phím dưới về bằng với là tối đa đếm
            for (int i = 0; i < 160; i++)
            {
                byte keyType = this.KeyActions.Matrix[mArrayIndex + 1];
                if (keyType == 14 || keyType == 15)
                {
                    if (mArrayIndex != 240)
                    {
                        triggerCodeList.Add(this.KeyActions.Matrix[mArrayIndex]);
                    }
                }
                mArrayIndex += 2;
            }
            //Nếu là nhiều hơn số 20 chương trình
            if (triggerCodeList.Count >= 20)
            {
                return -1;
            }
            //Trở lại nhỏ
            int count = 0;
            // After sorting, it returns the first position where the sequence breaks: {0,1,3}
            // gives 2, and {0,1,2} gives 3.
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
        /// Counts the same type-14/15 pairs as GetTriggerCode, but this count includes the pair at
        /// array index 240.
        /// </summary>
        public int GetTriggerCode_Count()
        {
            int result = 0;
            int keyArrayIndex = 0;
            for (int i = 0; i < 160; i++)
            {
                byte keyType = this.KeyActions.Matrix[keyArrayIndex + 1];
                if (keyType == 14 || keyType == 15)
                {
                    result++;
                }
                keyArrayIndex += 2;
            }

            return result;
        }
        /// <summary>
        /// Finds a key's raw offset: 4 header bytes for each block up to and including the key's
        /// own block, plus 12 bytes per key. For example, index 7 gives (1+1)*4 + 84 = 92.
        /// </summary>
        public void SetAction_KeyCode_All(int index, byte[] keyBytes)
        {
            int i = (index / 5 + 1) * 4 + index * 12;
            int n = 0;
            foreach (var item in keyBytes)
            {
                this.Action_KeyCode_All[i + n] = item;
                n++;
            }
        }
        #endregion
    }
}

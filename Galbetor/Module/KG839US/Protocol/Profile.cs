/*
 * Parses one keyboard profile from a binary stream and keeps it in memory as byte blocks: a
 * 320-byte key matrix, a lighting block, a 64-byte game-mode block, per-key key-code,
 * trigger-point and reset-point tables, an Fn matrix, an optional 1704-byte key-set block and a
 * trailing long-space byte. The constructor runs Parse once, reading the blocks in that order.
 * Parse then derives a profile-wide trigger and reset point from the most common per-key value,
 * and records which keys are flagged or differ from it so that bulk updates skip them. The setters
 * change these arrays and send Base64-encoded packets over a MessageBus that Splat's Locator
 * resolves by device path. GetRawPacket writes the blocks back in the order Parse reads them.
 */
using Galbetor.Module.KG839US.Protocol.Layout.Mutation;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galbetor.Module.KG839US.Protocol
{
    public class Profile
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Built at the end of Parse from the first 320 bytes of the stream; GetTriggerCode reads
        /// its Matrix as 160 two-byte entries.
        /// </summary>
        public KeyMatrix KeyActions;
        /// <summary>
        /// Read right after the key matrix; byte 5 of its data holds the USB backlight flag that
        /// UsbBackLight mirrors.
        /// </summary>
        public Lighting LightingParam;
        /// <summary>
        /// Copied from GameMode[11] at parse time only; SetAntiMalfunction and GetAntiMalfunction
        /// work on GameMode[11] directly.
        /// </summary>
        public byte AntiMalfunction = 0;
        /// <summary>
        /// Holds 1 or 0; SetUsbBackLight keeps it and LightParam[5] in step.
        /// </summary>
        public byte UsbBackLight = 0;
        /// <summary>
        /// Last byte of the stream, or 1 when the stream ends before it; SetLongSpace changes it
        /// only in memory.
        /// </summary>
        public byte LongSpace = 0;
        /// <summary>
        /// Supplies the device matrices, the macro manager and the device path that the message bus
        /// is keyed by.
        /// </summary>
        private DeviceClient CurrentDeviceClient;
        #region 实例属性（注意各个字节的意义）
        public byte[] Name
        {
            get; set;
        }

        /*
         * 00       021	21 游戏模式  
         * 01	     00	 [0|1] 游戏模式	
         * 02	     01	 [0|1] 禁用Win键	
         * 03	     00	 [0|1] 禁用Alt+Tab键	 
         * 04        00      [0|1] 禁用Alt+F4组合键
         * 05        00      [0|1] 禁用Shift+Tab键
         * 06        00      [0|1] 禁用EJ组合键
         * 07        00      [0|1] 禁用全部变更
         * 08        00      [0|1] 禁用全部不变
         * 09        01      [0|1] 禁用Caps Lock
         * 10        00      [0|1] 禁用ROMAT
         * 11        00      [0|1] 防止按键失灵
         * 12 - 63   21      占位符
         */
        public byte[] GameMode
        {
            // 64 bytes read straight after the lighting block; GetGameModePacket sets byte 0 to
            // 0x15 each time a packet is built.
            get; set;
        }

        /// <summary>
        ///   键码
        /// </summary>
        public byte[] Action_KeyCode_All
        {
            // 256 bytes taken as four 64-byte packets, each a 4-byte header and 60 bytes of
            // payload holding five 12-byte key entries (see SetData and SetAction_KeyCode_All).
            get;
            set;
        }
        /// <summary>
        /// 释放点
        /// </summary>
        public byte[] Action_ResetPoint_All
        {
            // 192 bytes with one byte per key slot, indexed by the entries of mKeyIndexList, each
            // value in tenths (4 means "0.4").
            get;
            set;
        }
        /// <summary>
        ///   触发点1
        /// </summary>
        public byte[] Action_TriggerPoint1_All
        {
            // Same layout as Action_ResetPoint_All: one byte per key slot, in tenths.
            get;
            set;
        }
        /// <summary>
        /// 键码 组合键的映射
        /// </summary>
        public byte[] Action_KeySet_Curr
        {
            // 71 records of 24 bytes; byte 0 of a record is the key index, and bytes 1, 14 and 17
            // are flags read by UpdateCurr_ChangeList.
            get;
            set;
        }
        /// <summary>
        /// Fn 映射
        /// </summary>
        public byte[] Fn_Matrix
        {
            // 320 bytes that are read and written back unchanged here.
            get;
            set;
        }
        /// <summary>
        /// 触发点 0.1 - 0.5 
        /// </summary>
        public byte TriggerPoint1
        {
            // Profile-wide trigger point in tenths, found by GetArrayData at parse time or set by
            // SetTriggerPoint1(string).
            get; set;
        }
        /// <summary>
        /// 释放点
        /// </summary>
        public byte ResetPoint
        {
            get; set;
        }
        #endregion
        #region 静态属性

        /// <summary>
        /// 默认数据
        /// </summary>
        public static byte[] pDefaultData
        {
            get; set;
        }
        /// <summary>
        /// 触发点 0.1 - 0.5 
        /// </summary>
        public static byte pTriggerPoint
        {
            // Static, so every Profile shares it; each Parse and each SetTriggerPoint1(string)
            // overwrites it.
            get; set;
        }
        /// <summary>
        /// 释放点
        /// </summary>
        public static byte pResetPoint
        {
            // Static and shared like pTriggerPoint; each Parse and each SetResetPoint(string)
            // overwrites it.
            get; set;
        }
        

        #endregion


        /// <summary>
        /// 将导入键位文件,用于导出成果文件
        /// </summary>
        /// <returns></returns>
        public byte[] GetRawPacket()
        {
            // Serializes the blocks in the order the constructor reads them, ending with the
            // single LongSpace byte.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(KeyActions.Matrix);
            writer.Write(LightingParam.LightParam);
            writer.Write(GameMode);
            writer.Write(Action_KeyCode_All);
            writer.Write(Action_TriggerPoint1_All);
            writer.Write(Action_ResetPoint_All);
            writer.Write(Fn_Matrix);
            writer.Write(Action_KeySet_Curr);
            writer.Write(LongSpace);
            // GetBuffer returns the whole internal buffer, which can be longer than what was
            // written, so Take(Length) trims it to the bytes actually written.
            return stream.GetBuffer().Take((int)stream.Length).ToArray();
         
        }
        #region 137键按序
        /// <summary>
        /// Key slot indices from US86LayoutTrigger; every bulk point scan and update walks these
        /// positions only.
        /// </summary>
        private List<int> mKeyIndexList = new List<int>();
        /// <summary>
        /// Keys whose key-set record has byte 1 equal to 1; UpdateCurr_ChangeList rebuilds it.
        /// </summary>
        private List<int> mActionKey2_ChangeList = new List<int>();
        /// <summary>
        /// Keys that bulk SetTriggerPoint1 leaves alone: keys flagged at byte 14 of a key-set
        /// record, or keys whose value differs from TriggerPoint1.
        /// </summary>
        private List<int> mTriggerPoint_ChangeList = new List<int>();
        /// <summary>
        /// Keys that bulk SetResetPoint leaves alone, found the same way through byte 17 or a
        /// differing value.
        /// </summary>
        private List<int> mResetPoint_ChangeList = new List<int>();
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public Profile(DeviceClient deviceClient, BinaryReader reader)
        {
            // Set before Parse because Parse reaches the device and the macro manager through it.
            CurrentDeviceClient = deviceClient;
            // Must be filled before Parse, since GetArrayData and UpdateCurr_ChangeList iterate
            // it.
            mKeyIndexList = US86LayoutTrigger.GetKeyIndexList();
            Parse(reader, CurrentDeviceClient.Device.GetDeviceMatrixOfLighting(),
                CurrentDeviceClient.Device.GetDeviceMatrixOfAction());
        }

        private void Parse(BinaryReader reader, ISet<KeyPosition> lighting_key_matrix, ISet<KeyPosition> action_key_matrix)
        {
            // The raw key matrix is held back and given to KeyMatrix only after the rest of the
            // stream has been read.
            byte[] raw = reader.ReadBytes(320);
            // Lighting reads its own bytes from the same reader, so its length decides where
            // GameMode starts.
            LightingParam = new Lighting(reader, lighting_key_matrix, CurrentDeviceClient.Device);
            GameMode = reader.ReadBytes(64);
            if (GameMode[11] == 1)
            AntiMalfunction = 1;
            else
            AntiMalfunction = 0;
            if (LightingParam.GetLigthingData()[5] == 1)
            UsbBackLight = 1;
            else
            UsbBackLight = 0;
            // ReadBytes returns a shorter array at end of stream, so the fixed indexing later on
            // needs the stream to hold all these blocks in full.
            Action_KeyCode_All = reader.ReadBytes(256);
            Action_TriggerPoint1_All = reader.ReadBytes(192);
            Action_ResetPoint_All = reader.ReadBytes(192);
            Fn_Matrix = reader.ReadBytes(320);
            
            // Length and Position need a seekable stream; n is the number of bytes left before the
            // key-set block.
            long lenn = reader.BaseStream.Length;
            long locationLightOffset = reader.BaseStream.Position;//轨迹灯
            long n = lenn - locationLightOffset;
            // The key-set block is 71 records of 24 bytes, which is 1704 bytes. It is read only
            // when the bytes left after the fixed part leave room for it. Otherwise a zero-filled
            // block of the same size is used, so the later fixed-stride scans still have data to
            // index.
            long pSIZEMax0 = 24 * 71;
            if(n>= pSIZEMax0)
            {
                Action_KeySet_Curr = reader.ReadBytes((int)pSIZEMax0);
            }
            else
            {
                Action_KeySet_Curr = new byte[pSIZEMax0];
            }
            
            // n was measured before the key-set read, so one extra byte is needed; for example n =
            // 1705 reads both, while n = 1704 reads the key-set and sets LongSpace to 1.
            if (n >= (pSIZEMax0+1))
            {
                LongSpace = reader.ReadBytes(1)[0];
            }
            else
            {
                LongSpace = 1;
            }
            // Each point is the value shared by more than 20 key slots; the static copies are
            // updated so other code sees the newest profile.
            TriggerPoint1 =GetArrayData(Action_TriggerPoint1_All);
            pTriggerPoint = TriggerPoint1;
            ResetPoint = GetArrayData(Action_ResetPoint_All);
            pResetPoint = ResetPoint;
            // Must come after TriggerPoint1 and ResetPoint are set, because it compares every key
            // against them.
            UpdateCurr_ChangeList();
            // Stays empty, so KeyMatrix always gets a zero-length action map from here.
            List<byte> actionKeyMap = new List<byte>();
            KeyActions = new KeyMatrix(CurrentDeviceClient.Device,
                CurrentDeviceClient.CurrentMacroManager as MacroManager, raw, actionKeyMap.ToArray(), action_key_matrix);
        }


        #region 游戏模式
        internal bool GetGameModeDisableWin()
        {
            // Each game-mode getter treats any nonzero byte as on; indices follow the layout table
            // above GameMode.
            return this.GameMode[2] != (byte)0;
        }

        internal bool GetGameModeDisableAltTab()
        {
            return this.GameMode[3] != (byte)0;
        }


        internal bool GetGameModeDisableAltF4()
        {
            return this.GameMode[4] != (byte)0;
        }

        internal bool GetGameModeDisableShiftTab()
        {
            return this.GameMode[5] != (byte)0;
        }

        internal bool GetGameModeDisableEJ()
        {
            return this.GameMode[6] != (byte)0;
        }
        internal bool GetGameModeDisableChange()
        {
            return this.GameMode[7] != (byte)0;
        }

        internal bool GetGameModeDisableNotChange()
        {
            return this.GameMode[8] != (byte)0;
        }

        internal bool GetGameModeDisableCapsLock()
        {
            return this.GameMode[9] != (byte)0;
        }

        internal bool GetGameModeDisableROMA()
        {
            return this.GameMode[10] != (byte)0;
        }
        internal bool GetAntiMalfunction()
        {
            return this.GameMode[11] != (byte)0;
        }
        internal String GetGameModePacket()
        {
            // Changes the stored array itself, so byte 0 keeps 0x15 after the call and
            // GetRawPacket also writes it.
            this.GameMode[0] = 0x15;
            return Convert.ToBase64String(this.GameMode);
        }
        internal bool GetUsbBackLight()
        {
            return this.UsbBackLight != 0;
        }
        internal int GetLongSpace()
        {
            return this.LongSpace;
        }

        /// <summary>
        /// Formats the stored tenths, for example 3 gives "0.3".
        /// </summary>
        internal String GetTriggerPoint1()
        {
            return GetPointData(this.TriggerPoint1);
        }

        internal String GetResetPoint()
        {
            return GetPointData(this.ResetPoint);
        }

        private void WriteUsbLightingPacket(int intUsbBackLight)
        {
            // The bus instance is looked up per call by device path, and the value is sent under
            // the "WriteUsbBackLightPacket" tag.
            Locator.Current.GetService<MessageBus>(this.CurrentDeviceClient.Device.DevicePath).SendMessage(intUsbBackLight, "WriteUsbBackLightPacket");
        }

        #region 写入游戏模式
        private void WriteGameModePacket(String game_mode_packet)
        {
            // Sends the current GameMode, Base64-encoded with header byte 0x15, under the
            // "WriteGameModePacket" tag.
            Locator.Current.GetService<MessageBus>(this.CurrentDeviceClient.Device.DevicePath).SendMessage(this.GetGameModePacket(), "WriteGameModePacket");
        }

       

        #endregion

        #region  设置usb背光状态
        internal void SetUsbBackLight(bool disabled)
        {
            // true stores 1 and false stores 0.
            byte bUsbBackLight = disabled ? (byte)0x01 : (byte)0x00;
            UsbBackLight = bUsbBackLight;
            int intUsbBackLight = Convert.ToUInt16(UsbBackLight);
            WriteUsbLightingPacket(intUsbBackLight);
            // Mirrored into the lighting block so that GetRawPacket and a later reparse give the
            // same flag.
            this.LightingParam.LightParam[5] = UsbBackLight;
        }
        #endregion

        #region  LongSpace 10f
        internal void SetLongSpace(int index)
        {
            // Only stores the value; no packet is sent, and the value goes out only through
            // GetRawPacket.
            byte bUsbBackLight = (byte)index;
            LongSpace = bUsbBackLight;
        }
        #endregion

        #region 防止失灵 431
        internal void SetAntiMalfunction(bool disabled)
        {
            byte antimalfunction = disabled ? (byte)0x01 : (byte)0x00;
            // A packet is sent only when the byte actually changes; the AntiMalfunction field is
            // not updated.
            if (this.GameMode[11] != antimalfunction)
            {
                this.GameMode[11] = antimalfunction;
                WriteGameModePacket(GetGameModePacket());
            }

        }
        #endregion

        #region  设置触发点
        internal void SetResetPoint(string resetPoint)
        {
            // Writes the new value into every key slot outside mResetPoint_ChangeList, sends the
            // whole 192-byte table, then updates the profile-wide and static values.
            this.Action_ResetPoint_All = this.SetArrayData(this.Action_ResetPoint_All, this.SetPointData(resetPoint), this.mResetPoint_ChangeList);
            WriteWriteActionPoint(this.Action_ResetPoint_All);
            pResetPoint = this.ResetPoint = this.SetPointData(resetPoint);
        }
        /// <summary>
        /// 修改当前键值的释放点
        /// </summary>
        /// <param name="index"></param>
        /// <param name="resetPoint"></param>
        internal void SetResetPoint_Curr(int index, string resetPoint)
        {
            // Changes a single slot and sends only on change; the key is not added to
            // mResetPoint_ChangeList here, so a later bulk SetResetPoint overwrites it unless
            // UpdateCurr_ChangeList runs first.
            if (this.Action_ResetPoint_All[index] != this.SetPointData(resetPoint))
            {
                this.Action_ResetPoint_All[index] = this.SetPointData(resetPoint);
                // Slot 159 also writes slot 160, so both always hold the same value.
                if (159 == index)
                {
                    this.Action_ResetPoint_All[index + 1] = this.SetPointData(resetPoint);
                }
                WriteWriteActionPoint(this.Action_ResetPoint_All);
            }
        }

        #endregion
        #region  设置触发点
        internal void SetTriggerPoint1(string triggerPoint1)
        {
            // Same flow as SetResetPoint: keys outside mTriggerPoint_ChangeList get the value, the
            // full table is sent, then TriggerPoint1 and pTriggerPoint follow.
            this.Action_TriggerPoint1_All = this.SetArrayData(this.Action_TriggerPoint1_All, this.SetPointData(triggerPoint1), this.mTriggerPoint_ChangeList);
            WriteWriteActionPoint(this.Action_TriggerPoint1_All);
            pTriggerPoint = this.TriggerPoint1 = this.SetPointData(triggerPoint1);
        }
        /// <summary>
        /// 修改当前键值的触发点
        /// </summary>
        /// <param name="index"></param>
        /// <param name="point1"></param>
        internal void SetTriggerPoint1(int index, string point1)
        {
            if (this.Action_TriggerPoint1_All[index] != this.SetPointData(point1))
            {
                this.Action_TriggerPoint1_All[index] = this.SetPointData(point1);
                // As with reset points, slot 159 also writes slot 160.
                if (159 == index)
                {
                    this.Action_TriggerPoint1_All[index + 1] = this.SetPointData(point1);
                }
                WriteWriteActionPoint(this.Action_TriggerPoint1_All);
            }
        }
        #endregion

        #region 修改当前键值的按键
        internal void SetKeyChange(byte index, byte[] keyBytes)
        {
            // The packet is a 4-byte header (0x1E, key index, 12, 0) followed by keyBytes from
            // offset 4; more than 60 key bytes would run past the 64-byte array.
            byte[] keyFlag = new byte[64];
            //键码
            keyFlag[0] = 0x1E;
            keyFlag[1] = index;
            keyFlag[2] = (byte)(30 - 18);
            keyFlag[3] = 0x00;
            int n = 3;
            foreach (byte b in keyBytes)
            {
                n++;
                keyFlag[n] = b;
            }

            // The local key-code table is updated before the packet is sent, so GetKeySet_Two
            // already shows the new bytes.
            SetAction_KeyCode_All(index, keyBytes);
            WriteWriteActionPoint(keyFlag);
        }

        #endregion
        #region 数据包
        /// <summary>
        /// 数据包 按键
        /// </summary>
        /// <param name="mdata"></param>
        internal void WriteWriteActionPoint(byte[] mdata)
        {
            // The same tag carries both the full point tables and single key-change packets, each
            // Base64-encoded.
            string msg = Convert.ToBase64String(mdata);
            Locator.Current.GetService<MessageBus>(this.CurrentDeviceClient.Device.DevicePath).SendMessage(msg, "WriteWriteActionPoint");
        }
        #endregion
        #region 游戏模式
        internal void SetGameModeDisableWin(bool disabled)
        {
            byte win = disabled ? (byte)0x01 : (byte)0x00;
            if (this.GameMode[2] != win)
            {
                this.GameMode[2] = win;
                WriteGameModePacket(GetGameModePacket());
            }

        }

        internal void SetGameModeDisableAltTab(bool disabled)
        {

            byte alt_tab = disabled ? (byte)0x01 : (byte)0x00;
            if (this.GameMode[3] != alt_tab)
            {
                this.GameMode[3] = alt_tab;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableAltF4(bool disabled)
        {
            byte alt_f4 = disabled ? (byte)0x01 : (byte)0x00;
            if (this.GameMode[4] != alt_f4)
            {
                this.GameMode[4] = alt_f4;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableShiftTab(bool disabled)
        {
            byte shift_tab = disabled ? (byte)0x01 : (byte)0x00;
            if (this.GameMode[5] != shift_tab)
            {
                this.GameMode[5] = shift_tab;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableEJ(bool disabled)
        {
            byte ej = disabled ? (byte)0x01 : (byte)0x00;
            if (this.GameMode[6] != ej)
            {
                this.GameMode[6] = ej;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableChange(bool disabled)
        {
            byte change = disabled ? (byte)0x01 : (byte)0x00;
            if (this.GameMode[7] != change)
            {
                this.GameMode[7] = change;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableNotChange(bool disabled)
        {
            byte not_change = disabled ? (byte)0x01 : (byte)0x00;
            if (this.GameMode[8] != not_change)
            {
                this.GameMode[8] = not_change;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableCapsLock(bool disabled)
        {
            byte caps_lock = disabled ? (byte)0x01 : (byte)0x00;
            if (this.GameMode[9] != caps_lock)
            {
                this.GameMode[9] = caps_lock;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableROMA(bool disabled)
        {
            byte roma = disabled ? (byte)0x01 : (byte)0x00;
            if (this.GameMode[10] != roma)
            {
                this.GameMode[10] = roma;
                WriteGameModePacket(GetGameModePacket());
            }

        }

        internal void SetGameModeEnable(bool enable)
        {
            // Only changes the in-memory byte; no packet is sent, unlike the other game-mode
            // setters.
            this.GameMode[1] = enable ? (byte)0x01 : (byte)0x00;
        }
        internal Boolean GetGameModelEnable()
        {
            return this.GameMode[1] != (byte)0;
        }
        internal void ToggleGameMode()
        {
            SetGameModeEnable(!GetGameModelEnable());
        }
        #endregion



        #endregion
        public string GetPointData(byte mdata)
        {
            // Tenths to a one-decimal string, for example 5 gives "0.5"; the decimal separator
            // comes from the current culture.
            return (mdata * 0.1).ToString("f1");
        }
        public byte SetPointData(string mdata)
        {
            // "0.35" parses to 3.5, and Convert.ToInt16 rounds half to even, giving 4; the culture
            // must match the one used by GetPointData.
            int sPoint = Convert.ToInt16(Convert.ToDouble(mdata) * 10);
            // The hex round-trip gives back the same number for 0 to 255; larger or negative
            // values make Convert.ToByte throw OverflowException.
            return Convert.ToByte(sPoint.ToString("x2"), 16);
        }
        /// <summary>
        /// 设置本键值
        /// </summary>
        /// <param name="mdata"></param>
        /// <param name="mbyte"></param>
        /// <param name="mCurr_list"></param>
        /// <returns></returns>
        private byte[] SetArrayData(byte[] mdata, byte mbyte, List<int> mCurr_list)
        {
            // Changes the passed array in place and returns that same array.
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
        /// 获取当前触发点或者释放点
        /// </summary>
        /// <param name="mdata"></param>
        /// <returns></returns>
        private byte GetArrayData(byte[] mdata)
        {
            // Returns the first value that more than 20 listed slots share, or 0 when none does;
            // for example, 80 slots at 3 and 6 slots at 10 give 3.
            byte mdByte = 0x00;
            List<byte> item = new List<byte>();
            foreach (var index in mKeyIndexList)
            {
                item.Add(mdata[index]);

            }
            /* 判断重复出现频率最高值，需要剔除本键 
             * 目前用了一个硬办法，出现次数大于20就认定是基本按键点位
             * 目前统计到键盘上多按键设置诸如设置90键，Caps就按照10毫米设置，其他按90设置，因此判断阈值不能过大*/
            foreach (var mBtye in item)
            {
                // Counting is repeated for each element, so the cost grows with the square of the
                // list length.
                if (item.Count(p => p == mBtye) > 20)
                {
                    return (byte)mBtye;
                }
            }
            return mdByte;
        }
        private byte GetArrayData(byte[] mdata, List<int> mCurr_list)
        {
            byte mdByte = 0x00;
            // Returns the value of the first listed slot that is not in mCurr_list, or 0 when
            // every slot is excluded.
            foreach (var index in mKeyIndexList)
            {
                if (!mCurr_list.Contains(index))
                {
                    return mdata[index];
                }
            }
            return mdByte;
        }



        /* 当前单独按键所承载的是一个24字节的控制，按键值定位对应块
         */
        public byte[] GetActionKey_Curr(int keyIndex)
        {
            // Returns a copy of the first 24-byte record whose byte 0 equals keyIndex, or null;
            // with keyIndex 0, any zero-filled record matches.
            byte[] mBytes = new byte[24];
            bool exist = false;
            int blockSize = Action_KeySet_Curr.Length / 24;
            for (int i = 0; i < blockSize; i++)
            {
                if (Action_KeySet_Curr[i * 24] == keyIndex)
                {
                    exist = true;
                    Array.Copy(Action_KeySet_Curr, i * 24, mBytes, 0, 24);
                    break;
                }
            }
            if (exist)
            {
                return mBytes;
            }
            return null;
        }

        public byte[] GetKeySet_Two(int keyIndex)
        {
            byte[] mBytes = new byte[12];
            // Strips the packet headers first, so keyIndex 1 reads payload bytes 12 to 23; index
            // 20 reads the zero tail and larger indices make Array.Copy throw.
            Array.Copy(SetData(Action_KeyCode_All), keyIndex * 12, mBytes, 0, 12);
            return mBytes;
        }
        public byte[] SetData(byte[] mBytes)
        {
            byte[] bytes = new byte[mBytes.Length];
            // The output has the input's length, so 256 bytes give 240 payload bytes followed by
            // 16 zeros; a trailing partial chunk is dropped.
            int blockSize = mBytes.Length / 64;
            for (int i = 0; i < blockSize; i++)
            {
                Array.Copy(mBytes, 4 + i * 64, bytes, i * 60, 60);
            }
            return bytes;
        }
       
        /* 用于定位动过的按键
         * Profile.Action_KeySet_Curr
         * 46 01 0F 00                        F
         * 00 02 0F 00 01 0F 00 00 00 00 00   F -> 7
         * 01 1E 0d 00 01 00 00 00 00 00 26 02 F -> A
         */
        public void UpdateCurr_ChangeList()
        {
            this.mActionKey2_ChangeList.Clear();
            this.mTriggerPoint_ChangeList.Clear();
            this.mResetPoint_ChangeList.Clear();
            // The step is 24 (23 plus 1), so n always lands on the start of a record; 1704 bytes
            // give 71 records.
            for (int n = 0; n < Action_KeySet_Curr.Length; n+= 23,n++)
            {
                int index = Action_KeySet_Curr[n];
                // A record whose key index is 0 counts as empty, so the zero-filled default block
                // adds nothing.
                if(index !=0)
                {
                    if (Action_KeySet_Curr[n+1] == (byte)0x01 && !mActionKey2_ChangeList.Contains(index))
                    {
                        this.mActionKey2_ChangeList.Add(index);
                    }
                    if (Action_KeySet_Curr[n+14] == (byte)0x01 && !mTriggerPoint_ChangeList.Contains(index))
                    {
                        this.mTriggerPoint_ChangeList.Add(index);
                    }
                    if (Action_KeySet_Curr[n+17] == (byte)0x01 && !mResetPoint_ChangeList.Contains(index))
                    {
                        this.mResetPoint_ChangeList.Add(index);
                    }
                }
            }
            // Keys whose stored point already differs from the profile-wide one are also treated
            // as changed, so bulk setters keep their individual values.
            foreach (var item in mKeyIndexList)
            {
                if (this.Action_TriggerPoint1_All[item] != this.TriggerPoint1 && !mTriggerPoint_ChangeList.Contains(item))
                {
                    this.mTriggerPoint_ChangeList.Add(item);
                }
                if (this.Action_ResetPoint_All[item] != this.ResetPoint && !mResetPoint_ChangeList.Contains(item))
                {
                    this.mResetPoint_ChangeList.Add(item);
                }
            }
        }
        /// <summary>
        /// 获得可用的TC编号
        /// </summary>
        /// <returns></returns>
        public int GetTriggerCode()
        {
            int key = 0;
            List<byte> list = new List<byte>();
            // Matrix entries are [value, type] pairs; entries of type 0x0E or 0x0F collect their
            // value, except the pair at byte offset 0xF0 (entry 120).
            for (int i = 0; i < 160; i++)
            {
                byte code = KeyActions.Matrix[key + 1];
                if (code == 0x0E || code == 0x0F)
                {
                    if (key != 0xF0)
                    {
                        list.Add(KeyActions.Matrix[key]);
                    }
                }
                key += 2;
            }
            // With 20 or more such entries in use, -1 means no number is free.
            if (list.Count >= 20)
            {
                return -1;
            }
            int n = 0;
            // Returns the first gap in the sorted list, for example {0, 1, 3} gives 2 and {0, 1,
            // 2} gives 3.
            list.Sort();
            foreach (var i in list)
            {
                if (n != i)
                {
                    return n;
                }
                n++;
            }
            return n;
        }
        /// <summary>
        /// 获得TC次数
        /// </summary>
        /// <returns></returns>
        public int GetTriggerCode_Count()
        {
            int count = 0;
            int key = 0;
            for (int i = 0; i < 160; i++)
            {
                // Counts every pair of type 0x0E or 0x0F, including the one at offset 0xF0 that
                // GetTriggerCode skips.
                byte code = KeyActions.Matrix[key + 1];
                if (code == 0x0E || code == 0x0F)
                {
                    count++;
                }
                key += 2;
            }
            return count;
        }


        public void SetAction_KeyCode_All(int index, byte[] keyBytes)
        {
            // Each 64-byte packet holds five 12-byte keys after a 4-byte header; index 7 gives
            // (1+1)*4 + 84 = 92, which is packet 1, slot 2.
            int key = (index / 5 + 1) * 4 + index * 12;
            int n = 0;
            // Bytes past the twelfth spill into the next key's slot, since nothing limits the
            // length of keyBytes.
            foreach (byte keyByte in keyBytes)
            {
                this.Action_KeyCode_All[key + n] = keyByte;
                n++;
            }
        }
    }
}

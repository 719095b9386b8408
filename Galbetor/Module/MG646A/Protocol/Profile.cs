/*
 * Holds one device profile decoded from a fixed-layout byte packet, and turns edits back into that
 * packet. The constructor calls Parse, which fills the key matrix, the five DPI option pairs, the
 * report rates, the sensor and battery bytes and a Lighting block. Parse also builds DeviceMatrix,
 * the button actions, and decodes the macro streams. Nearly every setter follows the same order:
 * change a field, rebuild the whole packet and macro list with GetRawPacket, store both in the
 * shared ProfileRaw, and raise its Updata callback. Most setters then post a named message on the
 * device's MessageBus. SetAction checks the left-button count before DoSetAction encodes the new
 * button action.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media;
using ReactiveUI;
using Splat;
using Newtonsoft.Json.Linq;
using System.Linq;
using Galbetor.UI;
using Galbetor.UI.Macro;
using Galbetor.Database.Macro;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.Service;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.Database.Macro.Interface;
using Galbetor.Module.MG646A.Protocol.Layout.Mutation;
using Galbetor.Module.KG828UR.Protocol.Layout.Mutation;
using NLog;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.Module.Common.KeyboardMouse;
using DPITable = Galbetor.Module.MG622AB.Protocol.DPITable;

namespace Galbetor.Module.MG646A.Protocol
{
    /// <summary>
    /// The fields are public and mutable. GetRawPacket writes them in the same order that Parse
    /// reads them, so a new field must be added to both at the same position.
    /// </summary>
    public class Profile
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Thirty bytes starting at packet offset 2. They are written back at the same length.
        /// </summary>
        public byte[] Name;
        /// <summary>
        /// Ten 5-byte entries, one for each button offset 0–9. WriteKeyActionPacket replaces an
        /// entry by index.
        /// </summary>
        public List<byte[]> KeyMatrix;
        /// <summary>
        /// Five DPI levels, each a pair of ushort table indices, with the first used as X.
        /// BinaryReader and BinaryWriter both handle them low byte first.
        /// </summary>
        public List<ushort[]> PerformanceOptions;

        /// <summary>
        /// Wired report-rate byte. SetReportRate writes 0x08, 0x04, 0x02 or 0x00 for indices 0–3.
        /// </summary>
        public byte PerformanceReportRate;
        /// <summary>
        /// Wireless report-rate byte. It is 0x00 when the packet is too short to carry it.
        /// </summary>
        public byte PerformanceReportRate_W;
        public byte PerformanceCurrentDPI;
        public byte PerformanceDefaultDPI;
        /// <summary>
        /// Stored as the level count minus one. GetPerformanceOptionsCount adds the one back.
        /// </summary>
        public byte PerformanceOptionsCount;
        /// <summary>
        /// Six raw bytes that are only kept so they can be written back.
        /// </summary>
        public List<byte> PerformanceLockXY;
        public byte SurfacePixThresh;    // minimal count of track pixels
        public byte SurfaceMinSq;        // minimal inflection determine threshold
        public byte UnusedAcc;
        public byte UnusedLightness;     // unused
        public byte UnusedSleep;
        /// <summary>
        /// Kept in memory only. GetRawPacket does not write it, and SetLightingSpeed does not
        /// rebuild the packet.
        /// </summary>
        public byte PerformanceLightingSpeed = 0x02;
        public Lighting LightingChannelParam;

        private readonly PrimitiveDevice Device;

        /// <summary>
        /// Hardware profile slot. MacroIdMap.GetMacroId combines it with a button offset to form
        /// macro IDs.
        /// </summary>
        public readonly byte ProfileHardwareIndex;
        /// <summary>
        /// Parsed button actions. GetRawPacket scans this set for MacroAction entries, so it
        /// decides which macro blobs are produced.
        /// </summary>
        public ISet<IDeviceButtonAction> DeviceMatrix;
        /// <summary>
        /// Two leading packet bytes that are echoed back unchanged.
        /// </summary>
        private byte[] Reserved1;
        public byte LightNoOff;
        public byte LightType;
        public bool IsWireMode;
        /// <summary>
        /// Forced to 1 by Parse when the byte read is above 2.
        /// </summary>
        public byte ChargeBatteryMode;

        /// <summary>
        /// Shared record that receives every rebuilt packet and macro list. Its Updata callback is
        /// raised after each update.
        /// </summary>
        private ProfileRaw ProfileRaw;
        /// <summary>
        /// Number of buttons mapped to the mouse button with scancode 0x00. SetAction uses it to
        /// keep at least one such button.
        /// </summary>
        private int LeftButtonCount;
        private DeviceClient CurrentDeviceClient;

        /// <summary>
        /// Writes the fields in Parse order and collects the macro blobs. Offset 102 holds the
        /// wired rate in wired mode and the wireless rate otherwise. Both rates are appended again
        /// after the lighting block, wireless first, so re-parsing a long enough packet restores
        /// each one. Macro blobs use the storage form of ConvertMacro: the macro ID followed by the
        /// action bytes.
        /// </summary>
        public (byte[], List<byte[]>) GetRawPacket()
        {
            var sMS = new MemoryStream();
            var writer = new BinaryWriter(sMS);

            writer.Write(Reserved1);
            writer.Write(Name);

            foreach (var k in KeyMatrix)
            {

                writer.Write(k);
            }

            foreach (var p in PerformanceOptions)
            {
                // Index 0 is written first. BinaryWriter writes each ushort low byte first, which
                // matches ReadUInt16 in Parse.
                var p_h = p[0];
                var p_l = p[1];

                writer.Write(p_h);
                writer.Write(p_l);
            }

            if (IsWireMode)
            {
                writer.Write(PerformanceReportRate);
            }
            else
            {
                writer.Write(PerformanceReportRate_W);
            }

            writer.Write(PerformanceCurrentDPI);
            writer.Write(PerformanceDefaultDPI);
            writer.Write(PerformanceOptionsCount);

            foreach (var d in PerformanceLockXY)
            {
                writer.Write(d);
            }

            writer.Write(SurfacePixThresh);
            writer.Write(SurfaceMinSq);
            writer.Write(UnusedAcc);
            writer.Write(ChargeBatteryMode);
            writer.Write(UnusedSleep);

            // Lighting encodes its own block. The two trailing rate bytes are written right after
            // it.
            var param = LightingChannelParam.GetPacketRaw();

            writer.Write(param);

            writer.Write(PerformanceReportRate_W);
            writer.Write(PerformanceReportRate);


            // 宏数据
            List<byte[]> macroData = new List<byte[]>();

            // Only buttons whose current action is a MacroAction produce macro data. Every other
            // action is already encoded in its KeyMatrix entry.
            foreach (var item in DeviceMatrix)
            {
                var position = MG646ALayoutKeyboard.GetDefaultPosition(item.DefaultAction);

                switch (item.CurrentAction)
                {
                    case MacroAction action:
                        macroData.Add(ConvertMacro(position.DeviceOffset, action, false));
                        break;
                    default:
                        break;
                }

            }

            // GetBuffer returns the stream's whole internal array, which can be longer than what
            // was written. Taking Length bytes trims it.
            return (
                sMS.GetBuffer().Take((int)sMS.Length).ToArray(),
                macroData
                );
        }




        /// <summary>
        /// ProfileRaw, Device and CurrentDeviceClient must be set before Parse runs. Parse hands
        /// Device and ProfileRaw to Lighting, and its macro branch builds MacroAction from
        /// CurrentDeviceClient.
        /// </summary>
        public Profile(DeviceClient device, ProfileRaw profile_raw, int profile_index)
        {
            LeftButtonCount = 0;
            ProfileRaw = profile_raw;

            var reader = new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket));

            ProfileHardwareIndex = (byte)profile_index;

            CurrentDeviceClient = device;
            Device = device.Device;

            // Any failure reading the deviceMode extra, such as a missing key or an unconvertible
            // value, falls back to wired mode.
            try
            {
                IsWireMode = Device.Extra["deviceMode"].ToObject<bool>();
            }
            catch (Exception)
            {
                //Ignore
                IsWireMode = true;
            }

            Parse(reader, profile_raw.ProfileMacroData, device.CurrentMacroManager as MacroManager);
        }



        /// <summary>
        /// Returns the DPI for the X index of the given level. For example, an option pair {n, n}
        /// yields Index2DPI[n].
        /// </summary>
        public int GetDPIOptionX(int index)
        {
            return DPITable.Index2DPI[PerformanceOptions[index][0]];

        }

        /// <summary>
        /// Writes the same table index to X and Y, so both axes share one DPI. Unlike the other
        /// setters, it sends the device message before rebuilding the stored packet.
        /// </summary>
        public void SetDPIOptionX(int index, int DPI)
        {
            PerformanceOptions[index][0] = DPITable.DPI2Index[DPI];
            PerformanceOptions[index][1] = DPITable.DPI2Index[DPI];
            Locator.Current.GetService<MessageBus>(Device.DevicePath)
                       .SendMessage((index, (int)PerformanceOptions[index][0], (int)PerformanceOptions[index][0]), "WritePerformanceValuePacket");

            var raw = GetRawPacket();
            ProfileRaw.ProfileRawPacket = raw.Item1;
            ProfileRaw.ProfileMacroData = raw.Item2;

            ProfileRaw.Updata?.Invoke();
            
        }

        /// <summary>
        /// Lighting changes its own state first, so the rebuilt packet includes the new effect. No
        /// device message is sent here.
        /// </summary>
        public void SetLightingEffect(byte channel, int effect,Color c, Color c_alt, int speed)
        {
            LightingChannelParam.SetLightingEffect(channel, effect,c, c_alt,  speed);

            var (bytes, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = bytes;
            ProfileRaw.ProfileMacroData = macros;

            ProfileRaw.Updata?.Invoke();
        }

        /// <summary>
        /// Maps the wired rate byte to a UI index, the inverse of SetReportRate. For example, 0x04
        /// gives 1. Any other byte gives -1.
        /// </summary>
        public int GetReportRate()
        {
            switch (PerformanceReportRate)
            {
                case 0x00:
                    //8000
                    return 3;
                case 0x02:
                    //4000
                    return 2;
                case 0x04:
                    //2000
                    return 1;
                case 0x08:
                    //1000
                    return 0;
                default:
                    break;
            }

            return -1;
        }

        //wireless
        public int GetReportRate_W()
        {
            // Only 0x00 and 0x08 are recognised for the wireless byte. Any other value, including
            // 0x04 or 0x02, gives -1.
            switch (PerformanceReportRate_W)
            {
                case 0x00:
                    return 3;
                case 0x08:
                    return 0;
                default:
                    break;
            }

            return -1;
        }

        public int GetLightingSpeed()
        {
            return PerformanceLightingSpeed;
        }

        internal int GetChargeBatteryMode()
        {
            return ChargeBatteryMode;
        }
        /// <summary>
        /// Rebuilds and publishes the packet first, then sends the mode under
        /// WriteChargeBatteryModePacket.
        /// </summary>
        private void WriteChargeBatteryModePacket(int intChargeBatteryMode)
        {

            var (bytes, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = bytes;
            ProfileRaw.ProfileMacroData = macros;

            ProfileRaw.Updata?.Invoke();

            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath)
                       .SendMessage(intChargeBatteryMode, "WriteChargeBatteryModePacket");
        }

        /// <summary>
        /// Converts a UI index to the rate byte; for example, index 2 gives 0x02. An index outside
        /// 0–3 leaves value at 0, which is the same byte as index 3. The device receives the rate
        /// byte, not the index.
        /// </summary>
        public void SetReportRate(int index)
        {
            int value = 0;
            switch (index)
            {
                case 0x00:
                    //1000
                    value = 0x08;
                    break;
                case 0x01:
                    //2000
                    value = 0x04;
                    break;
                case 0x02:
                    //4000
                    value = 0x02;
                    break;
                case 0x03:
                    //8000
                    value = 0x00;
                    break;
                default:
                    break;
            }

            PerformanceReportRate = (byte)value;

            var (bytes, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = bytes;
            ProfileRaw.ProfileMacroData = macros;

            ProfileRaw.Updata?.Invoke();

            Locator.Current.GetService<MessageBus>(Device.DevicePath)
                       .SendMessage(value, "WriteReportRatePacket");
        }

        /// <summary>
        /// Uses the same index-to-byte table as SetReportRate but stores into the wireless byte. It
        /// sends the same message name as the wired setter.
        /// </summary>
        public void SetReportRate_W(int index)
        {
            int value = 0;
            switch (index)
            {
                case 0x00:
                    value = 0x08;
                    break;
                case 0x01:
                    value = 0x04;
                    break;
                case 0x02:
                    value = 0x02;
                    break;
                case 0x03:
                    value = 0x00;
                    break;
                default:
                    break;
            }

            PerformanceReportRate_W = (byte)value;

            var (bytes, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = bytes;
            ProfileRaw.ProfileMacroData = macros;

            ProfileRaw.Updata?.Invoke();

            Locator.Current.GetService<MessageBus>(Device.DevicePath)
                       .SendMessage(value, "WriteReportRatePacket");
        }

        public void SetLightingSpeed(int value)
        {
            // Only the field changes; no packet rebuild and no device message follow.
            PerformanceLightingSpeed = (byte)value;
        }

        /// <summary>
        /// The index is truncated to a byte, so 258 becomes 2, and that byte is what gets stored
        /// and sent.
        /// </summary>
        internal void SetChargeBatteryMode(int index)
        {
            byte value = (byte)index;
            ChargeBatteryMode = value;

            var getValue = System.Convert.ToUInt16(ChargeBatteryMode);
            WriteChargeBatteryModePacket(getValue);
        }

        /// <summary>
        /// Refreshes the stored packet through the helper below, then tells the device which DPI
        /// level is active.
        /// </summary>
        public void SetPerformanceActiveIndex(int active)
        {
            SetPerformanceActiveIndexWithoutNotifiyDevice(active);

            
            Locator.Current.GetService<MessageBus>(Device.DevicePath)
                       .SendMessage((int)PerformanceCurrentDPI, "WriteDPIActiveIndexPacket");
        }

        /// <summary>
        /// Truncates active to a byte and refreshes ProfileRaw without sending any device message.
        /// </summary>
        public void SetPerformanceActiveIndexWithoutNotifiyDevice(int active)
        {
            PerformanceCurrentDPI = (byte)active;

            var (bytes, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = bytes;
            ProfileRaw.ProfileMacroData = macros;

            ProfileRaw.Updata?.Invoke();
        }

        /// <summary>
        /// The device receives count minus one. For example, count 3 stores and sends 2.
        /// </summary>
        public void SetPerformanceOptionsCount(int count)
        {
            PerformanceOptionsCount = (byte)(count - 1);


            var (bytes, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = bytes;
            ProfileRaw.ProfileMacroData = macros;

            ProfileRaw.Updata?.Invoke();

            Locator.Current.GetService<MessageBus>(Device.DevicePath)
                       .SendMessage((int)PerformanceOptionsCount, "WriteDPIMaxLevelPacket");
        }
        public int GetPerformanceOptionsCount()
        {
            return PerformanceOptionsCount + 1;
        }

        /// <summary>
        /// Packs both sensor bytes into one value, with the threshold in the high byte. For
        /// example, 0x12 and 0x34 give 0x1234.
        /// </summary>
        public int GetSurfaceValue()
        {
            return (SurfacePixThresh << 8) | SurfaceMinSq;
        }

        /// <summary>
        /// Inverse of GetSurfaceValue: only the low 16 bits of v are used, so 0x1234 sets 0x12 and
        /// 0x34.
        /// </summary>
        public void SetSurfaceValue(int v)
        {
            SurfacePixThresh = (byte)(v >> 8);
            SurfaceMinSq = (byte)v;

            var (bytes, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = bytes;
            ProfileRaw.ProfileMacroData = macros;

            ProfileRaw.Updata?.Invoke();
        }

        /// <summary>
        /// Reads ten 5-byte button entries and matches entry i to the layout position whose
        /// DeviceOffset is i. Entries starting with 0xf2 are macros: their second byte selects the
        /// macro blob with the same first byte. Other entries are resolved through
        /// MouseActionTable, and entries mapped to the left button are counted.
        /// </summary>
        private void ParseKeyMatrix(BinaryReader reader, List<byte[]> macros, MacroManager macroManager)
        {

            // The set is replaced, not cleared, each time the matrix is parsed.
            DeviceMatrix = new HashSet<IDeviceButtonAction>();

            for (var i = 0; i < 10; i++)
            {
                var rmb = reader.ReadBytes(5);

                KeyMatrix.Add(rmb);

                var position = MG646ALayoutKeyboard.KeyMatrix.FirstOrDefault(x => x.DeviceOffset == i);

                if (rmb[0] == 0xf2)
                {
                    //macro
                    var macro = macros.FirstOrDefault(s => s[0] == rmb[1]);

                    // A missing blob is logged and replaced by a one-byte array holding only the
                    // ID. That array decodes to an empty action list.
                    if (macro == null)
                    {
                        Logger.Fatal("Cannot get the macro data of {0} in mg646a", i);
                        macro = new byte[] { rmb[1] };
                    }

                    // Skips the leading macro ID. The rest is a stream of opcode bytes, each
                    // followed by its operands.
                    var macroReader = new BinaryReader(new MemoryStream(macro, 1, macro.Length - 1));

                    var raw_actions = new List<IMacroAction>();

                    while (true)
                    {

                        // ReadBytes returns an empty array at the end of the stream, which ends
                        // the loop.
                        var macro_type = macroReader.ReadBytes(1);

                        if (macro_type.Length == 0)
                        {
                            break;
                        }

                        var mc = macro_type[0];

                        byte keyboardKeycode;
                        byte mouseKeyCode;

                        // An unlisted opcode adds no action, and the next byte is read as a new
                        // opcode.
                        switch (mc)
                        {
                            case 0x01:
                                //add interval action
                                try
                                {
                                    // The interval is two bytes, high byte first. On a
                                    // little-endian host the Reverse turns 0x01 0x2C into 300,
                                    // mirroring ConvertMacro.
                                    raw_actions.Add(new MacroIntervalAction()
                                    {
                                        Interval = BitConverter.ToUInt16(macroReader.ReadBytes(2).Reverse().ToArray(), 0)
                                    });
                                }
                                catch (ArgumentException)
                                {
                                    //Set a 0 ms interval if error
                                    raw_actions.Add(new MacroIntervalAction()
                                    {
                                        Interval = 0
                                    });
                                }


                                break;
                            case 0x02:
                                //add press key action

                                keyboardKeycode = macroReader.ReadByte();

                                // The stream carries one keyboard code byte, converted here with
                                // ConvertToPS2Set1. ConvertMacro converts it back with
                                // ConvertToUSBHID.
                                raw_actions.Add(new MacroPressKeyboardAction()
                                {
                                    Scancode = Galbetor.Scancode.Table.Scancode.ConvertToPS2Set1(new byte[] { keyboardKeycode })
                                });


                                break;
                            case 0x03:
                                //add release key action

                                keyboardKeycode = macroReader.ReadByte();

                                raw_actions.Add(new MacroReleaseKeyboardAction()
                                {
                                    Scancode = Galbetor.Scancode.Table.Scancode.ConvertToPS2Set1(new byte[] { keyboardKeycode })
                                });


                                break;

                            case 0x04:
                                //add press mouse button action


                                mouseKeyCode = macroReader.ReadByte();

                                // Mouse button codes go through ConvertMacroMouseButton here.
                                // ConvertMacro maps them back through MacroMouseButtonMap.
                                raw_actions.Add(new MacroPressMouseButtonAction()
                                {
                                    Scancode = MouseActionTable.ConvertMacroMouseButton(mouseKeyCode)
                                });


                                break;

                            case 0x05:
                                //add release mouse button action

                                mouseKeyCode = macroReader.ReadByte();

                                raw_actions.Add(new MacroReleaseMouseButtonAction()
                                {
                                    Scancode = MouseActionTable.ConvertMacroMouseButton(mouseKeyCode)
                                });


                                break;
                            case 0x08:
                                //add mouse wheel up action

                                raw_actions.Add(new MacroMouseWheelUpAction());

                                break;

                            case 0x09:
                                raw_actions.Add(new MacroMouseWheelDownAction());

                                break;
                        }


                    }

                    // The decoded actions are handed to the macro manager, and its result becomes
                    // the button's macro data. The raw 5-byte entry is kept inside the
                    // MacroAction.
                    var macroActionSequence = macroManager.FindByMacroActionSequence(raw_actions);

                    DeviceButtonAction currentButton = new DeviceButtonAction(position.DeviceOffset, new MacroAction(CurrentDeviceClient.CurrentMacroManager as MacroManager, rmb, macroActionSequence, null), position.KeyAction);

                    DeviceMatrix.Add(currentButton);

                }
                else
                {
                    KBAction a;

                    // An entry starting with 0xFE is looked up as a keyboard action by bytes 1 and
                    // 2. If none is found, a KBAction is built from byte 1. The action and its raw
                    // entry are added to the static KeyMatrixMap only if that action is not
                    // already a key there.
                    if (rmb[0] == 0xFE && rmb.Length == 5)
                    {

                        a = (KBAction)KeyboardActionTable.GetKeyMatrixAction(new byte[] { rmb[1], rmb[2] });

                        if (a == null)
                        {

                            a = new KBAction(new byte[] { rmb[1] }, true);
                        }

                        if (!MouseActionTable.KeyMatrixMap.Keys.Contains(a))
                        {
                            MouseActionTable.KeyMatrixMap.Add(a, rmb);
                        }
                    }

                    var mouseBaseAction = MouseActionTable.GetKeyMatrixAction(rmb);

                    // A left-button mapping is a MouseButtonAction with scancode 0x00. Each one
                    // found adds one to LeftButtonCount.
                    if (mouseBaseAction is MouseButtonAction m && m.Scancode == 0x00)
                    {
                        LeftButtonCount++;
                    }


                    DeviceButtonAction currentButton = new DeviceButtonAction(position.DeviceOffset, mouseBaseAction, position.KeyAction);

                    DeviceMatrix.Add(currentButton);
                }

            }
        }

        /// <summary>
        /// Reads the packet in a fixed order: 2 reserved bytes, 30 name bytes, 50 key matrix bytes
        /// and 20 DPI bytes. Then come single bytes from offset 102 (rate, current DPI, default
        /// DPI, option count), six lock bytes at 106–111, sensor bytes at 112–113 and bytes at
        /// 114–116. The lighting block starts at 117, followed by the optional rate bytes.
        /// </summary>
        private void Parse(BinaryReader reader, List<byte[]> macros, MacroManager macroManager)
        {
            Reserved1 = reader.ReadBytes(2);

            Name = reader.ReadBytes(30);

            KeyMatrix = new List<byte[]>();
            ParseKeyMatrix(reader, macros, macroManager);

            PerformanceOptions = new List<ushort[]>();
            for (var i = 0; i < 5; i++)
            {
                PerformanceOptions.Add(new ushort[2]{
                    reader.ReadUInt16(),
                    reader.ReadUInt16()
                });
            }

            PerformanceReportRate = reader.ReadByte();
            PerformanceCurrentDPI = reader.ReadByte();
            PerformanceDefaultDPI = reader.ReadByte();
            PerformanceOptionsCount = reader.ReadByte();

            PerformanceLockXY = new List<byte>();
            for (var i = 0; i < 6; i++)
            {
                PerformanceLockXY.Add(reader.ReadByte());
            }

            SurfacePixThresh = reader.ReadByte();
            SurfaceMinSq = reader.ReadByte();

            UnusedAcc = reader.ReadByte();

            ChargeBatteryMode = reader.ReadByte();

            // Out-of-range modes are forced to 1, so a freshly parsed mode is always 0, 1 or 2.
            if (ChargeBatteryMode > 2)
            {
                ChargeBatteryMode = 1;
            }

            UnusedSleep = reader.ReadByte();

            // Lighting consumes its block from the same reader. The optional rate bytes follow it.
            LightingChannelParam = new Lighting(Device, reader, ProfileRaw);

            // A packet of 129 bytes or fewer has no wireless byte, and the wireless rate defaults
            // to 0x00.
            if (reader.BaseStream.Length > 129)
            {
                PerformanceReportRate_W = reader.ReadByte();
            }
            else
            {
                PerformanceReportRate_W = 0x00;
            }

            // When present, this byte overrides the rate read at offset 102. When absent, that
            // earlier value stays.
            if (reader.BaseStream.Length > 130)
            {
                PerformanceReportRate = reader.ReadByte();
            }

        }

        /// <summary>
        /// Encodes a macro in one of two forms. The device form is a 5-byte key entry (0xf2, macro
        /// ID, three zeros), 27 zero bytes, a repeat byte of 0 and a two-byte delay of 0, so the
        /// actions start at byte 35. The storage form (for_device false) is the macro ID followed
        /// by the actions, which is what ParseKeyMatrix reads.
        /// </summary>
        internal byte[] ConvertMacro(int button_offset, MacroAction m, bool for_device = true)
        {
            var data = new byte[27];
            byte repeat = 0;
            var dealy = BitConverter.GetBytes((short)0).Reverse();



            var raw = new List<byte>();

            // The same ID appears in both forms and links the key entry to its blob.
            byte macroID = MacroIdMap.GetMacroId(ProfileHardwareIndex, button_offset);

            if (for_device)
            {
                raw.AddRange(new byte[5] { 0xf2, macroID, 0x00, 0x00, 0x00 });

                raw.AddRange(data);
                raw.Add(repeat);
                raw.AddRange(dealy);
            }
            else
            {
                raw.Add(macroID);
            }


            foreach (var item in m.MacroData.MacroActionSequence)
            {
                switch (item)
                {
                    case MacroReleaseKeyboardAction r_keyboard:

                        // Only the first byte of the USB HID code is kept.
                        byte[] s = Galbetor.Scancode.Table.Scancode.ConvertToUSBHID(r_keyboard.Scancode);
                        raw.Add(0x03);
                        raw.Add(s[0]);

                        break;
                    case MacroPressKeyboardAction p_keyboard:

                        byte[] sc = Galbetor.Scancode.Table.Scancode.ConvertToUSBHID(p_keyboard.Scancode);
                        raw.Add(0x02);
                        raw.Add(sc[0]);

                        break;

                    case MacroIntervalAction action:

                        raw.Add(0x01);
                        // Written high byte first; for example, 300 becomes 0x01 0x2C.
                        var interval = BitConverter.GetBytes((short)action.Interval).Reverse().ToArray();
                        raw.AddRange(interval);
                        break;

                    case MacroPressMouseButtonAction p_mouse:

                        raw.Add(0x04);
                        raw.Add(MouseActionTable.MacroMouseButtonMap[p_mouse.Scancode]);

                        break;
                    case MacroReleaseMouseButtonAction r_mouse:
                        raw.Add(0x05);
                        raw.Add(MouseActionTable.MacroMouseButtonMap[r_mouse.Scancode]);

                        break;
                    case MacroMouseWheelUpAction _:

                        raw.Add(0x08);

                        break;

                    case MacroMouseWheelDownAction _:

                        raw.Add(0x09);

                        break;


                }
            }

            return raw.ToArray();
        }

        /// <summary>
        /// Encodes the new action, updates the matching DeviceMatrix entry and writes the key
        /// entry. r.CurrentAction is set before WriteKeyActionPacket because the GetRawPacket call
        /// inside it builds macro blobs from DeviceMatrix. That way a new macro is included and a
        /// replaced macro is dropped. A macro without a sequence, or any unlisted action type,
        /// changes nothing.
        /// </summary>
        internal void DoSetAction(IDeviceButtonAction current, IBareButtonAction f)
        {

            var position = MG646ALayoutKeyboard.GetDefaultPosition(current.DefaultAction);

            // Finds the stored entry whose default action equals the layout position's action.
            // Both that entry and current receive the new action.
            var r = DeviceMatrix.FirstOrDefault(x => x.DefaultAction.Equals(position.KeyAction));

            var id = MacroIdMap.GetMacroId(ProfileHardwareIndex, position.DeviceOffset);



            switch (f)
            {
                case MacroAction macroAction when macroAction.MacroData.MacroActionSequence != null:

                    var macroData = ConvertMacro(position.DeviceOffset, macroAction);

                    r.CurrentAction = f;

                    WriteKeyActionPacket(macroData, position.DeviceOffset);

                    current.CurrentAction = f;
                    break;

                case MouseButtonAction m:

                    var mouseData = MouseActionTable.GetKeyMatrixRaw(m);
                    
                    r.CurrentAction = f;
                    WriteKeyActionPacket(mouseData, position.DeviceOffset);

                    current.CurrentAction = f;
                    break;
                case KBBaseAction action0:

                    // Keyboard actions are also encoded through MouseActionTable.GetKeyMatrixRaw.
                    var kbBaseData = MouseActionTable.GetKeyMatrixRaw(action0);
                    r.CurrentAction = f;
                    WriteKeyActionPacket(kbBaseData, position.DeviceOffset);

                    current.CurrentAction = f;
                    break;

                default:

                    break;
            }
        }

        /// <summary>
        /// Keeps at least one button on the left mouse button (scancode 0x00). When current is a
        /// left button and f is not, a local copy of the count is lowered; if it falls below 1, a
        /// dialog is shown and nothing changes. For example, with a count of 1, replacing the left
        /// button with a key gives lbc 0 and is refused. Replacing left with left lowers the count
        /// and raises it again, leaving it unchanged.
        /// </summary>
        internal void SetAction(IDeviceButtonAction current, IBareButtonAction f)
        {

            int lbc = LeftButtonCount;

            if (current.CurrentAction is MouseButtonAction m1 && m1.Scancode == 0x00)
            {
                if (f is MouseButtonAction m2)
                {
                    if (m2.Scancode != 0x00)
                    {
                        lbc--;
                    }
                }
                else
                {
                    lbc--;
                }
                
                if (lbc<1)
                {
                    new LegionMessageWindow(CurrentDeviceClient.Disposables)
                    {
                        Owner = System.Windows.Application.Current.MainWindow,
                        MessageText = { Text = Legion.Haller.Internationalization.FindString("Legion.Mouse.LeftButtonMessage") }
                    }.ShowDialog();
                    return;
                }

                LeftButtonCount--;
            }

            if (f is MouseButtonAction m3 && m3.Scancode == 0x00)
            {
                LeftButtonCount++;
            }
            DoSetAction(current, f);
        }

        /// <summary>
        /// Stores the first five bytes of data as the key entry at position, an index into
        /// KeyMatrix's ten entries. It then rebuilds and publishes the packet, and finally sends
        /// the full data base64-encoded along with the position. For macros, the first five bytes
        /// are ConvertMacro's 0xf2 header, while the device receives the whole blob.
        /// </summary>
        protected void WriteKeyActionPacket(byte[] data,int position)
        {

            var b64 = Convert.ToBase64String(data);

            var msgBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);

            KeyMatrix[position] = data.Take(5).ToArray();

            var (bytes, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = bytes;
            ProfileRaw.ProfileMacroData = macros;

            ProfileRaw.Updata?.Invoke();

            msgBus.SendMessage((b64, position), "WriteActionPacket");
        }
    }
}

/*
 * Holds one stored mouse profile as editable fields. The fields are built by parsing a raw profile
 * packet and its macro blobs, and GetRawPacket turns them back into bytes. The constructor reads
 * the device mode first. Parse then walks the packet in a fixed byte order, and ParseKeyMatrix
 * decodes the ten button entries and any macros they point to. Most setters change a field,
 * re-serialize the whole profile into the shared ProfileRaw object, invoke its Updata callback,
 * and post a message on the MessageBus registered under the device path. SetAction and DoSetAction
 * remap buttons, and LeftButtonCount keeps at least one button mapped to mouse button scancode 0.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Galbetor.Module.Common.KeyboardMouse;
using Splat;
using Lighting = Galbetor.Module.MG646A.Protocol.Lighting;

namespace Galbetor.Module.MG622AB.Protocol
{
    /// <summary>
    /// Parse and GetRawPacket must handle the fields in the same byte order, or a saved profile
    /// will no longer read back the same.
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// Thirty raw bytes, copied through unchanged; no text decoding happens here.
        /// </summary>
        public byte[] Name;
        /// <summary>
        /// Ten raw 5-byte button entries, indexed by device offset; WriteKeyActionPacket replaces
        /// one entry at a time by that index.
        /// </summary>
        public List<byte[]> KeyMatrix;
        /// <summary>
        /// Five pairs of DPI table indices, with [0] for X and [1] for Y, each read and written as
        /// a little-endian ushort.
        /// </summary>
        public List<ushort[]> PerformanceOptions;
        /// <summary>
        /// Raw rate code 0, 2, 4 or 8; GetReportRate and SetReportRate translate between this code
        /// and a UI index.
        /// </summary>
        public byte PerformanceReportRate;
        /// <summary>
        /// Wireless rate code; it is appended near the end of the packet and, when IsWireMode is
        /// false, also fills the main rate slot.
        /// </summary>
        public byte PerformanceReportRate_W;
        public byte PerformanceCutoffHeight;
        public byte PerformanceSurfaceDisable;
        public byte PerformanceCurrentDPI;
        public byte PerformanceDefaultDPI;
        /// <summary>
        /// Stored as the option count minus one.
        /// </summary>
        public byte PerformanceOptionsCount;
        /// <summary>
        /// Six bytes copied through unchanged.
        /// </summary>
        public List<byte> PerformanceLockXY;
        /// <summary>
        /// Kept only in memory: Parse never reads it and GetRawPacket never writes it; only
        /// GetSurfaceValue and SetSurfaceValue use it.
        /// </summary>
        public byte SurfacePixThresh;
        public byte SurfaceMinSq;
        public byte UnusedAcc;
        public byte UnusedLightness;
        /// <summary>
        /// Read and written back unchanged in its slot right after ChargeBatteryMode.
        /// </summary>
        public byte UnusedSleep;
        /// <summary>
        /// Lighting block parsed from the same reader by the MG646A Lighting class and re-emitted
        /// through GetPacketRaw.
        /// </summary>
        public Lighting LightingChannelParam;

        /// <summary>
        /// Supplies the "deviceMode" extra value and the DevicePath that keys the MessageBus
        /// lookups.
        /// </summary>
        private readonly Service.PrimitiveDevice Device;
        /// <summary>
        /// Profile slot number; combined with a button offset, it selects the macro id in
        /// ConvertMacro and DoSetAction.
        /// </summary>
        public readonly byte ProfileHardwareIndex;
        /// <summary>
        /// UI-side view of the ten buttons; GetRawPacket scans it to rebuild the macro blobs, so a
        /// macro entry's CurrentAction must be set before re-serializing.
        /// </summary>
        public ISet<UI.KeyAction.IDeviceButtonAction> DeviceMatrix;
        /// <summary>
        /// Two leading bytes kept only so they are written back unchanged.
        /// </summary>
        byte[] Reserved1;
        public byte LightNoOff;
        public byte LightType;
        /// <summary>
        /// Chooses which rate goes into the main rate slot in GetRawPacket; it defaults to true
        /// when the mode cannot be read.
        /// </summary>
        public bool IsWireMode;
        /// <summary>
        /// Holds 0 to 2 after Parse, because larger stored values are replaced with 1.
        /// </summary>
        public byte ChargeBatteryMode;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Rebuilds the packet in Parse's order. It also returns one blob per macro-assigned
        /// button, in the short form (macro id, then opcode stream) that ParseKeyMatrix expects in
        /// ProfileMacroData.
        /// </summary>
        public (byte[] first, List<byte[]> second) GetRawPacket()
        {
            var rw = new MemoryStream();
            // BinaryWriter writes the ushort DPI values little-endian, matching
            // BinaryReader.ReadUInt16 in Parse.
            var bw = new BinaryWriter(rw);
            bw.Write(Reserved1);
            bw.Write(Name);

            foreach (var km in KeyMatrix)
            {
                bw.Write(km);
            }

            foreach (var opt in PerformanceOptions)
            {
                var opt_x = opt[0];
                var opt_y = opt[1];
                bw.Write(opt_x);
                bw.Write(opt_y);
            }

            // This is the slot Parse reads into PerformanceReportRate; in wireless mode it carries
            // the wireless code instead.
            if (IsWireMode)
            {
                bw.Write(PerformanceReportRate);
            }
            else
            {
                bw.Write(PerformanceReportRate_W);
            }
            bw.Write(PerformanceCurrentDPI);
            bw.Write(PerformanceDefaultDPI);
            bw.Write(PerformanceOptionsCount);
            foreach (var vk in PerformanceLockXY)
            {
                bw.Write(vk);
            }

            bw.Write(SurfaceMinSq);
            bw.Write(PerformanceCutoffHeight);
            bw.Write(PerformanceSurfaceDisable);
            bw.Write(ChargeBatteryMode);

            bw.Write(UnusedSleep);

            bw.Write(LightingChannelParam.GetPacketRaw());

            // Trailing pair, wireless then wired: the two optional bytes that Parse reads when the
            // packet is long enough.
            bw.Write(PerformanceReportRate_W);
            bw.Write(PerformanceReportRate);

            var lst = new List<byte[]>();
            foreach (var e in DeviceMatrix)
            {
                // The position is found from the button's default action, so the macro id matches
                // the button offset the macro belongs to.
                var kp = Layout.Mutation.MG622ABLayoutKeyboard.GetDefaultPosition(e.DefaultAction);
                if (e.CurrentAction is UI.KeyAction.MacroAction m)
                {
                    // for_device false omits the 35-byte device header, leaving only the id and
                    // the opcode stream.
                    lst.Add(ConvertMacro(kp.DeviceOffset, m, false));
                }
            }

            // GetBuffer returns the whole internal buffer, which can be longer than the data
            // written, so Take trims it to the stream length.
            return (rw.GetBuffer().Take((int)rw.Length).ToArray(), lst);
        }

        /// <summary>
        /// Lives only in memory: it is not part of the packet, and SetLightingSpeed neither
        /// re-serializes nor notifies the device.
        /// </summary>
        public byte PerformanceLightingSpeed = 2;
        /// <summary>
        /// ProfileRaw, Device and CurrentDeviceClient are assigned before Parse because Lighting
        /// receives Device and ProfileRaw, and ParseKeyMatrix uses CurrentDeviceClient's macro
        /// manager.
        /// </summary>
        public Profile(DeviceClient device, ProfileRaw profile_raw, int profile_index)
        {
            ProfileRaw = profile_raw;
            var reader = new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket));
            ProfileHardwareIndex = (byte)profile_index;

            CurrentDeviceClient = device;
            Device = device.Device;
            try
            {
                // Any exception from the lookup or from the bool conversion lands in the catch
                // below, which treats the device as wired.
                IsWireMode = Device.Extra["deviceMode"].ToObject<bool>();
            }
            catch (Exception)
            {
                IsWireMode = true;
            }
            Parse(reader, profile_raw.ProfileMacroData, device.CurrentMacroManager as UI.Macro.MacroManager);
        }

        public int GetDPIOptionX(int index)
        {
            // Returns the X axis only; SetDPIOptionX always stores the same index on both axes.
            return DPITable.Index2DPI[PerformanceOptions[index][0]];
        }

        public void SetDPIOptionX(int index, int DPI)
        {
            // The DPI is mapped to its table index and stored on both X and Y; the message goes
            // out before ProfileRaw is refreshed, unlike most setters.
            PerformanceOptions[index][0] = DPITable.DPI2Index[DPI];
            PerformanceOptions[index][1] = DPITable.DPI2Index[DPI];
            // The message tuple is (option index, X table index, X table index), which equals the
            // Y index after the two assignments above.
            Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(Device.DevicePath).SendMessage((index, (int)PerformanceOptions[index][0], (int)PerformanceOptions[index][0]), "WritePerformanceValuePacket");
            var result_is_value = GetRawPacket();
            (var b, var m) = result_is_value;
            this.ProfileRaw.ProfileRawPacket = b;
            this.ProfileRaw.ProfileMacroData = m;
            this.ProfileRaw.Updata?.Invoke();
        }

        public void SetLightingEffect(byte channel, int effect, Color c, Color c_alt, int speed)
        {
            LightingChannelParam.SetLightingEffect(channel, effect, c, c_alt, speed);

            var result_is_value = GetRawPacket();
            (var b, var m) = result_is_value;
            this.ProfileRaw.ProfileRawPacket = b;
            this.ProfileRaw.ProfileMacroData = m;
            this.ProfileRaw.Updata?.Invoke();
        }
        private ProfileRaw ProfileRaw;
        private int LeftButtonCount = 0;
        private DeviceClient CurrentDeviceClient;

        /// <summary>
        /// Maps the raw code to a UI index, for example raw 4 gives 1 and raw 8 gives 0; any other
        /// raw value gives -1.
        /// </summary>
        public int GetReportRate()
        {
            switch (PerformanceReportRate)
            {
                case 0: return 3;
                case 2: return 2;
                case 4: return 1;
                case 8: return 0;
                default: return -1;
            }
        }
        /// <summary>
        /// Same mapping as GetReportRate, applied to the wireless byte.
        /// </summary>
        public int GetReportRate_W()
        {
            switch (PerformanceReportRate_W)
            {
                case 0: return 3;
                case 2: return 2;
                case 4: return 1;
                case 8: return 0;
                default: return -1;
            }
        }
        public int GetLightingSpeed()
        {
            return PerformanceLightingSpeed;
        }

        internal int GetChargeBatteryMode()
        {
            return this.ChargeBatteryMode;
        }

        public int GetCutoffHeight()
        {
            return PerformanceCutoffHeight;
        }

        internal bool GetSurfaceDisable()
        {
            return PerformanceSurfaceDisable != 0;
        }

        /// <summary>
        /// The int is cast to a byte for storage, and Convert.ToUInt16 only widens it again for the
        /// message.
        /// </summary>
        internal void SetChargeBatteryMode(int index)
        {
            var inp_d = (byte)index;
            ChargeBatteryMode = inp_d;
            int intChargeBatteryMode = System.Convert.ToUInt16(ChargeBatteryMode);
            WriteChargeBatteryModePacket(intChargeBatteryMode);
        }

        /// <summary>
        /// Re-serializes first, so ProfileRaw and its Updata listeners already see the new mode
        /// when the message is sent.
        /// </summary>
        private void WriteChargeBatteryModePacket(int intChargeBatteryMode)
        {
            var result_is_value = GetRawPacket();
            (var b, var m) = result_is_value;
            this.ProfileRaw.ProfileRawPacket = b;
            this.ProfileRaw.ProfileMacroData = m;
            this.ProfileRaw.Updata?.Invoke();
            Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage(intChargeBatteryMode, "WriteChargeBatteryModePacket");
        }

        /// <summary>
        /// Inverse of GetReportRate: index 1 is stored as 4, which reads back as 1. An index
        /// outside 0 to 3 leaves idx at 0, which reads back as 3.
        /// </summary>
        public void SetReportRate(int index)
        {
            var idx = 0;
            switch (index)
            {
                case 0:
                    idx = 8;
                    break;
                case 1:
                    idx = 4;
                    break;
                case 2:
                    idx = 2;
                    break;
                case 3:
                    idx = 0;
                    break;
            }
            PerformanceReportRate = (byte)idx;
            var result_is_value = GetRawPacket();
            (var b, var m) = result_is_value;
            this.ProfileRaw.ProfileRawPacket = b;
            this.ProfileRaw.ProfileMacroData = m;
            this.ProfileRaw.Updata?.Invoke();
            // The message carries the raw rate code, not the UI index.
            Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(Device.DevicePath).SendMessage(idx, "WriteReportRatePacket");
        }
        /// <summary>
        /// Wireless counterpart that sends the same message name as the wired setter, also with the
        /// raw code.
        /// </summary>
        public void SetReportRate_W(int index)
        {
            var idx = 0;
            switch (index)
            {
                case 0:
                    idx = 8;
                    break;
                case 1:
                    idx = 4;
                    break;
                case 2:
                    idx = 2;
                    break;
                case 3:
                    idx = 0;
                    break;
            }
            PerformanceReportRate_W = (byte)idx;
            var result_is_value = GetRawPacket();
            (var b, var m) = result_is_value;
            this.ProfileRaw.ProfileRawPacket = b;
            this.ProfileRaw.ProfileMacroData = m;
            this.ProfileRaw.Updata?.Invoke();
            Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(Device.DevicePath).SendMessage(idx, "WriteReportRatePacket");
        }

        public void SetLightingSpeed(int value)
        {
            PerformanceLightingSpeed = (byte)value;
        }
        public void SetCutoffHeight(int value)
        {
            // The cast keeps only the low 8 bits of value.
            PerformanceCutoffHeight = (byte)value;
            var result_is_value = GetRawPacket();
            (var b, var m) = result_is_value;
            this.ProfileRaw.ProfileRawPacket = b;
            this.ProfileRaw.ProfileMacroData = m;
            this.ProfileRaw.Updata?.Invoke();
            Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(Device.DevicePath).SendMessage((int)PerformanceCutoffHeight, "WriteCutoffHeightLevelPacket");
        }

        public void SetSurfaceDisable(bool disabled)
        {
            PerformanceSurfaceDisable = (byte)(disabled ? 0 : 1);
            var result_is_value = GetRawPacket();
            (var b, var m) = result_is_value;
            this.ProfileRaw.ProfileRawPacket = b;
            this.ProfileRaw.ProfileMacroData = m;
            this.ProfileRaw.Updata?.Invoke();
            int intPerformanceSurfaceDisableNotify = System.Convert.ToUInt16(this.PerformanceSurfaceDisable);
            Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage(intPerformanceSurfaceDisableNotify, "WriteSurfaceDisablePacket");
        }

        /// <summary>
        /// Stores and re-serializes through the method below, then notifies the device with the new
        /// active index.
        /// </summary>
        public void SetPerformanceActiveIndex(int active)
        {
            SetPerformanceActiveIndexWithoutNotifiyDevice(active);
            Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(Device.DevicePath).SendMessage((int)PerformanceCurrentDPI, "WriteDPIActiveIndexPacket");
        }

        /// <summary>
        /// Updates the active DPI slot, the stored packet and the Updata listeners, but posts no
        /// MessageBus message.
        /// </summary>
        public void SetPerformanceActiveIndexWithoutNotifiyDevice(int active)
        {
            PerformanceCurrentDPI = (byte)active;

            var result_is_value = GetRawPacket();
            (var b, var m) = result_is_value;
            this.ProfileRaw.ProfileRawPacket = b;
            this.ProfileRaw.ProfileMacroData = m;
            this.ProfileRaw.Updata?.Invoke();
        }

        public void SetPerformanceOptionsCount(int count)
        {
            // Example: a count of 5 is stored, serialized and sent as 4, and
            // GetPerformanceOptionsCount returns 5.
            PerformanceOptionsCount = (byte)(count - 1);
            var result_is_value = GetRawPacket();
            (var b, var m) = result_is_value;
            this.ProfileRaw.ProfileRawPacket = b;
            this.ProfileRaw.ProfileMacroData = m;
            this.ProfileRaw.Updata?.Invoke();
            Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(Device.DevicePath).SendMessage((int)PerformanceOptionsCount, "WriteDPIMaxLevelPacket");
        }

        public int GetPerformanceOptionsCount()
        {
            return PerformanceOptionsCount + 1;
        }

        public int GetSurfaceValue()
        {
            // Packs PixThresh into the high byte and MinSq into the low byte; for example, 3 and
            // 32 give 800.
            return (SurfacePixThresh << 8) | SurfaceMinSq;
        }

        /// <summary>
        /// Bits above the low 16 are dropped by the casts; only SurfaceMinSq reaches the packet,
        /// and no device message is sent.
        /// </summary>
        public void SetSurfaceValue(int v)
        {
            SurfacePixThresh = (byte)(v >> 8);
            SurfaceMinSq = (byte)v;

            var result_is_value = GetRawPacket();
            (var b, var m) = result_is_value;
            this.ProfileRaw.ProfileRawPacket = b;
            this.ProfileRaw.ProfileMacroData = m;
            this.ProfileRaw.Updata?.Invoke();
        }

        /// <summary>
        /// Reads ten 5-byte entries (50 bytes) and builds DeviceMatrix. An entry whose first byte
        /// is 242 is a macro reference whose second byte is the macro id; every other entry is
        /// resolved through MouseActionTable.
        /// </summary>
        private void ParseKeyMatrix(BinaryReader reader, List<byte[]> macros, UI.Macro.MacroManager macroManager)
        {
            DeviceMatrix = new HashSet<UI.KeyAction.IDeviceButtonAction>();
            for (int i = 0; i < 10; i++)
            {
                var rmb = reader.ReadBytes(5);
                KeyMatrix.Add(rmb);
                // The position whose DeviceOffset equals the loop index, so KeyMatrix indices and
                // device offsets agree.
                var kp = Layout.Mutation.MG622ABLayoutKeyboard.KeyMatrix.FirstOrDefault(x => x.DeviceOffset == i);
                if (rmb[0] == 242)
                {
                    // Each macro blob starts with its macro id byte; the first blob with a
                    // matching id is used.
                    var d = macros.FirstOrDefault(s => s[0] == rmb[1]);
                    // A missing blob is logged and replaced by a blob holding only the id, which
                    // decodes to an empty action list.
                    if (d == null) { Logger.Fatal($"Cannot get the macro data of {i} in mg622ab"); d = new byte[] { rmb[1] }; }
                    // Skips the id byte so the reader starts at the first opcode.
                    var reader_macro = new BinaryReader(new MemoryStream(d, 1, d.Length - 1));
                    var act = new List<Database.Macro.Interface.IMacroAction>();

                    // Reads one opcode per pass until the stream is exhausted; an opcode not
                    // listed in the switch is dropped and reading continues with the next byte.
                    while (true)
                    {
                        var rmb2 = reader_macro.ReadBytes(1);
                        if (rmb2.Length == 0) break;
                        switch (rmb2[0])
                        {
                            case 1:
                                try
                                {

                                    // The two interval bytes are reversed before BitConverter, so
                                    // on a little-endian host they are read big-endian; for
                                    // example, 0x01 0xF4 gives 500.
                                    act.Add(new Database.Macro.MacroIntervalAction
                                    {
                                        Interval = BitConverter.ToUInt16(reader_macro.ReadBytes(2).Reverse().ToArray(), 0)
                                    });
                                }
                                catch (ArgumentException)
                                {
                                    // With fewer than two bytes left, BitConverter throws an
                                    // ArgumentException-derived exception and the interval becomes
                                    // 0.
                                    act.Add(new Database.Macro.MacroIntervalAction { Interval = 0 });
                                }

                                break;

                            case 2:
                                // The device byte is converted to a PS/2 set 1 scancode;
                                // ConvertMacro converts back with ConvertToUSBHID when writing.
                                act.Add(new Database.Macro.MacroPressKeyboardAction
                                {
                                    Scancode = Scancode.Table.Scancode.ConvertToPS2Set1(new[] { reader_macro.ReadByte() })
                                });
                                break;

                            case 3:
                                act.Add(new Database.Macro.MacroReleaseKeyboardAction
                                {
                                    Scancode = Scancode.Table.Scancode.ConvertToPS2Set1(new[] { reader_macro.ReadByte() })
                                });
                                break;

                            case 4:
                                // The mouse button byte is translated by ConvertMacroMouseButton;
                                // ConvertMacro uses MacroMouseButtonMap for the reverse direction.
                                act.Add(new Database.Macro.MacroPressMouseButtonAction
                                {
                                    Scancode = Layout.Mutation.MouseActionTable.ConvertMacroMouseButton(reader_macro.ReadByte())
                                });
                                break;

                            case 5:
                                act.Add(new Database.Macro.MacroReleaseMouseButtonAction
                                {
                                    Scancode = Layout.Mutation.MouseActionTable.ConvertMacroMouseButton(reader_macro.ReadByte())
                                });
                                break;

                            // The wheel opcodes 8 and 9 carry no operand byte.
                            case 8:
                                act.Add(new Database.Macro.MacroMouseWheelUpAction());


                                break;

                            case 9:
                                act.Add(new Database.Macro.MacroMouseWheelDownAction());
                                break;
                        }
                    }

                    // Matches the decoded sequence against the stored macros; the raw 5-byte entry
                    // is kept inside the MacroAction.
                    var macroData = macroManager.FindByMacroActionSequence(act);
                    var tmp_row = new UI.KeyAction.MacroAction(CurrentDeviceClient.CurrentMacroManager as UI.Macro.MacroManager, rmb, macroData);
                    var de = new UI.KeyAction.DeviceButtonAction(kp.DeviceOffset,
                        tmp_row,
                        kp.KeyAction);
                    DeviceMatrix.Add(de);
                }
                else
                {
                    // A complete entry starting with 254 is registered in the static KeyMatrixMap,
                    // shared by all profiles, so that GetKeyMatrixAction below can resolve it; a
                    // key that is already present keeps its first raw entry.
                    if (rmb[0] == 254 && rmb.Length == 5)
                    {
                        var kb = (UI.KeyAction.Keyboard.KBAction)Module.KG828UR.Protocol.Layout.Mutation.KeyboardActionTable.GetKeyMatrixAction(new byte[] { rmb[1], rmb[2] });
                        if (kb == null)
                        {
                            // Fallback when the KG828UR keyboard table has no match: a KBAction is
                            // built from byte 1 alone.
                            kb = new UI.KeyAction.Keyboard.KBAction(new byte[] { rmb[1] }, true);
                        }
                        if (!Layout.Mutation.MouseActionTable.KeyMatrixMap.Keys.Contains(kb))
                        {
                            Layout.Mutation.MouseActionTable.KeyMatrixMap.Add(kb, rmb);
                        }
                    }
                    var raw = Layout.Mutation.MouseActionTable.GetKeyMatrixAction(rmb);
                    // Counts buttons mapped to mouse button scancode 0, the count that SetAction
                    // keeps from dropping below one.
                    if (raw is UI.KeyAction.Mouse.MouseButtonAction left && left.Scancode == 0)
                    {
                        LeftButtonCount++;
                    }
                    var de = new UI.KeyAction.DeviceButtonAction(kp.DeviceOffset,
                        raw,
                        kp.KeyAction);
                    DeviceMatrix.Add(de);
                }
            }
        }

        /// <summary>
        /// Byte layout: 0 Reserved1 (2), 2 Name (30), 32 key matrix (50), 82 DPI options (20), 102
        /// rate, 103 current DPI, 104 default DPI, 105 option count, 106 lock XY (6), 112 MinSq,
        /// 113 cutoff, 114 surface disable, 115 charge mode, 116 sleep, 117 lighting.
        /// </summary>
        private void Parse(BinaryReader reader, List<byte[]> macros, UI.Macro.MacroManager macroManager)
        {

            Reserved1 = reader.ReadBytes(2);
            Name = reader.ReadBytes(30);

            KeyMatrix = new List<byte[]>();
            ParseKeyMatrix(reader, macros, macroManager);

            PerformanceOptions = new List<ushort[]>();
            // Each option takes 4 bytes: X then Y, each a little-endian ushort.
            for (var i = 0; i < 5; i++)
            {
                PerformanceOptions.Add(new[] { reader.ReadUInt16(), reader.ReadUInt16() });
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

            SurfaceMinSq = reader.ReadByte();

            PerformanceCutoffHeight = reader.ReadByte();
            PerformanceSurfaceDisable = reader.ReadByte();
            ChargeBatteryMode = reader.ReadByte();
            // Example: a stored value of 5 becomes 1, while 0, 1 and 2 are kept.
            if (ChargeBatteryMode > 2)
            {
                ChargeBatteryMode = 1;
            }
            UnusedSleep = reader.ReadByte();

            // Lighting reads its own bytes from the shared reader, so the reads after it start
            // where it stops.
            LightingChannelParam = new Lighting(Device, reader, ProfileRaw);
            // Older, shorter packets end after the lighting block. Then the wireless rate defaults
            // to 0 and the wired rate read at offset 102 stays. When present, the last byte
            // replaces that wired rate.
            if (reader.BaseStream.Length > 129)
            {
                // The length checks use the total stream length, not the reader position, so they
                // depend on the lighting block ending at byte 129.
                PerformanceReportRate_W = reader.ReadByte();
            }
            else
            {
                PerformanceReportRate_W = 0;
            }
            if (reader.BaseStream.Length > 130)
            {
                PerformanceReportRate = reader.ReadByte();
            }
        }

        /// <summary>
        /// Encodes a macro as the opcode stream ParseKeyMatrix decodes. With for_device, a 35-byte
        /// header comes first: the 5-byte key entry (0xF2, id, three zeros) that
        /// WriteKeyActionPacket stores in KeyMatrix, then 30 zero bytes. Otherwise only the id
        /// comes first.
        /// </summary>
        internal byte[] ConvertMacro(int button_offset, UI.KeyAction.MacroAction m, bool for_device = true)
        {
            var unuse = new byte[27];
            var unuse_2 = (byte)0x0;
            var unuse_5 = BitConverter.GetBytes((short)0).Reverse();
            var lst = new List<byte>();
            // The id depends on both the profile slot and the button offset, so one macro on two
            // buttons gets two ids.
            var macro_id = Layout.Mutation.MacroIdMap.GetMacroId(ProfileHardwareIndex, button_offset);
            if (for_device)
            {
                lst.AddRange(new byte[] { 0xf2, macro_id, 0, 0, 0 });
                lst.AddRange(unuse);
                lst.Add(unuse_2);
                lst.AddRange(unuse_5);
            }
            else
            {
                lst.Add(macro_id);
            }
            foreach (var i in m.MacroData.MacroActionSequence)
            {
                if (i is Database.Macro.MacroReleaseKeyboardAction mkh_r)
                {
                    // Only the first byte of the USB HID conversion is written after opcode 3.
                    var scan = Scancode.Table.Scancode.ConvertToUSBHID(mkh_r.Scancode);
                    lst.Add(0x03);
                    lst.Add(scan[0]);
                }
                else if (i is Database.Macro.MacroPressKeyboardAction mkh_p)
                {
                    var scan = Scancode.Table.Scancode.ConvertToUSBHID(mkh_p.Scancode);
                    lst.Add(0x02);
                    lst.Add(scan[0]);
                }
                else if (i is Database.Macro.MacroIntervalAction mi)
                {
                    lst.Add(0x01);
                    // The interval is cast to short and its bytes reversed, giving big-endian
                    // order on a little-endian host; for example, 500 is encoded as 0x01, 0x01,
                    // 0xF4.
                    var inte = BitConverter.GetBytes((short)mi.Interval).Reverse();
                    lst.AddRange(inte);
                }

                if (i is Database.Macro.MacroPressMouseButtonAction mmd)
                {
                    lst.Add(4);
                    lst.Add(Layout.Mutation.MouseActionTable.MacroMouseButtonMap[mmd.Scancode]);
                }

                if (i is Database.Macro.MacroReleaseMouseButtonAction mmu)
                {
                    lst.Add(5);
                    lst.Add(Layout.Mutation.MouseActionTable.MacroMouseButtonMap[mmu.Scancode]);
                }

                if (i is Database.Macro.MacroMouseWheelUpAction)
                {
                    lst.Add(8);
                }


                if (i is Database.Macro.MacroMouseWheelDownAction)
                {
                    lst.Add(9);
                }
            }

            return lst.ToArray();
        }


        /// <summary>
        /// Finds the DeviceMatrix entry that shares the button's default action, encodes f into raw
        /// bytes and hands them to WriteKeyActionPacket. Only macros with a sequence, mouse button
        /// actions and KBBaseAction are handled; any other f changes nothing.
        /// </summary>
        internal void DoSetAction(UI.KeyAction.IDeviceButtonAction current, UI.KeyAction.Interface.IBareButtonAction f)
        {
            var kp = Layout.Mutation.MG622ABLayoutKeyboard.GetDefaultPosition(current.DefaultAction);

            var de = DeviceMatrix.FirstOrDefault(x => (x.DefaultAction.Equals(kp.KeyAction)));

            var macro_id = Layout.Mutation.MacroIdMap.GetMacroId(this.ProfileHardwareIndex, kp.DeviceOffset);

            if (f is UI.KeyAction.MacroAction m && m.MacroData.MacroActionSequence != null)
            {
                var lst = ConvertMacro(kp.DeviceOffset, m, true);

                // CurrentAction is set before writing because GetRawPacket rebuilds the macro
                // blobs from DeviceMatrix; in the other order, the new macro would be missing from
                // ProfileMacroData.
                de.CurrentAction = f;
                WriteKeyActionPacket(lst, kp.DeviceOffset);

                current.CurrentAction = f;
            }
            else if (f is UI.KeyAction.Mouse.MouseButtonAction mo)
            {
                // GetKeyMatrixRaw supplies the entry bytes, and WriteKeyActionPacket stores the
                // first five of them.
                var raw = Layout.Mutation.MouseActionTable.GetKeyMatrixRaw(mo);

                de.CurrentAction = f;
                WriteKeyActionPacket(raw, kp.DeviceOffset);

                current.CurrentAction = f;
            }

            else if (f is UI.KeyAction.Keyboard.KBBaseAction kba)
            {
                var raw = Layout.Mutation.MouseActionTable.GetKeyMatrixRaw(kba);

                de.CurrentAction = f;
                WriteKeyActionPacket(raw, kp.DeviceOffset);

                current.CurrentAction = f;
            }
        }

        /// <summary>
        /// Prevents removing the last scancode-0 button. For example, with a count of 1, replacing
        /// that button with scancode 1 gives ll 0, so a dialog is shown and nothing changes; with a
        /// count of 2 the change goes through and the count becomes 1.
        /// </summary>
        internal void SetAction(UI.KeyAction.IDeviceButtonAction current, UI.KeyAction.Interface.IBareButtonAction f)
        {
            // Works on a copy so that a blocked change leaves LeftButtonCount untouched.
            var ll = LeftButtonCount;
            if (current.CurrentAction is UI.KeyAction.Mouse.MouseButtonAction left && left.Scancode == 0)
            {
                if (f is UI.KeyAction.Mouse.MouseButtonAction right)
                {
                    if (right.Scancode != 0)
                    {
                        ll--;
                    }
                }
                else
                {
                    ll--;
                }

                if (ll < 1)
                {
                    // A modal message owned by the main window, with its text taken from the
                    // localized string table.
                    new UI.LegionMessageWindow(CurrentDeviceClient.Disposables)
                    {
                        Owner = Application.Current.MainWindow,
                        MessageText = { Text = Legion.Haller.Internationalization.FindString("Legion.Mouse.LeftButtonMessage") }
                    }.ShowDialog();
                    return;
                }

                // Decremented whenever a scancode-0 button is replaced; if the new action is also
                // scancode 0, the check below adds it back, for a net change of zero.
                LeftButtonCount--;
            }

            if (f is UI.KeyAction.Mouse.MouseButtonAction left1 && left1.Scancode == 0)
            {
                LeftButtonCount++;
            }
            DoSetAction(current, f);
        }

        /// <summary>
        /// position is the device offset, which is also the KeyMatrix index. KeyMatrix is updated
        /// before re-serializing so the stored packet includes the new entry, and the full data
        /// (for macros, header plus stream) is sent as Base64 together with the position.
        /// </summary>
        protected void WriteKeyActionPacket(byte[] data, int position)
        {
            var b64 = System.Convert.ToBase64String(data);
            var pp = Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(Device.DevicePath);
            KeyMatrix[position] = data.Take(5).ToArray();
            var result_is_value = GetRawPacket();
            (var b, var m) = result_is_value;
            this.ProfileRaw.ProfileRawPacket = b;
            this.ProfileRaw.ProfileMacroData = m;
            this.ProfileRaw.Updata?.Invoke();
            pp.SendMessage((b64, position), "WriteActionPacket");
        }
    }
}

/*
 * Decodes and rebuilds the binary profile of a mouse with ten remappable buttons, five DPI levels,
 * report rates, surface tuning, lighting and per-button macros. SyncPacket splits a device sync
 * blob into two 142-byte ProfileRaw blocks, each with its own macro list. Profile decodes one
 * block through Parse and ParseKeyMatrix into fields and a DeviceMatrix of button actions. Most
 * setters change a field, re-serialize with GetRawPacket, store the bytes and macros back into the
 * shared ProfileRaw, fire its Updata callback, and then post a named message on the MessageBus
 * registered under the device path. Button changes go SetAction, then DoSetAction, then
 * WriteKeyActionPacket.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using Legion.Haller;
using Galbetor.Database.Macro;
using Galbetor.Database.Macro.Interface;
using Galbetor.Module.KG828UR.Protocol;
using Galbetor.Module.KG828UR.Protocol.Layout.Mutation;
using Galbetor.Module.MG638A.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using Newtonsoft.Json.Linq;
using NLog;
using ReactiveUI;
using Splat;
using Galbetor.Module.Common.KeyboardMouse;

namespace Galbetor.Module.MG638A.Protocol
{
    [SuppressMessage("Style", "IDE1006:命名样式", Justification = "<挂起>")]
    public class Profile
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Raw 30-byte name field, kept as bytes and written back unchanged.
        /// </summary>
        public byte[] Name;
        /// <summary>
        /// Ten raw 5-byte button entries in device-offset order, so a DeviceOffset can be used
        /// directly as the list index.
        /// </summary>
        public List<byte[]> KeyMatrix;
        /// <summary>
        /// Five [x, y] pairs holding DPITable indices, not DPI values; GetDPIOptionX maps index to
        /// DPI.
        /// </summary>
        public List<ushort[]> PerformanceOptions;

        /// <summary>
        /// ! ONLY available for USB connection.
        /// If you want to get the value of report rate with truly "Wireless Mode",
        /// You should ever try <see cref="PerformanceReportRate_W"/>!
        /// </summary>
        public byte PerformanceReportRate;//1kHz - 8, 500Hz - 4, 250Hz - 2, 125Hz - 0
        /// <summary>
        /// !ONLY available for WIRELESS connection.
        /// </summary>
        public byte PerformanceReportRate_W;//1kHz - 8, 500Hz - 4, 250Hz - 2, 125Hz - 0

        /// <summary>
        /// Parse overwrites this initial value with the lighting block's frequency.
        /// </summary>
        public byte PerformanceLightingSpeed = 0x02;
        public byte PerformanceCutoffHeight;//low - 0, mid - 1, high - 2
        public byte PerformanceSurfaceDisable;//disable-0, default-1

        /// <summary>
        /// Zero-based active DPI level.
        /// </summary>
        public byte PerformanceCurrentDPI;//0-4
        public byte PerformanceDefaultDPI;
        /// <summary>
        /// Stored zero-based: a value of 2 means three DPI levels, hence the +1 and -1 in the count
        /// accessors.
        /// </summary>
        public byte PerformanceOptionsCount;//0-4
        /// <summary>
        /// Six bytes that Parse reads straight after the option count.
        /// </summary>
        public List<byte> PerformanceLockXY;

        /// <summary>
        /// High byte of the value packed by GetSurfaceValue; GetRawPacket does not write it.
        /// </summary>
        public byte SurfacePixThresh;
        public byte SurfaceMinSq;
        public byte UnusedAcc;
        public byte UnusedLightness;
        public byte UnusedSleep;
        public Lighting LightingChannelParam;
        /// <summary>
        /// Its DevicePath is the key used to look up the MessageBus that every device message goes
        /// through.
        /// </summary>
        private readonly PrimitiveDevice Device;
        /// <summary>
        /// Passed to MacroIdMap.GetMacroId together with a button offset to get that button's macro
        /// id.
        /// </summary>
        public readonly byte ProfileHardwareIndex;
        /// <summary>
        /// One entry per parsed button, pairing its default layout action with its current action;
        /// GetRawPacket scans it for macros.
        /// </summary>
        public ISet<IDeviceButtonAction> DeviceMatrix;
        private byte[] Reserved1;
        public byte LightNoOff;
        public byte LightType;
        public bool IsWireMode;
        /// <summary>
        /// Shared with the caller; setters replace its packet and macro list in place and call its
        /// Updata callback.
        /// </summary>
        private ProfileRaw ProfileRaw;


        //current left button count in legion software
        private int LeftButtonCount = 0;


        private DeviceClient CurrentDeviceClient;

        /// <summary>
        /// Re-serializes the profile in the field order Parse reads. It returns the profile bytes
        /// plus the stored-format data (id byte first) of every button whose current action is a
        /// macro.
        /// </summary>
        public (byte[], List<byte[]>) GetRawPacket()
        {
            // GetBuffer below may hand back a buffer longer than the data written, so the result
            // is cut to Length.
            var memoryStream = new MemoryStream();
            var b = new BinaryWriter(memoryStream as Stream);
            b.Write(Reserved1);
            b.Write(Name);
            List<byte[]> ret;
            foreach (var key_data in KeyMatrix)
            {
                b.Write(key_data);
            }

            foreach (var option in PerformanceOptions)
            {
                // Each option is written as two UInt16 values, x then y, in the BinaryWriter's
                // little-endian order, as Parse reads them.
                ushort x = option[0];
                ushort y = option[1];
                b.Write(x);
                b.Write(y);
            }
            // This slot holds whichever report rate matches the connection mode; Parse reads the
            // same slot into PerformanceReportRate.
            if (IsWireMode)
            {
                b.Write(PerformanceReportRate);
            }
            else
            {
                b.Write(PerformanceReportRate_W);
            }
            
            b.Write(PerformanceCurrentDPI);
            b.Write(PerformanceDefaultDPI);
            b.Write(PerformanceOptionsCount);
            foreach (var xy_lock in PerformanceLockXY)
            {
                b.Write(xy_lock);
            }

            b.Write(SurfaceMinSq);
            b.Write(PerformanceCutoffHeight);
            b.Write(PerformanceSurfaceDisable);
            b.Write(UnusedLightness);
            b.Write(UnusedSleep);
            //lighting control packet
            b.Write(LightingChannelParam.GetPacketRaw());

            // Both rates are also appended at the end, wireless first, matching the optional
            // trailing bytes Parse reads when the block is long enough.
            b.Write(PerformanceReportRate_W);
            b.Write(PerformanceReportRate);


            ret = new List<byte[]>();

            // A HashSet has no fixed order, so the macro list order follows set enumeration, not
            // button offset.
            foreach (var button in DeviceMatrix)
            {
                var keyPos = MG638ALayoutKeyboard.GetDefaultPosition(button.DefaultAction);
                switch (button.CurrentAction)
                {
                    case MacroAction mac:
                        // for_device is false, so each entry is the id byte followed by opcodes,
                        // the same form ParseKeyMatrix looks up by its first byte.
                        ret.Add(ConvertMacro(keyPos.DeviceOffset, mac, false));
                        break;
                    default:
                        break;
                }
            }

            return (memoryStream.GetBuffer().Take((int)memoryStream.Length).ToArray(), ret);
        }

        /// <summary>
        /// Parse from memory stream but without report ratedata left and without certain data
        /// </summary>
        /// <param name="device"></param>
        /// <param name="profile_raw"></param>
        /// <param name="profile_index"></param>
        public Profile(DeviceClient device, ProfileRaw profile_raw, int profile_index)
        {
            // ProfileRaw and Device must be set before Parse, because the Lighting object built
            // there receives both.
            ProfileRaw = profile_raw;
            var reader = new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket));
            ProfileHardwareIndex = (byte)profile_index;
            CurrentDeviceClient = device;
            Device = device.Device;
            try
            {
                // If the "deviceMode" extra is absent or does not convert to bool, the catch below
                // falls back to wired mode (true).
                this.IsWireMode = device.Device.Extra["deviceMode"].ToObject<bool>();
            }
            catch (System.Exception)
            {
                this.IsWireMode = true;
            }
            this.Parse(reader, profile_raw.ProfileMacroData, (device.CurrentMacroManager as MacroManager));
        }
        /// <summary>
        /// Reads the x index of DPI level index and maps it to a DPI through DPITable.
        /// </summary>
        public int GetDPIOptionX(int index)
        {
            return DPITable.Index2DPI[this.PerformanceOptions[index][0]];
        }
        public void SetDPIOptionX(int index, int DPI)
        {
            // x and y both get the same table index, so a level always has equal x and y DPI once
            // it is set here.
            this.PerformanceOptions[index][0] = DPITable.DPI2Index[DPI];
            this.PerformanceOptions[index][1] = DPITable.DPI2Index[DPI];
            Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((index, (int)this.PerformanceOptions[index][0], (int)this.PerformanceOptions[index][0]), "WritePerformanceValuePacket");
            var (raw, macros) = this.GetRawPacket();
            this.ProfileRaw.ProfileRawPacket = raw;
            this.ProfileRaw.ProfileMacroData = macros;
            this.ProfileRaw.Updata?.Invoke();
        }
        public void SetLightingEffect(byte channel, int effect, System.Windows.Media.Color c, System.Windows.Media.Color c_alt, int speed)
        {
            // Lighting changes only the lighting block, but the whole packet is rebuilt so
            // ProfileRaw stays consistent with the new state.
            LightingChannelParam.SetLightingEffect(channel, effect, c, c_alt, speed);
            var (raw, macros) = this.GetRawPacket();

            this.ProfileRaw.ProfileRawPacket = raw;
            this.ProfileRaw.ProfileMacroData = macros;
            this.ProfileRaw.Updata?.Invoke();
        }

        /// <summary>
        /// Maps the stored wired rate byte to a UI index: 8→0 (1000 Hz), 4→1, 2→2, 0→3 (125 Hz);
        /// any other byte gives -1.
        /// </summary>
        public int GetReportRate()
        {
            switch (this.PerformanceReportRate)
            {
                case 0:
                    return 3;//125Hz
                case 2:
                    return 2;//250Hz
                case 4:
                    return 1;//500Hz
                case 8:
                    return 0;//1000Hz
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Same mapping as GetReportRate, applied to the wireless rate byte.
        /// </summary>
        public int GetReportRate_W()
        {
            switch (this.PerformanceReportRate_W)
            {
                case 0:
                    return 3;//125Hz
                case 2:
                    return 2;//250Hz
                case 4:
                    return 1;//500Hz
                case 8:
                    return 0;//1000Hz
                default:
                    return -1;
            }
        }
        public int GetLightingSpeed()
        {
            return this.PerformanceLightingSpeed;
        }
        public int GetCutoffHeight()
        {
            return this.PerformanceCutoffHeight;
        }
        internal bool GetSurfaceDisable()
        {
            return this.PerformanceSurfaceDisable != 0;
        }
        /// <summary>
        /// Reverse of GetReportRate. For example, index 1 gives 4 (500 Hz); an index outside 0–3
        /// leaves value at 0, which is 125 Hz.
        /// </summary>
        public void SetReportRate(int index)
        {
            int value = 0;

            switch (index)
            {
                case 0:
                    value = 8;
                    break;//1kHz
                case 1:
                    value = 4;
                    break;//500Hz
                case 2:
                    value = 2;
                    break;//250Hz
                case 3:
                    value = 0;
                    break;//125Hz
            }
            this.PerformanceReportRate = (byte)value;
            var (raw, macros) = this.GetRawPacket();
            this.ProfileRaw.ProfileRawPacket = raw;
            this.ProfileRaw.ProfileMacroData = macros;
            this.ProfileRaw.Updata?.Invoke();
            // The device gets the raw rate byte, not the UI index.
            Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(value, "WriteReportRatePacket");

        }
        /// <summary>
        /// Same as SetReportRate but for the wireless field; both send the same
        /// "WriteReportRatePacket" message.
        /// </summary>
        public void SetReportRate_W(int index)
        {
            int value = 0;

            switch (index)
            {
                case 0:
                    value = 8;
                    break;//1kHz
                case 1:
                    value = 4;
                    break;//500Hz
                case 2:
                    value = 2;
                    break;//250Hz
                case 3:
                    value = 0;
                    break;//125Hz
            }
            this.PerformanceReportRate_W = (byte)value;
            var (raw, macros) = this.GetRawPacket();
            this.ProfileRaw.ProfileRawPacket = raw;
            this.ProfileRaw.ProfileMacroData = macros;
            this.ProfileRaw.Updata?.Invoke();
            Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(value, "WriteReportRatePacket");

        }
        /// <summary>
        /// Updates only the field: no packet rebuild, no Updata call and no device message.
        /// </summary>
        public void SetLightingSpeed(int value)
        {
            this.PerformanceLightingSpeed = (byte)value;
        }
        public void SetCutoffHeight(int value)
        {
            this.PerformanceCutoffHeight = (byte)value;
            var (raw, macros) = this.GetRawPacket();
            this.ProfileRaw.ProfileRawPacket = raw;
            this.ProfileRaw.ProfileMacroData = macros;
            this.ProfileRaw.Updata?.Invoke();
            Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((int)this.PerformanceCutoffHeight, "WriteCutoffHeightLevelPacket");

        }
        public void SetSurfaceDisable(bool disabled)
        {
            // The stored value is inverted: disabled is 0, enabled is 1.
            byte value = disabled ? (byte)0 : (byte)1;
            this.PerformanceSurfaceDisable = value;
            var (raw, macros) = this.GetRawPacket();
            this.ProfileRaw.ProfileRawPacket = raw;
            this.ProfileRaw.ProfileMacroData = macros;
            this.ProfileRaw.Updata?.Invoke();
            int dis = Convert.ToUInt16(PerformanceSurfaceDisable);
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage(
                dis,
                "WriteSurfaceDisablePacket");

        }
        /// <summary>
        /// Stores the index locally, then tells the device which level is active.
        /// </summary>
        public void SetPerformanceActiveIndex(int active)
        {
            this.SetPerformanceActiveIndexWithoutNotifiyDevice(active);
            Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((int)this.PerformanceCurrentDPI, "WriteDPIActiveIndexPacket");
        }
        /// <summary>
        /// Rebuilds and stores the packet without messaging the device, for cases where the device
        /// already has this value.
        /// </summary>
        public void SetPerformanceActiveIndexWithoutNotifiyDevice(int active)
        {
            this.PerformanceCurrentDPI = (byte)active;
            var (raw, macros) = this.GetRawPacket();
            this.ProfileRaw.ProfileRawPacket = raw;
            this.ProfileRaw.ProfileMacroData = macros;
            this.ProfileRaw.Updata?.Invoke();
        }
        public void SetPerformanceOptionsCount(int count)
        {
            // Pre-decrement stores the zero-based form: count 3 becomes 2 and is also what the
            // device is sent. A count of 0 wraps to 255.
            this.PerformanceOptionsCount = (byte)(--count);
            var (raw, macros) = this.GetRawPacket();
            this.ProfileRaw.ProfileRawPacket = raw;
            this.ProfileRaw.ProfileMacroData = macros;
            this.ProfileRaw.Updata?.Invoke();
            Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((int)this.PerformanceOptionsCount, "WriteDPIMaxLevelPacket");

        }
        public int GetPerformanceOptionsCount()
        {

            return PerformanceOptionsCount + 1;
        }

        /// <summary>
        /// Packs the threshold into the high byte and MinSq into the low byte, e.g. thresh 3 and
        /// MinSq 0x10 give 0x0310.
        /// </summary>
        public int GetSurfaceValue()
        {
            return (SurfacePixThresh << 8) | SurfaceMinSq;
        }
        /// <summary>
        /// Splits v the same way, e.g. 0x0310 gives thresh 3 and MinSq 0x10; bits above the low 16
        /// are dropped by the byte casts.
        /// </summary>
        public void SetSurfaceValue(int v)
        {
            this.SurfacePixThresh = (byte)(v >> 8);
            this.SurfaceMinSq = (byte)(v);
            var (raw, macros) = this.GetRawPacket();
            this.ProfileRaw.ProfileRawPacket = raw;
            this.ProfileRaw.ProfileMacroData = macros;
            this.ProfileRaw.Updata?.Invoke();
        }
        /// <summary>
        /// Reads ten 5-byte button entries, records each in KeyMatrix, and builds a
        /// DeviceButtonAction for each. A first byte 0xf2 marks a macro; other entries are resolved
        /// through MouseActionTable.
        /// </summary>
        private void ParseKeyMatrix(BinaryReader reader, List<byte[]> macros, Galbetor.UI.Macro.MacroManager macroManager)
        {
            DeviceMatrix = new HashSet<IDeviceButtonAction>();
            for (int i = 0; i < 10; i++)
            {
                var rmb = reader.ReadBytes(5);
                KeyMatrix.Add(rmb);
                // Links raw offset i to the layout entry holding that button's default action.
                var kp = MG638ALayoutKeyboard.KeyMatrix.FirstOrDefault(x => x.DeviceOffset == i);

                //parse button function
                //try parse as a macro first
                if (rmb[0] == 0xf2)
                {
                    // rmb[1] is the macro id; stored macros carry their id as their first byte.
                    var m = macros.FirstOrDefault(x => { return x[0] == rmb[1]; });
                    // A missing macro is logged and read as an empty one.
                    if (m == null)
                    {
                        Logger.Fatal("Cannot get the macro data of {0} in mg638a", i);
                        m = new byte[] { rmb[1] };
                    }
                    // Skips the id byte; the rest is a run of one-byte opcodes, most followed by
                    // operands.
                    var m_reader = new BinaryReader(new MemoryStream(m, 1, m.Length - 1));
                    var actions = new List<IMacroAction>();
                    // Ends when the stream is exhausted; unknown opcodes fall to default and
                    // consume only their own byte.
                    while (true)
                    {
                        byte[] bs = m_reader.ReadBytes(1);
                        if (bs.Length == 0) { break; }
                        byte opcode = bs[0];
                        switch (opcode)
                        {
                            case 0x01:
                                try
                                {
                                    // The two interval bytes are reversed before BitConverter, so
                                    // on little-endian hosts they read high byte first: 0x01 0x2C
                                    // gives 300.
                                    actions.Add(new MacroIntervalAction()
                                    {
                                        Interval = BitConverter.ToUInt16(
                                    m_reader.ReadBytes(2).Reverse().ToArray(), 0)
                                    });
                                }
                                catch (ArgumentException)
                                {
                                    actions.Add(new MacroIntervalAction()
                                    {
                                        Interval = 0,
                                    });
                                }
                                break;
                            // Key operands are one-byte codes that ConvertMacro writes from
                            // ConvertToUSBHID; here they are turned back into PS/2 set 1
                            // scancodes.
                            case 0x02:
                                actions.Add(new MacroPressKeyboardAction()
                                {
                                    Scancode = Galbetor.Scancode.Table.Scancode.ConvertToPS2Set1(new byte[] { m_reader.ReadByte() })
                                });
                                break;
                            case 0x03:
                                actions.Add(new MacroReleaseKeyboardAction()
                                {
                                    Scancode = Galbetor.Scancode.Table.Scancode.ConvertToPS2Set1(new byte[] { m_reader.ReadByte() })
                                });
                                break;
                            case 0x04:
                                actions.Add(new MacroPressMouseButtonAction()
                                {
                                    Scancode = MouseActionTable.ConvertMacroMouseButton(m_reader.ReadByte())
                                });
                                break;
                            case 0x05:
                                actions.Add(new MacroReleaseMouseButtonAction()
                                {
                                    Scancode = MouseActionTable.ConvertMacroMouseButton(m_reader.ReadByte())
                                });
                                break;
                            case 0x08:
                                actions.Add(new MacroMouseWheelUpAction());
                                break;
                            case 0x09:
                                actions.Add(new MacroMouseWheelDownAction());
                                break;
                            default:
                                break;
                        }
                    }

                    // The decoded sequence is matched against the macros the MacroManager already
                    // holds, to reuse a matching macro entry.
                    var macro = macroManager.FindByMacroActionSequence(actions);
                    var btnAction = new DeviceButtonAction(kp.DeviceOffset, new MacroAction(CurrentDeviceClient.CurrentMacroManager as MacroManager, rmb, macro,null), kp.KeyAction);
                    this.DeviceMatrix.Add(btnAction);
                }
                else//not a macro
                {
                    // An entry starting 0xfe is a keyboard key in bytes 1 and 2; it is registered
                    // in the static KeyMatrixMap so that the lookup below can resolve it.
                    if (rmb[0] == 0xfe && rmb.Length == 5)
                    {
                        var kb_action = (KBAction)KeyboardActionTable.GetKeyMatrixAction(new byte[] { rmb[1], rmb[2] });
                        if (kb_action == null)
                        {

                            // Unknown key codes still get an action built from byte 1, so the
                            // button is never left without one.
                            kb_action = new KBAction(new byte[] { rmb[1] }, true);
                        }
                        // Only the first raw form seen for an action is kept, because the map is
                        // shared by every profile.
                        if (!MouseActionTable.KeyMatrixMap.Keys.Contains(kb_action))
                        {
                            MouseActionTable.KeyMatrixMap.Add(kb_action, rmb);
                        }


                    }
                    IBareButtonAction bba = MouseActionTable.GetKeyMatrixAction(rmb);
                    // Scancode 0 is the left mouse button; this count drives the guard in
                    // SetAction.
                    if (bba is MouseButtonAction mba && mba.Scancode == 0x0)
                    {
                        LeftButtonCount += 1;
                    }
                    var btnAction1 = new DeviceButtonAction(kp.DeviceOffset, bba, kp.KeyAction);
                    this.DeviceMatrix.Add(btnAction1);
                }

            }
        }
        /// <summary>
        /// Field order here defines the binary layout; GetRawPacket must write it back in the same
        /// order.
        /// </summary>
        private void Parse(BinaryReader reader, List<byte[]> macros, Galbetor.UI.Macro.MacroManager macroManager)
        {
            // 2 + 30 + 10×5 bytes put the DPI options at offset 82, then 5×4 bytes of options
            // reach offset 102 for the report rate.
            this.Reserved1 = reader.ReadBytes(2);
            this.Name = reader.ReadBytes(30);
            this.KeyMatrix = new List<byte[]>();
            ParseKeyMatrix(reader, macros, macroManager);
            this.PerformanceOptions = new List<ushort[]>();

            for (var i = 0; i < 5; i++)
            {
                this.PerformanceOptions.Add(new ushort[]
                {
                  reader.ReadUInt16(), //dpi_x
                  reader.ReadUInt16(), //dpi_y
                });
            }
            this.PerformanceReportRate = reader.ReadByte();
            this.PerformanceCurrentDPI = reader.ReadByte();
            this.PerformanceDefaultDPI = reader.ReadByte();
            this.PerformanceOptionsCount = reader.ReadByte();
            this.PerformanceLockXY = new List<byte>();
            for (var i = 0; i < 6; i++)
            {
                this.PerformanceLockXY.Add(reader.ReadByte());
            }
            this.SurfaceMinSq = reader.ReadByte();
            this.PerformanceCutoffHeight = reader.ReadByte();
            this.PerformanceSurfaceDisable = reader.ReadByte();
            this.UnusedLightness = reader.ReadByte();
            this.UnusedSleep = reader.ReadByte();
            // Lighting reads its own block from the same reader, so everything after this depends
            // on how many bytes it consumes.
            this.LightingChannelParam = new Lighting(Device, reader, this.ProfileRaw);
            this.PerformanceLightingSpeed = (byte)this.LightingChannelParam.GetFrequency();
            // The test uses total stream length, not reader position: the byte at offset 129 is
            // read only if it exists, otherwise the wireless rate defaults to 0 (125 Hz).
            if (reader.BaseStream.Length > 129)
            {
                this.PerformanceReportRate_W = reader.ReadByte();
            }
            else
            {
                this.PerformanceReportRate_W = 0x00;
            }
            // With a byte at offset 130, it replaces the report rate read earlier from the
            // mode-dependent slot.
            if (reader.BaseStream.Length > 130)
            {
                this.PerformanceReportRate = reader.ReadByte();
            }


        }

        /// <summary>
        /// Converts a macro into its button packet (for the device) or its stored macro data.
        /// </summary>
        /// <param name="button_offset"></param>
        /// <param name="m"></param>
        /// <param name="for_device"></param>
        /// <returns></returns>
        internal byte[] ConvertMacro(int button_offset, MacroAction m, bool for_device = true)
        {
            // For the device form this gives a 35-byte prefix: 5 header bytes, these 27 zero
            // bytes, a switch byte and two zero bytes.
            var buttonData = new byte[(int)27];
            byte switchs = 0x00;
            var uiStart = BitConverter.GetBytes((short)0x00).Reverse();
            var ret = new List<byte>();
            // The id depends on both profile and button, so the same macro gets a different id on
            // another button or profile.
            var hardwareId = Galbetor.Module.MG638A.Protocol.Layout.Mutation.MacroIdMap.GetMacroId(ProfileHardwareIndex, button_offset);


            // The first five bytes of the device form are what WriteKeyActionPacket stores into
            // KeyMatrix: 0xf2, the id and three zeros.
            if (for_device)
            {
                //header
                ret.AddRange(new byte[] { 0xf2, hardwareId, 0x00, 0x00, 0x00 });

                //27 padding bytes
                ret.AddRange(buttonData);

                //1
                ret.Add(switchs);

                //2
                ret.AddRange(uiStart);
            }
            else
            {
                // The stored form is just the id and opcodes, the layout ParseKeyMatrix reads
                // back.
                ret.Add(hardwareId);
            }


            // Opcodes mirror ParseKeyMatrix: 1 interval, 2/3 key press/release, 4/5 mouse
            // press/release, 8/9 wheel up/down; other action types add nothing.
            foreach (IMacroAction action in m.MacroData.MacroActionSequence)
            {

                if (action is MacroReleaseKeyboardAction rkbaction)
                {
                    var kActOne = Galbetor.Scancode.Table.Scancode.ConvertToUSBHID(rkbaction.Scancode);
                    ret.Add(0x03);
                    ret.Add(kActOne[0]);

                }
                else if (action is MacroPressKeyboardAction pkbaction)
                {
                    var kActOneByteOne = Galbetor.Scancode.Table.Scancode.ConvertToUSBHID(pkbaction.Scancode);
                    ret.Add(0x02);
                    ret.Add(kActOneByteOne[0]);
                }
                else
                {
                    if (action is MacroIntervalAction intv)
                    {
                        ret.Add(0x01);
                        // The short cast keeps the low 16 bits, then Reverse puts the high byte
                        // first on little-endian hosts: 300 becomes 0x01, 0x2C.
                        var intvV = BitConverter.GetBytes((short)intv.Interval).Reverse().ToArray();//time interval
                        ret.AddRange(intvV);
                    }
                    if (action is MacroPressMouseButtonAction pmba)
                    {
                        ret.Add(0x4);
                        // Mouse buttons are written in the device's macro numbering via
                        // MacroMouseButtonMap; ParseKeyMatrix reverses it with
                        // ConvertMacroMouseButton.
                        ret.Add(MouseActionTable.MacroMouseButtonMap[pmba.Scancode]);
                    }
                    if (action is MacroReleaseMouseButtonAction rmba)
                    {
                        ret.Add(0x5);
                        ret.Add(MouseActionTable.MacroMouseButtonMap[rmba.Scancode]);
                    }
                    if (action is MacroMouseWheelUpAction)
                    {
                        ret.Add(0x8);
                    }
                    if (action is MacroMouseWheelDownAction)
                    {

                        ret.Add(0x9);
                    }
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Writes the new action for the button whose default action is current.DefaultAction.
        /// Macros without an action sequence and action types not matched here are ignored.
        /// </summary>
        internal void DoSetAction(IDeviceButtonAction current, IBareButtonAction f)
        {
            var kp = MG638ALayoutKeyboard.GetDefaultPosition(current.DefaultAction);
            // Finds the DeviceMatrix entry for this button. Its CurrentAction is set before
            // WriteKeyActionPacket, so the macro list rebuilt there already includes a new macro.
            var func_key = this.DeviceMatrix.FirstOrDefault(x => { return x.DefaultAction.Equals(kp.KeyAction); });
            var hardwareId = Galbetor.Module.MG638A.Protocol.Layout.Mutation.MacroIdMap.GetMacroId(ProfileHardwareIndex, kp.DeviceOffset);
            if (f is MacroAction mac && mac.MacroData.MacroActionSequence != null)//Macro
            {
                var data = ConvertMacro(kp.DeviceOffset, mac);
                func_key.CurrentAction = f;
                this.WriteKeyActionPacket(data, kp.DeviceOffset);
                current.CurrentAction = f;
            }
            else if (f is MouseButtonAction mba)//Mouse Button
            {
                byte[] data = MouseActionTable.GetKeyMatrixRaw(mba);
                func_key.CurrentAction = f;
                this.WriteKeyActionPacket(data, kp.DeviceOffset);
                current.CurrentAction = f;
            }
            else if (f is KBBaseAction kb)//Key Board
            {
                byte[] data = MouseActionTable.GetKeyMatrixRaw(kb);
                func_key.CurrentAction = f;
                this.WriteKeyActionPacket(data, kp.DeviceOffset);
                current.CurrentAction = f;
            }
        }

        /// <summary>
        /// Refuses any change that would leave no button mapped to the left click, and shows a
        /// dialog instead. Because it creates and shows a WPF window, it must run on the UI thread.
        /// </summary>
        internal void SetAction(IDeviceButtonAction current, IBareButtonAction f)
        {
            //just for left button count in legion software
            var lb_Cnt = this.LeftButtonCount;
            // Only reassigning a button that is currently a left click can lower the count; left
            // to left leaves lb_Cnt unchanged.
            if (current.CurrentAction is MouseButtonAction mba && mba.Scancode == 0)
            {
                if (f is MouseButtonAction tf_mba)
                {
                    if (tf_mba.Scancode == 0)
                    {
                        //do nothing
                    }
                    else
                    {
                        lb_Cnt -= 1;
                    }
                }
                else
                {
                    lb_Cnt -= 1;
                }
                // Trace: with one left button, remapping it to a right click gives lb_Cnt 0, so
                // the dialog is shown and nothing is written.
                if (lb_Cnt < 1)
                {
                    LegionMessageWindow win = new LegionMessageWindow(this.CurrentDeviceClient.Disposables);
                    win.Owner = Application.Current.MainWindow;
                    win.MessageText.Text = Legion.Haller.Internationalization.FindString("Legion.Mouse.LeftButtonMessage");
                    win.ShowDialog();
                    return;
                }
                else
                {
                    // For a left-to-left change this decrement and the increment below cancel out.
                    this.LeftButtonCount -= 1;
                }
            }
            // Mapping any button to a left click raises the count.
            if (f is MouseButtonAction mba_f && mba_f.Scancode == 0)
            {
                this.LeftButtonCount += 1;
            }
            this.DoSetAction(current, f);
        }

        /// <summary>
        /// Updates the local copy and ProfileRaw first, then sends the full data, Base64-encoded,
        /// with the button offset.
        /// </summary>
        protected void WriteKeyActionPacket(byte[] data, int position)
        {
            var dataString = System.Convert.ToBase64String(data);
            var bus = Locator.Current.GetService<MessageBus>(Device.DevicePath);
            // Only the first five bytes fit a key-matrix entry; for a macro that is the 0xf2
            // header, with the opcodes going into the macro list.
            this.KeyMatrix[position] = data.Take(5).ToArray();
            var (raw, macros) = this.GetRawPacket();
            this.ProfileRaw.ProfileRawPacket = raw;
            this.ProfileRaw.ProfileMacroData = macros;
            this.ProfileRaw.Updata?.Invoke();
            bus.SendMessage((dataString, position), "WriteActionPacket");
        }
    }
    /// <summary>
    /// Splits a sync blob into a 3-byte header and two fixed-size ProfileRaw blocks, each with the
    /// macros whose ids belong to that profile.
    /// </summary>
    public class SyncPacket
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public int Stealth { get; protected set; }

        public byte CurrentProfileIndex;
        public List<ProfileRaw> Profiles;
        private readonly PrimitiveDevice Device;
        private readonly byte[] ProfilesData;
        public SyncPacket(PrimitiveDevice device, byte[] profile_data, List<byte[]> macros)
        {
            ProfilesData = profile_data;
            var reader = new BinaryReader(new MemoryStream(profile_data));
            this.Device = device;
            this.Parse(reader, macros);
        }
        private void Parse(BinaryReader reader, List<byte[]> macros)
        {
            // The first byte is skipped.
            reader.ReadByte(); //always profile!
            this.CurrentProfileIndex = reader.ReadByte();
            this.Stealth = reader.ReadByte();
            // The byte just read is discarded; Stealth is always 1 after parsing.
            this.Stealth = 1;
            this.Profiles = new List<ProfileRaw>();
            // Macros are grouped by their id byte; an id in neither profile's set is dropped, and
            // one in both would be copied into both lists.
            List<List<byte[]>> macroSorted = new List<List<byte[]>>();
            for (var i = 0; i < 2; i++)
            {
                var MacroIdSet = MacroIdMap.GetProfileMacroIdSet(i);
                macroSorted.Add(macros.FindAll((x) => { return MacroIdSet.Contains(x[0]); }));
            }

            for (var i = 0; i < 2; i++)
            {
                // Each profile is 0x8E (142) bytes, so the optional trailing report-rate bytes at
                // offsets 129 and 130 are present; ReadBytes returns fewer if the data runs short.
                var profile_raw = reader.ReadBytes(0x8E);
                Logger.Trace( "Profile {0}:\n{1}", i, string.Join(",", profile_raw));
                // The name is a localized label plus a 1-based number, e.g. index 0 gives a name
                // ending in " 1".
                ProfileRaw p = new ProfileRaw() { ProfileName = $"{Internationalization.FindString("Legion.Profile")} {i + 1}", ProfileRawPacket = profile_raw, ProfileMacroData = macroSorted[i] };
                this.Profiles.Add(p);
            }
        }
        /// <summary>
        /// Changes only the local index; nothing is sent to the device here.
        /// </summary>
        public void SetProfileIndex(byte id)
        {
            this.CurrentProfileIndex = id;
        }
    }
}

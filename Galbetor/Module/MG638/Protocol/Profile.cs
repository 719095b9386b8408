/*
 * Decodes one profile's raw byte block, taken from a shared ProfileRaw, into editable fields and a
 * set of per-button actions, and encodes them back. The constructor reads the wired/wireless mode
 * and then calls Parse, which reads fields in a fixed order; GetRawPacket writes them in that same
 * order and also builds a macro blob for each button whose action is a macro. Most setters rebuild
 * the packet, store it and the macros back into ProfileRaw, and invoke its Updata callback; many
 * also send a named message to the device's MessageBus. Button remapping goes through SetAction,
 * which refuses to remove the last left-click button, then DoSetAction and WriteKeyActionPacket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Galbetor.Database.Macro;   
using Galbetor.Database.Macro.Interface;
using Galbetor.Module.MG638.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using NLog;
using ReactiveUI;
using Splat;
using Color = System.Windows.Media.Color;
using KeyboardActionTable = Galbetor.Module.KG828UR.Protocol.Layout.Mutation.KeyboardActionTable;
using Galbetor.Module.Common.KeyboardMouse;
using DPITable = Galbetor.Module.MG622AB.Protocol.DPITable;
using Lighting = Galbetor.Module.MG646A.Protocol.Lighting;

namespace Galbetor.Module.MG638.Protocol
{
    public class Profile
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Fixed 30 bytes, read right after Reserved1 and written back at the same length.
        /// </summary>
        public byte[] Name;
        /// <summary>
        /// Ten raw 5-byte button entries, indexed by device offset; WriteKeyActionPacket replaces
        /// entries in place.
        /// </summary>
        public List<byte[]> KeyMatrix;
        /// <summary>
        /// Five [X, Y] pairs whose values are DPITable indices, not DPI numbers.
        /// </summary>
        public List<ushort[]> PerformanceOptions;

        public byte PerformanceReportRate;
        public byte PerformanceReportRate_W;          
        public byte PerformanceCurrentDPI;     
        public byte PerformanceDefaultDPI;     
        /// <summary>
        /// Stored as the level count minus one; see GetPerformanceOptionsCount.
        /// </summary>
        public byte PerformanceOptionsCount;     
        public List<byte> PerformanceLockXY;    

        public byte SurfacePixThresh;     
        public byte SurfaceMinSq;      


        public byte UnusedAcc;               
        public byte UnusedLightness;         
        public byte UnusedSleep;              

  
        public Lighting LightingChannelParam;

        /// <summary>
        /// Replaced in Parse by the lighting frequency; GetRawPacket does not write this field.
        /// </summary>
        public byte PerformanceLightingSpeed = 2;

        private readonly PrimitiveDevice Device;
        public readonly byte ProfileHardwareIndex;
        public ISet<IDeviceButtonAction> DeviceMatrix;
        /// <summary>
        /// Two leading bytes, kept only so GetRawPacket can write them back unchanged.
        /// </summary>
        private byte[] Reserved1;
        public byte LightNoOff;

        public byte LightType;
        /// <summary>
        /// Chooses which report rate fills the main rate slot in GetRawPacket.
        /// </summary>
        public bool IsWireMode;

        /// <summary>
        /// Shared with the caller; rebuilt packets are stored here so others see the change through
        /// Updata.
        /// </summary>
        private ProfileRaw ProfileRaw;

        /// <summary>
        /// Serializes fields in the same order Parse reads them, so a new field must be added to
        /// both at the same position. Returns the profile bytes and, separately, one macro blob per
        /// button whose current action is a MacroAction, built by ConvertMacro in its stored form
        /// (macro id followed by opcodes) rather than the device form.
        /// </summary>
        public (byte[], List<byte[]>) GetRawPacket()
        {
            MemoryStream buf = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buf);
            writer.Write(Reserved1);

            writer.Write(Name);

            foreach (var keyRAW in KeyMatrix)            
                writer.Write(keyRAW);            

            foreach (var dpi_level in PerformanceOptions)
            {
                ushort x_dpi = dpi_level[0];
                ushort y_dpi = dpi_level[1];
                writer.Write(x_dpi);
                writer.Write(y_dpi);
            }
           
            // The slot that Parse reads into PerformanceReportRate gets the wired or the wireless
            // rate depending on IsWireMode; both rates are still appended at the end.
            if(IsWireMode)
                writer.Write(PerformanceReportRate);
            else
                writer.Write(PerformanceReportRate_W);

            writer.Write(PerformanceCurrentDPI);
            writer.Write(PerformanceDefaultDPI);           
            writer.Write(PerformanceOptionsCount);

            
            foreach (var lock_under_this_dpi in PerformanceLockXY)            
                writer.Write(lock_under_this_dpi);            

            writer.Write(SurfacePixThresh);           
            writer.Write(SurfaceMinSq);
                          
            writer.Write(UnusedAcc);
            writer.Write(UnusedLightness);
            writer.Write(UnusedSleep);

            writer.Write(LightingChannelParam.GetPacketRaw());
                       
            // Trailing wireless rate, then wired rate. Parse reads these back only when the buffer
            // is longer than 0x81 and 0x82 bytes, and the wired one then overrides the value read
            // from the main slot.
            writer.Write(PerformanceReportRate_W);
            writer.Write(PerformanceReportRate);

                             
            var macros = new List<byte[]>();


            foreach (var key in DeviceMatrix)
            {
                var pos = MG638LayoutKeyboard.GetDefaultPosition(key.DefaultAction);
                if (key.CurrentAction is MacroAction action)
                {

                    macros.Add(ConvertMacro(pos.DeviceOffset, action, false));

                }
            }

            // GetBuffer can return an array larger than what was written, so it is cut to
            // buf.Length.
            var packet = buf.GetBuffer().Take((int) buf.Length).ToArray();
            return (packet, macros);
        }

        public Profile(DeviceClient device, ProfileRaw profile_raw, int profile_index)
        {
            // Parse runs last because it needs ProfileRaw, Device and CurrentDeviceClient already
            // set: Lighting receives Device and ProfileRaw, and macro parsing uses the client's
            // macro manager.
            this.ProfileRaw = profile_raw;
            var reader = new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket));
            this.ProfileHardwareIndex = (byte) profile_index;
            this.CurrentDeviceClient = device;
            Device = device.Device;

            try
            {
                // Any failure reading the deviceMode entry, such as a missing key, falls back to
                // wired mode.
                IsWireMode = Device.Extra["deviceMode"].ToObject<bool>();
            }
            catch (Exception) //ignore any errors
            {
               IsWireMode = true;
            }
            Parse(reader, profile_raw.ProfileMacroData, device.CurrentMacroManager as MacroManager);
        }
        
        // begin DPI mapping
        public int GetDPIOptionX(int index)
        {
            // The stored X value is an index into DPITable and is converted to a DPI here.
            return DPITable.Index2DPI[PerformanceOptions[index][0]];
        }
        public void SetDPIOptionX(int index, int DPI)
        {
            // X and Y get the same index, so the tuple sent below repeats the X value for Y.
            PerformanceOptions[index][0] = DPITable.DPI2Index[DPI];
            PerformanceOptions[index][1] = DPITable.DPI2Index[DPI];

            //send direct message to device to update this value
            Splat.Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((index, (int)PerformanceOptions[index][0], (int)PerformanceOptions[index][0]), "WritePerformanceValuePacket");

            //update profile, just in case 
            var (profile, macros) = GetRawPacket();
            // The regenerated profile and macros replace the shared ProfileRaw contents, and
            // Updata is notified if set.
            ProfileRaw.ProfileRawPacket = profile;
            ProfileRaw.ProfileMacroData = macros;
            ProfileRaw.Updata?.Invoke();

        }
        //end DPI mapping

        public void SetLightingEffect(byte channel, int effect, Color c, Color c_alt, int speed)
        {
            // Lighting updates its own state first, so the rebuilt packet carries its new
            // GetPacketRaw bytes.
            LightingChannelParam.SetLightingEffect(channel, effect, c, c_alt, speed);
            var (profile, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = profile;
            ProfileRaw.ProfileMacroData = macros;
            ProfileRaw.Updata?.Invoke();
        }

        public int GetReportRate() 
        {
            // Maps the stored rate byte to a UI index: 8→0, 4→1, 2→2, 0→3; any other byte gives
            // -1. SetReportRate is the inverse.
            switch (PerformanceReportRate)
            {
                case 0:
                    return 3;
                case 2:
                    return 2;
                case 4:
                    return 1;
                case 8:
                    return 0;
            }
            return -1;
        }

        public int GetReportRate_W()
        {
            // Only bytes 0 and 8 are recognized here, as index 3 and 0; every other byte gives -1.
            switch (PerformanceReportRate_W)
            {
                case 0:
                    return 3;             
                case 8:
                    return 0;
            }
            return -1;
        }

        public int GetLightingSpeed()
        {
            return PerformanceLightingSpeed;
        }

        public void SetReportRate(int index)
        {
            // An index outside 0–3 leaves v at 0, the same byte as index 3.
            var v = 0;
            switch (index)
            {
                case 0:
                    v = 8;
                    break;
                case 1:
                    v = 4;
                    break;
                case 2:
                    v = 2;
                    break;
                case 3:
                    v = 0;
                    break;
            }

            PerformanceReportRate = (byte)v;
            var (profile, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = profile;
            ProfileRaw.ProfileMacroData = macros;
            ProfileRaw.Updata?.Invoke();
            // The device is told after ProfileRaw is updated, and it receives the rate byte, not
            // the index.
            Splat.Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(v, "WriteReportRatePacket");

        }

        public void SetReportRate_W(int index)
        {
            // Same index-to-byte table as SetReportRate; only the field written differs, and the
            // device gets the same WriteReportRatePacket message.
            var v = 0;
            switch (index)
            {
                case 0:
                    v = 8;
                    break;
                case 1:
                    v = 4;
                    break;
                case 2:
                    v = 2;
                    break;
                case 3:
                    v = 0;
                    break;
            }

            PerformanceReportRate_W = (byte)v;
            var (profile, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = profile;
            ProfileRaw.ProfileMacroData = macros;
            ProfileRaw.Updata?.Invoke();
            Splat.Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(v, "WriteReportRatePacket");

        }

        public void SetLightingSpeed(int value)
        {
            // Only the field changes: there is no packet rebuild and no device message.
            PerformanceLightingSpeed = (byte)value;
        }

        public void SetPerformanceActiveIndex(int active)
        {
            // Persists the index first, then sends the stored byte, so an index above 255 is sent
            // as its low byte.
            SetPerformanceActiveIndexWithoutNotifiyDevice(active);
            Splat.Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((int)PerformanceCurrentDPI, "WriteDPIActiveIndexPacket");
           
        }

        public void SetPerformanceActiveIndexWithoutNotifiyDevice(int active)
        {
           PerformanceCurrentDPI = (byte)active;
           var (profile, macros) = GetRawPacket();
           ProfileRaw.ProfileRawPacket = profile;
           ProfileRaw.ProfileMacroData = macros;
           ProfileRaw.Updata?.Invoke();
        }

        public void SetPerformanceOptionsCount(int count)
        {
            // Example: 5 levels store 4, and 4 is also the value sent to the device;
            // GetPerformanceOptionsCount adds the one back.
            PerformanceOptionsCount = (byte)(count-1);
            var (profile, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = profile;
            ProfileRaw.ProfileMacroData = macros;
            ProfileRaw.Updata?.Invoke();
            
            Splat.Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((int)PerformanceOptionsCount, "WriteDPIMaxLevelPacket");
            
        }

        public int GetPerformanceOptionsCount()
        {
            return PerformanceOptionsCount + 1;
        }

        public int GetSurfaceValue()
        {
            // Packs the threshold as the high byte and the min-square as the low byte: 0x12 and
            // 0x34 give 0x1234.
            return (SurfacePixThresh << 8) | (SurfaceMinSq);
        }
        public void SetSurfaceValue(int v)
        {
            // Inverse of GetSurfaceValue; bits above the low 16 are dropped by the byte casts.
            SurfacePixThresh = (byte)(v >> 8);
            SurfaceMinSq = (byte)(v);
            var (profile, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = profile;
            ProfileRaw.ProfileMacroData = macros;
            ProfileRaw.Updata?.Invoke();

        }


        //Actions inside the profile here
        private void ParseKeyMatrix(BinaryReader reader, List<byte[]> macros, MacroManager macroManager)
        {
            // Reads ten 5-byte button entries, keeps each raw in KeyMatrix, and builds one
            // DeviceButtonAction per entry from the layout position whose DeviceOffset equals the
            // loop index. Entries starting with 0xF2 are macros whose id is byte 1; all others
            // resolve through MouseActionTable.
            DeviceMatrix = new HashSet<IDeviceButtonAction>();
           

            for (var i = 0; i < 10; i++)
            {
                var rmb = reader.ReadBytes(0x5);
                KeyMatrix.Add(rmb);

                var pos = MG638LayoutKeyboard.KeyMatrix.FirstOrDefault(x => x.DeviceOffset == i);

                if (rmb[0] == 0xF2)
                {                    
                    // Macro blobs start with their id. A missing blob is logged and replaced by
                    // just the id, which decodes to an empty sequence.
                    var macro_source = macros.FirstOrDefault(s => s[0] == rmb[1]);
                    if (macro_source == null)
                    {
                        Logger.Fatal("Cannot get the macro data of {0} in mg638", i);
                        macro_source = new[] { rmb[1] };
                    }

                    // Reads only the opcode stream after the id byte.
                    var macro = new BinaryReader(new MemoryStream(macro_source, 1, macro_source.Length-1));
                    var sequences = new List<IMacroAction>();

                    // Runs until the blob is exhausted; an unlisted opcode is dropped and consumes
                    // no operand bytes.
                    while (true)
                    {
                        var op_raw = macro.ReadBytes(1);
                        if (op_raw.Length == 0) break;
                        var op = op_raw[0];
                       
                        switch (op)
                        {
                                
                            case 0x01:
                                {
                                    try
                                    {
                                        // The interval is two big-endian bytes, reversed for
                                        // BitConverter on little-endian hosts: 0x01 0x2C gives
                                        // 300. If fewer than two bytes remain, BitConverter throws
                                        // an ArgumentException and the interval becomes 0.
                                        sequences.Add(new MacroIntervalAction
                                        {
                                            Interval = BitConverter.ToUInt16(macro.ReadBytes(2).Reverse().ToArray(), 0)
                                        });
                                    }
                                    catch (ArgumentException)
                                    {
                                        sequences.Add(new MacroIntervalAction
                                        {
                                            Interval = 0
                                        });
                                    }
                                    break;
                                }
                            case 0x02:
                                {
                                      // The one-byte key code is the USB HID form that
                                      // ConvertMacro writes; it is converted to a PS/2 set 1
                                      // scancode for the UI.
                                      sequences.Add(new MacroPressKeyboardAction
                                    {
                                         Scancode = Scancode.Table.Scancode.ConvertToPS2Set1(
                                        new[] { macro.ReadByte() })
                                    });
                                    break;
                                }
                            case 0x03:
                                {
                               sequences.Add(new MacroReleaseKeyboardAction
                                    {
                                        Scancode = Scancode.Table.Scancode.ConvertToPS2Set1(
                                        new[] { macro.ReadByte() })
                                    });
                                    break;
                                }

                            case 0x04:
                                {
                                        // The device button code maps through
                                        // ConvertMacroMouseButton; ConvertMacro uses
                                        // MacroMouseButtonMap for the reverse.
                                        sequences.Add(new MacroPressMouseButtonAction
                                    {
                                        Scancode = MouseActionTable.ConvertMacroMouseButton(macro.ReadByte())
                                    });
                                    break;
                                }
                            case 0x05:
                                {
                                       sequences.Add(new MacroReleaseMouseButtonAction
                                    {
                                        Scancode = MouseActionTable.ConvertMacroMouseButton(macro.ReadByte())
                                    }); break;
                                }

                            case 0x08:
                                {
                                    sequences.Add(new MacroMouseWheelUpAction());
                                    break;
                                }

                            case 0x09:
                                {
                                    sequences.Add(new MacroMouseWheelDownAction());
                                    break;
                                }
                        }
                    }

                    // Matches the decoded sequence to a macro known to the manager; the
                    // MacroAction also keeps the raw entry bytes.
                    var macroModel = macroManager.FindByMacroActionSequence(sequences);
                    var currentMacroAction = new DeviceButtonAction(pos.DeviceOffset, new MacroAction(CurrentDeviceClient.CurrentMacroManager as MacroManager,rmb, macroModel, null), pos.KeyAction);
                    DeviceMatrix.Add(currentMacroAction);
                }
                else
                {
                         // For 0xFE entries, a keyboard action is resolved from bytes 1–2, or
                         // built from byte 1 alone, and registered in
                         // MouseActionTable.KeyMatrixMap with these raw bytes if it is not already
                         // a key, so the lookup below can return it. The map is reached through
                         // the type, so registrations are shared across profiles.
                         if(rmb[0] == 0xFE && rmb.Length == 5)
                {
                    var keyboardType = (KBAction)KeyboardActionTable.GetKeyMatrixAction(new[] { rmb[1], rmb[2] });
                    if (keyboardType == null)
                    {
                        keyboardType = new KBAction(new[] { rmb[1] }, true);
                    }

                    if (!MouseActionTable.KeyMatrixMap.Keys.Contains(keyboardType))                                            
                        MouseActionTable.KeyMatrixMap.Add(keyboardType, rmb);                       
                    
                }
                    var action= MouseActionTable.GetKeyMatrixAction(rmb);
                    // Counts buttons mapped to left click; SetAction relies on this count.
                    if(action is MouseButtonAction mouseAction && mouseAction.Scancode == MouseButtonAction.LBUTTON.Scancode) 
                        LeftButtonCount++;

                    var keyAction = new DeviceButtonAction(pos.DeviceOffset, action, pos.KeyAction);
                    DeviceMatrix.Add(keyAction);
                }
            }
        }

        private void Parse(BinaryReader reader,List<byte[]> macros, MacroManager macroManager)
        {
            // Field order and sizes define the profile layout: 2 reserved, 30 name, 10×5 key
            // matrix, 5 DPI pairs, rate, current DPI, default DPI, count, 6 lock bytes, 2 surface
            // and 3 unused bytes, which is 117 bytes before Lighting reads its part.
            Reserved1 = reader.ReadBytes(2);

            Name = reader.ReadBytes(30);
            KeyMatrix = new List<byte[]>();
                      
            ParseKeyMatrix(reader, macros, macroManager);


            PerformanceOptions = new List<ushort[]>();
            // Values are little-endian through BinaryReader, matching how BinaryWriter writes them
            // back.
            for (var i = 0; i < 5; i++)
            {
                var x_perf = reader.ReadUInt16();
                var y_perf = reader.ReadUInt16();
                PerformanceOptions.Add(new[] { x_perf, y_perf });
            }


            PerformanceReportRate = reader.ReadByte();

            PerformanceCurrentDPI = reader.ReadByte();

            PerformanceDefaultDPI = reader.ReadByte();
            PerformanceOptionsCount = reader.ReadByte();

            PerformanceLockXY = new List<byte>();
            for (var i = 0; i < 6; i++)
            {
                var screw = reader.ReadByte();
                PerformanceLockXY.Add(screw);
            }

            SurfacePixThresh = reader.ReadByte();
            SurfaceMinSq = reader.ReadByte();
     
            UnusedAcc = reader.ReadByte();
            UnusedLightness = reader.ReadByte();
            UnusedSleep = reader.ReadByte();

            // Lighting reads its own bytes from the same reader, so the trailing bytes can only be
            // read after this call.
            LightingChannelParam = new Lighting(Device, reader, ProfileRaw);
            PerformanceLightingSpeed = (byte)LightingChannelParam.GetFrequency();
            // Both checks use the whole buffer length, not the reader position. Shorter buffers
            // lack the trailing rate bytes, which leaves the wireless rate at 0 and keeps the
            // wired rate read earlier.
            if (reader.BaseStream.Length > 0x81)
            {
                PerformanceReportRate_W = reader.ReadByte();
            }
            else
            {
                PerformanceReportRate_W = 0;
            }

            if (reader.BaseStream.Length > 0x82)
            {
                PerformanceReportRate = reader.ReadByte();
            }

            

        }

        internal byte[] ConvertMacro(int button_offset, MacroAction m, bool for_device=true)
        {
            // Builds a macro in one of two forms. The device form is a 5-byte key-matrix entry
            // (0xF2, id, three zeros) followed by 30 zero bytes; the other form is just the id
            // byte, the stored form ParseKeyMatrix decodes. Opcodes follow in both forms.
            byte[] a = new byte[27];
            byte b = 0x00;
            var d = Enumerable.Reverse(BitConverter.GetBytes((short)0));
            List<byte> buffer = new List<byte>();
            // The id comes from the profile index and the button offset.
            var macroId = MacroIdMap.GetMacroId(ProfileHardwareIndex, button_offset);
            if (for_device)
            {
                buffer.AddRange(new byte[] { 0xF2, macroId, 0x00, 0x00, 0x00 });
                buffer.AddRange(a);
                buffer.Add(b);
                buffer.AddRange(d);
            }
            else
            {
                buffer.Add(macroId);
            }

            foreach (var macroAction in m.MacroData.MacroActionSequence)
            {
                if (macroAction is MacroReleaseKeyboardAction releaseKeyboardAction)
                {
                    // Only the first byte of the USB HID code is kept, matching the single operand
                    // byte the parser reads.
                    var sc = Scancode.Table.Scancode.ConvertToUSBHID(releaseKeyboardAction.Scancode);
                    buffer.Add(0x03);
                    buffer.Add(sc[0]);
                }
                else if (macroAction is MacroPressKeyboardAction pressKeyboardAction)
                {
                    var sc = Scancode.Table.Scancode.ConvertToUSBHID(pressKeyboardAction.Scancode);
                    buffer.Add(0x02);
                    buffer.Add(sc[0]);
                }
                else
                {
                    if (macroAction is MacroIntervalAction interval)
                    {
                        buffer.Add(0x01);
                        // Written big-endian after the 0x01 opcode: an interval of 300 becomes
                        // 0x01, 0x01, 0x2C.
                        var i = Enumerable.Reverse(BitConverter.GetBytes((short)interval.Interval)).ToArray();
                        buffer.AddRange(i);
                    }
                    if (macroAction is MacroPressMouseButtonAction pressMouseButtonAction)
                    {
                        buffer.Add(0x04);
                        buffer.Add(MouseActionTable.MacroMouseButtonMap[pressMouseButtonAction.Scancode]);
                    }
                    if (macroAction is MacroReleaseMouseButtonAction releaseMouseButtonAction)
                    {
                        buffer.Add(0x05);
                        buffer.Add(MouseActionTable.MacroMouseButtonMap[releaseMouseButtonAction.Scancode]);
                    }
                    if (macroAction is MacroMouseWheelUpAction)
                    {
                        buffer.Add(0x08);
                    }
                    if (macroAction is MacroMouseWheelDownAction)
                    {
                        buffer.Add(0x09);
                    }
                }
            }

            return buffer.ToArray();
        }

        internal void DoSetAction(IDeviceButtonAction current, IBareButtonAction f)
        {

            // Finds the layout position for the button and its DeviceMatrix entry by default
            // action; current and that entry can be different objects, so both get the new action.
            var s = MG638LayoutKeyboard.GetDefaultPosition(current.DefaultAction);
            var modifyKeyAction = DeviceMatrix.FirstOrDefault(x => x.DefaultAction.Equals(s.KeyAction));
            MacroIdMap.GetMacroId(ProfileHardwareIndex, s.DeviceOffset);           
          
            // A macro with a null sequence, or an action that is not a macro, a mouse button or a
            // keyboard action, changes nothing.
            if (f is MacroAction modifyMacroData && modifyMacroData.MacroData.MacroActionSequence != null)
            {
                var macroRaw = ConvertMacro(s.DeviceOffset, modifyMacroData);              
                // The DeviceMatrix entry is updated before WriteKeyActionPacket because
                // GetRawPacket collects the macro blobs from DeviceMatrix.
                modifyKeyAction.CurrentAction = f;
                WriteKeyActionPacket(macroRaw, s.DeviceOffset);
                current.CurrentAction = f;
            }
            else if (f is MouseButtonAction mouseButtonAction)
            {
                var modifyKbRaw = MouseActionTable.GetKeyMatrixRaw(mouseButtonAction);
                modifyKeyAction.CurrentAction = f;
                WriteKeyActionPacket(modifyKbRaw, s.DeviceOffset);
                current.CurrentAction = f;
            }
            else if (f is KBBaseAction keyAction)
            {
                var modifyKbRaw = MouseActionTable.GetKeyMatrixRaw(keyAction);
                modifyKeyAction.CurrentAction = f;
                WriteKeyActionPacket(modifyKbRaw, s.DeviceOffset);
                current.CurrentAction = f;
            }
        }

        internal void SetAction(IDeviceButtonAction current, IBareButtonAction f)
        {
            // Protects the last left-click button. If this button now does left click and the new
            // action is something else, the change is refused with a modal message when no
            // left-click button would remain. Example: with LeftButtonCount at 1, mapping that
            // button to a key gives 0, so the dialog shows and nothing is set.
            var remainingLeftButtonCount = LeftButtonCount;
            if (current.CurrentAction is MouseButtonAction currentAction && currentAction.Scancode == MouseButtonAction.LBUTTON.Scancode)
            {
                if (f is MouseButtonAction mouseButtonAction)
                {
                    if (mouseButtonAction.Scancode != MouseButtonAction.LBUTTON.Scancode)
                        remainingLeftButtonCount--;
                }
                else
                {
                    remainingLeftButtonCount--;
                }

                if(remainingLeftButtonCount < 1)
                {
                    new LegionMessageWindow(CurrentDeviceClient.Disposables)
                    {
                        Owner = Application.Current.MainWindow,
                        MessageText = {Text = Legion.Haller.Internationalization.FindString("Legion.Mouse.LeftButtonMessage")}
                    }.ShowDialog();
                    return;
                }

                // The count is adjusted before DoSetAction. Assigning left click to a button that
                // already does left click decrements here and increments below, so the count stays
                // the same.
                LeftButtonCount--;
            }
            if (f is MouseButtonAction mouseWithButtonAction && mouseWithButtonAction.Scancode == MouseButtonAction.LBUTTON.Scancode)
            {
                LeftButtonCount++;
            }
            DoSetAction(current, f);
        }

        protected void WriteKeyActionPacket(byte[] data, int position)
        {
            // The device receives the full data base64-encoded with the button position. KeyMatrix
            // keeps only the first 5 bytes, which for a device macro is its 0xF2 header, so every
            // entry stays 5 bytes. The message is sent after ProfileRaw is rebuilt.
            var b = Convert.ToBase64String(data);
            var mb = Splat.Locator.Current.GetService<MessageBus>(Device.DevicePath);
            KeyMatrix[position] = data.Take(5).ToArray();
            var (profile, macros) = GetRawPacket();
            ProfileRaw.ProfileRawPacket = profile;
            ProfileRaw.ProfileMacroData = macros;
            ProfileRaw.Updata?.Invoke();

            mb.SendMessage((b, position), "WriteActionPacket");
        }


        /// <summary>
        /// Number of buttons mapped to left click, counted in ParseKeyMatrix and maintained by
        /// SetAction.
        /// </summary>
        private int LeftButtonCount;
        /// <summary>
        /// Source of the macro manager and of the dialog's disposables; set in the constructor.
        /// </summary>
        private DeviceClient CurrentDeviceClient;
    }
}


/*
 * Turns one raw MG647A profile packet into editable fields, and turns those fields back into a
 * packet. Parsing resolves key slots that hold macros into macro models, and GetRawPacket writes
 * the fields back in the same order. The layout is reserved bytes, name, ten five-byte key slots,
 * five DPI pairs, rates, sensor and battery bytes, lighting, then two trailing rate bytes. Most
 * setters change a field, rebuild the packet and macro list into the shared ProfileRaw, invoke its
 * Updata callback, and then send a named message on the MessageBus registered for the device path.
 * Key reassignment passes through SetAction, which guards the count of scancode-0 mouse buttons,
 * and then DoSetAction, which encodes the action and writes its slot.
 */
using Galbetor.Database.Macro;
using Galbetor.Database.Macro.Interface;
using Galbetor.Module.KG828UR.Protocol.Layout.Mutation;
using Galbetor.Module.MG647A.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;

using Newtonsoft.Json;

using NLog;

using ReactiveUI;

using Splat;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Galbetor.Module.Common.KeyboardMouse;
using DPITable = Galbetor.Module.MG622AB.Protocol.DPITable;
using Lighting = Galbetor.Module.MG646A.Protocol.Lighting;

namespace Galbetor.Module.MG647A.Protocol {
	/// <summary>
	///		MG647A profile
	/// </summary>
	public class Profile {
		/// <summary>
		///		Name of profile, using utf8 encoding
		/// </summary>
		public byte[] Name;
		/// <summary>
		///		Raw packet of key matrix
		/// </summary>
		public List<byte[]> KeyMatrix;
		/// <summary>
		///		A array includes (DPIX, DPIY)
		/// </summary>
		public List<ushort[]> PerformanceOptions;
		/// <summary>
		///		Poll rate
		/// </summary>
		public byte PerformanceReportRate;
		/// <summary>
		/// Wireless report rate, in the same byte encoding as PerformanceReportRate (0x08, 0x04,
		/// 0x02, 0x00). When IsWireMode is false it is written into the packet's main rate slot,
		/// and it is always written as the first trailing byte.
		/// </summary>
		public byte PerformanceReportRate_W;
		/// <summary>
		///		Initial DPIIndex
		/// </summary>
		public byte PerformanceCurrentDPI;
		/// <summary>
		///		Initial DPIMaxIndex
		/// </summary>
		public byte PerformanceDefaultDPI;
		/// <summary>
		///		DPILevelNum
		/// </summary>
		public byte PerformanceOptionsCount;
		/// <summary>
		///		unknown
		/// </summary>
		public List<byte> PerformanceLockXY;
		/// <summary>
		///		SurfacePixThresh
		/// </summary>
		public byte SurfacePixThresh;
		/// <summary>
		///		SurfaceMinSq
		/// </summary>
		public byte SurfaceMinSq;
		/// <summary>
		///		UnusedAcc
		/// </summary>
		public byte UnusedAcc;
		/// <summary>
		///		unknown
		/// </summary>
		public byte UnusedLightness;
				/// <summary>
		///		unknown
		/// </summary>
		public byte PerformanceLightingSpeed = 2;
		/// <summary>
		///		UnusedSleep
		/// </summary>
		public byte UnusedSleep;
		/// <summary>
		///		raw packet of lighting
		/// </summary>
		public Lighting LightingChannelParam;
		/// <summary>
		///		Sync function provider
		/// </summary>
		private readonly PrimitiveDevice Device;
		/// <summary>
		///		Hardware index of profile, should be 0 or 1
		/// </summary>
		public readonly byte ProfileHardwareIndex;
		/// <summary>
		///		Button array
		/// </summary>
		public ISet<IDeviceButtonAction> DeviceMatrix;
		/// <summary>
		///		unknown
		/// </summary>
		private byte[] Reserved1;
		/// <summary>
		/// NoOffMode
		/// </summary>
		public byte LightNoOff;
		public byte LightType;
		/// <summary>
		/// Wire Mode or Wireless Mode
		/// </summary>
		public bool IsWireMode;
		/// <summary>
		/// Charge Battery Mode
		/// </summary>
		public byte ChargeBatteryMode;
		private readonly static NLog.Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Store the profileRaws
		/// </summary>
		private ProfileRaw ProfileRaw;
		/// <summary>
		/// Number of buttons whose action is a mouse button with scancode 0. ParseKeyMatrix counts
		/// them, and SetAction maintains the count and refuses any change that would bring it below
		/// 1.
		/// </summary>
		private int LeftButtonCount;
		/// <summary>
		/// Current DeviceClient
		/// </summary>
		private DeviceClient CurrentDeviceClient;

		/// <summary>
		///		Convert memory structure to raw packet
		/// </summary>
		/// <returns></returns>
		public (byte[], List<byte[]>) GetRawPacket() {
			
				// The write order must match Parse field for field, because
				// ProfileRaw.ProfileRawPacket is later handed back to this class's constructor for
				// parsing.
				MemoryStream ms = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(ms);
				// Serialization
				writer.Write(Reserved1);
				writer.Write(Name);
				// Write KeyMatrix
				foreach (var KeyMatrixLine in KeyMatrix) {
					writer.Write(KeyMatrixLine);
				}
				// Write performance options
				foreach (var PerformanceOption in PerformanceOptions) {
					// Each level is written as X then Y, as little-endian ushorts, giving four
					// bytes per level. This matches the ReadUInt16 pairs in Parse.
					var X = PerformanceOption[0];
					var Y = PerformanceOption[1];
					writer.Write(X);
					writer.Write(Y);
				}

			// This slot is the one Parse reads as the wired rate, but it holds the rate of the
			// current mode. The real wired and wireless values are carried in the two trailing
			// bytes.
			if (IsWireMode) {
				writer.Write(PerformanceReportRate);
			} else {
				writer.Write(PerformanceReportRate_W);
			}

				writer.Write(PerformanceCurrentDPI);
				writer.Write(PerformanceDefaultDPI);
				writer.Write(PerformanceOptionsCount);
				// Write Unknown
				foreach (var UnknownLine in PerformanceLockXY) {
					writer.Write(UnknownLine);
				}

				// Write Sensor Parameters
				writer.Write(SurfacePixThresh);
				writer.Write(SurfaceMinSq);
				writer.Write(UnusedAcc);
				// ChargeBatteryMode takes the byte position Parse reads right after UnusedAcc.
				writer.Write(ChargeBatteryMode);
				writer.Write(UnusedSleep);
				// Write Lighting Data
				writer.Write(LightingChannelParam.GetPacketRaw());
			
				// The trailing pair is written wireless first and wired second, which is the order
				// Parse reads them after the lighting block.
				writer.Write(PerformanceReportRate_W);
				writer.Write(PerformanceReportRate);
		
			// Generate Macro Data

			List<byte[]> AllMacroData = new List<byte[]>();
			// Macro entries are built from DeviceMatrix rather than KeyMatrix. Each entry starts
			// with its macro id because for_device is false, which is the form Parse matches on
			// with the entry's first byte.
			foreach (var DeviceButton in DeviceMatrix) {
				var DefaultPosition = MG647ALayoutKeyboard.GetDefaultPosition(DeviceButton.DefaultAction);
				if (DeviceButton.CurrentAction is MacroAction m) {
					AllMacroData.Add(ConvertMacro(DefaultPosition.DeviceOffset, m, false));
				}
			}

			// GetBuffer returns the whole internal buffer, which can be longer than the data
			// written. Taking Length bytes trims it to exactly what was written.
			return (ms.GetBuffer().Take((int)ms.Length).ToArray(), AllMacroData);
		}

		/// <summary>
		/// Load raw data to structured data
		/// </summary>
		/// <param name="device"></param>
		/// <param name="profile_raw"></param>
		/// <param name="profile_index"></param>
		public Profile(DeviceClient device, ProfileRaw profile_raw, int profile_index) {
			this.LeftButtonCount = 0;
			ProfileRaw = profile_raw;
			BinaryReader reader = new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket));
			ProfileHardwareIndex = (byte)profile_index;
			this.CurrentDeviceClient = device;
			// Device is assigned before the mode lookup and before Parse, because both of them use
			// it.
			Device = device.Device;

			// Any exception here, such as a missing deviceMode entry or a value that cannot become
			// a bool, falls back to wired mode.
			try {
				IsWireMode = Device.Extra["deviceMode"].ToObject<bool>();
			} catch (Exception) {
				IsWireMode = true;
			}

			// Parse must run last. It needs Device, ProfileRaw (passed on to Lighting) and
			// CurrentDeviceClient already set.
			Parse(reader, profile_raw.ProfileMacroData, CurrentDeviceClient.CurrentMacroManager as MacroManager);
		}

		#region Performance functions
		/// <summary>
		/// Get DPI of specified level
		/// </summary>
		/// <param name="index">DPI level</param>
		/// <returns>DPI value</returns>
		public int GetDPIOptionX(int index) {
			// PerformanceOptions stores DPI table indices, not DPI values. Only the X index is
			// converted. Parse creates five levels, so index runs from 0 to 4.
			return DPITable.Index2DPI[PerformanceOptions[index][0]];
		}
		/// <summary>
		/// Set DPIX, DPIY of specified level
		/// </summary>
		/// <param name="index">DPI level</param>
		/// <param name="DPI">DPI value</param>
		public void SetDPIOptionX(int index, int DPI) {
			// Both axes get the same index, so the DPI must be a value present in
			// DPITable.DPI2Index. The bus message carries the level and the X index twice, which
			// equals Y after this assignment.
			PerformanceOptions[index][0] = DPITable.DPI2Index[DPI];
			PerformanceOptions[index][1] = DPITable.DPI2Index[DPI];
			Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((index, (int)PerformanceOptions[index][0], (int)PerformanceOptions[index][0]), $"WritePerformanceValuePacket");
			// The rebuilt packet and macro list replace ProfileRaw's copies, so whoever holds
			// ProfileRaw sees the change. Updata is called only when it is set.
			var (ProfileRawPacket, ProfileMacroData) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = ProfileRawPacket;
			this.ProfileRaw.ProfileMacroData = ProfileMacroData;
			this.ProfileRaw.Updata?.Invoke();
		}
		#endregion

		#region Lighting functions
		/// <summary>
		///		Set lighting effect
		/// </summary>
		/// <param name="channel"></param>
		/// <param name="effect">Lighting effect</param>
		/// <param name="c">Lighting color</param>
		public void SetLightingEffect(byte channel, int effect, Color c, Color c_alt, int speed) {
			// Lighting changes its own state, and GetRawPacket then picks it up through
			// GetPacketRaw. No bus message is sent from here.
			LightingChannelParam.SetLightingEffect(channel, effect, c, c_alt, speed);
			var (ProfileRawPacket, ProfileMacroData) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = ProfileRawPacket;
			this.ProfileRaw.ProfileMacroData = ProfileMacroData;
			this.ProfileRaw.Updata?.Invoke();
		}
		#endregion
		#region ReportRate functions

		/// <summary>
		/// Maps the wired rate byte to the UI index, the inverse of SetReportRate: 0x08 gives 0,
		/// 0x04 gives 1, 0x02 gives 2, 0x00 gives 3, and any other byte gives -1.
		/// </summary>
		public int GetReportRate() {
			switch (PerformanceReportRate) {
				case 0x00:
					return 3;
				case 0x02:
					return 2;
				case 0x04:
					return 1;
				case 0x08:
					return 0;
			}
			return -1;
		}

		/// <summary>
		/// Only 0x00 (index 3) and 0x08 (index 0) are recognized. Any other wireless byte returns
		/// -1.
		/// </summary>
		public int GetReportRate_W() {
			switch (PerformanceReportRate_W) {
				case 0x00:
					return 3;
				case 0x08:
					return 0;
			}
			return -1;
		}

		/// <summary>
		/// Returns the in-memory value only. Parse does not read it and GetRawPacket does not write
		/// it, so it stays at 2 until SetLightingSpeed changes it.
		/// </summary>
		public int GetLightingSpeed() {
			return PerformanceLightingSpeed;
		}


		/// <summary>
		/// Parse has already limited this value to 0 to 2.
		/// </summary>
		internal int GetChargeBatteryMode() {
			return ChargeBatteryMode;
		}

		/// <summary>
		/// Write charge battery mode packet
		/// </summary>
		private void WriteChargeBatteryModePacket(int intChargeBatteryMode) {
			// The stored packet is refreshed before the bus message goes out, so ProfileRaw
			// already holds the new mode when the device is told.
			var (ProfileRawPacket, ProfileMacroData) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = ProfileRawPacket;
			this.ProfileRaw.ProfileMacroData = ProfileMacroData;
			this.ProfileRaw.Updata?.Invoke();
			Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage(intChargeBatteryMode, $"WriteChargeBatteryModePacket");
		}

		public void SetReportRate(int index) {
			// An index outside 0 to 3 leaves the value at 0, the same result as index 3.
			int Reportrate = 0;
			switch (index) {
				case 0:
					Reportrate = 0x8;
					break;
				case 1:
					Reportrate = 0x4;
					break;
				case 2:
					Reportrate = 0x2;
					break;
				case 3:
					Reportrate = 0x0;
					break;
			}
			PerformanceReportRate = (byte)Reportrate;
			var (ProfileRawPacket, ProfileMacroData) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = ProfileRawPacket;
			this.ProfileRaw.ProfileMacroData = ProfileMacroData;
			this.ProfileRaw.Updata?.Invoke();
			// The message carries the raw byte, not the index. For example, index 1 sends 4.
			Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(Reportrate, $"WriteReportRatePacket");
		}

		public void SetReportRate_W(int index) {
			int Reportrate = 0;
			switch (index) {
				case 0:
					Reportrate = 0x8;
					break;
				case 1:
					Reportrate = 0x4;
					break;
				case 2:
					Reportrate = 0x2;
					break;
				case 3:
					Reportrate = 0x0;
					break;
			}
			// The wireless setter uses the same encoding and sends the same message name as the
			// wired one.
			PerformanceReportRate_W = (byte)Reportrate;
			var (ProfileRawPacket, ProfileMacroData) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = ProfileRawPacket;
			this.ProfileRaw.ProfileMacroData = ProfileMacroData;
			this.ProfileRaw.Updata?.Invoke();
			Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(Reportrate, $"WriteReportRatePacket");
		}

		public void SetLightingSpeed(int value) {
			// Changes only the field. No packet rebuild, callback or bus message follows.
			PerformanceLightingSpeed = (byte)value;
		}

		internal void SetChargeBatteryMode(int index) {
			// The byte cast keeps only the low eight bits, so 258 is stored as 2. The stored byte
			// is what gets sent.
			byte Index = (byte)index;
			ChargeBatteryMode = Index;
			var randomNumber = Convert.ToUInt16(ChargeBatteryMode);
			WriteChargeBatteryModePacket(randomNumber);
		}
		#endregion

		#region Performance items
		/// <summary>
		///		Set active DPI index
		/// </summary>
		/// <param name="active"></param>
		public void SetPerformanceActiveIndex(int active) {
			SetPerformanceActiveIndexWithoutNotifiyDevice(active);
			// The message sends the stored byte after truncation, not the argument itself. For
			// example, 300 sends 44.
			Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((int)PerformanceCurrentDPI, $"WriteDPIActiveIndexPacket");
		}

		/// <summary>
		///		Set active DPI index without sending messagebus event, such as init DPI
		/// </summary>
		/// <param name="active"></param>
		public void SetPerformanceActiveIndexWithoutNotifiyDevice(int active) {
			PerformanceCurrentDPI = (byte)active;
			var (ProfileRawPacket, ProfileMacroData) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = ProfileRawPacket;
			this.ProfileRaw.ProfileMacroData = ProfileMacroData;
			this.ProfileRaw.Updata?.Invoke();
		}

		/// <summary>
		///		Set maximum DPI index
		/// </summary>
		/// <param name="count"></param>
		public void SetPerformanceOptionsCount(int count) {
			// The device stores the highest level index, so a count of 5 is stored as 4. A count
			// of 0 wraps to 255 through the unchecked byte cast.
			PerformanceOptionsCount = (byte)(count - 1);
			var (ProfileRawPacket, ProfileMacroData) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = ProfileRawPacket;
			this.ProfileRaw.ProfileMacroData = ProfileMacroData;
			this.ProfileRaw.Updata?.Invoke();
			Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage((int)PerformanceOptionsCount, $"WriteDPIMaxLevelPacket");
		}

		/// <summary>
		///		Get maximum DPI index
		/// </summary>
		/// <returns></returns>
		public  int GetPerformanceOptionsCount() {
			// Adds back the one subtracted in SetPerformanceOptionsCount, so a stored 4 reads as
			// 5.
			return PerformanceOptionsCount + 1;
		}
		#endregion
		#region SurfaceParam functions

		/// <summary>
		///		Get sensor value
		/// </summary>
		/// <returns></returns>
		public int GetSurfaceValue() {
			// Packs the two sensor bytes into one value. PixThresh 0x12 and MinSq 0x34 give
			// 0x1234.
			return (SurfacePixThresh << 8) | SurfaceMinSq;
		}

		/// <summary>
		///		Set sensor value
		/// </summary>
		/// <param name="v"></param>
		public void SetSurfaceValue(int v) {
			// The inverse of GetSurfaceValue. 0x1234 splits into 0x12 and 0x34, and bits above 16
			// are dropped.
			SurfacePixThresh = (byte)(v >> 8);
			SurfaceMinSq = (byte)(v);
			var (ProfileRawPacket, ProfileMacroData) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = ProfileRawPacket;
			this.ProfileRaw.ProfileMacroData = ProfileMacroData;
			this.ProfileRaw.Updata?.Invoke();
		}
		#endregion
		#region Parsing
		/// <summary>
		///		Parse key matrix
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="macros"></param>
		/// <param name="macroManager"></param>
		private void ParseKeyMatrix(BinaryReader reader, List<byte[]> macros, MacroManager macroManager) {
			// KeyMatrix must already exist, since Parse creates it before calling here. The loop
			// reads ten slots of five bytes each, and the slot number is the DeviceOffset. The
			// layout must have an entry for every offset from 0 to 9, because kp.DeviceOffset is
			// used in both branches.
			DeviceMatrix = new HashSet<IDeviceButtonAction>();
			for (int i = 0; i < 10; i++) {
				byte[] key_matrix = reader.ReadBytes(5);
				KeyMatrix.Add(key_matrix);
				var kp = MG647ALayoutKeyboard.KeyMatrix.FirstOrDefault(x => x.DeviceOffset == i);

				// A first byte of 0xF2 marks a macro slot. Byte 1 is the macro id, matched against
				// the first byte of each macro entry.
				if (key_matrix[0] == 0xF2) {     // Macro
					
					var macro = macros.FirstOrDefault(s => s[0] == key_matrix[1]);
					#region macro_parse          
					// If no entry matches, a one-byte entry holding just the id is used, which
					// decodes to an empty action list.
					if (macro == null) {
						Logger.Fatal("Cannot get the macro data of {0} in mg647a", i);
						macro = new byte[] { key_matrix[1] };
					}
					// The id byte is skipped. Each record is an opcode byte followed by its
					// operands. Unknown opcodes consume only themselves.
					var macro_reader = new BinaryReader(new MemoryStream(macro, 1, macro.Length - 1));
					List<IMacroAction> m = new List<IMacroAction>();
					while (true) {
						var h = macro_reader.ReadBytes(1);
						if (h.Length == 0) {
							break;
						}
						switch (h[0]) {
							case 0x1:
								// The two interval bytes are reversed before BitConverter, so the
								// stored order is high byte first on a little-endian host: 00 64
								// gives 100. If fewer than two bytes remain, BitConverter throws
								// ArgumentException and the interval becomes 0.
								try {
									m.Add(new MacroIntervalAction() {
										Interval = BitConverter.ToUInt16(macro_reader.ReadBytes(2).Reverse().ToArray(), 0)
									});
								} catch (ArgumentException) {
									m.Add(new MacroIntervalAction() {
										Interval = 0
									});
								}
								break;
							case 0x2:
								m.Add(new MacroPressKeyboardAction() {
									Scancode = Galbetor.Scancode.Table.Scancode.ConvertToPS2Set1(new[] { macro_reader.ReadByte() })
								});
								break;
							case 0x3:
								m.Add(new MacroReleaseKeyboardAction() {
									Scancode = Galbetor.Scancode.Table.Scancode.ConvertToPS2Set1(new[] { macro_reader.ReadByte() })
								});
								break;
							case 0x4:
								m.Add(new MacroPressMouseButtonAction() {
									Scancode = MouseActionTable.ConvertMacroMouseButton(macro_reader.ReadByte())
								});
								break;
							case 0x5:
								m.Add(new MacroReleaseMouseButtonAction() {
									Scancode = MouseActionTable.ConvertMacroMouseButton(macro_reader.ReadByte())
								});
								break;
							case 0x8:// mousewheel
								m.Add(new MacroMouseWheelUpAction());
								break;
							case 0x9:
								m.Add(new MacroMouseWheelDownAction());
								break;
						}
					}
					// The decoded sequence is matched to a stored macro model. The MacroAction
					// also keeps the raw slot bytes.
					var macro_model = macroManager.FindByMacroActionSequence(m);
					var button = new DeviceButtonAction(kp.DeviceOffset, new MacroAction(CurrentDeviceClient.CurrentMacroManager as MacroManager, key_matrix, macro_model), kp.KeyAction);
					DeviceMatrix.Add(button);
					#endregion
				} else {
					// Keyboard
					if (key_matrix[0] == 0xFE && key_matrix.Length == 5) {
						var keyboard_action = (KBAction)KeyboardActionTable.GetKeyMatrixAction(new[] { key_matrix[1], key_matrix[2] });
						if (keyboard_action == null) {
							keyboard_action = new KBAction(new[] { key_matrix[1] });
						}
						if (!MouseActionTable.KeyMatrixMap.Keys.Contains(keyboard_action) ) {
							MouseActionTable.KeyMatrixMap.Add(keyboard_action, key_matrix);
						}
					}

					// Mouse + Keyboard
					var key_action = MouseActionTable.GetKeyMatrixAction(key_matrix);
					// This counts the scancode-0 mouse buttons that SetAction later protects.
					if (key_action is MouseButtonAction m && m.Scancode == 0) {
						LeftButtonCount++;
					}

					var device_button = new DeviceButtonAction(kp.DeviceOffset, key_action, kp.KeyAction);
					DeviceMatrix.Add(device_button);
				}
			}
		}

		/// <summary>
		///		Parse profile
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="macros"></param>
		/// <param name="macroManager"></param>
		private void Parse(BinaryReader reader, List<byte[]> macros, MacroManager macroManager) {
			// Offsets used: reserved 0-1, name 2-31, key slots 32-81, DPI pairs 82-101, rate 102,
			// current DPI 103, default DPI 104, count 105, unknown 106-111, surface 112-113, acc
			// 114, battery 115, sleep 116, lighting from 117.
			Reserved1 = reader.ReadBytes(2);
			Name = reader.ReadBytes(30);
			KeyMatrix = new List<byte[]>();
			ParseKeyMatrix(reader, macros, macroManager);
			PerformanceOptions = new List<ushort[]>();
			for (int i = 0; i < 5; i++) {
				PerformanceOptions.Add(new ushort[] { reader.ReadUInt16(), reader.ReadUInt16() });
			}

			PerformanceReportRate = reader.ReadByte();
			PerformanceCurrentDPI = reader.ReadByte();
			PerformanceDefaultDPI = reader.ReadByte();
			PerformanceOptionsCount = reader.ReadByte();
			PerformanceLockXY = new List<byte>();
			for (int i = 0; i < 6; i++) {
				PerformanceLockXY.Add(reader.ReadByte());
			}

			SurfacePixThresh = reader.ReadByte();
			SurfaceMinSq = reader.ReadByte();
			UnusedAcc = reader.ReadByte();
			ChargeBatteryMode = reader.ReadByte();
			// Values above 2 are reset to 1.
			if (ChargeBatteryMode > 2) {
				ChargeBatteryMode = 1;
			}
			UnusedSleep = reader.ReadByte();
			// Lighting reads its own bytes from the same reader, so its length decides where the
			// trailing rate bytes begin.
			LightingChannelParam = new Lighting(Device, reader, this.ProfileRaw);

			// Both checks use the whole packet length, not the read position; a packet of 0x81
			// bytes or fewer gets 0 for the wireless rate, which GetReportRate_W shows as index 3,
			// and keeps the wired rate read at the DPI block.
			if (reader.BaseStream.Length > 0x81) {
				PerformanceReportRate_W = reader.ReadByte();
			} else {
				PerformanceReportRate_W = 0;
			}



			// When this second trailing byte exists, it replaces the wired rate read at offset
			// 102. This matches the wireless-then-wired pair that GetRawPacket appends.
			if (reader.BaseStream.Length > 0x82) { 
				PerformanceReportRate = reader.ReadByte();
			}
		}
		#endregion
		#region Key parent assignment
		/// <summary>
		///		Convert Macro action to raw packet
		/// </summary>
		/// <param name="button_offset">Button offset in Matrix</param>
		/// <param name="m">Macro action</param>
		/// <param name="for_device">If for writing device, add special raw packet</param>
		/// <returns></returns>
		internal byte[] ConvertMacro(int button_offset, MacroAction m, bool for_device = true) {
			// When for_device is true, the output starts with a five-byte slot (0xF2, id, 0, 0,
			// 0), then 27 zero bytes, one zero byte and two zero timer bytes, 35 bytes in all
			// before the actions. Otherwise it starts with just the id byte.
			byte[] unknown = new byte[27];
			byte unknown2 = 0x00;
			var timer = BitConverter.GetBytes((short)0).Reverse();

			var ret = new List<byte>();

			// The id comes from the profile index and the button offset. It is the same id Parse
			// matches against macro entries.
			var macroid = MacroIdMap.GetMacroId(ProfileHardwareIndex, button_offset);
			if (for_device) {
				ret.AddRange(new byte[] { 0xF2, macroid, 0x00, 0x00, 0x00 });
				ret.AddRange(unknown);
				ret.Add(unknown2);
				ret.AddRange(timer);
			} else {
				ret.Add(macroid);
			}

			// The encoding is the inverse of the opcodes Parse decodes. A keyboard key uses the
			// first USB HID byte. An interval is written high byte first: 300 becomes 01 01 2C.
			foreach (var i in m.MacroData.MacroActionSequence) {
				if (i is MacroReleaseKeyboardAction k) {
					var ret2 = Galbetor.Scancode.Table.Scancode.ConvertToUSBHID(k.Scancode);
					ret.Add(0x3);
					ret.Add(ret2[0]);
				} else if (i is MacroPressKeyboardAction l) {
					var ret2 = Galbetor.Scancode.Table.Scancode.ConvertToUSBHID(l.Scancode);
					ret.Add(0x2);
					ret.Add(ret2[0]);
				} else {
					if (i is MacroIntervalAction o) {
						ret.Add(0x1); // Interval
						var ary = BitConverter.GetBytes((short)o.Interval).Reverse();
						ret.AddRange(ary);
					}

					if (i is MacroPressMouseButtonAction p) {
						ret.Add(0x4);
						// The mouse button's scancode must be present in MacroMouseButtonMap.
						ret.Add(MouseActionTable.MacroMouseButtonMap[p.Scancode]);
					}

					if (i is MacroReleaseMouseButtonAction r) {
						ret.Add(0x5);
						ret.Add(MouseActionTable.MacroMouseButtonMap[r.Scancode]);
					}

					if (i is MacroMouseWheelUpAction) {
						ret.Add(0x8);
					} 
					if (i is MacroMouseWheelDownAction) {
						ret.Add(0x9);
					}

				}
			}

			return ret.ToArray();
		}


		/// <summary>
		/// Finds the layout slot of the button's default action. ORIGIN is the matrix entry with
		/// that same default action, and it may be the same object as current. ORIGIN is updated
		/// before the write because GetRawPacket builds the macro list from DeviceMatrix. Actions
		/// of other kinds, and macros with a null sequence, change nothing.
		/// </summary>
		internal void DoSetAction(IDeviceButtonAction current, IBareButtonAction f) {
			var kp = MG647ALayoutKeyboard.GetDefaultPosition(current.DefaultAction);
			var ORIGIN = DeviceMatrix.FirstOrDefault(x => x.DefaultAction.Equals(kp.KeyAction));

			var macroid = MacroIdMap.GetMacroId(ProfileHardwareIndex, kp.DeviceOffset);
			if (f is MacroAction m && m.MacroData.MacroActionSequence != null) {
				byte[] raw = ConvertMacro(kp.DeviceOffset, m);
				ORIGIN.CurrentAction = f;
				WriteKeyActionPacket(raw, kp.DeviceOffset);
				current.CurrentAction = f;
			} else if (f is MouseButtonAction b) {
				byte[] raw = MouseActionTable.GetKeyMatrixRaw(b);
				ORIGIN.CurrentAction = f;
				WriteKeyActionPacket(raw, kp.DeviceOffset);
				current.CurrentAction = f;
			} else if (f is KBBaseAction kb) {
				byte[] raw = MouseActionTable.GetKeyMatrixRaw(kb);
				ORIGIN.CurrentAction = f;
				WriteKeyActionPacket(raw, kp.DeviceOffset);
				current.CurrentAction = f;
			}
		}

		/// <summary>
		/// new_count predicts the count after the change. For example, with a count of 1, replacing
		/// a scancode-0 button with a keyboard key drops it to 0, so a dialog is shown and nothing
		/// changes. Replacing such a button with another scancode-0 button decrements the count
		/// here and then restores it below.
		/// </summary>
		internal void SetAction(IDeviceButtonAction current, IBareButtonAction f) {
			int new_count = LeftButtonCount;
			if (current.CurrentAction is MouseButtonAction m && m.Scancode == 0) {
				if (f is MouseButtonAction m2) {
					if (m2.Scancode != 0) {
						new_count--;
					}
				} else {
					new_count--;
				}

				if (new_count < 1) {
					LegionMessageWindow mw = new LegionMessageWindow(this.CurrentDeviceClient.Disposables) {
						Owner = Application.Current.MainWindow,
						MessageText = {
							Text = Legion.Haller.Internationalization.FindString("Legion.Mouse.LeftButtonMessage")
						}
					};
					mw.ShowDialog();
					return;
				} else {
					LeftButtonCount--;
				}
			} 
			if (f is MouseButtonAction m3 && m3.Scancode == 0) {
				LeftButtonCount++;
			}
			DoSetAction(current, f);
		}


		

		/// <summary>
		/// The first five bytes become the key slot, which for a macro is the 0xF2 header. The slot
		/// is stored before GetRawPacket so that the rebuilt packet includes it. The whole data is
		/// sent Base64-encoded together with the slot position.
		/// </summary>
		protected void WriteKeyActionPacket(byte[] data, int position) {
			var message_data = Convert.ToBase64String(data);
			var bus = Locator.Current.GetService<MessageBus>(Device.DevicePath);
			KeyMatrix[position] = data.Take(5).ToArray();

			var (ProfileRawPacket, ProfileMacroData) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = ProfileRawPacket;
			this.ProfileRaw.ProfileMacroData = ProfileMacroData;
			this.ProfileRaw.Updata?.Invoke();
			bus.SendMessage((message_data, position), $"WriteActionPacket");
		}
		#endregion
	}
}

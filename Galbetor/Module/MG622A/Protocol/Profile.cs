/*
 * Turns one profile packet from the mouse into fields that can be edited and a set of per-button
 * actions, and can write them back out as bytes. The constructor calls Parse, which reads, in
 * order, a header, ten five-byte key entries, five DPI option pairs, performance bytes, surface,
 * battery and lighting data. Macro entries are decoded from separate macro records. Most setters
 * change a field, rebuild the whole packet with GetRawPacket, store it into the shared ProfileRaw
 * and invoke its Updata callback, and then post a message on the device's MessageBus. SetAction
 * keeps at least one left button mapped before DoSetAction writes the new key entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Legion.Haller;
using Galbetor.Database.Macro;
using Galbetor.Database.Macro.Interface;
using Galbetor.Module.MG622A.Protocol.Layout.Mutation;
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
using Galbetor.Module.Common.KeyboardMouse;
using DPITable = Galbetor.Module.MG622AB.Protocol.DPITable;
using Lighting = Galbetor.Module.MG646A.Protocol.Lighting;

namespace Galbetor.Module.MG622A.Protocol
{
	public class Profile
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public byte[] Name;
		/// <summary>
		/// Ten five-byte entries, and the list index is the button's device offset;
		/// WriteKeyActionPacket replaces entries in place.
		/// </summary>
		public List<byte[]> KeyMatrix;
		/// <summary>
		/// Five [x, y] pairs of DPI table indices, not DPI values, written back as two ushorts
		/// each.
		/// </summary>
		public List<ushort[]> PerformanceOptions;

		/// <summary>
		/// Wired and wireless rate codes; GetRawPacket writes one of them in the main slot,
		/// depending on IsWireMode, and writes both again at the end of the packet.
		/// </summary>
		public byte PerformanceReportRate;
		public byte PerformanceReportRate_W;
		public byte PerformanceCurrentDPI;
		public byte PerformanceDefaultDPI;
		/// <summary>
		/// Stored as the count minus one; GetPerformanceOptionsCount and SetPerformanceOptionsCount
		/// convert between the two.
		/// </summary>
		public byte PerformanceOptionsCount;
		public List<byte> PerformanceLockXY;
		/// <summary>
		/// This value is neither read from nor written to the packet; only GetLightingSpeed and
		/// SetLightingSpeed touch it.
		/// </summary>
		public byte PerformanceLightingSpeed = 2;
		/// <summary>
		/// Packed together with SurfaceMinSq as the high and low byte of GetSurfaceValue.
		/// </summary>
		public byte SurfacePixThresh;
		public byte SurfaceMinSq;
		public byte UnusedAcc;
		public byte UnusedLightness;
		public byte UnusedSleep;

		public Lighting LightingChannelParam;

		private readonly PrimitiveDevice Device;
		public readonly byte ProfileHardwareIndex;

		public ISet<IDeviceButtonAction> DeviceMatrix;

		/// <summary>
		/// The first two packet bytes, kept so that GetRawPacket writes them back unchanged.
		/// </summary>
		private byte[] Reserved1;
		public byte LightNoOff;
		public byte LightType;

		/// <summary>
		/// Taken from the device's "deviceMode" extra; it falls back to true when that value can't
		/// be read.
		/// </summary>
		public bool IsWireMode;

		/// <summary>
		/// Parse replaces any value above 0x02 with 0x01.
		/// </summary>
		public byte ChargeBatteryMode;

		// only use in set property
		private ProfileRaw ProfileRaw;
		/// <summary>
		/// Number of key entries mapped to mouse scancode 0x00; it is seeded in ParseKeyMatrix and
		/// kept current by SetAction.
		/// </summary>
		private int LeftButtonCount = 0;
		private DeviceClient CurrentDeviceClient;

		/// <summary>
		/// Writes the fields in the same order Parse reads them; also returns one macro record for
		/// each button whose current action is a macro, built with for_device false (macro id
		/// followed by steps).
		/// </summary>
		public (byte[] profile_raw, List<byte[]> macro_raw) GetRawPacket()
		{
			var ms = new MemoryStream();
			var bw = new BinaryWriter(ms);

			bw.Write(Reserved1);
			bw.Write(Name);
			foreach (var i in KeyMatrix)
			{
				bw.Write(i);
			}

			foreach (var option in PerformanceOptions)
			{
				ushort x = option[0];
				ushort y = option[1];

				bw.Write(x);
				bw.Write(y);
			}

			// The rate slot after the DPI options holds the wired code in wire mode and the
			// wireless code otherwise.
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
			foreach (var l in PerformanceLockXY)
			{
				bw.Write(l);
			}

			bw.Write(SurfacePixThresh);
			bw.Write(SurfaceMinSq);
			bw.Write(UnusedAcc);
			bw.Write(ChargeBatteryMode);
			bw.Write(UnusedSleep);

			bw.Write(LightingChannelParam.GetPacketRaw());
			// Trailing wireless and wired rate bytes, in the order Parse reads them when the
			// packet is long enough.
			bw.Write(PerformanceReportRate_W);
			bw.Write(PerformanceReportRate);

			var macros = new List<byte[]>();

			foreach (var m in DeviceMatrix)
			{
				// The layout position gives the device offset, from which ConvertMacro derives the
				// macro id.
				var position = MG622ALayoutKeyboard.GetDefaultPosition(m.DefaultAction);

				// MacroAction
				if (m.CurrentAction is MacroAction c)
				{
					macros.Add(ConvertMacro(position.DeviceOffset, c, false));
				}
			}


			// GetBuffer returns the whole internal buffer, which can be longer than what was
			// written, so it is cut to ms.Length.
			return (
				profile_raw: ms.GetBuffer().Take((int)ms.Length).ToArray(),
				macro_raw: macros
			);

		}

		public Profile(DeviceClient device,ProfileRaw profile_raw, int profile_index)
		{
			// Must be stored before Parse runs, because Parse hands ProfileRaw to the Lighting
			// constructor.
			ProfileRaw = profile_raw;
			var reader = new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket));
			ProfileHardwareIndex = (byte)profile_index;
			CurrentDeviceClient = device;
			Device = device.Device;
			try
			{
				// Any failure, such as a missing key or a value that isn't a bool, leaves the
				// profile in wired mode.
				IsWireMode = Device.Extra["deviceMode"].ToObject<bool>();
			}
			catch (Exception)
			{
				IsWireMode = true;
			}
			Parse(reader, profile_raw.ProfileMacroData, device.CurrentMacroManager as MacroManager);
		}

		public int GetDPIOptionX(int index)
		{
			// Maps the stored x index back to a DPI value through DPITable.Index2DPI.
			return DPITable.Index2DPI[PerformanceOptions[index][0]];
		}

		public void SetDPIOptionX(int index, int DPI)
		{
			// Both axes get the same index, so this setter always leaves x equal to y; a DPI that
			// is not a key of DPI2Index throws.
			PerformanceOptions[index][0] = DPITable.DPI2Index[DPI];
			PerformanceOptions[index][1] = DPITable.DPI2Index[DPI];

			// The device is notified before the raw packet is rebuilt; the tuple carries the
			// option index and the x index twice.
			var messageBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);
			messageBus.SendMessage(
				(index, (int)PerformanceOptions[index][0], (int)PerformanceOptions[index][0]),
				"WritePerformanceValuePacket"
			);

			// sync raw packet
			var (profile_raw, macro_raw) = this.GetRawPacket();
			ProfileRaw.ProfileRawPacket = profile_raw;
			ProfileRaw.ProfileMacroData = macro_raw;
			ProfileRaw.Updata?.Invoke();
		}

		public void SetLightingEffect(byte channel, int effect, Color c, Color c_alt, int speed)
		{
			LightingChannelParam.SetLightingEffect(channel, effect, c, c_alt, speed);
			// sync raw packet
			var (profile_raw, macro_raw) = this.GetRawPacket();
			ProfileRaw.ProfileRawPacket = profile_raw;
			ProfileRaw.ProfileMacroData = macro_raw;
			ProfileRaw.Updata?.Invoke();
		}

		/// <summary>
		/// Inverse of SetReportRate: code 0x04 gives index 1, and SetReportRate(1) stores 0x04;
		/// unknown codes give -1.
		/// </summary>
		public int GetReportRate()
		{
			switch (PerformanceReportRate)
			{
				case 0x00:
					return 0x03;

				case 0x02:
					return 0x02;

				case 0x04:
					return 0x01;

				case 0x08:
					return 0x00;

				default:
					return -1;
			}
		}

		/// <summary>
		/// Only codes 0x00 and 0x08 map to an index here; codes 0x04 and 0x02, which
		/// SetReportRate_W can store, give -1.
		/// </summary>
		public int GetReportRate_W()
		{
			switch (PerformanceReportRate_W)
			{
				case 0x00:
					return 0x03;

				case 0x08:
					return 0x00;

				default:
					return -1;
			}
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
		/// Rebuilds and stores the raw packet first, then sends the mode value under this method's
		/// own name.
		/// </summary>
		private void WriteChargeBatteryModePacket(int intChargeBatteryMode)
		{
			var (profile_raw, macro_raw) = this.GetRawPacket();
			ProfileRaw.ProfileRawPacket = profile_raw;
			ProfileRaw.ProfileMacroData = macro_raw;
			ProfileRaw.Updata?.Invoke();

			var messageBus = Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath);
			messageBus.SendMessage(
				intChargeBatteryMode,
				nameof(WriteChargeBatteryModePacket)
			);
		}

		public void SetReportRate(int index)
		{
			// An index outside 0 to 3 keeps result 0, the same code as index 3.
			int result = 0;
			switch (index)
			{
				case 0: result = 0x08; break;
				case 1: result = 0x04; break;
				case 2: result = 0x02; break;
				case 3: result = 0x00; break;
			}

			PerformanceReportRate = (byte)result;

			// sync raw packet
			var (profile_raw, macro_raw) = this.GetRawPacket();
			ProfileRaw.ProfileRawPacket = profile_raw;
			ProfileRaw.ProfileMacroData = macro_raw;
			ProfileRaw.Updata?.Invoke();

			var messageBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);
			messageBus.SendMessage(
				result,
				"WriteReportRatePacket"
			);
		}

		/// <summary>
		/// Same code mapping as SetReportRate, and it is sent under the same
		/// "WriteReportRatePacket" message name.
		/// </summary>
		public void SetReportRate_W(int index)
		{
			int result = 0;
			switch (index)
			{
				case 0: result = 0x08; break;
				case 1: result = 0x04; break;
				case 2: result = 0x02; break;
				case 3: result = 0x00; break;
			}

			PerformanceReportRate_W = (byte)result;

			// sync raw packet
			var (profile_raw, macro_raw) = this.GetRawPacket();
			ProfileRaw.ProfileRawPacket = profile_raw;
			ProfileRaw.ProfileMacroData = macro_raw;
			ProfileRaw.Updata?.Invoke();

			var messageBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);
			messageBus.SendMessage(
				result,
				"WriteReportRatePacket"
			);
		}

		public void SetLightingSpeed(int value)
		{
			// Only stores the value; nothing is resynced or sent, since this field is not part of
			// the packet.
			PerformanceLightingSpeed = (byte)value;
		}

		internal void SetChargeBatteryMode(int index)
		{
			byte result;

			// The byte cast keeps only the low 8 bits, for example 258 becomes 2; unlike Parse,
			// nothing here clamps values above 0x02.
			result = (byte)index;
			ChargeBatteryMode = result;

			int intChargeBatteryMode = Convert.ToUInt16(ChargeBatteryMode);
			WriteChargeBatteryModePacket(intChargeBatteryMode);
		}

		/// <summary>
		/// Updates and syncs through the variant that doesn't notify, then sends the new index to
		/// the device.
		/// </summary>
		public void SetPerformanceActiveIndex(int active)
		{
			SetPerformanceActiveIndexWithoutNotifiyDevice(active);
			var messageBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);
			messageBus.SendMessage(
				(int)PerformanceCurrentDPI,
				"WriteDPIActiveIndexPacket"
			);
		}

		public void SetPerformanceActiveIndexWithoutNotifiyDevice(int active)
		{
			PerformanceCurrentDPI = (byte)active;

			// sync raw packet
			var (profile_raw, macro_raw) = this.GetRawPacket();
			ProfileRaw.ProfileRawPacket = profile_raw;
			ProfileRaw.ProfileMacroData = macro_raw;
			ProfileRaw.Updata?.Invoke();
		}

		public void SetPerformanceOptionsCount(int count)
		{
			// A count of 3 is stored as 2; a count of 0 wraps to 255 in the byte cast.
			PerformanceOptionsCount = (byte)(count - 1);

			// sync raw packet
			var (profile_raw, macro_raw) = this.GetRawPacket();
			ProfileRaw.ProfileRawPacket = profile_raw;
			ProfileRaw.ProfileMacroData = macro_raw;
			ProfileRaw.Updata?.Invoke();

			var messageBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);
			messageBus.SendMessage(
				(int)PerformanceOptionsCount,
				"WriteDPIMaxLevelPacket"
			);
		}

		public int GetPerformanceOptionsCount()
		{
			return PerformanceOptionsCount + 1;
		}

		public int GetSurfaceValue()
		{
			// For example, PixThresh 0x12 and MinSq 0x34 give 0x1234.
			return (SurfacePixThresh << 8) | SurfaceMinSq;
		}

		public void SetSurfaceValue(int v)
		{
			// Inverse of GetSurfaceValue; only the low 16 bits of v are kept.
			SurfacePixThresh = (byte)(v >> 8);
			SurfaceMinSq = (byte)v;

			// sync raw packet
			var (profile_raw, macro_raw) = this.GetRawPacket();
			ProfileRaw.ProfileRawPacket = profile_raw;
			ProfileRaw.ProfileMacroData = macro_raw;
			ProfileRaw.Updata?.Invoke();
		}
		/// <summary>
		/// Reads the ten key entries; entry i is matched to the layout position whose DeviceOffset
		/// is i, and each becomes a DeviceButtonAction in DeviceMatrix.
		/// </summary>
		private void ParseKeyMatrix(BinaryReader reader, List<byte[]> macros, MacroManager macroManager)
		{
			DeviceMatrix = new HashSet<IDeviceButtonAction>();
			for (var i = 0; i < 10; i++)
			{
				var rmb = reader.ReadBytes(5);
				KeyMatrix.Add(rmb);

				var position = MG622ALayoutKeyboard.KeyMatrix.FirstOrDefault(x => x.DeviceOffset == i);

				// 0xf2 - macro record action indicator
				if (rmb[0] == 0xf2)
				{
					// The entry's second byte is the macro id, matched against the first byte of
					// each macro record.
					var macro_raw = macros.FirstOrDefault(s => s[0] == rmb[1]);
					if (macro_raw == null)
					{
						Logger.Fatal("Cannot get the macro data of {0} in mg622a", i);
						// With only the id byte, the decoder below finds no steps and produces an
						// empty sequence.
						macro_raw = new byte[] { rmb[1] };
					}

					var decodeReader = new BinaryReader(
						new MemoryStream(
							macro_raw,
							1, // skip the first byte
							macro_raw.Length - 1
						)
					);
					List<IMacroAction> macro_seq = new List<IMacroAction>();

					// Each step is an opcode byte followed by its operands; opcodes not listed are
					// skipped without consuming any operand bytes.
					while (true)
					{
						var action = decodeReader.ReadBytes(1);
						if (action.Length == 0) // EndOfStream
						{
							break;
						}

						switch (action[0])
						{
							case 0x01: // Interval
								try
								{
									// The two bytes are reversed before BitConverter, so on a
									// little-endian machine bytes 0x01 0x2C give 300.
									macro_seq.Add(new MacroIntervalAction
									{
										Interval = BitConverter.ToUInt16(decodeReader.ReadBytes(2).Reverse().ToArray(), 0)
									});
								}
								catch (ArgumentException)
								{
									// ToUInt16 throws ArgumentException when fewer than two bytes
									// remain, so a cut-off interval becomes 0.
									macro_seq.Add(new MacroIntervalAction
									{
										Interval = 0
									});
								}

								break;

							case 0x02:
								macro_seq.Add(new MacroPressKeyboardAction
								{
									Scancode = Galbetor.Scancode.Table.Scancode.ConvertToPS2Set1(new byte[]
									{
										decodeReader.ReadByte()
									})
								});
								break;

							case 0x03: // Keyboard Up
								macro_seq.Add(new MacroReleaseKeyboardAction
								{
									Scancode = Galbetor.Scancode.Table.Scancode.ConvertToPS2Set1(new byte[]
									{
										decodeReader.ReadByte()
									})
								});
								break;

							case 0x04: // Mouse Button Down
								macro_seq.Add(new MacroPressMouseButtonAction
								{
									Scancode = MouseActionTable.ConvertMacroMouseButton(decodeReader.ReadByte())
								});
								break;

							case 0x05: // Mouse Button Up
								macro_seq.Add(new MacroReleaseMouseButtonAction
								{
									Scancode = MouseActionTable.ConvertMacroMouseButton(decodeReader.ReadByte())
								});
								break;

							case 0x08: // Mouse Roll Up
								macro_seq.Add(new MacroMouseWheelUpAction());
								break;

							case 0x09: // Mouse Roll Down
								macro_seq.Add(new MacroMouseWheelDownAction());
								break;
						}
					}

					// The decoded steps are matched to a stored macro, and the result is kept
					// together with the raw entry in the MacroAction.
					var matched_macro = macroManager.FindByMacroActionSequence(macro_seq);

					var device_button_action = new DeviceButtonAction(
						position.DeviceOffset,
						new MacroAction(
							CurrentDeviceClient.CurrentMacroManager as MacroManager,
							rmb,
							matched_macro
						),
						position.KeyAction
					);
					DeviceMatrix.Add(device_button_action);
				}
				else
				{
					// function key
					if (rmb[0] == 0xfe && rmb.Length == 5)
					{
						// The key action is looked up from bytes 1 and 2; if none is found, a
						// KBAction is built from byte 1 alone.
						var keyboard_action = (KBAction)Galbetor.Module.KG828UR.Protocol.Layout.Mutation.KeyboardActionTable.GetKeyMatrixAction(new byte[] { rmb[1], rmb[2] });
						if (keyboard_action == null)
						{
							keyboard_action = new KBAction(new byte[] { rmb[1] }, true);
						}

						if (!MouseActionTable.KeyMatrixMap.Keys.Contains(keyboard_action))
						{
							// KeyMatrixMap belongs to the MouseActionTable type, not to this
							// profile, so one entry added here is seen by every profile.
							MouseActionTable.KeyMatrixMap.Add(keyboard_action, rmb);
						}
					}

					#region Normal Key
					var normal_key = MouseActionTable.GetKeyMatrixAction(rmb);

					// Seeds LeftButtonCount with every entry that decodes as mouse scancode 0x00.
					if (normal_key is MouseButtonAction m && m.Scancode == 0x00)
					{
						LeftButtonCount++;
					}

					var device_button_action_fuck = new DeviceButtonAction(
							position.DeviceOffset,
							normal_key,
							position.KeyAction
						);
					DeviceMatrix.Add(device_button_action_fuck);
					#endregion
				}
			}
		}

		private void Parse(BinaryReader reader, List<byte[]> macros, MacroManager macroManager)
		{
			// Fixed part of the layout: 2 + 30 + 50 key bytes + 20 option bytes + 4 + 6 + 5 = 117
			// bytes before the lighting block.
			Reserved1 = reader.ReadBytes(2);
			Name = reader.ReadBytes(30);
			KeyMatrix = new List<byte[]>();

			ParseKeyMatrix(reader, macros, macroManager);

			PerformanceOptions = new List<ushort[]>();
			for (var i = 0; i < 5; i++)
			{
				var x = reader.ReadUInt16();
				var y = reader.ReadUInt16();
				PerformanceOptions.Add(new ushort[] { x, y });
			}

			PerformanceReportRate = reader.ReadByte();
			PerformanceCurrentDPI = reader.ReadByte();
			PerformanceDefaultDPI = reader.ReadByte();
			PerformanceOptionsCount = reader.ReadByte();
			PerformanceLockXY = new List<byte>();
			for (var i = 0; i < 6; i++)
			{
				var l = reader.ReadByte();
				PerformanceLockXY.Add(l);
			}

			SurfacePixThresh = reader.ReadByte();
			SurfaceMinSq = reader.ReadByte();
			UnusedAcc = reader.ReadByte();
			ChargeBatteryMode = reader.ReadByte();
			if(ChargeBatteryMode > 0x02)
			{
				ChargeBatteryMode = 0x01;
			}
			UnusedSleep = reader.ReadByte();
			LightingChannelParam = new Lighting(Device, reader, ProfileRaw);
			// These checks use the total stream length; a stream of 129 bytes or fewer gets
			// wireless code 0x00.
			if (reader.BaseStream.Length > 129)
			{
				PerformanceReportRate_W = reader.ReadByte();
			}
			else
			{
				PerformanceReportRate_W = 0x00;
			}
			if (reader.BaseStream.Length > 130)
			{
				// When present, this trailing byte replaces the wired rate read earlier.
				PerformanceReportRate = reader.ReadByte();
			}
		}

		/// <summary>
		/// The device form is 0xf2, the macro id, three zero bytes, 27 zero bytes, a zero play-mode
		/// byte and a zero two-byte step delay, then the steps. The other form is just the macro id
		/// and steps, the shape ParseKeyMatrix decodes.
		/// </summary>
		internal byte[] ConvertMacro(int button_offset, MacroAction m, bool for_device = true)
		{
			var datagram = new byte[27];
			var macroStepDelay = BitConverter.GetBytes((ushort)0).Reverse();

			List<byte> macro_packet = new List<byte>();
			byte macroId = MacroIdMap.GetMacroId(ProfileHardwareIndex, button_offset);
			if (for_device)
			{
				macro_packet.Add(0xf2);
				macro_packet.Add(macroId);
				macro_packet.Add(0x00);
				macro_packet.Add(0x00);
				macro_packet.Add(0x00);

				macro_packet.AddRange(datagram);

				macro_packet.Add(new byte());	//PlayMode
				macro_packet.AddRange(macroStepDelay);
			}
			else
			{
				macro_packet.Add(macroId);
			}

			foreach (var seq in m.MacroData.MacroActionSequence)
			{
				// KeyUp
				if (seq is MacroReleaseKeyboardAction release_kb)
				{
					// Only the first byte of the USB HID conversion is written for a key step.
					var kb_bytes = Galbetor.Scancode.Table.Scancode.ConvertToUSBHID(release_kb.Scancode);
					macro_packet.Add(0x03);
					macro_packet.Add(kb_bytes[0]);
				}
				// KeyDown
				else if (seq is MacroPressKeyboardAction press_kb)
				{
					var kb_bytes = Galbetor.Scancode.Table.Scancode.ConvertToUSBHID(press_kb.Scancode);
					macro_packet.Add(0x02);
					macro_packet.Add(kb_bytes[0]);
				}
				// Interval
				else if (seq is MacroIntervalAction interval)
				{
					macro_packet.Add(0x01);
					// Written high byte first, so an interval of 300 becomes 0x01 0x01 0x2C.
					var interval_bytes = BitConverter.GetBytes((ushort)interval.Interval);
					var interval_bytes_reverse = interval_bytes.Reverse().ToArray();
					macro_packet.AddRange(interval_bytes_reverse);
				}
				// Mouse Button Down
				if (seq is MacroPressMouseButtonAction mouse_down)
				{
					macro_packet.Add(0x04);
					var mouse = MouseActionTable.MacroMouseButtonMap[mouse_down.Scancode];
					macro_packet.Add(mouse);

				}
				// Mouse Button Up
				if (seq is MacroReleaseMouseButtonAction mouse_up)
				{
					macro_packet.Add(0x05);
					var mouse = MouseActionTable.MacroMouseButtonMap[mouse_up.Scancode];
					macro_packet.Add(mouse);
				}
				// Roller Up
				if (seq is MacroMouseWheelUpAction)
				{
					macro_packet.Add(0x08);
				}
				// Roller Down
				if (seq is MacroMouseWheelDownAction)
				{
					macro_packet.Add(0x09);
				}
			}

			return macro_packet.ToArray();
		}

		/// <summary>
		/// Finds the DeviceMatrix entry for this button and builds the raw bytes for the action's
		/// type. It updates that entry and the passed-in action, then writes. Other action types,
		/// and macros with a null sequence, are ignored.
		/// </summary>
		internal void DoSetAction(IDeviceButtonAction current, IBareButtonAction f)
		{
			var kp = MG622ALayoutKeyboard.GetDefaultPosition(current.DefaultAction);
			var a = DeviceMatrix.FirstOrDefault(x => x.DefaultAction.Equals(kp.KeyAction));
			var macro_id = MacroIdMap.GetMacroId(ProfileHardwareIndex, kp.DeviceOffset);
			// MacroAction
			if (f is MacroAction c && c.MacroData.MacroActionSequence != null)
			{
				var fff = ConvertMacro(kp.DeviceOffset, c);

				// Set before WriteKeyActionPacket so that GetRawPacket already includes the new
				// macro in its macro records.
				a.CurrentAction = f;
				WriteKeyActionPacket(fff, kp.DeviceOffset);
				current.CurrentAction = f;
			}
			else if (f is MouseButtonAction mouse)
			{
				var bbb = MouseActionTable.GetKeyMatrixRaw(mouse);
				a.CurrentAction = f;
				WriteKeyActionPacket(bbb, kp.DeviceOffset);
				current.CurrentAction = f;
			}
			else if (f is KBBaseAction keyboard)
			{
				var bbb = MouseActionTable.GetKeyMatrixRaw(keyboard);
				a.CurrentAction = f;
				WriteKeyActionPacket(bbb, kp.DeviceOffset);
				current.CurrentAction = f;
			}
		}

		/// <summary>
		/// Example: if LeftButtonCount is 1 and a left button is changed to a keyboard key, num
		/// drops to 0, a dialog is shown and nothing changes. Changing left to left decrements and
		/// then increments, so the count stays the same.
		/// </summary>
		internal void SetAction(IDeviceButtonAction current, IBareButtonAction f)
		{
			int num = LeftButtonCount;
			if (current.CurrentAction is MouseButtonAction mouse && mouse.Scancode == 0x00)
			{
				if (f is MouseButtonAction f_mouse)
				{
					if (f_mouse.Scancode != 0x00)
					{
						num--;
					}
				}
				else
				{
					num--;
				}
				if (num < 1)
				{
					var messageWindow = new LegionMessageWindow(this.CurrentDeviceClient.Disposables)
					{
						Owner = System.Windows.Application.Current.MainWindow,
						MessageText =
						{
							Text = Internationalization.FindString("Legion.Mouse.LeftButtonMessage")
						}
					};
					messageWindow.ShowDialog();
					return;
				}
				LeftButtonCount--;
			}

			// 如果修改后按钮为左键，则可配置左键数
			if (f is MouseButtonAction mouse2 && mouse2.Scancode == 0x00)
			{
				LeftButtonCount++;
			}

			DoSetAction(current, f);
		}

		protected void WriteKeyActionPacket(byte[] data, int position)
		{
			var base64 = Convert.ToBase64String(data);
			var messageBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);

			// Only the first five bytes go into the key matrix; for a macro that is the 0xf2
			// header, while the full bytes are sent as base64.
			KeyMatrix[position] = data.Take(5).ToArray();

			// sync raw packet
			var (profile_raw, macro_raw) = this.GetRawPacket();
			ProfileRaw.ProfileRawPacket = profile_raw;
			ProfileRaw.ProfileMacroData = macro_raw;
			ProfileRaw.Updata?.Invoke();

			// to ProfileViewModel
			messageBus.SendMessage(
				(base64, position),
				"WriteActionPacket"
			);
		}
	}
}

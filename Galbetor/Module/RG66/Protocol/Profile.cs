/*
 * Holds one RG66 profile's settings and key bindings, built over a ProfileRaw whose raw packet the
 * constructor hands to Lighting through Parse. Each setter follows the same sequence: change a
 * field, rebuild the packet with GetRawPacket, copy it back into the shared ProfileRaw, fire its
 * Updata callback, and in most cases post a named message on the MessageBus registered under the
 * device path. Key binding runs SetAction, which guards the count of left-button bindings, then
 * DoSetAction, which encodes the action and passes it to WriteKeyActionPacket. ConvertMacro writes
 * the same opcode records that ParseKeyMatrix decodes.
 */
using Newtonsoft.Json;

using NLog;

using ReactiveUI;

using Splat;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;

using Galbetor.Database.Macro;
using Galbetor.Database.Macro.Interface;
using Galbetor.Module.KG828UR.Protocol.Layout.Mutation;
using Galbetor.Module.RG66.Protocol.Layout.Mutation;
using DPITable = Galbetor.Module.MG622AB.Protocol.DPITable;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;

using Legion.Haller;

namespace Galbetor.Module.RG66.Protocol
{
	public class Profile
	{
		public byte[] Name;

		/// <summary>
		/// Five raw bytes per key offset; WriteKeyActionPacket replaces entries by offset.
		/// </summary>
		public List<byte[]> KeyMatrix;

		public List<ushort[]> PerformanceOptions;

		/// <summary>
		/// Raw rate code 0x00, 0x02, 0x04 or 0x08; GetReportRate turns these into indexes 3 to 0.
		/// </summary>
		public byte PerformanceReportRate;
		public byte PerformanceReportRate_W;
		public byte PerformanceCutoffHeight;
		public byte PerformanceSurfaceDisable;
		public byte PerformanceCurrentDPI;
		public byte PerformanceDefaultDPI;
		/// <summary>
		/// Stored zero-based; GetPerformanceOptionsCount adds one back.
		/// </summary>
		public byte PerformanceOptionsCount;
		public List<byte> PerformanceLockXY;

		/// <summary>
		/// SurfacePixThresh is the high byte and SurfaceMinSq the low byte of GetSurfaceValue.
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

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public byte LightNoOff;
		public byte LightType;
		public bool IsWireMode;
		public byte ChargeBatteryMode;

		/// <summary>
		/// Shared with the caller; each setter replaces its packet and macro list and then invokes
		/// its Updata callback.
		/// </summary>
		private ProfileRaw ProfileRaw;
		/// <summary>
		/// Number of offsets bound to mouse button scancode 0, counted in ParseKeyMatrix and kept
		/// up to date by SetAction.
		/// </summary>
		private int LeftButtonCount;
		private DeviceClient CurrentDeviceClient;//为了按下左键做检查



		/// <summary>
		/// Writes only the lighting block into the returned bytes, and the returned macro list is
		/// empty.
		/// </summary>
		public (byte[] raw, List<byte[]> macro_datas) GetRawPacket()
		{
			MemoryStream ms = new MemoryStream();

			BinaryWriter writer = new BinaryWriter(ms);

			writer.Write(this.LightingChannelParam.GetPacketRaw());
            List<byte[]> list = new List<byte[]>();

			// GetBuffer can return more bytes than were written, so Take trims the result to the
			// stream length.
			return (ms.GetBuffer().Take((int)ms.Length).ToArray(), list);
		}

		/// <summary>
		/// profile_index becomes ProfileHardwareIndex, which selects the MacroIdMap table, so macro
		/// encoding works only for 0 or 1.
		/// </summary>
		public Profile(DeviceClient device,ProfileRaw profile_raw, int profile_index)
		{
			LeftButtonCount = 0; // 设备左键按键统计
			this.ProfileRaw = profile_raw;
			MemoryStream memoryStream = new MemoryStream(profile_raw.ProfileRawPacket);
			BinaryReader reader = new BinaryReader(memoryStream);

			this.ProfileHardwareIndex = (byte)profile_index;

			this.CurrentDeviceClient = device;
			this.Device = device.Device;

			this.IsWireMode = true; //wired
			
			// The manager is cast with as, so a manager of any other type reaches Parse as null.
			this.Parse(reader, profile_raw.ProfileMacroData, device.CurrentMacroManager as MacroManager);

		}

		public int GetReportRate()
		{
			// Inverse of SetReportRate: a stored 0x04 gives index 1, and any unlisted code gives
			// -1.
			return this.PerformanceReportRate switch
			{
				0x00 => 3,
				0x02 => 2,
				0x04 => 1,
				0x08 => 0,
				_ => -1
			};
		}

		public int GetReportRate_W()
		{
			return this.PerformanceReportRate_W switch
			{
				0x00 => 3,
				0x02 => 2,
				0x04 => 1,
				0x08 => 0,
				_ => -1
			};
		}

		internal int GetChargeBatteryMode()
		{
			return this.ChargeBatteryMode;
		}

		public int GetCutoffHeight()
		{
			return this.PerformanceCutoffHeight;
		}

		internal bool GetSurfaceDisable()
		{
			return this.PerformanceSurfaceDisable != 0;
		}
		internal void SetChargeBatteryMode(int index)
		{
			// The index is truncated to a byte, so 300 is stored as 44, and that stored value is
			// what the message carries.
			byte data = (byte)index;	
			this.ChargeBatteryMode = data;
			int intSurfaceDisable = Convert.ToUInt16(this.ChargeBatteryMode);
			this.WriteChargeBatteryModePacket(intSurfaceDisable);
		}
		/// <summary>
		/// Refreshes the ProfileRaw and fires Updata before the value is posted.
		/// </summary>
		private void WriteChargeBatteryModePacket(int intChargeBatteryMode)
		{
			(var profileData, var macroDatas) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = profileData;
			this.ProfileRaw.ProfileMacroData = macroDatas;
			this.ProfileRaw.Updata?.Invoke();

			Locator.Current.GetService<MessageBus>(this.CurrentDeviceClient.Device.DevicePath).SendMessage(intChargeBatteryMode, "WriteChargeBatteryModePacket");
		}

		public void SetReportRate(int index)
		{
			// Indexes 0 to 3 become codes 8, 4, 2 and 0; any other index also becomes 0, the same
			// as index 3.
			var v = index switch
			{
				0 => 8,
				1 => 4,
				2 => 2,
				3 => 0,
				_ => 0
			};
			this.PerformanceReportRate = Convert.ToByte(v);

			(var profileData, var macroDatas) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = profileData;
			this.ProfileRaw.ProfileMacroData = macroDatas;
			this.ProfileRaw.Updata?.Invoke();

			// The message carries the raw code, not the index.
			Locator.Current.GetService<MessageBus>(this.Device.DevicePath).SendMessage(v, "WriteReportRatePacket");
		}

		
		public void SetReportRate_W(int index)
		{
			// Same mapping as SetReportRate, but stored in PerformanceReportRate_W; it posts under
			// the same message name.
			var v = index switch
			{
				0 => 8,
				1 => 4,
				2 => 2,
				3 => 0,
				_ => 0
			};
			this.PerformanceReportRate_W = Convert.ToByte(v);

			(var profileData, var macroDatas) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = profileData;
			this.ProfileRaw.ProfileMacroData = macroDatas;
			this.ProfileRaw.Updata?.Invoke();

			Locator.Current.GetService<MessageBus>(this.Device.DevicePath).SendMessage(v, "WriteReportRatePacket");
		}

		public void SetCutoffHeight(int value)
		{
			// Values above 255 wrap, so 260 is stored as 4.
			this.PerformanceCutoffHeight = (byte)value;

			(var profileData, var macroDatas) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = profileData;
			this.ProfileRaw.ProfileMacroData = macroDatas;
			this.ProfileRaw.Updata?.Invoke();

			Locator.Current.GetService<MessageBus>(this.Device.DevicePath).SendMessage((int)this.PerformanceCutoffHeight, "WriteCutoffHeightLevelPacket");
		}

		public void SetSurfaceDisable(bool disabled)
		{
			// true stores 0 and false stores 1.
			var data = disabled ? (byte)0 : (byte)1;

			
			this.PerformanceSurfaceDisable = data;

			(var profileData, var macroDatas) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = profileData;
			this.ProfileRaw.ProfileMacroData = macroDatas;
			this.ProfileRaw.Updata?.Invoke();
			int intSurfaceDisable = Convert.ToUInt16(this.PerformanceSurfaceDisable);

			Locator.Current.GetService<MessageBus>(this.CurrentDeviceClient.Device.DevicePath).SendMessage(intSurfaceDisable, "WriteSurfaceDisablePacket");
		}
		public int GetDPIOptionX(int index)
		{
			// Slot 0 of each option holds a DPI table index, which Index2DPI turns back into a DPI
			// value.
			return DPITable.Index2DPI[this.PerformanceOptions[index][0]];
		}

		public void SetDPIOptionX(int index, int DPI)
		{
			// The same table index goes into slots 0 and 1; the message tuple carries the option
			// index followed by slot 0 twice, and it is posted before the packet is rebuilt.
			this.PerformanceOptions[index][0] = DPITable.DPI2Index[DPI];
			this.PerformanceOptions[index][1] = DPITable.DPI2Index[DPI];
			Locator.Current.GetService<MessageBus>(this.Device.DevicePath)
				.SendMessage((index, (int)this.PerformanceOptions[index][0], (int)this.PerformanceOptions[index][0]), "WritePerformanceValuePacket");
			(var profileData, var macroDatas) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = profileData;
			this.ProfileRaw.ProfileMacroData = macroDatas;
			this.ProfileRaw.Updata?.Invoke();
		}

		public void SetPerformanceActiveIndex(int active)
		{
			// The WithoutNotifiyDevice variant updates only local state; this method also posts
			// the stored byte.
			this.SetPerformanceActiveIndexWithoutNotifiyDevice(active);
			Locator.Current.GetService<MessageBus>(this.Device.DevicePath).SendMessage((int)this.PerformanceCurrentDPI, "WriteDPIActiveIndexPacket");
		}


		public void SetPerformanceActiveIndexWithoutNotifiyDevice(int active)
		{	
			this.PerformanceCurrentDPI = (byte)active;
			(var profileData, var macroDatas) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = profileData;
			this.ProfileRaw.ProfileMacroData = macroDatas;
			this.ProfileRaw.Updata?.Invoke();
		}


		public void SetPerformanceOptionsCount(int count)
		{
			// Count 5 is stored as 4, and count 0 wraps to 255.
			this.PerformanceOptionsCount = (byte)(count - 1);

			(var profileData, var macroDatas) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = profileData;
			this.ProfileRaw.ProfileMacroData = macroDatas;
			this.ProfileRaw.Updata?.Invoke();

			Locator.Current.GetService<MessageBus>(this.Device.DevicePath).SendMessage((int)this.PerformanceOptionsCount, "WriteDPIMaxLevelPacket");
		}

		public int GetPerformanceOptionsCount()
		{
			return this.PerformanceOptionsCount + 1;
		}

		public int GetSurfaceValue()
		{
			// Packs the two bytes into one int, so threshold 3 and minimum 16 give 0x0310, which
			// is 784.
			return (this.SurfacePixThresh << 8) | this.SurfaceMinSq;
		}

		public void SetSurfaceValue(int v)
		{
			// Reverse of GetSurfaceValue; bits above the low 16 are dropped, and no MessageBus
			// message is posted.
			this.SurfacePixThresh = (byte)(v >> 8);
			this.SurfaceMinSq = (byte)v;

			(var profileData, var macroDatas) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = profileData;
			this.ProfileRaw.ProfileMacroData = macroDatas;
			this.ProfileRaw.Updata?.Invoke();
		}

		public void SetLightingEffect(byte channel ,int effect, System.Windows.Media.Color c, System.Windows.Media.Color c_alt, int speed, bool randomcolor, byte mousebtns, bool usbbacklight, byte powerlow, System.Windows.Media.Color powerlow_c1, System.Windows.Media.Color powerlow_c2)
		{
			// Lighting takes all the channel parameters; the packet is then rebuilt from the
			// Lighting state, and no message is posted.
			this.LightingChannelParam.SetLightingEffect(channel, effect, c, c_alt, speed, randomcolor, mousebtns, usbbacklight, powerlow, powerlow_c1, powerlow_c2);
			(var profileData, var macroDatas) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = profileData;
			this.ProfileRaw.ProfileMacroData = macroDatas;
			this.ProfileRaw.Updata?.Invoke();
		}

		/// <summary>
		/// Reads ten 5-byte entries for offsets 0 to 9 and turns each into a DeviceButtonAction in
		/// DeviceMatrix, matched by offset to its RG66 layout position.
		/// </summary>
		private void ParseKeyMatrix(BinaryReader reader, List<byte[]> macros, MacroManager macroManager)
		{
			this.DeviceMatrix = new HashSet<IDeviceButtonAction>();
			for (int i = 0; i < 10; i++)
			{
				byte[] rmb = reader.ReadBytes(5);
				this.KeyMatrix.Add(rmb);
					
				var key_position = RG66LayoutKeyboard.KeyMatrix.FirstOrDefault(x => x.DeviceOffset == i);
				// First byte 0xF2 marks a macro binding; its second byte is the macro id, which is
				// compared with the first byte of each macro record.
				if (rmb[0] == 0xf2)
				{
					byte[] data = macros.FirstOrDefault(s => s[0] == rmb[1]);
					if(data == null)
					{
						Logger.Fatal("Cannot get the macro data of {0} in rg66", i);
					}
					//ignore first element in data
					BinaryReader br = new BinaryReader(new MemoryStream(data, 1, data.Length - 1));
					List<IMacroAction> macroActions = new List<IMacroAction>();
					while (true)
					{
						// An empty read means the stream has ended, which ends the loop.
						byte[] actionType = br.ReadBytes(1);
						if (actionType.Length == 0)
						{
							break;
						}

						switch (actionType[0])
						{
							case 0x01:
								try
								{
									// Two big-endian bytes, reversed so that BitConverter on a
									// little-endian machine reads them, so 0x01 0xF4 gives 500; if
									// fewer than two bytes remain, BitConverter throws an
									// ArgumentException and the interval becomes 0.
									macroActions.Add(new MacroIntervalAction { Interval = BitConverter.ToUInt16(br.ReadBytes(2).Reverse().ToArray(), 0) });
								}
								catch (ArgumentException)
								{
									macroActions.Add(new MacroIntervalAction { Interval = 0 });
								}
								break;
							case 0x02:
								macroActions.Add(new MacroPressKeyboardAction { Scancode = Scancode.Table.Scancode.ConvertToPS2Set1(new byte[] { br.ReadByte() }) });
								break;
							case 0x03:
								macroActions.Add(new MacroReleaseKeyboardAction { Scancode = Scancode.Table.Scancode.ConvertToPS2Set1(new byte[] { br.ReadByte() }) });
								break;
							case 0x04:
								macroActions.Add(new MacroPressMouseButtonAction { Scancode = MouseActionTable.ConvertMacroMouseButton(br.ReadByte()) });
								break;
							case 0x05:
								macroActions.Add(new MacroReleaseMouseButtonAction { Scancode = MouseActionTable.ConvertMacroMouseButton(br.ReadByte()) });
								break;
							case 0x08:
								macroActions.Add(new MacroMouseWheelUpAction());
								break;
							case 0x09:
								macroActions.Add(new MacroMouseWheelDownAction());
								break;
							// An unknown opcode consumes only its own byte, so any operands it
							// carries are read as the next opcodes.
							default:
								break;
						}
					}

					// Looks up a stored macro whose action sequence equals the decoded one.
					MacroModel macro_data = macroManager.FindByMacroActionSequence(macroActions);

					DeviceButtonAction action = new DeviceButtonAction(key_position.DeviceOffset, new MacroAction(this.CurrentDeviceClient.CurrentMacroManager as MacroManager, rmb, macro_data, null), key_position.KeyAction);

					this.DeviceMatrix.Add(action);
				}
				else
				{
					// 0xFE entries are keyboard bindings: the next two bytes select a keyboard
					// action, with a fallback to a KBAction built from the first byte, and the
					// pair is added to the static KeyMatrixMap when that action is not already a
					// key.
					if (rmb[0] == 0xfe && rmb.Length == 5)
					{
						KBAction action = (KBAction)KeyboardActionTable.GetKeyMatrixAction(new byte[] { rmb[1], rmb[2] });
						if (action == null)
						{
							action = new KBAction(new byte[] { rmb[1] }, true);
						}
						if (!MouseActionTable.KeyMatrixMap.Keys.Contains(action))
						{
							MouseActionTable.KeyMatrixMap.Add(action, rmb);
						}
					}

					var action_t = MouseActionTable.GetKeyMatrixAction(rmb);
						// Mouse button scancode 0 is counted as a left-button binding.
						if (action_t is MouseButtonAction mbt && mbt.Scancode == 0)
					{
						LeftButtonCount++;
					}
					DeviceButtonAction action_2 = new DeviceButtonAction(key_position.DeviceOffset, action_t, key_position.KeyAction);

					this.DeviceMatrix.Add(action_2);
				}
			}
		}

		private void Parse(BinaryReader reader, List<byte[]> macros, MacroManager macroManager)
		{
			// The reader is still at the start of the raw packet, so Lighting reads from the first
			// byte.
			this.LightingChannelParam = new Lighting(this.Device, reader, this.ProfileRaw);
		}


		/// <summary>
		/// For the device the output is a 5-byte key entry (0xF2, slot, three zeros), 27 zero
		/// bytes, a repeat count of 0 and a two-byte zero id, followed by the action records;
		/// otherwise it is just the slot byte followed by the records.
		/// </summary>
		internal byte[] ConvertMacro(int button_offset, MacroAction m, bool for_device = true)
		{
			
			byte[] t = new byte[27];
			byte RepeatCount = 0x00;
			// Zero as a two-byte big-endian value.
			IEnumerable<byte> mtid = BitConverter.GetBytes((short)00).Reverse();
			List<byte> raw = new List<byte>();
			// button_offset must be a key in MacroIdMap, and offsets 3, 4 and 10 produce 0xFF.
			byte macro_index = MacroIdMap.GetMacroId(this.ProfileHardwareIndex, button_offset);
			if (for_device)
			{
				raw.AddRange(new byte[] { 0xf2, macro_index, 0x00, 0x00, 0x00 });
				raw.AddRange(t);
				raw.Add(RepeatCount);
				raw.AddRange(mtid);
			}
			else
			{
				raw.Add(macro_index);
			}

			foreach (IMacroAction action in m.MacroData.MacroActionSequence)
			{
				if (action is MacroReleaseKeyboardAction kr)
				{
					var keys = Scancode.Table.Scancode.ConvertToUSBHID(kr.Scancode);
					raw.Add(0x03);
					// Only the first USB HID byte is written.
					raw.Add(keys[0]);
				}
				else if (action is MacroPressKeyboardAction kp)
				{
					var keys = Scancode.Table.Scancode.ConvertToUSBHID(kp.Scancode);
					raw.Add(0x02);
					raw.Add(keys[0]);
				}
				else
				{
					if (action is MacroIntervalAction interval_action)
					{
						raw.Add(0x01);
						// Written big-endian after a cast to short, so 500 becomes 0x01 0xF4 and
						// only the low 16 bits are kept.
						byte[] ns = BitConverter.GetBytes((short)interval_action.Interval).Reverse().ToArray();
						raw.AddRange(ns);
					}

					if (action is MacroPressMouseButtonAction mb)
					{
						raw.Add(0x04);
						raw.Add(MouseActionTable.MacroMouseButtonMap[mb.Scancode]);
					}

					if (action is MacroReleaseMouseButtonAction mb1)
					{
						raw.Add(0x05);
						raw.Add(MouseActionTable.MacroMouseButtonMap[mb1.Scancode]);
					}

					if (action is MacroMouseWheelUpAction)
					{
						raw.Add(0x08);
					}

					if (action is MacroMouseWheelDownAction)
					{
						raw.Add(0x09);
					}
				}
			}

			return raw.ToArray();
		}

		/// <summary>
		/// Finds the layout position for current's default action, then updates both the matching
		/// DeviceMatrix entry and current before the write; only macros with a sequence, mouse
		/// buttons and keyboard actions are written, and any other action changes nothing.
		/// </summary>
		internal void DoSetAction(IDeviceButtonAction current, IBareButtonAction f)
		{
			var default_key = RG66LayoutKeyboard.GetDefaultPosition(current.DefaultAction);
			var k = this.DeviceMatrix.FirstOrDefault(x => x.DefaultAction.Equals(default_key.KeyAction));
			byte macro_index = MacroIdMap.GetMacroId(this.ProfileHardwareIndex, default_key.DeviceOffset);

			if (f is MacroAction macro_action && macro_action.MacroData.MacroActionSequence != null)
			{
				// WriteKeyActionPacket keeps only the first five bytes in KeyMatrix but sends the
				// whole array.
				byte[] data = this.ConvertMacro(default_key.DeviceOffset, macro_action);
				k.CurrentAction = f;
				this.WriteKeyActionPacket(data, default_key.DeviceOffset);
				current.CurrentAction = f;
			}
			else if (f is MouseButtonAction mouse_action)
			{
				byte[] data = MouseActionTable.GetKeyMatrixRaw(mouse_action);
				k.CurrentAction = f;
				this.WriteKeyActionPacket(data, default_key.DeviceOffset);
				current.CurrentAction = f;
			}
			else if (f is KBBaseAction keyboard_action)
			{
				byte[] data = MouseActionTable.GetKeyMatrixRaw(keyboard_action);
				k.CurrentAction = f;
				this.WriteKeyActionPacket(data, default_key.DeviceOffset);
				current.CurrentAction = f;
			}
			
		}


		/// <summary>
		/// Projects the left-button count: if current holds scancode 0 and f is not scancode 0, lb
		/// drops by one, and below 1 a dialog is shown and nothing is written. With one left
		/// binding, replacing it with a keyboard key gives lb 0, so the change is blocked.
		/// </summary>
		internal void SetAction(IDeviceButtonAction current, IBareButtonAction f)
		{

			int lb = LeftButtonCount;

			if (current.CurrentAction is MouseButtonAction cb && cb.Scancode == 0)
			{
				if (f is MouseButtonAction gb)
				{
					if (gb.Scancode != 0)
						lb--;
				}
				else
				{
					lb--;
				}
				if (lb < 1)
				{
					LegionMessageWindow legionMessageWindow = new LegionMessageWindow(this.CurrentDeviceClient.Disposables)
					{
						Owner = Application.Current.MainWindow,
						MessageText = { Text = Internationalization.FindString("Legion.Mouse.LeftButtonMessage") }
					};
					legionMessageWindow.ShowDialog();
					return;
				}
				else
				{
					// Replacing left with left decrements here and increments below, so the count
					// stays the same.
					LeftButtonCount--;
				}
			}

			if (f is MouseButtonAction nb && nb.Scancode == 0)
			{
				LeftButtonCount++;
			}
			this.DoSetAction(current, f);
		}
		/// <summary>
		/// Updates the local KeyMatrix entry and the ProfileRaw, then sends the full data as base64
		/// together with its position.
		/// </summary>
		protected void WriteKeyActionPacket(byte[] data, int position)
		{


			string base64 = Convert.ToBase64String(data);
			var keys = Locator.Current.GetService<MessageBus>(this.Device.DevicePath);

			// position indexes KeyMatrix, so it must fall within the ten parsed entries.
			this.KeyMatrix[position] = data.Take(5).ToArray();

			(var profileData, var macroDatas) = GetRawPacket();
			this.ProfileRaw.ProfileRawPacket = profileData;
			this.ProfileRaw.ProfileMacroData = macroDatas;
			this.ProfileRaw.Updata?.Invoke();
			keys.SendMessage((base64, position), "WriteActionPacket");
		}
	}


}

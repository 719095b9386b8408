using System;
using System.Collections.Generic;
using System.Linq;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG646AB.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.MG646AB.Protocol
{
    /// <summary>
    /// The 93-byte profile of the mice that speak the receiver's protocol (MG646AB, and MG647AB
    /// through its subclass), as the device and ProfileRaw hold it:
    /// [0] report rate (1 to 4: 1000, 2000, 4000, 8000 Hz), [1..4] the button report rate kept for
    /// each report rate, at |rate - 4| (1 to 4: 1000, 500, 250, 125 Hz), [5] the triangle image
    /// (1 or 2), [6] the number of DPI levels less one, [7] the active level, [8..17] five levels
    /// as little-endian DPITable indexes, [18..19] the sleep time in seconds (little-endian),
    /// [20] the movement angle (signed), [21] the XY axis image (1 to 4), [22] the surface option
    /// (SurfaceOptionValue), [23] the lift-off height (1 to 3), [24..29] the three surface
    /// thresholds (little-endian), [30..83] six buttons by device offset, each a two-byte code
    /// (MouseActionTable) and its seven-byte parameter (key-multiple: 0, three key codes, 0, 0, 0),
    /// [84..92] reserved. Each setter rebuilds ProfileRaw's packet and posts what the device takes
    /// on the device's bus.
    /// </summary>
    public class Profile
    {
        private const int Buttons = 30;

        private readonly byte[] Packet;

        private readonly ProfileRaw ProfileRaw;

        private readonly PrimitiveDevice Device;

        public ISet<IDeviceButtonAction> DeviceMatrix { get; }

        public Profile(BaseDeviceClient client, ProfileRaw profile_raw, int profile_index = 0)
        {
            Device = client.Device;
            ProfileRaw = profile_raw;
            Packet = profile_raw.ProfileRawPacket.Take(93).ToArray();
            DeviceMatrix = new HashSet<IDeviceButtonAction>(MG646ABLayoutKeyboard.KeyMatrix.Select(position =>
                new DeviceButtonAction(position.DeviceOffset, ParseAction(Packet.Skip(Buttons + 9 * position.DeviceOffset).Take(2).ToArray()), position.KeyAction)));
        }

        protected virtual IBareButtonAction GetKeyMatrixAction(byte[] code) => MouseActionTable.GetKeyMatrixAction(code);

        protected virtual byte[] GetKeyMatrixRaw(IBareButtonAction action) => MouseActionTable.GetKeyMatrixRaw(action);

        protected virtual IDictionary<IBareButtonAction, byte[]> KeyMatrixMap => MouseActionTable.KeyMatrixMap;

        /// <summary>
        /// A code outside the table is a key bound by its key code: it joins the table, as the
        /// bind-key menu adds it, named after the key.
        /// </summary>
        private IBareButtonAction ParseAction(byte[] code)
        {
            var action = GetKeyMatrixAction(code);
            if (action == null)
            {
                action = new KBAction(new[] { new ConventKeys().ConventCode(code[0]) });
                KeyMatrixMap.Add(action, code);
            }
            return action;
        }

        private MessageBus Bus => Locator.Current.GetService<MessageBus>(Device.DevicePath);

        private void Save()
        {
            ProfileRaw.ProfileRawPacket = Packet.ToArray();
            ProfileRaw.Updata?.Invoke();
        }

        public int PerformanceCurrentDPI => Packet[7];

        public int GetDPIOptionX(int index)
        {
            return DPITable.Index2DPI[BitConverter.ToUInt16(Packet, 8 + 2 * index)];
        }

        /// <summary>
        /// The DPI must be one of DPITable's; the level takes its table index.
        /// </summary>
        public void SetDPIOptionX(int index, int dpi)
        {
            var value = DPITable.DPI2Index[dpi];
            BitConverter.GetBytes(value).CopyTo(Packet, 8 + 2 * index);
            Save();
            Bus.SendMessage((index, (int)value), "WritePerformanceValuePacket");
        }

        public int GetPerformanceOptionsCount()
        {
            return Packet[6] + 1;
        }

        public void SetPerformanceOptionsCount(int count)
        {
            Packet[6] = (byte)(count - 1);
            Save();
            WriteDPILevel();
        }

        public void SetPerformanceActiveIndex(int active)
        {
            SetPerformanceActiveIndexWithoutNotifiyDevice(active);
            WriteDPILevel();
        }

        public void SetPerformanceActiveIndexWithoutNotifiyDevice(int active)
        {
            Packet[7] = (byte)active;
            Save();
        }

        private void WriteDPILevel()
        {
            Bus.SendMessage(((int)Packet[6], (int)Packet[7]), "WriteDPIActiveIndexPacket");
        }

        public int GetReportRate()
        {
            return Packet[0];
        }

        public void SetReportRate(int rate)
        {
            SetReportRateActiveIndex(rate);
            WriteReportRate();
        }

        /// <summary>
        /// The rate the device reports it changed to: kept, not sent back.
        /// </summary>
        public void SetReportRateActiveIndex(int rate)
        {
            Packet[0] = (byte)rate;
            Save();
        }

        public byte[] GetButtonReportRate()
        {
            return Packet.Skip(1).Take(4).ToArray();
        }

        public int GetButtonReportRate_index()
        {
            return Packet[1 + Math.Abs(Packet[0] - 4)];
        }

        public void SetButtonReportRate(int rate)
        {
            Packet[1 + Math.Abs(Packet[0] - 4)] = (byte)rate;
            Save();
            WriteReportRate();
        }

        private void WriteReportRate()
        {
            Bus.SendMessage(new[] { Packet[0], (byte)GetButtonReportRate_index() }, "WriteReportRatePacket");
        }

        public int GetTriangleIndex()
        {
            return Packet[5];
        }

        public void SetTriangleIndex(int index)
        {
            Packet[5] = (byte)index;
            Save();
        }

        public int GetPowerPolicyMode()
        {
            return BitConverter.ToUInt16(Packet, 18);
        }

        public void SetPowerPolicyMode(int seconds)
        {
            BitConverter.GetBytes((ushort)seconds).CopyTo(Packet, 18);
            Save();
            Bus.SendMessage((seconds, 0), "WritePowerPolicyModePacket");
        }

        public int GetMovementAngle()
        {
            return (sbyte)Packet[20];
        }

        public void SetMovementAngle(int angle)
        {
            Packet[20] = (byte)angle;
            Save();
            Bus.SendMessage(Packet[20], "WriteMovementAnglePacket");
        }

        public int GetXYAxisSourceIndex()
        {
            return Packet[21];
        }

        public void SetXYAxisSourceIndex(int index)
        {
            Packet[21] = (byte)index;
            Save();
        }

        public int GetSurfaceOption()
        {
            return Packet[22];
        }

        public void SetSurfaceOption(int option)
        {
            Packet[22] = (byte)option;
            Save();
            WriteSurface();
        }

        public int GetCutoffHeight()
        {
            return Packet[23];
        }

        public void SetCutoffHeight(int height)
        {
            Packet[23] = (byte)height;
            Save();
            WriteSurface();
        }

        /// <summary>
        /// The device's custom data 3: the surface option and the lift-off height (1 starts the
        /// surface tuning, 2 sets the movement angle).
        /// </summary>
        private void WriteSurface()
        {
            Bus.SendMessage(new byte[] { 0x03, Packet[22], Packet[23] }, "WriteSurfaceDataPacket");
        }

        public int[] GetSurfaceValue()
        {
            return Enumerable.Range(0, 3).Select(i => (int)BitConverter.ToUInt16(Packet, 24 + 2 * i)).ToArray();
        }

        /// <summary>
        /// The thresholds the device measured: kept, not sent back.
        /// </summary>
        public void SetSurfaceValue(int[] thresholds)
        {
            for (var i = 0; i < 3; i++)
            {
                BitConverter.GetBytes((ushort)thresholds[i]).CopyTo(Packet, 24 + 2 * i);
            }
            Save();
        }

        public byte[] GetFunctionParamData(int key_index)
        {
            return Packet.Skip(Buttons + 9 * key_index + 2).Take(7).ToArray();
        }

        public string GetKeyCombName(string key1, string key2, string key3)
        {
            return string.Join("+", new[] { key1, key2, key3 }.Where(name => !string.IsNullOrEmpty(name)));
        }

        /// <summary>
        /// The keys of the button's key-multiple, or the given name when it holds none.
        /// </summary>
        public string GetKeyMultipleName(int key_index, string name)
        {
            var keys = GetFunctionParamData(key_index).Skip(1).Take(3).Select(code => code == 0 ? "" : KBAction.NameOf(new ConventKeys().ConventCode(code))).ToArray();
            var combination = GetKeyCombName(keys[0], keys[1], keys[2]);
            return combination.Length > 0 ? combination : name;
        }

        /// <summary>
        /// Puts the action's code and its parameter at the button's device offset and sends them
        /// (WriteActionPacket: key index, function index, parameter). An action outside the table
        /// writes nothing.
        /// </summary>
        public void SetAction(IDeviceButtonAction button, IBareButtonAction action, byte[] param)
        {
            var offset = MG646ABLayoutKeyboard.GetDefaultPosition(button.DefaultAction).DeviceOffset;
            var code = GetKeyMatrixRaw(action);
            if (code == null)
            {
                return;
            }
            code.CopyTo(Packet, Buttons + 9 * offset);
            param.CopyTo(Packet, Buttons + 9 * offset + 2);
            button.CurrentAction = action;
            Save();
            Bus.SendMessage((offset, (int)code[0], param), "WriteActionPacket");
        }
    }
}

/*
 * Parses and re-serializes one keyboard profile: a 64-byte name, a 256-byte key matrix, a 64-byte
 * lighting block, a 64-byte game-mode block and an optional USB backlight byte, in that order.
 * Parse lets a Lighting instance read its block straight from the same reader and builds a
 * KeyMatrix from the raw key bytes. Game-mode flags are single bytes in GameMode. Their setters
 * send the re-encoded block over the device's MessageBus only when a flag changes, while the
 * backlight setter sends on every call.
 */
using System;
using System.Collections.Generic;
using LiteDB;
using System.Linq;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.KG829UR.Protocol
{
    public class Profile
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public byte[] Name { get; set; }

        public byte[] GameMode { get; set; }


        public KeyMatrix KeyActions;

        public Lighting LightingParam;

        public byte UsbBackLight;

        private DeviceClient CurrentDeviceClient;

        /// <summary>
        /// Writes the fields in the same order Parse reads them. GetBuffer returns the stream's
        /// whole internal buffer, which can be longer than the data written, so only the first
        /// Length bytes are returned.
        /// </summary>
        public byte[] GetRawPacket()
        {
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(memoryStream);
            writer.Write(this.Name);
            writer.Write(this.KeyActions.Matrix);
            writer.Write(this.LightingParam.LightParam);
            writer.Write(this.GameMode);
            writer.Write(this.UsbBackLight);
            var aa = memoryStream.GetBuffer();
            var offset = (int)(memoryStream.Length);
            return aa.Take(offset).ToArray();
        }

        /// <summary>
        /// Looks up the device's lighting and action key sets before parsing, since the two
        /// matrices are built from them.
        /// </summary>
        public Profile(DeviceClient deviceClient, System.IO.BinaryReader reader)
        {
            CurrentDeviceClient = deviceClient;
            Parse(reader, KG829URExtra.GetDeviceMatrixOfLighting(CurrentDeviceClient.Device), KG829URExtra.GetDeviceMatrixOfAction(CurrentDeviceClient.Device));
          
        }

        /// <summary>
        /// The read order follows the stream layout: 64 + 256 + 64 + 64 = 448 bytes, with the
        /// Lighting constructor consuming the 64 bytes between the key matrix and the game-mode
        /// block.
        /// </summary>
        private void Parse(System.IO.BinaryReader reader, ISet<KeyPosition> lighting_key_matrix, ISet<KeyPosition> action_key_matrix)
        {
            Name = reader.ReadBytes(64);
            byte[] keyMatrix = reader.ReadBytes(256);
            LightingParam = new Lighting(reader, lighting_key_matrix, this.CurrentDeviceClient.Device);
            GameMode = reader.ReadBytes(64);
            // The check uses the total stream length. A 448-byte stream has no backlight byte, so
            // the value defaults to 0, while a 449-byte stream supplies it.
            if (reader.BaseStream.Length > 448)
                UsbBackLight = reader.ReadByte();
            else
                UsbBackLight = 0;
            
            // An empty macro byte array is passed to KeyMatrix.
            var effect_macro = new List<byte>();
            KeyActions = new KeyMatrix(CurrentDeviceClient.Device, this.CurrentDeviceClient.CurrentMacroManager as MacroManager, keyMatrix, effect_macro.ToArray(),action_key_matrix);
        }

        /// <summary>
        /// GameMode bytes: 0 enable, 1 Win, 2 Alt+Tab, 3 Alt+F4, 4 Shift+Tab, 8 Caps Lock. Any
        /// nonzero byte counts as set.
        /// </summary>
        internal bool GetGameModeDisableWin()
        {
            return GameMode[1] != 0;
        }

        internal bool GetGameModeDisableShiftTab()
        {
            return GameMode[4] != 0;
        }

        internal bool GetGameModeDisableAltTab()
        {
            return GameMode[2] != 0;
        }
        internal bool GetGameModeDisableAltF4()
        {
            return GameMode[3] != 0;
        }

        internal bool GetGameModeDisableCapsLock()
        {
            return GameMode[8] != 0;
        }

        internal string GetGameModePacket()
        {
            return Convert.ToBase64String(GameMode);
        }

        internal bool GetUsbBackLight()
        {
            return this.UsbBackLight != 0;
        }

        private void WriteUsbLightingPacket(int intUsbBackLight)
        {
            Locator.Current.GetService<MessageBus>(this.CurrentDeviceClient.Device.DevicePath).SendMessage(intUsbBackLight, "WriteUsbBackLightPacket");
        }
        /// <summary>
        /// The payload is recomputed from GameMode at send time.
        /// </summary>
        private void WriteGameModePacket(string game_mode_packet)
        {
            Locator.Current.GetService<MessageBus>(this.CurrentDeviceClient.Device.DevicePath).SendMessage(this.GetGameModePacket(), "WriteGameModePacket");
        }
        /// <summary>
        /// Skips the send when the byte already holds the requested value, so repeating a setting
        /// causes no device traffic.
        /// </summary>
        internal void SetGameModeDisableWin(bool disabled)
        {
            var _value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[1] != _value)
            {
                GameMode[1] = _value;
                WriteGameModePacket(this.GetGameModePacket());
            }
        }

        /// <summary>
        /// Passing true stores 1. The value is sent on every call, with no check for a change.
        /// </summary>
        internal void SetUsbBackLight(bool disabled)
        {
            var _value = disabled ? (byte)0x01 : (byte)0x00;
            this.UsbBackLight = _value;
            int _uint = Convert.ToUInt16(this.UsbBackLight);
            WriteUsbLightingPacket(_uint);
        }
      

        internal void SetGameModeDisableShiftTab(bool disabled)
        {
            var _value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[4] != _value)
            {
                GameMode[4] = _value;
                WriteGameModePacket(this.GetGameModePacket());
            }
        }

        internal void SetGameModeDisableAltTab(bool disabled)
        {
            var _value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[2] != _value)
            {
                GameMode[2] = _value;
                WriteGameModePacket(this.GetGameModePacket());
            }
        }
        internal void SetGameModeDisableAltF4(bool disabled)
        {
            var _value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[3] != _value)
            {
                GameMode[3] = _value;
                WriteGameModePacket(this.GetGameModePacket());
            }
        }

        internal void SetGameModeDisableCapsLock(bool disabled)
        {
            var _value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[8] != _value)
            {
                GameMode[8] = _value;
                WriteGameModePacket(this.GetGameModePacket());
            }
        }

        /// <summary>
        /// Changes only the local byte; nothing is sent from here.
        /// </summary>
        internal void SetGameModeEnable(bool enable)
        {
            GameMode[0] = enable ? (byte)0x01 : (byte) 0x00;
        }

        internal bool GetGameModelEnable()
        {
            return GameMode[0] != 0;
        }

        /// <summary>
        /// Flips byte 0 locally; like SetGameModeEnable, it sends nothing.
        /// </summary>
        internal void ToggleGameMode()
        {
            SetGameModeEnable(!GetGameModelEnable());
        }
    }
}

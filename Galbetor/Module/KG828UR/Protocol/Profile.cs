/*
 * Parses and rebuilds a keyboard profile record: 64 name bytes, 256 key-matrix bytes, the 64-byte
 * lighting block and 64 game-mode bytes, then an optional USB backlight byte. Parse reads these in
 * order from one BinaryReader, handing the lighting bytes to Lighting and the matrix bytes to
 * KeyMatrix, and GetRawPacket writes them back in the same order. Game-mode flags are single bytes
 * in GameMode, read and written by index, and the setters post changes on the device's MessageBus.
 */
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galbetor.Module.KG828UR.Protocol
{
    public class Profile
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public KeyMatrix KeyActions;
        public Lighting LightingParam;

        public byte[] Name { get; set; }

        public byte[] GameMode { get; set; }
        /// <summary>
        /// Filled from the stream only when the stream is longer than 448 bytes; otherwise 0.
        /// </summary>
        public byte UsbBackLight;

        DeviceClient CurrentDeviceClient;

        public byte[] GetRawPacket()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            bw.Write(this.Name);    // 64
            bw.Write(this.KeyActions.Matrix);   // 256
            bw.Write(this.LightingParam.LightParam);    // 64
            bw.Write(this.GameMode);    // 64
            // Always written, so a profile parsed from a 448-byte stream comes back one byte
            // longer.
            bw.Write(this.UsbBackLight);

            // GetBuffer returns the stream's internal array, which can be longer than the data, so
            // only the first Length bytes are copied.
            return ms.GetBuffer().Take((int)ms.Length).ToArray();
        }

        public Profile(DeviceClient deviceClient, BinaryReader reader)
        {
            CurrentDeviceClient = deviceClient;

            // Both key layouts are looked up from the device before Parse runs, since the lighting
            // and action matrices are built from them.
            Parse(reader, KG828URExtra.GetDeviceMatrixOfLighting(CurrentDeviceClient.Device), KG828URExtra.GetDeviceMatrixOfAction(CurrentDeviceClient.Device));
        }

        private void Parse(BinaryReader reader, ISet<Galbetor.UI.KeyLayout.KeyPosition> lighting_key_matrix, ISet<Galbetor.UI.KeyLayout.KeyPosition> action_key_matrix)
        {
            Name = reader.ReadBytes(64);    // 064
            var raw_matrix = reader.ReadBytes(256); // 256
            // Lighting consumes the next 64 bytes itself, so this line must stay between the
            // matrix and game-mode reads.
            LightingParam = new Lighting(reader, lighting_key_matrix, CurrentDeviceClient.Device);   // 064
            GameMode = reader.ReadBytes(64);    // 064

            // 448
            if (reader.BaseStream.Length > 448)
                UsbBackLight = reader.ReadByte();
            else
                UsbBackLight = 0x00;

            List<byte> byteList = new List<byte>();

            KeyActions = new KeyMatrix(CurrentDeviceClient.Device, CurrentDeviceClient.CurrentMacroManager as UI.Macro.MacroManager, raw_matrix, byteList.ToArray(), action_key_matrix);
        }

        /// <summary>
        /// GameMode byte map: 0 enable, 1 Win key, 2 Alt+Tab, 3 Alt+F4, 4 Shift+Tab, 8 Caps Lock;
        /// any nonzero byte reads as set.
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
            return UsbBackLight != 0x00;
        }

        void WriteUsbLightingPacket(int intUsbBackLight)
        {
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage<int>(intUsbBackLight, "WriteUsbBackLightPacket");
        }

        void WriteGameModePacket(string game_mode_packet)
        {
            // The message carries the Base64 of the current GameMode bytes under the
            // WriteGameModePacket contract on the device's bus.
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage<string>(GetGameModePacket(), "WriteGameModePacket");
        }

        internal void SetGameModeDisableWin(bool disabled)
        {
            var b = disabled ? (byte)0x01 : (byte)0x00;

            // Sends only when the byte actually changes, so repeated calls with the same flag stay
            // silent; the other game-mode setters follow the same rule.
            if (GameMode[1] != b)
            {
                GameMode[1] = b;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetUsbBackLight(bool disabled)
        {
            // Unlike the game-mode setters this sends every time; true stores 1 and false 0,
            // posted as an int.
            var b = disabled ? (byte)0x01 : (byte)0x00;
            this.UsbBackLight = b;

            int intUsbBackLight = Convert.ToUInt16(this.UsbBackLight);
            WriteUsbLightingPacket(intUsbBackLight);
        }

        internal void SetGameModeDisableShiftTab(bool disabled)
        {
            var b = disabled ? (byte)0x01 : (byte)0x00;

            if (GameMode[4] != b)
            {
                GameMode[4] = b;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableAltTab(bool disabled)
        {
            var b = disabled ? (byte)0x01 : (byte)0x00;

            if (GameMode[2] != b)
            {
                GameMode[2] = b;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableAltF4(bool disabled)
        {
            var b = disabled ? (byte)0x01 : (byte)0x00;

            if (GameMode[3] != b)
            {
                GameMode[3] = b;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableCapsLock(bool disabled)
        {
            var b = disabled ? (byte)0x01 : (byte)0x00;

            if (GameMode[8] != b)
            {
                GameMode[8] = b;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        /// <summary>
        /// Changes only the stored byte; nothing is sent here or through ToggleGameMode.
        /// </summary>
        internal void SetGameModeEnable(bool enable)
        {
            GameMode[0] = enable ? (byte)0x01 : (byte)0x00;
        }

        internal bool GetGameModelEnable()
        {
            return GameMode[0] != 0x00;
        }

        internal void ToggleGameMode()
        {
            this.SetGameModeEnable(!this.GetGameModelEnable());
        }
    }
}

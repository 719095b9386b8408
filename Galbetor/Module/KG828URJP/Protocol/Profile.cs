/*
 * Parses one profile record from a binary stream: a 64-byte name, a 256-byte key matrix, the
 * 64-byte lighting block, a 64-byte game-mode block and an optional USB backlight byte.
 * GetRawPacket writes these parts back in the same order. Lighting is delegated to the Lighting
 * class, and key actions to KeyMatrix. Each game-mode flag is one byte of GameMode; its setter
 * sends the whole block, base64-encoded, on the device's MessageBus only when the byte changes.
 */
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using NLog;
using Splat;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using ReactiveUI;

namespace Galbetor.Module.KG828URJP.Protocol
{
    public class Profile
    { 
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public byte[] Name { get; set; }
        public KeyMatrix KeyActions;
        public Lighting LightingParam;
        public byte[] GameMode { get; set; }
        public byte UsbBackLight;
        private DeviceClient CurrentDeviceClient;
        /// <summary>
        /// GetBuffer can return an array larger than what was written, so the result is cut to the
        /// stream length. The backlight byte is always written, even when the parsed record lacked
        /// it.
        /// </summary>
        public byte[] GetRawPacket()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);

            writer.Write(Name);

            writer.Write(KeyActions.Matrix);

            writer.Write(LightingParam.LightParam);

            writer.Write(GameMode);

            writer.Write(UsbBackLight);

            return ms.GetBuffer().Take((int)ms.Length).ToArray();
        }

        public Profile(DeviceClient deviceClient, BinaryReader reader)
        {
            CurrentDeviceClient = deviceClient;
            // Both key sets are fetched for this device before Parse, because the Lighting and
            // KeyMatrix constructors need them.
            Parse(reader, KG828URJPExtra.GetDeviceMatrixOfLighting(CurrentDeviceClient.Device), KG828URJPExtra.GetDeviceMatrixOfAction(CurrentDeviceClient.Device));
        }

        private void Parse(BinaryReader reader, ISet<KeyPosition> lighting_key_matrix, ISet<KeyPosition> action_key_matrix)
        {
            // The read order here sets the record layout and must match GetRawPacket.
            Name = reader.ReadBytes(64);

            var matrix = reader.ReadBytes(256);

            LightingParam = new Lighting(reader, lighting_key_matrix, CurrentDeviceClient.Device);

            GameMode = reader.ReadBytes(64);

            // 64+256+64+64 is 448, so one extra byte means the record carries the USB backlight
            // value. The check uses the total stream length, which assumes the record starts at
            // position 0.
            if (reader.BaseStream.Length > 448)
            {
                this.UsbBackLight = reader.ReadByte();
            }
            else
            {
                this.UsbBackLight = 0x00;
            }

            // Stays empty, so KeyMatrix is built with no macro bytes.
            var macros = new List<byte>();

            KeyActions = new KeyMatrix(CurrentDeviceClient.Device, CurrentDeviceClient.CurrentMacroManager as MacroManager, matrix, macros.ToArray(), action_key_matrix);
        }

        /***
         *  Game Mode setting
         */

        internal bool GetGameModeDisableWin()
        {
            // Any nonzero byte counts as set. Byte 0 is the game-mode switch, and bytes 1–9 back
            // the flag pairs below, each index used by one getter and its setter.
            return GameMode[1] != 0x00;
        }

        internal bool GetGameModeDisableShiftTab()
        {
            return GameMode[4] != 0x00;
        }

        internal bool GetGameModeDisableAltTab()
        {
            return GameMode[2] != 0x00;
        }

        internal bool GetGameModeDisableAltF4()
        {
            return GameMode[3] != 0x00;
        }

        internal bool GetGameModeDisableEJ()
        {
            return GameMode[5] != 0x00;
        }

        internal bool GetGameModeDisableChange()
        {
            return GameMode[6] != 0x00;
        }

        internal bool GetGameModeDisableNotChange()
        {
            return GameMode[7] != 0x00;
        }

        internal bool GetGameModeDisableCapsLock()
        {
            return GameMode[8] != 0x00;
        }

        internal bool GetGameModeDisableROMA()
        {
            return GameMode[9] != 0x00;
        }

        /// <summary>
        /// The whole 64-byte block is sent, not just the changed flag.
        /// </summary>
        internal string GetGameModePacket()
        {
            return System.Convert.ToBase64String(GameMode);
        }
        internal bool GetUsbBackLight()
        {
            return UsbBackLight != 0x00;
        }

        private void WriteUsbLightingPacket(int intUsbBackLight)
        {
            // The value goes out as an int under the "WriteUsbBackLightPacket" contract.
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage<int>(intUsbBackLight, "WriteUsbBackLightPacket");
        }

        private void WriteGameModePacket(string game_mode_packet)
        {
            // The payload is rebuilt from GameMode when sent, so the argument does not change what
            // goes out.
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage<string>(GetGameModePacket(), "WriteGameModePacket");
        }

        internal void SetGameModeDisableWin(bool disabled)
        {
            byte value = disabled ? (byte)0x01 : (byte)0x00;
            // Writing only on change means repeated calls with the same value send nothing.
            if (GameMode[1] != value)
            {
                GameMode[1] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetUsbBackLight(bool disabled)
        {
            // true stores 1. Unlike the game-mode setters, this sends on every call, even when the
            // value is unchanged.
            byte value = disabled ? (byte)0x01 : (byte)0x00;
            UsbBackLight = value;
            var UsbBackLightInt = System.Convert.ToUInt16(UsbBackLight);
            WriteUsbLightingPacket(UsbBackLightInt);
        }
        internal void SetGameModeDisableShiftTab(bool disabled)
        {
            byte value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[4] != value)
            {
                GameMode[4] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableAltTab(bool disabled)
        {
            byte value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[2] != value)
            {
                GameMode[2] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableAltF4(bool disabled)
        {
            byte value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[3] != value)
            {
                GameMode[3] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableEJ(bool disabled)
        {
            byte value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[5] != value)
            {
                GameMode[5] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableChange(bool disabled)
        {
            byte value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[6] != value)
            {
                GameMode[6] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableNotChange(bool disabled)
        {
            byte value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[7] != value)
            {
                GameMode[7] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableCapsLock(bool disabled)
        {
            byte value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[8] != value)
            {
                GameMode[8] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableROMA(bool disabled)
        {
            byte value = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[9] != value)
            {
                GameMode[9] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeEnable(bool enable)
        {
            // Only changes byte 0 and sends nothing. The new value reaches the device with the
            // next flag write or through GetRawPacket.
            GameMode[0] = enable ? (byte)0x01 : (byte)0x00;
        }
        internal bool GetGameModelEnable()
        {
            return GameMode[0] != 0x00;
        }

        internal void ToggleGameMode()
        {
            // Any nonzero byte, such as 0x02, reads as enabled, so toggling it stores 0.
            SetGameModeEnable(!GetGameModelEnable());
        }

        /***
         * End of game mode setting
         */
    }
}

/*
 * Splits a profile record into its parts: a 64-byte name, a 256-byte key-action block, a 64-byte
 * lighting block that Lighting owns, a 64-byte game-mode block, and a trailing USB backlight byte.
 * GetRawPacket writes these fields back in the same order. Game-mode flags are single bytes where
 * nonzero means true. Their setters change one byte and, only when that byte actually changes,
 * send the whole game-mode block as Base64 on the device's message bus.
 */
using Splat;
using System;
using System.Linq;
using Galbetor.UI.Macro;
using System.Collections.Generic;
using Galbetor.UI.KeyLayout;
using System.IO;
using ReactiveUI;using NLog;

namespace Galbetor.Module.KG829URJP.Protocol
{
    public class Profile
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public KeyMatrix KeyActions;
        public Lighting LightingParam;
        public byte[] Name { get; set; }
        public byte[] GameMode { get; set; }
        public byte UsbBackLight;
        /// <summary>
        /// The write order must match Parse. UsbBackLight is always written, so the result is 449
        /// bytes even when the parsed stream had only 448.
        /// </summary>
        public byte[] GetRawPacket()
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(m);
            writer.Write(Name);
            writer.Write(KeyActions.Matrix);
            writer.Write(LightingParam.LightParam);

            writer.Write(GameMode);
            writer.Write(UsbBackLight);
            // GetBuffer returns the whole internal buffer, which can be larger than what was
            // written, so it is cut down to Length.
            byte[] value = m.GetBuffer().Take((int)m.Length).ToArray();
            return value;
        }
        DeviceClient CurrentDeviceClient;
        public Profile(DeviceClient deviceClient, BinaryReader reader)
        {
            this.CurrentDeviceClient = deviceClient;
            // Lighting and key actions each get their own key set for this device from
            // KG829URJPExtra.
            Parse(reader, KG829URJPExtra.GetDeviceMatrixOfLighting(CurrentDeviceClient.Device), KG829URJPExtra.GetDeviceMatrixOfAction(CurrentDeviceClient.Device));
        }

        private void Parse(BinaryReader reader, ISet<KeyPosition> lighting_key_matrix, ISet<KeyPosition> action_key_matrix)
        {
            this.Name = reader.ReadBytes(64);
            // The action bytes are read before Lighting is built so that the reader is at the
            // lighting block when Lighting reads its 64 bytes.
            byte[] raw_data_array = reader.ReadBytes(256);
            this.LightingParam = new Lighting(reader, lighting_key_matrix, this.CurrentDeviceClient.Device);
            this.GameMode = reader.ReadBytes(64);
            // This compares against the total stream length, not the bytes remaining. 448 is 64 +
            // 256 + 64 + 64, so only a longer stream contains the backlight byte.
            if (reader.BaseStream.Length > 448)
            {
                this.UsbBackLight = reader.ReadByte();
            }
            else
            {
                this.UsbBackLight = 0;
            }
            List<byte> xordata = new List<byte>();
            {
                // Key actions are decoded last, from the saved 256-byte block, after the whole
                // record has been read.
                this.KeyActions = new KeyMatrix(CurrentDeviceClient.Device, CurrentDeviceClient.CurrentMacroManager as MacroManager, raw_data_array, xordata.ToArray(), action_key_matrix);
            }
        }
        /// <summary>
        /// Byte 0 of GameMode is the overall enable, and bytes 1–9 are the individual disable flags
        /// read by these getters.
        /// </summary>
        internal bool GetGameModeDisableWin()
        {
            return this.GameMode[1] != 0;
        }
        internal bool GetGameModeDisableShiftTab()
        {
            return this.GameMode[4] != 0;
        }
        internal bool GetGameModeDisableAltTab()
        {
            return this.GameMode[2] != 0;
        }
        internal bool GetGameModeDisableAltF4()
        {
            return this.GameMode[3] != 0;
        }
        internal bool GetGameModeDisableEJ()
        {
            return this.GameMode[5] != 0;
        }
        internal bool GetGameModeDisableChange()
        {
            return this.GameMode[6] != 0;
        }

        internal bool GetGameModeDisableNotChange()
        {
            return this.GameMode[7] != 0;
        }

        internal bool GetGameModeDisableCapsLock()
        {
            return this.GameMode[8] != 0;
        }
        internal bool GetGameModeDisableROMA()
        {
            return this.GameMode[9] != 0;
        }
        internal string GetGameModePacket()
        {
            return Convert.ToBase64String(this.GameMode);
        }
        internal bool GetUsbBackLight()
        {
            return this.UsbBackLight != 0;
        }
        /// <summary>
        /// Sends the value as an int under the "WriteUsbBackLightPacket" topic on this device's
        /// message bus.
        /// </summary>
        void WriteUsbLightingPacket(int intUsbBackLight)
        {
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage(intUsbBackLight, "WriteUsbBackLightPacket");
        }
        void WriteGameModePacket(string game_mode_packet)
        {
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage(GetGameModePacket(), "WriteGameModePacket");
        }
        /// <summary>
        /// Each flag setter follows the same pattern: build 0 or 1 from the flag and send only if
        /// the stored byte differs. This avoids sending a packet when the value is already set.
        /// </summary>
        internal void SetGameModeDisableWin(bool disabled)
        {
            byte v = (byte)(disabled ? 1 : 0);
            if (this.GameMode[1] != v)
            {
                this.GameMode[1] = v;
                this.WriteGameModePacket(this.GetGameModePacket());
            }
        }
        /// <summary>
        /// True stores 1. Unlike the game-mode setters, this sends every time, even when the value
        /// is unchanged.
        /// </summary>
        internal void SetUsbBackLight(bool disabled)
        {
            byte v = (byte)(disabled ? 1 : 0);
            this.UsbBackLight=(v);
            int usbBackLight=Convert.ToUInt16(UsbBackLight);
            this.WriteUsbLightingPacket(usbBackLight);
        }
        internal void SetGameModeDisableShiftTab(bool disabled)
        {
            byte v = (byte)(disabled ? 1 : 0);
            if (this.GameMode[4] != v)
            {
                this.GameMode[4] = v;
                this.WriteGameModePacket(this.GetGameModePacket());
            }
        }
        internal void SetGameModeDisableAltTab(bool disabled)
        {
            byte v = (byte)(disabled ? 1 : 0);
            if (this.GameMode[2] != v)
            {
                this.GameMode[2] = v;
                this.WriteGameModePacket(this.GetGameModePacket());
            }
        }
        internal void SetGameModeDisableAltF4(bool disabled)
        {
            byte v = (byte)(disabled ? 1 : 0);
            if (this.GameMode[3] != v)
            {
                this.GameMode[3] = v;
                this.WriteGameModePacket(this.GetGameModePacket());
            }
        }
        internal void SetGameModeDisableEJ(bool disabled)
        {
            byte v = (byte)(disabled ? 1 : 0);
            if (this.GameMode[5] != v)
            {
                this.GameMode[5] = v;
                this.WriteGameModePacket(this.GetGameModePacket());
            }
        }
        internal void SetGameModeDisableChange(bool disabled)
        {
            byte v = (byte)(disabled ? 1 : 0);
            if (this.GameMode[6] != v)
            {
                this.GameMode[6] = v;
                this.WriteGameModePacket(this.GetGameModePacket());
            }
        }
        internal void SetGameModeDisableNotChange(bool disabled)
        {
            byte v = (byte)(disabled ? 1 : 0);
            if (this.GameMode[7] != v)
            {
                this.GameMode[7] = v;
                this.WriteGameModePacket(this.GetGameModePacket());
            }
        }
        internal void SetGameModeDisableCapsLock(bool disabled)
        {
            byte v = (byte)(disabled ? 1 : 0);
            if (this.GameMode[8] != v)
            {
                this.GameMode[8] = v;
                this.WriteGameModePacket(this.GetGameModePacket());
            }
        }
        internal void SetGameModeDisableROMA(bool disabled)
        {
            byte v = (byte)(disabled ? 1 : 0);
            if (this.GameMode[9] != v)
            {
                this.GameMode[9] = v;
                this.WriteGameModePacket(this.GetGameModePacket());
            }
        }

        /// <summary>
        /// Writes byte 0 and sends nothing, so the change only reaches the device inside a later
        /// game-mode packet or GetRawPacket.
        /// </summary>
        internal void SetGameModeEnable(bool enable)
        {
            this.GameMode[0] = (byte)(enable ? 1 : 0);
        }
        internal bool GetGameModelEnable()
        {
            return this.GameMode[0] != 0;
        }
        /// <summary>
        /// Flips byte 0 through the getter and setter, and also sends nothing.
        /// </summary>
        internal void ToggleGameMode()
        {
            this.SetGameModeEnable(!this.GetGameModelEnable());
        }
    }
}

/*
 * Splits one profile's raw bytes into a 64-byte name, 256 bytes of key-action data handed to
 * KeyMatrix, the 64-byte Lighting block and a 64-byte game-mode block, read in that order from one
 * shared reader. GetRawPacket writes the same parts back in that order. The game-mode methods read
 * and set single flag bytes in GameMode. The disable setters send the Base64 of the whole block on
 * the device's MessageBus only when a byte actually changes, while the master switch in byte 0
 * changes locally without sending.
 */
using Galbetor.Service;
using Galbetor.Utility;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using Splat;
using NLog;

namespace Galbetor.Module.KG829U.Protocol
{
    public class Profile
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raw 64 bytes as read; not decoded here.
        /// </summary>
        public byte[] Name { get; set; }
        public KeyMatrix KeyActions;//key actions 
        public Lighting LightingParam;
        /// <summary>
        /// 64 flag bytes: byte 0 is the master switch and bytes 1–9 each hold one disable flag,
        /// where any nonzero value reads as true.
        /// </summary>
        public byte[] GameMode { get; set; }
        #region Functions & Init
        private DeviceClient CurrentDeviceClient;

        /// <summary>
        /// Concatenates the four parts in Parse's order. GetBuffer returns the stream's whole
        /// internal buffer, which can be longer than the data written, so it is trimmed to Length.
        /// </summary>
        public byte[] GetRawPacket()
        {
            MemoryStream si = new MemoryStream();
            BinaryWriter w = new BinaryWriter(si);
            w.Write(Name);
            w.Write(KeyActions.Matrix);
            w.Write(LightingParam.LightParam);
            w.Write(GameMode);
            return si.GetBuffer().Take((int)si.Length).ToArray();
        }

        public Profile(DeviceClient deviceClient, BinaryReader reader)
        {
            CurrentDeviceClient = deviceClient;
            // The device's lighting and action key sets are fetched first and handed to Lighting
            // and KeyMatrix respectively.
            Parse(reader, KG829UExtra.GetDeviceMatrixOfLighting(CurrentDeviceClient.Device), KG829UExtra.GetDeviceMatrixOfAction(CurrentDeviceClient.Device));

        }

        private void Parse(BinaryReader reader, ISet<KeyPosition> lighting_key_matrix, ISet<KeyPosition> action_key_matrix)
        {
            // Reads must stay in this order because all parts come from one stream: 64 + 256 + 64
            // + 64 = 448 bytes, with Lighting consuming its 64 inside its constructor.
            Name = reader.ReadBytes(64);
            var den_revert = reader.ReadBytes(256);
            LightingParam = new Lighting(reader, lighting_key_matrix, CurrentDeviceClient.Device);
            GameMode = reader.ReadBytes(64);
            List<byte> kk_trnasitionbytes = new List<byte>();
            // KeyMatrix gets the 256 bytes read above plus an empty byte array; the macro manager
            // is passed through an as cast, so anything that is not a MacroManager arrives as
            // null.
            KeyActions = new KeyMatrix(CurrentDeviceClient.Device, CurrentDeviceClient.CurrentMacroManager as MacroManager, den_revert, kk_trnasitionbytes.ToArray(), action_key_matrix);
        }

        #endregion

        #region Game Mode Actions

        /// <summary>
        /// Getter byte mapping: Win 1, Alt+Tab 2, Alt+F4 3, Shift+Tab 4, then EJ, Change,
        /// NotChange, CapsLock and ROMA at 5 to 9.
        /// </summary>
        internal bool GetGameModeDisableWin()
        {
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

        internal string GetGameModePacket()
        {
            return Convert.ToBase64String(GameMode);
        }

        /// <summary>
        /// Resolves the MessageBus registered under the device path and sends the current Base64 of
        /// GameMode with "WriteGameModePacket" as contract.
        /// </summary>
        private void WriteGameModePacket(string game_mode_packet)
        {
            MessageBus device = Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath);
            device.SendMessage(GetGameModePacket(), "WriteGameModePacket");
        }

        internal void SetGameModeDisableWin(bool disabled)
        {
            // Writes 1 or 0 and sends only on change, so repeating the current value causes no
            // device write; e.g. disabling Win while byte 1 is already 1 does nothing. The other
            // disable setters follow the same pattern on their own byte.
            var v = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[1] != v)
            {
                GameMode[1] = v;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableShiftTab(bool disabled)
        {
            var v = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[4] != v)
            {
                GameMode[4] = v;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableAltTab(bool disabled)
        {
            var v = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[2] != v)
            {
                GameMode[2] = v;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableAltF4(bool disabled)
        {
            var v = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[3] != v)
            {
                GameMode[3] = v;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableEJ(bool disabled)
        {
            var v = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[5] != v)
            {
                GameMode[5] = v;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableChange(bool disabled)
        {
            var v = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[6] != v)
            {
                GameMode[6] = v;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableNotChange(bool disabled)
        {
            var v = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[7] != v)
            {
                GameMode[7] = v;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableCapsLock(bool disabled)
        {
            var v = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[8] != v)
            {
                GameMode[8] = v;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableROMA(bool disabled)
        {
            var v = disabled ? (byte)0x01 : (byte)0x00;
            if (GameMode[9] != v)
            {
                GameMode[9] = v;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeEnable(bool enable)
        {
            // Only byte 0 changes and nothing is sent, so the device sees it only with a later
            // game-mode packet.
            GameMode[0] = enable ? (byte)0x01 : (byte)0x00;
        }

        internal bool GetGameModelEnable()
        {
            return GameMode[0] != 0x00;
        }

        internal void ToggleGameMode()
        {
            // Flips byte 0 from its current reading; any nonzero counts as enabled, so 0x02
            // toggles to 0x00.
            SetGameModeEnable(!GetGameModelEnable());
        }
        #endregion
    }
}

/*
 * Reads one profile record from a binary stream in a fixed order: a 64-byte name, a 256-byte key
 * mapping, the 64-byte lighting block via Lighting, and a 64-byte game-mode block. GetRawPacket
 * writes the same blocks back in that order. Game-mode bytes 0..9 act as flags, read as true when
 * nonzero. Each flag setter sends the whole game-mode block as Base64 on the device's MessageBus,
 * but only when the byte actually changes.
 */
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using Galbetor.Utility;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galbetor.Module.KG828U.Protocol
{
    public class Profile
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        public byte[] Name { get; set; }
        public KeyMatrix KeyActions;
        public Lighting LightingParam;
        public byte[] GameMode { get; set; }
        /// <summary>
        /// Supplies the device used to build the key matrices and to look up the MessageBus, and
        /// the macro manager used by KeyMatrix.
        /// </summary>
        private DeviceClient CurrentDeviceClient;
        /// <summary>
        /// BinaryWriter writes byte arrays raw, with no length prefix. GetBuffer can include spare
        /// capacity past the written data, so the result is trimmed to Length.
        /// </summary>
        public byte[] GetRawPacket()
        {
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                writer.Write(Name);
                writer.Write(KeyActions.Matrix);
                writer.Write(LightingParam.LightParam);
                writer.Write(GameMode);
                return ms.GetBuffer().Take((int)ms.Length).ToArray();
            }
        }
        public Profile(DeviceClient deviceClient, BinaryReader reader)
        {
            CurrentDeviceClient = deviceClient;
            Parse(reader, KG828UExtra.GetDeviceMatrixOfLighting(CurrentDeviceClient.Device), KG828UExtra.GetDeviceMatrixOfAction(CurrentDeviceClient.Device));
        }
        /// <summary>
        /// The key mapping is read before the lighting block but turned into a KeyMatrix only after
        /// GameMode, with an empty extra array. A short stream yields short arrays and not an
        /// exception at this point.
        /// </summary>
        private void Parse(BinaryReader reader, ISet<KeyPosition> lighting_key_matrix, ISet<KeyPosition> action_key_matrix)
        {
            Name = reader.ReadBytes(64);
            var key_mapping = reader.ReadBytes(256);
            LightingParam = new Lighting(reader, lighting_key_matrix, CurrentDeviceClient.Device);
            GameMode = reader.ReadBytes(64);
            // no address for Sound profile
            var Extra = new List<byte> { };
            // no SoundAction
            KeyActions = new KeyMatrix(CurrentDeviceClient.Device, (object)CurrentDeviceClient.CurrentMacroManager as MacroManager, key_mapping, Extra.ToArray(), action_key_matrix);
        }

        /// <summary>
        /// Flag map: [0] game mode on, [1] Win, [2] Alt+Tab, [3] Alt+F4, [4] Shift+Tab, and [5..9]
        /// the remaining flags below.
        /// </summary>
        internal bool GetGameModeDisableWin()
        {
            return (GameMode[1] != 0);
        }
        internal bool GetGameModeDisableShiftTab()
        {
            return (GameMode[4] != 0);
        }
        internal bool GetGameModeDisableAltTab()
        {
            return (GameMode[2] != 0);
        }
        internal bool GetGameModeDisableAltF4()
        {
            return (GameMode[3] != 0);
        }
        internal bool GetGameModeDisableEJ()
        {
            return (GameMode[5] != 0);
        }
        internal bool GetGameModeDisableChange()
        {
            return (GameMode[6] != 0);
        }
        internal bool GetGameModeDisableNotChange()
        {
            return (GameMode[7] != 0);
        }
        internal bool GetGameModeDisableCapsLock()
        {
            return (GameMode[8] != 0);
        }
        internal bool GetGameModeDisableROMA()
        {
            return (GameMode[9] != 0);
        }
        internal string GetGameModePacket()
        {
            return Convert.ToBase64String(GameMode);
        }
        /// <summary>
        /// The parameter is not read; the message is rebuilt from GameMode, which the callers have
        /// just updated.
        /// </summary>
        private void WriteGameModePacket(string game_mode_packet)
        {
            // Write game mode packet to MessageBus
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage(GetGameModePacket(), "WriteGameModePacket");
        }
        /// <summary>
        /// Each setter sends only when the stored byte differs, so repeating the same value sends
        /// nothing.
        /// </summary>
        internal void SetGameModeDisableWin(bool disabled)
        {
            byte value = (disabled ? (byte)1 : (byte)0);
            if (GameMode[1] != value)
            {
                GameMode[1] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableShiftTab(bool disabled)
        {
            byte value = (disabled ? (byte)1 : (byte)0);
            if (GameMode[4] != value)
            {
                GameMode[4] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableAltTab(bool disabled)
        {
            byte value = (disabled ? (byte)1 : (byte)0);
            if (GameMode[2] != value)
            {
                GameMode[2] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableAltF4(bool disabled)
        {
            byte value = (disabled ? (byte)1 : (byte)0);
            if (GameMode[3] != value)
            {
                GameMode[3] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableEJ(bool disabled)
        {
            byte value = (disabled ? (byte)1 : (byte)0);
            if (GameMode[5] != value)
            {
                GameMode[5] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableChange(bool disabled)
        {
            byte value = (disabled ? (byte)1 : (byte)0);
            if (GameMode[6] != value)
            {
                GameMode[6] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableNotChange(bool disabled)
        {
            byte value = (disabled ? (byte)1 : (byte)0);
            if (GameMode[7] != value)
            {
                GameMode[7] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableCapsLock(bool disabled)
        {
            byte value = (disabled ? (byte)1 : (byte)0);
            if (GameMode[8] != value)
            {
                GameMode[8] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }
        internal void SetGameModeDisableROMA(bool disabled)
        {
            byte value = (disabled ? (byte)1 : (byte)0);
            if (GameMode[9] != value)
            {
                GameMode[9] = value;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        /// <summary>
        /// Unlike the flag setters, this sends no packet; it only changes byte [0].
        /// </summary>
        internal void SetGameModeEnable(bool enable)
        {
            GameMode[0] = (byte)(enable ? 1 : 0);
        }

        internal bool GetGameModelEnable()
        {
            return GameMode[0] != 0;
        }

        internal void ToggleGameMode()
        {
            SetGameModeEnable(!GetGameModelEnable());
        }
    }
}

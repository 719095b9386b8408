/*
 * Reads a keyboard profile from a stream in one fixed order and can write it back in that same
 * order. The order is: one reserved byte, a 30-byte name, a 540-byte key matrix, game-mode flags,
 * the lighting switch, the USB backlight byte, the lighting block, and a long-space byte that is
 * only present in longer streams. After parsing, Fn_Matrix and KeyActions.Matrix are one shared
 * array. The game-mode setters and SetUsbBackLight post packets on the device's MessageBus at
 * once. SetLongSpace and SetGameModeEnable only change fields, which reach the device through the
 * next packet that includes them.
 */
using Galbetor.UI.KeyLayout;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galbetor.Module.KG839F.Protocol {
    public class Profile {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public byte[] Reserved1, Reserved2;
        public byte[] Name { get; set; }
        public byte[] Fn_Matrix { get; set; }
        /// <summary>
        /// Index 0 is the game-mode switch and 1..9 are the per-key blocks stored in the raw
        /// profile; index 11 reaches the device only through the game-mode packet.
        /// </summary>
        public byte[] GameMode = new byte[12];

        /// <summary>
        /// back1, back2 and back3 each hold one byte that Parse reads and GetRawPacket writes back
        /// unchanged.
        /// </summary>
        public byte[] back1, back2, back3, back4, back5;
        public KeyMatrix KeyActions;
        public Lighting LightingParam;
        /// <summary>
        /// Parse reads this byte and passes it to Lighting; GetRawPacket writes the lighting
        /// block's switch instead of this field.
        /// </summary>
        public byte LightSwitch;
        public byte UsbBackLight;
        public byte LongSpace;

        public static byte[] pDefaultData { get; set; }
        private DeviceClient CurrentDeviceClient;

        public byte[] GetRawPacket() {
            var msProfile = new MemoryStream();
            var brProfile = new BinaryWriter(msProfile);
            brProfile.Write(Reserved1);
            brProfile.Write(Name);
            // The 540-byte matrix fills offsets 31 to 570 of the packet, so Reserved1 and Name
            // must be exactly 1 and 30 bytes.
            brProfile.Write(KeyActions.Matrix);

            // Fn_Matrix becomes the same array as the base matrix, as it already is after Parse.
            Fn_Matrix = KeyActions.Matrix;
            brProfile.Write(GameMode[0]);

            brProfile.Write(back1);
            brProfile.Write(back2);

            // GameMode[1..9] come after back1 and back2, matching the order Parse reads; indexes
            // 10 and 11 are not written.
            for (int i = 1; i < 10; i++) {
                brProfile.Write(GameMode[i]);
            }

            brProfile.Write((byte)LightingParam.LightSwitch);
            brProfile.Write(UsbBackLight);
            brProfile.Write(back3);
            brProfile.Write(LightingParam.LightParam);
            brProfile.Write(LongSpace);
            // GetBuffer returns the stream's whole internal buffer, which is usually larger than
            // what was written, so Take(Length) trims it to the written bytes.
            return msProfile.GetBuffer().Take((int)msProfile.Length).ToArray();
        }

        /// <summary>
        /// The lighting and action key positions for the device are fetched before parsing, so both
        /// can be handed to Lighting and KeyMatrix.
        /// </summary>
        public Profile(DeviceClient deviceClient, BinaryReader reader) {
            CurrentDeviceClient = deviceClient;
            Parse(reader, KG839FExtra.GetDeviceMatrixOfLighting(CurrentDeviceClient.Device), KG839FExtra.GetDeviceMatrixOfAction(CurrentDeviceClient.Device));
        }

        private void Parse(BinaryReader reader, ISet<KeyPosition> lighting_key_matrix, ISet<KeyPosition> action_key_matrix) {
            // The stream length decides whether a LongSpace byte follows the lighting block.
            var len = reader.BaseStream.Length;
            Reserved1 = reader.ReadBytes(1); // 1
            Name = reader.ReadBytes(30); // 31
            // action_key_matrix 540
            var fn = reader.ReadBytes(540);
            // This array is the one passed to KeyMatrix below, so later writes through
            // KeyActions.Matrix also change Fn_Matrix.
            Fn_Matrix = fn;
            // GameMode[0] sits at offset 571, right after 1 + 30 + 540 bytes.
            GameMode[0] = reader.ReadBytes(1)[0];
            back1 = reader.ReadBytes(1);
            back2 = reader.ReadBytes(1);
            // 游戏模式状态 1字节
            for (int i = 1; i < 10; i++) {
                GameMode[i] = reader.ReadBytes(1)[0];
            }
            LightSwitch = reader.ReadBytes(1)[0];
            UsbBackLight = reader.ReadBytes(1)[0];
            back3 = reader.ReadBytes(1);
            // The reader stands at offset 586 here, and Lighting reads its block from there.
            LightingParam = new Lighting(reader, lighting_key_matrix, CurrentDeviceClient.Device, LightSwitch); // 统一设置LED透明度、颜色、灯光模式
            // Only streams longer than 639 bytes carry a LongSpace byte; shorter ones default to
            // 0, yet GetRawPacket always writes one.
            if (len > 639) {
                LongSpace = reader.ReadBytes(1)[0];
            } else {
                LongSpace = 0;
            }

            // These profiles carry no macros, so KeyMatrix receives an empty macro buffer.
            List<byte> tempBuffer = new List<byte>();
            KeyActions = new KeyMatrix(CurrentDeviceClient.Device, CurrentDeviceClient.CurrentMacroManager, fn, tempBuffer.ToArray(), action_key_matrix);
        }

        /// <summary>
        /// Each GameMode getter counts any nonzero byte as set.
        /// </summary>
        internal bool GetGameModeDisableWin() {
            return GameMode[1] != 0;
        }

        internal bool GetGameModeDisableAltTab() {
            return GameMode[2] != 0;
        }

        internal bool GetGameModeDisableAltF4() {
            return GameMode[3] != 0;
        }

        internal bool GetGameModeDisableShiftTab() {
            return GameMode[4] != 0;
        }

        internal bool GetGameModeDisableEJ() {
            return GameMode[5] != 0;
        }

        internal bool GetGameModeDisableChange() {
            return GameMode[6] != 0;
        }

        internal bool GetGameModeDisableNotChange() {
            return GameMode[7] != 0;
        }

        internal bool GetGameModeDisableCapsLock() {
            return GameMode[8] != 0;
        }

        internal bool GetGameModeDisableROMA() {
            return GameMode[9] != 0;
        }

        /// <summary>
        /// The packet is all twelve GameMode bytes in Base64, including index 11.
        /// </summary>
        internal string GetGameModePacket() {
            return Convert.ToBase64String(GameMode);
        }

        internal bool GetUsbBackLight() {
            return UsbBackLight != 0;
        }

        internal int GetLongSpace() {
            return LongSpace;
        }

        internal int GetLightSwitch() {
            return LightSwitch;
        }

        private void WriteUsbLightingPacket(string usb_back_light) {
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage<string>(usb_back_light, "WriteLightSwitch");
        }

        /// <summary>
        /// Posts GameMode's current twelve bytes, Base64-encoded, as WriteGameModePacket.
        /// </summary>
        private void WriteGameModePacket(string game_mode_packet) {
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage<string>(GetGameModePacket(), "WriteGameModePacket");
        }

        /// <summary>
        /// The packet pairs the lighting switch with the new value; for example, switch 1 and
        /// disabled give bytes [1, 1], which encode as "AQE=".
        /// </summary>
        internal void SetUsbBackLight(bool disabled) {
            byte packet = disabled ? (byte)1 : (byte)0;
            UsbBackLight = packet;
            string usb_back_light = Convert.ToBase64String(new byte[] { (byte)LightingParam.LightSwitch, UsbBackLight });

            WriteUsbLightingPacket(usb_back_light);
        }

        /// <summary>
        /// The index is only cast to a byte and stored, so 256 becomes 0; the device sees it with
        /// the next raw packet.
        /// </summary>
        internal void SetLongSpace(int index) {
            byte packet = (byte)index;
            LongSpace = packet;
        }

        /// <summary>
        /// The game-mode packet is posted only when the flag actually changes.
        /// </summary>
        internal void SetAntiMalfunction(bool disabled) {
            byte packet = disabled ? (byte)1 : (byte)0;
            if (GameMode[11] != packet) {
                GameMode[11] = packet;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void WriteWriteActionPoint(byte[] mdata) {
           string point = Convert.ToBase64String(mdata);
            // The whole matrix from key index 0; the client writes it with set_keyaction.
            Locator.Current.GetService<MessageBus>(CurrentDeviceClient.Device.DevicePath).SendMessage((point, 0), "WriteActionPacket");
        }

        /// <summary>
        /// Every SetGameModeDisable setter writes and posts only on a change, so repeating the same
        /// value sends nothing.
        /// </summary>
        internal void SetGameModeDisableWin(bool disabled) {
            byte packet = disabled ? (byte)1 : (byte)0;
            if (GameMode[1] != packet) {
                GameMode[1] = packet;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableAltTab(bool disabled) {
            byte packet = disabled ? (byte)1 : (byte)0;
            if (GameMode[2] != packet) {
                GameMode[2] = packet;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableAltF4(bool disabled) {
            byte packet = disabled ? (byte)1 : (byte)0;
            if (GameMode[3] != packet) {
                GameMode[3] = packet;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableShiftTab(bool disabled) {
            byte packet = disabled ? (byte)1 : (byte)0;
            if (GameMode[4] != packet) {
                GameMode[4] = packet;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableEJ(bool disabled) {
            byte packet = disabled ? (byte)1 : (byte)0;
            if (GameMode[5] != packet) {
                GameMode[5] = packet;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableChange(bool disabled) {
            byte packet = disabled ? (byte)1 : (byte)0;
            if (GameMode[6] != packet) {
                GameMode[6] = packet;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableNotChange(bool disabled) {
            byte packet = disabled ? (byte)1 : (byte)0;
            if (GameMode[7] != packet) {
                GameMode[7] = packet;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableCapsLock(bool disabled) {
            byte packet = disabled ? (byte)1 : (byte)0;
            if (GameMode[8] != packet) {
                GameMode[8] = packet;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        internal void SetGameModeDisableROMA(bool disabled) {
            byte packet = disabled ? (byte)1 : (byte)0;
            if (GameMode[9] != packet) {
                GameMode[9] = packet;
                WriteGameModePacket(GetGameModePacket());
            }
        }

        /// <summary>
        /// Changes GameMode[0] without posting; the value leaves with the next game-mode packet or
        /// raw profile.
        /// </summary>
        internal void SetGameModeEnable(bool enable) {
            GameMode[0] = enable ? (byte)1 : (byte)0;
        }

        internal bool GetGameModelEnable() {
            return GameMode[0] != 0;
        }

        internal void ToggleGameMode() {
            SetGameModeEnable(!GetGameModelEnable());
        }

        /// <summary>
        /// Shows tenths with one decimal place, so byte 25 gives "2.5".
        /// </summary>
        public string GetPointData(byte mdata) {
            return (mdata * 0.1).ToString("f1");
        }

        /// <summary>
        /// Multiplies by ten and rounds to an integer; the hex round trip gives back the same
        /// integer, so "2.5" becomes 25. Values above 255 overflow in Convert.ToByte.
        /// </summary>
        public byte SetPointData(string mdata) {
            int tmp1 = Convert.ToInt16(Convert.ToDouble(mdata) * 10);
            return Convert.ToByte(tmp1.ToString("x2"), 16);
        }

        /// <summary>
        /// Drops a 4-byte header from each 64-byte chunk and packs the 60-byte bodies together. For
        /// example, 128 input bytes give bodies at 0..59 and 60..119, with bytes 120..127 left
        /// zero; a trailing partial chunk is ignored.
        /// </summary>
        public byte[] SetData(byte[] mBytes) {
            byte[] tmpBytes = new byte[mBytes.Length];
            int iNum = mBytes.Length / 64;
            for (int i = 0; i < iNum; i++) {
                Array.Copy(mBytes, 4 + (i * 64), tmpBytes, (i * 60), 60);
            }
            return tmpBytes;
        }
    }
}

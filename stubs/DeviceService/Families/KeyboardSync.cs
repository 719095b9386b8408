// Stand-in for the background service that talks to the devices: keyboards that send their
// profiles on sync.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DeviceService
{
    /// <summary>
    /// sync answers {"profiles":[{"profile": factory profile}, {"profile": current profile}]}: the
    /// profile_packet the file gives, and the one last sent with send_profile, else zero bytes of
    /// the model's profile size. get_sn answers {"sn_packet"}.
    /// </summary>
    public class KeyboardSync : Family
    {
        private static readonly Dictionary<string, int> ProfileSize = new Dictionary<string, int>
        {
            ["KG828U"] = 448, ["KG829U"] = 448,
            ["KG828UR"] = 449, ["KG828URJP"] = 449, ["KG829UR"] = 449, ["KG829URJP"] = 449,
            ["KG836URJP"] = 1408, ["KG839U"] = 1408, ["KG839US"] = 1408,
        };

        public override string[] Models => ProfileSize.Keys.ToArray();

        public override IEnumerable<(string Verb, JToken Content)> Answer(Device device, string verb, JObject content)
        {
            if (device.Model == "KG836URJP" && verb != "sync" && verb != "get_sn")
            {
                return WriteKG836URJP(device, verb, content);
            }
            var size = ProfileSize[device.Model];
            switch (verb)
            {
                case "sync":
                    return Reply(verb, new JObject(new JProperty("profiles", new JArray(
                        new JObject(new JProperty("profile", device.FactoryPacket("send_profile", "profile_packet", size))),
                        new JObject(new JProperty("profile", device.Packet("send_profile", "profile_packet", size)))))));
                case "get_sn":
                    return Reply(verb, new JObject(new JProperty("sn_packet", device.Packet("get_sn", "sn_packet", 54))));
            }
            return null;
        }

        /// <summary>
        /// KG836URJP's writes land in its one 1408-byte profile, which sync answers as the current
        /// profile: send_profile carries bytes 0-703 and 1088-1407, write_data a block named by its
        /// first byte (19/1A points at 704/896, 1F the Fn layer at 1088, 1E one key set of
        /// 448-703, 04 1A the serial number from byte 10), key_matrix, lighting and game_mode theirs,
        /// usb_backlight byte 325, set_current_profile_index the slot in byte 396, which only it
        /// changes. Points of FF read back as 28. Other writes are kept as they come.
        /// </summary>
        private static IEnumerable<(string Verb, JToken Content)> WriteKG836URJP(Device device, string verb, JObject content)
        {
            var profile = Convert.FromBase64String(device.Packet("send_profile", "profile_packet", 1408));
            var slot = profile[396];
            byte[] Bytes(string key) => Convert.FromBase64String((string)content[key]);
            switch (verb)
            {
                case "send_profile":
                    var packet = Bytes("profile_packet");
                    Array.Copy(packet, 0, profile, 0, 704);
                    Array.Copy(packet, 704, profile, 1088, 320);
                    break;
                case "write_data":
                    var data = Bytes("data");
                    if (data[0] == 0x04 && data[1] == 0x1A)
                        device.Memory["get_sn"] = new JObject(new JProperty("sn_packet", Convert.ToBase64String(data.Skip(10).ToArray())));
                    else if (data[0] == 0x1E)
                        Array.Copy(data, 4, profile, 448 + (data[1] / 5 + 1) * 4 + data[1] * 12, 12);
                    else
                        Array.Copy(data, 0, profile, data[0] == 0x19 ? 704 : data[0] == 0x1A ? 896 : 1088, data.Length);
                    break;
                case "key_matrix":
                    Array.Copy(Bytes("matrix"), 0, profile, 0, 320);
                    break;
                case "lighting":
                    Array.Copy(Bytes("lighting"), 0, profile, 320, 64);
                    break;
                case "game_mode":
                    Array.Copy(Bytes("game_mode"), 0, profile, 384, 64);
                    break;
                case "usb_backlight":
                    profile[325] = (byte)(int)content["usb_backlight"];
                    break;
                case "set_current_profile_index":
                    slot = (byte)(int)content["current_profile_index"];
                    break;
                default:
                    return null;
            }
            profile[396] = slot;
            for (int i = 704; i < 1088; i++)
            {
                if (profile[i] == 0xFF)
                    profile[i] = 0x28;
            }
            device.Memory["send_profile"] = new JObject(new JProperty("profile_packet", Convert.ToBase64String(profile)));
            return verb == "send_profile" ? Enumerable.Empty<(string, JToken)>() : null;
        }
    }
}

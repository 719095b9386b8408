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
    /// the model's profile size. get_sn answers {"sn_packet"}. KG837URJP, KG839U and KG839US keep
    /// their 1408-byte profile whole instead (see AnswerImage).
    /// </summary>
    public class KeyboardSync : Family
    {
        private static readonly Dictionary<string, int> ProfileSize = new Dictionary<string, int>
        {
            ["KG828U"] = 448, ["KG829U"] = 448,
            ["KG828UR"] = 449, ["KG828URJP"] = 449, ["KG829UR"] = 449, ["KG829URJP"] = 449,
            ["KG836URJP"] = 1408, ["KG837URJP"] = 1408, ["KG839U"] = 1408, ["KG839US"] = 1408,
        };

        private static readonly string[] Image1408 = { "KG837URJP", "KG839U", "KG839US" };

        public override string[] Models => ProfileSize.Keys.ToArray();

        public override IEnumerable<(string Verb, JToken Content)> Answer(Device device, string verb, JObject content)
        {
            var size = ProfileSize[device.Model];
            if (Image1408.Contains(device.Model))
            {
                return AnswerImage(device, verb, content);
            }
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
        /// The profile image is memory "sync"/"profile" (from the file, else zero bytes): sync
        /// answers the file's one as factory profile and the image as current one. Each write lands
        /// where its packet lies in the image: send_profile = bytes 0..703 and 1088..1407,
        /// write_data = the block its first byte names (19 trigger points, 1A reset points, 1F Fn
        /// matrix) or, for 1E, a rapid-trigger key set; key_matrix, lighting and game_mode their
        /// blocks, usb_backlight byte 325. Byte 396, the hardware slot, changes only with
        /// set_current_profile_index.
        /// </summary>
        private static IEnumerable<(string Verb, JToken Content)> AnswerImage(Device device, string verb, JObject content)
        {
            if (verb == "sync")
            {
                return Reply(verb, new JObject(new JProperty("profiles", new JArray(
                    new JObject(new JProperty("profile", device.FactoryPacket("sync", "profile", 1408))),
                    new JObject(new JProperty("profile", device.Packet("sync", "profile", 1408)))))));
            }
            var image = Convert.FromBase64String(device.Packet("sync", "profile", 1408));
            var slot = image[396];
            switch (verb)
            {
                case "send_profile":
                    var packet = Bytes(content, "profile_packet");
                    Array.Copy(packet, 0, image, 0, 704);
                    Array.Copy(packet, 704, image, 1088, 320);
                    break;
                case "write_data":
                    var data = Bytes(content, "data");
                    if (data[0] == 0x1E)
                        Array.Copy(data, 4, image, 448 + data[1] / 5 * 64 + 4 + data[1] % 5 * 12, 12);
                    else if (data.Length > 64)
                        Array.Copy(data, 0, image, data[0] == 0x19 ? 704 : data[0] == 0x1A ? 896 : 1088, data.Length);
                    break;
                case "key_matrix":
                    Array.Copy(Bytes(content, "matrix"), 0, image, 0, 320);
                    break;
                case "lighting":
                    Array.Copy(Bytes(content, "lighting"), 0, image, 320, 64);
                    break;
                case "game_mode":
                    Array.Copy(Bytes(content, "game_mode"), 0, image, 384, 64);
                    break;
                case "usb_backlight":
                    image[325] = (byte)(int)content["usb_backlight"];
                    break;
                case "set_current_profile_index":
                    slot = (byte)(int)content["current_profile_index"];
                    break;
                default:
                    return null;
            }
            image[396] = slot;
            device.Memory["sync"] = new JObject(new JProperty("profile", Convert.ToBase64String(image)));
            return null;
        }

        private static byte[] Bytes(JObject content, string key) => Convert.FromBase64String((string)content[key]);
    }
}

// Stand-in for the background service that talks to the devices: keyboards that send their
// profiles on sync.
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
    }
}

// Stand-in for the background service that talks to the devices: mice that speak the receiver's
// protocol (paths /rg66/), wired or paired to a receiver.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DeviceService
{
    /// <summary>
    /// get_profile answers {"profile_packet"}: the one last sent (the file gives the factory one
    /// under send_profile), else 93 zero bytes; get_battery, get_version and get_connection answer
    /// on their own paths with what the file gives under those verbs, else a full battery, version
    /// 0 and connected; the custom data that starts the surface tuning (01 02 00 00 00) ends on
    /// surface_finished with the "surface_finished" the file gives, else a success.
    /// </summary>
    public class ReceiverMouse : Family
    {
        public override string[] Models => new[] { "MG646AB", "MG647AB" };

        public override IEnumerable<(string Verb, JToken Content)> Answer(Device device, string verb, JObject content)
        {
            switch (verb)
            {
                case "get_profile":
                    return Reply(verb, new JObject(new JProperty("profile_packet", device.Packet("send_profile", "profile_packet", 93))));
                case "get_battery":
                    return Reply(verb, device.Memory[verb] ?? new JObject(
                        new JProperty("battery_voltage", 4200), new JProperty("battery_raw_percent", 100), new JProperty("battery_charging", 0)));
                case "get_version":
                    return Reply(verb, device.Memory[verb] ?? new JObject(new JProperty("version", 0)));
                case "get_connection":
                    return Reply(verb, new JObject(new JProperty("status", device.PluggedIn)));
                case "set_custom_data" when (string)content["custom_data"] == "AQIAAAA=":
                    return Reply("surface_finished", device.Memory["surface_finished"] ?? new JObject(
                        new JProperty("status", true), new JProperty("thresh1", 0x10), new JProperty("thresh2", 0x20), new JProperty("thresh3", 0x30)));
            }
            return null;
        }
    }
}

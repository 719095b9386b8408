// Stand-in for the background service that talks to the devices: mice that count their flash
// writes.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DeviceService
{
    /// <summary>
    /// sync answers {"profile_flash_count"}, get_flash_count answers on flash_count, both with the
    /// number of writes since the start; get_battery answers on battery with the "get_battery"
    /// the file gives, else a full battery; start_surface_tuning (MG622AB, MG638A) ends on
    /// surface_finished with the "surface_finished" the file gives, else a success.
    /// </summary>
    public class Mouse : Family
    {
        public override string[] Models => new[] { "MG622A", "MG622AB", "MG638", "MG638A", "MG646A", "MG647A" };

        public override IEnumerable<(string Verb, JToken Content)> Answer(Device device, string verb, JObject content)
        {
            switch (verb)
            {
                case "sync":
                    return Reply(verb, new JObject(new JProperty("profile_flash_count", device.FlashCount)));
                case "get_flash_count":
                    return Reply("flash_count", new JObject(new JProperty("flash_count", device.FlashCount)));
                case "get_battery":
                    return Reply("battery", device.Memory["get_battery"] ?? new JObject(
                        new JProperty("battery", 100), new JProperty("battery_voltage", 4200), new JProperty("battery_raw_percent", 100)));
                case "start_surface_tuning":
                    return Reply("surface_finished", device.Memory["surface_finished"] ?? new JObject(
                        new JProperty("status", true), new JProperty("thresh", 0x0310)));
            }
            return null;
        }
    }
}

// Stand-in for the background service that talks to the devices: keyboards that report only
// their current profile slot.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DeviceService
{
    /// <summary>
    /// get_curent_profileindex answers on event/current_profileindex with the index last set by
    /// set_curent_profileindex, else "0".
    /// </summary>
    public class KeyboardIndex : Family
    {
        public override string[] Models => new[] { "KG838", "KG839F" };

        public override IEnumerable<(string Verb, JToken Content)> Answer(Device device, string verb, JObject content)
        {
            if (verb == "get_curent_profileindex")
            {
                var index = device.Read("set_curent_profileindex", "current_profileindex")?.ToString() ?? "0";
                return Reply("event/current_profileindex", new JObject(new JProperty("current_profileindex", index)));
            }
            return null;
        }
    }
}

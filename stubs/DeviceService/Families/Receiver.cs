// Stand-in for the background service that talks to the devices: the wireless receiver and its
// paired mice.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DeviceService
{
    /// <summary>
    /// The receiver's paired list is its "get_dev_info" memory, an array of {sub_dev_id,
    /// sub_dev_pid (403 or 407), sub_dev_online, sub_dev_enable, sub_dev_battery}; a paired mouse
    /// has the session "&lt;receiver session&gt;_&lt;sub_dev_id&gt;" and starts with the memory its
    /// slot has in the receiver's "mice". get_dev_info answers that array, get_light_info
    /// {"light_data"} last written by set_light_info (else the 25 bytes of a lighting block);
    /// delete_paired_device unpairs a mouse (kept in "unpaired"), which then goes offline
    /// (device_online [{status false, sub_dev_id, sub_dev_pid}]), and pair_mode 1 pairs the last
    /// unpaired one again (Paired_result 1), else finds none (Paired_result 0).
    /// </summary>
    public class Receiver : Family
    {
        private static readonly Dictionary<int, string> Mice = new Dictionary<int, string> { [403] = "MG646AB", [407] = "MG647AB" };

        public override string[] Models => new[] { "RG66" };

        public override IEnumerable<(string Verb, JToken Content)> Answer(Device device, string verb, JObject content)
        {
            var paired = (JArray)(device.Memory["get_dev_info"] ??= new JArray());
            var unpaired = (JArray)(device.Memory["unpaired"] ??= new JArray());
            switch (verb)
            {
                case "get_dev_info":
                    return Reply(verb, paired);
                case "get_light_info":
                    return Reply(verb, new JObject(new JProperty("light_data", device.Packet("set_light_info", "light_data", 25))));
                case "delete_paired_device":
                    var mouse = paired.FirstOrDefault(m => (int)m["sub_dev_id"] == (int)content["delete_paired_device_id"]);
                    if (mouse != null)
                    {
                        mouse.Remove();
                        unpaired.Add(mouse);
                    }
                    var answer = Reply(verb, new JObject(new JProperty("status", mouse != null ? 1 : 0)));
                    return mouse == null ? answer : answer.Concat(Reply("device_online", new JArray(new JObject(
                        new JProperty("status", false), new JProperty("sub_dev_id", mouse["sub_dev_id"]), new JProperty("sub_dev_pid", mouse["sub_dev_pid"])))));
                case "pair_mode":
                    device.Memory[verb] = content;
                    if ((int)content["pair_mode"] != 1)
                    {
                        return new[] { (verb, (JToken)null) };
                    }
                    var found = unpaired.Last;
                    if (found != null)
                    {
                        found.Remove();
                        paired.Add(found);
                    }
                    return new[] { (verb, (JToken)null), ("Paired_result", new JObject(new JProperty("result", found != null ? 1 : 0))) };
            }
            return null;
        }

        public override Device Child(Device parent, string slot)
        {
            var mouse = (parent.Memory["get_dev_info"] as JArray)?.FirstOrDefault(m => (string)m["sub_dev_id"] == slot);
            return mouse == null ? null : new Device(new JObject(
                new JProperty("modelName", Mice[(int)mouse["sub_dev_pid"]]),
                new JProperty("devicePath", parent.Path + "_Attach_" + slot),
                new JProperty("session", parent.Session + "_" + slot),
                new JProperty("memory", parent.Memory["mice"]?[slot] ?? new JObject())));
        }
    }
}

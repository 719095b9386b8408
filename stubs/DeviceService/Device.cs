// Stand-in for the background service that talks to the devices: one device and its memory.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DeviceService
{
    /// <summary>
    /// A device as devices.json lists it ({modelName, devicePath, session, extra, memory}). Its
    /// memory holds, per verb, the content last written to it; "memory" in the file gives what it
    /// holds at the start, and restore_factory brings that back. FlashCount counts the writes.
    /// </summary>
    public class Device
    {
        private readonly JObject _entry;

        public Device(JObject entry)
        {
            _entry = entry;
            Family = Family.For(Model);
            Write("restore_factory", null);
        }

        public string Model => (string)_entry["modelName"];

        public string Path => (string)_entry["devicePath"];

        public string Session => (string)_entry["session"];

        public Family Family { get; }

        public bool PluggedIn { get; set; } = true;

        public JObject Memory { get; private set; }

        public int FlashCount { get; private set; }

        /// <summary>The device as the program learns of it: the entry without its memory.</summary>
        public JObject Announcement => new JObject(_entry.Properties().Where(p => p.Name != "memory"));

        public void Write(string verb, JObject content)
        {
            if (verb == "restore_factory")
            {
                Memory = (JObject)(_entry["memory"]?.DeepClone() ?? new JObject());
                FlashCount = 0;
                return;
            }
            Memory[verb] = content;
            FlashCount++;
        }

        /// <summary>The value last written under the verb and key, or null.</summary>
        public JToken Read(string verb, string key)
        {
            return (Memory[verb] as JObject)?[key];
        }

        /// <summary>The packet last written under the verb and key, or size zero bytes, in Base64.</summary>
        public string Packet(string verb, string key, int size)
        {
            return (string)Read(verb, key) ?? Convert.ToBase64String(new byte[size]);
        }

        /// <summary>The packet the device held at the start under the verb and key, or size zero bytes.</summary>
        public string FactoryPacket(string verb, string key, int size)
        {
            return (string)(_entry["memory"]?[verb] as JObject)?[key] ?? Convert.ToBase64String(new byte[size]);
        }
    }
}

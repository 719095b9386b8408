// Stand-in for the background service that talks to the devices: what a family of models reads.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DeviceService
{
    /// <summary>
    /// The requests a family of models answers, one class per file in Families/, found by
    /// reflection. To change what a model answers, edit its family's file.
    /// </summary>
    public abstract class Family
    {
        private static readonly Family[] All = typeof(Family).Assembly.GetTypes()
            .Where(type => type.IsSubclassOf(typeof(Family)))
            .Select(type => (Family)Activator.CreateInstance(type))
            .ToArray();

        /// <summary>The models (PrimitiveDevice.ModelName) of the family.</summary>
        public abstract string[] Models { get; }

        /// <summary>
        /// The answers to a request, each a verb (the reply goes to /&lt;model&gt;/&lt;verb&gt;) and its
        /// content, or null when the request is a plain write, which the device keeps.
        /// </summary>
        public abstract IEnumerable<(string Verb, JToken Content)> Answer(Device device, string verb, JObject content);

        /// <summary>A device attached to this one under the given slot, or null.</summary>
        public virtual Device Child(Device parent, string slot) => null;

        public static Family For(string model) => All.FirstOrDefault(family => family.Models.Contains(model));

        protected static IEnumerable<(string Verb, JToken Content)> Reply(string verb, JToken content)
        {
            return new[] { (verb, content) };
        }
    }
}

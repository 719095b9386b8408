using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Galbetor.Service;
using LiteDB;
using Newtonsoft.Json.Linq;
using Splat;

namespace JalnoVia.Tests
{
    /// <summary>
    /// Test helper: a device as the service announces it, for a module's DeviceClient. The
    /// module's database is an in-memory one registered in Splat under the name the client looks
    /// up first, and the service connection the clients resolve records their requests.
    /// </summary>
    internal static class ConnectedDevice
    {
        private class Service : IDeamonClient
        {
            public readonly ConcurrentQueue<PrimitiveMessage> Requests = new ConcurrentQueue<PrimitiveMessage>();

            public PrimitiveMessage SendMessage(PrimitiveMessage msg, int writeTimeout = 1000)
            {
                Requests.Enqueue(msg);
                return new PrimitiveMessage { Path = msg.Path, Session = msg.Session, Status = 0 };
            }

            public void SendMessageWithoutStatus(PrimitiveMessage msg) => Requests.Enqueue(msg);

            public IObservable<PrimitiveMessage> Messages => Observable.Never<PrimitiveMessage>();
        }

        private static readonly Service Recorder = new Service();

        static ConnectedDevice() => Locator.CurrentMutable.RegisterConstant<IDeamonClient>(Recorder);

        /// <summary>A device of the model in layout 0, whose client finds its database under the name given.</summary>
        public static PrimitiveDevice Of(string model, string database)
        {
            Locator.CurrentMutable.RegisterConstant(new LiteDatabase(new MemoryStream()), database);
            var id = model + "-" + Guid.NewGuid();
            return new PrimitiveDevice { ModelName = model, DevicePath = id, Session = id, Extra = new JObject(new JProperty("deviceMode", 0)) };
        }

        /// <summary>The requests the device's client sent to the service, in order.</summary>
        public static PrimitiveMessage[] Requests(PrimitiveDevice device) => Recorder.Requests.Where(m => m.Session == device.Session).ToArray();

        /// <summary>The profile the stand-in service's keyboard of this model holds (its devices.json).</summary>
        public static byte[] StandInProfile(string model)
        {
            var text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.json"));
            var device = JArray.Parse(text.Substring(text.IndexOf('['))).Single(d => (string)d["modelName"] == model);
            return Convert.FromBase64String((string)device["memory"]["sync"]["profile"]);
        }
    }
}

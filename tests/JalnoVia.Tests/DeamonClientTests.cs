using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using DeviceService;
using Galbetor.Service;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Xunit;

namespace JalnoVia.Tests
{
    /// <summary>
    /// The program's service client against the stand-in service over a real named pipe.
    /// BaseDeviceClient does not load under Mono (its members name WPF types), so a device's
    /// messages are taken as it takes them: IDeamonClient.Messages filtered by its session.
    /// </summary>
    [Collection("MessageBus.Current")]
    public class DeamonClientTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private static (Server Server, DeamonClient Client) Start()
        {
            var devices = Path.GetTempFileName();
            File.WriteAllText(devices, @"[
                {""modelName"": ""MG622A"", ""devicePath"": ""\\\\?\\hid#a"", ""session"": ""a"", ""extra"": {""deviceMode"": true}},
                {""modelName"": ""MG638"", ""devicePath"": ""\\\\?\\hid#b"", ""session"": ""b"", ""extra"": {""deviceMode"": true}}]");
            var pipeName = "JalnoVia.Tests." + Guid.NewGuid();
            var server = new Server(pipeName, devices);
            new Thread(server.Run) { IsBackground = true }.Start();
            return (server, new DeamonClient(pipeName));
        }

        [Fact]
        public async Task TheServiceDevicesArriveAndLeaveOnTheMessageBus()
        {
            var (server, client) = Start();
            var arrivals = MessageBus.Current.Listen<PrimitiveDevice>("OnDeviceArrival").Take(2).ToList().Timeout(Wait).ToTask();
            var removal = MessageBus.Current.Listen<string>("OnDeviceRemove").Take(1).Timeout(Wait).ToTask();

            client.Connect();
            var devices = await arrivals;
            Assert.Equal(new[] { "MG622A a", "MG638 b" }, devices.Select(d => d.ModelName + " " + d.Session));
            Assert.True(devices[0].Extra["deviceMode"].ToObject<bool>());
            server.Toggle("b");
            Assert.Equal("b", await removal);
        }

        [Fact]
        public async Task ARequestIsAnsweredToItsDeviceAlone()
        {
            var (_, client) = Start();
            var arrived = client.Messages.Where(m => m.Path == DeamonClient.DeviceArrivalPath).Take(2).Timeout(Wait).ToTask();
            var synced = client.Messages.Where(m => m.Session == "a" && m.Path == "/mg622a/sync").Take(1).Timeout(Wait).ToTask();
            var toB = new ConcurrentQueue<PrimitiveMessage>();
            client.Messages.Where(m => m.Session == "b").Subscribe(toB.Enqueue);
            client.Connect();
            await arrived;

            client.SendMessageWithoutStatus(new PrimitiveMessage { Schema = "pipe-1.0", Path = "/mg622a/sync", Method = 0, Session = "a" });
            var written = client.SendMessage(new PrimitiveMessage { Schema = "pipe-1.0", Path = "/mg622a/lighting", Method = 1, Session = "a", Content = new JObject(new JProperty("lighting_data", "AAE=")) });

            Assert.Equal(0, (await synced).Content["profile_flash_count"].ToObject<int>());
            Assert.Equal(new object[] { "/mg622a/lighting", "a", 0 }, new object[] { written.Path, written.Session, written.Status });
            Assert.Null(client.SendMessage(new PrimitiveMessage { Path = "/mg622a/lighting", Session = "nobody" }, 200));
            Assert.Empty(toB);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using ReactiveUI;

namespace Galbetor.Service
{
    /// <summary>
    /// The connection to the background service: one named pipe, one JSON PrimitiveMessage per
    /// line in each direction. Every message the service sends goes out on Messages, in order, on
    /// a thread of its own, so that a client may send and wait from OnMessage. The service also
    /// announces devices on two paths of its own, which become OnDeviceArrival (PrimitiveDevice)
    /// and OnDeviceRemove (session) on MessageBus.Current.
    /// </summary>
    public class DeamonClient : IDeamonClient
    {
        /// <summary>A device arrived; the content is the PrimitiveDevice.</summary>
        public const string DeviceArrivalPath = "/device/arrival";

        /// <summary>A device was removed; the content is {"session": the device's session}.</summary>
        public const string DeviceRemovePath = "/device/remove";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string _pipeName;

        private readonly Subject<PrimitiveMessage> _messages = new Subject<PrimitiveMessage>();

        private readonly EventLoopScheduler _delivery = new EventLoopScheduler();

        private readonly List<(PrimitiveMessage Request, TaskCompletionSource<PrimitiveMessage> Reply)> _waiting = new List<(PrimitiveMessage, TaskCompletionSource<PrimitiveMessage>)>();

        private StreamWriter _writer;

        public DeamonClient(string pipeName)
        {
            _pipeName = pipeName;
        }

        public IObservable<PrimitiveMessage> Messages => _messages;

        /// <summary>
        /// Connects in the background, waiting for the service as long as it takes, and then reads
        /// its messages until the pipe closes.
        /// </summary>
        public void Connect()
        {
            new Thread(Read) { IsBackground = true, Name = "DeamonClient" }.Start();
        }

        private void Read()
        {
            var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            pipe.Connect();
            _writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
            var reader = new StreamReader(pipe, new UTF8Encoding(false));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var message = JsonConvert.DeserializeObject<PrimitiveMessage>(line);
                if (message.Status != null)
                {
                    lock (_waiting)
                    {
                        var index = _waiting.FindIndex(w => w.Request.Session == message.Session && w.Request.Path == message.Path);
                        if (index >= 0)
                        {
                            _waiting[index].Reply.TrySetResult(message);
                            _waiting.RemoveAt(index);
                        }
                    }
                }
                _delivery.Schedule(() => Deliver(message));
            }
            Logger.Info("The service closed the pipe {0}", _pipeName);
        }

        private void Deliver(PrimitiveMessage message)
        {
            try
            {
                switch (message.Path)
                {
                    case DeviceArrivalPath:
                        MessageBus.Current.SendMessage(message.Content.ToObject<PrimitiveDevice>(), "OnDeviceArrival");
                        break;
                    case DeviceRemovePath:
                        MessageBus.Current.SendMessage(message.Content["session"].ToString(), "OnDeviceRemove");
                        break;
                }
                _messages.OnNext(message);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Message {0} failed", message);
            }
        }

        private void Write(PrimitiveMessage msg)
        {
            lock (_messages)
            {
                _writer.WriteLine(msg.ToString());
            }
        }

        public PrimitiveMessage SendMessage(PrimitiveMessage msg, int writeTimeout = 1000)
        {
            var waiting = (msg, new TaskCompletionSource<PrimitiveMessage>());
            lock (_waiting)
            {
                _waiting.Add(waiting);
            }
            Write(msg);
            if (waiting.Item2.Task.Wait(writeTimeout))
            {
                return waiting.Item2.Task.Result;
            }
            lock (_waiting)
            {
                _waiting.Remove(waiting);
            }
            return null;
        }

        public void SendMessageWithoutStatus(PrimitiveMessage msg)
        {
            Write(msg);
        }
    }
}

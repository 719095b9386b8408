// Stand-in for the background service that talks to the devices. The real service commands the
// hardware; this one keeps each listed device's memory and answers the program as a device would.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeviceService
{
    /// <summary>
    /// Serves the program on one named pipe, one JSON message per line each way:
    /// <list type="bullet">
    /// <item>on connection it announces each plugged-in device with {"path":"/device/arrival",
    /// "content":{modelName, devicePath, session, extra}}, and an unplugged one with
    /// {"path":"/device/remove","content":{"session":...}};</item>
    /// <item>a request {path:"/&lt;model&gt;/&lt;verb&gt;", session, content} goes to the device of
    /// that session (not of the path: the receiver's mice use /rg66/ paths), whose family
    /// (Families/*.cs) answers what the device reads; any other request is a write the device keeps;</item>
    /// <item>every request gets one reply {path, session, status:0} on its own path, carrying the
    /// content when the family answers on that path; the family's other answers (the device's
    /// events) follow on their own paths a second later, as a device's come after its reply.</item>
    /// </list>
    /// </summary>
    public class Server
    {
        private readonly string _pipeName;

        private readonly List<Device> _devices;

        private StreamWriter _writer;

        public Server(string pipeName, string devicesFile)
        {
            _pipeName = pipeName;
            _devices = JArray.Parse(File.ReadAllText(devicesFile)).Select(entry => new Device((JObject)entry)).ToList();
        }

        /// <summary>Serves one program at a time, for ever.</summary>
        public void Run()
        {
            while (true)
            {
                using (var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    pipe.WaitForConnection();
                    try
                    {
                        Serve(pipe);
                    }
                    catch (IOException e)
                    {
                        Console.WriteLine("The program left: " + e.Message);
                    }
                    _writer = null;
                }
            }
        }

        private void Serve(Stream pipe)
        {
            var reader = new StreamReader(pipe, new UTF8Encoding(false));
            _writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
            foreach (var device in _devices.Where(d => d.PluggedIn))
            {
                Send(Message("/device/arrival", null, null, device.Announcement));
            }
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                Console.WriteLine("<- " + line);
                Answer(JObject.Parse(line));
            }
        }

        private void Answer(JObject request)
        {
            var path = (string)request["path"];
            var session = (string)request["session"];
            var device = Find(session);
            if (device == null)
            {
                Console.WriteLine("No device has the session " + session);
                return;
            }
            var prefix = path.Substring(0, path.IndexOf('/', 1));
            var verb = path.Substring(prefix.Length + 1);
            var content = request["content"] as JObject;
            var replies = device.Family?.Answer(device, verb, content)?.ToList();
            if (replies == null)
            {
                device.Write(verb, content);
                replies = new List<(string, JToken)>();
            }
            if (replies.All(reply => reply.Verb != verb))
            {
                Send(Message(path, session, 0, null));
            }
            foreach (var reply in replies)
            {
                var message = Message(prefix + "/" + reply.Verb, session, reply.Verb == verb ? 0 : (int?)null, reply.Content);
                if (reply.Verb == verb)
                {
                    Send(message);
                }
                else
                {
                    Task.Delay(1000).ContinueWith(_ => Send(message));
                }
            }
        }

        /// <summary>Sends an event of the device of the session on the path, as the device would.</summary>
        public void Push(string session, string path, JToken content)
        {
            Send(Message(path, session, null, content));
        }

        /// <summary>A listed device, or a mouse paired to a listed receiver (session "&lt;receiver session&gt;_&lt;slot&gt;").</summary>
        private Device Find(string session)
        {
            var device = _devices.FirstOrDefault(d => d.Session == session);
            if (device == null)
            {
                var receiver = _devices.FirstOrDefault(d => session.StartsWith(d.Session + "_"));
                device = receiver?.Family?.Child(receiver, session.Substring(receiver.Session.Length + 1));
                if (device != null)
                {
                    lock (_devices)
                    {
                        _devices.Add(device);
                    }
                }
            }
            return device;
        }

        /// <summary>Unplugs the device of the session, or plugs it in again.</summary>
        public void Toggle(string session)
        {
            lock (_devices)
            {
                var device = _devices.FirstOrDefault(d => d.Session == session);
                if (device == null)
                {
                    Console.WriteLine("No device has the session " + session);
                    return;
                }
                device.PluggedIn = !device.PluggedIn;
                Send(device.PluggedIn
                    ? Message("/device/arrival", null, null, device.Announcement)
                    : Message("/device/remove", null, null, new JObject(new JProperty("session", session))));
            }
        }

        private static JObject Message(string path, string session, int? status, JToken content)
        {
            var message = new JObject(new JProperty("path", path));
            if (session != null)
            {
                message["session"] = session;
            }
            if (status != null)
            {
                message["status"] = status;
            }
            if (content != null)
            {
                message["content"] = content;
            }
            return message;
        }

        private void Send(JObject message)
        {
            lock (_devices)
            {
                var line = message.ToString(Formatting.None);
                Console.WriteLine("-> " + line);
                _writer?.WriteLine(line);
            }
        }
    }
}

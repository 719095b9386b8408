// Stand-in for the background service that talks to the devices: the console program.
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace DeviceService
{
    public static class Program
    {
        /// <summary>
        /// Serves the pipe named in DeviceService.exe.config with the devices of devices.json beside
        /// the program. Each line typed on the console is a device's session: it unplugs that
        /// device, or plugs it in again; or a session, a path and a JSON content: the device sends
        /// that event (e.g. s-mg622a /mg622a/wireless_2_4g_connected {"status":false}).
        /// </summary>
        public static void Main()
        {
            var server = new Server(ConfigurationManager.AppSettings["DeviceServicePipeName"],
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.json"));
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var parts = line.Trim().Split(new[] { ' ' }, 3);
                    if (parts.Length == 3)
                    {
                        server.Push(parts[0], parts[1], JToken.Parse(parts[2]));
                    }
                    else
                    {
                        server.Toggle(line.Trim());
                    }
                }
            }) { IsBackground = true }.Start();
            server.Run();
        }
    }
}

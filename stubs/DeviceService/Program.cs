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
        /// device, or plugs it in again. A line "&lt;session&gt; &lt;verb&gt; &lt;json&gt;" is what that device
        /// reports by itself, e.g. s-kg838 event/gamemode {"current_gamemode":"1"}.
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
                        server.Report(parts[0], parts[1], JObject.Parse(parts[2]));
                    else
                        server.Toggle(line.Trim());
                }
            }) { IsBackground = true }.Start();
            server.Run();
        }
    }
}

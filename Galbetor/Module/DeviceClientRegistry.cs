using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Service;

namespace Galbetor.Module
{
    /// <summary>
    /// The device modules in the program: each module's DeviceClient, found in the assembly, under
    /// the model name its SupportedDeviceModule() returns (PrimitiveDevice.ModelName).
    /// </summary>
    public static class DeviceClientRegistry
    {
        private static readonly Dictionary<string, ConstructorInfo> Constructors = new Dictionary<string, ConstructorInfo>();

        /// <summary>Runs every module's InitDeviceClient() once and maps its model to its constructor.</summary>
        public static void Initialize(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => t.Name == "DeviceClient" && t.IsSubclassOf(typeof(BaseDeviceClient))))
            {
                type.GetMethod("InitDeviceClient", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
                var model = (string)type.GetMethod("SupportedDeviceModule", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
                Constructors[model] = type.GetConstructor(new[] { typeof(PrimitiveDevice) });
            }
        }

        /// <summary>The client of the device's model, or null when no module supports it.</summary>
        public static BaseDeviceClient Create(PrimitiveDevice device)
        {
            return Constructors.TryGetValue(device.ModelName, out var constructor)
                ? (BaseDeviceClient)constructor.Invoke(new object[] { device })
                : null;
        }
    }
}

/*
 * Covers the MG646AB and MG647AB mouse profiles and the RG66 receiver's handling of its
 * sub-devices. Client<T> builds a client with only its Device set and registers a new MessageBus
 * under the device path, listening on four write contracts. Each profile test changes settings,
 * reads a second Profile from the same ProfileRaw, and compares what was posted. The receiver test
 * invokes the non-public OnMessage directly and watches the shared MessageBus.Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG646AB.Protocol;
using Galbetor.Service;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Splat;
using Xunit;
using MouseActionTable = Galbetor.Module.MG647AB.Protocol.Layout.Mutation.MouseActionTable;

namespace JalnoVia.Tests
{
    /// <summary>
    /// The receiver and its mice. Their clients' constructors need WPF's application, so each test
    /// stands a client up without running its constructor: its device and the device's bus, which
    /// the Profile, the view model and the client's OnMessage use, and the bus writes the client
    /// turns into requests are read where they are posted.
    /// </summary>
    [Collection("MessageBus.Current")]
    public class RG66Tests
    {
        private static (T Client, List<object> Sent) Client<T>(string path, string session) where T : BaseDeviceClient
        {
            // GetUninitializedObject skips every constructor and field initializer, so Device is
            // then set through reflection on its backing field.
            var client = (T)FormatterServices.GetUninitializedObject(typeof(T));
            typeof(BaseDeviceClient).GetField("<Device>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(client, new PrimitiveDevice { DevicePath = path, Session = session });
            var bus = new MessageBus();
            // All four contracts feed one list, so assertions can check the order of posts across
            // kinds.
            var sent = new List<object>();
            bus.Listen<(int, int)>("WritePerformanceValuePacket").Subscribe(m => sent.Add(m));
            bus.Listen<(int, int)>("WritePowerPolicyModePacket").Subscribe(m => sent.Add(m));
            bus.Listen<byte>("WriteMovementAnglePacket").Subscribe(m => sent.Add(m));
            bus.Listen<(int, int, byte[])>("WriteActionPacket").Subscribe(m => sent.Add(m));
            // The bus is registered under the path, and each test passes its own path, so posts
            // from different tests do not mix.
            Locator.CurrentMutable.RegisterConstant(bus, path);
            return (client, sent);
        }

        [Fact]
        public void TheMouseProfileIsReadFromItsPacketAndWrittenBack()
        {
            var (client, sent) = Client<Galbetor.Module.MG646AB.DeviceClient>("mg646ab-wired", "s-1");
            var raw = new ProfileRaw { ProfileRawPacket = DefaultProfile.Raw };
            var profile = new Profile(client, raw);

            Assert.Equal(new[] { 400, 800, 1600, 3200, 6400 }, Enumerable.Range(0, 5).Select(profile.GetDPIOptionX));
            // The packet gives five performance options with DPI level 2 current, followed by the
            // report rate, cutoff and power values it holds.
            Assert.Equal((5, 2, 1, 1, 300), (profile.GetPerformanceOptionsCount(), profile.PerformanceCurrentDPI, profile.GetReportRate(), profile.GetCutoffHeight(), profile.GetPowerPolicyMode()));
            Assert.All(profile.DeviceMatrix, button => Assert.False(button.IsModified()));

            // Each setter posts once: DPI as (level, table index), the angle as one byte, and
            // power as (value, 0).
            profile.SetDPIOptionX(4, 26000);
            profile.SetMovementAngle(-10);
            profile.SetPowerPolicyMode(1800);
            // A second profile over the same raw object shows the setters wrote into
            // ProfileRawPacket itself.
            var again = new Profile(client, raw);

            Assert.Equal(93, raw.ProfileRawPacket.Length);
            Assert.Equal((26000, -10, 1800), (again.GetDPIOptionX(4), again.GetMovementAngle(), again.GetPowerPolicyMode()));
            // 26000 goes out as index 519 (26000 / 50 - 1), -10 as the byte 0xF6 (256 - 10), and
            // 1800 paired with 0.
            Assert.Equal(new object[] { (4, 519), (byte)0xF6, (1800, 0) }, sent);
            // From byte 30 onward the packet is unchanged, so these three settings live in its
            // first 30 bytes.
            Assert.Equal(DefaultProfile.Raw.Skip(30), raw.ProfileRawPacket.Skip(30));
        }

        [Fact]
        public void AKeyMultipleGoesToTheDeviceWithItsKeys()
        {
            var (client, sent) = Client<Galbetor.Module.MG647AB.DeviceClient>("mg647ab-wired", "s-2");
            var raw = new ProfileRaw { ProfileRawPacket = DefaultProfile.Raw };
            var profile = new Galbetor.Module.MG647AB.Protocol.Profile(client, raw, 0);
            // The layout's default action at DeviceOffset 3 identifies the button, which is then
            // found in DeviceMatrix by that default.
            var backButton = Galbetor.Module.MG647AB.Protocol.Layout.Mutation.MG647ABLayoutKeyboard.KeyMatrix.Single(position => position.DeviceOffset == 3).KeyAction;
            var back = profile.DeviceMatrix.Single(button => button.DefaultAction.Equals(backButton));
            // Control and A, as the key-multiple window gives their key codes.
            var param = new byte[] { 0x00, 0x11, 0x41, 0x00, 0x00, 0x00, 0x00 };

            profile.SetAction(back, MouseActionTable.Accelerator, param);
            // Exactly one post is expected, a tuple of key index, function and parameter bytes.
            var (keyIndex, function, sentParam) = ((int, int, byte[]))sent.Single();
            var again = new Galbetor.Module.MG647AB.Protocol.Profile(client, raw, 0);

            // The key index equals the button's device offset, 3, and the function is 0x9A.
            Assert.Equal((3, 0x9A), (keyIndex, function));
            Assert.Equal(param, sentParam);
            Assert.Equal(param, again.GetFunctionParamData(3));
            // The reread profile names the parameter from its key codes, joined with a plus sign.
            Assert.Equal("Control+A", again.GetKeyMultipleName(3, "Key multiple"));
            // Accelerator is the shared table instance, and it is the only modified button.
            Assert.Same(MouseActionTable.Accelerator, again.DeviceMatrix.Single(button => button.IsModified()).CurrentAction);
        }

        [Fact]
        public void TheReceiversMiceBecomeDevicesAndLeave()
        {
            var (client, _) = Client<Galbetor.Module.RG66.DeviceClient>("rg66", "s-rg66");
            var raw = new Galbetor.Module.RG66.ProfileRaw { ProfileRawPacket = Galbetor.Module.RG66.Protocol.DefaultProfile.Raw };
            // Created before OnMessage runs; its two pids are checked after both messages.
            var viewModel = new Galbetor.Module.RG66.ProfileViewModel(raw, client, client.Device, 0);
            var arrived = new List<PrimitiveDevice>();
            var removed = new List<string>();
            var onMessage = typeof(BaseDeviceClient).GetMethod("OnMessage", BindingFlags.NonPublic | BindingFlags.Instance);
            // Both subscriptions are disposed at the end of the block, so later posts on the
            // shared bus do not reach these lists. The Collection attribute keeps xUnit from
            // running this class in parallel with other tests in the same collection.
            using (MessageBus.Current.Listen<PrimitiveDevice>("OnDeviceArrival").Subscribe(arrived.Add))
            using (MessageBus.Current.Listen<string>("OnDeviceRemove").Subscribe(removed.Add))
            {
                // The device list has two sub-devices: id 1 online with pid 403, and id 2 offline
                // with pid 407.
                onMessage.Invoke(client, new object[] { new PrimitiveMessage { Path = "/rg66/get_dev_info", Session = "s-rg66", Content = JArray.Parse(
                    "[{sub_dev_id:1,sub_dev_pid:403,sub_dev_online:1,sub_dev_enable:1,sub_dev_battery:90},{sub_dev_id:2,sub_dev_pid:407,sub_dev_online:0,sub_dev_enable:1,sub_dev_battery:0}]") } });
                // A status of false takes sub-device 1 off again.
                onMessage.Invoke(client, new object[] { new PrimitiveMessage { Path = "/rg66/device_online", Session = "s-rg66", Content = JArray.Parse("[{status:false,sub_dev_id:1,sub_dev_pid:403}]") } });
            }

            // Only the online sub-device arrives. It becomes an MG646AB whose path and session are
            // the receiver's own, with _Attach_1 and _1 appended.
            Assert.Equal(new[] { ("MG646AB", "rg66_Attach_1", "s-rg66_1") }, arrived.Select(d => (d.ModelName, d.DevicePath, d.Session)));
            // The removal names the sub-device by its session string.
            Assert.Equal(new[] { "s-rg66_1" }, removed);
            // Both pids are recorded, including that of the offline sub-device.
            Assert.Equal((403, 407), (viewModel.Dev_Pid1, viewModel.Dev_Pid2));
        }
    }
}

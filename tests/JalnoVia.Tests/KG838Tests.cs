using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Galbetor.Module.KG838.Protocol;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using ReactiveUI;
using Splat;
using Xunit;
using FnLayout = Galbetor.Module.KG838.Protocol.Layout.Mutation.US86LayoutFunction;
using KeyboardActionTable = Galbetor.Module.KG838.Protocol.Layout.Mutation.KeyboardActionTable;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalnoVia.Tests
{
    /// <summary>
    /// KG838 and KG839F (one format; KG839F's classes are KG838's): the 640-byte profile built on
    /// the KG838's DeviceClient as the program builds it. Until a sync has listed the profile as a
    /// hardware slot the client sends nothing to the service, so what the profile writes is taken
    /// from the device's bus.
    /// </summary>
    public class KG838Tests
    {
        private static Profile Connect(byte[] packet, out MessageBus bus)
        {
            var device = ConnectedDevice.Of("KG838", "KG838_0");
            var client = new Galbetor.Module.KG838.DeviceClient(device);
            bus = Locator.Current.GetService<MessageBus>(device.DevicePath);
            return new Profile(client, new BinaryReader(new MemoryStream(packet)));
        }

        private static IDeviceButtonAction KeyOf(Profile profile, byte hidUsage) =>
            profile.KeyActions.GetKeyMatrix().Single(key => key.DefaultAction.Equals(new KBAction(new[] { hidUsage })));

        [Fact]
        public void FactoryProfileIsReadAsEveryKeysOwnActionAndWrittenBackUnchanged()
        {
            var profile = Connect(DefaultProfile.Raw, out _);

            Assert.Equal(DefaultProfile.Raw, profile.GetRawPacket());
            Assert.All(profile.KeyActions.GetKeyMatrix(), key => Assert.False(key.IsModified(), key.DefaultAction.Name));
            Assert.Equal(new object[] { 1, false, 4 }, new object[] { profile.GetLightSwitch(), profile.GetUsbBackLight(), profile.LightingParam.GetEffect() });
        }

        [Fact]
        public void FactoryProfileHoldsTheFnLayerWhereTheFnLayoutLooksForIt()
        {
            var raw = DefaultProfile.Raw;
            var fn = KeyMatrix.SetData_Fn(raw.Skip(31).Take(540).ToArray());

            Assert.Equal(640, raw.Length);
            Assert.Equal(new byte[] { 0x29, 0x00, 0x3A, 0x00 }, raw.Skip(31).Take(4));
            foreach (var key in FnLayout.KeyMatrix)
            {
                Assert.Equal(((KBBaseAction)key.KeyAction).Scancode, fn.Skip(key.DeviceOffset * 2).Take(2));
            }
            Assert.Empty(KeyMatrix.SetData_Fn(new byte[270]));
        }

        [Fact]
        public void KeyRemappedOnEachLayerIsSentAndReadBackThroughTheActionTable()
        {
            var profile = Connect(DefaultProfile.Raw, out var bus);
            var sent = new List<(string Packet, (string, int) Content)>();
            bus.Listen<(string, int)>("WriteKeyMatrixPacket").Subscribe(content => sent.Add(("matrix", content)));
            bus.Listen<(string, int)>("WriteActionPacket").Subscribe(content => sent.Add(("action", content)));
            var f1 = FnLayout.KeyMatrix.Single(key => key.Offset == 1);

            Assert.Equal(44, profile.KeyActions.SetAction(KeyOf(profile, KBKeyboardCode.CapsLock), KeyboardActionTable.VolMute, null));
            var baseLayer = Convert.ToBase64String(profile.KeyActions.Matrix);
            Assert.Equal(1, profile.KeyActions.SetAction_Fn(new DeviceButtonAction(f1.DeviceOffset, f1.KeyAction, f1.KeyAction), KeyboardActionTable.VolUp, null, profile.Fn_Matrix));
            profile.WriteWriteActionPoint(profile.Fn_Matrix);

            Assert.Equal(new[] { ("matrix", (baseLayer, 0)), ("action", (Convert.ToBase64String(profile.Fn_Matrix), 0)) }, sent);
            var reread = Connect(profile.GetRawPacket(), out _);
            Assert.Same(KeyboardActionTable.VolMute, reread.KeyActions.GetKeyMatrix().Single(key => key.IsModified()).CurrentAction);
            Assert.Same(KeyOf(reread, KBKeyboardCode.CapsLock), reread.KeyActions.GetKeyMatrix().Single(key => key.IsModified()));
            Assert.Same(KeyboardActionTable.VolUp, KeyboardActionTable.GetKeyMatrixAction(KeyMatrix.SetData_Fn(reread.Fn_Matrix).Skip(2).Take(2).ToArray()));
        }

        [Fact]
        public void LightingEffectColourAndKeyMaskAreSentAsTheLightingBlock()
        {
            var profile = Connect(DefaultProfile.Raw, out var bus);
            var sent = new List<byte[]>();
            bus.Listen<string>("WriteLightingPacket").Subscribe(packet => sent.Add(Convert.FromBase64String(packet)));
            var lighting = profile.LightingParam;
            var f1 = lighting.KeyMatrix.Single(key => key.KeyAction.Equals(new KBAction(new byte[] { KBKeyboardCode.F1 })));

            lighting.SetLightingEffect(4, Color.FromRgb(0x11, 0x22, 0x33), Color.FromRgb(0, 0, 0));
            lighting.SetCustomLightingOfSelectedKey(new HashSet<IDeviceButtonAction> { new DeviceButtonAction(f1.DeviceOffset, f1.KeyAction, f1.KeyAction) });

            Assert.Equal(2, sent.Count);
            Assert.Equal(new byte[] { 0x01, 0x33, 0x22, 0x11 }, sent[0].Take(5).Where((_, i) => i != 1));
            var mask = new BitArray(sent[1].Skip(38).ToArray());
            Assert.Equal(new[] { f1.DeviceOffset }, Enumerable.Range(0, mask.Length).Where(i => mask[i]));
            Assert.Equal(((KBBaseAction)f1.KeyAction).Scancode, lighting.GetCustomLightingOfSelectedKey().Single());
        }
    }
}

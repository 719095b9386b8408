using System;
using System.IO;
using System.Linq;
using Galbetor.Module.KG836URJP.Protocol.Layout.Mutation;
using ReactiveUI;
using Galbetor.UI.KeyAction.Keyboard;
using Splat;
using Xunit;
using KG836URJPProfile = Galbetor.Module.KG836URJP.Protocol.Profile;
using WindowTable = Galbetor.Module.KG837URJP.Protocol.Layout.Mutation.KeyboardActionTable;

namespace JalnoVia.Tests
{
    /// <summary>
    /// KG836URJP's own layout tables, and its key matrix where it differs from the other
    /// 1408-byte keyboards (tested through the KG839US in KG83xTests).
    /// </summary>
    public class KG836URJPTests
    {
        [Fact]
        public void ActionOfTheBindKeyWindowThatTheTableLacksIsWrittenAsItsOwnCode()
        {
            var packet = ConnectedDevice.StandInProfile("KG836URJP");
            var device = ConnectedDevice.Of("KG836URJP", "KG836URJP_0");
            var profile = new KG836URJPProfile(new Galbetor.Module.KG836URJP.DeviceClient(device), new BinaryReader(new MemoryStream(packet)));
            string sent = null;
            Locator.Current.GetService<MessageBus>(device.DevicePath).Listen<(string, int)>("WriteKeyMatrixPacket").Subscribe(matrix => sent = matrix.Item1);
            var capsLock = profile.KeyActions.GetKeyMatrix().Single(key => key.DefaultAction.Equals(new KBAction(new byte[] { KBKeyboardCode.CapsLock })));

            Assert.True(profile.KeyActions.SetAction(capsLock, WindowTable.Disable, packet) >= 0);

            Assert.Equal(new byte[] { 0x00, 0xFF }, profile.KeyActions.Matrix.Skip(132).Take(2));
            Assert.Equal(profile.KeyActions.Matrix, Convert.FromBase64String(sent));
        }

        [Fact]
        public void EveryKeyHasItsOwnDepthByteInsideThePointBlocks()
        {
            var offsets = US71LayoutTrigger.GetKeyIndexList();

            Assert.Equal(71, offsets.Distinct().Count());
            Assert.All(offsets, offset => Assert.True(offset < 192 && offset % 64 >= 4, offset + " is a block header"));
            Assert.Equal(138, US71LayoutTrigger.GetKeyMatrixRaw(new KBAction(new byte[] { 0x2C }, true)));
            Assert.Equal(143, US71LayoutTrigger.GetKeyMatrixRaw(new KBBaseAction(new byte[] { 0xFC, 0x0C }, "Fn")));
            Assert.Equal(0, US71LayoutTrigger.GetKeyMatrixRaw(new KBAction(new byte[] { 0x3A }, true)));
        }

        [Fact]
        public void FnLayerKeysThatShareACodeAreFoundByTheirLabel()
        {
            var pageUp = US86LayoutFunction.KeyMatrix.Single(k => k.Offset == 58).KeyAction;
            var pageDown = US86LayoutFunction.KeyMatrix.Single(k => k.Offset == 69).KeyAction;

            Assert.Equal(58, US86LayoutFunction.GetKeyMatrixRaw(pageUp));
            Assert.Equal(44, US86LayoutFunction.GetKeyMatrixRaw(US86LayoutFunction.KeyMatrix.Single(k => k.Offset == 44).KeyAction));
            Assert.Equal(69, US86LayoutFunction.GetKeyMatrixRaw(pageDown));
            Assert.Equal(59, US86LayoutFunction.GetKeyMatrixRaw(new KBBaseAction(new byte[] { 0x4E, 0x00 }, "")));
        }
    }
}

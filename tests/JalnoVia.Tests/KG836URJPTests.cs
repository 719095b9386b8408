using System.Linq;
using Galbetor.Module.KG836URJP.Protocol.Layout.Mutation;
using Galbetor.UI.KeyAction.Keyboard;
using Xunit;

namespace JalnoVia.Tests
{
    /// <summary>
    /// KG836URJP's own layout tables. Its profile, key matrix and lighting keep the code of the
    /// other 1408-byte keyboards, tested through the KG839US (KG83xTests).
    /// </summary>
    public class KG836URJPTests
    {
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

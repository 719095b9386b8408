using System.Linq;
using Galbetor.Module.KG838.Protocol;
using Galbetor.UI.KeyAction.Keyboard;
using Xunit;
using FnLayout = Galbetor.Module.KG838.Protocol.Layout.Mutation.US86LayoutFunction;

namespace JalnoVia.Tests
{
    /// <summary>
    /// KG838 and KG839F (one format). Profile needs the DeviceClient, KeyboardActionTable needs
    /// WPF's MouseButton and Lighting its Color, so under Mono only the matrix layout is reached.
    /// </summary>
    public class KG838Tests
    {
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
    }
}

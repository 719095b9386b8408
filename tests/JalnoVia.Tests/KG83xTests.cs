using System;
using System.Linq;
using Galbetor.UI.KeyAction.Keyboard;
using Xunit;
using JP837Function = Galbetor.Module.KG837URJP.Protocol.Layout.Mutation.US86LayoutFunction;
using JP837Trigger = Galbetor.Module.KG837URJP.Protocol.Layout.Mutation.US86LayoutTrigger;
using JP839Function = Galbetor.Module.KG839U.Protocol.Layout.Mutation.US86LayoutFunction;
using JP839Trigger = Galbetor.Module.KG839U.Protocol.Layout.Mutation.US86LayoutTrigger;
using US839Function = Galbetor.Module.KG839US.Protocol.Layout.Mutation.US86LayoutFunction;
using US839Trigger = Galbetor.Module.KG839US.Protocol.Layout.Mutation.US86LayoutTrigger;

namespace JalnoVia.Tests
{
    /// <summary>
    /// The 1408-byte keyboards' layout tables. Their Profile, KeyMatrix and Lighting classes, the
    /// key-action table and the view models name WPF types (Color, MouseButton, MessageBox), so
    /// Mono cannot load them.
    /// </summary>
    public class KG83xTests
    {
        [Fact]
        public void FnLayerTellsApartTheKeysThatShareADefaultCode()
        {
            // Page Down and the key left of it both hold 4E 00 on the Fn layer; the remap takes the
            // second match for the id of Page Down (84 on the JP layout, 82 on the US one).
            var pageDown = new KBBaseAction(new byte[] { 0x4E, 0x00 }, "Page Down");
            var plain = new KBBaseAction(new byte[] { 0x4E, 0x00 }, "");

            Assert.Equal(new[] { 84, 84, 82 }, new[] { JP837Function.GetKeyMatrixRaw(pageDown), JP839Function.GetKeyMatrixRaw(pageDown), US839Function.GetKeyMatrixRaw(pageDown) });
            Assert.Equal(new[] { 72, 72, 70 }, new[] { JP837Function.GetKeyMatrixRaw(plain), JP839Function.GetKeyMatrixRaw(plain), US839Function.GetKeyMatrixRaw(plain) });
            Assert.Equal(-1, JP837Function.GetKeyMatrixRaw(new KBBaseAction(new byte[] { 0x4E, 0x00 }, "Other")));
        }

        [Fact]
        public void TriggerTableGivesEachKeyItsByteInThePointBlocks()
        {
            var space = new KBAction(new byte[] { 0x2C }, true);
            foreach (var table in new (Func<KBBaseAction, int> Find, Func<System.Collections.Generic.List<int>> All)[]
                     { (JP837Trigger.GetKeyMatrixRaw, JP837Trigger.GetKeyIndexList), (JP839Trigger.GetKeyMatrixRaw, JP839Trigger.GetKeyIndexList), (US839Trigger.GetKeyMatrixRaw, US839Trigger.GetKeyIndexList) })
            {
                var all = table.All();
                // The space bar's two halves are bytes 159 and 160; a byte is 4..191 of a 192-byte
                // block, past the blocks' 4-byte headers.
                Assert.Contains(table.Find(space), new[] { 159, 160 });
                Assert.Contains(160, all);
                Assert.Equal(4, table.Find(new KBAction(new byte[] { 0x29 }, true)));
                Assert.Equal(0, table.Find(new KBBaseAction(new byte[] { 0x99, 0x99 }, "")));
                Assert.All(all, offset => Assert.True(offset % 64 >= 4));
            }
        }
    }
}

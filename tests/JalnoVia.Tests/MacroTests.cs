using System.Collections.Generic;
using System.Linq;
using Galbetor.Database.Macro;
using Galbetor.Database.Macro.Interface;
using Galbetor.UI.KeyAction;
using Galbetor.UI.Macro;
using LiteDB;
using Xunit;

namespace JalnoVia.Tests
{
    public class MacroTests
    {
        private static List<IMacroAction> PressAWaitRelease() => new List<IMacroAction>
        {
            new MacroPressKeyboardAction { Scancode = new byte[] { 0x1E } },
            new MacroIntervalAction { Interval = 30 },
            new MacroReleaseKeyboardAction { Scancode = new byte[] { 0x1E } },
        };

        [Fact]
        public void ManagerFindsAStoredMacroBySequenceAndStoresANewOne()
        {
            using (var database = new LiteDatabase(":memory:"))
            {
                var manager = new MacroManager(null, database.GetCollection<MacroModel>(), true, true);
                var stored = manager.FindByMacroActionSequence(PressAWaitRelease());

                var found = manager.FindByMacroActionSequence(PressAWaitRelease());
                var other = manager.FindByMacroActionSequence(PressAWaitRelease().Take(2).ToList());

                Assert.Equal(stored.Id, found.Id);
                Assert.Equal(stored.Name, found.Name);
                Assert.NotEqual(stored.Id, other.Id);
                Assert.Equal(2, database.GetCollection<MacroModel>().Count());
            }
        }

        [Fact]
        public void KeyShowsTheStoredNameAndRestoreForgetsTheMacros()
        {
            using (var database = new LiteDatabase(":memory:"))
            {
                var macros = database.GetCollection<MacroModel>();
                var manager = new MacroManager(null, macros);
                var key = new MacroAction(manager, new byte[] { 0x01, 0x09 }, manager.FindByMacroActionSequence(PressAWaitRelease()));
                var renamed = macros.FindById(key.MacroData.Id);
                renamed.Name = "Greeting";
                macros.Update(renamed);

                Assert.Equal("Greeting", manager.RefreshName(key));
                Assert.Equal("Greeting", key.Name);

                manager.Restory();
                Assert.Equal(0, macros.Count());
            }
        }
    }
}

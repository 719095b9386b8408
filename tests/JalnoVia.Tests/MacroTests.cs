/*
 * Checks macro storage and the editor's conversion of macros. Each MacroManager works over a
 * LiteDB collection in an in-memory database, so every test starts empty.
 * FindByMacroActionSequence both looks up an existing record and stores a new one. MacroConvertor
 * maps recorded actions to editor row view models and back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galbetor.Database.Macro;
using Galbetor.Database.Macro.Interface;
using Galbetor.UI.KeyAction;
using Galbetor.UI.Macro;
using Galbetor.UI.Macro.Actions;
using LiteDB;
using ReactiveUI;
using Xunit;

namespace JalnoVia.Tests
{
    public class MacroTests
    {
        /// <summary>
        /// Returns a new list on each call, so callers get distinct but equal sequences: a press
        /// and a release of code 0x1E around an interval of 30.
        /// </summary>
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
                // On an empty collection, the lookup stores the sequence and returns the new
                // record.
                var stored = manager.FindByMacroActionSequence(PressAWaitRelease());

                // An equal sequence in a different list finds the same record, name included,
                // instead of adding another.
                var found = manager.FindByMacroActionSequence(PressAWaitRelease());
                // A two-step prefix counts as a different sequence, which is why the collection
                // ends with two records.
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
                // The name is changed directly in the collection, outside the manager.
                var renamed = macros.FindById(key.MacroData.Id);
                renamed.Name = "Greeting";
                macros.Update(renamed);

                // RefreshName reads the stored name and also sets it on the key.
                Assert.Equal("Greeting", manager.RefreshName(key));
                Assert.Equal("Greeting", key.Name);

                // Restory removes every stored macro.
                manager.Restory();
                Assert.Equal(0, macros.Count());
            }
        }
    
        [Fact]
        public void ConvertorTurnsARecordedSequenceIntoRowsAndBack()
        {
            var recorded = PressAWaitRelease().Concat(new IMacroAction[]
            {
                new MacroPressMouseButtonAction { Scancode = MouseButton.Right },
                new MacroReleaseMouseButtonAction { Scancode = MouseButton.Right },
                new MacroMouseWheelUpAction(),
                new MacroMouseWheelDownAction(),
            }).ToList();
            var list = new MacroListBoxViewModel { CommandDelete = ReactiveCommand.Create<MacroItemBaseViewModel>(_ => { }) };

            var rows = MacroConvertor.ConvertToUIMacroData(recorded, list);

            // One row per recorded action, in order. The two mouse-button actions share one row
            // type, and both wheel actions share another.
            Assert.Equal(new[] { typeof(MacroKeyItemViewModel), typeof(MacroIntervalItemViewModel), typeof(MacroKeyItemViewModel), typeof(MacroMouseItemViewModel), typeof(MacroMouseItemViewModel), typeof(MacroMouseRollerItemViewModel), typeof(MacroMouseRollerItemViewModel) }, rows.Select(row => row.GetType()));
            Assert.Same(list.CommandDelete, rows[6].CommandDelete);
            // Converting the rows back gives a sequence equal to the recorded one, item by item.
            Assert.Equal(recorded, MacroConvertor.ConvertToDatebase(rows));
        }
    }
}

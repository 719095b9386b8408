using System.Collections.Generic;
using System.Linq;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Database.Macro.Interface;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.UI.KeyAction;
using LiteDB;

namespace Galbetor.UI.Macro
{
    /// <summary>
    /// The macros of one device, kept in its LiteDB collection. A macro read from the device is
    /// matched to the stored one with the same steps, or stored as a new one.
    /// </summary>
    public class MacroManager
    {
        private readonly ILiteCollection<MacroModel> _macros;

        public MacroManager(BaseDeviceClient client, ILiteCollection<MacroModel> macros, bool useCount = false, bool SW = false)
        {
            _macros = macros;
        }

        public MacroModel FindByMacroActionSequence(List<IMacroAction> sequence)
        {
            var stored = _macros.FindAll().ToList();
            var model = stored.FirstOrDefault(m => m.MacroActionSequence.SequenceEqual(sequence));
            if (model == null)
            {
                model = new MacroModel { Name = $"Macro {stored.Count + 1}", MacroActionSequence = sequence };
                _macros.EnableOpeartion(model);
                model.Upsert();
            }
            return model;
        }

        /// <summary>The name the key shows: the stored macro's, which may have been renamed since.</summary>
        public string RefreshName(MacroAction action)
        {
            var id = action.MacroData.Id;
            action.Name = (id == null ? null : _macros.FindById(id))?.Name ?? action.MacroData.Name;
            return action.Name;
        }

        /// <summary>Forgets every stored macro, as the device is restored to its factory state.</summary>
        public void Restory()
        {
            _macros.DeleteAll();
        }
    }
}

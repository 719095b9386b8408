using Galbetor.Database.Macro;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.Macro;
using ReactiveUI;

namespace Galbetor.UI.KeyAction
{
    /// <summary>
    /// A key bound to a stored macro. The key shows the macro's name, which its manager refreshes.
    /// </summary>
    public class MacroAction : ReactiveObject, IBareButtonAction
    {
        private string _name;

        public MacroAction(MacroManager manager, byte[] raw, MacroModel macroData, object extra = null)
        {
            Manager = manager;
            MacroData = macroData;
            _name = macroData.Name;
        }

        public MacroManager Manager { get; }

        public MacroModel MacroData { get; }

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }
    }
}

using System.Reactive;
using ReactiveUI;

namespace Galbetor.UI.Macro.Actions
{
    /// <summary>
    /// The step list of the macro being edited: the commands its rows share.
    /// </summary>
    public class MacroListBoxViewModel : ReactiveObject
    {
        public ReactiveCommand<MacroItemBaseViewModel, Unit> CommandDelete { get; set; }

        public ReactiveCommand<MacroItemBaseViewModel, Unit> CommandInsertMacro { get; set; }

        public ReactiveCommand<MacroItemBaseViewModel, Unit> CommandMoveDown { get; set; }

        public ReactiveCommand<MacroItemBaseViewModel, Unit> CommandMoveUp { get; set; }
    }
}

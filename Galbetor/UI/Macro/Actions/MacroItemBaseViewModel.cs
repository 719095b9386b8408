using System.Reactive;
using ReactiveUI;

namespace Galbetor.UI.Macro.Actions
{
    /// <summary>
    /// One row of a macro's step list. Its commands are the list's, and act on the row given.
    /// </summary>
    public class MacroItemBaseViewModel : ReactiveObject
    {
        public ReactiveCommand<MacroItemBaseViewModel, Unit> CommandDelete { get; set; }

        public ReactiveCommand<MacroItemBaseViewModel, Unit> CommandInsertMacro { get; set; }

        public ReactiveCommand<MacroItemBaseViewModel, Unit> CommandMoveDown { get; set; }

        public ReactiveCommand<MacroItemBaseViewModel, Unit> CommandMoveUp { get; set; }
    }
}

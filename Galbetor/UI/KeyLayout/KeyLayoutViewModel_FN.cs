/*
 * Holds the key layout's button view models, filled once by a setup callback, together with the
 * set of selected device actions. The two commands have empty bodies here. The layout view
 * subscribes to their execution to clear the selection and to restore default actions.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Windows;

using NLog;
using ReactiveUI;

using Galbetor.Service;
using Galbetor.UI.KeyAction;
namespace Galbetor.UI.KeyLayout {
    public class KeyLayoutViewModel_FN : ReactiveObject {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        public List<KeyLayoutButtonViewModel_FN> KeyLayoutButtonViewModels_FN;
        protected ISet<byte[]> AcceptPS2Set1ScancodeSet;
        public readonly PrimitiveDevice Device;


        public KeyLayoutViewModel_FN(Action<IList<KeyLayoutButtonViewModel_FN>> setup, PrimitiveDevice device) {
            this.Device = device;
            this.KeyLayoutButtonViewModels_FN = new List<KeyLayoutButtonViewModel_FN>();

            // setup runs before _Selected is created, so it must not read Selected.
            setup?.Invoke(KeyLayoutButtonViewModels_FN);

            _Selected = new HashSet<IDeviceButtonAction>();
            this.ClearAllCommand = ReactiveCommand
                .Create(() => {

                });
            this.ClearAllActionCommand = ReactiveCommand
.Create(() => {

});
        }

        public readonly ReactiveCommand<Unit, Unit> ClearAllActionCommand;
        public readonly ReactiveCommand<Unit, Unit> ClearAllCommand;
        private ISet<IDeviceButtonAction> _Selected;
        /// <summary>
        /// The layout view replaces this set whole after each selection pass, which raises the
        /// change.
        /// </summary>
        public ISet<IDeviceButtonAction> Selected {
            get => _Selected;
            set => this.RaiseAndSetIfChanged(ref _Selected, value);
        }

    }
}

/*
 * Holds the button view models for one device's key layout, plus a set of selected button actions.
 * The caller's setup delegate fills the list during construction. The set is exposed through a
 * property that raises change notifications.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Galbetor.UI.KeyAction;
using NLog;
using ReactiveUI;

namespace Galbetor.UI.KeyLayout
{
    public class KeyLayoutViewModel_KB : ReactiveObject
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public List<KeyLayoutButtonViewModel_KB> KeyLayoutButtonViewModels_KB;
        protected ISet<byte[]> AcceptPS2Set1ScancodeSet;
        private ISet<IDeviceButtonAction> _Selected;
        public readonly Service.PrimitiveDevice Device;

        public readonly ReactiveCommand<Unit, Unit> ClearAllActionCommand;
        public readonly ReactiveCommand<Unit, Unit> ClearAllCommand;

        public KeyLayoutViewModel_KB(Action<IList<KeyLayoutButtonViewModel_KB>> setup,
            Service.PrimitiveDevice device)
        {
            Device = device;
            KeyLayoutButtonViewModels_KB = new List<KeyLayoutButtonViewModel_KB>();

            // Runs before _Selected is created, so a setup delegate that reads Selected would see
            // null. A null delegate leaves the list empty.
            setup?.Invoke(KeyLayoutButtonViewModels_KB);
            _Selected = new HashSet<IDeviceButtonAction>();

            ClearAllCommand = ReactiveCommand.Create(() =>
            {
            });
            ClearAllActionCommand = ReactiveCommand.Create(() =>
            {
            });
        }

        public ISet<IDeviceButtonAction> Selected
        {
            get => _Selected;
            // Notification fires only when a different set instance is assigned. Adding to or
            // removing from the current set raises nothing.
            set => this.RaiseAndSetIfChanged(ref _Selected, value);
        }
    }
}

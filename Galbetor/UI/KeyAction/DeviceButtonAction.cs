using Galbetor.UI.KeyAction.Interface;
using ReactiveUI;

namespace Galbetor.UI.KeyAction
{
    /// <summary>
    /// One key or button of a device: the action it was made with and the action it has now. It
    /// keeps the default identity equality, as the key views hold these in sets.
    /// </summary>
    public class DeviceButtonAction : ReactiveObject, IDeviceButtonAction
    {
        private IBareButtonAction _currentAction;

        public DeviceButtonAction(int deviceOffset, IBareButtonAction current, IBareButtonAction @default)
        {
            _currentAction = current;
            DefaultAction = @default;
        }

        public IBareButtonAction CurrentAction
        {
            get => _currentAction;
            set => this.RaiseAndSetIfChanged(ref _currentAction, value);
        }

        public IBareButtonAction DefaultAction { get; }

        public bool IsModified()
        {
            return !CurrentAction.Equals(DefaultAction);
        }
    }
}

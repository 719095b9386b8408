using System.ComponentModel;
using Galbetor.UI.KeyAction.Interface;

namespace Galbetor.UI.KeyAction
{
    /// <summary>
    /// One key or button of a device: its default action and the action it has now.
    /// </summary>
    public interface IDeviceButtonAction : INotifyPropertyChanged
    {
        IBareButtonAction CurrentAction { get; set; }

        IBareButtonAction DefaultAction { get; }

        /// <summary>True when the current action differs from the default one.</summary>
        bool IsModified();
    }
}

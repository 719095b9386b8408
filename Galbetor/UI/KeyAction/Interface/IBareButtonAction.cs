using System.ComponentModel;

namespace Galbetor.UI.KeyAction.Interface
{
    /// <summary>
    /// An action that can be given to a key or button. Its name is observable: the key views show
    /// it and follow its changes.
    /// </summary>
    public interface IBareButtonAction : INotifyPropertyChanged
    {
        string Name { get; set; }
    }
}

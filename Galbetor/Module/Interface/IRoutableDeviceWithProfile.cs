/*
 * A device entry in the list: its editable name, its profiles and the selected one, the client
 * that runs profile operations, and RouteTo.
 */
using System.Collections.ObjectModel;
using Galbetor.Service;
using Galbetor.UI.Navigation;

namespace Galbetor.Module.Interface
{
    /// <summary>A device in the device list, with its profiles.</summary>
    public interface IRoutableDeviceWithProfile
    {
        string Name { get; set; }

        PrimitiveDevice Device { get; }

        ObservableCollection<IRoutableDeviceProfile> Profiles { get; set; }

        IRoutableDeviceProfile SelectedProfile { get; set; }

        IDeviceWithProfileClient CurrentDeviceClient { get; }

        void RouteTo();
    }
}

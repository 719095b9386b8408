/*
 * Lists the profile operations of a device client: creating, renaming, deleting and switching
 * profiles, writing one to the device, and restoring factory settings, plus the cap on profile
 * count.
 */
using System.Reactive.Disposables;
using Galbetor.Service;
using Galbetor.UI.Navigation;

namespace Galbetor.Module.Interface
{
    /// <summary>A device client that keeps profiles.</summary>
    public interface IDeviceWithProfileClient
    {
        PrimitiveDevice Device { get; }

        CompositeDisposable Disposables { get; }

        /// <summary>
        /// BaseDeviceClient leaves this abstract for each device to set.
        /// </summary>
        int ProfileCountLimitation { get; }

        void RestoreToFactory();

        IRoutableDeviceProfile CreateProfile(string name);

        void DeleteProfile(IRoutableDeviceProfile profile);

        void RenameProfile(IRoutableDeviceProfile current, string name);

        void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile);

        void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num);
    }
}

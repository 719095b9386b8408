/*
 * Base of a device's profile view models. It keeps the typed device client and takes the IScreen
 * from Splat as its routing host. The profile name serves as the URL path segment, and setting it
 * raises a change notification. Dispose ends everything in Disposables.
 */
using System;
using System.Reactive.Disposables;
using Galbetor.Module.Interface;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.Common.KeyboardMouse
{
    /// <summary>
    /// The routed view model of one profile of a device.
    /// </summary>
    public abstract class BaseProfileViewModel<T> : ReactiveObject, IProfileDetail, IDisposable where T : BaseDeviceClient
    {
        private string _profileName;

        protected BaseProfileViewModel(T deviceClient)
        {
            CurrentDeviceClient = deviceClient;
            // HostScreen is null when no IScreen is registered in Splat at construction.
            HostScreen = Locator.Current.GetService<IScreen>();
        }

        public T CurrentDeviceClient { get; }

        public T DeviceClient => CurrentDeviceClient;

        public string ProfileName
        {
            get => _profileName;
            set => this.RaiseAndSetIfChanged(ref _profileName, value);
        }

        public CompositeDisposable Disposables { get; } = new CompositeDisposable();

        public string UrlPathSegment => ProfileName;

        public IScreen HostScreen { get; }

        public virtual void Dispose()
        {
            Disposables.Dispose();
        }
    }
}

/*
 * Base of each keyboard or mouse client. Construction sets up the device's bus and its message
 * feed, so a subclass's OnMessage can be called from then on. Subclasses supply the profile
 * operations, the icon and the key menus. NotifyKeyActionContextMenuChange pushes a data-free
 * signal to every subscriber of KeyActionContextMenuChangeObservable. Dispose ends the message
 * feed and then everything in Disposables.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Controls;
using System.Windows.Media;
using Galbetor.Module.Interface;
using Galbetor.Service;
using Galbetor.UI.KeyAction;
using Galbetor.UI.Macro;
using Galbetor.UI.Navigation;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.Common.KeyboardMouse
{
    /// <summary>
    /// The client of one keyboard or mouse. It owns the device's message bus, registered in Splat
    /// under the device path, and receives the service's messages for the device's session in
    /// OnMessage.
    /// </summary>
    public abstract class BaseDeviceClient : IDeviceClient, IDeviceProfileModelKeyboardMouseClient, IDisposable
    {
        private readonly Subject<Unit> _keyActionContextMenuChange = new Subject<Unit>();

        /// <summary>
        /// Null when Splat has no IDeamonClient at construction; the client then receives no
        /// messages.
        /// </summary>
        private readonly IDisposable _messages;

        protected BaseDeviceClient(PrimitiveDevice device)
        {
            Device = device;
            Bus = new MessageBus();
            // The KeyMatrix classes look this bus up with
            // Locator.Current.GetService<MessageBus>(Device.DevicePath) to send
            // WriteKeyMatrixPacket, so the key must be exactly the device path.
            Locator.CurrentMutable.RegisterConstant(Bus, Device.DevicePath);
            // The session filter keeps messages for other devices from reaching this client's
            // OnMessage.
            _messages = Locator.Current.GetService<IDeamonClient>()?.Messages
                .Where(message => message.Session == Device.Session)
                .Subscribe(OnMessage);
        }

        public PrimitiveDevice Device { get; }

        public CompositeDisposable Disposables { get; } = new CompositeDisposable();

        protected MessageBus Bus { get; }

        public DeviceItemViewModel DeviceViewModel { get; set; }

        public MacroManager CurrentMacroManager { get; protected set; }

        public IObservable<Unit> KeyActionContextMenuChangeObservable => _keyActionContextMenuChange;

        protected void NotifyKeyActionContextMenuChange()
        {
            _keyActionContextMenuChange.OnNext(Unit.Default);
        }

        public abstract int ProfileCountLimitation { get; }

        public abstract void OnDeviceConnected();

        protected abstract void OnMessage(PrimitiveMessage response);

        public abstract ImageSource GetDeviceIcon();

        public abstract ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction);

        public abstract IRoutableDeviceProfile CreateProfile(string name);

        public abstract void RenameProfile(IRoutableDeviceProfile current, string name);

        public abstract void DeleteProfile(IRoutableDeviceProfile profile);

        public abstract void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile);

        public abstract void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num);

        public abstract void RestoreToFactory();

        public virtual void Dispose()
        {
            _messages?.Dispose();
            // Disposables is also exposed through both client interfaces, so subscriptions added
            // there end here too; an override of Dispose must call this base.
            Disposables.Dispose();
        }
    }
}

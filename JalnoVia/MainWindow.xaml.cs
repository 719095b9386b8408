/*
 * Hosts the main window and wires it to the device service and the message bus. The constructor
 * registers the window as the IScreen and this assembly's views with Splat, creates a DeamonClient
 * on the pipe named in the app settings and prepares the device client registry. It then
 * subscribes to bus messages that add, remove or select devices, show status text and bring the
 * window forward. Each arriving device gets a client from DeviceClientRegistry and a
 * DeviceItemViewModel in _devices, which the device list shows. The bus subscriptions are gathered
 * in _disposables and released when the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Galbetor.Module;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.Navigation;
using Galbetor.UI.Update;
using Galbetor.Utility;
using JalnoVia;
using NLog;
using ReactiveUI;
using Splat;

namespace Galbetor
{
    /// <summary>
    /// The main window: the device list, the routed profile view, the menu and the status bar.
    /// It is the IScreen whose router shows the selected profile's view.
    /// </summary>
    public partial class MainWindow : Window, IScreen
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public delegate void Fw_Msg_Event();

        /// <summary>Raised when the window is activated, so that the views check the firmware again.</summary>
        public static event Fw_Msg_Event Fw_Msg;

        /// <summary>
        /// Static and assigned only once, so another MainWindow built in the same process reuses
        /// the server instead of opening a second one under the same name.
        /// </summary>
        private static SingletonApp _singletonApp;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Holds the timer that clears the status text; assigning a new timer disposes the previous
        /// one, so an earlier notice's timer never wipes a later notice.
        /// </summary>
        private readonly SerialDisposable _statusTimer = new SerialDisposable();

        private readonly ObservableCollection<DeviceItemViewModel> _devices = new ObservableCollection<DeviceItemViewModel>();

        /// <summary>
        /// The device marked current; null until one is selected and again after it is removed.
        /// </summary>
        private DeviceItemViewModel _currentDevice;

        public RoutingState Router { get; } = new RoutingState();

        public MainWindow()
        {
            InitializeComponent();

            Locator.CurrentMutable.RegisterConstant<IScreen>(this);
            Locator.CurrentMutable.RegisterViewsForViewModels(Assembly.GetExecutingAssembly());
            // The client is registered as a constant, so code that resolves IDeamonClient gets
            // this same instance.
            var deamonClient = new DeamonClient(ConfigurationManager.AppSettings["DeviceServicePipeName"]);
            Locator.CurrentMutable.RegisterConstant<IDeamonClient>(deamonClient);
            DeviceClientRegistry.Initialize(Assembly.GetExecutingAssembly());
            ProfileHost.Router = Router;
            DeviceList.ItemsSource = _devices;

            // The pipe server that brings this window forward when the program is started again.
            _singletonApp ??= new SingletonApp("JalnoVia.MainWindow");

            // ObserveOn moves the handling to the UI thread, where window calls must run; Show
            // makes a hidden window reappear before a minimized one is restored and brought
            // forward.
            MessageBus.Current.Listen<SingletonApp>("OnShowMainWindowCommand")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    Show();
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    Activate();
                })
                .DisposeWith(_disposables);

            // The tuple is text, colour and display time in milliseconds: a notice with 3000 shows
            // its text in that colour and clears it 3 seconds later, unless another notice arrives
            // first and replaces both text and timer.
            MessageBus.Current.Listen<(string, Color, int)>("NotifyOnlyStatusBarWithColor")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(notice =>
                {
                    StatusText.Text = notice.Item1;
                    StatusText.Foreground = new SolidColorBrush(notice.Item2);
                    _statusTimer.Disposable = Observable.Timer(TimeSpan.FromMilliseconds(notice.Item3), RxApp.MainThreadScheduler)
                        .Subscribe(_ => StatusText.Text = string.Empty);
                })
                .DisposeWith(_disposables);

            // Automatic arrivals and manual loads both go through AddDevice, which drops a session
            // already listed.
            MessageBus.Current.Listen<PrimitiveDevice>("OnDeviceArrival")
                .Merge(MessageBus.Current.Listen<PrimitiveDevice>("LoadDeviceManually"))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(AddDevice)
                .DisposeWith(_disposables);
            // One source gives a session string and the other a device mapped to its Session, so
            // RemoveDevice always receives a session.
            MessageBus.Current.Listen<string>("OnDeviceRemove")
                .Merge(MessageBus.Current.Listen<PrimitiveDevice>("RemoveDeviceManually").Select(device => device.Session))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(RemoveDevice)
                .DisposeWith(_disposables);
            MessageBus.Current.Listen<DeviceItemViewModel>("OnSelectedDeviceByProfileClicked")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(SelectDevice)
                .DisposeWith(_disposables);

            // The clients read this window in their constructors, so the service is asked for the
            // devices only once it is shown.
            Loaded += (sender, e) => deamonClient.Connect();
            // Tells listeners whether the window has focus: true here, false on deactivation.
            Activated += (sender, e) =>
            {
                MessageBus.Current.SendMessage(true, "WindowActivated");
                Fw_Msg?.Invoke();
            };
            Deactivated += (sender, e) => MessageBus.Current.SendMessage(false, "WindowActivated");
            // The pending status timer is stopped, then every bus subscription is ended.
            Closed += (sender, e) =>
            {
                _statusTimer.Dispose();
                _disposables.Dispose();
            };
        }

        /// <summary>
        /// Lists a device of a supported model. The device this launch is aimed at becomes the
        /// current one.
        /// </summary>
        private void AddDevice(PrimitiveDevice device)
        {
            // Devices are told apart by session, so an arrival and a manual load of the same
            // device list it once.
            if (_devices.Any(item => item.Device.Session == device.Session))
            {
                return;
            }
            // A null client means no registered module supports the model; such a device is logged
            // and not listed.
            var client = DeviceClientRegistry.Create(device);
            if (client == null)
            {
                Logger.Warn("No module supports the device {0} at {1}", device.ModelName, device.DevicePath);
                return;
            }
            client.DeviceViewModel = new DeviceItemViewModel(client, client.GetDeviceIcon());
            _devices.Add(client.DeviceViewModel);
            // A device_path given at launch wins, and only the device at that path is selected;
            // without it the model name is compared with device_type, so with several devices of
            // that model the last one added stays current.
            if (CheckVersion.device_path != null ? device.DevicePath == CheckVersion.device_path : device.ModelName == CheckVersion.device_type)
            {
                SelectDevice(client.DeviceViewModel);
            }
            // The client is told it is connected only after its view model is listed and, when
            // aimed at, selected.
            client.OnDeviceConnected();
        }

        private void RemoveDevice(string session)
        {
            var item = _devices.FirstOrDefault(device => device.Device.Session == session);
            if (item == null)
            {
                return;
            }
            _devices.Remove(item);
            // Removing the current device empties the navigation stack, so the router no longer
            // shows that device's profile.
            if (item == _currentDevice)
            {
                _currentDevice = null;
                Router.NavigationStack.Clear();
            }
            // Disposed only after it is out of the list and off the router.
            item.Dispose();
        }

        /// <summary>Marks the device current; the other devices show no selected profile.</summary>
        private void SelectDevice(DeviceItemViewModel current)
        {
            _currentDevice = current;
            // The current device keeps its selection; each other device is given null, which
            // clears the profile it shows as selected.
            foreach (var item in _devices.Where(item => item != current))
            {
                item.SetCurrentProfile_NoSelected(null);
            }
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the About window closes; Owner keeps it above this window.
            new AboutWindow { Owner = this }.ShowDialog();
        }

        private void MenuCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            new UpdateView { Owner = this }.ShowDialog();
        }
    }
}

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using Galbetor.UI;
using Galbetor.UI.Update;
using Galbetor.Utility;
using ReactiveUI;

namespace Galbetor
{
    /// <summary>
    /// The main window: the device list, the routed profile view, the menu and the status bar.
    /// </summary>
    public partial class MainWindow : Window
    {
        public delegate void Fw_Msg_Event();

        /// <summary>Raised when the window is activated, so that the views check the firmware again.</summary>
        public static event Fw_Msg_Event Fw_Msg;

        private static SingletonApp _singletonApp;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly SerialDisposable _statusTimer = new SerialDisposable();

        public MainWindow()
        {
            InitializeComponent();

            // The pipe server that brings this window forward when the program is started again.
            _singletonApp ??= new SingletonApp("JalnoVia.MainWindow");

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

            Activated += (sender, e) =>
            {
                MessageBus.Current.SendMessage(true, "WindowActivated");
                Fw_Msg?.Invoke();
            };
            Deactivated += (sender, e) => MessageBus.Current.SendMessage(false, "WindowActivated");
            Closed += (sender, e) =>
            {
                _statusTimer.Dispose();
                _disposables.Dispose();
            };
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow { Owner = this }.ShowDialog();
        }

        private void MenuCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            new UpdateView { Owner = this }.ShowDialog();
        }
    }
}

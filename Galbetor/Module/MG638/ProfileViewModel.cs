/*
 * Binds one mouse profile's lighting, DPI stages, report rates, battery display and button layout
 * to the UI, and writes each user edit straight through to a Protocol.Profile. The constructor
 * loads the starting values from that Profile into backing fields directly, so loading does not
 * echo anything back to the device. It then builds the color-picker and DPI-stage commands and
 * subscribes to a message bus looked up for this device's path. Those handlers react to profile
 * index, stealth, battery, firmware-check and key-action messages, and most of them act only when
 * the message's profile Detail is this instance. All subscriptions are tied to Disposables, so
 * they end when the base class disposes them.
 */
using LiteDB;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Service;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;

namespace Galbetor.Module.MG638
{
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        /// <summary>
        /// Raised from the "OnFwCheck" handler when a check reports a pass and at least one handler
        /// is attached.
        /// </summary>
        public delegate void Fw_Msg_Event();
        public event Fw_Msg_Event Fw_Msg;

        /// <summary>
        /// Lighting state for channel 0. Each setter sends the whole channel (effect, both colors,
        /// frequency) because SetLightingEffect takes the complete set every time.
        /// </summary>
        private Color _Color0;
        private Color _Color0Alt;
        private int _LightingEffect0 = 0;
        public Color Color0
        {
            get => _Color0;
            set
            {
                // The profile is written before the backing field, so if SetLightingEffect throws,
                // the shown color stays unchanged. The write happens even when the new value
                // equals the current one.
                Profile.SetLightingEffect(0, _LightingEffect0, value, Color0Alt, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color0, value);
            }
        }
        public Color Color0Alt
        {
            get => _Color0Alt;
            set
            {
                Profile.SetLightingEffect(0, _LightingEffect0, Color0, value, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color0Alt, value);
            }
        }
        public int LightingEffect0
        {
            get => _LightingEffect0;
            set
            {
                // The new effect replaces both colors with the values the channel parameters give
                // for it. The fields are assigned directly, not through Color0/Color0Alt, because
                // those setters would call SetLightingEffect with the old effect number still in
                // _LightingEffect0.
                _Color0 = Profile.LightingChannelParam.GetColor(0, value, false);
                _Color0Alt = Profile.LightingChannelParam.GetColorAlt(0, value, false);
                Profile.SetLightingEffect(0, value, _Color0, _Color0Alt, _Frequency);
                VisibilityColor0 = Profile.LightingChannelParam.GetVisibility(0, value);
                VisibilityColor0Alt = Profile.LightingChannelParam.GetVisibilityAlt(0, value);
                // Frequency visibility comes from a check that takes no channel argument, and only
                // channel 0's effect setter refreshes it.
                VisibilityFrequency = Profile.LightingChannelParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
                 
                // These manual notifications are needed because the color backing fields were
                // written without RaiseAndSetIfChanged.
                this.RaisePropertyChanged("Color0");
                this.RaisePropertyChanged("Color0Alt");
                this.RaiseAndSetIfChanged(ref _LightingEffect0, value);
            }
        }

        private Color _Color1;
        private Color _Color1Alt;
        private int _LightingEffect1 = 0;
        public Color Color1
        {
            get => _Color1;
            set
            {
                Profile.SetLightingEffect(1, _LightingEffect1, value, Color1Alt, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color1, value);
            }
        }
        public Color Color1Alt
        {
            get => _Color1Alt;
            set
            {
                Profile.SetLightingEffect(1, _LightingEffect1, Color1, value, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color1Alt, value);
            }
        }
        public int LightingEffect1
        {
            get => _LightingEffect1;
            set
            {
                // Same sequence as channel 0: reload colors for the new effect, send the full
                // channel, then update visibilities. The frequency panel is not touched here.
                _Color1 = Profile.LightingChannelParam.GetColor(1, value, false);
                _Color1Alt = Profile.LightingChannelParam.GetColorAlt(1, value, false);
                Profile.SetLightingEffect(1, value, _Color1, _Color1Alt, _Frequency);
                VisibilityColor1 = Profile.LightingChannelParam.GetVisibility(1, value);
                VisibilityColor1Alt = Profile.LightingChannelParam.GetVisibilityAlt(1, value);
                 
                this.RaisePropertyChanged("Color1");
                this.RaisePropertyChanged("Color1Alt");
                this.RaiseAndSetIfChanged(ref _LightingEffect1, value);
            }
        }

        /// <summary>
        /// Color-picker commands. Only the channel 0 pair is assigned in the constructor.
        /// </summary>
        public readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CommandColor0;
        public readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CommandColor0Alt;
        public readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CommandColor1;
        public readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CommandColor1Alt;
        public readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CommandColor2;
        public readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CommandColor2Alt;

        /// <summary>
        /// The Alt visibility fields start at default(Visibility), which is Visible, the enum's
        /// zero value. The constructor overwrites channel 0's pair from the profile.
        /// </summary>
        private Visibility _VisibilityColor0 = Visibility.Visible;
        private Visibility _VisibilityColor0Alt;
        private Visibility _VisibilityColor1 = Visibility.Visible;
        private Visibility _VisibilityColor1Alt;
        public Visibility VisibilityColor0
        {
            get => _VisibilityColor0;
            set => this.RaiseAndSetIfChanged(ref _VisibilityColor0, value);
        }
        public Visibility VisibilityColor0Alt
        {
            get => _VisibilityColor0Alt;
            set => this.RaiseAndSetIfChanged(ref _VisibilityColor0Alt, value);
        }
        public Visibility VisibilityColor1
        {
            get => _VisibilityColor1;
            set => this.RaiseAndSetIfChanged(ref _VisibilityColor1, value);
        }
        public Visibility VisibilityColor1Alt
        {
            get => _VisibilityColor1Alt;
            set => this.RaiseAndSetIfChanged(ref _VisibilityColor1Alt, value);
        }

        private Visibility _VisibilityLightControlPanel;
        public Visibility VisibilityLightControlPanel
        {
            get => _VisibilityLightControlPanel;
            set
            {
                // The tip is chosen after the field update, so it follows the new value. It is
                // reassigned on every set, even when visibility did not change.
                this.RaiseAndSetIfChanged(ref _VisibilityLightControlPanel, value);
                if (_VisibilityLightControlPanel == Visibility.Visible)
                {
                    LightingTip = Legion.Haller.Internationalization.FindString("Legion.Mouse.LightingTip");
                }
                else
                {
                    LightingTip = Legion.Haller.Internationalization.FindString("Legion.Mouse.LightingStealthTip");
                }
            }
        }

        private Visibility _VisibilityFrequency;
        public Visibility VisibilityFrequency
        {
            get => _VisibilityFrequency;
            set => this.RaiseAndSetIfChanged(ref _VisibilityFrequency, value);
        }

        private int _Frequency = 0;
        public int Frequency
        {
            get => _Frequency;
            set
            {
                // Speed is stored on its own and also fed into channel 0's effect. Channel 1 is
                // not re-sent with the new frequency.
                Profile.SetLightingSpeed(value);
                Profile.SetLightingEffect(0, _LightingEffect0, _Color0, _Color0Alt, value);
                this.RaiseAndSetIfChanged(ref _Frequency, value);
            }
        } 

        private string _LightingTip;
        public string LightingTip
        {
            get => _LightingTip;
            set => this.RaiseAndSetIfChanged(ref _LightingTip, value);
        }

        public readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CommandPerformanceAddLevel;
        public readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CommandPerformanceRemoveLevel;

        /// <summary>
        /// Active stage index plus the five DPI stage values, slots 0 to 4, each mirrored to
        /// Profile.SetDPIOptionX with the same slot number.
        /// </summary>
        private int _DPIActiveIndex;
        private int _DPI0;
        private int _DPI1;
        private int _DPI2;
        private int _DPI3;
        private int _DPI4;
        public int DPIActiveIndex
        {
            get => _DPIActiveIndex;
            set
            {
                // Unlike the color setters, the field is updated and notified before the profile
                // call.
                this.RaiseAndSetIfChanged(ref _DPIActiveIndex, value);
                Profile.SetPerformanceActiveIndex(value);
            }
        }
        public int DPI0
        {
            get => _DPI0;
            set { this.RaiseAndSetIfChanged(ref _DPI0, value); Profile.SetDPIOptionX(0, value); }
        }
        public int DPI1
        {
            get => _DPI1;
            set { this.RaiseAndSetIfChanged(ref _DPI1, value); Profile.SetDPIOptionX(1, value); }
        }
        public int DPI2
        {
            get => _DPI2;
            set { this.RaiseAndSetIfChanged(ref _DPI2, value); Profile.SetDPIOptionX(2, value); }
        }
        public int DPI3
        {
            get => _DPI3;
            set { this.RaiseAndSetIfChanged(ref _DPI3, value); Profile.SetDPIOptionX(3, value); }
        }
        public int DPI4
        {
            get => _DPI4;
            set { this.RaiseAndSetIfChanged(ref _DPI4, value); Profile.SetDPIOptionX(4, value); }
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Number of enabled DPI stages. The add and remove commands keep it between 1 and 5.
        /// </summary>
        private int _DPILevel;
        public int DPILevel
        {
            get { return _DPILevel; }
            set
            {
                this.RaiseAndSetIfChanged(ref _DPILevel, value);
                // This clamps the active stage when the count drops onto or below it. Example:
                // level 3 with active index 2, remove one, level becomes 2, and since 2 <= 2 the
                // active index becomes 1. This goes through the DPIActiveIndex setter, so
                // SetPerformanceActiveIndex is sent before SetPerformanceOptionsCount.
                if (_DPILevel <= DPIActiveIndex)
                {
                    DPIActiveIndex = _DPILevel - 1;
                }
                Profile.SetPerformanceOptionsCount(value);
            }
        }
         
        /// <summary>
        /// Plain auto-property with no change notification. UpdateBattery reads it to pick the
        /// charging icon set.
        /// </summary>
        public bool IsWireMode { get; set; }
        public bool IsWirelessMode
        {
            get => _IsWirelessMode;
            set => this.RaiseAndSetIfChanged(ref _IsWirelessMode, value);
        }

        private bool _IsWirelessMode;
        private int _ReportRate;
        /// <summary>
        /// Wired report rate. ReportRate_W below is the wireless one, sent through its own profile
        /// call.
        /// </summary>
        public int ReportRate
        {
            get => _ReportRate;
            set
            {
                this.RaiseAndSetIfChanged(ref _ReportRate, value);
                Profile.SetReportRate(value);
            }
        }
        private int _ReportRate_W;
        public int ReportRate_W
        {
            get => _ReportRate_W;
            set
            {
                this.RaiseAndSetIfChanged(ref _ReportRate_W, value);
                Profile.SetReportRate_W(value);
            }
        }
        /// <summary>
        /// One indicator per key button. init_refersh hands them out in order, so the layout must
        /// yield at most eight rectangle buttons, or indexing runs past the list.
        /// </summary>
        public List<Galbetor.UI.Indicator.CircularIndicatorViewModel> ButtonIndicator = new List<Galbetor.UI.Indicator.CircularIndicatorViewModel> {
                new Galbetor.UI.Indicator.CircularIndicatorViewModel { },
                new Galbetor.UI.Indicator.CircularIndicatorViewModel { },
                new Galbetor.UI.Indicator.CircularIndicatorViewModel { },
                new Galbetor.UI.Indicator.CircularIndicatorViewModel { },
                new Galbetor.UI.Indicator.CircularIndicatorViewModel { },
                new Galbetor.UI.Indicator.CircularIndicatorViewModel { },
                new Galbetor.UI.Indicator.CircularIndicatorViewModel { },
                new Galbetor.UI.Indicator.CircularIndicatorViewModel { }
            };
        /// <summary>
        /// Shows "N/A" until the first battery update. After that, UpdateBattery writes "" for zero
        /// or a percentage.
        /// </summary>
        private string _Battery = "N/A";
        public string Battery
        {
            get => _Battery;
            set => this.RaiseAndSetIfChanged(ref _Battery, value);
        }

        /// <summary>
        /// Refreshes the battery from the device client's current reading, with zeros for the two
        /// debug values. It also forces the lighting panel visible, which resets LightingTip.
        /// </summary>
        public void OnSelected()
        {
            Logger.Trace("Selected");
            UpdateBattery(CurrentDeviceClient.Battery, 0, 0);
            VisibilityLightControlPanel = Visibility.Visible;
        }

        /// <summary>
        /// A null icon is what UpdateBattery sets when the level is 0.
        /// </summary>
        private ImageSource _BatteryIcon = null;
        private string _BatteryDebug = null;
        public ImageSource BatteryIcon
        {
            get => _BatteryIcon;
            set => this.RaiseAndSetIfChanged(ref _BatteryIcon, value);
        }
        public String BatteryDebug
        {
            get => _BatteryDebug;
            set => this.RaiseAndSetIfChanged(ref _BatteryDebug, value);
        }


        /// <summary>
        /// Device and Device_Path are both set to the same constructor argument.
        /// </summary>
        protected Service.PrimitiveDevice Device { get; }
        public Service.PrimitiveDevice Device_Path { get; }
        public Protocol.Profile Profile { get; }
        public ProfileRaw ProfileRaw { get; }
        public Galbetor.UI.KeyLayout.KeyLayoutViewModel KeyActionViewModel
        {
            get;
            internal set;
        } = null;


        /// <summary>
        /// If the client is not a DeviceClient, `as` yields null, and that null reaches both the
        /// base class and the Protocol.Profile.
        /// </summary>
        public ProfileViewModel(ProfileRaw profile_raw, Galbetor.Module.Common.KeyboardMouse.IDeviceProfileModelKeyboardMouseClient client, Service.PrimitiveDevice device, int profile_device_index)
                : base(client as DeviceClient)
        {
            Device = device;
            Device_Path = device;
            // The device's Extra entry "deviceMode" is read as a bool. True is treated as wired,
            // and the wireless flag is always its inverse.
            IsWireMode = device.Extra["deviceMode"].ToObject<bool>();
            IsWirelessMode = !IsWireMode;
            ProfileName = profile_raw.ProfileName;
            ProfileRaw = profile_raw;
            Profile = new Protocol.Profile(client as DeviceClient, profile_raw, profile_device_index);

            // Rebuilds the button list from the Mouse8 layout. For each location it finds the
            // key-matrix entry with the same offset. It then finds the device-matrix item whose
            // DefaultAction equals that key's MouseButtonAction; the item is null when nothing
            // matches. Only KeyLayoutRectLocation locations produce a button, and the indicator
            // index advances only then, so indicators pair with buttons in creation order.
            Action<IList<KeyLayoutButtonViewModel>> init_refersh = (IList<KeyLayoutButtonViewModel> key_button_lists) =>
            {
                var key_matrix = Protocol.Layout.Mutation.MG638LayoutKeyboard.KeyMatrix;
                var locations = UI.KeyLayout.Mutation.Mouse8.Locations;
                key_button_lists.Clear();
                var device_matix = Profile.DeviceMatrix;
                int index = 0;
                foreach (var location in locations)
                {
                    var key = key_matrix
                        .Where(x => x.Offset == location.Offset)
                        .FirstOrDefault();
                    if (key != null)
                    {
                        var item = device_matix
                            .Where(x => x.DefaultAction is MouseButtonAction p && key.KeyAction is MouseButtonAction q && p.Equals(q))
                            .FirstOrDefault();
                        if (location is KeyLayoutRectLocation r)
                        {
                            var button = new KeyLayoutButtonViewModel(r, item, false, client, db => client.GenerateKeyActionContextMenu(db), true, false, ButtonIndicator[index], ButtonIndicator);
                            index++;
                            key_button_lists.Add(button);
                        }
                        // The placeholders are reordered: {0} is the location offset, {2} the key
                        // offset and {1} the action name. The log is written for every matched
                        // key, including ones that are not rectangles.
                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }
            };
            KeyActionViewModel = new Galbetor.UI.KeyLayout.KeyLayoutViewModel(init_refersh, Device);
            // Set before the lighting fields are loaded. Going through the setter also fills
            // LightingTip.
            VisibilityLightControlPanel = Visibility.Visible;


            // Backing fields are used instead of setters so the values just read from the profile
            // are not sent back to it.
            _LightingEffect0 = Profile.LightingChannelParam.GetEffect(0);
            _VisibilityColor0 = Profile.LightingChannelParam.GetVisibility(0, _LightingEffect0);
            _VisibilityColor0Alt = Profile.LightingChannelParam.GetVisibilityAlt(0, _LightingEffect0);
            _Color0 = Profile.LightingChannelParam.GetColor(0, _LightingEffect0, true);
            _Color0Alt = Profile.LightingChannelParam.GetColorAlt(0, _LightingEffect0, true);
            _VisibilityFrequency = Profile.LightingChannelParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
            _Frequency = Profile.GetLightingSpeed();
            // Opens a modal picker owned by the main window and preset with the current color.
            // Only a true dialog result assigns through the setter, which pushes the color to the
            // profile. False or null leaves everything as it was.
            CommandColor0 = ReactiveUI.ReactiveCommand.Create(() =>
            {
                var window = new Galbetor.UI.ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = Color0
                };
                var result = window.ShowDialog();
                if (result == true)
                {
                    Color0 = window.SelectedColor;
                }
            });
            CommandColor0Alt = ReactiveUI.ReactiveCommand.Create(() =>
            {
                var window = new Galbetor.UI.ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = Color0Alt
                };
                var result = window.ShowDialog();
                if (result == true)
                {
                    Color0Alt = window.SelectedColor;
                }
            });

            _DPI0 = Profile.GetDPIOptionX(0);
            _DPI1 = Profile.GetDPIOptionX(1);
            _DPI2 = Profile.GetDPIOptionX(2);
            _DPI3 = Profile.GetDPIOptionX(3);
            _DPI4 = Profile.GetDPIOptionX(4);
            _DPIActiveIndex = Profile.PerformanceCurrentDPI;
            // While DPILevel is below 5, this condition enables the add command. The inner check
            // repeats it for direct Execute calls.
            var performance_add_cond = this.WhenAnyValue(x => x.DPILevel, v => v < 5);
            CommandPerformanceAddLevel = ReactiveCommand.Create(() =>
            {
                if (DPILevel < 5)
                {
                    // Incrementing goes through the DPILevel setter, which clamps the active index
                    // if needed and sends the new count to the profile.
                    DPILevel += 1;
                }

            }, performance_add_cond);
            var performance_remove_cond = this.WhenAnyValue(x => x.DPILevel, v => v > 1);
            CommandPerformanceRemoveLevel = ReactiveCommand.Create(() =>
            {
                if (DPILevel > 1)
                {
                    DPILevel -= 1;
                }
            }, performance_remove_cond);
            // Loaded after the commands exist. The notification makes the WhenAnyValue conditions
            // re-evaluate; otherwise they would stay computed from the default 0, leaving add
            // enabled and remove disabled.
            _DPILevel = Profile.GetPerformanceOptionsCount();
            this.RaisePropertyChanged("DPILevel");

            _ReportRate = Profile.GetReportRate();
            _ReportRate_W = Profile.GetReportRate_W();
            // The bus is fetched with the device path as its contract, so these handlers hear only
            // this device's messages. Each handler still checks Detail == this because the
            // device's other profiles share the bus.
            var messageBus = Splat.Locator.Current.GetService<ReactiveUI.MessageBus>(Device.DevicePath);
            messageBus.Listen<(Galbetor.UI.Navigation.IRoutableDeviceProfile Profile, int Index, int Count, int LastActiveIndex)>("OnCurrentProfileIndexChanged")
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.Profile.Detail == this)
                    {
                        // The field is set directly and notified manually, so the DPIActiveIndex
                        // setter does not send the change back. The profile is then updated
                        // through its non-notifying variant.
                        _DPIActiveIndex = (byte)param.Index;
                        this.RaisePropertyChanged("DPIActiveIndex");
                        Profile.SetPerformanceActiveIndexWithoutNotifiyDevice(param.Index);
                    }
                }
                ).DisposeWith(Disposables);
            messageBus.Listen<(Galbetor.UI.Navigation.IRoutableDeviceProfile Profile, int Stealth)>("OnCurrentProfileStealthChanged")
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.Profile.Detail == this)
                    {
                        var is_stealth = param.Stealth != 0;
                        // A nonzero stealth value shows the panel and zero hides it. Hidden keeps
                        // its layout space, unlike Collapsed. The setter also switches
                        // LightingTip.
                        VisibilityLightControlPanel = is_stealth ? Visibility.Visible : Visibility.Hidden;
                    }
                }
                ).DisposeWith(Disposables);
            _Battery = "N/A";
            messageBus.Listen<(Galbetor.UI.Navigation.IRoutableDeviceProfile Profile, int battery, int voltage, int percent)>("OnBatteryChanged")
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    // Unlike the other handlers, this one tolerates a message with a null profile.
                    if (param.Profile != null && param.Profile.Detail == this)
                    {
                        UpdateBattery(param.battery, param.voltage, param.percent);
                    }
                }
                ).DisposeWith(Disposables);
            // There is no profile filter here, so every view model on this device's bus raises
            // Fw_Msg on a passing check. The vector value is ignored.
            messageBus.Listen<(bool pass, int vector)>("OnFwCheck")
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.pass && Fw_Msg != null)
                    {
                        Fw_Msg();
                    }
                }
                ).DisposeWith(Disposables);
            // Without ObserveOn, this handler runs on whichever thread publishes the message.
            messageBus.Listen<(Galbetor.UI.Navigation.IRoutableDeviceProfile Profile, Galbetor.UI.KeyAction.IDeviceButtonAction DefaultAction, Galbetor.UI.KeyAction.Interface.IBareButtonAction TargetAction)>("ProfileChangeKeyAction")
                .Subscribe(param =>
                {
                    if(param.Profile.Detail == this)
                    {
                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.DefaultAction.DefaultAction.Name, param.TargetAction.Name, param.Profile.ProfileName);
                        Profile.SetAction(param.DefaultAction, param.TargetAction);
                    }
                }).DisposeWith(Disposables);
        }

        /// <summary>
        /// Clamps the reading to 0 to 100 and maps it to a text and an icon. Bands are 1–20, 21–40,
        /// 41–60, 61–80, 81–99 and 100, with "charge" icons in wired mode. Examples: 150 clamps to
        /// 100 and gives "100%" with 100.png in either mode. 35 in wired mode gives "35%" with
        /// charge3140.png. A negative reading clamps to 0, which clears both text and icon.
        /// </summary>
        private void UpdateBattery(int read_battery, int debug_voltage, int debug_percent)
        {
            // The debug text is updated before clamping, so it shows even when the level is 0.
            BatteryDebug = $"({debug_voltage}, {debug_percent})";

            int ba = read_battery > 100 ? 100 : read_battery;
            ba = ba < 0 ? 0 : ba;

            if (ba == 0)
            {
                BatteryIcon = null;
                Battery = "";
                return;
            }
            Battery = $"{ba}%";
            if (ba <= 20)
            {
                if(IsWireMode)
                    BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("Media\\battery\\charge1120.png", System.UriKind.Relative));
                else
                    BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("Media\\battery\\1120.png", System.UriKind.Relative));
            }
            else if (ba <= 40)
            {
                if(IsWireMode)
                    BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("Media\\battery\\charge3140.png", System.UriKind.Relative));
                else
                    BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("Media\\battery\\3140.png", System.UriKind.Relative));
            }
            else if (ba <= 60)
            {
                if(IsWireMode)
                    BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("Media\\battery\\charge5160.png", System.UriKind.Relative));
                else
                    BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("Media\\battery\\5160.png", System.UriKind.Relative));
            }
            else if (ba <= 80)
            {
                if(IsWireMode)
                    BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("Media\\battery\\charge7180.png", System.UriKind.Relative));
                else
                     BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("Media\\battery\\7180.png", System.UriKind.Relative));
            }
            else if (ba <= 99)
            {
                if(IsWireMode)
                    BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("Media\\battery\\charge9199.png", System.UriKind.Relative));
                else
                    BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("Media\\battery\\9199.png", System.UriKind.Relative));
            }
            else
            {
                // The full battery uses a single icon whatever the connection mode.
                BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("Media\\battery\\100.png", System.UriKind.Relative));
                Battery = $"{ba}%";
            }
        }
    }
}

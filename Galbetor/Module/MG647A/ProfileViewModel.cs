/*
 * Backs the settings page for one stored profile of a mouse. At construction it loads lighting,
 * DPI, report rate, charge mode and button bindings from a Protocol.Profile into backing fields,
 * so loading sends nothing back; afterwards each public setter notifies the view and calls the
 * matching Profile method. A message bus looked up by the device path carries device events back
 * in, and each profile-specific handler first checks that the event's profile detail is this
 * instance. The button layout is rebuilt on demand by a local function handed to
 * KeyLayoutViewModel. Every bus subscription is tied to the base class's Disposables.
 */
using Legion.Haller;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG647A.Protocol;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.Indicator;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using Galbetor.UI.Navigation;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Galbetor.Module.MG647A
{
    /// <summary>
    /// One instance wraps exactly one ProfileRaw; instances that share a device's bus tell
    /// themselves apart by comparing param.Profile.Detail with this.
    /// </summary>
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both properties are assigned the same device object in the constructor;
        /// Device.DevicePath selects the message bus used below.
        /// </summary>
        protected PrimitiveDevice Device { get; }
        public PrimitiveDevice Device_Path { get; }

        /// <summary>
        /// Every setter in this class writes through this object, so it must be built before
        /// anything reads lighting, DPI or layout data.
        /// </summary>
        public Protocol.Profile Profile { get; }
        public ProfileRaw ProfileRaw { get; }

        /// <summary>
        /// Raised with no arguments when an OnFwCheck message arrives with force_update set; the
        /// field is null until a handler is attached, which the subscription checks.
        /// </summary>
        public delegate void Fw_Msg_Event();
        public event Fw_Msg_Event Fw_Msg;

        /// <summary>
        /// Built in the constructor from the local ConstructLayout function, which it calls
        /// whenever it needs the button list filled.
        /// </summary>
        public KeyLayoutViewModel KeyActionViewModel { get; internal set; }


        private Color _Color0;
        public Color Color0
        {
            get
            {
                return _Color0;
            }
            set
            {
                // The new colour is sent together with the current effect, alternate colour and
                // frequency before the field changes, so the Profile always receives the full
                // parameter set for channel 0.
                Profile.SetLightingEffect(0, _LightingEffect0, value, _Color0Alt, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color0, value);
            }
        }

        private Color _Color0Alt;
        public Color Color0Alt
        {
            get
            {
                return _Color0Alt;
            }
            set
            {
                // Same pattern as Color0, but it replaces only the alternate colour in the channel
                // 0 parameter set.
                Profile.SetLightingEffect(0, _LightingEffect0, _Color0, value, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color0Alt, value);
            }
        }

        private int _LightingEffect0;
        public int LightingEffect0
        {
            get
            {
                return _LightingEffect0;
            }
            set
            {
                // Both colours are reloaded for the new effect before SetLightingEffect runs, so
                // the Profile gets colours that belong to the new effect, not ones left from the
                // previous effect.
                _Color0 = Profile.LightingChannelParam.GetColor(0, value, false);
                _Color0Alt = Profile.LightingChannelParam.GetColorAlt(0, value, false);
                Profile.SetLightingEffect(0, value, _Color0, _Color0Alt, _Frequency);
                // Whether each colour picker is shown depends on the chosen effect, so the
                // visibilities are recomputed on every change.
                VisibilityColor0 = Profile.LightingChannelParam.GetVisibility(0, value);
                VisibilityColor0Alt = Profile.LightingChannelParam.GetVisibilityAlt(0, value);
                VisibilityFrequency = Profile.LightingChannelParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;

                // The colours were written straight to their backing fields, bypassing the setters
                // (which would call SetLightingEffect again), so the view is told about them here.
                this.RaisePropertyChanged("Color0");
                this.RaisePropertyChanged("Color0Alt");
                this.RaiseAndSetIfChanged(ref _LightingEffect0, value);
            }
        }

        private Color _Color1;
        public Color Color1
        {
            get
            {
                return _Color1;
            }
            set
            {
                // Channel 1 counterpart of Color0, passing the shared _Frequency.
                Profile.SetLightingEffect(1, _LightingEffect1, value, _Color1Alt, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color1, value);
            }
        }

        private Color _Color1Alt;
        public Color Color1Alt
        {
            get
            {
                return _Color1Alt;
            }
            set
            {
                Profile.SetLightingEffect(1, _LightingEffect1, _Color1, value, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color1Alt, value);
            }
        }

        private int _LightingEffect1;
        public int LightingEffect1
        {
            get
            {
                return _LightingEffect1;
            }
            set
            {
                // Same sequence as LightingEffect0 for channel 1; VisibilityFrequency is left as
                // it is here.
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

        public readonly ReactiveCommand<Unit, Unit> CommandColor0;
        public readonly ReactiveCommand<Unit, Unit> CommandColor0Alt;
        public readonly ReactiveCommand<Unit, Unit> CommandColor1;
        public readonly ReactiveCommand<Unit, Unit> CommandColor1Alt;
        public readonly ReactiveCommand<Unit, Unit> CommandColor2;
        public readonly ReactiveCommand<Unit, Unit> CommandColor2Alt;


        private System.Windows.Visibility _VisibilityColor0;
        public System.Windows.Visibility VisibilityColor0
        {
            get
            {
                return _VisibilityColor0;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _VisibilityColor0, value);
            }
        }

        private System.Windows.Visibility _VisibilityColor0Alt;
        public System.Windows.Visibility VisibilityColor0Alt
        {
            get
            {
                return _VisibilityColor0Alt;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _VisibilityColor0Alt, value);
            }
        }

        private System.Windows.Visibility _VisibilityColor1;
        public System.Windows.Visibility VisibilityColor1
        {
            get
            {
                return _VisibilityColor1;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _VisibilityColor1, value);
            }
        }

        private System.Windows.Visibility _VisibilityColor1Alt;
        public System.Windows.Visibility VisibilityColor1Alt
        {
            get
            {
                return _VisibilityColor1Alt;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _VisibilityColor1Alt, value);
            }
        }

        private System.Windows.Visibility _VisibilityLightControlPanel;
        public System.Windows.Visibility VisibilityLightControlPanel
        {
            get
            {
                return _VisibilityLightControlPanel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _VisibilityLightControlPanel, value);
                // The check runs after the assignment: Visible selects the normal lighting tip and
                // any other value, such as the Hidden set by the stealth handler, selects the
                // stealth tip, both looked up as localized strings.
                if (_VisibilityLightControlPanel == Visibility.Visible)
                {
                    LightingTip = Internationalization.FindString("Legion.Mouse.LightingTip");
                }
                else
                {
                    LightingTip = Internationalization.FindString("Legion.Mouse.LightingStealthTip");
                }
            }
        }

        private System.Windows.Visibility _VisibilityFrequency;
        public System.Windows.Visibility VisibilityFrequency
        {
            get
            {
                return _VisibilityFrequency;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _VisibilityFrequency, value);
            }
        }

        private int _Frequency;
        public int Frequency
        {
            get
            {
                return _Frequency;
            }
            set
            {
                // Speed is stored separately and is also folded into channel 0's effect
                // parameters; both calls receive the new value before the field is updated.
                Profile.SetLightingSpeed(value);
                Profile.SetLightingEffect(0, _LightingEffect0, _Color0, _Color0Alt, value);
                this.RaiseAndSetIfChanged(ref _Frequency, value);
            }
        }

        private string _LightingTip;
        public string LightingTip
        {
            get
            {
                return _LightingTip;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _LightingTip, value);
            }
        }

        private int _DPIActiveIndex;
        public int DPIActiveIndex
        {
            get
            {
                return _DPIActiveIndex;
            }
            set
            {
                // Notifies first, then tells the Profile which DPI slot is active; the
                // OnCurrentProfileIndexChanged handler deliberately skips this setter.
                this.RaiseAndSetIfChanged(ref _DPIActiveIndex, value);
                Profile.SetPerformanceActiveIndex(value);
            }
        }

        private int _DPI0;
        public int DPI0
        {
            get
            {
                return _DPI0;
            }
            set
            {
                // Slot 0 of the five DPI values; DPI1 to DPI4 follow the same pattern with indexes
                // 1 to 4.
                this.RaiseAndSetIfChanged(ref _DPI0, value);
                Profile.SetDPIOptionX(0, value);
            }
        }

        private int _DPI1;
        public int DPI1
        {
            get
            {
                return _DPI1;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI1, value);
                Profile.SetDPIOptionX(1, value);
            }
        }

        private int _DPI2;
        public int DPI2
        {
            get
            {
                return _DPI2;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI2, value);
                Profile.SetDPIOptionX(2, value);
            }
        }

        private int _DPI3;
        public int DPI3
        {
            get
            {
                return _DPI3;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI3, value);
                Profile.SetDPIOptionX(3, value);
            }
        }

        private int _DPI4;
        public int DPI4
        {
            get
            {
                return _DPI4;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI4, value);
                Profile.SetDPIOptionX(4, value);
            }
        }

        private int _DPILevel;
        public int DPILevel
        {
            get
            {
                return _DPILevel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _DPILevel, value);
                // Keeps the active slot inside the enabled levels: with DPIActiveIndex 3 and the
                // level lowered to 3, the index becomes 2, the last valid slot. Going through the
                // DPIActiveIndex setter also updates the Profile before SetPerformanceOptionsCount
                // runs.
                if (_DPILevel <= DPIActiveIndex)
                {
                    DPIActiveIndex = _DPILevel - 1;
                }
                Profile.SetPerformanceOptionsCount(value);
            }
        }

        public readonly ReactiveCommand<Unit, Unit> CommandPerformanceAddLevel;
        public readonly ReactiveCommand<Unit, Unit> CommandPerformanceRemoveLevel;

        /// <summary>
        /// Set once in the constructor and raises no notification; UpdateBattery uses it to choose
        /// the charging icons, and IsWirelessMode is its opposite for the view.
        /// </summary>
        public bool IsWireMode { get; set; }
        private bool _IsWirelessMode;
        public bool IsWirelessMode
        {
            get
            {
                return _IsWirelessMode;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _IsWirelessMode, value);
            }
        }

        private int _ReportRate;
        public int ReportRate
        {
            get
            {
                return _ReportRate;
            }
            set
            {
                // Separate from ReportRate_W; each has its own Profile setter and its own initial
                // read in the constructor.
                this.RaiseAndSetIfChanged(ref _ReportRate, value);
                Profile.SetReportRate(value);
            }
        }

        private int _ReportRate_W;
        public int ReportRate_W
        {
            get
            {
                return _ReportRate_W;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ReportRate_W, value);
                Profile.SetReportRate_W(value);
            }
        }

        private int _ChargeBatteryMode;
        public int ChargeBatteryMode
        {
            get => _ChargeBatteryMode;
            set
            {
                this.RaiseAndSetIfChanged(ref _ChargeBatteryMode, value);
                // Notifies the view first, then stores the mode in the Profile; the initial value
                // is read into the backing field in the constructor.
                Profile.SetChargeBatteryMode(value);
            }
        }

        /// <summary>
        /// Eight indicators handed out in order, one per rectangular button built by
        /// ConstructLayout; each button receives its own indicator and the whole list.
        /// </summary>
        public List<CircularIndicatorViewModel> ButtonIndicator = new List<CircularIndicatorViewModel>
        {
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel()
        };

        // Battery
        // --------------------------------------------------
        private string _Battery;
        /// <summary>
        /// Holds "N/A" from construction until the first UpdateBattery call, then either a
        /// percentage such as "35%" or an empty string.
        /// </summary>
        public string Battery { get => _Battery; set => this.RaiseAndSetIfChanged(ref _Battery, value); }

        /// <summary>
        /// Refreshes the battery from the client's last reading with zeroed debug values, and shows
        /// the lighting panel again, which also puts back the normal lighting tip even if a stealth
        /// event had hidden the panel.
        /// </summary>
        public void OnSelected()
        {
            Logger.Trace("Selected");

            this.UpdateBattery(CurrentDeviceClient.Battery, 0, 0);
            this.VisibilityLightControlPanel = Visibility.Visible;
        }


        private ImageSource _BatteryIcon;
        public ImageSource BatteryIcon
        {
            get
            {
                return _BatteryIcon;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _BatteryIcon, value);
            }
        }

        private string _BatteryDebug;
        public string BatteryDebug { get => _BatteryDebug; set => this.RaiseAndSetIfChanged(ref _BatteryDebug, value); }

        /// <summary>
        /// Clamps the reading to 0..100, then picks an icon by 20-point band, using the charge
        /// variant when IsWireMode is set. Example: 35 gives "35%" with the 3140 icon, or
        /// charge3140 when wired; 150 clamps to 100 and shows the 100 icon in either mode.
        /// </summary>
        private void UpdateBattery(int read_battery, int debug_voltage, int debug_percent)
        {
            // The debug pair is shown whatever the reading is, including the zero case that
            // returns early.
            BatteryDebug = "(" + debug_voltage + ", " + debug_percent + ")";
            int temp = read_battery;
            if (temp > 100)
                temp = 100;
            if (temp < 0)
                temp = 0;

            // Zero, which also covers negative readings after clamping, clears the icon and the
            // text instead of showing "0%".
            if (temp == 0)
            {
                BatteryIcon = null;
                Battery = "";
                return;
            }

            Battery = temp.ToString() + "%";

            if (temp <= 20)
            {
                if (IsWireMode)
                {
                    BatteryIcon = new BitmapImage(new Uri("Media\\battery\\charge1120.png", UriKind.Relative));
                }
                else
                {
                    BatteryIcon = new BitmapImage(new Uri("Media\\battery\\1120.png", UriKind.Relative));
                }
            }
            else if (temp <= 40)
            {
                if (IsWireMode)
                {
                    BatteryIcon = new BitmapImage(new Uri("Media\\battery\\charge3140.png", UriKind.Relative));
                }
                else
                {
                    BatteryIcon = new BitmapImage(new Uri("Media\\battery\\3140.png", UriKind.Relative));
                }
            }
            else if (temp <= 60)
            {
                if (IsWireMode)
                {
                    BatteryIcon = new BitmapImage(new Uri("Media\\battery\\charge5160.png", UriKind.Relative));
                }
                else
                {
                    BatteryIcon = new BitmapImage(new Uri("Media\\battery\\5160.png", UriKind.Relative));
                }
            }
            else if (temp <= 80)
            {
                if (IsWireMode)
                {
                    BatteryIcon = new BitmapImage(new Uri("Media\\battery\\charge7180.png", UriKind.Relative));
                }
                else
                {
                    BatteryIcon = new BitmapImage(new Uri("Media\\battery\\7180.png", UriKind.Relative));
                }
            }
            else if (temp <= 99)
            {
                if (IsWireMode)
                {
                    BatteryIcon = new BitmapImage(new Uri("Media\\battery\\charge9199.png", UriKind.Relative));
                }
                else
                {
                    BatteryIcon = new BitmapImage(new Uri("Media\\battery\\9199.png", UriKind.Relative));
                }
            }
            else
            {
                // Reached only for exactly 100 after clamping; this band has a single icon with no
                // charging variant.
                BatteryIcon = new BitmapImage(new Uri("Media\\battery\\100.png", UriKind.Relative));
                Battery = temp.ToString() + "%"; //limit 100 %
            }
        }

        // 構造子
        //--------------------------------------------------
        public ProfileViewModel(ProfileRaw profile_raw, IDeviceProfileModelKeyboardMouseClient client, PrimitiveDevice device, Int32 profile_device_index) : base(client as DeviceClient)
        {
            this.Device = device;
            this.Device_Path = device;

            // deviceMode from the device's Extra data is converted to bool and fixes wire mode for
            // the lifetime of this instance.
            IsWireMode = device.Extra["deviceMode"].ToObject<bool>();
            IsWirelessMode = !IsWireMode;
            this.ProfileName = profile_raw.ProfileName;
            ProfileRaw = profile_raw;
            // The client is passed with an as-cast to DeviceClient, the same way as for the base
            // constructor.
            Profile = new Protocol.Profile(client as DeviceClient, profile_raw, profile_device_index);

            // Rebuilds the button list from the mouse's location map, pairing each location with
            // the key of the same offset and with the profile's matching button action.
            void ConstructLayout(IList<KeyLayoutButtonViewModel> key_button_lists)
            {
                var key_matrix = Protocol.Layout.Mutation.MG647ALayoutKeyboard.KeyMatrix;
                var key_map = Mouse8.Locations;

                // Cleared first so that each rebuild replaces the buttons instead of adding
                // duplicates.
                key_button_lists.Clear();

                ISet<IDeviceButtonAction> action_matrix = this.Profile.DeviceMatrix;

                int i = 0;

                foreach (var location in key_map)
                {
                    // Locations with no key at the same offset are skipped and produce neither a
                    // button nor a log entry.
                    var key = key_matrix.FirstOrDefault(x => x.Offset == location.Offset);

                    if (key == null)
                    {
                        continue;
                    }

                    // Matches the profile button whose default MouseButtonAction equals the key's
                    // action; when nothing matches, action is null and the button is still built
                    // with it.
                    var action = action_matrix.FirstOrDefault(x => x.DefaultAction is MouseButtonAction && key.KeyAction is MouseButtonAction && ((MouseButtonAction)x.DefaultAction).Equals((MouseButtonAction)key.KeyAction));
                    // Only rectangle locations become buttons and take an indicator, so i counts
                    // built buttons and needs no more than eight rectangle locations to stay
                    // inside ButtonIndicator.
                    if (location is KeyLayoutRectLocation temp)
                    {
                        KeyLayoutButtonViewModel button = new KeyLayoutButtonViewModel(
                                temp,
                                action,
                                false,
                                client,
                                db => client.GenerateKeyActionContextMenu(db),
                                true,
                                false,
                                ButtonIndicator[i],
                                ButtonIndicator
                            );

                        i++;
                        key_button_lists.Add(button);
                    }
                    // Logged for every matched key, including those whose location is not a
                    // rectangle.
                    Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                }
            }

            // The layout view model receives the builder function rather than a finished list,
            // together with the device.
            this.KeyActionViewModel = new KeyLayoutViewModel(ConstructLayout, Device);
            this.VisibilityLightControlPanel = Visibility.Visible;

            // 燈效
            this._LightingEffect0 = Profile.LightingChannelParam.GetEffect(0);
            // Initial lighting values go into backing fields so that the setters'
            // SetLightingEffect calls are not triggered while loading; these reads pass true as
            // the third argument of GetColor, while the setters pass false.
            this._VisibilityColor0 = Profile.LightingChannelParam.GetVisibility(0, _LightingEffect0);
            this._VisibilityColor0Alt = Profile.LightingChannelParam.GetVisibilityAlt(0, _LightingEffect0);
            this._Color0 = Profile.LightingChannelParam.GetColor(0, _LightingEffect0, true);
            this._Color0Alt = Profile.LightingChannelParam.GetColorAlt(0, _LightingEffect0, true);
            this._VisibilityFrequency = Profile.LightingChannelParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
            // Speed and charge mode are read from the Profile once; later changes flow the other
            // way through the setters.
            this._Frequency = Profile.GetLightingSpeed();
            this._ChargeBatteryMode = Profile.GetChargeBatteryMode();

            // Opens a modal colour dialog owned by the main window and seeded with the current
            // colour; only a confirmed dialog assigns Color0, whose setter then updates the
            // Profile.
            this.CommandColor0 = ReactiveCommand.Create(() =>
            {
                var dialog = new ColorPickDialogView(CurrentDeviceClient.Disposables);
                dialog.Owner = Application.Current.MainWindow;
                dialog.SelectedColor = this.Color0;
                if (dialog.ShowDialog() == true)
                {
                    this.Color0 = dialog.SelectedColor;
                }
            });
            // Same flow as CommandColor0 for the alternate colour of channel 0.
            this.CommandColor0Alt = ReactiveCommand.Create(() =>
            {
                var dialog = new ColorPickDialogView(CurrentDeviceClient.Disposables);
                dialog.Owner = Application.Current.MainWindow;
                dialog.SelectedColor = this.Color0Alt;
                if (dialog.ShowDialog() == true)
                {
                    this.Color0Alt = dialog.SelectedColor;
                }
            });

            // DPI slots and the active slot are loaded into backing fields, so no SetDPIOptionX or
            // SetPerformanceActiveIndex call is made at construction.
            this._DPI0 = Profile.GetDPIOptionX(0);
            this._DPI1 = Profile.GetDPIOptionX(1);
            this._DPI2 = Profile.GetDPIOptionX(2);
            this._DPI3 = Profile.GetDPIOptionX(3);
            this._DPI4 = Profile.GetDPIOptionX(4);
            this._DPIActiveIndex = Profile.PerformanceCurrentDPI;

            // Adding is enabled only while fewer than five levels are in use; the inner check
            // repeats the bound for direct Execute calls.
            var notMaxLevel = this.WhenAnyValue(x => x.DPILevel, (v) => v < 5);
            CommandPerformanceAddLevel = ReactiveCommand.Create(() =>
            {
                if (DPILevel < 5)
                {
                    DPILevel++;
                }
            }, notMaxLevel);

            // Removing is enabled only while more than one level remains, so the count stays
            // within 1..5.
            var notMinLevel = this.WhenAnyValue(x => x.DPILevel, (v) => v > 1);
            CommandPerformanceRemoveLevel = ReactiveCommand.Create(() =>
            {
                if (DPILevel > 1)
                {
                    DPILevel--;
                }
            }, notMinLevel);
            // The count is loaded after both commands exist, and the explicit notification makes
            // their WhenAnyValue conditions see the loaded value rather than the default of zero.
            this._DPILevel = Profile.GetPerformanceOptionsCount();
            this.RaisePropertyChanged("DPILevel");

            // Both report rates are read into backing fields, skipping the Profile setters.
            this._ReportRate = Profile.GetReportRate();
            this._ReportRate_W = Profile.GetReportRate_W();

            // The bus is resolved with the device path as its contract, so every profile view
            // model of the same device shares it and has to filter by profile.
            var bus = Locator.Current.GetService<MessageBus>(Device.DevicePath);

            bus
                .Listen<(IRoutableDeviceProfile Profile, int Current, int Pending, int Max)>("OnCurrentProfileIndexChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((param) =>
                {
                    if (param.Profile.Detail == this)
                    {
                        // Writes the backing field instead of the setter so that no
                        // SetPerformanceActiveIndex call goes back out; the byte cast wraps values
                        // above 255, for example 256 becomes 0.
                        this._DPIActiveIndex = (byte)param.Current;
                        this.RaisePropertyChanged("DPIActiveIndex");
                        // Keeps the Profile's active index in step with the device-reported one
                        // without sending it back to the device.
                        this.Profile.SetPerformanceActiveIndexWithoutNotifiyDevice(param.Current);
                    }
                })
                .DisposeWith(Disposables);

            bus
                .Listen<(IRoutableDeviceProfile Profile, Int32 stealth)>("OnCurrentProfileStealthChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((param) =>
                {
                    if (param.Profile.Detail == this)
                    {
                        // A stealth value of zero hides the panel (Hidden, not Collapsed) and
                        // switches LightingTip to the stealth tip; any nonzero value shows it.
                        var visivle = (param.stealth != 0);
                        this.VisibilityLightControlPanel = visivle ? Visibility.Visible : Visibility.Hidden;
                    }
                })
                .DisposeWith(Disposables);

            // Battery
            this._Battery = "N/A";

            // Local wrapper so that the bus handler below goes through the same UpdateBattery path
            // as OnSelected.
            void UpdateBatteryToUI(int debug_read, int debug_voltage, int debug_percent)
            {
                this.UpdateBattery(debug_read, debug_voltage, debug_percent);
            }

            bus
                .Listen<(IRoutableDeviceProfile Profile, Int32 debug_read, Int32 debug_voltage, Int32 debug_percent)>("OnBatteryChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((param) =>
                {
                    // Battery messages can carry no profile; those are ignored rather than
                    // dereferenced.
                    if (param.Profile != null)
                    {
                        if (param.Profile.Detail == this)
                        {
                            UpdateBatteryToUI(param.debug_read, param.debug_voltage, param.debug_percent);
                        }
                    }
                })
                .DisposeWith(Disposables);

            bus
                .Listen<(bool force_update, int state)>("OnFwCheck")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((param) =>
                {
                    // No profile filter here, so every instance listening on this bus raises its
                    // own Fw_Msg; the state value is not used.
                    if (param.force_update == true)
                    {
                        if (Fw_Msg != null)
                            Fw_Msg.Invoke();
                    }
                })
                .DisposeWith(Disposables);

            // Unlike the other subscriptions this one has no ObserveOn, so SetAction runs on
            // whichever thread publishes the message.
            bus
                .Listen<(IRoutableDeviceProfile Profile, IDeviceButtonAction button, IBareButtonAction action)>("ProfileChangeKeyAction")
                .Subscribe((param) =>
                {
                    if (param.Profile.Detail == this)
                    {
                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.button.DefaultAction.Name, param.action.Name, param.Profile.ProfileName);
                        // Rebinds the given button to the new action in the Profile; the layout
                        // buttons are not rebuilt here.
                        Profile.SetAction(param.button, param.action);
                    }
                })
                .DisposeWith(Disposables);
        }
    }
}

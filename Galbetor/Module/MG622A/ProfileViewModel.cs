/*
 * Presents one mouse profile to a WPF view as bindable properties: two lighting channels, five DPI
 * slots with an active index and a level count, report rates, charge mode and battery status. Most
 * setters store their value through RaiseAndSetIfChanged and also hand it to the Profile object
 * built over the DeviceClient. The constructor instead fills backing fields straight from Profile,
 * so loading calls none of Profile's setters. It also builds the key layout, creates the
 * color-picker and DPI-level commands, and subscribes to the device's MessageBus. Each
 * subscription is tied to Disposables, and all but the firmware check act only when the message's
 * profile.Detail is this instance.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using Galbetor.UI.Navigation;
using Galbetor.UI.Indicator;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Mouse;

using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG622A.Protocol;
using Galbetor.Module.MG622A.Protocol.Layout.Mutation;

namespace Galbetor.Module.MG622A
{
    /// <summary>
    /// Profile view model for one device profile, typed on DeviceClient so the base exposes
    /// CurrentDeviceClient.
    /// </summary>
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Inclusive upper bounds of the battery icon bands used by UpdateBattery. For example, 35
        /// fails the 20 test but passes 40, so it gets the 3140 icon. Only 100 goes past 99 and
        /// reaches the full icon.
        /// </summary>
        private const double BATTERY_STEP_1 = 20;
        private const double BATTERY_STEP_2 = 40;
        private const double BATTERY_STEP_3 = 60;
        private const double BATTERY_STEP_4 = 80;
        private const double BATTERY_STEP_5 = 99;

        /// <summary>
        /// Device and Device_Path are both set to the same constructor argument; Device_Path is the
        /// public one.
        /// </summary>
        protected PrimitiveDevice Device { get; }
        public PrimitiveDevice Device_Path { get; }

        public Profile Profile { get; }
        public ProfileRaw ProfileRaw { get; }
        public KeyLayoutViewModel KeyActionViewModel { get; internal set; }

        /// <summary>
        /// Fw_Msg is invoked from the OnFwCheck subscription, and only when the check flag is true
        /// and a handler is attached.
        /// </summary>
        public delegate void Fw_Msg_Event();
        public event Fw_Msg_Event Fw_Msg;

        private Color _Color0;
        private Color _Color0Alt;
        private int _LightingEffect0;
        private Color _Color1;
        private Color _Color1Alt;
        private int _LightingEffect1;

        public Color Color0 {
            get { return _Color0; }
            set {
                // Profile is always called with the new color and the current effect, alt color
                // and frequency, even when the value is unchanged; RaiseAndSetIfChanged then
                // decides whether a change is raised.
                Profile.SetLightingEffect(0, _LightingEffect0, value, Color0Alt, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color0, value);
            }
        }
        public Color Color0Alt {
            get { return _Color0Alt; }
            set {
                // Sends the current primary color with the new alt color; the field is updated
                // afterwards.
                Profile.SetLightingEffect(0, _LightingEffect0, Color0, value, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color0Alt, value);
            }
        }
        public int LightingEffect0
        {
            get { return _LightingEffect0; }
            set {
                // Changing the effect reloads both colors for that effect from
                // LightingChannelParam. It writes the backing fields rather than calling the
                // Color0 setters, so SetLightingEffect is called once rather than three times.
                _Color0 = Profile.LightingChannelParam.GetColor(0, value, false);
                _Color0Alt = Profile.LightingChannelParam.GetColorAlt(0, value, false);
                Profile.SetLightingEffect(0, value, _Color0, _Color0Alt, _Frequency);
                VisibilityColor0 = Profile.LightingChannelParam.GetVisibility(0, value);
                VisibilityColor0Alt = Profile.LightingChannelParam.GetVisibilityAlt(0, value);
                // The frequency control's visibility is refreshed only when channel 0 changes; the
                // LightingEffect1 setter leaves it alone.
                VisibilityFrequency = Profile.LightingChannelParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
                // Color0 and Color0Alt must be raised by hand because their fields were written
                // directly, which bypasses notification.
                this.RaisePropertyChanged("Color0");
                this.RaisePropertyChanged("Color0Alt");
                // The effect field is stored last, so the effect sent to Profile above comes from
                // the value argument and not from the stale field.
                this.RaiseAndSetIfChanged(ref _LightingEffect0, value);
            }
        }

        public Color Color1
        {
            get { return _Color1; }
            set {
                // Channel 1 counterpart of Color0; it still passes the channel 0 frequency field
                // as the speed.
                Profile.SetLightingEffect(1, _LightingEffect1, value, Color1Alt, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color1, value);
            }
        }
        public Color Color1Alt
        {
            get { return _Color1Alt; }
            set {
                Profile.SetLightingEffect(1, _LightingEffect1, Color1, value, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color1Alt, value);
            }
        }
        public int LightingEffect1
        {
            get { return _LightingEffect1; }
            set {
                // Same reload sequence as LightingEffect0, for channel 1, without touching
                // VisibilityFrequency.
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

        // Command for changing color
        public readonly ReactiveCommand<Unit, Unit>
            CommandColor0,
            CommandColor0Alt,
            CommandColor1,
            CommandColor1Alt,
            CommandColor2,
            CommandColor2Alt;

        private Visibility _VisibilityColor0;
        public Visibility VisibilityColor0
        {
            get { return _VisibilityColor0; }
            set { this.RaiseAndSetIfChanged(ref _VisibilityColor0, value); }
        }

        private Visibility _VisibilityColor0Alt;
        public Visibility VisibilityColor0Alt
        {
            get { return _VisibilityColor0Alt; }
            set { this.RaiseAndSetIfChanged(ref _VisibilityColor0Alt, value); }
        }

        private Visibility _VisibilityColor1;
        public Visibility VisibilityColor1
        {
            get { return _VisibilityColor1; }
            set { this.RaiseAndSetIfChanged(ref _VisibilityColor1, value); }
        }

        private Visibility _VisibilityColor1Alt;
        public Visibility VisibilityColor1Alt
        {
            get { return _VisibilityColor1Alt; }
            set { this.RaiseAndSetIfChanged(ref _VisibilityColor1Alt, value); }
        }

        private Visibility _VisibilityLightControlPanel;
        public Visibility VisibilityLightControlPanel
        {
            get { return _VisibilityLightControlPanel; }
            set {
                // Besides storing the visibility, this picks the localized tip text. Visible
                // selects the lighting tip; Hidden, which the stealth message sets, and Collapsed
                // both select the stealth tip. The tip is reassigned even when the visibility did
                // not change.
                this.RaiseAndSetIfChanged(ref _VisibilityLightControlPanel, value);
                if(_VisibilityLightControlPanel == Visibility.Visible)
                {
                    this.LightingTip = Legion.Haller.Internationalization.FindString("Legion.Mouse.LightingTip");
                }
                else
                {
                    this.LightingTip = Legion.Haller.Internationalization.FindString("Legion.Mouse.LightingStealthTip");
                }
            }
        }

        private Visibility _VisibilityFrequency;
        public Visibility VisibilityFrequency
        {
            get { return _VisibilityFrequency; }
            set { this.RaiseAndSetIfChanged(ref _VisibilityFrequency, value); }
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
                // Sets the speed, then resends the channel 0 effect with the new speed passed
                // explicitly, because _Frequency still holds the old value until the line after.
                // Channel 1 is not resent.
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
            get { return _DPIActiveIndex; }
            set {
                // Stores the field first, then tells Profile. The DPILevel setter calls this when
                // the active slot would fall outside the level count.
                this.RaiseAndSetIfChanged(ref _DPIActiveIndex, value);
                Profile.SetPerformanceActiveIndex(value);
            }
        }

        private int _DPI0;
        public int DPI0
        {
            get {  return _DPI0; }
            set {
                this.RaiseAndSetIfChanged(ref _DPI0, value);
                // DPI0 to DPI4 each map to the option slot with the same index in Profile.
                Profile.SetDPIOptionX(0, value);
            }
        }
        private int _DPI1;
        public int DPI1
        {
            get { return _DPI1; }
            set {
                this.RaiseAndSetIfChanged(ref _DPI1, value);
                Profile.SetDPIOptionX(1, value);
            }
        }
        private int _DPI2;
        public int DPI2
        {
            get { return _DPI2; }
            set {
                this.RaiseAndSetIfChanged(ref _DPI2, value);
                Profile.SetDPIOptionX(2, value);
            }
        }
        private int _DPI3;
        public int DPI3
        {
            get { return _DPI3; }
            set {
                this.RaiseAndSetIfChanged(ref _DPI3, value);
                Profile.SetDPIOptionX(3, value);
            }
        }
        private int _DPI4;
        public int DPI4
        {
            get { return _DPI4; }
            set {
                this.RaiseAndSetIfChanged(ref _DPI4, value);
                Profile.SetDPIOptionX(4, value);
            }
        }

        private int _DPILevel;
        public int DPILevel
        {
            get { return _DPILevel; }
            set {
                // DPILevel is the number of DPI slots in use, kept between 1 and 5 by the
                // commands.
                this.RaiseAndSetIfChanged(ref _DPILevel, value);
                // Clamps the active index into range. With the active index at 3 and the level
                // dropped to 3, 3 <= 3 holds, so the active index becomes 2. The count reaches
                // Profile only after the index is adjusted.
                if (_DPILevel <= DPIActiveIndex)
                {
                    DPIActiveIndex = _DPILevel - 1;
                }
                Profile.SetPerformanceOptionsCount(value);
            }
        }

        public readonly ReactiveCommand<Unit, Unit>
            CommandPerformanceAddLevel,
            CommandPerformanceRemoveLevel;

        /// <summary>
        /// Raises no change notification. It is set once from the device's "deviceMode" value and
        /// chooses the charging icons in UpdateBattery.
        /// </summary>
        public bool IsWireMode { get; set; }

        private bool _IsWirelessMode;
        public bool IsWirelessMode {
            get { return _IsWirelessMode; }
            set {
                this.RaiseAndSetIfChanged(ref _IsWirelessMode, value);
            }
        }

        private int _ReportRate;
        public int ReportRate
        {
            get { return _ReportRate; }
            set
            {
                // ReportRate and ReportRate_W are kept apart and go to separate Profile setters.
                this.RaiseAndSetIfChanged(ref _ReportRate, value);
                Profile.SetReportRate(value);
            }
        }
        private int _ReportRate_W;
        public int ReportRate_W
        {
            get { return _ReportRate_W; }
            set
            {
                this.RaiseAndSetIfChanged(ref _ReportRate_W, value);
                Profile.SetReportRate_W(value);
            }
        }
        private int _ChargeBatteryMode;
        public int ChargeBatteryMode
        {
            get { return _ChargeBatteryMode; }
            set
            {
                this.RaiseAndSetIfChanged(ref _ChargeBatteryMode, value);
                Profile.SetChargeBatteryMode(value);
            }
        }

        /// <summary>
        /// Eight indicators. Fill hands them out in order, one per rectangular button, and also
        /// passes the whole list to every button.
        /// </summary>
        public List<CircularIndicatorViewModel> ButtonIndicator;


        private string _Battery;
        public string Battery
        {
            get
            {
                return _Battery;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Battery, value);
            }
        }
        public void OnSelected()
        {
            Logger.Trace("Selected");
            // Refreshes battery display from the client's last reading; debug values are reported
            // as zero.
            this.UpdateBattery(CurrentDeviceClient.Battery, 0, 0);
            // Forcing Visible also resets the tip to the lighting text, overriding any stealth
            // state set earlier by a message.
            this.VisibilityLightControlPanel = Visibility.Visible;
        }

        private ImageSource _BatteryIcon;
        public ImageSource BatteryIcon
        {
            get { return _BatteryIcon; }
            set { this.RaiseAndSetIfChanged(ref _BatteryIcon, value); }
        }

        private string _BatteryDebug;
        public string BatteryDebug
        {
            get { return _BatteryDebug; }
            set { this.RaiseAndSetIfChanged(ref _BatteryDebug, value); }
        }

        public ProfileViewModel(ProfileRaw profile_raw, IDeviceProfileModelKeyboardMouseClient client, PrimitiveDevice device, int profile_device_index)
            : base(client as DeviceClient)
        {
            Device = device;
            Device_Path = device;

            // A true "deviceMode" means wired; IsWirelessMode is its negation.
            IsWireMode = device.Extra["deviceMode"].ToObject<bool>();
            IsWirelessMode = !IsWireMode;

            ProfileName = profile_raw.ProfileName;
            ProfileRaw = profile_raw;
            // Profile must exist before the lines below, since Fill, the initial field loads and
            // every subscription go through it.
            Profile = new Profile(client as DeviceClient, profile_raw, profile_device_index);

            ButtonIndicator = new List<CircularIndicatorViewModel>() {
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
            };

            // Initialize indicator view & configurator view.
            var Fill = new Action<IList<KeyLayoutButtonViewModel>>(key_button_lists =>
            {
                // Fill rebuilds the given list from scratch. For each mouse layout location it
                // looks up the key matrix entry with the same Offset; locations with no such entry
                // are skipped.
                var keyboard_layout = MG622ALayoutKeyboard.KeyMatrix;
                var mouse_layout = Mouse8.Locations;

                key_button_lists.Clear();

                var keys = Profile.DeviceMatrix;
                int ix = 0;
                foreach (var location in mouse_layout)
                {
                    var key = keyboard_layout.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null)
                    {
                        // Picks the DeviceMatrix entry whose DefaultAction is a MouseButtonAction
                        // equal to the key's MouseButtonAction. If no entry matches, key_action is
                        // null and is passed on as null.
                        var key_action = keys.FirstOrDefault(x =>
                        {
                            if (x.DefaultAction is MouseButtonAction mba)
                                if (key.KeyAction is MouseButtonAction ma)
                                    return mba.Equals(ma);
                            return false;
                        });

                        // Only rectangle locations become buttons, and only they advance ix, so
                        // ButtonIndicator must have at least as many entries as such locations.
                        if (location is KeyLayoutRectLocation kll)
                        {
                            var button_view_model = new KeyLayoutButtonViewModel(kll,
                                key_action,
                                false,
                                client,
                                db => client.GenerateKeyActionContextMenu(db),
                                true, false, ButtonIndicator[ix], ButtonIndicator);
                            ix++;
                            key_button_lists.Add(button_view_model);
                        }

                        // Logged for every matched location, including ones that were not
                        // rectangles. Placeholder {2} is the key's Offset and {1} its action name.
                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }
            });

            // KeyLayoutViewModel receives Fill as the routine that populates its button list.
            KeyActionViewModel = new KeyLayoutViewModel(Fill, Device);

            // Set through the property, not the field, so the initial tip text is filled in as
            // well.
            VisibilityLightControlPanel = Visibility.Visible;

            // Channel 0 state is loaded into the fields directly, which avoids the setters and
            // their calls back into Profile. GetColor is called here with true, while the effect
            // setters pass false.
            _LightingEffect0 = Profile.LightingChannelParam.GetEffect(0);
            _VisibilityColor0 = Profile.LightingChannelParam.GetVisibility(0, _LightingEffect0);
            _VisibilityColor0Alt = Profile.LightingChannelParam.GetVisibilityAlt(0, _LightingEffect0);
            _Color0 = Profile.LightingChannelParam.GetColor(0, _LightingEffect0, true);
            _Color0Alt = Profile.LightingChannelParam.GetColorAlt(0, _LightingEffect0, true);
            _VisibilityFrequency = Profile.LightingChannelParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;

            _Frequency = Profile.GetLightingSpeed();
            _ChargeBatteryMode = Profile.GetChargeBatteryMode();

            // Opens a modal color picker owned by the main window and seeded with the current
            // color. Only a result of true assigns the color through the property, which forwards
            // it to Profile; a cancelled or closed dialog changes nothing.
            CommandColor0 = ReactiveCommand.Create(() => {
                var d = new Galbetor.UI.ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = Color0
                };
                var result = d.ShowDialog();
                if (result == true)
                {
                    Color0 = d.SelectedColor;
                }
            });
            CommandColor0Alt = ReactiveCommand.Create(() => {
                var d = new Galbetor.UI.ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = Color0Alt
                };
                var result = d.ShowDialog();
                if (result == true)
                {
                    Color0Alt = d.SelectedColor;
                }
            });

            // DPI slots and the active index are loaded into fields without notification, so
            // Profile is not written back during construction.
            _DPI0 = Profile.GetDPIOptionX(0);
            _DPI1 = Profile.GetDPIOptionX(1);
            _DPI2 = Profile.GetDPIOptionX(2);
            _DPI3 = Profile.GetDPIOptionX(3);
            _DPI4 = Profile.GetDPIOptionX(4);
            _DPIActiveIndex = Profile.PerformanceCurrentDPI;

            // The add command is enabled while DPILevel is below 5 and the remove command while it
            // is above 1. The checks inside the actions repeat these bounds for direct execution.
            var canAddDPILevel = this.WhenAnyValue(x => x.DPILevel, v => v < 5);
            CommandPerformanceAddLevel = ReactiveCommand.Create(() => {
                if (DPILevel < 5)
                    DPILevel += 1;
            }, canAddDPILevel);
            var canRemoveDPILevel = this.WhenAnyValue(x => x.DPILevel, v => v > 1);
            CommandPerformanceRemoveLevel = ReactiveCommand.Create(() => {
                if (DPILevel > 1)
                    DPILevel -= 1;
            }, canRemoveDPILevel);
            // _DPILevel is assigned after the commands were built, so the RaisePropertyChanged
            // below is what lets WhenAnyValue see the loaded count and refresh both commands'
            // enabled state.
            _DPILevel = Profile.GetPerformanceOptionsCount();
            this.RaisePropertyChanged("DPILevel");

            _ReportRate = Profile.GetReportRate();
            _ReportRate_W = Profile.GetReportRate_W();

            // The bus is resolved with the device path as its contract, so these subscriptions
            // hear only this device's messages.
            var messageBus = Splat.Locator.Current.GetService<MessageBus>(Device.DevicePath);

            // On a profile index change, the payload's profile_index is written into the active
            // DPI field. The byte cast keeps its low 8 bits. Profile is updated through the
            // WithoutNotifiyDevice variant, not through the DPIActiveIndex setter.
            messageBus.Listen<(IRoutableDeviceProfile profile, int profile_index, int performance_option_index, int active_dpi_index)>("OnCurrentProfileIndexChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.profile.Detail == this)
                    {
                        _DPIActiveIndex = (byte)param.profile_index;
                        this.RaisePropertyChanged("DPIActiveIndex");
                        Profile.SetPerformanceActiveIndexWithoutNotifiyDevice(param.profile_index);
                    }
                })
                .DisposeWith(Disposables);
            // A nonzero is_stealth_enable shows the lighting panel and zero hides it; the property
            // setter also swaps the tip text.
            messageBus.Listen<(IRoutableDeviceProfile profile, int is_stealth_enable)>("OnCurrentProfileStealthChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if(param.profile.Detail == this)
                    {
                        var visiblity = (param.is_stealth_enable != 0);
                        this.VisibilityLightControlPanel = (visiblity ? Visibility.Visible : Visibility.Hidden);
                    }
                })
                .DisposeWith(Disposables);

            // Shown until the first battery update arrives; after a zero reading the text is empty
            // instead.
            _Battery = "N/A";
            messageBus.Listen<(IRoutableDeviceProfile profile, int read_battery, int debug_voltage, int debug_percent)>("OnBatteryChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    // Unlike the other handlers, this one checks for a null profile before reading
                    // Detail.
                    if(param.profile != null && param.profile.Detail == this)
                    {
                        UpdateBattery(param.read_battery, param.debug_voltage, param.debug_percent);
                    }
                })
                .DisposeWith(Disposables);

            // Not filtered by profile, so every profile view model on this device's bus receives
            // the firmware check.
            messageBus.Listen<(bool _fwCHECK, int _fwBuild)>("OnFwCheck")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if ((param._fwCHECK == true) && (Fw_Msg != null))
                    {
                        Fw_Msg();
                    }
                })
                .DisposeWith(Disposables);

            // No ObserveOn here, so the handler runs on the publishing thread. It only updates
            // Profile and sets no bound property.
            messageBus.Listen<(IRoutableDeviceProfile profile, IDeviceButtonAction button, Galbetor.UI.KeyAction.Interface.IBareButtonAction action)>("ProfileChangeKeyAction")
                .Subscribe(param =>
                {
                    if (param.profile.Detail == this)
                    {
                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.button.DefaultAction.Name, param.action.Name, param.profile.ProfileName);
                        Profile.SetAction(param.button, param.action);
                    }
                })
                .DisposeWith(Disposables);
        }

        private void UpdateBattery(int read_battery, int debug_voltage, int debug_percent)
        {
            // The debug text is refreshed on every call, even when the level is zero.
            BatteryDebug = string.Format("({0}, {1})", debug_voltage, debug_percent);
            int battery_level = read_battery;
            // Clamps the reading to 0..100. For example, 150 becomes 100 and -5 becomes 0.
            if (battery_level > 100) battery_level = 100;
            if (battery_level < 0) battery_level = 0;
            // A zero level clears the icon and the text and stops there.
            if(battery_level == 0)
            {
                BatteryIcon = null;
                Battery = "";
                return;
            }
            Battery = string.Format("{0}%", battery_level);

            // Each band picks a charging icon in wired mode and a plain icon otherwise. 20 is
            // inclusive, so it lands in the first band, and 99 lands in the last band before full.
            if (battery_level <= BATTERY_STEP_1)
            {
                if(IsWireMode)
                {
                    BatteryIcon = new BitmapImage(new Uri("Media\\battery\\charge1120.png", UriKind.Relative));
                }
                else
                {
                    BatteryIcon = new BitmapImage(new Uri("Media\\battery\\1120.png", UriKind.Relative));
                }
            }
            else if (battery_level <= BATTERY_STEP_2)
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
            else if (battery_level <= BATTERY_STEP_3)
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
            else if (battery_level <= BATTERY_STEP_4)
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
            else if (battery_level <= BATTERY_STEP_5)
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
                // Reached only at exactly 100 after clamping. It uses the same full icon in both
                // modes.
                BatteryIcon = new BitmapImage(new Uri("Media\\battery\\100.png", UriKind.Relative));
                // Produces the same "100%" text as above; the extra argument is not referenced by
                // the format.
                Battery = string.Format("{0}%", battery_level, 0);
            }
        }
    }
}

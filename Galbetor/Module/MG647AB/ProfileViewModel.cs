/*
 * Presents one stored profile of the MG647AB mouse to the UI as bindable properties and commands
 * backed by a Protocol.Profile. The constructor builds the Profile first, then copies its current
 * values straight into backing fields so that loading does not call any setter that writes to
 * Profile. After that, most setters raise change notifications and forward the new value to a
 * matching Profile.Set method. The constructor also subscribes to a MessageBus found by the device
 * path; messages whose profile's Detail is this instance update backing fields directly and raise
 * notifications. Those subscriptions are added to Disposables.
 */
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG647AB.Protocol;
using Galbetor.Module.MG647AB.Protocol.Layout.Mutation;
using Galbetor.UI.Indicator;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using Legion.Haller;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using Galbetor.UI;
using Galbetor.UI.Navigation;
using System.Windows.Media;

namespace Galbetor.Module.MG647AB
{
    /// <summary>
    /// View model for a single profile; the device client passed to the constructor is cast to
    /// DeviceClient for both the base class and the Profile.
    /// </summary>
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        /// <summary>
        /// Used to trace key layout building and key action changes.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds the device passed to the constructor; its DevicePath is the key for looking up the
        /// MessageBus.
        /// </summary>
        protected Service.PrimitiveDevice Device { get; }
        /// <summary>
        /// Holds the same object as Device.
        /// </summary>
        public Service.PrimitiveDevice Device_Path { get; }
        // Private data
        public Protocol.Profile Profile { get; }
        /// <summary>
        /// The raw profile the Profile was built from; its ProfileName is copied into ProfileName.
        /// </summary>
        public ProfileRaw ProfileRaw { get; }
        /// <summary>
        /// Set from the third item of each OnFwVersion message for this profile.
        /// </summary>
        public bool isFwUpdate { get; set; }

        /// <summary>
        /// Built in the constructor from the init1 callback; the six-item ProfileChangeKeyAction
        /// handler renames entries of its KeyLayoutButtonViewModels by index.
        /// </summary>
        public KeyLayoutViewModel KeyActionViewModel { get; internal set; }

        // FwVersion
        private string _FwVersion;
        /// <summary>
        /// Written only through the backing field by the OnFwVersion handler, which then raises the
        /// notification itself.
        /// </summary>
        public string FwVersion
        {
            get
            {
                return _FwVersion;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _FwVersion, value);
            }
        }

        // CutoffHeighty
        private int _CutoffHeighty;
        /// <summary>
        /// Reads as the cutoff height stored in the profile and written back to it.
        /// </summary>
        public int CutoffHeighty
        {
            get
            {
                return _CutoffHeighty;
            }
            set
            {
                // Profile is written before the change check, so it gets the value even when it
                // equals the current one.
                Profile.SetCutoffHeight(value);
                this.RaiseAndSetIfChanged(ref _CutoffHeighty, value);
            }
        }

        // Surface start status
        private bool _SurfaceStartIsEnabled;
        /// <summary>
        /// Set only by SetSurfaceStatus; true only for surface option 2.
        /// </summary>
        public bool SurfaceStartIsEnabled
        {
            get
            {
                return _SurfaceStartIsEnabled;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _SurfaceStartIsEnabled, value);
            }
        }

        // Surface height status
        private bool _SurfaceHeightIsEnabled;
        /// <summary>
        /// Set only by SetSurfaceStatus; true for surface options 1 and 2.
        /// </summary>
        public bool SurfaceHeightIsEnabled
        {
            get
            {
                return _SurfaceHeightIsEnabled;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _SurfaceHeightIsEnabled, value);
            }
        }

        // HeightValue
        private string _HeightValue;
        /// <summary>
        /// Only stores and notifies; SetHeightValue does not assign it.
        /// </summary>
        public string HeightValue
        {
            get
            {
                return _HeightValue;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _HeightValue, value);
            }
        }


        /// <summary>
        /// Returns a label from a three-entry table using a 1-based index: 1 gives "0.7mm" and 3
        /// gives "2.0mm". Any value outside 1..3, such as 0 or 4, leaves res empty and returns just
        /// "mm".
        /// </summary>
        public string SetHeightValue(int val)
        {
            string res = "";
            string[] heightArray = { "0.7", "1.0", "2.0" };
            if (val >= 1 && val <= heightArray.Length)
            {
                res = heightArray[val - 1];
            }
            return res + "mm";
        }

        // LightingTip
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

        #region DPI Performance

        // DPIActiveIndex, 0-4, 1~5
        private int _DPIActiveIndex;
        /// <summary>
        /// Zero-based index of the active DPI stage. Changes made here are sent with
        /// SetPerformanceActiveIndex. Changes reported by the device go through the bus handler,
        /// which uses SetPerformanceActiveIndexWithoutNotifiyDevice instead.
        /// </summary>
        public int DPIActiveIndex
        {
            get
            {
                return _DPIActiveIndex;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _DPIActiveIndex, value);
                Profile.SetPerformanceActiveIndex(value);
            }
        }

        // DPI0
        private int _DPI0;
        /// <summary>
        /// DPI0 to DPI4 map to slots 0 to 4 of Profile.SetDPIOptionX.
        /// </summary>
        public int DPI0
        {
            get
            {
                return _DPI0;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI0, value);
                Profile.SetDPIOptionX(0, value);
            }
        }

        // DPI1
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

        // DPI2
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

        // DPI3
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

        // DPI4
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

        // Counter, 1-5
        private int _DPILevel;
        /// <summary>
        /// Number of enabled DPI stages, kept between 1 and 5 by the add and remove commands.
        /// </summary>
        public int DPILevel
        {
            get
            {
                return _DPILevel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _DPILevel, value);

                // Keeps the active index inside the enabled stages. If the active index is 3 and
                // the level drops to 3, then 3 <= 3 and the active index becomes 2. This goes
                // through the DPIActiveIndex setter, so Profile receives the new active index
                // before the new count.
                if (_DPILevel <= DPIActiveIndex)
                {
                    DPIActiveIndex = _DPILevel - 1;
                }
                Profile.SetPerformanceOptionsCount(value);
            }
        }

        /// <summary>
        /// Both commands are enabled by the canExecute observables built in the constructor: add
        /// while DPILevel &lt; 5, remove while DPILevel &gt; 1.
        /// </summary>
        public readonly ReactiveCommand<Unit, Unit> CommandPerformanceAddLevel;
        public readonly ReactiveCommand<Unit, Unit> CommandPerformanceRemoveLevel;

        #endregion
        /// <summary>
        /// True unless the device path contains "_Attach_"; chooses the charging battery icons.
        /// </summary>
        public bool IsWireMode { get; set; }

        // IsWirelessMode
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

        // ReportRate
        private int _ReportRate;
        public int ReportRate
        {
            get
            {
                return _ReportRate;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ReportRate, value);
                Profile.SetReportRate(value);
                // Picks the saved button rate for this report rate at index |value - 4|: 4 maps to
                // 0, 1 to 3 and 6 to 2. An index outside the array throws
                // IndexOutOfRangeException. ReportRate is already updated here, so the
                // ButtonReportRate setter writes back to the same slot.
                ButtonReportRate = ButtonReportRate_list[Math.Abs(value - 4)];
            }
        }

        /// <summary>
        /// Backing field for ButtonReportRate.
        /// </summary>
        private int _ButtonReportRate;
        /// <summary>
        /// Button report rate for the current report rate.
        /// </summary>
        public int ButtonReportRate
        {
            get
            {
                return _ButtonReportRate;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ButtonReportRate, value);
                Profile.SetButtonReportRate(value);
                // Saves the choice into the slot for the current report rate, so it comes back
                // when that rate is selected again. The byte cast keeps only the low 8 bits, so
                // 256 is stored as 0.
                ButtonReportRate_list[Math.Abs(ReportRate - 4)] = (byte)value;
            }
        }
        private byte[] _ButtonReportRate_list;
        /// <summary>
        /// Only replacing the whole array raises a notification; writes to its elements, as in
        /// ButtonReportRate, do not.
        /// </summary>
        public byte[] ButtonReportRate_list
        {
            get
            {
                return _ButtonReportRate_list;
            }
            set => this.RaiseAndSetIfChanged(ref _ButtonReportRate_list, value);
        }

        // TriangleIndex
        private int _TriangleIndex;
        /// <summary>
        /// Forwards to Profile.SetTriangleIndex after the change check.
        /// </summary>
        public int TriangleIndex
        {
            get
            {
                return _TriangleIndex;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _TriangleIndex, value);
                Profile.SetTriangleIndex(value);
            }
        }

        // PowerPolicyMode
        private int _PowerPolicyMode;
        /// <summary>
        /// Forwards to Profile.SetPowerPolicyMode after the change check.
        /// </summary>
        public int PowerPolicyMode
        {
            get
            {
                return _PowerPolicyMode;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _PowerPolicyMode, value);
                Profile.SetPowerPolicyMode(value);
            }
        }




        // XYAxisSet
        private int _XYAxisSet;
        /// <summary>
        /// Sent to the profile as the movement angle; XYAxisVal is not refreshed when this changes.
        /// </summary>
        public int XYAxisSet
        {
            get
            {
                return _XYAxisSet;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _XYAxisSet, value);
                Profile.SetMovementAngle(value);
            }
        }

        // XYAxisVal
        private string _XYAxisVal;
        /// <summary>
        /// Text copy of XYAxisSet taken at construction; setting it does not write to Profile.
        /// </summary>
        public string XYAxisVal
        {
            get
            {
                return _XYAxisVal;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _XYAxisVal, value);

            }
        }

        // XYAxisSourceIndex
        private int _XYAxisSourceIndex;
        /// <summary>
        /// Forwards to Profile.SetXYAxisSourceIndex after the change check.
        /// </summary>
        public int XYAxisSourceIndex
        {
            get
            {
                return _XYAxisSourceIndex;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _XYAxisSourceIndex, value);
                Profile.SetXYAxisSourceIndex(value);
            }
        }

        // Triangle command
        public readonly ReactiveCommand<Unit, Unit> CommandStartTuning;
        private int[] _SurfaceValue;
        /// <summary>
        /// Assignments from bindings are ignored. The value changes only when the
        /// OnSurfaceTuningResult handler re-reads it from Profile.
        /// </summary>
        public int[] SurfaceValue
        {
            get
            {
                return _SurfaceValue;

        }
            set
            {
            }
        }

        // SurfaceOption
        private int _SurfaceOption;
        /// <summary>
        /// Writes the option to Profile, then updates which surface controls are enabled.
        /// </summary>
        public int SurfaceOption
        {
            get
            {
                return _SurfaceOption;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _SurfaceOption, value);
                Profile.SetSurfaceOption(value);
                SetSurfaceStatus(value);
            }
        }
        /// <summary>
        /// Maps a surface option to the two enable flags; any value other than 0, 1 or 2 leaves
        /// them as they are.
        /// </summary>
        private void SetSurfaceStatus(int value)
        {
            switch (value)
            {
                case 0:  // Auto
                    // Option 0 forces the cutoff height to 1 through its setter, which also writes
                    // to Profile. The guard avoids a repeat write when it is already 1.
                    if (CutoffHeighty != 1)
                    {
                        CutoffHeighty = 1;
                    }
                    SurfaceStartIsEnabled = false;
                    SurfaceHeightIsEnabled = false;
                    break;
                case 1:  // Custom
                    SurfaceStartIsEnabled = false;
                    SurfaceHeightIsEnabled = true;
                    break;
                case 2:  // Surface Tune
                    SurfaceStartIsEnabled = true;
                    SurfaceHeightIsEnabled = true;
                    break;
                default:
                    
                    break;
            }
        }

        // Battery
        public List<CircularIndicatorViewModel> ButtonIndicator;
        /// <summary>
        /// Eight indicators, given one per rect button in layout order by init1; each button also
        /// gets the whole list.
        /// </summary>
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

        // Battery Debug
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
        /// <summary>
        /// Shows the raw voltage and percent, before clamping.
        /// </summary>
        public string BatteryDebug
        {
            get
            {
                return _BatteryDebug;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _BatteryDebug, value);
            }
        }

        /// <summary>
        /// Shows only debug_percent, clamped to 0..100; 0 clears the icon and text. Each band of 20
        /// percent has an icon, with a charge variant in wire mode. For example, 35 gives "35%" and
        /// the 3140 icon, or charge3140 when wired. Only 100 uses the 100 icon in both modes.
        /// </summary>
        private void UpdateBattery(int read_battery,int debug_voltage,int debug_percent)
        {
            BatteryDebug = $"({ debug_voltage}, {debug_percent})";

            int precent = debug_percent;
            if (precent > 100)
                precent = 100;
            if (precent < 0)
                precent = 0;
            if (precent == 0)
            {
                BatteryIcon = null;
                Battery = "";
                return;
            }


            Battery = $"{precent}%";

            if (precent <= 20)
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
            else if (precent <= 40)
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
            else if (precent <= 60)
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
            else if (precent <= 80)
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
            else if (precent <= 99)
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
                BatteryIcon = new BitmapImage(new Uri("Media\\battery\\100.png", UriKind.Relative));
                Battery = $"{precent}%";
            }

            return;
        }

        int seelpSec = 65535;

        /// <summary>
        /// Raised when an OnFwCheck message carries true.
        /// </summary>
        public event Fw_Msg_Event Fw_Msg;
        public delegate void Fw_Msg_Event();

        /// <summary>
        /// Order matters: Profile must exist before any setter runs, and the backing fields are
        /// filled before the commands and bus handlers are set up.
        /// </summary>
        public ProfileViewModel(ProfileRaw profile_raw, IDeviceProfileModelKeyboardMouseClient client, Service.PrimitiveDevice device, int profile_device_index) : base(client as DeviceClient)
        {
            this.Device = device;
            this.Device_Path = device;
            IsWireMode = true;
            // A path containing "_Attach_" is treated as wireless; any other path as wired.
            if (device.DevicePath.Contains("_Attach_"))
                IsWireMode = false;
            IsWirelessMode = !IsWireMode;
            this.ProfileName = profile_raw.ProfileName;
            this.ProfileRaw = profile_raw;

            // Every setter that forwards to Profile depends on this instance.
            Profile = new Protocol.Profile(client as DeviceClient, profile_raw, profile_device_index);
            ButtonIndicator = new List<CircularIndicatorViewModel>()
            {
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(),
            };

            #region KeyAction
            // Rebuilds the button list: for each location of Mouse6, it finds the key with the
            // same Offset. It then finds the device matrix entry whose DefaultAction equals that
            // key's MouseButtonAction; deviceKey is null when none matches. Only rect locations
            // produce buttons, each taking the next of the eight indicators. A ninth rect location
            // would make the list index throw ArgumentOutOfRangeException.
            Action<IList<KeyLayoutButtonViewModel>> init1 = key_button_lists =>
                {

                    var keys = MG647ABLayoutKeyboard.KeyMatrix;
                    var pos = Mouse6.Locations;

                    // Clearing first lets the callback run again without duplicating buttons.
                    key_button_lists.Clear();
                    var mouseKeyboard = Profile.DeviceMatrix;
                    int indicatorIndex = 0;
                    foreach (var location in pos)
                    {
                        var key = keys.FirstOrDefault(x => x.Offset == location.Offset);
                        if (key != null)
                        {
                            var deviceKey = mouseKeyboard.FirstOrDefault(x =>
                            {
                                if (x.DefaultAction is MouseButtonAction backingDefault && key.KeyAction is MouseButtonAction backingKey)
                                    return backingDefault.Equals(backingKey);
                                return false;
                            });

                            if (location is KeyLayoutRectLocation backing)
                            {
                                var vm = new KeyLayoutButtonViewModel(backing, deviceKey, false, client, db => client.GenerateKeyActionContextMenu(db), true
                                    ,false,ButtonIndicator[indicatorIndex], ButtonIndicator);
                                indicatorIndex++;
                                // Buttons showing the generic multiple-key name get a
                                // profile-specific name from GetKeyMultipleName by offset index.
                                if (vm.KeyName == Internationalization.FindString("sytemex.Mouse.KeyMultiple"))
                                    vm.KeyName = Profile.GetKeyMultipleName(vm.OffsetIndex,vm.KeyName);
                                key_button_lists.Add(vm);
                            }
                            // Traced for every matched key, including locations that produced no
                            // button.
                            Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                        }
                    }
                };

            // The layout view model gets init1 and the device, and uses them to fill its buttons.
            KeyActionViewModel = new KeyLayoutViewModel(init1, Device);
            #endregion

            #region Config Binding init

            //init
            _PowerPolicyMode = Profile.GetPowerPolicyMode();
            // Backing fields are assigned directly so that loading does not write the values back
            // to Profile through the setters.
            _XYAxisSet = Profile.GetMovementAngle();
            _XYAxisVal = _XYAxisSet.ToString();
            _XYAxisSourceIndex = Profile.GetXYAxisSourceIndex();
            _TriangleIndex = Profile.GetTriangleIndex();
            _CutoffHeighty = Profile.GetCutoffHeight();
            _SurfaceValue = Profile.GetSurfaceValue();
            _SurfaceOption = Profile.GetSurfaceOption();
            // Called by hand because the SurfaceOption setter was bypassed. For option 0 with a
            // cutoff height other than 1, this still writes 1 to Profile through CutoffHeighty.
            SetSurfaceStatus(_SurfaceOption);

            _DPI0 = Profile.GetDPIOptionX(0);
            _DPI1 = Profile.GetDPIOptionX(1);
            _DPI2 = Profile.GetDPIOptionX(2);
            _DPI3 = Profile.GetDPIOptionX(3);
            _DPI4 = Profile.GetDPIOptionX(4);

            // Read from Profile's PerformanceCurrentDPI property rather than a Get method.
            _DPIActiveIndex = Profile.PerformanceCurrentDPI;

            _ReportRate = Profile.GetReportRate();
            // Loaded from its own getter, not looked up in the list by report rate.
            _ButtonReportRate = Profile.GetButtonReportRate_index();
            _ButtonReportRate_list = Profile.GetButtonReportRate();

            // Both observables are created while _DPILevel is still 0, so they start from that
            // value.
            var canAdvanceChange = this.WhenAnyValue(
                x => x.DPILevel,
                v => v < 5);
            CommandPerformanceAddLevel = ReactiveCommand.Create(() =>
            {
                // Repeats the canExecute check.
                if (DPILevel < 5)
                {
                    DPILevel += 1;
                }
            }, canAdvanceChange);

            var canRegressChange = this.WhenAnyValue(
                x => x.DPILevel,
                v => v > 1);
            CommandPerformanceRemoveLevel = ReactiveCommand.Create(() =>
            {
                if (DPILevel > 1)
                    DPILevel -= 1;
            }, canRegressChange);

            //DPI
            _DPILevel = Profile.GetPerformanceOptionsCount();
            // DPILevel is loaded after the commands exist, so raising the change pushes the loaded
            // count to the canExecute observables and the UI.
            this.RaisePropertyChanged(nameof(DPILevel));
           
           
            // Sends a fixed five-byte tuning request; the measured values come back later as
            // OnSurfaceTuningResult.
            CommandStartTuning = ReactiveCommand.Create(() =>
            {
                Byte[] Byte_stream = { 01, 02, 00, 00, 00 };
                // The bus is looked up on each run by the device path, the same key used for
                // tunBus.
                var bus = Splat.Locator.Current.GetService<MessageBus>(Device.DevicePath);

                bus.SendMessage(Byte_stream, "WriteSurfaceTunningCommand");
            });

            MessageBus tunBus = Splat.Locator.Current.GetService<MessageBus>(Device.DevicePath);
            // Each handler is marshalled to the UI thread and acts only when the message's profile
            // Detail is this instance.
            tunBus.Listen<(IRoutableDeviceProfile, int, int, int)>("OnCurrentProfileIndexChanged").ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                (param) =>
                {
                    if (param.Item1.Detail == this)
                    {
                        // Writes the field and raises the notification by hand instead of using
                        // the setter, so SetPerformanceActiveIndex is not called. The byte cast
                        // keeps the low 8 bits.
                        this._DPIActiveIndex = (byte)param.Item2;
                        this.RaisePropertyChanged(nameof(DPIActiveIndex));
                        Profile.SetPerformanceActiveIndexWithoutNotifiyDevice(param.Item2);
                    }
                }
            ).DisposeWith(Disposables);

            // Updates both rates without their setters, so neither is written back to Profile. The
            // button rate is taken with the same |rate - 4| rule: rate 2 reads slot 2.
            tunBus.Listen<(IRoutableDeviceProfile, int)>("OnCurrentReportRateChanged").ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                (param) =>
                {
                    if (param.Item1.Detail == this)
                    {
                        this._ReportRate = (byte)param.Item2;
                        int v = Math.Abs(this._ReportRate - 4);
                        this._ButtonReportRate = this._ButtonReportRate_list[v];
                        this.RaisePropertyChanged(nameof(ReportRate));
                        this.RaisePropertyChanged(nameof(ButtonReportRate));
                        Profile.SetReportRateActiveIndex(param.Item2);
                    }
                }
            ).DisposeWith(Disposables);

            // Shown until the first battery message for this profile arrives.
            this._Battery = "N/A";
            tunBus.Listen<(IRoutableDeviceProfile,int, int, int)>("OnBatteryChanged").ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                (param) =>
                {
                    // A message with no profile is ignored.
                    if (param.Item1 == null)
                        // nothing to do
                        return;
                    if (param.Item1.Detail == this)
                    {
                        UpdateBattery(param.Item2, param.Item3, param.Item4);
                    }
                }
            ).DisposeWith(Disposables);

            // Not filtered by profile, so every instance raises Fw_Msg for a true check, and only
            // if it has handlers.
            tunBus.Listen<(bool,int)>("OnFwCheck").ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                (param) =>
                {
                    if (param.Item1 == true)
                    {
                        if (Fw_Msg != null)
                        {
                            Fw_Msg();
                        }
                    }
                }
            ).DisposeWith(Disposables);

            tunBus.Listen<(IRoutableDeviceProfile, int[])>("OnSurfaceTuningResult").ObserveOn(RxApp.MainThreadScheduler).Subscribe(
               (param) =>
               {
                   // Profile stores the tuning result first, and the shown value is then re-read
                   // from Profile.
                   if (param.Item1.Detail == this)
                   {
                       Profile.SetSurfaceValue(param.Item2);
                       _SurfaceValue = Profile.GetSurfaceValue();

                       this.RaisePropertyChanged(nameof(SurfaceValue));
                   }
               }
           ).DisposeWith(Disposables);

            tunBus.Listen<(IRoutableDeviceProfile, string, bool)>("OnFwVersion").ObserveOn(RxApp.MainThreadScheduler).Subscribe(
               (param) =>
               {
                   if (param.Item1.Detail == this)
                   {
                       // Stores the flag and the version text from the message, then raises the
                       // FwVersion notification.
                       this.isFwUpdate = param.Item3;
                       this._FwVersion = param.Item2;
                       this.RaisePropertyChanged(nameof(FwVersion));
                   }
               }
           ).DisposeWith(Disposables);

            // No ObserveOn here, so this runs on the publisher's thread. Profile.SetAction gets
            // the supplied bytes, and a non-empty name renames the button at the given index.
            tunBus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[], int,string)>("ProfileChangeKeyAction").Subscribe(
                        param =>
                        {
                            if (param.Item1.Detail == this)
                            {
                                Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.Item2.DefaultAction.Name, param.Item3.Name, param.Item1.ProfileName, param.Item4, param.Item5,param.Item6);
                                Profile.SetAction(param.Item2, param.Item3, param.Item4);
                                if (param.Item6.Length > 0)
                                {
                                    KeyActionViewModel.KeyLayoutButtonViewModels[param.Item5].KeyName = param.Item6;
                                }
                            }
                        }
                    ).DisposeWith(Disposables);

            // Same message name with a three-item tuple; the action is set with a zeroed
            // seven-byte buffer and no button is renamed.
            tunBus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction)>("ProfileChangeKeyAction").Subscribe(
                        param =>
                        {
                            if (param.Item1.Detail == this)
                            {
                                Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.Item2.DefaultAction.Name, param.Item3.Name, param.Item1.ProfileName);
                                var profile_data = new byte[7];
                                Profile.SetAction(param.Item2, param.Item3, profile_data);
                            }
                        }
                    ).DisposeWith(Disposables);

            #endregion Config Binding init
        }
    }
}

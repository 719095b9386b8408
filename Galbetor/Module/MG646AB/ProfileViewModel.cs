/*
 * Presents one profile of a mouse-type device as bindable properties, and mirrors each user edit
 * into the wrapped Profile object through the property setters. The constructor loads the initial
 * values straight into the backing fields, builds the key layout from the static key and mouse
 * matrices, and creates the DPI-level and tuning commands. It then subscribes to named messages on
 * the device's MessageBus, keyed by device path. Most handlers act only when the message's profile
 * Detail is this instance. They update fields and raise change notifications themselves, so
 * device-originated changes are not fed back through the setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Splat;
using NLog;
using ReactiveUI;
using Galbetor;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.Navigation;
using Legion.Haller;
using Newtonsoft.Json;
using System.IO;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG646AB.Protocol.Layout.Mutation;
using Galbetor.UI.KeyAction.Mouse;
using System.Windows.Controls.Primitives;
using Galbetor.UI.Indicator;
using Galbetor.Module.MG646AB.Protocol;

namespace Galbetor.Module.MG646AB
{
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        protected PrimitiveDevice Device { get; }
        public PrimitiveDevice Device_Path { get; }
        public Profile Profile { get; }
        public ProfileRaw ProfileRaw { get; }
        /// <summary>
        /// Set only by the OnFwVersion handler, together with FwVersion.
        /// </summary>
        public bool isFwUpdate { get; set; }
        
        public KeyLayoutViewModel KeyActionViewModel { get; internal set; }

        private string _FwVersion;
        public string FwVersion
        {
            get => _FwVersion;
            set => this.RaiseAndSetIfChanged(ref _FwVersion, value);
        }

        private int _CutoffHeighty;
        /// <summary>
        /// The setter calls Profile.SetCutoffHeight before the change check, so assigning the
        /// current value still reaches the profile.
        /// </summary>
        public int CutoffHeighty
        {
            get => _CutoffHeighty;
            set
            {
                Profile.SetCutoffHeight(value);
                this.RaiseAndSetIfChanged(ref _CutoffHeighty, value);
            }
        }

        private bool _SurfaceStartIsEnabled;
        public bool SurfaceStartIsEnabled
        {
            get => _SurfaceStartIsEnabled;
            set => this.RaiseAndSetIfChanged(ref _SurfaceStartIsEnabled, value);
        }
        private bool _SurfaceHeightIsEnabled;
        public bool SurfaceHeightIsEnabled
        {
            get => _SurfaceHeightIsEnabled;
            set => this.RaiseAndSetIfChanged(ref _SurfaceHeightIsEnabled, value);
        }

        private string _HeightValue;
        public string HeightValue
        {
            get => _HeightValue;
            set => this.RaiseAndSetIfChanged(ref _HeightValue, value);
        }

        /// <summary>
        /// val is 1-based into the three-entry table: val 2 gives "1.0mm", and any val above 3
        /// gives just "mm".
        /// </summary>
        public string SetHeightValue(int val)
        {
            string result = "";
            string[] _Height = new string[] { "0.7", "1.0", "2.0" };
            if (val <= _Height.Length)
            {
                result = _Height[val-1];
            }
            return result + "mm";
        }

        private string _LightingTip;
        public string LightingTip
        {
            get => _LightingTip;
            set => this.RaiseAndSetIfChanged(ref _LightingTip, value);
        }

        private int _DPIActiveIndex;
        /// <summary>
        /// Index into the DPI0..DPI4 slots. Setting it notifies bindings first and then calls
        /// Profile.SetPerformanceActiveIndex.
        /// </summary>
        public int DPIActiveIndex
        {
            get => _DPIActiveIndex;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPIActiveIndex, value);
                Profile.SetPerformanceActiveIndex(value);
            }
        }

        /// <summary>
        /// DPI0 through DPI4 each map to one slot of Profile.SetDPIOptionX, indices 0 to 4.
        /// </summary>
        private int _DPI0;
        public int DPI0
        {
            get => _DPI0;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI0, value);
                Profile.SetDPIOptionX(0, value);
            }
        }

        private int _DPI1;
        public int DPI1
        {
            get => _DPI1;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI1, value);
                Profile.SetDPIOptionX(1, value);
            }
        }

        private int _DPI2;
        public int DPI2
        {
            get => _DPI2;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI2, value);
                Profile.SetDPIOptionX(2, value);
            }
        }

        private int _DPI3;
        public int DPI3
        {
            get => _DPI3;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI3, value);
                Profile.SetDPIOptionX(3, value);
            }
        }

        private int _DPI4;
        public int DPI4
        {
            get => _DPI4;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI4, value);
                Profile.SetDPIOptionX(4, value);
            }
        }

        private int _DPILevel;
        /// <summary>
        /// Number of DPI levels in use; the add and remove commands keep it between 1 and 5.
        /// </summary>
        public int DPILevel
        {
            get => _DPILevel;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPILevel, value);
                // Keeps the active index inside the new count: with active index 3 and the level
                // lowered to 3, the index becomes 2. That assignment goes through the
                // DPIActiveIndex setter, so the profile is updated too.
                if (_DPILevel <= DPIActiveIndex)
                {
                    DPIActiveIndex = _DPILevel -1;
                }
                Profile.SetPerformanceOptionsCount(value);
            }
        }
        /// <summary>
        /// Both commands change DPILevel by one. Their can-execute observables are built in the
        /// constructor from DPILevel.
        /// </summary>
        public readonly ReactiveCommand<Unit, Unit> CommandPerformanceAddLevel;
        public readonly ReactiveCommand<Unit, Unit> CommandPerformanceRemoveLevel;

        private bool _IsWirelessMode;
        /// <summary>
        /// True unless the device path contains "_Attach_". It selects the charging or non-charging
        /// battery icon set in UpdateBattery.
        /// </summary>
        public bool IsWireMode { get; set; }
        public bool IsWirelessMode
        {
            get => _IsWirelessMode;
            set => this.RaiseAndSetIfChanged(ref _IsWirelessMode, value);
        }
        
        private int _ReportRate;
        /// <summary>
        /// Also selects the matching entry of ButtonReportRate_list at index |value - 4|. Values 4,
        /// 3, 2, 1 map to slots 0, 1, 2, 3, and value 5 maps to slot 1.
        /// </summary>
        public int ReportRate
        {
            get => _ReportRate;
            set
            {
                this.RaiseAndSetIfChanged(ref _ReportRate, value);
                Profile.SetReportRate(value);
                // This goes through the ButtonReportRate setter, so Profile.SetButtonReportRate is
                // called with the stored value for the new rate.
                ButtonReportRate = ButtonReportRate_list[Math.Abs(value - 4)];
            }
        }

        private int _ButtonReportRate;
        /// <summary>
        /// Stores the chosen value back into the list slot for the current ReportRate, so switching
        /// to another rate and back restores it.
        /// </summary>
        public int ButtonReportRate
        {
            get => _ButtonReportRate;
            set
            {
                this.RaiseAndSetIfChanged(ref _ButtonReportRate, value);
                Profile.SetButtonReportRate(value);
                ButtonReportRate_list[Math.Abs(ReportRate - 4)] = (byte)value;
            }
        }

        /// <summary>
        /// Per-report-rate table of button report rate values, loaded from
        /// Profile.GetButtonReportRate and indexed as described at ReportRate.
        /// </summary>
        private byte[] _ButtonReportRate_list;
        public byte[] ButtonReportRate_list
        {
            get => _ButtonReportRate_list;
            set => this.RaiseAndSetIfChanged(ref _ButtonReportRate_list, value);
        }

        private int _TriangleIndex;
        public int TriangleIndex
        {
            get => _TriangleIndex;
            set
            {
                this.RaiseAndSetIfChanged(ref _TriangleIndex, value);
                Profile.SetTriangleIndex(value);
            }
        }

        private int _PowerPolicyMode;
        public int PowerPolicyMode
        {
            get => _PowerPolicyMode;
            set
            {
                this.RaiseAndSetIfChanged(ref _PowerPolicyMode, value);
                Profile.SetPowerPolicyMode(value);
            }
        }

        private int _XYAxisSet;
        public int XYAxisSet
        {
            get { return _XYAxisSet; }
            set
            {
                this.RaiseAndSetIfChanged(ref _XYAxisSet, value);
                Profile.SetMovementAngle(value);
            }
        }

        private string _XYAxisVal;
        public string XYAxisVal
        {
            get { return _XYAxisVal; }
            set
            {
                this.RaiseAndSetIfChanged(ref _XYAxisVal, value);
            }
        }

        private int _XYAxisSourceIndex = 0;
        public int XYAxisSourceIndex
        {
            get => _XYAxisSourceIndex;
            set
            {
                this.RaiseAndSetIfChanged(ref _XYAxisSourceIndex, value);
                Profile.SetXYAxisSourceIndex(value);
            }
        }
        /// <summary>
        /// Sends a tuning request; the outcome arrives later through the OnSurfaceTuningResult
        /// subscription.
        /// </summary>
        public readonly ReactiveCommand<Unit, Unit> CommandStartTuning;

        private int[] _SurfaceValue;
        public int[] SurfaceValue
        {
            get => _SurfaceValue;
            set
            {
            }
        }

        private int _SurfaceOption;
        /// <summary>
        /// The setter writes the option to the profile and then recomputes which surface controls
        /// are enabled.
        /// </summary>
        public int SurfaceOption
        {
            get => _SurfaceOption;
            set
            {
                this.RaiseAndSetIfChanged(ref _SurfaceOption, value);
                Profile.SetSurfaceOption(value);
                SetSurfaceStatus(value);
            }
        }
        /// <summary>
        /// Maps a surface option to the enabled state of the start and height controls. Disable
        /// also resets CutoffHeighty to 1 through its setter, so the profile is written. Unknown
        /// values leave everything unchanged.
        /// </summary>
        private void SetSurfaceStatus(int value)
        {
            switch (value)
            {
                case (int)SurfaceOptionValue.Disable:
                    // Checked so the profile is only written when the height actually differs.
                    if (CutoffHeighty != 1)
                    {
                        CutoffHeighty = 1;
                    }
                    SurfaceStartIsEnabled = false;
                    SurfaceHeightIsEnabled = false;
                    break;
                case (int)SurfaceOptionValue.StartEnable:
                    SurfaceStartIsEnabled = false;
                    SurfaceHeightIsEnabled = true;
                    break;
                case (int)SurfaceOptionValue.HeightEnable:
                    SurfaceStartIsEnabled = true;
                    SurfaceHeightIsEnabled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// One indicator per layout button, handed out in order by the buttons initializer; the
        /// constructor creates eight.
        /// </summary>
        public List<CircularIndicatorViewModel> ButtonIndicator;

        public delegate void Fw_Msg_Event();
        /// <summary>
        /// Raised by the OnFwCheck handler when the message's flag is true.
        /// </summary>
        public event Fw_Msg_Event Fw_Msg;

        private string _Battery;
        public string Battery
        {
            get => _Battery;
            set => this.RaiseAndSetIfChanged(ref _Battery, value);
        }
        private ImageSource _BatteryIcon;
        public ImageSource BatteryIcon
        {
            get => _BatteryIcon;
            set => this.RaiseAndSetIfChanged(ref _BatteryIcon, value);
        }
        private string _BatteryDebug;
        public string BatteryDebug
        {
            get => _BatteryDebug;
            set => this.RaiseAndSetIfChanged(ref _BatteryDebug, value);
        }

        private int seelpSec = 65535;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The base class receives the client cast to DeviceClient. Profile is built from that same
        /// cast together with the raw profile and the device index.
        /// </summary>
        public ProfileViewModel(ProfileRaw profile_raw,
            IDeviceProfileModelKeyboardMouseClient client,
            PrimitiveDevice device,
            int profile_device_index)
            : base(client as DeviceClient)
        {
            Device = device;
            Device_Path = device;            
            IsWireMode = true;
            // A device path containing "_Attach_" is treated as wireless; IsWirelessMode is always
            // the inverse of IsWireMode.
            if (device.DevicePath.Contains("_Attach_"))
            {
                IsWireMode = false;
            }
            IsWirelessMode = !IsWireMode;

            ProfileName = profile_raw.ProfileName;
            ProfileRaw = profile_raw;
            Profile = new Profile(client as DeviceClient, profile_raw, profile_device_index);
            ButtonIndicator = new List<CircularIndicatorViewModel> {
                new CircularIndicatorViewModel(), new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(), new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(), new CircularIndicatorViewModel(),
                new CircularIndicatorViewModel(), new CircularIndicatorViewModel()
            };

            // Rebuilds the button list from scratch. Each mouse location is matched to a
            // keyboard-matrix key by Offset, and that key's mouse action is then matched to a
            // device button.
            Action<IList<KeyLayoutButtonViewModel>> buttons_initializer = key_button_lists => {
                var KeyMatrix = MG646ABLayoutKeyboard.KeyMatrix;
                var MouseMatrix = Mouse6.Locations;
                key_button_lists.Clear();

                var DeviceMatrix = Profile.DeviceMatrix;
                int count = 0;
                foreach (var location in MouseMatrix)
                {
                    // Locations without a key of the same Offset are skipped entirely, including
                    // the trace log.
                    var key = KeyMatrix.FirstOrDefault(x => x.Offset == location.Offset);

                    if (key != null)
                    {
                        // Picks the first device button whose default action is a
                        // MouseButtonAction equal to the key's. If there is no match, action is
                        // null and the button model is still created.
                        var action = DeviceMatrix.FirstOrDefault((IDeviceButtonAction x) => {
                            if (x.DefaultAction is MouseButtonAction)
                            {
                                if (key.KeyAction is MouseButtonAction)
                                {
                                    return (x.DefaultAction as MouseButtonAction).Equals(key.KeyAction as MouseButtonAction);
                                }
                            }

                            return false;
                        });
                        
                        // Only rectangular locations become buttons; other location types are
                        // logged but get no view model.
                        if (location is KeyLayoutRectLocation)
                        {
                            var location_rect = location as KeyLayoutRectLocation;
                            var button_vm = new KeyLayoutButtonViewModel(
                                location_rect,
                                action,
                                false,
                                client,
                                db => { return client.GenerateKeyActionContextMenu(db); },
                                true,
                                false,
                                ButtonIndicator[count],
                                ButtonIndicator
                            );
                            // count advances only for created buttons, so the indicators are
                            // assigned in the order of the rect locations.
                            count++;
                            // A button showing the localized multi-key name is renamed to the
                            // profile's stored name for its offset index.
                            if (button_vm.KeyName == Internationalization.FindString("sytemex.Mouse.KeyMultiple"))
                            {
                                button_vm.KeyName = Profile.GetKeyMultipleName(button_vm.OffsetIndex, button_vm.KeyName);
                            }
                            key_button_lists.Add(button_vm);
                        }

                        // The format indices are out of order: {0} is the location offset, {1} the
                        // action name and {2} the key offset.
                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}",
                            location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }
            };
            KeyActionViewModel = new KeyLayoutViewModel(buttons_initializer, Device);

            // Loaded into backing fields rather than through the setters, so construction does not
            // call the Profile setters again.
            _PowerPolicyMode = Profile.GetPowerPolicyMode();

            _XYAxisSet = Profile.GetMovementAngle();
            _XYAxisVal = _XYAxisSet.ToString();
            _XYAxisSourceIndex = Profile.GetXYAxisSourceIndex();
            _TriangleIndex = Profile.GetTriangleIndex();

            _CutoffHeighty = Profile.GetCutoffHeight();
            _SurfaceValue = Profile.GetSurfaceValue();
            _SurfaceOption = Profile.GetSurfaceOption();
            // Runs after _CutoffHeighty is loaded. For a disabled option whose stored height is
            // not 1, it writes height 1 to the profile during construction.
            SetSurfaceStatus(_SurfaceOption);

            _DPI0 = Profile.GetDPIOptionX(0);
            _DPI1 = Profile.GetDPIOptionX(1);
            _DPI2 = Profile.GetDPIOptionX(2);
            _DPI3 = Profile.GetDPIOptionX(3);
            _DPI4 = Profile.GetDPIOptionX(4);
            // Only the five slots 0 to 4 are read; PerformanceCurrentDPI supplies the active
            // index.
            _DPIActiveIndex = Profile.PerformanceCurrentDPI;

            _ReportRate = Profile.GetReportRate();
            _ButtonReportRate = Profile.GetButtonReportRate_index();
            _ButtonReportRate_list = Profile.GetButtonReportRate();

            // Both guards repeat the can-execute condition, so a direct Execute call still cannot
            // push DPILevel outside 1 to 5.
            var AddCanExecute = this.WhenAnyValue(x => x.DPILevel, v => v < 5);
            CommandPerformanceAddLevel = ReactiveCommand.Create(() => {
                if (DPILevel < 5)
                {
                    DPILevel += 1;
                }
            }, AddCanExecute);
            var RemoveCanExecute = this.WhenAnyValue(x => x.DPILevel, v => v > 1);
            CommandPerformanceRemoveLevel = ReactiveCommand.Create(() => {
                if (DPILevel > 1)
                {
                    DPILevel -= 1;
                }
            }, RemoveCanExecute);
            // Loaded after the commands exist. While they were created, DPILevel was still 0, so
            // the raise is needed for the can-execute observables to see the real count.
            _DPILevel = Profile.GetPerformanceOptionsCount();
            this.RaisePropertyChanged("DPILevel");

            // The command is posted to the bus registered for this device path under the
            // "WriteSurfaceTunningCommand" name; the bytes are passed as they are.
            CommandStartTuning = ReactiveCommand.Create(() => {
                byte[] cmd = new byte[] { 0x01, 0x02, 0,0,0 };
                Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(cmd, "WriteSurfaceTunningCommand");
            });

            // One bus instance per device path, shared by all profiles of that device; that is why
            // each handler checks Detail against this.
            var MessageBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);
            MessageBus.Listen<(IRoutableDeviceProfile, int, int, int)>("OnCurrentProfileIndexChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param => {
                    if (param.Item1.Detail == this)
                    {
                        // Updates the field and raises the event directly instead of using the
                        // DPIActiveIndex setter, which would call
                        // Profile.SetPerformanceActiveIndex.
                        _DPIActiveIndex = (byte)param.Item2;
                        this.RaisePropertyChanged("DPIActiveIndex");
                        Profile.SetPerformanceActiveIndexWithoutNotifiyDevice(param.Item2);
                    }
                })
                .DisposeWith(Disposables);

            MessageBus.Listen<(IRoutableDeviceProfile, int)>("OnCurrentReportRateChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param => {
                    if (param.Item1.Detail == this)
                    {
                        _ReportRate = (byte)param.Item2;
                        // Uses the same |rate - 4| slot mapping as the ReportRate setter; for
                        // example, rate 2 reads slot 2.
                        var _ButtonReportRate_index = Math.Abs(_ReportRate - 4);
                        _ButtonReportRate = _ButtonReportRate_list[_ButtonReportRate_index];
                        this.RaisePropertyChanged("ReportRate");
                        this.RaisePropertyChanged("ButtonReportRate");
                        // Calls SetReportRateActiveIndex rather than SetReportRate, the call made
                        // by the setter path that handles user edits.
                        Profile.SetReportRateActiveIndex(param.Item2);
                    }
                })
                .DisposeWith(Disposables);

            // Shown until the first battery message for this profile arrives.
            _Battery = "N/A";
            MessageBus.Listen<(IRoutableDeviceProfile, int, int, int)>("OnBatteryChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param => {
                    // Messages without a profile are ignored here, before Detail is read.
                    if (param.Item1 == null)
                    {
                        return;
                    }
                    if (param.Item1.Detail == this)
                    {
                        UpdateBattery(param.Item2, param.Item3, param.Item4);
                    }
                })
                .DisposeWith(Disposables);

            // Not filtered by profile: every instance listening on this device's bus raises Fw_Msg
            // when the flag is true.
            MessageBus.Listen<(bool, int)>("OnFwCheck")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param => {
                    if (param.Item1 == true)
                    {
                        if (Fw_Msg != null)
                        {
                            Fw_Msg();
                        }
                    }
                })
                .DisposeWith(Disposables);
            
            MessageBus.Listen<(IRoutableDeviceProfile, int[])>("OnSurfaceTuningResult")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param => {
                    if (param.Item1.Detail == this)
                    {
                        // The result is stored in the profile first and then read back, so
                        // SurfaceValue shows the profile's form of the data.
                        Profile.SetSurfaceValue(param.Item2);
                        _SurfaceValue = Profile.GetSurfaceValue();
                        this.RaisePropertyChanged("SurfaceValue");
                    }
                })
                .DisposeWith(Disposables);
            
            MessageBus.Listen<(IRoutableDeviceProfile, string, bool)>("OnFwVersion")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param => {
                    if (param.Item1.Detail == this)
                    {
                        isFwUpdate = param.Item3;
                        _FwVersion = param.Item2;
                        this.RaisePropertyChanged("FwVersion");
                    }
                })
                .DisposeWith(Disposables);

            // The two ProfileChangeKeyAction subscriptions share one name but differ in tuple
            // type. Each listener receives only messages of its own tuple shape.
            MessageBus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[], int, string)>("ProfileChangeKeyAction")
                .Subscribe(param => {
                    if (param.Item1.Detail == this)
                    {
                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.Item2.DefaultAction.Name, param.Item3.Name, param.Item1.ProfileName, param.Item4, param.Item5, param.Item6);
                        Profile.SetAction(param.Item2, param.Item3, param.Item4);
                        // A non-empty name in Item6 relabels the layout button at index Item5; an
                        // empty string leaves the label as it is.
                        if(param.Item6.Length > 0)
                        {
                            KeyActionViewModel.KeyLayoutButtonViewModels[param.Item5].KeyName = param.Item6;
                        }                                 
                    }
                })
                .DisposeWith(Disposables);

            MessageBus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction)>("ProfileChangeKeyAction")
                .Subscribe(param => {
                    if (param.Item1.Detail == this)
                    {
                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.Item2.DefaultAction.Name, param.Item3.Name, param.Item1.ProfileName);
                        // Where the longer variant passes the message's bytes, this one passes a
                        // fresh zero-filled seven-byte buffer.
                        byte[] _deletebutton = new byte[7] { 0,0,0,0,0,0,0 };
                        Profile.SetAction(param.Item2, param.Item3, _deletebutton);
                    }
                })
                .DisposeWith(Disposables);
        }


        /// <summary>
        /// Display is driven only by debug_percent, which is clamped to 0..100. The voltage and
        /// percent also appear in BatteryDebug.
        /// </summary>
        private void UpdateBattery(int read_battery, int debug_voltage, int debug_percent)
        {            
            BatteryDebug = String.Format("({0}, {1})", debug_voltage, debug_percent);

            int battery_percent_value = debug_percent;

            if (battery_percent_value > 100)
                battery_percent_value = 100;
            if (battery_percent_value < 0)
                battery_percent_value = 0;

            // A reading of 0, including clamped negative values, clears both the icon and the text
            // instead of showing "0%".
            if (battery_percent_value == 0)
            {
                BatteryIcon = null;
                Battery = "";
            }
            else
            {
                Battery = String.Format("{0}%", battery_percent_value);
                // Bands are upper-inclusive: 20 falls in the first band, 21 in the second, and 55
                // picks the third band and shows "55%". Each band has a charging and a
                // non-charging icon, chosen by IsWireMode.
                if (battery_percent_value <= 20)
                {
                    if (IsWireMode)
                        BatteryIcon = new BitmapImage(new Uri(String.Format("Media\\battery\\charge1120.png"), UriKind.Relative));
                    else
                        BatteryIcon = new BitmapImage(new Uri(String.Format("Media\\battery\\1120.png"), UriKind.Relative));

                }
                else if (battery_percent_value <= 40)
                {
                    if (IsWireMode)
                        BatteryIcon = new BitmapImage(new Uri(String.Format("Media\\battery\\charge3140.png"), UriKind.Relative));
                    else
                        BatteryIcon = new BitmapImage(new Uri(String.Format("Media\\battery\\3140.png"), UriKind.Relative));

                }
                else if (battery_percent_value <= 60)
                {
                    if (IsWireMode)
                        BatteryIcon = new BitmapImage(new Uri(String.Format("Media\\battery\\charge5160.png"), UriKind.Relative));
                    else
                        BatteryIcon = new BitmapImage(new Uri(String.Format("Media\\battery\\5160.png"), UriKind.Relative));

                }
                else if (battery_percent_value <= 80)
                {
                    if (IsWireMode)
                        BatteryIcon = new BitmapImage(new Uri(String.Format("Media\\battery\\charge7180.png"), UriKind.Relative));
                    else
                        BatteryIcon = new BitmapImage(new Uri(String.Format("Media\\battery\\7180.png"), UriKind.Relative));

                }
                else if (battery_percent_value <= 99)
                {
                    if (IsWireMode)
                        BatteryIcon = new BitmapImage(new Uri(String.Format("Media\\battery\\charge9199.png"), UriKind.Relative));
                    else
                        BatteryIcon = new BitmapImage(new Uri(String.Format("Media\\battery\\9199.png"), UriKind.Relative));

                }
                else
                {
                    // At exactly 100 the same icon is used in both modes.
                    BatteryIcon = new BitmapImage(new Uri(String.Format("Media\\battery\\100.png"), UriKind.Relative));
                    Battery = String.Format("{0}%", battery_percent_value, 0);

                }
            }
        }
    }
}

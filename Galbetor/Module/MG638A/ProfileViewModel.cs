/*
 * A view model for one device profile of a mouse. It exposes lighting, DPI levels, report rates,
 * surface cutoff height, battery state and the button layout to data binding, and it passes each
 * edit to the Protocol Profile built in the constructor. The constructor loads backing fields
 * straight from that Profile, so loading raises no change notifications and writes nothing back;
 * later property sets push new values through Profile methods. It also subscribes to the
 * per-device MessageBus for profile-index, stealth, battery, firmware-check, surface-tuning and
 * key-action messages, and those subscriptions are disposed with Disposables.
 */
using Legion.Haller;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG638A.Protocol;
using Galbetor.Module.MG638A.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using Galbetor.UI.Macro;
using Galbetor.UI.Navigation;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using Galbetor.UI.Indicator;
using Galbetor.UI.KeyAction.Interface;

namespace Galbetor.Module.MG638A
{
    /// <summary>
    /// Derives from the keyboard/mouse profile base with DeviceClient as the client type;
    /// CurrentDeviceClient and Disposables used below come from that base.
    /// </summary>
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Device and Device_Path are both assigned the same PrimitiveDevice instance in the
        /// constructor; Device.DevicePath selects the MessageBus.
        /// </summary>
        protected PrimitiveDevice Device { get; }

        public PrimitiveDevice Device_Path { get; }

        /// <summary>
        /// Built from ProfileRaw, the client and the profile's device index; every setter that
        /// changes device settings goes through this object.
        /// </summary>
        public Galbetor.Module.MG638A.Protocol.Profile Profile { get; }

        public ProfileRaw ProfileRaw { get; }

        public KeyLayoutViewModel KeyActionViewModel { get; internal set; }


        private Color _Color0;

        /// <summary>
        /// Primary color of lighting channel 0, shown and edited only while the current effect
        /// makes it visible.
        /// </summary>
        public Color Color0
        {
            get
            {
                return _Color0;
            }
            set
            {
                // Profile is written before the field is stored, so the write happens even when
                // the value is unchanged; the alternate color is read from its property so it
                // keeps its current value.
                Profile.SetLightingEffect(0, _LightingEffect0, value, Color0Alt, _Frequency);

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
                // Mirrors Color0: the new alternate color is sent together with the current
                // primary color, effect and frequency.
                Profile.SetLightingEffect(0, _LightingEffect0, Color0, value, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color0Alt, value);
            }
        }

        private int _LightingEffect0;

        /// <summary>
        /// Effect number of lighting channel 0; changing it also replaces both colors and the
        /// visibility of the related pickers.
        /// </summary>
        public int LightingEffect0
        {
            get { return _LightingEffect0; }
            set
            {
                // The color fields are set directly rather than through Color0/Color0Alt, because
                // those setters would call SetLightingEffect with the old effect; the flag passed
                // here is false, while the constructor passes true.
                _Color0 = Profile.LightingChannelParam.GetColor(0, value, false);
                _Color0Alt = Profile.LightingChannelParam.GetColorAlt(0, value, false);

                Profile.SetLightingEffect(0, value, _Color0, _Color0Alt, _Frequency);

                VisibilityColor0 = Profile.LightingChannelParam.GetVisibility(0, value);
                VisibilityColor0Alt = Profile.LightingChannelParam.GetVisibilityAlt(0, value);
                // Frequency visibility depends on LightingChannelParam as a whole, not on a
                // channel number, and is refreshed only in this channel-0 setter.
                VisibilityFrequency = Profile.LightingChannelParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;

                // Manual notifications are needed because the color fields above changed without
                // going through their setters.
                this.RaisePropertyChanged("Color0");
                this.RaisePropertyChanged("Color0Alt");
                // The effect field is stored last; the profile write above has already happened
                // whether or not the effect actually changed.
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
                // Same write-then-store pattern as Color0, for lighting channel 1.
                Profile.SetLightingEffect(1, _LightingEffect1, value, Color1Alt, _Frequency);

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
                Profile.SetLightingEffect(1, _LightingEffect1, Color1, value, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color1Alt, value);
            }
        }

        private int _LightingEffect1;

        public int LightingEffect1
        {
            get { return _LightingEffect1; }
            set
            {
                // Same sequence as LightingEffect0 for channel 1: colors for the new effect are
                // loaded, sent with the effect, and announced by name.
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

        /// <summary>
        /// Setting this also picks the LightingTip text: Visible gives the lighting tip, and any
        /// other value (Hidden or Collapsed) gives the stealth tip.
        /// </summary>
        public Visibility VisibilityLightControlPanel
        {
            get { return _VisibilityLightControlPanel; }
            set
            {
                // LightingTip is recomputed on every set, even when the visibility did not change.
                this.RaiseAndSetIfChanged(ref _VisibilityLightControlPanel, value);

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

        private Visibility _VisibilityFrequency;

        public Visibility VisibilityFrequency
        {
            get { return _VisibilityFrequency; }
            set { this.RaiseAndSetIfChanged(ref _VisibilityFrequency, value); }
        }

        private int _Frequency;

        /// <summary>
        /// Sets the lighting speed and then re-sends channel 0's effect, colors and the new
        /// frequency in one call.
        /// </summary>
        public int Frequency
        {
            get { return _Frequency; }
            set
            {
                Profile.SetLightingSpeed(value);
                Profile.SetLightingEffect(0, _LightingEffect0, _Color0, _Color0Alt, value);

                this.RaiseAndSetIfChanged(ref _Frequency, value);
            }
        }

        private int _CutoffHeighty;

        /// <summary>
        /// Cutoff height level, a 1-based index into the labels in SetHeightValue; setting 4, for
        /// example, writes 4 to Profile and shows "1.1mm".
        /// </summary>
        public int CutoffHeighty
        {
            get
            {
                return _CutoffHeighty;
            }
            set
            {
                Profile.SetCutoffHeight(value);
                HeightValue = SetHeightValue(value);
                this.RaiseAndSetIfChanged(ref _CutoffHeighty, value);
            }
        }

        private bool _SurfaceDisable;
        /// <summary>
        /// Turning this on forces the cutoff height to level 6 and greys out the surface start and
        /// height controls; turning it off enables them again.
        /// </summary>
        public bool SurfaceDisable
        {
            get
            {
                return _SurfaceDisable;
            }
            set
            {
                Profile.SetSurfaceDisable(value);
                if (value == true)
                {
                    // The check avoids a second device write, since the CutoffHeighty setter
                    // always calls SetCutoffHeight; level 6 shows as "1.7mm".
                    if (CutoffHeighty != 6)
                        CutoffHeighty = 6;

                    SurfaceStartIsEnabled = false;
                    SurfaceHeightIsEnabled = false;
                }
                else
                {
                    SurfaceStartIsEnabled = true;
                    SurfaceHeightIsEnabled = true;
                }
                this.RaiseAndSetIfChanged(ref _SurfaceDisable, value);
            }
        }
        private bool _SurfaceStartIsEnabled;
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

        private bool _SurfaceHeightIsEnabled;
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

        private string _HeightValue;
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
        /// Returns a label and changes no state: the value is used as a 1-based index into seven
        /// labels and "mm" is appended, so 1 gives "0.2mm" and 7 gives "≥2.0mm".
        /// </summary>
        public string SetHeightValue(int val)
        {
            string returnVal = "";
            string[] fValue = {
                "0.2",
                "0.5",
                "0.8",
                "1.1",
                "1.4",
                "1.7",
                "≥2.0" };

            // Because of the 1-based index, val 7 passes this test and reads fValue[6]; values
            // above 7 skip the lookup and return just "mm".
            if (val <= fValue.Length)
            {
                returnVal = fValue[val - 1];
            }

            return returnVal + "mm";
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

        /// <summary>
        /// Zero-based index of the active DPI slot; the field and its notification come first, then
        /// Profile is written.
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

        private int _DPI0;

        /// <summary>
        /// DPI0 through DPI4 each hold one DPI slot value and write it back with SetDPIOptionX
        /// using that slot's index, 0 to 4.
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

        /// <summary>
        /// Number of enabled DPI slots, kept between 1 and 5 by the add and remove commands.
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

                // If the active slot falls outside the new count, it moves to the last remaining
                // slot: with the active index at 3 and the count lowered to 3, DPIActiveIndex
                // becomes 2, and that setter writes the index before the count is written below.
                if (_DPILevel <= DPIActiveIndex)
                {
                    DPIActiveIndex = _DPILevel - 1;
                }

                Profile.SetPerformanceOptionsCount(value);
            }
        }

        /// <summary>
        /// Both commands are created in the constructor; their CanExecute follows DPILevel so that
        /// add is available below 5 and remove above 1.
        /// </summary>
        public readonly ReactiveCommand<Unit, Unit> CommandPerformanceAddLevel;

        public readonly ReactiveCommand<Unit, Unit> CommandPerformanceRemoveLevel;

        /// <summary>
        /// Read once from the device's "deviceMode" extra in the constructor; UpdateBattery uses it
        /// to choose the charging icon set.
        /// </summary>
        public bool IsWireMode { get; set; }


        private bool _IsWirelessMode;
        /// <summary>
        /// Set once in the constructor as the inverse of IsWireMode, with change notification for
        /// bindings.
        /// </summary>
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
        /// <summary>
        /// Wired report rate; the field is stored before Profile.SetReportRate is called.
        /// </summary>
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
            }
        }

        private int _ReportRate_W;
        /// <summary>
        /// Stored and written through SetReportRate_W, separately from ReportRate; both are loaded
        /// in the constructor.
        /// </summary>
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
        /// <summary>
        /// Sends "WriteSurfaceTunningCommand" on this device's MessageBus; the outcome comes back
        /// as "OnSurfaceTuningResult", handled in the constructor.
        /// </summary>
        public readonly ReactiveCommand<Unit, Unit> CommandStartTuning;

        private int _SurfaceValue;

        /// <summary>
        /// Changes arrive only through the OnSurfaceTuningResult handler, which writes the field
        /// and raises the notification itself; sets from outside change nothing.
        /// </summary>
        public int SurfaceValue
        {
            get
            {
                return _SurfaceValue;
            }
            set
            {
            }
        }

        /// <summary>
        /// Eight indicator view models; key_button_gen gives them out in order, one per created
        /// button, and also passes the whole list to each button.
        /// </summary>
        public List<CircularIndicatorViewModel> ButtonIndicator = new List<CircularIndicatorViewModel>{
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
            new CircularIndicatorViewModel(),
        };
        public delegate void Fw_Msg_Event();
        /// <summary>
        /// Raised from the "OnFwCheck" handler when the message's flag is true; the handler checks
        /// for null before calling.
        /// </summary>
        public event Fw_Msg_Event Fw_Msg;
        /// <summary>
        /// The client is cast to DeviceClient for both the base and Profile; the device must have a
        /// "deviceMode" entry in Extra. Profile is created first because the layout generator and
        /// every field load below read from it.
        /// </summary>
        public ProfileViewModel(ProfileRaw profile_raw, IDeviceProfileModelKeyboardMouseClient client, PrimitiveDevice device, int profile_device_index):base(client as DeviceClient)
        {
            Device = device;
            Device_Path = device;
            IsWireMode = device.Extra["deviceMode"].ToObject<bool>();
            IsWirelessMode = !IsWireMode;
            ProfileName = profile_raw.ProfileName;
            this.ProfileRaw = profile_raw;
            Profile = new Protocol.Profile(client as DeviceClient, profile_raw, profile_device_index);

            // Layout generator passed to KeyLayoutViewModel: for each entry in Mouse8.Locations it
            // finds the KeyMatrix key with the same Offset and skips locations with no such key.
            void key_button_gen(IList<KeyLayoutButtonViewModel> key_button_lists)
            {
                var keyMatrix9200 = MG638ALayoutKeyboard.KeyMatrix;

                var locations = Mouse8.Locations;

                // The list is cleared first, so running the generator again rebuilds the buttons
                // instead of adding duplicates.
                key_button_lists.Clear();
                //button set
                var deviceMatrix = Profile.DeviceMatrix as ISet<IDeviceButtonAction>;
                // Counts only the buttons actually created, so ButtonIndicator entries follow the
                // order of rectangle locations in Locations.
                var indicatorIndex = 0;
                foreach (var location in locations)
                {
                    var key = keyMatrix9200.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null)
                    {
                        // Matches a device button whose default action is a MouseButtonAction
                        // equal to the key's; if none matches, device_db is null and is passed on
                        // as null.
                        var device_db = deviceMatrix.FirstOrDefault(x =>
                        {
                            if (x.DefaultAction is MouseButtonAction mba)
                            {
                                if (key.KeyAction is MouseButtonAction mba0)
                                {
                                    return mba.Equals(mba0);
                                }
                            }
                            
                            return false;
                        });

                        // Only rectangle locations become buttons; other location types are logged
                        // below but get no view model and use no indicator.
                        if (location is KeyLayoutRectLocation krl)
                        {
                            var klvm = new KeyLayoutButtonViewModel(
                               krl,
                                device_db,
                                false,
                                client,
                                (db) => client.GenerateKeyActionContextMenu(db),
                                true,
                                false,
                                ButtonIndicator[indicatorIndex],
                                ButtonIndicator
                            );
                            indicatorIndex++;
                            key_button_lists.Add(klvm);
                        }
                        // Placeholders: {0} is the location offset, {1} the action name, and {2}
                        // the matrix key offset.
                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }

            }
            // The generator is passed, not a built list, so KeyLayoutViewModel decides when the
            // buttons are created.
            KeyActionViewModel = new KeyLayoutViewModel(key_button_gen, Device);
            #region init windows control

            // Set through the property rather than the field so LightingTip also gets its initial
            // text.
            VisibilityLightControlPanel = Visibility.Visible;

            // From here on fields are filled directly, so loading sends no Profile writes and
            // raises no notifications; colors are read with the flag true, unlike the effect
            // setters.
            _LightingEffect0 = Profile.LightingChannelParam.GetEffect(0);
            _VisibilityColor0 = Profile.LightingChannelParam.GetVisibility(0, _LightingEffect0);
            _VisibilityColor0Alt = Profile.LightingChannelParam.GetVisibilityAlt(0, _LightingEffect0);
            _Color0 = Profile.LightingChannelParam.GetColor(0, _LightingEffect0, true);
            _Color0Alt = Profile.LightingChannelParam.GetColorAlt(0, _LightingEffect0, true);
            _VisibilityFrequency = Profile.LightingChannelParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;

            _Frequency = Profile.GetLightingSpeed();

            _CutoffHeighty = Profile.GetCutoffHeight();

            // The loaded flag is negated, and the two IsEnabled fields follow it with the same
            // rule the SurfaceDisable setter uses.
            _SurfaceDisable = !Profile.GetSurfaceDisable();

            if (_SurfaceDisable == true)
            {
                _SurfaceStartIsEnabled = false;
                _SurfaceHeightIsEnabled = false;
            }
            else
            {
                _SurfaceStartIsEnabled = true;
                _SurfaceHeightIsEnabled = true;
            }

            // Opens a modal color picker owned by the main window and filled with the current
            // color; only a true dialog result assigns the color, through the property setter that
            // writes Profile.
            CommandColor0 = ReactiveCommand.Create(() =>
            {
                var cpdv = new ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = Color0
                };

                if (cpdv.ShowDialog() == true)
                {
                    Color0 = cpdv.SelectedColor;
                }
            });

            CommandColor0Alt = ReactiveCommand.Create(() =>
            {
                var cpdv = new ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = Color0Alt
                };

                if (cpdv.ShowDialog() == true)
                {
                    Color0Alt = cpdv.SelectedColor;
                }
            });


            // Loads the five DPI slot values and the active slot index, which the add and remove
            // commands then work against.
            _DPI0 = Profile.GetDPIOptionX(0);
            _DPI1 = Profile.GetDPIOptionX(1);
            _DPI2 = Profile.GetDPIOptionX(2);
            _DPI3 = Profile.GetDPIOptionX(3);
            _DPI4 = Profile.GetDPIOptionX(4);
            _DPIActiveIndex = Profile.PerformanceCurrentDPI;

            // CanExecute for adding; the check inside the command repeats the same bound.
            var dpi_level_add_condition = this.WhenAnyValue(x => x.DPILevel, (v) => v < 5);
            CommandPerformanceAddLevel = ReactiveCommand.Create(() =>
            {
                if (DPILevel < 5)
                {
                    DPILevel += 1;
                }
            }, dpi_level_add_condition);

            var dpi_level_remove_condition = this.WhenAnyValue(x => x.DPILevel, (v) => v > 1);
            CommandPerformanceRemoveLevel = ReactiveCommand.Create(() =>
            {
                if (DPILevel > 1)
                {
                    DPILevel -= 1;
                }
            }, dpi_level_remove_condition);

            // DPILevel is loaded after both commands exist, while their conditions were built
            // against the field's earlier value of 0; raising the notification makes WhenAnyValue
            // re-run both conditions with the real count.
            _DPILevel = Profile.GetPerformanceOptionsCount();
            this.RaisePropertyChanged("DPILevel");
            CommandStartTuning = ReactiveCommand.Create(() =>
                            {
                                Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage<Unit>(
                                    Unit.Default, "WriteSurfaceTunningCommand");
                            }
                        );
            _ReportRate = Profile.GetReportRate();
            _ReportRate_W = Profile.GetReportRate_W();
            #endregion
            

            // One bus per device path; the profile-scoped handlers compare the message's Detail
            // with this instance so only the addressed profile reacts.
            var bus = Locator.Current.GetService<MessageBus>(Device.DevicePath);
            bus.Listen<(IRoutableDeviceProfile, int, int, int)>("OnCurrentProfileIndexChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((param) =>
                {
                    if (param.Item1.Detail == this)
                    {
                        // The cast keeps only the low byte, so 257 would be stored as 1; the
                        // notification is raised by hand because the field is set directly.
                        _DPIActiveIndex = (byte)param.Item2;

                        this.RaisePropertyChanged("DPIActiveIndex");

                        // 只更新配置文件?
                        Profile.SetPerformanceActiveIndexWithoutNotifiyDevice(param.Item2);
                    }
                })
                .DisposeWith(Disposables);

            bus.Listen<(IRoutableDeviceProfile, int)>("OnCurrentProfileStealthChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((param) =>
                {
                    if (param.Item1.Detail == this)
                    {
                        // Zero hides the panel with Hidden, which keeps its layout space, and the
                        // setter switches the tip to the stealth text.
                        var isShow = param.Item2 != 0;
                        VisibilityLightControlPanel = isShow ? Visibility.Visible : Visibility.Hidden;
                    }
                })
                .DisposeWith(Disposables);


            // Shown until the first battery message arrives or OnSelected runs.
            _Battery = "N/A";
            bus.Listen<(IRoutableDeviceProfile, int, int,int)>("OnBatteryChanged")
               .ObserveOn(RxApp.MainThreadScheduler)
               .Subscribe((param) =>
               {
                   // Unlike the other handlers, this one also guards against a null profile in the
                   // message.
                   if (param.Item1 != null && param.Item1.Detail == this)
                   {
                       UpdateBattery(param.Item2, param.Item3, param.Item4);
                   }
               })
               .DisposeWith(Disposables);

            bus.Listen<(bool, int)>("OnFwCheck")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((param) =>
                {
                    // The int part of the message is not used, and there is no profile filter, so
                    // every instance on this bus raises Fw_Msg.
                    if (param.Item1)
                    {
                        if (Fw_Msg != null)
                            Fw_Msg();
                    }
                })
                .DisposeWith(Disposables);


            bus.Listen<(IRoutableDeviceProfile, int)>("OnSurfaceTuningResult")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((param) =>
                {
                    // Negative results are ignored; the value is stored in Profile and read back,
                    // so SurfaceValue shows what Profile reports rather than the raw message.
                    if (param.Item1.Detail == this && param.Item2 >= 0)
                    {
                        Profile.SetSurfaceValue(param.Item2);
                        _SurfaceValue = Profile.GetSurfaceValue();
                        this.RaisePropertyChanged("SurfaceValue");
                    }
                })
                .DisposeWith(Disposables);

            // This subscription has no ObserveOn, so it runs on whichever thread publishes the
            // message.
            bus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction)>("ProfileChangeKeyAction")
                .Subscribe((param) =>
                {
                    if (param.Item1.Detail == this)
                    {
                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.Item2.DefaultAction.Name, param.Item3.Name, param.Item1.ProfileName);
                        Profile.SetAction(param.Item2, param.Item3);
                    }
                })
                .DisposeWith(Disposables);
        }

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

        /// <summary>
        /// Refreshes the battery from the client's current level, with both debug values set to
        /// zero, and shows the light control panel again.
        /// </summary>
        public void OnSelected()
        {
            Logger.Trace("Selected");
            UpdateBattery(CurrentDeviceClient.Battery, 0, 0);
            VisibilityLightControlPanel = Visibility.Visible;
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

        /// <summary>
        /// Limits the level to 0 to 100; 0 clears both icon and text, and other levels choose an
        /// icon in 20-point steps, with the charge variant when IsWireMode is set. For example, 35
        /// without wire mode gives "3140.png" and "35%", and 100 gives the single 100 icon in
        /// either mode.
        /// </summary>
        private void UpdateBattery(int read_battery, int debug_voltage, int debug_percent)
        {
            // Always updated first, before the early branches, so the debug text reflects every
            // call, including level 0.
            BatteryDebug = string.Format("({0}, {1})", debug_voltage, debug_percent);
            Double battery = read_battery;
            if (battery > 100)
            {
                battery = 100;
            }
            if (battery < 0)
            {
                battery = 0;
            }

            if (battery == 0)
            {
                BatteryIcon = null;
                Battery = "";
            }
            else
            {
                Battery = string.Format("{0}%", battery);
                if (battery <= 20)
                {
                    if (IsWireMode)
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Media\battery\charge1120.png", UriKind.Relative));
                    }
                    else
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Media\battery\1120.png", UriKind.Relative));
                    }
                }
                else if (battery <= 40)
                {
                    if (IsWireMode)
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Media\battery\charge3140.png", UriKind.Relative));
                    }
                    else
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Media\battery\3140.png", UriKind.Relative));
                    }
                }
                else if (battery <= 60)
                {
                    if (IsWireMode)
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Media\battery\charge5160.png", UriKind.Relative));
                    }
                    else
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Media\battery\5160.png", UriKind.Relative));
                    }
                }
                else if (battery <= 80)
                {
                    if (IsWireMode)
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Media\battery\charge7180.png", UriKind.Relative));
                    }
                    else
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Media\battery\7180.png", UriKind.Relative));
                    }
                }
                else if (battery <= 99)
                {
                    if (IsWireMode)
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Media\battery\charge9199.png", UriKind.Relative));
                    }
                    else
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Media\battery\9199.png", UriKind.Relative));
                    }
                }
                else
                {
                    BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Media\battery\100.png", UriKind.Relative));
                    Battery = string.Format("{0}%", battery, 0);
                }
            }
        }

        /// <summary>
        /// Holds the two debug values as "(voltage, percent)" text; calls from OnSelected give "(0,
        /// 0)".
        /// </summary>
        private string _BatteryDebug;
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
    }
}

/*
 * Binds one profile of the MG646A mouse to a WPF view, covering lighting, DPI stages, report
 * rates, charging mode, battery display and the button layout. Most setters first hand the new
 * value to the Profile object and then raise change notification. The constructor instead loads
 * the starting state from Profile straight into backing fields, so loading writes nothing back.
 * The constructor also subscribes to the device's MessageBus for active-DPI, stealth, battery,
 * firmware and key-remap messages, and adds those subscriptions to the base class's Disposables.
 */
using System.Windows;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Linq;
using ReactiveUI;
using Splat;
using System.Collections.Generic;
using NLog;
using System.Windows.Media;

using Legion.Haller;
using Galbetor.Service;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG646A.Protocol;
using Galbetor.UI.Indicator;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;
using System;
using Galbetor.UI;
using Galbetor.UI.Navigation;
using Galbetor.UI.KeyAction.Interface;

namespace Galbetor.Module.MG646A
{
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        /// <summary>
        /// Signature of the firmware notice raised when an OnFwCheck message reports true.
        /// </summary>
        public delegate void Fw_Msg_Event();

        /// <summary>
        /// Raised on the main thread for each OnFwCheck message whose first value is true; that
        /// message is not filtered by profile, so each instance listening on the same device bus
        /// raises it.
        /// </summary>
        public event Fw_Msg_Event Fw_Msg;

        /// <summary>
        /// Hides the base class logger so traces from here carry this class's name.
        /// </summary>
        private new static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Backend
        /// <summary>
        /// Device and Device_Path both get the same PrimitiveDevice in the constructor;
        /// Device.DevicePath selects the MessageBus this view model listens on.
        /// </summary>
        protected PrimitiveDevice Device { get; }
        public PrimitiveDevice Device_Path { get; }
        
        
        
        /// <summary>
        /// Model wrapper that the setters write through; it is built from ProfileRaw, the client
        /// and the profile's device index.
        /// </summary>
        public Profile Profile { get; }
        
        public ProfileRaw ProfileRaw { get; }
        #endregion Backend
        
        #region View Models
        /// <summary>
        /// Rebuilds its button list through the update action defined in the constructor.
        /// </summary>
        public KeyLayoutViewModel KeyActionViewModel { get; internal set; }
        #endregion View Models
        
        #region Display: Color
        private Color _Color0;

        public Color Color0
        {
            get => _Color0;

            set
            {
                // The new color goes to channel 0 along with the current effect, the current
                // alternate color and the speed before it is stored, so the profile is written
                // even when the color is unchanged and RaiseAndSetIfChanged skips the
                // notification.
                Profile.SetLightingEffect(0, _LightingEffect0, value, Color0Alt, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color0, value);
            }
        }

        private Color _Color0Alt;

        public Color Color0Alt
        {
            get => _Color0Alt;

            set
            {
                Profile.SetLightingEffect(0, _LightingEffect0, Color0, value, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color0Alt, value);
            }
        }

        /// <summary>
        /// Index of the effect on lighting channel 0; changing it replaces both colors with the
        /// ones LightingChannelParam supplies for that effect.
        /// </summary>
        private int _LightingEffect0;

        public int LightingEffect0
        {
            get => _LightingEffect0;

            set
            {
                // Colors go into the backing fields, not the properties, so their setters do not
                // push the old effect to the profile; Color0 and Color0Alt are announced by hand
                // further down.
                _Color0 = Profile.LightingChannelParam.GetColor(0, value, false);
                _Color0Alt = Profile.LightingChannelParam.GetColorAlt(0, value, false);

                Profile.SetLightingEffect(0, value, _Color0, _Color0Alt, _Frequency);
               
				// Which color pickers and the speed control are shown depends on the chosen
				// effect; only channel 0's setter refreshes the speed control's visibility.
				VisibilityColor0 = Profile.LightingChannelParam.GetVisibility(0, value);
                VisibilityColor0Alt = Profile.LightingChannelParam.GetVisibilityAlt(0, value);
                VisibilityFrequency = Profile.LightingChannelParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
                this.RaisePropertyChanged(nameof(Color0));
                this.RaisePropertyChanged(nameof(Color0Alt));
                // Unlike the colors, the effect is stored only after the profile has been updated.
                this.RaiseAndSetIfChanged(ref _LightingEffect0, value);
            }
        }

        private Color _Color1;

        public Color Color1
        {
            get => _Color1;

            set
            {
                // Same write-through as Color0, on channel 1.
                Profile.SetLightingEffect(1, _LightingEffect1, value, Color1Alt, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color1, value);
            }
        }

        private Color _Color1Alt;

        public Color Color1Alt
        {
            get => _Color1Alt;

            set
            {
                Profile.SetLightingEffect(1, _LightingEffect1, Color1, value, _Frequency);
                this.RaiseAndSetIfChanged(ref _Color1Alt, value);
            }
        }
        private int _LightingEffect1;

        public int LightingEffect1
        {
            get => _LightingEffect1;

            set
            {
                // Mirrors LightingEffect0 for channel 1, but leaves VisibilityFrequency untouched.
                _Color1 = Profile.LightingChannelParam.GetColor(1, value, false);
                _Color1Alt = Profile.LightingChannelParam.GetColorAlt(1, value, false);

                Profile.SetLightingEffect(1, value, _Color1, _Color1Alt, _Frequency);

                VisibilityColor1 = Profile.LightingChannelParam.GetVisibility(1, value);
                VisibilityColor1Alt = Profile.LightingChannelParam.GetVisibilityAlt(1, value);
				this.RaisePropertyChanged(nameof(Color1));
                this.RaisePropertyChanged(nameof(Color1Alt));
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
            get => _VisibilityColor0;
            set => this.RaiseAndSetIfChanged(ref _VisibilityColor0, value); 
        }

        private Visibility _VisibilityColor0Alt;

        public Visibility VisibilityColor0Alt
        {
            get => _VisibilityColor0Alt;
            set => this.RaiseAndSetIfChanged(ref _VisibilityColor0Alt, value); 
        }

        private Visibility _VisibilityColor1;
        public Visibility VisibilityColor1
        {
            get => _VisibilityColor1;
            set => this.RaiseAndSetIfChanged(ref _VisibilityColor1, value); 
        }

        private Visibility _VisibilityColor1Alt;
        public Visibility VisibilityColor1Alt
        {
            get => _VisibilityColor1Alt;
            set => this.RaiseAndSetIfChanged(ref _VisibilityColor1Alt, value); 
        }


        /// <summary>
        /// Besides showing or hiding the lighting panel, this setter picks the localized tip: the
        /// normal lighting tip when Visible, the stealth tip for Hidden or Collapsed.
        /// </summary>
        private Visibility _VisibilityLightControlPanel;
        public Visibility VisibilityLightControlPanel
        {
            get => _VisibilityLightControlPanel;
            set {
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
            get => _VisibilityFrequency;
            set => this.RaiseAndSetIfChanged(ref _VisibilityFrequency, value); 
        }

        private int _Frequency;
        public int Frequency
        {
            get => _Frequency;
            set {
                // Speed is sent twice, as the profile's lighting speed and inside channel 0's
                // effect settings, which are re-sent with the current effect and colors.
                Profile.SetLightingSpeed(value);
                Profile.SetLightingEffect(0, _LightingEffect0, _Color0, _Color0Alt, value);
                this.RaiseAndSetIfChanged(ref _Frequency, value);
            }
        }

        /// <summary>
        /// Localized hint for the lighting area, set only by the VisibilityLightControlPanel
        /// setter.
        /// </summary>
        private string _LightingTip;
        public string LightingTip
        {
            get => _LightingTip;
            set => this.RaiseAndSetIfChanged(ref _LightingTip, value); 
              
        }

        #endregion Display: Color

        #region Display: DPI
        /// <summary>
        /// Zero-based index of the DPI stage in use; the notification is raised before the profile
        /// is told, the reverse of the lighting setters.
        /// </summary>
        private int _DPIActiveIndex;
        public int DPIActiveIndex
        {
            get => _DPIActiveIndex;
            set { 
                this.RaiseAndSetIfChanged(ref _DPIActiveIndex, value);
                Profile.SetPerformanceActiveIndex(value);
            }  
        }
        /// <summary>
        /// DPI value of stage 0, written with SetDPIOptionX using the stage index; DPI1 to DPI4 do
        /// the same for stages 1 to 4.
        /// </summary>
        private int _DPI0;
        public int DPI0
        {
            get => _DPI0;
            set {
                 this.RaiseAndSetIfChanged(ref _DPI0, value);
                Profile.SetDPIOptionX(0, value); 
            }   
        }
        private int _DPI1;
        public int DPI1
        {
            get => _DPI1;
            set { 
                this.RaiseAndSetIfChanged(ref _DPI1, value);
                Profile.SetDPIOptionX(1, value); 
            }   
        }
        private int _DPI2;
        public int DPI2
        {
            get => _DPI2;
            set { 
                this.RaiseAndSetIfChanged(ref _DPI2, value);
                Profile.SetDPIOptionX(2, value); 
            }   
        }
        private int _DPI3;
        public int DPI3
        {
            get => _DPI3;
            set { 
                this.RaiseAndSetIfChanged(ref _DPI3, value);
                Profile.SetDPIOptionX(3, value); 
            }   
        }
        private int _DPI4;
        public int DPI4
        {
            get => _DPI4;
            set { 
                this.RaiseAndSetIfChanged(ref _DPI4, value);
                Profile.SetDPIOptionX(4, value); 
            }   
        }

        /// <summary>
        /// Number of enabled DPI stages; the add and remove commands only move it within 1 to 5.
        /// </summary>
        private int _DPILevel;
        public int DPILevel
        {
            get => _DPILevel;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPILevel, value);
                // Keeps the active stage inside the enabled range: with active index 3 and the
                // level lowered from 4 to 3, 3 <= 3, so the active index becomes 2, and that
                // reaches the profile through DPIActiveIndex's setter before the new count is
                // sent.
                if (_DPILevel <= DPIActiveIndex)
                {
                    DPIActiveIndex = _DPILevel - 1;
                }
                Profile.SetPerformanceOptionsCount(value);
            }
        }

        /// <summary>
        /// Adds one stage; can execute only while DPILevel is below 5.
        /// </summary>
        public readonly ReactiveCommand<Unit, Unit> CommandPerformanceAddLevel;

        /// <summary>
        /// Removes one stage; can execute only while DPILevel is above 1.
        /// </summary>
        public readonly ReactiveCommand<Unit, Unit> CommandPerformanceRemoveLevel;
        #endregion Display: DPI

        #region Misc

        /// <summary>
        /// True when the device reported a wired connection; it selects the charging battery images
        /// and raises no change notification.
        /// </summary>
        public bool IsWireMode { get; set; }
        private bool _IsWirelessMode;
        /// <summary>
        /// Inverse of IsWireMode, set once in the constructor for binding.
        /// </summary>
        public bool IsWirelessMode
        {
            get => _IsWirelessMode;
            set => this.RaiseAndSetIfChanged(ref _IsWirelessMode, value); 
        }

        /// <summary>
        /// Report rate for the wired connection; ReportRate_W holds the wireless one, and each goes
        /// to its own profile setter.
        /// </summary>
        private int _ReportRate;
        public int ReportRate
        {
            get => _ReportRate;
            set {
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
        /// Charging mode value passed unchanged to the profile.
        /// </summary>
        private int _ChargeBatteryMode;
        public int ChargeBatteryMode
        {
            get => _ChargeBatteryMode;
            set
            {
                this.RaiseAndSetIfChanged(ref _ChargeBatteryMode, value);
                Profile.SetChargeBatteryMode(value);
            }
        }



        #endregion Misc

        #region Battery
        
        /// <summary>
        /// Button effect indicator.
        /// </summary>
        public List<CircularIndicatorViewModel> ButtonIndicator = new List<CircularIndicatorViewModel>()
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

        /// <summary>
        /// Called when this profile becomes the selected one. It refreshes the battery display from
        /// the client's last reading, passing zero debug values, and shows the lighting panel
        /// again, which also restores the normal lighting tip.
        /// </summary>
        public void OnSelected()
        {
            Logger.Trace("Selected");

            UpdateBattery(CurrentDeviceClient.Battery, 0, 0);

            VisibilityLightControlPanel = Visibility.Visible;
        }
        
        private string _Battery;
        public string Battery
        {
            get => _Battery;
            set => this.RaiseAndSetIfChanged(ref _Battery, value); 
              
        }
        /// <summary>
        /// Image for the current battery band; null when the reading is zero.
        /// </summary>
        private ImageSource _BatteryIcon;
        public ImageSource BatteryIcon
        {
            get => _BatteryIcon;
            set => this.RaiseAndSetIfChanged(ref _BatteryIcon, value); 
        }
        /// <summary>
        /// Debug pair formatted as "(voltage, percent)" from UpdateBattery's last two arguments.
        /// </summary>
        private string _BatteryDebug;
        public string BatteryDebug
        {
            get => _BatteryDebug;
            set => this.RaiseAndSetIfChanged(ref _BatteryDebug, value); 
        }
        /// <summary>
        /// Turns a raw battery reading into the Battery text and the BatteryIcon image; the two
        /// debug numbers only reach BatteryDebug.
        /// </summary>
        private void UpdateBattery(int read_battery, int debug_voltage, int debug_percent)
        {
            BatteryDebug = $"({debug_voltage}, {debug_percent})";

            int battery = read_battery;
            // Clamps the reading to 0..100, so 130 is shown as 100% and -5 is treated as 0.
            if (battery > 100)
            {
                battery = 100;
            }
            if (battery < 0)
            {
                battery = 0;
            }

            // A reading of zero, including a negative reading clamped to it, clears both the icon
            // and the text instead of showing 0%.
            if (battery == 0)
            {
                BatteryIcon = null;
                Battery = "";
            }
            else
            {
                Battery = $"{battery}%";

                // Bands run 1-20, 21-40, 41-60, 61-80 and 81-99, each with a charging image when
                // wired; for example, 35 gives the text 35% and the second band's image.
                if (battery <= 20)
                {
                    if (IsWireMode)
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"Media\battery\charge1120.png", System.UriKind.Relative));
                    }
                    else
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"Media\battery\1120.png", System.UriKind.Relative));
                    }    
                }
                else if (battery <= 40)
                {
                    if (IsWireMode)
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"Media\battery\charge3140.png", System.UriKind.Relative));
                    }
                    else
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"Media\battery\3140.png", System.UriKind.Relative));
                    }    
                }
                else if (battery <= 60)
                {
                    if (IsWireMode)
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"Media\battery\charge5160.png", System.UriKind.Relative));
                    }
                    else
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"Media\battery\5160.png", System.UriKind.Relative));
                    }    
                }
                else if (battery <= 80)
                {
                    if (IsWireMode)
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"Media\battery\charge7180.png", System.UriKind.Relative)); 
                    }
                    else
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"Media\battery\7180.png", System.UriKind.Relative));
                    }
                }
                else if (battery <= 99)
                {
                    if (IsWireMode)
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"Media\battery\charge9199.png", System.UriKind.Relative));
                    }
                    else
                    {
                        BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"Media\battery\9199.png", System.UriKind.Relative));
                    }   
                }
                else
                {
                    // A full battery uses one image whether the mouse is wired or not.
                    BatteryIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"Media\battery\100.png", System.UriKind.Relative)); 
                    Battery = $"{battery}%";
                }
            }
        }

        #endregion Battery

        /// <summary>
        /// Loads the profile's state, builds the button layout and subscribes to device messages;
        /// the client is cast to DeviceClient for both the base class and Profile.
        /// </summary>
        public ProfileViewModel(ProfileRaw profile_raw, IDeviceProfileModelKeyboardMouseClient client, PrimitiveDevice device, int profile_device_index) : base(client as DeviceClient)
        {
            this.Device = device;
            this.Device_Path = device;
            // The deviceMode entry in the device's extra data decides wired versus wireless.
            IsWireMode = device.Extra["deviceMode"].ToObject<bool>();
            IsWirelessMode = !IsWireMode;

            // Initalize data from model
            ProfileName = profile_raw.ProfileName;
            
            ProfileRaw = profile_raw;
            Profile = new Profile(client as DeviceClient, ProfileRaw, profile_device_index);

            // Called by KeyLayoutViewModel to fill its list. It clears the list, then for each
            // location of the eight-button mouse layout finds the key with the same offset and the
            // device button whose default mouse action equals that key's action.
            Action<IList<KeyLayoutButtonViewModel>> update_action = (IList<KeyLayoutButtonViewModel> key_button_lists)
                => {
                // KeyPosition Set Key Matrix
                ISet<KeyPosition> key_matrix = Protocol.Layout.Mutation.MG646ALayoutKeyboard.KeyMatrix;

                // Records the location of the button in the current UI screen
                List<IKeyLayoutLocation> location = Galbetor.UI.KeyLayout.Mutation.Mouse8.Locations;
                
                key_button_lists.Clear();

                // Get the associated Key Action in the current Device
                ISet<IDeviceButtonAction> target_actions = Profile.DeviceMatrix;

                // Offsetindex int
                int index = 0;

                // Traverses and saves all Key in Key Matrix
                foreach (IKeyLayoutLocation item in location)
                {
                    // A location with no key at the same offset is skipped, and nothing is added
                    // or logged for it.
                    KeyPosition key = key_matrix.FirstOrDefault((x) =>
                        {
                            // Offset parameter is derived from the protocol
                            return x.Offset == item.Offset;
                        }
                    );

                    if (key != null)
                    {
                        // Null when no device button has an equal MouseButtonAction as its
                        // default; the null is still passed to the button view model.
                        IDeviceButtonAction indicator = target_actions.FirstOrDefault((x) =>
                        {
                            if (x.DefaultAction is MouseButtonAction action &&
                                key.KeyAction is MouseButtonAction mouse_action)
                            {
                                return action.Equals(mouse_action);
                            }
                            return false;
                        });
                        
                        // Only rectangle locations produce a button, and each one takes the next
                        // ButtonIndicator entry in layout order, so the indicator index counts
                        // buttons, not locations.
                        if (item is KeyLayoutRectLocation lightLocation)
                        {
                            KeyLayoutButtonViewModel vm = new KeyLayoutButtonViewModel(lightLocation, indicator, false, client,
                                (db) =>
                                {
                                    // The context-menu callback asks the client to build the key
                                    // action menu for the clicked device button.
                                    return client.GenerateKeyActionContextMenu(db);
                                }, true, false, ButtonIndicator[index], ButtonIndicator);
                            ++index;
                            key_button_lists.Add(vm);
                        }
                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", item.Offset, key.KeyAction.Name, key.Offset);
                    }

                }
            };

            KeyActionViewModel = new KeyLayoutViewModel(update_action, Device);

            // Ensure view model state is initialized.
            VisibilityLightControlPanel = Visibility.Visible;
            // Starting values go into backing fields so the setters, which write to the profile,
            // do not run during loading; colors are read with the flag set to true here, while the
            // effect setter passes false.
            _LightingEffect0 = Profile.LightingChannelParam.GetEffect(0);
            _VisibilityColor0 = Profile.LightingChannelParam.GetVisibility(0, _LightingEffect0);
            _VisibilityColor0Alt = Profile.LightingChannelParam.GetVisibilityAlt(0, _LightingEffect0);
            _Color0 = Profile.LightingChannelParam.GetColor(0, _LightingEffect0, true);
            _Color0Alt = Profile.LightingChannelParam.GetColorAlt(0, _LightingEffect0, true);
            _VisibilityFrequency = (Profile.LightingChannelParam.IsFrequencyEnable()) ? Visibility.Visible : Visibility.Collapsed;
            _Frequency = Profile.GetLightingSpeed();
            _ChargeBatteryMode = Profile.GetChargeBatteryMode();

            // Opens a modal color picker owned by the main window and seeded with the current
            // color, and writes the choice back through the Color0 setter only when the dialog
            // returns true.
            CommandColor0 = ReactiveCommand.Create(() =>
            {
                var dialog = new ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = Color0
                };

                if (dialog.ShowDialog() == true)
                {
                    Color0 = dialog.SelectedColor;
                }
            });

            // Same dialog flow for channel 0's alternate color.
            CommandColor0Alt = ReactiveCommand.Create(() =>
            {
                var dialog = new ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = Color0Alt
                };

                if (dialog.ShowDialog() == true)
                {
                    Color0Alt = dialog.SelectedColor;
                }
            });

            // Loads the five DPI stage values and the active stage the same way, without touching
            // the profile.
            _DPI0 = Profile.GetDPIOptionX(0);
            _DPI1 = Profile.GetDPIOptionX(1);
            _DPI2 = Profile.GetDPIOptionX(2);
            _DPI3 = Profile.GetDPIOptionX(3);
            _DPI4 = Profile.GetDPIOptionX(4);
            _DPIActiveIndex = Profile.PerformanceCurrentDPI;

            CommandPerformanceAddLevel = ReactiveCommand.Create(() =>
            {
                if (DPILevel < 5)
                    DPILevel += 1;
            }, this.WhenAnyValue(x => x.DPILevel, v => v < 5));

            CommandPerformanceRemoveLevel = ReactiveCommand.Create(() =>
            {
                if (DPILevel > 1)
                    DPILevel -= 1;
            }, this.WhenAnyValue(x => x.DPILevel, v => v > 1));

            // The stage count is announced by hand after loading, so bindings and the commands'
            // can-execute streams see the loaded value.
            _DPILevel = Profile.GetPerformanceOptionsCount();
            this.RaisePropertyChanged(nameof(DPILevel));

            _ReportRate = Profile.GetReportRate();
            _ReportRate_W = Profile.GetReportRate_W();


            // MessageBus registered for this device's path; the subscriptions below that carry a
            // profile act only when its Detail is this same instance.
            var bus = Locator.Current.GetService<MessageBus>(Device.DevicePath);

            //  Event delivered on main thread. DPI0~5
            bus.Listen<(IRoutableDeviceProfile, int, int, int)>("OnCurrentProfileIndexChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((param) => {
                    // A device-side change of active stage sets the field and raises the
                    // notification directly, then tells Profile without notifying the device, so
                    // the change is not sent back to the device.
                    if (Object.ReferenceEquals(param.Item1.Detail, this)) {
                        _DPIActiveIndex = (byte)param.Item2;
                        this.RaisePropertyChanged(nameof(DPIActiveIndex));
                        Profile.SetPerformanceActiveIndexWithoutNotifiyDevice(param.Item2);
                    }
                })
                .DisposeWith(Disposables);

            //  Event delivered on main thread.
            bus.Listen<(IRoutableDeviceProfile, int)>("OnCurrentProfileStealthChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((param) => {
                    if (Object.ReferenceEquals(param.Item1.Detail, this)) {
                        // A nonzero value shows the lighting panel; zero hides it with Hidden,
                        // which keeps its layout space, and switches to the stealth tip.
                        var visible = (param.Item2 != 0);
                        VisibilityLightControlPanel = visible ? Visibility.Visible : Visibility.Hidden;
                    }
                })
                .DisposeWith(Disposables);

            // Shown until the first battery message or OnSelected call.
            _Battery = "N/A";

            bus.Listen<(IRoutableDeviceProfile, int, int, int)>("OnBatteryChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((param) =>
                {
                    // The battery message carries the reading plus the two debug values, all
                    // passed straight to UpdateBattery.
                    if (param.Item1 != null && Object.ReferenceEquals(param.Item1.Detail, this))
                        UpdateBattery(param.Item2, param.Item3, param.Item4);
                })
                .DisposeWith(Disposables);

            bus.Listen<(bool, int)>("OnFwCheck")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((param) =>
                {
                    // Raises Fw_Msg only when the flag is true and at least one handler is
                    // attached.
                    if (param.Item1 && Fw_Msg != null)
                        Fw_Msg();
                })
                .DisposeWith(Disposables);

            // Key remaps are not moved to the main thread, so Profile.SetAction runs on whatever
            // thread publishes the message.
            bus.Listen<(IRoutableDeviceProfile profile, IDeviceButtonAction dbtn, IBareButtonAction abtn)>("ProfileChangeKeyAction")
                .Subscribe((param) => {
                    if (Object.ReferenceEquals(param.profile.Detail, this)) {
                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.dbtn.DefaultAction.Name, param.abtn.Name, param.profile.ProfileName);
                        Profile.SetAction(param.dbtn, param.abtn);
                    }
                })
                .DisposeWith(Disposables);
        }
    }
}

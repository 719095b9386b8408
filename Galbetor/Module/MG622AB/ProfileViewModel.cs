/*
 * Presents one stored mouse profile to the UI: lighting, DPI levels, report rates, lift-off
 * height, battery and the button layout. Most setters write the new value into `Profile` and raise
 * change notification, so UI edits reach the device model at once. The constructor reads starting
 * values from `Profile` straight into the backing fields, which avoids sending them back as
 * writes. It then subscribes to the device's message bus, keyed by `Device.DevicePath`, for DPI,
 * stealth, battery, firmware, tuning and key-action events. Those handlers act only when the
 * event's `Detail` is this instance, and each subscription is tied to `Disposables`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG622AB.Protocol;
using Galbetor.Module.MG622AB.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyLayout.Mutation;
using Galbetor.UI.Navigation;
using NLog;
using ReactiveUI;
using Splat;
using System.Reactive.Disposables;
using Galbetor.UI.Indicator;
using Color = System.Windows.Media.Color;
using Legion.Haller;

namespace Galbetor.Module.MG622AB
{
    /// <summary>
    /// One instance exists per profile slot; `profile_device_index` is passed to `Protocol.Profile`
    /// so reads and writes target that slot.
    /// </summary>
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        #region model

        /// <summary>
        /// `Device` and `Device_Path` hold the same object; the protected one feeds the layout view
        /// model and the message-bus lookups.
        /// </summary>
        protected PrimitiveDevice Device { get; }
        public PrimitiveDevice Device_Path { get; }
        public Protocol.Profile Profile { get; }
        #endregion


        public ProfileRaw ProfileRaw { get; }


        /// <summary>
        /// Built in the constructor from a rebuild callback that maps layout locations to device
        /// buttons.
        /// </summary>
        public KeyLayoutViewModel KeyActionViewModel { get; internal set; }
        #region lighting

        private Color _Color0;

        /// <summary>
        /// The profile is written before the backing field changes, so the call sends the new
        /// colour with the current alternate colour, effect and frequency. It is sent even when the
        /// value is unchanged, because `RaiseAndSetIfChanged` only suppresses the notification.
        /// </summary>
        public Color Color0
        {
            get => _Color0;
            set
            {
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

        public readonly ReactiveCommand<Unit, Unit> CommandColor0;
        public readonly ReactiveCommand<Unit, Unit> CommandColor0Alt;
        public readonly ReactiveCommand<Unit, Unit> CommandColor1;
        public readonly ReactiveCommand<Unit, Unit> CommandColor1Alt;
        public readonly ReactiveCommand<Unit, Unit> CommandColor2;
        public readonly ReactiveCommand<Unit, Unit> CommandColor2Alt;

        private int _LightingEffect0;

        /// <summary>
        /// Changing the effect replaces both colours with the effect's defaults from
        /// `LightingChannelParam`, passing false where the constructor passes true.
        /// </summary>
        public int LightingEffect0
        {
            get => _LightingEffect0;
            set
            {
                // Writes the backing fields directly rather than the `Color0` setters, which would
                // each send `SetLightingEffect` with the old effect number before the new one is
                // sent.
                _Color0 = Profile.LightingChannelParam.GetColor(0, value, false);
                _Color0Alt = Profile.LightingChannelParam.GetColorAlt(0, value, false);

                // Colours are fetched first so the effect is sent together with its matching
                // colours.
                Profile.SetLightingEffect(0, value, _Color0, _Color0Alt, _Frequency);

                VisibilityColor0 = Profile.LightingChannelParam.GetVisibility(0, value);
                VisibilityColor0Alt = Profile.LightingChannelParam.GetVisibilityAlt(0, value);
                VisibilityFrequency = Profile.LightingChannelParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;

                // Manual notifications are needed because the colour fields were changed without
                // their setters.
                this.RaisePropertyChanged(nameof(Color0));
                this.RaisePropertyChanged(nameof(Color0Alt));
                this.RaiseAndSetIfChanged(ref _LightingEffect0, value);
            }
        }

        private Color _Color1;

        public Color Color1
        {
            get => _Color1;
            set
            {
                Profile.SetLightingEffect(1, _LightingEffect1, value, Color1Alt,_Frequency);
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

        private Visibility _VisibilityColor0;
        private Visibility _VisibilityColor0Alt;

        private Visibility _VisibilityColor1;
        private Visibility _VisibilityColor1Alt;

        private int _LightingEffect1;

        /// <summary>
        /// Mirrors `LightingEffect0` for channel 1, except that it leaves `VisibilityFrequency`
        /// alone.
        /// </summary>
        public int LightingEffect1
        {
            get => _LightingEffect1;
            set
            {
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

        public Visibility VisibilityColor0
        {
            get => _VisibilityColor0;
            set { this.RaiseAndSetIfChanged(ref _VisibilityColor0, value); }
        }

        public Visibility VisibilityColor0Alt
        {
            get => _VisibilityColor0Alt;
            set { this.RaiseAndSetIfChanged(ref _VisibilityColor0Alt, value); }
        }

        public Visibility VisibilityColor1
        {
            get => _VisibilityColor1;
            set { this.RaiseAndSetIfChanged(ref _VisibilityColor1, value); }
        }

        public Visibility VisibilityColor1Alt
        {
            get => _VisibilityColor1Alt;
            set { this.RaiseAndSetIfChanged(ref _VisibilityColor1Alt, value); }
        }

        private Visibility _VisibilityLightControlPanel;
        /// <summary>
        /// Also picks the tip text shown beside the lighting controls: the normal tip when visible,
        /// and the stealth tip for any other value, including `Hidden`.
        /// </summary>
        public Visibility VisibilityLightControlPanel
        {
            get => _VisibilityLightControlPanel;
            set
            {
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
            set { this.RaiseAndSetIfChanged(ref _VisibilityFrequency, value); }
        }

        private int _Frequency;

        /// <summary>
        /// Sends the speed and then re-sends channel 0's effect with the new frequency; channel 1
        /// is not re-sent here.
        /// </summary>
        public int Frequency
        {
            get => _Frequency;
            set
            {
                Profile.SetLightingSpeed(value);
                Profile.SetLightingEffect(0, _LightingEffect0, _Color0, _Color0Alt, value);
                this.RaiseAndSetIfChanged(ref _Frequency, value);
            }
        }
        private int _CutoffHeighty;

        /// <summary>
        /// Writes the height to the profile and refreshes the millimetre label through
        /// `SetHeightValue`.
        /// </summary>
        public int CutoffHeighty
        {
            get => _CutoffHeighty;
            set
            {
                Profile.SetCutoffHeight(value);
                HeightValue = SetHeightValue(value);
                this.RaiseAndSetIfChanged(ref _CutoffHeighty, value);
            }
        }
        private bool _SurfaceDisable;

        /// <summary>
        /// Turning this on forces the cutoff height to 6 through its setter, which writes the
        /// height and sets the label to "1.7mm". It also disables both surface controls; turning it
        /// off re-enables them.
        /// </summary>
        public bool SurfaceDisable
        {
            get => _SurfaceDisable;
            set
            {
                Profile.SetSurfaceDisable(value);
                if (value)
                {
                    // The check avoids a redundant height write when 6 is already set.
                    if (CutoffHeighty != 6)
                    {
                        CutoffHeighty = 6;
                    }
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
            get => _SurfaceStartIsEnabled;
            set { this.RaiseAndSetIfChanged(ref _SurfaceStartIsEnabled, value); }
        }

        private bool _SurfaceHeightIsEnabled;

        public bool SurfaceHeightIsEnabled
        {
            get => _SurfaceHeightIsEnabled;
            set { this.RaiseAndSetIfChanged(ref _SurfaceHeightIsEnabled, value); }
        }
        private string _HeightValue;
        public string HeightValue
        {
            get => _HeightValue;
            set { this.RaiseAndSetIfChanged(ref _HeightValue, value); }
        }
        /// <summary>
        /// Maps a 1-based level to a label: 3 gives index 2 and "0.8mm", and 7 gives "≥2.0mm".
        /// Values above 7 skip the lookup and give just "mm"; a value below 1 would index before
        /// the array.
        /// </summary>
        public string SetHeightValue(int val)
        {
            string str = "";
            var heightArray = new string[] { "0.2", "0.5", "0.8", "1.1", "1.4", "1.7", "≥2.0" };
            // The bound is `<=` because `val` is 1-based and one is subtracted before indexing.
            if (val <= heightArray.Length)
            {
                str = heightArray[val - 1];
            }
            return str + "mm";
        }
        private string _LightingTip;
        public string LightingTip
        {
            get => _LightingTip;
            set { this.RaiseAndSetIfChanged(ref _LightingTip, value); }
        }
        #endregion

        #region performance level

        private int _DPIActiveIndex;
        /// <summary>
        /// Unlike the lighting setters, DPI setters notify first and write the profile second.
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

        private int _DPI0;
        private int _DPI1;
        private int _DPI2;
        private int _DPI3;
        private int _DPI4;
        public int DPI0
        {
            get => _DPI0;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI0, value);
                Profile.SetDPIOptionX(0, value);
            }
        }
        public int DPI1
        {
            get => _DPI1;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI1, value);
                Profile.SetDPIOptionX(1, value);
            }
        }
        public int DPI2
        {
            get => _DPI2;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI2, value);
                Profile.SetDPIOptionX(2, value);
            }
        }
        public int DPI3
        {
            get => _DPI3;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPI3, value);
                Profile.SetDPIOptionX(3, value);
            }
        }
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
        /// Number of DPI levels in use; the add and remove commands keep it within 1 to 5.
        /// </summary>
        public int DPILevel
        {
            get => _DPILevel;
            set
            {
                this.RaiseAndSetIfChanged(ref _DPILevel, value);
                // Keeps the active index inside the shrunk range. For example, with active index
                // 3, lowering the level to 3 sets the index to 2, and that setter writes it to the
                // profile before the new count is sent.
                if (_DPILevel <= DPIActiveIndex)
                    DPIActiveIndex = _DPILevel - 1;
                Profile.SetPerformanceOptionsCount(value);
            }
        }


        public bool IsWireMode { get; set; }
        private bool _IsWirelessMode;
        public bool IsWirelessMode
        {
            get => _IsWirelessMode;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsWirelessMode, value);
            }
        }
        private int _ReportRate;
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
        /// <summary>
        /// Separate from `ReportRate` and written through `SetReportRate_W`; the constructor reads
        /// both from the profile.
        /// </summary>
        public int ReportRate_W
        {
            get => _ReportRate_W;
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
                Profile.SetChargeBatteryMode(value);
            }
        }

        public readonly ReactiveCommand<Unit, Unit> CommandPerformanceAddLevel;
        public readonly ReactiveCommand<Unit, Unit> CommandPerformanceRemoveLevel;
        public readonly ReactiveCommand<Unit, Unit> CommandStartTuning;
        /// <summary>
        /// Updated only by the surface tuning result handler, which writes the backing field and
        /// raises the notification itself.
        /// </summary>
        private int _SurfaceValue;
        public int SurfaceValue
        {
            get => _SurfaceValue;
            set
            {
            }
        }

        #endregion

        #region IDeviceProfileModelKeyboardMouseClient

        /// <summary>
        /// Eight shared indicators; the layout callback hands one to each rectangular button in
        /// order and also passes the whole list to every button.
        /// </summary>
        public List<CircularIndicatorViewModel> ButtonIndicator;
        /// <summary>
        /// Refreshes the battery from the client's current reading, with zeroed debug values, and
        /// resets the lighting panel to visible, which also resets the tip text.
        /// </summary>
        public void OnSelected()
        {
            Logger.Trace("Selected");
            UpdateBattery(CurrentDeviceClient.Battery, 0, 0);

            VisibilityLightControlPanel = Visibility.Visible;
        }

        #endregion

        #region battery

        private string _Battery;

        public string Battery
        {
            get => _Battery;
            set { this.RaiseAndSetIfChanged(ref _Battery, value); }
        }

        private ImageSource _BatteryIcon;
        public ImageSource BatteryIcon
        {
            get => _BatteryIcon;
            set { this.RaiseAndSetIfChanged(ref _BatteryIcon, value); }
        }

        private string _BatteryDebug;
        public string BatteryDebug
        {
            get => _BatteryDebug;
            set => this.RaiseAndSetIfChanged(ref _BatteryDebug, value);
        }

        #endregion
        public event Fw_Msg_Event Fw_Msg;

        public delegate void Fw_Msg_Event();

        /// <summary>
        /// All starting state is copied from `profile_raw` and the device, and no device writes are
        /// issued. `client` is cast to `DeviceClient` with `as`, so a client of another type
        /// arrives as null.
        /// </summary>
        public ProfileViewModel(ProfileRaw profile_raw, IDeviceProfileModelKeyboardMouseClient client, PrimitiveDevice device, int profile_device_index)
            : base(client as DeviceClient)
        {
            Device = device;
            Device_Path = device;
            // Wired mode comes from the device's `deviceMode` extra, and wireless mode is always
            // set to its inverse.
            IsWireMode = device.Extra["deviceMode"].ToObject<bool>();
            IsWirelessMode = !IsWireMode;
            ProfileName = profile_raw.ProfileName;
            ProfileRaw = profile_raw;
            Profile = new Protocol.Profile(client as DeviceClient, profile_raw, profile_device_index);

            ButtonIndicator = new List<CircularIndicatorViewModel>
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

            // Rebuild callback for the key layout: it clears the list and adds one button per
            // mouse location that has a matching key and a rectangular shape.
            var action = new Action<IList<KeyLayoutButtonViewModel>>(key_button_lists =>
            {
                var key_matrix = MG622ABLayoutKeyboard.KeyMatrix;
                var key_locations = Mouse8.Locations;

                key_button_lists.Clear();

                var device_matrix = Profile.DeviceMatrix;
                var i = 0;
                // The counter `i` advances only when a button is added, so indicator order follows
                // the rectangular locations, not every location.
                foreach (var location in key_locations)
                {
                    // Locations are matched to keys by `Offset`; locations with no key produce
                    // neither a button nor a log line.
                    var key = key_matrix.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key == null)
                        continue;

                    // Pairs the layout key with the device button whose default action equals the
                    // key's mouse-button action. If none matches, `device_action` is null and is
                    // still passed to the button.
                    var device_action = device_matrix.FirstOrDefault(x =>
                    {
                        if (x.DefaultAction is MouseButtonAction mba_default)
                            if (key.KeyAction is MouseButtonAction mba_key)
                                return mba_default.Equals(mba_key);

                        return false;
                    });

                    if (location is KeyLayoutRectLocation rect)
                    {
                        var kbvm_button = new KeyLayoutButtonViewModel(rect, device_action, false, client,
                            db => client.GenerateKeyActionContextMenu(db),
                                    true, false, ButtonIndicator[i], ButtonIndicator);
                        ++i;
                        key_button_lists.Add(kbvm_button);
                    }
                    Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                }
            });
            // The layout view model receives the callback and `Device`; the callback reads
            // `Profile` when it runs, so `Profile` must already be set.
            KeyActionViewModel = new KeyLayoutViewModel(action, Device);

            VisibilityLightControlPanel = Visibility.Visible;

            // Only channel 0's lighting is loaded here; channel 1's fields keep their default
            // values.
            _LightingEffect0 = Profile.LightingChannelParam.GetEffect(0);
            _VisibilityColor0 = Profile.LightingChannelParam.GetVisibility(0, _LightingEffect0);
            _VisibilityColor0Alt = Profile.LightingChannelParam.GetVisibilityAlt(0, _LightingEffect0);
            _Color0 = Profile.LightingChannelParam.GetColor(0, _LightingEffect0, true);
            _Color0Alt = Profile.LightingChannelParam.GetColorAlt(0, _LightingEffect0, true);
            _VisibilityFrequency = Profile.LightingChannelParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
            _Frequency = Profile.GetLightingSpeed();

            _ChargeBatteryMode = Profile.GetChargeBatteryMode();

            _CutoffHeighty = Profile.GetCutoffHeight();
            // The stored flag is the inverse of what `GetSurfaceDisable` returns, and the two
            // enable flags are derived from that inverted value.
            _SurfaceDisable = !Profile.GetSurfaceDisable();
            if (_SurfaceDisable)
            {
                _SurfaceStartIsEnabled = false;
                _SurfaceHeightIsEnabled = false;
            }
            else
            {
                _SurfaceStartIsEnabled = true;
                _SurfaceHeightIsEnabled = true;
            }

            // The pick goes through the `Color0` property only when the dialog returns true, so a
            // cancelled dialog sends nothing to the device.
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

            _DPI0 = Profile.GetDPIOptionX(0);
            _DPI1 = Profile.GetDPIOptionX(1);
            _DPI2 = Profile.GetDPIOptionX(2);
            _DPI3 = Profile.GetDPIOptionX(3);
            _DPI4 = Profile.GetDPIOptionX(4);
            _DPIActiveIndex = Profile.PerformanceCurrentDPI;

            //=====提升等级
            var commandPerformanceAddLevel = this.WhenAnyValue(x => x.DPILevel, v => v < 5);
            // The `WhenAnyValue` observable enables the command only while the level is below 5;
            // the body rechecks the same bound before incrementing.
            CommandPerformanceAddLevel = ReactiveCommand.Create(() =>
            {
                if (DPILevel < 5)
                    DPILevel += 1;
            }, commandPerformanceAddLevel);

            //=====降低等级
            var commandPerformanceRemoveLevel = this.WhenAnyValue(x => x.DPILevel, v => v > 1);
            CommandPerformanceRemoveLevel = ReactiveCommand.Create(() =>
            {
                if (DPILevel > 1)
                    DPILevel -= 1;
            }, commandPerformanceRemoveLevel);
            // Assigned after both commands exist, with a manual notification so their can-execute
            // observables see the loaded level.
            _DPILevel = Profile.GetPerformanceOptionsCount();
            this.RaisePropertyChanged(nameof(DPILevel));

            // Only posts a request on the device bus; the measured value comes back later through
            // `OnSurfaceTuningResult`.
            CommandStartTuning = ReactiveCommand.Create(() =>
            {
                var messageBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);
                messageBus.SendMessage(Unit.Default, "WriteSurfaceTunningCommand");
            });

            _ReportRate = Profile.GetReportRate();
            _ReportRate_W = Profile.GetReportRate_W();

            // The same per-device bus instance serves every subscription below, each disposed with
            // this view model.
            var deviceMessageBus = Locator.Current.GetService<MessageBus>(Device.DevicePath);

            //======DPI
            //====监听DPI档位改变
            deviceMessageBus
                .Listen<ValueTuple<Galbetor.UI.Navigation.IRoutableDeviceProfile, int, int, int>>("OnCurrentProfileIndexChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    // 避免多次触发
                    if (param.Item1.Detail == this)
                    {
                        // Item2 is truncated to a byte before it is stored.
                        this._DPIActiveIndex = (byte)param.Item2; // 防止停留在DPI设置界面的时候，无法收到消息，其后DPI档位数据会错乱，故采取如下方式
                        this.RaisePropertyChanged(nameof(DPIActiveIndex));
                        //变色龙2——局部更改档位等级，不从设备获取的解决方法。 
                        //在外设上切换档位时，通过读取缓存中的设备值来获取档位等级值，从而达到上层档位同步。
                        Profile.SetPerformanceActiveIndexWithoutNotifiyDevice(param.Item2);
                    }
                })
                .DisposeWith(Disposables);

            //===========进入隐形模式判定===========
            deviceMessageBus
            .Listen<(IRoutableDeviceProfile, int)>("OnCurrentProfileStealthChanged")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(param =>
            {
                // A nonzero Item2 shows the lighting panel, and zero hides it with `Hidden`, not
                // `Collapsed`, which switches the tip to the stealth text.
                if (param.Item1.Detail == this)
                {
                    var state = param.Item2 != 0;
                    VisibilityLightControlPanel = state ? Visibility.Visible : Visibility.Hidden;
                }
            })
            .DisposeWith(Disposables);

            //======电量
            _Battery = "N/A";
            //====监听电量改变
            deviceMessageBus
                .Listen<ValueTuple<IRoutableDeviceProfile, int, int, int>>("OnBatteryChanged")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    // This handler alone checks the profile for null before reading `Detail`.
                    if (param.Item1 is null) return;
                    if (!(param.Item1.Detail == this)) return;
                    UpdateBattery(param.Item2, param.Item3, param.Item4);
                })
                .DisposeWith(Disposables);

            deviceMessageBus
            .Listen<ValueTuple<bool, int>>("OnFwCheck")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(param =>
            {
                // Raises `Fw_Msg` only when the check flag is true and a handler is attached; the
                // event carries no data.
                if (param.Item1 && Fw_Msg != null)
                {
                    Fw_Msg();
                }
            })
            .DisposeWith(Disposables);

            deviceMessageBus
            .Listen<ValueTuple<IRoutableDeviceProfile, int>>("OnSurfaceTuningResult")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(param =>
            {
                // Negative results are ignored. Valid ones are stored in the profile and then read
                // back, so the UI shows the profile's value rather than the raw result.
                if (param.Item1.Detail == this && param.Item2 >= 0)
                {
                    Profile.SetSurfaceValue(param.Item2);
                    _SurfaceValue = Profile.GetSurfaceValue();
                    this.RaisePropertyChanged(nameof(SurfaceValue));
                }
            })
            .DisposeWith(Disposables);

            //响应菜单点击的监听“ProfileChangeKeyAction”
            deviceMessageBus
                .Listen<ValueTuple<IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction>>("ProfileChangeKeyAction")
                .Subscribe(param =>
                {
                    // 避免多次触发
                    if (param.Item1.Detail == this)
                    {
                        // This subscription has no `ObserveOn`, so logging and `SetAction` run on
                        // whichever thread publishes the message.
                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}",
                            param.Item2.DefaultAction.Name,
                            param.Item3.Name,
                            param.Item1.ProfileName);
                        Profile.SetAction(param.Item2, param.Item3);
                    }
                })
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// Clamps the reading to 0 to 100 and picks a text and an icon band; a clamped 0 clears
        /// both. For example, 55 gives "55%" and the 5160 image, or its charge variant in wired
        /// mode.
        /// </summary>
        void UpdateBattery(int read_battery, int debug_voltage, int debug_percent)
        {
            BatteryDebug = $"({debug_voltage}, {debug_percent})";

            var _battery = read_battery;
            if (_battery > 100)
                _battery = 100;
            if (_battery < 0)
                _battery = 0;

            // Zero also covers negative readings after clamping, so the battery display is emptied
            // rather than showing 0%.
            if (_battery == 0)
            {
                BatteryIcon = null;
                Battery = "";
                return;
            }

            Battery = $"{_battery}%";
            // Each band checks wired mode to choose the charging variant of its image.
            if (_battery <= 20) //寰电:1120
            {
                if (IsWireMode) //充电
                    BatteryIcon = new BitmapImage(new Uri(@"Media\battery\charge1120.png", UriKind.Relative));
                else
                    BatteryIcon = new BitmapImage(new Uri(@"Media\battery\1120.png", UriKind.Relative));
            }
            else if (_battery <= 40) //寰电:3140
            {
                if (IsWireMode) //充电
                    BatteryIcon = new BitmapImage(new Uri(@"Media\battery\charge3140.png", UriKind.Relative));
                else
                    BatteryIcon = new BitmapImage(new Uri(@"Media\battery\3140.png", UriKind.Relative));
            }
            else if (_battery <= 60) //寰电:5160
            {
                if (IsWireMode) //充电
                    BatteryIcon = new BitmapImage(new Uri(@"Media\battery\charge5160.png", UriKind.Relative));
                else
                    BatteryIcon = new BitmapImage(new Uri(@"Media\battery\5160.png", UriKind.Relative));
            }
            else if (_battery <= 80) //寰电:7180
            {
                if (IsWireMode) //充电
                    BatteryIcon = new BitmapImage(new Uri(@"Media\battery\charge7180.png", UriKind.Relative));
                else
                    BatteryIcon = new BitmapImage(new Uri(@"Media\battery\7180.png", UriKind.Relative));
            }
            else if (_battery <= 99) //寰电:9199
            {
                if (IsWireMode) //充电
                    BatteryIcon = new BitmapImage(new Uri(@"Media\battery\charge9199.png", UriKind.Relative));
                else
                    BatteryIcon = new BitmapImage(new Uri(@"Media\battery\9199.png", UriKind.Relative));
            }
            else if (_battery == 100) //寰电:100
            {
                // At 100 the same image is used in both modes, and the text is set again to the
                // same value.
                BatteryIcon = new BitmapImage(new Uri(@"Media\battery\100.png", UriKind.Relative));
                Battery = $"{_battery}%";
            }
        }

        /* logger */
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}

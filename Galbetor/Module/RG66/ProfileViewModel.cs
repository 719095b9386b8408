/*
 * Backs a WPF profile page for a device that can have two attached sub-devices. It mirrors the
 * stored two-channel lighting state into bindable properties, rebuilds the mouse key layout, and
 * tracks the attached sub-devices reported over the message bus. Each lighting setter calls
 * Profile.SetLightingEffect with the full current parameter set, swapping in only its own new
 * value, before storing that value and raising change notification. Because of this, the backing
 * fields must always hold what was last sent. The constructor seeds those fields from
 * Profile.LightingChannelParam without going through the setters, then builds the dialog commands
 * and subscribes to MessageBus topics keyed by device session, device path or profile route.
 * Sub-device entries from the bus drive slot visibility, names and connection images, and online
 * sub-devices are announced as devices of their own.
 */
namespace Galbetor.Module.RG66
{
    using Legion.Haller;
    using Galbetor.Module.Common.KeyboardMouse;
    using Galbetor.Module.RG66.Protocol;
    using Galbetor.Module.RG66.Protocol.Layout.Mutation;
    using Galbetor.Service;
    using Galbetor.UI;
    using Galbetor.UI.KeyAction;
    using Galbetor.UI.KeyAction.Interface;
    using Galbetor.UI.KeyAction.Mouse;
    using Galbetor.UI.KeyLayout;
    using Galbetor.UI.KeyLayout.Mutation;
    using Galbetor.UI.Mouse;
    using Galbetor.UI.Navigation;
    using NLog;
    using Newtonsoft.Json.Linq;
    using ReactiveUI;
    using Splat;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Galbetor.UI.Indicator;
    using System;

    /// <summary>
    /// The same DeviceClient instance is handed to the base constructor and kept as
    /// CurrentDeviceClient, so commands and dialogs share its Disposables.
    /// </summary>
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Signature of Fw_Msg, which takes no arguments and is raised when an "update_fw_msg"
        /// message arrives with a true flag.
        /// </summary>
        public delegate void Fw_Msg_Event();

        /// <summary>
        /// These lighting fields are the values last passed to Profile.SetLightingEffect. Channel 0
        /// uses the Color0 and LightingEffect0 fields and channel 1 the Color1 and LightingEffect1
        /// fields. Frequency, random color, mouse buttons, USB backlight, PowerLow and both
        /// low-battery colors travel with every call on either channel.
        /// </summary>
        private byte _SelectedMouseBtns;
        private bool _RandomColor;
        private Color _LowBatteryColor1;
        private Color _LowBatteryColor2;
        private Color _Color0;
        private Color _Color0Alt;
        private int _LightingEffect0;
        private Color _Color1;
        private Color _Color1Alt;
        private int _LightingEffect1;
        public readonly ReactiveCommand<Unit, Unit> CommandColor0;
        public readonly ReactiveCommand<Unit, Unit> CommandColor0Alt;
        public readonly ReactiveCommand<Unit, Unit> CommandColor1;
        public readonly ReactiveCommand<Unit, Unit> CommandColor1Alt;
        public readonly ReactiveCommand<Unit, Unit> CommandColor2;
        public readonly ReactiveCommand<Unit, Unit> CommandColor2Alt;
        /// <summary>
        /// The pairing and delete commands send write requests on the MessageBus registered under
        /// this device's path, and only after their dialog returns true.
        /// </summary>
        public readonly ReactiveCommand<Unit, Unit> CommandDevicePair;
        public readonly ReactiveCommand<Unit, Unit> CommandLowBatteryColor1;
        public readonly ReactiveCommand<Unit, Unit> CommandLowBatteryColor2;

        public readonly ReactiveCommand<Unit, Unit> CommandDriverDelete1;
        public readonly ReactiveCommand<Unit, Unit> CommandDriverDelete2;

        /// <summary>
        /// Display state for sub-device slots 1 and 2, filled from the session-keyed initialization
        /// message and the "_driver" status message.
        /// </summary>
        private string _DriverName_1;
        private string _DriverName_2;
        private bool _DriverLowBattery_1;
        private bool _DriverLowBattery_2;
        private ImageSource _DriverConnecting_1;
        private ImageSource _DriverConnecting_2;
        private Visibility _VisibilityDriverTitle;
        private Visibility _VisibilityDriver_1;
        private Visibility _VisibilityDriver_2;
        private Visibility _VisibilitySpMouseButton;
        private Visibility _VisibilityColorOff;
        private Visibility _VisibilityRandomColor;
        private Visibility _VisibilityColor0;
        private Visibility _VisibilityColor0Alt;
        private Visibility _VisibilityColor1;
        private Visibility _VisibilityColor1Alt;
        private Visibility _VisibilityLightControlPanel;
        private Visibility _VisibilityFrequency;
        private int _Frequency;
        private bool _UsbBackLight;
        private string _LightingTip;

        /// <summary>
        /// Invoked from the "update_fw_msg" listener, and only when the message flag is true and at
        /// least one handler is attached.
        /// </summary>
        public event Fw_Msg_Event Fw_Msg;

        /// <summary>
        /// Device and Device_Path hold the same PrimitiveDevice. Device supplies the session and
        /// path used for bus topics, while Device_Path is compared against the path carried in
        /// incoming messages.
        /// </summary>
        protected PrimitiveDevice Device
        {
            get;
        }

        public PrimitiveDevice Device_Path
        {
            get;
        }

        public Profile Profile
        {
            get;
        }

        /// <summary>
        /// Eight indicators are created in the constructor; each rectangular key button gets one of
        /// them plus the whole list.
        /// </summary>
        public List<CircularIndicatorViewModel> ButtonIndicator;
        public ProfileRaw ProfileRaw { get; }
        /// <summary>
        /// Slot ids and pids are recorded by the initialization listener. A pid of zero or less
        /// marks an empty slot and blocks the matching delete command.
        /// </summary>
        public int Dev_id1 { get; set; }
        public int Dev_id2 { get; set; }
        public int Dev_Pid1 { get; set; }
        public int Dev_Pid2 { get; set; }

        /// <summary>
        /// A two-bit low-battery code built by GetLowBatteryData and decoded by
        /// SetLowBatteryControl: the high bit is the slot's driver type and the low bit the
        /// checkbox. For example, 3 is binary 11.
        /// </summary>
        public byte PowerLow { get; set; }
        public byte SelectedMouseBtns
        {
            get
            {
                return this._SelectedMouseBtns;
            }
            set
            {
                // The device call comes before the field is stored, so the new value is what gets
                // sent. It is sent even when the value is unchanged, because RaiseAndSetIfChanged
                // only skips the notification.
                this.Profile.SetLightingEffect(0, this._LightingEffect0, this._Color0, this._Color0Alt, this._Frequency, this._RandomColor,value,this._UsbBackLight,this.PowerLow, this._LowBatteryColor1, this._LowBatteryColor2);
                this.RaiseAndSetIfChanged(ref this._SelectedMouseBtns, value);
            }
        }

        public bool RandomColor
        {
            get
            {
                return this._RandomColor;
            }
            set
            {
                this.Profile.SetLightingEffect(0, this._LightingEffect0, this._Color0, this._Color0Alt, this._Frequency, value, this._SelectedMouseBtns, this._UsbBackLight, this.PowerLow, this._LowBatteryColor1, this._LowBatteryColor2);
                // Random color and a fixed Color0 are shown as alternatives: turning random on
                // shows the color-off control and hides the Color0 picker, and turning it off
                // reverses both.
                if (value)
                {
                    VisibilityColorOff = Visibility.Visible;
                    VisibilityColor0 = Visibility.Collapsed;
                }
                else
                {
                    VisibilityColorOff = Visibility.Collapsed;
                    VisibilityColor0 = Visibility.Visible;
                }
                this.RaiseAndSetIfChanged(ref this._RandomColor, value);
            }
        }

        public Color LowBatteryColor1
        {
            get
            {
                return this._LowBatteryColor1;
            }
            set
            {
                // Only low-battery color 1 is replaced; every other argument comes from the
                // backing fields, so the stored state is resent unchanged.
                this.Profile.SetLightingEffect(0, this._LightingEffect0, this._Color0, this._Color0Alt, this._Frequency, this._RandomColor, this._SelectedMouseBtns, this._UsbBackLight,this.PowerLow, value, this._LowBatteryColor2);
                this.RaiseAndSetIfChanged(ref this._LowBatteryColor1, value);
            }
        }

        public Color LowBatteryColor2
        {
            get
            {
                return this._LowBatteryColor2;
            }
            set
            {
                this.Profile.SetLightingEffect(0, this._LightingEffect0, this._Color0, this._Color0Alt, this._Frequency, this._RandomColor, this._SelectedMouseBtns, this._UsbBackLight, this.PowerLow, this._LowBatteryColor1, value);
                this.RaiseAndSetIfChanged(ref this._LowBatteryColor2, value);
            }
        }
        public Color Color0
        {
            get
            {
                return this._Color0;
            }
            set
            {
                this.Profile.SetLightingEffect(0, this._LightingEffect0, value, this._Color0Alt, this._Frequency, this._RandomColor, this._SelectedMouseBtns, this._UsbBackLight, this.PowerLow, this._LowBatteryColor1, this._LowBatteryColor2);
                this.RaiseAndSetIfChanged(ref this._Color0, value);
            }
        }

        public Color Color0Alt
        {
            get
            {
                return this._Color0Alt;
            }
            set
            {
                // Color0 is read through its getter here, which returns the same backing field the
                // other setters pass.
                this.Profile.SetLightingEffect(0, this._LightingEffect0, this.Color0, value, this._Frequency, this._RandomColor, this._SelectedMouseBtns, this._UsbBackLight, this.PowerLow, this._LowBatteryColor1, this._LowBatteryColor2);
                this.RaiseAndSetIfChanged(ref this._Color0Alt, value);
            }
        }

        public int LightingEffect0
        {
            get
            {
                return this._LightingEffect0;
            }
            set
            {
                // Choosing an effect replaces both channel 0 colors with those
                // LightingChannelParam holds for that effect. They are written to the backing
                // fields directly, so the Color0 and Color0Alt setters do not each send a separate
                // lighting update.
                this._Color0 = this.Profile.LightingChannelParam.GetColor(0, value);
                this._Color0Alt = this.Profile.LightingChannelParam.GetColorAlt(0, value);
                this.Profile.SetLightingEffect(0, value, this._Color0, this._Color0Alt, this._Frequency, this._RandomColor, this._SelectedMouseBtns, this._UsbBackLight, this.PowerLow, this._LowBatteryColor1, this._LowBatteryColor2);

                // These visibilities are queried after the new effect has been sent. The color-off
                // visibility also depends on the current random-color flag.
                this.VisibilityColor0 = this.Profile.LightingChannelParam.GetVisibility(0, value);
                this.VisibilityColor0Alt = this.Profile.LightingChannelParam.GetVisibilityAlt(0, value);
                this.VisibilityFrequency = this.Profile.LightingChannelParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
                this.VisibilityRandomColor = this.Profile.LightingChannelParam.GetRandomVisibility(0, value);
                this.VisibilityColorOff = this.Profile.LightingChannelParam.GetColorOffVisibility(0, value, this._RandomColor);
                this.VisibilitySpMouseButton = this.Profile.LightingChannelParam.GetSpMouseButtonVisibility(0, value);

                // Manual notifications are needed because both colors bypassed their setters;
                // without them bound pickers would keep showing the previous effect's colors.
                this.RaisePropertyChanged("Color0");
                this.RaisePropertyChanged("Color0Alt");
                this.RaiseAndSetIfChanged(ref this._LightingEffect0, value);
            }
        }

        public Color Color1
        {
            get
            {
                return this._Color1;
            }
            set
            {
                // A channel 1 update still carries the shared values held for channel 0, such as
                // frequency, random color and the low-battery settings.
                this.Profile.SetLightingEffect(1, this._LightingEffect1, value, this._Color1Alt, this._Frequency, this._RandomColor, this._SelectedMouseBtns, this._UsbBackLight, this.PowerLow, this._LowBatteryColor1, this._LowBatteryColor2);
                this.RaiseAndSetIfChanged(ref this._Color1, value);
            }
        }

        public Color Color1Alt
        {
            get
            {
                return this._Color1Alt;
            }
            set
            {
                this.Profile.SetLightingEffect(1, this._LightingEffect1, this._Color1, value, this._Frequency, this._RandomColor, this._SelectedMouseBtns, this._UsbBackLight, this.PowerLow, this._LowBatteryColor1, this._LowBatteryColor2);
                this.RaiseAndSetIfChanged(ref this._Color1Alt, value);
            }
        }

        public int LightingEffect1
        {
            get
            {
                return this._LightingEffect1;
            }
            set
            {
                // Same pattern as LightingEffect0 for channel 1, except that only the two color
                // visibilities are refreshed afterwards.
                this._Color1 = this.Profile.LightingChannelParam.GetColor(1, value);
                this._Color1Alt = this.Profile.LightingChannelParam.GetColorAlt(1, value);
                this.Profile.SetLightingEffect(1, value, this._Color1, this._Color1Alt, this._Frequency, this._RandomColor, this._SelectedMouseBtns, this._UsbBackLight, this.PowerLow, this._LowBatteryColor1, this._LowBatteryColor2);

                this.VisibilityColor1 = this.Profile.LightingChannelParam.GetVisibility(1, value);
                this.VisibilityColor1Alt = this.Profile.LightingChannelParam.GetVisibilityAlt(1, value);

                this.RaisePropertyChanged("Color1");
                this.RaisePropertyChanged("Color1Alt");
                this.RaiseAndSetIfChanged(ref this._LightingEffect1, value);
            }
        }
        /// <summary>
        /// 滑鼠燈光選項群組控制區
        /// </summary>
        #region

        public string DriverName_1
        {
            get
            {
                return this._DriverName_1;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._DriverName_1, value);
            }
        }

        public string DriverName_2
        {
            get
            {
                return this._DriverName_2;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._DriverName_2, value);
            }
        }

        public bool DriverLowBattery_1
        {
            get
            {
                return this._DriverLowBattery_1;
            }
            set
            {
                // PowerLow is recomputed for this slot and then sent with the channel 0 lighting.
                // Both low-battery checkboxes write the same PowerLow, so the one changed last
                // decides the value sent.
                this.GetLowBatteryData(1, value);
                Profile.SetLightingEffect(0, this._LightingEffect0, this._Color0, this._Color0Alt, this._Frequency, this._RandomColor, this._SelectedMouseBtns, this._UsbBackLight, this.PowerLow, this._LowBatteryColor1, this._LowBatteryColor2);
                this.RaiseAndSetIfChanged(ref this._DriverLowBattery_1, value);
            }
        }

        public bool DriverLowBattery_2
        {
            get
            {
                return this._DriverLowBattery_2;
            }
            set
            {
                this.GetLowBatteryData(2, value);
                Profile.SetLightingEffect(0, this._LightingEffect0, this._Color0, this._Color0Alt, this._Frequency, this._RandomColor, this._SelectedMouseBtns, this._UsbBackLight, this.PowerLow, this._LowBatteryColor1, this._LowBatteryColor2);
                this.RaiseAndSetIfChanged(ref this._DriverLowBattery_2, value);
            }
        }

        /// <summary>
        /// Builds PowerLow from a slot number and a checkbox state. The slot's pid sets the high
        /// bit: 0 for pids 403 and 407, 1 for any other pid including zero. A type other than 1 or
        /// 2 leaves it at 0. For example, type 1 with Dev_Pid1 = 403 and isCheck true gives "0" +
        /// "1" = "01", so PowerLow = 1. With Dev_Pid1 = 0 it gives "11", so 3. Unchecking gives 0
        /// or 2.
        /// </summary>
        public void GetLowBatteryData(int type, bool isCheck)
        {
            
            int driverType = 0;
            switch (type)
            {
                case 1:
                    if (Dev_Pid1 != 403 && Dev_Pid1 != 407)  // 插WL滑鼠驅動
                    {
                        driverType = 1;
                    }
                    break;
                case 2:
                    if (Dev_Pid2 != 403 && Dev_Pid2 != 407)  // 插WL滑鼠驅動
                    {
                        driverType = 1;
                    }
                    break;
            }

            int bitData = isCheck ? 1 : 0;
            // 先高再低的二進制字串合併成、再轉10進制
            int res = Convert.ToInt32(driverType.ToString() + bitData.ToString(), 2);

            PowerLow = (byte)res;
        }

        /// <summary>
        /// Decodes PowerLow into the two low-battery checkbox fields. It writes the backing fields
        /// directly, so no change notification is raised, and it only ever sets a checkbox to true,
        /// never clears one.
        /// </summary>
        public void SetLowBatteryControl()
        {
            // 10進制轉8位2進制、顯示用
            string binaryRarData = Convert.ToString(PowerLow, 2);
            // Padding keeps Substring in range for 0 and 1, whose binary strings are a single
            // digit. Only the last two digits count: 1 becomes "001" then "01" and checks slot 1,
            // 3 stays "11" and checks slot 2, and 0 or 2 check neither.
            binaryRarData = "00" + binaryRarData;
            binaryRarData = binaryRarData.Substring(binaryRarData.Length - 2);

            // 判斷開啟的選項
            switch (binaryRarData)
            {
                case "01": // WL有線驅動
                    _DriverLowBattery_1 = true;
                    break;

                case "11": // WL滑鼠驅動
                    _DriverLowBattery_2 = true;
                    break;
            }
        }

        public ImageSource DriverConnecting_1
        {
            get
            {
                return this._DriverConnecting_1;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._DriverConnecting_1, value);
            }
        }

        public ImageSource DriverConnecting_2
        {
            get
            {
                return this._DriverConnecting_2;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._DriverConnecting_2, value);
            }
        }
        public Visibility VisibilityDriverTitle
        {
            get
            {
                return this._VisibilityDriverTitle;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._VisibilityDriverTitle, value);
            }
        }

        public Visibility VisibilityDriver_1
        {
            get
            {
                return this._VisibilityDriver_1;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._VisibilityDriver_1, value);
            }
        }

        public Visibility VisibilityDriver_2
        {
            get
            {
                return this._VisibilityDriver_2;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._VisibilityDriver_2, value);
            }
        }
        public Visibility VisibilitySpMouseButton
        {
            get
            {
                return this._VisibilitySpMouseButton;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._VisibilitySpMouseButton, value);
            }
        }

        public Visibility VisibilityColorOff
        {
            get
            {
                return this._VisibilityColorOff;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._VisibilityColorOff, value);
            }
        }

        public Visibility VisibilityRandomColor
        {
            get
            {
                return this._VisibilityRandomColor;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._VisibilityRandomColor, value);
            }
        }
        
        public Visibility VisibilityColor0
        {
            get
            {
                return this._VisibilityColor0;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._VisibilityColor0, value);
            }
        }

        public Visibility VisibilityColor0Alt
        {
            get
            {
                return this._VisibilityColor0Alt;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._VisibilityColor0Alt, value);
            }
        }

        public Visibility VisibilityColor1
        {
            get
            {
                return this._VisibilityColor1;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._VisibilityColor1, value);
            }
        }

        public Visibility VisibilityColor1Alt
        {
            get
            {
                return this._VisibilityColor1Alt;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._VisibilityColor1Alt, value);
            }
        }
        public Visibility VisibilityLightControlPanel
        {
            get
            {
                return this._VisibilityLightControlPanel;
            }
            set
            {

                this.RaiseAndSetIfChanged(ref this._VisibilityLightControlPanel, value);

                // This check runs after RaiseAndSetIfChanged, so the tip follows the stored value.
                // Any state other than Visible, such as Hidden from the light-control listener,
                // selects the stealth tip, and the text is reloaded on every set, even an
                // unchanged one.
                if (this._VisibilityLightControlPanel == Visibility.Visible)
                {
                    this.LightingTip = Internationalization.FindString("Legion.Mouse.LightingTip");
                }
                else
                {
                    this.LightingTip = Internationalization.FindString("Legion.Mouse.LightingStealthTip");
                }
                
            }
        }
        #endregion

        public Visibility VisibilityFrequency
        {
            get
            {
                return this._VisibilityFrequency;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._VisibilityFrequency, value);
            }
        }

        public int Frequency
        {
            get
            {
                return this._Frequency;
            }
            set
            {
                // Frequency is sent on channel 0 only; channel 1 updates reuse the stored value.
                this.Profile.SetLightingEffect(0, this._LightingEffect0, this._Color0, this._Color0Alt, value, this._RandomColor, this._SelectedMouseBtns, this._UsbBackLight, this.PowerLow, this._LowBatteryColor1, this._LowBatteryColor2);
                this.RaiseAndSetIfChanged(ref this._Frequency, value);
            }
        }

        public bool UsbBackLight
        {
            get
            {
                return this._UsbBackLight;
            }

            set
            {
                this.Profile.SetLightingEffect(0, this._LightingEffect0, this._Color0, this._Color0Alt, this._Frequency, this._RandomColor, this._SelectedMouseBtns, value, this.PowerLow, this._LowBatteryColor1, this._LowBatteryColor2);
                this.RaiseAndSetIfChanged(ref this._UsbBackLight, value);
            }
        }

        public string LightingTip
        {
            get
            {
                return this._LightingTip;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref this._LightingTip, value);
            }
        }

        /// <summary>
        /// Showing the panel also switches LightingTip to the normal lighting tip, through the
        /// VisibilityLightControlPanel setter.
        /// </summary>
        public void OnSelected()
        {
            Logger.Trace("Selected");

            this.VisibilityLightControlPanel = Visibility.Visible;
        }

        /// <summary>
        /// Maps a slot pid to the display name shown for that slot; pids other than 403 and 407
        /// give an empty name.
        /// </summary>
        private string GetDriverName(int pid)
        {
            string modelName = "";
            switch (pid)
            {
                case 403:
                    modelName = "M-VM800";
                    break;
                case 407:
                    modelName = "M-VM800L";
                    break;
            }
            return modelName;
        }
        /// <summary>
        /// Announces an online sub-device as a device of its own on the global bus. Its path and
        /// session are derived from the parent's: session "S" with slot 2 gives session "S_2", the
        /// same string the "_driver" listener sends with "OnDeviceRemove" when that slot goes
        /// offline. Pids other than 403 and 407 leave ModelName empty.
        /// </summary>
        private void OpenDriver(int sub_dev_id, int pid)
        {
            
            string modelName = "";

            switch (pid)
            {
                case 403:
                    modelName = "MG646AB";
                    break;
                case 407:
                    modelName = "MG647AB";
                    break;
            }

            PrimitiveDevice dev = new PrimitiveDevice()
            {
                DevicePath = this.Device.DevicePath + "_Attach_" + sub_dev_id,
                ModelName = modelName,
                Session = this.Device.Session + "_" + sub_dev_id
            };
            
            MessageBus.Current.SendMessage(dev, "OnDeviceArrival");
        }

        public DeviceClient CurrentDeviceClient { get; }
        public Profile ProfileRendering { get; set; }
        public Action<IList<KeyLayoutButtonViewModel>> KeyLayoutGetter { get; set; }

        /// <summary>
        /// Short form taking only a raw profile and a client. The client fills both the key-action
        /// client role and the current-device role, and the other collections and the menu getter
        /// are null, so key context menus come from the client's own generator.
        /// </summary>
        public ProfileViewModel(ProfileRaw profileRaw, DeviceClient client, PrimitiveDevice device, int profile_device_index)
            : this(device, profileRaw, null, null, null, null, false, null, false, client, null, client)
        {
        }

        /// <summary>
        /// Profile has to exist before the lighting fields are seeded from it. Those fields are
        /// seeded before any command or listener exists that could trigger a setter sending them as
        /// a whole.
        /// </summary>
        public ProfileViewModel(PrimitiveDevice device, ProfileRaw profileRaw, IList<ProfileRaw.Key> dp_g_keyboardMouse_k, IList<ProfileRaw.DriverInfoData> dp_s_driver, IList<ProfileRaw.LightingEffect> dp_g_LightControl, IList<ProfileRaw.PerformanceSetting> dp_s_performance_num, bool dp_s_lightCtrl, ProfileRaw.LightSetting_New_Item dp_g_LightCtrl, bool fw_msg, IDeviceProfileModelKeyboardMouseClient client, Func<IDeviceButtonAction, IEnumerable> menuItemsGetter, DeviceClient currentDeviceClient) : base(currentDeviceClient)
        {
            CurrentDeviceClient = currentDeviceClient;
            this.Device = device;
            this.Device_Path = device;
            this.ProfileRaw = profileRaw;
            // Profile index 0 wraps the raw profile; ProfileRendering points at this same
            // instance.
            this.Profile = new Profile(currentDeviceClient, profileRaw, 0);

            // One indicator per button of the Mouse8 layout the key layout hands them to.
            this.ButtonIndicator = Enumerable.Range(0, 8).Select(_ => new CircularIndicatorViewModel()).ToList();

            this.ProfileRendering = this.Profile;

            // Rebuilds the mouse buttons into the caller's list. Each Mouse8 location is matched
            // by Offset to a key of the RG66 matrix, and that key's mouse button is matched to the
            // device action whose default action equals it. The action stays null when nothing
            // matches.
            this.KeyLayoutGetter = key_button_lists =>
            {
                var keyMatrix = RG66LayoutKeyboard.KeyMatrix;

                List<IKeyLayoutLocation> mouseLocations = Mouse8.Locations;

                // 重新載入時需要清空 
                key_button_lists.Clear();

                ISet<IDeviceButtonAction> deviceMatrix = this.Profile.DeviceMatrix;

                int dot_num = 0;

                foreach (IKeyLayoutLocation location in mouseLocations)
                {
                    KeyPosition key = keyMatrix.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null)
                    {
                        IDeviceButtonAction action = deviceMatrix.FirstOrDefault(x => x.DefaultAction is MouseButtonAction && key.KeyAction is MouseButtonAction && ((MouseButtonAction)x.DefaultAction).Equals((MouseButtonAction)key.KeyAction));
                        // Only rectangular locations become buttons, and only they advance
                        // dot_num, so indicators are handed out in the order of those locations.
                        // The eight indicators allow at most eight such locations.
                        if (location is KeyLayoutRectLocation)
                        {
                            // When no menu getter was supplied, context menus fall back to the
                            // client's GenerateKeyActionContextMenu.
                            KeyLayoutButtonViewModel btn = new KeyLayoutButtonViewModel(location, action, false, client, menuItemsGetter ?? (db => client.GenerateKeyActionContextMenu(db)), true, false, ButtonIndicator[dot_num], ButtonIndicator);
                            dot_num ++;
                            key_button_lists.Add(btn);
                        }
                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }
            };

            // Type 0 skips the pid check, so PowerLow is 1 (binary "01"); the stored lighting below
            // then gives its own.
            this.GetLowBatteryData(0, true);

            // The view starts from the stored lighting, which every setter sends whole.
            var lighting = this.Profile.LightingChannelParam;
            // The true argument is passed to each color read here but not in the effect setters.
            // Assigning backing fields avoids sending one lighting update per property during
            // seeding.
            this._LightingEffect0 = lighting.GetEffect(0);
            this._Color0 = lighting.GetColor(0, this._LightingEffect0, true);
            this._Color0Alt = lighting.GetColorAlt(0, this._LightingEffect0, true);
            this._LightingEffect1 = lighting.GetEffect(1);
            this._Color1 = lighting.GetColor(1, this._LightingEffect1, true);
            this._Color1Alt = lighting.GetColorAlt(1, this._LightingEffect1, true);
            this._Frequency = lighting.GetFrequency();
            this._RandomColor = lighting.IsRandomColor();
            this._SelectedMouseBtns = lighting.GetMouseButtons();
            this._UsbBackLight = lighting.IsUsbBackLight();
            this._LowBatteryColor1 = lighting.GetLowBatteryColor(1);
            this._LowBatteryColor2 = lighting.GetLowBatteryColor(2);
            // PowerLow from the stored lighting replaces the value computed above, and
            // SetLowBatteryControl turns it into the checkbox states.
            this.PowerLow = lighting.GetPowerLow();
            this.SetLowBatteryControl();

            // 彈出視窗按鈕
            this.CommandColor0 = ReactiveCommand.Create(() =>
            {
                // A cancelled or closed dialog leaves Color0 unchanged. A confirmed pick goes
                // through the setter and is therefore sent to the device; the other color commands
                // below follow the same pattern.
                ColorPickDialogView dlg = new ColorPickDialogView(this.CurrentDeviceClient.Disposables) { Owner = Application.Current.MainWindow, SelectedColor = this.Color0 };
                if (dlg.ShowDialog() == true)
                {
                    this.Color0 = dlg.SelectedColor;
                }
            });
            this.CommandColor0Alt = ReactiveCommand.Create(() =>
            {
                ColorPickDialogView dlg = new ColorPickDialogView(this.CurrentDeviceClient.Disposables) { Owner = Application.Current.MainWindow, SelectedColor = this.Color0Alt };
                if (dlg.ShowDialog() == true)
                {
                    this.Color0Alt = dlg.SelectedColor;
                }
            });
           
            this.CommandDevicePair = ReactiveCommand.Create(() =>
            {
                var ret = new DongleNewDriverStep1(this.CurrentDeviceClient.Disposables) { Owner = Application.Current.MainWindow }.ShowDialog();
                if (ret == true)
                {
                    // The pair request carries no data; it is only sent when the pairing dialog
                    // returns true.
                    Locator.Current.GetService<MessageBus>(this.Device.DevicePath).SendMessage(Unit.Default, "WriteDevicePairCommand");
                }
            });
            this.CommandDriverDelete1 = ReactiveCommand.Create(() =>
            {
                var ret = new DongleDriverDelete(this.CurrentDeviceClient.Disposables) { Owner = Application.Current.MainWindow }.ShowDialog();
                // A delete is only sent for an occupied slot. The payload is Dev_id1, which the
                // initialization listener sets to 1 for this slot.
                if (ret == true && this.Dev_Pid1 > 0)
                {
                    Locator.Current.GetService<MessageBus>(this.Device.DevicePath).SendMessage(this.Dev_id1, "WriteDriverDelete");
                }
            });
            this.CommandDriverDelete2 = ReactiveCommand.Create(() =>
            {
                var ret = new DongleDriverDelete(this.CurrentDeviceClient.Disposables) { Owner = Application.Current.MainWindow }.ShowDialog();
                // Same as slot 1, with Dev_id2 set to 2 by the initialization listener.
                if (ret == true && this.Dev_Pid2 > 0)
                {
                    Locator.Current.GetService<MessageBus>(this.Device.DevicePath).SendMessage(this.Dev_id2, "WriteDriverDelete");
                }
            });

            this.CommandLowBatteryColor1 = ReactiveCommand.Create(() =>
            {
                ColorPickDialogView dlg = new ColorPickDialogView(this.CurrentDeviceClient.Disposables) { Owner = Application.Current.MainWindow, SelectedColor = this.LowBatteryColor1 };
                if (dlg.ShowDialog() == true)
                {
                    this.LowBatteryColor1 = dlg.SelectedColor;
                }
            });

            this.CommandLowBatteryColor2 = ReactiveCommand.Create(() =>
            {
                ColorPickDialogView dlg = new ColorPickDialogView(this.CurrentDeviceClient.Disposables) { Owner = Application.Current.MainWindow, SelectedColor = this.LowBatteryColor2 };
                if (dlg.ShowDialog() == true)
                {
                    this.LowBatteryColor2 = dlg.SelectedColor;
                }
            });

            //已連接設備監聽，返回 Dev_PID
            MessageBus.Current.Listen<(string, JArray)>(Device.Session + "_driver").Subscribe(param =>
            {
                // Messages for other devices on this topic are ignored by comparing paths. Only
                // the first element of the array is read.
                if (param.Item1 == this.Device_Path.DevicePath)
                {
                    //rf_driver 為 bool
                    var status = (bool)param.Item2[0]["status"];
                    int sub_dev_id = (int)param.Item2[0]["sub_dev_id"];
                    int sub_dev_pid = (int)param.Item2[0]["sub_dev_pid"];
                    var connectStatus = new BitmapImage(new Uri("Media/Disconnecting.png", UriKind.Relative));
                    // When online, the connecting image is shown and the sub-device is announced;
                    // when offline, a removal is requested for the sub-device session
                    // "Session_id".
                    if (status)
                    {
                        connectStatus = new BitmapImage(new Uri("Media/Connecting.png", UriKind.Relative));
                        OpenDriver(sub_dev_id, sub_dev_pid);
                    }
                    else
                    {
                        MessageBus.Current.SendMessage(this.Device.Session + "_" + sub_dev_id, "OnDeviceRemove");
                    }
                        

                    // Slot ids other than 1 and 2 still open or remove the sub-device but update
                    // no image.
                    switch (sub_dev_id)
                    {
                        case 1:
                            DriverConnecting_1 = connectStatus;
                            break;
                        case 2:
                            DriverConnecting_2 = connectStatus;
                            break;
                    }

                }

            });

            //連接裝置 - 初始化
            MessageBus.Current.Listen<(string, JArray)>(Device.Session).Subscribe(param =>
            {
                if (param.Item1 == this.Device_Path.DevicePath)
                {
                    // The title and both slots are hidden first, so a slot missing from this list
                    // stays hidden. Only a populated slot 1 entry shows the title again.
                    this.VisibilityDriverTitle = Visibility.Hidden;
                    this.VisibilityDriver_1 = Visibility.Hidden;
                    this.VisibilityDriver_2 = Visibility.Hidden;

                    for (int i = 0; i < param.Item2.Count; i++)
                    {
                        // 0 :sub_dev_id 從驅動提供制定索引 
                        //      0 = service 自動對應驅動流水號 
                        //      1,2 = 用propID 控制特定驅動
                        // 1 : sub_dev_pid 裝置監聽手冊編號
                        // 2 : sub_dev_online 裝置監聽連線狀醯
                        // 3 : sub_dev_enable 裝置監聽監聽開啟狀醯

                        int sub_dev_id = (int)param.Item2[i]["sub_dev_id"];
                        int sub_dev_pid = (int)param.Item2[i]["sub_dev_pid"];
                        bool sub_dev_online = (bool)param.Item2[i]["sub_dev_online"];
                        int sub_dev_enable = (int)param.Item2[i]["sub_dev_enable"];
                        int sub_dev_battery = (int)param.Item2[i]["sub_dev_battery"];

                        // The image paths are relative URIs, resolved against the application's
                        // base.
                        var connectStatus = new BitmapImage(new Uri("Media/Disconnecting.png", UriKind.Relative));
                        if (sub_dev_online)
                        {
                            connectStatus = new BitmapImage(new Uri("Media/Connecting.png", UriKind.Relative));
                        }
                        switch (sub_dev_id)
                        {
                            case 1:
                                this.Dev_id1 = sub_dev_id;
                                this.Dev_Pid1 = sub_dev_pid;

                                // A pid of zero or less records the slot id and pid but leaves the
                                // slot hidden and unopened.
                                if (this.Dev_Pid1 <= 0)
                                {
                                    break;
                                }
                                VisibilityDriverTitle = Visibility.Visible;
                                VisibilityDriver_1 = Visibility.Visible;
                                DriverConnecting_1 = connectStatus;
                                DriverName_1 = GetDriverName(Dev_Pid1);
                                


                                if (sub_dev_online)
                                {
                                    OpenDriver(sub_dev_id, Dev_Pid1);
                                }
                                break;
                            case 2:
                                this.Dev_id2 = sub_dev_id;
                                this.Dev_Pid2 = sub_dev_pid;
                                if (this.Dev_Pid2 <= 0)
                                {
                                    break;
                                }
                               

                                VisibilityDriver_2 = Visibility.Visible;
                                DriverConnecting_2 = connectStatus;
                                DriverName_2 = GetDriverName(Dev_Pid2);
                                
                                if (sub_dev_online)
                                {
                                    OpenDriver(sub_dev_id, Dev_Pid2);
                                }
                                break;
                        }

                    }
                }
            });

            //同步Fw效能
            MessageBus.Current.Listen<(IRoutableDeviceProfile, int, int, int)>().Subscribe(param =>
            {
                // Only messages for this profile's route apply. Item2 becomes the active
                // performance index without anything being written back to the device.
                if (param.Item1.Detail == this)
                {
                    this.Profile.SetPerformanceActiveIndexWithoutNotifiyDevice(param.Item2);
                }
            });

            // 監聽更新燈效可視化
            MessageBus.Current.Listen<(IRoutableDeviceProfile, int)>().Subscribe(param =>
            {
                if (param.Item1.Detail == this)
                {
                    var lightCtrl = param.Item2;

                    // A value of 0 shows the lighting panel; any other value hides it, and that
                    // also switches LightingTip to the stealth tip.
                    var visibilityPanel = (lightCtrl ==0x0) ? Visibility.Visible: Visibility.Hidden;

                    this.VisibilityLightControlPanel = visibilityPanel;
                }
            });
            //FW通知先執行 event(FW_Msg) =>  Dashboard Singal getter
            MessageBus.Current.Listen<(bool, int)>("update_fw_msg").Subscribe(param =>
            {
                if (param.Item1)
                {
                    if (Fw_Msg != null) Fw_Msg();
                }
            });

            MessageBus.Current.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction)>().Subscribe(param =>
            {
                if (param.Item1.Detail == this) // 在此介面中的改變
                {
                    Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.Item2.DefaultAction.Name, param.Item3.Name, param.Item1.ProfileName);
                    // The new action is stored through Profile.SetAction for the button that Item2
                    // identifies.
                    this.Profile.SetAction(param.Item2, param.Item3);
                }
            });

        }
    }
}

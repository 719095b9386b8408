/*
 * Drives one mouse by turning UI bus messages into pipe-1.0 requests for the daemon client, and by
 * turning the daemon's messages in OnMessage back into stored state and UI notifications.
 * InitDeviceClient must run before any client is built, because the constructor fetches the
 * LiteDatabase it registers and keeps the configuration, profile and macro collections from it for
 * the client's lifetime. A connection sends a sync request, and the sync case hands the reply to
 * ProcessProfileFlash. That method compares the device's flash count with the stored one, resends
 * the active profile when they differ, and rebuilds the profile list. Two DispatcherTimers poll
 * the battery and, on wireless links, watch for reconnection; they share batteryReadCount and the
 * Connected flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using NLog;
using ReactiveUI;
using System.Reactive.Linq;
using Newtonsoft.Json.Linq;
using Galbetor;
using Galbetor.UI;
using Splat;
using Galbetor.Service;
using Galbetor.Database;
using Galbetor.UI.Profile;
using System.Windows.Input;
using System.Windows.Media;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Galbetor.Database.Macro;
using Galbetor.UI.Macro;
using Galbetor.Module.MG646A.Protocol.Layout.Mutation;
using Galbetor.Utility;
using System.Windows;
using System.Windows.Shell;
using System.Windows.Media.Imaging;
using Galbetor.UI.KeyAction;
using Galbetor.Module.Common.KeyboardMouse;
using System.Windows.Threading;
using Galbetor.UI.KeyAction.Mouse;
using System.IO;
using LiteDB;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using Galbetor.UI.KeyAction.Interface;

namespace Galbetor.Module.MG646A
{
    /// <summary>
    /// One instance per connected device session. Profile changes are written to the shared
    /// LiteDatabase collections first and then sent to the daemon under this device's Session.
    /// </summary>
    public class DeviceClient : BaseDeviceClient
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Key under which InitDeviceClient registers the database. The constructor resolves the
        /// database by Device.ModelName, so that name has to equal this string for the lookup to
        /// find the registration.
        /// </summary>
        public static string SupportedDeviceModule()
        {
            return "MG646A";
        }

        /// <summary>
        /// Registers a lazily created LiteDatabase in the Splat locator. The file is opened only
        /// when a client first resolves it, and every later client of the same model gets that same
        /// instance.
        /// </summary>
        public static void InitDeviceClient()
        {
            string Path = CommonPath.GetFilePath($"legion_user_mg646a.db");
            Logger.Trace("mg646a database file at: {0}", Path);

            Locator.CurrentMutable
                .RegisterLazySingleton(() =>
                new LiteDatabase(Path),
                SupportedDeviceModule());
        }

        /// <summary>
        /// Starts at 0 and becomes 1 when a StealthChange message arrives; that case never assigns
        /// any other value.
        /// </summary>
        public int Stealth { get; protected set; } = 0;

        /// <summary>
        /// (1 &lt;&lt; 28) - 1 evaluates to 268,435,455 profiles.
        /// </summary>
        public override int ProfileCountLimitation => (1 << 28) - 1;

        /// <summary>
        /// Stored profiles for this model, each holding a raw profile packet and macro data.
        /// ProcessProfileFlash reads all of them to build the profile list, and create, rename and
        /// delete write through them.
        /// </summary>
        private ILiteCollection<ProfileRaw> ProfilesCollection;

        /// <summary>
        /// Number of outgoing lighting packets still to drop. The light event case sets it to 1
        /// while applying an effect the device reported, and the WriteLightingPacket handler drops
        /// one packet per unit instead of sending it.
        /// </summary>
        private int isLight_Change_Syc = 0;

        private LiteDatabase CurrentDatabase;
        /// <summary>
        /// Single stored configuration record: ActivedProfile is the id of the profile treated as
        /// active, and ActiveFlashCount is the last flash count stored from the device.
        /// RestoreToFactory sets this field to null.
        /// </summary>
        private Configuration CurrentConfiguration;

        /// <summary>
        /// Builds the Media submenu. All items are bound to the same command, so choosing one posts
        /// the pair of this button and the chosen media action.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            ObservableCollection<Control> Collect = new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.PlayPause, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.PrevTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.NextTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.VolUp, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.VolDown, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.VolMute, Command)
            };
            return Collect;
        }

        /// <summary>
        /// Builds the Mouse submenu. The list order is the menu order: XButton2 comes before
        /// XButton1, and the DPI switch comes last.
        /// </summary>
        protected ObservableCollection<Control> LoadMouse(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            ObservableCollection<Control> Collect = new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.Left), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.Right), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.Middle), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.XButton2), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.XButton1), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButtonAction.DPISwitch), Command),
            };
            return Collect;
        }

        /// <summary>
        /// Compared against 1 when the constructor announces CanSetLeftButton; at its initial value
        /// of 0, that announcement is false.
        /// </summary>
        protected int LeftButton = 0;

        /// <summary>
        /// batteryTimer paces battery reads, and connectionTimer exists only on wireless clients.
        /// Both are created in the constructor and stopped in Dispose.
        /// </summary>
        protected DispatcherTimer batteryTimer;
        protected DispatcherTimer connectionTimer;

        /// <summary>
        /// Battery reads sent since start or since the last reconnection reset. It picks the poll
        /// interval in GetBatteryDelayMS, and it lets the first three reads run even while the
        /// window is inactive.
        /// </summary>
        protected int batteryReadCount = 0;

        /// <summary>
        /// The first three reads use a short interval, 3000 ms wired or 15000 ms wireless; every
        /// later read uses 50000 ms. For example, a wireless client with batteryReadCount 2 waits
        /// 15000 ms, and at 3 it waits 50000 ms.
        /// </summary>
        protected long GetBatteryDelayMS()
        {
            if (batteryReadCount < 3)
            {
                if (IsWireMode)
                {
                    return 3000;
                }
                else
                {
                    return 15000;
                }
            }
            else
            {
                return 50000;
            }
        }

        /// <summary>
        /// Read once from the device's deviceMode extra in the constructor. True selects the
        /// shorter first battery intervals and the 0.8 timeout ratio, and it creates no connection
        /// timer.
        /// </summary>
        readonly bool IsWireMode;

        /// <summary>
        /// Current and previous wireless link state, both true at start. The wireless connected
        /// case copies Connected into LastConnected before storing the new status, so Connected
        /// true with LastConnected false means the link has just come back.
        /// </summary>
        protected bool Connected = true;
        protected bool LastConnected = true;

        /// <summary>
        /// Whether the main window is active. WindowActivated messages keep it current, and after
        /// the first three battery reads it decides whether a read is sent.
        /// </summary>
        private bool IsActive = false;
        /// <summary>
        /// Multiplier for the key action and profile write timeouts: 1.0 for wireless, 0.8 once the
        /// constructor sees wired mode.
        /// </summary>
        protected double ratio = 1.0;

        /// <summary>
        /// Setup runs in a fixed order: mode and timeout ratio, window activity tracking, database
        /// and configuration, macros, timers, then one bus subscription per outgoing command. Each
        /// subscription is added to Disposables.
        /// </summary>
        public DeviceClient(Service.PrimitiveDevice device)
            : base(device)
        {
            // check mode
            try
            {
                // A missing or non-boolean deviceMode throws here. The catch asks for this session
                // to be removed and returns, so none of the later setup runs and both timers stay
                // null.
                IsWireMode = device.Extra["deviceMode"].ToObject<bool>();
            }
            catch
            {
                ReactiveUI.MessageBus.Current.SendMessage<string>(Device.Session, "OnDeviceRemove");
                return;
            }

            if (IsWireMode)
            {
                ratio = 0.8;
            }

            Battery = 0;

            // Tracks window activity. On each activation it resends the last battery values with
            // the selected profile, so the UI shows them without waiting for the next poll.
            MessageBus.Current.Listen<bool>("WindowActivated")
                .Subscribe(is_activated =>
                {
                    IsActive = is_activated;

                    if (is_activated)
                    {
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, Percent), "OnBatteryChanged");
                    }
                }
                )
                .DisposeWith(Disposables); ;

            // Seeds IsActive on the UI thread, which owns the main window; the subscription above
            // only sees messages sent after it subscribes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsActive = Application.Current.MainWindow.IsActive;
            });

            // Resolves, by ModelName, the database that InitDeviceClient registered.
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(Device.ModelName);
            var ConfigurationCollection = CurrentDatabase.GetCollection<Configuration>();

            // Uses the first stored configuration, or a new one when the collection is empty.
            // EnableOpeartion binds it to the collection, and Upsert stores it so that later
            // Updata calls have a record to change.
            CurrentConfiguration = ConfigurationCollection.FindAll().FirstOrDefault();
            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration();
            }

            BaseModel.EnableOpeartion(ConfigurationCollection, CurrentConfiguration);
            CurrentConfiguration.Upsert();

            // Macros are kept in this same database, so RestoreToFactory clears profiles and
            // macros from one store.
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();

            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), useCount: true, SW: true);
            NotifyKeyActionContextMenuChange();

            Bus.SendMessage(LeftButton > 1, "CanSetLeftButton");

            // One ActiveDeviceButtonAction per device path, created on first request; Dispose
            // unregisters it under the same key.
            Locator.CurrentMutable
            .RegisterLazySingleton(() =>
            new ActiveDeviceButtonAction(),
            Device.DevicePath);

            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            // The first tick fires with batteryReadCount at 0, so after 3000 ms wired or 15000 ms
            // wireless.
            batteryTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS()) };
            batteryTimer.Tick += ReadPowerTick;
            batteryTimer.Start();

            // Only wireless clients check the link state, every 4000 ms, to restart fast battery
            // reads after a reconnection.
            if (!IsWireMode)
            {
                connectionTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(4000) };
                connectionTimer.Tick += CheckConnectionStatus;
                connectionTimer.Start();
            }

            // client cmd
            Bus.Listen<string>("WriteLightingPacket")
                .Subscribe(lighting =>
                {
                    // Lighting data arrives as a base64 string and is forwarded unchanged under
                    // lighting_data.
                    JObject Lighting = new JObject(
                            new JProperty("lighting_data", lighting));
                    byte[] Test = Convert.FromBase64String(lighting);

                    // Sends only when no drop is pending. Otherwise this packet is discarded and
                    // the pending count goes down by one, so a count of 1 skips exactly one
                    // packet.
                    if (isLight_Change_Syc <= 0)
                    {
                        Client.SendMessage(new PrimitiveMessage()
                        {
                            Schema = "pipe-1.0",
                            Path = "/mg646a/lighting",
                            Method = 1,
                            Session = Device.Session,
                            Content = Lighting,
                        }, writeTimeout: 1000);
                    }
                    else
                    {
                        isLight_Change_Syc -= 1;
                    }
                })
            .DisposeWith(Disposables);

            // Save to model
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction")
                .Subscribe(param =>
                {
                    // Forwards a menu choice with the currently selected profile attached, so the
                    // change lands in whichever profile is selected when the message is handled.
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2), "ProfileChangeKeyAction");
                })
            .DisposeWith(Disposables);

            // client cmd
            Bus.Listen<int>("WriteDPIMaxLevelPacket")
                .Subscribe(max_level =>
                {
                    // Sends the highest DPI level as max_level.
                    JObject DPI = new JObject(
                            new JProperty("max_level", max_level));
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg646a/set_dpi_max_level",
                        Method = 1,
                        Session = Device.Session,
                        Content = DPI,
                    }, writeTimeout: 1000);
                })
            .DisposeWith(Disposables);

            // client cmd
            Bus.Listen<int>("WriteDPIActiveIndexPacket")
                .Subscribe(active =>
                {
                    // Sends the index of the active DPI stage as active_level.
                    JObject DPI = new JObject(
                            new JProperty("active_level", active));
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg646a/set_dpi_active_index",
                        Method = 1,
                        Session = Device.Session,
                        Content = DPI,
                    }, writeTimeout: 1000);
                })
            .DisposeWith(Disposables);

            // client cmd
            Bus.Listen<(int, int, int)>("WritePerformanceValuePacket")
                .Subscribe(DPI =>
                {
                    // The tuple is (index, x, y) and maps in that order onto the index, x and y
                    // fields of one DPI stage.
                    JObject DPI_Arr = new JObject(
                        new JProperty("index", DPI.Item1),
                        new JProperty("x", DPI.Item2),
                        new JProperty("y", DPI.Item3)
                    );

                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg646a/set_dpi_value",
                        Method = 1,
                        Session = Device.Session,
                        Content = DPI_Arr,
                    }, writeTimeout: 1000);
                })
            .DisposeWith(Disposables);

            // client cmd
            Bus.Listen<int>("WriteReportRatePacket")
                .Subscribe(report_rate =>
                {
                    // Forwards the report rate value under report_rate.
                    JObject Report_Rate = new JObject(
                            new JProperty("report_rate", report_rate));
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg646a/set_report_rate",
                        Method = 1,
                        Session = Device.Session,
                        Content = Report_Rate,
                    }, writeTimeout: 1000);
                })
            .DisposeWith(Disposables);

            // client cmd
            Bus.Listen<(string, int)>("WriteActionPacket")
                .Subscribe(act =>
                {
                    JObject Keyaction = new JObject(
                        new JProperty("key_index", act.Item2),
                        new JProperty("key_data", act.Item1));

                    // Key data longer than 64 characters doubles the base timeout, and the ratio
                    // then scales it. Long data on a wired device gives 2000 × 0.8 = 1600 ms,
                    // while short data on wireless stays at 1000 ms.
                    int t = 1000;
                    if (act.Item1.Length > 64)
                    {
                        t = 2000;
                    }

                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg646a/set_keyaction",
                        Method = 1,
                        Session = Device.Session,
                        Content = Keyaction,
                    }, writeTimeout: (int)(t * this.ratio));
                })
            .DisposeWith(Disposables);

            // client cmd
            Bus.Listen<int>("WriteChargeBatteryModePacket")
                .Subscribe(charge_speed =>
                {
                    // Forwards the charge speed setting under charge_speed.
                    JObject Charge_Speed = new JObject(
                            new JProperty("charge_speed", charge_speed));
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg646a/set_charge_speed",
                        Method = 1,
                        Session = Device.Session,
                        Content = Charge_Speed,
                    }, writeTimeout: 1000);
                })
            .DisposeWith(Disposables);

            // Tells the UI that profiles of this device may be deleted.
            Bus.SendMessage(true, "CanDeleteProfile");
        }

        /// <summary>
        /// Runs every 4000 ms on wireless clients. It acts only when the window is active and the
        /// link has just come back: it copies Connected into LastConnected so the reset happens
        /// once per reconnection, then restarts the battery schedule at count 0 so three
        /// short-interval reads follow.
        /// </summary>
        private void CheckConnectionStatus(object sender, EventArgs e)
        {
            if (this.IsActive && this.Connected && !this.LastConnected)
            {
                LastConnected = Connected;
                batteryTimer.Stop();
                batteryReadCount = 0;
                batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                batteryTimer.Start();
            }
        }

        private void ReadPowerTick(object sender, EventArgs e)
        {
            Logger.Trace("## Read battery timeout");
            var Client = Locator.Current.GetService<IDeamonClient>();
            // Reads always run for the first three ticks, and afterwards only while the window is
            // active. A tick that sends nothing leaves the count and interval unchanged. Wireless
            // example: three ticks 15 s apart raise the count to 3, and then the interval becomes
            // 50 s.
            if (this.IsActive || batteryReadCount < 3)
            {
                Logger.Trace("## Read battery command");
                // Sent without waiting for a status; the values are taken up in the battery case
                // of OnMessage.
                Client.SendMessageWithoutStatus(new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/mg646a/get_battery",
                    Session = Device.Session,
                    Content = new JObject()
                });
                batteryReadCount += 1;
                batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                batteryTimer.Start();
            }
        }

        /// <summary>
        /// Handles the sync reply. It makes sure an active profile exists, resends that profile
        /// when the device's flash count differs from the stored one, and then rebuilds the UI
        /// profile list on the main thread.
        /// </summary>
        protected void ProcessProfileFlash(PrimitiveMessage response)
        {
            JObject Response = response.Content as JObject;
            int PendingProfileResult = -1;

            try
            {
                // Throws when the content is not a JObject or has no readable profile_flash_count.
                // The catch then asks for this session to be removed and leaves the profile list
                // untouched.
                PendingProfileResult = Response["profile_flash_count"].ToObject<int>();
            }
            catch (Exception)
            {
                if (response != null)
                {
                    ReactiveUI.MessageBus.Current.SendMessage<string>(Device.Session, "OnDeviceRemove");
                }
                return;
            }

            ProfileRaw PendingProfile = null;
            {
                if (CurrentConfiguration.ActivedProfile != null)
                {
                    PendingProfile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
                }
                // When the active id is unset, or points to a profile that no longer exists, a
                // default profile is inserted and made active. Its name is the localized profile
                // word followed by 1, and its packet is Protocol.DefaultProfile.Raw.
                if (PendingProfile == null)
                {
                    Logger.Error("mg646a database is broken");

                    PendingProfile = new ProfileRaw()
                    {
                        ProfileName = $"{Legion.Haller.Internationalization.FindString("Legion.Profile")} 1",
                        ProfileRawPacket = Protocol.DefaultProfile.Raw
                    };
                    ProfilesCollection.Insert(PendingProfile);

                    CurrentConfiguration.ActivedProfile = PendingProfile.Id;
                    CurrentConfiguration.Updata();
                }

                // When the device's count differs from the stored ActiveFlashCount, the stored
                // active profile and its macros are sent again. Equal counts, such as 5 and 5,
                // skip the write.
                if (CurrentConfiguration.ActiveFlashCount != PendingProfileResult)
                {

                    IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                    string raw = Convert.ToBase64String(PendingProfile.ProfileRawPacket);

                    JObject paramObject = new JObject(
                        new JProperty("profile_packet", raw),
                        new JProperty("profile_macro", PendingProfile.ProfileMacroData));

                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg646a/send_profile",
                        Session = Device.Session,
                        Content = paramObject,
                    }, writeTimeout: 1000);
                }

                // Each stored profile gets a view model bound to its collection. The one whose id
                // equals ActivedProfile becomes current, and CurrentProfile stays null if none
                // matches.
                IRoutableDeviceProfile CurrentProfile = null;
                foreach (ProfileRaw item in ProfilesCollection.FindAll())
                {
                    BaseModel.EnableOpeartion(ProfilesCollection, item);
                    DeviceProfileItemViewModel NewDevice = new DeviceProfileItemViewModel(
                        this,
                        new ProfileViewModel(item, this, Device, 0),
                        item.ProfileName,
                        DeviceViewModel.SelectProfileCommand,
                        DeviceViewModel.DeleteProfileCommand,
                        DeviceViewModel.RenameProfileCommand);

                    if (item.Id == CurrentConfiguration.ActivedProfile)
                    {
                        CurrentProfile = NewDevice;
                    }

                    // The adds are queued to the main thread one per profile. Setting the current
                    // profile and ProfileLoadded are queued after the loop, behind every add.
                    RxApp.MainThreadScheduler.Schedule(() =>
                    {
                        DeviceViewModel.Profiles.Add(NewDevice);
                    });
                }
                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.SetCurrentProfile(CurrentProfile);
                    DeviceViewModel.ProfileLoadded();
                });
            }
        }

        /// <summary>
        /// Battery, Voltage and Percent hold the last battery, battery_voltage and
        /// battery_raw_percent values taken from a battery message.
        /// </summary>
        public int Battery { get; protected set; }

        public int Voltage { get; protected set; }

        public int Percent { get; protected set; }

        /// <summary>
        /// Dispatches daemon messages by path. Unknown paths, current_profile and surface_finished
        /// are ignored. Most cases swallow parse errors, so a malformed message changes only the
        /// fields already assigned before the failing read.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            switch (response.Path)
            {
                case "/mg646a/current_profile":
                    {
                        return;
                    }
                case "/mg646a/surface_finished":
                    {
                        return;
                    }
                case "/mg646a/sync":
                    {
                        try
                        {
                            // A failure while rebuilding the profile list also asks for this
                            // session to be removed.
                            ProcessProfileFlash(response);
                        }
                        catch (Exception)
                        {
                            ReactiveUI.MessageBus.Current.SendMessage<string>(Device.Session, "OnDeviceRemove");
                        }

                        break;
                    }
                case "/mg646a/DPIchanged":
                    {
                        int ProfileID = -1;
                        int PendingI = -1, PendingX = -1, PendingY = -1;

                        try
                        {
                            JContainer Content = response.Content;

                            // All four fields must parse before the UI is told about the DPI
                            // change. If one is missing, both the notification and the count
                            // request are skipped.
                            ProfileID = Content["profile_id"].ToObject<int>();

                            PendingI = Content["index"].ToObject<int>();
                            PendingX = Content["x"].ToObject<int>();
                            PendingY = Content["y"].ToObject<int>();
                            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), PendingI, PendingX, PendingY), "OnCurrentProfileIndexChanged");

                            // sync flash count because hw change
                            Task.Run(async () =>
                            {
                                await Task.Delay(2000);
                                var Client = Locator.Current.GetService<IDeamonClient>();
                                Client.SendMessageWithoutStatus(new PrimitiveMessage()
                                {
                                    Schema = "pipe-1.0",
                                    Path = "/mg646a/get_flash_count",
                                    Session = Device.Session,
                                    Content = new JObject()
                                });
                                return;
                            });
                        }
                        catch (Exception)
                        {
                        }

                        break;
                    }

                //////////////////////////////////////
                // Logic Process 
                /////////////////////////////////////
                case "/mg646a/StealthChange":
                    {
                        int ProfileID = -1;

                        try
                        {
                            JContainer Content = response.Content;

                            // A missing profile_id throws here, and the catch then skips the
                            // stealth update and the count request.
                            ProfileID = Content["profile_id"].ToObject<int>();

                            // Update UI
                            Stealth = 1;

                            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Stealth), "OnCurrentProfileStealthChanged");

                            // sync flash count because hw change
                            Task.Run(async () =>
                            {
                                await Task.Delay(2000);
                                var Client = Locator.Current.GetService<IDeamonClient>();
                                Client.SendMessageWithoutStatus(new PrimitiveMessage()
                                {
                                    Schema = "pipe-1.0",
                                    Path = "/mg646a/get_flash_count",
                                    Session = Device.Session,
                                    Content = new JObject()
                                });
                                return;
                            });
                        }
                        catch (Exception)
                        {
                        }

                        break;
                    }
                case "/mg646a/battery":
                    {
                        JContainer Content;
                        try
                        {
                            Content = response.Content;
                            // Fields are assigned in order. If battery_voltage is missing, Battery
                            // keeps its new value, Voltage and Percent keep their old ones, and no
                            // notification is sent.
                            Battery = Content["battery"].ToObject<int>();
                            Voltage = Content["battery_voltage"].ToObject<int>();
                            Percent = Content["battery_raw_percent"].ToObject<int>();

                            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, Percent), "OnBatteryChanged");
                        }
                        catch (Exception)
                        {
                        }

                        break;
                    }
                case "/mg646a/flash_count":
                    {
                        int PendingProfileResult = -1;

                        try
                        {
                            // Stores the device's count, so the next sync compares against this
                            // value.
                            PendingProfileResult = response.Content["flash_count"].ToObject<int>();

                            CurrentConfiguration.ActiveFlashCount = PendingProfileResult;
                            CurrentConfiguration.Updata();
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }
                case "/mg646a/wireless_2_4g_connected":
                    {
                        bool is_connected;
                        string message;

                        try
                        {
                            is_connected = response.Content["status"].ToObject<bool>();
                            // Shifting the old status into LastConnected lets
                            // CheckConnectionStatus detect a false-to-true change.
                            LastConnected = Connected;
                            Connected = is_connected;

                            // Only a drop is announced, as a red status bar message; a
                            // reconnection is handled by CheckConnectionStatus.
                            if (!is_connected)
                            {
                                message = $"(VM501){Legion.Haller.Internationalization.FindString("Legion.Mouse.Offline")} ";
                                MessageBus.Current.SendMessage((message,
                                       Color.FromRgb(255, 0, 0),
                                       8000),
                                       "NotifyOnlyStatusBarWithColor");
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }
                //////////////////////////////////////
                // Lighting Event
                /////////////////////////////////////
                case "/mg646a/event/light":
                    {
                        // Decodes the base64 lighteffect_packet into a reader and parses it
                        // against the stored active profile.
                        BinaryReader lightReader = new BinaryReader(new MemoryStream(Convert.FromBase64String(((response.Content as JObject)["lighteffect_packet"]).ToString())));
                        ProfileRaw item = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
                        Protocol.Lighting Layout_light = new Protocol.Lighting(Device, lightReader, item);

                        // The drop count is set before SetLightingEffect, so the next lighting
                        // packet posted on the bus is discarded rather than written back to the
                        // device.
                        int SetItem = Layout_light.GetEffect_Syc(0);
                        isLight_Change_Syc = 1;

                        Color color = Layout_light.GetColor_Syc(0, SetItem);
                        Color sec_color = Layout_light.GetColorAlt(0, SetItem);
                        Layout_light.SetLightingEffect(0, SetItem, color, sec_color, Layout_light.GetFrequency());
                        ProfileView.SetLightingEffect(SetItem);
                        break;
                    }
                default:
                    break;
            }
        }


        /// <summary>
        /// Requests a sync, whose handling in the sync case rebuilds the profile list and resends
        /// the profile when the counts differ. It then reports a firmware check with (true, 0).
        /// </summary>
        public override void OnDeviceConnected()
        {
            var Client = Locator.Current.GetService<IDeamonClient>();
            Client.SendMessageWithoutStatus(new PrimitiveMessage()
            {
                Schema = "pipe-1.0",
                Path = "/mg646a/sync",
                Method = 0,
                Session = Device.Session,
            });

            Bus.SendMessage((true, 0), "OnFwCheck");
        }

        /// <summary>
        /// The profile id travels as a single byte, so it is limited to 0 through 255.
        /// </summary>
        public void SetAndWriteProfileSelectedPacket(byte selected)
        {
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

            JObject Selected = new JObject(
                            new JProperty("selected_profile_id", selected));

            Client.SendMessage(new PrimitiveMessage()
            {
                Schema = "pipe-1.0",
                Path = "/mg646a/set_current_profile_id",
                Method = 1,
                Session = Device.Session,
                Content = Selected,
            }, writeTimeout: 1000);
        }

        /// <summary>
        /// Timers are stopped through null checks because an early return in the constructor leaves
        /// them null. The ActiveDeviceButtonAction registered for this device path is removed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            batteryTimer?.Stop();
            connectionTimer?.Stop();
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Clears stored profiles, the configuration and macros, deletes the separate color
        /// database file, and then sends the restore command to the device. CurrentConfiguration is
        /// left null afterwards.
        /// </summary>
        public override void RestoreToFactory()
        {
            ProfilesCollection.DeleteMany(x => true);
            CurrentConfiguration.Delete();
            CurrentConfiguration = null;
            CurrentMacroManager.Restory();

            File.Delete(CommonPath.GetFilePath($"legion_user_mg646a_color.db"));

            var Client = Locator.Current.GetService<IDeamonClient>();
            JObject restore_cmd = new JObject();
            Client.SendMessage(new PrimitiveMessage()
            {
                Schema = "pipe-1.0",
                Path = "/mg646a/restore_factory",
                Method = 1,
                Session = Device.Session,
                Content = restore_cmd
            }, writeTimeout: 1000);
        }

        public override ImageSource GetDeviceIcon()
        {
            // Relative URI to the device icon image bundled with the module.
            return new BitmapImage(new Uri(@"\Module\mg646a\Media\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Builds the key action menu for one button. Each command posts ChangeKeyAction, which the
        /// constructor's subscription forwards with the selected profile, and then calls
        /// ProfileView.SetButtonClick.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            var data_command_left = ReactiveCommand.Create<(IDeviceButtonAction, IBareButtonAction), Unit>(param =>
            {
                Bus.SendMessage(param, "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var data_command = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                // Restore to default pairs the button with its own DefaultAction.
                Bus.SendMessage((param, param.DefaultAction), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var data_command_disabale = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                // Disable assigns the Disable1 mouse action to the button.
                Bus.SendMessage((param, (IBareButtonAction)new MouseButtonAction(MouseButtonAction.Disable1)), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var data_command_gamemode = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, MouseActionTable.GameModeNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            MouseButtonAction macro = deviceButtonAction.DefaultAction as MouseButtonAction;
            if (macro != null && (macro.Scancode == MouseButtonAction.Disable1 || macro.Scancode == MouseButtonAction.Disable2))
            {
                var turn_off_macro = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
                {
                    Bus.SendMessage((param, (IBareButtonAction)new MouseButtonAction(macro.Scancode)), "ChangeKeyAction");
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                });

                MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, turn_off_macro);
            }

            var data_bind_key = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                // Opens a modal key binding dialog owned by the main window; the rest of this
                // command runs only after the dialog closes.
                BindKeyWindow bind_key_dlg = new BindKeyWindow(Disposables);
                bind_key_dlg.Owner = Application.Current.MainWindow;
                bind_key_dlg.TextType.Text = "Mouse";
                bind_key_dlg.ShowDialog();

                bool? bind_key_dialog_result = bind_key_dlg.DialogResult;

                if (bind_key_dialog_result == true)
                {
                    if (bind_key_dlg.mKBAction != null)
                    {
                        // Nothing is sent when the dialog was cancelled, returned no action, or
                        // names the action the button already has.
                        if (bind_key_dlg.TextKeyName.Text != param.CurrentAction.Name)
                        {
                            string val_text = bind_key_dlg.TextKeyName.Text;
                            byte[] val_byte = bind_key_dlg.rBtye;

                            // Builds a five-byte key matrix from the dialog's first two bytes, so
                            // rBtye needs at least two entries. An action already mapped to the
                            // same matrix is reused; otherwise a new keyboard action is added to
                            // the shared KeyMatrixMap, where later lookups find it.
                            byte[] newKeymatrix = new byte[] { 0xfe, val_byte[0], val_byte[1], 0x00, 0x00 };

                            IBareButtonAction existamap = MouseActionTable.GetKeyMatrixAction(newKeymatrix);
                            if (existamap == null)
                            {
                                IBareButtonAction newactmap = new Galbetor.UI.KeyAction.Keyboard.KBBaseAction(val_byte, val_text);
                                MouseActionTable.KeyMatrixMap.Add(newactmap, newKeymatrix);
                                existamap = newactmap;
                            }

                            if (existamap != null)
                            {
                                Bus.SendMessage((param, existamap), "ChangeKeyAction");
                            }
                        }
                    }
                }

                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Menu order: Mouse submenu, bind key, Media submenu, disable, restore to default.
            ObservableCollection<Control> Collects = new ObservableCollection<Control>()
            {
                MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("Legion.Mouse"), LoadMouse(deviceButtonAction, data_command_left)),
                MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, data_bind_key),
                MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("Legion.Media"),LoadMedia(deviceButtonAction, data_command_left)),
                MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, data_command_disabale),
                MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, data_command),
            };

            return Collects;
        }

        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            // Only profiles backed by a ProfileViewModel are renamed; any other detail type is
            // left unchanged.
            if (current.Detail is ProfileViewModel ProfileView)
            {
                ProfileView.ProfileRaw.ProfileName = name;
                ProfileView.ProfileRaw.Updata();
            }
        }

        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            // A new profile starts from the default raw packet with an empty macro list. It is
            // stored at once, and the returned wrapper is not added to DeviceViewModel.Profiles
            // here.
            var item = new ProfileRaw()
            {
                ProfileName = name,
                ProfileRawPacket = Protocol.DefaultProfile.Raw,
                ProfileMacroData = new System.Collections.Generic.List<byte[]>(),
            };

            BaseModel.EnableOpeartion(ProfilesCollection, item);
            item.Upsert();

            return new DeviceProfileItemViewModel(
                        this,
                        new ProfileViewModel(item, this, Device, 0),
                        name,
                        DeviceViewModel.SelectProfileCommand,
                        DeviceViewModel.DeleteProfileCommand,
                        DeviceViewModel.RenameProfileCommand);
        }

        /// <summary>
        /// Number of whole 64-unit packages in count, rounded down; for example, 130 gives 2 and 63
        /// gives 0.
        /// </summary>
        protected int PackageCount(int count)
        {
            double limitation = 64;
            return (int)Math.Floor(count / limitation);
        }

        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            // Records the profile as active before sending it, so a later sync treats it as the
            // profile to restore.
            if (profile.Detail is ProfileViewModel item)
            {
                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

                // Record current profile
                CurrentConfiguration.ActivedProfile = item.ProfileRaw.Id;
                CurrentConfiguration.Upsert();

                string raw = Convert.ToBase64String(item.ProfileRaw.ProfileRawPacket);

                JObject paramObject = new JObject(
                    new JProperty("profile_packet", raw),
                    new JProperty("profile_macro", item.ProfileRaw.ProfileMacroData));

                Client.SendMessage(new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/mg646a/send_profile",
                    Session = Device.Session,
                    Content = paramObject,
                }, writeTimeout: (int)((2000 + (item.ProfileRaw.ProfileMacroData != null ? item.ProfileRaw.ProfileMacroData.Count * 2000 : 0)) * ratio));
            }
        }

        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            // Deletes the stored record when the detail is a ProfileViewModel.
            if (profile.Detail is ProfileViewModel item)
            {
                item.ProfileRaw.Delete();
            }

            // When the deleted profile was selected, the first other entry in Profiles becomes
            // current and is written to the device.
            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                IRoutableDeviceProfile result = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(result);
                WriteCurrentProfileToDevice(result);
            }
        }

        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {
        }
    }
}

/*
 * Connects one MG638 device to the app: it keeps that device's profiles, macros and settings in a
 * per-module LiteDB database, and passes requests between the UI message bus and a daemon client.
 * InitDeviceClient registers the database before any instance exists. The constructor loads the
 * stored configuration, subscribes to bus messages and starts timers. Each bus message becomes a
 * "pipe-1.0" request on an /mg638 path, and daemon replies come back through OnMessage, which
 * updates the shared battery, connection, flash-count and lighting state. OnDeviceConnected sends
 * the first sync request, and its reply drives ProcessProfileFlash, which pushes the active
 * profile to the device if needed and fills the profile list.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using LiteDB;
using Galbetor;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG638.Protocol;
using Galbetor.Module.MG638.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using Galbetor.Utility;
using Legion.Haller;
using NLog;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Splat;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Linq;
using Configuration = Galbetor.Module.MG646A.Configuration;
using DefaultProfile = Galbetor.Module.MG646A.Protocol.DefaultProfile;
using Lighting = Galbetor.Module.MG646A.Protocol.Lighting;

namespace Galbetor.Module.MG638
{
    /// <summary>
    /// 设备管理器
    /// 继承自 BaseDeviceClient, 管理设备的DI和设备的交互
    /// </summary>
    public class DeviceClient : BaseDeviceClient
    {
        /// <summary>
        /// One logger shared by every instance of this class.
        /// </summary>
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stored profile records from the module database, read and written by the constructor,
        /// ProcessProfileFlash, the light-event handler, profile creation and RestoreToFactory.
        /// </summary>
        ILiteCollection<ProfileRaw> ProfilesCollection;
        /// <summary>
        /// A skip counter for outgoing lighting writes. The light-event handler sets it to 1, and
        /// each WriteLightingPacket message that arrives while it is positive lowers it by one
        /// instead of being sent.
        /// </summary>
        int isLight_Change_Syc;
        /// <summary>
        /// Database resolved in the constructor under Device.ModelName. Every collection used by
        /// this client comes from it.
        /// </summary>
        LiteDatabase CurrentDatabase;
        /// <summary>
        /// The single configuration record. It holds the active profile id and the last known flash
        /// count, and the constructor creates it when the collection is empty.
        /// </summary>
        Configuration CurrentConfiguration;

        protected int LeftButton;
        /// <summary>
        /// Polls the battery. Its interval comes from GetBatteryDelayMS and is recalculated after
        /// every read.
        /// </summary>
        protected DispatcherTimer batteryTimer;
        /// <summary>
        /// Created only in wireless mode. It checks every 4 seconds whether the link has come back.
        /// </summary>
        protected DispatcherTimer connectionTimer;
        /// <summary>
        /// Battery reads issued since construction or since the last handled reconnect.
        /// GetBatteryDelayMS uses it to choose between the short and long polling intervals.
        /// </summary>
        protected int batteryReadCount;

        /// <summary>
        /// Current 2.4G link state and the state before the last status message.
        /// CheckConnectionStatus acts on a false-to-true change between them.
        /// </summary>
        protected bool Connected = true;
        protected bool LastConnected = true;
        /// <summary>
        /// Multiplier for daemon request timeouts. It is 1 in wireless mode and 0.8 in wired mode,
        /// so a 1000 ms timeout becomes 800 ms when wired.
        /// </summary>
        protected double ratio = 1;
        /// <summary>
        /// Module key under which InitDeviceClient registers the database.
        /// </summary>
        public static string SupportedDeviceModule()
        {
            return "MG638";
        }

        /// <summary>
        /// Registers a lazy singleton LiteDatabase under the "MG638" contract. The constructor
        /// resolves it by Device.ModelName, so that name must match this contract, and this method
        /// must run before any client is built.
        /// </summary>
        public static void InitDeviceClient()
        {
            string DataBasePath = CommonPath.GetFilePath("legion_user_mg638.db");
            Logger.Trace("mg638 database file at: {0}", DataBasePath);
            Locator.CurrentMutable.RegisterLazySingleton<LiteDatabase>(() =>
            {
                // Runs only on the first resolve, so the database file is opened when the first
                // client asks for it.
                return new LiteDatabase(DataBasePath, null);
            }, SupportedDeviceModule());
        }

        /// <summary>
        /// Set to 1 by the StealthChange message and published with the selected profile.
        /// </summary>
        public int Stealth { get; protected set; }

        /// <summary>
        /// Read from device.Extra["deviceMode"] in the constructor. True means wired, which
        /// shortens timeouts and battery polling and skips the connection timer.
        /// </summary>
        private readonly bool IsWireMode;
        public override int ProfileCountLimitation => 268435455;
        /// <summary>
        /// Mirrors whether the main window is active. Battery polling and reconnect handling only
        /// run while it is true.
        /// </summary>
        private bool IsActive = false;
        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            {
                try
                {
                    // If "deviceMode" is missing or not a bool, the catch publishes OnDeviceRemove
                    // and returns from the constructor. Everything after that point, including the
                    // timers and the CanDeleteProfile message, is then skipped.
                    IsWireMode = device.Extra["deviceMode"].ToObject<bool>();
                }
                catch
                {
                    MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                    return;
                }

                if (IsWireMode)
                {
                    ratio = 0.8;
                }
                // Starts at 0 until the first "/mg638/battery" reply arrives.
                Battery = 0;
                // Each time the window becomes active, the last battery values are published again
                // so the UI shows them at once.
                MessageBus.Current.Listen<bool>("WindowActivated").Subscribe(is_activated =>
                {
                    IsActive = is_activated;
                    if (is_activated)
                    {
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, Percent), "OnBatteryChanged");
                    }
                }).DisposeWith(Disposables);

                // MainWindow belongs to the UI thread, so its starting activation state is read
                // through the dispatcher. Later changes arrive through WindowActivated.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    IsActive = Application.Current.MainWindow.IsActive;
                });

                CurrentDatabase = Locator.Current.GetService<LiteDatabase>(Device.ModelName);
                var __Configuration = CurrentDatabase.GetCollection<Configuration>();
                // Only the first configuration record is used. If there is none, a new one is made
                // and saved immediately by the Upsert below.
                CurrentConfiguration = __Configuration.FindAll().FirstOrDefault();
                if (CurrentConfiguration == default)
                {
                    CurrentConfiguration = new Configuration();
                }
                // EnableOpeartion is called before the record's own Upsert. Profiles get the same
                // call before they are saved through their own methods.
                __Configuration.EnableOpeartion(CurrentConfiguration);
                CurrentConfiguration.Upsert();

                ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();

                // Macros live in the same database file as the profiles.
                CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true);
                NotifyKeyActionContextMenuChange();
                // Tells listeners whether LeftButton is greater than 1.
                Bus.SendMessage(LeftButton > 1, "CanSetLeftButton");
                // Registers a button-action singleton keyed by this device's path. Dispose
                // unregisters it with the same key.
                Locator.CurrentMutable.RegisterLazySingleton(() => new ActiveDeviceButtonAction(), Device.DevicePath);
                // The daemon client captured by every bus subscription below.
                var Client = Locator.Current.GetService<IDeamonClient>();

                // The first battery read comes after 3000 ms when wired or 15000 ms when wireless,
                // because batteryReadCount is still 0.
                batteryTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS())
                };
                batteryTimer.Tick += ReadPowerTick;
                batteryTimer.Start();
                // Only wireless devices can drop their link, so only they get a connection check.
                if (!IsWireMode)
                {
                    connectionTimer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromMilliseconds(4000)
                    };
                    connectionTimer.Tick += CheckConnectionStatus;
                    connectionTimer.Start();
                }

                // The lighting string is Base64 and is forwarded unchanged as "lighting_data". It
                // is decoded first, so a string that is not valid Base64 throws before anything is
                // sent.
                Bus.Listen<string>("WriteLightingPacket").Subscribe(lighting =>
                {
                    var LightingData = new JObject(new JProperty("lighting_data", lighting));
                    var bytes = Convert.FromBase64String(lighting);
                    // Example: after a light event sets the counter to 1, the next lighting
                    // message only lowers it to 0, and the one after that is sent.
                    if (isLight_Change_Syc <= 0)
                    {
                        Client.SendMessage(new PrimitiveMessage
                        {
                            Schema = "pipe-1.0",
                            Path = "/mg638/lighting",
                            Method = HttpVerb.Post,
                            Session = Device.Session,
                            Content = LightingData
                        });
                    }
                    else
                    {
                        isLight_Change_Syc--;
                    }
                }).DisposeWith(Disposables);

                // Adds the currently selected profile to a key-action change and publishes it
                // again as ProfileChangeKeyAction. The context-menu commands below publish
                // ChangeKeyAction.
                Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction").Subscribe(param =>
                {
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2), "ProfileChangeKeyAction");
                }).DisposeWith(Disposables);

                // Each of the next four subscriptions turns one bus message into one POST on its
                // own /mg638 path, using the client's default timeout.
                Bus.Listen<int>("WriteDPIMaxLevelPacket").Subscribe(max_level =>
                {
                    var DpiMaxLevelData = new JObject(new JProperty("max_level", max_level));
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638/set_dpi_max_level",
                        Method = HttpVerb.Post,
                        Session = Device.Session,
                        Content = DpiMaxLevelData
                    });
                }).DisposeWith(Disposables);

                Bus.Listen<int>("WriteDPIActiveIndexPacket").Subscribe(active =>
                {
                    var ActiveLevelData = new JObject(new JProperty("active_level", active));
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638/set_dpi_active_index",
                        Method = HttpVerb.Post,
                        Session = Device.Session,
                        Content = ActiveLevelData
                    });
                }).DisposeWith(Disposables);

                // The tuple is (level index, x DPI, y DPI), sent as "index", "x" and "y".
                Bus.Listen<(int, int, int)>("WritePerformanceValuePacket").Subscribe(DPI =>
                {
                    var DPIData = new JObject(new JProperty("index", DPI.Item1), new JProperty("x", DPI.Item2), new JProperty("y", DPI.Item3));
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638/set_dpi_value",
                        Method = HttpVerb.Post,
                        Session = Device.Session,
                        Content = DPIData
                    });
                }).DisposeWith(Disposables);

                Bus.Listen<int>("WriteReportRatePacket").Subscribe(report_rate =>
                {
                    var ReportRateData = new JObject(new JProperty("report_rate", report_rate));
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638/set_report_rate",
                        Method = HttpVerb.Post,
                        Session = Device.Session,
                        Content = ReportRateData
                    });
                }).DisposeWith(Disposables);

                // The tuple is (key data string, key index). Longer data gets more time: a
                // 100-character string in wired mode waits 2000 × 0.8 = 1600 ms, and a short one
                // waits 1000 ms.
                Bus.Listen<(string, int)>("WriteActionPacket").Subscribe(act =>
                {
                    var Action = new JObject(new JProperty("key_index", act.Item2), new JProperty("key_data", act.Item1));
                    var Timeout = 1000;
                    if (act.Item1.Length > 64)
                    {
                        Timeout = 2 * 1000;
                    }
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638/set_keyaction",
                        Method = HttpVerb.Post,
                        Session = Device.Session,
                        Content = Action
                    }, (int)(Timeout * ratio));
                }).DisposeWith(Disposables);
            }

            // Sits outside the setup block. The early return in the deviceMode catch skips it.
            Bus.SendMessage(true, "CanDeleteProfile");
        }

        /// <summary>
        /// Returns the battery poll interval. The first three reads are 3 s apart when wired or 15
        /// s when wireless, then 50 s apart. For example, counts 0, 1 and 2 give the short interval
        /// and 3 gives 50000 ms.
        /// </summary>
        protected long GetBatteryDelayMS()
        {
            if (batteryReadCount < 3)
            {
                if (IsWireMode)
                {
                    return 3000;
                }
                return 15000;
            }
            return 50000;
        }

        /// <summary>
        /// Runs on the wireless connection timer. When the window is active and the link has gone
        /// from down to up, it resets the read count and restarts the battery timer, so the battery
        /// is read again at the short interval.
        /// </summary>
        private void CheckConnectionStatus(object sender, EventArgs e)
        {
            if (IsActive && Connected && !LastConnected)
            {
                // Copying Connected into LastConnected marks the reconnect as handled, so later
                // ticks do not restart the timer again.
                LastConnected = Connected;
                batteryTimer.Stop();
                batteryReadCount = 0;
                batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                batteryTimer.Start();
            }
        }

        /// <summary>
        /// Sends one battery read while the window is active or fewer than three reads have been
        /// made. Otherwise the tick does nothing, but the timer keeps running, so polling resumes
        /// when the window becomes active again.
        /// </summary>
        private void ReadPowerTick(object sender, EventArgs e)
        {
            Logger.Trace("## Read battery timeout");
            var Client = Locator.Current.GetService<IDeamonClient>();
            if (IsActive || batteryReadCount < 3)
            {
                Logger.Trace("## Read battery command");
                // No reply is awaited here. The result arrives later as "/mg638/battery" in
                // OnMessage.
                Client.SendMessageWithoutStatus(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg638/get_battery",
                    Session = Device.Session,
                    Content = new JObject()
                });
                // The count goes up before the interval is recalculated, so the third read is the
                // one that switches the timer to 50 s.
                batteryReadCount++;
                batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                batteryTimer.Start();
            }
        }

        /// <summary>
        /// Handles the sync reply. It ensures an active profile exists, resends it when the
        /// device's flash count differs from the stored one, and then fills the UI profile list.
        /// </summary>
        protected void ProcessProfileFlash(PrimitiveMessage response)
        {
            var ProfileConfigure = response.Content as JObject;

            int flash_count = -1;

            try
            {
                // A reply without "profile_flash_count" is treated as the device going away.
                flash_count = ProfileConfigure["profile_flash_count"].ToObject<int>();
            }
            catch (Exception)
            {
                MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                return;
            }

            ProfileRaw CurrentProfile = null;

            if (CurrentConfiguration.ActivedProfile != default)
            {
                // ActivedProfile defaults to an empty id, so there is no lookup until a profile
                // has been made active.
                CurrentProfile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
            }

            //  装置还没烧Profile, 制作一个当前的Profile并烧进去
            if (CurrentProfile == null)
            {
                Logger.Error("mg638 database is broken");
                // When no active profile is found, a default one named "<Profile> 1" is created,
                // stored and made active, so the steps below always have a profile.
                CurrentProfile = new ProfileRaw
                {
                    ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1",
                    ProfileRawPacket = DefaultProfile.Raw
                };
                ProfilesCollection.Insert(CurrentProfile);
                CurrentConfiguration.ActivedProfile = CurrentProfile.Id;
                CurrentConfiguration.Updata();
            }

            // The stored ActiveFlashCount is updated by "/mg638/flash_count" replies. A different
            // count from the device means it no longer matches the stored profile, so the active
            // profile packet and its macros are sent again with a 1000 ms timeout.
            if (CurrentConfiguration.ActiveFlashCount != flash_count)
            {
                var Client = Locator.Current.GetService<IDeamonClient>();
                var RawPacket = Convert.ToBase64String(CurrentProfile.ProfileRawPacket);
                var KeyGrabActionData = new JObject(new JProperty("profile_packet", RawPacket),
                    new JProperty("profile_macro", CurrentProfile.ProfileMacroData));
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg638/send_profile",
                    Session = Device.Session,
                    Content = KeyGrabActionData
                }, 1000);
            }

            // One item view model is built for each stored profile. The one whose id matches the
            // active profile becomes the selection.
            IRoutableDeviceProfile CurrentProfileView = null;
            foreach (var profile in ProfilesCollection.FindAll())
            {
                ProfilesCollection.EnableOpeartion(profile);
                var ProfileItemViewModel = new DeviceProfileItemViewModel(this, new ProfileViewModel(
                    profile, this, Device, 0), profile.ProfileName,
                    DeviceViewModel.SelectProfileCommand,
                    DeviceViewModel.DeleteProfileCommand,
                    DeviceViewModel.RenameProfileCommand);
                if (profile.Id == CurrentConfiguration.ActivedProfile)
                {
                    CurrentProfileView = ProfileItemViewModel;
                }
                // Adding to Profiles is scheduled on the main-thread scheduler, so the collection
                // is only changed on the UI thread.
                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.Profiles.Add(ProfileItemViewModel);
                });
            }
            // Scheduled after every addition, so the selection is set and the load is reported
            // once the list is full.
            RxApp.MainThreadScheduler.Schedule(() =>
            {
                DeviceViewModel.SetCurrentProfile(CurrentProfileView);
                DeviceViewModel.ProfileLoadded();
            });
        }

        /// <summary>
        /// Battery, Voltage and Percent are overwritten together from each "/mg638/battery" reply.
        /// </summary>
        public int Battery { get; protected set; }

        public int Voltage { get; protected set; }

        public int Percent { get; protected set; }

        /// <summary>
        /// Sends each daemon reply or event to its handler by path. Paths with no case are ignored.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            switch (response.Path)
            {
                // Any failure while processing sync, including a malformed reply, is reported as
                // device removal.
                case "/mg638/sync":
                    try
                    {
                        ProcessProfileFlash(response);
                    }
                    catch (Exception)
                    {
                        MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                    }
                    break;
                // The device changed DPI itself. The UI is updated right away, and two seconds
                // later the flash count is requested so the stored count follows the device's own
                // write.
                case "/mg638/DPIchanged": // 目前DPI可被硬件变更
                    try
                    {
                        var TaskRead = response.Content;
                        int Profileindex = TaskRead["profile_id"].ToObject<int>();
                        int levelIndex = TaskRead["index"].ToObject<int>();
                        int DPIValueX = TaskRead["x"].ToObject<int>();
                        int DPIValueY = TaskRead["y"].ToObject<int>();
                        // "profile_id" must still be present and parse, but the message uses the
                        // selected profile from the UI.
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), levelIndex, DPIValueX, DPIValueY), "OnCurrentProfileIndexChanged");
                        Task.Run(async () =>
                        {
                            await Task.Delay(2000);
                            var Client = Locator.Current.GetService<IDeamonClient>();
                            Client.SendMessageWithoutStatus(new PrimitiveMessage
                            {
                                Schema = "pipe-1.0",
                                Path = "/mg638/get_flash_count",
                                Session = Device.Session,
                                Content = new JObject()
                            });
                        });
                    }
                    catch (Exception) { return; }
                    break;
                // Stealth is set to 1 whatever the payload says, followed by the same delayed
                // flash-count request as for DPI.
                case "/mg638/StealthChange":
                    try
                    {
                        var TaskRead = response.Content;
                        int Profileindex = TaskRead["profile_id"].ToObject<int>();
                        Stealth = 1;
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Stealth), "OnCurrentProfileStealthChanged");
                        Task.Run(async () =>
                        {
                            await Task.Delay(2000);
                            var Client = Locator.Current.GetService<IDeamonClient>();
                            Client.SendMessageWithoutStatus(new PrimitiveMessage
                            {
                                Schema = "pipe-1.0",
                                Path = "/mg638/get_flash_count",
                                Session = Device.Session,
                                Content = new JObject()
                            });
                        });
                    }
                    catch (Exception) { return; }
                    break;
                // These two paths are accepted and need no handling.
                case "/mg638/current_profile":
                    break;
                case "/mg638/surface_finished":
                    break;
                // If any of the three fields is missing or not an integer, the handler returns
                // before anything is published.
                case "/mg638/battery":
                    try
                    {
                        var TaskRead = response.Content;
                        Battery = TaskRead["battery"].ToObject<int>();
                        Voltage = TaskRead["battery_voltage"].ToObject<int>();
                        Percent = TaskRead["battery_raw_percent"].ToObject<int>();
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(),
                            Battery,
                            Voltage,
                            Percent),
                            "OnBatteryChanged");
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    break;
                // Stores the device's flash count. The next sync compares against this value to
                // decide whether to resend the profile.
                case "/mg638/flash_count":
                    try
                    {
                        var TaskRead = response.Content;
                        int flash_count = TaskRead["flash_count"].ToObject<int>();
                        CurrentConfiguration.ActiveFlashCount = flash_count;
                        CurrentConfiguration.Updata();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    break;
                // Keeps the previous state in LastConnected before storing the new one, so
                // CheckConnectionStatus can see a down-to-up change. A lost link shows a red
                // status-bar warning with duration value 8000.
                case "/mg638/wireless_2_4g_connected":
                    try
                    {
                        bool status = response.Content["status"].ToObject<bool>();
                        LastConnected = Connected;
                        Connected = status;
                        if (!status)
                        {
                            string warning = $"(VM500){Internationalization.FindString("Legion.Mouse.Offline")} ";
                            MessageBus.Current.SendMessage((warning, Color.FromRgb(0xFF, 0x00, 0x00), 8000), "NotifyOnlyStatusBarWithColor");
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    break;
                // The device changed its lighting. The Base64 "lighteffect_packet" is read through
                // a Lighting object built with the active profile, and the effect and colours at
                // index 0 are applied to the stored profile and the view. Unlike the other cases
                // this has no try block, so a malformed packet throws out of OnMessage.
                case "/mg638/event/light":
                    var rb = new BinaryReader(new MemoryStream(Convert.FromBase64String(((response.Content as JObject)["lighteffect_packet"]).ToString())));
                    var db = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
                    var mLighting = new Lighting(Device, rb, db);
                    var effect = mLighting.GetEffect_Syc(0);
                    // Set before the profile and view are updated, so the next WriteLightingPacket
                    // message is absorbed instead of being sent to the device.
                    isLight_Change_Syc = 1;
                    var color = mLighting.GetColor_Syc(0, effect);
                    var colorAlt = mLighting.GetColorAlt(0, effect);
                    mLighting.SetLightingEffect(0, effect, color, colorAlt, mLighting.GetFrequency());
                    ProfileView.SetLightingEffect(effect);
                    break;
            }
        }

        /// <summary>
        /// Starts the startup sequence: the sync request's reply is handled by ProcessProfileFlash
        /// through OnMessage.
        /// </summary>
        public override void OnDeviceConnected()
        {
            Locator.Current.GetService<IDeamonClient>().SendMessageWithoutStatus(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/mg638/sync",
                Method = HttpVerb.Get,
                Session = Device.Session
            });

            Bus.SendMessage((true, 0), "OnFwCheck");
        }
        /// <summary>
        /// Selects an on-device profile slot by id, with a 1000 ms timeout that is not scaled by
        /// ratio.
        /// </summary>
        public void SetAndWriteProfileSelectedPacket(byte selected)
        {
            var Client = Locator.Current.GetService<IDeamonClient>();
            var SelectedData = new JObject(new JProperty("selected_profile_id", selected));
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/mg638/set_current_profile_id",
                Method = HttpVerb.Post,
                Session = Device.Session,
                Content = SelectedData
            }, 1000);
        }

        /// <summary>
        /// Null-conditional stops are needed because the connection timer is never created in wired
        /// mode, and neither timer exists if the constructor returned early.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            batteryTimer?.Stop();
            connectionTimer?.Stop();
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Clears local data first: all profiles, the configuration record, the macros and the
        /// colour database file. It then asks the device to reset. CurrentConfiguration stays null
        /// after this.
        /// </summary>
        public override void RestoreToFactory()
        {
            ProfilesCollection.DeleteMany(_ => true);
            CurrentConfiguration.Delete();
            CurrentConfiguration = default;
            CurrentMacroManager.Restory();
            // File.Delete does not throw if the file does not exist.
            File.Delete(CommonPath.GetFilePath("legion_user_mg638_color.db"));
            var Client = Locator.Current.GetService<IDeamonClient>();
            var RestoreFactoryData = new JObject();
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/mg638/restore_factory",
                Method = HttpVerb.Post,
                Session = Device.Session,
                Content = RestoreFactoryData
            }, 1000);
        }

        public override ImageSource GetDeviceIcon()
        {
            // A relative URI, resolved against the application's resources when the image loads.
            return new BitmapImage(new Uri("\\Module\\mg638\\Media\\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Builds the media submenu. All six entries share the command passed in, which receives
        /// the (button, action) pair when an entry is chosen.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction,
            ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                (Control)MenuUtility.CreateFromAction<Unit>(deviceButtonAction, MouseActionTable.PlayPause, Command),
                (Control)MenuUtility.CreateFromAction<Unit>(deviceButtonAction, MouseActionTable.PrevTrack, Command),
                (Control)MenuUtility.CreateFromAction<Unit>(deviceButtonAction, MouseActionTable.NextTrack, Command),
                (Control)MenuUtility.CreateFromAction<Unit>(deviceButtonAction, MouseActionTable.VolUp, Command),
                (Control)MenuUtility.CreateFromAction<Unit>(deviceButtonAction, MouseActionTable.VolDown, Command),
                (Control)MenuUtility.CreateFromAction<Unit>(deviceButtonAction, MouseActionTable.VolMute, Command)
            };
        }

        /// <summary>
        /// Builds the mouse submenu: left, right and middle buttons, both extra buttons and DPI
        /// switch.
        /// </summary>
        protected ObservableCollection<Control> LoadMouse(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control> {
                (Control)MenuUtility.CreateFromAction<Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.Left), Command),
                (Control)MenuUtility.CreateFromAction<Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.Right), Command),
                (Control)MenuUtility.CreateFromAction<Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.Middle), Command),
                (Control)MenuUtility.CreateFromAction<Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.XButton2), Command),
                (Control)MenuUtility.CreateFromAction<Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.XButton1), Command),
                (Control)MenuUtility.CreateFromAction<Unit>(deviceButtonAction, new MouseButtonAction(MouseButtonAction.DPISwitch), Command)
            };
        }

        /// <summary>
        /// Builds the right-click menu for one button. Each command publishes ChangeKeyAction,
        /// which the constructor's subscription turns into ProfileChangeKeyAction for the selected
        /// profile, and then calls ProfileView.SetButtonClick.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            var ChangeProfileAction = ReactiveCommand.Create<(IDeviceButtonAction, IBareButtonAction), Unit>(param =>
            {
                Bus.SendMessage(param, "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // "Restore to default" assigns the button's own DefaultAction back to it.
            var RestoreFactoryCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, param.DefaultAction), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // "Disable" assigns the Disable1 mouse action.
            var DisableFunctionCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, (IBareButtonAction)new MouseButtonAction(MouseButtonAction.Disable1)), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, MouseActionTable.GameModeNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            if (deviceButtonAction.DefaultAction is MouseButtonAction MB)
            {
                if (MB.Scancode == MouseButtonAction.Disable1 || MB.Scancode == MouseButtonAction.Disable2)
                {
                    var MBQuickResetFunctionCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
                    {
                        Bus.SendMessage((param, (IBareButtonAction)new MouseButtonAction(MB.Scancode)), "ChangeKeyAction");
                        ProfileView.SetButtonClick();
                        return Unit.Default;
                    });
                    MenuUtility.Create<IDeviceButtonAction, Unit>(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, MBQuickResetFunctionCommand);
                }
            }

            // Opens a modal key-binding dialog. A binding is applied only when the dialog is
            // confirmed, an action was captured and the chosen key name differs from the current
            // one.
            var ChangeKBActionCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                var Window = new BindKeyWindow(Disposables)
                {
                    Owner = Application.Current.MainWindow,
                };
                Window.TextType.Text = "Mouse";
                Window.ShowDialog();
                if (Window.DialogResult == true && Window.mKBAction != null && Window.TextKeyName.Text != param.CurrentAction.Name)
                {
                    var key_name = Window.TextKeyName.Text;
                    var key_data = Window.rBtye;
                    // The lookup key is five bytes: 0xFE, the first two captured bytes, then two
                    // zeros. An action not yet in KeyMatrixMap is added, so later lookups for the
                    // same key reuse it.
                    var key_hash = new byte[5] { 0xFE, key_data[0], key_data[1], 0, 0 };
                    var key_confiure = MouseActionTable.GetKeyMatrixAction(key_hash);
                    if (key_confiure == null)
                    {
                        var KBAction = new KBBaseAction(key_data, key_name);
                        MouseActionTable.KeyMatrixMap.Add(KBAction, key_hash);
                        key_confiure = KBAction;
                    }
                    if (key_confiure != null)
                    {
                        Bus.SendMessage((param, key_confiure), "ChangeKeyAction");
                    }
                }

                // Runs even when the dialog was cancelled or nothing changed.
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Top-level menu order: mouse submenu, bind key, media submenu, disable, restore to
            // default.
            return new ObservableCollection<Control>
            {
                (Control)MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Mouse"), LoadMouse(deviceButtonAction, ChangeProfileAction)),
                (Control)MenuUtility.Create<IDeviceButtonAction, Unit>(Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, ChangeKBActionCommand),
                (Control)MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction, ChangeProfileAction)),
                (Control)MenuUtility.Create<IDeviceButtonAction, Unit>(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, DisableFunctionCommand),
                (Control)MenuUtility.Create<IDeviceButtonAction, Unit>(Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, RestoreFactoryCommand)
            };
        }

        /// <summary>
        /// Only profiles backed by a ProfileViewModel are renamed and saved. Any other kind is left
        /// unchanged.
        /// </summary>
        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            if (current.Detail is ProfileViewModel profile)
            {
                profile.ProfileRaw.ProfileName = name;
                profile.ProfileRaw.Updata();
            }
        }

        /// <summary>
        /// Creates and stores a profile with the default raw packet and an empty macro list.
        /// Nothing is sent to the device until it is written as the current profile.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            var profile = new ProfileRaw
            {
                ProfileName = name,
                ProfileRawPacket = DefaultProfile.Raw,
                ProfileMacroData = new System.Collections.Generic.List<byte[]>()
            };
            ProfilesCollection.EnableOpeartion(profile);
            profile.Upsert();
            return new DeviceProfileItemViewModel(this, new ProfileViewModel(profile, this, Device, 0), name,
                DeviceViewModel.SelectProfileCommand,
                DeviceViewModel.DeleteProfileCommand,
                DeviceViewModel.RenameProfileCommand);
        }


        /// <summary>
        /// Counts full 64-unit blocks, rounding down. For example, 130 gives 2 and 63 gives 0.
        /// </summary>
        protected int PackageCount(int count)
        {
            return (int)Math.Floor(count / 64.0);
        }

        /// <summary>
        /// Makes the profile active, saves the configuration, then sends its packet and macros. The
        /// timeout grows with the macro count: three macros give (2000 + 3 × 2000) = 8000 ms
        /// wireless or 6400 ms wired, and a null macro list gives 2000 ms.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel profileDetail)
            {
                var Client = Locator.Current.GetService<IDeamonClient>();
                CurrentConfiguration.ActivedProfile = profileDetail.ProfileRaw.Id;
                CurrentConfiguration.Upsert();
                var RawPacket = Convert.ToBase64String(profileDetail.ProfileRaw.ProfileRawPacket);
                var KeyGrabActionData = new JObject(new JProperty("profile_packet", RawPacket),
                    new JProperty("profile_macro", profileDetail.ProfileRaw.ProfileMacroData));
                int Timeout = 2000;
                if (profileDetail.ProfileRaw.ProfileMacroData != null)
                    Timeout += profileDetail.ProfileRaw.ProfileMacroData.Count * 2000;
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg638/send_profile",
                    Session = Device.Session,
                    Content = KeyGrabActionData
                }, (int)(Timeout * ratio));
            }
        }

        /// <summary>
        /// Deletes the stored record. If the deleted profile was selected, the first other profile
        /// in the list is selected and written to the device.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel profileDetail)
            {
                profileDetail.ProfileRaw.Delete();
            }

            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var setSelect = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(setSelect);
                WriteCurrentProfileToDevice(setSelect);
            }
        }
        /// <summary>
        /// Has no effect for this device.
        /// </summary>
        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {
        }
    }
}

/*
 * Connects one device to a background daemon client. User settings become "pipe-1.0" messages, and
 * replies come back through OnMessage. InitDeviceClient registers a lazily opened per-model LiteDB
 * under the model key, and the constructor looks that database up by device.ModelName. The
 * constructor then loads or creates the single Configuration row and subscribes to bus messages,
 * each of which sends one daemon message built from its payload. When the device connects it is
 * asked to sync, and that reply runs ProcessProfileFlash, which resends the stored active profile
 * when the flash counts differ and fills the profile list. Two DispatcherTimers poll the battery
 * and, in wireless mode only, the connection state, and both share the counters and flags kept in
 * the fields.
 */
using Galbetor.Database;
using Galbetor.Database.Macro;
using Internationalization = Legion.Haller.Internationalization;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG638A.Protocol;
using Galbetor.Module.MG638A.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Mouse;
using Galbetor.UI.Navigation;
using Galbetor.Utility;
using LiteDB;
using Newtonsoft.Json.Linq;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using DefaultProfile = Galbetor.Module.MG646A.Protocol.DefaultProfile;

namespace Galbetor.Module.MG638A
{
    /// <summary>
    /// Owns the device's profile storage, its bus subscriptions and its timers; subscriptions are
    /// added to Disposables and the timers are stopped in Dispose.
    /// </summary>
    public class DeviceClient : BaseDeviceClient
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This key is the Splat contract for the database and, lowercased, part of the database
        /// file names used here and in RestoreToFactory.
        /// </summary>
        public static string SupportedDeviceModule() { return "MG638A"; }
        public static void InitDeviceClient()
        {
            // With the key "MG638A" this builds the path for "legion_user_mg638a.db" through
            // CommonPath.
            string DatabaseFilePath = CommonPath.GetFilePath($"legion_user_{SupportedDeviceModule().ToLower()}.db");
            Logger.Trace($"mg638a database file at: {DatabaseFilePath}");
            // Only a factory is registered here; the LiteDatabase is opened on the first
            // GetService call with this contract, which the constructor makes.
            Locator.CurrentMutable.RegisterLazySingleton(() => new LiteDB.LiteDatabase(DatabaseFilePath), SupportedDeviceModule());
        }
        private ILiteCollection<ProfileRaw> ProfilesCollection;
        /// <summary>
        /// Count of incoming lighting packets to drop. The light event in OnMessage sets it to 1,
        /// and the WriteLightingPacket handler consumes it by decrementing instead of sending.
        /// </summary>
        private int isLight_Change_Syc = 0;
        private LiteDatabase CurrentDatabase;
        private Configuration CurrentConfiguration;
        public int Stealth { get; protected set; }
        public override int ProfileCountLimitation => 268435455;
        protected int LeftButton;
        #region LoadContextMenu
        /// <summary>
        /// Builds the media submenu; each item passes the pair of target button and chosen action
        /// to Command when clicked.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.PlayPause, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.PrevTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.NextTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.VolUp, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.VolDown, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.VolMute, Command)
            };
        }
        /// <summary>
        /// Builds the mouse submenu in display order, with XButton2 listed before XButton1 and the
        /// DPI switch last; every item routes through the same Command.
        /// </summary>
        protected ObservableCollection<Control> LoadMouse(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control> {
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(System.Windows.Input.MouseButton.Left), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(System.Windows.Input.MouseButton.Right), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(System.Windows.Input.MouseButton.Middle), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(System.Windows.Input.MouseButton.XButton2), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(System.Windows.Input.MouseButton.XButton1), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButtonAction.DPISwitch), Command) };
        }
        #endregion
        /// <summary>
        /// Number of battery reads since the last reset; GetBatteryDelayMS picks the fast interval
        /// while it is below 3, and CheckConnectionStatus resets it to 0.
        /// </summary>
        protected int batteryReadCount = 0;
        private readonly bool IsWireMode;
        private bool IsActive;
        /// <summary>
        /// Connected and LastConnected both start true and are updated together by the wireless
        /// status message, so CheckConnectionStatus sees a change only after a reported disconnect.
        /// </summary>
        protected bool Connected = true;
        protected bool LastConnected = true;
        protected DispatcherTimer batteryTimer;
        protected DispatcherTimer connectionTimer;
        /// <summary>
        /// Scale applied to the key action and profile write waits; it is 0.8 in wired mode, so a
        /// 2000 ms wait becomes 1600, and stays 1 in wireless mode.
        /// </summary>
        protected double ratio = 1;
        /// <summary>
        /// For the first three reads it returns 3000 ms when wired and 15000 ms when wireless; from
        /// the third read on it returns 50000 ms in both modes.
        /// </summary>
        protected long GetBatteryDelayMS()
        {
            if (batteryReadCount < 3)
            {
                if (IsWireMode) return 3000;
                return 15000;
            }
            return 50000;
        }
        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            try
            {
                // If Extra has no "deviceMode" entry or it is not a bool, the device is reported
                // removed and the constructor returns early, leaving the timers and database
                // unset; Dispose checks the timers for null for this reason.
                IsWireMode = device.Extra["deviceMode"].ToObject<bool>();
            }
            catch
            {
                MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                return;
            }
            if (IsWireMode) ratio = 0.8;
            Battery = 0;

            // On each activation the last known battery values are republished, so a view that
            // opens later still gets the current reading.
            MessageBus.Current
                .Listen<bool>("WindowActivated")
                .Subscribe(is_activated =>
                {
                    IsActive = is_activated;
                    if (is_activated)
                    {
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, Percent), "OnBatteryChanged");
                    }
                }).DisposeWith(Disposables);
            // Seeds IsActive from the main window on the UI thread, because the subscription above
            // only sees later activation changes.
            Application.Current.Dispatcher.Invoke((Action)(() => { IsActive = Application.Current.MainWindow.IsActive; }));
            // Looks up the database registered by InitDeviceClient; it is found only when
            // device.ModelName equals the key used there.
            CurrentDatabase = Locator.Current.GetService<LiteDB.LiteDatabase>(device.ModelName);
            var Configurations = CurrentDatabase.GetCollection<Configuration>();
            // Only the first stored Configuration row is used; on an empty collection a new one is
            // created, bound to the collection and upserted, so it always exists afterwards.
            CurrentConfiguration = Configurations.FindAll().FirstOrDefault();
            if (CurrentConfiguration == null) CurrentConfiguration = new Configuration();
            Configurations.EnableOpeartion(CurrentConfiguration);
            CurrentConfiguration.Upsert();
            // The profile and macro collections come from the same per-model database as the
            // configuration.
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);
            NotifyKeyActionContextMenuChange();
            // Tells the view whether the left button may be remapped, from the value currently
            // held in LeftButton.
            Bus.SendMessage(LeftButton > 1, "CanSetLeftButton");


            // One ActiveDeviceButtonAction per device path; Dispose unregisters it with the same
            // key.
            Locator.CurrentMutable.RegisterLazySingleton(() => new ActiveDeviceButtonAction(), device.DevicePath);
            var Client = Locator.Current.GetService<IDeamonClient>();


            // With batteryReadCount at 0, the first tick comes after 3000 ms when wired or 15000
            // ms when wireless.
            batteryTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS())
            };
            batteryTimer.Tick += ReadPowerTick;
            batteryTimer.Start();


            // Connection polling runs only without a wire, every 4000 ms; connectionTimer stays
            // null otherwise, which is why Dispose uses a null-conditional stop.
            if (!IsWireMode)
            {
                connectionTimer = new DispatcherTimer()
                {
                    Interval = TimeSpan.FromMilliseconds(4000)
                };
                connectionTimer.Tick += CheckConnectionStatus;
                connectionTimer.Start();
            }

            // The Base64 lighting string is forwarded unchanged as "lighting_data"; an invalid
            // Base64 string makes FromBase64String throw inside the handler before anything is
            // sent.
            Bus.Listen<string>("WriteLightingPacket").Subscribe(
                lighting => {
                    var LightingParam = new JObject(
                        new JProperty("lighting_data", lighting)
                        );
                    var l_array = Convert.FromBase64String(lighting);

                    // While the counter is positive, one packet is dropped per message. After a
                    // device-side light event sets it to 1, only the next packet is skipped.
                    if (isLight_Change_Syc > 0)
                    {
                        isLight_Change_Syc--;
                    }
                    else
                    {
                        Client.SendMessage(new PrimitiveMessage()
                        {
                            Schema = "pipe-1.0",
                            Path = "/mg638a/lighting",
                            Method = 1,
                            Session = Device.Session,
                            Content = LightingParam
                        }, 1000);
                    }
                }).DisposeWith(Disposables);

            // Adds the currently selected profile to the pair so profile listeners know which
            // profile the new key action belongs to.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction").Subscribe(param => Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2), "ProfileChangeKeyAction")).DisposeWith(Disposables);
            // Each of these handlers wraps its bus payload in a JSON object under a fixed key and
            // sends it to its own path with a wait value of 1000.
            Bus.Listen<int>("WriteDPIMaxLevelPacket")
                .Subscribe(
                max_level =>
                {
                    var max_level_param = new JObject(
                        new JProperty("max_level", max_level)
                        );
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638a/set_dpi_max_level",
                        Method = 1,
                        Session = Device.Session,
                        Content = max_level_param
                    }, 1000);
                }).DisposeWith(Disposables);
            Bus.Listen<int>("WriteDPIActiveIndexPacket")
                .Subscribe(active =>
                {
                    var active_level_param = new JObject(
                        new JProperty("active_level", active)
                        );
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638a/set_dpi_active_index",
                        Method = 1,
                        Session = Device.Session,
                        Content = active_level_param
                    }, 1000);
                }).DisposeWith(Disposables);
            // The tuple is read as DPI level index, then the x value, then the y value.
            Bus.Listen<(int, int, int)>("WritePerformanceValuePacket")
                .Subscribe(DPI =>
                {
                    var active_level_param = new JObject(
                        new JProperty("index", DPI.Item1),
                        new JProperty("x", DPI.Item2),
                        new JProperty("y", DPI.Item3)    
                        );
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638a/set_dpi_value",
                        Method = 1,
                        Session = Device.Session,
                        Content = active_level_param
                    }, 1000);
                }).DisposeWith(Disposables);
            Bus.Listen<int>("WriteReportRatePacket")
                .Subscribe(
                report_rate =>
                {
                    var report_rate_param = new JObject(
                        new JProperty("report_rate", report_rate)
                        );
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638a/set_report_rate",
                        Method = 1,
                        Session = Device.Session,
                        Content = report_rate_param
                    }, 1000);
                }
                ).DisposeWith(Disposables);
            // Item1 is the encoded key data and Item2 the key index. Data longer than 64
            // characters doubles the wait; for example, 100 characters in wired mode gives 2000 ×
            // 0.8 = 1600.
            Bus.Listen<(string, int)>("WriteActionPacket")
                .Subscribe(
                act => {
                    var act_param = new JObject(
                        new JProperty("key_index", act.Item2),
                        new JProperty("key_data", act.Item1)
                        );
                    int wait_ms = 1000;
                    if (act.Item1.Length > 64) wait_ms = 2000;
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638a/set_keyaction",
                        Method = 1,
                        Session = Device.Session,
                        Content = act_param
                    }, (int)(wait_ms * ratio));
                }
                ).DisposeWith(Disposables);
            // Starts tuning on the device, then shows the tuning window modally; ShowDialog keeps
            // this handler waiting until the window is closed.
            Bus.Listen<Unit>("WriteSurfaceTunningCommand")
                .Subscribe(_ =>
                {
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638a/start_surface_tuning",
                        Method = 1,
                        Session = Device.Session
                    }, 1000);
                    var TuningWindow = new SurfaceTuningWindow(Disposables) { Owner = Application.Current.MainWindow };
                    // Registers this window instance under the device path so the
                    // "/mg638a/surface_finished" case can find it, close it and unregister it.
                    Locator.CurrentMutable.Register(() => TuningWindow, device.DevicePath);
                    TuningWindow.ShowDialog();
                }
                ).DisposeWith(Disposables);

            Bus.Listen<int>("WriteCutoffHeightLevelPacket").Subscribe(
                level =>
                {
                    var tuning_level_param = new JObject(
                        new JProperty("surface_tuning_level", level)
                        );
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638a/set_surface_tuning",
                        Method = 1,
                        Session = Device.Session,
                        Content = tuning_level_param
                    }, 1000);
                }
                ).DisposeWith(Disposables);

            Bus.Listen<int>("WriteSurfaceDisablePacket").Subscribe(
                enable_lod_switch =>
                {
                    var lod_param = new JObject(
                        new JProperty("enable_lod_switch", enable_lod_switch)
                        );
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg638a/set_lod_switch",
                        Method = 1,
                        Session = Device.Session,
                        Content = lod_param
                    }, 1000);
                }
                ).DisposeWith(Disposables);
            // Lets the view enable profile deletion for this device.
            Bus.SendMessage(true, "CanDeleteProfile");
        }

        /// <summary>
        /// This acts only while the window is active and the last wireless status moved the state
        /// to connected. It resets the read count so the fast battery reads start again, once.
        /// </summary>
        private void CheckConnectionStatus(object sender, EventArgs e)
        {
            // All three conditions must hold: the window is active, the latest status is connected
            // and it differs from the previous one. That means only a disconnected-to-connected
            // transition passes.
            if(IsActive)
            if (Connected)
                if (LastConnected != Connected )
                {
                    // Copying Connected into LastConnected makes later ticks skip until a new
                    // status message changes the pair again.
                    LastConnected = Connected;
                    // The timer is stopped before the interval is changed, so the fast schedule
                    // restarts from now with the first read after 3000 or 15000 ms.
                    batteryTimer.Stop();
                    batteryReadCount = 0;
                    batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                    batteryTimer.Start();
                }

        }

        /// <summary>
        /// Sends a battery request only while the window is active or during the first three reads.
        /// Otherwise the DispatcherTimer keeps ticking at its last interval and reads resume once
        /// the window becomes active.
        /// </summary>
        private void ReadPowerTick(object sender, EventArgs e)
        {

            Logger.Trace("## Read battery timeout");
            var DeamonClient = Locator.Current.GetService<IDeamonClient>();
            if (IsActive || batteryReadCount < 3)
            {
                Logger.Trace("## Read battery command");
                // The reply is not awaited here; battery values are taken from "/mg638a/battery"
                // messages in OnMessage.
                DeamonClient.SendMessageWithoutStatus(new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/mg638a/get_battery",
                    Session = Device.Session,
                    Content = new JObject()
                });
                batteryReadCount++;
                // After the third read, GetBatteryDelayMS returns 50000, so from then on reads are
                // 50 seconds apart.
                batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                batteryTimer.Start();
            }
        }

        /// <summary>
        /// Handles the sync reply. It makes sure an active profile row exists, pushes it to the
        /// device when the flash counts disagree, and then builds the profile list on the main
        /// thread.
        /// </summary>
        protected void ProcessProfileFlash(PrimitiveMessage response)
        {
            var content = response.Content as JObject;
            int flash_count = -1;
            try
            {
                // A missing key, or Content that is not a JObject, throws here; either case is
                // treated as device removal and nothing else is done.
                flash_count = content["profile_flash_count"].ToObject<int>();
            }
            catch (Exception)
            {
                // SurfaceDevice not reply
                MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                return;
            }

            ProfileRaw ActiveProfile = null;
            // ActivedProfile may be null on a fresh configuration or may point to a deleted row;
            // either way ActiveProfile stays null and falls through to the rebuild below.
            if (CurrentConfiguration.ActivedProfile != null)
            {
                ActiveProfile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
            }
            if (ActiveProfile == null)
            {
                // something wrong with database
                Logger.Error("mg638a database is broken");
                // Recreates a first profile from the default packet, named with the localized
                // profile word plus " 1", and makes it the active profile in the configuration.
                ActiveProfile = new ProfileRaw()
                {
                    ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1",
                    ProfileRawPacket = DefaultProfile.Raw
                };
                ProfilesCollection.Insert(ActiveProfile);
                CurrentConfiguration.ActivedProfile = ActiveProfile.Id;
                CurrentConfiguration.Updata();
            }
            // The count stored from the last "/mg638a/flash_count" reply is compared with the one
            // the device reports; for example, stored 5 against reported 6 resends the profile,
            // while equal values skip it.
            if (CurrentConfiguration.ActiveFlashCount != flash_count)
            {
                var DeamonClient = Locator.Current.GetService<IDeamonClient>();
                // The raw profile bytes travel as Base64 and the macro list is serialized by
                // Json.NET as given.
                var profile_packet = Convert.ToBase64String(ActiveProfile.ProfileRawPacket);
                var data = new JObject(
                    new JProperty("profile_packet", profile_packet),
                    new JProperty("profile_macro", ActiveProfile.ProfileMacroData)
                    );
                DeamonClient.SendMessage(new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/mg638a/send_profile",
                    Session = Device.Session,
                    Content = data
                }, 1000);
            }

            IRoutableDeviceProfile CurrentProfile = null;
            // Every stored profile becomes a list item, and the one whose Id matches the
            // configuration becomes current; each item is bound to the collection so later renames
            // and deletes persist.
            foreach (var PreferenceProfile in ProfilesCollection.FindAll())
            {
                ProfilesCollection.EnableOpeartion(PreferenceProfile);
                var ProfileDetail = new DeviceProfileItemViewModel(this, new ProfileViewModel(PreferenceProfile, this, Device, 0), PreferenceProfile.ProfileName, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
                if (PreferenceProfile.Id == CurrentConfiguration.ActivedProfile)
                {
                    CurrentProfile = ProfileDetail;
                }
                // Additions go through the main-thread scheduler one by one, and the
                // current-profile selection below is scheduled after all of them.
                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.Profiles.Add(ProfileDetail);
                });
            }
            RxApp.MainThreadScheduler.Schedule(() =>
            {
                // CurrentProfile stays null if no stored row matches ActivedProfile.
                DeviceViewModel.SetCurrentProfile(CurrentProfile);
                DeviceViewModel.ProfileLoadded();
            });
        }
        /// <summary>
        /// Battery, Voltage and Percent hold the last values from "/mg638a/battery" and are
        /// republished whenever the window is activated.
        /// </summary>
        public int Battery { get; protected set; }
        public int Voltage { get; protected set; }
        public int Percent { get; protected set; }
        /// <summary>
        /// Dispatches daemon replies and device events by path; unknown paths and
        /// "/mg638a/current_profile" are ignored.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            string path = response.Path;
            switch (path)
            {
                case "/mg638a/sync":
                    // response device state and profile

                    try
                    {
                        // Any exception from ProcessProfileFlash, including database errors, is
                        // treated as the device being removed.
                        ProcessProfileFlash(response);
                    }
                    catch (Exception)
                    {
                        // SurfaceDevice not reply
                        MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                    }
                    break;
                case "/mg638a/current_profile":
                    break;
                // Missing fields throw and are swallowed, so nothing is published. On success, a
                // flash count request is sent after 2 seconds on a pool thread, and its reply
                // updates ActiveFlashCount through the "/mg638a/flash_count" case.
                case "/mg638a/DPIchanged":
                    try
                    {
                        var content = response.Content;
                        int profile_id = content["profile_id"].ToObject<int>();
                        int index = (content["index"]).ToObject<int>();
                        int x = content["x"].ToObject<int>();
                        int y = content["y"].ToObject<int>();
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), index, x, y), "OnCurrentProfileIndexChanged");
                        Task.Run(
                            async () =>
                            {
                                await Task.Delay(2000);
                                var DeamonClient = Locator.Current.GetService<IDeamonClient>();
                                //仅在修改DPI 档位之后更新档位数并完成快速上传(在客户端内更新)
                                DeamonClient.SendMessageWithoutStatus(
                                new PrimitiveMessage()
                                {
                                    Schema = "pipe-1.0",
                                    Path = "/mg638a/get_flash_count",
                                    Session = Device.Session,
                                    Content = new JObject()
                                }
                            );
                            });
                    }
                    catch (Exception e)
                    {
                    }
                    break;
                case "/mg638a/StealthChange":
                    try
                    {
                        var content = response.Content;
                        int profile_id = content["profile_id"].ToObject<int>();
                        // Stealth is set to 1 whatever the content holds; no shown path sets it
                        // back to 0.
                        Stealth = 1;
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Stealth), "OnCurrentProfileStealthChanged");
                        Task.Run(
                            async () =>
                            {
                                await Task.Delay(2000);
                                //仅在隐秘模式打开之后更新档位数并完成快速上传(在客户端内更新)
                                var DeamonClient = Locator.Current.GetService<IDeamonClient>();

                                DeamonClient.SendMessageWithoutStatus(
                                new PrimitiveMessage()
                                {
                                    Schema = "pipe-1.0",
                                    Path = "/mg638a/get_flash_count",
                                    Session = Device.Session,
                                    Content = new JObject()
                                }
                            );
                            });
                    }
                    catch (Exception e)
                    {
                    }
                    break;
                // The fields are assigned one by one, so if a later key is missing the earlier
                // ones are already updated, but no OnBatteryChanged message is sent.
                case "/mg638a/battery":
                    try
                    {
                        var content = response.Content;
                        Battery = content["battery"].ToObject<int>();
                        Voltage = content["battery_voltage"].ToObject<int>();
                        Percent = content["battery_raw_percent"].ToObject<int>();

                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, Percent), "OnBatteryChanged");
                    }
                    catch (Exception)
                    {
                    }
                    break;
               

                // Storing the device's count means the next sync sends the profile again only if
                // the device count moves on in the meantime.
                case "/mg638a/flash_count":
                    try
                    {
                        int flash_count = response.Content["flash_count"].ToObject<int>();
                        CurrentConfiguration.ActiveFlashCount = flash_count;
                        CurrentConfiguration.Updata();
                    }
                    catch (Exception)
                    {
                    }
                    break;
              
                
                case "/mg638a/wireless_2_4g_connected":
                    try
                    {
                        var content = (response.Content as JObject);
                        bool isConnected = content["status"].ToObject<bool>();
                        // The previous state is kept before the new one is stored, so a
                        // false-then-true pair reaches CheckConnectionStatus as a transition.
                        LastConnected = Connected;
                        Connected = isConnected;
                        if(isConnected == false)
                        {
                            // On disconnect only, a red status bar notice is shown; reconnecting
                            // shows nothing here.
                            string strFormat = $"(VM600 PE){Internationalization.FindString("Legion.Mouse.Offline")} ";
                            MessageBus.Current.SendMessage((strFormat, Color.FromRgb(255, 0, 0), 8000), "NotifyOnlyStatusBarWithColor");
                        }
                    }
                    catch (Exception)
                    {
                    }
                    break;
             
                // This case has no try block, so a malformed packet or missing key throws out of
                // OnMessage. The light settings for slot 0 are read against the active profile and
                // applied to it.
                case "/mg638a/event/light":
                    var byte_data = Convert.FromBase64String(((response.Content as JObject)["lighteffect_packet"]).ToString());
                    var Packet = new BinaryReader(new MemoryStream(byte_data));
                    var profile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
                    var ShortCutLightingObject = new Protocol.Lighting(Device, Packet, profile);
                    int effects = ShortCutLightingObject.GetEffect_Syc(0);
                    // Set before the effect is applied, so the next WriteLightingPacket message is
                    // dropped rather than sent back to the device.
                    isLight_Change_Syc = 1;
                    var color = ShortCutLightingObject.GetColor_Syc(0, effects, true);
                    var color_alt = ShortCutLightingObject.GetColorAlt(0, effects, true);

                    ShortCutLightingObject.SetLightingEffect(0, effects, color, color_alt, ShortCutLightingObject.GetFrequency());
                
                    ProfileView.SetLightingEffect(effects);
                    break;
                case "/mg638a/surface_finished":
                    try
                    {
                        int surface_cutoff_level = 0;
                        var content = response.Content;
                        bool status = content["status"].ToObject<bool>();
                        var tuning_dialog = Locator.Current.GetService<SurfaceTuningWindow>(Device.DevicePath);
                        // With no registered tuning window, the return leaves OnMessage entirely
                        // and no tuning result is published.
                        if (tuning_dialog == null) return;
                        // Unregistering before the UI work means a repeated finish message finds
                        // no window and stops at the check above.
                        Locator.CurrentMutable.UnregisterCurrent<SurfaceTuningWindow>(Device.DevicePath);
                        // On success the level comes from "thresh"; on failure -1 is published
                        // instead.
                        if (status)
                        {
                            surface_cutoff_level = content["thresh"].ToObject<int>();
                        }
                        else
                        {
                            surface_cutoff_level = -1;
                        }

                        RxApp.MainThreadScheduler.Schedule(
                            () =>
                            {
                                // Closes the modal tuning window opened by the
                                // WriteSurfaceTunningCommand handler, then shows the result or
                                // failure dialog.
                                tuning_dialog.DialogResult = true;
                                if (status)
                                {
                                    new SurfaceResultWindow(Disposables) { Owner = Application.Current.MainWindow }.ShowDialog();
                                }
                                else
                                {
                                
                                    var result = new SurfaceFailedWindow(Disposables) { Owner = Application.Current.MainWindow }.ShowDialog();
                                    // Choosing retry sends the start command again, which opens a
                                    // new tuning window; any other answer calls SetCheckBox(true)
                                    // on the profile view.
                                    if (result == true)
                                    {
                                        Bus.SendMessage(Unit.Default, "WriteSurfaceTunningCommand");
                                    }
                                    else
                                    {
                                        ProfileView.SetCheckBox(true);
                                    }
                                }
                            }
                            );
                        // Published right away, before the scheduled dialog code runs on the main
                        // thread.
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), surface_cutoff_level), "OnSurfaceTuningResult");
                    }
                    catch (Exception)
                    {
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Asks the device to sync; the reply arrives as "/mg638a/sync" and runs
        /// ProcessProfileFlash.
        /// </summary>
        public override void OnDeviceConnected()
        {
            var DeamonClient = Locator.Current.GetService<IDeamonClient>();
            DeamonClient.SendMessageWithoutStatus(new PrimitiveMessage()
            {
                Schema = "pipe-1.0",
                Path = "/mg638a/sync",
                Method = 0,
                Session = Device.Session
            });
            Bus.SendMessage((true, 0), "OnFwCheck");
        }
        /// <summary>
        /// Sends the selected slot number as "selected_profile_id" with a wait value of 1000.
        /// </summary>
        public void SetAndWriteProfileSelectedPacket(byte selected)
        {
            var DeamonClient = Locator.Current.GetService<IDeamonClient>();
            var single_param = new JObject(
                new JProperty("selected_profile_id", selected)
                );
            DeamonClient.SendMessage(new PrimitiveMessage()
            {
                Schema = "pipe-1.0",
                Path = "/mg638a/set_current_profile_id",
                Method = 1,
                Session = Device.Session,
                Content = single_param
            }, 1000);
        }

        /// <summary>
        /// The base class is disposed first; then the timers are stopped and the per-device button
        /// action registration is removed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (batteryTimer is not null) batteryTimer.Stop();
            connectionTimer?.Stop();
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Deletes every stored profile, the configuration row, the macros and the color database
        /// file, then asks the device to restore itself. CurrentConfiguration is null afterwards,
        /// so members that read it must not run on this instance.
        /// </summary>
        public override void RestoreToFactory()
        {
            ProfilesCollection.DeleteMany(_ => true);
            CurrentConfiguration.Delete();
            CurrentConfiguration = null;
            CurrentMacroManager.Restory();
            // File.Delete does not throw when the file does not exist.
            File.Delete(CommonPath.GetFilePath($"legion_user_{SupportedDeviceModule().ToLower()}_color.db"));
            var DeamonClient = Locator.Current.GetService<IDeamonClient>();
            var data = new JObject();
            DeamonClient.SendMessage(new PrimitiveMessage()
            {
                Schema = "pipe-1.0",
                Path = "/mg638a/restore_factory",
                Method = 1,
                Session = Device.Session,
                Content = data
            }, 1000);
        }

        public override ImageSource GetDeviceIcon()
        {
            // Loaded from a relative pack path inside the application.
            return new BitmapImage(new Uri(@"\Module\mg638a\Media\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Each command sends ChangeKeyAction, which the constructor turns into
        /// ProfileChangeKeyAction with the selected profile, and then calls
        /// ProfileView.SetButtonClick.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            var MouseActionCommand = ReactiveCommand.Create<(IDeviceButtonAction, IBareButtonAction), Unit>(param =>
            {
                Bus.SendMessage(param, "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var PlayActionCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                // Restoring the default resends the button's own DefaultAction as its new action.
                Bus.SendMessage((param, param.DefaultAction), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var DisableActionCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, (IBareButtonAction)new MouseButtonAction(MouseButtonAction.Disable1)), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            if (deviceButtonAction.DefaultAction is MouseButtonAction mouseButtonAction)
            {
                if (mouseButtonAction.Scancode == MouseButtonAction.Disable1 || mouseButtonAction.Scancode == MouseButtonAction.Disable2)
                {
                    var RestoreToDefaultCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
                    {
                        Bus.SendMessage((param, (IBareButtonAction)new MouseButtonAction(mouseButtonAction.Scancode)), "ChangeKeyAction");
                        ProfileView.SetButtonClick();
                        return Unit.Default;
                    });
                    Galbetor.UI.Menu.MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, RestoreToDefaultCommand);
                }
            }
            // Opens a modal key-capture window. Only a confirmed capture whose name differs from
            // the current action is applied, and SetButtonClick runs in every case.
            var BindKeyCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                var dialog = new BindKeyWindow(Disposables)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                dialog.TextType.Text = "Mouse";
                dialog.ShowDialog();
                if (dialog.DialogResult == true && dialog.mKBAction != null)
                {
                    if (dialog.TextKeyName.Text != param.CurrentAction.Name)
                    {
                        string KeyActionName = dialog.TextKeyName.Text;
                        byte[] ReportRawPacket = dialog.rBtye;
                        // Builds a 5-byte matrix key of 0xFE, the first two captured report bytes
                        // and two zeros; for capture bytes a and b this gives {0xFE, a, b, 0, 0}.
                        // rBtye must hold at least two bytes.
                        byte[] MatrixPacket = new byte[] { 0xFE, ReportRawPacket[0], ReportRawPacket[1], 0x00, 0x00 };
                        var KeyMatrixAction = MouseActionTable.GetKeyMatrixAction(MatrixPacket);
                        // An unknown matrix gets a new KBBaseAction, which is added to
                        // KeyMatrixMap so later lookups of the same capture return that action.
                        if (KeyMatrixAction == null)
                        {
                            IBareButtonAction newKeyAction = new KBBaseAction(ReportRawPacket, KeyActionName);
                            MouseActionTable.KeyMatrixMap.Add(newKeyAction, MatrixPacket);
                            KeyMatrixAction = newKeyAction;
                        }
                        if(KeyMatrixAction != null)
                        Bus.SendMessage((param, KeyMatrixAction), "ChangeKeyAction");
                    }


                }
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            // Menu order is mouse submenu, bind key, media submenu, disable, then restore to
            // default.
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateSubmenu( Internationalization.FindString("Legion.Mouse"), LoadMouse(deviceButtonAction,MouseActionCommand)),
                MenuUtility.Create( Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, BindKeyCommand),
                MenuUtility.CreateSubmenu( Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction,MouseActionCommand)),
                MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, DisableActionCommand),
                MenuUtility.Create( Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, PlayActionCommand)
            };

        }
        /// <summary>
        /// Only details of type ProfileViewModel are renamed and saved; any other detail type is
        /// left unchanged.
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
        /// A new profile starts from the default raw packet with an empty macro list, and is bound
        /// and upserted before its view model is built.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            var raw_profile = new ProfileRaw
            {
                ProfileName = name,
                ProfileRawPacket = DefaultProfile.Raw,
                ProfileMacroData = new System.Collections.Generic.List<byte[]>()
            };
            ProfilesCollection.EnableOpeartion(raw_profile);
            raw_profile.Upsert();
            return new DeviceProfileItemViewModel(this, new ProfileViewModel(raw_profile, this, Device, 0), name, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
        }
        /// <summary>
        /// Number of whole 64-unit packages: 130 gives 2 and 63 gives 0. Negative counts round
        /// down, so -1 gives -1.
        /// </summary>
        protected int PackageCount(int count) { return (int)(Math.Floor((double)count / 64d)); }
        /// <summary>
        /// Records the profile as active before sending it. The wait is 2000 plus 2000 per macro
        /// entry, scaled by ratio; for example, three macros give 8000 wireless or 6400 wired.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel viewModel)
            {
                var DeamonClient = Locator.Current.GetService<IDeamonClient>();
                CurrentConfiguration.ActivedProfile = viewModel.ProfileRaw.Id;
                CurrentConfiguration.Upsert();
                var profile_packet = Convert.ToBase64String(viewModel.ProfileRaw.ProfileRawPacket);
                var data0 = new JObject(
                    new JProperty("profile_packet", profile_packet),
                    new JProperty("profile_macro", viewModel.ProfileRaw.ProfileMacroData)
                    );
                int wait_ms = 2000;
                if (viewModel.ProfileRaw.ProfileMacroData != null)
                {
                    wait_ms += viewModel.ProfileRaw.ProfileMacroData.Count * 2000;
                }
                DeamonClient.SendMessage(new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/mg638a/send_profile",
                    Session = Device.Session,
                    Content = data0
                }, (int)(wait_ms * ratio));
            }
        }
        /// <summary>
        /// Removes the stored row. If the deleted profile was selected, the first other listed
        /// profile becomes current and is written to the device; FirstOrDefault yields null when no
        /// other profile is listed.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel viewModel)
            {
                viewModel.ProfileRaw.Delete();
            }
            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var firstProfile = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(firstProfile);
                WriteCurrentProfileToDevice(firstProfile);
            }

        }
        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {
            //Ignore
        }
    }
}

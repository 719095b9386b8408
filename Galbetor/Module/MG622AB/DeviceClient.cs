/*
 * Connects one MG622AB mouse to the app. It keeps the device's profiles and configuration in
 * LiteDB, turns view-side bus messages (lighting, DPI, report rate, key actions, surface tuning,
 * charge mode) into "pipe-1.0" messages for the daemon client, and applies device events from
 * OnMessage back to the view and the database. InitDeviceClient must run before any instance is
 * built, so the constructor can resolve the module database from Locator. OnDeviceConnected
 * requests a sync, and the reply drives ProcessProfileFlash, which checks the stored active
 * profile against the device's flash count and fills the profile list. Two dispatcher timers share
 * the battery read counter and connection flags to poll the battery and react to wireless
 * reconnects.
 */
using DynamicData.Binding;
using LiteDB;
using Legion.Haller;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG622AB.Protocol;
using Galbetor.Module.MG622AB.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using Galbetor.UI.Macro;
using Galbetor.UI.Mouse;
using Galbetor.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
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
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using MouseButton = System.Windows.Input.MouseButton;
using ToolTip = System.Windows.Controls.ToolTip;
using Configuration = Galbetor.Module.MG646A.Configuration;
using DefaultProfile = Galbetor.Module.MG646A.Protocol.DefaultProfile;
using Lighting = Galbetor.Module.MG646A.Protocol.Lighting;

namespace Galbetor.Module.MG622AB
{
    public partial class DeviceClient : BaseDeviceClient
    {
        /// <summary>
        /// Profile records for this module. The constructor assigns this before any handler,
        /// profile method or OnMessage case reads or writes profiles through it.
        /// </summary>
        private ILiteCollection<ProfileRaw> ProfilesCollection;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Counts lighting writes to swallow. The "/mg622ab/event/light" case sets it to 1, and the
        /// WriteLightingPacket handler then drops one packet, decrementing it instead of sending.
        /// At zero or below, packets are sent normally.
        /// </summary>
        private int isLight_Change_Syc = 0;

        #region Fields
        /// <summary>
        /// Module database resolved in the constructor from the lazy singleton that
        /// InitDeviceClient registers.
        /// </summary>
        private LiteDatabase CurrentDatabase = null;
        /// <summary>
        /// Single configuration record holding the active profile id and the last known flash
        /// count. The constructor creates it if the collection is empty. RestoreToFactory deletes
        /// it and sets this field to null.
        /// </summary>
        private Configuration CurrentConfiguration = null;

        // Left button pos
        protected int LeftButton = 0;

        // Battery
        protected DispatcherTimer batteryTimer = null;
        /// <summary>
        /// Created only in wireless mode, so it stays null for a wired device. Dispose uses a
        /// null-conditional Stop for that reason.
        /// </summary>
        protected DispatcherTimer connectionTimer = null;
        /// <summary>
        /// Number of battery requests sent since start or since the last detected reconnect. Values
        /// below 3 select the short polling interval and let polling go on even while the window is
        /// inactive.
        /// </summary>
        protected int batteryReadCount = 0;

        // Wire mode
        private readonly bool IsWireMode;
        /// <summary>
        /// Mirrors whether the main window is active. It is first read on the UI thread in the
        /// constructor, then kept current by the "WindowActivated" subscription. It gates battery
        /// polling after the first three reads and the reconnect check.
        /// </summary>
        private bool IsActive = false;
        #endregion 

        #region Device client factory

        /// <summary>
        /// Module key used both as the Locator contract for the database and as the name this
        /// client is matched under. The constructor looks the database up by Device.ModelName, so
        /// that name must equal this string for the lookup to succeed.
        /// </summary>
        public static string SupportedDeviceModule()
        {
            return "MG622AB";
        }

        public static void InitDeviceClient()
        {
            // The database file lives under the common user path and is opened lazily on first
            // resolve. Every client of this model then shares one LiteDatabase instance.
            string galbetor_db = CommonPath.GetFilePath("legion_user_mg622ab.db");

            Logger.Trace("mg622ab database file at: {0}", galbetor_db);
            Locator.CurrentMutable.RegisterLazySingleton(() => new LiteDatabase(galbetor_db), SupportedDeviceModule());
        }
        #endregion
        
        public int Stealth { get; protected set; } = 0;
        /// <summary>
        /// Profile count cap reported to the base client.
        /// </summary>
        public override int ProfileCountLimitation => 268435455;

        #region Peripheral UI 
        /// <summary>
        /// Builds the media submenu. Every item is tied to the same bind command, which receives
        /// the device button and the chosen action as a tuple, and items appear in the order
        /// listed.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction DeviceButtonAction, IBareButtonAction BareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>()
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
        /// Builds the mouse submenu: left, right, middle, both side buttons and DPI switch. Each
        /// item posts the same tuple-based bind command.
        /// </summary>
        protected ObservableCollection<Control> LoadMouse(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction DeviceButtonAction, IBareButtonAction BareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.Left), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.Right), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.Middle), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.XButton2), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.XButton1), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButtonAction.DPISwitch), Command)
            };
        }
        #endregion

        #region Battery
        /// <summary>
        /// Picks the next battery poll delay. The first three reads are fast (3000 ms wired, 15000
        /// ms wireless), after which the delay becomes 50000 ms. For example, a wireless mouse with
        /// batteryReadCount 2 gets 15000, and with 3 gets 50000.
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
        #endregion

        #region Connection 
        /// <summary>
        /// Connected holds the latest reported 2.4G link state and LastConnected holds the state
        /// before it. The "/mg622ab/wireless_2_4g_connected" case shifts the pair, and
        /// CheckConnectionStatus detects the false-to-true step.
        /// </summary>
        protected bool Connected = true;
        protected bool LastConnected = true;
        #endregion

        #region Performance
        /// <summary>
        /// Multiplier applied to the send delays of key-action and profile writes. It is 1 for
        /// wireless and 0.8 for wired, so a 2000 ms wait becomes 1600 ms on a wired device.
        /// </summary>
        protected double ratio = 1;
        #endregion

        /// <summary>
        /// Sets up the whole client. The mode flag is read first, because a missing or
        /// unconvertible "deviceMode" value posts "OnDeviceRemove" and returns before the database,
        /// timers or any subscription are set up. All bus subscriptions are added to Disposables,
        /// so they live as long as the client.
        /// </summary>
        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            try
            {
                IsWireMode = device.Extra["deviceMode"].ToObject<bool>();
            }
            catch
            {
                // Asks the app to drop this session. IsWireMode keeps its default of false and
                // batteryTimer stays null on this path.
                MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                return;
            }

            if (IsWireMode) ratio = 0.8;

            // set default battery
            Battery = 0;
            // On each window activation, the last battery, voltage and percent values are posted
            // again so the view refreshes without waiting for the next poll.
            MessageBus.Current.Listen<bool>("WindowActivated").Subscribe((bool is_activated) => {
                IsActive = is_activated;

                if (is_activated)
                {
                    Bus.SendMessage<(IRoutableDeviceProfile, int, int, int)>((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, Percent), "OnBatteryChanged");
                }
            }).DisposeWith(Disposables);

            // check if not active
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Invoke runs the read on the UI thread, which owns the main window, and blocks
                // until it is done, so IsActive holds the real value before the timers start.
                IsActive = Application.Current.MainWindow.IsActive;
            });
            #region load module database
            // Resolves the database registered by InitDeviceClient, using the model name as the
            // contract.
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(Device.ModelName);

            ILiteCollection<Configuration> ConfigurationCollection = CurrentDatabase.GetCollection<Configuration>();

            // Only the first configuration record is used. When none exists, a fresh one is
            // created and persisted by the Upsert below.
            CurrentConfiguration = ConfigurationCollection.FindAll().FirstOrDefault();
            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration();
            }

            // Binds the configuration to its collection before Upsert, Updata or Delete is called
            // on it. The same order is used for profiles in ProcessProfileFlash and CreateProfile.
            BaseModel.EnableOpeartion(ConfigurationCollection, CurrentConfiguration);
            CurrentConfiguration.Upsert();

            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
            
            // Macro manager bound to this module's macro collection. RestoreToFactory calls
            // Restory on it to clear the macros.
            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);
            
            NotifyKeyActionContextMenuChange();

            // LeftButton is still 0 here, which makes this message false.
            Bus.SendMessage<bool>(LeftButton > 1, "CanSetLeftButton");

            // Per-device button-action state, keyed by device path. Dispose unregisters it.
            Locator.CurrentMutable.RegisterLazySingleton(() => new ActiveDeviceButtonAction(), Device.DevicePath);
            #endregion

            // subscribe packet writer
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

            // Start battery timer....
            batteryTimer = new DispatcherTimer();
            // The first tick fires after the short delay, 3000 ms wired or 15000 ms wireless,
            // because batteryReadCount is still 0.
            batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
            batteryTimer.Tick += new EventHandler(ReadPowerTick);
            batteryTimer.Start();

            // Reconnect polling only matters for the wireless link, so a wired device gets no
            // connection timer.
            if (!IsWireMode)
            {
                connectionTimer = new DispatcherTimer();
                connectionTimer.Interval = TimeSpan.FromMilliseconds(4000);
                connectionTimer.Tick += new EventHandler(CheckConnectionStatus);
                connectionTimer.Start();
            }
            // Send packet 
            Bus.Listen<string>("WriteLightingPacket").Subscribe((string lighting) =>
            {
                // Send light set
                var payload = new JObject(
                    new JProperty("lighting_data", lighting)
                );

                // Decodes the lighting string as Base64, so a string that is not valid Base64
                // throws here, before anything is sent.
                byte[] bytes = Convert.FromBase64String(lighting);

                // Sends only when no suppression is pending. Otherwise the packet is dropped and
                // the counter is lowered, so exactly one write is skipped after each device light
                // event.
                if (isLight_Change_Syc <= 0)
                {
                    Client.SendMessage(new PrimitiveMessage {
                        Schema = "pipe-1.0",
                        Path = "/mg622ab/lighting",
                        Method = 1,
                        Session = Device.Session,
                        Content = payload
                    });
                    return;
                }
                isLight_Change_Syc--;
               
            }).DisposeWith(Disposables);

            // Adds the currently selected profile to the key change and posts it again as
            // "ProfileChangeKeyAction". Every context-menu command in GenerateKeyActionContextMenu
            // reaches the profile this way.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction").Subscribe((param) =>
            {
                Bus.SendMessage<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction)>((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2), "ProfileChangeKeyAction");
            }).DisposeWith(Disposables);
            
            Bus.Listen<int>("WriteDPIMaxLevelPacket").Subscribe((int max_level) =>
            {
                // Send DPI max level set 
                var payload = new JObject(
                    new JProperty("max_level", max_level)
                );

                Client.SendMessage(new PrimitiveMessage {
                    Schema = "pipe-1.0",
                    Path = "/mg622ab/set_dpi_max_level",
                   Method = 1,
                    Session = Device.Session,
                    Content = payload
                });
            }).DisposeWith(Disposables);
            
            Bus.Listen<int>("WriteDPIActiveIndexPacket").Subscribe((int active) =>
            {
                // Send active 
                var payload = new JObject(
                    new JProperty("active_level", active)
                );

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622ab/set_dpi_active_index",
                    Method = 1,
                    Session = Device.Session,
                    Content = payload
                });
            }).DisposeWith(Disposables);

            // The tuple is (DPI slot index, x value, y value), sent as "index", "x" and "y".
            Bus.Listen<(int, int, int)>("WritePerformanceValuePacket").Subscribe((DPI) =>
            {
                // Send DPI 
                var payload = new JObject(
                    new JProperty("index", DPI.Item1),
                    new JProperty("x", DPI.Item2),
                    new JProperty("y", DPI.Item3)
                );

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622ab/set_dpi_value",
                    Method = 1,
                    Session = Device.Session,
                    Content = payload
                });
            }).DisposeWith(Disposables);

            Bus.Listen<int>("WriteReportRatePacket").Subscribe((int report_rate) =>
            {
                // Send report rate 
                var payload = new JObject(
                    new JProperty("report_rate", report_rate)
                );

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622ab/set_report_rate",
                    Method = 1,
                    Session = Device.Session,
                    Content = payload
                });
            }).DisposeWith(Disposables);

            // The tuple is (Base64 key data, key index). Key data longer than 64 characters gets a
            // 2000 ms send delay instead of 1000, scaled by ratio. For example, a 100-character
            // payload on a wired device gives 2000 * 0.8 = 1600.
            Bus.Listen<(string, int)>("WriteActionPacket").Subscribe((act) =>
            {
                // Send action 
                var payload = new JObject(
                    new JProperty("key_index", act.Item2),
                    new JProperty("key_data", act.Item1)
                );

                int delay = 1000;
                if (act.Item1.Length > 64)
                {
                    delay = 2000;
                }
                Client.SendMessage(new PrimitiveMessage {
                    Schema = "pipe-1.0",
                    Path = "/mg622ab/set_keyaction",
                    Method = 1,
                    Session = Device.Session,
                    Content = payload
                }, (int)(delay * ratio));
            }).DisposeWith(Disposables);

            Bus.Listen<int>("WriteChargeBatteryModePacket").Subscribe((int charge_speed) =>
            {
                // Send battery mode 
                var payload = new JObject(
                    new JProperty("charge_speed", charge_speed)
                );

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622ab/set_charge_speed",
                    Method = 1,
                    Session = Device.Session,
                    Content = payload
                });
            }).DisposeWith(Disposables);
            
            // Starts tuning on the device, then opens a modal tuning window. The window is
            // registered under the device path so that the "/mg622ab/surface_finished" case can
            // find and close it. ShowDialog blocks this handler until the window closes.
            Bus.Listen<Unit>("WriteSurfaceTunningCommand").Subscribe((_) => {
                // Write request
                Client.SendMessage(new PrimitiveMessage {
                    Schema = "pipe-1.0",
                    Path = "/mg622ab/start_surface_tuning",
                    Method = 1,
                    Session = Device.Session
                });
                // Show window
                var TuningWindow = new SurfaceTuningWindow(Disposables) { Owner = Application.Current.MainWindow };
                // Register, not a lazy singleton, so each tuning run replaces the window that the
                // result handler resolves.
                Locator.CurrentMutable.Register(() => TuningWindow, Device.DevicePath);
                TuningWindow.ShowDialog();
            }).DisposeWith(Disposables);

            Bus.Listen<int>("WriteCutoffHeightLevelPacket").Subscribe((int level) =>
            {
                // Send SU 
                var payload = new JObject(
                    new JProperty("surface_tuning_level", level)
                );

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622ab/set_surface_tuning",
                    Method = 1,
                    Session = Device.Session,
                    Content = payload
                });
            }).DisposeWith(Disposables);
            
            Bus.Listen<int>("WriteSurfaceDisablePacket").Subscribe((int enable_lod_switch) =>
            {
                // Send SU 
                var payload = new JObject(
                    new JProperty("enable_lod_switch", enable_lod_switch)
                );

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622ab/set_lod_switch",
                    Method = 1,
                    Session = Device.Session,
                    Content = payload
                });
            }).DisposeWith(Disposables);

            // Enables profile deletion in the view for this device.
            Bus.SendMessage<bool>(true, "CanDeleteProfile");
        }
        /// <summary>
        /// Connection timer tick, every 4000 ms in wireless mode. It only acts while the window is
        /// active. After a reconnect it resets the read counter and restarts the battery timer on
        /// the short interval, so the battery is read again soon.
        /// </summary>
        private void CheckConnectionStatus(object sender, System.EventArgs e)
        {
            if (IsActive)
            {
                // True only after a disconnect followed by a connect, for example LastConnected
                // false and Connected true. Setting LastConnected here makes the reset happen once
                // per reconnect. If the window is inactive, the reset waits until it becomes
                // active.
                if (Connected && !LastConnected)
                {
                    // connection changed
                    LastConnected = Connected;
                    batteryTimer.Stop();
                    batteryReadCount = 0;
                    batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                    batteryTimer.Start();
                }
            }
        }

        /// <summary>
        /// Battery timer tick. It sends a status-less battery request, whose reply arrives in the
        /// "/mg622ab/battery" case. The request is sent only while the window is active or while
        /// fewer than three reads have been made.
        /// </summary>
        private void ReadPowerTick(object sender, System.EventArgs e)
        {
            Logger.Trace("## Read battery timeout");
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            
            // Once three reads are done and the window is inactive, a tick sends nothing and
            // leaves the interval as it is.
            if (IsActive || batteryReadCount < 3)
            {
                // read power if the window is active or there are some chance to try
                Logger.Trace("## Read battery command");
                Client.SendMessageWithoutStatus(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622ab/get_battery",
                    Session = Device.Session,
                    Content = new JObject()
                });

                // Raising the count before recomputing the delay moves polling from the short to
                // the long interval after the third read.
                batteryReadCount++;
                batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                batteryTimer.Start();
            }
        }

        /// <summary>
        /// Handles the sync reply. It validates the device's profile flash count, makes sure an
        /// active profile record exists, resends that profile when the stored flash count differs
        /// from the device's, then builds view models for every stored profile and selects the
        /// active one on the UI thread.
        /// </summary>
        protected void ProcessProfileFlash(PrimitiveMessage response)
        {
            var jo = response.Content as JObject;

            int count = -1;
            try
            {
                // A missing or non-integer count throws and is treated as a lost device.
                count = jo["profile_flash_count"].ToObject<int>();
            }
            catch (Exception)
            {
                MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                return;
            }
            
            ProfileRaw current_profile = null;
            // validate & sync profile_flash_count  
            if (CurrentConfiguration.ActivedProfile != null)
            {
                current_profile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
            }

            // No active id, or an id with no matching record: a default profile named with the
            // localized profile word and " 1" is inserted and becomes the active one.
            if (current_profile == null)
            {
                Logger.Error("mg622ab database is broken");
                // restore default profile
                current_profile = new ProfileRaw {
                    ProfileName = $"{"Legion.Profile".FindString()} 1",
                    ProfileRawPacket = DefaultProfile.Raw
                };

                ProfilesCollection.Insert(current_profile);

                CurrentConfiguration.ActivedProfile = current_profile.Id;
                CurrentConfiguration.Updata();
            }

            // The counts differ when the device's flash changed after the count was last stored by
            // the "/mg622ab/flash_count" case. The stored profile is then pushed again, so the
            // device matches the database.
            if (CurrentConfiguration.ActiveFlashCount != count)
            {
                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                string base64 = Convert.ToBase64String(current_profile.ProfileRawPacket);
                var payload = new JObject(
                        new JProperty("profile_packet", base64),
                        new JProperty("profile_macro", current_profile.ProfileMacroData)
                    );

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622ab/send_profile",
                    Session = Device.Session,
                    Content = payload
                });
            }

            // Read all profile from database
            IRoutableDeviceProfile CurrentProfile = null;
            foreach (var profile in ProfilesCollection.FindAll())
            {
                // Each profile record is bound to its collection before its view model is built,
                // so renames and deletes made through the view can persist it.
                BaseModel.EnableOpeartion(ProfilesCollection, profile);

                var profile_item = new DeviceProfileItemViewModel(this, new ProfileViewModel(profile, this, Device, 0)
                    , profile.ProfileName
                    , DeviceViewModel.SelectProfileCommand
                    , DeviceViewModel.DeleteProfileCommand
                    , DeviceViewModel.RenameProfileCommand
                );

                // Remembers which view model matches the active id. After the default-profile
                // fallback above, one of them always does.
                if (profile.Id == CurrentConfiguration.ActivedProfile)
                {
                    CurrentProfile = profile_item;
                }

                // Profiles is changed only on the UI thread, one scheduled add per record.
                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.Profiles.Add(profile_item);
                });
            }

            // Queued after all the adds, so the current profile is set and loading is signalled
            // once the list is filled.
            RxApp.MainThreadScheduler.Schedule(() =>
            {
                DeviceViewModel.SetCurrentProfile(CurrentProfile);
                DeviceViewModel.ProfileLoadded();
            });

        }

        /// <summary>
        /// Latest battery readings from the device. They start at 0 until the first
        /// "/mg622ab/battery" reply, and the constructor's activation handler posts them again.
        /// </summary>
        public int Battery { get; protected set; }
        public int Voltage { get; protected set; }
        public int Percent { get; protected set; }
        /// <summary>
        /// Routes device events and slow replies by path. In most cases parse errors are swallowed
        /// and the event is ignored, while a failed sync removes the device.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            // device event(or slow response device event)
            switch (response.Path)
            {
                case "/mg622ab/sync":
                    try
                    {
                        ProcessProfileFlash(response);
                    }
                    catch (Exception)
                    {
                        MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                        return;
                    }
                    break;
                case "/mg622ab/current_profile":
                    
                    break;
                // Posts the new DPI slot and values for the selected profile. Two seconds later it
                // asks for the flash count, so the stored count follows the device's own write and
                // the next sync does not resend the profile.
                case "/mg622ab/DPIchanged":
                    try
                    {
                        int profile_id = response.Content["profile_id"].ToObject<int>();
                        var DPI_index = response.Content["index"].ToObject<int>();
                        var DPIx = response.Content["x"].ToObject<int>();
                        var DPIy = response.Content["y"].ToObject<int>();
                        Bus.SendMessage<(IRoutableDeviceProfile, int, int, int)>((DeviceViewModel.GetSelectedProfile(), DPI_index, DPIx, DPIy), "OnCurrentProfileIndexChanged");

                        //check flash count 
                        Task.Run(async () => {
                            // The delay runs on a pool thread, so the message handler returns at
                            // once.
                            await Task.Delay(2000);
                            IDeamonClient Client_flash = Locator.Current.GetService<IDeamonClient>();
                            Client_flash.SendMessageWithoutStatus(new PrimitiveMessage
                            {
                                Schema = "pipe-1.0",
                                Path = "/mg622ab/get_flash_count",
                                Session = Device.Session,
                                Content = new JObject()
                            });
                        });

                    }
                    catch (Exception)
                    {
                    }
                    break;

                // Sets Stealth to 1, notifies the view, and refreshes the flash count after two
                // seconds for the same reason as the DPI case.
                case "/mg622ab/StealthChange":
                    try
                    {
                        int profile_id = response.Content["profile_id"].ToObject<int>();
                        Stealth = 1;
                        Bus.SendMessage<(IRoutableDeviceProfile, int)>((DeviceViewModel.GetSelectedProfile(), Stealth), "OnCurrentProfileStealthChanged");
                        //check flash count 
                        Task.Run(async () => {
                            await Task.Delay(2000);
                            IDeamonClient Client_flash = Locator.Current.GetService<IDeamonClient>();
                            Client_flash.SendMessageWithoutStatus(new PrimitiveMessage
                            {
                                Schema = "pipe-1.0",
                                Path = "/mg622ab/get_flash_count",
                                Session = Device.Session,
                                Content = new JObject()
                            });
                        });

                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "/mg622ab/battery":
                    try
                    {
                        var response_data = response.Content;
                        // The fields are parsed one by one. If a later field is missing, the
                        // values already parsed stay assigned but no "OnBatteryChanged" message is
                        // posted.
                        Battery = response_data["battery"].ToObject<int>();
                        Voltage = response_data["battery_voltage"].ToObject<int>();
                        Percent = response_data["battery_raw_percent"].ToObject<int>();
                        Bus.SendMessage<(IRoutableDeviceProfile, int, int, int)>((DeviceViewModel.GetSelectedProfile(), Battery,Voltage,Percent), "OnBatteryChanged");
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "/mg622ab/flash_count":
                    try
                    {
                        int flash_count = response.Content["flash_count"].ToObject<int>();
                        // Stores the device's count. ProcessProfileFlash compares against this
                        // value on the next sync.
                        CurrentConfiguration.ActiveFlashCount = flash_count;
                        CurrentConfiguration.Updata();
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "/mg622ab/wireless_2_4g_connected":
                    try
                    {
                        bool status = response.Content["status"].ToObject<bool>();
                        // Shifts the previous state into LastConnected, which gives
                        // CheckConnectionStatus its edge to detect.
                        LastConnected = Connected;
                        Connected = status;
                        if (!status)
                        {
                            //notice user
                            string msg = $"(VM610){"Legion.Mouse.Offline".FindString()} ";
                            // Shows the offline notice in red on the status bar, with 8000 as the
                            // duration argument.
                            MessageBus.Current.SendMessage<(string, System.Windows.Media.Color, int)>((msg, System.Windows.Media.Color.FromRgb(255, 0, 0), 8000), "NotifyOnlyStatusBarWithColor");
                        }

                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "/mg622ab/event/light":
                    // The device reports a lighting change as a Base64 packet. It is read through
                    // a Lighting object bound to the active profile.
                    var base_guts_1 = new System.IO.BinaryReader(new System.IO.MemoryStream(Convert.FromBase64String((response.Content as JObject)["lighteffect_packet"].ToString())));

                    var profile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
                    var lightning = new Lighting(Device, base_guts_1, profile);
                    int lighteffect = lightning.GetEffect_Syc(0);

                    // Set before SetLightingEffect, so the one lighting write that may follow from
                    // applying this effect is swallowed rather than sent back to the device.
                    isLight_Change_Syc = 1;

                    //set color
                    var color = lightning.GetColor_Syc(0, lighteffect);
                    var colorAlt = lightning.GetColorAlt(0, lighteffect);
                    // Applies effect, colors and frequency for zone 0, then mirrors the effect in
                    // the profile view.
                    lightning.SetLightingEffect(0, lighteffect, color, colorAlt, lightning.GetFrequency());

                    ProfileView.SetLightingEffect(lighteffect);
                    break;
                // Tuning result. It closes the open tuning window, shows a success or failure
                // dialog, and posts the threshold to the profile, or -1 when tuning failed.
                case "/mg622ab/surface_finished":
                    // LOD result
                    try
                    {
                        int lod = 0;

                        var response_data = response.Content;
                        bool status = response_data["status"].ToObject<bool>();

                        // Get tuning dialog
                        var tuning_dialog = Locator.Current.GetService<SurfaceTuningWindow>(Device.DevicePath);
                        // With no registered tuning window, the result is ignored and OnMessage
                        // returns.
                        if (tuning_dialog == null) return;
                        // Unregistered before use, so a second result for the same run finds no
                        // window.
                        Locator.CurrentMutable.UnregisterCurrent<SurfaceTuningWindow>(Device.DevicePath);

                        if (status)
                        {
                            lod = response_data["thresh"].ToObject<int>();
                        }
                        else
                        {
                            lod = -1;
                        }

                        // The dialogs are WPF windows, so they are opened on the UI thread. This
                        // block runs after the "OnSurfaceTuningResult" message below has already
                        // been posted.
                        RxApp.MainThreadScheduler.Schedule(() =>
                        {
                            tuning_dialog.DialogResult = true;

                            if (status)
                            {
                                var result_dialog = new SurfaceResultWindow(Disposables) { Owner = Application.Current.MainWindow };
                                result_dialog.ShowDialog();
                            }
                            else
                            {
                                var fail_dialog = new SurfaceFailedWindow(Disposables) { Owner = Application.Current.MainWindow };
                                // Confirming the failure dialog starts tuning again through the
                                // same bus command. Cancelling it sets the profile view's checkbox
                                // to true.
                                if (fail_dialog.ShowDialog() == true)
                                {
                                    Bus.SendMessage(Unit.Default, "WriteSurfaceTunningCommand");
                                }
                                else
                                {
                                    ProfileView.SetCheckBox(true);
                                }
                            }
                        });
                        Bus.SendMessage<(IRoutableDeviceProfile, int)>((DeviceViewModel.GetSelectedProfile(), lod), "OnSurfaceTuningResult");
                    }
                    catch (Exception)
                    {
                    }
                    break;
            }
        }


        /// <summary>
        /// Requests a sync when the device connects. The reply comes back as "/mg622ab/sync" and
        /// drives ProcessProfileFlash, so profiles appear only after the device answers.
        /// </summary>
        public override void OnDeviceConnected()
        {
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            Client.SendMessageWithoutStatus(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/mg622ab/sync",
                Method = 0,
                Session = Device.Session,
            });

            // Check FW version
            Bus.SendMessage<(bool, int)>((true,0), "OnFwCheck");
        }

        /// <summary>
        /// Sends the selected profile id to the device as a single byte value.
        /// </summary>
        public void SetAndWriteProfileSelectedPacket(byte selected)
        {
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

            var payload = new JObject(
                new JProperty("selected_profile_id", selected)
            );

            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/mg622ab/set_current_profile_id",
                Method = 1,
                Session = Device.Session,
                Content = payload
            });
        }

        /// <summary>
        /// Stops both timers, which may be null in wired mode or after an early constructor return,
        /// and removes the per-device button-action registration.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            batteryTimer?.Stop();
            connectionTimer?.Stop();

            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Wipes local state, meaning all profile records, the configuration record, macros and the
        /// color cache file, then tells the device to restore its factory settings.
        /// </summary>
        public override void RestoreToFactory()
        {
            
            ProfilesCollection.DeleteMany(_ => true);

            CurrentConfiguration.Delete();
            CurrentConfiguration = null;

            // Delete all macros on device
            CurrentMacroManager.Restory();

            // delete color cache
            File.Delete(CommonPath.GetFilePath("legion_user_mg622ab_color.db"));

            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

            var payload = new JObject();
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/mg622ab/restore_factory",
                Method = 1,
                Session = Device.Session,
                Content = payload
            });

        }

        public override ImageSource GetDeviceIcon()
        {
            return new BitmapImage(new Uri(@"\Module\mg622ab\Media\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Builds the key-action context menu for one device button. Every command posts
        /// "ChangeKeyAction", which the constructor forwards with the selected profile, and then
        /// calls ProfileView.SetButtonClick.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            var BindKeyCommand = ReactiveCommand.Create<(IDeviceButtonAction DeviceButtonAction, IBareButtonAction BareButtonAction), Unit>((param) =>
            {
                Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>(param, "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var RestoreCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                // Restore rebinds the button to its own DefaultAction.
                Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, param.DefaultAction), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });


            var DisableCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, new MouseButtonAction(MouseButtonAction.Disable1)), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });


            // Add disable button
            if (deviceButtonAction.DefaultAction is MouseButtonAction mbAction)
            {
                if (mbAction.Scancode == MouseButtonAction.Disable1 ||
                    mbAction.Scancode == MouseButtonAction.Disable2)
                {
                    var toDisableCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
                    {
                        Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>(
                            (param, new MouseButtonAction(mbAction.Scancode)), "ChangeKeyAction");
                        ProfileView.SetButtonClick();
                        return Unit.Default;
                    });
                    MenuUtility.Create("Legion.Action.Disable".FindString(), deviceButtonAction, toDisableCommand);
                }
            }
            // Opens the key-capture dialog in mouse mode. On OK, when a key was captured and its
            // name differs from the button's current action, it looks up or registers an action
            // for the two captured bytes and binds it.
            var BindMouseCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                var BKW = new BindKeyWindow(Disposables) {Owner = Application.Current.MainWindow };
                BKW.TextType.Text = "Mouse";
                BKW.ShowDialog();

                if (BKW.DialogResult == true)
                {
                    if (BKW.mKBAction != null && BKW.TextKeyName.Text != param.CurrentAction.Name)
                    {
                        string akey_name = BKW.TextKeyName.Text;
                        byte[] akey_value = BKW.rBtye;
                        // Find existing action
                        IBareButtonAction bba;
                        // Lookup key for the shared action table: the fixed first byte, the two
                        // captured bytes, then two zeros. The captured array must hold at least
                        // two bytes.
                        byte[] su_value = new byte[] { 0xFE, akey_value[0], akey_value[1], 0, 0};

                        bba = MouseActionTable.GetKeyMatrixAction(su_value);

                        // Register a new action
                        if (bba == null)
                        {
                            // Adding to KeyMatrixMap makes later captures of the same key find
                            // this action instead of creating another one.
                            KBBaseAction new_action = new KBBaseAction(akey_value, akey_name);
                            MouseActionTable.KeyMatrixMap.Add(new_action, su_value);
                            bba = new_action;
                        }
                        if (bba != null)
                        { 
                            Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, bba), "ChangeKeyAction");
                        }

                    }
                }
                ProfileView.SetButtonClick();
                return Unit.Default;
            });


            // Menu order: mouse submenu, key binding, media submenu, disable, restore to default.
            return new ObservableCollection<Control>()
            {
                MenuUtility.CreateSubmenu("Legion.Mouse".FindString(), LoadMouse(deviceButtonAction, BindKeyCommand)),
                MenuUtility.Create("Legion.Keyboard.BindKey".FindString(), deviceButtonAction, BindMouseCommand),
                MenuUtility.CreateSubmenu("Legion.Media".FindString(), LoadMedia(deviceButtonAction, BindKeyCommand)),
                MenuUtility.Create("Legion.Action.Disable".FindString(), deviceButtonAction, DisableCommand),
                MenuUtility.Create("Legion.RestoreToDefault".FindString(), deviceButtonAction, RestoreCommand)
            };
        }
       
        /// <summary>
        /// Renames only profiles backed by a ProfileViewModel and writes the new name to its
        /// database record. Other profile types are left unchanged.
        /// </summary>
        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            if (current.Detail is ProfileViewModel pvm)
            {
                // Raw as database
                pvm.ProfileRaw.ProfileName = name;
                pvm.ProfileRaw.Updata();
            }
        }

        /// <summary>
        /// Creates and persists a profile from the default raw packet with an empty macro list,
        /// then returns its view model. The view model is not added to DeviceViewModel.Profiles
        /// here.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            // Create new profile implementation here
            ProfileRaw pf = new ProfileRaw
            {
                ProfileName = name,
                ProfileRawPacket = DefaultProfile.Raw,
                ProfileMacroData = new List<byte[]>()
            };

            BaseModel.EnableOpeartion(ProfilesCollection, pf);
            pf.Upsert();

            // Return UI new profile implementation here
            return new DeviceProfileItemViewModel(this, new ProfileViewModel(pf, this, Device, 0)
                    , name
                    , DeviceViewModel.SelectProfileCommand
                    , DeviceViewModel.DeleteProfileCommand
                    , DeviceViewModel.RenameProfileCommand
                );
        }

        /// <summary>
        /// Number of full 64-unit packets in a count, rounded down. For example, 130 gives 2 and 63
        /// gives 0.
        /// </summary>
        protected int PackageCount(int count)
        {
            return (int)Math.Floor((double) count / 64);
        }

        /// <summary>
        /// Makes the profile the active one in the configuration, then sends its packet and macros.
        /// The send delay starts at 2000 ms, grows by 2000 ms per macro entry and is scaled by
        /// ratio. For example, three macros give 8000 ms wireless or 6400 ms wired.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            
            if (profile.Detail is ProfileViewModel pvm)
            {
                // Send profile to device
                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

                // Validate current profile in database
                CurrentConfiguration.ActivedProfile = pvm.ProfileRaw.Id;
                CurrentConfiguration.Upsert();

                string base64 = Convert.ToBase64String(pvm.ProfileRaw.ProfileRawPacket);
                var payload = new JObject(
                    new JProperty("profile_packet", base64),
                    new JProperty("profile_macro", pvm.ProfileRaw.ProfileMacroData)
                );

                int delay = 2000;

                if (pvm.ProfileRaw.ProfileMacroData != null)
                {
                    delay = delay + (pvm.ProfileRaw.ProfileMacroData.Count * 2000);
                }

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622ab/send_profile",
                    Session = Device.Session,
                    Content = payload

                }, (int)(delay * ratio));
            }
        }

        /// <summary>
        /// Deletes the profile's database record. When it was the selected profile, the first other
        /// profile in the list becomes current and is written to the device. The deleted item is
        /// not removed from Profiles here.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            // Remove profile from database here
            if (profile.Detail is ProfileViewModel pvm)
            {
                pvm.ProfileRaw.Delete();
            }

            // Move to other profile
            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                // Find avaliable profile
                // Move to first profile
                var early = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(early);

                WriteCurrentProfileToDevice(early);
            }
        }

        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {
        }
    }
}

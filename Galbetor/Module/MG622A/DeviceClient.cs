/*
 * Connects the MG622A mouse's UI to a daemon pipe. Bus messages from view models become JSON
 * PrimitiveMessages on "/mg622a/..." paths, and replies arriving through OnMessage update battery,
 * DPI, stealth, flash-count and lighting state or rebuild the profile list. Profiles and one
 * Configuration record live in a LiteDatabase that InitDeviceClient registers and the constructor
 * resolves. On connect a sync request is sent, and its reply runs ProcessProfileFlash, which
 * resends the active profile when the device's flash count differs from the stored one and then
 * fills the profile list. Two DispatcherTimers poll the battery (fast for the first three reads,
 * then every 50 s) and, on wireless only, restart that fast phase after a reconnect; Dispose stops
 * both timers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using NLog;
using LiteDB;
using Splat;
using Legion.Haller;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using Galbetor.UI.Macro;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG622A.Protocol;
using Galbetor.Module.MG622A.Protocol.Layout;
using Galbetor.Module.MG622A.Protocol.Layout.Mutation;
using Galbetor.Utility;
using Configuration = Galbetor.Module.MG646A.Configuration;
using DefaultProfile = Galbetor.Module.MG646A.Protocol.DefaultProfile;
using Lighting = Galbetor.Module.MG646A.Protocol.Lighting;

namespace Galbetor.Module.MG622A
{
    public class DeviceClient : BaseDeviceClient
    {
        /// <summary>
        /// Stored ProfileRaw records. ProcessProfileFlash turns each one into a profile entry, and
        /// CurrentConfiguration.ActivedProfile names the active one by Id.
        /// </summary>
        private ILiteCollection<ProfileRaw> ProfilesCollection;
        /// <summary>
        /// A count of incoming lighting packets to drop. While it is above zero, each
        /// WriteLightingPacket message lowers it by one instead of being sent. The
        /// "/mg622a/event/light" handler sets it to 1.
        /// </summary>
        private int isLight_Change_Syc;
        private LiteDatabase CurrentDatabase;
        /// <summary>
        /// The single Configuration record read in the constructor. It holds ActivedProfile and
        /// ActiveFlashCount, and RestoreToFactory sets it to null.
        /// </summary>
        private Configuration CurrentConfiguration;
        protected int LeftButton;

        /// <summary>
        /// Repeating timer that drives ReadPowerTick. Its interval is recomputed from
        /// GetBatteryDelayMS after every read it sends.
        /// </summary>
        protected DispatcherTimer batteryTimer = null;
        /// <summary>
        /// Created only in wireless mode, so it stays null for wired devices.
        /// </summary>
        protected DispatcherTimer connectionTimer = null;
        /// <summary>
        /// Number of battery reads sent since construction or since the last reconnect reset in
        /// CheckConnectionStatus. It selects the fast or the slow delay.
        /// </summary>
        protected int batteryReadCount = 0;
        /// <summary>
        /// Read from device.Extra["deviceMode"] in the constructor. If that read fails it keeps its
        /// default of false.
        /// </summary>
        private readonly bool IsWireMode;

        /// <summary>
        /// Whether the main window is active. It is set once at construction and then from
        /// WindowActivated messages, and both timer handlers check it.
        /// </summary>
        private bool IsActive = false;

        public static string SupportedDeviceModule()
        {
            return "MG622A";
        }
        /// <summary>
        /// Registers the database lazily under the key "MG622A", so the file is only opened on the
        /// first resolve. The constructor resolves it by Device.ModelName, so the two keys must
        /// match.
        /// </summary>
        public static void InitDeviceClient()
        {
            string database_path = CommonPath.GetFilePath("legion_user_mg622a.db");
            Logger.Trace("mg622a database file at: {0}", database_path);
            Locator.CurrentMutable.RegisterLazySingleton(() => new LiteDatabase(database_path), "MG622A");
        }

        public int Stealth { get; protected set; }


        /// <summary>
        /// 0x0FFFFFFF is 268,435,455 profiles.
        /// </summary>
        public override int ProfileCountLimitation => 0x0FFFFFFF;

        /// <summary>
        /// Builds the six media menu entries. Each entry runs Command with deviceButtonAction as
        /// its target and the chosen table action as the new action.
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
                MenuUtility.CreateFromAction(deviceButtonAction, MouseActionTable.VolMute, Command),
            };
        }

        /// <summary>
        /// Builds the mouse-button submenu entries in this order: left, right, middle, XButton2,
        /// XButton1, DPI switch. All of them run the same Command.
        /// </summary>
        protected ObservableCollection<Control> LoadMouse(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.Left), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.Right), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.Middle), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.XButton2), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButton.XButton1), Command),
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButtonAction.DPISwitch), Command),
            };
        }

        /// <summary>
        /// Wait before the next battery read. Counts 0, 1 and 2 give 3000 ms when wired or 15000 ms
        /// when wireless; from count 3 on it is 50000 ms. Example: wireless reads go out at about
        /// 15 s, 30 s and 45 s, then every 50 s.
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
            return 50000;
        }

        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            try
            {
                // A missing "deviceMode" key or a value that cannot convert to bool throws here.
                IsWireMode = (bool)device.Extra["deviceMode"].ToObject(typeof(bool));
            }
            catch
            {
                // The early return skips all timers, database access and bus subscriptions below,
                // so this instance never polls or writes anything.
                MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                return;
            }
            if (IsWireMode)
            {
                // The field initializer for ratio (1) has already run, so wired mode overrides it
                // here. ratio only scales the waits in WriteActionPacket and
                // WriteCurrentProfileToDevice; for example, 2000 ms becomes 1600 ms.
                ratio = 0.8;
            }
            Battery = 0;
            // On the global bus, activation republishes the last battery values so listeners
            // refresh without waiting for the next poll.
            MessageBus.Current.Listen<bool>("WindowActivated").Subscribe(is_activated =>
            {
                IsActive = is_activated;
                if (is_activated)
                {
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, Percent), "OnBatteryChanged");
                }
            }).DisposeWith(Disposables);

            // Window properties must be read on the UI thread. Invoke blocks until the read is
            // done, so IsActive is set before the timers start.
            Application.Current.Dispatcher.Invoke(delegate
            {
                IsActive = Application.Current.MainWindow.IsActive;
            });
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(Device.ModelName);
            ILiteCollection<Configuration> ConfigCollection = CurrentDatabase.GetCollection<Configuration>();
            // Uses the first stored Configuration, or a fresh one when the collection is empty.
            CurrentConfiguration = ConfigCollection.FindAll().FirstOrDefault();
            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration();
            }
            // The record is passed with its collection to EnableOpeartion before Upsert is called
            // on it. ProcessProfileFlash and CreateProfile follow the same order for profiles.
            BaseModel.EnableOpeartion(ConfigCollection, CurrentConfiguration);
            CurrentConfiguration.Upsert();
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);
            NotifyKeyActionContextMenuChange();
            Bus.SendMessage(LeftButton > 1, "CanSetLeftButton");

            // Keyed by DevicePath so each device gets its own instance; Dispose unregisters it
            // under the same key.
            Locator.CurrentMutable.RegisterLazySingleton(() => new ActiveDeviceButtonAction(), Device.DevicePath);

            // Resolved once here and captured by every bus handler below.
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

            // batteryReadCount is 0 at this point, so the first read comes after 3 s when wired or
            // 15 s when wireless.
            batteryTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS()) };
            batteryTimer.Tick += ReadPowerTick;
            batteryTimer.Start();
            if (!IsWireMode)
            {
                // Checks every 4 s whether a wireless reconnect should restart fast battery
                // polling.
                connectionTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(4000) };
                connectionTimer.Tick += CheckConnectionStatus;
                connectionTimer.Start();
            }

            Bus.Listen<string>("WriteLightingPacket").Subscribe(lighting =>
            {
                JObject jObject = new JObject(new JProperty("lighting_data", lighting));
                // An invalid Base64 string throws at this point, before anything is sent.
                Convert.FromBase64String(lighting);
                // Positive only after a device-side light event. In that case one packet is
                // dropped instead of being written back.
                if (isLight_Change_Syc <= 0)
                {
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg622a/lighting",
                        Method = 1,
                        Session = Device.Session,
                        Content = jObject
                    }, 1000);
                }
                else
                {
                    isLight_Change_Syc--;
                }
            }).DisposeWith(Disposables);

            // Adds the currently selected profile to each key change and republishes it as
            // ProfileChangeKeyAction. This is how the context-menu commands below reach the
            // profile.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction").Subscribe(delegate ((IDeviceButtonAction location, IBareButtonAction action) param)
            {
                Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.location, param.action), "ProfileChangeKeyAction");
            }).DisposeWith(Disposables);

            Bus.Listen<int>("WriteDPIMaxLevelPacket").Subscribe(max_level =>
            {
                JObject jObject = new JObject(new JProperty("max_level", max_level));
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622a/set_dpi_max_level",
                    Method = 1,
                    Session = Device.Session,
                    Content = jObject
                }, 1000);
            }).DisposeWith(Disposables);

            Bus.Listen<int>("WriteDPIActiveIndexPacket").Subscribe(active =>
            {
                JObject jObject = new JObject(new JProperty("active_level", active));
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622a/set_dpi_active_index",
                    Method = 1,
                    Session = Device.Session,
                    Content = jObject
                }, 1000);
            }).DisposeWith(Disposables);

            // The tuple is (index, x, y) and maps onto the JSON fields of the same names.
            Bus.Listen<(int, int, int)>("WritePerformanceValuePacket").Subscribe(DPI =>
            {
                JObject jObject = new JObject(
                    new JProperty("index", DPI.Item1),
                    new JProperty("x", DPI.Item2),
                    new JProperty("y", DPI.Item3));
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622a/set_dpi_value",
                    Method = 1,
                    Session = Device.Session,
                    Content = jObject
                }, 1000);
            }).DisposeWith(Disposables);

            Bus.Listen<int>("WriteReportRatePacket").Subscribe(report_rate =>
            {
                JObject jObject = new JObject(new JProperty("report_rate", report_rate));
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622a/set_report_rate",
                    Method = 1,
                    Session = Device.Session,
                    Content = jObject
                }, 1000);
            }).DisposeWith(Disposables);

            // Item1 is the key data string and Item2 is the key index.
            Bus.Listen<(string, int)>("WriteActionPacket").Subscribe(act =>
            {
                JObject jObject = new JObject(
                    new JProperty("key_index", act.Item2),
                    new JProperty("key_data", act.Item1));

                int ms = 1000;
                // Data longer than 64 characters doubles the wait. The wait is then scaled by
                // ratio; for example, a 100-character wired write uses 2000 × 0.8 = 1600.
                if (act.Item1.Length > 64)
                {
                    ms = 2000;
                }
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622a/set_keyaction",
                    Method = 1,
                    Session = Device.Session,
                    Content = jObject
                }, (int)(ms * ratio));
            }).DisposeWith(Disposables);

            Bus.Listen<int>("WriteChargeBatteryModePacket").Subscribe(charge_speed =>
            {
                JObject jObject = new JObject(new JProperty("charge_speed", charge_speed));
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622a/set_charge_speed",
                    Method = 1,
                    Session = Device.Session,
                    Content = jObject
                }, 1000);
            }).DisposeWith(Disposables);

            // Sent last, after every handler above is subscribed.
            Bus.SendMessage(true, "CanDeleteProfile");
        }

        /// <summary>
        /// Connected and LastConnected both start true. CheckConnectionStatus therefore does
        /// nothing until a status reply first reports false and a later one reports true.
        /// </summary>
        protected bool Connected = true;
        protected bool LastConnected = true;
        /// <summary>
        /// Set to 0.8 in the constructor for wired devices.
        /// </summary>
        protected double ratio = 1d;

        /// <summary>
        /// Runs every 4 s, wireless only. When the window is active and the last status message
        /// turned a disconnect into a connect, battery polling restarts in its fast phase, once.
        /// </summary>
        private void CheckConnectionStatus(object sender, EventArgs e)
        {
            // If the window is inactive, LastConnected is left false. The reconnect then stays
            // pending and is handled on the first 4 s tick after activation, unless another status
            // reply changes LastConnected first.
            if (IsActive && Connected && !LastConnected)
            {
                LastConnected = Connected;
                batteryTimer.Stop();
                // Resetting the count to 0 gives three more reads at the 15 s wireless delay
                // before falling back to 50 s.
                batteryReadCount = 0;
                batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                batteryTimer.Start();
            }
        }

        /// <summary>
        /// When the window is inactive, only the first three reads go out. Later ticks send
        /// nothing, and the timer keeps firing at its last interval because it is never stopped
        /// here.
        /// </summary>
        private void ReadPowerTick(object sender, EventArgs e)
        {
            Logger.Trace("## Read battery timeout");
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            if (IsActive || batteryReadCount < 3)
            {
                Logger.Trace("## Read battery command");
                Client.SendMessageWithoutStatus(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622a/get_battery",
                    Session = Device.Session,
                    Content = new JObject()
                });
                batteryReadCount++;

                // The count has already been incremented. After the third read it is 3, so the
                // interval becomes 50000 ms.
                batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                batteryTimer.Start();
            }
        }
        /// <summary>
        /// Handles the reply to "/mg622a/sync". It ensures an active profile exists, pushes that
        /// profile to the device when the flash counts differ, and then builds the profile list on
        /// the UI thread.
        /// </summary>
        protected void ProcessProfileFlash(PrimitiveMessage response)
        {
            JObject content = response.Content as JObject;
            int Flash_Count = -1;
            try
            {
                // A missing or non-integer "profile_flash_count" removes the device and skips
                // everything below.
                Flash_Count = content["profile_flash_count"].ToObject<int>();
            }
            catch (Exception)
            {
                MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                return;
            }

            ProfileRaw profile = null;
            if (CurrentConfiguration.ActivedProfile != null)
            {
                profile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
            }
            // Covers both a null ActivedProfile and an Id with no stored record. A default profile
            // named "<Profile> 1" is created and made active.
            if (profile == null)
            {
                Logger.Error("mg622a database is broken");
                profile = new ProfileRaw
                {
                    ProfileName = string.Format("{0} 1", Internationalization.FindString("Legion.Profile")),
                    ProfileRawPacket = DefaultProfile.Raw
                };
                // The Id that profile has after Insert is saved as the active profile.
                ProfilesCollection.Insert(profile);
                CurrentConfiguration.ActivedProfile = profile.Id;
                CurrentConfiguration.Updata();
            }
            // Equal counts mean the device already holds what was last written, so nothing is
            // sent. ActiveFlashCount is not changed here; only the "/mg622a/flash_count" reply
            // updates it.
            if (CurrentConfiguration.ActiveFlashCount != Flash_Count)
            {
                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

                string base64str = Convert.ToBase64String(profile.ProfileRawPacket);

                JObject jObject = new JObject(
                    new JProperty("profile_packet", base64str),
                    new JProperty("profile_macro", profile.ProfileMacroData));

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622a/send_profile",
                    Session = Device.Session,
                    Content = jObject
                }, 1000);
            }

            IRoutableDeviceProfile CurrentProfile = null;
            // Every stored profile, including one just inserted above, gets a view model. The one
            // whose Id matches ActivedProfile becomes CurrentProfile.
            foreach (ProfileRaw profileItem in ProfilesCollection.FindAll())
            {
                BaseModel.EnableOpeartion(ProfilesCollection, profileItem);
                DeviceProfileItemViewModel profileItemViewModel = new DeviceProfileItemViewModel(this, new ProfileViewModel(profileItem, this, Device, 0), profileItem.ProfileName, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
                if (profileItem.Id == CurrentConfiguration.ActivedProfile)
                {
                    CurrentProfile = profileItemViewModel;
                }
                // Profiles is changed only on the main thread, since this method runs wherever
                // OnMessage is called.
                RxApp.MainThreadScheduler.Schedule(delegate ()
                {
                    DeviceViewModel.Profiles.Add(profileItemViewModel);
                });
            }
            // Queued after the Add calls, so the list is filled before SetCurrentProfile runs. If
            // no profile matched, CurrentProfile is null.
            RxApp.MainThreadScheduler.Schedule(delegate ()
            {
                DeviceViewModel.SetCurrentProfile(CurrentProfile);
                DeviceViewModel.ProfileLoadded();
            });
        }
        public int Battery { get; protected set; }
        public int Voltage { get; protected set; }
        public int Percent { get; protected set; }

        /// <summary>
        /// Dispatches daemon replies by Path. Paths not listed are ignored. Every case except the
        /// light event catches its own exceptions.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            string path = response.Path;
            switch (path)
            {
                case "/mg622a/sync":
                    try
                    {
                        // Any exception while loading profiles, including a null
                        // CurrentConfiguration after RestoreToFactory, is treated as device
                        // removal.
                        ProcessProfileFlash(response);
                    }
                    catch (Exception)
                    {
                        MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                    }
                    break;
                case "/mg622a/current_profile":
                    {
                        break;
                    }
                case "/mg622a/DPIchanged":
                    {
                        try
                        {
                            JContainer content = response.Content;
                            int profile_id = content["profile_id"].ToObject<int>();
                            int index = content["index"].ToObject<int>();
                            int x = content["x"].ToObject<int>();
                            int dpi = content["y"].ToObject<int>();
                            // Publishes (selected profile, index, x, y) with the "y" value passed
                            // as dpi.
                            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), index, x, dpi), "OnCurrentProfileIndexChanged");
                            // After 2 s the flash count is requested. Its "/mg622a/flash_count"
                            // reply stores the device's count, so the next sync does not resend
                            // the profile over this device-side change.
                            Task.Run(async () =>
                            {
                                await Task.Delay(2000);
                                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                                Client.SendMessageWithoutStatus(new PrimitiveMessage
                                {
                                    Schema = "pipe-1.0",
                                    Path = "/mg622a/get_flash_count",
                                    Session = Device.Session,
                                    Content = new JObject()
                                });
                            });
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }
                case "/mg622a/StealthChange":
                    {
                        try
                        {
                            JContainer content = response.Content;
                            int profile_id = content["profile_id"].ToObject<int>();
                            // Published as 1 whatever the content holds. Only a missing or
                            // non-integer profile_id stops the message.
                            Stealth = 1;
                            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Stealth), "OnCurrentProfileStealthChanged");
                            Task.Run(async () =>
                            {
                                await Task.Delay(2000);
                                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                                Client.SendMessageWithoutStatus(new PrimitiveMessage
                                {
                                    Schema = "pipe-1.0",
                                    Path = "/mg622a/get_flash_count",
                                    Session = Device.Session,
                                    Content = new JObject()
                                });
                            });
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }
                case "/mg622a/battery":
                    try
                    {
                        // Fields are assigned one at a time. If a later field fails to parse, the
                        // earlier ones keep their new values but no OnBatteryChanged is sent.
                        JContainer content = response.Content;
                        Battery = content["battery"].ToObject<int>();
                        Voltage = content["battery_voltage"].ToObject<int>();
                        Percent = content["battery_raw_percent"].ToObject<int>();
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, Percent), "OnBatteryChanged");
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "/mg622a/flash_count":
                    {
                        try
                        {
                            // Stores the device's flash count, which ProcessProfileFlash compares
                            // at the next sync.
                            int num = ((JContainer)response.Content)["flash_count"].ToObject<int>();
                            CurrentConfiguration.ActiveFlashCount = num;
                            CurrentConfiguration.Updata();
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }
                case "/mg622a/surface_finished":
                    {
                        break;
                    }
                case "/mg622a/wireless_2_4g_connected":
                    {
                        try
                        {
                            JContainer content = response.Content;
                            // The previous Connected moves into LastConnected before the new
                            // status is stored. Example: false then true leaves Connected true and
                            // LastConnected false, which CheckConnectionStatus acts on.
                            bool lastConnected = (bool)content["status"].ToObject(typeof(bool));
                            LastConnected = Connected;
                            Connected = lastConnected;
                            // A disconnect shows a red status-bar message with 8000 passed as its
                            // third value.
                            if (!lastConnected)
                            {
                                string message = string.Format("(VM510){0} ", Internationalization.FindString("Legion.Mouse.Offline"));
                                MessageBus.Current.SendMessage((message, Color.FromRgb(255, 0, 0), 8000), "NotifyOnlyStatusBarWithColor");
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }

                case "/mg622a/event/light":
                    {
                        // This case has no try/catch, so missing or invalid "lighteffect_packet"
                        // content throws out of OnMessage.
                        BinaryReader packet = new BinaryReader(new MemoryStream(Convert.FromBase64String(((JObject)response.Content)["lighteffect_packet"].ToString())));
                        ProfileRaw profile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
                        Lighting lighting = new Lighting(Device, packet, profile);
                        int light_effect = lighting.GetEffect_Syc(0);
                        // Set before SetLightingEffect, so the next lighting packet on the bus is
                        // dropped rather than written back to the device.
                        isLight_Change_Syc = 1;
                        Color color = lighting.GetColor_Syc(0, light_effect, true);
                        Color color2 = lighting.GetColorAlt(0, light_effect, true);
                        lighting.SetLightingEffect(0, light_effect, color, color2, lighting.GetFrequency());
                        ProfileView.SetLightingEffect(light_effect);
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// Starts the sync exchange whose reply is handled by ProcessProfileFlash.
        /// </summary>
        public override void OnDeviceConnected()
        {
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            Client.SendMessageWithoutStatus(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/mg622a/sync",
                Method = 0,
                Session = Device.Session
            });
            Bus.SendMessage((true, 0), "OnFwCheck");
        }
        /// <summary>
        /// The byte is sent as the JSON number "selected_profile_id".
        /// </summary>
        public void SetAndWriteProfileSelectedPacket(byte selected)
        {
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            JObject jObject = new JObject(new JProperty("selected_profile_id", selected));
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/mg622a/set_current_profile_id",
                Method = 1,
                Session = Device.Session,
                Content = jObject
            }, 1000);
        }
        /// <summary>
        /// Stops the battery timer and, when it exists, the connection timer, then removes the
        /// per-device ActiveDeviceButtonAction registration.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (batteryTimer != null)
                batteryTimer.Stop();
            // The null-conditional covers wired mode, where this timer is never created.
            connectionTimer?.Stop();

            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Clears all stored profiles, the configuration and the macros, deletes the color database
        /// file, and asks the device to reset. Nothing here recreates CurrentConfiguration, so
        /// later paths that read it throw NullReferenceException.
        /// </summary>
        public override void RestoreToFactory()
        {
            ProfilesCollection.DeleteMany(_ => true);
            CurrentConfiguration.Delete();
            CurrentConfiguration = null;
            CurrentMacroManager.Restory();

            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            JObject jObject = new JObject();
            // File.Delete does not throw when the file is missing.
            File.Delete(CommonPath.GetFilePath("legion_user_mg622a_color.db"));
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/mg622a/restore_factory",
                Method = 1,
                Session = Device.Session,
                Content = jObject
            }, 1000);
        }

        public override ImageSource GetDeviceIcon()
        {
            return new BitmapImage(new Uri("\\Module\\mg622a\\Media\\DeviceIcon.png", UriKind.Relative));
        }
        /// <summary>
        /// Builds the right-click menu for one device button. Every command publishes
        /// ChangeKeyAction, which the constructor forwards with the selected profile, and then
        /// calls ProfileView.SetButtonClick.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> bindDefaultKeyCommand = ReactiveCommand.Create<(IDeviceButtonAction, IBareButtonAction), Unit>(delegate ((IDeviceButtonAction location, IBareButtonAction action) param)
            {
                Bus.SendMessage(param, "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            ReactiveCommand<IDeviceButtonAction, Unit> restoreToDefaultCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(delegate (IDeviceButtonAction param)
            {
                // Restores the button's DefaultAction.
                Bus.SendMessage((param, param.DefaultAction), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            ReactiveCommand<IDeviceButtonAction, Unit> disableCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(delegate (IDeviceButtonAction param)
            {
                Bus.SendMessage((param, (IBareButtonAction)new MouseButtonAction(MouseButtonAction.Disable1)), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            ReactiveCommand.Create<IDeviceButtonAction, Unit>(delegate (IDeviceButtonAction param)
            {
                Bus.SendMessage((param, MouseActionTable.GameModeNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            // Applies only to buttons whose default action is Disable1 or Disable2.
            if (deviceButtonAction.DefaultAction is MouseButtonAction buttonAction && (buttonAction.Scancode == MouseButtonAction.Disable1 || buttonAction.Scancode == MouseButtonAction.Disable2))
            {
                ReactiveCommand<IDeviceButtonAction, Unit> reactiveCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(delegate (IDeviceButtonAction param)
                {
                    Bus.SendMessage((param, (IBareButtonAction)new MouseButtonAction(buttonAction.Scancode)), "ChangeKeyAction");
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                });
                MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, reactiveCommand);
            }
            ReactiveCommand<IDeviceButtonAction, Unit> bindkey = ReactiveCommand.Create<IDeviceButtonAction, Unit>(delegate (IDeviceButtonAction param)
            {
                // Opens the bind-key dialog modally, owned by the main window.
                BindKeyWindow bindKeyWindow = new BindKeyWindow(Disposables)
                {
                    Owner = Application.Current.MainWindow
                };
                bindKeyWindow.TextType.Text = "Mouse";
                bindKeyWindow.ShowDialog();
                // Applies only when the dialog was confirmed, produced an action, and chose a key
                // whose name differs from the current action's name.
                if (bindKeyWindow.DialogResult == true && bindKeyWindow.mKBAction != null && bindKeyWindow.TextKeyName.Text != param.CurrentAction.Name)
                {
                    string name = bindKeyWindow.TextKeyName.Text;
                    byte[] rBtye = bindKeyWindow.rBtye;
                    // Five-byte key form: 254, then the first two dialog bytes, then two zero
                    // bytes. rBtye must hold at least two bytes.
                    byte[] array = new byte[5] { 254, rBtye[0], rBtye[1], 0, 0 };
                    IBareButtonAction bareButtonAction = MouseActionTable.GetKeyMatrixAction(array);
                    // When the table has no action for this array, a KBBaseAction is created and
                    // added to KeyMatrixMap under that array.
                    if (bareButtonAction == null)
                    {
                        IBareButtonAction keyMatrixAction = (IBareButtonAction)new KBBaseAction(rBtye, name);
                        MouseActionTable.KeyMatrixMap.Add(keyMatrixAction, array);
                        bareButtonAction = keyMatrixAction;
                    }
                    if (bareButtonAction != null)
                    {
                        Bus.SendMessage((param, bareButtonAction), "ChangeKeyAction");
                    }
                }
                // Runs whether or not the dialog was confirmed.
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            // Menu order: Mouse submenu, Bind key, Media submenu, Disable, Restore to default.
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Mouse"), LoadMouse(deviceButtonAction, bindDefaultKeyCommand)),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, bindkey),
                MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction, bindDefaultKeyCommand)),
                MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, disableCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, restoreToDefaultCommand)
            };
        }
        /// <summary>
        /// Only profiles backed by a ProfileViewModel are renamed and saved; any other detail type
        /// is ignored.
        /// </summary>
        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            if (current.Detail is ProfileViewModel profileViewModel)
            {
                profileViewModel.ProfileRaw.ProfileName = name;
                profileViewModel.ProfileRaw.Updata();
            }
        }
        /// <summary>
        /// A new profile starts from DefaultProfile.Raw with an empty macro list and is stored at
        /// once. The returned item is not added to DeviceViewModel.Profiles here.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            ProfileRaw profileRaw1 = new ProfileRaw
            {
                ProfileName = name,
                ProfileRawPacket = DefaultProfile.Raw,
                ProfileMacroData = new List<byte[]>()
            };
            BaseModel.EnableOpeartion(ProfilesCollection, profileRaw1);
            profileRaw1.Upsert();
            return new DeviceProfileItemViewModel(this, new ProfileViewModel(profileRaw1, this, Device, 0), name, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
        }
        /// <summary>
        /// Counts whole 64-unit packages, rounding down. Examples: 130 gives 2, 63 gives 0, and -1
        /// gives -1.
        /// </summary>
        protected int PackageCount(int count)
        {
            return (int)Math.Floor(count / 64d);
        }
        /// <summary>
        /// Makes the profile active in the configuration, saves it, and sends its packet and
        /// macros. Other detail types are ignored.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel profile_view)
            {
                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                CurrentConfiguration.ActivedProfile = profile_view.ProfileRaw.Id;
                CurrentConfiguration.Upsert();
                string base64str = Convert.ToBase64String(profile_view.ProfileRaw.ProfileRawPacket);

                JObject jObject = new JObject(
                    new JProperty("profile_packet", base64str),
                    new JProperty("profile_macro", profile_view.ProfileRaw.ProfileMacroData));
                int ms = 2000;
                if (profile_view.ProfileRaw.ProfileMacroData != null)
                {
                    // Each macro adds 2000 to the wait. Example: three macros give 2000 + 3 × 2000
                    // = 8000, or 6400 when wired.
                    ms = ms + profile_view.ProfileRaw.ProfileMacroData.Count * 2000;
                }

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg622a/send_profile",
                    Session = Device.Session,
                    Content = jObject
                }, (int)(ms * ratio));
            }
        }
        /// <summary>
        /// Deletes the stored record. If that profile was selected, the first other entry in
        /// Profiles is selected and written to the device.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel profileViewModel)
            {
                profileViewModel.ProfileRaw.Delete();
            }
            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                // Compares by reference, so the deleted entry is skipped even though it may still
                // be in the list. If no other entry exists, null is passed to both calls below.
                var currentProfile = DeviceViewModel.Profiles.FirstOrDefault(delegate (IRoutableDeviceProfile x)
                {
                    return !(x == profile);
                });
                DeviceViewModel.SetCurrentProfile(currentProfile);
                WriteCurrentProfileToDevice(currentProfile);
            }
        }
        /// <summary>
        /// Has no effect for this client.
        /// </summary>
        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {
        }
        /// <summary>
        /// Static, so InitDeviceClient can log before any instance exists.
        /// </summary>
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
    }
}

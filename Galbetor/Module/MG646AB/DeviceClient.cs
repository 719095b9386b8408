/*
 * Connects one mouse to the app's device daemon and keeps its profiles in a per-model LiteDB
 * database. The constructor loads or creates the single Configuration record. It then subscribes
 * to message-bus topics, each turning UI requests into a JSON PrimitiveMessage sent to the daemon
 * under an "/rg66/..." path. OnDeviceConnected asks the device for its profile. The reply reaches
 * OnMessage and then ProcessProfileFlash, which reconciles the stored active profile with the
 * device and fills the profile list. Its last step queues connection, battery and version queries,
 * whose replies OnMessage turns back into bus notifications. Menu commands and profile create,
 * rename, delete and write actions change the database and push the first 93 bytes of the active
 * profile packet to the device.
 */
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG646AB.Protocol;
using Galbetor.Module.MG646AB.Protocol.Layout.Mutation;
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
using Legion.Haller;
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
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Galbetor.Module.MG646AB
{
    /// <summary>
    /// Holds the database handles, the connection and battery state, and the bus wiring for one
    /// device. Members such as Bus, Device, DeviceViewModel, Disposables and ProfileView are used
    /// here but not declared in this class.
    /// </summary>
    public class DeviceClient : BaseDeviceClient
    {
        /// <summary>
        /// Stored ProfileRaw records. The constructor sets it, and ProcessProfileFlash,
        /// CreateProfile, ActivedProfile and RestoreToFactory read or change it.
        /// </summary>
        private ILiteCollection<ProfileRaw> ProfilesCollection
        {
            get; set;
        }

        /// <summary>
        /// Resolved in the constructor from Locator by Device.ModelName. InitDeviceClient registers
        /// the database under SupportedDeviceModule(), so the lookup succeeds only when those two
        /// strings match.
        /// </summary>
        private LiteDatabase CurrentDatabase
        {
            get; set;
        }

        /// <summary>
        /// The first Configuration record in the database, or a new one on first run.
        /// ActivedProfile links it to a ProfilesCollection id, and get_change_flag replies update
        /// ActiveFlashCount. RestoreToFactory sets it to null.
        /// </summary>
        private Configuration CurrentConfiguration
        {
            get; set;
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Nothing in this class changes it, so the constructor's "CanSetLeftButton" message sends
        /// false (0 &gt; 1).
        /// </summary>
        protected int LeftButton = 0;

        /// <summary>
        /// Restarted by CheckConnectionStatus with an interval from GetBatteryDelayMS. Dispose
        /// stops it only if it has been set.
        /// </summary>
        protected DispatcherTimer batteryTimer;
        protected DispatcherTimer connectionTimer;
        /// <summary>
        /// Chooses the short battery polling interval while below 3. CheckConnectionStatus resets
        /// it to 0 after a reconnect.
        /// </summary>
        protected int batteryReadCount = 0;
        /// <summary>
        /// Set once in the constructor: false when the device path contains "_Attach_", true
        /// otherwise.
        /// </summary>
        private readonly bool IsWireMode;
        /// <summary>
        /// Tracks whether the main window is active. It is seeded in the constructor and then
        /// updated from "WindowActivated" messages. CheckConnectionStatus acts only while it is
        /// true.
        /// </summary>
        private bool IsActive = false;
        /// <summary>
        /// Stopped and disposed whenever a connection status reply arrives, and in Dispose.
        /// SetOffline_Clock changes its interval after it fires.
        /// </summary>
        private System.Timers.Timer offline_Clock;

        /// <summary>
        /// Key under which InitDeviceClient registers the database in Locator.
        /// </summary>
        public static string SupportedDeviceModule()
        {
            return "MG646AB";
        }

        /// <summary>
        /// Must run before any DeviceClient is built. The registration is lazy, so the database
        /// file is opened only when the constructor first resolves it.
        /// </summary>
        public static void InitDeviceClient()
        {
            string Path = CommonPath.GetFilePath("sytemex_user_mg646ab.db");
            Logger.Trace("mg646ab database file at: {0}", Path);
            Locator.CurrentMutable.RegisterLazySingleton(() => new LiteDatabase(Path), SupportedDeviceModule());
        }

        /// <summary>
        /// Becomes 1 when a "/rg66/StealthChange" message arrives and is then broadcast with the
        /// selected profile.
        /// </summary>
        public int Stealth { get; protected set; } = 0;

        public override int ProfileCountLimitation => 268435455;

        /// <summary>
        /// Six media entries, one per MouseActionTable media action. Each passes the chosen action
        /// and deviceButtonAction to Command.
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
        /// Five mouse-button entries plus a DPI-switch entry. Each is built from a new
        /// MouseButtonAction and runs Command with deviceButtonAction.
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
                MenuUtility.CreateFromAction(deviceButtonAction, new MouseButtonAction(MouseButtonAction.DPISwitch), Command)
            };
        }

        /// <summary>
        /// Battery polling interval in milliseconds. With batteryReadCount 0 a wired device gets
        /// 3000 and a wireless one 15000. From a count of 3 upward both get 50000.
        /// </summary>
        protected long GetBatteryDelayMS()
        {
            if (batteryReadCount < 3) {

                return (IsWireMode) ? 3000 : 15000;
            }
            return 50000;
        }

        /// <summary>
        /// Updated together from get_connection and device_online replies, LastConnected first, so
        /// CheckConnectionStatus can spot a change from disconnected to connected.
        /// </summary>
        protected bool Connected = true;
        protected bool LastConnected = true;
        /// <summary>
        /// 0.8 for a wired device, otherwise left at 1.
        /// </summary>
        protected double ratio = 1;

        /// <summary>
        /// Order matters here. IsWireMode and ratio come from the path, the window state is read,
        /// the database must already be registered (InitDeviceClient), and then the bus
        /// subscriptions are made. Every subscription is tied to Disposables, so disposing the
        /// client ends them all.
        /// </summary>
        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            IsWireMode = true;
            if (device.DevicePath.Contains("_Attach_")) { IsWireMode = false; }
            if (IsWireMode)
            {
                ratio = 0.8;
            }
            Battery = 0;
            // Keeps IsActive current as the main window gains or loses focus.
            MessageBus.Current.Listen<bool>("WindowActivated").Subscribe(is_activated =>
            {
                IsActive = is_activated;
            }).DisposeWith(Disposables);
            // MainWindow belongs to the UI thread, so it is read through the dispatcher. Invoke is
            // synchronous, so IsActive is set before the constructor continues.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                IsActive = Application.Current.MainWindow.IsActive;
            }));

            // Resolves the LiteDatabase that InitDeviceClient registered for this model name.
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(Device.ModelName);
            var CurrentConfigurationCollection = CurrentDatabase.GetCollection<Configuration>();
            CurrentConfiguration = CurrentConfigurationCollection.FindAll().FirstOrDefault();

            // First run or empty database: start from a fresh Configuration, which the Upsert
            // below stores.
            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration();
            }

            // Uses the same EnableOpeartion-then-Upsert pair that CreateProfile applies to a new
            // ProfileRaw.
            CurrentConfigurationCollection.EnableOpeartion(CurrentConfiguration);
            CurrentConfiguration.Upsert();

            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);
            // Context menus built from here on come from GenerateKeyActionContextMenu.
            NotifyKeyActionContextMenuChange();

            Bus.SendMessage(LeftButton > 1, "CanSetLeftButton");

            // One ActiveDeviceButtonAction per device path. Dispose removes every registration
            // under that path.
            Locator.CurrentMutable.RegisterLazySingleton(() => new ActiveDeviceButtonAction(), Device.DevicePath);

            // Daemon client captured once and used by all the bus listeners below.
            var Client = Locator.Current.GetService<IDeamonClient>();

            // Two listeners share the "ChangeKeyAction" contract but differ in tuple type. The
            // ReactiveUI MessageBus routes by type and contract, so the five-element form (the
            // multi-key command) and the two-element form (the other menu commands) each reach
            // only their own listener. Both forward to "ProfileChangeKeyAction" with the selected
            // profile in front.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction, byte[], int, string)>("ChangeKeyAction").Subscribe(param =>
            {
                Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, param.Item3, param.Item4, param.Item5), "ProfileChangeKeyAction");
            }).DisposeWith(Disposables);

            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction").Subscribe(param =>
            {
                Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2), "ProfileChangeKeyAction");
            }).DisposeWith(Disposables);
            // Item1 is sent as max_level and Item2 as active_level.
            Bus.Listen<(int, int)>("WriteDPIActiveIndexPacket").Subscribe(active =>
            {
                var content = new JObject
                {
                    new JProperty("max_level", active.Item1),
                    new JProperty("active_level", active.Item2)
                };
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_dpi_level",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, 1000);
            }).DisposeWith(Disposables);

            // Item2 is sent for both axes. For example (2, 1600) gives index 2, x 1600, y 1600.
            Bus.Listen<(int, int)>("WritePerformanceValuePacket").Subscribe(DPI =>
            {
                var content = new JObject
                {
                    new JProperty("index", DPI.Item1),
                    new JProperty("x", DPI.Item2),
                    new JProperty("y", DPI.Item2)
                };
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_dpi_value",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, 1000);
            }).DisposeWith(Disposables);

            // Needs at least two bytes. bytes[0] goes to report_rate and bytes[1] to
            // btn_report_rate, and a shorter array throws inside the subscriber.
            Bus.Listen<byte[]>("WriteReportRatePacket").Subscribe(bytes =>
            {
                var content = new JObject
                    {
                        new JProperty("report_rate", bytes[0]),
                        new JProperty("btn_report_rate", bytes[1])
                    };
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_report_rate",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, 1000);
            }).DisposeWith(Disposables);

            // The int form of this contract goes to set_btn_report_rate. The byte form further
            // down has a separate listener because the bus tells them apart by type.
            Bus.Listen<int>("WriteMovementAnglePacket").Subscribe(movement_angle =>
            {
                var content = new JObject(
                        new JProperty("btn_report_rate", movement_angle)
                    );
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_btn_report_rate",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, 1000);
            }).DisposeWith(Disposables);


            // Item1 is the key index and Item2 the function index. For 0x9A the parameter bytes
            // are sent base64-encoded. For any other function the parameter bytes are not sent,
            // and key_layer is fixed at 0.
            Bus.Listen<(int, int, byte[])>("WriteActionPacket").Subscribe(act =>
            {
                var content = new JObject();
                if (act.Item2 == 0x9A)
                {
                    var base64 = Convert.ToBase64String(act.Item3);
                    content = new JObject
                    {
                        new JProperty("key_index", act.Item1),
                        new JProperty("key_function_index", act.Item2),
                        new JProperty("key_function_param", base64)
                    };
                }
                else
                {
                    content = new JObject
                    {
                        new JProperty("key_index", act.Item1),
                        new JProperty("key_function_index", act.Item2),
                        new JProperty("key_layer", 0)
                    };
                }
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_keyaction",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, 1000);
            }).DisposeWith(Disposables);

            // Only Item1 is sent (as sleep_time). Item2 is not used, and the other two times are
            // always 0.
            Bus.Listen<(int, int)>("WritePowerPolicyModePacket").Subscribe(act =>
            {
                var content = new JObject
                {
                    new JProperty("sleep_time", act.Item1), //休眠        秒/Sec
                    new JProperty("deep_sleep_time", 0),
                    new JProperty("light_off_time", 0),
                };
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_power_policy",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, 1000);
            }).DisposeWith(Disposables);

            // Prefixes the byte with 0x02 before encoding. For example data 0x05 gives {0x02,
            // 0x05}, which is sent as "AgU=".
            Bus.Listen<byte>("WriteMovementAnglePacket").Subscribe(data =>
            {
                string base64_data = Convert.ToBase64String(new byte[2] { 0x2, data });
                var content = new JObject(
                        new JProperty("custom_data", base64_data)
                    );
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_custom_data",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, 1000);
            }).DisposeWith(Disposables);

            // Sends the caller's bytes unchanged, base64-encoded, to the same custom_data path.
            Bus.Listen<byte[]>("WriteSurfaceDataPacket").Subscribe(data =>
            {
                var base64_data = Convert.ToBase64String(data);
                var content = new JObject(
                        new JProperty("custom_data", base64_data)
                    );
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_custom_data",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, 1000);
            }).DisposeWith(Disposables);


            // Sends the tuning bytes, then opens a modal tuning window. The window is registered
            // in Locator under the device path so the "/rg66/surface_finished" handler can find
            // and close it. ShowDialog blocks this subscriber until the window closes.
            Bus.Listen<byte[]>("WriteSurfaceTunningCommand").Subscribe(data =>
            {
                var base64_data = Convert.ToBase64String(data);
                var content = new JObject(
                        new JProperty("custom_data", base64_data)
                    );
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_custom_data",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, 1000);

                var TuningWindow = new SurfaceTuningWindow(Disposables, Device.ModelName)
                {
                    Owner = Application.Current.MainWindow
                };
                Locator.CurrentMutable.Register(() => TuningWindow, Device.DevicePath);
                TuningWindow.ShowDialog();
            }).DisposeWith(Disposables);

            // Has no content. The reply comes back through OnMessage as "/rg66/get_connection".
            // GetConnection triggers this listener.
            Bus.Listen<Unit>("WriteGetConnectionCommand").Subscribe(_ =>
            {
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/get_connection",
                    Method = 1,
                    Session = Device.Session
                }, 1000);
            }).DisposeWith(Disposables);
        }

        /// <summary>
        /// Restarts battery polling when the window is active and the connection has just come back
        /// (LastConnected false, Connected true). Resetting the count makes the next readings use
        /// the short interval again.
        /// </summary>
        private void CheckConnectionStatus(object sender, EventArgs e)
        {
            if (IsActive && Connected && !LastConnected)
            {
                batteryTimer.Stop();
                batteryReadCount = 0;
                batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                batteryTimer.Start();
            }
        }

        /// <summary>
        /// Fire-and-forget request. The reply is handled by the "/rg66/get_battery" case in
        /// OnMessage.
        /// </summary>
        private void ReadPower()
        {
            var Client = Locator.Current.GetService<IDeamonClient>();
            Client.SendMessageWithoutStatus(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/rg66/get_battery",
                Session = Device.Session,
                Content = new JObject
                {
                }
            });
        }

        /// <summary>
        /// The reply is handled by the "/rg66/get_version" case in OnMessage, which compares it
        /// with the newest known firmware.
        /// </summary>
        private void GetVersion()
        {
            var Client = Locator.Current.GetService<IDeamonClient>();

            Client.SendMessageWithoutStatus(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/rg66/get_version",
                Session = Device.Session,
                Content = new JObject { }
            });
        }


        /// <summary>
        /// Handles the device's profile reply. When a stored active profile exists, the device is
        /// overwritten with the stored packet if they differ. Otherwise a profile is created from
        /// the device data or the default packet. Then every stored profile is added to the list,
        /// the active one is selected, and the follow-up queries are queued.
        /// </summary>
        protected void ProcessProfileFlash(PrimitiveMessage response)
        {
            var content = response.Content as JObject;
            var ProfileFlash = "";
            // A missing field, or Content that is not a JObject, throws here. The catch leaves
            // ProfileFlash as "", which decodes to an empty array below.
            try
            {
                ProfileFlash = content["profile_packet"].ToString();
            }
            catch (Exception) { }
            // Text that is not valid base64 throws FormatException. OnMessage catches it and sends
            // "OnDeviceRemove".
            var deviceRawData = Convert.FromBase64String(ProfileFlash);
            string base64text = "";
            // Builds a comma-separated list of decimal byte values, for example {1, 2, 255}
            // becomes "1,2,255" once the trailing comma is trimmed.
            foreach (byte chex in deviceRawData)
            {
                base64text += chex + ",";
            }
            base64text = base64text.TrimEnd(',');

            ProfileRaw profile = null;
            {
                if (CurrentConfiguration.ActivedProfile != null)
                {
                    profile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);                         
                }
                // No stored active profile, or its id was not found: create profile "<name> 1" and
                // make it active.
                if (profile is null)
                {
                    Logger.Error("mg646ab database is broken");
                    var defaultProfilePacket = DefaultProfile.Raw;
                    // The device's packet is kept only when it is exactly 93 bytes long. An empty
                    // or other-length reply falls back to DefaultProfile.Raw.
                    if (deviceRawData.Length > 0 && deviceRawData.Length == 93)
                        defaultProfilePacket = deviceRawData;

                    profile = new ProfileRaw
                    {
                        ProfileName = string.Format("{0} 1", Internationalization.FindString("Legion.Profile")),
                        ProfileRawPacket = defaultProfilePacket
                    };
                    ProfilesCollection.Insert(profile);
                    // Reads Id after Insert, so it takes the id the collection assigned to the new
                    // record.
                    CurrentConfiguration.ActivedProfile = profile.Id;
                    CurrentConfiguration.Updata();
                }
                else
                {
                    // The stored profile is the reference copy. Its first 93 bytes are compared
                    // with the device packet, and on any difference (including an empty reply)
                    // they are sent to the device at index 0.
                    var rawPacketFromDevice = profile.ProfileRawPacket.Take(93).ToArray();
                    if (!rawPacketFromDevice.SequenceEqual(deviceRawData))
                    {
                        var Client = Locator.Current.GetService<IDeamonClient>();

                        var base64_ProfileFlash = Convert.ToBase64String(rawPacketFromDevice);
                        var content2 = new JObject
                        {
                            new JProperty("index", 0),
                            new JProperty("profile_packet", base64_ProfileFlash)
                        };

                        Client.SendMessage(new PrimitiveMessage
                        {
                            Schema = "pipe-1.0",
                            Path = "/rg66/send_profile",
                            Session = Device.Session,
                            Content = content2
                        }, 1000);
                    }
                }

                IRoutableDeviceProfile CurrentProfile = null;

                // Builds one list item per stored profile and remembers the one whose id is
                // active. CurrentProfile stays null if none matches.
                foreach (ProfileRaw each in ProfilesCollection.FindAll())
                {
                    ProfilesCollection.EnableOpeartion(each);

                    var item = new DeviceProfileItemViewModel(this, new ProfileViewModel(each, this, Device, 0), each.ProfileName, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
                    if (each.Id == CurrentConfiguration.ActivedProfile)
                    {
                        CurrentProfile = item;
                    }
                    // Profiles is bound to the UI, so each add is queued on the main-thread
                    // scheduler rather than done on the message thread.
                    RxApp.MainThreadScheduler.Schedule(() => DeviceViewModel.Profiles.Add(item));
                }

                // Queued after the adds, so the list is filled before a profile is selected. An
                // "_Attach_" (wireless) path uses the variant that does not mark the item
                // selected. The connection, battery and version requests go out last.
                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    if (Device.DevicePath.Contains("_Attach_"))
                    {
                        DeviceViewModel.SetCurrentProfile_NoSelected(CurrentProfile);

                    } else
                    {
                        DeviceViewModel.SetCurrentProfile(CurrentProfile);
                    }
                    DeviceViewModel.ProfileLoadded();
                    SetOffline();
                    GetConnection();
                    ReadPower();
                    GetVersion();
                });
            }
        }

        /// <summary>
        /// Resolves the bus for this device path and posts to "WriteGetConnectionCommand", which
        /// the constructor's listener sends to the daemon.
        /// </summary>
        private void GetConnection()
        {
            var Bus = Locator.Current.GetService<MessageBus>(Device.DevicePath);
            Bus.SendMessage(Unit.Default, "WriteGetConnectionCommand");
        }

        /// <summary>
        /// Holds the battery_charging value from the last get_battery reply, not a percentage.
        /// </summary>
        public int Battery { get; protected set; }
        public int Voltage { get; protected set; }
        public int Percent { get; protected set; }

        /// <summary>
        /// Dispatches daemon messages by path. Each case catches its own exceptions, so a malformed
        /// reply is dropped. The one exception is the profile reply, where any failure sends
        /// "OnDeviceRemove" for this session.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            switch (response.Path)
            {
                case "/rg66/get_profile":
                    try
                    {
                        ProcessProfileFlash(response);
                    }
                    catch (Exception)
                    {
                        MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                    }
                    break;
                case "/rg66/DPI_changed":
                    try
                    {
                        var content = response.Content;

                        // A state of 1 means the message is ignored.
                        if (content["state"].ToObject<int>() == 1)
                        {
                            return;
                        }

                        // index, x and y are forwarded in that order with the selected profile.
                        // For example index 1, x 800, y 800 gives (profile, 1, 800, 800).
                        var state = content["index"].ToObject<int>();
                        var level = content["x"].ToObject<int>();
                        var const_level = content["y"].ToObject<int>();

                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), state, level, const_level), "OnCurrentProfileIndexChanged");
                    }
                    catch (Exception)
                    {

                    }
                    break;
                case "/rg66/current_profile":
                    break;
                // Same state-1 filter as DPI_changed; only the index is forwarded.
                case "/rg66/ReportRate_changed":
                    try
                    {
                        var content = response.Content;

                        if (content["state"].ToObject<int>() == 1)
                        {
                            return;
                        }

                        var state = content["index"].ToObject<int>();
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), state), "OnCurrentReportRateChanged");
                    }
                    catch (Exception)
                    {

                    }
                    break;
                case "/rg66/StealthChange":
                    try
                    {
                        var content = response.Content;
                        var profile_id = content["profile_id"].ToObject<int>();

                        Stealth = 1;

                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Stealth), "OnCurrentProfileStealthChanged");

                        // The 2-second wait runs on the thread pool so OnMessage returns at once.
                        // Exceptions inside this task are not caught by the surrounding try.
                        Task.Run(async () =>
                        {
                            await Task.Delay(2000);
                            var Client = Locator.Current.GetService<IDeamonClient>();
                            Client.SendMessageWithoutStatus(new PrimitiveMessage
                            {
                                Schema = "pipe-1.0",
                                Path = "/rg66/get_flash_count",
                                Session = Device.Session,
                                Content = new JObject
                                {
                                }
                            });
                        });
                    }
                    catch (Exception)
                    {

                    }
                    break;
                case "/rg66/get_battery":
                    try
                    {
                        var content = response.Content;

                        // Stores all three values, then broadcasts them with the selected profile.
                        Voltage = content["battery_voltage"].ToObject<int>();
                        Percent = content["battery_raw_percent"].ToObject<int>();
                        Battery = content["battery_charging"].ToObject<int>();

                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, Percent), "OnBatteryChanged");
                    }
                    catch (Exception)
                    {
                    }
                    break;
                // Unsolicited battery update. Only the low 7 bits of the raw percent are reported.
                // For example 200 is "11001000", padded and cut to its last 7 digits "1001000",
                // which gives 72. 50 stays 50. Battery and Voltage are re-sent from the last
                // get_battery reply.
                case "/rg66/battery":
                    try
                    {
                        var content = response.Content;

                        Percent = content["battery_raw_percent"].ToObject<int>();
                        string strbin = "0000000" + (Convert.ToString(Percent, 2));//fill bytes
                        int final_percent = Convert.ToInt32(strbin.Substring(strbin.Length - 7, 7), 2);

                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, final_percent), "OnBatteryChanged");
                    }
                    catch (Exception) { }
                    break;
                case "/rg66/get_change_flag":
                    try
                    {
                        var change_flag = response.Content["change_flag"].ToObject<int>();

                        // The reported change flag is stored as ActiveFlashCount and written back
                        // to the database.
                        CurrentConfiguration.ActiveFlashCount = change_flag;
                        CurrentConfiguration.Updata();
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "/rg66/get_version":
                    try
                    {
                        var version = response.Content["version"].ToObject<int>();
                        // The version number is shown in hex, for example 26 gives "FW ver
                        // 0.0.1A". The update check compares the numbers, not the text.
                        var version_str = "FW ver 0.0." + version.ToString("X");
                        var newVersion = ProfileView.GetNewFwVersion();
                        var update = false;

                        if (newVersion > version)
                        {
                            update = true;
                            DeviceViewModel.SetDeviceIcon_MouseNewFw();
                        }
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), version_str, update), "OnFwVersion");

                    }
                    catch (Exception)
                    {
                    }
                    break;
                // Both paths carry a status flag and are handled the same way. LastConnected is
                // copied before Connected changes so that the transition stays visible. A true
                // status triggers a battery read; a false one calls SetOffline.
                case "/rg66/get_connection":
                case "/rg66/device_online":
                    try
                    {
                        bool status = response.Content["status"].ToObject<bool>();

                        LastConnected = Connected;
                        Connected = status;
                        if (offline_Clock != null)
                        {
                            offline_Clock.Stop();
                            offline_Clock.Dispose();
                        }
                        if (!status)
                        {
                            SetOffline();
                        }
                        else
                        {
                            ReadPower();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    break;
                // Tuning result. Nothing happens unless a tuning window is registered for this
                // device. It is unregistered at once, so a repeated message is ignored. The
                // thresholds stay 0 when status is false.
                case "/rg66/surface_finished":
                    try
                    {
                        var surface_thresh = new int[3];
                        var paramObj = response.Content;

                        var status = paramObj["status"].ToObject<bool>();

                        var tuning_dialog = Locator.Current.GetService<SurfaceTuningWindow>(Device.DevicePath);
                        if (tuning_dialog == null)
                        {
                            return;
                        }
                        Locator.CurrentMutable.UnregisterCurrent<SurfaceTuningWindow>(Device.DevicePath);
                        if (status)
                        {
                            surface_thresh[0] = paramObj["thresh1"].ToObject<int>();
                            surface_thresh[1] = paramObj["thresh2"].ToObject<int>();
                            surface_thresh[2] = paramObj["thresh3"].ToObject<int>();
                        }
                        // Window work must run on the UI thread. In WPF, setting DialogResult
                        // throws when the window is no longer open as a dialog, so isClosed false
                        // means no follow-up window is shown.
                        RxApp.MainThreadScheduler.Schedule(() => {
                            bool isClosed = true;
                            try
                            {
                                tuning_dialog.DialogResult = true;
                            }
                            catch (Exception)
                            {
                                isClosed = false;
                            }
                            if (status && isClosed)
                            {
                                var resultDialog = new SurfaceResultWindow(Disposables) { Owner = Application.Current.MainWindow };
                                resultDialog.ShowDialog();
                            }
                            else if (isClosed)
                            {
                                // On failure the user can retry: true resends the tuning command,
                                // which opens a new tuning window through the constructor's
                                // listener. Any other result calls ProfileView.SetCheckBox(true).
                                var Result = new SurfaceFailedWindow(Disposables) { Owner = Application.Current.MainWindow }.ShowDialog();
                                if (Result == true)
                                {
                                    byte[] bytes = new byte[5] { 0x01, 0x02, 0x00, 0x00, 0x00 };
                                    Bus.SendMessage(bytes, "WriteSurfaceTunningCommand");
                                }
                                else
                                {
                                    ProfileView.SetCheckBox(true);
                                }
                            }
                        });
                        // Sent right away, before the queued UI work above has run.
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), surface_thresh), "OnSurfaceTuningResult");
                    }
                    catch (Exception)
                    {
                    }
                    break;
                default:
                    break;
            }
        }

        private void SetOffline()
        {
        }

        /// <summary>
        /// Shows the localized offline text in red on the status bar for 5000 ms. After the first
        /// firing the timer repeats every 10000 ms.
        /// </summary>
        private void SetOffline_Clock(object sender, EventArgs e)
        {
            var text = string.Format("(VM800){0} ", Internationalization.FindString("Legion.Mouse.Offline"));
            MessageBus.Current.SendMessage((text, Color.FromRgb(0xFF, 0, 0), 5000), "NotifyOnlyStatusBarWithColor");
            offline_Clock.Interval = 10000;
        }

        /// <summary>
        /// Starts the load chain: the profile request for index 0 is answered as
        /// "/rg66/get_profile", which leads into ProcessProfileFlash.
        /// </summary>
        public override void OnDeviceConnected()
        {
            var Client = Locator.Current.GetService<IDeamonClient>();
            var content = new JObject(
                    new JProperty("index", 0)
                    );
            Client.SendMessageWithoutStatus(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/rg66/get_profile",
                Method = 1,
                Session = Device.Session,
                Content = content
            });
            Bus.SendMessage((true, 0), "OnFwCheck");
        }

        /// <summary>
        /// Only tells the device which profile id is selected. The stored configuration is not
        /// changed.
        /// </summary>
        public void SetAndWriteProfileSelectedPacket(byte selected)
        {
            var Client = Locator.Current.GetService<IDeamonClient>();
            var content = new JObject(
                    new JProperty("selected_profile_id", selected)
                    );
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/rg66/set_current_profile_id",
                Method = 1,
                Session = Device.Session,
                Content = content
            }, 1000);
        }

        /// <summary>
        /// Base cleanup runs first, then the timers are stopped and this device path's
        /// ActiveDeviceButtonAction registration is removed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (batteryTimer != null) { batteryTimer.Stop(); }
            if (offline_Clock != null)
            {
                offline_Clock.Stop();
                offline_Clock.Dispose();
            }
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Clears local state first: all profiles, the configuration record (the field is left
        /// null) and macros, and it deletes the separate color database file. Then the device
        /// itself is asked to restore factory settings.
        /// </summary>
        public override void RestoreToFactory()
        {
            ProfilesCollection.DeleteMany(_ => true);
            CurrentConfiguration.Delete();
            CurrentConfiguration = null;
            CurrentMacroManager.Restory();
            File.Delete(CommonPath.GetFilePath("sytemex_user_mg646ab_color.db"));
            var Client = Locator.Current.GetService<IDeamonClient>();
            JObject jObject1 = new JObject();
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/rg66/restore_factory",
                Method = 1,
                Session = Device.Session,
                Content = jObject1
            }, 1000);
        }

        public override ImageSource GetDeviceIcon()
        {
            // Relative URI, resolved against the application's resources.
            return new BitmapImage(new Uri(@"\Module\mg646ab\Media\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Builds this button's context menu. Each command posts to "ChangeKeyAction" and then
        /// calls ProfileView.SetButtonClick, and the constructor's listeners forward the change to
        /// the selected profile.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            var SetKBActionCommand = ReactiveCommand.Create((ValueTuple<IDeviceButtonAction, IBareButtonAction> param) =>
            {
                Bus.SendMessage(param, "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var RestoreToDefaultCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                Bus.SendMessage((param, param.DefaultAction), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var DisableActionCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                Bus.SendMessage((param, MouseActionTable.Disable), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var ReportRateActionCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                Bus.SendMessage((param, MouseActionTable.ReportRate), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });


            if (deviceButtonAction.DefaultAction is MouseButtonAction defaultAction)
            {
                if (defaultAction.Scancode == MouseButtonAction.Disable1 || defaultAction.Scancode == MouseButtonAction.Disable2)
                {
                    var EnableActionCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
                    {
                        Bus.SendMessage((param, (IBareButtonAction)new MouseButtonAction(defaultAction.Scancode)), "ChangeKeyAction");
                        ProfileView.SetButtonClick();
                        return Unit.Default;
                    });

                    MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, EnableActionCommand);
                }
            }

            // Opens the key-binding dialog. A change is sent only when the dialog is confirmed
            // with an action and the key name differs from the current one. The two-byte key
            // {function index, 0} is looked up in MouseActionTable. If nothing matches, a new
            // KBBaseAction is created and added to KeyMatrixMap under those bytes.
            var SetKeyboardActionCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                var bindKey = new BindKeyWindow(Disposables)
                {
                    Owner = Application.Current.MainWindow
                };
                bindKey.TextType.Text = "Mouse";
                bindKey.ShowDialog();
                if (bindKey.DialogResult == true && bindKey.mKBAction != null)
                {
                    if (bindKey.TextKeyName.Text != param.CurrentAction.Name)
                    {
                        string Name = bindKey.TextKeyName.Text;
                        byte[] keyData = bindKey.rBtye;
                        byte[] bytes = new byte[] { (byte)bindKey.Key_Function_Index, 0x0 };
                        var action = MouseActionTable.GetKeyMatrixAction(bytes);
                        if (action is null)
                        {
                            IBareButtonAction kbAction = new KBBaseAction(keyData, Name);
                            MouseActionTable.KeyMatrixMap.Add(kbAction, bytes);
                            action = kbAction;
                        }
                        if (action != null)
                        {
                            Bus.SendMessage((param, action), "ChangeKeyAction");
                        }
                    }
                }
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Reads the button's device offset and its current function data from the active
            // profile, then opens the multi-key dialog with them.
            var SetKeyboardActionMultipleCommand2 = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                int key_index = MG646ABLayoutKeyboard.GetDefaultPosition(param.DefaultAction).DeviceOffset;
                Profile CurrentProfile = ActivedProfile();
                byte[] keyfunction = CurrentProfile.GetFunctionParamData(key_index);

                var bindKey = new BindKeyWindow_Multiple(Disposables, Device.ModelName, key_index, keyfunction)
                {
                    Owner = Application.Current.MainWindow
                };
                bindKey.TextType.Text = "Mouse";
                bindKey.ShowDialog();
                if (bindKey.DialogResult == true)
                {                   
                    int keyfunctionIndx1 = bindKey.Key_Function_Index_1;
                    int keyfunctionIndx2 = bindKey.Key_Function_Index_2;
                    int keyfunctionIndx3 = bindKey.Key_Function_Index_3;

                    // Sends only when at least one of the three function indexes is set. For
                    // example indexes 4, 5, 0 give the 7 bytes {0, 4, 5, 0, 0, 0, 0}. The
                    // five-element tuple reaches the first "ChangeKeyAction" listener in the
                    // constructor.
                    if (keyfunctionIndx1 + keyfunctionIndx2 + keyfunctionIndx3 > 0)
                    {
                        byte[] bytes = new byte[7] { 0x00, (byte)keyfunctionIndx1, (byte)keyfunctionIndx2, (byte)keyfunctionIndx3, 0x00, 0x00, 0x00 };
                        string name = CurrentProfile.GetKeyCombName(bindKey.key1_Name, bindKey.key2_Name, bindKey.key3_Name);
                        IBareButtonAction accelerator = MouseActionTable.Accelerator;
                        accelerator.Name = name;
                        Bus.SendMessage((param, accelerator, bytes, key_index, name), "ChangeKeyAction");
                    }
                }
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Menu order: mouse submenu, bind key, multi-key, media submenu, report rate, disable,
            // restore default.
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Mouse"), LoadMouse(deviceButtonAction,SetKBActionCommand)),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, SetKeyboardActionCommand),
                MenuUtility.Create(Internationalization.FindString("sytemex.Mouse.KeyMultiple"), deviceButtonAction, SetKeyboardActionMultipleCommand2),
                MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction,SetKBActionCommand)),
                MenuUtility.Create(Internationalization.FindString("sytemex.Mouse.ReportRateSet"), deviceButtonAction, ReportRateActionCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, DisableActionCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, RestoreToDefaultCommand),
            };
        }

        /// <summary>
        /// Only details backed by a ProfileViewModel are renamed and saved. Other profiles are left
        /// unchanged.
        /// </summary>
        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            if (current.Detail is ProfileViewModel viewModel)
            {
                viewModel.ProfileRaw.ProfileName = name;
                viewModel.ProfileRaw.Updata();
            }
        }

        /// <summary>
        /// A new profile starts from DefaultProfile.Raw with an empty macro list and is saved
        /// before its view model is built. It is not added to DeviceViewModel.Profiles here.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            var profileRaw = new ProfileRaw
            {
                ProfileName = name,
                ProfileRawPacket = DefaultProfile.Raw,
                ProfileMacroData = new System.Collections.Generic.List<byte[]>()
            };
            ProfilesCollection.EnableOpeartion(profileRaw);
            profileRaw.Upsert();

            return new DeviceProfileItemViewModel(this, new ProfileViewModel(profileRaw, this, Device, 0), name, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
        }

        /// <summary>
        /// Number of full 64-byte packets, rounded down. For example 130 gives 2, 64 gives 1 and 63
        /// gives 0.
        /// </summary>
        protected int PackageCount(int count)
        {
            return (int)Math.Floor(count / 64.0);
        }
        /// <summary>
        /// Makes the profile active in the configuration, then sends the first 93 bytes of its
        /// packet to device slot 0.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel viewModel)
            {
                var Client = Locator.Current.GetService<IDeamonClient>();

                CurrentConfiguration.ActivedProfile = viewModel.ProfileRaw.Id;
                CurrentConfiguration.Upsert();

                var base64_ProfileFlash = Convert.ToBase64String(viewModel.ProfileRaw.ProfileRawPacket.Take(93).ToArray());
                var content = new JObject
                {
                    new JProperty("index", 0),
                    new JProperty("profile_packet", base64_ProfileFlash)
                };

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/send_profile",
                    Session = Device.Session,
                    Content = content
                }, 100);
            }

        }
        /// <summary>
        /// Deletes the stored record. If the deleted profile was selected, the first other profile
        /// in the list becomes current and is written to the device.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel viewModel)
            {
                viewModel.ProfileRaw.Delete();
            }

            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var first = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(first);
                WriteCurrentProfileToDevice(first);
            }
        }

        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {
        }

        /// <summary>
        /// Scans every stored profile for the configured active id and wraps the match in a
        /// Profile. Returns null when no id matches.
        /// </summary>
        Profile ActivedProfile()
        {
            Profile ap = null;
            foreach (ProfileRaw eachProfile in ProfilesCollection.FindAll())
            {
                if (eachProfile.Id == CurrentConfiguration.ActivedProfile)
                {
                    ap = new Profile(this, eachProfile);
                }
            }

            return ap;
        }
    }
}

/*
 * Links one mouse to the app. It turns requests posted on a per-device ReactiveUI message bus into
 * "pipe-1.0" JSON messages sent through the shared IDeamonClient, and handles the device's replies
 * in OnMessage, chosen by reply path. Profiles and a single Configuration record live in a LiteDB
 * database that InitDeviceClient registers, so that call has to come before any client is
 * constructed. Startup runs as a chain: OnDeviceConnected asks the device for its profile,
 * ProcessProfileFlash reconciles it with the stored active profile and fills the profile list, and
 * then connection, battery and version are requested. The context menus built here post
 * ChangeKeyAction, which the constructor re-posts as ProfileChangeKeyAction together with the
 * selected profile.
 */
using DynamicData;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG647AB.Protocol;
using Galbetor.Module.MG647AB.Protocol.Layout.Mutation;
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
using Legion.Haller;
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
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DefaultProfile = Galbetor.Module.MG646AB.Protocol.DefaultProfile;
namespace Galbetor.Module.MG647AB
{
    /// <summary>
    /// Client for one device. All bus subscriptions made in the constructor are tied to the base
    /// class's Disposables, so they live as long as this client.
    /// </summary>
    public class DeviceClient : BaseDeviceClient
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the contract key that InitDeviceClient uses to register the database. The
        /// constructor resolves the database by Device.ModelName, so that name has to equal this
        /// key or the lookup finds nothing.
        /// </summary>
        public static string SupportedDeviceModule()
        {
            return "MG647AB";
        }

        /// <summary>
        /// Registers a lazy singleton, so the database file is opened only when the database is
        /// first resolved and is then shared by every client that resolves the same key.
        /// </summary>
        public static void InitDeviceClient()
        {
            var Path = CommonPath.GetFilePath("sytemex_user_mg647ab.db");
            Logger.Trace("mg647ab database file at: {0}", Path);
            Locator.CurrentMutable.RegisterLazySingleton<LiteDatabase>(() => new LiteDatabase(Path), SupportedDeviceModule());
        }

        /// <summary>
        /// Stored profile records. Configuration.ActivedProfile holds the Id of one of these
        /// records.
        /// </summary>
        private ILiteCollection<ProfileRaw> ProfilesCollection;

        private LiteDatabase CurrentDatabase;
        /// <summary>
        /// Set from each get_connection or device_online status. Before it is overwritten,
        /// LastConnected keeps its old value so that a change from disconnected to connected can be
        /// detected.
        /// </summary>
        protected bool Connected = true;
        protected bool LastConnected = true;
        /// <summary>
        /// The first Configuration record found in the database, or a new one on an empty database.
        /// RestoreToFactory sets it to null.
        /// </summary>
        private Configuration CurrentConfiguration;

        /// <summary>
        /// The constructor reports CanSetLeftButton as LeftButton &gt; 1, so at its initial 0 that
        /// message carries false.
        /// </summary>
        protected int LeftButton = 0;



        /// <summary>
        /// Becomes 0.8 when the client is in wire mode and stays 1 otherwise.
        /// </summary>
        protected double ratio = 1;

        protected DispatcherTimer batteryTimer;
        protected DispatcherTimer connectionTimer;
        /// <summary>
        /// Chooses the battery polling delays in GetBatteryDelayMS and the ratio value. It is set
        /// only in the constructor.
        /// </summary>
        private readonly bool IsWireMode = true;

        /// <summary>
        /// Mirrors whether the main window is active. CheckConnectionStatus does nothing while this
        /// is false.
        /// </summary>
        private bool IsActive = false;


        /// <summary>
        /// GetBatteryDelayMS uses short delays while this is below 3. CheckConnectionStatus resets
        /// it to 0 when the device reconnects.
        /// </summary>
        protected int batteryReadCount = 0;


        /// <summary>
        /// battery_charging from the last get_battery reply. It is reused by the /rg66/battery
        /// handler, which updates only the percentage.
        /// </summary>
        public int Battery { get; protected set; }
        public int Voltage { get; protected set; }
        public int Percent { get; protected set; }

        /// <summary>
        /// Only the StealthChange handler assigns this, and it always sets 1.
        /// </summary>
        public int Stealth { get; protected set; }

        /// <summary>
        /// Stopped and disposed whenever a connection status arrives, and again in Dispose.
        /// SetOffline_Clock is its tick handler.
        /// </summary>
        private Timer offline_Clock;

        public override int ProfileCountLimitation => 268435455;

        /// <summary>
        /// Chooses the transport mode from the device path, seeds IsActive, loads or creates the
        /// configuration, then subscribes the bus handlers that translate UI requests into device
        /// messages.
        /// </summary>
        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            // Device.DevicePath に _Attach_が含まれていたらワイヤレス経由のマウスである(USBケーブル経由ではない)
            IsWireMode = true;
            if (device.DevicePath.Contains("_Attach_"))
            {
                IsWireMode = false;
            }
            if (IsWireMode)
            {
                ratio = 0.8;
            }
            Battery = 0;

            // Keeps IsActive current after construction. The global bus is used here rather than
            // the per-device Bus.
            ReactiveUI.MessageBus.Current.Listen<bool>("WindowActivated").Subscribe(is_activated =>
            {
                IsActive = is_activated;
            }).DisposeWith(Disposables);

            // The main window has to be read on the UI thread. Invoke blocks until it has run, so
            // IsActive holds a real value before the constructor continues.
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsActive = Application.Current.MainWindow.IsActive;
            });
            // Resolved with ModelName as the contract. Every later database use in this class
            // depends on this lookup succeeding.
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(Device.ModelName);
            var configurations = CurrentDatabase.GetCollection<Configuration>();
            // Only the first stored configuration is used; any further records are ignored.
            CurrentConfiguration = configurations.FindAll().FirstOrDefault();
            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration();
            }
            // Binds the configuration to its collection before Upsert, the same pairing
            // CreateProfile uses for a new profile, so the record is written at once.
            configurations.EnableOpeartion(CurrentConfiguration);
            CurrentConfiguration.Upsert();

            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);
            NotifyKeyActionContextMenuChange();

            Bus.SendMessage(this.LeftButton > 1, "CanSetLeftButton");

            // Registered under the device path. Dispose removes every registration under that
            // path.
            Locator.CurrentMutable.RegisterLazySingleton(() => new ActiveDeviceButtonAction(), Device.DevicePath);

            // Resolved once and captured by every handler below.
            var Client = Locator.Current.GetService<IDeamonClient>();
            // Two subscriptions share the ChangeKeyAction contract. The ReactiveUI message bus
            // separates them by message type, so the five-element tuple posted by MultipleCommand
            // reaches only this one. Both prepend the currently selected profile before re-posting
            // as ProfileChangeKeyAction.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction, byte[], int, string)>("ChangeKeyAction").Subscribe(param =>
            {
                var active = DeviceViewModel.GetSelectedProfile();
                Bus.SendMessage((active, param.Item1, param.Item2, param.Item3, param.Item4, param.Item5), "ProfileChangeKeyAction");
            }).DisposeWith(Disposables);
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction").Subscribe(param =>
            {
                var active = DeviceViewModel.GetSelectedProfile();
                Bus.SendMessage((active, param.Item1, param.Item2), "ProfileChangeKeyAction");
            }).DisposeWith(Disposables);
            // Item1 is sent as max_level and Item2 as active_level.
            Bus.Listen<(int, int)>("WriteDPIActiveIndexPacket").Subscribe(active =>
            {
                var content = new JObject
                {
                    new JProperty("max_level", active.Item1),
                    new JProperty("active_level", active.Item2),
                };
                var raw = new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_dpi_level",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                };
                Client.SendMessage(raw, 1000);

            }).DisposeWith(Disposables);

            // Item1 is the level index. Item2 is sent as both x and y, so this path always writes
            // equal axis values.
            Bus.Listen<(int, int)>("WritePerformanceValuePacket").Subscribe(DPI =>
            {
                var content = new JObject
                {
                    new JProperty("index", DPI.Item1),
                    new JProperty("x", DPI.Item2),
                    new JProperty("y", DPI.Item2)
                };
                var raw = new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_dpi_value",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                };
                Client.SendMessage(raw, 1000);
            }).DisposeWith(Disposables);

            // Reads bytes[0] and bytes[1], so senders must supply at least two bytes or the
            // handler throws IndexOutOfRangeException.
            Bus.Listen<byte[]>("WriteReportRatePacket").Subscribe(bytes =>
            {
                var content = new JObject
                {
                    new JProperty("report_rate", bytes[0]),
                    new JProperty("btn_report_rate", bytes[1])
                };
                var raw = new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_report_rate",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                };
                Client.SendMessage(raw, 1000);
            }).DisposeWith(Disposables);

            // Integer-typed listener. The byte-typed listener on the same contract further down is
            // a separate subscription, so the type of the posted value decides which one runs.
            Bus.Listen<int>("WriteMovementAnglePacket").Subscribe(movement_angle =>
            {
                var content = new JObject
                {
                    new JProperty("btn_report_rate", movement_angle)
                };
                var raw = new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_btn_report_rate",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                };
                Client.SendMessage(raw, 1000);
            }).DisposeWith(Disposables);

            // Item1 is the key index and Item2 the function index. Only function index 154 sends
            // Item3, encoded in Base64 as key_function_param; every other index sends key_layer 0
            // and ignores Item3.
            Bus.Listen<(int, int, byte[])>("WriteActionPacket").Subscribe(act =>
            {
                var content = new JObject();
                if (act.Item2 == 154)
                {
                    var key_function_param = System.Convert.ToBase64String(act.Item3);
                    content = new JObject
                        {
                            new JProperty("key_index", act.Item1),
                            new JProperty("key_function_index", act.Item2),
                            new JProperty("key_function_param", key_function_param)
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
                var raw = new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_keyaction",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                };
                Client.SendMessage(raw, 1000);
            }).DisposeWith(Disposables);

            // Only Item1 is used, as sleep_time; deep_sleep_time and light_off_time are always
            // sent as 0, and Item2 is ignored.
            Bus.Listen<(int, int)>("WritePowerPolicyModePacket").Subscribe(act =>
            {
                var content = new JObject
                {
                    new JProperty("sleep_time", act.Item1),
                    new JProperty("deep_sleep_time", 0),
                    new JProperty("light_off_time", 0)
                };
                var raw = new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_power_policy",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                };
                Client.SendMessage(raw, 1000);
            }).DisposeWith(Disposables);

            // Puts a fixed 0x02 in front of the posted byte, so custom_data is always a two-byte
            // payload encoded in Base64.
            Bus.Listen<byte>("WriteMovementAnglePacket").Subscribe(data =>
            {
                var bytes = new byte[] { 0x02, data };
                var utf8data = System.Convert.ToBase64String(bytes);
                var content = new JObject()
                {
                   {"custom_data", utf8data }
                };
                var raw = new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_custom_data",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                };
                Client.SendMessage(raw, 1000);
            }).DisposeWith(Disposables);
            // Sends the posted bytes unchanged as Base64 custom_data.
            Bus.Listen<byte[]>("WriteSurfaceDataPacket").Subscribe(data =>
            {
                var utf8data = System.Convert.ToBase64String(data);
                var content = new JObject()
                    {
                       {"custom_data", utf8data }
                    };
                var raw = new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_custom_data",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                };
                Client.SendMessage(raw, 1000);
            }).DisposeWith(Disposables);
            // Sends the tuning command and then opens a modal tuning window. The window is
            // registered under the device path so the surface_finished handler in OnMessage can
            // find and close it. ShowDialog keeps this handler blocked until the dialog closes.
            Bus.Listen<byte[]>("WriteSurfaceTunningCommand").Subscribe(data =>
            {
                var utf8data = System.Convert.ToBase64String(data);
                var content = new JObject()
                    {
                       {"custom_data", utf8data }
                    };
                var raw = new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/set_custom_data",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                };
                Client.SendMessage(raw, 1000);
                var TuningWindow = new SurfaceTuningWindow(Disposables, Device.ModelName)
                {
                    Owner = Application.Current.MainWindow
                };
                Locator.CurrentMutable.Register(() => TuningWindow, Device.DevicePath);
                TuningWindow.ShowDialog();

            }).DisposeWith(Disposables);

            // Asks for the connection state. The reply goes to the get_connection case in
            // OnMessage.
            Bus.Listen<Unit>("WriteGetConnectionCommand").Subscribe(_ =>
            {
                var raw = new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/get_connection",
                    Method = 1,
                    Session = Device.Session
                };
                Client.SendMessage(raw, 1000);
            }).DisposeWith(Disposables);
        }

        /// <summary>
        /// Restarts battery polling when the window is active and the connection has just come
        /// back. For example, after a status of false followed by true, LastConnected is false and
        /// Connected is true, so the count returns to 0 and the interval becomes 3000 ms when wired
        /// or 15000 ms otherwise.
        /// </summary>
        private void CheckConnectionStatus(object sender, EventArgs e)
        {
            if (IsActive & Connected)
            {
                if (!LastConnected)
                {
                    batteryTimer.Stop();
                    batteryReadCount = 0;
                    batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                    batteryTimer.Start();
                }

            }

        }


        /// <summary>
        /// Sends without waiting for a status. The reply is handled by the get_battery case in
        /// OnMessage.
        /// </summary>
        private void ReadPower()
        {
            var Client = Locator.Current.GetService<IDeamonClient>();
            Client.SendMessageWithoutStatus(new PrimitiveMessage()
            {
                Schema = "pipe-1.0",
                Path = "/rg66/get_battery",
                Session = Device.Session,
                Content = new JObject()
            });
        }

        /// <summary>
        /// Sends without waiting for a status. The reply is handled by the get_version case in
        /// OnMessage.
        /// </summary>
        private void GetVersion()
        {
            var Client = Locator.Current.GetService<IDeamonClient>();
            Client.SendMessageWithoutStatus(new PrimitiveMessage()
            {
                Schema = "pipe-1.0",
                Path = "/rg66/get_version",
                Session = Device.Session,
                Content = new JObject()
            });
        }

        /// <summary>
        /// While batteryReadCount is 0, 1 or 2, the delay is 3000 ms in wire mode and 15000 ms
        /// otherwise. From a count of 3 upward it is 50000 ms in both modes.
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
            } else
            {
                return 50000;
            }

        }


        /// <summary>
        /// Handles the device's get_profile reply. The stored active profile is the authority: when
        /// one exists and differs from the device, it is written back to the device. When none
        /// exists, a first profile is created from the device data or from the default. Afterwards
        /// the profile list is rebuilt and the follow-up status queries are sent.
        /// </summary>
        protected void ProcessProfileFlash(PrimitiveMessage response)
        {
            JObject content = response.Content as JObject;
            // A missing profile_packet throws inside the try and is swallowed, leaving the initial
            // value. Invalid Base64 throws from FromBase64String, which OnMessage catches and
            // turns into OnDeviceRemove.
            string profile_body_b64 = "";
            try
            {
                profile_body_b64 = (content["profile_packet"]).ToString();
            }
            catch (Exception) { }
            byte[] profile_body = System.Convert.FromBase64String(profile_body_b64);
            ProfileRaw CurrentProfileBefore = null;
            {
                // ActivedProfile is null on a newly created configuration, and then no lookup is
                // made.
                if (CurrentConfiguration.ActivedProfile != null)
                {
                    CurrentProfileBefore = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
                }

                // No stored active profile. The device's data is adopted only when it is exactly
                // 93 bytes; any other length falls back to DefaultProfile.Raw. The new record
                // becomes the active profile.
                if (CurrentProfileBefore == null)
                {
                    Logger.Error("mg647ab database is broken");
                    var pkt = DefaultProfile.Raw;

                    // 読み取ったデータのバイト数が93であるかどうかをチェック
                    if ((profile_body.Length != 0) && (profile_body.Length == 93))
                    {
                        pkt = profile_body;
                    }

                    CurrentProfileBefore = new ProfileRaw()
                    {
                        ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1",
                        ProfileRawPacket = pkt
                    };
                    ProfilesCollection.Insert(CurrentProfileBefore);
                    CurrentConfiguration.ActivedProfile = CurrentProfileBefore.Id;
                    CurrentConfiguration.Updata();
                }
                else
                {
                    // Only the first 93 stored bytes are compared and sent back. SequenceEqual
                    // also fails on a length difference, so a short device reply causes the stored
                    // profile to be written back.
                    byte[] Profile_TempArray = CurrentProfileBefore.ProfileRawPacket.Take(93).ToArray();

                    // マウス本体からのプロファイルデータと保存したデータが一致するかどうかチェック
                    bool sequenceEqual = Profile_TempArray.SequenceEqual(profile_body);
                    if (!sequenceEqual)
                    {
                        var Client = Locator.Current.GetService<IDeamonClient>();

                        // 保存したデータをマウスに書き戻す
                        string profile_packet_b64_raw = System.Convert.ToBase64String(Profile_TempArray);
                        var content_raw = new JObject
                            {
                                new JProperty("index", 0),
                                new JProperty("profile_packet", profile_packet_b64_raw)
                            };
                        var raw = new PrimitiveMessage()
                        {
                            Schema = "pipe-1.0",
                            Path = "/rg66/send_profile",
                            Session = Device.Session,
                            Content = content_raw
                        };
                        Client.SendMessage(raw, 1000);
                    }

                }

                IRoutableDeviceProfile NowProfile = null;
                // Builds a view model for every stored record. Profiles is bound to the UI, so
                // each Add is queued on the main-thread scheduler instead of running on this
                // thread.
                foreach (var item in ProfilesCollection.FindAll())
                {
                    ProfilesCollection.EnableOpeartion(item);
                    var profile = new DeviceProfileItemViewModel(this,
                        new ProfileViewModel(item, this, Device, 0), item.ProfileName,
                        DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
                    // NowProfile stays null when no record matches ActivedProfile.
                    if (item.Id == CurrentConfiguration.ActivedProfile)
                    {
                        NowProfile = profile;
                    }
                    RxApp.MainThreadScheduler.Schedule(() => DeviceViewModel.Profiles.Add(profile));
                }
                // Queued after the Add calls, so the profiles are already in the list when the
                // current one is set.
                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    // The path marker that selects wireless mode in the constructor also selects
                    // the variant that sets the profile without the selection call.
                    if (Device.DevicePath.Contains("_Attach_"))
                    {
                        DeviceViewModel.SetCurrentProfile_NoSelected(NowProfile);
                    }
                    else
                    {
                        DeviceViewModel.SetCurrentProfile(NowProfile);
                    }
                    DeviceViewModel.ProfileLoadded();
                    SetOffline();

                    // These three requests are answered asynchronously through OnMessage.
                    GetConnection();

                    ReadPower();
                    GetVersion();
                });
            }
        }

        /// <summary>
        /// Posts to the MessageBus registered under this device's path. The constructor's
        /// WriteGetConnectionCommand handler then sends get_connection.
        /// </summary>
        private void GetConnection()
        {
            Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(Unit.Default, "WriteGetConnectionCommand");
        }

        /// <summary>
        /// Handles replies by path, and unknown paths are ignored. In each case a malformed reply
        /// is caught and dropped silently, except get_profile, where a failure announces removal of
        /// the device session.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            var Path = response.Path;
            switch (Path)
            {
                case "/rg66/get_profile":
                    try
                    {
                        ProcessProfileFlash(response);
                    }
                    catch (Exception)
                    {
                        ReactiveUI.MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                    }
                    break;
                case "/rg66/current_profile":
                    break;
                case "/rg66/DPI_changed":

                    try
                    {
                        var content = response.Content;
                        // Change notifications whose state is 1 are ignored.
                        if (content["state"].ToObject<int>() == 1)
                        {
                            return;
                        }
                        var index = content["index"].ToObject<int>();
                        var x = content["x"].ToObject<int>();
                        var y = content["y"].ToObject<int>();
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), index, x, y), "OnCurrentProfileIndexChanged");
                    }
                    catch (Exception) { }
                    break;
                case "/rg66/ReportRate_changed":
                    try
                    {
                        var content = response.Content;
                        if (content["state"].ToObject<int>() == 1)
                        {
                            return;
                        }
                        var index = content["index"].ToObject<int>();
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), index), "OnCurrentReportRateChanged");
                    }
                    catch (Exception) { }
                    break;
                case "/rg66/StealthChange":
                    try
                    {
                        // Read inside the try, so a reply without profile_id throws and skips the
                        // rest of this case.
                        var profile_id = response.Content["profile_id"].ToObject<int>();
                        Stealth = 1;
                       
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Stealth), "OnCurrentProfileStealthChanged");
                        /* ステルスキーを押されて戻ってくるコマンドが飛んできた後、今内部でどうなっているかバージョンとプロファイル読みが1000msほどかかる
                         * なので、時間がズレても反映されていなかったらステルスモードが解除されたものとして表示するが、
                         * こちらでもきちんと態勢情報を取り直しておく*/
                        _ = Task.Run(async () =>
                        {
                            await Task.Delay(2000);

                            var Client = Locator.Current.GetService<IDeamonClient>();
                            Client.SendMessageWithoutStatus(new PrimitiveMessage()
                                {
                                    Schema = "pipe-1.0",
                                    Path = "/rg66/get_flash_count",
                                    Session = Device.Session,
                                    Content = new JObject()
                                });
                        });
                    }
                    catch (Exception) { }
                    break;
                case "/rg66/get_battery":
                    try
                    {
                        var content = response.Content;
                        Voltage = content["battery_voltage"].ToObject<int>();
                        Percent = content["battery_raw_percent"].ToObject<int>();
                        Battery = content["battery_charging"].ToObject<int>();
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, Percent), "OnBatteryChanged");
                    }
                    catch (Exception) { }
                    break;
                // Keeps only the low seven bits of the raw percent by padding its binary string
                // and taking the last seven digits. For 200 the digits are 11001000, the last
                // seven are 1001000, and 72 is reported. The stored Percent keeps the raw 200.
                case "/rg66/battery":
                    try
                    {
                        var content = response.Content;
                        Percent = content["battery_raw_percent"].ToObject<int>();
                        string shitsuryou_now_string = "0000000" + Convert.ToString(Percent, 2);
                        int shitsuryou_now = Convert.ToInt32(shitsuryou_now_string.Substring(shitsuryou_now_string.Length - 7, 7), 2);
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, shitsuryou_now), "OnBatteryChanged");
                    }
                    catch (Exception) { }
                    break;
                // Stores change_flag as ActiveFlashCount and persists the configuration.
                case "/rg66/get_change_flag":
                    try
                    {
                        var board_count = response.Content["change_flag"].ToObject<int>();
                        CurrentConfiguration.ActiveFlashCount = board_count;
                        CurrentConfiguration.Updata();
                    }
                    catch (Exception) { }
                    break;
                // The version is shown in hexadecimal, so 37 becomes "FW ver 0.0.25". It is
                // flagged as outdated, and the device icon is changed, only when ProfileView
                // reports a strictly higher version.
                case "/rg66/get_version":
                    try
                    {
                        var version = response.Content["version"].ToObject<int>();
                        var fwversion = $"FW ver 0.0.{version:X}";
                        bool isNewVersion = false;
                        if (ProfileView.GetNewFwVersion() > version)
                        {
                            isNewVersion = true;
                            DeviceViewModel.SetDeviceIcon_MouseNewFw();
                        }
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(),
                            fwversion, isNewVersion), "OnFwVersion");
                    }
                    catch (Exception) { }
                    break;
                // Both paths share this handler. A false status calls SetOffline, and a true
                // status requests the battery state.
                case "/rg66/get_connection":
                case "/rg66/device_online":
                    try
                    {
                        var isConnected = response.Content["status"].ToObject<bool>();

                        LastConnected = Connected;
                        Connected = isConnected;

                        if (offline_Clock != null)
                        {
                            offline_Clock.Stop();
                            offline_Clock.Dispose();
                        }

                        if (!isConnected)
                        {
                            SetOffline();
                        }
                        else
                        {
                            ReadPower();
                        }
                    }
                    catch (Exception) { }
                    break;
                // Completes a surface tuning run. Without a registered tuning window the reply is
                // ignored. Unregistering the window means a repeated finish message does nothing
                // until a new tuning command registers another window.
                case "/rg66/surface_finished":
                    try
                    {
                        var thresh_values = new int[3];
                        var content = response.Content;
                        var status = content["status"].ToObject<bool>();
                        var tuning_dialog = Locator.Current.GetService<SurfaceTuningWindow>(Device.DevicePath);
                        if (tuning_dialog is null)
                        {
                            return;
                        } 
                        Locator.CurrentMutable.UnregisterCurrent<SurfaceTuningWindow>(Device.DevicePath);

                        // On failure all three thresholds stay 0, and zeros are reported.
                        if (status)
                        {
                            thresh_values[0] = content["thresh1"].ToObject<int>();
                            thresh_values[1] = content["thresh2"].ToObject<int>();
                            thresh_values[2] = content["thresh3"].ToObject<int>();
                        }
                        RxApp.MainThreadScheduler.Schedule(() =>
                        {
                            bool is_open = true;
                            // WPF throws when DialogResult is set on a window that is not open as
                            // a dialog. That case is treated as an already closed window, and no
                            // result or failure dialog is shown.
                            try
                            {
                                tuning_dialog.DialogResult = true;
                            }
                            catch (Exception)
                            {
                                is_open = false;
                            }

                            if (status && is_open)
                            {
                                new SurfaceResultWindow(Disposables)
                                {
                                    Owner = Application.Current.MainWindow
                                }.ShowDialog();
                            }
                            else if (is_open)
                            {
                                var dg = new SurfaceFailedWindow(Disposables)
                                {
                                    Owner = Application.Current.MainWindow
                                }.ShowDialog();
                                if (dg == true)
                                {
                                    // Retrying posts the tuning command again, which sends it to
                                    // the device and opens a new tuning window.
                                    var bytes = new byte[] { 1, 2, 0, 0, 0 };
                                    Bus.SendMessage(bytes, "WriteSurfaceTunningCommand");
                                }
                                else
                                {
                                    ProfileView.SetCheckBox(true);
                                }
                            }
                        });

                        // Posted straight away, before the queued dialog code runs on the main
                        // thread.
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), thresh_values), "OnSurfaceTuningResult");
                    }
                    catch (Exception) { }
                    break;
            }
        }

        private void SetOffline()
        {

        }

        /// <summary>
        /// Tick handler that posts a localized offline notice in red to the status bar. It then
        /// sets the interval to 10000 ms for the following ticks.
        /// </summary>
        private void SetOffline_Clock(object sender, EventArgs e)
        {
            string message = $"(VM800L){Internationalization.FindString("Legion.Mouse.Offline")} ";
            ReactiveUI.MessageBus.Current.SendMessage((message, Color.FromRgb(255, 0, 0), 5000), "NotifyOnlyStatusBarWithColor");
            offline_Clock.Interval = 10000;
        }


        /// <summary>
        /// Starts the startup chain: the get_profile reply is handled by ProcessProfileFlash.
        /// </summary>
        public override void OnDeviceConnected()
        {
            var Client = Locator.Current.GetService<IDeamonClient>();
            var content = new JObject
            {
                new JProperty("index", 0)
            };
            var raw = new PrimitiveMessage()
            {
                Schema = "pipe-1.0",
                Path = "/rg66/get_profile",
                Method = 1,
                Session = Device.Session,
                Content = content
            };
            Client.SendMessageWithoutStatus(raw);
            Bus.SendMessage((true, 0), "OnFwCheck");
        }


        /// <summary>
        /// Tells the device which profile id is selected. Because the parameter is a byte, ids are
        /// limited to 0 through 255.
        /// </summary>
        public void SetAndWriteProfileSelectedPacket(byte selected)
        {
            var Client = Locator.Current.GetService<IDeamonClient>();
            var selected_profile = new JObject
            {
                new JProperty("selected_profile_id", selected)
            };
            var raw_selected = new PrimitiveMessage()
            {
                Schema = "pipe-1.0",
                Path = "/rg66/set_current_profile_id",
                Method = 1,
                Session = Device.Session,
                Content = selected_profile
            };
            Client.SendMessage(raw_selected, 1000);
        }

        /// <summary>
        /// Besides the base disposal, it stops the battery timer if one exists, disposes the
        /// offline clock, and removes the ActiveDeviceButtonAction registrations that the
        /// constructor added under this device path.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            batteryTimer?.Stop();
            if (offline_Clock != null)
            {
                offline_Clock.Stop();
                offline_Clock.Dispose();
            }
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);

        }

        /// <summary>
        /// Clears every stored profile, the configuration record and the macros, deletes a separate
        /// color database file, and then asks the device to reset. CurrentConfiguration is null
        /// afterwards, so methods that read it cannot run on this instance after a reset.
        /// </summary>
        public override void RestoreToFactory()
        {
            ProfilesCollection.DeleteMany(_ => true);
            CurrentConfiguration.Delete();
            CurrentConfiguration = null;
            CurrentMacroManager.Restory();
            File.Delete(CommonPath.GetFilePath("sytemex_user_mg647ab_color.db"));
            var Client = Locator.Current.GetService<IDeamonClient>();
            var profile_query = new JObject();
            var raw_query = new PrimitiveMessage()
            {
                Schema = "pipe-1.0",
                Path = "/rg66/restore_factory",
                Method = 1,
                Session = Device.Session,
                Content = profile_query
            };
            Client.SendMessage(raw_query, 1000);
        }

        public override ImageSource GetDeviceIcon()
        {
            // Relative pack URI; the image is loaded from the application's resources.
            return new BitmapImage(new Uri(@"\Module\mg647ab\Media\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Builds six media entries. Each one runs Command with the clicked button and its action.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction,
            ReactiveCommand<(IDeviceButtonAction deviceButtonAction, IBareButtonAction bareButtonAction), Unit> Command)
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
        /// The order of entries is left, right, middle, XButton2, XButton1, then DPI switch.
        /// </summary>
        protected ObservableCollection<Control> LoadMouse(IDeviceButtonAction deviceButtonAction,
            ReactiveCommand<(IDeviceButtonAction deviceButtonAction, IBareButtonAction bareButtonAction), Unit> Command)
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

        /// <summary>
        /// Builds the context menu for one button. Every command posts ChangeKeyAction on the bus
        /// and then calls ProfileView.SetButtonClick, including when a dialog was cancelled.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            var ChangeReceiveCommand = ReactiveCommand.Create<(IDeviceButtonAction deviceButtonAction, IBareButtonAction bareButtonAction), Unit>
                (param =>
            {
                Bus.SendMessage(param, "ChangeKeyAction");

                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var ResetReceiveCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                Bus.SendMessage((param, param.DefaultAction), "ChangeKeyAction");

                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var DisableReceiveCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                Bus.SendMessage((param, MouseActionTable.Disable), "ChangeKeyAction");

                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var ReportRateReceiveCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                Bus.SendMessage((param, MouseActionTable.ReportRate), "ChangeKeyAction");

                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            if (deviceButtonAction.DefaultAction is MouseButtonAction mouseButton)
            {
                if (mouseButton.Scancode == MouseButtonAction.Disable1 || mouseButton.Scancode == MouseButtonAction.Disable2)
                {
                    var DisableTiedReceiveCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
                    {
                        Bus.SendMessage((param, (IBareButtonAction)new MouseButtonAction(mouseButton.Scancode)), "ChangeKeyAction");

                        ProfileView.SetButtonClick();
                        return Unit.Default;
                    });
                    MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, DisableTiedReceiveCommand);
                }
            }
            // Opens the key-binding dialog. A binding is accepted only when the dialog returns
            // true, an action was chosen and its name differs from the current action. The
            // two-byte function key [index, 0] is looked up first; when it is missing, a new
            // KBBaseAction is added to KeyMatrixMap so later lookups reuse it.
            var AcceptReceiveCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                var dg = new BindKeyWindow(Disposables)
                {
                    Owner = Application.Current.MainWindow
                };
                dg.TextType.Text = "Mouse";
                dg.ShowDialog();
                if (dg.DialogResult == true && dg.mKBAction != null && dg.TextKeyName.Text != param.CurrentAction.Name)
                {
                    string key_name = dg.TextKeyName.Text;
                    var bytes = dg.rBtye;
                    var fnIndex = new byte[] { (byte)dg.Key_Function_Index, 0 };
                    IBareButtonAction action = MouseActionTable.GetKeyMatrixAction(fnIndex);
                    if (action == null)
                    {
                        action = new KBBaseAction(bytes, key_name);
                        MouseActionTable.KeyMatrixMap.Add(action, fnIndex);
                    }
                    if (action != null)
                    {
                        Bus.SendMessage((param, action), "ChangeKeyAction");
                    }
                }

                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            // Binds a key combination. The device offset of the button's default position serves
            // as the key id, and the current parameter comes from the active profile, which must
            // exist.
            var MultipleCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                int key_id = MG647ABLayoutKeyboard.GetDefaultPosition(param.DefaultAction).DeviceOffset;
                var profile = ActivedProfile();
                byte[] fn_param = profile.GetFunctionParamData(key_id);
                var dg = new BindKeyWindow_Multiple(Disposables, Device.ModelName, key_id, fn_param)
                {
                    Owner = Application.Current.MainWindow
                };
                dg.TextType.Text = "Mouse";
                dg.ShowDialog();
                if (dg.DialogResult == true)
                {
                    int key_function_index_1 = dg.Key_Function_Index_1;
                    int key_function_index_2 = dg.Key_Function_Index_2;
                    int key_function_index_3 = dg.Key_Function_Index_3;
                    // A sum above zero means at least one key was chosen. The indices go into
                    // bytes 1 to 3 of a seven-byte parameter, and the other bytes stay 0: choosing
                    // 4, 0 and 0 gives {0,4,0,0,0,0,0}.
                    if (key_function_index_1 + key_function_index_2 + key_function_index_3 > 0)
                    {
                        byte[] new_param = new byte[7];
                        new_param[1] = (byte)key_function_index_1;
                        new_param[2] = (byte)key_function_index_2;
                        new_param[3] = (byte)key_function_index_3;
                        string key_name = profile.GetKeyCombName(dg.key1_Name, dg.key2_Name, dg.key3_Name);
                        IBareButtonAction action = MouseActionTable.Accelerator;
                        action.Name = key_name;
                        Bus.SendMessage((param, action, new_param, key_id, key_name), "ChangeKeyAction");
                    }
                }

                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            return new ObservableCollection<Control>()
            {
                MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Mouse"), LoadMouse(deviceButtonAction, ChangeReceiveCommand)),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, AcceptReceiveCommand),
                MenuUtility.Create(Internationalization.FindString("sytemex.Mouse.KeyMultiple"), deviceButtonAction, MultipleCommand),
                MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction, ChangeReceiveCommand)),
                MenuUtility.Create(Internationalization.FindString("sytemex.Mouse.ReportRateSet"), deviceButtonAction, ReportRateReceiveCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, DisableReceiveCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, ResetReceiveCommand)
            };
        }

        /// <summary>
        /// Only profiles backed by ProfileViewModel are renamed. Updata persists the new name.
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
        /// Creates and stores a profile from the default packet with no macros. The caller is
        /// responsible for adding the returned item to the profile list.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            var rawProfile = new ProfileRaw()
            {
                ProfileName = name,
                ProfileRawPacket = DefaultProfile.Raw,
                ProfileMacroData = new List<byte[]>()
            };
            ProfilesCollection.EnableOpeartion(rawProfile);
            rawProfile.Upsert();
            return new DeviceProfileItemViewModel(this, new ProfileViewModel(rawProfile, this, Device, 0), name,
                DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
        }

        /// <summary>
        /// Number of complete 64-byte packages, rounded down: 130 gives 2, and 63 gives 0.
        /// </summary>
        protected int PackageCount(int count)
        {
            return (int)Math.Floor(count / 64d);
        }

        /// <summary>
        /// Makes the profile active, persists the configuration, then sends its first 93 bytes as
        /// profile slot 0. This is the same payload that ProcessProfileFlash compares and writes
        /// back.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel profileViewModel)
            {
                var Client = Locator.Current.GetService<IDeamonClient>();
                CurrentConfiguration.ActivedProfile = profileViewModel.ProfileRaw.Id;
                CurrentConfiguration.Upsert();

                byte[] DataArray = profileViewModel.ProfileRaw.ProfileRawPacket.Take(93).ToArray();

                string temp_base64_encoded = Convert.ToBase64String(DataArray);
                var content = new JObject
                {
                    new JProperty("index", 0),
                    new JProperty("profile_packet", temp_base64_encoded)
                };

                var raw = new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/rg66/send_profile",
                    Session = Device.Session,
                    Content = content
                };
                Client.SendMessage(raw, 100);
            }
        }

        /// <summary>
        /// Deletes the stored record. If the deleted profile was selected, the first other profile
        /// in the list is selected and written to the device, so at least one other profile must
        /// remain or selected is null.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel profileViewModel)
            {
                profileViewModel.ProfileRaw.Delete();
            }
            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var selected = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(selected);
                WriteCurrentProfileToDevice(selected);
            }
        }

        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {

        }
        /// <summary>
        /// Scans every stored record and wraps the one whose Id matches the configuration. Returns
        /// null when none matches.
        /// </summary>
        private Profile ActivedProfile()
        {
            Profile profile = null;
            foreach (var item in ProfilesCollection.FindAll())
            {
                if (item.Id == CurrentConfiguration.ActivedProfile)
                {
                    profile = new Profile(this, item, 0);
                }
            }

            return profile;
        }
    }
}

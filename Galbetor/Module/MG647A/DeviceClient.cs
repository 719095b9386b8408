/*
 * Drives one MG647A mouse session from the application side. The constructor reads the wired or
 * wireless mode, fetches the model's LiteDB database from Splat's locator, and loads or creates
 * the configuration record. It then subscribes to bus topics, most of which wrap a setting change
 * in JSON and post it to the daemon under /mg647a/. Replies and device events come back through
 * OnMessage, which dispatches on the message path: a sync reply loads the profile list and resends
 * the stored profile when the flash counters differ, while DPI, stealth, battery, link and
 * lighting events update state and republish it on the bus. Dispatcher timers poll the battery
 * quickly for three reads and slowly afterwards, and on wireless devices a second timer restarts
 * the fast schedule after a reconnect.
 */
using Legion.Haller;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.MG647A.Protocol;
using Galbetor.Module.MG647A.Protocol.Layout.Mutation;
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
using LiteDB;
using Newtonsoft.Json.Linq;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DefaultProfile = Galbetor.Module.MG646A.Protocol.DefaultProfile;
using Lighting = Galbetor.Module.MG646A.Protocol.Lighting;

namespace Galbetor.Module.MG647A
{
    public class DeviceClient : BaseDeviceClient
    {
        /// <summary>
        /// Returns the key that InitDeviceClient registers the database under. The constructor
        /// later fetches the database by Device.ModelName, so the two values must match or the
        /// lookup finds nothing.
        /// </summary>
        public static string SupportedDeviceModule()
        {
            return "MG647A";
        }

        /// <summary>
        /// Must run before any DeviceClient is constructed. The database is registered as a lazy
        /// singleton, so the file is opened on the first GetService and that one instance is
        /// returned to every later lookup with the same key.
        /// </summary>
        public static void InitDeviceClient()
        {
            string Path = CommonPath.GetFilePath("legion_user_mg647a.db");
            Logger.Trace("mg647a database file at: {0}", Path);
            Locator.CurrentMutable.RegisterLazySingleton(() => new LiteDatabase(Path), SupportedDeviceModule());
        }

        public int Stealth { get; protected set; } = 0;
        public override int ProfileCountLimitation { get => 268435455; }
        private ILiteCollection<ProfileRaw> ProfilesCollection;
        /// <summary>
        /// Number of incoming WriteLightingPacket messages to drop instead of sending. The light
        /// event handler sets it to 1, and the lighting subscription decrements it.
        /// </summary>
        private int isLight_Change_Syc = 0;
        protected int LeftButton = 0;
        private LiteDatabase CurrentDatabase;
        private Configuration CurrentConfiguration;

        protected System.Windows.Threading.DispatcherTimer batteryTimer;
        protected System.Windows.Threading.DispatcherTimer connectionTimer;
        /// <summary>
        /// Battery reads issued since start or since the last reconnect reset. Below 3 it selects
        /// the short polling interval, and it lets ReadPowerTick poll even while the window is
        /// inactive.
        /// </summary>
        protected int batteryReadCount = 0;

        private readonly bool IsWireMode;
        /// <summary>
        /// Mirrors whether the main window is active. It is updated from the WindowActivated topic
        /// and gates both battery polling and the reconnect reset.
        /// </summary>
        private bool IsActive;
        /// <summary>
        /// Current and previous wireless link state, updated together in the
        /// wireless_2_4g_connected handler; a false-to-true step is what CheckConnectionStatus
        /// looks for.
        /// </summary>
        protected bool Connected = true;
        protected bool LastConnected = true;

        /// <summary>
        /// Scale applied to the SendMessage value for key-action and profile writes: 1.0 on
        /// wireless devices and 0.8 on wired ones.
        /// </summary>
        protected double ratio = 1.0;
        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            //parse mode first
            try
            {
                // A missing or non-boolean deviceMode throws. The device is then asked to be
                // removed and construction stops early, leaving the database, timers and
                // subscriptions unset; Dispose tolerates the null timers this leaves.
                IsWireMode = device.Extra["deviceMode"].ToObject<bool>();
            }
            catch
            {
                //corruptted device, disconnecting
                MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                return;
            }

            if (IsWireMode)
            {
                // Example: a key-action value of 2000 becomes (int)(2000 * 0.8) = 1600 when wired.
                ratio = 0.8;
            }

            Battery = 0;

            // On reactivation the last known battery values are published again, because after the
            // first three reads ReadPowerTick sends nothing while the window is inactive.
            MessageBus.Current.Listen<bool>("WindowActivated").Subscribe((is_activated) =>
            {
                IsActive = is_activated;
                if (is_activated)
                {
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, Percent), "OnBatteryChanged");
                }
            }).DisposeWith(Disposables);
            
            // MainWindow must be read on the UI thread. Invoke blocks until the read is done, so
            // IsActive is set before the timers start.
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsActive= Application.Current.MainWindow.IsActive;
            });

            // Resolves the LiteDatabase registered by InitDeviceClient. The key is the model name,
            // so InitDeviceClient must already have run for this model.
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(Device.ModelName);
            ILiteCollection<Configuration> con = CurrentDatabase.GetCollection<Configuration>();
            // Only the first Configuration record is used. An empty collection yields a fresh
            // record, which Upsert then stores.
            CurrentConfiguration = con.FindAll().FirstOrDefault();
            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration();
            }
            // The record is passed to EnableOpeartion together with its collection before its own
            // Upsert, Updata or Delete calls. Profile records follow the same pairing in
            // CreateProfile and ProcessProfileFlash.
            BaseModel.EnableOpeartion(con, CurrentConfiguration);
            CurrentConfiguration.Upsert();

            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);

            //load context menu and refresh media button status
            NotifyKeyActionContextMenuChange();
            // LeftButton is still 0 at this point, so this publishes false.
            Bus.SendMessage(LeftButton > 1, "CanSetLeftButton");

            // register button action updater*
            Locator.CurrentMutable.RegisterLazySingleton(() => new ActiveDeviceButtonAction(), Device.DevicePath);

            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

            // The first interval comes from GetBatteryDelayMS with a read count of zero: 3000 ms
            // wired, 15000 ms wireless.
            batteryTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS()) };
            batteryTimer.Tick += new EventHandler(ReadPowerTick);
            batteryTimer.Start();
            // Only wireless devices watch the link. connectionTimer stays null when wired, hence
            // the null-conditional Stop in Dispose.
            if (!IsWireMode)
            {
                connectionTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(4000) };
                connectionTimer.Tick += new EventHandler(CheckConnectionStatus);
                connectionTimer.Start();
            }
            // Lighting data arrives as a Base64 string and is forwarded unchanged as
            // lighting_data.
            Bus.Listen<string>("WriteLightingPacket").Subscribe((lighting) =>
            {
                JObject req = new JObject(new JProperty("lighting_data", lighting));
                // The decoded bytes are not kept. A string that isn't valid Base64 throws here,
                // before anything is sent and before the skip counter is touched.
                Convert.FromBase64String(lighting);

                // After a device light event sets the counter to 1, the next lighting write is
                // dropped and the counter returns to 0; writes after that go through.
                if (isLight_Change_Syc <= 0)
                {
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/mg647a/lighting",
                        Method = HttpMethod.Post,
                        Session = Device.Session,
                        Content = req
                    }, 1000);
                }
                else
                    isLight_Change_Syc--;
            }).DisposeWith(Disposables);


            // Choices from the context menu arrive here and are republished as
            // ProfileChangeKeyAction, with the currently selected profile added in front.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction").Subscribe((param) =>
            {
                Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2), "ProfileChangeKeyAction");
            }).DisposeWith(Disposables);


            // The DPI, report-rate and charge-speed subscriptions each wrap their values in JSON
            // and post them with 1000 as the SendMessage value, not scaled by ratio.
            Bus.Listen<int>("WriteDPIMaxLevelPacket").Subscribe((max_level) =>
            {
                JObject req = new JObject(new JProperty("max_level", max_level));
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg647a/set_dpi_max_level",
                    Method = HttpMethod.Post,
                    Session = Device.Session,
                    Content = req
                }, 1000);
            }).DisposeWith(Disposables);
            Bus.Listen<int>("WriteDPIActiveIndexPacket").Subscribe((active) =>
            {
                JObject req = new JObject(new JProperty("active_level", active));
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg647a/set_dpi_active_index",
                    Method = HttpMethod.Post,
                    Session = Device.Session,
                    Content = req
                }, 1000);
            }).DisposeWith(Disposables);
            // The index selects the DPI stage; x and y travel as separate fields.
            Bus.Listen<(int index, int x, int y)>("WritePerformanceValuePacket").Subscribe((DPI) =>
            {
                JObject req = new JObject(
                    new JProperty("index", DPI.index),
                    new JProperty("x", DPI.x),
                    new JProperty("y", DPI.y)
                    );
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg647a/set_dpi_value",
                    Method = HttpMethod.Post,
                    Session = Device.Session,
                    Content = req
                }, 1000);
            }).DisposeWith(Disposables);
            Bus.Listen<int>("WriteReportRatePacket").Subscribe((report_rate) =>
            {
                JObject req = new JObject(new JProperty("report_rate", report_rate));
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg647a/set_report_rate",
                    Method = HttpMethod.Post,
                    Session = Device.Session,
                    Content = req
                }, 1000);
            }).DisposeWith(Disposables);
            // Key data longer than 64 characters doubles the SendMessage value, and ratio then
            // scales it: 65 characters on a wired device gives 2000 * 0.8 = 1600.
            Bus.Listen<(string str, int index)>("WriteActionPacket").Subscribe((act) =>
            {
                JObject req = new JObject(
                    new JProperty("key_index", act.index),
                    new JProperty("key_data", act.str)
                    );
                int delay = 1000;
                if (act.str.Length > 64) { delay = 2000; }
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg647a/set_keyaction",
                    Method = HttpMethod.Post,
                    Session = Device.Session,
                    Content = req
                }, (int)(delay * ratio));
            }).DisposeWith(Disposables);
            Bus.Listen<int>("WriteChargeBatteryModePacket").Subscribe((charge_speed) =>
            {
                JObject req = new JObject(new JProperty("charge_speed", charge_speed));
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg647a/set_charge_speed",
                    Method = HttpMethod.Post,
                    Session = Device.Session,
                    Content = req
                }, 1000);
            }).DisposeWith(Disposables);
            Bus.SendMessage(true, "CanDeleteProfile");
        }
        /// <summary>
        /// Trace for a wired device: reads 0, 1 and 2 each get 3000 ms, so three reads arrive about
        /// 3 s apart, and every later interval is 50000 ms. Wireless devices use 15000 ms for the
        /// first three.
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
        /// <summary>
        /// Runs every 4 s on wireless devices. It resets the battery schedule only when the window
        /// is active and the link has just gone from down to up. Copying Connected into
        /// LastConnected makes the reset happen once per reconnect. If the window is inactive, the
        /// reset waits until it becomes active, provided no new link message arrives in between.
        /// </summary>
        private void CheckConnectionStatus(object sender, EventArgs e)
        {
            //Only when setting mouse to connected, let the battery show.
            if (IsActive && Connected && !LastConnected)
            {
                LastConnected = Connected;
                batteryTimer.Stop();
                // Zeroing the count brings back the three short-interval reads.
                batteryReadCount = 0;
                batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                batteryTimer.Start();
            }
        }
        /// <summary>
        /// Polls only while the window is active or during the first three reads. Otherwise the
        /// tick sends nothing, and the timer keeps its current interval.
        /// </summary>
        private void ReadPowerTick(object sender, EventArgs e)
        {
            Logger.Trace("## Read battery timeout");
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            if (IsActive || batteryReadCount < 3)
            {
                Logger.Trace("## Read battery command");
                // No reply status is awaited. Battery values are taken from /mg647a/battery
                // messages in OnMessage.
                Client.SendMessageWithoutStatus(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg647a/get_battery",
                    Session = Device.Session,
                    Content = new JObject() // no content needed for read

                });
                // The count is incremented before the interval is recomputed, so the third read
                // already switches to the 50000 ms interval.
                batteryReadCount++;
                batteryTimer.Interval = TimeSpan.FromMilliseconds(GetBatteryDelayMS());
                batteryTimer.Start();
            }
        }

        /// <summary>
        /// Handles the sync reply. The device reports a flash counter, and when it differs from
        /// ActiveFlashCount in the configuration, the stored active profile is written back to the
        /// device. Every stored profile then becomes a list item added on the UI thread, and the
        /// one matching ActivedProfile is selected.
        /// </summary>
        protected void ProcessProfileFlash(PrimitiveMessage response)
        {
            // Content that isn't a JObject makes resp null, and indexing it throws into the catch
            // below.
            JObject resp = response.Content as JObject;
            int flash_profile = -1;
            try
            {
                // A missing or non-integer counter removes the device, and no profiles are loaded.
                flash_profile = resp["profile_flash_count"].ToObject<int>();
            }
            catch (Exception)
            {
                //corruptted device, disconnecting
                MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                return;
            }
            ProfileRaw profile = null;
            if (CurrentConfiguration.ActivedProfile != null)
                profile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);

            // An unset or dangling ActivedProfile ends up here. A default profile, named from the
            // localized string plus " 1", is stored and made active, so the list built below
            // contains a match.
            if (profile == null)
            {
                // impossible case, crate default
                Logger.Error("mg647a database is broken");
                profile = new ProfileRaw()
                {
                    ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1",
                    ProfileRawPacket = DefaultProfile.Raw,
                };
                ProfilesCollection.Insert(profile);
                // Saving the new id means the next sync finds this record instead of creating
                // another.
                CurrentConfiguration.ActivedProfile = profile.Id;
                CurrentConfiguration.Updata();
            }
            // toggle for resend profile, it will took longer time on gaming mouse.
            if (CurrentConfiguration.ActiveFlashCount != flash_profile)
            {
                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                // write profile code 
                string b64str = Convert.ToBase64String(profile.ProfileRawPacket);
                JObject req = new JObject(
                        new JProperty("profile_packet", b64str),
                        new JProperty("profile_macro", profile.ProfileMacroData)
                    );

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg647a/send_profile",
                    Session = Device.Session,
                    Content = req
                }, 1000);
            }

            IRoutableDeviceProfile CurrentProfile = null;
            // load profile list
            foreach (ProfileRaw p in ProfilesCollection.FindAll())
            {

                // Each record is bound to the collection, as in the constructor, before it backs a
                // ProfileViewModel.
                BaseModel.EnableOpeartion(ProfilesCollection, p);
                DeviceProfileItemViewModel item = new DeviceProfileItemViewModel(this, new ProfileViewModel(p, this, Device, 0), p.ProfileName,
                DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
                if (p.Id == CurrentConfiguration.ActivedProfile)
                {
                    CurrentProfile = item;
                }
                // Adds are queued on the main-thread scheduler, and the selection below is queued
                // after all of them, so the current item is set once the list holds it.
                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.Profiles.Add(item);
                });
            }
            RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.SetCurrentProfile(CurrentProfile);
                    DeviceViewModel.ProfileLoadded();
                });
        }
        public int Battery { get; protected set; }
        public int Voltage { get; protected set; }
        public int Percent { get; protected set; }

        /// <summary>
        /// Dispatches daemon messages by path. Most handlers swallow parse errors; the sync case
        /// instead turns any failure into device removal, and the light event has no guard at all.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            string path = response.Path;
            switch (path)
            {
                case "/mg647a/sync":
                    // sync response's content was wake sync frame.
                    try
                    {
                        ProcessProfileFlash(response);
                    }
                    catch (Exception)
                    {
                        //corruptted device, disconnecting/removing
                        MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                    }
                    break;

                // Publishes the new DPI stage values for the selected profile. Two seconds later
                // it requests the flash count, whose reply updates the counter that the next sync
                // compares.
                case "/mg647a/DPIchanged":
                    try
                    {
                        JContainer resp = response.Content;
                        int profile = resp["profile_id"].ToObject<int>();
                        int index = resp["index"].ToObject<int>();
                        int x = resp["x"].ToObject<int>();
                        int y = resp["y"].ToObject<int>();
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), index, x, y), "OnCurrentProfileIndexChanged");

                        // Runs on the thread pool and is not awaited, so a failure inside it does
                        // not reach the surrounding catch.
                        Task.Run(async () =>
                        {
                            await Task.Delay(2000);
                            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                            Client.SendMessageWithoutStatus(new PrimitiveMessage
                            {
                                Schema = "pipe-1.0",
                                Path = "/mg647a/get_flash_count",
                                Session = Device.Session,
                                Content = new JObject() // no content needed for read
                            });
                        });

                    }
                    catch (Exception) { }
                    break;

                // Any stealth-change event sets Stealth to 1 and publishes it. Like the DPI event,
                // it refreshes the flash count 2 s later.
                case "/mg647a/StealthChange":
                    try
                    {
                        int profile = ((JContainer)response.Content)["profile_id"].ToObject<int>();
                        Stealth = 1;
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Stealth), "OnCurrentProfileStealthChanged");
                        Task.Run(async () =>
                        {
                            await Task.Delay(2000);
                            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                            Client.SendMessageWithoutStatus(new PrimitiveMessage
                            {
                                Schema = "pipe-1.0",
                                Path = "/mg647a/get_flash_count",
                                Session = Device.Session,
                                Content = new JObject() // no content needed for read
                            });
                        });
                    }
                    catch (Exception) { }
                    break;
                // Current-profile and surface-finished events are accepted and ignored.
                case "/mg647a/current_profile":

                    break;
                case "/mg647a/surface_finished":

                    break;
                // All three fields must parse. If a later one is missing, the earlier properties
                // are already updated but nothing is published.
                case "/mg647a/battery":

                    JContainer battery_content;
                    try
                    {
                        battery_content = response.Content;
                        Battery = battery_content["battery"].ToObject<int>();
                        Voltage = battery_content["battery_voltage"].ToObject<int>();
                        Percent = battery_content["battery_raw_percent"].ToObject<int>();
                        Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Battery, Voltage, Percent), "OnBatteryChanged");
                    }
                    catch (Exception) { }

                    break;
                // Stores the device's counter as ActiveFlashCount, the value that the next sync
                // compares against in ProcessProfileFlash.
                case "/mg647a/flash_count":
                    try
                    {
                        int flash_count = ((JContainer)response.Content)["flash_count"].ToObject<int>();
                        CurrentConfiguration.ActiveFlashCount = flash_count;
                        CurrentConfiguration.Updata();
                    }
                    catch (Exception) { }
                    break;
                // LastConnected takes the old state before Connected takes the new one, which
                // gives CheckConnectionStatus the transition to test. A false status also posts a
                // red status-bar notice with 8000 as its third argument.
                case "/mg647a/wireless_2_4g_connected":
                    try
                    {
                        bool status = ((JContainer)response.Content)["status"].ToObject<bool>();
                        LastConnected = Connected;
                        Connected = status;
                        if (!status)
                        {
                            string display = string.Format("(VM501L){0} ", Internationalization.FindString("Legion.Mouse.Offline"));
                            MessageBus.Current.SendMessage((display, Colors.Red, (int)(8000)), "NotifyOnlyStatusBarWithColor");
                        }
                    }
                    catch (Exception) { }
                    break;
                case "/mg647a/event/light":
                    // The packet is Base64 in lighteffect_packet and is read against the active
                    // profile. There is no try here, so a missing field or bad packet throws out
                    // of OnMessage.
                    BinaryReader reader = new BinaryReader(new MemoryStream(Convert.FromBase64String((response.Content as JObject)["lighteffect_packet"].ToString())));
                    ProfileRaw ActiveProfile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
                    Lighting LightCode = new Lighting(Device, reader, ActiveProfile);
                    int effect_index_syc = LightCode.GetEffect_Syc();
                    // Set before SetLightingEffect, so the next WriteLightingPacket arriving on
                    // the bus is dropped rather than posted to the daemon.
                    isLight_Change_Syc = 1;
                    Color color1 = LightCode.GetColor_Syc(0, effect_index_syc, true);
                    Color color2 = LightCode.GetColorAlt(0, effect_index_syc, true);
                    LightCode.SetLightingEffect(0, effect_index_syc, color1, color2, LightCode.GetFrequency());
                    ProfileView.SetLightingEffect(effect_index_syc);
                    break;
            }
        }

        /// <summary>
        /// Starts the session by requesting a sync. Its reply is handled in OnMessage, which calls
        /// ProcessProfileFlash to load the profiles.
        /// </summary>
        public override void OnDeviceConnected()
        {
            Locator.Current.GetService<IDeamonClient>().SendMessageWithoutStatus(
                new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg647a/sync",
                    Method = HttpMethod.Get,
                    Session = Device.Session
                });


            Bus.SendMessage((true, 0), "OnFwCheck");
        }

        /// <summary>
        /// Sends the selected profile id to the device; the byte parameter limits ids to 0–255.
        /// </summary>
        public void SetAndWriteProfileSelectedPacket(byte selected)
        {
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

            JObject req = new JObject(new JProperty("selected_profile_id", selected));

            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/mg647a/set_current_profile_id",
                Method = HttpMethod.Post,
                Session = Device.Session,
                Content = req
            }, 1000);
        }

        /// <summary>
        /// Base disposal runs first. The timers are then stopped, tolerating the null timers left
        /// by a wired device or an early constructor return, and the button-action registration
        /// made in the constructor is removed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (batteryTimer != null)
            {
                batteryTimer.Stop();
            }
            connectionTimer?.Stop();
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }
        /// <summary>
        /// Clears local state before telling the device. All profiles are deleted, the
        /// configuration record is deleted and its field set to null, the macro manager restores
        /// its data, and the color database file is removed. File.Delete does not throw when the
        /// file is absent.
        /// </summary>
        public override void RestoreToFactory()
        {
            //force remove

            ProfilesCollection.DeleteMany(_ => true);

            CurrentConfiguration.Delete();
            CurrentConfiguration = null;

            CurrentMacroManager.Restory();
            File.Delete(CommonPath.GetFilePath("legion_user_mg647a_color.db"));

            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            JObject req = new JObject();
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/mg647a/restore_factory",
                Method = HttpMethod.Post,
                Session = Device.Session,
                Content = req
            }, 1000);
        }

        public override ImageSource GetDeviceIcon() => new BitmapImage(new Uri(@"\Module\mg647a\Media\DeviceIcon.png", UriKind.Relative));
        /// <summary>
        /// Builds the per-button menu. Each command publishes ChangeKeyAction, which the
        /// constructor's subscription forwards with the selected profile, and then calls
        /// ProfileView.SetButtonClick. Menu order is: mouse submenu, bind key, media submenu,
        /// disable, restore default.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), System.Reactive.Unit> BindD = ReactiveCommand.Create < (IDeviceButtonAction, IBareButtonAction), System.Reactive.Unit>(param =>
            {
                Bus.SendMessage(param, "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return System.Reactive.Unit.Default;
            });


            // Puts back the DefaultAction carried by the button itself.
            ReactiveCommand<IDeviceButtonAction, System.Reactive.Unit> Restore = ReactiveCommand.Create<IDeviceButtonAction, System.Reactive.Unit>(param =>
            {
                Bus.SendMessage((param, param.DefaultAction), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return System.Reactive.Unit.Default;
            });

            ReactiveCommand<IDeviceButtonAction, System.Reactive.Unit> DisableCommand = ReactiveCommand.Create<IDeviceButtonAction, System.Reactive.Unit>(param =>
            {
                Bus.SendMessage((param, (IBareButtonAction)new MouseButtonAction(MouseButtonAction.Disable1)), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return System.Reactive.Unit.Default;
            });

            ReactiveCommand<IDeviceButtonAction, System.Reactive.Unit> GameModeNoOFF = ReactiveCommand.Create<IDeviceButtonAction, System.Reactive.Unit>(param =>
            {
                Bus.SendMessage((param, (MouseActionTable.GameModeNoOff)), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return System.Reactive.Unit.Default;
            });

            if (deviceButtonAction.DefaultAction is MouseButtonAction actionKeys && (actionKeys.Scancode == MouseButtonAction.Disable1 || actionKeys.Scancode == MouseButtonAction.Disable2))
            {
                ReactiveCommand<IDeviceButtonAction, System.Reactive.Unit> EnableKeyCommand = ReactiveCommand.Create<IDeviceButtonAction,System.Reactive.Unit>(param =>
                {
                    Bus.SendMessage((param, (IBareButtonAction)new MouseButtonAction((actionKeys as MouseButtonAction).Scancode)), "ChangeKeyAction");
                    ProfileView.SetButtonClick();
                    return System.Reactive.Unit.Default;
                });
                MenuUtility.Create<IDeviceButtonAction, System.Reactive.Unit>(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, EnableKeyCommand);
            }


            // Opens a modal capture dialog. Only an accepted dialog with a captured action and a
            // key name different from the current one changes anything; SetButtonClick runs either
            // way.
            ReactiveCommand<IDeviceButtonAction, System.Reactive.Unit> BindKeyCommand = ReactiveCommand.Create<IDeviceButtonAction, System.Reactive.Unit>(param =>
            {

                BindKeyWindow bindKeyWindow = new BindKeyWindow(this.Disposables);
                bindKeyWindow.Owner = Application.Current.MainWindow;
                bindKeyWindow.TextType.Text = "Mouse"; ;
                bindKeyWindow.ShowDialog();
                if (bindKeyWindow.DialogResult == true && bindKeyWindow.mKBAction != null)
                {
                    if (param.CurrentAction.Name != bindKeyWindow.TextKeyName.Text)
                    {
                        string keyname = bindKeyWindow.TextKeyName.Text;
                        byte[] keycode = bindKeyWindow.rBtye;
                        // Places the first two captured bytes after 0xFE and before two zero
                        // bytes, giving a five-byte code; the capture must supply at least two
                        // bytes. Example: bytes 0x01 and 0x04 give FE 01 04 00 00.
                        byte[] DualCode = new byte[] { 0xFE, keycode[0], keycode[1], 0x00, 0x00 };
                        // to find out which group the packet belongs to 
                        IBareButtonAction match_action = MouseActionTable.GetKeyMatrixAction(DualCode);

                        // No existing entry matches this code, so a new keyboard action is added
                        // to the static KeyMatrixMap and used as the match. The map keeps that
                        // entry for the life of the process.
                        if (match_action == null)
                        {
                            // no match means it need to merge into keyMatrixTable
                            IBareButtonAction pair_action = (new KBBaseAction(keycode, keyname));
                            MouseActionTable.KeyMatrixMap.Add(pair_action, DualCode);
                            match_action = pair_action;
                        }

                        // Lets cover the action first.
                        if (match_action != null)
                        {

                            Bus.SendMessage((param, match_action), "ChangeKeyAction");
                        }

                    }
                }

                ProfileView.SetButtonClick();
                return System.Reactive.Unit.Default;
            });
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Mouse"), LoadMouse(deviceButtonAction, BindD)),
                MenuUtility.Create<IDeviceButtonAction, System.Reactive.Unit>(Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, BindKeyCommand),
                MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction, BindD)),
                MenuUtility.Create<IDeviceButtonAction, System.Reactive.Unit>(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, DisableCommand),
                MenuUtility.Create<IDeviceButtonAction, System.Reactive.Unit>(Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, Restore),
            };
        }

        /// <summary>
        /// Six media actions, each bound through the same command as the mouse submenu.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), System.Reactive.Unit> Command)
            => new ObservableCollection<Control>
            {
                    MenuUtility.CreateFromAction<System.Reactive.Unit>(deviceButtonAction, MouseActionTable.PlayPause, Command),
                    MenuUtility.CreateFromAction<System.Reactive.Unit>(deviceButtonAction, MouseActionTable.PrevTrack, Command),
                    MenuUtility.CreateFromAction<System.Reactive.Unit>(deviceButtonAction, MouseActionTable.NextTrack, Command),
                    MenuUtility.CreateFromAction<System.Reactive.Unit>(deviceButtonAction, MouseActionTable.VolUp, Command),
                    MenuUtility.CreateFromAction<System.Reactive.Unit>(deviceButtonAction, MouseActionTable.VolDown, Command),
                    MenuUtility.CreateFromAction<System.Reactive.Unit>(deviceButtonAction, MouseActionTable.VolMute, Command)
            };
        /// <summary>
        /// Left, right and middle buttons, the two side buttons with XButton2 listed first, and the
        /// DPI switch action.
        /// </summary>
        protected ObservableCollection<Control> LoadMouse(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), System.Reactive.Unit> Command)
            => new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction<System.Reactive.Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.Left), Command),
                MenuUtility.CreateFromAction<System.Reactive.Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.Right), Command),
                MenuUtility.CreateFromAction<System.Reactive.Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.Middle), Command),
                MenuUtility.CreateFromAction<System.Reactive.Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.XButton2), Command),
                MenuUtility.CreateFromAction<System.Reactive.Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.XButton1), Command),
                MenuUtility.CreateFromAction<System.Reactive.Unit>(deviceButtonAction, new MouseButtonAction(MouseButtonAction.DPISwitch), Command)
            };
        /* ********************************************************** */
        /*              Profile Manage
        /* ********************************************************** */



        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            // Renames only items backed by a ProfileViewModel; anything else is ignored. Updata
            // persists the new name.
            if (current.Detail is ProfileViewModel profile)
            {
                profile.ProfileRaw.ProfileName = name;
                profile.ProfileRaw.Updata();
            }
        }
        /// <summary>
        /// New profiles start from DefaultProfile.Raw with an empty macro list and are stored
        /// immediately. The returned item is not added to DeviceViewModel.Profiles or written to
        /// the device here.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            // add first default.
            ProfileRaw prof = new ProfileRaw
            {
                ProfileName = name,
                ProfileRawPacket = DefaultProfile.Raw,
                ProfileMacroData = new List<byte[]>(),
            };
            BaseModel.EnableOpeartion(ProfilesCollection, prof);
            prof.Upsert();
            return new DeviceProfileItemViewModel(this, new ProfileViewModel(prof, this, Device, 0), name, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
        }

        /// <summary>
        /// Counts whole 64-unit packages, rounded down: 130 gives 2, and 63 gives 0.
        /// </summary>
        protected int PackageCount(int count)
        {
            return (int)Math.Floor(count / 64.0);
        }

        /// <summary>
        /// Makes the profile active in the configuration, persists that, then sends its packet and
        /// macro data. The SendMessage value grows with the macros: 3 macro entries give 2000 + 3 *
        /// 2000 = 8000, or 6400 when wired. Items not backed by a ProfileViewModel are ignored.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {

            if (profile.Detail is ProfileViewModel current)
            {
                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

                // update active profile
                CurrentConfiguration.ActivedProfile = current.ProfileRaw.Id;
                CurrentConfiguration.Upsert();

                // write profile code 
                string b64str = Convert.ToBase64String(current.ProfileRaw.ProfileRawPacket);
                JObject req = new JObject(
                        new JProperty("profile_packet", b64str),
                        new JProperty("profile_macro", current.ProfileRaw.ProfileMacroData)
                    );
                int delay = 2000;
                if (current.ProfileRaw.ProfileMacroData != null)
                {
                    delay += current.ProfileRaw.ProfileMacroData.Count * 2000;
                }

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/mg647a/send_profile",
                    Session = Device.Session,
                    Content = req
                }, (int)(delay * ratio));
            }
        }

        /// <summary>
        /// Deletes the stored record. If the deleted item was selected, the first other item in the
        /// list becomes current and is written to the device. The item itself is not removed from
        /// DeviceViewModel.Profiles here.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {

            if (profile.Detail is ProfileViewModel success)
            {

                success.ProfileRaw.Delete();
            }
            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var newprofile = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(newprofile);
                WriteCurrentProfileToDevice(newprofile);
            }
        }

        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}

/*
 * Drives one KG839US keyboard for the configuration UI. It keeps that device's profiles, macros
 * and settings in a LiteDB database chosen by keyboard layout, and turns UI message-bus requests
 * into "pipe-1.0" messages sent through the registered IDeamonClient. On connect it either builds
 * profiles from a built-in default buffer (layout 2) or requests a sync, whose reply arrives in
 * OnMessage and is handled by ProcessProfile. ProcessProfile, CreateProfile, DeleteProfile and
 * ChangeProfile keep two parallel lists of profile ids and types, and ChenckProfileType reads them
 * to decide whether the bus-triggered device writes are sent. OnMessage also turns key, lighting,
 * profile-index, game-mode and serial-number messages into bus messages, view updates or INI-file
 * entries.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using LiteDB;
using System.Collections.Generic;
using Legion.Haller;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG839US.Protocol;
using Galbetor.Module.KG839US.Protocol.Layout;
using Galbetor.Module.KG839US.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using NLog;
using ReactiveUI;
using Splat;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.Utility;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;

namespace Galbetor.Module.KG839US
{
    public class DeviceClient : BaseDeviceClient
    {
        /// <summary>
        /// Profiles stored in CurrentDatabase; each ProfileRaw carries an Id, a name, a type and
        /// the raw packet bytes that SynProfileData and ActivedProfile read.
        /// </summary>
        ILiteCollection<ProfileRaw> ProfilesCollection;
        /// <summary>
        /// Holds the first 1408 bytes of a default profile. It comes from entry 0 of a sync reply
        /// or from the built-in buffer in OnDeviceConnected, and is mirrored into
        /// Profile.pDefaultData. It is used as the packet of new profiles and is appended to every
        /// Profile… bus message. It stays null until one of those two paths runs.
        /// </summary>
        private byte[] DefaultProfileData;

        /// <summary>
        /// Win32 INI writer, used only to store the serial value under section "KG839US", key
        /// "MES_SN" of setting.ini.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Win32 INI reader paired with the writer above; it fills the StringBuilder with at most
        /// size characters, or with the default "" when the key is absent.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        static private readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so the count is shared by every DeviceClient instance. A light event sets it to
        /// 1, and while it is above zero each WriteLightingPacket message decrements it instead of
        /// sending a lighting packet.
        /// </summary>
        public static int isLight_Change_Syc = 0;

        /// <summary>
        /// Parallel to profileType_list: position i in both lists describes the same stored
        /// profile. When both are rebuilt in the same FindAll loop that fills
        /// DeviceViewModel.Profiles, the positions also match that list. Every add or remove must
        /// touch both lists at the same index.
        /// </summary>
        private List<ObjectId> profileid_list = new List<ObjectId>();
        /// <summary>
        /// Slot type of each profile. ChenckProfileType and WriteCurrentProfileToDevice accept only
        /// 1 to 3, and CreateProfile adds new profiles with 0.
        /// </summary>
        private List<int> profileType_list = new List<int>();

        /// <summary>
        /// Module name this client serves; it is also handed to BindKeyWindow_Menu as its
        /// deviceModule.
        /// </summary>
        public static string SupportedDeviceModule()
        {
            return "KG839US";
        }

        public static void InitDeviceClient()
        {
        }

        /// <summary>
        /// The single Configuration document of the layout-specific settings collection; its
        /// ActivedProfile holds the id of the profile treated as active.
        /// </summary>
        Configuration CurrentConfiguration;

        /// <summary>
        /// List position resolved from the latest profile_index event.
        /// </summary>
        private int profileIndex;

        protected LiteDatabase CurrentDatabase;

        /// <summary>
        /// Profile cap reported to the base class; 268435455 equals 2^28 − 1.
        /// </summary>
        public override int ProfileCountLimitation => 268435455;

        /// <summary>
        /// Key codes that the last key event reported as held; OnMessage diffs each new event
        /// against this set to find presses and releases.
        /// </summary>
        HashSet<ushort> CurrentKeyQueue;

        /// <summary>
        /// Initialize user profile 
        /// </summary>
        protected void LoadDatabase()
        {
            // Try get database by name
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG839USExtra.GetLayoutAwareableName(Device));

            // Create a new database if it's not exist yet
            if (CurrentDatabase == null)
            {
                // Reached only when nothing is registered under the layout-aware name. The lazy
                // singleton opens the LiteDatabase at this path on its first resolve, which is the
                // GetService call just after. Every client with the same layout-aware name then
                // shares that one database instance.
                var path = CommonPath.GetFilePath("sytemex_user_kg839us.db", KG839USExtra.GetKG839USKeyboardLayout(Device).ToString()); 

                Logger.Trace("KG839US database file at: {0}", path);

                Locator.CurrentMutable.RegisterLazySingleton(() =>
                {
                    return new LiteDatabase(path);
                }, KG839USExtra.GetLayoutAwareableName(Device));

                CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG839USExtra.GetLayoutAwareableName(Device));
            }

            // Check whether profile collection exist
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
        }

        /// <summary>
        /// The same Command is passed to all four Load… helpers, so each entry they build ends in
        /// the same "ChangeKeyAction" or "ChangeKeyAction_Fn" bus message, carrying the button and
        /// the chosen action.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PlayPause, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PrevTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.NextTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolUp, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolDown, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolMute, Command)
            };
        }

        protected ObservableCollection<Control> LoadMouse(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseLeft, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseRight, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseMiddle, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Mouse4, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Mouse5, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseUp, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseDown, Command)
            };
        }

        /// <summary>
        /// Submenu offering the three fixed profile actions and the cycle action.
        /// </summary>
        protected ObservableCollection<Control> LoadProfile(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Profile1, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Profile2, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Profile3, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.ProfileCycle, Command)
            };
        }

        protected ObservableCollection<Control> LoadImeOnOff(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.ImeOn, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.ImeOff, Command)
            };
        }

        /// <summary>
        /// Order matters: LoadDatabase must set CurrentDatabase before the macro manager and the
        /// settings collection use it. Every bus subscription below is added to Disposables, so
        /// Dispose ends them all together. The macro manager keeps its macros in the same
        /// per-layout database.
        /// </summary>
        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            LoadDatabase();

            CurrentKeyQueue = new HashSet<ushort>();

            // Initialize macro manager
            CurrentMacroManager = new MacroManager(
                this,
                CurrentDatabase.GetCollection<MacroModel>(),
                true,
                true);

            // Initialize actived property
            NotifyKeyActionContextMenuChange();

            // The collection name carries the layout number, so each layout keeps its own
            // settings; only the first document found is used.
            var settingCollection = CurrentDatabase.GetCollection<Configuration>("Configuration_" + KG839USExtra.GetKG839USKeyboardLayout(Device).ToString());
            CurrentConfiguration = settingCollection.FindAll().FirstOrDefault();

            // With no stored configuration, an empty one is created and saved at once.
            // EnableOpeartion runs on both branches before any later Upsert or Updata call on the
            // document.
            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration() { };
                settingCollection.EnableOpeartion(CurrentConfiguration);
                CurrentConfiguration.Upsert();
            }
            else
            {
                settingCollection.EnableOpeartion(CurrentConfiguration);
            }
            // Publishes this configuration in Splat under the layout-aware name built with a null
            // extra part, resolvable by other code.
            Locator.CurrentMutable.RegisterLazySingleton(() => { return CurrentConfiguration; }, KG839USExtra.GetKG839USLayoutAwareableName(Device, null));

            // The Change… handlers do no device write themselves. They prepend the profile
            // selected in the view, append DefaultProfileData, and re-send the result under the
            // matching Profile… topic.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction").Subscribe(
                (param) =>
                {
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData), "ProfileChangeKeyAction");
                }).DisposeWith(Disposables);

            // Key action of post keyboard layout mutation
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction_Fn").Subscribe(
                (param) =>
                {
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData), "ProfileChangeKeyAction_Fn");
                }).DisposeWith(Disposables);

            // Trigger point of key action
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction, string, string)>("ChangeTriggerPoint").Subscribe(
                (param) =>
                {
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData, param.Item3,param.Item4), "ProfileChangeTriggerPoint");
                }).DisposeWith(Disposables);

            // Trigger of key trigger
            Bus.Listen<(IDeviceButtonAction, int, byte[], byte[], byte[], byte[], byte[], byte[], bool, string, bool, string, bool)>("ChangeKeyTrigger").Subscribe(
                (param) =>
                {
                    // Forwards the 13-item tuple sent by the rapid-trigger command in
                    // GenerateKeyActionContextMenu_Fn. The selected profile is added in front and
                    // DefaultProfileData at the end, giving 15 items.
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, param.Item3, param.Item4, param.Item5, param.Item6, param.Item7, param.Item8, param.Item9, param.Item10, param.Item11, param.Item12, param.Item13, DefaultProfileData), "ProfileChangeKeyTrigger");
                }).DisposeWith(Disposables);

            // Focus on button
            Bus.Listen<string>("ButtonFocusable").Subscribe(
                (string data) =>
                {
                    ProfileView.SetButtonClick();
                }).DisposeWith(Disposables);

            // Resolved once and captured by every write handler below.
            var client = Locator.Current.GetService<IDeamonClient>();

            // The write handlers below share one pattern: return unless ChenckProfileType passes,
            // wrap the value in a JObject, and send a Method 1 message on this device's session to
            // a /kg839us path.
            Bus.Listen<int>("WriteUsbBackLightPacket").Subscribe(
                (usb_backlight) =>
                {
                    if (!ChenckProfileType()) return;
                    var content = new JObject(new JProperty("usb_backlight", usb_backlight));
                    var response = new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg839us/usb_backlight",
                        Method = 1,
                        Session = Device.Session,
                        Content = content,
                    };
                    client.SendMessage(response, (1000));
                }).DisposeWith(Disposables);

            Bus.Listen<string>("WriteGameModePacket").Subscribe(
                (game_mode) =>
                {
                    if (!ChenckProfileType()) return;
                    var content = new JObject(new JProperty("game_mode", game_mode));
                    var response = new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg839us/game_mode",
                        Method = 1,
                        Session = Device.Session,
                        Content = content,
                    };

                    client.SendMessage(response, (1000));
                }).DisposeWith(Disposables);

            // The counter is checked before ChenckProfileType. While isLight_Change_Syc is
            // positive, a message is consumed by the decrement and nothing is sent, even when the
            // profile type would pass.
            Bus.Listen<string>("WriteLightingPacket").Subscribe(
                (lignting) =>
                {
                    var content = new JObject(new JProperty("lighting", lignting));
                    System.Convert.FromBase64String(lignting);

                    if(isLight_Change_Syc <= 0)
                    {
                        if (!ChenckProfileType())
                            return;

                        var response = new PrimitiveMessage
                        {
                            Schema = "pipe-1.0",
                            Path = "/kg839us/lighting",
                            Method = 1,
                            Session = Device.Session,
                            Content = content,
                        };
                        client.SendMessage(response, (1000));
                    }
                    else
                    {
                        isLight_Change_Syc--;
                    }

                }).DisposeWith(Disposables);


            Bus.Listen<(string,int)>("WriteKeyMatrixPacket").Subscribe(
                (packet) =>
                {
                    if (!ChenckProfileType()) return;
                    var content = new JObject(
                        new JProperty("matrix", packet.Item1),
                        new JProperty("macro_count", packet.Item2));
                    // The wait value grows with the macro count: 120 plus 480 per macro. A
                    // macro_count of 2 gives 120 + (2 * 4) * 120 = 1080, and 0 gives 120.
                    int delay = 120 + (packet.Item2 * 4) * 120;
                    var response = new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg839us/key_matrix",
                        Method = 1,
                        Session = Device.Session,
                        Content = content,
                    };
                    client.SendMessage(response, delay);
                }).DisposeWith(Disposables);
            // The data string is forwarded unchanged under the "data" property of the generic
            // write_data path.
            Bus.Listen<string>("WriteWriteActionPoint").Subscribe((data) =>
            {
                if (!ChenckProfileType()) return;
                var content = new JObject(new JProperty("data", data));
                var response = new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg839us/write_data",
                    Method = 1,
                    Session = Device.Session,
                    Content = content,
                };
                client.SendMessage(response, (1000));
            }).DisposeWith(Disposables);
        }

        /// <summary>
        /// Returns true only when the configured active profile is in profileid_list and the type
        /// at the same position is 1, 2 or 3. With types [1, 2, 3, 0] and the active profile at
        /// position 3 it returns false, and a profile missing from the list also gives false. It
        /// gates every bus-triggered write, both serial methods and the sync push in
        /// ProcessProfile.
        /// </summary>
        bool ChenckProfileType()
        {
            bool sendmessage = true;
            var id = profileid_list.IndexOf(CurrentConfiguration.ActivedProfile);
            if (id < 0) { sendmessage = false; }
            else
            {
                int profileType = profileType_list[id];
                if (profileType <= 0 || profileType > 3) { sendmessage = false; }
            }
            return sendmessage;
        }

        /// <summary>
        /// Requests the serial packet with an empty body; the reply is handled in OnMessage under
        /// the same /kg839us/get_sn path.
        /// </summary>
        void GetMES_SN()
        {
            if (!ChenckProfileType()) return;
            int delay = 1000;
            var content = new JObject();

            var client = Locator.Current.GetService<IDeamonClient>();
            var response = new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg839us/get_sn",
                Method = 1,
                Session = Device.Session,
                Content = content,
            };

            client.SendMessage(response, (delay));
        }
        /// <summary>
        /// Builds a fixed 64-byte packet: two fixed header bytes, zeros in positions 2 to 9, the
        /// payload from position 10, and zeros after it. A payload longer than 54 bytes (64 − 10)
        /// throws IndexOutOfRangeException. The packet is Base64-encoded and sent through
        /// write_data.
        /// </summary>
        void SetMES_SN(byte[] bytes)
        {
            if (!ChenckProfileType()) return;
            int delay = 1000;

            byte[] sbuff = new byte[64];
            sbuff[0] = 0x04;
            sbuff[1] = 0x1A;
            for (int i = 0; i < bytes.Length; i++)
            {
                sbuff[i + 10] = bytes[i];
            }
            string dstString = System.Convert.ToBase64String(sbuff);
            var content = new JObject(
                        new JProperty("data", dstString));

            var client = Locator.Current.GetService<IDeamonClient>();
            var response = new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg839us/write_data",
                Method = 1,
                Session = Device.Session,
                Content = content,
            };

            client.SendMessage(response, (delay));
        }

        /// <summary>
        /// Handles the sync reply, whose "profiles" array needs at least two entries: entry 0
        /// supplies DefaultProfileData, and entry 1 is what SynProfileData compares against. The
        /// method activates the stored profile whose type equals byte 396 of entry 1, pushes it if
        /// it differs, pads the store to three profiles, rebuilds the lists and the view, and
        /// replays the game-mode byte. Exceptions propagate to OnMessage, which then reports the
        /// device removed.
        /// </summary>
        protected void ProcessProfile(PrimitiveMessage response)
        {
            var content = response.Content as JObject;

            // 取 default profile 的数据
            {
                // Only the first 1408 bytes are kept; a shorter buffer gives a shorter array.
                var buffer = System.Convert.FromBase64String(content["profiles"][0]["profile"].ToString());
                    DefaultProfileData = buffer.Take(1408).ToArray();
                    Profile.pDefaultData = DefaultProfileData;
            }

            var profile = content["profiles"][1]["profile"];
            var profile_buffer = System.Convert.FromBase64String(profile.ToString());
            // Byte 396 of entry 1 selects the stored profile by type; a buffer shorter than 397
            // bytes throws here.
            var profile_Type = profile_buffer[396];

            // 清空ID集合
            profileid_list.Clear();

            // 确定我们应该使用哪一份Profile
            ProfileRaw row = null;
            // When ActivedProfile is null, row stays null and the branch below creates profile 1
            // from entry 1.
            if (CurrentConfiguration.ActivedProfile != null)
            {
                // 获取配置文件并等级高低
                foreach (var p in ProfilesCollection.FindAll())
                {
                    profileid_list.Add(p.Id);
                    profileType_list.Add(p.ProfileType);
                }
                // With stored types [1, 2, 3] and byte 396 equal to 2, position 1 is chosen and
                // the second stored profile becomes active. A type matching nothing falls back to
                // position 0, the first stored profile.
                int findIndex = profileType_list.IndexOf(profile_Type);
                if (findIndex < 0) findIndex = 0;
                row = ProfilesCollection.FindById(profileid_list[findIndex]);

                CurrentConfiguration.ActivedProfile = row.Id;
                CurrentConfiguration.Updata();
            }

            // Check database file wthere existed
            if (row == null)
            {
                // If collection is empty, it's database error, and fix it by insert a new profile instance
                Logger.Error("KG839US database is broken");

                // Insert one by our self to make sure it will work
                row = new ProfileRaw { ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1", ProfileType = 1, ProfileRawPacket = profile_buffer};
                // The new profile takes entry 1 as its packet and type 1, then becomes the active
                // profile.
                ProfilesCollection.Insert(row);

                CurrentConfiguration.ActivedProfile = row.Id;
                CurrentConfiguration.Updata();
            }
            else
            {
                // Pushes only when the active profile's type passes the gate. SynProfileData
                // itself returns early when the stored packet already matches entry 1.
                if(ChenckProfileType())SynProfileData(row.ProfileRawPacket, profile_buffer);
            }

            IRoutableDeviceProfile CurrentProfile = null;

            // 配置文件至少有3个
            {
                // Pads the store to three profiles. With count 1 the loop runs twice and adds
                // profiles named "... 2" and "... 3" with types 2 and 3; with 3 or more it adds
                // nothing. Padded profiles use DefaultProfileData as their packet.
                var count = ProfilesCollection. Count();
                for (int k = 0; k < 3 - count; k++)
                {
                    row = new ProfileRaw { ProfileName = Internationalization.FindString("Legion.Profile") + " " + (count + k + 1).ToString(), ProfileType = count + k + 1, ProfileRawPacket = DefaultProfileData };
                    ProfilesCollection.Insert(row);
                    CurrentConfiguration.Updata();
                }
            }

            // Rebuilt from scratch so both lists follow the FindAll order also used for
            // DeviceViewModel.Profiles; the profile_index handler relies on that shared order.
            profileid_list.Clear();
            profileType_list.Clear();
            foreach (ProfileRaw pRow in ProfilesCollection.FindAll())
            {
                ProfilesCollection.EnableOpeartion(pRow);
                DeviceProfileItemViewModel item = new DeviceProfileItemViewModel(this, new ProfileViewModel(pRow, this, Device), pRow.ProfileName, pRow.ProfileType,
                    DeviceViewModel.SelectProfileCommand,
                    DeviceViewModel.DeleteProfileCommand,
                    DeviceViewModel.RenameProfileCommand,
                    DeviceViewModel.ChangeProfile1Command,
                    DeviceViewModel.ChangeProfile2Command,
                    DeviceViewModel.ChangeProfile3Command);

                profileid_list.Add(pRow.Id);
                profileType_list.Add(pRow.ProfileType);

                if (pRow.Id == CurrentConfiguration.ActivedProfile)
                {
                    CurrentProfile = item;
                }

                // Profiles is view state, so each add is queued on the main-thread scheduler
                // rather than done on the calling thread.
                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.Profiles.Add(item);
                });
            }
            // Scheduled on the same main-thread scheduler after the adds; a null CurrentProfile is
            // passed as is when no stored id matches.
            SetCurrentProfile(CurrentProfile);

            // Byte 384 of entry 1 is replayed as a game-mode key event: 0 sends "224", 1 sends
            // "225", and any other value sends nothing.
            int isGameModeIndex = 384;
            if (profile_buffer.Length > isGameModeIndex)
            {
                string glight = profile_buffer[isGameModeIndex].ToString();
                if (glight == "0")
                {
                    SyncGameMode("224");
                }
                else if(glight == "1")
                {
                    SyncGameMode("225");
                }
            }
        }

        /// <summary>
        /// With fw_data, it copies the first 1408 bytes of row_data, turns each 0xFF in positions
        /// 704 to 1087 into 0x28, and returns without sending when the result equals fw_data. That
        /// equality needs fw_data to be exactly 1408 bytes. Otherwise, or with null fw_data, bytes
        /// 0–703 plus 1088–1407 (704 + 320 = 1024) go to send_profile, and bytes 704–1087 (384) go
        /// to write_data. row_data needs at least 1408 bytes or Array.Copy throws.
        /// </summary>
        private void SynProfileData(byte[] row_data, byte[] fw_data)
        {
            if (fw_data != null)
            {
                var new_buffer = new byte[1408];
                Array.Copy(row_data, 0, new_buffer, 0, new_buffer.Length);
                for (int i = 704; i < 704 + 384; i++)
                {
                    if (new_buffer[i] == 0xFF) { new_buffer[i] = 0x28; }
                }
                // The 0xFF replacement touches only this comparison copy; the data sent below is
                // taken unchanged from row_data.
                if (new_buffer.SequenceEqual(fw_data)) return;
            }

            var data_len = 1408;
            byte[] _buffer = new byte[data_len];
            Array.Copy(row_data, 0, _buffer, 0, data_len);

            // 映射表
            int map_length = 1024;
            var _buffer_map = new byte[map_length];

            // The map is filled in two copies: [0, 704) first, then the 320 bytes from [1088,
            // 1408) placed at offset 704, which exactly fills the 1024 bytes.
            int cur_len = 704;
            Array.Copy(_buffer, 0, _buffer_map, 0, cur_len);

            int tim_length = 384;
            byte[] _buffer_tim = new byte[tim_length];
            Array.Copy(_buffer, cur_len, _buffer_tim, 0, tim_length);

            int first_profile_length = 320;
            byte[] _buffer_profile = new byte[first_profile_length];
            Array.Copy(_buffer, (cur_len + tim_length), _buffer_profile, 0, first_profile_length);
            Array.Copy(_buffer_profile, 0, _buffer_map, cur_len, first_profile_length);

            // The map is sent first and the 384-byte block second; Json.NET writes the byte arrays
            // as Base64 strings.
            JObject content = new JObject(new JProperty("profile_packet", _buffer_map));
            var response = new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg839us/send_profile",
                Session = Device.Session,
                Content = content,
            };
            var client = Locator.Current.GetService<IDeamonClient>();

            client.SendMessage(response, 50);

            // 时间与信息
            content = new JObject(new JProperty("data", _buffer_tim));
            response = new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg839us/write_data",
                Method = 1,
                Session = Device.Session,
                Content = content,
            };

            client.SendMessage(response, 100);
        }

        /// <summary>
        /// Both calls touch view-model state, so they run on the main-thread scheduler.
        /// ProfileLoadded follows the selection.
        /// </summary>
        private void SetCurrentProfile(IRoutableDeviceProfile p = null)
        {
            RxApp.MainThreadScheduler.Schedule(() =>
            {
                DeviceViewModel.SetCurrentProfile(p);
                DeviceViewModel.ProfileLoadded();
            });
        }

        /// <summary>
        /// Same as SetCurrentProfile but calls SetCurrentProfileView; used when the device reports
        /// a profile switch.
        /// </summary>
        private void SetCurrentProfileView(IRoutableDeviceProfile p = null)
        {
            RxApp.MainThreadScheduler.Schedule(() =>
            {
                DeviceViewModel.SetCurrentProfileView(p);
                DeviceViewModel.ProfileLoadded();
            });
        }

        /// <summary>
        /// Dispatches incoming messages by path; unmatched paths fall to default and are ignored.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            switch (response.Path)
            {
                case "/kg839us/sync":
                    // When a sync reply fails to parse or apply, the session is sent as
                    // "OnDeviceRemove" on the global ReactiveUI message bus.
                    try
                    {
                        ProcessProfile(response);
                    }
                    catch (System.Exception)
                    {
                        ReactiveUI.MessageBus.Current.SendMessage<string>(Device.Session, @"OnDeviceRemove");
                    }
                    break;
                case "/kg839us/event/key":
                    var key_packet = (response.Content as JObject)["key_packet"].ToString();
                    
                    var buffer = System.Convert.FromBase64String(key_packet);
                    using (var reader = new BinaryReader(new MemoryStream(buffer)))
                    {
                        // The packet starts with a 16-bit value that is read past, followed by
                        // exactly 31 16-bit key codes in BinaryReader's little-endian order. The
                        // buffer therefore needs at least 64 bytes, or ReadUInt16 throws
                        // EndOfStreamException. Zero codes are skipped.
                        var size = reader.ReadUInt16();
                        var events = new HashSet<ushort>();
                        for (var i = 0; i != 31; ++i)
                        {
                            var value = reader.ReadUInt16();
                            if (value != 0)
                            {
                                events.Add(value);
                            }
                        }

                        // Pressed codes are new minus held, and released codes are held minus new.
                        // With held {4, 5} and event {5, 6}, pressed is {6} and released is {4}.
                        // Both messages are sent even when a set is empty.
                        var pressed = new HashSet<ushort>(events);
                        pressed.ExceptWith(CurrentKeyQueue);
                        KeyPressed(pressed);

                        var released = new HashSet<ushort>(CurrentKeyQueue);
                        released.ExceptWith(events);
                        KeyReleased(released);

                        // The new set replaces the held set for the next event.
                        CurrentKeyQueue = events;
                    }
                    break;

                case "/kg839us/event/light":

                    var light_packet = (response.Content as JObject)["lighteffect_packet"].ToString();

                    var lightbuffer = System.Convert.FromBase64String(light_packet);
                    using (var reader = new BinaryReader(new MemoryStream(lightbuffer)))
                    {
                        var materix = new BinaryReader(new MemoryStream(lightbuffer));
                        int Effect = 0;
                        // Lighting parses the packet with the device's lighting matrix. Its effect
                        // number, color and USB backlight value are then applied back through
                        // SetPrimaryColor and the view.
                        var lighting = new Lighting(reader, KG839USExtra.GetDeviceMatrixOfLighting(Device), Device);

                        Effect = lighting.GetEffect();
                        // Set before the color is applied, so the next WriteLightingPacket message
                        // is absorbed by the counter instead of being sent.
                        isLight_Change_Syc = 1;
                        var rgb_new = lighting.GetColor(Effect, true);
                        lighting.SetPrimaryColor(Effect, rgb_new, lighting.UsbBackLight);
                        ProfileView.SetLightingEffect(Effect);
                    }
                    break;

                // Ignored unless the active profile is in the lists. current_index is a profile
                // type that profileType_list maps to a position. With types [1, 2, 3] and index 3,
                // position 2 is chosen: if the active profile is already there nothing changes,
                // otherwise the view switches to DeviceViewModel.Profiles[2]. That relies on
                // Profiles having the lists' order.
                case "/kg839us/event/profile_index":
                    {
                        var id = profileid_list.IndexOf(CurrentConfiguration.ActivedProfile);
                        if (id < 0) break;

                        int index = System.Convert.ToInt16((response.Content as JObject)["current_index"].ToString());
                        {
                            index = profileType_list.IndexOf(index);
                            if (index < 0) break;
                        }
                        profileIndex = index;
                        if (id == index) break;

                        SetCurrentProfileView(DeviceViewModel.Profiles[index]);
                    }
                    break;
                case "/kg839us/event/gamemode":
                    // The reported value is passed on as a hexadecimal string.
                    var gamemode_packet = (response.Content as JObject)["current_gamemode"].ToString();
                    SyncGameMode(gamemode_packet);
                    break;
                case "/kg839us/get_sn":
                    {
                        // Decoding and re-encoding yields dstString, the canonical Base64 form of
                        // the device's value, which is what gets stored in the INI.
                        var result_packet = (response.Content as JObject)["sn_packet"].ToString();

                        var sn_buffer = System.Convert.FromBase64String(result_packet);
                        var dstString = System.Convert.ToBase64String(sn_buffer);
                        StringBuilder sb = new StringBuilder(255);
                        string filename = "setting.ini";
                        string path = CommonPath.GetFilePath(filename);
                        // When setting.ini is missing from the common path, it is first copied
                        // there from the application's base directory.
                        if (!File.Exists(path))
                        {
                            System.IO.FileInfo fi = new FileInfo(System.AppDomain.CurrentDomain.BaseDirectory + filename);
                            fi.CopyTo(path, true);
                            filename = CommonPath.GetFilePath(filename);
                        }

                        // When the first byte is 0xFF or 0x00, the value saved in setting.ini, if
                        // any, is decoded and written to the device. For any other first byte, the
                        // device's value replaces the saved one.
                        var sn_mes_vaild = sn_buffer[0];
                        if (sn_mes_vaild == 0xFF || sn_mes_vaild == 0x00)
                        {
                            GetPrivateProfileString("KG839US", "MES_SN", "", sb, 255, path);
                            string mes_msn = sb.ToString();
                            if (!String.IsNullOrEmpty(mes_msn))
                            {
                                var _buffer = System.Convert.FromBase64String(mes_msn);
                                SetMES_SN(_buffer);
                            }
                        }
                        else
                        {
                            WritePrivateProfileString("KG839US", "MES_SN", dstString, path);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Both strings are parsed as hexadecimal: "010C" becomes 0x010C = 268 and "224" becomes
        /// 0x224 = 548. The two codes go out as one press with no release. A non-hex string throws
        /// FormatException, and equal codes collapse into one set entry.
        /// </summary>
        private void SyncGameMode(string key_packet)
        {
            var keys = new HashSet<ushort>() { System.Convert.ToUInt16("010C", 16), System.Convert.ToUInt16(key_packet, 16) };
            KeyPressed(keys);
        }

        /// <summary>
        /// Both key messages are tagged with the profile selected in the view at send time.
        /// </summary>
        private void KeyReleased(HashSet<ushort> released)
        {
            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), released), "OnKeyReleaseEvent");
        }

        private void KeyPressed(HashSet<ushort> pressed)
        {
            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), pressed), "OnKeyPressedEvent");
        }

        /// <summary>
        /// Layout 2 is handled locally: the built-in buffer becomes the default profile, a profile
        /// is created when none is active or the stored id is gone, and the profile list is built
        /// without contacting the device. Any other layout sends a sync request with profileId -1
        /// and no status tracking; its reply reaches OnMessage as /kg839us/sync.
        /// </summary>
        public override void OnDeviceConnected()
        {
            var client = Locator.Current.GetService<IDeamonClient>();
            var content = new JObject(new JProperty("profileId", -1));

            var deviceMode = Device.Extra["deviceMode"].ToObject<int>();
            if (KG839USExtra.GetKG839USKeyboardLayout(Device) == 2)
                {
                byte[] buffer2 = System.Convert.FromBase64String("EgEFPCkA//86ADsAPAA9AD4APwBAAEEAQgBDAEQARQD//////////////////zUAHgAfACAAIQAiACMAJAAlABICBTwmACcALQAuAP//KgBGAP////////////8rABQAGgAIABUAFwAcABgADAASABMALwAwADEA//9MAP////8SAwU8////////OQAEABYABwAJAAoACwANAA4ADwAzADQA//8oAP//SwD/////////////4Qj//x0AGwAGABkAEgQFPAUAEQAQADYANwA4AP//5QhSAE4A/////////////+AI4wjiCLu7/////ywALAD//+YI/AxlAOQIUABRABIFBTxPAP////8HBgYGCAYAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAUAQIJAQAAAAAAAAAAAAAA////AP8AAAAA/wAAAAD/AP//AAD/AP8AAP//AAAAAAAAAAAAAAAAAAAAAAAAAAAAFQABAAAAAAAAAAABAQAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAABwBBDz///////////////////////////////////////////////////////////////////////////////8cAgQ8////////////////////////////////////////////////////////////////////////////////HAMEPP///////////////////////////////////////////////////////////////////////////////xwEBDz///////////////////////////////////////////////////////////////////////////////8ZAQMqCv8KCgoKCgoKCgoKCgr/////////CgoKCgoKCgoKCgoKCv8KCv//////AAAAAAAAAAAAAAAAAAAAAAAAGQIDKgoKCgoKCgoKCgoKCgoK/wr//////woKCgoKCgoKCgoKCv8K/wr//////wAAAAAAAAAAAAAAAAAAAAAAABkDAyoK/woKCgoKCgoKCgr/CgoK//////8KCgoK//8KCv8KCgoKCgoK//////8AAAAAAAAAAAAAAAAAAAAAAAAaAQMqCv8KCgoKCgoKCgoKCgr/////////CgoKCgoKCgoKCgoKCv8KCv//////AAAAAAAAAAAAAAAAAAAAAAAAGgIDKgoKCgoKCgoKCgoKCgoK/wr//////woKCgoKCgoKCgoKCv8K/wr//////wAAAAAAAAAAAAAAAAAAAAAAABoDAyoK/woKCgoKCgoKCgr/CgoK//////8KCgoK//8KCv8KCgoKCgoK//////8AAAAAAAAAAAAAAAAAAAAAAAAfAQU8KQD//zoCOwI8Aj0CPgA/AEAAQQAFDAQGAgYDBv//////////////////NQAeAB8AIAAhACIAIwAkACUAHwIFPCYAJwAtAC4A//8qAEkA/////////////ysAFAAaAAgAFQAXABwAGAAMABIAEwAvADAAMQD//0cA/////x8DBTz///////85AAQAFgAHAAkACgALAA0ADgAPADMANAD//ygA//9IAP/////////////hCP//HQAbAAYAGQAfBAU8BQARABAANgA3ADgA///lCEsATgD/////////////4AjjCOIIu7v/////AQwBDP//5gj8DGUA5AhKAE4AHwUFPE0A/////wcGBgYIBgAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA==");
                // DefaultProfileData keeps at most the first 1408 bytes, while a profile created
                // below stores the whole buffer.
                DefaultProfileData = buffer2.Take(1408).ToArray();
                Profile.pDefaultData = DefaultProfileData;

                if (CurrentConfiguration.ActivedProfile == null || ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile) == null)
                    {
                    // No ProfileType is set here, unlike the sync path, which gives its first
                    // profile type 1.
                    var row = new ProfileRaw { ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1", ProfileRawPacket = buffer2};
                    ProfilesCollection.Insert(row);

                    CurrentConfiguration.ActivedProfile = row.Id;
                    CurrentConfiguration.Updata();
                }

                // Same rebuild as in ProcessProfile: the id list, the type list and
                // DeviceViewModel.Profiles are filled in one FindAll order, and the selection is
                // scheduled after the adds.
                IRoutableDeviceProfile CurrentProfile = null;
                profileid_list.Clear();
                profileType_list.Clear();
                foreach (var pRow in ProfilesCollection.FindAll())
                {
                    ProfilesCollection.EnableOpeartion(pRow);
                    DeviceProfileItemViewModel item = new DeviceProfileItemViewModel(this, new ProfileViewModel(pRow, this, Device), pRow.ProfileName, pRow.ProfileType,
                        DeviceViewModel.SelectProfileCommand,
                        DeviceViewModel.DeleteProfileCommand,
                        DeviceViewModel.RenameProfileCommand,
                        DeviceViewModel.ChangeProfile1Command,
                        DeviceViewModel.ChangeProfile2Command,
                        DeviceViewModel.ChangeProfile3Command);

                    if (pRow.Id == CurrentConfiguration.ActivedProfile)
                    {
                        CurrentProfile = item;
                    }

                    profileid_list.Add(pRow.Id);
                    profileType_list.Add(pRow.ProfileType);
                    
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
                return;
            }

            var response = new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg839us/sync",
                Method = 0,
                Session = Device.Session,
                Content = content,
            };

            client.SendMessageWithoutStatus(response);
        }

        /// <summary>
        /// Base cleanup runs first. Then every constructor subscription ends, and the
        /// ActiveDeviceButtonAction registrations under this device's path are removed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Cancel all the remaining subscriptions
            Disposables.Dispose();
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Clears local state before messaging the device: all stored profiles and the
        /// configuration are deleted, the macro manager is reset, and the shared color database
        /// file is removed. File.Delete does nothing when that file is absent.
        /// </summary>
        public override void RestoreToFactory()
        {
            // Delete all profile
            ProfilesCollection.DeleteMany(_ => true);

            // Clean up macro manager
            CurrentConfiguration.Delete();
            CurrentMacroManager.Restory();

            // Delete shared color data
            File.Delete(CommonPath.GetFilePath("sytemex_user_KG839US_color.db"));

            var client = Locator.Current.GetService<IDeamonClient>();
            var content = new JObject();
            var response = new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg839us/restore_factory",
                Method = 1,
                Session = Device.Session,
                Content = content,
            };

            client.SendMessage(response, 1000);
        }

        /// <summary>
        /// Loaded from a relative URI under the Module\KG839US\Media folder.
        /// </summary>
        public override ImageSource GetDeviceIcon()
        {
            return new BitmapImage(new Uri(@"\Module\KG839US\Media\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Builds one key's right-click menu. Each command sends a (button, action) pair on
        /// "ChangeKeyAction", or on "ChangeKeyAction_Fn" when layoutType is the Fn action's name,
        /// then calls ProfileView.SetButtonClick. The constructor forwards both topics with the
        /// selected profile. The bind-key and rapid-trigger commands open a dialog first.
        /// </summary>
        public ObservableCollection<Control> GenerateKeyActionContextMenu_Fn(IDeviceButtonAction deviceButtonAction, string layoutType)
        {
            string strSend = "ChangeKeyAction";
            if (layoutType == KeyboardActionTable.Fn.Name)
            {
                strSend += ("_" + layoutType);
            }

            var changeKeyActionViaBindKeyWindowCommand = ReactiveCommand.Create<(IDeviceButtonAction, IBareButtonAction), Unit>(
                (param) =>
                {
                    Bus.SendMessage(param, strSend);

                    ProfileView.SetButtonClick();
                    return Unit.Default;
                });

            var changeKeyActionToDefaultActionCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param, param.DefaultAction), strSend);

                    ProfileView.SetButtonClick();
                    return Unit.Default;
                });

            var changeKeyActionToDisableCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param, KeyboardActionTable.Disable), strSend);

                    ProfileView.SetButtonClick();
                    return Unit.Default;
                });

            var changeLightingActionToDisableCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param, KeyboardActionTable.LightingNoOff), strSend);

                    ProfileView.SetButtonClick();
                    return Unit.Default;
                });

            var changeKeypadLightingActionCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param, KeyboardActionTable.LightingSwitch), strSend);

                    ProfileView.SetButtonClick();
                    return Unit.Default;
                });

            var deviceModeChangeKeyActionToDisableCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param, KeyboardActionTable.GameModeNoOff), strSend);

                    ProfileView.SetButtonClick();
                    return Unit.Default;
                });

            var ChangeFnCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param, KeyboardActionTable.Fn), strSend);

                    ProfileView.SetButtonClick();
                    return Unit.Default;
                });

            // Sends only when the dialog returns true, yields an action, and the shown key name
            // differs from the key's current action name, so picking the same key sends nothing.
            var changeKeyActionViaBindKeyWindowCommand_Menu = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
            (param) =>
            {
                var dialog = new BindKeyWindow_Menu(Disposables,layoutType);
                dialog.Owner = Application.Current.MainWindow;
                dialog.deviceModule = SupportedDeviceModule();
                dialog.ShowDialog();

                if (dialog.DialogResult == true && dialog.mKBAction != null)
                {
                    if(dialog.TextKeyName.Text != param.CurrentAction.Name)
                    {
                        Bus.SendMessage((param, (IBareButtonAction)dialog.mKBAction), strSend);
                    }
                }

                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Reads this key's stored trigger and reset points, its current key set, and the
            // profile-wide trigger and reset points from the active profile, then opens the dialog
            // with them. ActivedProfile parses the stored packet anew on every call.
            var OpenRapidTriggerWindowCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
            (param) =>
            {
                var protocol = ActivedProfile();
                int keyMatrix = US86LayoutTrigger.GetKeyMatrixRaw((KBBaseAction)param.DefaultAction);
                string key_str_1 = protocol.GetPointData(protocol.Action_TriggerPoint1_All[keyMatrix]);// Trigger_Point1
                string key_str_2 = protocol.GetPointData(protocol.Action_ResetPoint_All[keyMatrix]);// Reset_Point
                byte[] key1_array = protocol.GetActionKey_Curr(keyMatrix);
                byte[] key2_array = null;


                var locate = KeyboardActionTable.GetKeyMatrixRaw(param.CurrentAction);

                string key_TriggerPoint_point = protocol.GetPointData(protocol.TriggerPoint1);// Trigger_Point1
                string key_ResetPoint_point = protocol.GetPointData(protocol.ResetPoint);// Reset_Point

                // A second key set is loaded only when the key has no first set and the second
                // byte of its matrix position is 0x0E; the first byte is passed to GetKeySet_Two.
                if (key1_array == null && locate[1] == 0x0E)
                {
                    key2_array = protocol.GetKeySet_Two(locate[0]);
                }

                var dialog = new TriggerPointWindow(Disposables,param, key_str_1, key_str_2, key1_array, key_TriggerPoint_point, key_ResetPoint_point, key2_array, Device.ModelName);
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();

                // Only an accepted dialog produces a ChangeKeyTrigger message, which the
                // constructor forwards as ProfileChangeKeyTrigger.
                if (dialog.DialogResult == true)
                {
                    byte[] left_point_key1 = dialog.rb_KeyStr1;
                    byte[] left_point_key2 = dialog.rb_KeyStr2;
                    byte[] left_point_key3 = dialog.rb_KeyStr3;

                    byte[] right_point_key1 = dialog.rb_KeyEnd1;
                    byte[] right_point_key2 = dialog.rb_KeyEnd2;
                    byte[] right_point_key3 = dialog.rb_KeyEnd3;

                    bool isChange_key2 = dialog.r_Key2_Change;
                    string TriggerPoint_point = dialog.r_TriggerPoint1;
                    bool isChange_TriggerPoint = dialog.r_Trigger_Change;
                    string ResetPoint_point = dialog.r_ResetPoint;
                    bool isChange_ResetPoint = dialog.r_ResetPoint_Change;

                    Bus.SendMessage((param, keyMatrix, 
                        left_point_key1, left_point_key2, left_point_key3,
                        right_point_key1, right_point_key2, right_point_key3, 
                        isChange_key2, TriggerPoint_point, isChange_TriggerPoint, ResetPoint_point, isChange_ResetPoint), "ChangeKeyTrigger");
                }


                ProfileView.SetButtonClick();
                return Unit.Default;
            });


            // The RemoveAt calls below depend on this order: 0 rapid trigger, 1 profile, 2 media,
            // 3 bind key, 4 mouse, 5 game mode, 6 Fn key, 7 IME, then lighting off, lighting
            // switch, disable and restore.
            var contextMenu = new ObservableCollection<Control>
            {
                MenuUtility.Create_RapidTrigger(Internationalization.FindString("sytemex.Keyboard.RapidTrigger"), deviceButtonAction, deviceButtonAction.CurrentAction.Name, KeyLayoutButtonView_KB.GetKeyRT_Count(), OpenRapidTriggerWindowCommand),
                MenuUtility.CreateSubmenu(Internationalization.FindString("sytemex.Keyboard.Profile"), LoadProfile(deviceButtonAction, changeKeyActionViaBindKeyWindowCommand)),
                MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction, changeKeyActionViaBindKeyWindowCommand)),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, changeKeyActionViaBindKeyWindowCommand_Menu),
                MenuUtility.CreateSubmenu(Internationalization.FindString("sytemex.Keyboard.Mouse"), LoadMouse(deviceButtonAction, changeKeyActionViaBindKeyWindowCommand)),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.GameModeNoOff"), deviceButtonAction, deviceModeChangeKeyActionToDisableCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.FnKey"), deviceButtonAction, ChangeFnCommand),
                MenuUtility.CreateSubmenu("IME", LoadImeOnOff(deviceButtonAction, changeKeyActionViaBindKeyWindowCommand)),
                MenuUtility.Create(Internationalization.FindString("Legion.Mouse.LightingNoOff"), deviceButtonAction, changeLightingActionToDisableCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.Mouse.LightingSwitch"), deviceButtonAction, changeKeypadLightingActionCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, changeKeyActionToDisableCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, changeKeyActionToDefaultActionCommand)
        };

            // The first removal drops rapid trigger and shifts the rest down one place. Index 5
            // then holds the former index 6, the Fn key entry, so the game-mode item stays.
            if (layoutType == KeyboardActionTable.Fn.Name)
            {
                contextMenu.RemoveAt(0);
                contextMenu.RemoveAt(5);
            }


            // When the table has no matrix position for the default action, that action's Scancode
            // is used instead.
            var rowColumn = KeyboardActionTable.GetKeyMatrixRaw(deviceButtonAction.DefaultAction);

            if (rowColumn == null)
            {
                rowColumn = (deviceButtonAction.DefaultAction as KBBaseAction).Scancode;
            }

            // Outside the Fn layout, keys whose first byte is 0x06, 0x07 or 0x08 and whose second
            // byte is 0x06 lose the rapid-trigger item. The Fn layout already removed it above, so
            // it is never removed twice.
            if (rowColumn.Length == 2)
            {
                if (rowColumn[0] == 0x06 || rowColumn[0] == 0x07 || rowColumn[0] == 0x08)
                {
                    if (rowColumn[1] == 0x06 && layoutType != KeyboardActionTable.Fn.Name)
                    {
                        contextMenu.RemoveAt(0);
                    }
                }
            }

            return contextMenu;
        }

        /// <summary>
        /// Returns an empty menu for every button.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            return new ObservableCollection<Control>
            {
            };
        }

        /// <summary>
        /// Only profiles backed by a ProfileViewModel are renamed; the new name is saved through
        /// Updata.
        /// </summary>
        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            if (current.Detail is ProfileViewModel pVM)
            {
                pVM.ProfileRaw.ProfileName = name;
                pVM.ProfileRaw.Updata();
            }
        }

        /// <summary>
        /// New profiles get type 0 and DefaultProfileData as their packet, and are appended to both
        /// lists so positions stay aligned. With type 0, ChenckProfileType fails for them and
        /// WriteCurrentProfileToDevice returns early until ChangeProfile assigns 1, 2 or 3.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            var row = new ProfileRaw { ProfileName = name, ProfileType = 0, ProfileRawPacket = DefaultProfileData };

            ProfilesCollection.EnableOpeartion(row);
            row.Upsert();

            var newModel = new DeviceProfileItemViewModel(this, new ProfileViewModel(row, this, Device), name, 0,
                DeviceViewModel.SelectProfileCommand,
                DeviceViewModel.DeleteProfileCommand,
                DeviceViewModel.RenameProfileCommand,
                DeviceViewModel.ChangeProfile1Command,
                DeviceViewModel.ChangeProfile2Command,
                DeviceViewModel.ChangeProfile3Command);

            profileid_list.Add(row.Id);
            profileType_list.Add(row.ProfileType);

            return newModel;
        }

        /// <summary>
        /// The profile is saved as active before the type check, so a type outside 1–3 changes the
        /// active profile locally but sends nothing. For types 1–3 it sends the slot index, then
        /// the full packet through SynProfileData with null fw_data, so no comparison skips the
        /// send.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel pVM)
            {
                var client = Locator.Current.GetService<IDeamonClient>();
                CurrentConfiguration.ActivedProfile = pVM.ProfileRaw.Id;
                CurrentConfiguration.Upsert();
                int profileType = profile.ProfileType;
                if (profileType <= 0 || profileType > 3) return;

                var content = new JObject(new JProperty("current_profile_index", profileType));
                var response = new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg839us/set_current_profile_index",
                    Method = 1,
                    Session = Device.Session,
                    Content = content,
                };
                client.SendMessage(response, 1000);
                SynProfileData(pVM.ProfileRaw.ProfileRawPacket, null);
            }
        }

        /// <summary>
        /// Removes the same position from both lists to keep them aligned, then deletes the stored
        /// row. When the deleted profile was the selected one, the first other profile in
        /// DeviceViewModel.Profiles is selected and written to the device.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel pVM)
            {
                var id = profileid_list.IndexOf(pVM.ProfileRaw.Id);
                profileid_list.RemoveAt(id);
                profileType_list.RemoveAt(id);
                pVM.ProfileRaw.Delete();
            }

            // Make sure remaining at least 1 profile
            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var target = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);

                // Set next selected profile
                DeviceViewModel.SetCurrentProfile(target);

                WriteCurrentProfileToDevice(target);
            }
        }

        /// <summary>
        /// Assigns slot number num to one profile and mirrors it into profileType_list. When change
        /// is given, only change is retyped and nothing is sent. Otherwise current is retyped and
        /// then written, which reaches the device only when num is 1 to 3.
        /// </summary>
        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {
            if (change != null)
            {
                if (change.Detail is ProfileViewModel pVM)
                {
                    pVM.ProfileRaw.ProfileType = num;
                    pVM.ProfileRaw.Updata();
                    if(profileid_list.IndexOf(pVM.ProfileRaw.Id) >= 0)
                    {
                        profileType_list[profileid_list.IndexOf(pVM.ProfileRaw.Id)] = num;
                    }
                }
            }
            else if (current != null)
            {
                if (current.Detail is ProfileViewModel pVM)
                {
                    pVM.ProfileRaw.ProfileType = num;
                    pVM.ProfileRaw.Updata();
                    if (profileid_list.IndexOf(pVM.ProfileRaw.Id) >= 0)
                    {
                        profileType_list[profileid_list.IndexOf(pVM.ProfileRaw.Id)] = num;
                    }
                }

                WriteCurrentProfileToDevice(current);
            }
        }

        /// <summary>
        /// Scans every stored row and parses the packet of the row whose id equals the active id
        /// into a new Profile; returns null when no row matches.
        /// </summary>
        private Profile ActivedProfile()
        {
            Profile curProfile = null;
            foreach (var row in ProfilesCollection.FindAll())
            {
                if (row.Id == CurrentConfiguration.ActivedProfile)
                {
                    var reader = new BinaryReader(new MemoryStream(row.ProfileRawPacket));
                    curProfile = new Profile(this, reader);

                }
            }

            return curProfile;
        }
    }
}

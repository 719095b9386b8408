
/*
 * Connects one keyboard to the program: it keeps that device's profiles and settings in a LiteDB
 * database chosen by keyboard layout, and it carries requests between the UI message bus and a
 * daemon client that speaks "pipe-1.0" messages on "/kg837urjp/..." paths. The constructor opens
 * the database, loads or creates the configuration record and subscribes to the bus topics whose
 * payloads go to the device. OnDeviceConnected either builds the profile list from the database or
 * asks the device for a sync, and the reply reaches ProcessProfile through OnMessage. All profile
 * bookkeeping rests on two parallel lists, profileid_list and profileType_list, and on
 * CurrentConfiguration.ActivedProfile. ChenckProfileType reads these before most writes to the
 * device. GenerateKeyActionContextMenu_Fn builds the per-key menus whose commands feed the same
 * bus topics back in.
 */
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Module.KG837URJP.Protocol;
using Galbetor.Module.KG837URJP.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using Galbetor.Utility;

using LiteDB;

using NLog;

using Newtonsoft.Json.Linq;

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
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Galbetor.Module.KG837URJP
{
    /// <summary>
    /// Every write to the device goes through IDeamonClient. Most writes first pass
    /// ChenckProfileType, so a profile whose slot type is outside 1..3 is only edited in the
    /// database and never sent.
    /// </summary>
    public class DeviceClient : Common.KeyboardMouse.BaseDeviceClient
    {
        /// <summary>
        /// Win32 INI writer, used only to store the device serial under section "KG837URJP", key
        /// "MES_SN" in setting.ini.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Win32 INI reader, used only to read back the "MES_SN" value written above, with a
        /// 0xff-character buffer.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(
            string section,
            string key,
            string def,
            StringBuilder retVal,
            int size,
            string filePath);

        /// <summary>
        /// Used only for the database-path trace and for the error logged when no active profile
        /// record is found.
        /// </summary>
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static, so every instance of this client shares it. A lighting event from the device
        /// sets it to 1, and the next WriteLightingPacket then brings it back to 0 without sending.
        /// This keeps a colour change that came from the device from being echoed back to it.
        /// </summary>
        public static int isLight_Change_Syc = 0;

        /// <summary>
        /// Profile records of this layout's database, set by LoadDatabase.
        /// </summary>
        private ILiteCollection<ProfileRaw> ProfilesCollection;

        /// <summary>
        /// Parallel to profileType_list: index i in both lists describes the same stored profile.
        /// ProcessProfile, OnDeviceConnected and CreateProfile fill them, and DeleteProfile and
        /// ChangeProfile keep them in step.
        /// </summary>
        private List<ObjectId> profileid_list = new List<ObjectId>();

        /// <summary>
        /// Slot number of each profile at the same index in profileid_list. Only values 1..3 let
        /// ChenckProfileType and WriteCurrentProfileToDevice talk to the device.
        /// </summary>
        private List<int> profileType_list = new List<int>();

        /// <summary>
        /// First 1408 bytes of a base profile packet, taken either from the sync reply or from the
        /// built-in packet in OnDeviceConnected. It becomes the packet of every new profile and is
        /// attached to each profile-change bus message. It stays null until one of those paths sets
        /// it.
        /// </summary>
        private byte[] DefaultProfileData;

        /// <summary>
        /// Single configuration record for the current layout. Its ActivedProfile holds the Id of
        /// the profile treated as active.
        /// </summary>
        private Configuration CurrentConfiguration;

        /// <summary>
        /// List index, in the parallel lists, of the profile the device last reported as current
        /// through the profile_index event.
        /// </summary>
        private int profileIndex;

        /// <summary>
        /// Shared through Splat under a layout-aware name, so clients that resolve the same name
        /// use one open database.
        /// </summary>
        protected LiteDatabase CurrentDatabase;

        /// <summary>
        /// Key codes held down according to the last key event. Each new event is compared against
        /// it to find presses and releases.
        /// </summary>
        private HashSet<ushort> CurrentKeyQueue;

        public override int ProfileCountLimitation => 268435455;

        /// <summary>
        /// Also handed to BindKeyWindow_Menu as its deviceModule.
        /// </summary>
        public static string SupportedDeviceModule()
        {
            return "KG837URJP";
        }

        public static void InitDeviceClient()
        {
        }

        /// <summary>
        /// Must run before anything reads CurrentDatabase or ProfilesCollection, which is why the
        /// constructor calls it first. It resolves an existing database by name, and only if none
        /// is registered does it register one and resolve it again.
        /// </summary>
        protected void LoadDatabase()
        {
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(
                $"{KG837URJPExtra.GetLayoutAwareableName(Device)}");
            if (CurrentDatabase == null)
            {
                // The file name is fixed and the folder argument comes from the device's layout,
                // so each layout gets its own database file.
                var filepath = CommonPath.GetFilePath("legion_user_kg837urjp.db",
                    $"{KG837URJPExtra.GetKG837URJPKeyboardLayout(Device)}");
                Logger.Trace("KG837URJP database file at: {0}", filepath);
                // Lazy registration: the file is opened on the first GetService, which is the call
                // right below.
                Locator.CurrentMutable.RegisterLazySingleton(() =>
                        new LiteDatabase($"{filepath}"),
                    $"{KG837URJPExtra.GetLayoutAwareableName(Device)}");
                CurrentDatabase = Locator.Current.GetService<LiteDatabase>(
                    $"{KG837URJPExtra.GetLayoutAwareableName(Device)}");
            }

            // Unnamed GetCollection overload, so profiles of every client that shares this
            // database land in the same collection.
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
        }

        /// <summary>
        /// Each entry runs Command with the pair (this button, chosen action). In the menu built
        /// below, Command is basicCommand, which publishes the pair on the ChangeKeyAction or
        /// ChangeKeyAction_Fn topic.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(
            IDeviceButtonAction deviceButtonAction,
            ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>()
            {
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.PlayPause, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.PrevTrack, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.NextTrack, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.VolUp, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.VolDown, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.VolMute, Command)}
            };
        }

        /// <summary>
        /// Mouse-button and wheel choices, wired the same way as LoadMedia.
        /// </summary>
        protected ObservableCollection<Control> LoadMouse(
            IDeviceButtonAction deviceButtonAction,
            ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>()
            {
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.MouseLeft, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.MouseRight, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.MouseMiddle, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.Mouse4, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.Mouse5, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.MouseUp, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.MouseDown, Command)}
            };
        }

        /// <summary>
        /// Profile-switch actions (three fixed slots and a cycle), wired the same way as LoadMedia.
        /// </summary>
        protected ObservableCollection<Control> LoadProfile(
            IDeviceButtonAction deviceButtonAction,
            ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>()
            {
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.Profile1, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.Profile2, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.Profile3, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.ProfileCycle, Command)}
            };
        }

        /// <summary>
        /// Input method on and off actions, shown under the "IME" submenu.
        /// </summary>
        protected ObservableCollection<Control> LoadImeOnOff(
            IDeviceButtonAction deviceButtonAction,
            ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>()
            {
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.ImeOn, Command)},
                {MenuUtility.CreateFromAction(deviceButtonAction, Protocol.Layout.Mutation.KeyboardActionTable.ImeOff, Command)}
            };
        }

        /// <summary>
        /// The order matters: the database must be open before the macro manager and the
        /// configuration collection are created from it, and the bus subscriptions are added to
        /// Disposables so that Dispose removes them.
        /// </summary>
        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            LoadDatabase();

            // Starting empty means the first key event reports every key it lists as newly
            // pressed.
            CurrentKeyQueue = new HashSet<ushort>();

            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);

            NotifyKeyActionContextMenuChange();

            var configurationCollection =
                CurrentDatabase.GetCollection<Configuration>($"Configuration_{KG837URJPExtra.GetKG837URJPKeyboardLayout(Device)}");

            // Only the first record is used; any further configuration records in the collection
            // are ignored.
            CurrentConfiguration = configurationCollection.FindAll().FirstOrDefault();
            // Both branches call EnableOpeartion with the collection before the record is used. A
            // new record is also written at once, so it exists in the database from the first run
            // on.
            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration();
                BaseModel.EnableOpeartion(configurationCollection, CurrentConfiguration);
                CurrentConfiguration.Upsert();
            }
            else
            {
                BaseModel.EnableOpeartion(configurationCollection, CurrentConfiguration);
            }

            // Lazy singleton, so the field is read on the first resolve and that object is kept
            // from then on.
            Locator.CurrentMutable.RegisterLazySingleton(() =>
                    CurrentConfiguration,
                $"{KG837URJPExtra.GetKG837URJPLayoutAwareableName(Device)}");

            // Re-publishes a UI key change as ProfileChangeKeyAction. The selected profile and
            // DefaultProfileData are added around the original pair, so the handler gets the base
            // packet together with the change.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction")
                .Subscribe(param =>
                {
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData),
                        "ProfileChangeKeyAction");
                }).DisposeWith(Disposables);

            // Same forwarding for changes made on the Fn layer, which the menu sends on this
            // separate topic.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction_Fn")
                .Subscribe(param =>
                {
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData),
                        "ProfileChangeKeyAction_Fn");
                }).DisposeWith(Disposables);

            // The two strings from the sender are placed after DefaultProfileData in the forwarded
            // tuple.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction, string, string)>("ChangeTriggerPoint").Subscribe(param =>
            {
                Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData, param.Item3, param.Item4), "ProfileChangeTriggerPoint");
            }).DisposeWith(Disposables);

            // The 13 items come from the rapid-trigger dialog in command2 and are matched only by
            // position. The names in the outgoing tuple type (Key2_Change for Item9, TriggerPoint1
            // for Item10 and so on) exist only on the sending side, so the two tuples must change
            // together.
            Bus.Listen<(IDeviceButtonAction, int, byte[], byte[], byte[], byte[], byte[], byte[], bool, string, bool, string, bool)>("ChangeKeyTrigger")
                .Subscribe(
                    param =>
                    {
                        Bus.SendMessage<(IRoutableDeviceProfile profile, IDeviceButtonAction action, int ActionNum, byte[] KeyMatrix1, byte[] KeyMatrix2, byte[] KeyMatrix3, byte[] KeyMatrix4, byte[] KeyMatrix5, byte[] KeyMatrix6, bool Key2_Change, string TriggerPoint1, bool TriggerPoint_Change, string ResetPoint, bool ResetPoint_Change, byte[] data)>(
                            (DeviceViewModel.GetSelectedProfile(), param.Item1,
                                param.Item2, param.Item3, param.Item4, param.Item5, param.Item6, param.Item7,
                                param.Item8, param.Item9, param.Item10, param.Item11, param.Item12, param.Item13,
                                DefaultProfileData), "ProfileChangeKeyTrigger");
                    }).DisposeWith(Disposables);

            // The payload string is ignored; any message only refreshes the button click state.
            Bus.Listen<string>("ButtonFocusable").
                Subscribe(data => { ProfileView.SetButtonClick(); }).DisposeWith(Disposables);

            // Resolved once and captured by every handler below. If no IDeamonClient is registered
            // at construction time, the first handler that sends throws a NullReferenceException.
            var Client = Locator.Current.GetService<IDeamonClient>();

            // Sends the backlight value as a JSON integer with a 1000 timeout value, but only
            // while the active profile's slot is 1..3.
            Bus.Listen<int>("WriteUsbBackLightPacket")
                .Subscribe(
                    usb_backlight =>
                    {
                        if (!ChenckProfileType())
                            return;

                        var payload = new JObject(new JProperty("usb_backlight", usb_backlight));
                        Client.SendMessage(new PrimitiveMessage
                        {
                            Schema = "pipe-1.0",
                            Path = "/kg837urjp/usb_backlight",
                            Method = (int)Verb.Post,
                            Session = Device.Session,
                            Content = payload
                        }, 1000);
                    }).DisposeWith(Disposables);

            // Game mode is forwarded as the string it arrived as, with the same slot check and
            // timeout value as the backlight.
            Bus.Listen<string>("WriteGameModePacket")
                .Subscribe(
                    game_mode =>
                    {
                        if (!ChenckProfileType())
                            return;
                        var payload = new JObject(new JProperty("game_mode", game_mode));
                        Client.SendMessage(new PrimitiveMessage
                        {
                            Schema = "pipe-1.0",
                            Path = "/kg837urjp/game_mode",
                            Method = (int)Verb.Post,
                            Session = Device.Session,
                            Content = payload
                        }, 1000);
                    }).DisposeWith(Disposables);

            // The lighting string is sent in its Base64 form as the "lighting" property.
            Bus.Listen<string>("WriteLightingPacket")
                .Subscribe(
                    lignting =>
                    {
                        var payload = new JObject(new JProperty("lighting", lignting));

                        Convert.FromBase64String(lignting);

                        // Counter at 0 means a normal write. A positive value means a device
                        // lighting event just set it, so this one write is dropped and the counter
                        // goes down by one. The counter is checked before the slot check, so the
                        // drop happens even for profiles that would not be sent.
                        if (isLight_Change_Syc <= 0)
                        {
                            if (ChenckProfileType())
                                Client.SendMessage(new PrimitiveMessage
                                {
                                    Schema = "pipe-1.0",
                                    Path = "/kg837urjp/lighting",
                                    Method = (int)Verb.Post,
                                    Session = Device.Session,
                                    Content = payload
                                }, 1000);
                        }
                        else
                        {
                            isLight_Change_Syc--;
                        }
                    }).DisposeWith(Disposables);

            // Item1 is the matrix string and Item2 the macro count, and both go in the payload.
            Bus.Listen<(string, int)>("WriteKeyMatrixPacket")
                .Subscribe(
                    packet =>
                    {
                        if (!ChenckProfileType())
                            return;
                        var payload = new JObject(new JProperty("matrix", packet.Item1),
                            new JProperty("macro_count", packet.Item2));
                        // The timeout value grows by 480 per macro. For example, 0 macros gives
                        // 120, and 3 macros gives 120 + 3 * 4 * 120 = 1560.
                        var timeout = 120 + packet.Item2 * 4 * 120;
                        Client.SendMessage(new PrimitiveMessage
                        {
                            Schema = "pipe-1.0",
                            Path = "/kg837urjp/key_matrix",
                            Method = (int)Verb.Post,
                            Session = Device.Session,
                            Content = payload
                        }, timeout);
                    }).DisposeWith(Disposables);

            // Uses the same "write_data" path as SetMES_SN and the 384-byte section sent by
            // SynProfileData.
            Bus.Listen<string>("WriteWriteActionPoint")
                .Subscribe(
                    data =>
                    {
                        if (!ChenckProfileType())
                            return;
                        var payload = new JObject(new JProperty("data", data));

                        Client.SendMessage(new PrimitiveMessage
                        {
                            Schema = "pipe-1.0",
                            Path = "/kg837urjp/write_data",
                            Method = (int)Verb.Post,
                            Session = Device.Session,
                            Content = payload
                        }, 1000);
                    }).DisposeWith(Disposables);
        }

        /// <summary>
        /// Finds the active profile's position in profileid_list and reads its slot from
        /// profileType_list at that position. The result is true only for slot 1, 2 or 3. It is
        /// false when the active Id is not in the list, for example before either list has been
        /// filled. It is also false for type 0, which CreateProfile assigns, so a new profile is
        /// not sent until ChangeProfile gives it a slot.
        /// </summary>
        private bool ChenckProfileType()
        {
            var ret = true;
            var id = profileid_list.IndexOf(CurrentConfiguration.ActivedProfile);
            if (id >= 0)
            {
                var type = profileType_list[id];
                if (type <= 0 || type > 3)
                    ret = false;
            }
            else
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Asks the device for its serial with an empty payload. The reply arrives in OnMessage
        /// under "/kg837urjp/get_sn".
        /// </summary>
        private void GetMES_SN()
        {
            if (!ChenckProfileType())
                return;

            var Client = Locator.Current.GetService<IDeamonClient>();

            var payload = new JObject();

            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg837urjp/get_sn",
                Method = (int)Verb.Post,
                Session = Device.Session,
                Content = payload
            }, 1000);
        }

        /// <summary>
        /// Builds a fixed 64-byte write_data frame. Bytes 0 and 1 are set here, bytes 2 to 9 stay
        /// zero, and the serial starts at byte 10. bytes may hold at most 54 entries, since
        /// bytesSend[i + 10] throws an IndexOutOfRangeException past index 63.
        /// </summary>
        private void SetMES_SN(byte[] bytes)
        {
            if (!ChenckProfileType())
                return;

            var bytesSend = new byte[64];
            bytesSend[0] = 0x04;
            bytesSend[1] = 0x1A;
            for (var i = 0; i < bytes.Length; i++) bytesSend[i + 10] = bytes[i];

            var base64sn = Convert.ToBase64String(bytesSend);

            var payload = new JObject(new JProperty("data", base64sn));
            var Client = Locator.Current.GetService<IDeamonClient>();
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg837urjp/write_data",
                Method = (int)Verb.Post,
                Session = Device.Session,
                Content = payload
            }, 1000);
        }

        /// <summary>
        /// Handles the sync reply. Entry 0 of "profiles" gives the base packet and entry 1 gives
        /// the packet the device is running. Byte 396 of the running packet picks which stored
        /// profile becomes active. The method then either stores the device's packet or pushes the
        /// stored one back, adds profiles until there are three, rebuilds the lists and view
        /// models, and reads the game mode flag. Any exception here, such as a missing property or
        /// a short packet, is caught in OnMessage.
        /// </summary>
        protected void ProcessProfile(PrimitiveMessage response)
        {
            var responsePayload = response.Content as JObject;

            var tokenRawProfileOne = responsePayload["profiles"][0]["profile"];
            var tokenRawProfileTwo = responsePayload["profiles"][1]["profile"];

            var profileTokenString = tokenRawProfileOne.ToString();
            var profileDataPacket = Convert.FromBase64String(profileTokenString);
            // Take keeps the whole packet when it is shorter than 1408 bytes, so the length is not
            // guaranteed.
            DefaultProfileData = profileDataPacket.Take(1408)
                .ToArray();

            // Static, so every client instance writes the same shared value.
            Profile.pDefaultData = DefaultProfileData;

            var currentActivedProfileString = tokenRawProfileTwo.ToString();
            var currentActivedProfilePacket = Convert.FromBase64String(currentActivedProfileString);

            // Slot number of the profile the device is running. It is compared with the stored
            // ProfileType values below.
            var profileType = currentActivedProfilePacket[396];

            profileid_list.Clear();

            ProfileRaw kg837urjpProfileBinaryModel = null;
            // When no profile has ever been marked active, the scan is skipped and
            // kg837urjpProfileBinaryModel stays null, which leads to the branch below that stores
            // the device's own packet.
            if (CurrentConfiguration.ActivedProfile != null)
            {
                foreach (var elem in ProfilesCollection.FindAll())
                {
                    profileid_list.Add(elem.Id);
                    profileType_list.Add(elem.ProfileType);
                }

                // The byte is widened to int for the search. For example, if the device reports 2
                // and the stored types are [1, 2, 3], id is 1 and the second record becomes
                // active. If no record has type 2, the first record is used.
                var id = profileType_list.IndexOf(profileType);
                if (id < 0)
                    id = 0;
                kg837urjpProfileBinaryModel = ProfilesCollection.FindById(profileid_list[id]);

                CurrentConfiguration.ActivedProfile = kg837urjpProfileBinaryModel.Id;

                CurrentConfiguration.Updata();
            }

            // Reached only when ActivedProfile was null. The device's current packet is stored as
            // "Profile 1" with slot 1. Because the data came from the device, nothing is sent
            // back.
            if (kg837urjpProfileBinaryModel == null)
            {
                Logger.Error("KG837URJP database is broken");
                kg837urjpProfileBinaryModel =
                    new ProfileRaw
                    {
                        ProfileName = $"{Legion.Haller.Internationalization.FindString("Legion.Profile")} 1",
                        ProfileType = 1,
                        ProfileRawPacket = currentActivedProfilePacket
                    };
                // Insert fills in the new record's Id, which the next line reads.
                ProfilesCollection.Insert(kg837urjpProfileBinaryModel);
                CurrentConfiguration.ActivedProfile = kg837urjpProfileBinaryModel.Id;
                CurrentConfiguration.Updata();
            }
            else
            {
                // SynProfileData sends nothing when the stored packet already matches the device's
                // packet after normalization.
                if (ChenckProfileType())
                    SynProfileData(kg837urjpProfileBinaryModel.ProfileRawPacket, currentActivedProfilePacket);
            }

            IRoutableDeviceProfile CurrentProfile = null;
            // Adds records until there are three. For example, with one stored profile the loop
            // runs twice and creates "Profile 2" with type 2 and "Profile 3" with type 3. With
            // three or more, it does not run. Every added record gets the same DefaultProfileData
            // array.
            const int MAXPROFILECOUNT = 3;
            var profile_count = ProfilesCollection.Count();
            for (var i = 0; i < (MAXPROFILECOUNT - profile_count); i++)
            {
                kg837urjpProfileBinaryModel =
                    new ProfileRaw
                    {
                        ProfileName = Legion.Haller.Internationalization.FindString("Legion.Profile") + " " +
                                      (profile_count + i + 1).ToString(),
                        ProfileType = profile_count + i + 1,
                        ProfileRawPacket = DefaultProfileData
                    };

                ProfilesCollection.Insert(kg837urjpProfileBinaryModel);
                CurrentConfiguration.Updata();
            }

            // The lists are rebuilt in collection order, and each item is added to
            // DeviceViewModel.Profiles in that same order. The profile_index handler relies on
            // this when it uses a list index to read DeviceViewModel.Profiles.
            profileid_list.Clear();
            profileType_list.Clear();
            foreach (var elem in ProfilesCollection.FindAll())
            {
                BaseModel.EnableOpeartion(ProfilesCollection, elem);
                var item = new DeviceProfileItemViewModel(this, new ProfileViewModel(elem, this, Device), elem.ProfileName, elem.ProfileType, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand,
                    DeviceViewModel.RenameProfileCommand, DeviceViewModel.ChangeProfile1Command, DeviceViewModel.ChangeProfile2Command, DeviceViewModel.ChangeProfile3Command);

                profileid_list.Add(elem.Id);
                profileType_list.Add(elem.ProfileType);
                // CurrentProfile stays null if no stored record has the active Id.
                if (elem.Id == CurrentConfiguration.ActivedProfile)
                    CurrentProfile = item;

                // The bound collection is changed through RxApp.MainThreadScheduler, so the change
                // runs on the UI thread.
                RxApp.MainThreadScheduler.Schedule(() => { DeviceViewModel.Profiles.Add(item); });
            }

            SetCurrentProfile(CurrentProfile);

            // Reads the game mode flag at offset 384, only when the packet is long enough. A value
            // of 0 or 1 turns into a synthetic key press through SyncGameMode. Any other value is
            // ignored.
            var package_len = 384;
            if (currentActivedProfilePacket.Length > package_len)
            {
                var gamemodel_type = currentActivedProfilePacket[package_len].ToString();
                switch (gamemodel_type)
                {
                    case "0":
                        SyncGameMode("224");
                        break;
                    case "1":
                        SyncGameMode("225");
                        break;
                }
            }
        }

        /// <summary>
        /// Sends row_data to the device split into two messages. When fw_data is given, the method
        /// first checks for a match and returns without sending if there is one. row_data must hold
        /// at least 1408 bytes, or Array.Copy throws.
        /// </summary>
        private void SynProfileData(byte[] row_data, byte[] fw_data)
        {
            if (fw_data != null)
            {
                var check_data = new byte[1408];
                Array.Copy(row_data, 0, check_data, 0, check_data.Length);

                // In bytes 704..1087 of the copy, a stored 0xff counts as the device's 0x28, so
                // those bytes do not cause a resend. SequenceEqual also needs fw_data to be
                // exactly 1408 bytes long; any other length always leads to a send.
                for (var i = 704;
                    i < 1088;
                    i++)
                    if (check_data[i] == 0xff)
                        check_data[i] = 0x28;

                if (check_data.SequenceEqual(fw_data)) return;
            }

            // The 1408 bytes are split as follows. Bytes 0..703 go to temp_data[0..703]. Bytes
            // 704..1087 (384 bytes) go into temp_data_top_64. Bytes 1088..1407 (320 bytes) go to
            // temp_data[704..1023], which fills temp_data's 1024 bytes exactly.
            var package_len = 1408;
            var in_dx = new byte[package_len];
            Array.Copy(row_data, 0, in_dx, 0, package_len);

            var temp_data = new byte[1024];
            var package_2048 = 704;
            Array.Copy(in_dx, 0, temp_data, 0, package_2048);

            var package_top_64 = 384;
            var temp_data_top_64 = new byte[package_top_64];
            Array.Copy(in_dx, package_2048, temp_data_top_64, 0, package_top_64);

            var package_bottom_63 = 320;
            var temp_data_bottom_63 = new byte[package_bottom_63];
            Array.Copy(in_dx, package_2048 + package_top_64, temp_data_bottom_63, 0, package_bottom_63);

            Array.Copy(temp_data_bottom_63, 0, temp_data, package_2048, package_bottom_63);

            // Newtonsoft writes a byte[] value as a Base64 string, so both payloads carry Base64
            // text.
            var payload = new JObject(new JProperty("profile_packet", temp_data));

            var Client = Locator.Current.GetService<IDeamonClient>();
            // The main block goes first with timeout value 50, and the 384-byte section follows on
            // write_data with 100.
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg837urjp/send_profile",
                Session = Device.Session,
                Content = payload
            }, 50);

            payload = new JObject(new JProperty("data", temp_data_top_64));
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg837urjp/write_data",
                Method = (int)Verb.Post,
                Session = Device.Session,
                Content = payload
            }, 100);
        }

        /// <summary>
        /// Used after a sync. Both setting the profile and the ProfileLoadded notice run together
        /// on the UI thread.
        /// </summary>
        private void SetCurrentProfile(IRoutableDeviceProfile p)
        {
            RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.SetCurrentProfile(p);
                    DeviceViewModel.ProfileLoadded();
                }
            );
        }

        /// <summary>
        /// Used when the device itself switched profiles. It calls SetCurrentProfileView rather
        /// than SetCurrentProfile.
        /// </summary>
        private void SetCurrentProfileView(IRoutableDeviceProfile p)
        {
            RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.SetCurrentProfileView(p);
                    DeviceViewModel.ProfileLoadded();
                }
            );
        }

        /// <summary>
        /// Dispatches on response.Path. Paths not listed here are ignored.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            switch (response.Path)
            {
                case "/kg837urjp/sync":
                    // Any failure while handling the sync reply is reported on the global
                    // MessageBus as "OnDeviceRemove" with this device's session, not on the
                    // client's Bus.
                    try
                    {
                        ProcessProfile(response);
                    }
                    catch (Exception e)
                    {
                        MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                    }

                    break;
                // The key packet is read as little-endian UInt16 values: one leading value that is
                // skipped, then 31 key slots, where 0 means an empty slot. A packet shorter than
                // 64 bytes throws EndOfStreamException here, and this case has no catch.
                case "/kg837urjp/event/key":
                    var payload = response.Content as JObject;
                    using (
                        var reader =
                            new BinaryReader(new MemoryStream(
                                Convert.FromBase64String(payload["key_packet"].ToString())))
                    )
                    {
                        reader.ReadUInt16();

                        var cur_pressed = new HashSet<ushort>();
                        for (var i = 0; i < 31; i++)
                        {
                            var key = reader.ReadUInt16();
                            if (key != 0)
                                cur_pressed.Add(key);
                        }

                        // Compares the current keys with the previous ones. For example, with
                        // previous {A, B} and current {B, C}, pressed is {C} and released is {A}.
                        // Both messages are sent on every event, even when a set is empty, and
                        // presses are sent before releases.
                        var pressed = new HashSet<ushort>(cur_pressed);
                        pressed.ExceptWith(CurrentKeyQueue);
                        KeyPressed(pressed);

                        var resessd = new HashSet<ushort>(CurrentKeyQueue);
                        resessd.ExceptWith(cur_pressed);
                        KeyReleased(resessd);

                        // The new set replaces the old one, so the next event is compared against
                        // this one.
                        CurrentKeyQueue = cur_pressed;
                    }

                    break;
                case "/kg837urjp/event/light":
                    var fw_light_payload = response.Content as JObject;
                    var light_packet = Convert.FromBase64String(fw_light_payload["lighteffect_packet"].ToString());
                    var light_reader = new BinaryReader(new MemoryStream(light_packet));
                    var light_reader2 = new BinaryReader(new MemoryStream(light_packet));
                    // Lighting parses the packet with the device's lighting matrix, and its effect
                    // and colour then drive the view.
                    var Lighting = new Lighting(light_reader, KG837URJPExtra.GetDeviceMatrixOfLighting(Device), Device);
                    var color_get = Lighting.GetEffect();

                    // Set before the view is updated, so the single lighting write that follows is
                    // dropped instead of being sent back. It is set to 1 rather than incremented,
                    // so two device events in a row still drop only one write.
                    isLight_Change_Syc = 1;
                    var current_color = Lighting.GetColor(color_get, true);
                    Lighting.SetPrimaryColor(color_get, current_color, Lighting.UsbBackLight);
                    ProfileView.SetLightingEffect(color_get);
                    break;
                // The device reports its slot number, and profileType_list turns it into a list
                // index. The handler stops if the active profile is unknown, if no profile has
                // that slot, or if that profile is already active. For example, with types [1, 2,
                // 3], active index 0 and a report of 3, the third entry of
                // DeviceViewModel.Profiles is shown.
                case "/kg837urjp/event/profile_index":
                    var fw_payload_index = response.Content as JObject;

                    var config_index = profileid_list.IndexOf(CurrentConfiguration.ActivedProfile);
                    if (config_index < 0)
                        break;

                    // Convert.ToInt16 throws on a non-numeric value, and this case has no catch.
                    int setindex = Convert.ToInt16(fw_payload_index["current_index"].ToString());

                    setindex = profileType_list.IndexOf(setindex);

                    if (setindex < 0)
                        break;

                    profileIndex = setindex;
                    if (config_index == setindex)
                        break;
                    var setprofile = DeviceViewModel.Profiles[setindex];

                    SetCurrentProfileView(setprofile);

                    break;
                // The value is passed on as text and parsed as hexadecimal in SyncGameMode.
                case "/kg837urjp/event/gamemode":
                    var fw_payload_gamemode = response.Content as JObject;
                    var payload1 = fw_payload_gamemode["current_gamemode"].ToString();

                    SyncGameMode(payload1);
                    break;

                // The serial is decoded and re-encoded, so the INI file always gets a normalized
                // Base64 string. If setting.ini is missing from the user path, it is first copied
                // there from the application folder.
                case "/kg837urjp/get_sn":
                    var content = response.Content as JObject;
                    var snpacket = Convert.FromBase64String(content["sn_packet"].ToString());

                    var get_sn = Convert.ToBase64String(snpacket);

                    var builder = new StringBuilder(0xff);
                    var str = "setting.ini";
                    var current_path = CommonPath.GetFilePath(str, null);
                    if (!File.Exists(current_path))
                    {
                        var fileInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + str);
                        fileInfo.CopyTo(current_path, true);
                        CommonPath.GetFilePath(str, null);
                    }

                    // When the first byte is 0xff or 0x00, a stored MES_SN (if any) is decoded and
                    // written to the device. Any other first byte makes the device's serial
                    // overwrite the INI entry. An empty packet throws on the index.
                    if (snpacket[0] == 0xff || snpacket[0] == 0x00)
                    {
                        GetPrivateProfileString("KG837URJP", "MES_SN", "", builder, 0xff, current_path);
                        var s_sn = builder.ToString();

                        if (!string.IsNullOrEmpty(s_sn))
                        {
                            var by = Convert.FromBase64String(s_sn);

                            SetMES_SN(by);
                        }
                    }
                    else
                    {
                        WritePrivateProfileString("KG837URJP", "MES_SN", get_sn, current_path);
                    }

                    break;
            }
        }

        /// <summary>
        /// Raises a synthetic press of two hexadecimal codes, "010C" and key_packet, through the
        /// same OnKeyPressedEvent as real keys. For example, "224" becomes 0x0224. No release is
        /// sent, and CurrentKeyQueue is left alone. A non-hexadecimal string throws
        /// FormatException.
        /// </summary>
        private void SyncGameMode(string key_packet)
        {
            var pressed = new HashSet<ushort>(new HashSet<ushort>
            {
                Convert.ToUInt16("010C", 16),
                Convert.ToUInt16(key_packet, 16)
            });
            KeyPressed(pressed);
        }

        /// <summary>
        /// Tags the released codes with the currently selected profile before publishing them.
        /// </summary>
        private void KeyReleased(HashSet<ushort> released)
        {
            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), released), "OnKeyReleaseEvent");
        }

        /// <summary>
        /// Tags the pressed codes with the currently selected profile before publishing them.
        /// </summary>
        private void KeyPressed(HashSet<ushort> pressed)
        {
            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), pressed), "OnKeyPressedEvent");
        }

        /// <summary>
        /// There are two paths. For a device path containing the given id string, profiles are
        /// built from the database with no device sync. Any other device gets a sync request with
        /// profileId -1, and the reply is handled by ProcessProfile.
        /// </summary>
        public override void OnDeviceConnected()
        {
            var client = Locator.Current.GetService<IDeamonClient>();

            var request = new JObject(new JProperty("profileId", -1));

            if (Device.DevicePath.Contains("vid_056e&pid_10c2"))
            {
                // Runs when no profile is marked active or the marked one no longer exists. In
                // that case the built-in packet is stored as "Profile 1" and made active.
                if (CurrentConfiguration.ActivedProfile == null ||
                    ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile) == null)
                {
                    var currentActivedProfilePacket = // default profile ,Copy to device
                        Convert.FromBase64String(
                            "EgEFKikA//86ADsAPAA9AD4APwBAAEEAQgBDAEQARQD//////////////////zUAHgAfACAAIQAiACMAJAAlABICBSomACcALQAuAIkAKgBGAP////////////8rABQAGgAIABUAFwAcABgADAASABMALwAwAP////9MAP////8SAwUq////////OQAEABYABwAJAAoACwANAA4ADwAzADQAMgAoAP//SwD/////////////4Qj//x0AGwAGABkAEgQFKgUAEQAQADYANwA4AIcA5QhSAE4A/////////////+AI4wjiCIsA/////ywALAD//4oA5gj8DOQIUABRABIFBSpPAP////////////8AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAUAQQJAQAAAAAAAAAAAAAA////AP8AAAAA/wAAAAD/AP//AAD/AP8AAP//AAAAAAAAAAAAAAAAAAAAAAAAAAAAFQABAAAAAAAAAAABAQAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAABwBBDz///////////////////////////////////////////////////////////////////////////////8cAgQ8////////////////////////////////////////////////////////////////////////////////HAMEPP///////////////////////////////////////////////////////////////////////////////xwEBDz///////////////////////////////////////////////////////////////////////////////8ZAQMqAf8BAQEBAQEBAQEBAQH/////////AQEBAQEBAQEBAQEBAQEBAf//////AAAAAAAAAAAAAAAAAAAAAAAAGQIDKgEBAQEBAQEBAQEBAQH//wH//////wEBAQEBAQEBAQEBAQEB/wH//////wAAAAAAAAAAAAAAAAAAAAAAABkDAxUB/wEBAQEBAQEBAQEBAQEB//////8AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAaAQMqAf8BAQEBAQEBAQEBAQH/////////AQEBAQEBAQEBAQEBAQEBAf//////AAAAAAAAAAAAAAAAAAAAAAAAGgIDKgEBAQEBAQEBAQEBAQH//wH//////wEBAQEBAQEBAQEBAQEB/wH//////wAAAAAAAAAAAAAAAAAAAAAAABoDAxUB/wEBAQEBAQEBAQEBAQEB//////8AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAfAQUqKQD//zoCOwI8Aj0APgA/AEAAQQAFDAQGAgYDBv//////////////////NQAeAB8AIAAhACIAIwAkACUAHwIFKiYAJwAtAC4ARwBIAEkA/////////////ysAFAAaAAgAFQAXABwAGAAMABIAEwAvADAA/////0wA/////x8DBSr///////85AAQAFgAHAAkACgALAA0ADgAPADMANAAyACgA//9LAP/////////////hCP//HQAbAAYAGQAfBAUqBQARABAANgA3ADgAhwDlCEsATgD/////////////4AjjCOIIiwD/////AQwBDP//igDmCPwM5AhKAE4AHwUFKk0A/////////////wAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA==");
                    // In this path DefaultProfileData is set only when the built-in packet is
                    // used. With an existing active profile, it keeps whatever value it had
                    // before.
                    DefaultProfileData =
                        currentActivedProfilePacket.Take(1408)
                            .ToArray();

                    Profile.pDefaultData = DefaultProfileData;

                    var kg837urjpProfileBinaryModel =
                        new ProfileRaw
                        {
                            ProfileName = $"{Legion.Haller.Internationalization.FindString("Legion.Profile")} 1",
                            ProfileRawPacket = currentActivedProfilePacket
                        };
                    ProfilesCollection.Insert(kg837urjpProfileBinaryModel);
                    CurrentConfiguration.ActivedProfile = kg837urjpProfileBinaryModel.Id;
                    CurrentConfiguration.Updata();
                }

                // Same rebuild as in ProcessProfile, but with no top-up to three profiles and
                // nothing sent to the device.
                IRoutableDeviceProfile CurrentProfile = null;
                profileid_list.Clear();
                profileType_list.Clear();
                foreach (var elem in ProfilesCollection.FindAll())
                {
                    BaseModel.EnableOpeartion(ProfilesCollection, elem);
                    var item = new DeviceProfileItemViewModel(this, new ProfileViewModel(elem, this, Device), elem.ProfileName, elem.ProfileType, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand,
                        DeviceViewModel.RenameProfileCommand, DeviceViewModel.ChangeProfile1Command, DeviceViewModel.ChangeProfile2Command, DeviceViewModel.ChangeProfile3Command);

                    if (elem.Id == CurrentConfiguration.ActivedProfile) CurrentProfile = item;
                    profileid_list.Add(elem.Id);
                    profileType_list.Add(elem.ProfileType);

                    RxApp.MainThreadScheduler.Schedule(() => { DeviceViewModel.Profiles.Add(item); });
                }

                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.SetCurrentProfile(CurrentProfile);
                    DeviceViewModel.ProfileLoadded();
                });
            }
            else
            {
                // This request gets no status handling. The reply comes back through OnMessage on
                // the "/kg837urjp/sync" path.
                client.SendMessageWithoutStatus(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg837urjp/sync",
                    Method = (int)Verb.Sync,
                    Session = Device.Session,
                    Content = request
                });
            }
        }

        /// <summary>
        /// Ends every bus subscription made in the constructor and drops the
        /// ActiveDeviceButtonAction registrations keyed by this device's path. The database and
        /// configuration registrations in Splat stay.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            Disposables.Dispose();

            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>($"{Device.DevicePath}");
        }

        /// <summary>
        /// Local data is removed first: all profiles, the configuration record, the macros and the
        /// colour database file. The device is asked to restore only after that, so a failed
        /// request still leaves local data cleared. File.Delete does nothing when the file is
        /// absent.
        /// </summary>
        public override void RestoreToFactory()
        {
            ProfilesCollection.DeleteMany(_ => true);
            CurrentConfiguration.Delete();
            CurrentMacroManager.Restory();

            var filepath = CommonPath.GetFilePath("legion_user_KG837URJP_color.db");
            File.Delete(filepath);

            var Client = Locator.Current.GetService<IDeamonClient>();

            var payload = new JObject();
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg837urjp/restore_factory",
                Method = (int)Verb.Post,
                Session = Device.Session,
                Content = payload
            }, 1000);
        }

        /// <summary>
        /// Relative URI to the icon under the module's Media folder.
        /// </summary>
        public override ImageSource GetDeviceIcon()
        {
            return new BitmapImage(new Uri("\\Module\\KG837URJP\\Media\\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Builds the per-key context menu. When layoutType equals the Fn action's Name, every
        /// command publishes on "ChangeKeyAction_Fn" instead of "ChangeKeyAction", and the
        /// constructor forwards these as ProfileChangeKeyAction_Fn. Each command also calls
        /// SetButtonClick after sending.
        /// </summary>
        public ObservableCollection<Control> GenerateKeyActionContextMenu_Fn(IDeviceButtonAction deviceButtonAction,string layoutType)
        {
            var strSend = "ChangeKeyAction";

            if (layoutType == Protocol.Layout.Mutation.KeyboardActionTable.Fn.Name)
            {
                strSend = $"{strSend}_{layoutType}";
            }
            var basicCommand = ReactiveCommand.Create<(IDeviceButtonAction, IBareButtonAction), Unit>(
                   (param) =>
                   {
                       Bus.SendMessage(param,$"{strSend}");
                       ProfileView.SetButtonClick();
                       return Unit.Default;
                   }
               );

            // Puts the button back to its DefaultAction.
            var basicCommand1 = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                  (param) =>
                  {
                      Bus.SendMessage((param, param.DefaultAction), $"{strSend}");
                      ProfileView.SetButtonClick();
                      return Unit.Default;
                  }
              );

            // Each of the following commands binds the button to one fixed action from
            // KeyboardActionTable.
            var basicCommand2 = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param,
                            Protocol.Layout.Mutation.KeyboardActionTable.Disable),
                            $"{strSend}");
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                }
            );

            var basicCommand3 = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param,
                            Protocol.Layout.Mutation.KeyboardActionTable.LightingNoOff),
                           $"{strSend}");
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                }
            );
            var basicCommand4 = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param,
                            Protocol.Layout.Mutation.KeyboardActionTable.LightingSwitch),
                           $"{strSend}");
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                }
            );

            ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param,
                            Protocol.Layout.Mutation.KeyboardActionTable.Change),
                                $"{strSend}");
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                }
            );

            ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param,
                            Protocol.Layout.Mutation.KeyboardActionTable.NoChange),
                                $"{strSend}");
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                }
            );

            ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param,
                            Protocol.Layout.Mutation.KeyboardActionTable.GetKeyMatrixAction(new byte[] { 0x88, 0 })),
                                $"{strSend}");
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                }
            );

            ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param,
                            Protocol.Layout.Mutation.KeyboardActionTable.GetKeyMatrixAction(new byte[] { 0x65, 0 })),
                               $"{strSend}");
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                }
            );

            var basicCommand5 = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param,
                            Protocol.Layout.Mutation.KeyboardActionTable.GameModeNoOff),
                                 $"{strSend}");
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                }
            );

            var basicCommand6 = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    Bus.SendMessage((param,
                            Protocol.Layout.Mutation.KeyboardActionTable.Fn),
                                $"{strSend}");
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                }
            );

            // Opens the key-binding dialog as a modal window. A message is sent only when the
            // dialog returns true, an action was chosen, and the chosen name differs from the
            // current action's name. Choosing the key already bound therefore sends nothing.
            var command = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    var window = new BindKeyWindow_Menu(Disposables, layoutType);
                    window.Owner = Application.Current.MainWindow;
                    window.deviceModule = SupportedDeviceModule();
                    window.ShowDialog();

                    if (window.DialogResult == true && window.mKBAction != null &&
                        window.TextKeyName.Text != param.CurrentAction.Name)
                        Bus.SendMessage((param, (IBareButtonAction)window.mKBAction),
                                $"{strSend}");
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                }
            );

            // Opens the rapid-trigger dialog. param2 is the key's index in US86LayoutTrigger,
            // which selects the per-key trigger and reset points and the key's current extra
            // actions. p1 and p2 are the profile-wide points. ActivedProfile returns null when no
            // stored record has the active Id, and the next lines then throw.
            var command2 = ReactiveCommand.Create<IDeviceButtonAction, Unit>(
                (param) =>
                {
                    var activeProfile = ActivedProfile();

                    var param2 = Protocol.Layout.Mutation.US86LayoutTrigger.GetKeyMatrixRaw((KBBaseAction)param.DefaultAction);
               
                    var point1 = activeProfile.GetPointData(activeProfile.Action_TriggerPoint1_All[param2]);
                    var point2 = activeProfile.GetPointData(activeProfile.Action_ResetPoint_All[param2]);
                    var b1 = activeProfile.GetActionKey_Curr(param2); 
                    byte[] b2 = null;

                    var param2bytes = Protocol.Layout.Mutation.KeyboardActionTable.GetKeyMatrixRaw(param.CurrentAction);
                    var p1 = activeProfile.GetPointData(activeProfile.TriggerPoint1);
                    var p2 = activeProfile.GetPointData(activeProfile.ResetPoint);

                    // The second key set is loaded only when the key has no current action set and
                    // byte 1 of the current action's matrix bytes is 0x0E.
                    if (b1 == null && param2bytes[1] == 0x0E)
                    {
                        b2 = activeProfile.GetKeySet_Two(param2bytes[0]);
                    }

                    var window = new TriggerPointWindow(Disposables, param,
                        point1, point2, b1, p1, p2, b2, Device.ModelName);
                    window.Owner = Application.Current.MainWindow;
                    window.ShowDialog();

                    if (window.DialogResult == true)
                    {
                        var data_1 = window.rb_KeyStr1;
                        var data_2 = window.rb_KeyStr2;
                        var data_3 = window.rb_KeyStr3;

                        var KeyEnd1 = window.rb_KeyEnd1;
                        var KeyEnd2 = window.rb_KeyEnd2;
                        var KeyEnd3 = window.rb_KeyEnd3;

                        var key2 = window.r_Key2_Change;

                        var TriggerPoint1 = window.r_TriggerPoint1;
                        var TriggerPoint_Change = window.r_Trigger_Change;
                        var ResetPoint = window.r_ResetPoint;
                        var ResetPoint_Change = window.r_ResetPoint_Change;

                        // Item order must match the ChangeKeyTrigger listener in the constructor,
                        // which copies the items by position.
                        Bus.SendMessage((param, param2, data_1, data_2, data_3, KeyEnd1, KeyEnd2, KeyEnd3, key2, TriggerPoint1,
                            TriggerPoint_Change, ResetPoint, ResetPoint_Change
                        ), "ChangeKeyTrigger");
                    }
                    ProfileView.SetButtonClick();
                    return Unit.Default;
                }
            );

            // The order is relied on: index 0 is the rapid-trigger item, and the RemoveAt calls
            // below count from it.
            var actionContextMenuItems = new ObservableCollection<Control>
            {
                {MenuUtility.Create_RapidTrigger(Legion.Haller.Internationalization.FindString("sytemex.Keyboard.RapidTrigger"),deviceButtonAction, deviceButtonAction.CurrentAction.Name, Galbetor.UI.KeyLayout.KeyLayoutButtonView_KB.GetKeyRT_Count(),command2)},
                {MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Profile"), LoadProfile(deviceButtonAction,basicCommand))},
                {MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction,basicCommand))},
                {MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Keyboard.BindKey"),deviceButtonAction, command)},
                {MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Mouse"),LoadMouse(deviceButtonAction,basicCommand))},
                {MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Keyboard.GameModeNoOff"),deviceButtonAction, basicCommand5)},
                {MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Keyboard.FnKey"),deviceButtonAction, basicCommand6)},
                {MenuUtility.CreateSubmenu("IME",LoadImeOnOff(deviceButtonAction,basicCommand))},
                {MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Mouse.LightingNoOff"),deviceButtonAction,basicCommand3)},
                {MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Mouse.LightingSwitch"),deviceButtonAction,basicCommand4)},
                {MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Action.Disable"),deviceButtonAction,basicCommand2)},
                {MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.RestoreToDefault"),deviceButtonAction,basicCommand1)}
            };

            // Indices shift after the first removal. Once index 0 (rapid trigger) is gone, the
            // list reads Profile, Media, BindKey, Mouse, GameModeNoOff, FnKey, so RemoveAt(5)
            // drops the FnKey item. Reordering the list above would change what gets removed.
            if(layoutType == Protocol.Layout.Mutation.KeyboardActionTable.Fn.Name)
            {
                actionContextMenuItems.RemoveAt(0);
                actionContextMenuItems.RemoveAt(5);
            }

            // Uses the table's matrix bytes for the default action and falls back to the raw
            // Scancode when there are none. The fallback cast throws if the default action is not
            // a KBBaseAction.
            var data = Protocol.Layout.Mutation.KeyboardActionTable.GetKeyMatrixRaw(deviceButtonAction.DefaultAction);

            if (data == null)
            {
                data = ((KBBaseAction)deviceButtonAction.DefaultAction).Scancode;
            }

            // The pairs {0x06,0x06}, {0x07,0x06} and {0x08,0x06} are the byte pairs the US86
            // layout table labels Mute, VolumeUp and VolumeDown. On the normal layer they lose the
            // rapid-trigger item. On the Fn layer that item is already gone.
            if (data.Length == 2)
            {
                if (data[0] == 0x06 || data[0] == 0x07 || data[0] == 0x08)
                {
                    if(data[1] == 0x06)
                        if (layoutType != Protocol.Layout.Mutation.KeyboardActionTable.Fn.Name)
                                    actionContextMenuItems.RemoveAt(0);
                }
            }
            return actionContextMenuItems;
        }

        /// <summary>
        /// Always empty; the menu comes from GenerateKeyActionContextMenu_Fn.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            return new ObservableCollection<Control>();
        }

        /// <summary>
        /// Only profiles backed by a ProfileViewModel are renamed, and the new name is saved with
        /// Updata.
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
        /// The new profile gets slot 0, so ChenckProfileType and WriteCurrentProfileToDevice leave
        /// the device alone until ChangeProfile assigns slot 1..3. The packet field holds the
        /// DefaultProfileData array reference, not a copy. The lists get the new Id and type
        /// appended.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            var elem =
                new ProfileRaw
                {
                    ProfileName = name,
                    ProfileType = 0,
                    ProfileRawPacket = DefaultProfileData
                };

            BaseModel.EnableOpeartion(ProfilesCollection, elem);
            elem.Upsert();
            var profile = new DeviceProfileItemViewModel(this, new ProfileViewModel(elem, this, Device),
                name,
                0,
                DeviceViewModel.SelectProfileCommand,
                DeviceViewModel.DeleteProfileCommand,
                DeviceViewModel.RenameProfileCommand,
                DeviceViewModel.ChangeProfile1Command,
                DeviceViewModel.ChangeProfile2Command,
                DeviceViewModel.ChangeProfile3Command
            );

            profileid_list.Add(elem.Id);
            profileType_list.Add(elem.ProfileType);

            return profile;
        }

        /// <summary>
        /// The active Id is saved for any profile. The device gets a set_current_profile_index
        /// message and then the full packet only for slots 1..3. Passing null as fw_data skips the
        /// comparison, so the packet is always sent.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel model)
            {
                var client = Locator.Current.GetService<IDeamonClient>();
                CurrentConfiguration.ActivedProfile = model.ProfileRaw.Id;
                CurrentConfiguration.Upsert();
                var t = profile.ProfileType;
                if (t <= 0 || t > 3)
                    return;
                var payload = new JObject(new JProperty("current_profile_index", t));
                client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg837urjp/set_current_profile_index",
                    Method = (int)Verb.Post,
                    Session = Device.Session,
                    Content = payload
                }, 1000);

                SynProfileData(model.ProfileRaw.ProfileRawPacket, null);
            }
        }

        /// <summary>
        /// The profile must be in profileid_list, since IndexOf returns -1 otherwise and
        /// RemoveAt(-1) throws. If the deleted profile was selected, the first other entry in
        /// Profiles becomes current and is written to the device.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel model)
            {
                var id = profileid_list.IndexOf(model.ProfileRaw.Id);
                profileid_list.RemoveAt(id);
                profileType_list.RemoveAt(id);
                model.ProfileRaw.Delete();
            }

            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var n = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(n);
                WriteCurrentProfileToDevice(n);
            }
        }

        /// <summary>
        /// With change set, the slot number goes to that profile and nothing is sent. Without
        /// change, the slot goes to current, which is then written to the device. In both cases
        /// profileType_list is updated only when the Id is in profileid_list.
        /// </summary>
        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {
            if (change != null)
            {
                if (change.Detail is ProfileViewModel defer)
                {
                    defer.ProfileRaw.ProfileType = num;
                    defer.ProfileRaw.Updata();
                    if (profileid_list.IndexOf(defer.ProfileRaw.Id) >= 0)
                        profileType_list[profileid_list.IndexOf(defer.ProfileRaw.Id)] = num;
                }
            }
            else
            {
                if (current != null)
                    if (current.Detail is ProfileViewModel defer)
                    {
                        defer.ProfileRaw.ProfileType = num;
                        defer.ProfileRaw.Updata();
                        if (profileid_list.IndexOf(defer.ProfileRaw.Id) >= 0)
                            profileType_list[profileid_list.IndexOf(defer.ProfileRaw.Id)] = num;
                    }

                WriteCurrentProfileToDevice(current);
            }
        }

        /// <summary>
        /// Scans all stored profiles and parses the packet of the one whose Id is active into a
        /// Protocol.Profile. The result is null when none matches.
        /// </summary>
        private Protocol.Profile ActivedProfile()
        {
            Protocol.Profile profile = null;
            foreach (var elem in ProfilesCollection.FindAll())
                if (elem.Id == CurrentConfiguration.ActivedProfile)
                {
                    var br = new BinaryReader(new MemoryStream(elem.ProfileRawPacket));

                    profile = new Protocol.Profile(this, br);
                }

            return profile;
        }

    }
}

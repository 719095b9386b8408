/*
 * Connects one KG839F keyboard to the app. It keeps that keyboard's profiles and a configuration
 * record in a LiteDB database shared per keyboard layout. It forwards settings edited in the UI to
 * the daemon client as "pipe-1.0" messages on /kg839f/ paths, and turns daemon events back into
 * key presses, releases and profile switches. The constructor opens the database, loads or creates
 * the Configuration record and subscribes to bus topics. Each write handler is gated by
 * ChenckProfileType, which needs the active profile to sit in hardware slot type 1 to 3. The
 * parallel lists profileid_list and profileType_list mirror each stored profile's id and type at
 * the same index and are read or updated by most methods. On connect, some devices build the
 * profile list straight from the database; others ask the device for its current slot, and the
 * reply event runs ProcessProfile to fill the lists, push the slot's packet and populate the view
 * model on the UI thread.
 */
using LiteDB;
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
using System.Threading;
using ReactiveUI;
using Splat;
using Galbetor.Database;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG839F.Protocol;
using Galbetor.Module.KG839F.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using Galbetor.Utility;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace Galbetor.Module.KG839F
{
    public class DeviceClient : BaseDeviceClient
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        public static int isLight_Change_Syc = 0;
        public static int isLight_Change_Syc2 = 0;
        /// <summary>
        /// Profile records of this layout's database, bound in LoadDatabase; every profile read,
        /// insert, update and delete in this class goes through it.
        /// </summary>
        private LiteDB.ILiteCollection<ProfileRaw> ProfilesCollection;
        /// <summary>
        /// Set from DefaultProfile.Raw in ProcessProfile. It is sent along with every forwarded
        /// key-action change and is the packet given to profiles created later.
        /// </summary>
        private byte[] DefaultProfileData;
        /// <summary>
        /// The single Configuration record whose ActivedProfile holds the id of the active profile;
        /// loaded or created in the constructor.
        /// </summary>
        private Configuration CurrentConfiguration;
        /// <summary>
        /// Database ids of the known profiles, parallel to profileType_list: the same index in both
        /// lists describes one profile.
        /// </summary>
        private List<ObjectId> profileid_list = new List<ObjectId>();
        /// <summary>
        /// Profile types parallel to profileid_list. Types 1 to 3 map to device slots 0 to 2; any
        /// other value, such as the 0 given by CreateProfile, is never written to the device.
        /// </summary>
        private List<int> profileType_list = new List<int>();
        /// <summary>
        /// List position of the profile whose type matches the slot last reported by a
        /// current_profileindex event.
        /// </summary>
        private int profileIndex;
        /// <summary>
        /// Key codes held down according to the last key event; the next event is diffed against it
        /// to find presses and releases.
        /// </summary>
        private HashSet<ushort> CurrentKeyQueue;
        /// <summary>
        /// Raw profile packet from the last /kg839f/get_profile message, stored as received.
        /// </summary>
        private byte[] defData;

        /// <summary>
        /// Win32 INI-file write, imported with ANSI (LPStr) marshalling for every string argument.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString([MarshalAs(UnmanagedType.LPStr)] string section, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] string val, [MarshalAs(UnmanagedType.LPStr)] string filePath);

        /// <summary>
        /// Win32 INI-file read; the value is copied into retVal, which must have room for size
        /// characters, and def is returned when the key is absent.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString([MarshalAs(UnmanagedType.LPStr)] string section, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] string def, StringBuilder retVal, int size, [MarshalAs(UnmanagedType.LPStr)] string filePath);

        /// <summary>
        /// Module identifier; it is also handed to the bind-key window in
        /// GenerateKeyActionContextMenu_Fn.
        /// </summary>
        public static string SupportedDeviceModule()
        {
            return "KG839F";
        }

        public static void InitDeviceClient()
        {
        }

        /// <summary>
        /// One LiteDatabase per keyboard layout, registered with Splat so every client of the same
        /// layout gets the same instance.
        /// </summary>
        protected LiteDatabase CurrentDatabase;

        /// <summary>
        /// Reuses a database already registered under the layout-aware name. Otherwise it registers
        /// a lazy singleton for a layout-specific file and resolves it at once, which opens the
        /// file. The constructor calls this first because the macro manager and the configuration
        /// lookup both read CurrentDatabase.
        /// </summary>
        protected void LoadDatabase()
        {
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG839FExtra.GetLayoutAwareableName(Device));
            if (CurrentDatabase == null)
            {
                string db_file = CommonPath.GetFilePath("sytemex_user_kg839f.db", KG839FExtra.GetKG839FKeyboardLayout(Device).ToString());
                Logger.Trace("KG839F database file at: {0}", (object)db_file);
                // The factory runs only on the first resolve, so later clients for the same layout
                // get this instance instead of opening the file again.
                Locator.CurrentMutable.RegisterLazySingleton<LiteDatabase>(() => new LiteDatabase(db_file), KG839FExtra.GetLayoutAwareableName(Device));
                CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG839FExtra.GetLayoutAwareableName(Device));
            }
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
        }

        /// <summary>
        /// Builds the media submenu: six entries, each invoking Command with the pair
        /// (deviceButtonAction, chosen action).
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<ValueTuple<IDeviceButtonAction, IBareButtonAction>, Unit> Command)
        {
            ObservableCollection<Control> media = new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PlayPause, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PrevTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.NextTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolUp, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolDown, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolMute, Command),
            };
            return media;
        }

        /// <summary>
        /// Builds the mouse submenu of seven button and wheel actions, all routed through Command.
        /// </summary>
        protected ObservableCollection<Control> LoadMouse(IDeviceButtonAction deviceButtonAction, ReactiveCommand<ValueTuple<IDeviceButtonAction, IBareButtonAction>, Unit> Command)
        {
            ObservableCollection<Control> mouse = new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseLeft, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseRight, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseMiddle, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Mouse4, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Mouse5, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseUp, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseDown, Command),
            };
            return mouse;
        }

        /// <summary>
        /// Builds the profile submenu: the three direct profile actions plus the cycling action.
        /// </summary>
        protected ObservableCollection<Control> LoadProfile(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            ObservableCollection<Control> mouse = new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Profile1, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Profile2, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Profile3, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.ProfileCycle, Command),
            };
            return mouse;
        }

        /// <summary>
        /// Builds the IME submenu with its on and off actions.
        /// </summary>
        protected ObservableCollection<Control> LoadImeOnOff(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            ObservableCollection<Control> ImeOnOff = new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.ImeOn, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.ImeOff, Command),
            };
            return ImeOnOff;
        }

        public override int ProfileCountLimitation => 268435455;

        /// <summary>
        /// Order matters: the database must be loaded before the macro manager and configuration
        /// collection below are created from it.
        /// </summary>
        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            LoadDatabase();
            CurrentKeyQueue = new HashSet<ushort>();
            // Macros are kept in the same per-layout database as the profiles.
            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<Galbetor.Database.Macro.MacroModel>(), true, true);
            NotifyKeyActionContextMenuChange();
            // Each layout has its own Configuration collection in the shared database, and only
            // its first record is used.
            ILiteCollection<Configuration> collection = CurrentDatabase.GetCollection<Configuration>("Configuration_" + KG839FExtra.GetKG839FKeyboardLayout(Device).ToString());
            CurrentConfiguration = collection.FindAll().FirstOrDefault<Configuration>();
            // A missing record is created, attached with EnableOpeartion and stored with Upsert.
            // An existing record is attached too, so later Updata and Upsert calls on it have a
            // collection to write to.
            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration();
                BaseModel.EnableOpeartion(collection, CurrentConfiguration);
                CurrentConfiguration.Upsert();
            }
            else
            {
                BaseModel.EnableOpeartion(collection, CurrentConfiguration);
            }
            // Exposes this configuration to other code through the locator under the layout-aware
            // name.
            Locator.CurrentMutable.RegisterLazySingleton(() => CurrentConfiguration, KG839FExtra.GetKG839FLayoutAwareableName(Device));

            // Re-sends a key-action change from the normal layer with the selected profile and the
            // default packet added, on the ProfileChangeKeyAction topic.
            Bus.Listen<(IDeviceButtonAction Key, IBareButtonAction NewAction)>("ChangeKeyAction")
                .Subscribe(param => { Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Key, param.NewAction, DefaultProfileData), "ProfileChangeKeyAction"); })
                .DisposeWith(Disposables);

            // Same as above for the Fn layer; menus built for the Fn layout publish on this "_Fn"
            // topic.
            Bus.Listen<(IDeviceButtonAction Key, IBareButtonAction NewAction)>("ChangeKeyAction_Fn")
                .Subscribe(param => { Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Key, param.NewAction, DefaultProfileData), "ProfileChangeKeyAction_Fn"); })
                .DisposeWith(Disposables);

            // Any ButtonFocusable message, whatever its payload, just calls SetButtonClick on the
            // profile view.
            Bus.Listen<string>("ButtonFocusable")
                .Subscribe(data => { ProfileView.SetButtonClick(); })
                .DisposeWith(Disposables);

            // Resolved once and captured by every handler below. Each handler wraps its payload in
            // a JObject and sends it with Method 1 and this device's session.
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            Bus.Listen<string>("WriteGameModePacket")
                .Subscribe(game_mode =>
                {
                    // Device writes are skipped unless the active profile sits in slot type 1 to
                    // 3.
                    if (!ChenckProfileType())
                    {
                        return;
                    }
                    JObject content = new JObject(new JProperty("game_mode", game_mode));
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg839f/game_mode",
                        Method = 1,
                        Session = Device.Session,
                        Content = content,
                    }, 1000);
                })
                .DisposeWith(Disposables);
            Bus.Listen<string>("WriteLightingPacket")
                .Subscribe(lignting =>
                {
                    if (!ChenckProfileType())
                    {
                        return;
                    }
                    JObject content = new JObject(new JProperty("lighting_data", lignting));
                    // Convert.FromBase64String throws FormatException for a string that is not
                    // valid Base64, so such a payload throws before any message is sent.
                    int length = Convert.FromBase64String(lignting).Length;

                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg839f/lighting",
                        Method = 1,
                        Session = Device.Session,
                        Content = content,
                    }, 1000);
                })
                .DisposeWith(Disposables);
            Bus.Listen<string>("WriteLightingExtend")
                .Subscribe(lignting =>
                {
                    JObject content = new JObject(new JProperty("lighting_extend_data", lignting));
                    // Here the Base64 decode runs before the profile-type check, so a malformed
                    // string throws even when no slot profile is active.
                    int length = Convert.FromBase64String(lignting).Length;
                    if (ChenckProfileType())
                    {
                        Client.SendMessage(new PrimitiveMessage
                        {
                            Schema = "pipe-1.0",
                            Path = "/kg839f/lighting_extend",
                            Method = 1,
                            Session = Device.Session,
                            Content = content,
                        }, 1000);
                    }
                })
                .DisposeWith(Disposables);
            Bus.Listen<string>("WriteLightSwitch")
                .Subscribe(light_switch =>
                {
                    if (!ChenckProfileType())
                    {
                        return;
                    }
                    JObject content = new JObject(new JProperty("light_switch_mode", light_switch));
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg839f/light_switch",
                        Method = 1,
                        Session = Device.Session,
                        Content = content,
                    }, 1000);
                })
                .DisposeWith(Disposables);
            Bus.Listen<(string matrix, int macroCount)>("WriteKeyMatrixPacket")
                .Subscribe(packet =>
                {
                    if (!ChenckProfileType())
                    {
                        return;
                    }
                    JObject content = new JObject(new JProperty("matrix", packet.matrix), new JProperty("macro_count", packet.macroCount));
                    // The timeout grows with the macro count: 120 + macroCount × 480. For example,
                    // 3 macros give 120 + 1440 = 1560; 0 macros give 120.
                    int timeout = 120 + packet.macroCount* 4* 120;
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg839f/key_matrix",
                        Method = 1,
                        Session = Device.Session,
                        Content = content,
                    }, timeout);
                })
                .DisposeWith(Disposables);
            Bus.Listen<(string act, int keyindex)> ("WriteActionPacket")
                .Subscribe(act =>
                {
                    if (!ChenckProfileType())
                    {
                        return;
                    }
                    // The active profile's hardware slot, 0 to 2 for types 1 to 3.
                    int profile_index = profileType_list[profileid_list.IndexOf(CurrentConfiguration.ActivedProfile)] - 1;
                    JObject content = new JObject(new JProperty("profile_index", profile_index),new JProperty("key_index", act.keyindex), new JProperty("key_data", act.act));
                    int timeout = 1000;
                    // Action strings longer than 64 characters get timeout 2000; for example, an
                    // 80-character string gets 2000 and a 40-character one keeps 1000.
                    if (act.act.Length> 64)
                    {
                        timeout = 2000;
                    }
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg839f/set_keyaction",
                        Method = 1,
                        Session = Device.Session,
                        Content = content,
                    }, timeout);
                })
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// Returns true only when the active profile's id is in profileid_list and its type at the
        /// same index is 1, 2 or 3. It returns false while the lists are empty, such as before
        /// ProcessProfile or OnDeviceConnected fill them, and false for a null or unknown
        /// ActivedProfile, since IndexOf then gives -1.
        /// </summary>
        private bool ChenckProfileType()
        {
            bool ret = true;
            int curindex = profileid_list.IndexOf(CurrentConfiguration.ActivedProfile);
            if (curindex < 0)
            {
                ret = false;
            }
            else
            {
                int currprofiletype = profileType_list[curindex];
                if (currprofiletype <= 0 || currprofiletype> 3)
                {
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Takes the device's 0-based slot number. It makes the stored profile of type slot+1
        /// active, sends its packet and the slot index to the device, tops the database up to three
        /// profiles, and rebuilds the lists and the UI profile items.
        /// </summary>
        protected void ProcessProfile(int CurrentProfileIndex)
        {
            profileid_list.Clear();
            DefaultProfileData = DefaultProfile.Raw;
            // Shares the default packet with the Profile class through its static field.
            Profile.pDefaultData = DefaultProfileData;
            ProfileRaw activeProfile = null;
            // Only runs when an active profile is already recorded; a fresh configuration falls
            // through to the repair branch below.
            if (CurrentConfiguration.ActivedProfile != null)
            {
                var ProfileIndex = 0;
                foreach (ProfileRaw profile in ProfilesCollection.FindAll())
                {
                    profileid_list.Add(profile.Id);
                    profileType_list.Add(profile.ProfileType);
                }
                // Example: slot 1 looks for type 2. If no profile has type 2, the first profile in
                // collection order becomes active.
                ProfileIndex = profileType_list.IndexOf(CurrentProfileIndex + 1);
                if (ProfileIndex < 0)
                    ProfileIndex = 0;
                activeProfile = ProfilesCollection.FindById(profileid_list[ProfileIndex]);
                CurrentConfiguration.ActivedProfile = activeProfile.Id;
                CurrentConfiguration.Updata();
                // Re-reads the profile by the id just saved, so activeProfile reflects the stored
                // record.
                activeProfile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
            }
            // No active profile could be found. A first profile of type 1 with the default packet
            // is inserted and made active; in this branch nothing is sent to the device.
            if (activeProfile == null)
            {
                Logger.Error("KG839F database is broken");
                activeProfile = new ProfileRaw
                {
                    ProfileName = $"{Legion.Haller.Internationalization.FindString("Legion.Profile")} 1",
                    ProfileType = 1,
                    ProfileRawPacket = DefaultProfile.Raw
                };
                ProfilesCollection.Insert(activeProfile);
                CurrentConfiguration.ActivedProfile = activeProfile.Id;
                CurrentConfiguration.Updata();
            }
            else if (ChenckProfileType())
            {
                // Only the first 639 bytes of the stored packet are sent; Array.Copy throws
                // ArgumentException if the stored packet is shorter.
                byte[] pData = new byte[639];
                Array.Copy(activeProfile.ProfileRawPacket, 0, pData, 0, 639);
                string rawString = Convert.ToBase64String(pData);

                JObject profilejObject = new JObject(
                                new JProperty("index", CurrentProfileIndex),
                                new JProperty("profile_packet", rawString)
                                );
                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg839f/send_profile",
                    Session = Device.Session,
                    Content = profilejObject,
                }, 1000);

                JObject jObject = new JObject(new JProperty("current_profileindex", CurrentProfileIndex));
                // After the packet, the device is told to switch to this slot, with a shorter
                // timeout of 100.
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg839f/set_curent_profileindex",
                    Method = 1,
                    Session = Device.Session,
                    Content = jObject,
                }, 100);


            }
            IRoutableDeviceProfile currentprofile_ui = null;
            int num_ProfilesCollection = ProfilesCollection.Count();
            // Tops the collection up to three profiles, typed and numbered from the current count.
            // With one stored profile, i runs 0 and 1, inserting profiles of type 2 and 3 named
            // with numbers 2 and 3; with three or more, nothing is added.
            for (int i = 0; i < (3 - num_ProfilesCollection); i++)
            {

                activeProfile = new ProfileRaw
                {
                    ProfileName = Legion.Haller.Internationalization.FindString("Legion.Profile")+ " " + (num_ProfilesCollection + i + 1).ToString(),
                    ProfileType = num_ProfilesCollection + i + 1,
                    ProfileRawPacket = DefaultProfileData
                };
                ProfilesCollection.Insert(activeProfile);
                CurrentConfiguration.Updata();
            }


            // The lists are rebuilt from the database in collection order, in the same order the
            // items are queued into DeviceViewModel.Profiles. OnMessage indexes Profiles with a
            // position taken from these lists, so the two orders must stay the same.
            profileid_list.Clear();
            profileType_list.Clear();
            foreach (ProfileRaw profile in ProfilesCollection.FindAll())
            {
                // Each record is attached so later rename, type change and delete calls can
                // persist through it.
                BaseModel.EnableOpeartion(ProfilesCollection, profile);
                DeviceProfileItemViewModel item = new DeviceProfileItemViewModel(this, new ProfileViewModel(profile, this, Device), profile.ProfileName, profile.ProfileType,
                    DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand,
                    DeviceViewModel.RenameProfileCommand, DeviceViewModel.ChangeProfile1Command, DeviceViewModel.ChangeProfile2Command, DeviceViewModel.ChangeProfile3Command);
                profileid_list.Add(profile.Id);
                profileType_list.Add(profile.ProfileType);
                if (profile.Id == CurrentConfiguration.ActivedProfile)
                {
                    currentprofile_ui = item;
                }
                // Changes to the UI collection are queued onto the main thread instead of run on
                // the calling thread.
                Scheduler.Schedule(RxApp.MainThreadScheduler, () => DeviceViewModel.Profiles.Add(item));
            }
            // currentprofile_ui stays null if no stored profile carries the active id.
            this.SetCurrentProfile(currentprofile_ui);
        }

        /// <summary>
        /// Sets the selected profile and signals that loading has finished, both on the main
        /// thread.
        /// </summary>
        private void SetCurrentProfile(IRoutableDeviceProfile p)
        {
            Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
            {
                DeviceViewModel.SetCurrentProfile(p);
                DeviceViewModel.ProfileLoadded();
            });
        }
        /// <summary>
        /// Like SetCurrentProfile, but calls the view model's SetCurrentProfileView, which
        /// OnMessage uses for slot changes reported by the device.
        /// </summary>
        private void SetCurrentProfileView(IRoutableDeviceProfile p)
        {
            Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
            {
                DeviceViewModel.SetCurrentProfileView(p);
                DeviceViewModel.ProfileLoadded();
            });
        }

        /// <summary>
        /// Asks the device for its current slot; no reply is read here. The current_profileindex
        /// event is handled in OnMessage.
        /// </summary>
        private void Get_Curent_Profileindex()
        {
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            JObject jObject_Activeprofileindex = new JObject();
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg839f/get_curent_profileindex",
                Method = 1,
                Session = Device.Session,
                Content = jObject_Activeprofileindex,
            }, 1000);
        }

        /// <summary>
        /// Dispatches daemon messages by path; any path not listed is ignored.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {

            switch (response.Path)
            {
                case "/kg839f/event/key":
                    {
                        // The packet is read little-endian: a leading 16-bit word is skipped, then
                        // 31 key codes follow, so at least 64 bytes are needed or ReadUInt16
                        // throws EndOfStreamException. A code of 0 marks an empty entry.
                        BinaryReader KeyInformation = new BinaryReader(new MemoryStream(Convert.FromBase64String((((JObject)response.Content)["key_packet"]).ToString())));
                        KeyInformation.ReadUInt16();
                        HashSet<ushort> newest = new HashSet<ushort>();
                        for (int i = 0; i < 31; ++i)
                        {
                            ushort keyCode = KeyInformation.ReadUInt16();
                            if (keyCode != 0)
                                newest.Add(keyCode);
                        }
                        // Both differences are taken against the previous state. For example,
                        // previous {A, B} and newest {B, C} give pressed {C} and released {A}.
                        // Both events are published even when their set is empty, and the newest
                        // set then becomes the state.
                        HashSet<ushort> pressed = new HashSet<ushort>(newest);
                        pressed.ExceptWith(CurrentKeyQueue);
                        KeyPressed(pressed);
                        HashSet<ushort> released = new HashSet<ushort>(CurrentKeyQueue);
                        released.ExceptWith(newest);
                        KeyReleased(released);
                        CurrentKeyQueue = newest;
                        break;
                    }
                case "/kg839f/event/light":
                    {
                        // The effect is chosen by the byte at index 3 of the decoded lighting
                        // packet.
                        ProfileView.SetLightingEffect(Lighting.GetEffect(Convert.FromBase64String((((JObject)response.Content)["lighteffect_packet"]).ToString())[3]));                      
                        break;
                    }
                case "/kg839f/event/gamemode":
                    {
                        // The game mode arrives as a hexadecimal string and is reported as a key
                        // press by SyncGameMode.
                        string current_gamemode = (((JObject)response.Content)["current_gamemode"]).ToString();
                        SyncGameMode(current_gamemode);
                        break;
                    }
                case "/kg839f/get_profile":
                    {
                        // The decoded packet is kept in defData. The loop also builds a
                        // comma-separated list of the byte values, for example {1, 2} becomes
                        // "1,2".
                        byte[] profileData = Convert.FromBase64String((((JObject)response.Content)["profilePacket"]).ToString());
                        string b64 = "";
                        foreach (byte v in profileData)
                        {
                            b64 += v + ",";
                        }
                        b64 = b64.TrimEnd(',');
                        defData = profileData;
                        break;
                    }
                case "/kg839f/event/current_profileindex":
                    {
                        // The device reports a 0-based slot. The first such event after connect,
                        // while the lists are still empty, runs ProcessProfile to build
                        // everything.
                        int current_profileindex = Convert.ToInt16((((JObject)response.Content)["current_profileindex"]).ToString());
                        if (profileid_list.Count == 0)
                        {
                            ProcessProfile(current_profileindex);
                        }
                        {
                            // The block below always runs. It maps the slot to a list position
                            // through type slot+1 and switches the view when that position differs
                            // from the active profile's position. For example, slot 2 looks up
                            // type 3; if that profile is at position 4 and the active one is at 0,
                            // the view moves to Profiles[4].
                            int activetype = profileid_list.IndexOf(CurrentConfiguration.ActivedProfile);
                            if (activetype >= 0)
                            {
                                current_profileindex = profileType_list.IndexOf(current_profileindex + 1);
                                if (current_profileindex >= 0)
                                {
                                    profileIndex = current_profileindex;
                                    if (activetype != current_profileindex)
                                    {
                                        Thread.Sleep(50);
                                        SetCurrentProfileView(DeviceViewModel.Profiles[current_profileindex]);
                                    }
                                }
                            }
                        }
                        break;
                    }
                default:
                    return;
            }
        }
        /// <summary>
        /// Publishes the game mode as a single press of two codes: a fixed code parsed from
        /// hexadecimal "010C" and the code parsed from the hexadecimal payload. No release is sent
        /// and CurrentKeyQueue is left unchanged; if both codes are equal, the set holds one.
        /// </summary>
        private void SyncGameMode(string key_packet)
        {
            ushort gm_fn_gamemode = Convert.ToUInt16("010C", 16);
            ushort gamemodeindex = Convert.ToUInt16(key_packet, 16);
            HashSet<ushort> newest = new HashSet<ushort>() {
                gm_fn_gamemode,
                gamemodeindex        };
            HashSet<ushort> pressed = new HashSet<ushort>(newest);
            KeyPressed(pressed);
        }

        /// <summary>
        /// Publishes released codes together with the selected profile on OnKeyReleaseEvent.
        /// </summary>
        private void KeyReleased(HashSet<ushort> released)
        {
            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), released), "OnKeyReleaseEvent");
        }

        /// <summary>
        /// Publishes pressed codes together with the selected profile on OnKeyPressedEvent.
        /// </summary>
        private void KeyPressed(HashSet<ushort> pressed)
        {
            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), pressed), "OnKeyPressedEvent");
        }

        public override void OnDeviceConnected()
        {
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            JObject jObject = new JObject(
                new JProperty("profileId", -1));
            // Devices whose path contains one of these three identifiers get their profile list
            // straight from the database, and no message is sent to the device.
            if (Device.DevicePath.Contains("vid_056e&pid_10c7") ||
                Device.DevicePath.Contains("vid_056e&pid_10cb") ||
                Device.DevicePath.Contains("vid&02056e_pid&10e7"))
            {
                // Ensures an active profile exists, inserting "Profile 1" with the default packet
                // when none is recorded or the recorded id is gone.
                if (CurrentConfiguration.ActivedProfile == null || ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile) == null)
                {
                    byte[] rawData = DefaultProfile.Raw;
                    ProfileRaw activeProfile = new ProfileRaw {
                        ProfileName = $"{Legion.Haller.Internationalization.FindString("Legion.Profile")} 1",
                        ProfileRawPacket = rawData,
                    };
                    ProfilesCollection.Insert(activeProfile);
                    CurrentConfiguration.ActivedProfile = activeProfile.Id;
                    CurrentConfiguration.Updata();
                }
                IRoutableDeviceProfile CurrentProfile = null;
                profileid_list.Clear();
                profileType_list.Clear();
                foreach (ProfileRaw profile in ProfilesCollection.FindAll())
                {
                    BaseModel.EnableOpeartion(ProfilesCollection, profile);
                    // These items receive only the select command, unlike the items built in
                    // ProcessProfile and CreateProfile.
                    DeviceProfileItemViewModel item = new DeviceProfileItemViewModel(this, new ProfileViewModel(profile, this, Device), profile.ProfileName,profile.ProfileType, DeviceViewModel.SelectProfileCommand );
                    if (profile.Id == CurrentConfiguration.ActivedProfile)
                    {
                        CurrentProfile = item;
                    }
                    profileid_list.Add(profile.Id);
                    profileType_list.Add(profile.ProfileType);
                    Scheduler.Schedule(RxApp.MainThreadScheduler, () => DeviceViewModel.Profiles.Add(item));
                }
                Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
                {
                    DeviceViewModel.SetCurrentProfile(CurrentProfile);
                    // Loading finishes through ProfileLoadded_Wireless rather than ProfileLoadded.
                    DeviceViewModel.ProfileLoadded_Wireless();
                });
                return;
            } 
            try
            {
                // Other devices are asked for their slot; if sending throws, the device session is
                // announced on OnDeviceRemove.
                Get_Curent_Profileindex();
            }
            catch (Exception)
            {
                MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
            }
        }

        /// <summary>
        /// Releases the base resources, then the bus subscriptions made in the constructor, then
        /// every ActiveDeviceButtonAction registered under this device path.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Disposables.Dispose();
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Deletes all profiles, the configuration record and the macros, removes the colour
        /// database file, then tells the device to restore factory settings. File.Delete does not
        /// throw when the file is missing.
        /// </summary>
        public override void RestoreToFactory()
        {
            ProfilesCollection.DeleteMany(_ => true);
            CurrentConfiguration.Delete();
            CurrentMacroManager.Restory();

            string filepath = CommonPath.GetFilePath("sytemex_user_KG839F_color.db", null);
            File.Delete(filepath);

            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            JObject content = new JObject();
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg839f/restore_factory",
                Method = 1,
                Session = Device.Session,
                Content = content,
            }, 1000);
        }

        public override System.Windows.Media.ImageSource GetDeviceIcon()
        {
            // Relative URI to the device icon image, resolved by WPF against the application.
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(@"\Module\KG839F\Media\DeviceIcon.png", UriKind.Relative));
        }


        /// <summary>
        /// Builds the per-key menu for a layout. Commands publish on "ChangeKeyAction", or
        /// "ChangeKeyAction_Fn" when layoutType is the Fn layout, and the constructor forwards
        /// these with the selected profile. Each command also calls SetButtonClick.
        /// </summary>
        public ObservableCollection<Control> GenerateKeyActionContextMenu_Fn(IDeviceButtonAction deviceButtonAction, string layoutType)
        {
            string strSend = "ChangeKeyAction";
            if (layoutType == KeyboardActionTable.Fn.Name)
            {
                strSend = strSend + "_" + layoutType;
            }
            var ChangeCommand = ReactiveCommand.Create<(IDeviceButtonAction, IBareButtonAction)>(param =>
            {
                Bus.SendMessage(param, strSend);
                ProfileView.SetButtonClick();
            });

            var RestoreCommand = ReactiveCommand.Create<IDeviceButtonAction>(param =>
            {
                // Restoring sends the key's own DefaultAction as the new action.
                Bus.SendMessage((param, param.DefaultAction), strSend);
                ProfileView.SetButtonClick();
            });
            var DisableCommand = ReactiveCommand.Create<IDeviceButtonAction>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.Disable), strSend);
                ProfileView.SetButtonClick();
            });

            var LightingNoOffCommand = ReactiveCommand.Create<IDeviceButtonAction>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.LightingNoOff), strSend);
                ProfileView.SetButtonClick();
            });

            var LightingSwitchCommand = ReactiveCommand.Create<IDeviceButtonAction>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.LightingSwitch), strSend);
                ProfileView.SetButtonClick();
            });

            var GameModeNoOffCommand = ReactiveCommand.Create<IDeviceButtonAction>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.GameModeNoOff), strSend);
                ProfileView.SetButtonClick();
            });

            var FnCommand = ReactiveCommand.Create<IDeviceButtonAction>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.Fn), strSend);
                ProfileView.SetButtonClick();
            });

            // Opens the bind-key dialog modally. The chosen action is sent only when the dialog
            // returns true, an action was picked and its name differs from the key's current
            // action; SetButtonClick runs in every case.
            var BindKeyCommand = ReactiveCommand.Create<IDeviceButtonAction>(param =>
            {
                BindKeyWindow_Wireless window = new BindKeyWindow_Wireless(Disposables, layoutType)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                window.deviceModule = DeviceClient.SupportedDeviceModule();
                window.ShowDialog();
                if (window.DialogResult == true)
                {
                    if (window.mKBAction != null && window.TextKeyName.Text != param.CurrentAction.Name)
                        Bus.SendMessage((param, (IBareButtonAction)window.mKBAction), strSend);
                }

                ProfileView.SetButtonClick();
            });
            // Entry order matters: index 5 is the Fn entry removed below, so the Fn layout menu
            // does not offer Fn itself.
            ObservableCollection<Control> menu = new ObservableCollection<Control>()
            {
                MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Profile"), LoadProfile(deviceButtonAction, ChangeCommand)),

                MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction, ChangeCommand)),

                MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, BindKeyCommand),

                MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Mouse"), LoadMouse(deviceButtonAction, ChangeCommand)),

                MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Keyboard.GameModeNoOff"), deviceButtonAction, GameModeNoOffCommand),

                MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Keyboard.FnKey"), deviceButtonAction, FnCommand),

                MenuUtility.CreateSubmenu("IME", LoadImeOnOff(deviceButtonAction, ChangeCommand)),

                MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Mouse.LightingNoOff"), deviceButtonAction, LightingNoOffCommand),

                MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Mouse.LightingSwitch"), deviceButtonAction, LightingSwitchCommand),               

                MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, DisableCommand),

                MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, RestoreCommand)
            };

            if (layoutType == KeyboardActionTable.Fn.Name)
            {
                menu.RemoveAt(5);
            }
            return menu;
        }
        /// <summary>
        /// The general menu is empty; per-key menus come from GenerateKeyActionContextMenu_Fn.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            return new System.Collections.ObjectModel.ObservableCollection<Control>(); ;
        }

        /// <summary>
        /// Only profiles backed by a ProfileViewModel are renamed, and the new name is saved at
        /// once.
        /// </summary>
        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            if (current.Detail is ProfileViewModel profile_detail)
            {
                profile_detail.ProfileRaw.ProfileName = name;
                profile_detail.ProfileRaw.Updata();
            }
        }

        /// <summary>
        /// New profiles get type 0, so they are not in a slot and are never written to the device
        /// until a slot is assigned. They take the default packet and are appended to the lists;
        /// the returned item is not added to the view model here.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            ProfileRaw profile = new ProfileRaw
            {
                ProfileName = name,
                ProfileType = 0,
                ProfileRawPacket = DefaultProfileData
            };
            BaseModel.EnableOpeartion(ProfilesCollection, profile);
            profile.Upsert();

            DeviceProfileItemViewModel item = new DeviceProfileItemViewModel(this, new ProfileViewModel(profile, this, Device), name, 0,
                DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand,
                DeviceViewModel.RenameProfileCommand, DeviceViewModel.ChangeProfile1Command, DeviceViewModel.ChangeProfile2Command, DeviceViewModel.ChangeProfile3Command);
            profileid_list.Add(profile.Id);
            profileType_list.Add(profile.ProfileType);
            return item;
        }

        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel profile_detail)
            {

                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                // The active id is saved before the type check, so a profile of type 0 still
                // becomes active but nothing is sent.
                CurrentConfiguration.ActivedProfile = profile_detail.ProfileRaw.Id;
                CurrentConfiguration.Upsert();
                int currProfileIndex = profile.ProfileType;
                if (currProfileIndex <= 0 || currProfileIndex> 3)
                {
                    return;
                }
                // Converts type to slot, for example type 2 goes to slot 1. The packet is sent
                // first with timeout 10, then the slot switch with timeout 100.
                currProfileIndex -= 1;

                byte[] pData = new byte[639];
                Array.Copy(profile_detail.ProfileRaw.ProfileRawPacket, 0, pData, 0, 639);
                string rawString = Convert.ToBase64String(pData);


                JObject content = new JObject(
                                new JProperty("index", currProfileIndex),
                                new JProperty("profile_packet", rawString)
                                );
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg839f/send_profile",
                    Session = Device.Session,
                    Content = content,
                }, 10);
            
                JObject jObject = new JObject(new JProperty("current_profileindex", currProfileIndex));
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg839f/set_curent_profileindex",
                    Method = 1,
                    Session = Device.Session,
                    Content = jObject,
                }, 100);

            }
        }

        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel profile_detail)
            {
                // The id and the type are removed at the same index to keep the two lists aligned
                // before the record is deleted.
                int ix = profileid_list.IndexOf(profile_detail.ProfileRaw.Id);
                profileid_list.RemoveAt(ix);
                profileType_list.RemoveAt(ix);
                profile_detail.ProfileRaw.Delete();
            }
            // When the deleted profile was selected, the first other profile in the view model
            // becomes current and is written to the device.
            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var next = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(next);
                this.WriteCurrentProfileToDevice(next);
            }
        }

        /// <summary>
        /// Assigns the type num to change when it is given, without writing to the device.
        /// Otherwise it assigns num to current and writes current, so that profile goes to slot
        /// num-1 when num is 1 to 3. The type list is updated only where the id is already listed.
        /// </summary>
        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change,int num)
        {
            if(change!=null)
            {
                if (change.Detail is ProfileViewModel profile_detail)
                {
                    profile_detail.ProfileRaw.ProfileType = num;
                    profile_detail.ProfileRaw.Updata();
                    if (profileid_list.IndexOf(profile_detail.ProfileRaw.Id)>=0)
                    {
                        profileType_list[profileid_list.IndexOf(profile_detail.ProfileRaw.Id)] = num;
                    }
                }
            }
            else if (current != null)
            {
                if (current.Detail is ProfileViewModel profile_detail)
                {
                    profile_detail.ProfileRaw.ProfileType = num;
                    profile_detail.ProfileRaw.Updata();
                    if (profileid_list.IndexOf(profile_detail.ProfileRaw.Id) >= 0)
                    {
                        profileType_list[profileid_list.IndexOf(profile_detail.ProfileRaw.Id)] = num;
                    }
                }
                this.WriteCurrentProfileToDevice(current);
            }
        }

        /// <summary>
        /// Parses the active profile's raw packet into a Profile object; returns null when no
        /// stored profile carries the active id.
        /// </summary>
        private Profile ActivedProfile()
        {
            Profile profile = null;
            foreach (ProfileRaw raw in ProfilesCollection.FindAll())
            {
                if (raw.Id == CurrentConfiguration.ActivedProfile)
                {
                    BinaryReader reader = new BinaryReader(new MemoryStream(raw.ProfileRawPacket));
                    profile = new Profile(this, reader);
                }
            }
            return profile;
        }
    }
}

/*
 * Connects one KG838 keyboard to the app: it keeps its profiles and configuration in a per-layout
 * LiteDB database, shows them in the device view model, and sends settings to the hardware as JSON
 * messages through the daemon client. The constructor wires message-bus listeners that turn UI
 * write requests into daemon messages, while OnMessage turns device events (keys, lighting, game
 * mode, active slot) back into bus messages and view changes. profileid_list and profileType_list
 * are parallel lists shared by almost every method. They are rebuilt by ProcessProfile or
 * OnDeviceConnected and gate device writes through ChenckProfileType, so profile loading must run
 * before writes take effect.
 */
using LiteDB;
using NLog;
using Legion.Haller;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Windows.Controls;

using Galbetor.UI.Menu;
using Galbetor.UI;
using Galbetor.Utility;
using Galbetor.UI.KeyAction;
using Galbetor.UI.Macro;
using Galbetor.Service;
using Galbetor.Database.Macro;
using Galbetor.Module.KG838.Protocol.Layout;
using Galbetor.Module.KG838.Protocol.Layout.Mutation;
using Galbetor.UI.Navigation;
using Galbetor.Module.Common.KeyboardMouse;

using Galbetor.Module.Interface;
using System.Linq.Expressions;
using Galbetor.Database;
using Galbetor.UI.KeyAction.Interface;

namespace Galbetor.Module.KG838
{
    /// <summary>
    /// Device client for the KG838 keyboard, built on BaseDeviceClient, which supplies Device, Bus,
    /// Disposables, DeviceViewModel, ProfileView and CurrentMacroManager as used here.
    /// </summary>
    public class DeviceClient : BaseDeviceClient
    {
        static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Profiles stored in the per-layout database; set by LoadDatabase, so it is null until the
        /// constructor has called that method.
        /// </summary>
        private ILiteCollection<ProfileRaw> ProfilesCollection;
        /// <summary>
        /// Packet used as the base for new profiles and sent with key-action changes; it stays null
        /// until ProcessProfile assigns it.
        /// </summary>
        private byte[] DefaultProfileData;

        /// <summary>
        /// Module name this client handles, also passed to the bind-key dialog.
        /// </summary>
        static public string SupportedDeviceModule()
        {
            return "KG838";
        }

        static public void InitDeviceClient()
        {
        }

        /// <summary>
        /// Parallel lists: the entry at a given position in profileid_list and in profileType_list
        /// describe the same stored profile. Type 1 to 3 means hardware slot 0 to 2; any other type
        /// marks a profile kept only on the PC.
        /// </summary>
        private List<ObjectId> profileid_list = new List<ObjectId>();
        private List<int> profileType_list = new List<int>();

        /// <summary>
        /// Single stored Configuration row for this keyboard layout; its ActivedProfile holds the
        /// id of the active profile.
        /// </summary>
        private Configuration CurrentConfiguration;

        /// <summary>
        /// Order matters: the database must be loaded before the macro manager and configuration
        /// collection can be taken from it, and the configuration must exist before the listeners
        /// below read ActivedProfile.
        /// </summary>
        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            LoadDatabase();

            CurrentKeyQueue = new HashSet<ushort>();
            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>());
            NotifyKeyActionContextMenuChange();

            // The collection name includes the keyboard layout, so each layout keeps its own
            // configuration row.
            var configurationCollection = CurrentDatabase.GetCollection<Configuration>("Configuration_" + KG838Extra.GetKG838KeyboardLayout(Device).ToString());
            CurrentConfiguration = configurationCollection.FindAll().FirstOrDefault();
            // On first run no configuration exists, so a new one is bound to the collection and
            // saved; otherwise the stored row is bound so later Updata and Upsert calls write back
            // to it.
            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration();
                BaseModel.EnableOpeartion(configurationCollection, CurrentConfiguration);
                CurrentConfiguration.Upsert();
            }
            else
                BaseModel.EnableOpeartion(configurationCollection, CurrentConfiguration);

            // Publishes the configuration through the Splat locator under a layout-aware key so
            // other code can resolve it by that name.
            Locator.CurrentMutable.RegisterLazySingleton(() => CurrentConfiguration, KG838Extra.GetKG838LayoutAwareableName(Device));

            // Key-action changes from the plain layout are forwarded with the selected profile and
            // the default packet, so listeners of ProfileChangeKeyAction can compare against
            // defaults.
            Bus.Listen<(IDeviceButtonAction action, IBareButtonAction bareAction)>("ChangeKeyAction")
                .Subscribe((param) =>
                {
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.action, param.bareAction, DefaultProfileData), "ProfileChangeKeyAction");
                }).DisposeWith(Disposables);

            Bus.Listen<(IDeviceButtonAction action, IBareButtonAction bareAction)>("ChangeKeyAction_Fn")
                .Subscribe((param) =>
                {
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.action, param.bareAction, DefaultProfileData), "ProfileChangeKeyAction_Fn");
                }).DisposeWith(Disposables);

            Bus.Listen<string>("ButtonFocusable").Subscribe((data) =>
            {
                ProfileView.SetButtonClick();
            }).DisposeWith(Disposables);

            // Daemon client shared by the write listeners below; it is resolved once, when the
            // client is built.
            var Client = Locator.Current.GetService<IDeamonClient>();
            // Each write listener below builds a JSON body and sends it to one /kg838 path for
            // this device's session, and most of them return early when the active profile has no
            // hardware slot.
            Bus.Listen<string>("WriteGameModePacket").Subscribe((game_mode) =>
            {
                if (!ChenckProfileType())
                    return;
                var content = new JObject(
                    new JProperty("game_mode", game_mode)
                );
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg838/game_mode",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, 1000);  //1000ms
            }).DisposeWith(Disposables);

            // The lighting string is expected in base64 form: Convert.FromBase64String throws on
            // any other text, so malformed input stops before anything is sent.
            Bus.Listen<string>("WriteLightingPacket").Subscribe((lignting) =>
            {
                if (!ChenckProfileType())
                    return;
                var content = new JObject(
                    new JProperty("lighting_data", lignting)
                );
                var p = Convert.FromBase64String(lignting);
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg838/lighting",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, 1000);  //1000ms
            }).DisposeWith(Disposables);

            // Unlike the other listeners, this one builds and decodes the content first and checks
            // the profile type only just before sending.
            Bus.Listen<string>("WriteLightingExtend").Subscribe((lignting) =>
            {
                var content = new JObject(
                    new JProperty("lighting_extend_data", lignting)
                );
                var p = Convert.FromBase64String(lignting);
                if (ChenckProfileType())
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg838/lighting_extend",
                        Method = 1,
                        Session = Device.Session,
                        Content = content
                    }, 1000);  //1000ms
            }).DisposeWith(Disposables);

            Bus.Listen<string>("WriteLightSwitch").Subscribe((light_switch) =>
            {
                if (!ChenckProfileType())
                    return;
                var content = new JObject(
                    new JProperty("light_switch_mode", light_switch)
                );
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg838/light_switch",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, 1000);  //1000ms
            }).DisposeWith(Disposables);

            // Sends the whole key matrix along with the number of macro scripts it carries.
            Bus.Listen<(string matrix, int script_count)>("WriteKeyMatrixPacket").Subscribe((packet) =>
            {
                if (!ChenckProfileType())
                    return;
                var content = new JObject(
                    new JProperty("matrix", packet.matrix),
                    new JProperty("macro_count", packet.script_count)
                );
                // Timeout grows with macro count: 120 plus 480 per script, so 0 scripts give 120
                // and 2 scripts give 120 + 960 = 1080.
                int time = 120 + (packet.script_count) * 4 * 120;
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg838/key_matrix",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, time);
            }).DisposeWith(Disposables);

            // Sends one key's action data to the active profile's hardware slot.
            Bus.Listen<(string data, int index)>("WriteActionPacket").Subscribe((act) =>
            {
                if (!ChenckProfileType())
                    return;
                // The active profile's hardware slot, 0 to 2 for types 1 to 3.
                int profile_index = profileType_list[profileid_list.IndexOf(CurrentConfiguration.ActivedProfile)] - 1;
                var content = new JObject(
                    new JProperty("profile_index", profile_index),
                    new JProperty("key_index", act.index),
                    new JProperty("key_data", act.data)
                );
                // Longer key data gets a longer timeout: 64 characters or fewer wait 1000,
                // anything longer waits 2000.
                int time = 1000;
                if (act.data.Length > 64)
                    time = 2000;
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg838/set_keyaction",
                    Method = 1,
                    Session = Device.Session,
                    Content = content
                }, time);
            }).DisposeWith(Disposables);
        }

        /// <summary>
        /// Returns true only when the active profile id is found in profileid_list and its stored
        /// type lies in 1 to 3. A profile made by CreateProfile has type 0, so while it is active
        /// every gated write is skipped.
        /// </summary>
        private bool ChenckProfileType()
        {
            bool data = true;
            int profile_index = profileid_list.IndexOf(CurrentConfiguration.ActivedProfile);
            if (profile_index < 0)
                data = false;
            else
            {
                int pType = profileType_list[profile_index];
                if (pType > 3 || pType <= 0)
                    data = false;
            }
            return data;
        }
        /// <summary>
        /// Fixed profile count limit reported to the base class.
        /// </summary>
        public override int ProfileCountLimitation { get => 268435455; }

        protected LiteDatabase CurrentDatabase;

        /// <summary>
        /// Shares one LiteDatabase per keyboard layout: if the locator already holds one under the
        /// layout-aware name it is reused, otherwise a lazy singleton for the layout's file is
        /// registered and resolved.
        /// </summary>
        protected void LoadDatabase()
        {
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG838Extra.GetLayoutAwareableName(Device));
            if (CurrentDatabase == null)
            {
                // The database file sits in a layout-specific folder, so each layout keeps
                // separate profiles.
                var dbFileName = CommonPath.GetFilePath("legion_user_kg838.db", KG838Extra.GetKG838KeyboardLayout(Device).ToString());
                Logger.Trace("KG838 database file at: {0}", dbFileName);
                Locator.CurrentMutable.RegisterLazySingleton(() => new LiteDatabase(dbFileName), KG838Extra.GetLayoutAwareableName(Device));
                CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG838Extra.GetLayoutAwareableName(Device));
            }

            // Uses the default collection for ProfileRaw documents.
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
        }

        /// <summary>
        /// Key codes reported as held in the previous key event; EventKey compares against it to
        /// find presses and releases.
        /// </summary>
        private HashSet<ushort> CurrentKeyQueue;
        /// <summary>
        /// Profile packet from the last get_profile reply.
        /// </summary>
        private byte[] defData;

        /// <summary>
        /// Loads profiles for the slot the device reports (0 to 2): it picks and stores the active
        /// profile, pushes it to the device when it has a valid slot, tops the collection up to
        /// three profiles, then rebuilds both parallel lists and the view models. EventKey_Index
        /// calls it while profileid_list is empty.
        /// </summary>
        protected void ProcessProfile(int CurrentProfileIndex)
        {
            profileid_list.Clear();

            // The default packet is also handed to Protocol.Profile so parsing and new profiles
            // use the same base data.
            DefaultProfileData = Protocol.DefaultProfile.Raw;
            Module.KG838.Protocol.Profile.pDefaultData = DefaultProfileData;

            ProfileRaw activedProfileRaw = null;

            // With an active profile already stored, the active profile becomes the one whose type
            // is the reported slot + 1; if none has that type, the first profile in the collection
            // is used. Example: slot 2 selects the profile of type 3.
            if (CurrentConfiguration.ActivedProfile != null)
            {
                foreach (var t in ProfilesCollection.FindAll())
                {
                    profileid_list.Add(t.Id);
                    profileType_list.Add(t.ProfileType);
                }
                int profiletype_index = profileType_list.IndexOf(CurrentProfileIndex + 1);
                if (profiletype_index < 0)
                    profiletype_index = 0;
                // Reading the profile back through the stored configuration id keeps
                // activedProfileRaw and the configuration pointing at the same row.
                activedProfileRaw = ProfilesCollection.FindById(profileid_list[profiletype_index]);
                CurrentConfiguration.ActivedProfile = activedProfileRaw.Id;
                CurrentConfiguration.Updata();
                activedProfileRaw = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
            }

            // No active profile could be loaded, so a first profile of type 1 with the default
            // packet is created and made active.
            if (activedProfileRaw == null)
            {
                Logger.Error("KG838 database is broken");
                activedProfileRaw = new ProfileRaw()
                {
                    ProfileName = string.Format("{0} 1", Internationalization.FindString("Legion.Profile")),
                    ProfileType = 1,
                    ProfileRawPacket = Protocol.DefaultProfile.Raw,
                };
                ProfilesCollection.Insert(activedProfileRaw);
                CurrentConfiguration.ActivedProfile = activedProfileRaw.Id;
                CurrentConfiguration.Updata();
            }
            else if (ChenckProfileType())
            {
                // The stored packet must hold at least 639 bytes; only the first 639 are
                // base64-encoded and sent for the reported slot.
                var rawData_temp = new byte[639];
                Array.Copy(activedProfileRaw.ProfileRawPacket, 0, rawData_temp, 0, 639);
                var base64 = Convert.ToBase64String(rawData_temp);
                var content = new JObject(
                    new JProperty("index", CurrentProfileIndex),
                    new JProperty("profile_packet", base64)
                );

                var Client = Locator.Current.GetService<IDeamonClient>();
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg838/send_profile",
                    Session = Device.Session,
                    Content = content
                }, 1000);  //1000ms

                // After the profile data, the device is told which slot is current, with a shorter
                // 100 timeout.
                var index_content = new JObject(
                    new JProperty("current_profileindex", CurrentProfileIndex)
                );

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg838/set_curent_profileindex",
                    Method = 1,
                    Session = Device.Session,
                    Content = index_content
                }, 100);
            }
            // Fills the collection up to three profiles, giving each new one the next name number
            // and a type equal to its count position. Example: with one stored profile the loop
            // runs twice and adds types 2 and 3; with three or more it does not run.
            DeviceProfileItemViewModel CurrentProfile = null;
            int dbcount = ProfilesCollection.Count();
            for (int i = 0; i < 3 - dbcount; i++)
            {
                activedProfileRaw = new ProfileRaw()
                {
                    ProfileName = Internationalization.FindString("Legion.Profile") + " " + (dbcount + i + 1).ToString(),
                    ProfileType = (dbcount + i + 1),
                    ProfileRawPacket = DefaultProfileData,
                };
                ProfilesCollection.Insert(activedProfileRaw);
                CurrentConfiguration.Updata();
            }
            // Both lists are rebuilt from one enumeration so their positions match each other and
            // the order in which items are added to DeviceViewModel.Profiles.
            profileid_list.Clear();
            profileType_list.Clear();
            foreach (var t in ProfilesCollection.FindAll())
            {
                BaseModel.EnableOpeartion(ProfilesCollection, t);
                var item = new DeviceProfileItemViewModel(this,
                    new ProfileViewModel(t, this, Device),
                    t.ProfileName,
                    t.ProfileType,
                    DeviceViewModel.SelectProfileCommand,
                    DeviceViewModel.DeleteProfileCommand,
                    DeviceViewModel.RenameProfileCommand,
                    DeviceViewModel.ChangeProfile1Command, DeviceViewModel.ChangeProfile2Command, DeviceViewModel.ChangeProfile3Command
                    );
                profileid_list.Add(t.Id);
                profileType_list.Add(t.ProfileType);
                if (t.Id == CurrentConfiguration.ActivedProfile)
                {
                    CurrentProfile = item;
                }
                // Profiles is UI-bound, so additions are queued on the main-thread scheduler
                // rather than made on the calling thread.
                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.Profiles.Add(item);
                });
            }
            // CurrentProfile stays null if no stored profile matches the active id.
            SetCurrentProfile(CurrentProfile);
        }

        /// <summary>
        /// Selects the profile and signals that loading finished, both on the main thread.
        /// </summary>
        private void SetCurrentProfile(IRoutableDeviceProfile p)
        {
            RxApp.MainThreadScheduler.Schedule(() =>
            {
                DeviceViewModel.SetCurrentProfile(p);
                DeviceViewModel.ProfileLoadded();
            });
        }

        /// <summary>
        /// Like SetCurrentProfile, but switches only the shown profile view through
        /// SetCurrentProfileView.
        /// </summary>
        private void SetCurrentProfileView(IRoutableDeviceProfile p)
        {
            RxApp.MainThreadScheduler.Schedule(() =>
            {
                DeviceViewModel.SetCurrentProfileView(p);
                DeviceViewModel.ProfileLoadded();
            });
        }

        /// <summary>
        /// Asks the device for its current profile slot; throws from here reach the catch in
        /// OnDeviceConnected.
        /// </summary>
        private void Get_Curent_Profileindex()
        {
            var Client = Locator.Current.GetService<IDeamonClient>();
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg838/get_curent_profileindex",
                Method = 1,
                Session = Device.Session,
                Content = new JObject()
            }, 1000);
        }

        /// <summary>
        /// Routes daemon replies and device events by path; paths not listed are ignored.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            switch (response.Path)
            {
                // Keeps the decoded profile packet in defData.
                case "/kg838/get_profile":
                    {
                        defData = Convert.FromBase64String(((response.Content) as JObject)["profilePacket"].ToString());
                    }
                    break;
                case "/kg838/event/key":
                    EventKey(response);
                    break;
                case "/kg838/event/light":
                    EventKey_Light(response);
                    break;
                case "/kg838/event/gamemode":
                    EventKey_GameMode(response);
                    break;
                case "/kg838/event/current_profileindex":
                    EventKey_Index(response);
                    break;
                default:
                    break;
            }
        }

        public static int isLight_Change_Syc = 0;
        public static int isLight_Change_Syc2 = 0;
        /// <summary>
        /// Turns a raw key report into press and release sets by comparing it with the previous
        /// report.
        /// </summary>
        private void EventKey(PrimitiveMessage response)
        {
            var key_packet = Convert.FromBase64String(((response.Content) as JObject)["key_packet"].ToString());
            // Layout read here: a 2-byte event type that is skipped, then 31 little-endian 16-bit
            // key codes, so the packet needs at least 64 bytes or the reader throws
            // EndOfStreamException.
            var reader = new BinaryReader(new MemoryStream(key_packet));
            reader.ReadUInt16();//event type
            HashSet<ushort> currentSet = new HashSet<ushort>();
            // Zero entries mark empty slots; the set also drops duplicate codes.
            for (var i = 0; i < 31; ++i)  //remains 31 concurrent key action
            {
                ushort data = reader.ReadUInt16();
                if (data != 0)
                {
                    currentSet.Add(data);
                }
            }

            // Example: previous {A, B} and current {B, C} give pressed {C} and released {A}. Both
            // events are sent even when a set is empty.
            var pressed = new HashSet<ushort>(currentSet);
            pressed.ExceptWith(CurrentKeyQueue);
            KeyPressed(pressed);

            var released = new HashSet<ushort>(CurrentKeyQueue);
            released.ExceptWith(currentSet);
            KeyReleased(released);
            // Becomes the baseline for the next report.
            CurrentKeyQueue = currentSet;
        }

        /// <summary>
        /// Only the byte at offset 3 of the lighting packet is read and mapped to an effect shown
        /// in the profile view.
        /// </summary>
        private void EventKey_Light(PrimitiveMessage response)
        {
            var key_packet = Convert.FromBase64String(((response.Content) as JObject)["lighteffect_packet"].ToString());
            // The packet must be at least 4 bytes long or indexing throws.
            var lightingEffectValue = Protocol.Lighting.GetEffect(key_packet[3]);
            ProfileView.SetLightingEffect(lightingEffectValue);
        }

        /// <summary>
        /// Passes the reported game mode string on to SyncGameMode.
        /// </summary>
        private void EventKey_GameMode(PrimitiveMessage response)
        {
            var gamemodesw_packet = ((response.Content) as JObject)["current_gamemode"].ToString();
            SyncGameMode(gamemodesw_packet);
        }

        /// <summary>
        /// List position of the profile matching the last reported slot.
        /// </summary>
        private int profileIndex;
        /// <summary>
        /// Handles the device reporting its current slot (0 to 2) and moves the view to the profile
        /// whose type is that slot + 1.
        /// </summary>
        private void EventKey_Index(PrimitiveMessage response)
        {
            int packet = Convert.ToInt16(((response.Content) as JObject)["current_profileindex"].ToString());

            // The first report, before any profiles are listed, triggers the full load for that
            // slot.
            if (profileid_list.Count == 0)
            {
                ProcessProfile(packet);
            }
            int profile_list_index = profileid_list.IndexOf(CurrentConfiguration.ActivedProfile);
            if (profile_list_index < 0)
                return;
            // Maps the slot to a list position by type. Example: slot 1 looks for type 2; if that
            // is at position 2 and the active profile is at position 0, the view switches to
            // Profiles[2].
            packet = profileType_list.IndexOf(packet + 1);

            if (packet < 0)
                return;
            profileIndex = packet;
            // Nothing to do when the matching profile is already the active one.
            if (profile_list_index == packet)
                return;

            // Short pause before switching; the new view is taken from DeviceViewModel.Profiles at
            // the same position, which relies on that list having the same order as
            // profileid_list.
            Thread.Sleep(50);
            SetCurrentProfileView(DeviceViewModel.Profiles[packet]);
        }

        /// <summary>
        /// Reports the game mode as a key press of two codes: a fixed hex code and the mode string
        /// parsed as hex. No release event follows.
        /// </summary>
        private void SyncGameMode(string key_packet)
        {
            // Convert.ToUInt16 throws when key_packet is not valid hex or does not fit in 16 bits;
            // if it parses to the fixed code, the set holds one entry.
            HashSet<ushort> currentSet = new HashSet<ushort>()
            {
                Convert.ToUInt16("010C",16),Convert.ToUInt16(key_packet, 16)
            };

            var pressed = new HashSet<ushort>(currentSet);
            KeyPressed(pressed);
        }
        /// <summary>
        /// Publishes released codes with the selected profile on the bus.
        /// </summary>
        private void KeyReleased(HashSet<ushort> released)
        {
            Bus.SendMessage((this.DeviceViewModel.GetSelectedProfile(), released), "OnKeyReleaseEvent");
        }
        private void KeyPressed(HashSet<ushort> pressed)
        {
            Bus.SendMessage((this.DeviceViewModel.GetSelectedProfile(), pressed), "OnKeyPressedEvent");
        }

        /// <summary>
        /// Matching device paths get profiles built locally with only the select command; for every
        /// other device the profiles are loaded once the device reports its current slot.
        /// </summary>
        public override void OnDeviceConnected()
        {
            // Three device path markers, any of which selects the local-build path.
            if (Device.DevicePath.Contains("vid_056e&pid_10c9") || Device.DevicePath.Contains("vid_056e&pid_10ca")
                || Device.DevicePath.Contains("vid&02056e_pid&10e5"))
            {
                // Makes sure an active profile exists; the new one is given no ProfileType here.
                if (CurrentConfiguration.ActivedProfile == null || ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile) == null)
                {
                    var rawData = Protocol.DefaultProfile.Raw;
                    var activedProfileRaw = new ProfileRaw()
                    {
                        ProfileName = string.Format("{0} 1", Internationalization.FindString("Legion.Profile")),
                        ProfileRawPacket = rawData,
                    };
                    ProfilesCollection.Insert(activedProfileRaw);
                    CurrentConfiguration.ActivedProfile = activedProfileRaw.Id;
                    CurrentConfiguration.Updata();
                }

                IRoutableDeviceProfile CurrentProfile = null;
                profileid_list.Clear();
                profileType_list.Clear();
                foreach (var t in ProfilesCollection.FindAll())
                {
                    BaseModel.EnableOpeartion(ProfilesCollection, t);
                    // The null arguments leave this item without delete, rename and slot-change
                    // commands.
                    var item = new DeviceProfileItemViewModel(this as IDeviceWithProfileClient,
                        new ProfileViewModel(t, this, Device),
                        t.ProfileName,
                        t.ProfileType,
                        DeviceViewModel.SelectProfileCommand,
                        null, null, null, null, null
                        );
                    if (t.Id == CurrentConfiguration.ActivedProfile)
                    {
                        CurrentProfile = item;
                    }
                    profileid_list.Add(t.Id);
                    profileType_list.Add(t.ProfileType);
                    RxApp.MainThreadScheduler.Schedule(() =>
                    {
                        DeviceViewModel.Profiles.Add(item);
                    });
                }

                // Finishes with ProfileLoadded_Wireless, not ProfileLoadded.
                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.SetCurrentProfile(CurrentProfile);
                    DeviceViewModel.ProfileLoadded_Wireless();
                });
            }
            else
            {
                // The profile index request may throw; the failure is turned into a device-removal
                // message for this session.
                try
                {
                    Get_Curent_Profileindex();
                }
                catch (Exception e)
                {
                    MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                }
            }
        }

        /// <summary>
        /// Base cleanup runs first, then the bus subscriptions are ended so no listener fires after
        /// disposal, then the button-action registrations for this device path are removed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Disposables.Dispose();
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Clears every stored profile, the configuration and the macros, deletes the color preset
        /// database, then asks the device to reset itself.
        /// </summary>
        public override void RestoreToFactory()
        {
            ProfilesCollection.DeleteMany(x => true);
            CurrentConfiguration.Delete();
            CurrentMacroManager.Restory();

            // File.Delete does nothing if the file is missing but throws if its folder does not
            // exist.
            var colorPresetDbFilePath = CommonPath.GetFilePath("legion_user_KG838_color.db", null);
            File.Delete(colorPresetDbFilePath);

            var Client = Locator.Current.GetService<IDeamonClient>();
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg838/restore_factory",
                Method = 1,
                Session = Device.Session,
                Content = new JObject() //1000ms
            }, 1000);
        }

        public override ImageSource GetDeviceIcon()
        {
            return new BitmapImage(new Uri(@"\Module\KG838\Media\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Builds the key-action menu; every choice is sent on the bus topic that the constructor's
        /// matching listener forwards as a profile key-action change.
        /// </summary>
        public ObservableCollection<Control> GenerateKeyActionContextMenu_Fn(IDeviceButtonAction deviceButtonAction, string layoutType)
        {
            // In the Fn layout the topic becomes ChangeKeyAction_Fn, otherwise it stays
            // ChangeKeyAction.
            var strSend = "ChangeKeyAction";
            if (layoutType == KeyboardActionTable.Fn.Name)
                strSend += "_" + layoutType;
            // Shared by every submenu: sends the chosen button and action pair as given.
            var SetTablet = ReactiveCommand.Create<(IDeviceButtonAction action, IBareButtonAction bareAction), Unit>((param) =>
            {
                Bus.SendMessage(param, strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Each command below pairs the clicked button with one fixed action, or its default
            // for Reset, and then calls SetButtonClick on the profile view.
            var Reset = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                Bus.SendMessage((param, param.DefaultAction), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var Disable = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                Bus.SendMessage((param, KeyboardActionTable.Disable), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var LightingNoOff = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                Bus.SendMessage((param, KeyboardActionTable.LightingNoOff), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var LightingSwitch = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                Bus.SendMessage((param, KeyboardActionTable.LightingSwitch), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var GameMode = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                Bus.SendMessage((param, KeyboardActionTable.GameModeNoOff), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var FnKey = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                Bus.SendMessage((param, KeyboardActionTable.Fn), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Opens the bind-key dialog modally; the result is sent only when the user confirms,
            // an action was chosen and its name differs from the button's current action.
            var BindKey = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                var dialog = new BindKeyWindow_Wireless(Disposables, layoutType)
                {
                    Owner = Application.Current.MainWindow,
                };
                dialog.deviceModule = SupportedDeviceModule();
                dialog.ShowDialog();
                if (dialog.DialogResult == true && dialog.mKBAction != null && dialog.TextKeyName.Text != param.CurrentAction.Name)
                    Bus.SendMessage((param, (IBareButtonAction)dialog.mKBAction), strSend);
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Item order matters: the Fn layout removal below depends on the Fn key entry sitting
            // at index 5.
            var ret = new ObservableCollection<Control>() {
            MenuUtility.CreateSubmenu(Internationalization.FindString("sytemex.Keyboard.Profile"), LoadProfile(deviceButtonAction, SetTablet)),
            MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction, SetTablet)),
            MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, BindKey),
            MenuUtility.CreateSubmenu(Internationalization.FindString("sytemex.Keyboard.Mouse"), LoadMouse(deviceButtonAction, SetTablet)),
            MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.GameModeNoOff"), deviceButtonAction, GameMode),
            MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.FnKey"), deviceButtonAction, FnKey),
            MenuUtility.CreateSubmenu("IME", LoadImeOnOff(deviceButtonAction, SetTablet)),
            MenuUtility.Create(Internationalization.FindString("Legion.Mouse.LightingNoOff"), deviceButtonAction, LightingNoOff),
            MenuUtility.Create(Internationalization.FindString("Legion.Mouse.LightingSwitch"), deviceButtonAction, LightingSwitch),
            MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, Disable),
            MenuUtility.Create(Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, Reset)
            };
            // In the Fn layout the Fn key entry is removed, so it cannot be bound there.
            if (layoutType == KeyboardActionTable.Fn.Name)
            {
                ret.RemoveAt(5);
            }
            return ret;
        }

        /// <summary>
        /// Override with no items.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            var ret = new ObservableCollection<Control>()
            {
            };
            return ret;
        }

        /// <summary>
        /// Each Load method returns items that apply one action from the table through the given
        /// command; this one lists media controls.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction action, IBareButtonAction bareAction), Unit> Command)
        {
            var ret = new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PlayPause, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PrevTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.NextTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolUp, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolDown, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolMute, Command)
            };

            return ret;
        }

        protected ObservableCollection<Control> LoadMouse(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction action, IBareButtonAction bareAction), Unit> Command)
        {
            var ret = new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseLeft, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseRight, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseMiddle, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Mouse4, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Mouse5, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseUp, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.MouseDown, Command)
            };

            return ret;
        }

        /// <summary>
        /// Slot items for profiles 1 to 3 and a profile cycle.
        /// </summary>
        protected ObservableCollection<Control> LoadProfile(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction action, IBareButtonAction bareAction), Unit> Command)
        {
            var ret = new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Profile1, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Profile2, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.Profile3, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.ProfileCycle, Command)
            };

            return ret;
        }

        protected ObservableCollection<Control> LoadImeOnOff(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction action, IBareButtonAction bareAction), Unit> Command)
        {
            var ret = new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.ImeOn, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.ImeOff, Command),
            };

            return ret;
        }

        /// <summary>
        /// Saves the new name only when the item wraps a ProfileViewModel.
        /// </summary>
        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            if (current.Detail is ProfileViewModel p)
            {
                p.ProfileRaw.ProfileName = name;
                p.ProfileRaw.Updata();
            }
        }

        /// <summary>
        /// New profiles get type 0, meaning no hardware slot, so ChenckProfileType rejects them
        /// until ChangeProfile sets a type 1 to 3.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            var profileRaw = new ProfileRaw()
            {
                ProfileName = name,
                ProfileType = 0,
                ProfileRawPacket = DefaultProfileData,
            };
            // Binds the row to the collection before Upsert so the save goes to the profiles
            // collection.
            BaseModel.EnableOpeartion(ProfilesCollection, profileRaw);
            profileRaw.Upsert();

            var item = new DeviceProfileItemViewModel(this as IDeviceWithProfileClient,
                new ProfileViewModel(profileRaw, this, Device),
                name,
                0,
                DeviceViewModel.SelectProfileCommand,
                DeviceViewModel.DeleteProfileCommand,
                DeviceViewModel.RenameProfileCommand,
                DeviceViewModel.ChangeProfile1Command, DeviceViewModel.ChangeProfile2Command, DeviceViewModel.ChangeProfile3Command
                );
            // Keeps the parallel lists in step with the database; the item is returned, not added
            // to DeviceViewModel.Profiles here.
            profileid_list.Add(profileRaw.Id);
            profileType_list.Add(profileRaw.ProfileType);
            return item;

        }

        /// <summary>
        /// Makes the profile active and, when its type is a hardware slot, sends its data to that
        /// slot and selects the slot on the device.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel p)
            {
                var Client = Locator.Current.GetService<IDeamonClient>();
                // The active id is saved before the type check, so a type 0 profile becomes active
                // without anything being sent.
                CurrentConfiguration.ActivedProfile = p.ProfileRaw.Id;
                CurrentConfiguration.Upsert();

                var type = profile.ProfileType;
                if (type > 3 || type <= 0)
                {
                    return;
                }

                // Example: type 3 gives slot 2.
                int pyhsical_index = type - 1;  //physical index 0 to 2

                var rawData_temp = new byte[639];
                Array.Copy(p.ProfileRaw.ProfileRawPacket, 0, rawData_temp, 0, 639);
                var base64 = Convert.ToBase64String(rawData_temp);
                var content = new JObject(
                    new JProperty("index", pyhsical_index),
                    new JProperty("profile_packet", base64)
                );

                // The profile data goes out with a 10 timeout, followed by the slot selection with
                // 100.
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg838/send_profile",
                    Session = Device.Session,
                    Content = content
                }, 10);

                var index_content = new JObject(
                    new JProperty("current_profileindex", pyhsical_index)
                );

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg838/set_curent_profileindex",
                    Method = 1,
                    Session = Device.Session,
                    Content = index_content
                }, 100);

            }
        }

        /// <summary>
        /// Removes the profile from both lists at the same position, keeping them aligned, then
        /// from the database.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel p)
            {
                int index = profileid_list.IndexOf(p.ProfileRaw.Id);
                profileid_list.RemoveAt(index);
                profileType_list.RemoveAt(index);
                p.ProfileRaw.Delete();
            }
            // If the deleted profile was selected, the first remaining one becomes current and is
            // written to the device.
            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var nextProfile = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(nextProfile);
                WriteCurrentProfileToDevice(nextProfile);
            }
        }

        /// <summary>
        /// Gives a profile the hardware slot type num. A non-null change is only retyped; otherwise
        /// current is retyped and then written to the device.
        /// </summary>
        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {
            // The list entry is updated only when the id is present, so unlisted profiles change
            // in the database alone.
            if (change != null)
            {
                if (change.Detail is ProfileViewModel p)
                {
                    p.ProfileRaw.ProfileType = num;    // physical types : 1-3
                    p.ProfileRaw.Updata();
                    if (profileid_list.IndexOf(p.ProfileRaw.Id) >= 0)
                        profileType_list[profileid_list.IndexOf(p.ProfileRaw.Id)] = num;
                }
            }
            else if (current != null)
            {
                // Same retyping as above, followed by a device write that sends the profile to
                // slot num - 1.
                if (current.Detail is ProfileViewModel p)
                {
                    p.ProfileRaw.ProfileType = num;    // physical types : 1-3
                    p.ProfileRaw.Updata();
                    if (profileid_list.IndexOf(p.ProfileRaw.Id) >= 0)
                        profileType_list[profileid_list.IndexOf(p.ProfileRaw.Id)] = num;
                }
                WriteCurrentProfileToDevice(current);
            }
        }

        /// <summary>
        /// Parses the active profile's raw packet into a Protocol.Profile, or returns null when no
        /// stored profile has the active id.
        /// </summary>
        private Protocol.Profile ActivedProfile()
        {
            Protocol.Profile activedProfile = null;
            foreach (var raw in ProfilesCollection.FindAll())
            {
                if (raw.Id == CurrentConfiguration.ActivedProfile)
                {
                    var reader = new BinaryReader(new MemoryStream(raw.ProfileRawPacket));
                    activedProfile = new Protocol.Profile(this, reader);
                }
            }
            return activedProfile;
        }
    }
}

/*
 * Connects one KG829U keyboard to the application. It opens a LiteDB store of profiles and a
 * configuration record for the keyboard layout, and listens on the app bus for write requests.
 * Those requests go to the daemon client as pipe-1.0 messages on /kg829u paths, and device
 * messages are handled in OnMessage. On connect, a device whose path matches a fixed identifier
 * builds its profile list locally; any other device sends a sync request, whose reply
 * ProcessProfile uses to reconcile the stored active profile with the device's. The constructor
 * runs LoadDatabase first, because every other step reads CurrentDatabase or ProfilesCollection.
 */
using LiteDB;
using Newtonsoft.Json.Linq;
using NLog;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Service;
using Galbetor.Module.KG829U.Protocol;
using Galbetor.Module.KG829U.Protocol.Layout.Mutation;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using Galbetor.Utility;
using Legion.Haller;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static Galbetor.Utility.CommonPath;
using ReactiveUI;
using Splat;
using System.Windows.Input;

namespace Galbetor.Module.KG829U
{
    /// <summary>
    /// Holds per-device state: the profile collection, the layout's configuration record, the
    /// default profile bytes and the set of key codes held at the last key event.
    /// </summary>
    public class DeviceClient : BaseDeviceClient
    {

        // LiteDatabase
        private ILiteCollection<ProfileRaw> ProfilesCollection;
        /// <summary>
        /// Set either from the sync reply (the first 448 bytes of profile entry 0) or from the
        /// built-in packet in OnDeviceConnected, and null until one of those runs. New profiles
        /// take it as their packet, and it is attached to every ProfileChangeKeyAction message.
        /// </summary>
        private byte[] DefaultProfileData;
        /// <summary>
        /// Stores ActivedProfile, the id of the profile treated as active for this layout.
        /// </summary>
        private Configuration CurrentConfiguration;
        protected LiteDatabase CurrentDatabase;
        /// <summary>
        /// Replaced as a whole on each key event, so it always reflects the codes from the most
        /// recent packet only.
        /// </summary>
        private HashSet<ushort> CurrentKeyQueue;
        /// <summary>
        /// Static, so all instances share one counter. A device lighting event sets it to 1, and
        /// the next WriteLightingPacket message then decrements it instead of sending.
        /// </summary>
        public static int isLight_Change_Syc = 0;

        // Logger
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        // SupportedDevice
        public static string SupportedDeviceModule()
        {
            // Also passed to BindKeyWindow as its deviceModule.
            return "KG829U";
        }

        public static void InitDeviceClient()
        {
        }

        // MenuUtility
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
        {
            // Each entry calls Command with the button and the chosen media action, which the
            // context menu routes into ChangeKeyAction.
            return new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PlayPause, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PrevTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.NextTrack, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolUp, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolDown, Command),
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolMute, Command),
            };
        }

        /// <summary>
        /// The order matters: the macro manager and the configuration collection both need the
        /// database that LoadDatabase opens.
        /// </summary>
        public DeviceClient(Service.PrimitiveDevice device) : base(device)
        {

            LoadDatabase();

            // Native
            CurrentKeyQueue = new HashSet<ushort>();
            // The macro manager uses the macro collection in the same per-layout database file.
            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);
            NotifyKeyActionContextMenuChange();

            // Current Configuration
            ILiteCollection<Configuration> configurationCollection = CurrentDatabase.GetCollection<Configuration>("Configuration_" + KG829UExtra.GetKG829UKeyboardLayout(Device).ToString());
            // Only the first record is used. The collection name includes the keyboard layout, so
            // each layout keeps its own configuration.
            CurrentConfiguration = configurationCollection.FindAll().FirstOrDefault();
            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration();
                // A new record is passed to EnableOpeartion with its collection before its first
                // Upsert; an existing record goes through the same call in the else branch.
                BaseModel.EnableOpeartion(configurationCollection, CurrentConfiguration);
                CurrentConfiguration.Upsert();
            }
            else
            {
                BaseModel.EnableOpeartion(configurationCollection, CurrentConfiguration);
            }
            // The factory reads the field when the service is first resolved, and the lazy
            // singleton then keeps returning that instance under the layout-aware name.
            Locator.CurrentMutable.RegisterLazySingleton(() => CurrentConfiguration, KG829UExtra.GetKG829ULayoutAwareableName(Device, null));

            // Every context-menu command in GenerateKeyActionContextMenu publishes here.
            // DisposeWith ends this subscription when Dispose disposes Disposables.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction").Subscribe((param) =>
            {
                // Relays a context-menu change with the selected profile attached.
                Bus.SendMessage<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[])>((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData), "ProfileChangeKeyAction");
            }).DisposeWith(Disposables);

            // Resolved once and captured by the three handlers below.
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

            // The game mode text is forwarded unchanged; the second SendMessage argument is the
            // same kind of value that later calls name interval.
            Bus.Listen<String>("WriteGameModePacket").Subscribe(game_mode =>
            {

                JObject require = new JObject(
                new JProperty("game_mode", game_mode));

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg829u/game_mode",
                    Method = 1,
                    Session = Device.Session,
                    Content = require
                }, 1000);
            }).DisposeWith(Disposables);

            Bus.Listen<String>("WriteLightingPacket").Subscribe(lignting =>
            {

                JObject require = new JObject(
                new JProperty("lighting", lignting));

                byte[] lighting_packet = Convert.FromBase64String(lignting);

                // Example: after a light event sets the counter to 1, the first lighting write is
                // dropped and the counter falls to 0, so the second one is sent.
                if (isLight_Change_Syc <= 0)
                {
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg829u/lighting",
                        Method = 1,
                        Session = Device.Session,
                        Content = require
                    }, 1000);
                }
                else
                {
                    isLight_Change_Syc--;
                }
            }).DisposeWith(Disposables);

            Bus.Listen<(String, int)>("WriteKeyMatrixPacket").Subscribe(packet =>
            {

                JObject require = new JObject(
                new JProperty("matrix", packet.Item1),
                new JProperty("macro_count", packet.Item2));

                // The value grows with the macro count: 0 macros gives 120, and 2 macros give 120
                // + 2*4*120 = 1080.
                int interval = 120 + packet.Item2 * 4 * 120;

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg829u/key_matrix",
                    Method = 1,
                    Session = Device.Session,
                    Content = require
                }, interval);
            }).DisposeWith(Disposables);
        }

        /// <summary>
        /// Reuses a LiteDatabase already registered under the layout-aware name, so clients for the
        /// same layout share one instance. Otherwise it registers a lazy singleton for a file named
        /// with the layout and resolves that.
        /// </summary>
        protected void LoadDatabase()
        {
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG829UExtra.GetLayoutAwareableName(Device));
            if (CurrentDatabase == null)
            {
                // The layout string is passed with the file name, so each layout gets its own
                // database file.
                string filePath = GetFilePath("legion_user_kg829u.db", KG829UExtra.GetKG829UKeyboardLayout(Device).ToString());
                Logger.Trace("KG829U database file at: {0}", filePath);
                Locator.CurrentMutable.RegisterLazySingleton(() => new LiteDatabase(filePath), KG829UExtra.GetLayoutAwareableName(Device));
                CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG829UExtra.GetLayoutAwareableName(Device));
            }
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
        }

        /// <summary>
        /// Expects content.profiles to hold at least two entries, each with a base64 "profile". A
        /// missing key or bad base64 throws, and OnMessage turns that exception into an
        /// OnDeviceRemove message.
        /// </summary>
        protected void ProcessProfile(PrimitiveMessage response)
        {
            JObject responseContent = response.Content as JObject;
            // Entry 1 is the packet compared with the stored active profile; entry 0 supplies the
            // default packet.
            JToken legionProfileToken = responseContent["profiles"][1]["profile"];

            byte[] defaultProfile = Convert.FromBase64String((responseContent["profiles"][0]["profile"]).ToString());
            // Take keeps the whole array when it is shorter than 448 bytes.
            DefaultProfileData = defaultProfile.Take(448).ToArray();

            byte[] legionProfile = Convert.FromBase64String(legionProfileToken.ToString());

            ProfileRaw activeProfile = null;

            // First try to insert new profile
            if (CurrentConfiguration.ActivedProfile != null)
            {
                // FindById gives null when the stored id no longer exists, which leads into the
                // seeding branch below.
                activeProfile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
            }
            // With no usable stored profile, the device's own packet seeds profile 1 and becomes
            // active, so the stored state adopts the device.
            if (activeProfile == null)
            {
                Logger.Error("KG829U database is broken");
                activeProfile = new ProfileRaw
                {
                    ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1",
                    ProfileRawPacket = legionProfile
                };
                ProfilesCollection.Insert(activeProfile);
                CurrentConfiguration.ActivedProfile = activeProfile.Id;
                CurrentConfiguration.Updata();
            }
            // Then compare it with current one, need to sync to host
            else if (!activeProfile.CompareWith(legionProfile))
            {
                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                string profile_packet = Convert.ToBase64String(activeProfile.ProfileRawPacket);
                JObject wrapper = new JObject(
                    new JProperty("profile_packet", profile_packet));

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg829u/send_profile",
                    Session = Device.Session,
                    Content = wrapper
                }, 1000);
            }

            // Stays null if no stored profile id matches ActivedProfile.
            IRoutableDeviceProfile CurrentProfile = null;

            // View models are built on the calling thread, and only the collection Add is queued
            // to the UI thread.
            foreach (ProfileRaw profile in ProfilesCollection.FindAll())
            {
                BaseModel.EnableOpeartion(ProfilesCollection, profile);

                var item = new DeviceProfileItemViewModel(this, new ProfileViewModel(profile, this, Device), profile.ProfileName, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
                if (profile.Id == CurrentConfiguration.ActivedProfile)
                {
                    CurrentProfile = item;
                }

                // This statement dispatches code to the event loop. We get responses on another thread, so we want to marshall this operation
                // back to the main thread. From there, it will write into the DeviceViewModel in the main thread.
                RxApp.MainThreadScheduler.Schedule(() => { DeviceViewModel.Profiles.Add(item); });
            }

            // Queued after all the Add calls, so the list is filled before the current profile is
            // chosen.
            RxApp.MainThreadScheduler.Schedule(() =>
            {
                DeviceViewModel.SetCurrentProfile(CurrentProfile);
                DeviceViewModel.ProfileLoadded();
            });

            // Sync sys current gamemode packet receive
            // can't find a better way to implement

            // Replayed on the UI thread after the current profile is set, so the game mode reaches it.
            RxApp.MainThreadScheduler.Schedule(() =>
            {
            // One byte of the device's packet picks a game-mode code: 0 gives "224", 1 gives
            // "225", and any other value or a shorter packet sends nothing.
            int commandIndex = 384;
            if (legionProfile.Length > commandIndex)
            {
                // The byte is compared as decimal text, so only the values 0 and 1 match.
                switch (legionProfile[commandIndex].ToString())
                {
                    case "0":
                        SyncGameMode("224");
                        break;
                    case "1":
                        SyncGameMode("225");
                        break;
                }
            }
            });
        }

        /// <summary>
        /// Dispatches on response.Path; paths not listed here are ignored.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            switch (response.Path)
            {
                // Profile
                case "/kg829u/sync":

                    try
                    {
                        ProcessProfile(response);

                    }
                    catch (Exception)
                    {
                        // Any failure while parsing the sync reply sends the session on the global
                        // MessageBus as OnDeviceRemove, not on Bus.
                        MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                    }
                    break;

                // KeyPacket
                case "/kg829u/event/key":

                    // Packet layout: a 2-byte header is skipped, then 31 little-endian UInt16
                    // slots follow, with 0 meaning an empty slot. The packet needs at least 64
                    // bytes, or ReadUInt16 throws.
                    string content_packet = ((response.Content as JObject)["key_packet"]).ToString();
                    BinaryReader packetReader = new BinaryReader(new MemoryStream(Convert.FromBase64String(content_packet)));

                    packetReader.ReadUInt16();

                    // A set, so a code repeated in several slots counts once.
                    HashSet<UInt16> currentKeyQueue = new HashSet<UInt16>();

                    for (int i = 0; i < 31; ++i)
                    {
                        UInt16 code = packetReader.ReadUInt16();
                        if (code != 0)
                        {
                            currentKeyQueue.Add(code);
                        }
                    }

                    // Example: previous {4, 5} and current {5, 6} give pressed {6} and released
                    // {4}. Both events are sent even when a set is empty.
                    var pressed = new HashSet<ushort>(currentKeyQueue);
                    pressed.ExceptWith(CurrentKeyQueue);
                    KeyPressed(pressed);

                    var released = new HashSet<UInt16>(CurrentKeyQueue);
                    released.ExceptWith(currentKeyQueue);
                    KeyReleased(released);

                    CurrentKeyQueue = currentKeyQueue;

                    break;

                // LightingEffectPacket
                case "/kg829u/event/light":

                    byte[] effect_packet = Convert.FromBase64String(((response.Content as JObject)["lighteffect_packet"]).ToString());

                    BinaryReader effectReader = new BinaryReader(new MemoryStream(effect_packet));
                    BinaryReader offsetReader = new BinaryReader(new MemoryStream(effect_packet));

                    // Lighting parses the effect packet against the device's lighting matrix.
                    Lighting mLightingPacket = new Lighting(effectReader, KG829UExtra.GetDeviceMatrixOfLighting(Device), Device);
                    int effect = mLightingPacket.GetEffect();
                    // Set before the view is updated, so the next lighting write request is
                    // dropped rather than sent.
                    isLight_Change_Syc = 1;

                    var color = mLightingPacket.GetColor(effect, true);
                    // The color read for the effect is stored back as that effect's primary color.
                    mLightingPacket.SetPrimaryColor(effect, color);

                    ProfileView.SetLightingEffect(effect);

                    break;

                // GameModePacket
                case "/kg829u/event/gamemode":

                    // Passed straight to SyncGameMode, so the value must be hexadecimal text.
                    string current_gamemode = ((response.Content as JObject)["current_gamemode"]).ToString();

                    SyncGameMode(current_gamemode);

                    break;
            }
        }

        /// <summary>
        /// Reports a synthetic press of code 0 together with the code parsed as hex; for example
        /// "224" becomes 0x224 = 548. No release follows, and CurrentKeyQueue is unchanged.
        /// </summary>
        private void SyncGameMode(string key_packet)
        {
            var syncpressed = new HashSet<ushort>();
            syncpressed.Add(Convert.ToUInt16("00", 16));
            syncpressed.Add(Convert.ToUInt16(key_packet, 16));
            KeyPressed(syncpressed);
        }

        /// <summary>
        /// Both key events are tagged with the profile selected when they are sent.
        /// </summary>
        void KeyReleased(HashSet<UInt16> released)
        {
            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), released), "OnKeyReleaseEvent");
        }

        void KeyPressed(HashSet<UInt16> pressed)
        {
            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), pressed), "OnKeyPressedEvent");
        }

        /// <summary>
        /// Takes one of two paths: build profiles locally for a matching device path, or ask the
        /// daemon for a sync.
        /// </summary>
        public override void OnDeviceConnected()
        {
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();

            JObject wrapper = new JObject(
                new JProperty("profileId", -1));

            // On this path no sync request is sent. The profile list comes from the database
            // alone, seeded from the built-in packet when needed.
            if (Device.DevicePath.Contains("vid_056e&pid_10b4"))
            {
                // The built-in packet is the default profile data, and seeds profile 1 when there
                // is no active profile or it no longer exists in the collection.
                byte[] defaultLegionProfile = DefaultProfileData = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAACkANQArADkAAggBCAAAAAA6AB4AFAAEAB0ACAgAAAAAOwAfABoAFgAbAAQIAAAAADwAIAAIAAcABgAAAAAAAAA9ACEAFQAJABkAAAAAAAAAPgAiABcACgAFACwAAAAAAD8AIwAcAAsAEQCIAAAAAABAACQAGAANABAAAAwAAAAAQQAlAAwADgA2AEAIAAAAAEIAJgASAA8ANwABDAAAAABDACcAEwAzADgAZQAAAAAARAAtAC8ANAAgCBAIAAAAAEUALgAwACgAiQAAAAAAAABGACoAMQAyAIcAAAAAAAAARwBJAEwASwBSAFAAAAAAAEgASgBNAE4ATwBRAAAAAAABAAIAAAAAAAAAAAAAAAAA////AP8AAAAA/wAAAAD/AP8A/wD//wAAAP//AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAEAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA==");
                // Seeds profile 1 when ActivedProfile is unset or points to a deleted record.
                if (CurrentConfiguration.ActivedProfile == null || ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile) == null)
                {
                    var firstProfile = new ProfileRaw
                    {
                        ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1",
                        ProfileRawPacket = defaultLegionProfile
                    };
                    ProfilesCollection.Insert(firstProfile);
                    CurrentConfiguration.ActivedProfile = firstProfile.Id;
                    CurrentConfiguration.Updata();

                }

                // Same listing and UI-thread marshalling as in ProcessProfile.
                IRoutableDeviceProfile CurrentProfile = null;

                foreach (ProfileRaw profile in ProfilesCollection.FindAll())
                {
                    BaseModel.EnableOpeartion(ProfilesCollection, profile);

                    var item = new DeviceProfileItemViewModel(this, new ProfileViewModel(profile, this, Device), profile.ProfileName, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
                    if (profile.Id == CurrentConfiguration.ActivedProfile)
                    {
                        CurrentProfile = item;
                    }

                    // This statement dispatches code to the event loop. We get responses on another thread, so we want to marshall this operation
                    // back to the main thread. From there, it will write into the DeviceViewModel in the main thread.
                    RxApp.MainThreadScheduler.Schedule(() => { DeviceViewModel.Profiles.Add(item); });
                }

                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.SetCurrentProfile(CurrentProfile);
                    DeviceViewModel.ProfileLoadded();
                });
                // Returns before the sync request below.
                return;
            }

            // Sent without waiting for a status; the reply comes back to OnMessage as /kg829u/sync
            // and is handled by ProcessProfile.
            Client.SendMessageWithoutStatus(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg829u/sync",
                Method = 0,
                Session = Device.Session,
                Content = wrapper
            });
        }

        /// <summary>
        /// Evaluates to 268435455.
        /// </summary>
        public override int ProfileCountLimitation => int.MaxValue / 8;

        /// <summary>
        /// Disposing Disposables ends the bus subscriptions made in the constructor; then the
        /// button-action registrations keyed by this device path are removed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Disposables.Dispose();
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Clears local state first (profiles, configuration, macros and the color database file),
        /// then asks the device to restore itself.
        /// </summary>
        public override void RestoreToFactory()
        {
            // Delete All profiles in current keyboard layout
            ProfilesCollection.DeleteMany(_ => true);

            CurrentConfiguration.Delete();

            CurrentMacroManager.Restory();

            // File.Delete does not throw when the file is absent.
            File.Delete(GetFilePath("legion_user_KG829U_color.db", null));

            // Factory
            IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
            JObject wrapper = new JObject();

            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg829u/restore_factory",
                Method = 1,
                Session = Device.Session,
                Content = wrapper
            }, 1000);
        }

        public override ImageSource GetDeviceIcon()
        {
            // Relative URI to the icon bundled with the module.
            return new BitmapImage(new Uri("\\Module\\KG829U\\Media\\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Every command publishes on ChangeKeyAction, which the constructor relays with the
        /// selected profile, and then calls ProfileView.SetButtonClick.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            var HeaderCommand = ReactiveCommand.Create<(IDeviceButtonAction, IBareButtonAction), Unit>((param) =>
            {
                Bus.SendMessage(param, "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return default;
            });

            var RestoryCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                // Restore sends the button's own DefaultAction.
                Bus.SendMessage((param, param.DefaultAction), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return default;
            });

            var DisableCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                Bus.SendMessage((param, KeyboardActionTable.Disable), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return default;
            });

            var GameModeNoOffCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                Bus.SendMessage((param, KeyboardActionTable.GameModeNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return default;
            });

            var FnCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                Bus.SendMessage((param, KeyboardActionTable.Fn), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return default;
            });

            var BindKeyCmd = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) =>
            {
                // Modal dialog owned by the main window; ShowDialog blocks until it closes.
                BindKeyWindow bindKeyPage = new BindKeyWindow(Disposables)
                {
                    Owner = Application.Current.MainWindow
                };
                bindKeyPage.deviceModule = SupportedDeviceModule();
                bindKeyPage.ShowDialog();
                var dialogReslt = bindKeyPage.DialogResult;

                // Sends only when the dialog returned true, an action was chosen, and its name
                // differs from the current action, so re-binding the same key sends nothing.
                if (dialogReslt == true && bindKeyPage.mKBAction != null && bindKeyPage.TextKeyName.Text != param.CurrentAction.Name)
                {
                    Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, bindKeyPage.mKBAction), "ChangeKeyAction");
                }

                ProfileView.SetButtonClick();
                return default;
            });

            return new ObservableCollection<Control>()
            {
                MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction, HeaderCommand)),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, BindKeyCmd),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.GameModeNoOff"), deviceButtonAction, GameModeNoOffCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.FnKey"), deviceButtonAction, FnCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, DisableCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, RestoryCommand),
            };
        }

        /// <summary>
        /// Profiles whose Detail is not a ProfileViewModel are left unchanged.
        /// </summary>
        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            if (current.Detail is ProfileViewModel profile)
            {
                var profileRaw = profile.ProfileRaw;
                profileRaw.ProfileName = name;
                profileRaw.Updata();
            }
        }

        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            // The new record takes DefaultProfileData as its packet and is saved at once through
            // Upsert.
            var profile = new ProfileRaw() { ProfileName = name, ProfileRawPacket = DefaultProfileData };
            BaseModel.EnableOpeartion(ProfilesCollection, profile);
            profile.Upsert();
            return new DeviceProfileItemViewModel(this, new ProfileViewModel(profile, this, Device), name, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
        }

        /// <summary>
        /// Records the profile as active, then sends its packet to the device.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel viewmodel)
            {
                IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
                CurrentConfiguration.ActivedProfile = viewmodel.ProfileRaw.Id;
                CurrentConfiguration.Upsert();

                string profile_packet = Convert.ToBase64String(viewmodel.ProfileRaw.ProfileRawPacket);
                JObject wrapper = new JObject(
                    new JProperty("profile_packet", profile_packet));

                // Integer division: a 448-byte packet gives 448/64*220 = 1540, and a packet under
                // 64 bytes gives 0.
                int interval = viewmodel.ProfileRaw.ProfileRawPacket.Length / 64 * 220;

                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg829u/send_profile",
                    Session = Device.Session,
                    Content = wrapper
                }, interval);
            }
        }

        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel viewmodel)
            {
                viewmodel.ProfileRaw.Delete();
            }

            // When the deleted profile was selected, the first other entry in the list becomes
            // current and is written to the device.
            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var nextProfile = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(nextProfile);
                WriteCurrentProfileToDevice(nextProfile);
            }
        }

        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {

        }
    }
}

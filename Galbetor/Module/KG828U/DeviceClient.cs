/*
 * Connects one KG828U keyboard to the app. It keeps its profiles and configuration in a LiteDB
 * file chosen by keyboard layout, and talks to the device through the daemon client using
 * "pipe-1.0" messages on "/kg828u/..." paths. OnDeviceConnected either asks the device to sync or,
 * for one USB vendor/product pair, builds the profile list from the database alone. Sync replies,
 * key events, lighting events and game-mode events come back through OnMessage. They are turned
 * into profile view models, key press/release bus messages and view updates. UI actions reach the
 * device through bus messages that the constructor subscribes to.
 */
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG828U.Protocol;
using Galbetor.Module.KG828U.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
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
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Galbetor.Database.Macro;
using static Galbetor.Database.BaseModel;
using static Galbetor.Utility.CommonPath;
using System.Reactive.Linq;

namespace Galbetor.Module.KG828U {
    public class DeviceClient : BaseDeviceClient {
        /// <summary>
        /// Static, so all DeviceClient instances share it. A device lighting event sets it to 1,
        /// and the next WriteLightingPacket message then only decrements it and is not sent.
        /// Sending resumes once it is back to 0 or below.
        /// </summary>
        public static int isLight_Change_Syc = 0;

        //LiteDB
        ILiteCollection<ProfileRaw> ProfilesCollection;

        //Protocol
        byte[] DefaultProfileData;

        //Reactive & Configuration & Logger
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The first record of the layout-specific configuration collection. Its ActivedProfile
        /// holds the Id of the profile treated as active on startup and after profile writes.
        /// </summary>
        Configuration CurrentConfiguration;

        /// <summary>
        /// Shared per layout: every client resolving the same layout-aware name gets the same
        /// LiteDatabase instance from the service locator.
        /// </summary>
        protected LiteDatabase CurrentDatabase;

        //Input Watcher
        HashSet<ushort> CurrentKeyQueue;

        /// <summary>
        /// Also passed to BindKeyWindow as its deviceModule value.
        /// </summary>
        public static string SupportedDeviceModule() => "KG828U";

        public static void InitDeviceClient() {
        }

        /// <summary>
        /// Looks up a LiteDatabase registered under this layout's name. Only if none exists does it
        /// register a lazy singleton for a per-layout file, then resolve it again, which creates
        /// the database on that first request.
        /// </summary>
        protected void LoadDatabase() {
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG828UExtra.GetLayoutAwareableName(Device));
            if (CurrentDatabase == null) {
                string database = GetFilePath("legion_user_kg828u.db", KG828UExtra.GetKG828UKeyboardLayout(Device).ToString());
                Logger.Trace("KG828U database file at: {0}", database);
                Locator.CurrentMutable.RegisterLazySingleton<LiteDatabase>(
                    () => new LiteDatabase(database), KG828UExtra.GetLayoutAwareableName(Device));
                CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG828UExtra.GetLayoutAwareableName(Device));
            }
            // ProfilesCollection is used by ProcessProfile, OnDeviceConnected and the profile
            // overrides, so LoadDatabase must run before any of them.
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
        }

        /// <summary>
        /// Builds the Media submenu: six fixed media actions, all bound to the same command, so
        /// picking one sends it through that command with the given button.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command) => new ObservableCollection<Control> {
                  MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PlayPause, Command)
                , MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PrevTrack, Command)
                , MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.NextTrack, Command)
                , MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolUp, Command)
                , MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolDown, Command)
                , MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolMute, Command)
            }
        ;

        #region Overrider
        /// <summary>
        /// Equals 2^28 − 1.
        /// </summary>
        public override int ProfileCountLimitation => 268435455;

        /// <summary>
        /// The order matters: the database must be loaded before the macro manager and the
        /// configuration collection are taken from it.
        /// </summary>
        public DeviceClient(PrimitiveDevice device) : base(device) {
            LoadDatabase();
            CurrentKeyQueue = new HashSet<ushort>();
            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);

            NotifyKeyActionContextMenuChange();

            // The configuration collection name includes the keyboard layout, so each layout keeps
            // its own configuration record.
            var CurrentConfigurationCollection = CurrentDatabase.GetCollection<Configuration>("Configuration_" + KG828UExtra.GetKG828UKeyboardLayout(Device).ToString());
            CurrentConfiguration = CurrentConfigurationCollection.FindAll().FirstOrDefault();
            // On first run an empty Configuration is created and attached to the collection before
            // Upsert stores it. In either branch the record is attached to the collection so later
            // Upsert/Updata/Delete calls act on it.
            if (CurrentConfiguration == null) {
                CurrentConfiguration = new Configuration();
                EnableOpeartion(CurrentConfigurationCollection, CurrentConfiguration);
                CurrentConfiguration.Upsert();
            } else {
                EnableOpeartion(CurrentConfigurationCollection, CurrentConfiguration);
            }
            // Makes this client's configuration resolvable by other code under the layout-aware
            // name.
            Locator.CurrentMutable.RegisterLazySingleton<Configuration>(
                () => CurrentConfiguration, KG828UExtra.GetKG828ULayoutAwareableName(Device));

            // Menu commands publish ChangeKeyAction. This forwards each one as
            // ProfileChangeKeyAction together with the selected profile and DefaultProfileData.
            // DefaultProfileData is still null until a sync or the local-only connect path has set
            // it.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction")
                .Subscribe((param) => {
                    Bus.SendMessage<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[])>((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData), "ProfileChangeKeyAction");
                }).DisposeWith(Disposables);

            //Manager
            var Client = Locator.Current.GetService<IDeamonClient>();

            //Macro Matrix Write list
            Bus.Listen<string>("WriteGameModePacket")
                .Subscribe((game_mode) => {
                    // The game-mode string is passed through unchanged in the JSON content, with a
                    // 1000 timeout/delay argument.
                    var content = new JObject(new JProperty("game_mode", game_mode));
                    Client.SendMessage(new PrimitiveMessage {
                        Schema = "pipe-1.0",
                        Path = "/kg828u/game_mode",
                        Method = 1,
                        Session = Device.Session,
                        Content = content
                    }, 1000);
                }).DisposeWith(Disposables);

            // The lighting payload is sent only when isLight_Change_Syc is 0 or less. Otherwise
            // this message is dropped and the counter goes down by one.
            Bus.Listen<string>("WriteLightingPacket")
                .Subscribe((lignting) => {
                    var content = new JObject(new JProperty("lighting", lignting));
                    if (isLight_Change_Syc <= 0) {
                        Client.SendMessage(new PrimitiveMessage {
                            Schema = "pipe-1.0",
                            Path = "/kg828u/lighting",
                            Method = 1,
                            Session = Device.Session,
                            Content = content
                        }, 1000);
                    } else {
                        isLight_Change_Syc--;
                    }
                }).DisposeWith(Disposables);

            // Item1 is the matrix string and Item2 the macro count. The delay grows with the macro
            // count: 120 plus 480 per macro, so 0 macros give 120 and 2 macros give 120 + 2·4·120
            // = 1080.
            Bus.Listen<(string, int)>("WriteKeyMatrixPacket")
                .Subscribe((packet) => {
                    var content = new JObject(new JProperty("matrix", packet.Item1), new JProperty("macro_count", packet.Item2));
                    var delay = 120 + packet.Item2 * 4 * 120;
                    Client.SendMessage(new PrimitiveMessage {
                        Schema = "pipe-1.0",
                        Path = "/kg828u/key_matrix",
                        Method = 1,
                        Session = Device.Session,
                        Content = content
                    }, delay);
                }).DisposeWith(Disposables);
        }

        /// <summary>
        /// Handles the device's sync reply. Any exception here, such as a missing "profiles" entry
        /// or bad Base64, is caught in OnMessage and turned into an OnDeviceRemove message.
        /// </summary>
        protected void ProcessProfile(PrimitiveMessage response) {
            JObject json = response.Content as JObject;

            //ReadProfile From Device
            var BackupBuffer = (string)json["profiles"][0]["profile"];
            // profiles[1] is the packet currently on the device. It seeds profile 1 when there is
            // no valid active profile and is compared with the stored active profile.
            var ProfileBuffer = (string)json["profiles"][1]["profile"];
            // Only the first 448 bytes of profiles[0] are kept, or fewer if it is shorter. New
            // profiles and ChangeKeyAction messages use it.
            DefaultProfileData = Convert.FromBase64String(BackupBuffer).Take(448).ToArray();
            byte[] ProfileRawPacket = Convert.FromBase64String(ProfileBuffer);

            //Load Profile From Device
            ProfileRaw FirstProfile = null;
            // A null ActivedProfile or an Id not found in the collection both lead to the recovery
            // branch below.
            if (CurrentConfiguration.ActivedProfile != null)
                FirstProfile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);

            // Recovery: the device's current packet becomes a new profile 1, and its Id is saved
            // as the active profile.
            if (FirstProfile == null) {
                Logger.Error("KG828U database is broken");
                FirstProfile = new ProfileRaw {
                    ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1",
                    ProfileRawPacket = ProfileRawPacket
                };
                ProfilesCollection.Insert(FirstProfile);
                CurrentConfiguration.ActivedProfile = FirstProfile.Id;
                CurrentConfiguration.Updata();
            }
            else if (!FirstProfile.CompareWith(ProfileRawPacket)) {
                var Client = Locator.Current.GetService<IDeamonClient>();
                var content = new JObject(new JProperty("profile_packet", Convert.ToBase64String(FirstProfile.ProfileRawPacket)));
                Client.SendMessage(new PrimitiveMessage {
                    Schema = "pipe-1.0",
                    Path = "/kg828u/send_profile",
                    Session = Device.Session,
                    Content = content
                }, 1000);
            }

            //Display ProfilesList on RxApp
            IRoutableDeviceProfile CurrentProfile = null;
            // Every stored profile gets a view model and is attached to the collection. The one
            // whose Id matches ActivedProfile becomes CurrentProfile, which stays null if none
            // matches. The list additions are queued on the UI thread in collection order.
            foreach (var kProfile in ProfilesCollection.FindAll()) {
                EnableOpeartion(ProfilesCollection, kProfile);
                var profileModel = new DeviceProfileItemViewModel(this,
                        new ProfileViewModel(kProfile, this, Device),
                        kProfile.ProfileName,
                        DeviceViewModel.SelectProfileCommand,
                        DeviceViewModel.DeleteProfileCommand,
                        DeviceViewModel.RenameProfileCommand);
                if (kProfile.Id == CurrentConfiguration.ActivedProfile) {
                    CurrentProfile = profileModel;
                }

                RxApp.MainThreadScheduler.Schedule(() => {
                    DeviceViewModel.Profiles.Add(profileModel);
                });
            }
            // Queued after all the Profiles.Add calls, so the current profile is set only after
            // the list is filled. ProfileLoadded runs once per sync.
            RxApp.MainThreadScheduler.Schedule(() => {
                DeviceViewModel.SetCurrentProfile(CurrentProfile);
                //Call once to notify Device is loaded all profiles
                DeviceViewModel.ProfileLoadded();
            });

            // Replayed on the UI thread after the current profile is set, so the game mode reaches it.
            RxApp.MainThreadScheduler.Schedule(() =>
            {
            // Byte 384 of the device's current packet holds the game-mode state. Its decimal text
            // "0" maps to SyncGameMode("224") and "1" to SyncGameMode("225"). Any other value, or
            // a packet of 384 bytes or fewer, sends nothing.
            const int subGameModeOffset = 384;
            if (ProfileRawPacket.Length > subGameModeOffset) {
                string gameModeStauts = ProfileRawPacket[subGameModeOffset].ToString();
                switch (gameModeStauts) {
                    case "0": { SyncGameMode("224"); break; }
                    case "1": { SyncGameMode("225"); break; }
                }
            }
            });
        }

        /// <summary>
        /// Routes daemon messages by path. Unknown paths are ignored.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response) {
            switch (response.Path) {
                case "/kg828u/sync":
                    try {
                        ProcessProfile(response);
                    } catch (Exception) {
                        MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                    }
                    break;

                // The key packet holds one leading UInt16 that is skipped, then 31 UInt16 key ids;
                // 0 means an empty slot. A packet shorter than 64 bytes makes ReadUInt16 throw
                // EndOfStreamException, which this case does not catch.
                case "/kg828u/event/key":
                    BinaryReader EventKeyReader = new BinaryReader(new MemoryStream(Convert.FromBase64String((response.Content as JObject)["key_packet"].ToString())));
                    EventKeyReader.ReadUInt16();
                    HashSet<ushort> pressed = new HashSet<ushort>();
                    for (int i = 0; i < 31; i++) {
                        var id = EventKeyReader.ReadUInt16();
                        if (id != 0) pressed.Add(id);
                    }
                    // Newly pressed keys are the ones in this report but not the last one.
                    // Released keys are the ones in the last report but not this one. Example:
                    // previous {4,5} and now {5,6} give pressed {6} and released {4}. This report
                    // then becomes the queue for the next comparison.
                    var intersection = new HashSet<ushort>(pressed);
                    intersection.ExceptWith(CurrentKeyQueue);
                    KeyPressed(intersection);
                    var released = new HashSet<ushort>(CurrentKeyQueue);
                    released.ExceptWith(pressed);
                    KeyReleased(released);
                    CurrentKeyQueue = pressed;
                    break;

                // Parses the device's lighting packet, copies its primary color for the reported
                // effect into the Lighting object, and shows that effect in the profile view.
                case "/kg828u/event/light":
                    byte[] lighteffect_packet = Convert.FromBase64String((response.Content as JObject)["lighteffect_packet"].ToString());

                    BinaryReader EventLightReader = new BinaryReader(new MemoryStream(lighteffect_packet));

                    BinaryReader Old = new BinaryReader(new MemoryStream(lighteffect_packet));

                    Lighting lighting = new Lighting(EventLightReader, KG828UExtra.GetDeviceMatrixOfLighting(Device), Device);
                    int LightingEffect = lighting.GetEffect();
                    // Set before the view is updated, so the next WriteLightingPacket message is
                    // skipped instead of sent to the device.
                    isLight_Change_Syc = 1;
                    Color primary = lighting.GetColor(LightingEffect, true); //PRIMARY
                    lighting.SetPrimaryColor(LightingEffect, primary);
                    ProfileView.SetLightingEffect(LightingEffect);
                    break;
                // current_gamemode must be a hexadecimal string, because SyncGameMode parses it
                // base 16.
                case "/kg828u/event/gamemode":
                    string current_gamemode = (response.Content as JObject)["current_gamemode"].ToString();
                    SyncGameMode(current_gamemode);
                    break;

            }
        }

        /// <summary>
        /// Simulates a key press of two ids, both parsed as hexadecimal: 0 and key_packet. "224"
        /// becomes 0x224 = 548, so the set is {0, 548}. No matching release is ever sent. A string
        /// that is not valid hex makes Convert.ToUInt16 throw FormatException.
        /// </summary>
        void SyncGameMode(string key_packet) {
            ushort[] fake_game_key = { Convert.ToUInt16("0", 16),
             Convert.ToUInt16(key_packet, 16) };
            var pressed = new HashSet<ushort>(fake_game_key);
            KeyPressed(pressed);
        }
        /// <summary>
        /// Both key handlers tag the key set with the profile selected at the time of the event and
        /// publish it on the bus.
        /// </summary>
        void KeyReleased(HashSet<ushort> released) {
            Bus.SendMessage<(IRoutableDeviceProfile, HashSet<ushort>)>(
                (DeviceViewModel.GetSelectedProfile(), released), "OnKeyReleaseEvent");
        }

        void KeyPressed(HashSet<ushort> pressed) {
            Bus.SendMessage<(IRoutableDeviceProfile, HashSet<ushort>)>((DeviceViewModel.GetSelectedProfile(), pressed), "OnKeyPressedEvent");
        }

        /// <summary>
        /// profileId -1 is sent with the sync request. The reply comes back on "/kg828u/sync" and
        /// is handled by ProcessProfile.
        /// </summary>
        public override void OnDeviceConnected() {
            var Client = Locator.Current.GetService<IDeamonClient>();
            JObject content = new JObject(new JProperty("profileId", -1));

            // Device paths containing this USB vendor/product pair skip the device sync. Their
            // profiles come only from the database; a built-in packet is their default profile
            // data and seeds profile 1 when there is no valid active profile.
            if (Device.DevicePath.Contains("vid_056e&pid_10b3")) {
                // On this path the built-in packet is both DefaultProfileData and the seed for
                // profile 1. Both names refer to the same array.
                byte[] ProfileRawPacket = DefaultProfileData = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAACkANQArADkAAggBCAAAAAA6AB4AFAAEAB0ACAgAAAAAOwAfABoAFgAbAAQIAAAAADwAIAAIAAcABgAAAAAAAAA9ACEAFQAJABkAAAAAAAAAPgAiABcACgAFACwAAAAAAD8AIwAcAAsAEQCIAAAAAABAACQAGAANABAAAAwAAAAAQQAlAAwADgA2AEAIAAAAAEIAJgASAA8ANwABDAAAAABDACcAEwAzADgAZQAAAAAARAAtAC8ANAAgCBAIAAAAAEUALgAwACgAiQAAAAAAAABGACoAMQAyAIcAAAAAAAAARwBJAEwASwBSAFAAAAAAAEgASgBNAE4ATwBRAAAAAAABBQIAAAAAAAAAAAAAAAAA////AP8AAAAA/wAAAAD/AP8A/wD//wAAAP//AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAEAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA==");
                // Unlike ProcessProfile, this path never contacts the device: profiles are listed
                // from the database and nothing is compared or sent.
                if (CurrentConfiguration.ActivedProfile == null || ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile) == null) {
                    var FirstProfile = new ProfileRaw {
                        ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1",
                        ProfileRawPacket = ProfileRawPacket
                    };
                    ProfilesCollection.Insert(FirstProfile);
                    CurrentConfiguration.ActivedProfile = FirstProfile.Id;
                    CurrentConfiguration.Updata();
                }
                // Same listing as in ProcessProfile: view models for all stored profiles, list
                // additions queued on the UI thread, then the current profile is set and
                // ProfileLoadded is called.
                IRoutableDeviceProfile CurrentProfile = null;
                foreach (var kProfile in ProfilesCollection.FindAll()) {
                    EnableOpeartion(ProfilesCollection, kProfile);
                    var profileModel = new DeviceProfileItemViewModel(this,
                            new ProfileViewModel(kProfile, this, Device),
                            kProfile.ProfileName,
                            DeviceViewModel.SelectProfileCommand,
                            DeviceViewModel.DeleteProfileCommand,
                            DeviceViewModel.RenameProfileCommand);
                    if (kProfile.Id == CurrentConfiguration.ActivedProfile) {
                        CurrentProfile = profileModel;
                    }

                    RxApp.MainThreadScheduler.Schedule(() => {
                        DeviceViewModel.Profiles.Add(profileModel);
                    });
                }
                RxApp.MainThreadScheduler.Schedule(() => {
                    DeviceViewModel.SetCurrentProfile(CurrentProfile);
                    //Call once to notify Device is loaded all profiles
                    DeviceViewModel.ProfileLoadded();
                });
            } else {
                // Without status: the reply arrives later through OnMessage, not as a result of
                // this call.
                Client.SendMessageWithoutStatus(new PrimitiveMessage {
                    Schema = "pipe-1.0",
                    Path = "/kg828u/sync",
                    Method = 0,
                    Session = Device.Session,
                    Content = content
                });
            }
        }

        /// <summary>
        /// Disposing Disposables ends the bus subscriptions made in the constructor. Button actions
        /// registered under this device path are also removed from the locator.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            Disposables.Dispose();
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Clears local state first: all profile records, the configuration record and the macros,
        /// plus the shared color database file, which File.Delete ignores if it does not exist.
        /// After that the device itself is told to restore. CurrentConfiguration is deleted but
        /// kept in memory.
        /// </summary>
        public override void RestoreToFactory() {
            ProfilesCollection.DeleteMany(_ => true);
            CurrentConfiguration.Delete();
            CurrentMacroManager.Restory();
            File.Delete(GetFilePath("legion_user_KG828U_color.db", null));

            var Client = Locator.Current.GetService<IDeamonClient>();
            var content = new JObject();
            Client.SendMessage(new PrimitiveMessage {
                Schema = "pipe-1.0",
                Path = "/kg828u/restore_factory",
                Method = 1,
                Session = Device.Session,
                Content = content
            }, 1000);
        }

        /// <summary>
        /// A relative URI, resolved against the application's base location.
        /// </summary>
        public override ImageSource GetDeviceIcon() => new BitmapImage(new Uri(@"\Module\KG828U\Media\DeviceIcon.png", UriKind.Relative));

        /// <summary>
        /// Every command publishes ChangeKeyAction, which the constructor forwards with the
        /// selected profile, and then calls ProfileView.SetButtonClick. The returned menu contains
        /// five entries: Media, bind key, game mode, disable and restore to default.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction) {
            var BindKeyAction = ReactiveCommand.Create<(IDeviceButtonAction, IBareButtonAction), Unit>((param) => {
                Bus.SendMessage(param, "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            // Restore sends the button's own DefaultAction, not a fixed table entry.
            var RestoreToDefaultAction = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) => {
                Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, param.DefaultAction), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var DisableAction = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) => {
                Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, KeyboardActionTable.Disable), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var GameModOn = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) => {
                Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, KeyboardActionTable.GameModeNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var LightingModOn = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) => {
                Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, KeyboardActionTable.LightingNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var LightingSwitch = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) => {
                Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, KeyboardActionTable.LightingSwitch), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var ChangeAction = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) => {
                Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, KeyboardActionTable.Change), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var NoChangeAction = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) => {
                Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, KeyboardActionTable.NoChange), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var GameModeOn = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) => {
                Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, KeyboardActionTable.GameModeNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            // Opens a modal key-binding dialog owned by the main window. SetButtonClick runs
            // whether or not a change is sent.
            var ConfigureCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>((param) => {
                BindKeyWindow bindKeyWindow = new BindKeyWindow(Disposables) {
                    Owner = Application.Current.MainWindow
                };
                bindKeyWindow.deviceModule = SupportedDeviceModule();
                bindKeyWindow.ShowDialog();

                // A change is sent only if the dialog was confirmed, produced an action, and the
                // captured key name differs from the current action's name. Picking the same key
                // again sends nothing.
                if (bindKeyWindow.DialogResult == true && bindKeyWindow.mKBAction != null && bindKeyWindow.TextKeyName.Text != param.CurrentAction.Name) {
                    Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, bindKeyWindow.mKBAction), "ChangeKeyAction");
                }
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            return new ObservableCollection<System.Windows.Controls.Control>
            {
                MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Media"),LoadMedia(deviceButtonAction, BindKeyAction)),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.BindKey"),deviceButtonAction, ConfigureCommand),
                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.GameModeNoOff"),deviceButtonAction, GameModeOn),
                MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"),deviceButtonAction, DisableAction),
                MenuUtility.Create(Internationalization.FindString("Legion.RestoreToDefault"),deviceButtonAction, RestoreToDefaultAction)
            };
        }

        /// <summary>
        /// Only profiles backed by a ProfileViewModel are renamed. The new name is written to the
        /// database record through its attached collection.
        /// </summary>
        public override void RenameProfile(IRoutableDeviceProfile current,string name) {
            if (current.Detail is ProfileViewModel profile) {
                profile.ProfileRaw.ProfileName = name;
                profile.ProfileRaw.Updata();
            }
        }

        /// <summary>
        /// New profiles start from the default data: read during the last sync, or the built-in
        /// packet on the local-only path.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name) {
            // The record is attached to ProfilesCollection before Upsert so that it is stored
            // there. Until a sync or a local-only connect has run, DefaultProfileData is null.
            var raw = new ProfileRaw {
                ProfileName = name,
                ProfileRawPacket = DefaultProfileData
            };
            EnableOpeartion(ProfilesCollection, raw);
            //Copy to Database
            raw.Upsert();
            return new DeviceProfileItemViewModel(
                this,
                new ProfileViewModel(raw, this, Device),
                name, 
                DeviceViewModel.SelectProfileCommand, 
                DeviceViewModel.DeleteProfileCommand, 
                DeviceViewModel.RenameProfileCommand);
        }

        /// <summary>
        /// Makes the given profile the active one in the configuration, then sends its full packet
        /// to the device.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile) {
            if (profile.Detail is ProfileViewModel viewModel) {
                var Client = Locator.Current.GetService<IDeamonClient>();

                CurrentConfiguration.ActivedProfile = viewModel.ProfileRaw.Id;
                CurrentConfiguration.Upsert();

                var data = Convert.ToBase64String(viewModel.ProfileRaw.ProfileRawPacket);
                JObject content = new JObject(new JProperty("profile_packet", data));
                // Integer division: the delay is 220 for every full 64 bytes. A 448-byte packet
                // gives 7·220 = 1540, and a packet shorter than 64 bytes gives 0.
                var delay = viewModel.ProfileRaw.ProfileRawPacket.Length / 64 * 220;
                Client.SendMessage(new PrimitiveMessage {
                    Schema = "pipe-1.0",
                    Path = "/kg828u/send_profile",
                    Session = Device.Session,
                    Content = content
                }, delay);
            }
        }

        /// <summary>
        /// The database record is removed first. If the deleted profile was selected, the first
        /// other profile in the list becomes current and is written to the device.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile) {
            if (profile.Detail is ProfileViewModel viewModel) {
                viewModel.ProfileRaw.Delete();
            }
            if (profile == DeviceViewModel.GetSelectedProfile()) {
                var target = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(target);
                WriteCurrentProfileToDevice(target);
            }
        }

        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num) {
        }

        #endregion
    }
}

/*
 * Connects one KG828UR device to the UI and to a local LiteDB store, passing messages through a
 * daemon client. The constructor opens the database for the device's layout and loads or creates
 * the configuration. It then subscribes to bus messages that send USB backlight, game mode,
 * lighting and key-matrix writes to the daemon. On connect, the client either requests a sync or,
 * for one vid/pid, builds the profile list from local data alone. OnMessage handles the sync
 * reply, which reconciles stored and device profiles and fills DeviceViewModel. It also turns key
 * packets into pressed/released key sets, and lighting and game-mode events into UI updates.
 * CurrentKeyQueue carries key state from one key event to the next, and the static
 * isLight_Change_Syc links light events to outgoing lighting writes.
 */
using Legion.Haller;
using LiteDB;
using Newtonsoft.Json.Linq;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG828UR.Protocol;
using Galbetor.Module.KG828UR.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using Galbetor.Utility;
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

namespace Galbetor.Module.KG828UR
{
    public partial class DeviceClient : BaseDeviceClient
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        #region Common Properties        

        public override int ProfileCountLimitation => 268435455;
        /// <summary>
        /// Static, so it is shared by every DeviceClient. A device light event sets it to 1, and
        /// each WriteLightingPacket message that finds it above zero is dropped and decrements it
        /// instead of being sent.
        /// </summary>
        public static int isLight_Change_Syc = 0;

        #endregion

        #region Profile Properties

        private ILiteCollection<ProfileRaw> ProfilesCollection;

        /// <summary>
        /// Filled by ProcessProfile with the first 448 bytes of the device's default profile, or
        /// on the local-only path with the built-in packet.
        /// </summary>
        private byte[] DefaultProfileData;

        #endregion

        #region Configuration Properties

        /// <summary>
        /// The first record of the layout-specific configuration collection. Its ActivedProfile is
        /// the id of the stored profile treated as active during sync and connect.
        /// </summary>
        private Configuration CurrentConfiguration;

        #endregion

        protected LiteDatabase? CurrentDatabase;

        #region Device Layout
        public static string SupportedDeviceModule()
        {
            return "KG828UR";
        }

        public static void InitDeviceClient()
        {

        }

        /// <summary>
        /// Nonzero key codes held as of the last key event. The next event is diffed against it to
        /// find presses and releases.
        /// </summary>
        private HashSet<ushort> CurrentKeyQueue;

        protected void LoadDatabase()
        {
            // The database is looked up by a layout-aware name, so clients for the same layout
            // share one LiteDatabase instance.
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>($"{KG828URExtra.GetLayoutAwareableName(Device)}");

            if (CurrentDatabase == null)
            {
                // The file name is fixed, and the layout passed alongside selects the file
                // location, so each layout keeps its own store.
                var DatabasePath = CommonPath.GetFilePath("legion_user_kg828ur.db", KG828URExtra.GetKG828URKeyboardLayout(Device).ToString());
                Logger.Trace("KG828UR database file at: {0}", DatabasePath);

                // Registered lazily and then resolved at once, so the database file is opened
                // here, on first resolution.
                Locator.CurrentMutable.RegisterLazySingleton(() => new LiteDatabase(DatabasePath), $"{KG828URExtra.GetLayoutAwareableName(Device)}");
                CurrentDatabase = Locator.Current.GetService<LiteDatabase>($"{KG828URExtra.GetLayoutAwareableName(Device)}");
            }

            // Profiles live in the default collection for ProfileRaw, unlike the configuration
            // collection, which is named per layout.
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
        }

        /// <summary>
        /// Builds one menu entry for each media action, in the order play/pause, previous, next,
        /// volume up, volume down, mute. Each entry is wired to the given command.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction deviceButtonAction, IBareButtonAction bareButtonAction), Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(deviceButtonAction,KeyboardActionTable.PlayPause,Command),
                MenuUtility.CreateFromAction(deviceButtonAction,KeyboardActionTable.PrevTrack,Command),
                MenuUtility.CreateFromAction(deviceButtonAction,KeyboardActionTable.NextTrack,Command),
                MenuUtility.CreateFromAction(deviceButtonAction,KeyboardActionTable.VolUp,Command),
                MenuUtility.CreateFromAction(deviceButtonAction,KeyboardActionTable.VolDown,Command),
                MenuUtility.CreateFromAction(deviceButtonAction,KeyboardActionTable.VolMute,Command)
            };
        }

        #endregion Device Layout

        #region Constructor & Destructor

        public DeviceClient(PrimitiveDevice device)
            : base(device)
        {
            // Must run first: the macro manager and the configuration collection below both read
            // CurrentDatabase.
            LoadDatabase();

            CurrentKeyQueue = new HashSet<ushort>();

            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);

            NotifyKeyActionContextMenuChange();

            var ConfigurationCollection = CurrentDatabase.GetCollection<Configuration>($"Configuration_{KG828URExtra.GetKG828URKeyboardLayout(Device).ToString()}");
            // Only the first record is used. On a fresh database there is none, so a new one is
            // created and stored.
            CurrentConfiguration = ConfigurationCollection.FindAll().FirstOrDefault();

            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration();
                BaseModel.EnableOpeartion(ConfigurationCollection, CurrentConfiguration);
                CurrentConfiguration.Upsert();
            }
            else
                BaseModel.EnableOpeartion(ConfigurationCollection, CurrentConfiguration);


            // Makes this configuration resolvable by other code under the device's layout-aware
            // name.
            Locator.CurrentMutable.RegisterLazySingleton(() => CurrentConfiguration, KG828URExtra.GetKG828URLayoutAwareableName(Device));

            // Adds the selected profile and DefaultProfileData to a key-action change and forwards
            // it as ProfileChangeKeyAction.
            Bus.Listen<(IDeviceButtonAction deviceButtonAction, IBareButtonAction bareButtonAction)>("ChangeKeyAction").Subscribe(param =>
            {
                Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.deviceButtonAction, param.bareButtonAction, DefaultProfileData), "ProfileChangeKeyAction");
            }).DisposeWith(Disposables);


            var Client = Locator.Current.GetService<IDeamonClient>();

            // The backlight value is sent as a PIPE_SET with a fixed 1000 timeout, as are the
            // game-mode and lighting writes below.
            Bus.Listen<int>("WriteUsbBackLightPacket").Subscribe(usb_backlight =>
            {
                JObject content = new JObject(new JProperty("usb_backlight", usb_backlight));

                var request = new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg828ur/usb_backlight",
                    Method = (int)PIPE_COMMAND_TYPE.PIPE_SET,
                    Session = Device.Session,
                    Content = content
                };

                Client.SendMessage(request, 1000);


            }).DisposeWith(Disposables);

            Bus.Listen<string>("WriteGameModePacket").Subscribe(game_mode =>
            {
                JObject content = new JObject(new JProperty("game_mode", game_mode));

                var request = new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg828ur/game_mode",
                    Method = (int)PIPE_COMMAND_TYPE.PIPE_SET,
                    Session = Device.Session,
                    Content = content
                };

                Client.SendMessage(request, 1000);


            }).DisposeWith(Disposables);

            Bus.Listen<string>("WriteLightingPacket").Subscribe(lignting =>
            {
                JObject content = new JObject(new JProperty("lighting", lignting));

                // When a light event has just set the counter, one lighting write is skipped
                // rather than sent back to the device.
                if (isLight_Change_Syc <= 0)
                {
                    var request = new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg828ur/lighting",
                        Method = (int)PIPE_COMMAND_TYPE.PIPE_SET,
                        Session = Device.Session,
                        Content = content
                    };

                    Client.SendMessage(request, 1000);
                }
                else
                {
                    isLight_Change_Syc -= 1;
                }


            }).DisposeWith(Disposables);

            Bus.Listen<(string, int)>("WriteKeyMatrixPacket").Subscribe(packet =>
            {
                JObject content = new JObject(new JProperty("matrix", packet.Item1), new JProperty("macro_count", packet.Item2));

                // The timeout grows with the macro count: 120 plus 480 per macro. For example, 3
                // macros gives 120 + 3 × 480 = 1560.
                int match_time = 60 * 2 + packet.Item2 * 4 * 60 * 2;

                var request = new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg828ur/key_matrix",
                    Method = (int)PIPE_COMMAND_TYPE.PIPE_SET,
                    Session = Device.Session,
                    Content = content
                };

                Client.SendMessage(request, match_time);


            }).DisposeWith(Disposables);

        }
        #endregion Constructor & Destructor

        #region Message Processor
        protected void ProcessProfile(PrimitiveMessage response)
        {

            var param = (JObject)response.Content;

            // Index 1 of "profiles" is read as the device's active profile and index 0 as its
            // default profile.
            var profile_packet = param["profiles"][1]["profile"];

            byte[] temp = Convert.FromBase64String(param["profiles"][0]["profile"].ToString());
            // Only the first 448 bytes of the default profile are kept. A shorter packet is kept
            // whole.
            DefaultProfileData = temp.Take(448).ToArray();


            var ActiveProfilePacket = Convert.FromBase64String(profile_packet.ToString());
            ProfileRaw? CurrentProfileRaw = null;

            if (CurrentConfiguration.ActivedProfile != null)
                CurrentProfileRaw = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);

            // No configured active profile, or its id missing from the database: the device's
            // active packet is stored as a new profile, which becomes active.
            if (CurrentProfileRaw == null)
            {
                Logger.Error("KG828UR database is broken");
                CurrentProfileRaw = new ProfileRaw { ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1", ProfileRawPacket = ActiveProfilePacket };
                ProfilesCollection.Insert(CurrentProfileRaw);
                CurrentConfiguration.ActivedProfile = CurrentProfileRaw.Id;
                CurrentConfiguration.Updata();
            }
            else
            {
                // When the stored active profile differs from the device, the stored packet is
                // sent to the device, so local data wins.
                if (!CurrentProfileRaw.CompareWith(ActiveProfilePacket))
                {
                    var Client = Locator.Current.GetService<IDeamonClient>();

                    var profile_packet_string = Convert.ToBase64String(CurrentProfileRaw.ProfileRawPacket);

                    JObject content = new JObject(new JProperty("profile_packet", profile_packet_string));

                    var request = new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg828ur/send_profile",
                        Session = Device.Session,
                        Content = content
                    };
                    Client.SendMessage(request, 1000);
                }
            }

            IRoutableDeviceProfile? CurrentProfile = null;

            // Every stored profile gets an item, and the one whose id matches ActivedProfile
            // becomes current. If none matches, CurrentProfile stays null.
            foreach (var profile in ProfilesCollection.FindAll())
            {
                BaseModel.EnableOpeartion(ProfilesCollection, profile);
                var item = new DeviceProfileItemViewModel(this, new ProfileViewModel(profile, this, Device)
                    , profile.ProfileName, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand)
                {

                };

                if (profile.Id == CurrentConfiguration.ActivedProfile)
                    CurrentProfile = item;

                // Collection changes go through the UI scheduler. The adds are queued before the
                // scheduled SetCurrentProfile below, so they run ahead of it.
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

            // Replayed on the UI thread after the current profile is set, so the game mode reaches it.
            RxApp.MainThreadScheduler.Schedule(() =>
            {
            // Reads the byte at index 384 of the device's active packet. Packets of 384 bytes or
            // fewer skip the game-mode sync.
            int gamemode_location = 384;

            if (ActiveProfilePacket.Length > gamemode_location)
            {
                // The byte is formatted as decimal text, so a value of 0 gives "0" and 1 gives
                // "1". Any other value sends no game-mode sync.
                var char383 = ActiveProfilePacket[gamemode_location].ToString();

                if (char383 == "0")
                {
                    SyncGameMode("224");
                }
                else if (char383 == "1")
                {
                    SyncGameMode("225");
                }
            }
            });


        }

        protected override void OnMessage(PrimitiveMessage response)
        {
            switch (response.Path)
            {
                case "/kg828ur/sync":
                    {
                        try
                        {
                            // Any exception from parsing the sync reply removes the device. The
                            // message goes through the global MessageBus, not Bus.
                            ProcessProfile(response);
                        }
                        catch (Exception e)
                        {
                            MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                        }
                        break;
                    }

                case "/kg828ur/event/key":
                    {
                        var param = (JObject)response.Content;
                        var key_packet = param["key_packet"];

                        // The packet must hold at least 64 bytes, a 2-byte prefix plus 31 two-byte
                        // codes. BinaryReader reads the codes little-endian.
                        var KeyPacket = Convert.FromBase64String(key_packet.ToString());
                        MemoryStream rx_memory_stream = new MemoryStream(KeyPacket);
                        BinaryReader rx_reader = new BinaryReader(rx_memory_stream);

                        rx_reader.ReadUInt16(); //Remove prefix

                        HashSet<ushort> NewKeyQueue = new HashSet<ushort>();

                        for (int i = 0; i < 31; i++)
                        {
                            ushort HidValue = rx_reader.ReadUInt16();
                            // Zero slots are skipped, so only nonzero codes enter the set.
                            if ((ushort)HidValue != 0x0000)
                            {
                                NewKeyQueue.Add((ushort)HidValue);
                            }
                        }

                        //KeyPressed
                        HashSet<ushort> Pressed = new HashSet<ushort>(NewKeyQueue);
                        // Pressed means now held but not held before. For example, with {4, 5}
                        // before and {5, 6} now, pressed is {6} and released is {4}.
                        Pressed.ExceptWith(CurrentKeyQueue);

                        KeyPressed(Pressed);

                        //KeyReleased
                        var Released = new HashSet<ushort>(CurrentKeyQueue);
                        Released.ExceptWith(NewKeyQueue);

                        KeyReleased(Released);
                        // The new set replaces the old one, so the next event is compared against
                        // this one.
                        CurrentKeyQueue = NewKeyQueue;


                        break;
                    }
                case "/kg828ur/event/light":
                    {
                        var param = (JObject)response.Content;
                        var lighting_effect_packet = param["lighteffect_packet"];

                        var LightingEffectPacket = Convert.FromBase64String(lighting_effect_packet.ToString());
                        MemoryStream rx_memory_stream = new MemoryStream(LightingEffectPacket);
                        BinaryReader rx_reader = new BinaryReader(rx_memory_stream);

                        MemoryStream tx_memory_stream = new MemoryStream(LightingEffectPacket);
                        BinaryReader tx_reader = new BinaryReader(tx_memory_stream);

                        // Only rx_reader feeds the Lighting parser, together with the device's
                        // lighting matrix.
                        var lighting = new Lighting(rx_reader, KG828URExtra.GetDeviceMatrixOfLighting(Device), Device);
                        var lighting_index = lighting.GetEffect();
                        // Set before the colour update, so the lighting write that the update may
                        // raise is dropped by the WriteLightingPacket handler.
                        isLight_Change_Syc = 1;
                        var new_color = lighting.GetColor(lighting_index, true);

                        lighting.SetPrimaryColor(lighting_index, new_color);

                        ProfileView.SetLightingEffect(lighting_index);

                        break;
                    }
                case "/kg828ur/event/gamemode":
                    {
                        var param = (JObject)response.Content;
                        var current_gamemode = param["current_gamemode"];
                        // The event's game-mode value is passed through as text, the same form
                        // ProcessProfile uses.
                        SyncGameMode(current_gamemode.ToString());
                        break;
                    }
                default:
                    break;
            }
        }

        private void SyncGameMode(string key_packet)
        {
            // Both strings are parsed as hex: "0" gives 0 and "224" gives 0x224 = 548. The set
            // therefore holds 0 and the parsed code.
            HashSet<ushort> NewKeyQueue = new HashSet<ushort>()
            {
                Convert.ToUInt16("0", 16),
                Convert.ToUInt16(key_packet, 16)
            };

            HashSet<ushort> Pressed = new HashSet<ushort>(NewKeyQueue);


            // Only a press is sent. No release follows, so CurrentKeyQueue is left unchanged.
            KeyPressed(Pressed);
        }

        private void KeyReleased(HashSet<ushort> released)
        {
            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), released), "OnKeyReleaseEvent");
        }

        private void KeyPressed(HashSet<ushort> pressed)
        {
            Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), pressed), "OnKeyPressedEvent");
        }
        #endregion Message Processor

        #region Message Sender
        public override void OnDeviceConnected()
        {
            var Client = Locator.Current.GetService<IDeamonClient>();

            // The sync request asks for profileId -1. Its reply arrives in OnMessage under
            // "/kg828ur/sync" and is handled by ProcessProfile.
            JObject content = new JObject(new JProperty("profileId", -1));

            // Devices whose path contains this vid/pid send no sync request. Their profiles are
            // loaded from the local database only; a built-in packet is their default profile
            // data, stored when no active profile exists.
            if (Device.DevicePath.Contains("vid_056e&pid_10b5"))
            {

                DefaultProfileData = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAACkANQArADkAAggBCAAAAAA6AB4AFAAEAB0ACAgAAAAAOwAfABoAFgAbAAQIAAAAADwAIAAIAAcABgAAAAAAAAA9ACEAFQAJABkAAAAAAAAAPgAiABcACgAFACwAAAAAAD8AIwAcAAsAEQCIAAAAAABAACQAGAANABAAAAwAAAAAQQAlAAwADgA2AEAIAAAAAEIAJgASAA8ANwABDAAAAABDACcAEwAzADgAZQAAAAAARAAtAC8ANAAgCBAIAAAAAEUALgAwACgAiQAAAAAAAABGACoAMQAyAIcAAAAAAAAARwBJAEwASwBSAFAAAAAAAEgASgBNAE4ATwBRAAAAAAABBQIAAAAAAAAAAAAAAAAA////AP8AAAAA/wAAAAD/AP8A/wD//wAAAP//AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAEAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA==");
                // The built-in packet is stored as a new active profile only when no active
                // profile exists or its record is gone.
                if (CurrentConfiguration.ActivedProfile == null ||
                    ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile) == null)
                {
                    var profile = DefaultProfileData;

                    var CurrentProfileRaw = new ProfileRaw { ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1", ProfileRawPacket = profile };
                    ProfilesCollection.Insert(CurrentProfileRaw);
                    CurrentConfiguration.ActivedProfile = CurrentProfileRaw.Id;
                    CurrentConfiguration.Updata();
                }


                IRoutableDeviceProfile? CurrentProfile = null;
                // Builds the list the same way ProcessProfile does, but nothing is compared with
                // or sent to the device.
                foreach (var profile in ProfilesCollection.FindAll())
                {
                    BaseModel.EnableOpeartion(ProfilesCollection, profile);
                    var item = new DeviceProfileItemViewModel(this, new ProfileViewModel(profile, this, Device)
                        , profile.ProfileName, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand)
                    {

                    };

                    if (profile.Id == CurrentConfiguration.ActivedProfile)
                        CurrentProfile = item;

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

            var request = new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg828ur/sync",
                Method = (int)PIPE_COMMAND_TYPE.PIPE_GET,
                Session = Device.Session,
                Content = content
            };

            // Sent without a status timeout. The profile list is built only when the reply comes
            // back through OnMessage.
            Client.SendMessageWithoutStatus(request);
        }

        #endregion Message Sender

        #region Release
        public override void Dispose()
        {
            // The base is disposed first, then the bus subscriptions made in the constructor, then
            // the button-action registrations under this device's path.
            base.Dispose();
            Disposables.Dispose();
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        public override void RestoreToFactory()
        {
            // Clears every stored profile and the configuration record, and resets the macros,
            // before the device itself is asked to restore factory settings.
            ProfilesCollection.DeleteMany(_ => true);
            CurrentConfiguration.Delete();
            CurrentMacroManager.Restory();

            // The colour database file is deleted from the common path without a layout folder,
            // unlike the per-layout profile database.
            File.Delete(CommonPath.GetFilePath("legion_user_KG828UR_color.db"));
            var Client = Locator.Current.GetService<IDeamonClient>();


            JObject content = new JObject();

            var request = new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg828ur/restore_factory",
                Method = (int)PIPE_COMMAND_TYPE.PIPE_SET,
                Session = Device.Session,
                Content = content
            };

            Client.SendMessage(request, 1000);
        }
        #endregion Release

    }
}

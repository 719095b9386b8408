/*
 * Connects one keyboard model to the app. It keeps named profiles and a configuration record in a
 * LiteDB file chosen per keyboard layout. It exchanges "pipe-1.0" messages with the daemon client,
 * which carry profile packets, lighting, game mode, USB backlight and key-matrix data. The
 * constructor loads the database and configuration, then subscribes to bus messages and forwards
 * each one to the device. OnDeviceConnected either builds the profile list from an embedded packet
 * or asks for a sync. OnMessage handles the sync reply, key events, lighting events and game-mode
 * events, turning key snapshots into pressed and released sets.
 */
using LiteDB;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG829URJP.Protocol;
using Galbetor.Module.KG829URJP.Protocol.Layout;
using Galbetor.Module.KG829URJP.Protocol.Layout.Mutation;
using Galbetor.Service;
using System.IO;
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
using Legion.Haller;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Galbetor.Module.KG829URJP
{
    /// <summary>
    /// Device client whose state lives in the layout-specific LiteDB database, the Configuration
    /// record and the cached DefaultProfileData. The constructor must run LoadDatabase before
    /// anything else touches the collections.
    /// </summary>
    public class DeviceClient : BaseDeviceClient

    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Profile store. LoadDatabase fills it, and ProcessProfile, OnDeviceConnected,
        /// CreateProfile and RestoreToFactory read or change it.
        /// </summary>
        private ILiteCollection<ProfileRaw> ProfilesCollection;
        /// <summary>
        /// First 448 bytes of the device default profile, or the whole embedded packet on the
        /// local-only path. It stays unset until one of those runs, and CreateProfile and the
        /// ChangeKeyAction forwarding both read it.
        /// </summary>
        private byte[] DefaultProfileData;
        /// <summary>
        /// Persisted settings whose ActivedProfile id decides which stored profile is treated as
        /// current on sync and on connect.
        /// </summary>
        private Configuration CurrentConfiguration;
        protected LiteDatabase CurrentDatabase;
        /// <summary>
        /// Key codes held in the previous key-event snapshot. Each new snapshot is diffed against
        /// it and then replaces it.
        /// </summary>
        private HashSet<ushort> CurrentKeyQueue;
        /// <summary>
        /// Shared by every instance because it is static. A device lighting event sets it to 1, and
        /// the next WriteLightingPacket message is then consumed without sending, bringing it back
        /// to 0.
        /// </summary>
        public static int isLight_Change_Syc = 0;
        /// <summary>
        /// Module identifier. It is also handed to BindKeyWindow so the dialog knows which device
        /// it serves.
        /// </summary>
        public static string SupportedDeviceModule()
        {
            return "KG829URJP";
        }

        public static void InitDeviceClient()
        {
        }

        /// <summary>
        /// Reuses a LiteDatabase already registered under the layout-aware name, so clients sharing
        /// that name share one database instance. Otherwise it registers a lazy singleton that
        /// opens a per-layout file and resolves it.
        /// </summary>
        protected void LoadDatabase()
        {
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(Device.GetLayoutAwareableName());
            if (CurrentDatabase == null)
            {
                string path = CommonPath.GetFilePath("legion_user_kg829urjp.db", Device.GetKG829URJPKeyboardLayout().ToString());
                Logger.Trace("KG829URJP database file at: {0}", path);
                Locator.CurrentMutable.RegisterLazySingleton(() => new LiteDatabase(path), Device.GetLayoutAwareableName());
                CurrentDatabase = Locator.Current.GetService<LiteDatabase>(Device.GetLayoutAwareableName());
            }
            // The profile collection is bound to whichever database was resolved above.
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
        }

        /// <summary>
        /// Builds the media submenu with six entries: play/pause, previous, next, volume up, volume
        /// down and mute. Each entry invokes Command with the button and its chosen action.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction,
            ReactiveCommand<(IDeviceButtonAction wrapper, IBareButtonAction action), Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                
                (Control)MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PlayPause, Command),
                (Control)MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PrevTrack, Command),
                (Control)MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.NextTrack, Command), 
                (Control)MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolUp, Command), 
                (Control)MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolDown, Command),
                (Control)MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolMute, Command)
            };
        }

        public override int ProfileCountLimitation => 268435455;

        /// <summary>
        /// Construction order matters because the macro manager and the configuration collection
        /// both need CurrentDatabase, which LoadDatabase sets.
        /// </summary>
        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            {
                LoadDatabase();
                CurrentKeyQueue = new HashSet<ushort>();
                CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);
                NotifyKeyActionContextMenuChange();
                // The configuration collection name carries the keyboard layout, so each layout
                // keeps its own active-profile record. Only the first stored record is used.
                ILiteCollection<Configuration> configurations = CurrentDatabase.GetCollection<Configuration>("Configuration_" + Device.GetKG829URJPKeyboardLayout().ToString());
                CurrentConfiguration = configurations.FindAll().FirstOrDefault();
                // On first run a fresh Configuration is bound to its collection and stored.
                // Otherwise the loaded one is bound, so that later Upsert/Updata calls on it reach
                // the same collection.
                if (CurrentConfiguration == null)
                {
                    CurrentConfiguration = new Configuration();
                    BaseModel.EnableOpeartion(configurations, CurrentConfiguration);
                    CurrentConfiguration.Upsert();
                }
                else
                {
                    BaseModel.EnableOpeartion(configurations, CurrentConfiguration);
                }

                // Exposes this configuration to other components under the layout-aware name.
                Locator.CurrentMutable.RegisterLazySingleton(() => CurrentConfiguration,
                        Device.GetKG829URJPLayoutAwareableName());
                // Every subscription here is added to Disposables, which Dispose tears down, so
                // that no bus message reaches a disposed client.
                Bus
                    .Listen<(IDeviceButtonAction wrapper, IBareButtonAction action)>("ChangeKeyAction")
                    .Subscribe(
                        param =>
                        {
                            // Every key-action change is forwarded together with
                            // DefaultProfileData.
                            Bus
                                .SendMessage((DeviceViewModel.GetSelectedProfile(), param.wrapper, param.action, DefaultProfileData), "ProfileChangeKeyAction");
                        }).DisposeWith(Disposables);

                var Client = Locator.Current.GetService<IDeamonClient>();

                // Forwards a USB-backlight value to the device as a "usb_backlight" property, with
                // a timeout of 1000.
                Bus.Listen<int>("WriteUsbBackLightPacket").Subscribe(usb_backlight =>
                {
                    JObject data = new JObject(new JProperty("usb_backlight", usb_backlight));
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg829urjp/usb_backlight",
                        Method = 1,
                        Session = Device.Session,
                        Content = data
                    }, 1000);
                }).DisposeWith(Disposables);

                // Forwards the game-mode string as-is to the device, with a timeout of 1000.
                Bus.Listen<String>("WriteGameModePacket").Subscribe(game_mode =>
                {
                    JObject data = new JObject(new JProperty("game_mode", game_mode));
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg829urjp/game_mode",
                        Method = 1,
                        Session = Device.Session,
                        Content = data
                    }, 1000);
                }).DisposeWith(Disposables);

                // The lighting payload is base64 text. It is decoded here, so text that is not
                // valid base64 makes Convert throw before anything is sent.
                Bus.Listen<String>("WriteLightingPacket").Subscribe(lignting =>
                {
                    JObject data = new JObject(new JProperty("lighting", lignting));
                    var lightingdata = Convert.FromBase64String(lignting);
                    // When a device lighting event has just set the counter, this write is treated
                    // as an echo and swallowed instead of being sent back to the device.
                    if (isLight_Change_Syc <= 0)
                    {
                        Client.SendMessage(new PrimitiveMessage
                        {
                            Schema = "pipe-1.0",
                            Path = "/kg829urjp/lighting",
                            Method = 1,
                            Session = Device.Session,
                            Content = data
                        }, 1000);

                    }
                    else
                    {
                        isLight_Change_Syc--;
                    }

                }).DisposeWith(Disposables);

                // The timeout grows with the macro count as 120 + count × 480. For example, 0
                // macros gives 120 and 3 macros gives 1560.
                Bus.Listen<(String, int)>("WriteKeyMatrixPacket").Subscribe(packet =>
                {
                    var (key_matrix, count) = packet;
                    JObject data = new JObject(new JProperty("matrix", key_matrix), new JProperty("macro_count", count));
                    long timeout = 120 + count * 4 * 120;
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg829urjp/key_matrix",
                        Method = 1,
                        Session = Device.Session,
                        Content = data
                    }, (int)timeout);
                }).DisposeWith(Disposables);
            }
        }

        /// <summary>
        /// Handles the sync reply. The profiles array holds the device default packet at index 0
        /// and the live device profile at index 1.
        /// </summary>
        protected void ProcessProfile(PrimitiveMessage response)
        {

            var data = (response.Content as JObject);
            var profile_packet = data["profiles"][1]["profile"];

            var def_rawDataPacket = Convert.FromBase64String(data["profiles"][0]["profile"].ToString());
            // Only the first 14 × 32 = 448 bytes of the default packet are kept as the template
            // for new profiles.
            DefaultProfileData = def_rawDataPacket.Take(14 * 32).ToArray();


            byte[] ProfileRawDataPacket = Convert.FromBase64String(profile_packet.ToString());

            ProfileRaw profile = null;


            // A null ActivedProfile id, or one with no matching record, both fall through to
            // creating "Profile 1" from the packet the device just reported.
            if (CurrentConfiguration.ActivedProfile != null)
            {
                profile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
            }

            if (profile == null)
            {
                Logger.Error("KG829URJP database is broken");
                {
                    profile = new ProfileRaw()
                    {
                        ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1",
                        ProfileRawPacket = ProfileRawDataPacket
                    };
                    ProfilesCollection.Insert(profile);
                    // Insert assigns the new Id, so it has to run before the id is copied into the
                    // configuration and saved.
                    CurrentConfiguration.ActivedProfile = profile.Id;
                    CurrentConfiguration.Updata();
                }
            }
            else
            {
                // If the stored active profile differs from what the device reports, the stored
                // packet wins and is pushed to the device.
                if (!profile.CompareWith(ProfileRawDataPacket))
                {
                    var Client = Locator.Current.GetService<IDeamonClient>();
                    string data1 = Convert.ToBase64String(profile.ProfileRawPacket);
                    JObject dises = new JObject(new JProperty("profile_packet", data1));
                    Client.SendMessage(new PrimitiveMessage
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg829urjp/send_profile",
                        Session = Device.Session,
                        Content = dises
                    }, 1000);
                }
            }

            // Stays null if no stored profile matches ActivedProfile, and SetCurrentProfile then
            // receives null.
            IRoutableDeviceProfile CurrentProfile = null;
            foreach (var p in ProfilesCollection.FindAll())
            {
                // Each loaded profile is bound to its collection before any view model can rename,
                // update or delete it.
                BaseModel.EnableOpeartion(ProfilesCollection, p);
                var item = new DeviceProfileItemViewModel(
                    this,
                    new ProfileViewModel(p, this, Device),
                    p.ProfileName,
                    DeviceViewModel.SelectProfileCommand,
                    DeviceViewModel.DeleteProfileCommand,
                    DeviceViewModel.RenameProfileCommand);
                if (p.Id == CurrentConfiguration.ActivedProfile)
                    CurrentProfile = item;
                // Collection changes are marshalled to the UI thread. They are queued in loop
                // order, so profiles appear in database order.
                RxApp.MainThreadScheduler.Schedule(() =>
                {
                    DeviceViewModel.Profiles.Add(item);
                });
            }

            // Queued after all the Add calls, so the current profile is already in the list when
            // it is selected and loading is reported.
            RxApp.MainThreadScheduler.Schedule(() =>
            {
                DeviceViewModel.SetCurrentProfile(CurrentProfile);
                DeviceViewModel.ProfileLoadded();
            });
            // Byte 384 of the device packet selects the game-mode code to report. A value of 0
            // maps to "224" and 1 maps to "225"; any other value is ignored. Packets of 384 bytes
            // or fewer skip the check.
            // Replayed on the UI thread after the current profile is set, so the game mode reaches it.
            RxApp.MainThreadScheduler.Schedule(() =>
            {
            int PowerLocate = 384;
            if (ProfileRawDataPacket.Length > PowerLocate)
            {
                switch (ProfileRawDataPacket[PowerLocate].ToString())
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
        /// Dispatches daemon messages by path. Paths it does not recognize are ignored.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            switch (response.Path)
            {
                case "/kg829urjp/sync":
                    // Any exception while processing the sync reply, such as a missing field or
                    // bad base64, is reported as the device being removed for this session.
                    try
                    {
                        ProcessProfile(response);
                    }
                    catch (Exception)
                    {
                        MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                    }

                    break;
                case "/kg829urjp/event/key":
                    {
                        // The key packet is one leading 16-bit word that is skipped, then 31
                        // little-endian 16-bit key codes. The packet must therefore hold at least
                        // 64 bytes, or ReadUInt16 throws.
                        BinaryReader key_data = new BinaryReader(new MemoryStream(Convert.FromBase64String(((response.Content as JObject)["key_packet"]).ToString())));
                        key_data.ReadUInt16();
                        var key_queue = new HashSet<ushort>();
                        for (int i = 0; i < 31; i++)
                        {
                            var key = key_data.ReadUInt16();
                            // Zero marks an empty slot, and because the codes go into a set,
                            // duplicate codes collapse.
                            if (key == 0) continue;
                            key_queue.Add(key);
                        }

                        // The diff against the previous snapshot decides the events. With previous
                        // {4,5} and new {5,6}, 6 is reported as pressed and 4 as released, while 5
                        // produces no event.
                        var pressed = new HashSet<ushort>(key_queue);
                        pressed.ExceptWith(CurrentKeyQueue);
                        KeyPressed(pressed);
                        var released = new HashSet<ushort>(CurrentKeyQueue);
                        released.ExceptWith(key_queue);
                        KeyReleased(released);
                        // The new snapshot replaces the old one only after both events have been
                        // sent.
                        CurrentKeyQueue = key_queue;
                    }
                    break;
                case "/kg829urjp/event/light":
                    {
                        // Lighting decodes the effect and colour from the event packet, and the
                        // view is then updated to match.
                        var ligthon_effect = Convert.FromBase64String(((response.Content as JObject)["lighteffect_packet"]).ToString());
                        BinaryReader ligthon_effect_data = new BinaryReader(new MemoryStream(ligthon_effect));
                        var ligthe_sdata = new BinaryReader(new MemoryStream(ligthon_effect));
                        Lighting lighting = new Lighting(ligthon_effect_data, Device.GetDeviceMatrixOfLighting(),Device);
                        int effect = lighting.GetEffect();
                        // Arms the echo suppression, so the lighting write the view may trigger
                        // next is not sent back to the device.
                        isLight_Change_Syc = 1;
                        Color color = lighting.GetColor(effect, true);
                        lighting.SetPrimaryColor(effect, color);
                        ProfileView.SetLightingEffect(effect);


                        break;
                    }
                case "/kg829urjp/event/gamemode":
                    {
                        // The current game mode arrives as hexadecimal text and is replayed as a
                        // key press.
                        var key_packet = ((response.Content as JObject)["current_gamemode"]).ToString();
                        SyncGameMode(key_packet);
                    }
                    break;
            }
        }

        /// <summary>
        /// Parses key_packet as hexadecimal. "224" gives 0x224, so the set sent as pressed is {0,
        /// 0x224}. For "0" the set holds only 0, and text that is not hex makes Convert throw.
        /// </summary>
        private void SyncGameMode(string key_packet)
        {
            var key_queue = new HashSet<ushort>(new HashSet<ushort>
            {
                Convert.ToUInt16("0", 16),
                Convert.ToUInt16(key_packet, 16)
            });
            KeyPressed(key_queue);
        }

        /// <summary>
        /// Key events are tagged with the selected profile so that subscribers apply them to it.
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
        /// The sync request asks with profileId -1. The reply then returns on the "/kg829urjp/sync"
        /// path and is handled by ProcessProfile through OnMessage.
        /// </summary>
        public override void OnDeviceConnected()
        {
            var Client = Locator.Current.GetService<IDeamonClient>();
            JObject dises = new JObject(new JProperty("profileId", -1));
            // For this device path, the profile list is built locally from the embedded packet and
            // no sync is requested. The same packet is DefaultProfileData.
            if (Device.DevicePath.Contains("vid_056e&pid_10b8"))
            {
                byte[] ProfileRawDataPacket = DefaultProfileData = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAACkANQArADkAAggBCAAAAAA6AB4AFAAEAB0ACAgAAAAAOwAfABoAFgAbAAQIAAAAADwAIAAIAAcABgAAAAAAAAA9ACEAFQAJABkAAAAAAAAAPgAiABcACgAFACwAAAAAAD8AIwAcAAsAEQCIAAAAAABAACQAGAANABAAAAwAAAAAQQAlAAwADgA2AEAIAAAAAEIAJgASAA8ANwABDAAAAABDACcAEwAzADgAZQAAAAAARAAtAC8ANAAgCBAIAAAAAEUALgAwACgAiQAAAAAAAABGACoAMQAyAIcAAAAAAAAARwBJAEwASwBSAFAAAAAAAEgASgBNAE4ATwBRAAAAAAABAAIAAAAAAAAAAAAAAAAA////AP8AAAAA/wAAAAD/AP8A/wD//wAAAP//AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAEAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA==");
                // A profile is only created when none is active or the active id no longer exists,
                // so an existing active profile is kept unchanged.
                if (CurrentConfiguration.ActivedProfile == null || ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile) == null)
                {

                    ProfileRaw profile = new ProfileRaw()
                    {
                        ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1",
                        ProfileRawPacket = ProfileRawDataPacket
                    };
                    ProfilesCollection.Insert(profile);
                    // Insert has already assigned the Id that is saved here as active.
                    CurrentConfiguration.ActivedProfile = profile.Id;
                    CurrentConfiguration.Updata();
                }

                IRoutableDeviceProfile CurrentProfile = null;

                // Mirrors the list building in ProcessProfile: each profile is bound, wrapped and
                // added on the UI thread, and the current profile is selected once all adds are
                // queued.
                foreach (var p in ProfilesCollection.FindAll())
                {
                    BaseModel.EnableOpeartion(ProfilesCollection, p);
                    var item = new DeviceProfileItemViewModel(
                   this,
                   new ProfileViewModel(p, this, Device),
                   p.ProfileName,
                   DeviceViewModel.SelectProfileCommand,
                   DeviceViewModel.DeleteProfileCommand,
                   DeviceViewModel.RenameProfileCommand);
                    if (p.Id == CurrentConfiguration.ActivedProfile)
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
            }
            else
            {
                // Sent without waiting for a status reply, because the profile data comes back as
                // a separate sync message.
                Client.SendMessageWithoutStatus(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg829urjp/sync",
                    Method = 0,
                    Session = Device.Session,
                    Content = dises
                });
            }

            }

        /// <summary>
        /// Tears down the base first, then the bus subscriptions. It then removes the button-action
        /// registrations keyed by this device path.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Disposables.Dispose();
            Locator.CurrentMutable
                .UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Clears local state before telling the device to restore: all profiles, the configuration
        /// record and the macros, and it deletes the colour database file. The restore request
        /// itself carries an empty content object.
        /// </summary>
        public override void RestoreToFactory()
        {
            ProfilesCollection.DeleteMany(_ => true);
            CurrentConfiguration.Delete();
            CurrentMacroManager.Restory();
            File.Delete(CommonPath.GetFilePath("legion_user_KG829URJP_color.db", null));
            var Client = Locator.Current.GetService<IDeamonClient>();

            JObject data = new JObject();
            Client.SendMessage(new PrimitiveMessage
            {
                Schema = "pipe-1.0",
                Path = "/kg829urjp/restore_factory",
                Method = 1,
                Session = Device.Session,
                Content = data
            }, 1000);
        }

        public override ImageSource GetDeviceIcon()
        {
            // The icon is loaded from a path relative to the application.
            return new BitmapImage(new Uri(@"\Module\KG829URJP\Media\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Builds the key context menu. Each command sends a (button, action) pair on
        /// "ChangeKeyAction". The constructor forwards each such pair, together with the selected
        /// profile and DefaultProfileData, as "ProfileChangeKeyAction".
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            var ChangeActionCommand = ReactiveCommand.Create<(IDeviceButtonAction wrapper, IBareButtonAction action), Unit>(param =>
            {
                Bus.SendMessage(param, "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Used by the "restore to default" entry, so it reverts the button to its own
            // DefaultAction instead of a fixed table action.
            var Media = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, param.DefaultAction), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var NoChangeActionCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.Disable), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var LightNoOffCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.LightingNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var LightCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.LightingSwitch), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var GameModeNoOffCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.GameModeNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var Fncommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.Fn), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Opens a modal binding dialog owned by the main window. It sends a change only if the
            // dialog returned true, produced an action, and named a key that differs from the
            // current action's name.
            var BindKeyCommand = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                BindKeyWindow bindKeyWindow = new BindKeyWindow(Disposables);
                bindKeyWindow.deviceModule = SupportedDeviceModule();
                bindKeyWindow.Owner = Application.Current.MainWindow;
                bindKeyWindow.ShowDialog();

                if (bindKeyWindow.DialogResult == true && bindKeyWindow.mKBAction != null && bindKeyWindow.TextKeyName.Text != param.CurrentAction.Name)
                {
                    Bus.SendMessage((param, (IBareButtonAction)bindKeyWindow.mKBAction), "ChangeKeyAction");
                }
                
                // The view is notified whether or not the binding changed.
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            return new ObservableCollection<Control>
            {
                (Control)MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction, ChangeActionCommand)),
                (Control)MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, BindKeyCommand),
                (Control)MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.GameModeNoOff"), deviceButtonAction, GameModeNoOffCommand),
                (Control)MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.FnKey"), deviceButtonAction, Fncommand),
                (Control)MenuUtility.Create(Internationalization.FindString("Legion.Mouse.LightingNoOff"), deviceButtonAction,LightNoOffCommand),
                (Control)MenuUtility.Create(Internationalization.FindString("Legion.Mouse.LightingSwitch"), deviceButtonAction,LightCommand),
                (Control)MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction,NoChangeActionCommand),
                (Control)MenuUtility.Create(Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction,Media)
            };
        }

        /// <summary>
        /// Only profiles backed by a ProfileViewModel are renamed, and the new name is persisted at
        /// once. Any other detail type is ignored.
        /// </summary>
        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            if (current.Detail is ProfileViewModel profile)
            {
                {
                    profile.ProfileRaw.ProfileName = name;
                    profile.ProfileRaw.Updata();
                }
            }
        }

        /// <summary>
        /// New profiles start from the device default packet (captured during sync, or the embedded
        /// packet on the local-only path), not from the current profile.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            // The packet array is assigned, not copied, so this profile shares the
            // DefaultProfileData array.
            ProfileRaw profile = new ProfileRaw()
            {
                ProfileName = name,
                ProfileRawPacket = DefaultProfileData
            };
            // The profile is bound to the collection first, so that Upsert stores it there.
            BaseModel.EnableOpeartion(ProfilesCollection, profile);
            profile.Upsert();

            return new DeviceProfileItemViewModel(
                this,
                new ProfileViewModel(profile, this, Device),
                name,
                DeviceViewModel.SelectProfileCommand,
                DeviceViewModel.DeleteProfileCommand,
                DeviceViewModel.RenameProfileCommand
            );
        }

        /// <summary>
        /// Marks the profile as active and persists that before sending, so a later sync compares
        /// against this profile.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel p)
            {
                var Client = Locator.Current.GetService<IDeamonClient>();
                CurrentConfiguration.ActivedProfile = p.ProfileRaw.Id;
                CurrentConfiguration.Upsert();
                string data = Convert.ToBase64String(p.ProfileRaw.ProfileRawPacket);
                JObject dises = new JObject(new JProperty("profile_packet", data));
                // The timeout scales with packet size in whole 64-byte blocks at 220 each. A
                // 448-byte packet gives 7 × 220 = 1540, and a packet under 64 bytes gives 0.
                int time_out = (p.ProfileRaw.ProfileRawPacket.Length / 64 * 220);
                Client.SendMessage(new PrimitiveMessage
                {
                    Schema = "pipe-1.0",
                    Path = "/kg829urjp/send_profile",
                    Session = Device.Session,
                    Content = dises
                }, time_out);
            }
        }

        /// <summary>
        /// Removes the stored profile. If it was the selected one, the first other profile in the
        /// list becomes current and is written to the device.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel p)
            {
                p.ProfileRaw.Delete();
            }
            if (ReferenceEquals(profile, DeviceViewModel.GetSelectedProfile()))
            {
                var newProfile = DeviceViewModel.Profiles.FirstOrDefault(x => !ReferenceEquals(x, profile));
                DeviceViewModel.SetCurrentProfile(newProfile);
                WriteCurrentProfileToDevice(newProfile);
            }
        }

        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {
        }
    }
}

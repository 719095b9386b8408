/*
 * Connects one KG829UR keyboard to the app. It keeps that keyboard's profiles and configuration in
 * a LiteDB file chosen by keyboard layout, turns app bus messages into pipe-1.0 requests for the
 * daemon client, and turns daemon replies and events into bus messages and view-model updates. The
 * constructor opens the database and wires the bus listeners. OnDeviceConnected then either asks
 * the daemon for a sync or, for one device path, builds the profile list from a built-in packet. A
 * sync reply reaches OnMessage and ProcessProfile, which reconcile the stored active profile with
 * the device's and fill the profile list on the UI thread, while key events are diffed against the
 * previous key set to raise press and release messages.
 */
using LiteDB;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG829UR.Protocol.Layout.Mutation;
using Galbetor.Module.KG829UR;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.Macro;
using Galbetor.UI.Navigation;
using Galbetor.UI.Menu;
using Galbetor.Utility;
using Legion.Haller;
using NLog;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace Galbetor.Module.KG829UR
{
    public class DeviceClient : BaseDeviceClient
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Profiles stored in the layout's database; LoadDatabase sets it, so it is null until the
        /// constructor has run that method.
        /// </summary>
        ILiteCollection<ProfileRaw> ProfilesCollection;
        /// <summary>
        /// Packet that CreateProfile gives to new profiles. After a sync it holds the first 448
        /// bytes of the device's default profile; on the local-only connect path it holds the whole
        /// built-in packet. It stays null until one of those runs.
        /// </summary>
        private byte[] DefaultProfileData;
        /// <summary>
        /// Single configuration record for this layout, loaded or created in the constructor. Its
        /// ActivedProfile holds the Id of the profile last made active.
        /// </summary>
        Configuration CurrentConfiguration;
        protected LiteDatabase CurrentDatabase;
        /// <summary>
        /// Static countdown shared by every instance. A device lighting event sets it to 1, and the
        /// WriteLightingPacket listener then drops one outgoing lighting message and decrements the
        /// count instead of sending.
        /// </summary>
        public static int isLight_Change_Syc = 0;
        public static string SupportedDeviceModule()
        {
            return "KG829UR";
        }

        public static void InitDeviceClient()
        {
        }

        /// <summary>
        /// Key codes held in the last key event. OnMessage replaces the set on each key packet so
        /// the next packet can be diffed against it.
        /// </summary>
        private HashSet<ushort> CurrentKeyQueue;

        /// <summary>
        /// Reuses a LiteDatabase already registered under this device's layout-aware name.
        /// Otherwise it registers a lazy singleton for a file chosen by keyboard layout and
        /// resolves it, so clients with the same name share one open database. Must run before
        /// anything touches CurrentDatabase or ProfilesCollection.
        /// </summary>
        protected void LoadDatabase()
        {
            CurrentDatabase = Locator.Current.GetService<LiteDatabase>(Device.GetLayoutAwareableName());
            if (CurrentDatabase == null)
            {
                var dbpath = CommonPath.GetFilePath("legion_user_kg829ur.db", Device.GetKG829URKeyboardLayout().ToString());
                Logger.Trace("KG829UR database file at: {0}", dbpath);

                // The factory runs on the first GetService call below, which is when the file is
                // opened.
                Locator.CurrentMutable.RegisterLazySingleton(() => new LiteDatabase(dbpath), Device.GetLayoutAwareableName());
                CurrentDatabase = Locator.Current.GetService<LiteDatabase>(Device.GetLayoutAwareableName());
            }

            // LiteDB names this collection after the ProfileRaw type.
            ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
        }


        /// <summary>
        /// int.MaxValue &gt;&gt; 3 is 268435455, so the profile count is in effect unlimited.
        /// </summary>
        public override int ProfileCountLimitation => int.MaxValue >> 3;
        public DeviceClient(PrimitiveDevice device) : base(device)
        {
            // The database must load first, because the macro manager and the configuration
            // collection both come from it. The bus listeners are added last, and each is tied to
            // Disposables so Dispose removes it.
            LoadDatabase();
            CurrentKeyQueue = new HashSet<ushort>();
            CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);
            NotifyKeyActionContextMenuChange();
            // The configuration collection name carries the layout string after 'Configuration_'.
            // Only the first record is used; when there is none, a new one is attached to the
            // collection and written.
            var collection = CurrentDatabase.GetCollection<Configuration>("Configuration_" + Device.GetKG829URKeyboardLayout().ToString());
            CurrentConfiguration = collection.FindAll().FirstOrDefault();
            if (CurrentConfiguration == null)
            {
                CurrentConfiguration = new Configuration();
                // EnableOpeartion attaches the collection to the model before Upsert, Updata or
                // Delete is called on it, which is why both branches call it.
                BaseModel.EnableOpeartion(collection, CurrentConfiguration);
                CurrentConfiguration.Upsert();
            }
            else
            {
                BaseModel.EnableOpeartion(collection, CurrentConfiguration);
            }

            // Makes this configuration resolvable by other code under the KG829UR layout-aware
            // name.
            Locator.CurrentMutable.RegisterLazySingleton(() => CurrentConfiguration, Device.GetKG829URLayoutAwareableName());

            // Forwards key changes made in the UI, adding the selected profile and the default
            // packet.
            Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction")
                .Subscribe(param => {
                    Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData), "ProfileChangeKeyAction");
                })
                .DisposeWith(Disposables);

            // One daemon client is resolved here and captured by every listener below.
            var Client = Locator.Current.GetService<IDeamonClient>();

            // Each writer below sends a pipe-1.0 request with Method 1 to a /kg829ur path, tagged
            // with this device's session and carrying the bus value as a JSON property.
            Bus.Listen<int>("WriteUsbBackLightPacket")
                .Subscribe(usb_backlight =>
                {
                    var contentSend = new JObject(new JProperty("usb_backlight", usb_backlight));
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg829ur/usb_backlight",
                        Method = 1,
                        Session = Device.Session,
                        Content = contentSend
                    }, 1000);
                })
                .DisposeWith(Disposables);

            // The game mode string is passed through unchanged as the 'game_mode' property.
            Bus.Listen<string>("WriteGameModePacket")
                .Subscribe(game_mode =>
                {
                    var contentSend = new JObject(new JProperty("game_mode", game_mode));
                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg829ur/game_mode",
                        Method = 1,
                        Session = Device.Session,
                        Content = contentSend
                    }, 1000);
                })
                .DisposeWith(Disposables);

            Bus.Listen<string>("WriteLightingPacket")
                .Subscribe(lignting =>
                {
                    var contentSend = new JObject(new JProperty("lighting", lignting));
                    var byteLignting = Convert.FromBase64String(lignting);

                    // While the counter is above zero, a lighting message is dropped and the
                    // counter lowered by one. For example, after a device lighting event sets it
                    // to 1, the next write is skipped and the one after it is sent.
                    if (isLight_Change_Syc <= 0)
                    {
                        Client.SendMessage(new PrimitiveMessage()
                        {
                            Schema = "pipe-1.0",
                            Path = "/kg829ur/lighting",
                            Method = 1,
                            Session = Device.Session,
                            Content = contentSend
                        }, 1000);
                    }
                    else
                        isLight_Change_Syc--;
                })
                .DisposeWith(Disposables);

            Bus.Listen<(string matrix, int macro_count)>("WriteKeyMatrixPacket")
                .Subscribe(packet =>
                {
                    var contentSend = new JObject(new JProperty("matrix", packet.matrix), new JProperty("macro_count", packet.macro_count));
                    // The timeout grows with the macro count at 120 plus 480 per macro. For
                    // example, 3 macros give 120 + 3 * 4 * 120 = 1560, and 0 macros give 120.
                    int timeout = 120 + packet.macro_count * 4 * 120;

                    Client.SendMessage(new PrimitiveMessage()
                    {
                        Schema = "pipe-1.0",
                        Path = "/kg829ur/key_matrix",
                        Method = 1,
                        Session = Device.Session,
                        Content = contentSend
                    }, timeout);
                })
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// Handles a sync reply. Content must have a 'profiles' array whose entry 0 holds the
        /// default profile and entry 1 the current one, both in Base64. Missing keys or bad Base64
        /// throw here, and OnMessage turns any such exception into an OnDeviceRemove message.
        /// </summary>
        protected void ProcessProfile(PrimitiveMessage response)
        {
            var data = response.Content as JObject;

            var currentProfilePacket = data["profiles"][1]["profile"];
            var defaultProfilePacket = data["profiles"][0]["profile"];
            var defaultProfileData = Convert.FromBase64String(defaultProfilePacket.ToString());
            // Take keeps at most 448 bytes, so a longer default packet is cut and a shorter one is
            // kept whole.
            DefaultProfileData = defaultProfileData.Take(448).ToArray();
            var dataRecv = Convert.FromBase64String(currentProfilePacket.ToString());

            ProfileRaw profile = null;

            // A null ActivedProfile skips the lookup and goes straight to creating a profile.
            if (CurrentConfiguration.ActivedProfile != null)
                profile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);

            // With no stored active profile, the packet the device reported becomes a new stored
            // profile under the localized name plus ' 1', and that profile is made active.
            if (profile == null)
            {
                Logger.Error("KG829UR database is broken");

                profile = new ProfileRaw()
                {
                    ProfileName = $"{"Legion.Profile".FindString()} 1",
                    ProfileRawPacket = dataRecv
                };

                ProfilesCollection.Insert(profile);

                CurrentConfiguration.ActivedProfile = profile.Id;
                CurrentConfiguration.Updata();
            }
            else if (!profile.CompareWith(dataRecv))
            {
                // The stored active profile wins over the device. When its packet differs from
                // what the device reported, the stored packet is sent back as Base64 with a 1000
                // timeout; when they match, nothing is sent.
                var Client = Locator.Current.GetService<IDeamonClient>();
                string send_profile_base64 = Convert.ToBase64String(profile.ProfileRawPacket);
                var contentSend = new JObject(new JProperty("profile_packet", send_profile_base64));

                Client.SendMessage(new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/kg829ur/send_profile",
                    Session = Device.Session,
                    Content = contentSend
                }, 1000);
            }

            // Stays null if no stored profile has the active Id.
            IRoutableDeviceProfile CurrentProfile = null;

            var allProfile = ProfilesCollection.FindAll();
            // Every stored profile gets a view-model item. Each item is added to the list through
            // its own action on the main thread, and the item whose Id is active is remembered.
            foreach (ProfileRaw p in allProfile)
            {
                BaseModel.EnableOpeartion(ProfilesCollection, p);

                var item = new DeviceProfileItemViewModel(this, new ProfileViewModel(p, this, Device),
                                                          p.ProfileName,
                                                          DeviceViewModel.SelectProfileCommand,
                                                          DeviceViewModel.DeleteProfileCommand,
                                                          DeviceViewModel.RenameProfileCommand);

                if (p.Id == CurrentConfiguration.ActivedProfile)
                    CurrentProfile = item;

                Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
                {
                    DeviceViewModel.Profiles.Add(item);
                });
            }

            // Queued after all the Add actions on the same scheduler, then sets the remembered
            // item as current and reports that loading is done.
            Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
            {
                DeviceViewModel.SetCurrentProfile(CurrentProfile);
                DeviceViewModel.ProfileLoadded();
            });
            // 2 * 192 = 384. This byte is read only when the packet is longer than 384 bytes.
            // Values 0 and 1 each send a game-mode code, and any other value sends nothing.
            // Replayed on the UI thread after the current profile is set, so the game mode reaches it.
            RxApp.MainThreadScheduler.Schedule(() =>
            {
            int LightingNoOffIndex = 2 * 192;
            if (dataRecv.Length > LightingNoOffIndex)
            {
                // ToString on the byte gives its decimal text, so a byte of 1 becomes "1".
                switch (dataRecv[LightingNoOffIndex].ToString())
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
        /// Routes daemon messages by Path; paths not listed here are ignored.
        /// </summary>
        protected override void OnMessage(PrimitiveMessage response)
        {
            switch (response.Path)
            {
                case "/kg829ur/sync":
                    {
                        // Any failure while processing the sync, such as a malformed reply, is
                        // reported as removal of this device's session rather than thrown.
                        try
                        {
                            ProcessProfile(response);
                        }
                        catch (Exception)
                        {
                            MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
                        }
                        break;
                    }

                case "/kg829ur/event/key":
                    // The key packet starts with one 16-bit value, which is skipped, then holds 31
                    // 16-bit key codes read little-endian. It must be at least 64 bytes, or
                    // ReadUInt16 throws and the exception leaves OnMessage, since this case has no
                    // catch.
                    var data = response.Content as JObject;
                    var packetBase64 = data["key_packet"].ToString();
                    var keyBin = new BinaryReader(new MemoryStream(Convert.FromBase64String(packetBase64)));
                    keyBin.ReadUInt16();
                    HashSet<ushort> CurrentPackageKey = new HashSet<ushort>();
                    for (int i = 0; i < 31; i++)
                    {
                        ushort key = keyBin.ReadUInt16();
                        // Zero slots are empty and skipped, and a code repeated in one packet
                        // counts once.
                        if (key != 0)
                            CurrentPackageKey.Add(key);
                    }
                    // Pressed keys are those held now minus those held before; released keys are
                    // those held before minus those held now. For example, previous {4, 5} and
                    // packet {5, 6} give pressed {6} and released {4}. Both messages are sent even
                    // when a set is empty.
                    var pressed = new HashSet<ushort>(CurrentPackageKey);
                    pressed.ExceptWith(CurrentKeyQueue);
                    KeyPressed(pressed);
                    var released = new HashSet<ushort>(CurrentKeyQueue);
                    released.ExceptWith(CurrentPackageKey);
                    KeyReleased(released);
                    // The new set becomes the baseline for the next packet.
                    CurrentKeyQueue = CurrentPackageKey;
                    break;
                case "/kg829ur/event/light":
                    // Decodes the lighting packet the device reported, reads its effect, copies
                    // the color GetColor returns for that effect into SetPrimaryColor, and shows
                    // the effect in the profile view.
                    var lighting = (response.Content as JObject)["lighteffect_packet"];
                    var lightdata = Convert.FromBase64String(lighting.ToString());
                    var lightBin = new BinaryReader(new MemoryStream(lightdata));
                    var profilelighting = new Protocol.Lighting(lightBin, Device.GetDeviceMatrixOfLighting(), Device);

                    var effectId = profilelighting.GetEffect();
                    // Set before the profile view is updated, so one following WriteLightingPacket
                    // message is dropped by the constructor's listener.
                    isLight_Change_Syc = 1;

                    var color = profilelighting.GetColor(effectId, true);
                    profilelighting.SetPrimaryColor(effectId, color);

                    ProfileView.SetLightingEffect(effectId);
                    break;
                case "/kg829ur/event/gamemode":
                    // The current game mode arrives as a string and goes to SyncGameMode
                    // unchanged.
                    string key_packet = (response.Content as JObject)["current_gamemode"].ToString();
                    SyncGameMode(key_packet);
                    break;
            }

        }
        /// <summary>
        /// Raises a key press with two codes: 0 and the given string parsed as hexadecimal, so "1A"
        /// gives 26. Nothing is released. A string that is not hex makes Convert.ToUInt16 throw,
        /// and "0" gives a one-item set.
        /// </summary>
        private void SyncGameMode(string key_packet)
        {
            var cmd = new HashSet<ushort>
            {
                Convert.ToUInt16("0", 16),
                Convert.ToUInt16(key_packet, 16)
            };
            KeyPressed(cmd);
        }
        /// <summary>
        /// Both key messages pair the key set with the currently selected profile.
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
        /// A device whose path contains the given vid/pid text never syncs with the daemon; its
        /// built-in packet becomes DefaultProfileData and the profile list is built from the
        /// database alone. Every other device sends a sync request with profileId -1 through
        /// SendMessageWithoutStatus, and OnMessage hands the reply to ProcessProfile.
        /// </summary>
        public override void OnDeviceConnected()
        {
            var Client = Locator.Current.GetService<IDeamonClient>();
            var content = new JObject(new JProperty("profileId", -1));
            if (Device.DevicePath.Contains(@"vid_056e&pid_10b6"))
            {
                // The built-in packet is the default profile data. With no usable active profile,
                // a profile is seeded from it and made active, so CurrentProfile below can be found.
                var KG829UR_Default = @"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAACkANQArADkAAggBCAAAAAA6AB4AFAAEAB0ACAgAAAAAOwAfABoAFgAbAAQIAAAAADwAIAAIAAcABgAAAAAAAAA9ACEAFQAJABkAAAAAAAAAPgAiABcACgAFACwAAAAAAD8AIwAcAAsAEQCIAAAAAABAACQAGAANABAAAAwAAAAAQQAlAAwADgA2AEAIAAAAAEIAJgASAA8ANwABDAAAAABDACcAEwAzADgAZQAAAAAARAAtAC8ANAAgCBAIAAAAAEUALgAwACgAiQAAAAAAAABGACoAMQAyAIcAAAAAAAAARwBJAEwASwBSAFAAAAAAAEgASgBNAE4ATwBRAAAAAAABAAIAAAAAAAAAAAAAAAAA////AP8AAAAA/wAAAAD/AP8A/wD//wAAAP//AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAEAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA==";
                // The chained assignment gives DefaultProfileData and any seeded profile's packet
                // a reference to the same array.
                byte[] KG829UR_DefaultData = DefaultProfileData = Convert.FromBase64String(KG829UR_Default);
                // A profile is seeded when there is no active Id or the Id matches no stored
                // profile. Otherwise the stored active profile is kept, and nothing is sent to the
                // device on this path.
                if (CurrentConfiguration.ActivedProfile == null || ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile) == null)
                {

                    ProfileRaw profilekg82ur = new ProfileRaw()
                    {
                        ProfileName = $"{"Legion.Profile".FindString()} 1",
                        ProfileRawPacket = KG829UR_DefaultData
                    };
                    ProfilesCollection.Insert(profilekg82ur);

                    CurrentConfiguration.ActivedProfile = profilekg82ur.Id;
                    CurrentConfiguration.Updata();
                }

                IRoutableDeviceProfile CurrentProfile = null;

                // Builds the list the same way as ProcessProfile: one item per stored profile,
                // added on the main thread, after which the active item is set and loading is
                // reported done.
                var allProfile = ProfilesCollection.FindAll();
                foreach (ProfileRaw p in allProfile)
                {
                    BaseModel.EnableOpeartion(ProfilesCollection, p);

                    var item = new DeviceProfileItemViewModel(this, new ProfileViewModel(p, this, Device),
                                                              p.ProfileName,
                                                              DeviceViewModel.SelectProfileCommand,
                                                              DeviceViewModel.DeleteProfileCommand,
                                                              DeviceViewModel.RenameProfileCommand);

                    if (p.Id == CurrentConfiguration.ActivedProfile)
                        CurrentProfile = item;

                    Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
                    {
                        DeviceViewModel.Profiles.Add(item);
                    });
                }

                Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
                {
                    DeviceViewModel.SetCurrentProfile(CurrentProfile);
                    DeviceViewModel.ProfileLoadded();
                });
            }
            else
            {
                Client.SendMessageWithoutStatus(new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/kg829ur/sync",
                    Method = 0,
                    Session = Device.Session,
                    Content = content
                });
            }
        }

        /// <summary>
        /// Base cleanup runs first, then the bus subscriptions held in Disposables, then the button
        /// actions registered under this device path are removed from the locator.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Disposables.Dispose();
            Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
        }

        /// <summary>
        /// Clears local state, then asks the daemon to reset the device. All stored profiles, the
        /// configuration record, the macros and the color database file are removed, and a
        /// restore_factory request with empty content is sent.
        /// </summary>
        public override void RestoreToFactory()
        {
            ProfilesCollection.DeleteMany(_ => true);
            CurrentConfiguration.Delete();
            CurrentMacroManager.Restory();
            File.Delete(CommonPath.GetFilePath("legion_user_KG829UR_color.db"));

            var Client = Locator.Current.GetService<IDeamonClient>();
            var content = new JObject
                {

                };
            Client.SendMessage(new PrimitiveMessage()
            {
                Schema = "pipe-1.0",
                Path = "/kg829ur/restore_factory",
                Method = 1,

                Session = Device.Session,
                Content = content
            }, 1000);
        }

        public override ImageSource GetDeviceIcon()
        {
            return new BitmapImage(new Uri(@"\Module\KG829UR\Media\DeviceIcon.png", UriKind.Relative));
        }

        /// <summary>
        /// Six media entries, all wired to the same change command, so choosing one sends that
        /// media action as the key's new action.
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
                MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolMute, Command),
            };
        }
        /// <summary>
        /// Each menu command sends a (button, action) pair on ChangeKeyAction, which the
        /// constructor's listener forwards as ProfileChangeKeyAction, and then calls
        /// ProfileView.SetButtonClick. The fixed entries send a table action, while restore sends
        /// the button's own DefaultAction.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {
            var changeKeyActionCmd = ReactiveCommand.Create<(IDeviceButtonAction, IBareButtonAction), Unit>(param =>
            {
                Bus.SendMessage(param, "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var defaultCmd = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, param.DefaultAction), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var disableCmd = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.Disable), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var lightingNoOffCmd = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.LightingNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var mouseLightingNoOffCmd = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.LightingSwitch), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var gameModeNoOff = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.GameModeNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            var FnKey = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                Bus.SendMessage((param, KeyboardActionTable.Fn), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });
            // Shows a modal bind dialog. The chosen action is sent only when the dialog returns
            // true, holds an action, and shows a key name that differs from the button's current
            // action name. SetButtonClick runs even when nothing is sent.
            var bindKey = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
            {
                var dialog = new BindKeyWindow(Disposables)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                dialog.ShowDialog();
                if (dialog.DialogResult == true && dialog.mKBAction != null && dialog.TextKeyName.Text != param.CurrentAction.Name)
                {
                    Bus.SendMessage((param, (IBareButtonAction)dialog.mKBAction), "ChangeKeyAction");
                }
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            return new ObservableCollection<Control>
            {
                MenuUtility.CreateSubmenu("Legion.Media".FindString(), LoadMedia(deviceButtonAction, changeKeyActionCmd)),
                MenuUtility.Create("Legion.Keyboard.BindKey".FindString(), deviceButtonAction, bindKey),
                MenuUtility.Create("Legion.Keyboard.GameModeNoOff".FindString(), deviceButtonAction, gameModeNoOff),
                MenuUtility.Create("Legion.Keyboard.FnKey".FindString(), deviceButtonAction, FnKey),
                MenuUtility.Create("Legion.Mouse.LightingNoOff".FindString(), deviceButtonAction, lightingNoOffCmd),
                MenuUtility.Create("Legion.Mouse.LightingSwitch".FindString(), deviceButtonAction, mouseLightingNoOffCmd),
                MenuUtility.Create("Legion.Action.Disable".FindString(), deviceButtonAction, disableCmd),
                MenuUtility.Create("Legion.RestoreToDefault".FindString(), deviceButtonAction, defaultCmd)
            };
        }

        /// <summary>
        /// Only profiles backed by a ProfileViewModel are renamed, and the new name is written to
        /// the database through Updata; any other profile is left unchanged.
        /// </summary>
        public override void RenameProfile(IRoutableDeviceProfile current, string name)
        {
            if (current.Detail is ProfileViewModel detail)
            {
                detail.ProfileRaw.ProfileName = name;
                detail.ProfileRaw.Updata();
            }
        }

        /// <summary>
        /// A new profile gets DefaultProfileData: set in ProcessProfile, or on the local-only path
        /// from the built-in packet.
        /// </summary>
        public override IRoutableDeviceProfile CreateProfile(string name)
        {
            // If DefaultProfileData has not been set yet, the new profile is stored with a null
            // packet.
            var profile = new ProfileRaw()
            {
                ProfileName = name,
                ProfileRawPacket = DefaultProfileData
            };
            // Attached to the collection and upserted, so the profile is stored before its item is
            // returned.
            BaseModel.EnableOpeartion(ProfilesCollection, profile);
            profile.Upsert();

            return new DeviceProfileItemViewModel(this, new ProfileViewModel(profile, this, Device),
                                              name,
                                              DeviceViewModel.SelectProfileCommand,
                                              DeviceViewModel.DeleteProfileCommand,
                                              DeviceViewModel.RenameProfileCommand);
        }

        /// <summary>
        /// Makes the profile active in the configuration, then sends its packet to the device as
        /// Base64. Profiles without a ProfileViewModel detail are ignored.
        /// </summary>
        public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
        {

            if (profile.Detail is ProfileViewModel detail)
            {
                var Client = Locator.Current.GetService<IDeamonClient>();

                CurrentConfiguration.ActivedProfile = detail.ProfileRaw.Id;
                CurrentConfiguration.Upsert();

                string send_profile_base64 = Convert.ToBase64String(detail.ProfileRaw.ProfileRawPacket);
                var contentSend = new JObject(new JProperty("profile_packet", send_profile_base64));
                // The timeout scales with packet size: integer division by 64, then times 220. For
                // example, a 448-byte packet gives 448 / 64 = 7 and 7 * 220 = 1540.
                int timeout = detail.ProfileRaw.ProfileRawPacket.Length / (16 * 2 * 2) * 220;

                Client.SendMessage(new PrimitiveMessage()
                {
                    Schema = "pipe-1.0",
                    Path = "/kg829ur/send_profile",
                    Session = Device.Session,
                    Content = contentSend
                }, timeout);
            }
        }

        /// <summary>
        /// Removes the stored record. If the deleted profile was the selected one, the first other
        /// profile in the list becomes current and is written to the device, which also makes it
        /// active in the configuration.
        /// </summary>
        public override void DeleteProfile(IRoutableDeviceProfile profile)
        {
            if (profile.Detail is ProfileViewModel detail)
            {
                detail.ProfileRaw.Delete();
            }

            if (profile == DeviceViewModel.GetSelectedProfile())
            {
                var first = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
                DeviceViewModel.SetCurrentProfile(first);
                WriteCurrentProfileToDevice(first);
            }
        }

        public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
        {

        }
    }
}

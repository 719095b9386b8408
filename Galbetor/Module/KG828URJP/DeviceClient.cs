/*
 * Connects one keyboard of this model to the app: it keeps its profiles and settings in a LiteDB
 * database shared per keyboard layout, relays UI bus messages to the device daemon as pipe
 * messages, and turns daemon replies and events into profile lists and key events. On connect it
 * either asks the daemon for a sync, answered in OnMessage via ProcessProfile, or, for one device
 * path, builds the profile list from a packet built into the code. Profiles flow from the database
 * into DeviceProfileItemViewModel objects, added on the UI thread. The shared state across these
 * paths is CurrentConfiguration.ActivedProfile, DefaultProfileData and CurrentKeyQueue.
 */
using LiteDB;
using Legion.Haller;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG828URJP.Protocol;
using Galbetor.Module.KG828URJP.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using Galbetor.Utility;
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
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Galbetor.Module.KG828URJP
{
	public class DeviceClient : BaseDeviceClient
	{
		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Static, so one counter serves every instance. While it is above zero, each
		/// WriteLightingPacket message lowers it by one and is not sent. A light event from the
		/// device sets it to 1, so one lighting write is dropped.
		/// </summary>
		public static int isLight_Change_Syc = 0;

		private ILiteCollection<ProfileRaw> ProfilesCollection;
		/// <summary>
		/// Seed bytes for new profiles and for ProfileChangeKeyAction messages. Set by
		/// ProcessProfile to the first 0x1c0 bytes of the device's default profile, or by
		/// OnDeviceConnected to the built-in packet. It stays null until one of them runs.
		/// </summary>
		private byte[] DefaultProfileData;
		private Configuration CurrentConfiguration;
		protected LiteDatabase CurrentDatabase;
		/// <summary>
		/// Key codes held down in the last key event. Each new event is diffed against it to find
		/// presses and releases, then replaces it.
		/// </summary>
		private HashSet<ushort> CurrentKeyQueue;

		/// <summary>
		/// The same string is passed to BindKeyWindow as its deviceModule.
		/// </summary>
		public static string SupportedDeviceModule()
		{
			return "KG828URJP";
		}

		public static void InitDeviceClient()
		{
		}

		/// <summary>
		/// Gets one LiteDatabase per layout-aware name from the Splat locator. The first client for
		/// a layout registers a lazy singleton for a file in that layout's folder, so later clients
		/// with the same name reuse the same database. It must run before the constructor touches
		/// CurrentDatabase.
		/// </summary>
		protected void LoadDatabase()
		{
			CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG828URJPExtra.GetLayoutAwareableName(Device));
			if (CurrentDatabase == null)
			{
				string filePath = CommonPath.GetFilePath("legion_user_kg828urjp.db", KG828URJPExtra.GetKG828URJPKeyboardLayout(Device).ToString());
				Logger.Trace("KG828URJP database file at: {0}", filePath);
				Locator.CurrentMutable.RegisterLazySingleton(() => { return new LiteDatabase(filePath); }, KG828URJPExtra.GetLayoutAwareableName(Device));
				CurrentDatabase = Locator.Current.GetService<LiteDatabase>(KG828URJPExtra.GetLayoutAwareableName(Device));
			}
			// ProfileRaw uses the default collection name, so all profiles in this database share
			// one collection.
			ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
		}

		/// <summary>
		/// All six media entries share the given command, which publishes ChangeKeyAction with the
		/// chosen table action.
		/// </summary>
		protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<(IDeviceButtonAction, IBareButtonAction), Unit> Command)
		{
			return new ObservableCollection<Control>
			{
				MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PlayPause, Command),
				MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.PrevTrack, Command),
				MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.NextTrack, Command),
				MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolUp,Command),
				MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolDown,Command),
				MenuUtility.CreateFromAction(deviceButtonAction, KeyboardActionTable.VolMute,Command)
			};
		}

		public override int ProfileCountLimitation => 268435455;

		public DeviceClient(PrimitiveDevice device) : base(device)
		{
			// Order matters: the database must be open before the macro manager and the
			// configuration collection are read from it.
			LoadDatabase();
			CurrentKeyQueue = new HashSet<ushort>();
			CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<Database.Macro.MacroModel>(), true, true);
			NotifyKeyActionContextMenuChange();
			// Each layout gets its own configuration collection, and only the first record in it
			// is used.
			ILiteCollection<Configuration> configurationCollection = CurrentDatabase.GetCollection<Configuration>("Configuration_" + KG828URJPExtra.GetKG828URJPKeyboardLayout(Device).ToString());
			CurrentConfiguration = configurationCollection.FindAll().FirstOrDefault();
			// On first run an empty Configuration is stored at once, so that later Updata and
			// Upsert calls have a record to work on.
			if (CurrentConfiguration == null)
			{
				CurrentConfiguration = new Configuration();
				Database.BaseModel.EnableOpeartion(configurationCollection, CurrentConfiguration);
				CurrentConfiguration.Upsert();
			}
			else Database.BaseModel.EnableOpeartion(configurationCollection, CurrentConfiguration);
			// Registers the configuration under the layout-aware name so other code can resolve it
			// through the locator.
			Locator.CurrentMutable.RegisterLazySingleton(() => { return CurrentConfiguration; }, KG828URJPExtra.GetKG828URJPLayoutAwareableName(Device));
			// Each key change from the context menu is forwarded with the selected profile and
			// DefaultProfileData. That field is read when the message arrives, so it holds
			// whatever the last sync or connect stored.
			Bus.Listen<(IDeviceButtonAction, IBareButtonAction)>("ChangeKeyAction").Subscribe(param =>
			{
				Bus.SendMessage<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[])>((DeviceViewModel.GetSelectedProfile(), param.Item1, param.Item2, DefaultProfileData), "ProfileChangeKeyAction");
			}).DisposeWith(Disposables);
			// The daemon client is resolved once here and captured by every listener below.
			IDeamonClient Client = Locator.Current.GetService<IDeamonClient>();
			Bus.Listen<int>("WriteUsbBackLightPacket").Subscribe(usb_backlight =>
			{
				var obj = new JObject(new JProperty("usb_backlight", usb_backlight));
				Client.SendMessage(new PrimitiveMessage
				{
					Schema = "pipe-1.0",
					Path = "/kg828urjp/usb_backlight",
					Method = 1,
					Session = Device.Session,
					Content = obj
				}, 1000);
			}).DisposeWith(Disposables);
			Bus.Listen<string>("WriteGameModePacket").Subscribe(game_mode =>
			{
				var obj = new JObject(new JProperty("game_mode", game_mode));
				Client.SendMessage(new PrimitiveMessage
				{
					Schema = "pipe-1.0",
					Path = "/kg828urjp/game_mode",
					Method = 1,
					Session = Device.Session,
					Content = obj
				}, 1000);
			}).DisposeWith(Disposables);
			Bus.Listen<string>("WriteLightingPacket").Subscribe(lignting =>
			{
				var obj = new JObject(new JProperty("lighting", lignting));
				if (isLight_Change_Syc <= 0)
				{
					Client.SendMessage(new PrimitiveMessage
					{
						Schema = "pipe-1.0",
						Path = "/kg828urjp/lighting",
						Method = 1,
						Session = Device.Session,
						Content = obj
					}, 1000);
				}
				else
				{
					isLight_Change_Syc -= 1;
				}
			}).DisposeWith(Disposables);
			// The timeout grows with the macro count: 120 plus 480 for each macro. With 3 macros
			// it is 120 + 3*4*120 = 1560.
			Bus.Listen<(string, int)>("WriteKeyMatrixPacket").Subscribe(packet =>
			{
				var obj = new JObject(new JProperty("matrix", packet.Item1), new JProperty("macro_count", packet.Item2));
				var timeout = 120 + (packet.Item2) * 4 * 120;
				Client.SendMessage(new PrimitiveMessage
				{
					Schema = "pipe-1.0",
					Path = "/kg828urjp/key_matrix",
					Method = 1,
					Session = Device.Session,
					Content = obj
				}, timeout);
			}).DisposeWith(Disposables);
		}

		/// <summary>
		/// Handles a sync reply. profiles[0] is read as the device default and profiles[1] as the
		/// user profile on the device. If the stored active profile is missing, the device's user
		/// profile is saved as profile 1 and made active. If it exists but differs, the stored copy
		/// is pushed back to the device. Any exception here, such as a missing key or bad Base64,
		/// is caught by OnMessage and reported as device removal.
		/// </summary>
		protected void ProcessProfile(PrimitiveMessage response)
		{
			var c = (response.Content as JObject);
			var profile_user = c["profiles"][1]["profile"];
			byte[] key_matrix = Convert.FromBase64String(c["profiles"][0]["profile"].ToString());
			// Take keeps the first 0x1c0 (448) bytes. A shorter default packet is kept whole.
			DefaultProfileData = key_matrix.Take(0x1c0).ToArray();
			byte[] profileRawPacket = Convert.FromBase64String(profile_user.ToString());
			ProfileRaw profile = null;
			if (CurrentConfiguration.ActivedProfile != null)
			{
				profile = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
			}
			// A null ActivedProfile, or an id no longer in the collection, both end up here.
			if (profile == null)
			{
				Logger.Error("KG828URJP database is broken");
				profile = new ProfileRaw()
				{
					ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1",
					ProfileRawPacket = profileRawPacket
				};
				ProfilesCollection.Insert(profile);
				CurrentConfiguration.ActivedProfile = profile.Id;
				// The new record's Id is read right after Insert, which LiteDB fills in, so the
				// configuration points at the saved record.
				CurrentConfiguration.Updata();
			}
			else if (!profile.CompareWith(profileRawPacket))
			{
				// Device and database disagree, and the database wins: its stored packet is sent
				// with a timeout of 1000.
				IDeamonClient deamonClient = Locator.Current.GetService<IDeamonClient>();
				string profilePackets = Convert.ToBase64String(profile.ProfileRawPacket);
				var obj = new JObject(new JProperty("profile_packet", profilePackets));
				deamonClient.SendMessage(new PrimitiveMessage
				{
					Schema = "pipe-1.0",
					Path = "/kg828urjp/send_profile",
					Session = Device.Session,
					Content = obj
				}, 1 * 1000);
			}

			// Every stored profile gets a view model. The one whose Id matches the active id
			// becomes current; if none match, CurrentProfile stays null.
			IRoutableDeviceProfile CurrentProfile = null;
			foreach (var profilePacket in ProfilesCollection.FindAll())
			{
				Database.BaseModel.EnableOpeartion(ProfilesCollection, profilePacket);
				DeviceProfileItemViewModel item = new DeviceProfileItemViewModel(this, new ProfileViewModel(profilePacket, this, Device), profilePacket.ProfileName, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
				if (profilePacket.Id == CurrentConfiguration.ActivedProfile)
				{
					CurrentProfile = item;
				}
				// Profiles.Add is scheduled on the UI thread because this runs on the message
				// thread. The current profile is set in a later scheduled step, after all the
				// adds.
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
			// Byte 0xc0 * 2 (384) holds the game mode state. Only 0 and 1 trigger a sync, and
			// shorter packets are skipped by the length check.
			// Replayed on the UI thread after the current profile is set, so the game mode reaches it.
			RxApp.MainThreadScheduler.Schedule(() =>
			{
			int gs_pos = 0xc0 * 2;
			if (profileRawPacket.Length > gs_pos)
			{
				// The byte is compared as its decimal text, so only the values 0 and 1 match.
				// SyncGameMode then parses "224" or "225" as hex.
				string gs = profileRawPacket[gs_pos].ToString();
				if(gs == "0")
					SyncGameMode("224");
				else if(gs == "1")
					SyncGameMode("225");
			}
			});
		}

		/// <summary>
		/// Handles messages from the daemon by path; paths not listed are ignored.
		/// </summary>
		protected override void OnMessage(PrimitiveMessage response)
		{
			switch (response.Path)
			{
				case "/kg828urjp/sync":
					{
						try
						{
							// A failed sync is treated as losing the device: OnDeviceRemove is
							// published with this device's session.
							ProcessProfile(response);
						}
						catch (Exception) { ReactiveUI.MessageBus.Current.SendMessage<string>(Device.Session, "OnDeviceRemove"); }
						break;
					}
				case "/kg828urjp/event/key":
					{
						// The key packet starts with one ushort that is skipped, followed by 31
						// ushort key codes. It must hold at least 64 bytes, or ReadUInt16 throws.
						BinaryReader binaryReader = new BinaryReader(new MemoryStream(Convert.FromBase64String(((response.Content as JObject)["key_packet"]).ToString())));
						binaryReader.ReadUInt16();
						HashSet<ushort> pressedIndex = new HashSet<ushort>();
						for (int i = 0; i < 31; i++)
						{
							ushort key = binaryReader.ReadUInt16();
							// Zero slots mean no key and are left out.
							if(key != 0)
								pressedIndex.Add(key);
						}
						// Set difference against the previous event. For example, previous {4,5}
						// and now {5,6} give pressed {6} and released {4}. Both events are
						// published even when a set is empty.
						HashSet<ushort> pressed = new HashSet<ushort>(pressedIndex);
						pressed.ExceptWith(CurrentKeyQueue);
						KeyPressed(pressed);
						HashSet<ushort> released = new HashSet<ushort>(CurrentKeyQueue);
						released.ExceptWith(pressedIndex);
						KeyReleased(released);
						// The new set replaces the old one only after both events are sent, so the
						// next diff uses this event.
						CurrentKeyQueue = pressedIndex;
						break;
					}
				case "/kg828urjp/event/light":
					{
						byte[] lighteffect_packet = Convert.FromBase64String(((response.Content as JObject)["lighteffect_packet"]).ToString());
						BinaryReader binaryReader = new BinaryReader(new MemoryStream(lighteffect_packet));
						Lighting lighting = new Lighting(binaryReader, KG828URJPExtra.GetDeviceMatrixOfLighting(Device), Device);

						int NewLightEffect = lighting.GetEffect();
						// This marks the next WriteLightingPacket as one to skip. That write would
						// otherwise send the device's own effect straight back to it.
						isLight_Change_Syc = 1;
						// The primary color read from the packet is applied to the same effect
						// before the profile view switches to it.
						var primary_current = lighting.GetColor(NewLightEffect, true);
						lighting.SetPrimaryColor(NewLightEffect, primary_current);
						ProfileView.SetLightingEffect(NewLightEffect);
						break;
					}
				case "/kg828urjp/event/gamemode":
					{
						string current_gamemode = (response.Content as JObject)["current_gamemode"].ToString();
						SyncGameMode(current_gamemode);
						break;
					}
			}
		}

		/// <summary>
		/// Sends a fake key press made of code 0 and the given string parsed as hex. For example,
		/// "224" becomes 0x224. The daemon's current_gamemode and the bytes from ProcessProfile
		/// both use this path. A string that is not valid hex makes Convert.ToUInt16 throw.
		/// </summary>
		private void SyncGameMode(string key_packet)
		{
			HashSet<ushort> pressedIndex = new HashSet<ushort>()
			{
				Convert.ToUInt16("0", 16),
				Convert.ToUInt16(key_packet, 16),
			};
			KeyPressed(pressedIndex);
		}

		/// <summary>
		/// Published with the profile that is selected at send time.
		/// </summary>
		void KeyReleased(HashSet<ushort> released)
		{
			Bus.SendMessage<(IRoutableDeviceProfile, HashSet<ushort>)>((DeviceViewModel.GetSelectedProfile(), released), "OnKeyReleaseEvent");
		}

		void KeyPressed(HashSet<ushort> pressed)
		{
			Bus.SendMessage<(IRoutableDeviceProfile, HashSet<ushort>)>((DeviceViewModel.GetSelectedProfile(), pressed), "OnKeyPressedEvent");
		}

		public override void OnDeviceConnected()
		{
			IDeamonClient deamonClient = Locator.Current.GetService<IDeamonClient>();
			// profileId -1 goes in the sync request; the reply comes back to OnMessage at
			// /kg828urjp/sync.
			var obj = new JObject(new JProperty("profileId", -1));

			// For this device path no sync is requested. Profiles come only from the local
			// database, seeded from the built-in packet when the active profile is missing; the
			// same packet is the default profile data.
			if (Device.DevicePath.Contains("vid_056e&pid_10b7"))
			{
				var bytes = DefaultProfileData = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAACkANQArADkAAggBCAAAAAA6AB4AFAAEAB0ACAgAAAAAOwAfABoAFgAbAAQIAAAAADwAIAAIAAcABgAAAAAAAAA9ACEAFQAJABkAAAAAAAAAPgAiABcACgAFACwAAAAAAD8AIwAcAAsAEQCIAAAAAABAACQAGAANABAAAAwAAAAAQQAlAAwADgA2AEAIAAAAAEIAJgASAA8ANwABDAAAAABDACcAEwAzADgAZQAAAAAARAAtAC8ANAAgCBAIAAAAAEUALgAwACgAiQAAAAAAAABGACoAMQAyAIcAAAAAAAAARwBJAEwASwBSAFAAAAAAAEgASgBNAE4ATwBRAAAAAAABBQIAAAAAAAAAAAAAAAAA////AP8AAAAA/wAAAAD/AP8A/wD//wAAAP//AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAEAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA==");
				// The built-in packet is saved as profile 1 only when the active id is null or no
				// longer found. Existing profiles are kept.
				if (CurrentConfiguration.ActivedProfile == null || ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile) == null)
				{
					ProfileRaw profile = new ProfileRaw()
					{
						ProfileName = $"{Internationalization.FindString("Legion.Profile")} 1",
						ProfileRawPacket = bytes
					};
					ProfilesCollection.Insert(profile);
					CurrentConfiguration.ActivedProfile = profile.Id;
					CurrentConfiguration.Updata();
				}
				// Builds the same profile list as ProcessProfile, with adds and the
				// current-profile step scheduled on the UI thread in the same order.
				IRoutableDeviceProfile CurrentProfile = null;
				foreach (var profilePacket in ProfilesCollection.FindAll())
				{
					Database.BaseModel.EnableOpeartion(ProfilesCollection, profilePacket);
					DeviceProfileItemViewModel item = new DeviceProfileItemViewModel(this, new ProfileViewModel(profilePacket, this, Device), profilePacket.ProfileName, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
					if (profilePacket.Id == CurrentConfiguration.ActivedProfile)
					{
						CurrentProfile = item;
					}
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
				// For every other device path the profile list waits for the sync reply.
				// SendMessageWithoutStatus sends it without a timeout argument.
				deamonClient.SendMessageWithoutStatus(new PrimitiveMessage
				{
					Schema = "pipe-1.0",
					Path = "/kg828urjp/sync",
					Method = 0,
					Session = Device.Session,
					Content = obj
				});
			}
		}

		/// <summary>
		/// Bus subscriptions from the constructor live in Disposables, so they end here. Button
		/// actions registered under this device path are also removed from the locator.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			Disposables.Dispose();
			Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
		}

		/// <summary>
		/// Local data goes first: all profiles, the configuration record, macros and the color
		/// database file. Then the daemon is told to restore the device. File.Delete does not throw
		/// when the file is absent.
		/// </summary>
		public override void RestoreToFactory()
		{
			ProfilesCollection.DeleteMany(_ => true);
			CurrentConfiguration.Delete();
			CurrentMacroManager.Restory();
			File.Delete(CommonPath.GetFilePath("legion_user_KG828URJP_color.db"));
			IDeamonClient deamonClient = Locator.Current.GetService<IDeamonClient>();
			var obj = new JObject();
			deamonClient.SendMessage(new PrimitiveMessage
			{
				Schema = "pipe-1.0",
				Path = "/kg828urjp/restore_factory",
				Method = 1,
				Session = Device.Session,
				Content = obj
			}, 1000);
		}

		public override ImageSource GetDeviceIcon() => new BitmapImage(new Uri("\\Module\\KG828URJP\\Media\\DeviceIcon.png", UriKind.Relative));

		/// <summary>
		/// Each menu command publishes ChangeKeyAction, which the constructor listener turns into
		/// ProfileChangeKeyAction, and then calls ProfileView.SetButtonClick.
		/// </summary>
		public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
		{
			var OperatePerform = ReactiveCommand.Create<(IDeviceButtonAction, IBareButtonAction), Unit>(param =>
			{
				Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>(param, "ChangeKeyAction");
				ProfileView.SetButtonClick();
				return Unit.Default;
			});
			var RestoreToDefault = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
			{
				Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, param.DefaultAction), "ChangeKeyAction");
				ProfileView.SetButtonClick();
				return Unit.Default;
			});
			var DisableAction = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
			{
				Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, KeyboardActionTable.Disable), "ChangeKeyAction");
				ProfileView.SetButtonClick();
				return Unit.Default;
			});
			var GameModeNoOff = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
			{
				Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, KeyboardActionTable.GameModeNoOff), "ChangeKeyAction");
				ProfileView.SetButtonClick();
				return Unit.Default;
			});
			var LightingNoOff = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
			{
				Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, KeyboardActionTable.LightingNoOff), "ChangeKeyAction");
				ProfileView.SetButtonClick();
				return Unit.Default;
			});
			var LightingSwitch = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
			{
				Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, KeyboardActionTable.LightingSwitch), "ChangeKeyAction");
				ProfileView.SetButtonClick();
				return Unit.Default;
			});
			// Opens a modal dialog owned by the main window.
			var KeyBinding = ReactiveCommand.Create<IDeviceButtonAction, Unit>(param =>
			{
				BindKeyWindow bindKey = new BindKeyWindow(Disposables);
				bindKey.Owner = Application.Current.MainWindow;
				bindKey.deviceModule = DeviceClient.SupportedDeviceModule();
				bindKey.ShowDialog();
				// A change is sent only if the dialog was confirmed, an action was chosen, and its
				// name differs from the key's current action. SetButtonClick runs in every case.
				if (bindKey.DialogResult == true && bindKey.mKBAction != null && bindKey.TextKeyName.Text != param.CurrentAction.Name)
				{
					Bus.SendMessage<(IDeviceButtonAction, IBareButtonAction)>((param, bindKey.mKBAction), "ChangeKeyAction");
				}
				ProfileView.SetButtonClick();
				return Unit.Default;
			});
			return new ObservableCollection<Control>
			{
				MenuUtility.CreateSubmenu( Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction, OperatePerform) ),
				MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, KeyBinding),
				MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.GameModeNoOff"), deviceButtonAction, GameModeNoOff),
				MenuUtility.Create(Internationalization.FindString("Legion.Mouse.LightingNoOff"), deviceButtonAction, LightingNoOff),
				MenuUtility.Create(Internationalization.FindString("Legion.Mouse.LightingSwitch"), deviceButtonAction, LightingSwitch),
				MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, DisableAction),
				MenuUtility.Create(Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, RestoreToDefault)
			};
		}

		/// <summary>
		/// Only profiles backed by ProfileViewModel are renamed; the new name is saved through
		/// Updata.
		/// </summary>
		public override void RenameProfile(IRoutableDeviceProfile current, string name)
		{
			if (current.Detail is ProfileViewModel _mProfile)
			{
				_mProfile.ProfileRaw.ProfileName = name;
				_mProfile.ProfileRaw.Updata();
			}
		}

		/// <summary>
		/// New profiles start from DefaultProfileData and are saved with Upsert before the view
		/// model is returned. The caller adds it to the list.
		/// </summary>
		public override IRoutableDeviceProfile CreateProfile(string name)
		{
			var profile = new ProfileRaw()
			{
				ProfileName = name,
				ProfileRawPacket = DefaultProfileData
			};
			Database.BaseModel.EnableOpeartion(ProfilesCollection, profile);
			profile.Upsert();
			return new DeviceProfileItemViewModel(this, new ProfileViewModel(profile, this, Device), name, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
		}

		/// <summary>
		/// The active id is saved before sending, so the database already names this profile even
		/// if the send fails.
		/// </summary>
		public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
		{
			if (profile.Detail is ProfileViewModel _mProfile)
			{
				IDeamonClient deamonClient = Locator.Current.GetService<IDeamonClient>();
				CurrentConfiguration.ActivedProfile = _mProfile.ProfileRaw.Id;
				CurrentConfiguration.Upsert();
				string profilePackets = Convert.ToBase64String(_mProfile.ProfileRaw.ProfileRawPacket);
				var obj = new JObject(new JProperty("profile_packet", profilePackets));
				// Integer division gives 220 per full 64-byte block. A 448-byte packet gives 7 *
				// 220 = 1540, and a packet shorter than 64 bytes gives 0.
				var timeout = _mProfile.ProfileRaw.ProfileRawPacket.Length / 64 * 220;
				deamonClient.SendMessage(new PrimitiveMessage
				{
					Schema = "pipe-1.0",
					Path = "/kg828urjp/send_profile",
					Session = Device.Session,
					Content = obj
				}, timeout);
			}
		}

		/// <summary>
		/// The database record is removed first. If the deleted profile was selected, the first
		/// other entry in Profiles becomes current and is written to the device.
		/// </summary>
		public override void DeleteProfile(IRoutableDeviceProfile profile)
		{
			if (profile.Detail is ProfileViewModel _mProfile)
			{
				_mProfile.ProfileRaw.Delete();
			}
			if (profile == DeviceViewModel.GetSelectedProfile())
			{
				IRoutableDeviceProfile newItem = DeviceViewModel.Profiles.FirstOrDefault(x => x != profile);
				DeviceViewModel.SetCurrentProfile(newItem);
				WriteCurrentProfileToDevice(newItem);
			}
		}

		public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
		{

		}
	}
}

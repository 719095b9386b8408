/*
 * Connects one RG66-module device to a background pipe service and to the app's UI, using a
 * per-model LiteDB file for its configuration, profiles and macros. The constructor wires
 * message-bus topics to pipe writes, so other code asks for device operations by sending bus
 * messages instead of building pipe packets. OnDeviceConnected asks for lighting data. Its reply,
 * routed through OnMessage, loads the profiles into the view model and then asks for the
 * paired-device list. Pairing goes through a chain of dialogs driven by the pair_mode writes, the
 * Paired_result reply and the isPaired flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Legion.Haller;
using Galbetor.Database;
using Galbetor.Database.Macro;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.RG66.Protocol;
using Galbetor.Module.RG66.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction.Mouse;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Mouse;
using Galbetor.UI.Navigation;
using Galbetor.Utility;
using LiteDB;
using Newtonsoft.Json.Linq;
using NLog;
using ReactiveUI;
using Splat;
using Configuration = Galbetor.Module.MG646A.Configuration;

namespace Galbetor.Module.RG66
{
	public class DeviceClient : BaseDeviceClient
	{
		/// <summary>
		/// Shared by every instance; entries are tagged with this class's full name.
		/// </summary>
		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Profile records in the device database, bound in the constructor and used by every
		/// profile create, load and delete path below.
		/// </summary>
		private ILiteCollection<ProfileRaw> ProfilesCollection;

		private LiteDatabase CurrentDatabase;

		/// <summary>
		/// The single configuration record, which holds the id of the active profile.
		/// RestoreToFactory sets it to null, so that instance must not reach ProcessProfileFlash or
		/// WriteCurrentProfileToDevice again.
		/// </summary>
		private Configuration CurrentConfiguration;

		protected int LeftButton;

		/// <summary>
		/// Static, so one value is shared across all DeviceClient instances; in this class it is
		/// set only when ProcessProfileFlash has to create a default profile.
		/// </summary>
		private static ProfileRaw ActivedProfile { get; set; }

		/// <summary>
		/// Tracks whether the main window is active: seeded in the constructor, then kept current
		/// from the "WindowActivated" bus topic.
		/// </summary>
		private bool IsActive;

		/// <summary>
		/// Set when a Paired_result reply reports success and cleared by the first matching
		/// get_dev_info entry, so the final pairing dialog opens once per successful pairing.
		/// </summary>
		protected bool isPaired;

		public static string SupportedDeviceModule()
		{
			return "RG66";
		}

		/// <summary>
		/// Registers the database lazily, so the file at this path is opened only on the first
		/// resolve. The key "RG66" must match Device.ModelName, because the constructor resolves
		/// the database with that name.
		/// </summary>
		public static void InitDeviceClient()
		{
			var Path = CommonPath.GetFilePath("sytemex_user_rg66.db", null);
			Logger.Trace("rg66 database file at: {0}", Path);
			Locator.CurrentMutable.RegisterLazySingleton(() => new LiteDatabase(Path), "RG66");
		}

		public int Stealth { get; protected set; }

		/// <summary>
		/// The profile count limit reported to the base client; profiles are stored only in the
		/// local database.
		/// </summary>
		public override int ProfileCountLimitation => 268435455;

		/// <summary>
		/// Builds the six media entries of the context menu in display order. Each entry runs the
		/// shared Command with the pair (this button, chosen action).
		/// </summary>
		protected ObservableCollection<Control> LoadMedia(IDeviceButtonAction deviceButtonAction, ReactiveCommand<ValueTuple<IDeviceButtonAction, IBareButtonAction>, Unit> Command)
		{
			var observableCollection = new ObservableCollection<Control>();
			observableCollection.Add(MenuUtility.CreateFromAction<Unit>(deviceButtonAction, MouseActionTable.PlayPause, Command));
			observableCollection.Add(MenuUtility.CreateFromAction<Unit>(deviceButtonAction, MouseActionTable.PrevTrack, Command));
			observableCollection.Add(MenuUtility.CreateFromAction<Unit>(deviceButtonAction, MouseActionTable.NextTrack, Command));
			observableCollection.Add(MenuUtility.CreateFromAction<Unit>(deviceButtonAction, MouseActionTable.VolUp, Command));
			observableCollection.Add(MenuUtility.CreateFromAction<Unit>(deviceButtonAction, MouseActionTable.VolDown, Command));
			observableCollection.Add(MenuUtility.CreateFromAction<Unit>(deviceButtonAction, MouseActionTable.VolMute, Command));
			return observableCollection;
		}

		/// <summary>
		/// Builds the mouse submenu the same way as LoadMedia: five mouse buttons plus DPI switch,
		/// all handled by the one Command.
		/// </summary>
		protected ObservableCollection<Control> LoadMouse(IDeviceButtonAction deviceButtonAction, ReactiveCommand<ValueTuple<IDeviceButtonAction, IBareButtonAction>, Unit> Command)
		{
			ObservableCollection<Control> observableCollection = new ObservableCollection<Control>();
			observableCollection.Add(MenuUtility.CreateFromAction<Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.Left), Command));
			observableCollection.Add(MenuUtility.CreateFromAction<Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.Right), Command));
			observableCollection.Add(MenuUtility.CreateFromAction<Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.Middle), Command));
			observableCollection.Add(MenuUtility.CreateFromAction<Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.XButton2), Command));
			observableCollection.Add(MenuUtility.CreateFromAction<Unit>(deviceButtonAction, new MouseButtonAction(MouseButton.XButton1), Command));
			observableCollection.Add(MenuUtility.CreateFromAction<Unit>(deviceButtonAction, new MouseButtonAction(MouseButtonAction.DPISwitch), Command));
			return observableCollection;
		}

		protected bool Connected = true;

		protected bool LastConnected = true;

		/// <summary>
		/// Scales the wait passed with a send_profile write; at 1.0 the computed wait is used
		/// unchanged.
		/// </summary>
		protected double ratio = 1.0;

		public DeviceClient(PrimitiveDevice device) : base(device)
		{
			Battery = 0;
			MessageBus.Current.Listen<bool>("WindowActivated").Subscribe(delegate (bool is_activated)
			{
				IsActive = is_activated;
			}).DisposeWith(Disposables);
			// MainWindow is a WPF object and may only be read on its dispatcher thread, so the
			// first value of IsActive is read there synchronously.
			Application.Current.Dispatcher.Invoke(delegate
			{
				IsActive = Application.Current.MainWindow.IsActive;
			});
			// Resolves the database registered by InitDeviceClient under this device's model name.
			CurrentDatabase = Locator.Current.GetService<LiteDatabase>(Device.ModelName);
			ILiteCollection<Configuration> CurrentConfigurationCollection = CurrentDatabase.GetCollection<Configuration>();
			// Only the first configuration record is used. On a fresh database a new one is
			// created and stored by the Upsert below.
			CurrentConfiguration = CurrentConfigurationCollection.FindAll().FirstOrDefault();
			if (CurrentConfiguration == null)
			{
				CurrentConfiguration = new Configuration();
			}
			// Binds the record to its collection before Upsert. Every record that later calls
			// Upsert, Updata or Delete in this class is bound the same way first.
			BaseModel.EnableOpeartion(CurrentConfigurationCollection, CurrentConfiguration);
			CurrentConfiguration.Upsert();
			ProfilesCollection = CurrentDatabase.GetCollection<ProfileRaw>();
			CurrentMacroManager = new MacroManager(this, CurrentDatabase.GetCollection<MacroModel>(), true, true);
			NotifyKeyActionContextMenuChange();
			Bus.SendMessage(LeftButton > 1, "CanSetLeftButton");
			// Registered per device path; Dispose unregisters it with the same key.
			Locator.CurrentMutable.RegisterLazySingleton(() => new ActiveDeviceButtonAction(), Device.DevicePath);
			var Client = Locator.Current.GetService<IDeamonClient>();
			// when pc write packet
			Bus.Listen<string>("WriteLightingPacket").Subscribe(delegate (string lighting)
			{
				// The lighting string is the base64 profile packet sent by ProcessProfileFlash,
				// passed on unchanged in a set_light_info write.
				var jobject = new JObject(new JProperty("light_data", lighting));
				Client.SendMessage(
					new PrimitiveMessage
					{
						Schema = "pipe-1.0", Path = "/rg66/set_light_info", Method = PipeMethod.Write, Session = Device.Session, Content = jobject
					}, 1000);
			}).DisposeWith(Disposables);

			 // Starts pairing with pair_mode 1, then shows the modal step-2 dialog. ShowDialog
			 // blocks this subscriber until the dialog closes.
			 Bus.Listen<Unit>("WriteDevicePairCommand").Subscribe(delegate(Unit _)
			{
				var jobject = new JObject(new JProperty("pair_mode", 1));
				Client.SendMessage(new PrimitiveMessage
				{
					Schema  = "pipe-1.0",
					Path    = "/rg66/pair_mode",
					Method  = PipeMethod.Write,
					Session = Device.Session,
					Content = jobject
				}, 1000);
				var dongleNewDriverStep = new DongleNewDriverStep2(Disposables);
				dongleNewDriverStep.Owner = Application.Current.MainWindow;
				// Registered under the device path so the Paired_result handler can find this
				// dialog and close it.
				Locator.CurrentMutable.Register(() => dongleNewDriverStep, Device.DevicePath);
				bool? flag = dongleNewDriverStep.ShowDialog();
				bool flag2 = false;
				// True only when the dialog returned exactly false; a null result does not count.
				// In that case pairing is ended with pair_mode 0.
				if (flag.GetValueOrDefault() == flag2 & flag != null)
				{
					Bus.SendMessage(Unit.Default, "WriteDevicePairEndCommand");
				}
			}).DisposeWith(Disposables);
			Bus.Listen<Unit>("WriteDevicePairEndCommand").Subscribe(delegate(Unit _)
			{
				var jobject = new JObject(new JProperty("pair_mode", 0));
				Client.SendMessage(
					new PrimitiveMessage
					{
						Schema  = "pipe-1.0",
						Path    = "/rg66/pair_mode",
						Method  =  PipeMethod.Write,
						Session = Device.Session,
						Content = jobject
					}, 1000);
			}).DisposeWith(Disposables);

			Bus.Listen<Unit>("WriteGetDevInfoCommand").Subscribe(delegate(Unit _)
			{
				Client.SendMessage(
					new PrimitiveMessage
					{
						Schema  = "pipe-1.0",
						Path    = "/rg66/get_dev_info",
						Method  =  PipeMethod.Write,
						Session = Device.Session
					}, 1000);
			}).DisposeWith(Disposables);
			// Asks the device to remove the paired sub-device with the given id. A status of 1 in
			// the reply triggers a fresh device-list request in OnMessage.
			Bus.Listen<int>("WriteDriverDelete").Subscribe(delegate(int device_id)
			{
				var jobject = new JObject(new JProperty("delete_paired_device_id", device_id));
				Client.SendMessage(new PrimitiveMessage
				{
					Schema  = "pipe-1.0",
					Path    = "/rg66/delete_paired_device",
					Method  =  PipeMethod.Write,
					Session = Device.Session,
					Content = jobject
				}, 1000);
			}).DisposeWith(Disposables);
			Bus.SendMessage(true, "CanDeleteProfile");
		}

		/// <summary>
		/// Called from the get_light_info reply. It finds the active profile, or creates a default
		/// one if that profile is missing, then fills the view model's profile list. For an
		/// existing profile, its stored packet is sent back to the device as lighting data.
		/// </summary>
		protected void ProcessProfileFlash(PrimitiveMessage response)
		{
			var content = response.Content;
			ProfileRaw profileRaw = null;
			if (CurrentConfiguration.ActivedProfile != null)
			{
				profileRaw = ProfilesCollection.FindById(CurrentConfiguration.ActivedProfile);
			}
			if (profileRaw == null)
			{
				// Reached when the configuration has no active id or the id has no record. A
				// default profile named from the localized "Legion.Profile" string plus " 1" (for
				// example "Profile 1") is inserted and made active.
				Logger.Error("rg66 database is broken");
				profileRaw = new ProfileRaw()
				{
					ProfileName = string.Format("{0} 1", Internationalization.FindString("Legion.Profile")),
					ProfileRawPacket = DefaultProfile.Raw
				};
				ProfilesCollection.Insert(profileRaw);
				ActivedProfile = profileRaw;
				CurrentConfiguration.ActivedProfile = profileRaw.Id;
				CurrentConfiguration.Updata();
			}
			else
			{
				var lighting = Convert.ToBase64String(profileRaw.ProfileRawPacket);
				// Goes through the "WriteLightingPacket" listener set up in the constructor, which
				// sends it as a set_light_info write.
				Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(lighting, "WriteLightingPacket");
			}
			IRoutableDeviceProfile CurrentProfile = null;
			foreach (ProfileRaw profileRaw2 in ProfilesCollection.FindAll())
			{
				// Each loaded record is bound to the collection so later renames and deletes from
				// the view model can persist.
				BaseModel.EnableOpeartion(ProfilesCollection, profileRaw2);
				DeviceProfileItemViewModel item = new DeviceProfileItemViewModel(this, new ProfileViewModel(profileRaw2, this, Device, 0),
					profileRaw2.ProfileName, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand,
					DeviceViewModel.RenameProfileCommand);
				// The item matching the configured active id is remembered; if none matches,
				// CurrentProfile stays null.
				if (profileRaw2.Id == CurrentConfiguration.ActivedProfile)
				{
					CurrentProfile = item;
				}
				// Items are added on the UI thread because Profiles is bound to the UI.
				RxApp.MainThreadScheduler.Schedule(delegate()
				{
					DeviceViewModel.Profiles.Add(item);
				});
			}
			// Queued after all the adds, so the current profile is set once the list holds its
			// item. The device-list request follows from there.
			RxApp.MainThreadScheduler.Schedule(delegate()
			{
				DeviceViewModel.SetCurrentProfile(CurrentProfile);
				GetDevInfo(null, null);
			});
		}

		public int Battery { get; protected set; }

		public int Voltage { get; protected set; }

		public int Percent { get; protected set; }

		/// <summary>
		/// Dispatches pipe replies by path. Most cases parse JSON fields inside try blocks: a
		/// missing or mistyped field ends that case without sending anything. UI work is scheduled
		/// on the main thread.
		/// </summary>
		protected override void OnMessage(PrimitiveMessage response)
		{
			string path = response.Path;
			JContainer content = response.Content;
			switch (path)
			{
				case "/rg66/delete_paired_device":
				{
					try
					{
						// Only status 1 triggers a new device-list request, so the list refreshes
						// after a successful delete.
						var tmp = content.SelectToken("$.status").ToObject<int>();
						if (tmp == 1)
						{
							Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(Unit.Default, "WriteGetDevInfoCommand");
						}
					}
					catch (Exception exception)
					{
					}
					return;
				}
				case "/rg66/get_dev_info":
				{
					if (this.isPaired)
					{
						// Content is read as an array of entries with sub_dev_id, sub_dev_pid and
						// sub_dev_online; only the pid decides anything here.
						for (var i = 0; i < content.Count; i++)
						{
							var tmp_dev_id = content.SelectToken($"[{i}].sub_dev_id").ToObject<int>();
							var tmp_dev_ppid = content.SelectToken($"[{i}].sub_dev_pid").ToObject<int>();
							var tmp_dev_onlie = content.SelectToken($"[{i}].sub_dev_online").ToObject<int>();
							// Only these two sub-device pids open the result dialog, once: the
							// loop stops at the first of them, and clearing isPaired means later
							// get_dev_info replies in the same pairing round do not open it again.
							if (tmp_dev_ppid == 403 || tmp_dev_ppid == 407)
							{
								this.isPaired = false;
								// The dialog must be created on the UI thread. tmp_dev_ppid is
								// declared inside the loop, so the scheduled code sees the pid of
								// the matching entry: for example 407 picks the second image.
								RxApp.MainThreadScheduler.Schedule(delegate()
								{
									var pTy = "VM800.png";
									if (tmp_dev_ppid == 407)
									{
										pTy = "VM800L.png";
									}
									var dongleNewDriverStep = new DongleNewDriverStep3(Disposables, pTy);
									dongleNewDriverStep.Owner = Application.Current.MainWindow;
									dongleNewDriverStep.ShowDialog();
								});
								break;
							}
						}
					}
					// The device list is forwarded whether or not a pairing is in progress.
					// The view model shows the list and announces the mice on the UI thread.
					RxApp.MainThreadScheduler.Schedule(() => MessageBus.Current.SendMessage((Device.DevicePath, (JArray)content), Device.Session));
					return;
				}
				case "/rg66/get_light_info":
				{
					try
					{
						var lighting = content.SelectToken("$.light_data").ToString();
						// The decoded bytes are discarded. The call only checks that light_data
						// exists and is valid base64; otherwise the catch reports the device as
						// removed under its session.
						Convert.FromBase64String(lighting);
						// Exceptions thrown inside ProcessProfileFlash also end in the catch below
						// and remove the device.
						ProcessProfileFlash(response);
					}
					catch (Exception e)
					{
						MessageBus.Current.SendMessage(Device.Session, "OnDeviceRemove");
					}
					return;
				}
				case "/rg66/DPIchanged":
				{
					try
					{
						var profile_id = content.SelectToken("$.profile_id").ToObject<int>();
						var tmp_ind = content.SelectToken("$.index").ToObject<int>();
						var tmp_x = content.SelectToken("$.x").ToObject<int>();
						var tmp_y = content.SelectToken("$.y").ToObject<int>();
						// Sends the selected profile with the reported index and x/y values;
						// profile_id is parsed but not used in the message.
						Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), tmp_ind, tmp_x, tmp_y),
							"OnCurrentProfileIndexChanged");
						// Runs off the calling thread so OnMessage returns at once. The
						// flash-count query goes out 2000 ms later and is sent without waiting for
						// a status.
						Task.Run(async () =>
						{
							await Task.Delay(2000);
							Locator.Current.GetService<IDeamonClient>()
								.SendMessageWithoutStatus(
									new PrimitiveMessage
									{
										Schema  = "pipe-1.0",
										Path    = "/rg66/get_flash_count",
										Session = Device.Session,
										Content = new JObject()
									});
						});
					}
					catch (Exception exception)
					{
					}
					return;
				}
				case "/rg66/StealthChange":
				{
					try
					{
						var profile_id = content.SelectToken("$.profile_id").ToObject<int>();
						// Any well-formed StealthChange message sets Stealth to 1; the content
						// only has to hold a profile_id.
						Stealth = 1;
						Bus.SendMessage((DeviceViewModel.GetSelectedProfile(), Stealth), "OnCurrentProfileStealthChanged");
						Task.Run(async () =>
						{
							await Task.Delay(2000);
							Locator.Current.GetService<IDeamonClient>()
								.SendMessageWithoutStatus(
									new PrimitiveMessage
									{
										Schema  = "pipe-1.0",
										Path    = "/rg66/get_flash_count",
										Session = Device.Session,
										Content = new JObject()
									});
						});
					}
					catch (Exception exception)
					{
					}
					return;
				}
				case "/rg66/device_online":
				{
					try
					{
						// Sent to a separate topic, the session plus "_driver", so its listeners
						// stay apart from the get_dev_info list.
						RxApp.MainThreadScheduler.Schedule(() => MessageBus.Current.SendMessage((Device.DevicePath, (JArray)content), Device.Session + "_driver"));
					}
					catch (Exception exception)
					{
					}
					return;
				}
				case "/rg66/Paired_result":
				{
					try
					{
						// Parsed before scheduling, so a missing result field is caught here and
						// no dialog is touched.
						var result = content.SelectToken("$.result").ToObject<int>();
						RxApp.MainThreadScheduler.Schedule(delegate()
						{
							var dongleNewDriverStep = Locator.Current.GetService<DongleNewDriverStep1>(Device.DevicePath);
							var dongleNewDriverStep2 = Locator.Current.GetService<DongleNewDriverStep2>(Device.DevicePath);
							// Each close has its own try, so a failure closing the first dialog
							// does not stop the second from closing.
							try
							{
								if (dongleNewDriverStep != null)
								{
									dongleNewDriverStep.Close();
								}
							}
							catch (Exception exception)
							{
							}
							try
							{
								if (dongleNewDriverStep2 != null)
								{
									dongleNewDriverStep2.Close();
								}
							}
							catch (Exception exception)
							{
							}
							MessageBus service = Locator.Current.GetService<MessageBus>(Device.DevicePath);
							if (result == 1)
							{
								// Set before the device-list request, so the get_dev_info reply
								// can open the final pairing dialog.
								this.isPaired = true;
								// This runs on the UI thread, so the 10 ms sleep blocks it briefly
								// before the request is sent.
								Thread.Sleep(10);
								service.SendMessage(Unit.Default, "WriteGetDevInfoCommand");
								return;
							}
							var dongleNewDriverStepNotFound = new DongleNewDriverStepNotFound(Disposables);
							dongleNewDriverStepNotFound.Owner = Application.Current.MainWindow;
							bool? flag = dongleNewDriverStepNotFound.ShowDialog();
							bool flag2 = true;
							// If the user confirms in the not-found dialog, pairing restarts
							// through "WriteDevicePairCommand", which opens the step-2 dialog
							// again.
							if (flag.GetValueOrDefault() == flag2 & flag != null)
							{
								service.SendMessage(Unit.Default, "WriteDevicePairCommand");
							}
						});
					}
					catch (Exception exception)
					{
					}
					return;
				}
			}
		}

		/// <summary>
		/// One-shot timer: AutoReset false makes it fire once, about 10 ms after creation, calling
		/// GetDevInfo on a thread-pool thread.
		/// </summary>
		private void GetDevInfo_Time()
		{
			var Timer = new System.Timers.Timer
			{
				Interval = 10
			};
			Timer.Elapsed += this.GetDevInfo;
			Timer.AutoReset = false;
			Timer.Enabled = true;
		}

		private void GetDevInfo(object sender, EventArgs e)
		{
			// Goes through the constructor's "WriteGetDevInfoCommand" listener, which sends the
			// get_dev_info write.
			Locator.Current.GetService<MessageBus>(Device.DevicePath).SendMessage(Unit.Default, "WriteGetDevInfoCommand");
		}

		public override void OnDeviceConnected()
		{
			// Starts the load chain: the get_light_info reply is handled in OnMessage, which calls
			// ProcessProfileFlash.
			Locator.Current.GetService<IDeamonClient>().SendMessageWithoutStatus(new PrimitiveMessage
			{
				Schema  = "pipe-1.0",
				Path    = "/rg66/get_light_info",
				Method  = PipeMethod.Read,
				Session = Device.Session
			});
			Bus.SendMessage((true, 0), "OnFwCheck");
		}

		public void SetAndWriteProfileSelectedPacket(byte selected)
		{
			var client = Locator.Current.GetService<IDeamonClient>();
			var jobject = new JObject(new JProperty("selected_profile_id", selected));
			client.SendMessage(new PrimitiveMessage
			{
				Schema  = "pipe-1.0",
				Path    = "/rg66/set_current_profile_id",
				Method  = PipeMethod.Write,
				Session = Device.Session,
				Content = jobject
			}, 1000);
		}

		public override void Dispose()
		{
			base.Dispose();
			Locator.CurrentMutable.UnregisterAll<ActiveDeviceButtonAction>(Device.DevicePath);
		}

		/// <summary>
		/// Sends a removal notice for the session plus "_1", clears every stored profile, the
		/// configuration and the macros, deletes the color database file, then tells the device to
		/// reset.
		/// </summary>
		public override void RestoreToFactory()
		{
			MessageBus.Current.SendMessage(Device.Session + "_1", "OnDeviceRemove");
			ProfilesCollection.DeleteMany(_ => true);
			CurrentConfiguration.Delete();
			CurrentConfiguration = null;
			CurrentMacroManager.Restory();
			File.Delete(CommonPath.GetFilePath("sytemex_user_rg66_color.db", null));
			var client = Locator.Current.GetService<IDeamonClient>();
			var jobject = new JObject();
			client.SendMessage(new PrimitiveMessage
			{
				Schema  = "pipe-1.0",
				Path    = "/rg66/restore_factory",
				Method  = PipeMethod.Write,
				Session = Device.Session,
				Content = jobject
			}, 1000);
		}

		public override ImageSource GetDeviceIcon()
		{
			string tmp = "";
			var desc = "DeviceIcon.png";
			// The icon depends on the result of this firmware check; the text it returns through
			// tmp is not used.
			if (ProfileView.CheckFw_Update($"device={"EG02A"}" +
			                               $" device_path={Device.DevicePath}" +
			                               $" extra={"wired"}", ref tmp))
			{
				desc = "DeviceIcon2.png";
			}
			return new BitmapImage(new Uri("\\Module\\rg66\\Media\\" + desc, UriKind.Relative));
		}

		public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
		{
			// Shared by every entry in the mouse and media submenus: it applies the chosen action
			// to the button, then calls ProfileView.SetButtonClick.
			ReactiveCommand<ValueTuple<IDeviceButtonAction, IBareButtonAction>, Unit> Command = ReactiveCommand.Create<ValueTuple<IDeviceButtonAction, IBareButtonAction>, Unit>((ValueTuple<IDeviceButtonAction, IBareButtonAction> param) =>
			{
				Bus.SendMessage(param, "ChangeKeyAction");
				ProfileView.SetButtonClick();
				return Unit.Default;
			}, null, null);
			ReactiveCommand<IDeviceButtonAction, Unit> Command2 = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
			{
				// Restores the button's own default action.
				Bus.SendMessage<ValueTuple<IDeviceButtonAction, IBareButtonAction>>((param, param.DefaultAction), "ChangeKeyAction");
				ProfileView.SetButtonClick();
				return Unit.Default;
			}, null, null);
			ReactiveCommand<IDeviceButtonAction, Unit> Command3 = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
			{
				Bus.SendMessage<ValueTuple<IDeviceButtonAction, IBareButtonAction>>((param, new MouseButtonAction(MouseButtonAction.Disable1)), "ChangeKeyAction");
				ProfileView.SetButtonClick();
				return Unit.Default;
			}, null, null);
			ReactiveCommand<IDeviceButtonAction, Unit> Command4;
			MouseButtonAction defaultMouseAction = deviceButtonAction.DefaultAction as MouseButtonAction;
			if (defaultMouseAction != null && (defaultMouseAction.Scancode == MouseButtonAction.Disable1 || defaultMouseAction.Scancode == MouseButtonAction.Disable2))
			{
				// Built only when the button's default action is one of the two disable codes;
				// this command sends that same code.
				ReactiveCommand<IDeviceButtonAction, Unit> command = ReactiveCommand.Create<IDeviceButtonAction, Unit>(delegate(IDeviceButtonAction param)
				{
					Bus.SendMessage<ValueTuple<IDeviceButtonAction, IBareButtonAction>>((param, new MouseButtonAction(defaultMouseAction.Scancode)), "ChangeKeyAction");
					ProfileView.SetButtonClick();
					return Unit.Default;
				}, null, null);
				MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, command);
			}
			Command4 = ReactiveCommand.Create<IDeviceButtonAction, Unit>((IDeviceButtonAction param) =>
			{
				BindKeyWindow bindKeyWindow = new BindKeyWindow(Disposables);
				bindKeyWindow.Owner = Application.Current.MainWindow;
				bindKeyWindow.TextType.Text = "Mouse";
				bindKeyWindow.ShowDialog();
				bool? flag = bindKeyWindow.DialogResult;
				bool flag2 = true;
				// The action changes only when the dialog returns exactly true, a key was
				// captured, and its name differs from the button's current action. A cancelled
				// dialog still runs SetButtonClick.
				if (flag.GetValueOrDefault() == flag2 & flag != null && bindKeyWindow.mKBAction != null && bindKeyWindow.TextKeyName.Text != param.CurrentAction.Name)
				{
					string textKeyName = bindKeyWindow.TextKeyName.Text;
					// rBtye must hold at least two bytes, since only its first two are copied into
					// the lookup array.
					byte[] rBtye = bindKeyWindow.rBtye;
					byte[] array = new byte[]
					{
						254,
						rBtye[0],
						rBtye[1],
						0,
						0
					};
					// A known action for this byte array is reused. Otherwise a new KBBaseAction
					// is created and added to KeyMatrixMap with the same array.
					IBareButtonAction bareButtonAction = MouseActionTable.GetKeyMatrixAction(array);
					if (bareButtonAction == null)
					{
						bareButtonAction = new KBBaseAction(rBtye, textKeyName);
						MouseActionTable.KeyMatrixMap.Add(bareButtonAction, array);
					}
					if (bareButtonAction != null)
					{
						Bus.SendMessage<ValueTuple<IDeviceButtonAction, IBareButtonAction>>((param, bareButtonAction), "ChangeKeyAction");
					}
				}
				ProfileView.SetButtonClick();
				return Unit.Default;
			}, null, null);
			return new ObservableCollection<Control>
			{
				MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Mouse"), LoadMouse(deviceButtonAction, Command)),
				MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.BindKey"), deviceButtonAction, Command4),
				MenuUtility.CreateSubmenu(Internationalization.FindString("Legion.Media"), LoadMedia(deviceButtonAction, Command)),
				MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"), deviceButtonAction, Command3),
				MenuUtility.Create(Internationalization.FindString("Legion.RestoreToDefault"), deviceButtonAction, Command2)
			};
		}

		public override void RenameProfile(IRoutableDeviceProfile current, string name)
		{
			// Only profiles backed by a ProfileViewModel are renamed; any other detail type is
			// ignored.
			ProfileViewModel profileViewModel = current.Detail as ProfileViewModel;
			if (profileViewModel != null)
			{
				profileViewModel.ProfileRaw.ProfileName = name;
				profileViewModel.ProfileRaw.Updata();
			}
		}

		/// <summary>
		/// New profiles start from the default packet with an empty macro list and are stored
		/// before the list item is built.
		/// </summary>
		public override IRoutableDeviceProfile CreateProfile(string name)
		{
			ProfileRaw profileRaw = new ProfileRaw
			{
				ProfileName = name,
				ProfileRawPacket = DefaultProfile.Raw,
				ProfileMacroData = new List<byte[]>()
			};
			BaseModel.EnableOpeartion(ProfilesCollection, profileRaw);
			profileRaw.Upsert();
			return new DeviceProfileItemViewModel(this, new ProfileViewModel(profileRaw, this, Device, 0), name, DeviceViewModel.SelectProfileCommand, DeviceViewModel.DeleteProfileCommand, DeviceViewModel.RenameProfileCommand);
		}

		protected int PackageCount(int count)
		{
			// Number of whole 64-byte packages: for example 130 gives 130 / 64.0 = 2.03, floored
			// to 2, so a partial last package is not counted.
			return (int)Math.Floor(count / 64.0);
		}

		public override void WriteCurrentProfileToDevice(IRoutableDeviceProfile profile)
		{
			ProfileViewModel profileViewModel = profile.Detail as ProfileViewModel;
			if (profileViewModel != null)
			{
				var service = Locator.Current.GetService<IDeamonClient>();
				// The profile is recorded as active before it is sent, so the next
				// ProcessProfileFlash loads this one.
				CurrentConfiguration.ActivedProfile = profileViewModel.ProfileRaw.Id;
				CurrentConfiguration.Upsert();
				string content = Convert.ToBase64String(profileViewModel.ProfileRaw.ProfileRawPacket);
				JObject jobject = new JObject(new object[]
				{
					new JProperty("profile_packet", content),
					new JProperty("profile_macro", profileViewModel.ProfileRaw.ProfileMacroData)
				});
				// The wait grows with the macros: 2000 plus 2000 per macro entry. For example,
				// three entries give 8000, which is then multiplied by ratio and cast to int.
				int num = 2000;
				if (profileViewModel.ProfileRaw.ProfileMacroData != null)
				{
					num += profileViewModel.ProfileRaw.ProfileMacroData.Count * 2000;
				}
				service.SendMessage(new PrimitiveMessage
				{
					Schema = "pipe-1.0",
					Path = "/rg66/send_profile",
					Session = Device.Session,
					Content = jobject
				}, (int)(num * ratio));
			}
		}

		public override void DeleteProfile(IRoutableDeviceProfile profile)
		{
			ProfileViewModel profileViewModel = profile.Detail as ProfileViewModel;
			if (profileViewModel != null)
			{
				profileViewModel.ProfileRaw.Delete();
			}
			// When the deleted profile was the selected one, the first other profile in list order
			// becomes current and is written to the device.
			if (profile == DeviceViewModel.GetSelectedProfile())
			{
				IRoutableDeviceProfile routableDeviceProfile = DeviceViewModel.Profiles.FirstOrDefault((IRoutableDeviceProfile x) => x != profile);
				DeviceViewModel.SetCurrentProfile(routableDeviceProfile);
				WriteCurrentProfileToDevice(routableDeviceProfile);
			}
		}

		public override void ChangeProfile(IRoutableDeviceProfile current, IRoutableDeviceProfile change, int num)
		{
		}
	}
}

/*
 * Binds one keyboard profile to the UI: the constructor decodes the stored raw packet into a
 * Protocol.Profile, seeds every backing field from it, and builds two key-layout view models, one
 * for lighting and one for key actions. Each UI-facing setter first writes the change into
 * Profile, then calls SaveProfileToDatabase, and only then raises change notification. The
 * profile's state is therefore shared by the setters, the layout builders, the color dialogs and
 * the message-bus handlers. Message-bus subscriptions react to key presses and key-action changes
 * only when the routed profile is this instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG828URJP.Protocol;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Navigation;
using NLog;
using ReactiveUI;
using Splat;
using static Galbetor.Module.KG828URJP.KG828URJPExtra;

namespace Galbetor.Module.KG828URJP
{
	public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
	{
		public delegate void Fw_Msg_Event();

		public Protocol.Profile Profile { get; }

		public ProfileRaw ProfileRaw { get; }

		public event Fw_Msg_Event Fw_Msg;

		public PrimitiveDevice Device_Path { get; }

		/// <summary>
		/// Layout for the lighting page, whose Selected key set is written back into the profile's
		/// custom lighting by the subscription in the constructor.
		/// </summary>
		public KeyLayoutViewModel_KB LightingLayoutViewModel;

		public KeyLayoutViewModel_KB KeyActionViewModel;

		private Color _ColorPrimary;

		public Color ColorPrimary
		{
			get { return _ColorPrimary; }
			set
			{
				// The color is stored under the current _LightingEffect, so each effect keeps its
				// own primary color. The profile write and save run even when value equals the
				// current color; only the notification is skipped then.
				Profile.LightingParam.SetPrimaryColor(_LightingEffect, value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _ColorPrimary, value);
			}
		}

		private Color _ColorAlt;

		public Color ColorAlt
		{
			get { return _ColorAlt; }
			set
			{
				Profile.LightingParam.SetAuxColor(_LightingEffect, value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _ColorAlt, value);
			}
		}


		private int _LightingEffect;

		public int LightingEffect
		{
			get { return _LightingEffect; }
			set
			{
				// The backing fields are assigned directly rather than through ColorPrimary and
				// ColorAlt. Those setters would store the color under the old _LightingEffect,
				// which is not updated until the last line, and would each save again.
				_ColorPrimary = Profile.LightingParam.GetColor(value, false);
				_ColorAlt = Profile.LightingParam.GetColorAlt(value, false);
				Profile.LightingParam.SetLightingEffect(value, _ColorPrimary, _ColorAlt);
				SaveProfileToDatabase();
				// Which editors are shown depends on the newly selected effect, so all four
				// visibilities are recomputed after SetLightingEffect.
				VisibilityColor = (Profile.LightingParam.IsColorEnable())
					? Visibility.Visible
					: Visibility.Collapsed;
				VisibilityColorAlt = (Profile.LightingParam.IsColorAltEnable())
					? Visibility.Visible
					: Visibility.Collapsed;
				VisibilityFrequency = (Profile.LightingParam.IsFrequencyEnable())
					? Visibility.Visible
					: Visibility.Collapsed;
				VisibilityLayout = (Profile.LightingParam.IsLayoutEnable())
					? Visibility.Visible
					: Visibility.Collapsed;
				// Raised by hand because the color backing fields were changed without going
				// through their setters.
				this.RaisePropertyChanged("ColorPrimary");
				this.RaisePropertyChanged("ColorAlt");

				this.RaiseAndSetIfChanged(ref _LightingEffect, value);
			}
		}

		private Visibility _VisibilityColor;

		public Visibility VisibilityColor
		{
			get => _VisibilityColor;
			set => this.RaiseAndSetIfChanged(ref _VisibilityColor, value);
		}

		private Visibility _VisibilityColorAlt;

		public Visibility VisibilityColorAlt
		{
			get => _VisibilityColorAlt;
			set => this.RaiseAndSetIfChanged(ref _VisibilityColorAlt, value);
		}

		private Visibility _VisibilityFrequency;

		public Visibility VisibilityFrequency
		{
			get => _VisibilityFrequency;
			set => this.RaiseAndSetIfChanged(ref _VisibilityFrequency, value);
		}

		private Visibility _VisibilityLayout;

		public Visibility VisibilityLayout
		{
			get => _VisibilityLayout;
			set => this.RaiseAndSetIfChanged(ref _VisibilityLayout, value);
		}

		public readonly ReactiveCommand<Unit, Unit> CommandColor;
		public readonly ReactiveCommand<Unit, Unit> CommandColorAlt;
		public readonly ReactiveCommand<Unit, Unit> CommandCustomActionClearAll;
		public readonly ReactiveCommand<Unit, Unit> CommandCustomLightingClearAll;

		private int _Frequency;

		public int Frequency
		{
			get => _Frequency;
			set
			{
				Profile.LightingParam.SetFrequency(value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _Frequency, value);
			}
		}

		private bool _UsbBackLight;

		public bool UsbBackLight
		{
			get => _UsbBackLight;
			set
			{
				Profile.SetUsbBackLight(value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _UsbBackLight, value);
			}
		}

		private bool _DisableWin;

		public bool DisableWin
		{
			get => _DisableWin;
			set
			{
				Profile.SetGameModeDisableWin(value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _DisableWin, value);
			}
		}

		private bool _DisableShiftTab;

		public bool DisableShiftTab
		{
			get => _DisableShiftTab;
			set
			{
				Profile.SetGameModeDisableShiftTab(value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _DisableShiftTab, value);
			}
		}

		private bool _DisableAltTab;

		public bool DisableAltTab
		{
			get => _DisableAltTab;
			set
			{
				Profile.SetGameModeDisableAltTab(value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _DisableAltTab, value);
			}
		}

		private bool _DisableAltF4;

		public bool DisableAltF4
		{
			get => _DisableAltF4;
			set
			{
				Profile.SetGameModeDisableAltF4(value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _DisableAltF4, value);
			}
		}

		private bool _DisableEJ;

		public bool DisableEJ
		{
			get => _DisableEJ;
			set
			{
				Profile.SetGameModeDisableEJ(value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _DisableEJ, value);
			}
		}

		private bool _DisableChange;

		public bool DisableChange
		{
			get => _DisableChange;
			set
			{
				Profile.SetGameModeDisableChange(value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _DisableChange, value);
			}
		}

		private bool _DisableNotChange;

		public bool DisableNotChange
		{
			get => _DisableNotChange;
			set
			{
				Profile.SetGameModeDisableNotChange(value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _DisableNotChange, value);
			}
		}

		private bool _DisableCapsLock;

		public bool DisableCapsLock
		{
			get => _DisableCapsLock;
			set
			{
				Profile.SetGameModeDisableCapsLock(value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _DisableCapsLock, value);
			}
		}

		private bool _DisableROMA;

		public bool DisableROMA
		{
			get => _DisableROMA;
			set
			{
				Profile.SetGameModeDisableROMA(value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _DisableROMA, value);
			}
		}

		private bool _IsBootloader;

		/// <summary>
		/// Reports whether the device path matched the fixed id substring checked in the
		/// constructor; assignments to it have no effect.
		/// </summary>
		public bool IsBootloader
		{
			get { return _IsBootloader; }
			set
			{
			}
		}

		protected void SaveProfileToDatabase()
		{
			// Re-serializes the whole profile after each edit, so the stored packet always mirrors
			// Profile. Updata then persists ProfileRaw.
			ProfileRaw.ProfileRawPacket = Profile.GetRawPacket();
			ProfileRaw.Updata();
		}

		public ProfileViewModel(
			ProfileRaw profile_raw,
			DeviceClient deviceClient,
			PrimitiveDevice device) : base(deviceClient)
		{
			Device_Path = device;
			ProfileRaw = profile_raw;
			ProfileName = profile_raw.ProfileName;
			// The stored packet is the same byte layout GetRawPacket produces, so the profile
			// round-trips through SaveProfileToDatabase.
			var ms = new MemoryStream(profile_raw.ProfileRawPacket);
			BinaryReader br = new BinaryReader(ms);
			Profile = new Protocol.Profile(deviceClient, br);
			// Plain substring test on the textual device path, so it is case-sensitive.
			_IsBootloader = device.DevicePath.ToString().Contains("vid_056e&pid_10b7");
			// Lighting layout view
			Action<IList<KeyLayoutButtonViewModel_KB>> lightingLayout =
				key_button_lists =>
				{
					// Runs each time the lighting layout is built: pairs every logical key
					// location with the lighting matrix entry that has the same Offset. It marks
					// the key as custom-lit when its scancode equals any entry in the profile's
					// custom-lighting list.
					Logger.Trace("Build layout");
					var key_matrix = GetDeviceMatrixOfLighting(deviceClient.Device);
					var locations = GetLogicLayout(deviceClient.Device);
					var CustomLighting = Profile.LightingParam.GetCustomLightingOfSelectedKey();
					key_button_lists.Clear();
					foreach (var location in locations)
					{
						Logger.Trace("Add key: location({0})", location.Offset);
						// Locations with no matrix entry at that Offset produce no button. For
						// example, if the logical layout has offsets 0..5 and the matrix lacks
						// offset 3, five buttons are built.
						var key = key_matrix.FirstOrDefault(x => x.Offset == location.Offset);
						if (key is not null)
						{
							var isCustomLighting = false;
							// Only KBBaseAction keys can match. The comparison is element-wise on
							// the scancode bytes, so equal contents in different arrays still
							// count.
							if (CustomLighting.Count(x =>
								key.KeyAction is KBBaseAction button && button.Scancode.SequenceEqual(x)) >
							    0)
							{
								isCustomLighting = true;
							}

							// The key's own action is passed as both the default and the current
							// action, since lighting does not remap keys.
							var deviceAction = new DeviceButtonAction(
								key.Offset,
								key.KeyAction,
								key.KeyAction
							);
							// Only rectangular locations get a button; other location kinds are
							// logged and skipped.
							if (location is KeyLayoutRectLocation rl)
							{
								var button = new KeyLayoutButtonViewModel_KB(
									rl,
									deviceAction,
									isCustomLighting,
									deviceClient,
									null,
									false,
									true,
									null
								);
								key_button_lists.Add(button);
							}

							Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}",
								location.Offset, key.KeyAction.Name, key.Offset);
						}
					}

					Logger.Trace("build layout finshed!");
				};
			// Backing fields are seeded directly instead of through the setters, so building the
			// view model neither writes to the profile nor saves to the database.
			_LightingEffect = Profile.LightingParam.GetEffect();
			_VisibilityColor = Profile.LightingParam.IsColorEnable()
				? Visibility.Visible
				: Visibility.Collapsed;
			_VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable()
				? Visibility.Visible
				: Visibility.Collapsed;
			_VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable()
				? Visibility.Visible
				: Visibility.Collapsed;
			_VisibilityLayout = Profile.LightingParam.IsLayoutEnable()
				? Visibility.Visible
				: Visibility.Collapsed;
			_Frequency = Profile.LightingParam.GetFrequency();
			LightingLayoutViewModel = new KeyLayoutViewModel_KB(
				lightingLayout,
				deviceClient.Device
			);
			// Color config
			CommandColor
				= ReactiveCommand.Create(
					() =>
					{
						// Opens a modal picker seeded with the current color. ShowDialog returns a
						// nullable bool, so only an explicit true applies the choice; false or
						// null leaves the color unchanged.
						ColorPickDialogView ColorPick =
							new ColorPickDialogView(CurrentDeviceClient.Disposables)
							{
								Owner = Application.Current.MainWindow,
								SelectedColor = ColorPrimary
							};
						var bl = ColorPick.ShowDialog();
						if (bl == true)
						{
							// Goes through the property setter, which stores the color under the
							// current effect and saves.
							ColorPrimary = ColorPick.SelectedColor;
						}
					});
			CommandColorAlt
				= ReactiveCommand.Create(
					() =>
					{
						ColorPickDialogView ColorPick =
							new ColorPickDialogView(CurrentDeviceClient.Disposables)
							{
								Owner = Application.Current.MainWindow,
								SelectedColor = ColorAlt
							};
						var bl = ColorPick.ShowDialog();
						if (bl == true)
						{
							ColorAlt = ColorPick.SelectedColor;
						}
					});
			// Colors are read after _LightingEffect is set, because both getters take the effect
			// as their first argument.
			_ColorPrimary = Profile.LightingParam.GetColor(_LightingEffect, true);
			_ColorAlt = Profile.LightingParam.GetColorAlt(_LightingEffect, true);
			// command
			CommandCustomActionClearAll = LightingLayoutViewModel.ClearAllActionCommand;
			CommandCustomLightingClearAll = LightingLayoutViewModel.ClearAllCommand;
			// action layout
			Action<IList<KeyLayoutButtonViewModel_KB>> actionLayout =
				key_button_lists =>
				{
					// Builds the key-action page. For each location it finds the matrix key at
					// that Offset, then looks up the profile action whose DefaultAction equals
					// that key's action. The button is flagged when that action is not modified.
					Logger.Trace("Build layout");
					var key_matrix = GetDeviceMatrixOfAction(deviceClient.Device);
					var locations = GetLogicLayout(deviceClient.Device);
					key_button_lists.Clear();
					var key_action = Profile.KeyActions.GetKeyMatrix();
					foreach (var location in locations)
					{
						Logger.Trace("Add key: location({0})", location.Offset);
						var key = key_matrix.FirstOrDefault(x => x.Offset == location.Offset);
						if (key is not null)
						{
							var action = key_action.FirstOrDefault(x =>
								x.DefaultAction is KBBaseAction defaultAction && key.KeyAction is KBBaseAction keyAction &&
								defaultAction.Equals(keyAction)
							);
							if (location is KeyLayoutRectLocation rl)
							{
								var button = new KeyLayoutButtonViewModel_KB(
									rl,
									action,
									!action.IsModified(),
									deviceClient,
									db => deviceClient.GenerateKeyActionContextMenu(db),
									true,
									true,
									null
								);
								key_button_lists.Add(button);
							}

							Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}",
								location.Offset, key.KeyAction.Name, key.Offset);
						}
					}

					Logger.Trace("build layout finshed!");
				};
			KeyActionViewModel = new KeyLayoutViewModel_KB(
				actionLayout,
				deviceClient.Device
			);
			// Game-mode flags and the USB backlight state are read once here; afterwards they are
			// only changed through their setters.
			_DisableWin = Profile.GetGameModeDisableWin();
			_DisableShiftTab = Profile.GetGameModeDisableShiftTab();
			_DisableAltTab = Profile.GetGameModeDisableAltTab();
			_DisableAltF4 = Profile.GetGameModeDisableAltF4();
			_DisableEJ = Profile.GetGameModeDisableEJ();
			_DisableChange = Profile.GetGameModeDisableChange();
			_DisableNotChange = Profile.GetGameModeDisableNotChange();
			_DisableCapsLock = Profile.GetGameModeDisableCapsLock();
			_DisableROMA = Profile.GetGameModeDisableROMA();
			_UsbBackLight = Profile.GetUsbBackLight();
			// subscribe
			this.WhenAnyValue(m => m.LightingLayoutViewModel.Selected)
				.Skip(1)
				.Subscribe(
					Selected =>
					{
						// A null selection is ignored, so clearing the selection leaves the stored
						// custom lighting unchanged.
						if (Selected is not null)
						{
							Logger.Trace("Lighting Selected Changed!!");
							Profile.LightingParam.SetCustomLightingOfSelectedKey(Selected);
							SaveProfileToDatabase();
						}
					}
				);
			// The bus is resolved by device path, so only events for this device reach these
			// handlers. The Detail check below further limits handling to this profile instance.
			var messageBus = Locator.Current.GetService<MessageBus>(deviceClient
				.Device.DevicePath);
			// Key pressed event
			messageBus.Listen<(IRoutableDeviceProfile, HashSet<ushort>)>("OnKeyPressedEvent")
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(
					param =>
					{
						// Exceptions from the key handler are swallowed, which keeps the
						// subscription from terminating on a faulting event.
						try
						{
							if (param.Item1.Detail == this)
							{
								KeyPressed(param.Item2);
							}
						}
						catch { }
					}
				)
				.DisposeWith(Disposables);
			// Key action changed event
			messageBus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction,
					IBareButtonAction, byte[])>(
					"ProfileChangeKeyAction")
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(
					param =>
					{
						if (param.Item1.Detail == this)
						{
							Logger.Trace("ChangeKeyAction in {2}: {0} to {1}",
								param.Item2.DefaultAction.Name, param.Item3.Name,
								param.Item1.ProfileName);
							// Names are read before SetAction is called and then passed with the
							// returned offset to KeyButton_Change_UI, which updates the on-screen
							// button.
							var old_name = param.Item2.CurrentAction.Name;
							var old_futago = param.Item2.DefaultAction.Name;
							var new_name = param.Item3.Name;
							var new_futago = ((KBBaseAction)param.Item2.CurrentAction).Scancode;
							// Item4 is passed through unchanged as the raw data for the new
							// action. The returned value identifies the key position used for the
							// UI refresh.
							var Off = Profile.KeyActions.SetAction(
								param.Item2,
								param.Item3,
								param.Item4
							);
							// Persisted before the UI is updated, so the stored packet already
							// holds the new mapping.
							SaveProfileToDatabase();
							var d = DeviceClient.SupportedDeviceModule();
							KeyLayoutButtonView_KB.KeyButton_Change_UI(
								old_name,
								new_name,
								Off,
								d
							);
						}
					}
				)
				.DisposeWith(Disposables);
		}

		/// <summary>
		/// One static logger shared by all profile instances of this class.
		/// </summary>
		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

		protected IDisposable KeyEvent;

		/// <summary>
		/// Receives the full set of currently held codes for each key event on this profile. It
		/// handles the mode-switch chords and the brightness key, saving after each change it
		/// makes.
		/// </summary>
		protected void KeyPressed(HashSet<ushort> pressed)
		{
			Logger.Debug("key event / pressed: {0}", string.Join(",", pressed));
			// profile switch
			if (pressed.Count == 2 && pressed.Contains((ushort)DeviceButtonCode.Fn))
			{
				if (pressed.Contains((ushort)VirtualButtonCode.GameMode))
				{
					// The two chords write opposite values of the game-mode flag; pressing Fn with
					// any other single code changes nothing.
					Profile.SetGameModeEnable(false);
					SaveProfileToDatabase();
				}
				else if (pressed.Contains((ushort)VirtualButtonCode.NormalMode))
				{
					Profile.SetGameModeEnable(true);
					SaveProfileToDatabase();
				}
			}

			// brightness switch
			if (pressed.Contains((ushort)VirtualButtonCode.Brightness))
			{
				Profile.LightingParam.ToggleLightingBrightness();
				SaveProfileToDatabase();
				Logger.Debug("Current brightness: {0}",
					Profile.LightingParam.GetBrightness());
			}
		}
	}
}

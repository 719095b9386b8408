/*
 * Presents one stored keyboard profile to the UI. The constructor parses the raw profile packet
 * into a Profile, then builds four key layouts (lighting, key change, Fn layer and custom action)
 * as build callbacks handed to layout view models. Each bound setter edits Profile, and
 * SaveProfileToDatabase serializes it back into ProfileRaw before change notification is raised. A
 * per-device MessageBus delivers key-press and key-remap messages; handlers act only when the
 * sender's Detail is this instance, and a remap involving the Fn key sends a follow-up Fn-layer
 * message that this class also handles.
 */
namespace Galbetor.Module.KG839F
{
	using Galbetor.Module.Common.KeyboardMouse;
	using Galbetor.Module.KG839F.Protocol.Layout.Mutation;
	using Galbetor.Module.KG839F.Protocol;
	using Galbetor.UI.KeyAction;
	using Galbetor.UI.KeyAction.Interface;
	using Galbetor.UI.KeyAction.Keyboard;
	using Galbetor.UI.KeyLayout;
	using Galbetor.UI;
	using NLog;
	using ReactiveUI;
	using Splat;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Resources;
	using System.Windows.Media;
	using System.Windows;
	using System.Windows.Interop;
	using System.Reactive;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Reactive.Threading.Tasks;
	using Galbetor.UI.Navigation;
	using Galbetor.Service;

	public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Built in the constructor. The Fn build reads KeyChangeViewModel's buttons by list index,
		/// so KeyChangeViewModel is created before FunctionViewModel.
		/// </summary>
		public KeyLayoutViewModel_KB KeyActionViewModel;
		public KeyLayoutViewModel_KB LightingLayoutViewModel;
		public KeyLayoutViewModel_FN FunctionViewModel;
		public KeyLayoutViewModel_KB KeyChangeViewModel;

		private Color _ColorPrimary;
		private Color _ColorAlt;
		private int _LightingEffect;

		private Visibility _VisibilityColor;
		private Visibility _VisibilityColorAlt;
		private Visibility _VisibilityFrequency;
		private Visibility _VisibilityLayout;

		public readonly ReactiveCommand<Unit, Unit> CommandColor;
		public readonly ReactiveCommand<Unit, Unit> CommandColorAlt;
		public readonly ReactiveCommand<Unit, Unit> CommandCustomActionClearAll;
		public readonly ReactiveCommand<Unit, Unit> CommandCustomLightingClearAll;
		public readonly ReactiveCommand<Unit, Unit> CommandCustomActionFnClearAll;

		private int _Frequency;
		private bool _UsbBackLight;
		private int _LightSwitch;
		private int _LongSpace;

		private bool _DisableWin;
		private bool _DisableShiftTab;
		private bool _DisableAltTab;
		private bool _DisableAltF4;
		private bool _DisableEJ;
		private bool _DisableChange;
		private bool _DisableNotChange;
		private bool _DisableCapsLock;
		private bool _DisableROMA;
		private bool _IsBootloader;
		private bool _IsWireless;
		private int _KeyBoardMode;

		protected IDisposable KeyEvent;

		/// <summary>
		/// Parsed once from ProfileRaw's packet; every setter edits this object, and
		/// SaveProfileToDatabase writes it back.
		/// </summary>
		public Protocol.Profile Profile 
		{
			get;
		}

		public ProfileRaw ProfileRaw 
		{
			get;
		}

		public PrimitiveDevice Device_Path 
		{
			get;
		}

		public Color ColorPrimary
		{
			get => _ColorPrimary;
			set
			{
				// The color goes into the slot of the currently selected effect. The save runs
				// even when the value is unchanged, because RaiseAndSetIfChanged only suppresses
				// the notification.
				Profile.LightingParam.SetPrimaryColor(_LightingEffect, value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _ColorPrimary, value);
			}
		}

		public Color ColorAlt
		{
			get => _ColorAlt;
			set
			{
				Profile.LightingParam.SetAuxColor(_LightingEffect, value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _ColorAlt, value);
			}
		}

		public int LightingEffect
		{
			get => _LightingEffect;
			set
			{
				// Colors stored for the new effect are loaded into the fields before the effect is
				// applied, so SetLightingEffect receives that effect's own colors rather than the
				// previous effect's.
				this._ColorPrimary = Profile.LightingParam.GetColor(value, false);
				this._ColorAlt = Profile.LightingParam.GetColorAlt(value, false);
				Profile.LightingParam.SetLightingEffect(value, _ColorPrimary, _ColorAlt);

				SaveProfileToDatabase();

				// Which color, frequency and layout controls are shown depends on the newly
				// applied effect, so visibility is recomputed after SetLightingEffect.
				VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
				VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
				VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
				VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;

				// The color fields were assigned directly, bypassing their setters, so their
				// change notices must be raised by hand.
				this.RaisePropertyChanged("ColorPrimary");
				this.RaisePropertyChanged("ColorAlt");
				this.RaiseAndSetIfChanged(ref _LightingEffect, value);
			}
		}

		public Visibility VisibilityColor
		{
			get => _VisibilityColor;
			set
			{
				this.RaiseAndSetIfChanged(ref _VisibilityColor, value);
			}
		}

		public Visibility VisibilityColorAlt
		{
			get => _VisibilityColorAlt;
			set
			{
				this.RaiseAndSetIfChanged(ref _VisibilityColorAlt, value);
			}
		}

		public Visibility VisibilityFrequency
		{
			get => _VisibilityFrequency;
			set
			{
				this.RaiseAndSetIfChanged(ref _VisibilityFrequency, value);
			}
		}

		public Visibility VisibilityLayout
		{
			get => _VisibilityLayout;
			set
			{
				this.RaiseAndSetIfChanged(ref _VisibilityLayout, value);
			}
		}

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

		/// <summary>
		/// Read once from Profile in the constructor; nothing here updates it afterwards.
		/// </summary>
		public int LightSwitch
		{
			get => _LightSwitch;
		}

		public int LongSpace
		{
			get => _LongSpace;
			set
			{
				Profile.SetLongSpace(value);
				SaveProfileToDatabase();
				this.RaiseAndSetIfChanged(ref _LongSpace, value);
			}
		}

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

		/// <summary>
		/// Assigned values are ignored; the flag is fixed in the constructor from the device path.
		/// </summary>
		public bool IsBootloader
		{
			get => _IsBootloader;
			set
			{
			}
		}

		public bool IsWireless
		{
			get => _IsWireless;
			set
			{
			}
		}

		public int KeyBoardMode
		{
			get => _KeyBoardMode;
			set
			{
				this.RaiseAndSetIfChanged(ref _KeyBoardMode, value);
			}
		}

		public delegate void Fw_Msg_Event();

		public event Fw_Msg_Event Fw_Msg;

		protected void SaveProfileToDatabase()
		{
			// Serializes the whole Profile into ProfileRaw and persists it through Updata. Each
			// setter and handler that edits Profile calls this afterwards.
			ProfileRaw.ProfileRawPacket = Profile.GetRawPacket();
			ProfileRaw.Updata();
		}

		public ProfileViewModel(ProfileRaw profile_raw, DeviceClient deviceClient, PrimitiveDevice device)
			: base(deviceClient)
		{
			Device_Path = device;
			ProfileRaw = profile_raw;
			ProfileName = profile_raw.ProfileName;
			// Profile reads its settings from a stream over the stored packet, so the packet must
			// be complete before construction.
			Profile = new Protocol.Profile(deviceClient, new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket)));


			//使用設備列表判斷是否為藍牙kb
			_IsBootloader = device.DevicePath.Contains("vid_056e&pid_10c7");
			// The device path is tested against fixed vendor/product substrings; any other path
			// counts as not wireless.
			if (device.DevicePath.Contains("vid_056e&pid_10cb") || device.DevicePath.Contains("vid&02056e_pid&10e7") )
			{
				_IsWireless = true;
			}
			else
			{
				_IsWireless = false;
			}

			// Assigning through the setter rather than the field writes the value back into
			// Profile and saves the profile during construction.
			LongSpace = Profile.GetLongSpace();

			{
				// Lighting layout: rebuilds the list from the device's lighting matrix, marking a
				// key as selected when its scancode appears among the profile's custom-lit keys.
				var buildLayoutLighting = new Action<IList<KeyLayoutButtonViewModel_KB>>(
					key_button_lists =>
					{
						Logger.Trace("Build layout");

						var matrix = deviceClient.Device.GetDeviceMatrixOfLighting();
						var layout = deviceClient.Device.GetLogicLayout_Light();
						var currectLighting = Profile.LightingParam.GetCustomLightingOfSelectedKey();
						key_button_lists.Clear();
						foreach (var location in layout)
						{
							Logger.Trace("Add key: location({0})", location.Offset);
							var key = matrix.FirstOrDefault(x => x.Offset == location.Offset);
							if (key != null)
							{
								var selected = false;
								// A key is selected if any stored scancode equals its own byte for
								// byte. Keys whose action is not a KBBaseAction are never
								// selected.
								if (currectLighting.Count((byte[] x) =>
								{

									if (key.KeyAction is KBBaseAction)
									{
										var tmpData = key.KeyAction as KBBaseAction;
										if (tmpData.Scancode.SequenceEqual(x))
										{
											return true;
										}
									}
									return false;
								}) > 0)
								{
									selected = true;
								}

								// Current and default action are both the device default, because
								// this layout only carries a lighting selection, not a remap.
								var deviceAction = new DeviceButtonAction(key.Offset, key.KeyAction, key.KeyAction);

								// Only rectangular locations become buttons; other locations are
								// skipped after the log line.
								if (location is KeyLayoutRectLocation)
								{
									var key_button = new KeyLayoutButtonViewModel_KB(
										(KeyLayoutRectLocation)location,
										deviceAction,
										selected,
										deviceClient
										);
									key_button_lists.Add(key_button);
								}

								Logger.Trace (
									"Add key: Off = {0} DOff = {2}: Sc={1}",
									location.Offset,
									key.KeyAction.Name,
									key.Offset
									);
							}
						}
						Logger.Trace("build layout finshed!");
					}
				);

				// Key-change layout: pairs each device key with the profile entry whose default
				// action equals the key's default, so the button shows the profile's current
				// mapping.
				var buildLayout = new Action<IList<KeyLayoutButtonViewModel_KB>>(
					key_button_lists =>
					{
						Logger.Trace("Build layout");

						var matrix = deviceClient.Device.GetDeviceMatrixOfAction();
						var layout = deviceClient.Device.GetLogicLayout();
						var currect_special_volumec = Profile.LightingParam.GetCustomLightingOfSelectedKey();
						key_button_lists.Clear();

						var matrixKeyAction = Profile.KeyActions.GetKeyMatrix();
						foreach (var location in layout)
						{
							Logger.Trace("Add key: location({0})", location.Offset);

							var key = matrix.FirstOrDefault(x => x.Offset == location.Offset);
							if (key != null)
							{
								var deviceAction = matrixKeyAction
									.FirstOrDefault(x => {
										if (x.DefaultAction is KBBaseAction keyAction)
										{
											if (key.KeyAction is KBBaseAction action)
											{
												return keyAction.Equals(action);
											}
										}
										return false;
									});

								if (location is KeyLayoutRectLocation)
								{
									// The selected flag is the inverse of IsModified, so remapped
									// keys start unselected.
									var key_button = new KeyLayoutButtonViewModel_KB(
										(KeyLayoutRectLocation)location,
										deviceAction,
										!deviceAction.IsModified(),
										deviceClient,
										null,
										true
										);

									// Checked before Add, so the count is the index the new button
									// will receive; indices 13, 86 and 87 get the volume flag.
									if (IsVolumel(key_button_lists.Count))
									{
										key_button.IsVolumelSelected = true;
									}
									key_button_lists.Add(key_button);
								}

								Logger.Trace(
									"Add key: Off = {0} DOff = {2}: Sc={1}",
									location.Offset,
									key.KeyAction.Name,
									key.Offset
									);
							}
						}
						Logger.Trace("build layout finshed!");
					}
				);

				// Fn-layer layout: compares each key's entry in the profile's Fn matrix with the
				// same entry in the default data and shows the Fn action where they differ.
				var buildLayoutFn = new Action<IList<KeyLayoutButtonViewModel_FN>>(
					key_button_lists =>
					{
						Logger.Trace("Build layout");
						var matrix = US86LayoutFunction.KeyMatrix;
						var layout = deviceClient.Device.GetLogicLayout();
						// Leaves the list untouched when no default data has been loaded.
						if (Protocol.Profile.pDefaultData == null)
						{
							return;
						}
						byte[] backData = new byte[267];
						byte[] sourceData = new byte[540];
						// Takes 540 bytes starting at byte 31 of the default data as the reference
						// matrix, so pDefaultData must hold at least 571 bytes.
						Array.Copy(Protocol.Profile.pDefaultData, 31, sourceData, 0, 540);
						backData = KeyMatrix.SetData_Fn(sourceData);
						byte[] fnArray = KeyMatrix.SetData_Fn(Profile.Fn_Matrix);

						if (fnArray.Length == 0)
						{
							return;
						}

						key_button_lists.Clear();
						foreach (var location in layout)
						{
							Logger.Trace("Add key: location({0})", location.Offset);

							var key = matrix.FirstOrDefault(x => x.Offset == location.Offset);
							if (key != null)
							{
								var keyAction = (KBBaseAction)key.KeyAction;
								byte[] raw = keyAction.Scancode;
								byte[] newRaw = new byte[2];
								// Single-byte scancodes are converted to the two-byte matrix form,
								// so every key compares as a pair.
								if (raw.Length == 1)
								{
									newRaw = KeyboardActionTable.GetKeyMatrixRaw(keyAction);
								}
								else
								{
									newRaw = raw;

								}

								// The byte offset found in the reference matrix is reused in
								// fnArray, so both arrays must share one pair layout. Example: a
								// key's pair found at byte 20 of backData is compared with
								// fnArray[20] and fnArray[21].
								int _offset = GetKeyOffset(backData, newRaw[0], newRaw[1], location.Offset);

								if (_offset >= 0)
								{
									byte[] tempArray = new byte[] { fnArray[_offset], fnArray[_offset + 1] };
									// A differing pair means the Fn layer remaps this key, so the
									// button shows the action that pair maps to.
									if ((newRaw[0] != tempArray[0]) || (newRaw[1] != tempArray[1]))
									{
										keyAction = (KBBaseAction)KeyboardActionTable.GetKeyMatrixAction(tempArray);
									}
								}

								bool disable = false;
								// Index 15 is always disabled. Any other key that is currently
								// mapped to Fn in the key-change layout at the same index is
								// disabled and shown with the action for pair 0x00 0x00.
								if (key_button_lists.Count == 15)
								{
									disable = true;
								}
								else if(KeyChangeViewModel.KeyLayoutButtonViewModels_KB[key_button_lists.Count].DeviceAction.CurrentAction.Name == KeyboardActionTable.Fn.Name)
								{
									disable = true;
									keyAction = (KBBaseAction)KeyboardActionTable.GetKeyMatrixAction(new byte[] { 0x00 , 0x00 });
								}
								// The current action is the Fn-layer action and the default is the
								// matrix key, so IsModified reflects an Fn remap.
								var deviceAction = new DeviceButtonAction(key.Offset, keyAction, key.KeyAction);

								if (location is KeyLayoutRectLocation)
								{
									KeyLayoutButtonViewModel_FN key_button = null;
									key_button = new KeyLayoutButtonViewModel_FN(
										(KeyLayoutRectLocation)location,
										deviceAction,
										!deviceAction.IsModified(),
										deviceClient,
											db => deviceClient.GenerateKeyActionContextMenu_Fn(db, KeyboardActionTable.Fn.Name),
											true
										);
									if (IsVolumel(key_button_lists.Count))
									{
										key_button.IsVolumeSelected = true;
									}
									key_button.IsDisableSelected = disable;
									key_button_lists.Add(key_button);
								}

								Logger.Trace(
									"Add key: Off = {0} DOff = {2}: Sc={1}",
									location.Offset,
									key.KeyAction.Name,
									key.Offset
									);
							}
						}
						Logger.Trace("build layout finshed!");
					}
				);

				// Fields are set directly so that loading does not trigger the setters' write-back
				// and save.
				_LightingEffect = Profile.LightingParam.GetEffect();

				_VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
				_VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
				_VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
				_VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;

				_Frequency = Profile.LightingParam.GetFrequency();

				LightingLayoutViewModel =  new KeyLayoutViewModel_KB(buildLayoutLighting, deviceClient.Device);
				KeyChangeViewModel = new KeyLayoutViewModel_KB(buildLayout, deviceClient.Device);

				FunctionViewModel = new KeyLayoutViewModel_FN(buildLayoutFn, deviceClient.Device);

				// Opens a modal picker seeded with the current color. Only a true result assigns
				// through the setter, which stores and saves the color.
				CommandColor = ReactiveCommand.Create(
					() =>
					{
						var pickDialog = new ColorPickDialogView(CurrentDeviceClient.Disposables)
						{
							Owner = Application.Current.MainWindow,
							SelectedColor = ColorPrimary,
						};

						var result = pickDialog.ShowDialog();
						if (result.GetValueOrDefault() == true)
						{
							ColorPrimary = pickDialog.SelectedColor;
						}
					}
				);

				CommandColorAlt = ReactiveCommand.Create(
					() =>
					{
						var pickDialog = new ColorPickDialogView(CurrentDeviceClient.Disposables)
						{
							Owner = Application.Current.MainWindow,
							SelectedColor = ColorAlt,
						};

						var result = pickDialog.ShowDialog();
						if (result.GetValueOrDefault() == true)
						{
							ColorAlt = pickDialog.SelectedColor;
						}
					}
				);

				// Colors are loaded with the flag set to true here, whereas the LightingEffect
				// setter passes false.
				_ColorPrimary = Profile.LightingParam.GetColor(_LightingEffect, true);
				_ColorAlt = Profile.LightingParam.GetColorAlt(_LightingEffect, true);

				CommandCustomActionClearAll = LightingLayoutViewModel.ClearAllActionCommand;
				CommandCustomLightingClearAll = LightingLayoutViewModel.ClearAllCommand;
				CommandCustomActionFnClearAll = FunctionViewModel.ClearAllActionCommand;

				{
					// Custom-action layout: built like the key-change layout, but with a
					// context-menu generator given an empty name instead of the Fn name.
					var buildLayoutCustomAction = new Action<IList<KeyLayoutButtonViewModel_KB>>(
						key_button_lists =>
						{
							Logger.Trace("Build layout");

							var matrix = deviceClient.Device.GetDeviceMatrixOfAction();
							var layout = deviceClient.Device.GetLogicLayout();
							key_button_lists.Clear();

							var matrixKeyAction = Profile.KeyActions.GetKeyMatrix();
							foreach (var location in layout)
							{
								Logger.Trace("Add key: location({0})", location.Offset);

								var key = matrix.FirstOrDefault(x => x.Offset == location.Offset);
								if (key != null)
								{
									var deviceAction = matrixKeyAction
										.FirstOrDefault(x =>
										{
											if (x.DefaultAction is KBBaseAction action)
											{
												if (key.KeyAction is KBBaseAction keyAction)
												{
													return action.Equals(keyAction);
												}
											}
											return false;
										});


									if (location is KeyLayoutRectLocation)
									{
										var key_button = new KeyLayoutButtonViewModel_KB(
											(KeyLayoutRectLocation)location,
											deviceAction,
											!deviceAction.IsModified(),
											deviceClient,
											db => deviceClient.GenerateKeyActionContextMenu_Fn(db,""),
											true
											);
										if (IsVolumel(key_button_lists.Count))
										{
											key_button.IsVolumelSelected = true;
										}
										key_button_lists.Add(key_button);
									}

									Logger.Trace(
										"Add key: Off = {0} DOff = {2}: Sc={1}",
										location.Offset,
										key.KeyAction.Name,
										key.Offset
										);
								}
							}
							Logger.Trace("build layout finshed!");
						}
					);

					KeyActionViewModel = new KeyLayoutViewModel_KB(buildLayoutCustomAction, deviceClient.Device);
				}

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

				_LightSwitch = Profile.GetLightSwitch();

				// Starts at 1 and is not read from Profile.
				_KeyBoardMode = 1;

				// Skip(1) drops the value emitted on subscription, so only later user selections
				// are written into Profile and saved; a null selection is ignored.
				this
					.WhenAnyValue(m => m.LightingLayoutViewModel.Selected)
					.Skip(1)
					.Subscribe(
						Selected =>
						{
							if (Selected != null)
							{
								Logger.Trace("Lighting Selected Changed!!");
								Profile.LightingParam.SetCustomLightingOfSelectedKey(Selected);
								SaveProfileToDatabase();
							}
						}
					)
					;

				// The bus is looked up by device path, so every profile of the same device shares
				// it; each handler therefore checks that the sender's Detail is this instance.
				var bus = Locator.Current.GetService<MessageBus>(deviceClient.Device.DevicePath);

				{
					// Exceptions raised while handling a key press are caught and discarded, so
					// one bad message does not end the subscription.
					bus.Listen<(IRoutableDeviceProfile Sender, HashSet<ushort> Scancode)>("OnKeyPressedEvent")
						.ObserveOn(RxApp.MainThreadScheduler)
						.Subscribe(
							param =>
							{
								try
								{
									if (param.Sender.Detail == this)
									{
										KeyPressed(param.Scancode);
									}

								}
								catch (Exception)
								{
								}
							}
						)
						.DisposeWith(this.Disposables);

				}

				{
					bus.Listen<(IRoutableDeviceProfile Sender, IDeviceButtonAction DeviceAction, IBareButtonAction ChangeAction, byte[] LightingRaw)>("ProfileChangeKeyAction")
						.ObserveOn(RxApp.MainThreadScheduler)
						.Subscribe(
							param =>
							{
								if (param.Sender.Detail == this)
								{
									Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.DeviceAction.DefaultAction.Name, param.ChangeAction.Name, param.Sender.ProfileName);
									var CurrentActionName = param.DeviceAction.CurrentAction.Name;
									var DefaultActionName = param.DeviceAction.DefaultAction.Name;
									var changeKeyActionName = param.ChangeAction.Name;
									// Offset is the key's index in the layout; a negative value
									// means nothing was applied, and the handler returns before
									// saving or touching the UI.
									var Offset = Profile.KeyActions.SetAction(param.DeviceAction, param.ChangeAction, param.LightingRaw);
									if (Offset < 0)
									{
										return;
									}
									SaveProfileToDatabase();

									//update viewmodel Fn Matrix and Layout Change View Command

									

									String deviceModule = DeviceClient.SupportedDeviceModule();
									KeyLayoutButtonView_KB.KeyButton_Change_UI(CurrentActionName, changeKeyActionName, Offset, deviceModule);

									// Fn-layer follow-up runs only when the key becomes Fn or
									// stops being Fn, the action actually changes, and the key is
									// not index 15, the index the Fn build always disables.
									if (((changeKeyActionName == Protocol.Layout.Mutation.KeyboardActionTable.Fn.Name)
										|| (CurrentActionName == Protocol.Layout.Mutation.KeyboardActionTable.Fn.Name)))
									{
										if ((changeKeyActionName != CurrentActionName) && (Offset != 15))
										{
											var on = FunctionViewModel.KeyLayoutButtonViewModels_FN[Offset].DeviceAction;
											bool or = false;
											var tempAction = on.DefaultAction;
											// A key turned into Fn gets DisableFn on its Fn layer
											// and is marked disabled. Otherwise the Fn button is
											// restored to its default action and re-enabled.
											if (changeKeyActionName == Protocol.Layout.Mutation.KeyboardActionTable.Fn.Name)
											{
												or = true;
												tempAction = KeyboardActionTable.DisableFn;
											}
											// Routed through the bus rather than called directly,
											// so the Fn handler below applies it, saves it and
											// writes the Fn matrix.
											bus.SendMessage((param.Sender, on, tempAction, param.LightingRaw), "ProfileChangeKeyAction_Fn");
											FunctionViewModel.KeyLayoutButtonViewModels_FN[Offset].IsDisableSelected = or;
											// Index 88 mirrors index 77, so both buttons are kept
											// in step.
											if(Offset == 77)
											{
												FunctionViewModel.KeyLayoutButtonViewModels_FN[88].KeyName = tempAction.Name;
												FunctionViewModel.KeyLayoutButtonViewModels_FN[88].IsDisableSelected = or;
											}
											if (or == false)
												FunctionViewModel.KeyLayoutButtonViewModels_FN[Offset].IsSelected = false;
										}
									}
							}
							}
						)
						.DisposeWith(this.Disposables);

				}

				{
					bus.Listen<(IRoutableDeviceProfile Sender, IDeviceButtonAction DeviceAction, IBareButtonAction ChangeAction, byte[] LightingRaw)>("ProfileChangeKeyAction_Fn")
						.ObserveOn(RxApp.MainThreadScheduler)
						.Subscribe(
							param =>
							{
								if (param.Sender.Detail == this)
								{
									Logger.Trace("ChangeKeyAction_Fn in {2}: {0} to {1}", param.DeviceAction.DefaultAction.Name, param.ChangeAction.Name, param.Sender.ProfileName);
									var CurrentActionName = param.DeviceAction.CurrentAction.Name;
									var DefaultActionName = param.DeviceAction.DefaultAction.Name;
									var changeKeyActionName = param.ChangeAction.Name;
									// Applies the change to the profile's Fn matrix; a negative
									// offset means it was rejected.
									var Offset = Profile.KeyActions.SetAction_Fn(param.DeviceAction, param.ChangeAction, param.LightingRaw, Profile.Fn_Matrix);
									if (Offset < 0)
									{
										return;
									}

									// The buttons at 77 and 88 show the same key, so both get the
									// new name; they are marked selected only when the new action
									// differs from the default.
									if (Offset == 77)
									{
										bool isOn = false;
										if (DefaultActionName != changeKeyActionName)
										{
											isOn = true;
										}
										FunctionViewModel.KeyLayoutButtonViewModels_FN[Offset].IsSelected = isOn;
										FunctionViewModel.KeyLayoutButtonViewModels_FN[88].IsSelected = isOn;
										FunctionViewModel.KeyLayoutButtonViewModels_FN[Offset].KeyName = changeKeyActionName;
										FunctionViewModel.KeyLayoutButtonViewModels_FN[88].KeyName = changeKeyActionName;
									}
									SaveProfileToDatabase();

									//update viewmodel Fn Matrix and Layout Change View Command
									KeyLayoutButtonView_FN.KeyButton_Change_UI(CurrentActionName, changeKeyActionName, Offset, DeviceClient.SupportedDeviceModule());

									// Sends the updated Fn matrix after the profile has been
									// saved.
									Profile.WriteWriteActionPoint(Profile.Fn_Matrix);
								}
							}
						)
						.DisposeWith(this.Disposables);

				}
			}
		}

		/// <summary>
		/// Handles raw key-event codes reported for this profile: a two-code combination toggles
		/// game mode, and one code toggles lighting brightness.
		/// </summary>
		protected void KeyPressed(HashSet<ushort> pressed)
		{
			Logger.Debug("key event / pressed: {0}", string.Join(",", pressed));

			// Exactly two codes must be present, one of them 0x010C; the second code selects
			// disable (0x0000) or enable (0x0001).
			if (pressed.Count == 2 && pressed.Contains((ushort)0x010C))
			{
				if (pressed.Contains((ushort)0x0000))
				{
					//0x10c + 0x00 : win key of KeyAttributes Offset 75
					Profile.SetGameModeEnable(false);
					SaveProfileToDatabase();
				}
				else if (pressed.Contains((ushort)0x0001))
				{
					//0x10c + 0x01 : win key of KeyAttributes Offset 75
					Profile.SetGameModeEnable(true);
					SaveProfileToDatabase();
				}
			}
			// Checked independently of the game-mode branch, so both can run for the same event.
			if (pressed.Contains((ushort)0x0C03))
			{
				//0x0c03	:backlight switch
				//0x0c03 + 0x010b : backlight switch key of KeyAttributes Offset 88

				Profile.LightingParam.ToggleLightingBrightness();
				SaveProfileToDatabase();
				Logger.Debug("Current brightness: {0}", Profile.LightingParam.GetBrightness());
			}
		}

		/// <summary>
		/// Swaps which keys of two related groups are hidden. Example: true hides 76 and 88 but
		/// shows 77 in the three key layouts, and hides 75 and 85 but shows 76 in the lighting
		/// layout.
		/// </summary>
		public void ButtonViewHiddenl(bool isHiddenl)
		{
			// An empty Fn layout means the layouts have not been built yet, and indexing them
			// would fail.
			if (FunctionViewModel.KeyLayoutButtonViewModels_FN.Count == 0)
				return;

			int[] matrix1 = new int[3] { 76, 77, 88};
			int[] matrix2 = new int[3] { 75, 76, 85};
			foreach (int i in matrix1)
			{
				bool IsHiddenl = isHiddenl;
				if (i == 77)
					IsHiddenl = !isHiddenl;
				this.KeyActionViewModel.KeyLayoutButtonViewModels_KB[i].IsHiddenlSelected = IsHiddenl;
				this.KeyChangeViewModel.KeyLayoutButtonViewModels_KB[i].IsHiddenlSelected = IsHiddenl;
				this.FunctionViewModel.KeyLayoutButtonViewModels_FN[i].IsHiddenlSelected = IsHiddenl;
			}
			foreach (int i in matrix2)
			{
				bool IsHiddenl = isHiddenl;
				if (i == 76)
					IsHiddenl = !isHiddenl;
				this.LightingLayoutViewModel.KeyLayoutButtonViewModels_KB[i].IsHiddenlSelected = IsHiddenl;
			}

		}

		/// <summary>
		/// Takes a button's list index and returns true for 13, 86 and 87, the positions that
		/// receive the volume flag.
		/// </summary>
		private bool IsVolumel( int count)
		{
			bool sta = false;
			switch (count)
			{
				case 13:
				case 86:
				case 87:
					sta = true;
					break;
			}
			return sta;
		}

		/// <summary>
		/// Compares 160 two-byte entries of both arrays, which must each hold at least 320 bytes,
		/// and for each entry that differs adds the layout value that US86LayoutFunction gives for
		/// the default pair.
		/// </summary>
		public List<int> GetFnSelect(byte[] mDefaultData, byte[] mMatrixData)
		{
			List<int> fnSelect = new List<int>();
			int offset = 0;
			for (int i = 0; i < 160; i++)
			{
				byte[] defaultArray = new byte[] { mDefaultData[offset], mDefaultData[offset + 1] };
				byte[] matrixArray = new byte[] { mMatrixData[offset], mMatrixData[offset + 1] };
				if ((defaultArray[0] != matrixArray[0])|| (defaultArray[1] != matrixArray[1]))
				{
					int _offset = US86LayoutFunction.GetKeyMatrixRaw(defaultArray);
					fnSelect.Add(_offset);
				}

				offset += 2;
			}
			return fnSelect;
		}

		/// <summary>
		/// Scans the first 90 pairs of mMatrix and returns the byte offset of the first match, or
		/// -1. For layout offset 83 it skips the first match and returns the second. Example:
		/// matches at pairs 10 and 40 give 20 normally but 80 for offset 83.
		/// </summary>
		public int GetKeyOffset(byte[] mMatrix,byte keyData1, byte keyData2, int offset)
		{
			int ofs = 0;
			int j = 0;
			for (int i = 0; i < 90; i++)
			{
				if ((mMatrix[ofs] == keyData1) && (mMatrix[ofs + 1] == keyData2))
				{
					j++;
					if (offset != 83)
					{
						return ofs;
					}
					else
					{
						if ((offset == 83)&&(j==2))
						{
							return ofs;
						}
					}
				}

				ofs += 2;
			}
			return -1;
		}
	}
}

/*
 * Serves as the view model for one stored profile of a keyboard device, keeping an in-memory
 * Protocol.Profile and its serialized ProfileRaw record in step. The constructor parses the raw
 * packet into a Profile, seeds the backing fields from it, and builds two key layouts: one for
 * per-key lighting and one for key assignment. Every property setter writes the change into the
 * Profile and then re-serializes it through SaveProfileToDatabase before notifying the UI. Key
 * presses and key-action edits arrive over a per-device MessageBus and are ignored unless they are
 * addressed to this exact instance.
 */
using Newtonsoft.Json;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using Galbetor.Module.KG828UR.Protocol;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using NLog;
using ReactiveUI;
using Splat;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.Utility;
using System.Reactive.Disposables;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.UI.Navigation;

namespace Galbetor.Module.KG828UR
{
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Layout whose button selection marks which keys take part in custom lighting; changes to
        /// its Selected set are persisted by a subscription in the constructor.
        /// </summary>
        public Galbetor.UI.KeyLayout.KeyLayoutViewModel_KB LightingLayoutViewModel;
        /// <summary>
        /// Layout used for key assignment, where each button carries the profile's current action
        /// for that key and a context menu for changing it.
        /// </summary>
        public Galbetor.UI.KeyLayout.KeyLayoutViewModel_KB KeyActionViewModel;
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

        private int _Frequency;
        private bool _UsbBackLight;
        private bool _DisableWin;
        private bool _DisableShiftTab;
        private bool _DisableAltTab;
        private bool _DisableAltF4;
        private bool _DisableCapsLock;

        /// <summary>
        /// Set once in the constructor from the device path and never reassigned afterwards.
        /// </summary>
        private bool _IsBootloader;

        public delegate void Fw_Msg_Event();
        public event Fw_Msg_Event Fw_Msg;
        /// <summary>
        /// Parsed working copy of the profile; all edits go here first and are then serialized back
        /// into ProfileRaw.
        /// </summary>
        public Protocol.Profile Profile { get; }

        #region Properties

        public Galbetor.Service.PrimitiveDevice Device_Path { get; }

        public ProfileRaw ProfileRaw { get; }

        /// <summary>
        /// The setter stores the colour under the currently selected effect, so changing
        /// LightingEffect first and then ColorPrimary colours the new effect.
        /// </summary>
        public Color ColorPrimary
        {
            // Persistence runs before RaiseAndSetIfChanged, so assigning the same colour still
            // rewrites the profile record.
            get => _ColorPrimary; set
            {
                Profile.LightingParam.SetPrimaryColor(_LightingEffect, value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _ColorPrimary, value);
            }
        }

        public Color ColorAlt
        {
            get => _ColorAlt; set
            {
                Profile.LightingParam.SetAuxColor(_LightingEffect, value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _ColorAlt, value);
            }
        }

        /// <summary>
        /// Switching effect loads that effect's saved colours and refreshes which colour, frequency
        /// and layout controls are visible.
        /// </summary>
        public int LightingEffect
        {
            get => _LightingEffect; set
            {
                // Writes the backing fields directly rather than through ColorPrimary and
                // ColorAlt, whose setters would store the colours under the old effect and save
                // twice.
                _ColorPrimary = Profile.LightingParam.GetColor(value, false);
                _ColorAlt = Profile.LightingParam.GetColorAlt(value, false);
                Profile.LightingParam.SetLightingEffect(value, _ColorPrimary, _ColorAlt);
                SaveProfileToDatabase();
                // These queries take no effect argument, so they run only after SetLightingEffect
                // has applied the new effect.
                VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
                // Raised by hand because the colour backing fields were changed without going
                // through their setters.
                this.RaisePropertyChanged(nameof(ColorPrimary));
                this.RaisePropertyChanged(nameof(ColorAlt));
                // _LightingEffect is updated last, so during this setter the field still holds the
                // previous effect.
                this.RaiseAndSetIfChanged(ref _LightingEffect, value);
            }
        }


        public Visibility VisibilityColor { get => _VisibilityColor; set => this.RaiseAndSetIfChanged(ref _VisibilityColor, value); }

        public Visibility VisibilityColorAlt { get => _VisibilityColorAlt; set => this.RaiseAndSetIfChanged(ref _VisibilityColorAlt, value); }

        public Visibility VisibilityFrequency { get => _VisibilityFrequency; set => this.RaiseAndSetIfChanged(ref _VisibilityFrequency, value); }

        public Visibility VisibilityLayout { get => _VisibilityLayout; set => this.RaiseAndSetIfChanged(ref _VisibilityLayout, value); }

        /// <summary>
        /// Same pattern as the colour setters: write into the lighting parameters, persist, then
        /// notify.
        /// </summary>
        public int Frequency
        {
            get => _Frequency; set
            {
                Profile.LightingParam.SetFrequency(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _Frequency, value);
            }
        }

        public bool UsbBackLight
        {
            get => _UsbBackLight; set
            {
                Profile.SetUsbBackLight(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _UsbBackLight, value);
            }
        }

        public bool DisableWin
        {
            get => _DisableWin; set
            {
                Profile.SetGameModeDisableWin(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableWin, value);
            }
        }

        public bool DisableShiftTab
        {
            get => _DisableShiftTab; set
            {
                Profile.SetGameModeDisableShiftTab(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableShiftTab, value);
            }
        }

        public bool DisableAltTab
        {
            get => _DisableAltTab; set
            {
                Profile.SetGameModeDisableAltTab(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableAltTab, value);
            }
        }

        public bool DisableAltF4
        {
            get => _DisableAltF4; set
            {
                Profile.SetGameModeDisableAltF4(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableAltF4, value);
            }
        }

        public bool DisableCapsLock
        {
            get => _DisableCapsLock; set
            {
                Profile.SetGameModeDisableCapsLock(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableCapsLock, value);
            }
        }

        /// <summary>
        /// Assignments through this property are discarded; the value stays as the constructor
        /// computed it.
        /// </summary>
        public bool IsBootloader { get => _IsBootloader; set => _ = value; }
        #endregion

        /// <summary>
        /// Re-serializes the whole Profile into the raw record and hands it to Updata. Every setter
        /// and message handler calls this after editing Profile, so the stored copy follows each
        /// individual edit.
        /// </summary>
        protected void SaveProfileToDatabase()
        {
            ProfileRaw.ProfileRawPacket = Profile.GetRawPacket();
            ProfileRaw.Updata();
        }

        protected IDisposable KeyEvent;

        #region Constructor
        /// <summary>
        /// Builds the Profile from the stored bytes before anything else, because every following
        /// initialization step reads from Profile.
        /// </summary>
        public ProfileViewModel(ProfileRaw profile_raw, DeviceClient deviceClient, PrimitiveDevice device) : base(deviceClient)
        {
            Device_Path = device;

            ProfileRaw = profile_raw;
            ProfileName = profile_raw.ProfileName;

            // The raw packet is read through an in-memory stream; the Profile constructor consumes
            // it.
            BinaryReader profile_br = new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket));
            Profile = new Protocol.Profile(deviceClient, profile_br);

            // Compares the device path against a fixed USB vendor/product id substring to detect
            // the bootloader device.
            _IsBootloader = device.DevicePath.ToString().Contains("vid_056e&pid_10b5");

            /*
             * ViewModel of Lighting
             */

            this.LightingLayoutViewModel = new Galbetor.UI.KeyLayout.KeyLayoutViewModel_KB((key_button_lists) =>
            {
                /*
                 * Build the Layout
                 */
                Logger.Trace("Build layout");

                // The lighting matrix supplies the physical key positions, while the logic layout
                // supplies where each key is drawn; the two are joined by Offset.
                ISet<KeyPosition> currentKeyboardLayoutPosition = KG828URExtra.GetDeviceMatrixOfLighting(deviceClient.Device);
                IList<IKeyLayoutLocation> currentKeyboardLayout = KG828URExtra.GetLogicLayout(deviceClient.Device);

                // Scancodes of keys that currently have custom lighting, used to pre-select
                // matching buttons.
                ISet<byte[]> customKeysLightingKeyScanCode = Profile.LightingParam.GetCustomLightingOfSelectedKey();

                // The callback rebuilds the list from scratch each time it runs, so repeated
                // builds do not duplicate buttons.
                key_button_lists.Clear();
                foreach (IKeyLayoutLocation location in currentKeyboardLayout)
                {
                    {
                        Logger.Trace("Add key: location({0})", location.Offset);

                        // A drawn location with no matching position in the device matrix gets no
                        // button.
                        KeyPosition key = currentKeyboardLayoutPosition.FirstOrDefault(x => x.Offset == location.Offset);

                        if (key == null)
                            continue;

                        bool selected = false;
                        // A key counts as selected only if its action is a KBBaseAction whose
                        // scancode matches one of the stored byte sequences element by element.
                        if (customKeysLightingKeyScanCode.Count(x =>
                            key.KeyAction is KBBaseAction ? ((KBBaseAction)key.KeyAction).Scancode.SequenceEqual(x) : false) > 0)
                        {
                            selected = true;
                        }

                        // Default and current action are the same object here, since this layout
                        // only marks lighting selection and never changes actions.
                        IDeviceButtonAction deviceButtonAction = new DeviceButtonAction(key.Offset, key.KeyAction, key.KeyAction);
                        // Only rectangular locations produce buttons; other location kinds are
                        // logged but not shown.
                        if (location is KeyLayoutRectLocation rectLocation)
                        {
                            KeyLayoutButtonViewModel_KB clvm = new KeyLayoutButtonViewModel_KB(
                                rectLocation,
                                deviceButtonAction,
                                selected,
                                deviceClient,
                                null,
                                false,
                                true,
                                null
                            );

                            key_button_lists.Add(clvm);
                        }

                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }

                Logger.Trace("build layout finshed!");
            }, deviceClient.Device);


            // The effect must be read before the colours below, because GetColor and GetColorAlt
            // are called with _LightingEffect.
            _LightingEffect = Profile.LightingParam.GetEffect();
            _VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
            _Frequency = Profile.LightingParam.GetFrequency();

            // Opens a modal colour picker seeded with the current colour; only a confirmed dialog
            // assigns ColorPrimary, which then stores and persists it.
            CommandColor = ReactiveCommand.Create(() =>
            {
                var colorPickerDialog = new ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = ColorPrimary
                };
                if (colorPickerDialog.ShowDialog() == true)
                {
                    ColorPrimary = colorPickerDialog.SelectedColor;
                }
            });
            CommandColorAlt = ReactiveCommand.Create(() =>
            {
                var colorPickerDialog = new ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = ColorAlt
                };
                if (colorPickerDialog.ShowDialog() == true)
                {
                    ColorAlt = colorPickerDialog.SelectedColor;
                }
            });

            _ColorPrimary = Profile.LightingParam.GetColor(_LightingEffect, true);
            _ColorAlt = Profile.LightingParam.GetColorAlt(_LightingEffect, true);

            // These reuse the lighting layout's own commands, so LightingLayoutViewModel has to
            // exist before this point.
            CommandCustomActionClearAll = LightingLayoutViewModel.ClearAllActionCommand;
            CommandCustomLightingClearAll = LightingLayoutViewModel.ClearAllCommand;
            /*
             * ViewModel of BtnAssign
             */
            this.KeyActionViewModel = new Galbetor.UI.KeyLayout.KeyLayoutViewModel_KB((key_button_lists) =>
            {
                /*
                 * Build the Layout
                 */
                Logger.Trace("Build layout");

                // Uses the action matrix instead of the lighting matrix, so the set of positions
                // can differ from the lighting layout.
                ISet<KeyPosition> currentKeyboardLayoutPosition = KG828URExtra.GetDeviceMatrixOfAction(deviceClient.Device);
                IList<IKeyLayoutLocation> currentKeyboardLayout = KG828URExtra.GetLogicLayout(deviceClient.Device);

                key_button_lists.Clear();
                ISet<IDeviceButtonAction> currentKeyboardLayoutActions = Profile.KeyActions.GetKeyMatrix();

                foreach (IKeyLayoutLocation location in currentKeyboardLayout)
                {
                    {
                        Logger.Trace("Add key: location({0})", location.Offset);

                        KeyPosition key = currentKeyboardLayoutPosition.FirstOrDefault(x => x.Offset == location.Offset);

                        if (key == null)
                            continue;
                        // Finds the profile's entry whose default action equals this key's action;
                        // entries or keys that are not KBBaseAction never match.
                        IDeviceButtonAction action = currentKeyboardLayoutActions.FirstOrDefault(x =>
                            x.DefaultAction is KBBaseAction && key.KeyAction is KBBaseAction
                            ? ((KBBaseAction)x.DefaultAction).Equals((KBBaseAction)key.KeyAction)
                            : false);

                        if (location is KeyLayoutRectLocation rectLocation)
                        {
                            // The third argument is true when the action has not been modified,
                            // and the menu callback lets the device client build the assignment
                            // menu for each button.
                            KeyLayoutButtonViewModel_KB clvm = new KeyLayoutButtonViewModel_KB(
                                rectLocation,
                                action,
                                !action.IsModified(),
                                deviceClient,
                                (db) => deviceClient.GenerateKeyActionContextMenu(db),
                                true,
                                true,
                                null
                            );

                            key_button_lists.Add(clvm);
                        }

                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }

                Logger.Trace("build layout finshed!");
            }, deviceClient.Device);

            /*
             * Other
             */

            _DisableWin = Profile.GetGameModeDisableWin();
            _DisableShiftTab = Profile.GetGameModeDisableShiftTab();
            _DisableAltTab = Profile.GetGameModeDisableAltTab();
            _DisableAltF4 = Profile.GetGameModeDisableAltF4();
            _DisableCapsLock = Profile.GetGameModeDisableCapsLock();
            // Game-mode and USB backlight flags are loaded into backing fields directly so loading
            // does not trigger a save.
            _UsbBackLight = Profile.GetUsbBackLight();

            /*
             * Event listen
             */
            //Global
            ObservableExtensions.Subscribe(this.WhenAnyValue((m) => m.LightingLayoutViewModel.Selected).Skip(1),
                (ISet<IDeviceButtonAction> Selected) =>
                {
                    // Skip(1) drops the value WhenAnyValue emits on subscription, so building the
                    // view model does not rewrite the stored profile; null selections are ignored.
                    if (Selected != null)
                    {
                        Logger.Trace("Lighting Selected Changed!!");

                        Profile.LightingParam.SetCustomLightingOfSelectedKey(Selected);
                        SaveProfileToDatabase();
                    }
                });

            //Private
            MessageBus message_bus = Locator.Current.GetService<MessageBus>(deviceClient.Device.DevicePath);
            // The bus is resolved with the device path as contract and is shared across that
            // device's profiles, so each handler checks that the message's Detail is this view
            // model.
            message_bus.Listen<(IRoutableDeviceProfile, HashSet<UInt16>)>("OnKeyPressedEvent").
                ObserveOn(RxApp.MainThreadScheduler).
                Subscribe(
                param =>
                {
                    // Exceptions from KeyPressed are swallowed so the subscription keeps receiving
                    // later key events instead of terminating.
                    try
                    {
                        if (param.Item1.Detail == this)
                            this.KeyPressed(param.Item2);
                    }
                    catch
                    {
                    }
                }
                ).DisposeWith(Disposables);

            // Payload order: target profile, the button being changed, the new action, and extra
            // bytes passed to SetAction.
            message_bus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[])>("ProfileChangeKeyAction").
                ObserveOn(RxApp.MainThreadScheduler).
                Subscribe(
                param =>
                {
                    if (param.Item1.Detail == this)
                    {
                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}",
                            param.Item2.DefaultAction.Name,
                            param.Item3.Name,
                            param.Item1.ProfileName);

                        // Names are captured before SetAction, so they describe the key as it was
                        // before the change.
                        string oldName = param.Item2.CurrentAction.Name;
                        string defaultName = param.Item2.DefaultAction.Name;
                        string newName = param.Item3.Name;
                        byte[] scancode = ((KBBaseAction)param.Item2.CurrentAction).Scancode;

                        // SetAction returns a value that is passed on to the button UI update
                        // together with the old and new names.
                        int toTarget = Profile.KeyActions.SetAction(param.Item2, param.Item3, param.Item4);

                        SaveProfileToDatabase();

                        string device = DeviceClient.SupportedDeviceModule();
                        KeyLayoutButtonView_KB.KeyButton_Change_UI(oldName, newName, toTarget, device);
                    }
                }
                ).DisposeWith(Disposables);
        }

        #endregion

        #region KeyEvents

        /// <summary>
        /// Handles the set of codes currently pressed. The game-mode branch needs exactly two
        /// codes, one of them 0x0: {0x0, 0x0224} disables game mode and {0x0, 0x0225} enables it,
        /// while {0x0, 0x0224, 0x0C03} has three codes and skips that branch.
        /// </summary>
        protected void KeyPressed(HashSet<UInt16> pressed)
        {
            Logger.Debug("key event / pressed: {0}", string.Join(",", pressed));
            if (pressed.Count == 2 && pressed.Contains(0x0))
            {
                if (pressed.Contains((UInt16)0x0224))
                {
                    Profile.SetGameModeEnable(false);
                    SaveProfileToDatabase();
                }
                else if (pressed.Contains((UInt16)0x0225))
                {
                    Profile.SetGameModeEnable(true);
                    SaveProfileToDatabase();
                }
            }

            // Checked independently of the count, so 0x0C03 toggles brightness whenever it is
            // present, also together with other codes.
            if (pressed.Contains((UInt16)0x0C03))
            {
                Profile.LightingParam.ToggleLightingBrightness();
                SaveProfileToDatabase();

                Logger.Debug("Current brightness: {0}", Profile.LightingParam.GetBrightness());
            }
        }
        #endregion
    }
}

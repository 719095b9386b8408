/*
 * Binds one stored keyboard profile to the UI. The constructor parses the raw packet into a
 * Protocol.Profile, fills the backing fields from it, and builds two key layouts: one where
 * selected keys mark custom lighting, and one for remapping key actions. Each settable property
 * writes its value into the Profile, calls SaveProfileToDatabase to serialise and persist the
 * whole profile, and then raises change notification. The Profile is the shared state. Setters,
 * layout builders, the selection subscription and the message-bus handlers all read or modify it.
 * Bus handlers act only when the routed profile is this instance, and their subscriptions are
 * disposed with Disposables.
 */
using ReactiveUI;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows;

using Galbetor.Service;
using Galbetor.Module.KG829URJP.Protocol;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.Navigation;
using Galbetor.Module.Common.KeyboardMouse;

namespace Galbetor.Module.KG829URJP
{
    /// <summary>
    /// ProfileName, Disposables and CurrentDeviceClient are not declared in this class and come
    /// from BaseProfileViewModel, which is constructed with the same DeviceClient.
    /// </summary>
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        public delegate void Fw_Msg_Event();

        public event Fw_Msg_Event? Fw_Msg;

        /// <summary>
        /// Parsed once in the constructor from ProfileRaw's packet. Every setter and bus handler
        /// mutates this object, and it is the only source SaveProfileToDatabase serialises from.
        /// </summary>
        public Protocol.Profile Profile { get; }

        /// <summary>
        /// Persistence record; its ProfileRawPacket is replaced with a fresh serialisation of
        /// Profile on every save.
        /// </summary>
        public ProfileRaw ProfileRaw { get; }

        /// <summary>
        /// The device passed to the constructor; its DevicePath is what IsBootloader is derived
        /// from.
        /// </summary>
        public PrimitiveDevice Device_Path { get; }

        /// <summary>
        /// Layout whose Selected value is watched to store the custom-lighting key set; its
        /// clear-all commands are re-exposed below.
        /// </summary>
        public KeyLayoutViewModel_KB LightingLayoutViewModel;

        /// <summary>
        /// Layout of remappable keys, each bound to the profile's key action whose default matches
        /// the device key.
        /// </summary>
        public KeyLayoutViewModel_KB KeyActionViewModel;

        private Color _ColorPrimary;
        private Color _ColorAlt;
        private int _LightingEffect;
        private Visibility _VisibilityColor;
        private Visibility _VisibilityColorAlt;
        private Visibility _VisibilityFrequency;
        private Visibility _VisibilityLayout;
        private int _Frequency;
        private bool _UsbBackLight;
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

        /// <summary>
        /// The colour is stored under the current _LightingEffect, so changing the effect first and
        /// the colour second is what keeps colours per effect. The Profile write and save run even
        /// when the value is unchanged; only the notification is conditional.
        /// </summary>
        public Color ColorPrimary
        {
            get { return _ColorPrimary; }
            set
            {
                Profile.LightingParam.SetPrimaryColor(_LightingEffect, value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _ColorPrimary, value);
            }
        }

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

        /// <summary>
        /// Setting the effect reloads both colours and all four visibility flags for the new
        /// effect, so the panel shows only the controls that effect supports.
        /// </summary>
        public int LightingEffect
        {
            get { return _LightingEffect; }
            set
            {
                // The colours are read for the new effect, not the old one. They go straight into
                // the backing fields so the ColorPrimary and ColorAlt setters do not write them
                // back under the previous effect. Unlike the constructor, the saved colours are read.
                _ColorPrimary = Profile.LightingParam.GetColor(value, init: false);
                _ColorAlt = Profile.LightingParam.GetColorAlt(value, init: false);
                Profile.LightingParam.SetLightingEffect(value, _ColorPrimary, _ColorAlt);
                SaveProfileToDatabase();

                // Queried after SetLightingEffect so the flags describe the new effect; going
                // through the Visibility setters raises their notifications.
                VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
                // Needed because the colour backing fields were written directly, which bypasses
                // the notifying setters.
                this.RaisePropertyChanged("ColorPrimary");
                this.RaisePropertyChanged("ColorAlt");
                this.RaiseAndSetIfChanged(ref _LightingEffect, value);
            }
        }

        public Visibility VisibilityColor
        {
            get { return _VisibilityColor; }
            set
            {
                this.RaiseAndSetIfChanged(ref _VisibilityColor, value);
            }
        }

        public Visibility VisibilityColorAlt
        {
            get { return _VisibilityColorAlt; }
            set
            {
                this.RaiseAndSetIfChanged(ref _VisibilityColorAlt, value);
            }
        }

        public Visibility VisibilityFrequency
        {
            get { return _VisibilityFrequency; }
            set
            {
                this.RaiseAndSetIfChanged(ref _VisibilityFrequency, value);
            }
        }

        public Visibility VisibilityLayout
        {
            get { return _VisibilityLayout; }
            set
            {
                this.RaiseAndSetIfChanged(ref _VisibilityLayout, value);
            }
        }

        /// <summary>
        /// Opens a colour dialog and applies the picked colour through ColorPrimary, so the change
        /// is stored and saved like a direct edit.
        /// </summary>
        public readonly ReactiveCommand<System.Reactive.Unit, Unit> CommandColor;

        public readonly ReactiveCommand<System.Reactive.Unit, Unit> CommandColorAlt;

        /// <summary>
        /// Same instance as LightingLayoutViewModel.ClearAllActionCommand, assigned in the
        /// constructor; it acts on that layout, not on this view model.
        /// </summary>
        public readonly ReactiveCommand<System.Reactive.Unit, Unit> CommandCustomActionClearAll;

        public readonly ReactiveCommand<System.Reactive.Unit, Unit> CommandCustomLightingClearAll;

        /// <summary>
        /// Unlike the colours, SetFrequency takes no effect argument, so one frequency value is
        /// written regardless of the active effect.
        /// </summary>
        public int Frequency
        {
            get { return _Frequency; }
            set
            {
                Profile.LightingParam.SetFrequency(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _Frequency, value);
            }
        }

        /// <summary>
        /// Same pattern as the game-mode flags: write into Profile, persist, then notify.
        /// </summary>
        public bool UsbBackLight
        {
            get { return _UsbBackLight; }
            set
            {
                Profile.SetUsbBackLight(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _UsbBackLight, value);
            }
        }

        /// <summary>
        /// Each of the nine Disable… properties follows the same order. The Profile flag is set,
        /// the whole profile is saved, then the UI is notified. Their initial values are loaded
        /// straight into the fields at the end of the constructor.
        /// </summary>
        public bool DisableWin
        {
            get { return _DisableWin; }
            set
            {
                Profile.SetGameModeDisableWin(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableWin, value);
            }
        }

        public bool DisableShiftTab
        {
            get { return _DisableShiftTab; }
            set
            {
                Profile.SetGameModeDisableShiftTab(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableShiftTab, value);
            }
        }

        public bool DisableAltTab
        {
            get { return _DisableAltTab; }
            set
            {
                Profile.SetGameModeDisableAltTab(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableAltTab, value);
            }
        }

        public bool DisableAltF4
        {
            get { return _DisableAltF4; }
            set
            {
                Profile.SetGameModeDisableAltF4(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableAltF4, value);
            }
        }

        public bool DisableEJ
        {
            get { return _DisableEJ; }
            set
            {
                Profile.SetGameModeDisableEJ(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableEJ, value);
            }
        }

        public bool DisableChange
        {
            get { return _DisableChange; }
            set
            {
                Profile.SetGameModeDisableChange(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableChange, value);
            }
        }

        public bool DisableNotChange
        {
            get { return _DisableNotChange; }
            set
            {
                Profile.SetGameModeDisableNotChange(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableNotChange, value);
            }
        }

        public bool DisableCapsLock
        {
            get { return _DisableCapsLock; }
            set
            {
                Profile.SetGameModeDisableCapsLock(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableCapsLock, value);
            }
        }

        public bool DisableROMA
        {
            get { return _DisableROMA; }
            set
            {
                Profile.SetGameModeDisableROMA(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _DisableROMA, value);
            }
        }

        /// <summary>
        /// Fixed at construction from the device path. Assignments through the setter have no
        /// effect, so a two-way binding cannot change it.
        /// </summary>
        public bool IsBootloader
        {
            get { return _IsBootloader; }
            set { }
        }

        /// <summary>
        /// Writes the full serialised profile each time, not a delta, so every single property
        /// change rewrites the whole packet before Updata persists it.
        /// </summary>
        protected void SaveProfileToDatabase()
        {
            ProfileRaw.ProfileRawPacket = Profile.GetRawPacket();
            ProfileRaw.Updata();
        }

        /// <summary>
        /// Order matters here. Profile must exist before anything reads LightingParam. Fields are
        /// assigned directly instead of through setters, so construction neither writes values back
        /// into Profile nor triggers saves.
        /// </summary>
        public ProfileViewModel(ProfileRaw profile_raw, DeviceClient deviceClient, PrimitiveDevice device)
            :base(deviceClient)
        {
            Device_Path = device;
            this.ProfileRaw = profile_raw;
            ProfileName = profile_raw.ProfileName;

            // Profile's constructor consumes this reader to decode the stored packet.
            BinaryReader br = new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket));
            this.Profile = new Protocol.Profile(deviceClient, br);

            // Case-sensitive substring test on the device path string; any path containing that
            // exact text counts as bootloader.
            _IsBootloader = device.DevicePath.ToString().Contains("vid_056e&pid_10b8");

            // build lighting layout
            LightingLayoutViewModel = new KeyLayoutViewModel_KB((key_button_lists) =>
            {
                // This builder is handed to KeyLayoutViewModel_KB, which invokes it with the list
                // to fill, so it can run more than once.
                Logger.Trace($"Build layout");

                var device_layout = KG829URJPExtra.GetDeviceMatrixOfLighting(deviceClient.Device);
                var key_layout = KG829URJPExtra.GetLogicLayout(deviceClient.Device);
                var selected_lighting = Profile.LightingParam.GetCustomLightingOfSelectedKey();

                // Cleared first so a repeated build replaces the buttons instead of appending
                // duplicates.
                key_button_lists.Clear();

                // Walks the logical layout. Locations with no device-matrix entry at the same
                // Offset are skipped, and matched locations that are not KeyLayoutRectLocation are
                // logged but get no button.
                foreach (var location in key_layout)
                {

                    Logger.Trace("Add key: location({0})", location.Offset);

                    // device button action
                    var key = device_layout.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null)
                    {
                        var is_selected = false;
                        // A key starts selected when its scancode equals any stored
                        // custom-lighting entry byte for byte. For example, a key with scancode
                        // {0x04} and a stored entry {0x04} is selected, while {0x04, 0x00} would
                        // not match. Keys whose action is not KBBaseAction are never selected.
                        if (selected_lighting.Count(x => key.KeyAction is KBBaseAction kb_action && kb_action.Scancode.SequenceEqual(x)) > 0)
                        {
                            is_selected = true;
                        }

                        // The same action is passed as default and current, since this layout only
                        // marks keys and does not remap them.
                        var device_action = new DeviceButtonAction(key.Offset, key.KeyAction, key.KeyAction);

                        if (location is KeyLayoutRectLocation kp)
                        {
                            KeyLayoutButtonViewModel_KB keyLayoutButton = new KeyLayoutButtonViewModel_KB(
                                kp, device_action, is_selected, deviceClient, null, false, true, null
                            );

                            key_button_lists.Add(keyLayoutButton);
                        } // if loaction

                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    } // if KeyPosition
                } // foreach key_layout
                Logger.Trace($"build layout finshed!");
            }, deviceClient.Device);
            
            // Read before the visibility flags, colours and frequency because those are all taken
            // relative to the active effect.
            _LightingEffect = Profile.LightingParam.GetEffect();
            _VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
            _Frequency = Profile.LightingParam.GetFrequency();

            // The dialog opens with the current colour. Only a true result assigns ColorPrimary,
            // which stores and saves it. Cancel or close returns false or null and leaves the
            // profile untouched.
            CommandColor = ReactiveCommand.Create(() =>
            {
                var colorPickDialogView = new ColorPickDialogView( CurrentDeviceClient.Disposables )
                {
                    Owner = System.Windows.Application.Current.MainWindow,
                    SelectedColor = ColorPrimary
                };

                if (colorPickDialogView.ShowDialog() == true)
                {
                    ColorPrimary = colorPickDialogView.SelectedColor;
                }
            });

            // Mirror of CommandColor for the auxiliary colour, written through ColorAlt.
            CommandColorAlt = ReactiveCommand.Create(() =>
            {
                var colorPickDialogView = new ColorPickDialogView( CurrentDeviceClient.Disposables )
                {
                    Owner = System.Windows.Application.Current.MainWindow,
                    SelectedColor = ColorAlt
                };

                if (colorPickDialogView.ShowDialog() == true)
                {
                    ColorAlt = colorPickDialogView.SelectedColor;
                }
            });
            

            // Unlike the LightingEffect setter, the colours are read from the profile's bytes.
            _ColorPrimary = Profile.LightingParam.GetColor(_LightingEffect, init: true);
            _ColorAlt = Profile.LightingParam.GetColorAlt(_LightingEffect, init: true);

            // Exposes the lighting layout's commands, so buttons bound here clear that layout's
            // key state.
            CommandCustomActionClearAll = LightingLayoutViewModel.ClearAllActionCommand;
            CommandCustomLightingClearAll = LightingLayoutViewModel.ClearAllCommand;

            // Layout
            KeyActionViewModel = new KeyLayoutViewModel_KB((key_button_lists) =>
            {
                Logger.Trace($"Build layout");

                // Uses the action matrix rather than the lighting matrix; the logical layout is
                // shared with the lighting builder.
                var device_layout = KG829URJPExtra.GetDeviceMatrixOfAction(deviceClient.Device);
                var key_layout = KG829URJPExtra.GetLogicLayout(deviceClient.Device);
                
                key_button_lists.Clear();

                // Fetched once per build; each key below searches this list for the entry whose
                // DefaultAction equals the device key's action.
                var key_action_list = Profile.KeyActions.GetKeyMatrix();

                foreach (var location in key_layout)
                {

                    Logger.Trace("Add key: location({0})", location.Offset);

                    // device button action
                    var key = device_layout.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null)
                    {
                        var key_action = key_action_list.FirstOrDefault(x => x.DefaultAction is KBBaseAction bk && key.KeyAction is KBBaseAction ky 
                            && bk.Equals(ky));

                        if (location is KeyLayoutRectLocation kp)
                        {
                            // Unmodified keys pass true in the third argument. The context menu
                            // for each button is generated by deviceClient from that button.
                            KeyLayoutButtonViewModel_KB keyLayoutButton = new KeyLayoutButtonViewModel_KB(
                                kp
                                , key_action
                                , !key_action.IsModified()
                                ,deviceClient
                                , (db) =>
                                {
                                    return deviceClient.GenerateKeyActionContextMenu(db);
                                }
                                , true
                                , true
                                , null
                            );

                            key_button_lists.Add(keyLayoutButton);
                        } // if loaction

                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    } // if KeyPosition
                } // foreach key_layout

                Logger.Trace($"build layout finshed!");
            }, deviceClient.Device);

            // Game-mode flags and USB backlight are loaded into fields directly, for the same
            // no-save reason as the lighting fields.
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

            // lighting selected changed
            this.WhenAnyValue(m => m.LightingLayoutViewModel.Selected).Skip(1)
                .Subscribe(Selected =>
                {
                    // WhenAnyValue emits the current value on subscribe, and the Skip(1) above
                    // drops it, so building the view model does not save. Later null selections
                    // are ignored.
                    if (Selected is not null)
                    {
                        Logger.Trace("Lighting Selected Changed!!");
                        // Replaces the stored custom-lighting key set with the new selection and
                        // persists it.
                        Profile.LightingParam.SetCustomLightingOfSelectedKey(Selected);
                        SaveProfileToDatabase();
                    } // if current is not null 
                });

            // The bus is resolved with the device path as contract, so only messages sent on this
            // device's bus reach these handlers. Both handlers observe on the main thread because
            // they change UI-bound state.
            var message_bus = Locator.Current.GetService<ReactiveUI.MessageBus>(deviceClient.Device.DevicePath);

            message_bus.Listen<(IRoutableDeviceProfile, HashSet<ushort>)>("OnKeyPressedEvent")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    try
                    {
                        // Reference comparison: several profiles may share the bus, and only the
                        // one the message is routed to reacts.
                        if (param.Item1.Detail == this)
                        {
                            KeyPressed(param.Item2);
                        }
                    }
                    catch
                    {

                    }
                })
                .DisposeWith(Disposables)
            ;


            message_bus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[])>("ProfileChangeKeyAction")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    // The same per-instance filter as for key presses applies to remap requests.
                    if (param.Item1.Detail == this)
                    {
                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.Item2.DefaultAction.Name, param.Item3.Name, param.Item1.ProfileName);

                        // Names are captured before SetAction runs, so prev_name describes the
                        // action in place before the change.
                        var prev_name = param.Item2.CurrentAction.Name;
                        var default_name = param.Item2.DefaultAction.Name;
                        var change_name = param.Item3.Name;
                        var scancode = ((KBBaseAction)param.Item2.CurrentAction).Scancode;
                        
                        // SetAction returns a layer number, which is passed on so the static UI
                        // helper can update the right key label.
                        var layer_num = Profile.KeyActions.SetAction(param.Item2 , param.Item3, param.Item4);
                        SaveProfileToDatabase();

                        // Identifies the module for KeyButton_Change_UI, which updates the button
                        // view outside this view model.
                        var device_path = DeviceClient.SupportedDeviceModule();

                        KeyLayoutButtonView_KB.KeyButton_Change_UI(prev_name, change_name, layer_num, device_path);
                    }
                })
                .DisposeWith(Disposables)
            ;
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        protected IDisposable? KeyEvent;

        /// <summary>
        /// Receives the set of codes currently pressed, delivered through the OnKeyPressedEvent bus
        /// handler for this profile only.
        /// </summary>
        protected void KeyPressed(HashSet<UInt16> pressed)
        {
            Logger.Debug($@"key event / pressed: {string.Join(",", pressed)}");

            // Fn key의 경우, 방식이 다르다
            if (pressed.Count == 2 && pressed.Contains(0x0000))
            {
                // Requires exactly two codes, one of them 0x0000. {0x0000, 0x224} turns game mode
                // off and {0x0000, 0x225} turns it on. {0x0000, 0x224, 0x04} has three entries and
                // does nothing here.
                if (pressed.Contains(0x224))
                {
                    Profile.SetGameModeEnable(false);
                    SaveProfileToDatabase();
                } else if (pressed.Contains(0x225))
                {
                    Profile.SetGameModeEnable(true);
                    SaveProfileToDatabase();
                }
            }

            // Checked independently of the combination above and of the set size, so code 3075
            // anywhere in the set toggles brightness and saves.
            if (pressed.Contains(3075))
            {
                Profile.LightingParam.ToggleLightingBrightness();
                SaveProfileToDatabase();
                // Reads the brightness back after the toggle, so the log shows the new level.
                Logger.Debug($"Current brightness: {Profile.LightingParam.GetBrightness()}");
            } // if lighting push

        }
    }

}

/*
 * Exposes one stored keyboard profile to the UI. The constructor decodes the stored raw packet
 * into a Protocol.Profile, seeds the backing fields from it, and builds two key layouts: one for
 * custom lighting selection and one for key actions. Each bindable setter writes its value into
 * Profile first and then calls SaveProfileToDatabase, which reserializes the whole profile into
 * ProfileRaw, so the raw packet and the object model stay in step after every edit. Key presses
 * and key-action changes arrive over a per-device MessageBus and are moved to the UI thread. Only
 * the view model whose Detail matches this instance handles them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media;
using DynamicData;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG829U.Protocol;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using LiteDB;
using NLog;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.KG829U
{
    /// <summary>
    /// The base class receives the DeviceClient, and Disposables and CurrentDeviceClient, which are
    /// used below without being declared here, are inherited from it.
    /// </summary>
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The decoded profile that all setters mutate. It is built once from ProfileRaw's packet
        /// and never replaced, so ProfileRaw stays current only through SaveProfileToDatabase.
        /// </summary>
        public Protocol.Profile Profile { get; }
        /// <summary>
        /// A persistent record whose ProfileRawPacket is overwritten with Profile.GetRawPacket() on
        /// each save.
        /// </summary>
        public ProfileRaw ProfileRaw { get; }

        public delegate void Fw_Msg_Event();

        public event Fw_Msg_Event Fw_Msg;

        public Service.PrimitiveDevice Device_Path { get; }

        public KeyLayoutViewModel_KB LightingLayoutViewModel;
        public KeyLayoutViewModel_KB KeyActionViewModel;

        /// <summary>
        /// Cached colors for the current effect. LightingEffect refreshes these fields directly so
        /// that changing the effect does not write colors back.
        /// </summary>
        private Color _ColorPrimary;
        private Color _ColorAlt;

        private int _LightingEffect;
        private Visibility _VisibilityColor;
        private Visibility _VisibilityColorAlt;
        private Visibility _VisibilityFrequency;
        private Visibility _VisibilityLayout;

        protected IDisposable KeyEvent;

        public Color ColorPrimary
        {
            get => _ColorPrimary;
            // Writes the color into the primary slot of the current effect and saves before
            // notifying. The write and the save happen even when the value is unchanged, because
            // RaiseAndSetIfChanged only suppresses the notification.
            set
            {
                Profile.LightingParam.SetPrimaryColor(_LightingEffect, value);
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _ColorPrimary, value);
            }
        }

        public Color ColorAlt
        {
            get => _ColorAlt;
            // Uses the same order as ColorPrimary, but targets the auxiliary color slot of the
            // current effect.
            set
            {
                Profile.LightingParam.SetAuxColor(_LightingEffect, value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _ColorAlt, value);
            }
        }

        public readonly ReactiveCommand<Unit, Unit> CommandColor;
        public readonly ReactiveCommand<Unit, Unit> CommandColorAlt;

        public int LightingEffect
        {
            get => _LightingEffect;
            set
            {
                // Order matters here. The stored colors of the new effect are read into the
                // backing fields, not the properties, so the ColorPrimary and ColorAlt setters do
                // not run and write those colors into the old effect. The effect is then applied
                // with those colors and saved.
                _ColorPrimary = Profile.LightingParam.GetColor(value, false);
                _ColorAlt = Profile.LightingParam.GetColorAlt(value, false);
                Profile.LightingParam.SetLightingEffect(value, _ColorPrimary, _ColorAlt);
                this.SaveProfileToDatabase();
                // Each visibility follows the capabilities of the newly applied effect. For
                // example, an effect for which IsFrequencyEnable returns false collapses the
                // frequency control.
                VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
                // These notifications are raised by hand because _ColorPrimary and _ColorAlt were
                // assigned silently above, so bindings would otherwise keep showing the previous
                // effect's colors.
                this.RaisePropertyChanged(nameof(ColorPrimary));
                this.RaisePropertyChanged(nameof(ColorAlt));
                this.RaiseAndSetIfChanged(ref _LightingEffect, value);
            }
        }

        public Visibility VisibilityColor
        {
            get => _VisibilityColor;
            set => this.RaiseAndSetIfChanged(ref _VisibilityColor, value);
        }

        public Visibility VisibilityColorAlt
        {
            get => _VisibilityColorAlt;
            set => this.RaiseAndSetIfChanged(ref _VisibilityColorAlt, value);
        }

        public Visibility VisibilityFrequency
        {
            get => _VisibilityFrequency;
            set => this.RaiseAndSetIfChanged(ref _VisibilityFrequency, value);
        }

        public Visibility VisibilityLayout
        {
            get => _VisibilityLayout;
            set => this.RaiseAndSetIfChanged(ref _VisibilityLayout, value);
        }

        public readonly ReactiveCommand<Unit, Unit> CommandCustomActionClearAll;
        public readonly ReactiveCommand<Unit, Unit> CommandCustomLightingClearAll;


        
        private int _Frequency;
        public int Frequency
        {
            get => _Frequency;
            // Stores the value in the lighting parameters, saves, then notifies. No range check
            // happens here, so any bounds are left to SetFrequency.
            set 
            { 
                Profile.LightingParam.SetFrequency(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _Frequency, value); 
            }
        }

        private bool _DisableWin;

        /// <summary>
        /// This flag and the Disable* flags after it share one pattern: the flag is written into
        /// the profile's game mode settings, the profile is saved, then the change is raised. Their
        /// backing fields are seeded straight from Profile in the constructor, so construction
        /// causes no save.
        /// </summary>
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

        /// <summary>
        /// Assigned only in the constructor, from the device path.
        /// </summary>
        private bool _IsBootloader;

        public bool IsBootloader
        {
            get => _IsBootloader;
            set
            {
            }
        }

        /// <summary>
        /// Reserializes the whole Profile rather than a delta, then calls Updata on ProfileRaw to
        /// persist it. Every setter and bus handler calls this after mutating Profile; skipping it
        /// would leave the stored packet out of step with Profile.
        /// </summary>
        protected void SaveProfileToDatabase() {
            ProfileRaw.ProfileRawPacket = Profile.GetRawPacket();
            ProfileRaw.Updata();
        }

        public ProfileViewModel(ProfileRaw profile_raw, DeviceClient deviceClient, Service.PrimitiveDevice device) : base(deviceClient)
        {
            Device_Path = device;
            this.ProfileRaw = profile_raw;
            this.ProfileName = profile_raw.ProfileName;

            // The stored packet is read through a BinaryReader so that Protocol.Profile can parse
            // it. Profile must exist before the builders and backing fields below, because they
            // all read from it.
            var streamRaw = new MemoryStream(profile_raw.ProfileRawPacket);
            var streamReader = new BinaryReader(streamRaw);
            this.Profile = new Protocol.Profile(deviceClient, streamReader);

            // Compares the device path against a fixed vendor and product id substring.
            this._IsBootloader = device.DevicePath.ToString().Contains( "vid_056e&pid_10b4");

            // The builder passed to the lighting KeyLayoutViewModel_KB. It refills the supplied
            // list in place, pairing each logical layout location with the device key at the same
            // Offset. A key is marked selected when it appears in the profile's custom lighting
            // set.
            void ActionKeyLayout_Builder(IList<KeyLayoutButtonViewModel_KB> key_button_lists)
            {
                Logger.Trace("Build layout");

                var layoutKeys = KG829UExtra.GetDeviceMatrixOfLighting(deviceClient.Device);
                var layout = KG829UExtra.GetLogicLayout(deviceClient.Device);
                var lightingKeys = Profile.LightingParam.GetCustomLightingOfSelectedKey();
                
                // The list is cleared first so that rebuilding the same list does not append
                // duplicates.
                key_button_lists.Clear();
                foreach (var location in layout)
                {
                    Logger.Trace("Add key: location({0})", location.Offset);
                    var key = layoutKeys.FirstOrDefault(x => x.Offset == location.Offset);

                    // Locations with no device key at the same Offset get no button.
                    if (key is null) continue;

                    bool selected = false;

                    // A key counts as selected when its action is a KBBaseAction whose scancode
                    // bytes equal any entry of lightingKeys; keys with other action types are
                    // never selected. Count(...) > 0 is the same test as Any.
                    if(lightingKeys.Count(x =>
                    {
                        switch(key.KeyAction)
                        {
                            case KBBaseAction kb when kb.Scancode.SequenceEqual(x):
                                return true;
                            default:
                                return false;
                        }
                    }) > 0)
                    {
                        selected = true;
                    }
                    
                    var k = new DeviceButtonAction(key.Offset, key.KeyAction, key.KeyAction);

                    // Only rectangular locations produce a button. Other location kinds are
                    // skipped silently, though they still reach the trace below.
                    if(location is KeyLayoutRectLocation rect)
                    {
                        var kk = new KeyLayoutButtonViewModel_KB(rect, k, selected, deviceClient, null, false);
                        key_button_lists.Add(kk);
                    }
                    
                    Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                }

                Logger.Trace("build layout finshed!");
            }

            // Backing fields are assigned directly rather than through the setters, so reading the
            // stored state does not write it back and save during construction.
            _LightingEffect = Profile.LightingParam.GetEffect();
            _VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
            _Frequency = Profile.LightingParam.GetFrequency();
            // Created before the commands below because CommandCustomActionClearAll and
            // CommandCustomLightingClearAll are taken from this instance.
            LightingLayoutViewModel = new KeyLayoutViewModel_KB(ActionKeyLayout_Builder, deviceClient.Device);

            // Opens a modal picker owned by the main window and seeded with the current color.
            // Only a true result assigns the color, which goes through the ColorPrimary setter and
            // so saves the profile. A false or null result from ShowDialog leaves everything
            // untouched.
            CommandColor = ReactiveCommand.Create(() => {
                var colorPickerDialog = new UI.ColorPickDialogView(this.CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,    
                    SelectedColor = this.ColorPrimary
                };
                if (colorPickerDialog.ShowDialog() == true)
                    this.ColorPrimary = colorPickerDialog.SelectedColor;
            });

            // Does the same as CommandColor for the auxiliary color, so a confirmed pick is saved
            // through the ColorAlt setter.
            CommandColorAlt = ReactiveCommand.Create(() =>
            {
                var colorPickerDialog = new UI.ColorPickDialogView(this.CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = this.ColorAlt
                };
                if (colorPickerDialog.ShowDialog() == true)
                    this.ColorAlt = colorPickerDialog.SelectedColor;
            });
            
            // Needs _LightingEffect from above, since colors are looked up per effect. Unlike the
            // LightingEffect setter, this call passes true.
            _ColorPrimary = Profile.LightingParam.GetColor(_LightingEffect, true);
            _ColorAlt = Profile.LightingParam.GetColorAlt(_LightingEffect, true);

            CommandCustomActionClearAll = LightingLayoutViewModel.ClearAllActionCommand;
            CommandCustomLightingClearAll = LightingLayoutViewModel.ClearAllCommand;

            // The builder for the key action layout. For each location it finds the device key at
            // the same Offset, then the profile entry whose DefaultAction equals that key's
            // action, and builds a button whose context menu comes from
            // GenerateKeyActionContextMenu.
            void KeyActionLayout_Builder(IList<KeyLayoutButtonViewModel_KB> key_button_lists)
            {
                Logger.Trace("Build layout");
                var layoutKeys = KG829UExtra.GetDeviceMatrixOfAction(deviceClient.Device);
                var layout = KG829UExtra.GetLogicLayout(deviceClient.Device);

                key_button_lists.Clear();
                var cached_keys = Profile.KeyActions.GetKeyMatrix();
                foreach (var location in layout)
                {
                    Logger.Trace("Add key: location({0})", location.Offset);
                    var key = layoutKeys.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key is null) continue;

                    // Matching is by default action rather than by offset. Only a pair of
                    // KBBaseAction values can match; any other combination counts as no match.
                    var keyModified = cached_keys.FirstOrDefault(x =>
                    {
                        switch (x.DefaultAction)
                        {
                            case KBBaseAction kb1 when key.KeyAction is KBBaseAction kb2:
                                return kb1.Equals(kb2);

                            default:
                                return false;
                        }
                    });

                    // Add button instance to our list
                    if (location is KeyLayoutRectLocation rect)
                    {

                        // The third argument is the negation of IsModified, so a key that still
                        // carries its default action gets true and a remapped key gets false.
                        var k = new KeyLayoutButtonViewModel_KB(rect, keyModified, !keyModified.IsModified(), deviceClient,
                            db =>
                            {
                                return deviceClient.GenerateKeyActionContextMenu(db);
                            });
                        key_button_lists.Add(k);

                    }
                    Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                }
                Logger.Trace("build layout finshed!");
            }

            this.KeyActionViewModel = new KeyLayoutViewModel_KB(KeyActionLayout_Builder, deviceClient.Device);
            

            _DisableWin = Profile.GetGameModeDisableWin();
            _DisableShiftTab = Profile.GetGameModeDisableShiftTab();
            _DisableAltTab = Profile.GetGameModeDisableAltTab();
            _DisableAltF4 = Profile.GetGameModeDisableAltF4();
            _DisableEJ = Profile.GetGameModeDisableEJ();
            _DisableChange = Profile.GetGameModeDisableChange();
            _DisableNotChange = Profile.GetGameModeDisableNotChange();
            _DisableCapsLock = Profile.GetGameModeDisableCapsLock();
            _DisableROMA = Profile.GetGameModeDisableROMA();

            // Skip(1) drops the value that WhenAnyValue emits on subscription, so only later
            // selection changes are written into the profile and saved. A null selection is
            // ignored.
            this.WhenAnyValue(m => m.LightingLayoutViewModel.Selected).Skip(1).Subscribe((Selected) =>
            {
                if(Selected != null)
                {
                    Logger.Trace("Lighting Selected Changed!!");

                    Profile.LightingParam.SetCustomLightingOfSelectedKey(Selected);

                    SaveProfileToDatabase();
                }
            });

            // Message Bus Handling
            var host_bus = Splat.Locator.Current.GetService<MessageBus>(deviceClient.Device.DevicePath);

            // Handled on the UI thread because KeyPressed changes profile state that bound
            // controls observe. Exceptions from the handler are caught and discarded, so a failing
            // message does not end the subscription.
            host_bus.Listen<(UI.Navigation.IRoutableDeviceProfile ProfileView, HashSet<ushort> Pressed)>("OnKeyPressedEvent")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    try
                    {
                        if (param.ProfileView.Detail == this)
                        {
                            this.KeyPressed(param.Pressed);
                        }
                    }
                    catch { }
                    
                }).DisposeWith(this.Disposables);

            // Applies a key remap. SetAction receives the source button, the target action and the
            // option bytes; the result is saved, and the button view is told to update using the
            // previous and next names.
            host_bus.Listen<(UI.Navigation.IRoutableDeviceProfile ProfileView, IDeviceButtonAction Src, IBareButtonAction Dest, byte[] opt)>("ProfileChangeKeyAction")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.ProfileView.Detail == this)
                    {

                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.Src.DefaultAction.Name, param.Dest.Name, param.ProfileView.ProfileName);

                        // The names are read before SetAction runs, so prev_name is the action the
                        // key had before this change.
                        var prev_name = param.Src.CurrentAction.Name;
                        var default_name = param.Src.DefaultAction.Name;
                        var next_name = param.Dest.Name;
                        var key_name = ((KBBaseAction)param.Src.CurrentAction).Scancode;

                        var res = this.Profile.KeyActions.SetAction(param.Src, param.Dest, param.opt);
                        this.SaveProfileToDatabase();
                        var device_module = DeviceClient.SupportedDeviceModule();
                        KeyLayoutButtonView_KB.KeyButton_Change_UI(prev_name, next_name, res, device_module);
                    }

                }).DisposeWith(this.Disposables);

        }

        /// <summary>
        /// Called from the bus handler on the UI thread with the set of currently pressed codes.
        /// Every branch that changes the profile also saves it.
        /// </summary>
        protected void KeyPressed(HashSet<ushort> pressed)
        {
            // Special key handling at firmware
            Logger.Debug("key event / pressed: {0}", string.Join(",", pressed));
            // Requires exactly two codes, one of them 0x0000. For example, {0x0000, 0x0224} turns
            // game mode off and {0x0000, 0x0225} turns it on, while {0x0000, 0x0224, 0x0225}
            // matches neither branch because its count is three.
            if (pressed.Count == 2 && pressed.Contains(0x0000))
            {
                //  if win_key is pressed alone
                if (pressed.Contains(0x0224)) // (win(0x0200) + 0x0024 (0))
                {
                    Profile.SetGameModeEnable(false);
                    SaveProfileToDatabase();
                }
                else if (pressed.Contains(0x0225)) // (win(0x0200) + 0x0025 (1))
                {
                    Profile.SetGameModeEnable(true);
                    SaveProfileToDatabase();
                }
            }
            // Checked independently of the branch above, so it runs for any set that contains
            // 0x0C03, whatever else is pressed. Each event toggles the brightness once and saves.
            if (pressed.Contains(0x0C03))
            {
                Profile.LightingParam.ToggleLightingBrightness();
                SaveProfileToDatabase();
                Logger.Debug("Current brightness: {0}", Profile.LightingParam.GetBrightness());
            }
        }
    }
}

/*
 * Provides the view model for one stored keyboard profile, turning its raw packet into an editable
 * Protocol.Profile and exposing lighting, game-mode and key-remap settings to the UI. Nearly every
 * property setter follows the same order: it writes into Profile, re-serializes the whole profile
 * through SaveProfileToDatabase, and only then raises the change notification. The constructor
 * parses the packet, seeds the backing fields from the parsed profile, builds two key-layout view
 * models from rebuild delegates, and subscribes to a per-device MessageBus. Bus messages and key
 * presses are handled on the UI thread and ignored unless they name this instance.
 */
using DynamicData;
using DynamicData.Binding;
using LiteDB;
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG829UR.Protocol;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Navigation;
using ReactiveUI;
using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Resources;
using System.Reflection;
using UnhandledExceptionEventArgs = System.UnhandledExceptionEventArgs;
using Color = System.Windows.Media.Color;
using Galbetor.Service;
using Galbetor.Module.KG829UR;
using System.Windows.Controls;

namespace Galbetor.Module.KG829UR
{
    /// <summary>
    /// One instance per ProfileRaw record; Profile is the parsed, mutable form and ProfileRaw the
    /// stored bytes, kept in step by SaveProfileToDatabase.
    /// </summary>
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        #region Private Field .......................................................................

        /// <summary>
        /// The UI generator for the in-app view.
        /// </summary>
        public KeyLayoutViewModel_KB LightingLayoutViewModel;
        /// <summary>
        /// Key-remap grid, built by the constructor's second delegate from the profile's key
        /// matrix.
        /// </summary>
        public KeyLayoutViewModel_KB KeyActionViewModel;
        /// <summary>
        /// Backing fields below are seeded in the constructor and assigned directly, bypassing the
        /// setters so the profile is not re-saved at load time.
        /// </summary>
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

        public delegate void Fw_Msg_Event();
        public event Fw_Msg_Event Fw_Msg;
        private int _Frequency;
        private bool _UsbBackLight;
        private bool _DisableWin;
        private bool _DisableShiftTab;
        private bool _DisableAltTab;
        private bool _DisableAltF4;
        private bool _DisableCapsLock;
        private bool _IsBootloader;

        protected IDisposable KeyEvent;
        #endregion

        #region Property/Events .....................................................................
        private static NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The core USB device data.
        /// </summary>
        public Protocol.Profile Profile { get; }
        public ProfileRaw ProfileRaw { get; }

        public PrimitiveDevice Device_Path { get; }

        /// <summary>
        /// Primary color for the device lighting effects.
        /// </summary>
        public Color ColorPrimary
        {
            get => _ColorPrimary;
            set
            {
                // The colour is stored under the current effect index, so changing LightingEffect
                // first makes later colour edits land on the new effect. The profile is saved even
                // when the value equals the current one.
                Profile.LightingParam.SetPrimaryColor(_LightingEffect, value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _ColorPrimary, value);
            }
        }

        /// <summary>
        /// Secondary color for some lighting effect.
        /// </summary>
        public Color ColorAlt
        {
            get => _ColorAlt;
            set
            {
                // Same per-effect storage as ColorPrimary, using the auxiliary colour slot.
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
                // The new effect's stored colours are read before SetLightingEffect so that the
                // effect is written together with its own colours rather than the previous
                // effect's.
                _ColorPrimary = Profile.LightingParam.GetColor(value, false);
                _ColorAlt = Profile.LightingParam.GetColorAlt(value, false);
                Profile.LightingParam.SetLightingEffect(value,_ColorPrimary, _ColorAlt);
                SaveProfileToDatabase();

                // Each group of colour, alt-colour, frequency and layout controls is shown or
                // collapsed according to what the newly selected effect supports.
                VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;

                // The colour backing fields were set directly above, so the bindings are told
                // explicitly; calling the ColorPrimary/ColorAlt setters instead would write and
                // save the profile again.
                this.RaisePropertyChanged("ColorPrimary");
                this.RaisePropertyChanged("ColorAlt");

                // Set last, after all profile writes, so observers of LightingEffect see
                // consistent colours and visibilities.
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

        /// <summary>
        /// for lighting frequency
        /// </summary>
        public int Frequency
        {
            get => _Frequency;

            set
            {
                // The value is passed straight to the profile; any range limit is left to
                // SetFrequency.
                Profile.LightingParam.SetFrequency(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _Frequency, value);
            }
        }
        #endregion

        #region M-States

        /// <summary>
        /// Set usb backlight.
        /// </summary>
        public bool UsbBackLight
        {
            get => _UsbBackLight;

            set
            {
                // Each of the following flag setters writes one setting into the profile, saves
                // the full packet, then notifies.
                Profile.SetUsbBackLight(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _UsbBackLight, value);
            }
        }

        /// <summary>
        /// Set DisableWin.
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

        /// <summary>
        /// Set DisableShiftTab.
        /// </summary>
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

        /// <summary>
        /// Set DisableAltTab.
        /// </summary>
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

        /// <summary>
        /// Set DisableAltF4.
        /// </summary>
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

        /// <summary>
        /// Set DisableCapsLock.
        /// </summary>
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

        public bool IsBootloader
        {
            get => _IsBootloader;
            set
            {
            }
        }

        #endregion

        #region .. Methods .......................................................................
        /// <summary>
        /// Re-serializes the entire profile into ProfileRaw.ProfileRawPacket and hands it to
        /// Updata; every setter and bus handler calls this, so each single change rewrites the
        /// whole packet.
        /// </summary>
        protected void SaveProfileToDatabase()
        {
            ProfileRaw.ProfileRawPacket = Profile.GetRawPacket();
            ProfileRaw.Updata();
        }

        /// <summary>
        /// Order matters here: Profile must be parsed before any backing field is read from it, and
        /// _LightingEffect must be set before the colours are looked up by effect index.
        /// </summary>
        public ProfileViewModel(ProfileRaw profile_raw, DeviceClient deviceClient, PrimitiveDevice device) : base(deviceClient)
        {
            Device_Path = device;
            ProfileRaw = profile_raw;
            ProfileName = profile_raw.ProfileName;
            // The stored bytes are read as a stream; Protocol.Profile consumes them in the
            // constructor.
            BinaryReader profile_br = new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket));
            Profile = new Protocol.Profile(deviceClient, profile_br);

            // Set from a fixed identifier substring in the device path, not from the profile data.
            _IsBootloader = device.DevicePath.ToString().Contains("vid_056e&pid_10b6");


            //lighting layout
            Action<IList<KeyLayoutButtonViewModel_KB>> LightingLayoutDelegate = (key_button_lists) =>
            {
                // Rebuild delegate for the lighting grid: it clears the list and refills it, so
                // each rebuild replaces all buttons.
                Logger.Trace($"Build layout");
                var lighting_key_matrix = KG829URExtra.GetDeviceMatrixOfLighting(deviceClient.Device);
                var layout = KG829URExtra.GetLogicLayout(deviceClient.Device);
                // Collection of the keys currently marked for custom lighting; entries that are
                // byte[] scancodes are compared below.
                var profile_custom_lighting_full = Profile.LightingParam.GetCustomLightingOfSelectedKey();

                key_button_lists.Clear();
                foreach (var location in layout)
                {
                    Logger.Trace($"Add key: location({location.Offset})");

                    // Layout and lighting matrix are joined by Offset; a layout location with no
                    // matching matrix key produces no button.
                    var key = lighting_key_matrix.FirstOrDefault((x) => x.Offset == location.Offset);
                    if (key is null)
                        continue;

                    var highlight = false;
                    // A key is highlighted when its scancode equals any stored scancode; for
                    // example a key whose Scancode bytes match one byte[] in the set gives a count
                    // of 1 and highlight true. Non-KBBaseAction keys never match.
                    if (profile_custom_lighting_full.Count((x) => x is byte[] sc && key.KeyAction is KBBaseAction skp ? skp.Scancode.SequenceEqual(sc) : false) > 0)
                        highlight = true;

                    // The same action is passed as both default and current, as lighting does not
                    // remap keys.
                    var db = new DeviceButtonAction(key.Offset, key.KeyAction, key.KeyAction);

                    // Only rectangle locations become buttons; other location kinds are skipped
                    // but still logged below.
                    if (location is KeyLayoutRectLocation rect)
                    {
                        //根据布局生成到物理按键绑定关系！
                        //绑定db的时候利用距离预期显示的动作
                        var keyVw = new KeyLayoutButtonViewModel_KB(rect, db
                            , highlight //highlight
                            , deviceClient);



                        key_button_lists.Add(keyVw);
                    }

                    Logger.Trace($"Add key: Off = {location.Offset} DOff = {key.Offset}: Sc={key.KeyAction.Name}");
                }
                Logger.Trace($"build layout finshed!");
            };

            //lighting

            _LightingEffect = Profile.LightingParam.GetEffect();
            // Visibility flags use the same rules as the LightingEffect setter, but are written to
            // the backing fields to avoid extra notifications during construction.
            _VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
            _Frequency = Profile.LightingParam.GetFrequency();

            // The layout view model receives the delegate and calls it when it builds its button
            // list.
            LightingLayoutViewModel = new KeyLayoutViewModel_KB(LightingLayoutDelegate, deviceClient.Device);
            


            // Opens a modal colour dialog seeded with the current colour; only a true result (OK)
            // assigns the colour, which goes through the setter and saves.
            CommandColor = ReactiveCommand.Create(() =>
            {
                var d = new ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = ColorPrimary,
                };
                // ShowDialog returns bool?; false and null both leave the colour unchanged.
                var r = d.ShowDialog();
                if (r == true)
                {
                    ColorPrimary = d.SelectedColor;
                }
            });
            

            CommandColorAlt = ReactiveCommand.Create(() =>
            {
                var d = new ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = ColorAlt,
                };
                var r = d.ShowDialog();
                if (r == true)
                {
                    ColorAlt = d.SelectedColor;
                }
            });
            

            // The constructor reads colours with the flag set to true, while the LightingEffect
            // setter passes false.
            _ColorPrimary = Profile.LightingParam.GetColor(_LightingEffect, true);
            _ColorAlt = Profile.LightingParam.GetColorAlt(_LightingEffect, true);

            // Both clear-all commands are taken from the lighting layout view model, not from
            // KeyActionViewModel.
            CommandCustomActionClearAll = LightingLayoutViewModel.ClearAllActionCommand;
            CommandCustomLightingClearAll = LightingLayoutViewModel.ClearAllCommand;
            
            


            // Rebuild delegate for the key-remap grid, joining layout, action matrix and the
            // profile's key matrix.
            Action<IList<KeyLayoutButtonViewModel_KB>> KeyActionLayoutDelegate = (key_button_lists) =>
            {
                Logger.Trace($"Build layout");
                var action_key_matrix = KG829URExtra.GetDeviceMatrixOfAction(deviceClient.Device);
                var layout = KG829URExtra.GetLogicLayout(deviceClient.Device);
                key_button_lists.Clear();

                // Fetched once per rebuild; each button below is bound to the entry from this
                // matrix, so edits act on the profile's own objects.
                var device_key_matrix = Profile.KeyActions.GetKeyMatrix();

                foreach (var location in layout)
                {
                    Logger.Trace($"Add key: location({location.Offset})");

                    var key = action_key_matrix.FirstOrDefault((x) => x.Offset == location.Offset);
                    if (key is null) continue;


                    //构建键盘动作表
                    //这是一个动作矩阵

                    var db =  device_key_matrix.FirstOrDefault((x) => x.DefaultAction is KBBaseAction bk && key.KeyAction is KBBaseAction sk ? bk.Equals(sk) : false);

                    if (location is KeyLayoutRectLocation rect)
                    {
                        var keyVw = new KeyLayoutButtonViewModel_KB( rect, db
                            , !db.IsModified()
                            , deviceClient
                            , (db) => deviceClient.GenerateKeyActionContextMenu(db)
                            , true
                            );

                        key_button_lists.Add(keyVw);
                    }

                    Logger.Trace($"Add key: Off = {location.Offset} DOff = {key.Offset}: Sc={key.KeyAction.Name}");
                }
                Logger.Trace($"build layout finshed!");
            };
            
            // Built after the lighting view model; both share the same device but keep separate
            // button lists.
            KeyActionViewModel= new KeyLayoutViewModel_KB(KeyActionLayoutDelegate, deviceClient.Device);

            // Game-mode and backlight flags are loaded without their setters, so no save happens
            // on load.
            _DisableWin = Profile.GetGameModeDisableWin();
            _DisableShiftTab = Profile.GetGameModeDisableShiftTab();
            _DisableAltTab = Profile.GetGameModeDisableAltTab();
            _DisableAltF4 = Profile.GetGameModeDisableAltF4();
            _DisableCapsLock = Profile.GetGameModeDisableCapsLock();
            _UsbBackLight = Profile.GetUsbBackLight();

            // WhenAnyValue emits the current Selected value on subscribe; Skip(1) drops that first
            // value so the profile is not rewritten at construction. Later null selections are
            // ignored.
            Observable.Skip<ISet<IDeviceButtonAction>>(this.WhenAnyValue((m) => m.LightingLayoutViewModel.Selected), 1).Subscribe((Selected) =>
                    {
                        if (Selected is not null)
                        {
                            Logger.Trace($"Lighting Selected Changed!!");
                            Profile.LightingParam.SetCustomLightingOfSelectedKey(Selected);
                            SaveProfileToDatabase();
                        }
                    });


            // The bus is resolved with the device path as contract, so every profile of the same
            // device shares it; handlers must filter by target.
            MessageBus _bus = Locator.Current.GetService<MessageBus>(deviceClient.Device.DevicePath);


            //按键按下
            _bus.Listen<(IRoutableDeviceProfile, HashSet<ushort>)>("OnKeyPressedEvent")
                .ObserveOn(RxApp.MainThreadScheduler).Subscribe((param) =>
                {
                    // Any exception thrown while handling a key report is caught here and not
                    // passed on.
                    try
                    {
                        // Reference comparison: only the profile whose Detail is this instance
                        // reacts.
                        if (param.Item1.Detail == this)
                        {
                            KeyPressed(param.Item2);
                        }
                    }
                    catch
                    {

                    }
                }).DisposeWith(this.Disposables);


            // Remap request carrying target profile, button, new action and extra bytes passed
            // through to SetAction.
            _bus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[])>("ProfileChangeKeyAction")
                .ObserveOn(RxApp.MainThreadScheduler).Subscribe((param) =>
                {
                    if (param.Item1.Detail == this)
                    {
                        Logger.Trace($"ChangeKeyAction in {param.Item1.ProfileName}: {param.Item2.DefaultAction.Name} to {param.Item3.Name}");

                        // Names are captured before SetAction so opt holds the button's action
                        // before the change.
                        var opt = param.Item2.CurrentAction.Name;
                        var sop = param.Item2.DefaultAction.Name;
                        var np = param.Item3.Name;
                        var sc = (param.Item2.CurrentAction as KBBaseAction).Scancode;
                        // SetAction returns the offset of the changed key, which the static UI
                        // helper uses to locate the button to redraw.
                        var offset = Profile.KeyActions.SetAction(param.Item2, param.Item3, param.Item4);
                        SaveProfileToDatabase();

                        var model = DeviceClient.SupportedDeviceModule();



                        KeyLayoutButtonView_KB.KeyButton_Change_UI(opt, np, offset, model);
                    }
                }).DisposeWith(this.Disposables);
        }
        #endregion

        #region Override Method........

        /// <summary>
        /// Handles a set of pressed key codes. Game mode changes only when exactly two keys are
        /// down and one is KEY_FN_1: {KEY_FN_1, LED_Effect_Switch} disables it, {KEY_FN_1,
        /// WIN_Lock} enables it; three keys including both do nothing.
        /// </summary>
        protected void KeyPressed(HashSet<ushort> pressed)
        {
            Logger.Debug($"key event / pressed: {String.Join(",", pressed)}");

            if (pressed.Count == 2 && pressed.Contains((ushort)KG_FUNC_KEY_CODE.KEY_FN_1))
            {
                //关闭游戏模式
                if (pressed.Contains((ushort)KG_DIV_KEY_CODE.LED_Effect_Switch))
                {
                    Profile.SetGameModeEnable(false);
                    SaveProfileToDatabase();
                }
                //开启游戏模式
                else if (pressed.Contains((ushort)KG_DIV_KEY_CODE.WIN_Lock))
                {
                    Profile.SetGameModeEnable(true);
                    SaveProfileToDatabase();
                }
            }


            // Checked independently of the count above, so the brightness toggle fires whenever
            // RGB_BR_SWITCH is among the pressed keys, even alongside KEY_FN_1.
            if (pressed.Contains((ushort)KG_RGB_KEY_CODE.RGB_BR_SWITCH))
            {
                Profile.LightingParam.ToggleLightingBrightness();
                SaveProfileToDatabase();
                Logger.Debug($"Current brightness: {Profile.LightingParam.GetBrightness()}");
            }
        }
        #endregion

    }
}

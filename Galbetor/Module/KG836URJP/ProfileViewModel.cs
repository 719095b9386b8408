/*
 * Binds one stored keyboard profile to the configuration UI. The constructor parses ProfileRaw's
 * packet into a Profile, seeds the backing fields from it, and builds four key-layout view models
 * from delegates that merge the device's logic layout with the profile's lighting, remap and
 * Fn-layer data. Setters that change a setting write into Profile and then call
 * SaveProfileToDatabase, which re-serializes the whole Profile into ProfileRaw. Listeners on the
 * device-path message bus react only to messages addressed to this instance: key presses, normal
 * and Fn remaps, and trigger edits. Trigger edits live as 24-byte slots in
 * Profile.Action_KeySet_Curr, found by GetKey_Curr_Index and filled through the pre-incrementing
 * SetActionKey_Curr cursor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using DynamicData.Kernel;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG836URJP.Protocol;
using Galbetor.Module.KG836URJP.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Navigation;
using ReactiveUI;
using Splat;
using KeyLayoutButtonView_FN = Galbetor.UI.KeyLayout.KeyLayoutButtonView_FN;
using KeyLayoutButtonView_KB = Galbetor.UI.KeyLayout.KeyLayoutButtonView_KB;

namespace Galbetor.Module.KG836URJP
{
    /// <summary>
    /// Holds a parsed Profile and its persisted ProfileRaw side by side; edits go into Profile
    /// first and are then copied into ProfileRaw. Disposables, which ties every bus subscription to
    /// this view model's lifetime, and CurrentDeviceClient are inherited from the base.
    /// </summary>
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        #region Properties

        /// <summary>
        /// Parsed, mutable form of the profile; the lighting, game-mode, key-action, Fn and trigger
        /// buffers changed below all live here, and this is what SaveProfileToDatabase serializes.
        /// </summary>
        public Profile Profile { get; }

        /// <summary>
        /// Persisted record: it supplies ProfileName and the packet parsed at construction, and
        /// SaveProfileToDatabase replaces its ProfileRawPacket after each change.
        /// </summary>
        public ProfileRaw ProfileRaw { get; }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public delegate void Fw_Msg_Event();

        public event Fw_Msg_Event Fw_Msg;

        protected IDisposable KeyEvent;

        #endregion

        #region ViewModel Properties

        /// <summary>
        /// LightingLayoutViewModel shows lighting selection, KeyChangeViewModel shows remaps
        /// without a context menu, KeyActionViewModel shows remaps with one, and FunctionViewModel
        /// shows the Fn layer.
        /// </summary>
        public KeyLayoutViewModel_KB LightingLayoutViewModel;
        public KeyLayoutViewModel_KB KeyActionViewModel;
        public KeyLayoutViewModel_FN FunctionViewModel;
        public KeyLayoutViewModel_KB KeyChangeViewModel;

        #endregion

        #region Lighting properties

        /// <summary>
        /// These backing fields are assigned directly in the constructor and in LightingEffect, so
        /// loading values does not pass through setters that write to Profile and save.
        /// </summary>
        Color _ColorPrimary;
        Color _ColorAlt;
        int _LightingEffect;

        Visibility _VisibilityColor;
        Visibility _VisibilityColorAlt;
        Visibility _VisibilityFrequency;
        Visibility _VisibilityLayout;

        public readonly ReactiveCommand<Unit, Unit> CommandColor;
        public readonly ReactiveCommand<Unit, Unit> CommandColorAlt;
        public readonly ReactiveCommand<Unit, Unit> CommandCustomActionClearAll;
        public readonly ReactiveCommand<Unit, Unit> CommandCustomLightingClearAll;
        public readonly ReactiveCommand<Unit, Unit> CommandCustomActionFnClearAll;

        int _Frequency;

        bool _UsbBackLight;
        bool _AntiMalfunction;

        //game mode
        bool _DisableWin;
        bool _DisableShiftTab;
        bool _DisableAltTab;
        bool _DisableAltF4;
        bool _DisableEJ;
        bool _DisableChange;
        bool _DisableNotChange;
        bool _DisableCapsLock;
        bool _DisableROMA;

        string _TriggerPoint1;
        string _ResetPoint;

        //Tuning command button
        public readonly ReactiveCommand<Unit, Unit> CommandStartTuning;

        /// <summary>
        /// Profile is written and saved before RaiseAndSetIfChanged, so assigning the same color
        /// still rewrites the packet and saves; only the change notification is suppressed.
        /// </summary>
        public Color ColorPrimary
        {
            get => _ColorPrimary;
            set
            {
                // Colors are stored per effect, so the current effect selects which entry changes;
                // the USB backlight flag is passed along with it.
                Profile.LightingParam.SetPrimaryColor(_LightingEffect, value, UsbBackLight);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _ColorPrimary, value);
            }
        }

        public Color ColorAlt
        {
            get => _ColorAlt;
            set
            {
                Profile.LightingParam.SetAuxColor(_LightingEffect, value, UsbBackLight);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _ColorAlt, value);
            }
        }

        /// <summary>
        /// Switching effect loads the colors stored for the new effect straight into the backing
        /// fields rather than through ColorPrimary and ColorAlt, whose setters would each write and
        /// save. SetLightingEffect then records effect and colors, the four visibilities are
        /// recomputed, and both color properties are raised by hand because their fields changed
        /// without notification.
        /// </summary>
        public int LightingEffect
        {
            get => _LightingEffect;
            set
            {
                _ColorPrimary = Profile.LightingParam.GetColor(value, false);
                _ColorAlt = Profile.LightingParam.GetColorAlt(value, false);
                Profile.LightingParam.SetLightingEffect(value, _ColorPrimary, _ColorAlt, UsbBackLight);
                SaveProfileToDatabase();

                // The Is...Enable queries take no effect argument, so they read LightingParam
                // after SetLightingEffect has stored the new effect.
                VisibilityColor = Profile.LightingParam.IsColorEnable()
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable()
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable()
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                VisibilityLayout = Profile.LightingParam.IsLayoutEnable()
                    ? Visibility.Visible
                    : Visibility.Collapsed;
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

        /// <summary>
        /// Same write, save, then notify order as the color setters.
        /// </summary>
        public int Frequency
        {
            get => _Frequency;
            set
            {
                Profile.LightingParam.SetFrequency(value, UsbBackLight);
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
                // Lighting keeps its own copy of the flag and stamps it on every packet it sends.
                Profile.LightingParam.UsbBackLight = value;
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _UsbBackLight, value);
            }
        }

        public bool AntiMalfunction
        {
            get => _AntiMalfunction;
            set
            {
                Profile.SetAntiMalfunction(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _AntiMalfunction, value);
            }
        }

        /// <summary>
        /// Each game-mode flag follows one pattern: the Profile setter, a save, then the
        /// notification; the nine backing fields are seeded from the matching getters in the
        /// constructor.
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
        /// Only stores and notifies; persisting goes through SetTriggerPoint1. The stored string is
        /// the profile-wide fallback written for a key whose trigger record carries no point of its
        /// own, as in the key-action and key-trigger handlers.
        /// </summary>
        public string TriggerPoint1
        {
            get => _TriggerPoint1;
            set => this.RaiseAndSetIfChanged(ref _TriggerPoint1, value);
        }

        /// <summary>
        /// Writes the profile-wide trigger point and saves without touching the TriggerPoint1
        /// property, so a caller must update both when the UI and the profile have to agree.
        /// </summary>
        public void SetTriggerPoint1(string value)
        {
            Profile.SetTriggerPoint1(value);
            SaveProfileToDatabase();
        }

        /// <summary>
        /// Same split as TriggerPoint1: the property only notifies, and SetResetPoint persists.
        /// </summary>
        public string ResetPoint
        {
            get => _ResetPoint;
            set => this.RaiseAndSetIfChanged(ref _ResetPoint, value);
        }

        public void SetResetPoint(string value)
        {
            Profile.SetResetPoint(value);
            SaveProfileToDatabase();
        }

        #endregion

        #region TuningCommand properties

        /// <summary>
        /// Device whose path string decides IsBootloader at construction.
        /// </summary>
        public PrimitiveDevice Device_Path { get; }
        bool _IsBootloader;
        public bool IsBootloader
        {
            get => _IsBootloader;
            set
            {
            }
        }
        bool _IsUpgradeMust;
        public bool IsUpgradeMust
        {
            get => _IsUpgradeMust;
            set
            {
            }
        }

        #endregion

        #region Keyboard Properties

        /// <summary>
        /// UI-only value, set to 1 in the constructor and not written into Profile.
        /// </summary>
        int _KeyBoardMode;
        public int KeyBoardMode
        {
            get => _KeyBoardMode;
            set => this.RaiseAndSetIfChanged(ref _KeyBoardMode, value);
        }

        #endregion

        /// <summary>
        /// Rebuilds the whole packet from Profile on every call, so the stored packet holds every
        /// change made so far; setters and handlers call it after they finish changing Profile, and
        /// Updata then persists the record.
        /// </summary>
        protected void SaveProfileToDatabase()
        {
            ProfileRaw.ProfileRawPacket = Profile.GetRawPacket();
            ProfileRaw.Updata();
        }

        #region Add Constructor
        /// <summary>
        /// Profile is parsed first because every later step reads it. KeyChangeViewModel is
        /// assigned before FunctionViewModel because the Fn builder indexes its buttons, and the
        /// bus listeners are attached last.
        /// </summary>
        public ProfileViewModel(
            ProfileRaw profile_raw,
                DeviceClient deviceClient,
                PrimitiveDevice device
                , bool isUpdateFW = false
            ) : base(deviceClient)
        {

            //存放PrimitiveDevice的路径
            this.Device_Path = device;

            this.ProfileRaw = profile_raw;
            ProfileName = profile_raw.ProfileName;

            // Profile reads its fields from this reader over the stored bytes.
            BinaryReader reader = new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket));

            this.Profile = new Profile(deviceClient, reader);

            // Bootloader state comes from a substring test on the device path; isUpdateFW is
            // copied as given.
            _IsBootloader = device.DevicePath.ToString().Contains("vid_056e&pid_10be");
            _IsUpgradeMust = isUpdateFW;

            #region Get Key layout

            // The lighting builder lists one button per rectangle location that has a same-offset
            // key in the lighting matrix, pre-selected when that key is among the profile's
            // custom-lighting keys.
            Action<IList<KeyLayoutButtonViewModel_KB>> buildLayout_KB;
            //GetKeyLayout lighting
            buildLayout_KB = (key_button_lists) =>
            {
                Logger.Trace("Build layout");

                var deviceMatrix = KG836URJPExtra.GetDeviceMatrixOfLighting(deviceClient.Device);

                //Get the logical layout from ILayout
                var logicLayout = deviceClient.Device.GetLogicLayout();

                // Scancodes of the keys chosen for custom lighting; a button starts selected when
                // its key's scancode sequence equals one of them.
                var selected_keys_list = Profile.LightingParam.GetCustomLightingOfSelectedKey();
                key_button_lists.Clear();
                foreach (var location in logicLayout)
                {
                    Logger.Trace("Add key: location({0})", location.Offset);

                    // A logic location with no same-offset entry in the device matrix gets no
                    // button; a non-rectangle location is dropped after the lookup.
                    var key = deviceMatrix.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null)
                    {
                        bool selected = false;

                        // A key whose action is not a KBBaseAction never matches here, so its
                        // button starts unselected.
                        if (selected_keys_list.Count(x =>
                            {
                                var ka_kb = key.KeyAction as KBBaseAction;
                                return ka_kb != null && ka_kb.Scancode.SequenceEqual(x);
                            }) > 0)
                        {
                            selected = true;
                        }

                        // The device action serves as both current and default action, because
                        // lighting does not remap keys.
                        var keyButtonAction = new DeviceButtonAction(key.Offset, key.KeyAction, key.KeyAction);

                        var kyll = location as KeyLayoutRectLocation;

                        if (kyll != null)
                        {
                            var keyButton = new KeyLayoutButtonViewModel_KB(
                                kyll,
                                keyButtonAction,
                                selected,
                                deviceClient,
                                null,
                                false);

                            key_button_lists.Add(keyButton);
                        }

                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }

                Logger.Trace("build layout finshed!");
            };

            //Get KeyMapping
            Action<IList<KeyLayoutButtonViewModel_KB>> buildLayoutAction_KB;
            // The key-change builder picks, for each key, the Profile.KeyActions entry whose
            // DefaultAction equals the device key's action, so a key remapped to something else is
            // still found by its original action. That entry becomes the button's action, and the
            // button starts selected when the entry is not modified.
            buildLayoutAction_KB = (key_button_lists) =>
            {
                Logger.Trace("Build layout");

                var deviceMatrix = KG836URJPExtra.GetDeviceMatrixOfAction(deviceClient.Device);

                //Get the logical layout from ILayout
                var logicLayout = deviceClient.Device.GetLogicLayout();

                var selected_keys_list = Profile.LightingParam.GetCustomLightingOfSelectedKey();

                key_button_lists.Clear();

                var key_ActionList = Profile.KeyActions.GetKeyMatrix();

                foreach (var location in logicLayout)
                {
                    Logger.Trace("Add key: location({0})", location.Offset);

                    var key = deviceMatrix.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null)
                    {
                        //如果 key 有被更換，則用key_ActionList中的快捷鍵替換目前的key
                        var keyChanged = key_ActionList.FirstOrDefault(x =>
                        {
                            var kaKt = x.DefaultAction as KBBaseAction;
                            if (kaKt != null)
                            {
                                var ka_kb = key.KeyAction as KBBaseAction;
                                if (ka_kb != null)
                                {
                                    return kaKt.Equals(ka_kb);
                                }
                            }
                            return false;
                        });

                        var kyll = location as KeyLayoutRectLocation;
                        if (kyll != null)
                        {
                            var keyButton = new KeyLayoutButtonViewModel_KB(
                                    kyll,
                                    keyChanged,
                                    !keyChanged.IsModified(),
                                    deviceClient,
                                    null,
                                    true);

                            key_button_lists.Add(keyButton);
                        }

                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }
                Logger.Trace("build layout finshed!");
            };

            //Get KeyMapping_FN
            Action<IList<KeyLayoutButtonViewModel_FN>> buildLayoutAction_FN;
            // The Fn builder shows each key's Fn-layer action, resolved from Profile.Fn_Matrix at
            // the cell that holds the key's normal-layer code in the default data.
            buildLayoutAction_FN = (key_button_lists) =>
            {
                Logger.Trace("Build layout");

                var deviceMatrix = US86LayoutFunction.KeyMatrix;

                //Get the logical layout from ILayout
                var logicLayout = deviceClient.Device.GetLogicLayout();

                // Without default data, or with an empty Fn matrix below, it returns before Clear,
                // so any earlier buttons stay in place.
                if (Profile.pDefaultData == null)
                {
                    return;
                }

                // The default Fn matrix is 320 bytes taken from offset 1088 of pDefaultData, the
                // same 160 two-byte cells that GetKeyOffset and GetFnSelect walk.
                byte[] mDefaultMatrix = new byte[320];
                byte[] mMatrix = Profile.Fn_Matrix;

                Array.Copy(Profile.pDefaultData, 1088, mDefaultMatrix, 0, 320);
                if (mMatrix.Length == 0)
                {
                    return;
                }

                key_button_lists.Clear();

                foreach (var location in logicLayout)
                {
                    Logger.Trace("Add key: location({0})", location.Offset);

                    var key = deviceMatrix.FirstOrDefault(x => x.Offset == location.Offset);        //first
                    if (key != null)
                    {
                        var action_KB = (KBBaseAction) key.KeyAction;

                        byte[] keyCode = action_KB.Scancode;
                        byte[] keydata = new byte[2];
                        // A one-byte scancode is turned into its two-byte matrix form so it can be
                        // compared with the stored pair; two-byte codes are used as they are.
                        if (keyCode.Length == 1)
                        {
                            keydata = KeyboardActionTable.GetKeyMatrixRaw(action_KB);
                        }
                        else
                        {
                            keydata = keyCode;
                        }

                        // The Fn layer has the cells of the normal layer; searching the Fn defaults
                        // would give keys whose Fn code is there twice (4B, 4C, 4E) another key's cell.
                        byte[] keyNormal = KeyboardActionTable.GetKeyMatrixRaw(US71LayoutKeyboard.KeyMatrix.First(x => x.Offset == key.Offset).KeyAction);
                        // GetKeyOffset returns the byte offset of the key's normal-layer pair in
                        // pDefaultData, and that offset indexes Fn_Matrix directly. For a pair in
                        // the fourth cell, pos is 6 and the stored Fn code is mMatrix[6],
                        // mMatrix[7]. A key with no cell keeps its own action.
                        int pos = GetKeyOffset(Profile.pDefaultData, keyNormal[0], keyNormal[1]);
                        if (pos >= 0)
                        {
                            byte[] keyChangeRaw = new byte[] { mMatrix[pos], mMatrix[pos + 1] };
                            // Only a stored pair that differs from the key's own code replaces the
                            // action, so an unmapped Fn cell shows the key itself.
                            if (keydata[0] != keyChangeRaw[0] || keydata[1] != keyChangeRaw[1])
                            {
                                action_KB = (KBBaseAction)KeyboardActionTable.GetKeyMatrixAction(keyChangeRaw);
                            }
                        }

                        bool isDisableSelected = false;
                        // key_button_lists.Count is the position this button will take, and it
                        // indexes KeyChangeViewModel's buttons; this depends on both builders
                        // walking the same logic layout and skipping the same locations. When the
                        // normal-layer key there is mapped to Fn, the cell is shown disabled with
                        // the action for the pair 0xFF, 0xFF.
                        if (KeyChangeViewModel.KeyLayoutButtonViewModels_KB[key_button_lists.Count].DeviceAction.CurrentAction.Name == KeyboardActionTable.Fn.Name)
                        {
                            isDisableSelected = true;
                            action_KB = (KBBaseAction)KeyboardActionTable.GetKeyMatrixAction(new byte[] { 0xFF, 0xFF });
                        }

                        // The current action is the resolved one and the default is the key's own,
                        // so IsModified reports a stored Fn remap, and the button starts selected
                        // when there is none.
                        var keyButtonAction = new DeviceButtonAction(key.Offset, action_KB, key.KeyAction);

                        var kyll = location as KeyLayoutRectLocation;
                        if (kyll != null)
                        {
                            KeyLayoutButtonViewModel_FN keyButton = null;
                            // Fn buttons get a context menu built with the "Fn" tag, while the
                            // KeyActionViewModel grid uses an empty tag.
                            keyButton = new KeyLayoutButtonViewModel_FN(
                                    kyll,
                                    keyButtonAction,
                                    !keyButtonAction.IsModified(),
                                    deviceClient, 
                                   (db) => deviceClient.GenerateKeyActionContextMenu_Fn(db, "Fn"),
                                   true);

                            keyButton.IsDisableSelected = isDisableSelected;

                            key_button_lists.Add(keyButton);
                        }

                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }
                Logger.Trace("build layout finshed!");
            };
            #endregion

            // Seeding from Profile into backing fields means no setter writes or saves during
            // construction.
            _LightingEffect = Profile.LightingParam.GetEffect();
            _VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
            _Frequency = Profile.LightingParam.GetFrequency();
            // KeyChangeViewModel must already be assigned when the Fn builder runs, because that
            // builder reads its buttons.
            LightingLayoutViewModel = new KeyLayoutViewModel_KB(buildLayout_KB, deviceClient.Device);
            KeyChangeViewModel = new KeyLayoutViewModel_KB(buildLayoutAction_KB, deviceClient.Device);
            FunctionViewModel = new KeyLayoutViewModel_FN(buildLayoutAction_FN, deviceClient.Device);
            // Opens a modal picker seeded with the current color; only a true dialog result
            // assigns through ColorPrimary, which writes the profile and saves.
            CommandColor = ReactiveCommand.Create(() =>
            {
                var win = new ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = ColorPrimary
                };

                if (win.ShowDialog() == true)
                {
                    ColorPrimary = win.SelectedColor;
                }
            });
            // Same flow for the alternate color through the ColorAlt setter.
            CommandColorAlt = ReactiveCommand.Create(() =>
            {
                var win = new ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = ColorAlt
                };

                if (win.ShowDialog() == true)
                {
                    ColorAlt = win.SelectedColor;
                }
            });
            // The initial colors are read with true here, while the LightingEffect setter passes
            // false; both paths fill the backing fields without saving.
            _ColorPrimary = Profile.LightingParam.GetColor(_LightingEffect, true);
            _ColorAlt = Profile.LightingParam.GetColorAlt(_LightingEffect, true);
            // The clear-all commands belong to the layout view models and are exposed here so the
            // views can bind to them.
            CommandCustomActionClearAll = LightingLayoutViewModel.ClearAllActionCommand;
            CommandCustomLightingClearAll = LightingLayoutViewModel.ClearAllCommand;
            CommandCustomActionFnClearAll = FunctionViewModel.ClearAllActionCommand;

            // Same DefaultAction lookup as the key-change builder, but without the lighting
            // selection and with a context menu built with an empty tag.
            Action<IList<KeyLayoutButtonViewModel_KB>> buildLayoutAction2_KB = (key_button_lists) =>
            {
                Logger.Trace("Build layout");

                var deviceMatrix = KG836URJPExtra.GetDeviceMatrixOfAction(deviceClient.Device);


                //Get the logical layout from ILayout
                var logicLayout = deviceClient.Device.GetLogicLayout();

                key_button_lists.Clear();

                var key_ActionList = Profile.KeyActions.GetKeyMatrix();

                foreach (var location in logicLayout)
                {
                    Logger.Trace("Add key: location({0})", location.Offset);

                    var key = deviceMatrix.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null)
                    {
                        //如果 key 有被更換，則用key_ActionList中的快捷鍵替換目前的key
                        var keyChanged = key_ActionList.FirstOrDefault(x =>
                        {
                            //may be the key has been changed, so we need to use default action to check
                            //In case of key changed to another key, we need to use default action to check
                            var kaKt = x.DefaultAction as KBBaseAction;
                            if (kaKt != null)
                            {
                                var ka_kb = key.KeyAction as KBBaseAction;
                                if (ka_kb != null)
                                {
                                    return kaKt.Equals(ka_kb);
                                }
                            }
                            return false;
                        });

                        var kyll = location as KeyLayoutRectLocation;
                        if (kyll != null)
                        {
                            var keyButton = new KeyLayoutButtonViewModel_KB(
                                    kyll,
                                    keyChanged,
                                    !keyChanged.IsModified(),
                                    deviceClient,
                                     (db) => deviceClient.GenerateKeyActionContextMenu_Fn(db, string.Empty),
                                     true);

                            key_button_lists.Add(keyButton);
                        }

                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }
                Logger.Trace("build layout finshed!");
            };
            KeyActionViewModel = new KeyLayoutViewModel_KB(buildLayoutAction2_KB, deviceClient.Device);

            // Game-mode, backlight, anti-malfunction and point values also go into backing fields,
            // so construction triggers no save.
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
            _AntiMalfunction = Profile.GetAntiMalfunction();
            _TriggerPoint1 = Profile.GetTriggerPoint1();
            _ResetPoint = Profile.GetResetPoint();

            _KeyBoardMode = 1;

            //Create Tuning command button
            CommandStartTuning = ReactiveCommand.Create(() =>
            {
                Locator.Current.GetService<MessageBus>(deviceClient.Device.DevicePath).SendMessage(Unit.Default, "WriteCalibrationTunningCommand");
            });

            //Monitor Lighting Selected keys changed
            this.WhenAnyValue(m => m.LightingLayoutViewModel.Selected).Skip(1).Subscribe(
                Selected =>
                {
                    if (Selected != null)
                    {
                        Logger.Trace("Lighting Selected Changed!!");

                        Profile.LightingParam.SetCustomLightingOfSelectedKey(Selected);
                        SaveProfileToDatabase();
                    }
                });

            //monitor the key layout change of the keyboard device profile.
            var bus = Locator.Current.GetService<MessageBus>(deviceClient.Device.DevicePath);

            bus.Listen<(IRoutableDeviceProfile, HashSet<ushort>)>("OnKeyPressedEvent")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    // Exceptions from KeyPressed are discarded here, so one failing event does not
                    // propagate into the subscription.
                    try
                    {
                        if (param.Item1.Detail == this)
                        {
                            KeyPressed(param.Item2);
                        }
                    }
                    catch { }
                })
                .DisposeWith(Disposables);

            // Handles a normal-layer remap. The names and the old scancode are read before
            // SetAction so they describe the mapping being replaced; SetAction returns the key's
            // index, which also indexes the button views and the Fn buttons.
            bus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[])>("ProfileChangeKeyAction")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.Item1.Detail == this)
                    {
                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.Item2.DefaultAction.Name, param.Item3.Name, param.Item1.ProfileName);

                        var scOff = param.Item2.CurrentAction.Name;
                        var sc = param.Item2.DefaultAction.Name;
                        var scTo = param.Item3.Name;
                        var oldKey = ((KBBaseAction)param.Item2.CurrentAction).Scancode;
                        var keyIndexofScCode = Profile.KeyActions.SetAction(param.Item2, param.Item3, param.Item4);

                        // A two-byte old code ending in 0xE or 0xF is a trigger action as built by
                        // the trigger handlers, whose first byte is its slot. Replacing it clears
                        // the key's 24-byte records and that slot's key set, then writes the
                        // profile-wide trigger and reset points for the key.
                        if (oldKey.Length == 2)
                        {
                            if (oldKey[1] == 0xE || oldKey[1] == 0xF)
                            {
                                var keyIndex = US71LayoutTrigger.GetKeyMatrixRaw((KBBaseAction)param.Item2.DefaultAction);
                                var codeIndex = Convert.ToInt32(oldKey[0]);
                                CleanActionKey_Curr(keyIndex, codeIndex);

                                Profile.SetTriggerPoint1(keyIndex, TriggerPoint1);
                                Profile.SetResetPoint_Curr(keyIndex, ResetPoint);
                            }
                        }

                        // Saved after the trigger cleanup, so the packet holds both the new action
                        // and the cleared records.
                        SaveProfileToDatabase();

                        var model = DeviceClient.SupportedDeviceModule();
                        KeyLayoutButtonView_KB.KeyButton_Change_UI(scOff, scTo, keyIndexofScCode, model);

                        // A key moving to or from Fn changes the Fn layer at the same index.
                        // Becoming Fn sends DisableFn and marks the cell disabled; leaving Fn
                        // sends the cell's default action, clears the mark and deselects the cell.
                        // A remap from Fn to Fn does nothing here.
                        if (scTo == KeyboardActionTable.Fn.Name || scOff == KeyboardActionTable.Fn.Name)
                        {
                            if (scTo != scOff)
                            {
                                var deviceAction = FunctionViewModel.KeyLayoutButtonViewModels_FN[keyIndexofScCode].DeviceAction;
                                var trueTo = deviceAction.DefaultAction;
                                bool isDisableSelected = false;

                                if (scTo == KeyboardActionTable.Fn.Name)
                                {
                                    isDisableSelected = true;
                                    trueTo = KeyboardActionTable.DisableFn;
                                }

                                // The Fn change goes back through the bus, so the Fn handler below
                                // performs the profile write and the save.
                                bus.SendMessage((param.Item1, deviceAction, trueTo, param.Item4), "ProfileChangeKeyAction_Fn");

                                FunctionViewModel.KeyLayoutButtonViewModels_FN[keyIndexofScCode].IsDisableSelected = isDisableSelected;
                                if (!isDisableSelected)
                                {
                                    FunctionViewModel.KeyLayoutButtonViewModels_FN[keyIndexofScCode].IsSelected = false;
                                }
                            }
                        }
                    }
                })
                .DisposeWith(Disposables);


            // SetAction_Fn updates Fn_Matrix and returns the cell index; a negative index ends the
            // handler with nothing saved or redrawn. After the save, the updated Fn_Matrix is
            // passed to WriteWriteActionPoint.
            bus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[])>("ProfileChangeKeyAction_Fn")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.Item1.Detail == this)
                    {
                        Logger.Trace("ChangeKeyAction_Fn in {2}: {0} to {1}", param.Item2.DefaultAction.Name, param.Item3.Name, param.Item1.ProfileName);

                        var scOff = param.Item2.CurrentAction.Name;
                        var sc = param.Item2.DefaultAction.Name;
                        var scTo = param.Item3.Name;
                        var keyIndex_Fn = Profile.KeyActions.SetAction_Fn(param.Item2, param.Item3, param.Item4, Profile.Fn_Matrix);
                        if (keyIndex_Fn < 0)
                        {
                            return;
                        }
                        SaveProfileToDatabase();

                        var model = DeviceClient.SupportedDeviceModule();
                        KeyLayoutButtonView_FN.KeyButton_Change_UI(scOff, scTo, keyIndex_Fn, model);

                        Profile.WriteWriteActionPoint(Profile.Fn_Matrix);
                    }
                })
                .DisposeWith(Disposables);

            // In this fifteen-item tuple, items eight to fourteen are reached through Rest
            // (Rest.Item1 is hold key 1, Rest.Item7 is the reset point enable), and the fifteenth,
            // the last byte array, is Rest.Rest.Item1.
            bus.Listen<(IRoutableDeviceProfile,
                    IDeviceButtonAction,
                    int,      //current action tag
                    byte[],   //default key
                    byte[],   //event key 1
                    byte[],   //event key 2
                    byte[],   //event key 3
                    byte[],   //hold key 1
                    byte[],   //hold key 2
                    bool,     //isRetriggerEnable
                    string,   //trigger point
                    bool,     //trigger point enable
                    string,   //reset point
                    bool,     //reset point enable
                    byte[])>("ProfileChangeKeyTrigger")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.Item1.Detail == this)
                    {
                        byte scPos = 0;

                        var actionName = param.Item2.CurrentAction.Name;
                        byte[] sc = KeyboardActionTable.GetKeyMatrixRaw(param.Item2.CurrentAction);         //Scancode

                        // A key already holding a trigger action, with a name containing "RT" and
                        // a code ending in 0xE or 0xF, reuses that action's slot byte. Other keys
                        // return early when nothing is configured: all three flags off, the
                        // default key equal to the key's own code, and every event and hold pair
                        // zero. Otherwise Profile.GetTriggerCode supplies the slot.
                        if (actionName.Contains("RT"))
                        {
                            if (sc[1] == 0xE || sc[1] == 0xF)
                            {
                                scPos = sc[0];
                            }
                        }
                        else
                        {
                            if (!param.Rest.Item3 &&        //don't check isRetriggerEnable
                                !param.Rest.Item5 &&        //don't check trigger point
                                !param.Rest.Item7 &&        //don't check reset point
                                param.Item4.SequenceEqual(sc) &&       //no trigger key setting
                                param.Item5[0] == 0x0 && param.Item5[1] == 0x0 &&
                                param.Item6[0] == 0x0 && param.Item6[1] == 0x0 &&
                                param.Item7[0] == 0x0 && param.Item7[1] == 0x0 &&
                                param.Rest.Item1[0] == 0 && param.Rest.Item1[1] == 0 &&
                                param.Rest.Item2[0] == 0 && param.Rest.Item2[1] == 0
                                )
                            {
                                return;
                            }

                            scPos = (byte)Profile.GetTriggerCode();
                        }

                        // Traced with two-byte keys from slot start s: s holds the tag, s+1 the
                        // retrigger flag, s+2..s+3 the default key, s+4..s+9 event keys 1 to 3,
                        // and s+10..s+13 hold keys 1 and 2. s+14 holds the trigger-point enable,
                        // followed by the point data and the reset-point fields.
                        var idx = 0;

                        GetKey_Curr_Index(ref idx, param.Item3);

                        // Slot byte 0 gets the tag, which GetKey_Curr_Index matches on when this
                        // key is edited again.
                        Profile.Action_KeySet_Curr[idx] = (byte)param.Item3;
                        SetActionKey_Curr(ref idx, param.Rest.Item3 ? (byte) 0x01 : (byte)0x00);         //Retrigger timer
                        SetActionKey_Curr(ref idx, param.Item4);                            //Def key
                        SetActionKey_Curr(ref idx, param.Item5);                            //Key1
                        SetActionKey_Curr(ref idx, param.Item6);                            //Key2
                        SetActionKey_Curr(ref idx, param.Item7);                            //Key3

                        SetActionKey_Curr(ref idx, param.Rest.Item1);                       //tag action Hold Key 1
                        SetActionKey_Curr(ref idx, param.Rest.Item2);                       //tag action Hold Key 2
                        SetActionKey_Curr(ref idx, param.Rest.Item5 ? (byte)0x01 : (byte)0x00);                            //Tap_After_Loosen_Ignore_Times: loosen ignore time enable

                        SetActionKey_Curr(ref idx, Profile.SetPointData(param.Rest.Item4));  //tap action Tap_After_Loosen_val_1 ignore val 1
                        SetActionKey_Curr(ref idx, Profile.SetPointData("0"));  //tap action Tap_After_Loosen_val_1 ignore val 2
                        SetActionKey_Curr(ref idx, param.Rest.Item7 ? (byte)0x01 : (byte)0x00);                            //Tap_After_Loosen_Ignore_Times: loosen ignore time enable

                        SetActionKey_Curr(ref idx, Profile.SetPointData(param.Rest.Item6));  //tap action Tap_After_Loosen_val_2 ignore val 1
                        SetActionKey_Curr(ref idx, Profile.SetPointData("0"));  //tap action Tap_After_Loosen_val_2 ignore val 2
                        SetActionKey_Curr(ref idx, 0x0);

                        Profile.UpdateCurr_ChangeList();

                        // The key's new action is the pair {slot, 0x0F}, or {slot, 0x0E} when
                        // retrigger is enabled; the 0xE/0xF check in the key-action handler relies
                        // on this second byte.
                        byte actionDef = 0x0f;
                        if (param.Rest.Item3)
                        {
                            actionDef = 0x0E;
                        }
                        IBareButtonAction action = KeyboardActionTable.GetKeyMatrixAction(new byte[] { scPos, actionDef });

                        // The trigger action replaces the key's mapping through the same SetAction
                        // used for a plain remap, with the tuple's last byte array.
                        var keyIndexofScCode = Profile.KeyActions.SetAction(param.Item2, action, param.Rest.Rest.Item1);
                        KeyLayoutButtonView_KB.KeyButton_Change_UI(actionName, action.Name, keyIndexofScCode, DeviceClient.SupportedDeviceModule());


                        // The 12-byte key set holds six two-byte pairs in order: default, event 1
                        // to 3, hold 1 and 2. It is stored against the slot, and the trigger-point
                        // handler reads the same layout back with GetKeySet_Two.
                        byte[] keySet = new byte[12];
                        keySet[0] = param.Item4[0];
                        keySet[1] = param.Item4[1];
                        keySet[2] = param.Item5[0];
                        keySet[3] = param.Item5[1];
                        keySet[4] = param.Item6[0];
                        keySet[5] = param.Item6[1];
                        keySet[6] = param.Item7[0];
                        keySet[7] = param.Item7[1];
                        keySet[8] = param.Rest.Item1[0];
                        keySet[9] = param.Rest.Item1[1];
                        keySet[10] = param.Rest.Item2[0];
                        keySet[11] = param.Rest.Item2[1];
                        Profile.SetKeyChange(scPos, keySet);

                        // A per-key point is used only when its enable flag is set; otherwise the
                        // profile-wide TriggerPoint1 or ResetPoint is written for this key.
                        string value = TriggerPoint1;
                        if(param.Rest.Item5)    //Tap_After_Loosen_Ignore
                        {
                            value = param.Rest.Item4;
                        }
                        Profile.SetTriggerPoint1(param.Item3, value);
                        string value1 = ResetPoint;
                        if (param.Rest.Item7)    //Tap_After_Loosen_Ignore
                        {
                            value1 = param.Rest.Item6;
                        }
                        Profile.SetResetPoint_Curr(param.Item3, value1);

                        SaveProfileToDatabase();
                    }
                })
                .DisposeWith(Disposables);


            // Sets explicit trigger and reset points for one key and rebuilds its 24-byte record;
            // the key index comes from the US71LayoutTrigger table by the key's default action.
            bus.Listen<(IRoutableDeviceProfile,
                    IDeviceButtonAction,
                    IBareButtonAction,
                    byte[],
                    string,   //trigger point
                    string    //reset point
                )>("ProfileChangeTriggerPoint")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.Item1.Detail == this)
                    {
                        int keyIndex = US71LayoutTrigger.GetKeyMatrixRaw((KBBaseAction)param.Item2.DefaultAction);

                        byte scPos = 0;
                        string actionName = param.Item2.CurrentAction.Name;
                        byte[] sc = KeyboardActionTable.GetKeyMatrixRaw(param.Item2.CurrentAction);         //Scancode
                        byte[] shortcutEventKey = new byte[12];
                        // An existing trigger action keeps its slot and its stored 12-byte key
                        // set. Any other key gets a new slot and a key set holding only its own
                        // code as the default pair, with zeros elsewhere.
                        if (actionName.Contains("RT"))
                        {
                            if (sc[1] == 0xE || sc[1] == 0xF)
                            {
                                scPos = sc[0];
                                shortcutEventKey = Profile.GetKeySet_Two(scPos);
                            }
                        }
                        else
                        {
                            scPos = (byte)Profile.GetTriggerCode();
                            shortcutEventKey[0] = sc[0];
                            shortcutEventKey[1] = sc[1];
                        }

                        //RT front key
                        byte test1 = 0x0;
                        byte test2 = 0x0f;
                        if (sc[1] == 0xE)
                        {
                            test2 = 0x0E;
                            test1 = 0x01;
                        }

                        var idx = 0;

                        GetKey_Curr_Index(ref idx, keyIndex);

                        // Written directly rather than through the cursor: s gets the key index,
                        // s+1 the retrigger flag, and s+2..s+13 the 12-byte key set.
                        Profile.Action_KeySet_Curr[idx] = (byte)keyIndex;
                        Profile.Action_KeySet_Curr[idx + 1] = test1;
                        for (int i = 0; i < 12; i++)                       //Def key
                        {
                            Profile.Action_KeySet_Curr[idx + i + 2] = shortcutEventKey[i];
                        }

                        // Adding 13 leaves the cursor on s+13, so the next pre-incremented write
                        // lands on s+14. Both enable bytes are forced to 1 because explicit points
                        // are given.
                        idx = idx + 13;
                        SetActionKey_Curr(ref idx, (byte)0x01);                            //Tap_After_Loosen_Ignore_Times: loosen ignore time enable

                        SetActionKey_Curr(ref idx, Profile.SetPointData(param.Item5));  //tap action Tap_After_Loosen_val_1 ignore val 1
                        SetActionKey_Curr(ref idx, Profile.SetPointData("0"));  //tap action Tap_After_Loosen_val_1 ignore val 2
                        SetActionKey_Curr(ref idx, (byte)0x01);                            //Tap_After_Loosen_Ignore_Times: loosen ignore time enable

                        SetActionKey_Curr(ref idx, Profile.SetPointData(param.Item6));  //tap action Tap_After_Loosen_val_2 ignore val 1
                        SetActionKey_Curr(ref idx, Profile.SetPointData("0"));  //tap action Tap_After_Loosen_val_2 ignore val 2
                        SetActionKey_Curr(ref idx, (byte)0x00);

                        Profile.UpdateCurr_ChangeList();

                        IBareButtonAction action = KeyboardActionTable.GetKeyMatrixAction(new byte[] { scPos, test2 });
                        var keyIndexofScCode = Profile.KeyActions.SetAction(param.Item2, action, param.Item4);

                        Profile.SetKeyChange(scPos, shortcutEventKey);
                        KeyLayoutButtonView_KB.KeyButton_Change_UI(actionName, action.Name, keyIndexofScCode, DeviceClient.SupportedDeviceModule());

                        // Both points are stored for the key unconditionally, unlike the
                        // key-trigger handler, which falls back to the profile-wide values.
                        Profile.SetTriggerPoint1(keyIndex, param.Item5);
                        Profile.SetResetPoint_Curr(keyIndex, param.Item6);

                        SaveProfileToDatabase();
                    }
                })
                .DisposeWith(Disposables);


        }
        #endregion

        #region Semantic Event Handlers

        /// <summary>
        /// Reacts to key codes reported for this profile. A set of exactly two codes containing 268
        /// turns game mode off when the other code is 0 and on when it is 1; 3075 anywhere in the
        /// set toggles lighting brightness. Each change is saved, and other sets change nothing.
        /// </summary>
        protected void KeyPressed(HashSet<ushort> pressed)
        {
            Logger.Debug("key event / pressed: {0}", string.Join(",", pressed));

            //Game mode switch
            if (pressed.Count == 2 && pressed.Contains(268))
            {
                if (pressed.Contains(0))
                {
                    Profile.SetGameModeEnable(false);
                    SaveProfileToDatabase();
                }
                else if (pressed.Contains(1))
                {
                    Profile.SetGameModeEnable(true);
                    SaveProfileToDatabase();
                }
            }

            if (pressed.Contains(3075))
            {
                Profile.LightingParam.ToggleLightingBrightness();
                SaveProfileToDatabase();
                Logger.Debug("Current brightness: {0}", Profile.LightingParam.GetBrightness());
            }
        }


        #endregion

        /// <summary>
        /// Makes two passes over the 24-byte slots: the first returns the slot whose first byte
        /// equals keyIndex, the second the first slot whose first byte is 0. With keys 5 and 9 at 0
        /// and 24 and slot 48 empty, keyIndex 9 gives 24 and keyIndex 12 gives 48. If neither pass
        /// matches, index keeps its incoming value, 0 in both callers.
        /// </summary>
        private void GetKey_Curr_Index(ref int index, int keyIndex)
        {
            for (int i = 0; i < Profile.Action_KeySet_Curr.Length; i = i + 24)
            {
                if (Profile.Action_KeySet_Curr[i] == keyIndex)
                {
                    index = i;
                    return;
                }
            }
            for (int i = 0; i < Profile.Action_KeySet_Curr.Length; i = i + 24)
            {
                if (Profile.Action_KeySet_Curr[i] == 0x0)
                {
                    index = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Increments before each write, so writing starts one past index and index ends on the
        /// last byte written: from slot start 24, two bytes land at 25 and 26 and index becomes 26.
        /// This keeps slot byte 0 free for the tag.
        /// </summary>
        private void SetActionKey_Curr(ref int index, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                index = index + 1;
                Profile.Action_KeySet_Curr[index] = bytes[i];
            }
        }

        /// <summary>
        /// Same cursor rule for one byte: from 26 it writes byte 27 and leaves index at 27.
        /// </summary>
        private void SetActionKey_Curr(ref int index, byte mbyte)
        {
            index = index + 1;
            Profile.Action_KeySet_Curr[index] = mbyte;
        }

        /// <summary>
        /// Zeroes every slot whose first byte equals keyIndex, not only the first one, so
        /// GetKey_Curr_Index later treats those slots as free; it then clears the 12-byte key set
        /// stored for codeIndex.
        /// </summary>
        private void CleanActionKey_Curr(int keyIndex, int codeIndex)
        {
            for (int i = 0; i < Profile.Action_KeySet_Curr.Length; i = i + 24)
            {
                if (Profile.Action_KeySet_Curr[i] == keyIndex)
                {
                    for(int j = 0; j < 24; j++)
                    {
                        Profile.Action_KeySet_Curr[i + j] = 0;
                    }
                }
            }

            Profile.SetAction_KeyCode_All(codeIndex, new byte[12]);
        }

        #region map

        //GetFnSelect
        public List<int> GetFnSelect(byte[] mDefaultData, byte[] mMatrixData)
        {
            // Walks 160 two-byte cells (320 bytes) of both arrays in step and, for each cell whose
            // pairs differ, adds the Fn-layout key index of the default pair; both arrays must
            // hold at least 320 bytes. If only bytes 4 and 5 differ, the list has one entry.
            List<int> selectPos = new List<int>();
            int pos = 0;
            for (int i = 0; i < 160; i++)
            {
                byte[] defaultKey = new byte[] { mDefaultData[pos], mDefaultData[pos + 1] };
                byte[] matrixKey = new byte[] { mMatrixData[pos], mMatrixData[pos + 1] };
                if (defaultKey[0] != matrixKey[0] || defaultKey[1] != matrixKey[1])
                {
                    int keyIndex = US86LayoutFunction.GetKeyMatrixRaw(defaultKey);
                    selectPos.Add(keyIndex);
                }
                pos = pos + 2;
            }

            return selectPos;
        }

        //GetkeyPossition
        public int GetKeyOffset(byte[] mMatrix, byte keyData1, byte keyData2)
        {
            // Returns the byte offset, not the cell number, of the first of 160 cells matching the
            // pair, so results are even numbers from 0 to 318; a match in cell 3 returns 6. It
            // returns -1 when no cell matches, and it reads only the first 320 bytes even from a
            // longer array.
            int offset = 0;
            for (int i = 0; i < 160; i++)
            {
                if (mMatrix[offset] == keyData1 && mMatrix[offset + 1] == keyData2)
                {
                    return offset;
                }
                offset = offset + 2;
            }

            return -1;
        }

        #endregion

    }
}

/*
 * Presents one stored keyboard profile for editing: the raw profile packet is parsed into a
 * Profile, and its lighting, game-mode, long-space and USB backlight settings are exposed as
 * bindable properties. Three keyboard layouts and one Fn layout are filled by builder delegates
 * that match logical layout locations to device key matrices. Most setters write to the Profile
 * first and then serialize the whole Profile back into the ProfileRaw through
 * SaveProfileToDatabase, so the stored packet follows each edit. Message-bus subscriptions,
 * filtered to this instance, handle key-press events and key-action changes. A change that assigns
 * or removes Fn on the main layer is forwarded as an Fn-layer change (except at index 15), which
 * updates the Fn matrix.
 */
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG838.Protocol;
using Galbetor.Module.KG838.Protocol.Layout.Mutation;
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

namespace Galbetor.Module.KG838
{
    /// <summary>
    /// CurrentDeviceClient and Disposables are not declared here; the constructor adds its
    /// message-bus subscriptions to Disposables, so they live as long as that container.
    /// </summary>
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        public readonly ReactiveCommand<Unit, Unit> CommandColor;
        public readonly ReactiveCommand<Unit, Unit> CommandColorAlt;
        public readonly ReactiveCommand<Unit, Unit> CommandCustomActionClearAll;
        public readonly ReactiveCommand<Unit, Unit> CommandCustomActionFnClearAll;
        public readonly ReactiveCommand<Unit, Unit> CommandCustomLightingClearAll;
        /// <summary>
        /// The three keyboard layouts share KeyLayoutViewModel_KB but are filled by different
        /// builder delegates from the constructor. Their button lists are indexed by position in
        /// ButtonViewHiddenl and in the Fn builder, so the order in which buttons are added
        /// matters.
        /// </summary>
        public KeyLayoutViewModel_KB KeyActionViewModel;
        public KeyLayoutViewModel_KB KeyChangeViewModel;
        public KeyLayoutViewModel_FN FunctionViewModel;
        public KeyLayoutViewModel_KB LightingLayoutViewModel;

        /// <summary>
        /// Holds the color of the current lighting effect. LightingEffect replaces this field and
        /// _ColorAlt directly when the effect changes.
        /// </summary>
        private Color _ColorPrimary;

        private Color _ColorAlt;

        private int _Frequency;

        private int _LightingEffect;

        private bool _UsbBackLight;

        /// <summary>
        /// Read once from the profile at construction and exposed without a setter.
        /// </summary>
        private int _LightSwitch;
        private int _LongSpace;

        /// <summary>
        /// These game-mode flags mirror the profile at construction. Their setters write the
        /// profile and save before updating these fields.
        /// </summary>
        private bool _DisableWin;
        private bool _DisableShiftTab;
        private bool _DisableAltTab;
        private bool _DisableAltF4;
        private bool _DisableEJ;
        private bool _DisableChange;
        private bool _DisableNotChange;
        private bool _DisableCapsLock;
        private bool _DisableROMA;

        /// <summary>
        /// Set once in the constructor from the device path text.
        /// </summary>
        private bool _IsBootloader;

        /// <summary>
        /// Set once in the constructor by the same device-path test as _IsBootloader.
        /// </summary>
        private bool _IsWireless;

        /// <summary>
        /// Starts at 1 in the constructor. Its setter only stores the value and raises a change; it
        /// never writes to the profile.
        /// </summary>
        private int _KeyBoardMode;

        /// <summary>
        /// Control visibilities follow what the current effect supports. They are recomputed
        /// whenever LightingEffect changes.
        /// </summary>
        private Visibility _VisibilityColor;
        private Visibility _VisibilityColorAlt;
        private Visibility _VisibilityFrequency;
        private Visibility _VisibilityLayout;

        protected IDisposable KeyEvent;

        public ProfileViewModel(ProfileRaw profile_raw, DeviceClient deviceClient, PrimitiveDevice device)
            : base(deviceClient)
        {
            Device_Path = device;
            ProfileRaw = profile_raw;
            ProfileName = profile_raw.ProfileName;
            // The Profile reads its whole state from this in-memory copy of the stored packet.
            // SaveProfileToDatabase later does the reverse.
            BinaryReader profileReader = new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket));
            Profile = new Profile(deviceClient, profileReader);
            // Both device flags come from plain ordinal substring tests on the device path, so a
            // path written in different case or format yields false.
            _IsBootloader = device.DevicePath.Contains("vid_056e&pid_10c9");
            if (device.DevicePath.Contains("vid_056e&pid_10ca") || device.DevicePath.Contains("vid&02056e_pid&10e5"))
            {
                _IsWireless = true;
            }
            else
            {
                _IsWireless = false;
            }
            // This is assigned through the property, not the field, so the setter runs: the value
            // just read is written back to the profile and saved once. It must stay after Profile
            // and ProfileRaw are set.
            LongSpace = Profile.GetLongSpace();

            // KBLighting //
            Action<IList<KeyLayoutButtonViewModel_KB>> lightingLayoutBuilder_KB = key_button_lists =>
            {
                Logger.Trace("Build layout");

                // Lighting builder: each logical location is matched by Offset to the device
                // lighting matrix. A location with no matching device key adds no button.
                ISet<KeyPosition> deviceMatrixOfLighting = KG838Extra.GetDeviceMatrixOfLighting(deviceClient.Device);
                IList<IKeyLayoutLocation> logicLayout = KG838Extra.GetLogicLayout_Light(deviceClient.Device);

                // These are the keys currently in the custom-lighting selection, held as scancode
                // byte arrays.
                ISet<byte[]> working = Profile.LightingParam.GetCustomLightingOfSelectedKey();

                key_button_lists.Clear();
                foreach (IKeyLayoutLocation location in logicLayout)
                {
                    Logger.Trace("Add key: location({0})", location.Offset);

                    KeyPosition key = deviceMatrixOfLighting.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null)
                    {
                        bool key_highlighted = false;
                        // Byte arrays in a set compare by reference, so membership is tested by
                        // content with SequenceEqual. A key whose action is not a KBBaseAction is
                        // never highlighted.
                        if (working.Count(x => key.KeyAction is KBBaseAction ki && ki.Scancode.SequenceEqual(x)) > 0)
                        {
                            key_highlighted = true;
                        }

                        DeviceButtonAction db = new DeviceButtonAction
                            (key.Offset, key.KeyAction, key.KeyAction);

                        // Only rectangular locations become buttons. Other locations are matched
                        // and logged but add nothing; the same holds in every builder here.
                        if (location is KeyLayoutRectLocation l)
                        {
                            KeyLayoutButtonViewModel_KB klbvm = new KeyLayoutButtonViewModel_KB(l, db, key_highlighted, deviceClient,null, false,true);
                            key_button_lists.Add(klbvm);
                        }
                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name,key.Offset);
                    }
                }
                Logger.Trace("build layout finshed!");
            };
            Action<IList<KeyLayoutButtonViewModel_KB>> actionLayoutBuilder_KB = key_button_lists =>
            {
                Logger.Trace("Build layout");

                // Key-change builder: for each logical location the device key is found by Offset.
                // The profile's key-matrix entry whose DefaultAction equals that key's action then
                // supplies the button's mapping.
                ISet<KeyPosition> deviceMatrixOfActions = KG838Extra.GetDeviceMatrixOfAction(deviceClient.Device);
                IList<IKeyLayoutLocation> logicLayout = KG838Extra.GetLogicLayout(deviceClient.Device);
                ISet<byte[]> working = Profile.LightingParam.GetCustomLightingOfSelectedKey();

                key_button_lists.Clear();
                ISet<IDeviceButtonAction> keyActions = Profile.KeyActions.GetKeyMatrix();
                foreach (IKeyLayoutLocation location in logicLayout)
                {
                    Logger.Trace("Add key: location({0})", location.Offset);

                    KeyPosition key = deviceMatrixOfActions.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null)
                    {
                        // The match is by equality of default actions, not by offset or position.
                        IDeviceButtonAction db = keyActions.FirstOrDefault(x => {
                            if (x.DefaultAction is KBBaseAction kb)
                            {
                                if (key.KeyAction is KBBaseAction kb2)
                                {
                                    return kb.Equals(kb2);
                                }
                            }
                            return false;
                        });
                        if (location is KeyLayoutRectLocation l)
                        {
                            KeyLayoutButtonViewModel_KB klbvm = new KeyLayoutButtonViewModel_KB(l, db, !db.IsModified(), deviceClient, null, true, true);
                            // IsVolumel receives the current Count, which is the index the button
                            // is about to take in the list, not the device offset.
                            if (IsVolumel(key_button_lists.Count) == true)
                            {
                                klbvm.IsVolumelSelected = true;
                            }
                            key_button_lists.Add(klbvm);
                        }
                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name,key.Offset);
                    }
                }
                Logger.Trace("build layout finshed!");
            };

            // KBFn //
            Action<IList<KeyLayoutButtonViewModel_FN>> actionLayoutBuilder_FN = key_button_lists =>
            {
                Logger.Trace("Build layout");

                // The Fn layer takes its keys from the fixed US86LayoutFunction matrix but its
                // positions from the device's logical layout.
                ISet<KeyPosition> deviceMatrixOfActions = US86LayoutFunction.KeyMatrix;
                IList<IKeyLayoutLocation> logicLayout = KG838Extra.GetLogicLayout(deviceClient.Device);

                // With no default data the builder returns before clearing, so FunctionViewModel
                // can stay empty; ButtonViewHiddenl checks for that case.
                if (Profile.pDefaultData == null)
                {
                    return;
                }

                Byte[] matrixDef = new byte[267];
                Byte[] data = new byte[540];

                // 540 bytes starting at byte 31 are copied, so pDefaultData must hold at least 571
                // bytes.
                Array.Copy(Profile.pDefaultData, 31, data, 0, 540);

                // matrixDef is the default Fn matrix and matrix below is the profile's current
                // one. Both are read as two-byte pairs at the same offsets.
                matrixDef = KeyMatrix.SetData_Fn(data);

                //FN LAYOUT BASE

                Byte[] matrix = KeyMatrix.SetData_Fn(Profile.Fn_Matrix);
                // An empty current matrix ends the build before the list is cleared, so the
                // previous buttons stay.
                if (matrix.Length == 0)
                {
                    return;
                }

                key_button_lists.Clear();
                foreach (IKeyLayoutLocation location in logicLayout)
                {
                    Logger.Trace("Add key: location({0})", location.Offset);

                    KeyPosition key = deviceMatrixOfActions.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null)
                    {
                        KBBaseAction keymatrix = (KBBaseAction)key.KeyAction;
                        Byte[] cur = keymatrix.Scancode;
                        Byte[] cur_matrix = new byte[2];


                        // A one-byte scancode is converted to its two-byte matrix pair. A longer
                        // scancode is used directly, and its first two bytes are compared.
                        if (cur.Length == 1)
                        {
                            cur_matrix = KeyboardActionTable.GetKeyMatrixRaw(keymatrix);
                        }
                        else
                        {
                            cur_matrix = cur;
                        }

                        // GetKeyOffset returns the byte offset of the pair in the default matrix,
                        // and the same offset in the current matrix holds this key's Fn mapping.
                        // For example, a match at entry 5 gives 10, so matrix[10] and matrix[11]
                        // are read. A result of -1 leaves the key's own action.
                        int current = GetKeyOffset(matrixDef, cur_matrix[0], cur_matrix[1], location.Offset);
                        if (current >= 0)
                        {
                            Byte[] newmatrix = new Byte[2] { matrix[current], matrix[current + 1] };
                            // Only a pair that differs from the default replaces the action shown
                            // for this key.
                            if ((cur_matrix[0] != newmatrix[0]) || cur_matrix[1] != newmatrix[1])
                            {
                                keymatrix = (KBBaseAction)KeyboardActionTable.GetKeyMatrixAction(newmatrix);
                            }
                        }

                        bool  isDisable = false;
                        // In this builder the button at index 15 is always disabled. The
                        // ProfileChangeKeyAction handler likewise never forwards index 15.
                        if (key_button_lists.Count == 15)
                        {
                            isDisable = true;
                        }
                        else if (KeyChangeViewModel.KeyLayoutButtonViewModels_KB[key_button_lists.Count].DeviceAction.CurrentAction.Name == KeyboardActionTable.Fn.Name)
                        {
                            isDisable = true;
                            keymatrix = (KBBaseAction)KeyboardActionTable.GetKeyMatrixAction(new byte[2]);
                        }

                        DeviceButtonAction db = new DeviceButtonAction
                            (key.Offset, keymatrix, key.KeyAction);

                            if (location is KeyLayoutRectLocation l)
                            {
                                KeyLayoutButtonViewModel_FN klbvm = null;
                                // The context menu is generated with the Fn action's name. The
                                // key-action layout passes an empty name instead.
                                klbvm = new KeyLayoutButtonViewModel_FN(l, db, !db.IsModified(), deviceClient,action => deviceClient.GenerateKeyActionContextMenu_Fn(action, KeyboardActionTable.Fn.Name), true, true);

                                if (IsVolumel(key_button_lists.Count) == true)
                                {
                                    klbvm.IsVolumeSelected = true;
                                }
                                klbvm.IsDisableSelected = isDisable;
                                key_button_lists.Add(klbvm);
                            }
                            Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name,key.Offset);
                        }
                }
                Logger.Trace("build layout finshed!");
            };

            // KB battle //
            _LightingEffect = Profile.LightingParam.GetEffect();
            // Initial lighting state goes into backing fields, not properties, so loading neither
            // writes to the profile nor saves.
            _VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
            _Frequency = Profile.LightingParam.GetFrequency();

            // KeyChangeViewModel is created before FunctionViewModel because the Fn builder reads
            // KeyChangeViewModel's buttons.
            LightingLayoutViewModel = new KeyLayoutViewModel_KB(lightingLayoutBuilder_KB, deviceClient.Device);
            KeyChangeViewModel = new KeyLayoutViewModel_KB(actionLayoutBuilder_KB, deviceClient.Device);
            FunctionViewModel = new KeyLayoutViewModel_FN(actionLayoutBuilder_FN, deviceClient.Device);

            // Opens a modal color picker owned by the main window and seeded with the current
            // color. Only a true dialog result assigns, through ColorPrimary's setter, which
            // writes the profile and saves; cancelling changes nothing.
            CommandColor = ReactiveCommand.Create(() =>
            {
                ColorPickDialogView dialog = new ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = ColorPrimary
                };
                if (dialog.ShowDialog() == true)
                {
                    ColorPrimary = dialog.SelectedColor;
                }
            });

            // This follows the same flow for the alternate color, going through ColorAlt's setter.
            CommandColorAlt = ReactiveCommand.Create(() =>
            {
                ColorPickDialogView dialog = new ColorPickDialogView(CurrentDeviceClient.Disposables)
                {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = ColorAlt
                };
                if (dialog.ShowDialog() == true)
                {
                    ColorAlt = dialog.SelectedColor;
                }
            });

            // Colors are read after _LightingEffect is set, so they belong to the loaded effect.
            _ColorPrimary = Profile.LightingParam.GetColor(_LightingEffect, true);
            _ColorAlt = Profile.LightingParam.GetColorAlt(_LightingEffect, true);

            // The clear-all commands are taken from the layout view models, not created here, so
            // they act on those layouts' own state.
            CommandCustomActionClearAll = LightingLayoutViewModel.ClearAllActionCommand;
            CommandCustomLightingClearAll = LightingLayoutViewModel.ClearAllCommand;
            CommandCustomActionFnClearAll = FunctionViewModel.ClearAllActionCommand;


            // Key-action builder: it matches keys the same way as actionLayoutBuilder_KB. The
            // difference is that these buttons get a context-menu generator with an empty name,
            // where the key-change buttons get null.
            Action<IList<KeyLayoutButtonViewModel_KB>> layoutBuilder = key_button_lists =>
            {
                Logger.Trace("Build layout");

                ISet<KeyPosition> deviceMatrixOfActions = KG838Extra.GetDeviceMatrixOfAction(deviceClient.Device);
                IList<IKeyLayoutLocation> logicLayout = KG838Extra.GetLogicLayout(deviceClient.Device);

                key_button_lists.Clear();
                ISet<IDeviceButtonAction> keyActions = Profile.KeyActions.GetKeyMatrix();
                foreach (IKeyLayoutLocation location in logicLayout)
                {
                    Logger.Trace("Add key: location({0})", location.Offset);

                    KeyPosition key = deviceMatrixOfActions.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null)
                    {
                        IDeviceButtonAction db = keyActions.FirstOrDefault(x => {
                            if (x.DefaultAction is KBBaseAction kb)
                            {
                                if (key.KeyAction is KBBaseAction kb2)
                                {
                                    return kb.Equals(kb2);
                                }
                            }
                            return false;
                        });
                        if (location is KeyLayoutRectLocation l)
                        {
                            KeyLayoutButtonViewModel_KB klbvm = new KeyLayoutButtonViewModel_KB(l, db, !db.IsModified(), deviceClient, action => deviceClient.GenerateKeyActionContextMenu_Fn(action, ""), true, true);
                            if(IsVolumel(key_button_lists.Count) == true)
                            {
                                klbvm.IsVolumelSelected = true;
                            }
                            key_button_lists.Add(klbvm);
                        }
                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name,key.Offset);
                    }
                }
                Logger.Trace("build layout finshed!");
            };

            KeyActionViewModel = new KeyLayoutViewModel_KB(layoutBuilder, deviceClient.Device);

            // Game-mode, USB backlight and light-switch values go to backing fields, so loading
            // triggers no save.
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
            _KeyBoardMode = 1;

            // ================================
            // State-changed event handlers
            // ================================

            // when LightingLayoutViewModel updates, save changes
            this.WhenAnyValue(m => m.LightingLayoutViewModel.Selected).Skip(1).Subscribe(Selected =>
            {
                // WhenAnyValue emits the current value on subscription, and Skip(1) drops it so
                // that only later selections are stored and saved. A null selection is ignored.
                if (Selected != null)
                {
                    Logger.Trace("Lighting Selected Changed!!");
                    Profile.LightingParam.SetCustomLightingOfSelectedKey(Selected);
                    SaveProfileToDatabase();
                }
            });


            // listen for key press events

            MessageBus CurMessageBus = Locator.Current.GetService<MessageBus>(deviceClient.Device.DevicePath);
            // The bus is resolved per device path, so each handler below first checks that the
            // message's context refers to this instance. ObserveOn moves handling to the UI thread
            // because the handlers touch bound properties. DisposeWith ties each subscription to
            // Disposables.
            CurMessageBus.Listen<(IRoutableDeviceProfile Context, HashSet<ushort> Param)>("OnKeyPressedEvent")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    try
                    {
                        if (ReferenceEquals(param.Context.Detail, this) == true)
                        {
                            KeyPressed(param.Param);
                        }
                    }
                    catch { }
                })
                .DisposeWith(Disposables);

            // Main-layer key change: SetAction returns the changed key's layout index. A negative
            // result means nothing was applied, and then nothing is saved or redrawn.
            CurMessageBus.Listen<(IRoutableDeviceProfile Context, IDeviceButtonAction OldAction, IBareButtonAction NewAction, byte[] Pointdata)>("ProfileChangeKeyAction")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (ReferenceEquals(param.Context.Detail, this) == true)
                    {
                        Logger.Trace("ChangeKeyAction in {2}: {0} to {1}", param.OldAction.DefaultAction.Name,param.NewAction.Name, param.Context.ProfileName);

                        // The names are read before SetAction runs, so oldstr is the key's name
                        // before this change.
                        string oldstr = param.OldAction.CurrentAction.Name;
                        string defstr = param.OldAction.DefaultAction.Name;
                        string newstr = param.NewAction.Name;

                        // Check if there's change of function key matrix 
                        int retval = Profile.KeyActions.SetAction(param.OldAction, param.NewAction, param.Pointdata);
                        if(retval < 0)
                        {
                            return;
                        }

                        SaveProfileToDatabase();

                        string deviceStr = DeviceClient.SupportedDeviceModule();

                        // change ButtonView
                        KeyLayoutButtonView_KB.KeyButton_Change_UI(oldstr, newstr, retval, deviceStr);

                        // When Fn is assigned to or removed from a key, the Fn-layer key at the
                        // same index is updated. Assigning Fn sets that key to DisableFn and marks
                        // it disabled; removing Fn restores its default action. Index 15 is
                        // skipped.
                        if ((newstr == KeyboardActionTable.Fn.Name)  || (oldstr == KeyboardActionTable.Fn.Name))
                        {
                            if(newstr != oldstr)
                            {
                                if(retval != 15)
                                {
                                    IDeviceButtonAction tmpAction = FunctionViewModel.KeyLayoutButtonViewModels_FN[retval].DeviceAction;
                                    bool disableVal = false;
                                    IBareButtonAction changeAction = tmpAction.DefaultAction;
                                    if (newstr == KeyboardActionTable.Fn.Name)
                                    {
                                        disableVal = true;
                                        changeAction = KeyboardActionTable.DisableFn;
                                    }
                                    // The forwarded message carries the same context, so this
                                    // instance's own ProfileChangeKeyAction_Fn handler picks it up
                                    // and updates the Fn matrix.
                                    CurMessageBus.SendMessage<(IRoutableDeviceProfile profile, IDeviceButtonAction OldAction, IBareButtonAction NewAction, byte[] Pointdata)>((param.Context, tmpAction, changeAction, param.Pointdata), "ProfileChangeKeyAction_Fn");
                                    FunctionViewModel.KeyLayoutButtonViewModels_FN[retval].IsDisableSelected = disableVal;
                                    // Fn-layout buttons 77 and 88 are mirrored: 88 gets the same
                                    // name and disabled state as 77.
                                    if(retval == 77)
                                    {
                                        FunctionViewModel.KeyLayoutButtonViewModels_FN[88].KeyName = changeAction.Name;
                                        FunctionViewModel.KeyLayoutButtonViewModels_FN[88].IsDisableSelected = disableVal;
                                    }
                                    // When Fn is removed, the key's selected highlight is cleared
                                    // as well.
                                    if(disableVal == false)
                                    {
                                        FunctionViewModel.KeyLayoutButtonViewModels_FN[retval].IsSelected = false;
                                    }
                                }
                            }
                        }
                    }
                })
                .DisposeWith(Disposables);

            CurMessageBus.Listen<(IRoutableDeviceProfile Context, IDeviceButtonAction OldAction, IBareButtonAction NewAction, byte[] Pointdata)>("ProfileChangeKeyAction_Fn")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    // Fn-layer change: SetAction_Fn receives Profile.Fn_Matrix and returns the key
                    // index. A negative result stops the handler before any save.
                    if (ReferenceEquals(param.Context.Detail, this) == true)
                    {
                        Logger.Trace("ChangeKeyAction_Fn in {2}: {0} to {1}", param.OldAction.DefaultAction.Name,param.NewAction.Name,param.Context.ProfileName);
                        string oldstr = param.OldAction.CurrentAction.Name;
                        string defstr = param.OldAction.DefaultAction.Name;
                        string newstr = param.NewAction.Name;

                        // Check if there's change of function key matrix 
                        int retval = Profile.KeyActions.SetAction_Fn(param.OldAction, param.NewAction, param.Pointdata, Profile.Fn_Matrix);
                        if(retval < 0)
                        {
                            return;
                        }

                        // check if there's change of a function layer
                        if (retval == 77)
                        {
                            bool func_on_diff = false;
                            if (defstr != newstr)
                            {
                                func_on_diff = true;
                            }
                            FunctionViewModel.KeyLayoutButtonViewModels_FN[retval].IsSelected = func_on_diff;
                            FunctionViewModel.KeyLayoutButtonViewModels_FN[88].IsSelected = func_on_diff;

                            FunctionViewModel.KeyLayoutButtonViewModels_FN[retval].KeyName = newstr;
                            FunctionViewModel.KeyLayoutButtonViewModels_FN[88].KeyName = newstr;
                        }

                        // The order is: save the profile, refresh the Fn button view, then pass
                        // Fn_Matrix to WriteWriteActionPoint.
                        SaveProfileToDatabase();
                        KeyLayoutButtonView_FN.KeyButton_Change_UI(oldstr, newstr, retval, DeviceClient.SupportedDeviceModule());
                        Profile.WriteWriteActionPoint(Profile.Fn_Matrix);
                    }
                })
                .DisposeWith(Disposables);
        }
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        public delegate void Fw_Msg_Event();

        public event Fw_Msg_Event Fw_Msg;

        public Profile Profile { get; }
        public ProfileRaw ProfileRaw { get; }
        public PrimitiveDevice Device_Path { get; }

        /// <summary>
        /// The setter writes the color for the current effect and saves before
        /// RaiseAndSetIfChanged, so the profile is written and saved even when the value is
        /// unchanged; only the notification is skipped then. Most setters below follow this order.
        /// </summary>
        public Color ColorPrimary
        {
            get => _ColorPrimary;
            set
            {
                Profile.LightingParam.SetPrimaryColor(_LightingEffect, value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _ColorPrimary, value);
            }
        }

        /// <summary>
        /// This writes the auxiliary color of the current effect.
        /// </summary>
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
                // Colors for the new effect are loaded first, so SetLightingEffect stores the new
                // effect with its own colors rather than the previous effect's.
                _ColorPrimary = Profile.LightingParam.GetColor(value, false);
                _ColorAlt = Profile.LightingParam.GetColorAlt(value, false);

                Profile.LightingParam.SetLightingEffect(value, _ColorPrimary, _ColorAlt);
                SaveProfileToDatabase();

                // These checks take no effect argument and read the profile's state, so they run
                // after SetLightingEffect to reflect the new effect.
                VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;

                // The backing color fields were set directly, so the color bindings are notified
                // by name.
                this.RaisePropertyChanged("ColorPrimary");
                this.RaisePropertyChanged("ColorAlt");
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
        /// There is no setter; the value comes only from the profile at construction.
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

        /// <summary>
        /// Each game-mode property writes the profile, saves the full packet, then notifies. This
        /// keeps the profile and the stored packet in step with the UI.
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

        /// <summary>
        /// Serializes the whole Profile into ProfileRaw's packet and persists it through Updata. It
        /// runs after every change, so each edit rewrites the full packet.
        /// </summary>
        protected void SaveProfileToDatabase()
        {
            ProfileRaw.ProfileRawPacket = Profile.GetRawPacket();
            ProfileRaw.Updata();
        }

        /// <summary>
        /// Receives the set of key codes held, from the OnKeyPressedEvent subscription.
        /// </summary>
        protected void KeyPressed(HashSet<UInt16> pressed)
        {
            Logger.Debug("key event / pressed: {0}", string.Join(",", pressed));

            // check for game mode switch
            if ((pressed.Count == 2) && pressed.Contains(0x010C))
            {
                // This is reached only when exactly two codes are held and one of them is 0x010C.
                // The second code, 0x00 or 0x01, selects the mode; any other second code changes
                // nothing.
                if (pressed.Contains(0x00))
                {
                    // game mode off
                    Profile.SetGameModeEnable(false);
                    SaveProfileToDatabase();
                }
                else if (pressed.Contains(0x01))
                {
                    // game mode on
                    Profile.SetGameModeEnable(true);
                    SaveProfileToDatabase();
                }
            }

            // check for backlight switch
            if (pressed.Contains(0x0C03))
            {
                // 0x0C03 is checked apart from the count, so it toggles brightness even while
                // other keys are held, and even in the same event as a mode switch.
                Profile.LightingParam.ToggleLightingBrightness();
                SaveProfileToDatabase();
                Logger.Debug("Current brightness: {0}", Profile.LightingParam.GetBrightness());
            }
        }

        /// <summary>
        /// Flips hidden flags on fixed button indices in all four layouts. In the three key
        /// layouts, 76 and 88 follow isHiddenl and 77 gets the opposite; in the lighting layout, 75
        /// and 85 follow it and 76 is inverted. So with true, Fn-layout 76 and 88 hide while 77
        /// shows.
        /// </summary>
        public void ButtonViewHiddenl(bool isHiddenl)
        {
            // An empty Fn layout means its builder returned early, and returning here avoids
            // indexing empty lists. The key layouts are indexed up to 88, so they need at least 89
            // buttons.
            if (FunctionViewModel.KeyLayoutButtonViewModels_FN.Count == 0)
            {
                return;
            }
            int[] fnHidden = { 76, 77, 88 };
            int[] KBHidden = { 75, 76, 85 };

            foreach (int num in fnHidden)
            {
                bool val = isHiddenl;
                if (num == 77)
                {
                    val = !isHiddenl;
                }
                KeyActionViewModel.KeyLayoutButtonViewModels_KB[num].IsHiddenlSelected = val;
                KeyChangeViewModel.KeyLayoutButtonViewModels_KB[num].IsHiddenlSelected = val;

                FunctionViewModel.KeyLayoutButtonViewModels_FN[num].IsHiddenlSelected = val;
            }

            foreach (int num in KBHidden)
            {
                bool val = isHiddenl;
                if (num == 76)
                {
                    val = !isHiddenl;
                }
                LightingLayoutViewModel.KeyLayoutButtonViewModels_KB[num].IsHiddenlSelected = val;
            }
            return;
        }
        /// <summary>
        /// Matches list positions 13, 86 and 87. Callers pass the index the next button will take.
        /// </summary>
        private bool IsVolumel(int count)
        {
            // just volume buttons
            bool ret = false;
            switch (count)
            {
                case 13:
                case 86:
                case 87:
                    {
                        ret = true;
                        break;
                    }
                default: break;

            }
            return ret;
        }

        /// <summary>
        /// Compares the first 160 two-byte entries of both arrays, so each array needs at least 320
        /// bytes. For each entry that differs, the default pair is mapped through
        /// US86LayoutFunction.GetKeyMatrixRaw and the result is added. For example, if only entry 3
        /// differs, bytes 6 and 7 decide it and one value is returned. Equal arrays give an empty
        /// list.
        /// </summary>
        public List<int> GetFnSelect(byte[] mDefaultData, byte[] mMatrixData)
        {
            List<int> function = new List<int>();
            for (int i = 0; i < 160; ++i)
            {
                byte[] defaultData = { mDefaultData[0 + i * 2], mDefaultData[1 + i * 2] };
                byte[] matrixData = { mMatrixData[0 + i * 2], mMatrixData[1 + i * 2] };
                if ((defaultData[0] != matrixData[0]) || (defaultData[1] != matrixData[1]))
                {
                    int offset = US86LayoutFunction.GetKeyMatrixRaw(defaultData);
                    function.Add(offset);
                }
            }
            return function;
        }
        /// <summary>
        /// Scans 90 two-byte entries (180 bytes) for the pair and returns its byte offset, or -1
        /// when the pair is absent. Location 83 takes the second occurrence instead of the first:
        /// with matches at entries 5 and 40 it returns 80, where other locations would get 10. If
        /// 83 has only one match, the result is -1.
        /// </summary>
        public int GetKeyOffset(byte[] mMatrix, byte keyData1, byte keyData2, int offset)
        {
            int size = 0;
            int cnt = 0;
            for (int i = 0; i < 90; ++i)
            {
                if ((mMatrix[0 + size] == keyData1) && (mMatrix[1 + size] == keyData2))
                {
                    cnt++;
                    if (offset != 83)
                    {
                        break;
                    }
                    if ((offset == 83) && (cnt == 2))
                    {
                        break;
                    }

                }
                size += 2;
            }
            // size reaches 180 only when the loop runs to the end without a break.
            if (size >= 180)
            {
                return -1;
            }
            return size;
        }


    }
}

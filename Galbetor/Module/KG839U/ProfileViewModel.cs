/*
 * Edits one stored keyboard profile for a bound view. The constructor parses the stored packet
 * into Profile, seeds the backing fields from it, builds four key layouts and subscribes to the
 * device's message bus. Setters of stored settings and the bus handlers change Profile and then
 * call SaveProfileToDatabase, which serialises the whole Profile back into ProfileRaw. The Fn
 * layout reads the key-change layout's buttons by position. Putting Fn on or off a normal-layer
 * key sends a follow-up message that this same object handles for the Fn layer. The rapid-trigger
 * handlers fill 24-byte records in Profile.Action_KeySet_Curr through the small index helpers at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG839U.Protocol;
using Galbetor.Module.KG839U.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Navigation;
using ReactiveUI;
using Splat;

namespace Galbetor.Module.KG839U
{
    /// <summary>
    /// View model for one stored profile. Profile is parsed from ProfileRaw's packet; every edit
    /// goes into Profile and is then written back into ProfileRaw.
    /// </summary>
    public class ProfileViewModel : BaseProfileViewModel<DeviceClient>
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Layout ids of the key left of the space bar, the long space bar and the short one. The
        /// long one covers the other two and shows only in long-space mode.
        /// </summary>
        private static readonly int[] SpaceKeys = { 76, 77, 78 };
        private const int LongSpaceKey = 77;

        /// <summary>
        /// Fn layer id whose default code stands twice in the Fn matrix; its slot is the second.
        /// </summary>
        private const int FnSecondMatch = 84;

        public Profile Profile { get; }

        public ProfileRaw ProfileRaw { get; }

        public PrimitiveDevice Device_Path { get; }

        public KeyLayoutViewModel_KB LightingLayoutViewModel;
        public KeyLayoutViewModel_KB KeyActionViewModel;
        public KeyLayoutViewModel_FN FunctionViewModel;
        public KeyLayoutViewModel_KB KeyChangeViewModel;

        public readonly ReactiveCommand<Unit, Unit> CommandColor;
        public readonly ReactiveCommand<Unit, Unit> CommandColorAlt;
        public readonly ReactiveCommand<Unit, Unit> CommandCustomActionClearAll;
        public readonly ReactiveCommand<Unit, Unit> CommandCustomLightingClearAll;
        public readonly ReactiveCommand<Unit, Unit> CommandCustomActionFnClearAll;

        Color _ColorPrimary;
        Color _ColorAlt;
        int _LightingEffect;
        Visibility _VisibilityColor;
        Visibility _VisibilityColorAlt;
        Visibility _VisibilityFrequency;
        Visibility _VisibilityLayout;
        int _Frequency;
        bool _UsbBackLight;
        bool _AntiMalfunction;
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
        int _KeyBoardMode;
        int _LongSpace;

        public Color ColorPrimary
        {
            get => _ColorPrimary;
            set
            {
                // The colour is written to whichever effect is active, and the USB backlight flag
                // goes with it. The profile is changed and saved before RaiseAndSetIfChanged, so
                // setting the same colour again still rewrites and saves the packet.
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
                // Same pattern as ColorPrimary, for the secondary colour of the active effect.
                Profile.LightingParam.SetAuxColor(_LightingEffect, value, UsbBackLight);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _ColorAlt, value);
            }
        }

        public int LightingEffect
        {
            get => _LightingEffect;
            set
            {
                // The new effect's colours go straight into the fields, so they are not written
                // to the old effect first.
                _ColorPrimary = Profile.LightingParam.GetColor(value, false);
                _ColorAlt = Profile.LightingParam.GetColorAlt(value, false);
                Profile.LightingParam.SetLightingEffect(value, _ColorPrimary, _ColorAlt, UsbBackLight);
                SaveProfileToDatabase();

                // These are queried after SetLightingEffect, so they describe the new effect. They
                // go through the properties so the view is notified.
                VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
                // The colour fields were assigned directly above, which raises nothing, so both
                // notifications are sent here by hand.
                this.RaisePropertyChanged(nameof(ColorPrimary));
                this.RaisePropertyChanged(nameof(ColorAlt));
                // The field still holds the old effect until this point. The profile calls above
                // take the new value from the argument instead.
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
                // Frequency is not tied to an effect here; only the backlight flag is passed with
                // it.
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
                // The flag is set both on the profile and on its lighting part. Setting only one
                // would leave the other out of step in the saved packet or in lighting packets.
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
                // Each toggle below follows one order: change the profile, save the whole packet,
                // then notify the view.
                Profile.SetAntiMalfunction(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _AntiMalfunction, value);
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
        /// Only holds the shown value; SetTriggerPoint1 writes it to the profile. It is also the
        /// point a key gets back when its rapid trigger is removed.
        /// </summary>
        public string TriggerPoint1
        {
            get => _TriggerPoint1;
            set => this.RaiseAndSetIfChanged(ref _TriggerPoint1, value);
        }

        public void SetTriggerPoint1(string value)
        {
            // This one-argument overload sets the profile-wide point. The bus handlers use the
            // overload that takes a key index.
            Profile.SetTriggerPoint1(value);
            SaveProfileToDatabase();
        }

        /// <summary>
        /// Display value only. SetResetPoint writes it to the profile, and the trigger handlers
        /// fall back to it when a key's own reset point is not enabled.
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

        /// <summary>
        /// Computed once in the constructor from the device path.
        /// </summary>
        public bool IsBootloader { get; }

        /// <summary>
        /// 1 shows the normal layer, 2 the Fn layer.
        /// </summary>
        public int KeyBoardMode
        {
            get => _KeyBoardMode;
            set => this.RaiseAndSetIfChanged(ref _KeyBoardMode, value);
        }

        /// <summary>
        /// 1 is the long space bar, 0 the split one. Stored in the profile only.
        /// </summary>
        public int LongSpace
        {
            get => _LongSpace;
            set
            {
                // The setter saves the value but does not change the layout. ButtonViewHiddenl
                // shows or hides the space keys.
                Profile.SetLongSpace(value);
                SaveProfileToDatabase();
                this.RaiseAndSetIfChanged(ref _LongSpace, value);
            }
        }

        protected void SaveProfileToDatabase()
        {
            // The whole profile is serialised again on every save, not just the changed field. The
            // stored packet then matches Profile exactly before Updata is called.
            ProfileRaw.ProfileRawPacket = Profile.GetRawPacket();
            ProfileRaw.Updata();
        }

        public ProfileViewModel(ProfileRaw profile_raw, DeviceClient deviceClient, PrimitiveDevice device) : base(deviceClient)
        {
            Device_Path = device;
            ProfileRaw = profile_raw;
            // The name is copied once; later renames of the raw record are not picked up here.
            ProfileName = profile_raw.ProfileName;

            // Profile reads all of its state from the stored packet; SaveProfileToDatabase does
            // the reverse.
            Profile = new Profile(deviceClient, new BinaryReader(new MemoryStream(profile_raw.ProfileRawPacket)));

            // String.Contains is case-sensitive, so the path must hold this id string in lower
            // case.
            IsBootloader = device.DevicePath.Contains("vid_056e&pid_10c7");

            // Lighting layout: a key is selected when its scancode is in the per-key mask.
            Action<IList<KeyLayoutButtonViewModel_KB>> buildLayout_KB = (key_button_lists) =>
            {
                // Lighting uses its own device matrix and logic layout, separate from the
                // key-action ones.
                var deviceMatrix = KG839UExtra.GetDeviceMatrixOfLighting(deviceClient.Device);
                var selected_keys_list = Profile.LightingParam.GetCustomLightingOfSelectedKey();
                key_button_lists.Clear();
                foreach (var location in KG839UExtra.GetLogicLayout_Light(deviceClient.Device))
                {
                    var key = deviceMatrix.FirstOrDefault(x => x.Offset == location.Offset);
                    // A layout position gets a button only when the matrix has a key at the same
                    // offset and the location is a rectangle; other positions are skipped.
                    if (key != null && location is KeyLayoutRectLocation kyll)
                    {
                        // Keys whose action is not a KBBaseAction are never shown as selected.
                        bool selected = key.KeyAction is KBBaseAction ka_kb && selected_keys_list.Any(x => ka_kb.Scancode.SequenceEqual(x));
                        // The current and default action are the same object, so a lighting button
                        // never counts as modified.
                        var keyButtonAction = new DeviceButtonAction(key.Offset, key.KeyAction, key.KeyAction);
                        key_button_lists.Add(new KeyLayoutButtonViewModel_KB(kyll, keyButtonAction, selected, deviceClient));
                    }
                }
            };

            // Normal layer: each key is paired with the matrix entry whose default action is the
            // key's own, so a remapped key is still found.
            Func<string, Action<IList<KeyLayoutButtonViewModel_KB>>> buildLayoutAction_KB = (layoutType) => (key_button_lists) =>
            {
                var deviceMatrix = KG839UExtra.GetDeviceMatrixOfAction(deviceClient.Device);
                key_button_lists.Clear();
                // A single snapshot of the key matrix is read, and each layout position is looked
                // up in it.
                var key_ActionList = Profile.KeyActions.GetKeyMatrix();
                foreach (var location in KG839UExtra.GetLogicLayout(deviceClient.Device))
                {
                    var key = deviceMatrix.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null && location is KeyLayoutRectLocation kyll)
                    {
                        var keyChanged = key_ActionList.FirstOrDefault(x => x.DefaultAction is KBBaseAction kaKt && key.KeyAction is KBBaseAction ka_kb && kaKt.Equals(ka_kb));
                        // The third argument is true when the key still has its default action. A
                        // null layoutType (the key-change layout) gives no context-menu builder;
                        // the key-action layout passes an empty string.
                        key_button_lists.Add(new KeyLayoutButtonViewModel_KB(kyll, keyChanged, !keyChanged.IsModified(), deviceClient,
                            layoutType == null ? null : (db) => deviceClient.GenerateKeyActionContextMenu_Fn(db, layoutType), true));
                    }
                }
            };

            // Fn layer: the fixed function table, with an action replaced wherever the stored Fn
            // matrix differs from the device default one (bytes 1088..1407 of the default packet).
            Action<IList<KeyLayoutButtonViewModel_FN>> buildLayoutAction_FN = (key_button_lists) =>
            {
                // With no default packet, the list is left as it was, not cleared, because the
                // return comes before Clear.
                if (Profile.pDefaultData == null)
                {
                    return;
                }

                byte[] mDefaultMatrix = new byte[320];
                byte[] mMatrix = Profile.Fn_Matrix;
                Array.Copy(Profile.pDefaultData, 1088, mDefaultMatrix, 0, 320);

                key_button_lists.Clear();
                foreach (var location in KG839UExtra.GetLogicLayout(deviceClient.Device))
                {
                    // Unlike the other layouts, the Fn layer takes its keys from the fixed
                    // function table rather than a device matrix.
                    var key = US86LayoutFunction.KeyMatrix.FirstOrDefault(x => x.Offset == location.Offset);
                    if (key != null && location is KeyLayoutRectLocation kyll)
                    {
                        // Entries of the function table are expected to be KBBaseAction; the cast
                        // throws otherwise.
                        var action_KB = (KBBaseAction)key.KeyAction;
                        // A one-byte scancode is turned into its two-byte matrix pair through the
                        // table; a longer scancode already is the pair.
                        byte[] keydata = action_KB.Scancode.Length == 1 ? KeyboardActionTable.GetKeyMatrixRaw(action_KB) : action_KB.Scancode;

                        // Only the Fn-second-match location asks for the second hit. For example,
                        // if the default matrix holds the key's pair at offsets 40 and 200,
                        // location 84 uses 200 and every other location uses 40.
                        int pos = GetKeyOffset(mDefaultMatrix, keydata[0], keydata[1], location.Offset == FnSecondMatch ? 2 : 1);
                        // The stored matrix is compared at the offset where the default matrix
                        // holds the key. When the pair is not found (pos −1), the table action is
                        // kept.
                        if (pos >= 0 && (keydata[0] != mMatrix[pos] || keydata[1] != mMatrix[pos + 1]))
                        {
                            action_KB = (KBBaseAction)KeyboardActionTable.GetKeyMatrixAction(new byte[] { mMatrix[pos], mMatrix[pos + 1] });
                        }

                        // A key set to Fn on the normal layer has no Fn-layer action.
                        bool isDisableSelected = false;
                        // Relies on the key-change list holding the same key at the same position
                        // as the Fn list being built, so that the current count is that key's
                        // index.
                        if (KeyChangeViewModel.KeyLayoutButtonViewModels_KB[key_button_lists.Count].DeviceAction.CurrentAction.Name == KeyboardActionTable.Fn.Name)
                        {
                            isDisableSelected = true;
                            action_KB = (KBBaseAction)KeyboardActionTable.DisableFn;
                        }

                        // The default is the table action, so a key counts as modified when the
                        // stored Fn matrix or the Fn rule replaced it.
                        var keyButtonAction = new DeviceButtonAction(key.Offset, action_KB, key.KeyAction);
                        var keyButton = new KeyLayoutButtonViewModel_FN(kyll, keyButtonAction, !keyButtonAction.IsModified(), deviceClient,
                            (db) => deviceClient.GenerateKeyActionContextMenu_Fn(db, KeyboardActionTable.Fn.Name), true);
                        keyButton.IsDisableSelected = isDisableSelected;
                        key_button_lists.Add(keyButton);
                    }
                }
            };

            // Backing fields are set directly rather than through the setters, so construction
            // neither writes the profile nor raises notifications.
            _LightingEffect = Profile.LightingParam.GetEffect();
            _VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
            _Frequency = Profile.LightingParam.GetFrequency();
            // The bool argument differs from the one LightingEffect's setter passes; the two calls
            // are not interchangeable as written.
            _ColorPrimary = Profile.LightingParam.GetColor(_LightingEffect, true);
            _ColorAlt = Profile.LightingParam.GetColorAlt(_LightingEffect, true);

            LightingLayoutViewModel = new KeyLayoutViewModel_KB(buildLayout_KB, deviceClient.Device);
            // Built before the Fn layer, which reads its buttons by position.
            KeyChangeViewModel = new KeyLayoutViewModel_KB(buildLayoutAction_KB(null), deviceClient.Device);
            // Passes the builder itself, which reads KeyChangeViewModel when the Fn layout builds
            // its buttons.
            FunctionViewModel = new KeyLayoutViewModel_FN(buildLayoutAction_FN, deviceClient.Device);
            // Built last and with an empty layout type, so its buttons get a context-menu builder
            // while the key-change layout's buttons do not.
            KeyActionViewModel = new KeyLayoutViewModel_KB(buildLayoutAction_KB(string.Empty), deviceClient.Device);

            CommandColor = ReactiveCommand.Create(() =>
            {
                // The dialog is modal and seeded with the current colour. The colour is only
                // assigned, and so saved, when ShowDialog returns true; cancelling leaves the
                // profile untouched.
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
            CommandColorAlt = ReactiveCommand.Create(() =>
            {
                // Same as CommandColor, for the secondary colour.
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
            // The shared layout view clears the selected keys of the action layout from its static
            // button list.
            CommandCustomActionClearAll = LightingLayoutViewModel.ClearAllActionCommand;
            CommandCustomLightingClearAll = LightingLayoutViewModel.ClearAllCommand;
            CommandCustomActionFnClearAll = FunctionViewModel.ClearAllActionCommand;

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
            _LongSpace = Profile.GetLongSpace();
            // Always opens on the normal layer; the mode is not read from or written to the
            // profile.
            _KeyBoardMode = 1;

            // Skip(1) drops the value WhenAnyValue emits on subscription, so only later selection
            // changes are written. A null selection is ignored.
            this.WhenAnyValue(m => m.LightingLayoutViewModel.Selected).Skip(1).Subscribe(Selected =>
            {
                if (Selected != null)
                {
                    Profile.LightingParam.SetCustomLightingOfSelectedKey(Selected);
                    SaveProfileToDatabase();
                }
            });

            // The bus is shared by every profile of the device, so each handler acts only on
            // messages for this profile.
            var bus = Locator.Current.GetService<MessageBus>(deviceClient.Device.DevicePath);

            // Handlers run on the UI scheduler because they change bound state and call static
            // view code.
            bus.Listen<(IRoutableDeviceProfile, HashSet<ushort>)>("OnKeyPressedEvent")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    try
                    {
                        // Only key sets for this profile reach KeyPressed, and any exception
                        // thrown there is discarded.
                        if (param.Item1.Detail == this)
                        {
                            KeyPressed(param.Item2);
                        }
                    }
                    catch { }
                })
                .DisposeWith(Disposables);

            bus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[])>("ProfileChangeKeyAction")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.Item1.Detail != this)
                        return;
                    // Read before SetAction so they describe the key's action as it was before the
                    // change.
                    var scOff = param.Item2.CurrentAction.Name;
                    var scTo = param.Item3.Name;
                    var oldKey = KeyboardActionTable.GetKeyMatrixRaw(param.Item2.CurrentAction);
                    var keyIndexofScCode = Profile.KeyActions.SetAction(param.Item2, param.Item3, param.Item4);
                    // A negative index means the profile rejected the change; nothing is saved or
                    // redrawn.
                    if (keyIndexofScCode < 0)
                        return;

                    // A rapid-trigger key (code, 0x0E or 0x0F) that is remapped frees its slot and
                    // takes the profile-wide points again.
                    if (oldKey != null && oldKey.Length == 2 && (oldKey[1] == 0xE || oldKey[1] == 0xF))
                    {
                        // The record is keyed by the trigger-layout index of the key's default
                        // action. The freed slot is the first byte of the old code.
                        var keyIndex = US86LayoutTrigger.GetKeyMatrixRaw((KBBaseAction)param.Item2.DefaultAction);
                        CleanActionKey_Curr(keyIndex, oldKey[0]);
                        Profile.SetTriggerPoint1(keyIndex, TriggerPoint1);
                        Profile.SetResetPoint_Curr(keyIndex, ResetPoint);
                    }

                    SaveProfileToDatabase();
                    // Redraws the changed button from the old and new action names at the matrix
                    // index SetAction returned.
                    KeyLayoutButtonView_KB.KeyButton_Change_UI(scOff, scTo, keyIndexofScCode, DeviceClient.SupportedDeviceModule());

                    // Setting Fn on a key disables its Fn-layer entry; taking Fn off restores it.
                    if ((scTo == KeyboardActionTable.Fn.Name || scOff == KeyboardActionTable.Fn.Name) && scTo != scOff)
                    {
                        // Uses the normal-layer matrix index as the Fn list position, which
                        // assumes both lists share key order.
                        var fnButton = FunctionViewModel.KeyLayoutButtonViewModels_FN[keyIndexofScCode];
                        bool isDisableSelected = scTo == KeyboardActionTable.Fn.Name;
                        var trueTo = isDisableSelected ? KeyboardActionTable.DisableFn : fnButton.DeviceAction.DefaultAction;
                        // Sent to the bus with the same profile as Item1, so the Fn handler below
                        // accepts it and writes the Fn matrix.
                        bus.SendMessage((param.Item1, fnButton.DeviceAction, trueTo, param.Item4), "ProfileChangeKeyAction_Fn");
                        fnButton.IsDisableSelected = isDisableSelected;
                        if (!isDisableSelected)
                        {
                            // Only when Fn is taken off is the Fn button also deselected; setting
                            // Fn leaves its selection as it was.
                            fnButton.IsSelected = false;
                        }
                    }
                })
                .DisposeWith(Disposables);

            bus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[])>("ProfileChangeKeyAction_Fn")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.Item1.Detail != this)
                        return;
                    var scOff = param.Item2.CurrentAction.Name;
                    // The Fn change is applied to Profile.Fn_Matrix, which the Fn layout also
                    // reads when it rebuilds.
                    var keyIndex_Fn = Profile.KeyActions.SetAction_Fn(param.Item2, param.Item3, param.Item4, Profile.Fn_Matrix);
                    if (keyIndex_Fn < 0)
                        return;
                    SaveProfileToDatabase();
                    KeyLayoutButtonView_FN.KeyButton_Change_UI(scOff, param.Item3.Name, keyIndex_Fn, DeviceClient.SupportedDeviceModule());
                    // Runs after the save, so the saved packet and the state written here come
                    // from the same matrix.
                    Profile.WriteWriteActionPoint(Profile.Fn_Matrix);
                })
                .DisposeWith(Disposables);

            // From TriggerPointWindow: the key's rapid-trigger record, key set and points.
            bus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, int, byte[], byte[], byte[], byte[], byte[], byte[], bool, string, bool, string, bool, byte[])>("ProfileChangeKeyTrigger")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.Item1.Detail != this)
                        return;
                    byte scPos;
                    var actionName = param.Item2.CurrentAction.Name;
                    byte[] sc = KeyboardActionTable.GetKeyMatrixRaw(param.Item2.CurrentAction);
                    // A key already set to a trigger code keeps its slot, which is the first byte
                    // of that code.
                    if (sc[1] == 0xE || sc[1] == 0xF)
                    {
                        scPos = sc[0];
                    }
                    else
                    {
                        // Nothing set in the dialog: no slot is taken.
                        if (!param.Rest.Item3 && !param.Rest.Item5 && !param.Rest.Item7 && param.Item4.SequenceEqual(sc)
                            && new[] { param.Item5, param.Item6, param.Item7, param.Rest.Item1, param.Rest.Item2 }.All(k => k[0] == 0 && k[1] == 0))
                        {
                            return;
                        }
                        // A new slot number is drawn only for a key that is not yet a trigger key.
                        scPos = (byte)Profile.GetTriggerCode();
                    }

                    // Record: key, retrigger flag, default/event/hold keys, trigger enable and
                    // point, 0, reset enable and point, 0, 0.
                    var idx = 0;
                    // Reuses the key's existing record, else the first free one. The key index
                    // goes at record offset 0, the retrigger flag at 1, the six two-byte keys at 2
                    // to 13 and the trigger enable at 14.
                    GetKey_Curr_Index(ref idx, param.Item3);
                    Profile.Action_KeySet_Curr[idx] = (byte)param.Item3;
                    SetActionKey_Curr(ref idx, param.Rest.Item3 ? (byte)0x01 : (byte)0x00);
                    SetActionKey_Curr(ref idx, param.Item4);
                    SetActionKey_Curr(ref idx, param.Item5);
                    SetActionKey_Curr(ref idx, param.Item6);
                    SetActionKey_Curr(ref idx, param.Item7);
                    SetActionKey_Curr(ref idx, param.Rest.Item1);
                    SetActionKey_Curr(ref idx, param.Rest.Item2);
                    SetActionKey_Curr(ref idx, param.Rest.Item5 ? (byte)0x01 : (byte)0x00);
                    SetActionKey_Curr(ref idx, Profile.SetPointData(param.Rest.Item4));
                    SetActionKey_Curr(ref idx, Profile.SetPointData("0"));
                    SetActionKey_Curr(ref idx, param.Rest.Item7 ? (byte)0x01 : (byte)0x00);
                    SetActionKey_Curr(ref idx, Profile.SetPointData(param.Rest.Item6));
                    SetActionKey_Curr(ref idx, Profile.SetPointData("0"));
                    SetActionKey_Curr(ref idx, (byte)0x00);
                    // Called once the record is complete, after all its bytes are in place.
                    Profile.UpdateCurr_ChangeList();

                    // 0x0E with retrigger, 0x0F without.
                    IBareButtonAction action = KeyboardActionTable.GetKeyMatrixAction(new byte[] { scPos, param.Rest.Item3 ? (byte)0x0E : (byte)0x0F });
                    // The key's new action is the slot code, so SetAction stores a trigger code
                    // rather than a plain key.
                    var keyIndexofScCode = Profile.KeyActions.SetAction(param.Item2, action, param.Rest.Rest.Item1);
                    KeyLayoutButtonView_KB.KeyButton_Change_UI(actionName, action.Name, keyIndexofScCode, DeviceClient.SupportedDeviceModule());

                    byte[] keySet = new byte[12];
                    int n = 0;
                    // Packs the six key pairs in dialog order. For example, a default key {4, 0}
                    // with the rest empty gives 04 00 followed by ten zero bytes.
                    foreach (var k in new[] { param.Item4, param.Item5, param.Item6, param.Item7, param.Rest.Item1, param.Rest.Item2 })
                    {
                        keySet[n++] = k[0];
                        keySet[n++] = k[1];
                    }
                    Profile.SetKeyChange(scPos, keySet);

                    // A disabled trigger or reset point falls back to the profile-wide value held
                    // by TriggerPoint1 or ResetPoint.
                    Profile.SetTriggerPoint1(param.Item3, param.Rest.Item5 ? param.Rest.Item4 : TriggerPoint1);
                    Profile.SetResetPoint_Curr(param.Item3, param.Rest.Item7 ? param.Rest.Item6 : ResetPoint);
                    SaveProfileToDatabase();
                })
                .DisposeWith(Disposables);

            // From TriggerPointMultiple: the same points for each Ctrl-selected key.
            bus.Listen<(IRoutableDeviceProfile, IDeviceButtonAction, IBareButtonAction, byte[], string, string)>("ProfileChangeTriggerPoint")
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(param =>
                {
                    if (param.Item1.Detail != this)
                        return;
                    // Same record key as in ProfileChangeKeyAction: the trigger-layout index of
                    // the default action.
                    int keyIndex = US86LayoutTrigger.GetKeyMatrixRaw((KBBaseAction)param.Item2.DefaultAction);
                    string actionName = param.Item2.CurrentAction.Name;
                    byte[] sc = KeyboardActionTable.GetKeyMatrixRaw(param.Item2.CurrentAction);
                    byte[] shortcutEventKey = new byte[12];
                    byte scPos;
                    if (sc[1] == 0xE || sc[1] == 0xF)
                    {
                        scPos = sc[0];
                        // An existing trigger key keeps its slot and the 12-byte key set already
                        // stored for it.
                        shortcutEventKey = Profile.GetKeySet_Two(scPos);
                    }
                    else
                    {
                        scPos = (byte)Profile.GetTriggerCode();
                        // For a plain key the set holds only its own code in the first pair; the
                        // other five pairs stay zero.
                        shortcutEventKey[0] = sc[0];
                        shortcutEventKey[1] = sc[1];
                    }
                    // The retrigger state is kept: 0x0E stays 0x0E and anything else becomes 0x0F.
                    // A key that was not a trigger key therefore starts without retrigger.
                    byte suffix = sc[1] == 0xE ? (byte)0x0E : (byte)0x0F;

                    var idx = 0;
                    GetKey_Curr_Index(ref idx, keyIndex);
                    Profile.Action_KeySet_Curr[idx] = (byte)keyIndex;
                    Profile.Action_KeySet_Curr[idx + 1] = suffix == 0x0E ? (byte)0x01 : (byte)0x00;
                    // The 12 key bytes fill record offsets 2 to 13. Adding 13 leaves idx on offset
                    // 13, so the next write lands on 14 as in the single-key handler.
                    Array.Copy(shortcutEventKey, 0, Profile.Action_KeySet_Curr, idx + 2, 12);
                    idx += 13;
                    // Both enables are set to 1 here, so the given trigger and reset points always
                    // apply to every key handled.
                    SetActionKey_Curr(ref idx, (byte)0x01);
                    SetActionKey_Curr(ref idx, Profile.SetPointData(param.Item5));
                    SetActionKey_Curr(ref idx, Profile.SetPointData("0"));
                    SetActionKey_Curr(ref idx, (byte)0x01);
                    SetActionKey_Curr(ref idx, Profile.SetPointData(param.Item6));
                    SetActionKey_Curr(ref idx, Profile.SetPointData("0"));
                    SetActionKey_Curr(ref idx, (byte)0x00);
                    Profile.UpdateCurr_ChangeList();

                    IBareButtonAction action = KeyboardActionTable.GetKeyMatrixAction(new byte[] { scPos, suffix });
                    var keyIndexofScCode = Profile.KeyActions.SetAction(param.Item2, action, param.Item4);
                    // The key set is written again under the slot, unchanged for an existing
                    // trigger key.
                    Profile.SetKeyChange(scPos, shortcutEventKey);
                    KeyLayoutButtonView_KB.KeyButton_Change_UI(actionName, action.Name, keyIndexofScCode, DeviceClient.SupportedDeviceModule());
                    Profile.SetTriggerPoint1(keyIndex, param.Item5);
                    Profile.SetResetPoint_Curr(keyIndex, param.Item6);
                    SaveProfileToDatabase();
                })
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// {0x010C, 0} and {0x010C, 1} switch game mode off and on; 0x0C03 steps the brightness.
        /// </summary>
        protected void KeyPressed(HashSet<ushort> pressed)
        {
            // The pair must be exactly 0x010C plus 0 or 1; any third code in the set skips the
            // game-mode switch.
            if (pressed.Count == 2 && pressed.Contains(0x010C))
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

            // Checked on its own, so one key set can switch game mode and step brightness
            // together.
            if (pressed.Contains(0x0C03))
            {
                Profile.LightingParam.ToggleLightingBrightness();
                SaveProfileToDatabase();
            }
        }

        /// <summary>
        /// Shows the long space bar and hides the keys it covers (true), or the other way round.
        /// </summary>
        public void ButtonViewHiddenl(bool isHiddenl)
        {
            // The three normal-layer lists share the button type and are handled together; the Fn
            // list has its own type and gets its own loop.
            var buttons = KeyActionViewModel.KeyLayoutButtonViewModels_KB
                .Concat(KeyChangeViewModel.KeyLayoutButtonViewModels_KB)
                .Concat(LightingLayoutViewModel.KeyLayoutButtonViewModels_KB);
            foreach (var button in buttons.Where(b => SpaceKeys.Contains(b.OffsetIndex)))
            {
                // For example, isHiddenl true sets 77 to false and 76 and 78 to true; false
                // reverses all three.
                button.IsHiddenlSelected = button.OffsetIndex == LongSpaceKey ? !isHiddenl : isHiddenl;
            }
            foreach (var button in FunctionViewModel.KeyLayoutButtonViewModels_FN.Where(b => SpaceKeys.Contains(b.OffsetIndex)))
            {
                button.IsHiddenlSelected = button.OffsetIndex == LongSpaceKey ? !isHiddenl : isHiddenl;
            }
        }

        /// <summary>
        /// The 24-byte record of keyIndex, else the first empty one.
        /// </summary>
        private void GetKey_Curr_Index(ref int index, int keyIndex)
        {
            // Records start at every 24th byte and are identified by their first byte. For
            // example, with keys 5 and 9 at 0 and 24, key 9 gives 24, and a new key gives 48 if
            // byte 48 is zero.
            for (int i = 0; i < Profile.Action_KeySet_Curr.Length; i += 24)
            {
                if (Profile.Action_KeySet_Curr[i] == keyIndex)
                {
                    index = i;
                    return;
                }
            }
            // If neither pass matches, index keeps the value the caller passed in; both callers
            // start it at 0. A key index of 0 is also found by the first pass in any empty record.
            for (int i = 0; i < Profile.Action_KeySet_Curr.Length; i += 24)
            {
                if (Profile.Action_KeySet_Curr[i] == 0x0)
                {
                    index = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Writes after index, which ends on the last byte written.
        /// </summary>
        private void SetActionKey_Curr(ref int index, byte[] bytes)
        {
            // Pre-increment means the first byte goes one past the starting index. With index 14,
            // writing two bytes fills 15 and 16 and leaves index at 16.
            foreach (var b in bytes)
            {
                Profile.Action_KeySet_Curr[++index] = b;
            }
        }

        private void SetActionKey_Curr(ref int index, byte mbyte)
        {
            Profile.Action_KeySet_Curr[++index] = mbyte;
        }

        private void CleanActionKey_Curr(int keyIndex, int codeIndex)
        {
            // Every record whose first byte is keyIndex is cleared, not only the first one.
            for (int i = 0; i < Profile.Action_KeySet_Curr.Length; i += 24)
            {
                if (Profile.Action_KeySet_Curr[i] == keyIndex)
                {
                    Array.Clear(Profile.Action_KeySet_Curr, i, 24);
                }
            }
            // The slot's 12-byte key set is reset to zeros as well, so both the record and the set
            // are freed.
            Profile.SetAction_KeyCode_All(codeIndex, new byte[12]);
        }

        /// <summary>
        /// Byte offset of the nth pair (keyData1, keyData2) in a 320-byte matrix, or -1.
        /// </summary>
        public static int GetKeyOffset(byte[] mMatrix, byte keyData1, byte keyData2, int nth)
        {
            // The loop steps by two, so only pair-aligned matches count and mMatrix must hold at
            // least 320 bytes.
            for (int offset = 0; offset < 320; offset += 2)
            {
                // nth is decremented only when a pair matches. nth 1 returns the first match, nth
                // 2 the second; an nth of 0 or less never reaches zero and gives −1.
                if (mMatrix[offset] == keyData1 && mMatrix[offset + 1] == keyData2 && --nth == 0)
                {
                    return offset;
                }
            }
            return -1;
        }
    }
}

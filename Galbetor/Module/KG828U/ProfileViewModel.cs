/*
 * Backs the profile editing screen for one device: it parses a stored raw profile packet into a
 * Protocol.Profile and exposes lighting effect, colors, frequency and game-mode key-disable flags
 * as bindable properties. It also builds two key layout grids, one for lighting and one for key
 * actions. Each editing setter follows the same path: write the value into Profile, re-serialize
 * the whole profile into ProfileRaw through SaveProfileToDatabase, then raise the change
 * notification. The constructor fills backing fields straight from Profile, so loading raises no
 * notifications and triggers no saves. Message bus subscriptions for key presses and key-action
 * changes are filtered to this instance, run on the main thread and end with Disposables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;

using ReactiveUI;

using NLog;

using Splat;

using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG828U.Protocol;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Navigation;
using System.IO;

namespace Galbetor.Module.KG828U
{
    public class ProfileViewModel : BaseProfileViewModel< DeviceClient >
    {

        #region Component
        /// <summary>
        /// Parsed model of the profile; every setter mutates it, and SaveProfileToDatabase turns it
        /// back into bytes.
        /// </summary>
        public Protocol.Profile Profile { get; }

        /// <summary>
        /// Stored record; its ProfileRawPacket is read once by the constructor and replaced on
        /// every save.
        /// </summary>
        public ProfileRaw ProfileRaw { get; }

        /// <summary>
        /// The constructor reads only its DevicePath, to set _IsBootloader.
        /// </summary>
        public PrimitiveDevice Device_Path { get; }
        #endregion
        /// <summary>
        /// Grid built by BuildLightingLayout; changes to its Selected value are written into the
        /// profile's custom lighting.
        /// </summary>
        public KeyLayoutViewModel_KB LightingLayoutViewModel;

        /// <summary>
        /// Grid built by BuildKeyActionLayout from the profile's key matrix.
        /// </summary>
        public KeyLayoutViewModel_KB KeyActionViewModel;

        protected IDisposable KeyEvent;

        #region Lighting
        /// <summary>
        /// Backing fields are assigned directly in the constructor and in the LightingEffect setter
        /// to avoid the side effects of the public setters.
        /// </summary>
        private Color _ColorPrimary;
        private Color _ColorAlt;
        private Int32 _LightingEffect;
        private Visibility _VisibilityColor;
        private Visibility _VisibilityColorAlt;
        private Visibility _VisibilityFrequency;
        private Visibility _VisibilityLayout;
        /// <summary>
        /// The setter writes the color into the slot of the current _LightingEffect and saves
        /// before the equality check. Assigning the same color still rewrites and saves the profile
        /// and only skips the notification.
        /// </summary>
        public Color ColorPrimary
        {
            get => _ColorPrimary;
            set {
                Profile.LightingParam.SetPrimaryColor( _LightingEffect, value );
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged( ref _ColorPrimary, value );
            }
        }
        /// <summary>
        /// Same order as ColorPrimary, but for the auxiliary color slot of the current effect.
        /// </summary>
        public Color ColorAlt
        {
            get => _ColorAlt;
            set {
                Profile.LightingParam.SetAuxColor( _LightingEffect, value );
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged( ref _ColorAlt, value );
            }
        }
        /// <summary>
        /// Switching effect reloads both colors for the new effect into the backing fields and
        /// passes them to SetLightingEffect together with the effect. The visibilities are then
        /// recomputed from the new effect, and ColorPrimary and ColorAlt are raised by hand because
        /// their fields changed without notification. _LightingEffect is assigned last, after
        /// Profile has already been switched and saved.
        /// </summary>
        public Int32 LightingEffect
        {
            get => _LightingEffect;
            set {
                // Has to be here, because the color picker will override the default setup
                _ColorPrimary = Profile.LightingParam.GetColor( value, false );
                _ColorAlt = Profile.LightingParam.GetColorAlt( value, false );
                // when ColorPrimary or ColorAlt is not change
                // it will not effect the profile in device
                Profile.LightingParam.SetLightingEffect( value, _ColorPrimary, _ColorAlt );
                this.SaveProfileToDatabase();

                VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
                VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
                this.RaisePropertyChanged( nameof( ColorPrimary ) );
                this.RaisePropertyChanged( nameof( ColorAlt ) );

                this.RaiseAndSetIfChanged( ref _LightingEffect, value );
            }
        }
        /// <summary>
        /// Each visibility is Visible when LightingParam reports the matching option as enabled for
        /// the current effect, and Collapsed otherwise.
        /// </summary>
        public Visibility VisibilityColor
        {
            get => _VisibilityColor;
            set => this.RaiseAndSetIfChanged( ref _VisibilityColor, value );
        }
        public Visibility VisibilityColorAlt
        {
            get => _VisibilityColorAlt;
            set => this.RaiseAndSetIfChanged( ref _VisibilityColorAlt, value );
        }
        public Visibility VisibilityFrequency
        {
            get => _VisibilityFrequency;
            set => this.RaiseAndSetIfChanged( ref _VisibilityFrequency, value );
        }
        public Visibility VisibilityLayout
        {
            get => _VisibilityLayout;
            set => this.RaiseAndSetIfChanged( ref _VisibilityLayout, value );
        }

        /// <summary>
        /// Opens a color picker for the primary color; created in the constructor.
        /// </summary>
        public readonly ReactiveCommand< Unit, Unit > CommandColor;

        public readonly ReactiveCommand< Unit, Unit > CommandColorAlt;

        /// <summary>
        /// Both commands are taken from LightingLayoutViewModel, including the one named for
        /// actions.
        /// </summary>
        public readonly ReactiveCommand< Unit, Unit > CommandCustomActionClearAll;
        public readonly ReactiveCommand< Unit, Unit > CommandCustomLightingClearAll;

        #endregion

        #region Frequency

        /// <summary>
        /// Rebuilds the full raw packet from Profile and passes it to ProfileRaw.Updata. Every
        /// mutation calls this, so after a setter returns the stored packet matches Profile.
        /// </summary>
        protected void SaveProfileToDatabase()
        {
            ProfileRaw.ProfileRawPacket = Profile.GetRawPacket();
            ProfileRaw.Updata();
        }
        private Int32 _Frequency;
        /// <summary>
        /// Writes the frequency into LightingParam and saves, even when the value is unchanged.
        /// </summary>
        public Int32 Frequency
        {
            get => _Frequency;
            set {
                Profile.LightingParam.SetFrequency( value );
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged( ref _Frequency, value );
            }
        }

        #endregion

        //
        // Windows Key Disable
        //

        #region WinDisable

        private Boolean _DisableWin;
        /// <summary>
        /// The nine flags mirror the game-mode disable bits read from Profile in the constructor.
        /// </summary>
        private Boolean _DisableShiftTab;
        private Boolean _DisableAltTab;
        private Boolean _DisableAltF4;
        private Boolean _DisableEJ;
        private Boolean _DisableChange;
        private Boolean _DisableNotChange;
        private Boolean _DisableCapsLock;
        private Boolean _DisableROMA;
        /// <summary>
        /// Each Disable setter calls the matching Profile.SetGameModeDisable method and then saves,
        /// following the same pattern as the lighting setters.
        /// </summary>
        public Boolean DisableWin
        {
            get => _DisableWin;
            set {
                Profile.SetGameModeDisableWin( value );
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged( ref _DisableWin, value );
            }
        }
        public Boolean DisableShiftTab
        {
            get => _DisableShiftTab;
            set {
                Profile.SetGameModeDisableShiftTab( value );
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged( ref _DisableShiftTab, value );
            }
        }
        public Boolean DisableAltTab
        {
            get => _DisableAltTab;
            set {
                Profile.SetGameModeDisableAltTab( value );
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged( ref _DisableAltTab, value );
            }
        }
        public Boolean DisableAltF4
        {
            get => _DisableAltF4;
            set {
                Profile.SetGameModeDisableAltF4( value );
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged( ref _DisableAltF4, value );
            }
        }
        public Boolean DisableEJ
        {
            get => _DisableEJ;
            set {
                Profile.SetGameModeDisableEJ( value );
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged( ref _DisableEJ, value );
            }
        }
        public Boolean DisableChange
        {
            get => _DisableChange;
            set {
                Profile.SetGameModeDisableChange( value );
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged( ref _DisableChange, value );
            }
        }
        public Boolean DisableNotChange
        {
            get => _DisableNotChange;
            set {
                Profile.SetGameModeDisableNotChange( value );
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged( ref _DisableNotChange, value );
            }
        }
        public Boolean DisableCapsLock
        {
            get => _DisableCapsLock;
            set {
                Profile.SetGameModeDisableCapsLock( value );
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged( ref _DisableCapsLock, value );
            }
        }
        public Boolean DisableROMA
        {
            get => _DisableROMA;
            set {
                Profile.SetGameModeDisableROMA( value );
                this.SaveProfileToDatabase();
                this.RaiseAndSetIfChanged( ref _DisableROMA, value );
            }
        }
        #endregion

        #region Bootloader
        private Boolean _IsBootloader;
        /// <summary>
        /// True when the device path contains the VID/PID substring checked in the constructor.
        /// </summary>
        public Boolean IsBootloader
        {
            get => _IsBootloader;
            set {
            }
        }
        #endregion

        public delegate void Fw_Msg_Event();
        public event Fw_Msg_Event Fw_Msg;
        /// <summary>
        /// Shared logger, used for layout build traces and key event messages.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Order matters here: Profile must be parsed before anything reads LightingParam or the
        /// game-mode flags, and LightingLayoutViewModel must exist before its clear commands are
        /// copied.
        /// </summary>
        public ProfileViewModel( ProfileRaw profile_raw, DeviceClient deviceClient, PrimitiveDevice device )
            : base( deviceClient )
        {
            Device_Path = device;
            ProfileRaw = profile_raw;
            ProfileName = profile_raw.ProfileName;
            // Profile reads its fields sequentially from a BinaryReader over the stored packet
            // bytes.
            Profile = new Protocol.Profile( deviceClient, new BinaryReader( new MemoryStream( profile_raw.ProfileRawPacket ) ) );
            // Plain case-sensitive substring match on the device path string.
            this._IsBootloader = device.DevicePath.ToString().Contains( "vid_056e&pid_10b3" );

            //
            // Lighting
            //

            Action< IList< KeyLayoutButtonViewModel_KB > > BuildLightingLayout = ( key_button_lists ) =>
            {
                // Clears the list, then walks the logical layout in order. For each location it
                // looks up the device key with the same Offset. Locations without a device key are
                // skipped, and only rectangle locations produce a button.
                Logger.Trace( "Build layout" );

                ISet< KeyPosition > keyPositionsInDevice = KG828UExtra.GetDeviceMatrixOfLighting( deviceClient.Device );
                IList< IKeyLayoutLocation > keyboardLayout = KG828UExtra.GetLogicLayout( deviceClient.Device );
                // List of scancode byte arrays that have custom lighting.
                var CustomLighting = Profile.LightingParam.GetCustomLightingOfSelectedKey();

                key_button_lists.Clear();
                foreach ( var location in keyboardLayout )
                {
                    Logger.Trace( "Add key: location({0})", location.Offset );

                    // Linear search of the set for each location.
                    var key = keyPositionsInDevice.FirstOrDefault( ( x ) => x.Offset == location.Offset );

                    if ( key != null )
                    {
                        Boolean IsCustomize = false;
                        // A key is marked customized when any custom lighting entry equals its
                        // scancode byte by byte. For example, scancode {0x04} with an entry {0x04}
                        // gives true. Keys whose action is not a KBBaseAction are never marked.
                        if( CustomLighting.Count( ( x ) => {
                            return key.KeyAction is KBBaseAction && ( (KBBaseAction)key.KeyAction ).Scancode.SequenceEqual( x );
                        } ) > 0 )
                        {
                            IsCustomize = true;
                        }

                        // The device's own action is used as both the default and the current
                        // action, because this grid only edits lighting.
                        var device_lighting = new DeviceButtonAction( key.Offset, key.KeyAction, key.KeyAction );


                        if ( location is KeyLayoutRectLocation rectLocation )
                        {
                            var btn = new KeyLayoutButtonViewModel_KB( rectLocation, device_lighting, IsCustomize, deviceClient, null, false, true, null );

                            key_button_lists.Add( btn );
                        }

                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }
                Logger.Trace( "build layout finshed!" );
            };

            #region Lighting - Initial Effect
            // Initial values go into the backing fields rather than through the setters, which
            // would save the profile and raise notifications.
            _LightingEffect = Profile.LightingParam.GetEffect();
            _VisibilityColor = Profile.LightingParam.IsColorEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityColorAlt = Profile.LightingParam.IsColorAltEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityFrequency = Profile.LightingParam.IsFrequencyEnable() ? Visibility.Visible : Visibility.Collapsed;
            _VisibilityLayout = Profile.LightingParam.IsLayoutEnable() ? Visibility.Visible : Visibility.Collapsed;
            _Frequency = Profile.LightingParam.GetFrequency();
            #endregion
            #region Lighting - Key Layout Init
            // The layout view model receives the build delegate and runs it to fill its buttons.
            LightingLayoutViewModel =  new KeyLayoutViewModel_KB( BuildLightingLayout, deviceClient.Device ) ;
            #endregion
            #region Lighting - Button click events
            // The dialog starts at the current color. The setter runs, writing and saving, only
            // when ShowDialog returns true; false or null leaves the profile untouched.
            CommandColor = ReactiveCommand.Create( () =>
            {
                var viewModel = new ColorPickDialogView( CurrentDeviceClient.Disposables ) {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = ColorPrimary,
                };
                if ( viewModel.ShowDialog() == true )
                    ColorPrimary = viewModel.SelectedColor;
            } );
            CommandColorAlt = ReactiveCommand.Create( () =>
            {
                var viewModel = new ColorPickDialogView( CurrentDeviceClient.Disposables ) {
                    Owner = Application.Current.MainWindow,
                    SelectedColor = ColorAlt,
                };
                if ( viewModel.ShowDialog() == true )
                    ColorAlt = viewModel.SelectedColor;
            } );
            #endregion

            // Initial colors are read with the flag set to true, whereas the LightingEffect setter
            // passes false.
            _ColorPrimary = Profile.LightingParam.GetColor( _LightingEffect, true );
            _ColorAlt = Profile.LightingParam.GetColorAlt( _LightingEffect, true );

            CommandCustomActionClearAll = LightingLayoutViewModel.ClearAllActionCommand;
            CommandCustomLightingClearAll  = LightingLayoutViewModel.ClearAllCommand;

            
            //
            // Key Action
            //
            Action< IList< KeyLayoutButtonViewModel_KB > > BuildKeyActionLayout = ( key_button_lists ) =>
            {
                // Same walk as the lighting layout, but each device key is paired with the
                // profile's key matrix entry whose DefaultAction equals the device key's action.
                // Both must be KBBaseAction for a match.
                Logger.Trace( "Build layout" );

                ISet< KeyPosition > keyPositionsInDevice = KG828UExtra.GetDeviceMatrixOfAction( deviceClient.Device );
                IList< IKeyLayoutLocation > keyboardLayout = KG828UExtra.GetLogicLayout( deviceClient.Device );

                key_button_lists.Clear();
                var KeyActionList = Profile.KeyActions.GetKeyMatrix();
                foreach ( var location in keyboardLayout )
                {
                    Logger.Trace( "Add key: location({0})", location.Offset );

                    var key = keyPositionsInDevice.FirstOrDefault( ( x ) => x.Offset == location.Offset );

                    if ( key != null )
                    {
                        // FirstOrDefault returns the first matrix entry with an equal default
                        // action.
                        var device_button = KeyActionList.FirstOrDefault( ( x ) =>
                            x.DefaultAction is KBBaseAction && key.KeyAction is KBBaseAction
                            && ((KBBaseAction)x.DefaultAction).Equals( (KBBaseAction)key.KeyAction )
                        );

                        if ( location is KeyLayoutRectLocation rectLocation )
                        {
                            // The flag argument is the negation of IsModified. The delegate builds
                            // a context menu for a button through the device client.
                            var btn = new KeyLayoutButtonViewModel_KB( rectLocation, device_button,
                                !device_button.IsModified(), deviceClient,
                                db => deviceClient.GenerateKeyActionContextMenu( db ), true, true, null );
                            key_button_lists.Add( btn );
                        }

                        Logger.Trace("Add key: Off = {0} DOff = {2}: Sc={1}", location.Offset, key.KeyAction.Name, key.Offset);
                    }
                }

                Logger.Trace("build layout finshed!");
            };
            
            // Built after the lighting grid; both read the same logical layout from the device.
            KeyActionViewModel =  new KeyLayoutViewModel_KB( BuildKeyActionLayout, deviceClient.Device ) ;

            #region widget state init
            // The game-mode flags are read without their setters, so construction writes nothing.
            _DisableWin        = Profile.GetGameModeDisableWin();
            _DisableShiftTab   = Profile.GetGameModeDisableShiftTab();
            _DisableAltTab     = Profile.GetGameModeDisableAltTab();
            _DisableAltF4      = Profile.GetGameModeDisableAltF4();
            _DisableEJ         = Profile.GetGameModeDisableEJ();
            _DisableChange     = Profile.GetGameModeDisableChange();
            _DisableNotChange  = Profile.GetGameModeDisableNotChange();
            _DisableCapsLock   = Profile.GetGameModeDisableCapsLock();
            _DisableROMA       = Profile.GetGameModeDisableROMA();
            #endregion

            // WhenAnyValue emits the current value on subscribe, and Skip(1) drops that first
            // emission so construction does not write the profile. Null selections are ignored.
            this.WhenAnyValue( m => m.LightingLayoutViewModel.Selected ).Skip( 1 ).Subscribe( ( Selected ) => {
                if ( Selected != null )
                {
                    Logger.Trace( "Lighting Selected Changed!!"  );
                    Profile.LightingParam.SetCustomLightingOfSelectedKey(Selected);
                    this.SaveProfileToDatabase();
                }
            } );

            // The message bus is resolved from Splat using the device path as its contract, so
            // only events for this device arrive.
            var bus = Locator.Current.GetService< MessageBus >(deviceClient.Device.DevicePath);
            // Key press sets published for any profile are marshalled to the UI thread and handled
            // only when the route's Detail is this instance. Any exception from the handler is
            // caught and dropped.
            bus.Listen< ValueTuple< IRoutableDeviceProfile, HashSet< ushort > > >( "OnKeyPressedEvent" )
                .ObserveOn( RxApp.MainThreadScheduler )
                .Subscribe( param => {
                    try
                    {
                        if ( ( param.Item1.Detail as ProfileViewModel ) == this )
                        {
                            this.KeyPressed( param.Item2 );
                        }
                    }
                    catch {}
                })
                .DisposeWith( this.Disposables );

            // Payload: the target profile route, the button being changed, the new action and
            // extra bytes passed on to SetAction.
            bus.Listen< ValueTuple<
                        IRoutableDeviceProfile,
                        IDeviceButtonAction,
                        IBareButtonAction,
                        byte[] > >( "ProfileChangeKeyAction" )
                .ObserveOn( RxApp.MainThreadScheduler )
                .Subscribe( param => {
                    if ( ( param.Item1.Detail as ProfileViewModel ) == this )
                    {
                        Logger.Trace( "ChangeKeyAction in {2}: {0} to {1}", param.Item2.DefaultAction.Name, param.Item3.Name, param.Item1.ProfileName );

                        // The current action name is captured before SetAction runs, so the UI
                        // update receives the name from before the change.
                        var @org_action = param.Item2.CurrentAction.Name;
                        var @org_default = param.Item2.DefaultAction.Name;
                        var @new_action = param.Item3.Name;
                        var @new_details = ((KBBaseAction)param.Item2.CurrentAction).Scancode;
                        // SetAction returns the offset of the changed key. Once the profile has
                        // been saved, that offset, the old and new action names and the device
                        // module are passed to the static UI update.
                        var @offset = Profile.KeyActions.SetAction( param.Item2, param.Item3, param.Item4);
                        this.SaveProfileToDatabase();
                        var @device = DeviceClient.SupportedDeviceModule();
                        KeyLayoutButtonView_KB.KeyButton_Change_UI(@org_action, @new_action, @offset, @device);
                    }
                })
                .DisposeWith( this.Disposables );
        }

        /// <summary>
        /// The game-mode branch needs exactly two pressed codes, one of them 0x00. For example,
        /// {0x00, 0x224} disables game mode and saves, {0x00, 0x225} enables it, and {0x00, 0x224,
        /// 0x225} does neither because the count is three.
        /// </summary>
        protected void KeyPressed( HashSet< UInt16 > pressed )
        {
            Logger.Debug( "key event / pressed: {0}", string.Join( ",", pressed ) );
            if ( pressed.Count == 2 && pressed.Contains( 0x00 ) )
            {
                if ( pressed.Contains( 0x224 ) )
                {
                    Profile.SetGameModeEnable( false );
                    this.SaveProfileToDatabase();
                }
                else if ( pressed.Contains( 0x225 ) )
                {
                    Profile.SetGameModeEnable( true );
                    this.SaveProfileToDatabase();
                }
            }

            // Checked separately from the count rule, so 0xc03 toggles brightness even when other
            // codes are pressed along with it. The new level is saved and then logged.
            if ( pressed.Contains( 0xc03 ) )
            {
                Profile.LightingParam.ToggleLightingBrightness();
                this.SaveProfileToDatabase();
                Logger.Debug( "Current brightness: {0}", Profile.LightingParam.GetBrightness() );
            }
        }
    }
}

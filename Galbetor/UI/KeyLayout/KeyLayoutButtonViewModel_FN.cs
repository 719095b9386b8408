/*
 * Builds the view model for one key button in a key layout. The constructor takes the key's
 * position from its layout location. It builds a rounded border geometry on the UI dispatcher and
 * sets the display name from the device action's current action. When asked, it subscribes to
 * action changes, renames and the client's context-menu change stream, so the name and the
 * selection state stay in step. Selection is derived as "the action is not modified". Mouse enter
 * and leave only toggle the highlight of an optional indicator.
 */
using CustomRoundedCornersPolygon;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Service;
using Galbetor.UI.Indicator;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using DynamicData;
using NLog;
using ReactiveUI;
using System;
using System.Collections;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Galbetor.UI.KeyLayout {
    public class KeyLayoutButtonViewModel_FN : ReactiveObject {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        #region UI Control Properties

        private BitmapImage _ImageSource;
        private bool _IsSelected;
        private bool _IsCtrlSelected;
        private bool _IsVolumeSelected;
        private bool _IsHiddenSelected;
        private bool _IsDisableSelected;
        private string _KeyName;
        private string _ToolTip;
        private string _ImageURL;

        public BitmapImage ImageSource {
            get => _ImageSource;
            set => this.RaiseAndSetIfChanged(ref this._ImageSource, value);
        }
        public bool IsSelected {
            get => _IsSelected;
            set => this.RaiseAndSetIfChanged(ref this._IsSelected, value);
        }
        public bool IsCtrlSelected {
            get => _IsCtrlSelected;
            set => this.RaiseAndSetIfChanged(ref this._IsCtrlSelected, value);
        }
        public bool IsVolumeSelected {
            get => _IsVolumeSelected;
            set => this.RaiseAndSetIfChanged(ref this._IsVolumeSelected, value);
        }
        public bool IsHiddenlSelected {
            get => _IsHiddenSelected;
            set => this.RaiseAndSetIfChanged(ref this._IsHiddenSelected, value);
        }
        /// <summary>
        /// The layout view reads this flag in its ClearAllActionCommand handler and skips keys
        /// where it is true when sending default actions.
        /// </summary>
        public bool IsDisableSelected {
            get => _IsDisableSelected;
            set => this.RaiseAndSetIfChanged(ref this._IsDisableSelected, value);
        }
        public string KeyName {
            get => _KeyName;
            set => this.RaiseAndSetIfChanged(ref this._KeyName, value);
        }
        public string ToolTip {
            get => _ToolTip;
            set => this.RaiseAndSetIfChanged(ref this._ToolTip, value);
        }
        public string ImageURL {
            get => _ImageURL;
            set => this.RaiseAndSetIfChanged(ref this._ImageURL, value);
        }
        public Visibility MenuMouseVisibility {
            get;
        }
        public int OffsetIndex {
            get;
        }
        /// <summary>
        /// Set only when the location is a path or rect location; otherwise it keeps the default
        /// Rect. The layout view uses it for the canvas size and place.
        /// </summary>
        public Rect Position {
            get;
        }
        /// <summary>
        /// The layout view hands this geometry to the key button as its DataContext.
        /// </summary>
        public Geometry BorderPath { get; protected set; } = null;
        #endregion

        #region Public Fields
        public readonly PrimitiveDevice Device;
        /// <summary>
        /// A public mutable field; the context-menu closure reads it at call time, so reassigning
        /// it retargets the menu.
        /// </summary>
        public IDeviceButtonAction DeviceAction;
        public IKeyLayoutLocation Location {
            get;
        }
        public ReactiveUI.ReactiveCommand<Unit, Unit> CommandRestoreKeyAction;
        #endregion

        #region Protected Fields
        protected Galbetor.UI.Indicator.CircularIndicatorViewModel indicatorView;
        protected IDeviceProfileModelKeyboardMouseClient DeviceClient;
        protected Func<IEnumerable> ContextMenuGenerator;
        #endregion

        /// <summary>
        /// The layout view sets this to true while it changes IsSelected itself, so that its own
        /// IsSelected subscription does not rebuild the selection again.
        /// </summary>
        public bool InTranscation {
            get;
            set;
        }

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="location">一個定義了如何建構UI元件的物件，依種類來有不同的實作定義這個介面</param>
        /// <param name="deviceButtonAction">此UI對應於設備行為功能</param>
        /// <param name="select">預設一開始是否為選定狀態</param>
        public KeyLayoutButtonViewModel_FN(IKeyLayoutLocation location, IDeviceButtonAction deviceButtonAction, bool select, IDeviceProfileModelKeyboardMouseClient device, Func<IDeviceButtonAction, IEnumerable> contextMenuGenerator, bool ObserveActionChange, bool ObserveSelectChange = true, CircularIndicatorViewModel indicatorView = null) {
            // Written to the backing field, so no PropertyChanged is raised during construction.
            _IsSelected = select;
            DeviceClient = device;
            // device is dereferenced here, so a null device client throws before anything else is
            // set up.
            Device = device.Device;
            DeviceAction = deviceButtonAction;
            Location = location;
            // Wraps the caller's generator so each call passes the DeviceAction current at that
            // moment; a null generator makes the menu null.
            ContextMenuGenerator = () => {
                return contextMenuGenerator?.Invoke(DeviceAction);
            };
            InTranscation = false;
            this.indicatorView = indicatorView;
            OffsetIndex = location.Offset;
            if (location is KeyLayoutPathLocation pLocation) {
                Position = pLocation.Location;
                BorderPath = pLocation.BorderPath;
            } else if (location is KeyLayoutRectLocation rectlocation) {
                Position = rectlocation.Location;
                // The listed device-path and offset pairs get a notched outline; every other
                // rect-located key gets a plain rounded rectangle.
                if ((Device.DevicePath.Contains("pid_10c1") && OffsetIndex == 56)
                    || (Device.DevicePath.Contains("pid_10bd") && OffsetIndex == 43)
                    || (Device.DevicePath.Contains("pid_10c6") && OffsetIndex == 56)
                    || (Device.DevicePath.Contains("pid_10c8") && OffsetIndex == 42)
                    || (Device.DevicePath.Contains("pid_10cc") && OffsetIndex == 42)) {
                    double douW = 28.5;
                    double douH = 10;
                    if (Device.DevicePath.Contains("pid_10bd") || Device.DevicePath.Contains("pid_10c1") || Device.DevicePath.Contains("pid_10c6") || Device.DevicePath.Contains("pid_10c8") || Device.DevicePath.Contains("pid_10cc")) {
                        douW = 35.5;
                        douH = 19;
                    }

                    // Dispatcher.Invoke runs synchronously on the UI thread, where the polygon
                    // shape must be created, so BorderPath is set before the constructor goes on.
                    // It needs Application.Current to be non-null.
                    Application.Current.Dispatcher.Invoke(() => {
                        // Points are (x, y): down the left edge to y = douW, right to x = douH,
                        // then down to the bottom. This cuts a strip douH wide from the lower-left
                        // corner; with 35.5 and 19 the strip is 19 wide and starts at y 35.5.
                        PointCollection coords = new PointCollection {
                        new Point(0, 0),
                        new Point(0, douW),
                        new Point(douH, douW),
                        new Point(douH, Position.Height),
                        new Point(Position.Width, Position.Height),
                        new Point(Position.Width, 0)
                    };
                        CustomRoundedCornersPolygon.RoundedCornersPolygon borderPolygon = new RoundedCornersPolygon() {
                            Points = coords,
                            ArcRoundness = 3d,
                            IsClosed = true,
                        };
                        BorderPath = borderPolygon.Data;
                    });
                } else {
                    // A four-corner outline the size of the key, rounded by the same ArcRoundness
                    // of 3.
                    Application.Current.Dispatcher.Invoke(() => {
                        PointCollection coords = new PointCollection {
                        new Point(0, 0),
                        new Point(0, Position.Height),
                        new Point(Position.Width, Position.Height),
                        new Point(Position.Width, 0)
                        };

                        RoundedCornersPolygon borderPolygon = new RoundedCornersPolygon() {
                            Points = coords,
                            ArcRoundness = 3d,
                            IsClosed = true,
                        };
                        BorderPath = borderPolygon.Data;
                    });
                }

            }
            // BorderPath has a plain protected setter with no notification, so bindings are told
            // here once the geometry is known.
            this.RaisePropertyChanged(nameof(BorderPath));

            // initial action naming
            if (DeviceAction.CurrentAction != null) {
                _KeyName = DeviceAction.CurrentAction.Name;
            } else {
                _KeyName = "";
            }

            // Skip(1) in each subscription drops the value WhenAnyValue emits on subscribing,
            // because the name was already set above. When ObserveSelectChange is true, selection
            // is recomputed as not IsModified.
            if (ObserveActionChange) {
                DeviceAction.WhenAnyValue(x => x.CurrentAction).Skip(1).Subscribe(x => {
                    KeyName = x.Name;
                    if (ObserveSelectChange) {
                        IsSelected = !DeviceAction.IsModified();
                    }
                });

                // Catches renames of the same action object, which the CurrentAction subscription
                // above would not see.
                DeviceAction.WhenAnyValue(x => x.CurrentAction.Name).Skip(1).Subscribe(x => {
                    KeyName = x;
                    if (ObserveSelectChange) {
                        IsSelected = !DeviceAction.IsModified();
                    }
                });
                // On every context-menu change, macro actions get their name refreshed from their
                // manager, even if CurrentAction itself did not change.
                device.KeyActionContextMenuChangeObservable.Subscribe(_ => {
                    if (DeviceAction.CurrentAction is MacroAction ma) {
                        KeyName = ma.Manager.RefreshName(ma);
                    }
                    if (ObserveSelectChange) {
                        IsSelected = !DeviceAction.IsModified();
                    }
                });
            }
        }


        /// <summary>
        /// bk must be a KBBaseAction or the cast throws. The method returns true only for a
        /// scancode of at least two bytes whose first byte is 7 or 8 and second byte is 6, when
        /// isSelected is false. For example, {7,6} with false gives true, {7,6} with true gives
        /// false, and {7} gives false. It does not touch IsVolumeSelected.
        /// </summary>
        public bool SetVolumelSelected(IBareButtonAction bk, bool isSelected) {
            byte[] scancode = ((KBBaseAction)bk).Scancode;

            bool isVolumeSelected = false;
            if (scancode == null || scancode.Length < 2) {
                return isVolumeSelected;
            }
            if (scancode[0] == 7 || scancode[0] == 8) {
                if (scancode[1] == 6) {
                    isVolumeSelected = !isSelected;
                }
            }
            return isVolumeSelected;
        }
        /// <summary>
        /// ContextMenuGenerator is always set by the constructor, so this returns null only when
        /// the caller passed no generator.
        /// </summary>
        public IEnumerable DynamicGenerateKeyActionContextMenu_Fn() {
            return ContextMenuGenerator?.Invoke();
        }




        /// <summary>
        /// Both mouse handlers do nothing when no indicator was given.
        /// </summary>
        public void KeyButton_MouseEnter() {
            if (indicatorView != null) {
                indicatorView.IsHighlight = true;
            }
        }

        public void KeyButton_MouseLeave() {
            if (indicatorView != null) {
                indicatorView.IsHighlight = false;
            }
        }

    }
}

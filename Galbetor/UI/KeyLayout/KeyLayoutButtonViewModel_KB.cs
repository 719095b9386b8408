/*
 * Holds the bindable state of one key on a keyboard layout view: its label, selection flags,
 * tooltip, image, rectangle and outline geometry. The constructor derives Position and BorderPath
 * from the location type, building a rounded outline on the UI dispatcher for rectangular keys,
 * with a notched shape for an Enter key on listed devices. When asked to observe action changes,
 * it subscribes to the action and to the client's context-menu notifications so KeyName and
 * IsSelected follow later edits. Menu items and highlighting are delegated to the callback and
 * indicator view passed in.
 */
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Service;
using Galbetor.UI.Indicator;
using Galbetor.UI.KeyAction;
using NLog;
using ReactiveUI;
using System;
using System.Collections;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Galbetor.UI.KeyLayout
{
    public class KeyLayoutButtonViewModel_KB : ReactiveObject
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each bindable property stores into its backing field through RaiseAndSetIfChanged, which
        /// notifies bindings only when the new value differs from the old one.
        /// </summary>
        private BitmapImage _ImageSource;
        public BitmapImage ImageSource
        {
            get => _ImageSource;
            set => this.RaiseAndSetIfChanged(ref _ImageSource, value);
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get => _IsSelected;
            set => this.RaiseAndSetIfChanged(ref _IsSelected, value);
        }
        private bool _IsCtrlSelected;
		public bool IsCtrlSelected
		{
			get => _IsCtrlSelected;
			set => this.RaiseAndSetIfChanged(ref _IsCtrlSelected, value);
		}
		private bool _IsVolumeSelected;
		public bool IsVolumelSelected
		{
			get => _IsVolumeSelected;
			set => this.RaiseAndSetIfChanged(ref _IsVolumeSelected, value);
		}
		private bool _IsHiddenSelected;
		public bool IsHiddenlSelected
		{
			get => _IsHiddenSelected;
			set => this.RaiseAndSetIfChanged(ref _IsHiddenSelected, value);
		}
		private string _KeyName;
        public string KeyName
        {
            get => _KeyName; 
            set => this.RaiseAndSetIfChanged(ref _KeyName, value);
        }
        private string _ToolTip;
        public string ToolTip
        {
            get => _ToolTip;
            set => this.RaiseAndSetIfChanged(ref _ToolTip, value);
        }
        private string _ImageURL;
        public string ImageURL
		{
			get => _ImageURL;
			set => this.RaiseAndSetIfChanged(ref _ImageURL, value);
		}
        
        public Visibility MenuMouseVisibility { get; }

        public int OffsetIndex { get; }
        public Rect Position { get; }
        /// <summary>
        /// This property has no change notification of its own, so the constructor raises it
        /// explicitly once the outline is built.
        /// </summary>
        public Geometry BorderPath { get; protected set; }
        public IKeyLayoutLocation Location { get; }

        public readonly PrimitiveDevice Device;
        /// <summary>
        /// The context-menu generator reads this field at each call, so replacing it changes which
        /// action later menus are built for.
        /// </summary>
        public IDeviceButtonAction DeviceAction;

        public ReactiveCommand<Unit, Unit> CommandRestoreKeyAction;
        protected CircularIndicatorViewModel indicatorView;

        protected IDeviceProfileModelKeyboardMouseClient DeviceClient;
        protected Func<IEnumerable> ContextMenuGenerator;

        public bool InTranscation { get; set; }

        /// <summary>
        /// The location, deviceButtonAction and device arguments are all dereferenced here.
        /// ObserveSelectChange only matters when ObserveActionChange is true, because it is checked
        /// only inside the subscriptions.
        /// </summary>
        public KeyLayoutButtonViewModel_KB(IKeyLayoutLocation location, IDeviceButtonAction deviceButtonAction, bool select, IDeviceProfileModelKeyboardMouseClient device, Func<IDeviceButtonAction, IEnumerable> contextMenuGenerator = null, bool ObserveActionChange = false, bool ObserveSelectChange = true, CircularIndicatorViewModel indicatorView = null)
        {
            _IsSelected = select;
            DeviceClient = device;
            Device = device.Device;
            DeviceAction = deviceButtonAction;
            Location = location;
            // The callback is wrapped so that DeviceAction is read when the menu is generated
            // rather than now; a null callback makes the wrapper return null.
            ContextMenuGenerator = () => contextMenuGenerator?.Invoke(DeviceAction);
            InTranscation = false;
            this.indicatorView = indicatorView;

            OffsetIndex = location.Offset;
            // Path locations supply both the rectangle and the outline, and rectangle locations
            // get an outline built below. Any other location type leaves Position at its default
            // and BorderPath null.
            if (location is KeyLayoutPathLocation path)
            {
                Position = path.Location;
                BorderPath = path.BorderPath;
            }
            else if (location is KeyLayoutRectLocation rectangle)
            {
                Position = rectangle.Location;
                // This checks the default action's name, not the current one, so a remapped Enter
                // key keeps its special shape.
                if(DeviceAction.DefaultAction.Name == "Enter") {
                    // Only device paths containing one of the listed substrings get the notched
                    // outline; all others get a plain rectangle.
                    if (Device.DevicePath.Contains("pid_109d") || Device.DevicePath.Contains("pid_109f") || Device.DevicePath.Contains("pid_107a") || Device.DevicePath.Contains("pid_107b")
                        || Device.DevicePath.Contains("pid_10bd") || Device.DevicePath.Contains("pid_10c1") || Device.DevicePath.Contains("pid_10c6") || Device.DevicePath.Contains("pid_10c8")
                        || Device.DevicePath.Contains("pid_10ca") || Device.DevicePath.Contains("pid_10cc") || Device.DevicePath.Contains("pid_10c7"))
                    {
                        // douW is the y at which the left edge steps inward and douH is the x it
                        // steps to. For a 60x80 key, the outline runs down the left edge to
                        // y=28.5, in to x=10, down to y=80, across to x=60 and back up, which cuts
                        // out the lower-left corner.
                        double douW = 28.5;
                        double douH = 10;
                        if (Device.DevicePath.Contains("pid_109f") || Device.DevicePath.Contains("pid_107b")
                            || Device.DevicePath.Contains("pid_10bd") || Device.DevicePath.Contains("pid_10c1") || Device.DevicePath.Contains("pid_10c6") || Device.DevicePath.Contains("pid_10c8")
                            || Device.DevicePath.Contains("pid_10ca") || Device.DevicePath.Contains("pid_10cc") || Device.DevicePath.Contains("pid_10c7"))
                        {
                            // The listed subset uses a deeper and wider step: 19 across and 35.5
                            // down.
                            douW = 35.5;
                            douH = 19;
                        }

                        // Invoke runs synchronously on the UI thread, because WPF geometry objects
                        // belong to the thread that creates them. It returns only after BorderPath
                        // is assigned, so the notification below sees the finished value.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            var polyPoint = new PointCollection
                            {
                                new Point(0, 0),
                                new Point(0, douW),         //上面的边长,宽度
                                new Point(douH, douW),    //和宽度平行的横线,比较特殊
                            };
                            polyPoint.Add(new Point(douH, Position.Height));                   //内部竖线
                            polyPoint.Add(new Point(Position.Width, Position.Height));
                            polyPoint.Add(new Point(Position.Width, 0));                       //Position.Height与步上面平行的横线，上面由于比较特殊已经指定
                            var polygon = new CustomRoundedCornersPolygon.RoundedCornersPolygon()
                            {
                                Points = polyPoint,
                                ArcRoundness = 3,
                                IsClosed = true
                            };
                            BorderPath = polygon.Data;
                        });
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            var polyPoint = new PointCollection
                            {
                                new Point(0, 0),
                                new Point(0, Position.Height),
                                new Point(Position.Width, Position.Height),
                                new Point(Position.Width, 0),
                            };
                            var polygon = new CustomRoundedCornersPolygon.RoundedCornersPolygon()
                            {
                                Points = polyPoint,
                                ArcRoundness = 3,
                                IsClosed = true
                            };
                            BorderPath = polygon.Data;
                        });
                    }
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var polyPoint = new PointCollection
                        {
                            new Point(0, 0),
                            new Point(0, Position.Height),
                            new Point(Position.Width, Position.Height),
                            new Point(Position.Width, 0),
                        };
                        var polygon = new CustomRoundedCornersPolygon.RoundedCornersPolygon()
                        {
                            Points = polyPoint,
                            ArcRoundness = 3,
                            IsClosed = true
                        };
                        BorderPath = polygon.Data;
                    });
                }
            }

            this.RaisePropertyChanged(nameof(BorderPath));

            // The name is set through the backing field, so no notification fires during
            // construction; the initial label comes from the current action, not the default one.
            _KeyName = DeviceAction.CurrentAction.Name;

            if (ObserveActionChange)
            {                
                // WhenAnyValue emits the present value on subscription, and Skip(1) drops it
                // because KeyName is already set. This stream fires when CurrentAction is replaced
                // and the next one fires when its Name changes, so a replacement can update
                // KeyName twice.
                DeviceAction.WhenAnyValue(x => x.CurrentAction).Skip(1).Subscribe(x =>
                {
                    KeyName = x.Name;
                    if (ObserveSelectChange)
                    {
                        // Keys whose action is not modified are shown as selected, and modified
                        // keys as unselected.
                        IsSelected = !DeviceAction.IsModified();
                    }
                });

                DeviceAction.WhenAnyValue(x => x.CurrentAction.Name).Skip(1).Subscribe(x =>
                {
                    KeyName = x;
                    if (ObserveSelectChange)
                    {
                        IsSelected = !DeviceAction.IsModified();
                    }
                });

                // On each context-menu notification, a macro action's label is refreshed through
                // its manager while other actions keep their label. IsSelected is recomputed
                // either way when ObserveSelectChange is set.
                device.KeyActionContextMenuChangeObservable.Subscribe(_ =>
                {
                    if (DeviceAction.CurrentAction is MacroAction macro)
                    {   
                        KeyName = macro.Manager.RefreshName(macro);
                    }
                    if (ObserveSelectChange)
                    {
                        IsSelected = !DeviceAction.IsModified();
                    }
                });
            }
        }

        /// <summary>
        /// This returns null when the constructor got no generator; otherwise it returns the items
        /// built for the current DeviceAction.
        /// </summary>
        public IEnumerable DynamicGenerateKeyActionContextMenu()
            => ContextMenuGenerator?.Invoke();

        /// <summary>
        /// Both mouse handlers do nothing when no indicator view was passed to the constructor.
        /// </summary>
        public void KeyButton_MouseEnter()
        {
            if (indicatorView != null)
            {
                indicatorView.IsHighlight = true;
            }
        }

        public void KeyButton_MouseLeave()
        {
            if (indicatorView != null)
            {
                indicatorView.IsHighlight = false;
            }
        }
    }
}

/*
 * Holds the state of one key button: its displayed name, its selection flag, and where and with
 * what outline it is drawn. It also holds the device action the key is bound to. Both constructors
 * do the same work, and the second also replaces the static indicator list. Path locations supply
 * their own geometry, while rectangle locations get a rounded rectangle built on the UI
 * dispatcher. When asked, the constructors subscribe to action and context-menu changes, keeping
 * KeyName current and setting IsSelected to whether the action is unmodified. The highlight
 * methods use the shared indicator list so that at most this button's indicator stays lit on mouse
 * enter.
 */
using Galbetor.Service;
using Galbetor.UI.Indicator;
using Galbetor.UI.KeyAction;
using Galbetor.Module.Common.KeyboardMouse;
using NLog;
using ReactiveUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace Galbetor.UI.KeyLayout
{
    public class KeyLayoutButtonViewModel : ReactiveObject
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The constructors set this directly from their select argument, so no change notification
        /// is raised for the initial value.
        /// </summary>
        private bool _IsSelected = false;
        public bool IsSelected {
            get => _IsSelected;
            set => this.RaiseAndSetIfChanged(ref _IsSelected, value);
        }

        private string _KeyName;
        public string KeyName
        {
            get => _KeyName;
            set => this.RaiseAndSetIfChanged(ref _KeyName, value);
        }

        public readonly PrimitiveDevice Device;
        /// <summary>
        /// ContextMenuGenerator reads this field each time it is called, so replacing it changes
        /// what the next menu is built from.
        /// </summary>
        public IDeviceButtonAction DeviceAction;
            
        public ReactiveCommand<Unit, Unit> CommandRestoreKeyAction;

        protected CircularIndicatorViewModel indicatorView = null;
        /// <summary>
        /// Static and shared by every instance. Only the second constructor assigns it, and the
        /// most recent construction wins, including null when ButtonIndicator is omitted.
        /// KeyButton_MouseEnter and KeyButton_Leave iterate it.
        /// </summary>
        public static List<CircularIndicatorViewModel> indicatorView_list = null;
        protected IDeviceProfileModelKeyboardMouseClient DeviceClient;

        protected Func<IEnumerable> ContextMenuGenerator;

        public Visibility MenuMouseVisibility { get; }

        public int OffsetIndex { get; }

        public Rect Position { get; }

        public Geometry BorderPath { get; protected set; }

        public IKeyLayoutLocation Location { get; }

        /// <summary>
        /// Starts false; nothing in this class reads it.
        /// </summary>
        public bool InTranscation { get; set; }

        /// <summary>
        /// Leaves the static indicatorView_list as it was.
        /// </summary>
        public KeyLayoutButtonViewModel(IKeyLayoutLocation location, IDeviceButtonAction deviceButtonAction,
            bool select, IDeviceProfileModelKeyboardMouseClient device,
            Func<IDeviceButtonAction, IEnumerable> contextMenuGenerator, bool ObserveActionChange, bool ObserveSelectChange,
            CircularIndicatorViewModel indicatorView = null)
        {
            this._IsSelected = select;
            this.DeviceClient = device;
            this.Device = device.Device;
            this.DeviceAction = deviceButtonAction;
            this.Location = location;
            // The closure passes DeviceAction as it is at call time, not at construction; a null
            // generator makes it return null.
            this.ContextMenuGenerator = () => contextMenuGenerator?.Invoke(DeviceAction);
            InTranscation = false;

            this.indicatorView = indicatorView;

            OffsetIndex = location.Offset;

            if (location is KeyLayoutPathLocation locationPath)
            {
                Position = locationPath.Location;
                BorderPath = locationPath.BorderPath;
            }
            else if (location is KeyLayoutRectLocation locationRect)
            {
                Position = locationRect.Location;
                // Invoke blocks until the dispatcher has built the geometry. The polygon spans the
                // key's own size: a 40x30 key gives corners (0,0), (0,30), (40,30) and (40,0),
                // rounded with ArcRoundness 3.
                Application.Current.Dispatcher.Invoke(new Action(()=>{
                PointCollection polygonPoints = new PointCollection {
                    new Point(0, 0),
                    new Point(0, Position.Height),
                    new Point(Position.Width, Position.Height),
                    new Point(Position.Width, 0)
                };
                var roundedRect = new CustomRoundedCornersPolygon.RoundedCornersPolygon()
                {
                    Points = polygonPoints,
                    ArcRoundness = 3,
                    IsClosed = true
                };
                BorderPath = roundedRect.Data;
                }));
            }
            // BorderPath has no notifying setter, so notification is raised by name here. A
            // location that is neither a path nor a rect leaves Position default and BorderPath
            // null.
            this.RaisePropertyChanged("BorderPath");

            // Assigned through the field, so no notification is raised; CurrentAction must already
            // be non-null.
            _KeyName = DeviceAction.CurrentAction.Name;

            if (ObserveActionChange)
            {
                // Key name is derived from available actions.
                DeviceAction.WhenAnyValue(x => x.CurrentAction).Skip(1).Subscribe(x =>
                {
                    this.KeyName = x.Name;
                    if (ObserveSelectChange)
                    {
                        this.IsSelected = !DeviceAction.IsModified();
                    }
                });

                // Catches renames of the same action object, which the CurrentAction watch above
                // does not report.
                DeviceAction.WhenAnyValue(x => x.CurrentAction.Name).Skip(1).Subscribe(x =>
                {
                    this.KeyName = x;
                    if (ObserveSelectChange)
                    {
                        this.IsSelected = !DeviceAction.IsModified();
                    }
                });
                // Not skipped, so it reacts to every notification; for a macro action the name is
                // recomputed by its manager.
                device.KeyActionContextMenuChangeObservable.Subscribe(_ =>
                {
                    if(DeviceAction.CurrentAction is MacroAction c)
                    {
                        KeyName = c.Manager.RefreshName(c);
                    }
                    if (ObserveSelectChange)
                    {
                        this.IsSelected = !DeviceAction.IsModified();
                    }
                });

            }
        }
        /// <summary>
        /// Same steps as the first constructor, plus it overwrites the static indicatorView_list
        /// with ButtonIndicator.
        /// </summary>
        public KeyLayoutButtonViewModel(IKeyLayoutLocation location, IDeviceButtonAction deviceButtonAction,
            bool select, IDeviceProfileModelKeyboardMouseClient device,
            Func<IDeviceButtonAction, IEnumerable> contextMenuGenerator, bool ObserveActionChange, bool ObserveSelectChange,
            CircularIndicatorViewModel indicatorView = null, List<CircularIndicatorViewModel> ButtonIndicator=null)
        {
            this._IsSelected = select;
            this.DeviceClient = device;
            this.Device = device.Device;
            this.DeviceAction = deviceButtonAction;
            this.Location = location;
            this.ContextMenuGenerator = () => contextMenuGenerator?.Invoke(DeviceAction);
            InTranscation = false;

            this.indicatorView = indicatorView;
            indicatorView_list = ButtonIndicator;

            OffsetIndex = location.Offset;

            if (location is KeyLayoutPathLocation locationPath)
            {
                Position = locationPath.Location;
                BorderPath = locationPath.BorderPath;
            }
            else if (location is KeyLayoutRectLocation locationRect)
            {
                Position = locationRect.Location;
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    PointCollection polygonPoints = new PointCollection {
                    new Point(0, 0),
                    new Point(0, Position.Height),
                    new Point(Position.Width, Position.Height),
                    new Point(Position.Width, 0)
                };
                    var roundedRect = new CustomRoundedCornersPolygon.RoundedCornersPolygon()
                    {
                        Points = polygonPoints,
                        ArcRoundness = 3,
                        IsClosed = true
                    };
                    BorderPath = roundedRect.Data;
                }));
            }
            this.RaisePropertyChanged("BorderPath");

            _KeyName = DeviceAction.CurrentAction.Name;

            if (ObserveActionChange)
            {
                // Key name is derived from available actions.
                DeviceAction.WhenAnyValue(x => x.CurrentAction).Skip(1).Subscribe(x =>
                {
                    this.KeyName = x.Name;
                    if (ObserveSelectChange)
                    {
                        this.IsSelected = !DeviceAction.IsModified();
                    }
                });

                DeviceAction.WhenAnyValue(x => x.CurrentAction.Name).Skip(1).Subscribe(x =>
                {
                    this.KeyName = x;
                    if (ObserveSelectChange)
                    {
                        this.IsSelected = !DeviceAction.IsModified();
                    }
                });
                device.KeyActionContextMenuChangeObservable.Subscribe(_ =>
                {
                    if (DeviceAction.CurrentAction is MacroAction c)
                    {
                        KeyName = c.Manager.RefreshName(c);
                    }
                    if (ObserveSelectChange)
                    {
                        this.IsSelected = !DeviceAction.IsModified();
                    }
                });

            }
        }

        /// <summary>
        /// Returns null when no generator is set; the view then shows no menu.
        /// </summary>
        public IEnumerable DynamicGenerateKeyActionContextMenu()
        {
            return ContextMenuGenerator?.Invoke();
        }

        /// <summary>
        /// Clears every other indicator in the shared list and then lights this one. With
        /// indicators A, B and C, where C belongs to this button, A and B end off and C ends on.
        /// With no indicator of its own, all of them end off.
        /// </summary>
        public void KeyButton_MouseEnter()
        {
            foreach (var index_iter in indicatorView_list)
            {
               if (index_iter != indicatorView)
                {
                    index_iter.IsHighlight = false;
                }
            }
            if (indicatorView != null)
            {
               indicatorView.IsHighlight = true;
               return;
            }
        }
        /// <summary>
        /// Turns off only this button's indicator and leaves the others as they are.
        /// </summary>
        public void KeyButton_MouseLeave()
        {
            if (indicatorView != null)
            {
                indicatorView.IsHighlight = false;
                return;
            }
        }
        /// <summary>
        /// Static counterpart that turns off every indicator in the shared list.
        /// </summary>
        public static void KeyButton_Leave()
        {
            foreach (var index_iter in indicatorView_list)
            {
                index_iter.IsHighlight = false;
            }
        }
    }
}

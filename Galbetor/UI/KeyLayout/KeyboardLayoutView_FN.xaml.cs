/*
 * Code-behind for a canvas of key buttons. On activation it resolves a view for each button view
 * model, places it by its Position, and records it in a list shared across instances. Rubber-band
 * selection runs from mouse down to move to up or leave: a mask follows the drag, intersecting
 * keys get a preview check, and SelectedFinished turns previewed and selected keys into the
 * Selected set. Selected is bound two-way to the view model. Command subscriptions clear the
 * selection or send default actions on the device's message bus.
 */
using Galbetor.UI.KeyAction;
using Newtonsoft.Json;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galbetor.UI.KeyLayout {
    /// <summary>
    /// KeyLayoutView_FN.xaml 的互動邏輯
    /// </summary>
    public partial class KeyboardLayoutView_FN : ReactiveUserControl<KeyLayoutViewModel_FN> {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Bound two-way to the view model's Selected on activation; its change callback does
        /// nothing.
        /// </summary>
        public static DependencyProperty SelectedProperty = DependencyProperty.Register(
            nameof(Selected),
            typeof(ISet<IDeviceButtonAction>),
            typeof(KeyboardLayoutView_FN),
            new FrameworkPropertyMetadata(null, OnSelectedChanged));
        public ISet<IDeviceButtonAction> Selected {
            get {
                return (ISet<IDeviceButtonAction>)GetValue(SelectedProperty);
            }
            set {
                SetValue(SelectedProperty, value);
            }
        }

        private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        }

        /// <summary>
        /// Defaults to false; each change pushes the new value to every key button's toggle through
        /// EnableButtonToggle.
        /// </summary>
        public static DependencyProperty EnableMouseSelectionProperty = DependencyProperty.Register(
            nameof(EnableMouseSelection),
            typeof(bool),
            typeof(KeyboardLayoutView_FN),
            new FrameworkPropertyMetadata(false, OnEnableMouseSelectionChanged));
        private void EnableButtonToggle() {

            foreach (var control in this.ContentCanvas.Children) {
                if (control is KeyLayoutButtonView_FN view) {
                    view.KeyButton.SetEnableToggle(EnableMouseSelection);
                }
            }
        }
        private static void OnEnableMouseSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            KeyboardLayoutView_FN _this = d as KeyboardLayoutView_FN;
            bool enabled = (bool)e.NewValue;
            _this.EnableButtonToggle();
        }
        public bool EnableMouseSelection {
            get {
                return (bool)GetValue(EnableMouseSelectionProperty);
            }
            set {
                SetValue(EnableMouseSelectionProperty, value);
            }
        }

        /// <summary>
        /// Press point in KeyboardLayoutCanvas coordinates, the fixed corner of the drag rectangle.
        /// </summary>
        private Point _BeginSelectPoint;
        /// <summary>
        /// Static, so it holds the button views of every instance; the ClearAllActionCommand
        /// handler filters it by this instance's ContentCanvas.
        /// </summary>
        public static List<KeyLayoutButtonView_FN> mButtonView_Fn_list = new List<KeyLayoutButtonView_FN>();
        public KeyboardLayoutView_FN() {
            InitializeComponent();
            MouseSelectMask.Visibility = Visibility.Collapsed;
            // Views are created on each activation, and the disposables take them back off the
            // canvas and the list on deactivation.
            this.WhenActivated((CompositeDisposable disposables) => {

                var viewLocator = Locator.Current.GetService<IViewLocator>();
     
                foreach (var button in ViewModel.KeyLayoutButtonViewModels_FN) {
                    // The view locator must resolve a KeyLayoutButtonView_FN here, or v is null
                    // and the next line throws.
                    var v = viewLocator.ResolveView(button) as KeyLayoutButtonView_FN;
                    v.ViewModel = button;
                    v.Width = button.Position.Width;
                    v.Height = button.Position.Height;

                    Logger.Debug("Key {0}x{1} at {2}, {3}", button.Position.Width, button.Position.Height, button.Position.X, button.Position.Y);
                    v.SetValue(Canvas.TopProperty, button.Position.Top);
                    v.SetValue(Canvas.LeftProperty, button.Position.Left);
                   v.KeyButton.DataContext = button.BorderPath;
                    v.KeyButton.VerticalContentAlignment = button.Location.Vertical;
                    v.KeyButton.HorizontalContentAlignment = button.Location.Horizontal;

                    ContentCanvas.Children.Add(v);
                    mButtonView_Fn_list.Add(v);
                    Disposable.Create(() => {
                        ContentCanvas.Children.Remove(v);
                        mButtonView_Fn_list.Remove(v);
                    }).DisposeWith(disposables);
                    // Skip(1) ignores the initial value. A selection change made outside a
                    // transaction, such as one from an action change in the view model, rebuilds
                    // Selected from all keys.
                    button.WhenAnyValue(btn => btn.IsSelected)
                        .Skip(1)
                        .Subscribe(selected => {
                            if(button.InTranscation is false) {
                                SelectedFinished();
                            }
                        })
                        .DisposeWith(disposables);
                }
                // Runs after all buttons are on the canvas so each one picks up the current
                // EnableMouseSelection.
                EnableButtonToggle();
                this.Bind(ViewModel, vm => vm.Selected, v => v.Selected)   // Sync view state and viewmodel
                    .DisposeWith(disposables);


                // Runs after ClearAllCommand executes: it removes every preview check and then
                // deselects all keys.
                ViewModel.ClearAllCommand
                    .Subscribe(_ => {
                        foreach (var control in this.ContentCanvas.Children) {
                            if (control is KeyLayoutButtonView_FN view) {
                                view.KeyButton.SetIsPreviewChecked(false);
                            }
                        }
                        ClearAllSelected();
                    })
                 // Clear last frame's pointer-selecting state
                    .DisposeWith(disposables);
                // The message bus is looked up by the device path, so messages reach only this
                // device's listeners.
                var bus = Locator.Current.GetService<MessageBus>(ViewModel.Device.DevicePath);
                // Each remapped key not marked disabled gets its default action sent on the
                // device's message bus as an (action, default action) pair under
                // "ChangeKeyAction_Fn".
                ViewModel.ClearAllActionCommand
                    .Subscribe(_ => {
                        // ToList snapshots the views before sending, and the Contains filter
                        // limits the static list to this canvas.
                        foreach (var control in mButtonView_Fn_list.Where(c => ContentCanvas.Children.Contains(c)).ToList()) {
                            if(control.ViewModel.DeviceAction.IsModified() && control.ViewModel.IsDisableSelected is false) {
                                var act = control.ViewModel.DeviceAction;
                                bus.SendMessage((act, act.DefaultAction), "ChangeKeyAction_Fn");
                            }
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Deselects each key inside a transaction so the IsSelected subscriptions do not rebuild
        /// the set, then publishes an empty Selected.
        /// </summary>
        private void ClearAllSelected() {
            var selected = new HashSet<IDeviceButtonAction>();

            foreach (var control in this.ContentCanvas.Children) {
                if (control is KeyLayoutButtonView_FN view) {
                    view.KeyButton.SetIsPreviewChecked(false);
                    if (view.ViewModel.IsSelected) {
                        view.ViewModel.InTranscation = true;
                        view.ViewModel.IsSelected = false;
                        view.ViewModel.InTranscation = false;
                    }
                }
            }
            Selected = selected;
        }

        /// <summary>
        /// Starts the mask as a 1×1 box at the press point.
        /// </summary>
        private void KeyboardLayoutCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (EnableMouseSelection) {
                MouseSelectMask.Visibility = Visibility.Visible;
                _BeginSelectPoint = e.GetPosition(KeyboardLayoutCanvas);

                Canvas.SetLeft(MouseSelectMask, _BeginSelectPoint.X);
                Canvas.SetTop(MouseSelectMask, _BeginSelectPoint.Y);
                MouseSelectMask.Width = 1;
                MouseSelectMask.Height = 1;
            }
        }

        private void KeyboardLayoutCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (EnableMouseSelection) {
                MouseSelectMask.Visibility = Visibility.Collapsed;
                SelectedFinished();
            }
        }

        private void KeyboardLayoutCanvas_PreviewMouseMove(object sender, MouseEventArgs e) {
            if (EnableMouseSelection) {
                if (MouseSelectMask.Visibility == Visibility.Visible) {
                    var current = e.GetPosition(KeyboardLayoutCanvas);

                    // Rect from two points normalizes the corners, so dragging up-left still gives
                    // a positive width and height. Offsetting by ContentCanvas's margin turns it
                    // into the coordinates the buttons are placed in.
                    var rect = new Rect(_BeginSelectPoint, current);
                    Canvas.SetLeft(MouseSelectMask, rect.Left);
                    Canvas.SetTop(MouseSelectMask, rect.Top);
                    MouseSelectMask.Width = rect.Width;
                    MouseSelectMask.Height = rect.Height;
                    rect.Offset(-ContentCanvas.Margin.Left, -ContentCanvas.Margin.Top);

                    // Previews start only once the area exceeds 100: 8×12 = 96 does nothing, 10×11
                    // = 110 previews.
                    if (rect.Width * rect.Height > 100) {
                        SetKeyButtonPreview(rect);
                    }
                }
            }
        }

        /// <summary>
        /// Keys whose toggle is disabled are forced to an unchecked preview even when the rectangle
        /// covers them.
        /// </summary>
        private void SetKeyButtonPreview(Rect rect) {
            foreach (var control in this.ContentCanvas.Children) {
                if (control is KeyLayoutButtonView_FN view) {
                    var viewLocation = new Rect(Canvas.GetLeft(view), Canvas.GetTop(view), view.Width, view.Height);
                    if (rect.IntersectsWith(viewLocation)) {
                        Logger.Debug("SetKeyButton in Preview: {0}", viewLocation);
                        if (view.KeyButton.GetEnableToggle()) {
                            view.KeyButton.SetIsPreviewChecked(true);
                        } else {
                            view.KeyButton.SetIsPreviewChecked(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds previewed keys to the already selected ones and never deselects any. For example,
        /// with A selected and B previewed, both end up in Selected. Newly selected keys are set
        /// inside a transaction so their subscriptions stay quiet.
        /// </summary>
        private void SelectedFinished() {
            var selected = new HashSet<IDeviceButtonAction>();

            foreach (var control in this.ContentCanvas.Children) {
                if (control is KeyLayoutButtonView_FN view) {
                    if (view.KeyButton.GetIsPreviewChecked() || view.ViewModel.IsSelected) {
                        view.KeyButton.SetIsPreviewChecked(false);
                        if (!view.ViewModel.IsSelected) {
                            view.ViewModel.InTranscation = true;
                            view.ViewModel.IsSelected = true;
                            view.ViewModel.InTranscation = false;
                        }
                        selected.Add(view.ViewModel.DeviceAction);
                    }
                }
            }
            Selected = selected;
        }

        /// <summary>
        /// Leaving the canvas mid-drag commits the selection just as releasing the button would.
        /// </summary>
        private void KeyboardLayoutCanvas_MouseLeave(object sender, MouseEventArgs e) {
            if (EnableMouseSelection) {
                if (MouseSelectMask.Visibility == Visibility.Visible) {
                    MouseSelectMask.Visibility = Visibility.Collapsed;
                    SelectedFinished();
                }
            }
        }
    }
}

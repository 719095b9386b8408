/*
 * Builds a canvas of key buttons from the view model on activation and turns mouse drags, toggles
 * and commands into a selection set. A drag shows MouseSelectMask and marks each key it touches as
 * preview-checked. SelectedFinished then moves those previews into each key view model's
 * IsSelected and assigns a fresh set to Selected, which is bound to the view model. Per-key
 * IsSelected changes made outside an InTranscation block also call SelectedFinished. Releasing
 * Ctrl on some models opens a trigger point dialog and sends its values over the device's
 * MessageBus.
 */
using Galbetor.UI.KeyAction;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Galbetor.UI.KeyLayout
{
    public partial class KeyboardLayoutView_KB : ReactiveUserControl<KeyLayoutViewModel_KB>, IComponentConnector
    {
        /// <summary>
        /// Anchor of the rubber-band drag in KeyboardLayoutCanvas coordinates; it is set on left
        /// button down and read on every move.
        /// </summary>
        Point _BeginSelectPoint;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public static DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected", typeof(ISet<IDeviceButtonAction>), typeof(KeyboardLayoutView_KB), new FrameworkPropertyMetadata(null, OnSelectedChanged));

        private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Each commit or clear assigns a new HashSet here instead of changing the old one, so
        /// every change reaches the view model through the binding made on activation.
        /// </summary>
        public ISet<IDeviceButtonAction> Selected
        {
            get { return (ISet<IDeviceButtonAction>)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }
        /// <summary>
        /// Defaults to false, so drag selection stays off until something sets it.
        /// </summary>
        public static DependencyProperty EnableMouseSelectionProperty =
            DependencyProperty.Register("EnableMouseSelection", typeof(bool), typeof(KeyboardLayoutView_KB), new FrameworkPropertyMetadata(false, OnEnableMouseSelectionChanged));

        /// <summary>
        /// Copies EnableMouseSelection into each key button's EnableToggle attached value, which
        /// SetKeyButtonPreview reads to decide whether a key may be preview-checked.
        /// </summary>
        private void EnableButtonToggle()
        {
            foreach (UIElement elem in ContentCanvas.Children)
            {
                if (elem is KeyLayoutButtonView_KB)
                {
                    ButtonIsCheckedExtension.SetEnableToggle(((KeyLayoutButtonView_KB)elem).KeyButton, this.EnableMouseSelection);
                }
            }

        }
        /// <summary>
        /// Static, so every instance of this view shares it; ClearAllActionCommand walks it, and
        /// activation adds to it up to the model's limit.
        /// </summary>
        public static List<KeyLayoutButtonView_KB> mButtonView_list = new List<KeyLayoutButtonView_KB>();
        /// <summary>
        /// Runs on each change of the value; activation adds the key views and then calls
        /// EnableButtonToggle again, so the setting also reaches them.
        /// </summary>
        private static void OnEnableMouseSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            KeyboardLayoutView_KB view = d as KeyboardLayoutView_KB;
            bool bNewValue = (bool)e.NewValue;
            view.EnableButtonToggle();
        }
        public bool EnableMouseSelection
        {
            get { return (bool)GetValue(EnableMouseSelectionProperty); }
            set { SetValue(EnableMouseSelectionProperty, value); }
        }

        public KeyboardLayoutView_KB()
        {
            this.InitializeComponent();
            // The mask's visibility doubles as the flag that the move and leave handlers test for
            // an active drag.
            MouseSelectMask.Visibility = Visibility.Collapsed;
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                var viewLocator = Locator.Current.GetService<IViewLocator>();
                // Each key view model gets a view resolved through Splat's view locator; the cast
                // assumes a KeyLayoutButtonView_KB, because the next line dereferences it.
                foreach (var button in ViewModel.KeyLayoutButtonViewModels_KB)
                {
                    var viewButton = viewLocator.ResolveView(button) as KeyLayoutButtonView_KB;
                    viewButton.ViewModel = button;

                    viewButton.Width = button.Position.Width;
                    viewButton.Height = button.Position.Height;
                    Logger.Debug("Key {0}x{1} at {2}, {3}",
                        button.Position.Width,
                        button.Position.Height,
                        button.Position.X,
                        button.Position.Y
                    );
                    // SetKeyButtonPreview reads this canvas position and size back to hit-test the
                    // drag rectangle.
                    viewButton.SetValue(Canvas.TopProperty, button.Position.Top);
                    viewButton.SetValue(Canvas.LeftProperty, button.Position.Left);
                    // The key button's bindings resolve against the border path object, not
                    // against the key view model.
                    viewButton.KeyButton.DataContext = button.BorderPath;
                    viewButton.KeyButton.VerticalContentAlignment = button.Location.Vertical;
                    viewButton.KeyButton.HorizontalContentAlignment = button.Location.Horizontal;

                    ContentCanvas.Children.Add(viewButton);

                    // Number of button views kept in mButtonView_list for this model; unlisted
                    // models keep 90. Views are taken in KeyLayoutButtonViewModels_KB order, so
                    // later keys never reach ClearAllActionCommand. This view's entries leave the
                    // list, and its keys the canvas, again on deactivation.
                    int set_list_num = 90;
                    switch (ViewModel.Device.ModelName)
                    {
                        case "KG836URJP":
                        case "KG829U":
                        case "KG829URJP":
                            set_list_num = 71;
                            break;
                        case "KG837UR":
                        case "KG828UR":
                        case "KG839US":
                            set_list_num = 87;
                            break;
                        case "KG828U":
                        case "KG828URJP":
                            set_list_num = 90;
                            break;
                        case "KG829UR":
                            set_list_num = 68;
                            break;
                        case "KG838":
                        case "KG839F":
                        case "KG837URJP":
                        case "KG839U":
                            set_list_num = 89;
                            break;
                    }
                    if (mButtonView_list.Count < set_list_num)
                        mButtonView_list.Add(viewButton);
                    Disposable.Create(() => {
                        ContentCanvas.Children.Remove(viewButton);
                        mButtonView_list.Remove(viewButton);
                    }).DisposeWith(disposables);

                    // WhenAnyValue emits the current value on subscribe, so Skip(1) reacts only to
                    // later changes. The handler ignores changes this view makes inside an
                    // InTranscation block, which keeps SelectedFinished and ClearAllSelected from
                    // re-entering themselves for every key they touch.
                    var isSelected = button.WhenAnyValue(btn => btn.IsSelected)
                    .Skip(1)
                    .Subscribe(selected =>
                    {
                        if (!button.InTranscation)
                            SelectedFinished();
                    })
                    .DisposeWith(disposables);
                }
                EnableButtonToggle();
                // ReactiveUI's Bind is two-way: assigning Selected here pushes the set into the
                // view model's Selected, and the reverse also holds.
                this.Bind(ViewModel, vm => vm.Selected, v => v.Selected)
                    .DisposeWith(disposables);
                // Resets every key's preview flag and IsSelected, leaving Selected empty.
                ViewModel.ClearAllCommand
                    .Subscribe(_ =>
                    {
                        foreach (UIElement elem in ContentCanvas.Children)
                        {
                            if (elem is KeyLayoutButtonView_KB btn)
                            {
                                ButtonIsCheckedExtension.SetIsPreviewChecked(btn.KeyButton, false);
                            }
                        }
                        ClearAllSelected();
                    })
                    .DisposeWith(disposables);

                // The bus is looked up with the device path as contract, and the command handler
                // below captures it.
                var bus = Locator.Current.GetService<MessageBus>(ViewModel.Device.DevicePath);
                // Sends each remapped key in mButtonView_list to the bus with its DefaultAction,
                // as a (action, default) tuple.
                ViewModel.ClearAllActionCommand.Subscribe(_ =>
                    {
                        foreach (var n in mButtonView_list)
                        {
                            if (n.ViewModel.DeviceAction.IsModified())
                            {
                                var deviceAction = n.ViewModel.DeviceAction;
                                bus.SendMessage((deviceAction, deviceAction.DefaultAction), "ChangeKeyAction");
                            }
                        }
                    })
                    .DisposeWith(disposables);

            });

        }

        /// <summary>
        /// Acts only on models whose name contains KG836, KG837 or KG839U, and only while the
        /// static buttonCtrl_list has entries. For example, KG839US passes the substring test,
        /// while KG839F and KG828U return at once.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            var model = ViewModel.Device.ModelName;
            if (!model.Contains("KG836") && !model.Contains("KG837") && !model.Contains("KG839U"))
                return;

            if (KeyLayoutButtonView_KB.buttonCtrl_list.Count == 0)
                return;

            var disposables = new CompositeDisposable();
            {
                // Only a Ctrl release does anything, and because the dialog is modal, the code
                // below runs after it closes.
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    TriggerPointMultiple dlg = new TriggerPointMultiple(disposables, model) { Owner = Application.Current.MainWindow };
                    dlg.ShowDialog();

                    var bus = Locator.Current.GetService<MessageBus>(ViewModel.Device.DevicePath);
                    // On OK, each collected action is sent under ChangeTriggerPoint as an (action,
                    // default, trigger, reset) tuple, and all keys get the same two dialog
                    // strings.
                    if (dlg.DialogResult == true)
                    {
                        string triggerpoint = dlg.r_TriggerPoint;
                        string resetpoint = dlg.r_ResetPoint;
                        foreach (var n in KeyLayoutButtonView_KB.buttonCtrl_list)
                        {
                            var deviceAction = n;
                            bus.SendMessage((deviceAction, deviceAction.DefaultAction, triggerpoint, resetpoint), "ChangeTriggerPoint");
                        }
                    }
                    // This runs whether or not the dialog was accepted. Button_list must hold at
                    // least 71 views, because index 70 gets focus before the empty ButtonFocusable
                    // message is sent.
                    KeyLayoutButtonView_KB.buttonCtrl_list.Clear();
                    ClearAllSelected_Ctrl();
                    KeyLayoutButtonView_KB.Button_list[70].Focus();
                    bus.SendMessage("", "ButtonFocusable");
                }
            }
        }

        /// <summary>
        /// Resets IsCtrlSelected on every key and sets Selected to an empty set; it leaves the
        /// IsSelected flags of the key view models unchanged.
        /// </summary>
        private void ClearAllSelected_Ctrl()
        {
            var selectedButtons = new HashSet<IDeviceButtonAction>();
            foreach (UIElement elem in ContentCanvas.Children)
            {
                if (elem is KeyLayoutButtonView_KB btn)
                {
                    var viewModel = btn.ViewModel as KeyLayoutButtonViewModel_KB;
                    if (viewModel.IsCtrlSelected)
                    {
                        viewModel.IsCtrlSelected = false;
                    }
                }
            }
            Selected = selectedButtons;
        }

        /// <summary>
        /// Clears the preview flag and IsSelected on every key. The InTranscation wrap stops the
        /// per-key subscription from calling SelectedFinished for each key, which would otherwise
        /// rebuild Selected from a partly cleared state.
        /// </summary>
        private void ClearAllSelected()
        {
            var selectedButtons = new HashSet<IDeviceButtonAction>();
            foreach (UIElement elem in ContentCanvas.Children)
            {
                if (elem is KeyLayoutButtonView_KB btn)
                {
                    var viewModel = btn.ViewModel as KeyLayoutButtonViewModel_KB;
                    ButtonIsCheckedExtension.SetIsPreviewChecked(btn.KeyButton, false);
                    if (viewModel.IsSelected)
                    {
                        viewModel.InTranscation = true;
                        viewModel.IsSelected = false;
                        viewModel.InTranscation = false;
                    }
                }
            }
            Selected = selectedButtons;
        }
        /// <summary>
        /// Starts a drag only when mouse selection is enabled: the mask appears at the press point
        /// as a 1x1 box, and that point becomes the anchor.
        /// </summary>
        private void KeyboardLayoutCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (EnableMouseSelection)
            {
                MouseSelectMask.Visibility = Visibility.Visible;
                _BeginSelectPoint = e.GetPosition(KeyboardLayoutCanvas);
                Canvas.SetLeft(MouseSelectMask, _BeginSelectPoint.X);
                Canvas.SetTop(MouseSelectMask, _BeginSelectPoint.Y);
                MouseSelectMask.Width = 1;
                MouseSelectMask.Height = 1;
            }
        }

        private void KeyboardLayoutCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (EnableMouseSelection)
            {
                MouseSelectMask.Visibility = Visibility.Collapsed;
                SelectedFinished();
            }
        }

        /// <summary>
        /// Rect(Point, Point) normalises its corners, so a drag from (100,50) to (40,80) gives Left
        /// 40, Top 50, Width 60 and Height 30, whichever way the mouse moves.
        /// </summary>
        private void KeyboardLayoutCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (EnableMouseSelection && MouseSelectMask.Visibility == Visibility.Visible)
            {
                var point = e.GetPosition(KeyboardLayoutCanvas);
                var endSelectPoint = new Rect(_BeginSelectPoint, point);
                Canvas.SetLeft(MouseSelectMask, endSelectPoint.Left);
                Canvas.SetTop(MouseSelectMask, endSelectPoint.Top);
                MouseSelectMask.Width = endSelectPoint.Width;
                MouseSelectMask.Height = endSelectPoint.Height;
                // The mask is placed in KeyboardLayoutCanvas coordinates, but the keys sit on
                // ContentCanvas, so shifting by its margin moves the rectangle into key
                // coordinates before hit-testing.
                endSelectPoint.Offset(-ContentCanvas.Margin.Left, -ContentCanvas.Margin.Top);
                // Areas of 100 or less are ignored, so a click or small jitter previews nothing,
                // while the 60x30 example above (area 1800) does preview.
                if (endSelectPoint.Width * endSelectPoint.Height > 100)
                {
                    SetKeyButtonPreview(endSelectPoint);
                }
            }
        }
        /// <summary>
        /// Preview-checks each key whose canvas rectangle intersects the drag area if its
        /// EnableToggle is set, and forces the flag off otherwise. A key that the rectangle leaves
        /// later in the same drag keeps its flag until SelectedFinished or a clear.
        /// </summary>
        private void SetKeyButtonPreview(Rect rect)
        {
            foreach (UIElement elem in ContentCanvas.Children)
            {
                if (elem is KeyLayoutButtonView_KB btn)
                {
                    var btnRect = new Rect(Canvas.GetLeft(btn), Canvas.GetTop(btn), btn.Width, btn.Height);
                    if (rect.IntersectsWith(btnRect))
                    {
                        Logger.Debug("SetKeyButton in Preview: {0}", btnRect);
                        if (ButtonIsCheckedExtension.GetEnableToggle(btn.KeyButton)) 
                            ButtonIsCheckedExtension.SetIsPreviewChecked(btn.KeyButton, true);
                        else
                            ButtonIsCheckedExtension.SetIsPreviewChecked(btn.KeyButton, false);
                    }
                }
            }
        }
        /// <summary>
        /// Commits the drag: every key that is preview-checked or already selected ends up selected
        /// with its preview cleared, and its DeviceAction goes into a new set that is assigned to
        /// Selected. Nothing is deselected here, so with key A selected and key B previewed,
        /// Selected becomes {A, B}.
        /// </summary>
        private void SelectedFinished()
        {
            var selectedButtons = new HashSet<IDeviceButtonAction>();
            foreach (UIElement elem in ContentCanvas.Children)
            {
                if (elem is KeyLayoutButtonView_KB btn)
                {
                    var viewModel = btn.ViewModel as KeyLayoutButtonViewModel_KB;
                    if (ButtonIsCheckedExtension.GetIsPreviewChecked(btn.KeyButton) || viewModel.IsSelected)
                    {
                        ButtonIsCheckedExtension.SetIsPreviewChecked(btn.KeyButton, false);
                        if (!viewModel.IsSelected)
                        {
                            viewModel.InTranscation = true;
                            viewModel.IsSelected = true;
                            viewModel.InTranscation = false;
                        }
                        selectedButtons.Add(viewModel.DeviceAction);
                    }
                }
            }
            Selected = selectedButtons;
        }

        /// <summary>
        /// Leaving the canvas mid-drag hides the mask and commits the selection, the same as a
        /// button release.
        /// </summary>
        private void KeyboardLayoutCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            if (EnableMouseSelection && MouseSelectMask.Visibility == Visibility.Visible)
            {
                MouseSelectMask.Visibility = Visibility.Collapsed;
                SelectedFinished();
            }
        }
    }
}

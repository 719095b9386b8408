/*
 * Shows a layout's key buttons on a canvas and lets the user pick keys, either one at a time or by
 * dragging a rectangle, then publishes the picked device actions as a set. On each activation it
 * creates one KeyLayoutButtonView per button view model, places it by that model's Position, and
 * removes it again on deactivation. During a drag a mask is shown and the buttons it intersects
 * are marked preview-checked. On release or leave, SelectedFinished turns those previews into
 * IsSelected and rebuilds Selected, which is bound two-way to KeyLayoutViewModel.Selected. The
 * InTranscation flag brackets IsSelected writes made here, so the per-button IsSelected
 * subscription does not re-enter SelectedFinished.
 */
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyLayout.Mutation;
using Galbetor.Utility;
using NLog;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Galbetor.Service.PrimitiveDevice;

namespace Galbetor.UI.KeyLayout
{
    /// <summary>
    /// KeyLayoutView.xaml の相互作用ロジック
    /// </summary>
    public partial class KeyboardLayoutView : ReactiveUI.ReactiveUserControl<KeyLayoutViewModel>
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set of device actions for the selected buttons. On each commit or clear it is replaced
        /// with a new set rather than mutated.
        /// </summary>
        public static DependencyProperty SelectedProperty = DependencyProperty.Register(nameof(Selected), typeof(ISet<IDeviceButtonAction>), typeof(KeyboardLayoutView), new FrameworkPropertyMetadata(default(ISet<IDeviceButtonAction>), OnSelectedChanged));

        private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public ISet<IDeviceButtonAction> Selected
        {
            get { return (ISet<IDeviceButtonAction>)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        /// <summary>
        /// Defaults to false. On change, the callback pushes the flag to every button already on
        /// ContentCanvas.
        /// </summary>
        public static DependencyProperty EnableMouseSelectionProperty = DependencyProperty.Register(nameof(EnableMouseSelection), typeof(bool), typeof(KeyboardLayoutView), new FrameworkPropertyMetadata(false, OnEnableMouseSelectionChanged));

        /// <summary>
        /// Drag anchor in KeyboardLayoutCanvas coordinates. It is set on left-button press and is
        /// one corner of the selection rectangle.
        /// </summary>
        private Point _BeginSelectPoint;
        /// <summary>
        /// Copies EnableMouseSelection into each button's toggle setting, which SetKeyButtonPreview
        /// reads to decide whether a button may be previewed.
        /// </summary>
        private void EnableButtonToggle()
        {
            foreach (var child in ContentCanvas.Children)
            {
                if (child is KeyLayoutButtonView button)
                {
                    button.KeyButton.SetEnableToggle(EnableMouseSelection);
                }
            }
        }

        private static void OnEnableMouseSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as KeyboardLayoutView;
            var enable = (bool)e.NewValue;
            self.EnableButtonToggle();
        }

        public bool EnableMouseSelection
        {
            get { return (bool)GetValue(EnableMouseSelectionProperty); }
            set { SetValue(EnableMouseSelectionProperty, value); }
        }

        public KeyboardLayoutView()
        {
            InitializeComponent();

            // The mask is visible only during a drag, and the move and leave handlers treat its
            // visibility as the drag-in-progress flag.
            MouseSelectMask.Visibility = Visibility.Collapsed;

            this.WhenActivated(disposables =>
            {
                var locator = Splat.Locator.Current.GetService<ReactiveUI.IViewLocator>();
                foreach (var button in this.ViewModel.KeyLayoutButtonViewModels)
                {
                    // The view comes from the Splat-registered view locator for the button view
                    // model and is cast to KeyLayoutButtonView.
                    var buttonView = locator.ResolveView(button) as KeyLayoutButtonView;
                    buttonView.ViewModel = button;

                    buttonView.Width = button.Position.Width;
                    buttonView.Height = button.Position.Height;
                    Logger.Debug("Key {0}x{1} at {2}, {3}", button.Position.Width, button.Position.Height, button.Position.X, button.Position.Y);
                    // SetKeyButtonPreview reads these Canvas.Top/Left values back to hit-test the
                    // drag rectangle.
                    buttonView.SetValue(Canvas.TopProperty, button.Position.Top);
                    buttonView.SetValue(Canvas.LeftProperty, button.Position.Left);

                    buttonView.KeyButton.DataContext = button.BorderPath;
                    buttonView.KeyButton.VerticalContentAlignment = button.Location.Vertical;
                    buttonView.KeyButton.HorizontalContentAlignment = button.Location.Horizontal;


                    ContentCanvas.Children.Add(buttonView);
                    // A re-activation adds fresh views for the same models, so removing these on
                    // deactivation keeps duplicates off the canvas.
                    Disposable.Create(() => ContentCanvas.Children.Remove(buttonView)).DisposeWith(disposables);


                    // WhenAnyValue emits the current value on subscribe, so Skip(1) keeps only
                    // later changes. Changes made while InTranscation is set come from this view's
                    // own batch updates and are ignored.
                    button.WhenAnyValue(x => x.IsSelected).Skip(1).Subscribe(selected =>
                    {
                        if (!button.InTranscation)
                        {
                            SelectedFinished();
                        }
                    }).DisposeWith(disposables);
                }

                // The property callback fires only on a change and may have run before any buttons
                // existed, so the current flag is pushed to the new buttons here.
                EnableButtonToggle();
                this.Bind(ViewModel, x => x.Selected, y => y.Selected).DisposeWith(disposables);

                // The command body is empty, so this subscription is what actually performs the
                // clear after each execution.
                this.ViewModel.ClearAllCommand.Subscribe(_ =>
                {
                    //clear preview
                    foreach (var child in ContentCanvas.Children)
                    {
                        if (child is KeyLayoutButtonView button)
                        {
                            button.KeyButton.SetIsPreviewChecked(false);
                        }
                    }

                    ClearAllSelected();
                }).DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Clears preview marks and deselects each selected button inside an InTranscation bracket,
        /// then publishes one empty set.
        /// </summary>
        private void ClearAllSelected()
        {
            var selected = new HashSet<IDeviceButtonAction>();
            foreach (var child in ContentCanvas.Children)
            {
                if (child is KeyLayoutButtonView button)
                {
                    button.KeyButton.SetIsPreviewChecked(false);
                    if (button.ViewModel.IsSelected)
                    {
                        button.ViewModel.InTranscation = true;
                        button.ViewModel.IsSelected = false;
                        button.ViewModel.InTranscation = false;
                    }
                }
            }

            Selected = selected;
        }

        /// <summary>
        /// Tunneling handler, so it sees the press before child buttons do. It starts a drag by
        /// showing the mask as a 1x1 box at the press point.
        /// </summary>
        private void KeyboardLayoutCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (EnableMouseSelection)
            {
                MouseSelectMask.Visibility = Visibility.Visible;

                _BeginSelectPoint = e.GetPosition(KeyboardLayoutCanvas);
                MouseSelectMask.SetValue(Canvas.LeftProperty, _BeginSelectPoint.X);
                MouseSelectMask.SetValue(Canvas.TopProperty, _BeginSelectPoint.Y);
                MouseSelectMask.Width = 1;
                MouseSelectMask.Height = 1;
            }
        }

        /// <summary>
        /// Commits on every release while mouse selection is enabled, including a plain click with
        /// no drag.
        /// </summary>
        private void KeyboardLayoutCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (EnableMouseSelection)
            {
                MouseSelectMask.Visibility = Visibility.Collapsed;
                SelectedFinished();
            }
        }

        private void KeyboardLayoutCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (EnableMouseSelection && MouseSelectMask.Visibility == Visibility.Visible)
            {
                var p = e.GetPosition(KeyboardLayoutCanvas);
                // A Rect built from two points orders them, so dragging up or left still gives a
                // positive size. For example, begin (100,80) and current (60,120) give Left 60,
                // Top 80, 40 by 40.
                var rect = new Rect(_BeginSelectPoint, p);
                MouseSelectMask.SetValue(Canvas.LeftProperty, rect.Left);
                MouseSelectMask.SetValue(Canvas.TopProperty, rect.Top);
                MouseSelectMask.Width = rect.Width;
                MouseSelectMask.Height = rect.Height;
                // The mask lives in KeyboardLayoutCanvas coordinates but the buttons sit in
                // ContentCanvas, so the rectangle is shifted by ContentCanvas's left and top
                // margin before hit-testing.
                rect.Offset(-this.ContentCanvas.Margin.Left, -this.ContentCanvas.Margin.Top);

                // Areas of 100 or less preview nothing: a 10x10 drag is ignored, while 11x10 (110)
                // is not.
                if (rect.Width * rect.Height > 100)
                {
                    SetKeyButtonPreview(rect);
                }
            }
        }

        /// <summary>
        /// An intersecting button is marked preview-checked if its toggle is enabled and cleared
        /// otherwise. Buttons outside the rectangle are left as they are, so one touched earlier in
        /// the same drag stays previewed.
        /// </summary>
        private void SetKeyButtonPreview(Rect rect)
        {
            foreach (var child in ContentCanvas.Children)
            {
                if (child as UIElement is KeyLayoutButtonView button)
                {
                    // An unset or non-double Canvas.Left/Top counts as 0.
                    var childRect = new Rect(button.GetValue(Canvas.LeftProperty) as double? ?? 0.0, button.GetValue(Canvas.TopProperty) as double? ?? 0.0, button.Width, button.Height);
                    if (rect.IntersectsWith(childRect))
                    {
                        Logger.Debug("SetKeyButton in Preview: {0}", childRect);
                        if (button.KeyButton.GetEnableToggle())
                        {
                            button.KeyButton.SetIsPreviewChecked(true);
                        }
                        else
                        {
                            button.KeyButton.SetIsPreviewChecked(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every button that is previewed or already selected ends up selected with its preview
        /// cleared, and its DeviceAction goes into a new set. Selection only grows here, and a
        /// DeviceAction shared by two buttons appears once.
        /// </summary>
        private void SelectedFinished()
        {
            var selected = new HashSet<IDeviceButtonAction>();
            foreach (var child in ContentCanvas.Children)
            {
                if (child is KeyLayoutButtonView button)
                {
                    if (button.KeyButton.GetIsPreviewChecked() || button.ViewModel.IsSelected)
                    {
                        button.KeyButton.SetIsPreviewChecked(false);

                        if (!button.ViewModel.IsSelected)
                        {
                            // The InTranscation bracket stops this write from re-entering this
                            // method through the IsSelected subscription.
                            button.ViewModel.InTranscation = true;
                            button.ViewModel.IsSelected = true;
                            button.ViewModel.InTranscation = false;
                        }
                        selected.Add(button.ViewModel.DeviceAction);
                    }
                }
            }

            Selected = selected;
        }

        /// <summary>
        /// Commits like a release when the pointer leaves mid-drag, so the drag does not stay open.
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

    public class KeyLayoutViewModel : ReactiveUI.ReactiveObject
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Filled only by the constructor's setup callback. The view enumerates it on activation,
        /// so later additions appear only after re-activation.
        /// </summary>
        public List<KeyLayoutButtonViewModel> KeyLayoutButtonViewModels;
        protected ISet<byte[]> AcceptPS2Set1ScancodeSet;

        public readonly Service.PrimitiveDevice Device;

        public KeyLayoutViewModel(Action<IList<KeyLayoutButtonViewModel>> setup, Service.PrimitiveDevice device)
        {
            Device = device;
            KeyLayoutButtonViewModels = new List<KeyLayoutButtonViewModel>();
            // A null setup leaves the list empty, giving a view with no buttons.
            if (setup != null)
            {
                setup(KeyLayoutButtonViewModels);
            }

            _Selected = new HashSet<IDeviceButtonAction>();

            ClearAllCommand = ReactiveUI.ReactiveCommand.Create(() => { });
        }

        private ISet<IDeviceButtonAction> _Selected;
        public ISet<IDeviceButtonAction> Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                // Raises only when the reference changes. The view always assigns a new HashSet,
                // so each commit notifies even if the contents are equal.
                this.RaiseAndSetIfChanged(ref _Selected, value);
            }
        }

        public readonly ReactiveUI.ReactiveCommand<Unit, Unit> ClearAllCommand;
    }
}

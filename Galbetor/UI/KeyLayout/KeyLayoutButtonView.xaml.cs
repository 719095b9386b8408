/*
 * Shows one keyboard-layout key as a button bound to a KeyLayoutButtonViewModel. On activation it
 * mirrors the view model's IsSelected into the button's checked state, shows KeyName as both
 * content and tooltip, and adds the button to a shared static list. Depending on the button's
 * toggle extension, a click either flips selection or asks the view model for context menu items.
 * When it asks for items, it opens the menu below the button and rewraps every nested item command
 * so the menu closes before the original runs. Mouse enter, mouse leave and focus loss are
 * forwarded to the view model's indicator highlight methods.
 */
using NLog;
using ReactiveUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static ReactiveUI.PropertyBindingMixins;

namespace Galbetor.UI.KeyLayout
{
    /// <summary>
    /// KeyLayoutButtonView.xaml の相互作用ロジック
    /// </summary>
    public partial class KeyLayoutButtonView : ReactiveUserControl<KeyLayoutButtonViewModel>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static, so it is shared by every instance of this view; each activation appends that
        /// control's KeyButton.
        /// </summary>
        public static List<Button> Button_list = new List<Button>();

        public KeyLayoutButtonView()
        {
            InitializeComponent();

            // Everything registered here lives only while the view is active and is disposed on
            // deactivation.
            this.WhenActivated(disposables =>
            {
                // WhenAnyValue also emits the value current at activation, so the button starts in
                // the right checked state.
                this.WhenAnyValue(v => v.ViewModel.IsSelected)
                .Subscribe(x => ButtonIsCheckedExtension.SetIsChecked(KeyButton, x))
                .DisposeWith(disposables);

                this.OneWayBind(ViewModel, m => m.KeyName, v => v.KeyButton.Content).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.KeyName, v => v.KeyButton.ToolTip).DisposeWith(disposables);

                // Runs on every activation, so a view activated twice appears twice in the list.
                Button_list.Add(KeyButton);
                disposables.Add(new CloseMenu(KeyButton));
            });
        }

        /// <summary>
        /// Recursive walk: a null source ends the branch, and entries that are not MenuItems are
        /// skipped. A Button header with a command gets a replacement command that closes
        /// KeyContextMenu first and then runs the original.
        /// </summary>
        private void ProcessButtonCommand(IEnumerable ItemsSource)
        {
            if (ItemsSource != null)
            {
                foreach (var obj in ItemsSource)
                {
                    if (obj is MenuItem item)
                    {
                        if (item.Header is Button SubKeyButton)
                        {
                            if (SubKeyButton.Command != null)
                            {
                                var originalCommand = SubKeyButton.Command;
                                var reactiveCommand = ReactiveCommand.Create(() =>
                                {
                                    KeyContextMenu.IsOpen = false;

                                    // Only a ReactiveCommand<Unit, Unit> is re-run; Subscribe is
                                    // required because ReactiveUI's Execute does nothing until it
                                    // is subscribed.
                                    if (originalCommand is ReactiveCommand<Unit, Unit> _c)
                                    {
                                        _c.Execute().Subscribe();
                                    }
                                });
                                SubKeyButton.Command = reactiveCommand;
                            }
                        }
                        // Submenus get the same wrapping, at any depth.
                        ProcessButtonCommand(item.ItemsSource);
                    }
                }
            }
        }
        private void KeyButton_Click(object sender, RoutedEventArgs e)
        {
            if (KeyButton.ContextMenu != null)
            {
                // With the toggle off, the click opens a generated menu; with it on, the click
                // flips IsSelected, and the activation subscription pushes that back to the
                // button.
                if (!KeyButton.GetEnableToggle())
                {
                    IEnumerable ItemSource = ViewModel.DynamicGenerateKeyActionContextMenu();
                    // A null item source from the view model means no menu is opened.
                    if (ItemSource != null)
                    {
                        KeyButton.ContextMenu.PlacementTarget = sender as UIElement;
                        KeyButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                        KeyButton.ContextMenu.IsOpen = true;
                        KeyButton.ContextMenu.ItemsSource = ItemSource;

                        ProcessButtonCommand(KeyButton.ContextMenu.ItemsSource);

                        // Marks the click handled and re-highlights this key's indicator while the
                        // menu is open.
                        e.Handled = true;
                        ViewModel.KeyButton_MouseEnter();
                    }
                }
                else
                {
                    bool click = ViewModel.IsSelected;
                    ViewModel.IsSelected = (click == false);
                }
            }
        }

        private void KeyButton_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.KeyButton_MouseEnter();
        }

        private void KeyButton_MouseLeave(object sender, MouseEventArgs e)
        {
            ViewModel.KeyButton_MouseLeave();
        }

        private void Button_LostFocus(object sender, RoutedEventArgs e)
        {
            ViewModel.KeyButton_MouseLeave();
        }
    }
}

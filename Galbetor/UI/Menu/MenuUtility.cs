/*
 * Builds WPF menu items for context menus, each with a header TextBlock styled by the application
 * resource "NormalTextBlockOnDark". The command-bearing overloads wrap the caller's
 * ReactiveCommand in a parameterless ReactiveCommand. The wrapper executes the original command
 * with a fixed parameter and subscribes to it. Most wrappers reuse the original command's
 * CanExecute, so the item enables and disables with it. The main overload compares the item text
 * with localized mouse-button and profile names to choose an icon. The action-based helpers
 * forward the action's Name as text and the action, or a device and action tuple, as parameter.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using ReactiveUI;
using Legion.Haller;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using System.Collections;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive;

namespace Galbetor.UI.Menu
{
    public static class MenuUtility
    {
        //create a menu item
        public static MenuItem Create(string text)
        {
            // FindResource throws if the key is missing, and the as cast leaves Style null if the
            // resource is not a Style. This item has no command.
            var template = new TextBlock
            {
                Text = text,
                Style = Application.Current.FindResource ("NormalTextBlockOnDark") as System.Windows.Style
            };

            return new MenuItem
            {
                Header = template,
                IsEnabled = true
            };
        }

        //create menu item with command bindings
        public static MenuItem Create<TParam,TResult>(string text, TParam dataContext,ReactiveCommand<TParam,TResult> command)
        {
            // ReactiveCommand.Execute returns an observable that only runs when subscribed, so the
            // Subscribe call is what actually invokes the command. Passing command.CanExecute
            // keeps the menu item's enabled state in step with it.
            var command1 = ReactiveCommand.Create(() =>
            {
                command.Execute(dataContext).Subscribe();
            }, command.CanExecute);
            // Icons are 22 pixels by default and 20 for profile entries.
            int imgSize = 22;
            //添加鼠标图标
            string mouseType = "";
            // Matching uses the translations of the current language, so text must equal a
            // localized string exactly. The first match wins. Unmatched text leaves mouseType
            // empty, which produces a plain item with no icon.
            if (text == Internationalization.FindString("sytemex.Keyboard.MouseLeft"))
                mouseType = "Left_Click";
            else if (text == Internationalization.FindString("sytemex.Keyboard.MouseRight"))
                mouseType = "Right_Click";
            else if (text == Internationalization.FindString("sytemex.Keyboard.MouseMiddle"))
                mouseType = "Wheel_Click";
            else if (text == Internationalization.FindString("sytemex.Keyboard.Mouse4"))
                mouseType = "Side_Back";
            else if (text == Internationalization.FindString("sytemex.Keyboard.Mouse5"))
                mouseType = "Side_Front";
            else if (text == Internationalization.FindString("sytemex.Keyboard.Mouseup"))
                mouseType = "Wheel_UP";
            else if (text == Internationalization.FindString("sytemex.Keyboard.Mousedown"))
                mouseType = "Wheel_Down";
            else if (text == Internationalization.FindString("sytemex.Keyboard.Profile1")) 
                mouseType = "profile_1";
            else if (text == Internationalization.FindString("sytemex.Keyboard.Profile2"))
                mouseType = "profile_2";
            else if (text == Internationalization.FindString("sytemex.Keyboard.Profile3"))
                mouseType = "profile_3";


            // For example, text equal to the Profile2 translation gives "profile_2", which
            // contains "profile_", so the icon shrinks to 20.
            if (mouseType.Contains("profile_")) 
                imgSize = 20;

            // No recognised name: a text-only item that still carries the wrapped command and
            // parameter.
            if (string.IsNullOrEmpty(mouseType)) {
                return new MenuItem
                {
                    Header = new TextBlock
                    {
                        Text = text,
                        Style = Application.Current.FindResource("NormalTextBlockOnDark") as System.Windows.Style
                    },
                    Command = command1,
                    DataContext = dataContext,
                };
            }
            else
            {
                string style = "NormalTextBlockOnDark";

                // The image file name is mouseType itself, so "Wheel_UP" loads Wheel_UP.png from
                // the module's Media folder. Renaming a mouseType string means renaming the image
                // file to match.
                var imgMouse = new Image()
                {
                    Source = new BitmapImage(new Uri(String.Format(@"pack://application:,,,/Module/KG828UR/Media/{0}.png", mouseType))),
                    Width = imgSize,
                    Height = imgSize,
                    Margin = new Thickness(13, 0, 0, 0),
                };

                // The header's negative left margin pulls the text back toward the icon, against
                // the icon's 13-pixel left margin.
                return new MenuItem
                {
                    Header = new TextBlock
                    {
                        Text = text,
                        Style = Application.Current.FindResource(style) as System.Windows.Style,
                        Margin = new Thickness(-38, 0, 0, 0),
                    },
                    Command = command1,
                    DataContext = dataContext,
                    Icon = imgMouse,
                }; ;
            }
        }

        //create a menu item with command binding
        public static MenuItem Create<TParam,TResult>(string text, ReactiveCommand<TParam,TResult> command)
        {
            var template = new TextBlock
            {
                Text = text,
                Style = Application.Current.FindResource ("NormalTextBlockOnDark") as System.Windows.Style
            };
            // Execute() runs the command with TParam's default value. DataContext is set to the
            // text, not to a parameter.
            var command1 = ReactiveCommand.Create(() =>
            {
                command.Execute().Subscribe();
            }, command.CanExecute);
            return new MenuItem
            {
                Header = template,
                Command = command1,
                DataContext = text
            };
            
        }
        /// <summary>
        /// Rapid-trigger entry with a fixed settings icon. It is enabled when rtCount is below 20
        /// or btnName contains "RT". For example, rtCount 20 with btnName "F1" is disabled, while
        /// "RT_F1" stays enabled at any count.
        /// </summary>
        public static MenuItem Create_RapidTrigger<TParam, TResult>(string text, TParam dataContext, string btnName, int rtCount, ReactiveCommand<TParam, TResult> command)
        {
            var command1 = ReactiveCommand.Create(() =>
            {
                command.Execute(dataContext).Subscribe();
            }, command.CanExecute);

            string style = "NormalTextBlockOnDark";

            var icon = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/Media/Icons/setting.png")),
                Width = 17.5,
                Height = 17.5,
                Margin = new Thickness(43, 0, 0, 0),
            };

            return new MenuItem
            {
                Header = new TextBlock
                {
                    Text = text,
                    Style = Application.Current.FindResource(style) as System.Windows.Style,
                    Margin = new Thickness(-36, 0, 0, 0),
                },
                Command = command1,
                DataContext = dataContext,
                Icon = icon,
                IsEnabled = (rtCount < 20 || btnName.Contains("RT")),
            };
        }

        //create a menu based on a button action, text and command bindings
        public static MenuItem CreateFromAction<TResult>(IDeviceButtonAction deviceButtonAction, IBareButtonAction buttonAction, ReactiveCommand<(IDeviceButtonAction deviceButtonAction, IBareButtonAction buttonAction), TResult> command)
        {
            // The tuple becomes both the command parameter and the DataContext, and the action
            // name goes through the icon matching above.
            return Create(buttonAction.Name, (deviceButtonAction, buttonAction), command);
        }

        //create a menu based on a button action, text and command bindings
        public static MenuItem CreateFromAction<TResult>(IBareButtonAction buttonAction, ReactiveCommand<IBareButtonAction, TResult> command)
        {
            // The bare action itself is the parameter, so the command receives the
            // IBareButtonAction directly.
            return Create(buttonAction.Name, buttonAction, command);
        }

        //create a menu with a submenu
        public static MenuItem CreateSubmenu(string text, IEnumerable ItemsSource)
        {

            // The item's children come entirely from ItemsSource, and the header carries no
            // command.
            var template = new TextBlock
            {
                Text = text,
                Style = Application.Current.FindResource("NormalTextBlockOnDark") as System.Windows.Style
            };
            return new MenuItem
            {
                Header = template,
                ItemsSource = ItemsSource
            };
        }

        /// <summary>
        /// The header is a Button bound to the wrapped command, so clicking it runs the command
        /// while hovering opens Submenu. No CanExecute is passed, unlike the other wrappers.
        /// </summary>
        public static MenuItem CreateButtonSubmenu<TParam, TResult>(string text, System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.Control> Submenu, TParam param, ReactiveCommand<TParam, TResult> command)
        {
            var menu = new MenuItem
            {
                ItemsSource = Submenu
            };
            var command1 = ReactiveCommand.Create(() =>
            {
                command.Execute(param).Subscribe();
            });
            var subMenuHeader = new Button
            {
                Content = new TextBlock
                {
                    Text = text,
                    Style = Application.Current.FindResource("NormalTextBlockOnDark") as System.Windows.Style
                },
                Style = Application.Current.FindResource("MenuButtonStyle") as System.Windows.Style,
                Command = command1
            };
            menu.Header = subMenuHeader;
            return menu;
        }

        public static MenuItem CreateSubmenuFromAction<TResult>(IDeviceButtonAction deviceButtonAction, IBareButtonAction buttonAction, ObservableCollection<Control> Submenu, ReactiveCommand<(IDeviceButtonAction deviceButtonAction, IBareButtonAction buttonAction), TResult> command)
        {
            // The device and action tuple is fixed as the header button's command parameter when
            // the menu is built.
            return CreateButtonSubmenu(buttonAction.Name, Submenu, (deviceButtonAction, buttonAction), command);
        }
    }
}

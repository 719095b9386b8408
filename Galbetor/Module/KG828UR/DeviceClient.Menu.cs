/*
 * Supplies the keyboard's device icon and builds the context menu for one key's action. Each menu
 * item pairs a localized label and the clicked button with a ReactiveUI command. Each command
 * posts a (button, action) tuple on the Bus under "ChangeKeyAction" and then calls
 * ProfileView.SetButtonClick. Fixed actions come from KeyboardActionTable or from the button's own
 * DefaultAction. Media actions come from LoadMedia, and custom bindings come from a modal
 * BindKeyWindow.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Legion.Haller;
using Newtonsoft.Json.Linq;
using Galbetor.Module.Interface;
using Galbetor.Module.KG828UR.Protocol;
using Galbetor.Module.KG828UR.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using NLog;
using ReactiveUI;

namespace Galbetor.Module.KG828UR
{
    public partial class DeviceClient : IDeviceClient
    {

        #region Device Icon

        public override ImageSource GetDeviceIcon()
        {
            // A new BitmapImage is created from the relative path on every call, and nothing is
            // cached.
            return new BitmapImage(new Uri(@"\Module\KG828UR\Media\DeviceIcon.png", UriKind.Relative));
        }

        #endregion Device Icon

        #region Key Action Context Menu

        /// <summary>
        /// Every command here sends ChangeKeyAction. The constructor turns that into
        /// ProfileChangeKeyAction for the selected profile, then calls ProfileView.SetButtonClick.
        /// </summary>
        public override ObservableCollection<Control> GenerateKeyActionContextMenu(IDeviceButtonAction deviceButtonAction)
        {

            // This is the only command whose parameter is a tuple. It is handed to LoadMedia, so
            // each media entry supplies both the button and its chosen bare action. The other
            // commands take only the button and choose the action themselves.
            var ChangeKeyActionCommand = ReactiveCommand.Create<(IDeviceButtonAction deviceButtonAction, IBareButtonAction bareButtonAction), Unit>(param =>
            {
                Bus.SendMessage(param, "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Sends the button's own DefaultAction, so what "restore" means depends on the button,
            // not on a table entry.
            var ChangeKeyActionToDefaultCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                Bus.SendMessage((param, param.DefaultAction), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // The Disable, LightingNoOff, LightingSwitch and GameModeNoOff commands differ only in
            // which fixed KeyboardActionTable entry they send.
            var ChangeKeyActionToDisableCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                Bus.SendMessage((param, KeyboardActionTable.Disable), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var ChangeKeyActionToLightingNoOffCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                Bus.SendMessage((param, KeyboardActionTable.LightingNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            var ChangeKeyActionToLightingSwitchCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                Bus.SendMessage((param, KeyboardActionTable.LightingSwitch), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });


            var ChangeKeyActionToGameModeNoOffCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                Bus.SendMessage((param, KeyboardActionTable.GameModeNoOff), "ChangeKeyAction");
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // Opens a modal dialog. The action is sent only when the dialog returns true with an
            // action set and its name differs from the current action's name. SetButtonClick runs
            // even on cancel.
            var BindKeyActionCommand = ReactiveCommand.Create((IDeviceButtonAction param) =>
            {
                // Setting Owner ties the dialog to the main window. ShowDialog blocks until the
                // dialog closes, so DialogResult and mKBAction are final when they are read below.
                var wndBindKey = new BindKeyWindow(Disposables) { Owner = Application.Current.MainWindow };
                wndBindKey.ShowDialog();
                var wndres = wndBindKey.DialogResult;
                if (wndres == true && wndBindKey.mKBAction != null)
                {
                    // Compares the text in the dialog's key-name field with the name of the
                    // current action. For example, if the key is already bound to "A" and the user
                    // picks "A" again, no message is sent, and only SetButtonClick runs.
                    if (!wndBindKey.TextKeyName.Text.Equals(param.CurrentAction.Name))
                        Bus.SendMessage((param, (IBareButtonAction)wndBindKey.mKBAction), "ChangeKeyAction");
                }
                ProfileView.SetButtonClick();
                return Unit.Default;
            });

            // The menu shows in this order, starting with the media submenu.
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateSubmenu(
                    Internationalization.FindString("Legion.Media"),LoadMedia(deviceButtonAction,ChangeKeyActionCommand)

                ),

                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.BindKey"),deviceButtonAction, BindKeyActionCommand),

                MenuUtility.Create(Internationalization.FindString("Legion.Keyboard.GameModeNoOff"),deviceButtonAction, ChangeKeyActionToGameModeNoOffCommand),

                MenuUtility.Create(Internationalization.FindString("Legion.Mouse.LightingNoOff"),deviceButtonAction, ChangeKeyActionToLightingNoOffCommand),

                MenuUtility.Create(Internationalization.FindString("Legion.Mouse.LightingSwitch"),deviceButtonAction, ChangeKeyActionToLightingSwitchCommand),

                MenuUtility.Create(Internationalization.FindString("Legion.Action.Disable"),deviceButtonAction, ChangeKeyActionToDisableCommand),

                MenuUtility.Create(Internationalization.FindString("Legion.RestoreToDefault"),deviceButtonAction, ChangeKeyActionToDefaultCommand)
            };
        }

        #endregion Key Action Context Menu


    }
}

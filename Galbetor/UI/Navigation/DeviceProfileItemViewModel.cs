/*
 * Holds the state and commands for one entry in a device's profile list. Each constructor wraps
 * the list-level commands it receives into parameterless per-item commands that pass this item as
 * the argument, so the view can bind them directly. The edit button is shown only when both delete
 * and rename commands are supplied. The profile type chosen at construction decides which of three
 * slot icons is visible. The longer constructor also takes a profile type and three optional
 * slot-change commands.
 */
using Galbetor.Module.Interface;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;

namespace Galbetor.UI.Navigation
{
    public class DeviceProfileItemViewModel : ReactiveObject, IRoutableDeviceProfile
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// SetProfileIcon maps a type of 1, 2 or 3 to one visible slot icon; any other value shows
        /// none.
        /// </summary>
        private int _ProfileType = 0;
        private string _ProfileName;

        /// <summary>
        /// All slot icons start Hidden until SetProfileIcon runs.
        /// </summary>
        private Visibility _ProfileIcon1_Visib = Visibility.Hidden;
        private Visibility _ProfileIcon2_Visib = Visibility.Hidden;
        private Visibility _ProfileIcon3_Visib = Visibility.Hidden;

        public IProfileDetail Detail { get; }

        /// <summary>
        /// Public fields assigned only in the constructors; any that a constructor does not assign
        /// stay null.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CommandDelete;
        public ReactiveCommand<Unit, Unit> CommandRename;
        public ReactiveCommand<Unit, Unit> CommandSelect;
        public ReactiveCommand<Unit, Unit> CommandMenuSelect;

        public ReactiveCommand<Unit, Unit> CommandProfile1;
        public ReactiveCommand<Unit, Unit> CommandProfile2;
        public ReactiveCommand<Unit, Unit> CommandProfile3;

        public int ProfileType
        {
            get => _ProfileType;
            set => this.RaiseAndSetIfChanged(ref _ProfileType, value);
        }

        public string ProfileName
        {
            get => _ProfileName;
            set => this.RaiseAndSetIfChanged(ref _ProfileName, value);
        }

        public Visibility ProfileIcon1_Visib
        {
            get => _ProfileIcon1_Visib;
            set => this.RaiseAndSetIfChanged(ref _ProfileIcon1_Visib, value);
        }
        public Visibility ProfileIcon2_Visib
        {
            get => _ProfileIcon2_Visib;
            set => this.RaiseAndSetIfChanged(ref _ProfileIcon2_Visib, value);
        }
        public Visibility ProfileIcon3_Visib
        {
            get => _ProfileIcon3_Visib;
            set => this.RaiseAndSetIfChanged(ref _ProfileIcon3_Visib, value);
        }
        
        /// <summary>
        /// Fixed at construction: Visible only when both delete and rename commands were given.
        /// </summary>
        public Visibility EditVisibility { get; }

        private IDeviceWithProfileClient _CurrentDeviceClient;
        public IDeviceWithProfileClient CurrentDeviceClient
        {
            get => _CurrentDeviceClient;
            set => this.RaiseAndSetIfChanged(ref _CurrentDeviceClient, value);
        }

        /// <summary>
        /// Creates an item with profile type 0, so no slot icon is visible and the three slot
        /// commands are left unassigned.
        /// </summary>
        public DeviceProfileItemViewModel(IDeviceWithProfileClient deviceClient, IProfileDetail detail, string profileName, ReactiveCommand<IRoutableDeviceProfile, Unit> selectProfileCommand,
                                                    ReactiveCommand<IRoutableDeviceProfile, Unit> deleteProfileCommand = null, ReactiveCommand<IRoutableDeviceProfile, Unit> renameProfileCommand = null)
        {
            CurrentDeviceClient = deviceClient;
            CommandSelect = ReactiveCommand.Create(() =>
            {
                // Resolves the message bus registered under this device's path and sends this item
                // with the "ProfileClicked" contract.
                Locator.Current.GetService<MessageBus>(deviceClient.Device.DevicePath).SendMessage<IRoutableDeviceProfile>(this, "ProfileClicked");
            });

            // For example, passing a delete command but a null rename command still hides the edit
            // button.
            if (deleteProfileCommand == null || renameProfileCommand == null)
            {
                EditVisibility = Visibility.Hidden;
            }
            else
            {
                EditVisibility = Visibility.Visible;
            }
            // The backing field is assigned directly, so no change notification is raised during
            // construction.
            _ProfileName = profileName;
            SetProfileIcon(0);
            Detail = detail;
            CommandSelect = ReactiveCommand.Create(() => { selectProfileCommand.Execute(this).Subscribe(); });
            // In this constructor the edit button's command does nothing when executed.
            CommandMenuSelect = ReactiveCommand.Create(() => { return; });
            if (deleteProfileCommand != null)
            {
                // Reuses the list-level delete command's CanExecute, so this item's delete entry
                // is disabled whenever that command cannot run; rename has no such condition.
                CommandDelete = ReactiveCommand.Create(() => { deleteProfileCommand.Execute(this).Subscribe(); }, deleteProfileCommand.CanExecute);
            }
            if(renameProfileCommand != null)
            {
                CommandRename = ReactiveCommand.Create(() => { renameProfileCommand.Execute(this).Subscribe(); });
            }
            if (renameProfileCommand != null)
            {
                CommandRename = ReactiveCommand.Create(() => { renameProfileCommand.Execute(this).Subscribe(); });
            }
        }

        /// <summary>
        /// Same wiring as the first constructor, plus a stored profile type that decides the slot
        /// icons and three optional slot-change commands.
        /// </summary>
        public DeviceProfileItemViewModel(IDeviceWithProfileClient deviceClient, IProfileDetail detail, string profileName, int profileType, ReactiveCommand<IRoutableDeviceProfile, Unit> selectProfileCommand, 
                                                    ReactiveCommand<IRoutableDeviceProfile, Unit> deleteProfileCommand = null, ReactiveCommand<IRoutableDeviceProfile, Unit> renameProfileCommand = null,
                                                    ReactiveCommand<IRoutableDeviceProfile, Unit> changeProfile1 = null, ReactiveCommand<IRoutableDeviceProfile, Unit> changeProfile2 = null,
                                                    ReactiveCommand<IRoutableDeviceProfile, Unit> changeProfile3 = null)
        {
            CurrentDeviceClient = deviceClient;
            CommandSelect = ReactiveCommand.Create(() =>
            {
                Locator.Current.GetService<MessageBus>(deviceClient.Device.DevicePath).SendMessage<IRoutableDeviceProfile>(this, "ProfileClicked");
            });

            if (deleteProfileCommand == null || renameProfileCommand == null)
            {
                EditVisibility = Visibility.Hidden;
            }
            else
            {
                EditVisibility = Visibility.Visible;
            }
            _ProfileName = profileName;
            _ProfileType = profileType;
            // Uses the stored type, so for example a type of 1 leaves only ProfileIcon1 Visible
            // before the view binds.
            SetProfileIcon(_ProfileType);
            Detail = detail;
            CommandSelect = ReactiveCommand.Create(() => { selectProfileCommand.Execute(this).Subscribe(); });
            // Here the edit button's command also runs the selection command, so opening the edit
            // menu selects this profile as well.
            CommandMenuSelect = ReactiveCommand.Create(() => { selectProfileCommand.Execute(this).Subscribe(); });
            if (deleteProfileCommand != null)
            {
                CommandDelete = ReactiveCommand.Create(() => { deleteProfileCommand.Execute(this).Subscribe(); }, deleteProfileCommand.CanExecute);
            }
            if (renameProfileCommand != null)
            {
                CommandRename = ReactiveCommand.Create(() => { renameProfileCommand.Execute(this).Subscribe(); });
            }
            if (renameProfileCommand != null)
            {
                CommandRename = ReactiveCommand.Create(() => { renameProfileCommand.Execute(this).Subscribe(); });
            }
            // Each slot command is created only when its list-level command is supplied, and it
            // forwards this item to that command.
            if (changeProfile1 != null)
            {
                CommandProfile1 = ReactiveCommand.Create(() => { changeProfile1.Execute(this).Subscribe(); });
            }
            if (changeProfile2 != null)
            {
                CommandProfile2 = ReactiveCommand.Create(() => { changeProfile2.Execute(this).Subscribe(); });
            }
            if (changeProfile3 != null)
            {
                CommandProfile3 = ReactiveCommand.Create(() => { changeProfile3.Execute(this).Subscribe(); });
            }
        }

        /// <summary>
        /// Resets all three icons to Hidden, then shows at most one: 2 makes only ProfileIcon2
        /// Visible, while 0, negative values or values above 3 leave all hidden. It writes the
        /// backing fields directly, so no property-change notification is raised.
        /// </summary>
        public void SetProfileIcon(int profileType)
        {
            _ProfileIcon1_Visib = Visibility.Hidden;
            _ProfileIcon2_Visib = Visibility.Hidden;
            _ProfileIcon3_Visib = Visibility.Hidden;
            switch (profileType)
            {
                case 0:
                    break;
                case 1:
                    _ProfileIcon1_Visib = Visibility.Visible;
                    break;
                case 2:
                    _ProfileIcon2_Visib = Visibility.Visible;
                    break;
                case 3:
                    _ProfileIcon3_Visib = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }
    }
}

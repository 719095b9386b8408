/*
 * Presents one connected device in the navigation list as a view model: it keeps the device's
 * name, icon, edit and restore visibility, and its profiles, and exposes reactive commands for
 * restoring factory settings and for creating, deleting, renaming, selecting and tagging profiles.
 * Most commands first show a modal dialog owned by the main window and only call the device client
 * when it returns true. Choosing a profile, through the SelectedProfile setter or the
 * SetCurrentProfile methods, may write that profile to the device, publishes
 * "OnSelectedDeviceByProfileClicked" on the MessageBus, and calls RouteTo to show the profile's
 * Detail view. Each profile can carry a type of 1, 2 or 3, and SetChagneProfile moves a type onto
 * one profile by first setting any profile in Profiles that holds it back to 0.
 */
namespace Galbetor.UI.Navigation
{
    using Galbetor.Module.Interface;
    using Galbetor.Service;
    using Galbetor.UI;
    using Galbetor.UI.Profile;
    using NLog;
    using ReactiveUI;
    using Splat;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class DeviceItemViewModel : ReactiveObject, IDisposable, IRoutableDeviceWithProfile
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        string _Name;
        public string Name
        {
            get => _Name;
            set => this.RaiseAndSetIfChanged(ref _Name, value);
        }

        Visibility _EditVisibility;
        public Visibility EditVisibility
        {
            get => _EditVisibility;
            set => this.RaiseAndSetIfChanged(ref _EditVisibility, value);
        }

        Visibility _RestoreVisibility;
        public Visibility RestoreVisibility
        {
            get => _RestoreVisibility;
            set => this.RaiseAndSetIfChanged(ref _RestoreVisibility, value);
        }

        ImageSource _DeviceIcon;
        public ImageSource DeviceIcon
        {
            get => _DeviceIcon;
            set => this.RaiseAndSetIfChanged(ref _DeviceIcon, value);
        }

        /// <summary>
        /// Starts empty in the constructor; the create and delete predicates watch its Count, so
        /// adding or removing items here turns those commands on and off.
        /// </summary>
        ObservableCollection<IRoutableDeviceProfile> _Profiles;
        public ObservableCollection<IRoutableDeviceProfile> Profiles
        {
            get => _Profiles;
            set => this.RaiseAndSetIfChanged(ref _Profiles, value);
        }

        /// <summary>
        /// Resets the selected profile's host router to its Detail view, then calls a public
        /// parameterless OnSelected method on that view by reflection if its type has one; does
        /// nothing while no profile is selected.
        /// </summary>
        public void RouteTo()
        {
            if (_SelectedProfile != null)
            {
                _SelectedProfile.Detail.HostScreen.Router.NavigateAndReset.Execute(_SelectedProfile.Detail).Subscribe();
                var method = _SelectedProfile.Detail.GetType().GetMethod("OnSelected");
                if (method != null)
                {
                    method.Invoke(_SelectedProfile.Detail, new object[] { });
                }
            }
        }

        IRoutableDeviceProfile _SelectedProfile;
        public IRoutableDeviceProfile SelectedProfile
        {
            get => _SelectedProfile;
            // The steps after RaiseAndSetIfChanged run on every assignment, even when the value is
            // unchanged: a non-null profile is written to the device and announced each time, and
            // RouteTo runs even for null.
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedProfile, value);
                if (_SelectedProfile != null)
                {
                    DisposeProfileView(_SelectedProfile);
                    CurrentDeviceClient.WriteCurrentProfileToDevice(_SelectedProfile);

                    MessageBus.Current.SendMessage(this, "OnSelectedDeviceByProfileClicked");
                }

                RouteTo();
            }
        }

        protected void DisposeProfileView(IRoutableDeviceProfile sp) {
        }

        /// <summary>
        /// Supplies the device, its profile limit and every device-side profile operation; Device
        /// and Dispose both go through it.
        /// </summary>
        public IDeviceWithProfileClient CurrentDeviceClient { get; }
        public PrimitiveDevice Device => CurrentDeviceClient.Device;

        string _CreateProfileCommandTips;
        public string CreateProfileCommandTips
        {
            get => _CreateProfileCommandTips;
            set => this.RaiseAndSetIfChanged(ref _CreateProfileCommandTips, value);
        }

        public ReactiveCommand<Unit, Unit> CommandRestore;

        public ReactiveCommand<Unit, Unit> CreateProfileCommand;
        public ReactiveCommand<IRoutableDeviceProfile, Unit> DeleteProfileCommand { get; protected set; }

        public ReactiveCommand<IRoutableDeviceProfile, Unit> RenameProfileCommand { get; protected set; }

        public ReactiveCommand<IRoutableDeviceProfile, Unit> SelectProfileCommand { get; protected set; }

        public ReactiveCommand<IRoutableDeviceProfile, Unit> ChangeProfile1Command { get; protected set; }
        public ReactiveCommand<IRoutableDeviceProfile, Unit> ChangeProfile2Command { get; protected set; }
        public ReactiveCommand<IRoutableDeviceProfile, Unit> ChangeProfile3Command { get; protected set; }

        /// <summary>
        /// Created empty in the constructor and disposed first in Dispose.
        /// </summary>
        protected CompositeDisposable Disposables;

        public DeviceItemViewModel(IDeviceWithProfileClient deviceClient, ImageSource deviceIcon)
        {
            DeviceIcon = deviceIcon;
            CurrentDeviceClient = deviceClient;
            Profiles = new ObservableCollection<IRoutableDeviceProfile>();
            // Watches Profiles.Count so creation is allowed only below the client's limit; with a
            // limit of 5, four profiles enable the command and five disable it.
            var CreateProfilePredicate = this.WhenAny(x => x.Profiles.Count, v => v.Value < deviceClient.ProfileCountLimitation);
            // Profiles was just created empty, so this branch runs only when the limit is zero or
            // negative.
            if (Profiles.Count >= deviceClient.ProfileCountLimitation)
            {
                CreateProfileCommandTips = string.Format("TODO: You have created {0} profile(s), and limitation is {1}", Profiles.Count, deviceClient.ProfileCountLimitation);
            }

            EditVisibility = Visibility.Hidden;
            RestoreVisibility = Visibility.Visible;

            Disposables = new CompositeDisposable();

            Name = deviceClient.Device.ModelName;

            // Deletion is normally allowed only while more than one profile exists; for names
            // containing any of the four substrings it needs more than three, so with three
            // profiles the command is disabled.
            IObservable<bool> DeleteProfilePredicate = this.WhenAny(x => x.Profiles.Count, c => c.Value > 1);
            if (Name.Contains("836") || Name.Contains("837") || Name.Contains("838") || Name.Contains("839")) {
                DeleteProfilePredicate = this.WhenAny(x => x.Profiles.Count, c => c.Value > 3);
            }
            CommandRestore = ReactiveCommand.Create(() =>
            {
                RestoreConfirmWindow WindowConfirm = new RestoreConfirmWindow(deviceClient.Disposables);
                WindowConfirm.Owner = Application.Current.MainWindow;
                WindowConfirm.ShowDialog();

                var dr = WindowConfirm.DialogResult;
                // DialogResult is a nullable bool, so null (dialog closed without a result) is
                // treated like false.
                if (dr != null && dr == true)
                {
                    deviceClient.RestoreToFactory();

                    // The remove, two-second wait and reload run on the task pool scheduler, so
                    // the Thread.Sleep blocks a pool thread rather than the UI thread.
                    Scheduler.Schedule(RxApp.TaskpoolScheduler, () =>
                    {
                        MessageBus.Current.SendMessage(deviceClient.Device, "RemoveDeviceManually");
                        System.Threading.Thread.Sleep(2000);
                        MessageBus.Current.SendMessage(deviceClient.Device, "LoadDeviceManually");
                    });
                }
            });

            CreateProfileCommand = ReactiveCommand.Create(() =>
            {
                NewProfileWindow NewWindow = new NewProfileWindow(deviceClient.Disposables);
                NewWindow.Owner = Application.Current.MainWindow;
                // The dialog receives a fresh set of the current profile names.
                NewWindow.NameList = GetProfileNames();
                NewWindow.ShowDialog();

                var DialogResult = NewWindow.DialogResult;
                if (DialogResult != null && DialogResult == true)
                {
                    IRoutableDeviceProfile p = deviceClient.CreateProfile(NewWindow.TextProfileName.Text);
                    if (p != null)
                    {
                        // A null result from CreateProfile leaves Profiles unchanged.
                        Profiles.Add(p);
                    }
                }
            }, CreateProfilePredicate);

            SelectProfileCommand = ReactiveCommand.Create<IRoutableDeviceProfile, Unit>((IRoutableDeviceProfile p) =>
            {
                bool isSelectedChanged = false;
                if (SelectedProfile != p)
                {
                    SelectedProfile = p;
                    isSelectedChanged = true;
                }

                // For names containing none of the three substrings the message is sent on every
                // click; for names containing any of them it is sent only when the selection
                // actually changed.
                if ((!Name.Contains("VK600"))
                    && (!Name.Contains("VK720")) && (!Name.Contains("VK520")) || isSelectedChanged) {
                    MessageBus.Current.SendMessage(this, "OnSelectedDeviceByProfileClicked");
                }

                return Unit.Default;
            });

            DeleteProfileCommand = ReactiveCommand.Create<IRoutableDeviceProfile, Unit>((IRoutableDeviceProfile p) =>
            {
                var WindowConfirm = new DeleteProfileConfirmWindow(deviceClient.Disposables);
                WindowConfirm.Owner = Application.Current.MainWindow;
                WindowConfirm.ShowDialog();

                var dr = WindowConfirm.DialogResult;
                if (dr != null && dr == true)
                {
                    deviceClient.DeleteProfile(p);
                    // Removing from Profiles lowers Count, which re-evaluates the delete and
                    // create predicates; the profile's Detail is then disposed if it implements
                    // IDisposable.
                    Profiles.Remove(p);
                    (p.Detail as IDisposable)?.Dispose();
                }

                return Unit.Default;
            }, DeleteProfilePredicate);

            RenameProfileCommand = ReactiveCommand.Create<IRoutableDeviceProfile, Unit>((IRoutableDeviceProfile p) =>
            {
                var WindowChangeProfileName = new ChangeProfileNameWindow(deviceClient.Disposables);
                WindowChangeProfileName.Owner = Application.Current.MainWindow;

                WindowChangeProfileName.NameList = GetProfileNames();
                // The profile's own name is taken out of the set passed to the dialog; this
                // affects only the copy GetProfileNames returned.
                WindowChangeProfileName.NameList.Remove(p.ProfileName);
                WindowChangeProfileName.TextProfileName.Text = p.ProfileName;
                WindowChangeProfileName.MoveCaretEnd();
                WindowChangeProfileName.ShowDialog();

                var dr = WindowChangeProfileName.DialogResult;
                if (dr != null && dr == true)
                {
                    // The device is told only when the text differs, and the local name is updated
                    // before RenameProfile receives it.
                    if (p.ProfileName != WindowChangeProfileName.TextProfileName.Text)
                    {
                        p.ProfileName = WindowChangeProfileName.TextProfileName.Text;
                        deviceClient.RenameProfile(p, p.ProfileName);
                    }
                }

                return Unit.Default;
            });

            // Acts as a toggle: a profile already of type 1 goes back to 0, otherwise it takes
            // type 1 from whichever profile held it; the commands for types 2 and 3 follow the
            // same pattern.
            ChangeProfile1Command = ReactiveCommand.Create<IRoutableDeviceProfile, Unit>((IRoutableDeviceProfile p) =>
            {
                if (p.ProfileType == 1) {
                    //取消档案1
                    SetProfileCancel(deviceClient, p);
                    return Unit.Default;
                }
                SetChagneProfile(deviceClient, p, 1);
                return Unit.Default;
            });
            ChangeProfile2Command = ReactiveCommand.Create<IRoutableDeviceProfile, Unit>((IRoutableDeviceProfile p) =>
            {
                if (p.ProfileType == 2) {
                    //取消档案2
                    SetProfileCancel(deviceClient, p);
                    return Unit.Default;
                }
                //切换档案2
                SetChagneProfile(deviceClient, p, 2);
                return Unit.Default;
            });
            ChangeProfile3Command = ReactiveCommand.Create<IRoutableDeviceProfile, Unit>((IRoutableDeviceProfile p) =>
            {
                if (p.ProfileType == 3) {
                    //取消档案3
                    SetProfileCancel(deviceClient, p);
                    return Unit.Default;
                }
                //切换档案3
                SetChagneProfile(deviceClient, p, 3);
                return Unit.Default;
            });
        }
        /// <summary>
        /// Any profile in Profiles already holding profileType is first set to 0 and reported with
        /// p as null, then p gets the type and is reported with the second profile argument as
        /// null; for example moving type 2 from profile A to B makes the calls (null, A, 0) and
        /// then (B, null, 2).
        /// </summary>
        public void SetChagneProfile(IDeviceWithProfileClient deviceClient, IRoutableDeviceProfile p, int profileType) {

            foreach (var profile in Profiles) {
                if (profile.ProfileType == profileType) {
                    //这个档案已经是档案类型了，改为使用中
                    SetProfileIcon(profile, 0);
                    deviceClient.ChangeProfile(null, profile, 0);//通知底层 把原来的档案设置为使用中
                }
            }
            SetProfileIcon(p, profileType);
            deviceClient.ChangeProfile(p, null, profileType);//通知底层
        }
        /// <summary>
        /// All three icons are hidden first, so 0 or any value other than 1, 2 or 3 leaves none
        /// shown, while ProfileType still stores that value.
        /// </summary>
        public void SetProfileIcon(IRoutableDeviceProfile p, int profileType) {
            p.ProfileType = profileType;
            p.ProfileIcon1_Visib = Visibility.Hidden;
            p.ProfileIcon2_Visib = Visibility.Hidden;
            p.ProfileIcon3_Visib = Visibility.Hidden;

            switch (profileType) {
                case 1:
                p.ProfileIcon1_Visib = Visibility.Visible;
                break;
                case 2:
                p.ProfileIcon2_Visib = Visibility.Visible;
                break;
                case 3:
                p.ProfileIcon3_Visib = Visibility.Visible;
                break;
                default:
                    return;
            }
        }
        /// <summary>
        /// Clears the profile's type to 0, hiding all three icons, and reports it to the device
        /// client in the same (null, profile, 0) form SetChagneProfile uses.
        /// </summary>
        private void SetProfileCancel(IDeviceWithProfileClient deviceClient, IRoutableDeviceProfile profile) {
            //无设定类型
            SetProfileIcon(profile, 0);

            deviceClient.ChangeProfile(null, profile, 0);//告知底层修改
        }
        #region private methods

        /// <summary>
        /// Returns a new set on each call, so callers may change it freely; profiles with the same
        /// name add only one entry.
        /// </summary>
        private ISet<string> GetProfileNames()
        {
            HashSet<string> NameSet = new HashSet<string>();

            foreach (IRoutableDeviceProfile p in Profiles)
            {
                NameSet.Add(p.ProfileName);
            }

            return NameSet;
        }

        #endregion

        /// <summary>
        /// Device.DevicePath is read through the client before the client itself is disposed, and
        /// every MessageBus registration under that contract is removed from the Splat locator
        /// before profile views are disposed.
        /// </summary>
        public void Dispose()
        {
            this.Disposables.Dispose();

            Locator.CurrentMutable.UnregisterAll<MessageBus>(Device.DevicePath);

            foreach (var p in Profiles)
            {
                (p.Detail as IDisposable)?.Dispose();
            }
            (CurrentDeviceClient as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Sets the selection without the setter's device write: it raises SelectedProfile,
        /// publishes the message and routes, even when p is null.
        /// </summary>
        public void SetCurrentProfile(IRoutableDeviceProfile p)
        {
            _SelectedProfile = p;
            this.RaisePropertyChanged("SelectedProfile");

            MessageBus.Current.SendMessage(this, "OnSelectedDeviceByProfileClicked");
            RouteTo();
        }

        /// <summary>
        /// Updates only the selection and its change notification, with no message, device write or
        /// navigation.
        /// </summary>
        public void SetCurrentProfile_NoSelected(IRoutableDeviceProfile p)
        {
            _SelectedProfile = p;
            this.RaisePropertyChanged("SelectedProfile");
        }

        /// <summary>
        /// Does the same steps as the SelectedProfile setter, but raises the change notification
        /// even when p equals the current selection.
        /// </summary>
        public void SetCurrentProfileView(IRoutableDeviceProfile p)
        {
            _SelectedProfile = p;
            this.RaisePropertyChanged("SelectedProfile");

            if (_SelectedProfile != null)
            {
                DisposeProfileView(_SelectedProfile);
                CurrentDeviceClient.WriteCurrentProfileToDevice(_SelectedProfile);

                MessageBus.Current.SendMessage(this, "OnSelectedDeviceByProfileClicked");
            }
            RouteTo();
        }

        public IRoutableDeviceProfile GetSelectedProfile()
        {
            return _SelectedProfile;
        }

        /// <summary>
        /// Scheduled on the main thread scheduler so the bound visibility changes on the UI thread
        /// whichever thread calls this.
        /// </summary>
        public void ProfileLoadded()
        {
            Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
            {
                EditVisibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Hides both the edit and restore controls, also scheduled on the main thread scheduler.
        /// </summary>
        public void ProfileLoadded_Wireless() {
            Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
            {
                this.EditVisibility = Visibility.Hidden;
                this.RestoreVisibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Replaces the icon with a bitmap loaded from a relative URI, created and assigned on the
        /// main thread scheduler.
        /// </summary>
        public void SetDeviceIcon_MouseNewFw() {
            Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
            {
                var img = new BitmapImage(new Uri(@"\Module\mg646ab\Media\DeviceIcon2.png", UriKind.Relative));
                this.DeviceIcon = img;

            });
        }
    }
}

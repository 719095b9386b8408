/*
 * Renders one device profile entry: a profile button, an edit button with a context menu, and
 * three profile-slot icons, all wired to the view model through ReactiveUI bindings made while the
 * view is active. Clicking the edit button sets a timer that opens the context menu on the UI
 * thread shortly afterwards. For device clients whose text matches one of four substrings, the
 * click also decides which menu entries are enabled. That choice uses the view model's ProfileType
 * and ProfileName and the icon visibilities bound on activation, so Edit_Click relies on those
 * bindings already having run.
 */
using ReactiveUI;
using System.Reactive.Disposables;

namespace Galbetor.UI.Navigation
{
    public partial class DeviceProfileItemView
    {
        /// <summary>
        /// Static, so a single value is shared by every item view rather than held per profile.
        /// </summary>
        public static string strProfileName { get; set; }

        public DeviceProfileItemView()
        {
            InitializeComponent();

            // Bindings are created on activation and added to disposables, so they are torn down
            // when the view deactivates and rebuilt if it activates again.
            this.WhenActivated(disposables =>
            {
                // Content and ToolTip both show ProfileName; Edit_Click later compares Content
                // against ProfileName to decide whether the slot entries are enabled.
                this.OneWayBind(ViewModel, x => x.ProfileName,v => v.ProfileButton.Content).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.ProfileName, v => v.ProfileButton.ToolTip).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.EditVisibility, v => v.EditButton.Visibility).DisposeWith(disposables);

                // Each button or menu item runs the matching view model command; CommandProfile1
                // to CommandProfile3 are only assigned by the view model's longer constructor.
                this.BindCommand(ViewModel, x => x.CommandSelect, v => v.ProfileButton).DisposeWith(disposables);
                this.BindCommand(ViewModel, x => x.CommandMenuSelect, v => v.EditButton).DisposeWith(disposables);
                this.BindCommand(ViewModel, x => x.CommandDelete, v => v.MenuDelete).DisposeWith(disposables);
                this.BindCommand(ViewModel, x => x.CommandRename, v => v.MenuRename).DisposeWith(disposables);
                this.BindCommand(ViewModel, x => x.CommandProfile1, v => v.MenuPrifile1).DisposeWith(disposables);
                this.BindCommand(ViewModel, x => x.CommandProfile2, v => v.MenuPrifile2).DisposeWith(disposables);
                this.BindCommand(ViewModel, x => x.CommandProfile3, v => v.MenuPrifile3).DisposeWith(disposables);

                // Icon visibility mirrors the view model's ProfileIcon*_Visib values, and
                // SetProfileIcon makes at most one of them Visible; Edit_Click reads these
                // controls to decide whether delete is allowed.
                this.OneWayBind(ViewModel, x => x.ProfileIcon1_Visib, v => v.ProfileIcon1.Visibility).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.ProfileIcon2_Visib, v => v.ProfileIcon2.Visibility).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.ProfileIcon3_Visib, v => v.ProfileIcon3.Visibility).DisposeWith(disposables);
              
            });
        }
        /// <summary>
        /// Runs as a System.Timers.Timer Elapsed handler on a thread-pool thread, so opening the
        /// menu is marshalled onto the application dispatcher.
        /// </summary>
        private void Timer_Click_MenuIsOpen(object sender, System.EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                this.EditButton.ContextMenu.IsOpen = true;
            }));
        }

        private void Edit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if(sender is System.Windows.Controls.Button)
            {
                // One-shot timer: with AutoReset false and a 100 ms interval,
                // Timer_Click_MenuIsOpen fires once, about 100 ms after the click, rather than the
                // menu opening inside this handler.
                var timer = new System.Timers.Timer();
                timer.Interval = 100;
                timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Click_MenuIsOpen);
                timer.AutoReset = false;
                timer.Enabled = true;

                // Only device clients whose ToString text contains one of these four substrings
                // get the slot entries shown and adjusted; for any other client only the delayed
                // menu opening happens and the entries keep their previous state.
                if((this.ViewModel.CurrentDeviceClient.ToString()).Contains("836") ||
                   (this.ViewModel.CurrentDeviceClient.ToString()).Contains("837") ||
                   (this.ViewModel.CurrentDeviceClient.ToString()).Contains("838") ||
                   (this.ViewModel.CurrentDeviceClient.ToString()).Contains("839"))
                {
                    this.MenuPrifile1.Visibility = System.Windows.Visibility.Visible;
                    this.MenuPrifile2.Visibility = System.Windows.Visibility.Visible;
                    this.MenuPrifile3.Visibility = System.Windows.Visibility.Visible;

                    var profileType = this.ViewModel.ProfileType;
                    var buttonName = this.ViewModel.ProfileName;
                    var basePath = "pack://application:,,,/Module/KG828UR/Media/";

                    // Slot entries are enabled with coloured icons only for a profile whose type
                    // is 0 or less and whose button shows its own name; for example ProfileType 2
                    // takes the else branch and gets grey, disabled entries.
                    if (profileType <= 0 && (this.ProfileButton.Content.ToString() == buttonName))
                    {
                        this.MenuPrifile1.IsEnabled = true;
                        this.MenuPrifile2.IsEnabled = true;
                        this.MenuPrifile3.IsEnabled = true;
                        this.ImageIcon1.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(basePath + "profile_1.png"));
                        this.ImageIcon2.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(basePath + "profile_2.png"));
                        this.ImageIcon3.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(basePath + "profile_3.png"));
                    }
                    else
                    {
                        this.MenuPrifile1.IsEnabled = false;
                        this.MenuPrifile2.IsEnabled = false;
                        this.MenuPrifile3.IsEnabled = false;
                        this.ImageIcon1.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(basePath + "profile_1_gray.png"));
                        this.ImageIcon2.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(basePath + "profile_2_gray.png"));
                        this.ImageIcon3.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(basePath + "profile_3_gray.png"));
                    }

                    // Delete is allowed only when no slot icon is showing; for example a profile
                    // created with type 3 has ProfileIcon3 visible, so MenuDelete is disabled.
                    if (this.ProfileIcon1.Visibility == System.Windows.Visibility.Hidden
                        && this.ProfileIcon2.Visibility == System.Windows.Visibility.Hidden
                        && this.ProfileIcon3.Visibility == System.Windows.Visibility.Hidden)
                    {
                        this.MenuDelete.IsEnabled = true;
                    }
                    else
                    {
                        this.MenuDelete.IsEnabled = false;
                    }
                }
            }
        }
        
    }
}

/*
 * Code-behind for the navigation item that shows one device. When the view activates, it binds the
 * view model's name, profiles, selected profile, icon, button visibility and two commands to the
 * controls. Between those bindings it replaces the view model's Name by matching fragments of the
 * device path against a fixed table. Every binding is registered with the activation's
 * disposables, so all of them are removed on deactivation. The next activation rebuilds them and
 * runs the name lookup again. The name binding is made before the lookup, so the text block
 * follows the renamed value the view model reports.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace Galbetor.UI.Navigation
{
    /// <summary>
    /// DeviceItemView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceItemView
    {
        public DeviceItemView()
        {
            InitializeComponent();

            //Binding Device.Name
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                this.OneWayBind(ViewModel, vm => vm.Name, v => v.TextBlock_Name.Text).DisposeWith(disposables);

                // ViewModel and its Device must already be set when activation runs, since the
                // path is read from them directly.
                var path = ViewModel.Device.DevicePath;

                // Branches are tested from top to bottom, and the first match wins. For example, a
                // path containing "pid_012a" stops at the "VM500" branch, and no later test runs.
                // Contains is an ordinal, case-sensitive search, so a path that spells these
                // fragments in upper case matches none of them.
                if (path.Contains("pid_107c") || path.Contains("pid_10b5"))
                {
                    ViewModel.Name = "VK310";
                }
                else if (path.Contains("pid_109d") || path.Contains("pid_10b7"))
                {
                    ViewModel.Name = "VK310";
                }
                else if (path.Contains("pid_107a") || path.Contains("pid_10b3"))
                {
                    ViewModel.Name = "VK210";
                }
                else if (path.Contains("pid_107d") || path.Contains("pid_10b6"))
                {
                    ViewModel.Name = "VK300";
                }
                else if (path.Contains("pid_109f") || path.Contains("pid_10b8"))
                {
                    ViewModel.Name = "VK300";
                }
                else if (path.Contains("pid_107b") || path.Contains("pid_10b4"))
                {
                    ViewModel.Name = "VK200";
                }
                else if (path.Contains("pid_012a") || path.Contains("pid_012b"))
                {
                    ViewModel.Name = "VM500";
                }
                else if (path.Contains("pid_012c") || path.Contains("pid_012d"))
                {
                    ViewModel.Name = "VM600 PE";
                }
                else if (path.Contains("pid_0186") || path.Contains("pid_0187"))
                {
                    ViewModel.Name = "VM510";
                }
                else if (path.Contains("pid_0188") || path.Contains("pid_0189"))
                {
                    ViewModel.Name = "VM610";
                }
                else if (path.Contains("pid_0191") || path.Contains("pid_0192"))
                {
                    ViewModel.Name = "VM501";
                }
                else if (path.Contains("pid_0195") || path.Contains("pid_0196"))
                {
                    ViewModel.Name = "VM501L";
                }
                else if (path.Contains("pid_10bd") || path.Contains("pid_10be"))
                {
                    ViewModel.Name = "VK600A";
                }
                else if (path.Contains("pid_10c1") || path.Contains("pid_10c2"))
                {
                    ViewModel.Name = "VK720A";
                }
                else if (path.Contains("pid_10c3") || path.Contains("pid_10c4"))
                {
                    ViewModel.Name = "VK720A";
                }
                else if (path.Contains("pid_10c6") || path.Contains("pid_10c7"))
                {
                    ViewModel.Name = "VK720AL";
                }
                else if (path.Contains("pid_10ce") || path.Contains("pid_10cf"))
                {
                    ViewModel.Name = "VK720AL";
                }
                else if (path.Contains("pid_10c8") || path.Contains("pid_10c9") || path.Contains("pid_10ca") || path.Contains("vid&02056e_pid&10e5"))
                {
                    ViewModel.Name = "VK520L";
                }
                else if (path.Contains("pid_10cc") || path.Contains("pid_10cb") || path.Contains("pid_10c7") || path.Contains("vid&02056e_pid&10e7"))
                {
                    ViewModel.Name = "VK520LL";
                }
                else if (path.Contains("pid_0193") || ViewModel.Name == "MG646AB")
                {
                    ViewModel.Name = "VM800";
                }
                else if (path.Contains("pid_0197") || ViewModel.Name == "MG647AB")
                {
                    ViewModel.Name = "VM800L";
                }
                else if (path.Contains("pid_0194") && !path.Contains("_Attach_"))
                {
                    ViewModel.Name = "EG02A";
                }
                this.OneWayBind(ViewModel, vm => vm.Profiles, v => v.ProfilesNavi.ItemsSource).DisposeWith(disposables);
                // This is a two-way binding. Picking an item in the list writes SelectedProfile,
                // and setting SelectedProfile in the view model moves the list selection.
                this.Bind(ViewModel, vm => vm.SelectedProfile, v => v.ProfilesNavi.SelectedItem).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DeviceIcon, v => v.DeviceIcon.Source).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.EditVisibility, v => v.ButtonNewProfile.Visibility).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.RestoreVisibility, v => v.ButtonRestore.Visibility).DisposeWith(disposables);
                // Each button is tied to its command, so a click runs the command and the button's
                // enabled state follows whether the command can execute.
                this.BindCommand(ViewModel, vm => vm.CommandRestore, v => v.ButtonRestore).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CreateProfileCommand, v => v.ButtonNewProfile).DisposeWith(disposables);
                
            });
        }
    }
}

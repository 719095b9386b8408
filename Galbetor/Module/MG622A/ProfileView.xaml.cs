/*
 * Builds the settings page for an MG622A mouse and wires its controls to a ProfileViewModel
 * through ReactiveUI bindings that are created on activation and disposed on deactivation. The
 * activation block connects five DPI stages, report-rate and charge-mode radio groups, and the
 * battery readout. It then subscribes to the firmware message event and runs a firmware check.
 * CheckStatus runs DeviceVersion.exe, decodes its exit-code bits through CheckFw_Update and
 * GetBitValue, and uses the result to enable or disable the update button. Two static lists let
 * static methods reach this view's focus button and lighting combo box on the UI thread.
 */
using Legion.Haller;
using Galbetor.UI.KeyLayout;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Galbetor.Module.MG622A
{
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
    {
        /// <summary>
        /// Only read by Timer_Tick's handler chain; nothing here creates or starts it.
        /// </summary>
        private DispatcherTimer timer;

        public ProfileView()
        {
            InitializeComponent();

            // Everything inside runs on each activation, and bindings added to disposables are
            // torn down on deactivation, so they never stack across visits.
            this.WhenActivated(disposables =>
            {
                // Hands each of the eight indicator controls its own view model by position, so
                // ViewModel.ButtonIndicator must hold at least eight entries.
                ButtonIndicator1.ViewModel = ViewModel.ButtonIndicator[0];
                ButtonIndicator2.ViewModel = ViewModel.ButtonIndicator[1];
                ButtonIndicator3.ViewModel = ViewModel.ButtonIndicator[2];
                ButtonIndicator4.ViewModel = ViewModel.ButtonIndicator[3];
                ButtonIndicator5.ViewModel = ViewModel.ButtonIndicator[4];
                ButtonIndicator6.ViewModel = ViewModel.ButtonIndicator[5];
                ButtonIndicator7.ViewModel = ViewModel.ButtonIndicator[6];
                ButtonIndicator8.ViewModel = ViewModel.ButtonIndicator[7];

                // bool.Parse throws when the key is missing (null) or not "true"/"false"; the
                // empty catch then leaves both text blocks at their XAML visibility.
                try
                {
                    if (bool.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("battery_verbose")))
                    {
                        this.BatteryDebugTextBlock.Visibility = Visibility.Visible;
                        this.BatteryTextBlock.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex) { }

                this.Bind(ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel).DisposeWith(disposables);

                DPI0.Title.Text = $"{Internationalization.FindString("Legion.Mouse.DPIText")} 1";
                DPI1.Title.Text = $"{Internationalization.FindString("Legion.Mouse.DPIText")} 2";
                DPI2.Title.Text = $"{Internationalization.FindString("Legion.Mouse.DPIText")} 3";
                DPI3.Title.Text = $"{Internationalization.FindString("Legion.Mouse.DPIText")} 4";
                DPI4.Title.Text = $"{Internationalization.FindString("Legion.Mouse.DPIText")} 5";


                // Caps every DPI slider at the same 12000 maximum.
                int max_dpi = 12000;
                DPI0.SliderDPI.Maximum = max_dpi;
                DPI1.SliderDPI.Maximum = max_dpi;
                DPI2.SliderDPI.Maximum = max_dpi;
                DPI3.SliderDPI.Maximum = max_dpi;
                DPI4.SliderDPI.Maximum = max_dpi;

                this.Bind(ViewModel, m => m.DPI0, v => v.DPI0.Value).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPI1, v => v.DPI1.Value).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPI2, v => v.DPI2.Value).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPI3, v => v.DPI3.Value).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPI4, v => v.DPI4.Value).DisposeWith(disposables);
                // Five toggles share one integer: a toggle shows checked only when DPIActiveIndex
                // equals its own index. Checking one writes that index back. With DPIActiveIndex =
                // 2, only DPI2 is checked; checking DPI4 sets it to 4.
                this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI0.IsChecked, a => ConvertActiveIndexVM2V(0, a), a => ConvertActiveIndexV2VM(0, a)).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI1.IsChecked, a => ConvertActiveIndexVM2V(1, a), a => ConvertActiveIndexV2VM(1, a)).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI2.IsChecked, a => ConvertActiveIndexVM2V(2, a), a => ConvertActiveIndexV2VM(2, a)).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI3.IsChecked, a => ConvertActiveIndexVM2V(3, a), a => ConvertActiveIndexV2VM(3, a)).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI4.IsChecked, a => ConvertActiveIndexVM2V(4, a), a => ConvertActiveIndexV2VM(4, a)).DisposeWith(disposables);


                // DPILevel is a count of stages: container n is visible only while n < DPILevel,
                // so a level of 3 shows containers 1 and 2 and collapses 3 and 4.
                this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPIContainer1.Visibility, a => ConvertDPIVisibilityVM2V(1, a)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPIContainer2.Visibility, a => ConvertDPIVisibilityVM2V(2, a)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPIContainer3.Visibility, a => ConvertDPIVisibilityVM2V(3, a)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPIContainer4.Visibility, a => ConvertDPIVisibilityVM2V(4, a)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPILevel.Text, i => $"{i}").DisposeWith(disposables);


                this.BindCommand(ViewModel, m => m.CommandPerformanceAddLevel, v => v.ButtonAdd).DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandPerformanceRemoveLevel, v => v.ButtonRemove).DisposeWith(disposables);

                // Same radio-group pattern as the DPI toggles: each button is checked when
                // ReportRate equals its slot number (0 to 3), and checking it stores that number.
                this.Bind(ViewModel, m => m.ReportRate, v => v.RadioReportRate0.IsChecked, a => ConvertReportRateVM2V(0, a), a => ConvertReportRateV2VM(0, a)).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ReportRate, v => v.RadioReportRate1.IsChecked, a => ConvertReportRateVM2V(1, a), a => ConvertReportRateV2VM(1, a)).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ReportRate, v => v.RadioReportRate2.IsChecked, a => ConvertReportRateVM2V(2, a), a => ConvertReportRateV2VM(2, a)).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ReportRate, v => v.RadioReportRate3.IsChecked, a => ConvertReportRateVM2V(3, a), a => ConvertReportRateV2VM(3, a)).DisposeWith(disposables);
                // The wireless rate group binds only slots 0 and 3 of ReportRate_W.
                this.Bind(ViewModel, m => m.ReportRate_W, v => v.RadioReportRateW0.IsChecked, a => ConvertReportRateVM2V_W(0, a), a => ConvertReportRateV2VM_W(0, a)).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ReportRate_W, v => v.RadioReportRateW3.IsChecked, a => ConvertReportRateVM2V_W(3, a), a => ConvertReportRateV2VM_W(3, a)).DisposeWith(disposables);
                // Charge mode uses values 1 and 2 for the fast and slow buttons.
                this.Bind(ViewModel, m => m.ChargeBatteryMode, v => v.RadioChargeBattery_Fast.IsChecked, a => ConvertChargeBatteryModeVM2V(1, a), a => ConvertChargeBatteryModeV2VM(1, a)).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ChargeBatteryMode, v => v.RadioChargeBattery_Slow.IsChecked, a => ConvertChargeBatteryModeVM2V(2, a), a => ConvertChargeBatteryModeV2VM(2, a)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.IsWireMode, v => v.Grid_ChargeBattery.IsEnabled).DisposeWith(disposables);

                this.OneWayBind(ViewModel, m => m.IsWireMode, v => v.WireReportRatePanel.IsEnabled).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.IsWirelessMode, v => v.WirelessReportRatePanel.IsEnabled).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.IsWireMode, v => v.Grid_ChargeBattery.Visibility).DisposeWith(disposables);

                this.OneWayBind(ViewModel, m => m.Battery, v => v.BatteryTextBlock.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.BatteryDebug, v => v.BatteryDebugTextBlock.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.BatteryIcon, v => v.BatteryImage.Source).DisposeWith(disposables);
                // Both GIF converters run only when BatteryIcon changes, so they read
                // IsWirelessMode as it is at that moment.
                this.OneWayBind(ViewModel, m => m.BatteryIcon, v => v.BatteryGifImage.Visibility, arg => this.ConvertVisbility(arg)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.BatteryIcon, v => v.BatteryChargingGifImage.Visibility, arg => this.ConvertVisbilityWire(arg)).DisposeWith(disposables);


                // These lists are static and shared by every instance; clearing first means the
                // static helpers below see only the controls of the view activated last.
                ComboBox_list.Clear();
                Button_Focus.Clear();

                KeyLayoutButtonView.Button_list.Clear();



                Button_Focus.Add(this.BtnFocus);

                // Removing before adding keeps one handler if activation repeats; the disposable
                // removes it again on deactivation.
                MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
                MainWindow.Fw_Msg += ViewModel_Fw_Msg;
                Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);
                // Runs the firmware check once per activation; later checks come from Fw_Msg.
                CheckStatus();
            });
        }

        private void ViewModel_Fw_Msg()
        {
            CheckStatus();
        }


        private void Timer_Tick(object sender, EventArgs e)
        {
            CheckStatus();
        }
        /// <summary>
        /// Charging GIF shows only when there is no battery icon and the mouse is not in wireless
        /// mode.
        /// </summary>
        private Visibility ConvertVisbilityWire(ImageSource arg)
        {
            if (arg != null || ViewModel.IsWirelessMode)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
        /// <summary>
        /// Animated GIF shows only when there is no battery icon and the mouse is in wireless mode.
        /// </summary>
        private Visibility ConvertVisbility(ImageSource arg)
        {
            if(arg != null || ViewModel.IsWirelessMode ==false)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
        /// <summary>
        /// Hidden, not Collapsed, so the element keeps its layout space.
        /// </summary>
        private Visibility BoolVisibility(bool arg)
        {
            if (arg == false)
                return Visibility.Hidden;
            return Visibility.Visible;
        }

        /// <summary>
        /// Both Hidden and Collapsed map to Visible; Visible maps to Hidden.
        /// </summary>
        private Visibility NotVisibility(Visibility arg)
        {
            if (arg != Visibility.Visible)
                return Visibility.Visible;
            return Visibility.Hidden;
        }

        /// <summary>
        /// Unchecking a radio returns the current ReportRate, so only the button being checked
        /// changes the value.
        /// </summary>
        private int ConvertReportRateV2VM(int v, bool? a)
        {
            if (a == true)
                return v;
            return ViewModel.ReportRate;
        }

        private bool? ConvertReportRateVM2V(int v, int a)
        {
            return v == a;
        }
        private int ConvertReportRateV2VM_W(int v, bool? a)
        {
            if (a == true)
                return v;
            return ViewModel.ReportRate_W;
        }


        private int ConvertChargeBatteryModeV2VM(int v, bool? a)
        {
            if (a == true)
                return v;
            return ViewModel.ChargeBatteryMode;
        }

        private bool? ConvertReportRateVM2V_W(int v, int a)
        {
            return v == a;
        }
        private bool? ConvertChargeBatteryModeVM2V(int v, int a)
        {
            return v == a;
        }

        private int ConvertActiveIndexV2VM(int index, bool arg)
        {
            if (arg)
                return index;

            return ViewModel.DPIActiveIndex;
        }
        private bool ConvertActiveIndexVM2V(int index, int arg)
        {

            return index == arg;
        }

        /// <summary>
        /// Reverse of ConvertDPIVisibilityVM2V; a visible container reports its own index, any
        /// other state keeps the current DPILevel.
        /// </summary>
        private int ConvertDPIVisibilityV2VM(int index, Visibility arg)
        {
            if (arg == Visibility.Visible)
                return index;

            return ViewModel.DPILevel;
        }
        private Visibility ConvertDPIVisibilityVM2V(int index, int arg)
        {
            if (index < arg)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }



        private Color ConvertToColor(Brush b)
        {
            // Relies on the brush being a SolidColorBrush; any other brush type gives null from
            // the as cast.
            return ((b as SolidColorBrush).Color);
        }
        private Brush ConvertToSolidColorBrush(Color c)
        {
            return new SolidColorBrush(c);
        }

        private void LightingStack1_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void LightingStack1_MouseLeave(object sender, MouseEventArgs e)
        {
        }
        public enum EventType
        {
            Inserted = 2,
            Removed = 3
        }

        private static List<ComboBox> ComboBox_list = new List<ComboBox>();
        private static List<Button> Button_Focus = new List<Button>();

        /// <summary>
        /// Runs DeviceVersion.exe synchronously and maps the low byte of its exit code to a message
        /// and a yes/no answer. Bit 0 clear means up to date. With bit 0 set, bits 6 or 7 win, then
        /// bit 5, then bit 4, and only a code with none of these returns true. Example: exit code 1
        /// gives the new-firmware text and true; 65 (bits 0 and 6) gives the unnecessary text and
        /// false. Any exception returns false and leaves msg as passed in.
        /// </summary>
        public static bool CheckFw_Update(string param, ref string msg)
        {
            try
            {
                Process tasks = CreateProcessTasks("DeviceUpdate\\DeviceVersion.exe", param, true);
                tasks.Start();
                // Starts draining the redirected output and error streams so the child is not
                // stalled on a full pipe while WaitForExit blocks.
                tasks.BeginOutputReadLine();
                tasks.BeginErrorReadLine();
                tasks.WaitForExit();
                if (GetBitValue(tasks.ExitCode, 0))
                {
                    if (GetBitValue(tasks.ExitCode, 6) || GetBitValue(tasks.ExitCode, 7))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.M600Unnecessary_Text");
                        return false;
                    }
                    else if (GetBitValue(tasks.ExitCode, 5))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.Lack_M600Dongle_Text");
                        return false;
                    }
                    else if (GetBitValue(tasks.ExitCode, 4))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.Lack_M600Mouse_Text");
                        return false;
                    }
                    else
                    {
                        msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                        return true;
                    }
                }
                else if (!GetBitValue(tasks.ExitCode, 0))
                {
                    msg = Internationalization.FindString("Legion.Firmware.Latest_version");
                    return false;
                }
            }
            catch (Exception e) { }
            return false;
        }
        /// <summary>
        /// Only the low eight bits count because of the byte cast; 256 reads as 0, so bit 0 is
        /// false. An index above 7 throws IndexOutOfRangeException.
        /// </summary>
        public static bool GetBitValue(int value, ushort index)
        {
            byte _value = (byte)value;

            bool[] bits = new bool[8];
            for (int i = 0, flag = 1; i < 8; i++, flag <<= 1)
            {
                bits[i] = ((_value & flag) == 0 ? 0 : 1) == 1;
            }
            return bits[index];
        }


        /// <summary>
        /// All three standard streams are redirected, which requires UseShellExecute to be false.
        /// Passing true for b_create_win sets CreateNoWindow.
        /// </summary>
        public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
        {
            Process tasks = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = exe_path,       //主程式位置
                    Arguments = str_arguments, //主程式參數
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = b_create_win,   //是否出現主程式 windows
                },
                EnableRaisingEvents = true
            };
            return tasks;
        }
        /// <summary>
        /// Launches the updater through the shell with the same device parameters that CheckStatus
        /// builds, and does not wait for it. A failure to start is swallowed.
        /// </summary>
        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string para = $"device=MG622A device_path={ViewModel.Device_Path.DevicePath} extra={(ViewModel.IsWireMode?"wired":"wireless")}";
                Process ps = new Process();
                ProcessStartInfo s = new ProcessStartInfo("DeviceUpdate\\JalnoVia_Fw.exe", para);
                ps.StartInfo = s;
                ps.StartInfo.UseShellExecute = true;
                ps.Start();

            }
            catch (Exception e2) { }
        }
        /// <summary>
        /// Dispatcher.Invoke runs the check on the UI thread and waits for it, and CheckFw_Update
        /// waits for the child process. The UI therefore pauses until DeviceVersion.exe exits. The
        /// parameter string carries the device path and "wired" or "wireless" from IsWireMode.
        /// </summary>
        public void CheckStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    string str_tbl_msg = "";
                    string param = $"device=MG622A device_path={ViewModel.Device_Path.DevicePath} extra={(ViewModel.IsWireMode ? "wired" : "wireless")}";
                    if (CheckFw_Update(param, ref str_tbl_msg))
                    {
                        btn_update_fw.IsEnabled = true;
                    }
                    else
                    {
                        btn_update_fw.IsEnabled = false;
                    }
                    // The message is written whatever the result; after an exception inside
                    // CheckFw_Update it is the empty starting string.
                    tbl_msg.Text = str_tbl_msg;
                });
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// Starts the pairing tool with no arguments and without the shell; the call returns once
        /// the process has started.
        /// </summary>
        private void Btn_pair_Click(object sender, RoutedEventArgs e)
        {
            Process ps = new Process();
            ProcessStartInfo s = new ProcessStartInfo("DeviceUpdate\\MG622A\\MG622APair.exe", $"");
            ps.StartInfo = s;
            ps.StartInfo.UseShellExecute = false;
            ps.Start();
        }
        /// <summary>
        /// Sets the selection only when the shared list holds exactly one combo box; otherwise
        /// nothing happens. Safe to call from any thread because the work is marshalled through the
        /// application dispatcher.
        /// </summary>
        public static void SetLightingEffect(int intIdex)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ComboBox_list.Count == 1)
                {
                    ComboBox_list[0].SelectedIndex = intIdex;
                }
            });
        }
        /// <summary>
        /// Moves keyboard focus to the single registered focus button, the one added on activation,
        /// again only when the list holds exactly one entry.
        /// </summary>
        public static void SetButtonClick()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Button_Focus.Count == 1)
                {
                    Button_Focus[0].Focus();
                }
            });
        }
    }
}

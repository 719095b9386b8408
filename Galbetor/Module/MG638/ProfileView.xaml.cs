/*
 * Ties a device profile page to ProfileViewModel and reports firmware status by running external
 * tools. Each activation hands eight button-indicator view models to their controls and binds
 * lighting, frequency, DPI, report-rate and battery properties, some through small converters. It
 * also puts its combo box and focus button in static lists, subscribes to MainWindow.Fw_Msg and
 * runs CheckStatus. CheckStatus calls CheckFw_Update, which starts DeviceVersion.exe, waits for it
 * and turns bits of its exit code into a message and an enabled state for the update button. The
 * static SetLightingEffect and SetButtonClick act on the controls of the most recently activated
 * view through the application dispatcher.
 */
using Legion.Haller;
using Galbetor.Module.MG638.Protocol;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;
using Galbetor.UI.KeyLayout;
using ReactiveUI;
using System.Diagnostics;
using Galbetor.UI;
using Lighting = Galbetor.Module.MG646A.Protocol.Lighting;

namespace Galbetor.Module.MG638 {
    /// <summary>
    /// ProfileView.xaml 的交互逻辑
    /// </summary>
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel> {     
        private DispatcherTimer timer;

        public ProfileView() {
            InitializeComponent();

            // Runs on every activation. Bindings and the Fw_Msg unsubscribe added to disposables
            // are undone on deactivation, so the next activation builds them again.
            this.WhenActivated(disposables => {
                
                // ViewModel.ButtonIndicator must hold at least eight entries, because indices 0 to
                // 7 feed ButtonIndicator1 to ButtonIndicator8.
                ButtonIndicator1.ViewModel = this.ViewModel.ButtonIndicator[0];
                ButtonIndicator2.ViewModel = this.ViewModel.ButtonIndicator[1];
                ButtonIndicator3.ViewModel = this.ViewModel.ButtonIndicator[2];
                ButtonIndicator4.ViewModel = this.ViewModel.ButtonIndicator[3];
                ButtonIndicator5.ViewModel = this.ViewModel.ButtonIndicator[4];
                ButtonIndicator6.ViewModel = this.ViewModel.ButtonIndicator[5];
                ButtonIndicator7.ViewModel = this.ViewModel.ButtonIndicator[6];
                ButtonIndicator8.ViewModel = this.ViewModel.ButtonIndicator[7];
                // The SelectedIndex bound below to LightingEffect0 is a position in this
                // EffectOptions list.
                lighting_effect_0.ItemsSource = Lighting.EffectOptions;

                try {
                    // If the battery_verbose setting is missing or is not "true"/"false",
                    // Boolean.Parse throws, the empty catch absorbs it, and both battery text
                    // blocks keep their XAML visibility.
                    if (Boolean.Parse(ConfigurationManager.AppSettings.Get("battery_verbose"))) {
                        BatteryDebugTextBlock.Visibility = Visibility.Visible;
                        BatteryTextBlock.Visibility = Visibility.Visible;
                    }
                } catch (Exception) { }

                // Lighting
                this.Bind(ViewModel, x => x.LightingEffect0, x => x.lighting_effect_0.SelectedIndex)
                    .DisposeWith(disposables);

                // we only support control our lighting setting, but led lighting, need someone else
                this.OneWayBind(ViewModel, x => x.VisibilityLightControlPanel, x => x.LightingControlPanel.Visibility)
                    .DisposeWith(disposables);
                // NotVisibility inverts the panel state, so the stealth indicator is shown exactly
                // when the lighting control panel is not Visible.
                this.OneWayBind(ViewModel, x => x.VisibilityLightControlPanel, x => x.StealthButtonIndicator.Visibility, NotVisibility)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.VisibilityLightControlPanel, x => x.LightingIndicator1.Visibility)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.LightingTip, x => x.LightingTipTextBlock.Text)
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CommandColor0, v => v.lighting_color_0)
                    .DisposeWith(disposables);
                // The color is shown as a SolidColorBrush background and read back through
                // ConvertToColor, so the button background must stay a SolidColorBrush.
                this.Bind(ViewModel, vm => vm.Color0, v => v.lighting_color_0.Background, ConvertToSolidColorBrush, ConvertToColor)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.VisibilityColor0, x => x.lighting_color_0.Visibility)
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CommandColor0Alt, v => v.lighting_color_0_alt)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.Color0Alt, v => v.lighting_color_0_alt.Background, ConvertToSolidColorBrush, ConvertToColor)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.VisibilityColor0Alt, x => x.lighting_color_0_alt.Visibility)
                    .DisposeWith(disposables);
                // Frequency
                this.OneWayBind(ViewModel, x => x.VisibilityFrequency, x => x.FrequencyPanel.Visibility)
                    .DisposeWith(disposables);
                // Two-way binding: moving the slider writes Frequency, and changing Frequency
                // moves the slider.
                this.Bind(ViewModel, x => x.Frequency, x => x.SliderFreq.Value)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.KeyActionViewModel, v => v.LayoutViewAction.ViewModel)
                    .DisposeWith(disposables);
               
                // Performance
                DPI0.Title.Text = String.Format("{0} 1", Internationalization.FindString("Legion.Mouse.DPIText"));
                DPI1.Title.Text = String.Format("{0} 2", Internationalization.FindString("Legion.Mouse.DPIText"));
                DPI2.Title.Text = String.Format("{0} 3", Internationalization.FindString("Legion.Mouse.DPIText"));
                DPI3.Title.Text = String.Format("{0} 4", Internationalization.FindString("Legion.Mouse.DPIText"));
                DPI4.Title.Text = String.Format("{0} 5", Internationalization.FindString("Legion.Mouse.DPIText"));
                // All five DPI sliders share the same upper limit of 12000.
                double max = 12000;
                DPI0.SliderDPI.Maximum = max;
                DPI1.SliderDPI.Maximum = max;
                DPI2.SliderDPI.Maximum = max;
                DPI3.SliderDPI.Maximum = max;
                DPI4.SliderDPI.Maximum = max;
                this.Bind(ViewModel, x => x.DPI0, x => x.DPI0.Value)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, x => x.DPI1, x => x.DPI1.Value)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, x => x.DPI2, x => x.DPI2.Value)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, x => x.DPI3, x => x.DPI3.Value)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, x => x.DPI4, x => x.DPI4.Value)
                    .DisposeWith(disposables);
                // The five DPI entries act as one radio group over DPIActiveIndex. For example,
                // with index 0 active, checking DPI2 writes 2, and the unchecked DPI0 writes back
                // the current value instead of clearing it.
                this.Bind(ViewModel, x => x.DPIActiveIndex, x => x.DPI0.IsChecked, a => ConvertActiveIndexVM2V(0, a), a => ConvertActiveIndexV2VM(0, a))
                    .DisposeWith(disposables);
                this.Bind(ViewModel, x => x.DPIActiveIndex, x => x.DPI1.IsChecked, a => ConvertActiveIndexVM2V(1, a), a => ConvertActiveIndexV2VM(1, a))
                    .DisposeWith(disposables);
                this.Bind(ViewModel, x => x.DPIActiveIndex, x => x.DPI2.IsChecked, a => ConvertActiveIndexVM2V(2, a), a => ConvertActiveIndexV2VM(2, a))
                    .DisposeWith(disposables);
                this.Bind(ViewModel, x => x.DPIActiveIndex, x => x.DPI3.IsChecked, a => ConvertActiveIndexVM2V(3, a), a => ConvertActiveIndexV2VM(3, a))
                    .DisposeWith(disposables);
                this.Bind(ViewModel, x => x.DPIActiveIndex, x => x.DPI4.IsChecked, a => ConvertActiveIndexVM2V(4, a), a => ConvertActiveIndexV2VM(4, a))
                    .DisposeWith(disposables);
                // DPILevel is the number of DPI entries shown. DPIContainer1 to DPIContainer4 get
                // no binding for level 0, so the first entry is not hidden by DPILevel.
                this.OneWayBind(ViewModel, x => x.DPILevel, x => x.DPIContainer1.Visibility, a => ConvertDPIVisibilityVM2V(1, a))
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.DPILevel, x => x.DPIContainer2.Visibility, a => ConvertDPIVisibilityVM2V(2, a))
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.DPILevel, x => x.DPIContainer3.Visibility, a => ConvertDPIVisibilityVM2V(3, a))
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.DPILevel, x => x.DPIContainer4.Visibility, a => ConvertDPIVisibilityVM2V(4, a))
                    .DisposeWith(disposables);
                // Shows the plain level count, for example "3".
                this.OneWayBind(ViewModel, x => x.DPILevel, x => x.DPILevel.Text, i => String.Format("{0}", i))
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CommandPerformanceAddLevel, v => v.ButtonAdd)
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CommandPerformanceRemoveLevel, v => v.ButtonRemove)
                    .DisposeWith(disposables);

                // ReportRate
                this.Bind(ViewModel, x => x.ReportRate, x => x.RadioReportRate0.IsChecked,
                    a => ConvertReportRateVM2V(0, a), a => ConvertReportRateV2VM(0, a))
                    .DisposeWith(disposables);
                // Each wired report-rate radio matches one index of ReportRate, using the same
                // checked/unchecked rule as the DPI radios.
                this.Bind(ViewModel, x => x.ReportRate, x => x.RadioReportRate1.IsChecked,
                    a => ConvertReportRateVM2V(1, a), a => ConvertReportRateV2VM(1, a))
                    .DisposeWith(disposables);
                this.Bind(ViewModel, x => x.ReportRate, x => x.RadioReportRate2.IsChecked,
                    a => ConvertReportRateVM2V(2, a), a => ConvertReportRateV2VM(2, a))
                    .DisposeWith(disposables);
                this.Bind(ViewModel, x => x.ReportRate, x => x.RadioReportRate3.IsChecked,
                    a => ConvertReportRateVM2V(3, a), a => ConvertReportRateV2VM(3, a))
                    .DisposeWith(disposables);

                // Same pattern for the wireless rate, but over the separate ReportRate_W property.
                this.Bind(ViewModel, x => x.ReportRate_W, x => x.RadioReportRateW0.IsChecked,
                    a => ConvertReportRateVM2V_W(0, a), a => ConvertReportRateV2VM_W(0, a))
                    .DisposeWith(disposables);

                // The wireless group has only indices 0 and 3, which match 1000Hz and 125Hz in the
                // XAML. A ReportRate_W of 1 or 2 leaves both radios unchecked.
                this.Bind(ViewModel, x => x.ReportRate_W, x => x.RadioReportRateW3.IsChecked,
                    a => ConvertReportRateVM2V_W(3, a), a => ConvertReportRateV2VM_W(3, a))
                    .DisposeWith(disposables);

                // Only the panel for the current connection mode accepts input; the other stays
                // visible but disabled.
                this.OneWayBind(ViewModel, x => x.IsWireMode, x => x.WireReportRatePanel.IsEnabled)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.IsWirelessMode, x => x.WirelessReportRatePanel.IsEnabled)
                    .DisposeWith(disposables);
                // Information
                this.OneWayBind(ViewModel, x => x.Battery, x => x.BatteryTextBlock.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.BatteryDebug, x => x.BatteryDebugTextBlock.Text)
                   .DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.BatteryIcon, x => x.BatteryImage.Source)
                    .DisposeWith(disposables);
                // BatteryIcon drives two animated images. Each is shown only while no icon image
                // is set, and which one appears depends on IsWirelessMode.
                this.OneWayBind(ViewModel, x => x.BatteryIcon, x => x.BatteryGifImage.Visibility, ConvertVisbility)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.BatteryIcon, x => x.BatteryChargingGifImage.Visibility, ConvertVisbilityWire)
                    .DisposeWith(disposables);

                // The lists are static and shared by every instance, so they are cleared and
                // refilled here to hold only this view's controls.
                ComboBox_list.Clear();
                Button_Focus.Clear();

                KeyLayoutButtonView.Button_list.Clear();

                ComboBox_list.Add(lighting_effect_0);
                Button_Focus.Add(BtnFocus);

                // Removing before adding keeps exactly one handler when the view is activated more
                // than once; the handler is removed again on deactivation.
                MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
                // Fw_Msg is static, so any code raising it rechecks firmware status on this view.
                MainWindow.Fw_Msg += ViewModel_Fw_Msg;
                Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);
                // Runs the firmware check once at activation so the button and message reflect the
                // device right away.
                CheckStatus();
            });
        }

        /// <summary>
        /// Handler for MainWindow.Fw_Msg; it reruns the firmware check.
        /// </summary>
        private void ViewModel_Fw_Msg()
        {
            CheckStatus();
        }

        public enum EventType { Inserted = 2, Removed = 3 };

        // 触发间隔陷阱
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Tick handler that reruns the same firmware check.
            CheckStatus();
        }
       
        /// <summary>
        /// Charging image rule: visible only when BatteryIcon is null and the device is not in
        /// wireless mode. IsWirelessMode is read when BatteryIcon changes, not when the mode
        /// changes.
        /// </summary>
        private Visibility ConvertVisbilityWire(ImageSource arg)
        {
            if (arg != null || ViewModel.IsWirelessMode)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Opposite mode rule to ConvertVisbilityWire: visible only when BatteryIcon is null and
        /// the device is in wireless mode.
        /// </summary>
        private Visibility ConvertVisbility(ImageSource arg)
        {
            if (arg != null || !ViewModel.IsWirelessMode)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }
        private Visibility BoolVisibility(bool arg)
        {
            if (arg == false)
            {
                return Visibility.Hidden;
            }
            else
            {
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Maps Visible to Hidden and both Hidden and Collapsed to Visible.
        /// </summary>
        private Visibility NotVisibility(Visibility arg)
        {
            if (arg == Visibility.Visible)
            {
                return Visibility.Hidden;
            }
            else
            {
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// View-to-model converter for one wired radio. A checked radio returns its own index. An
        /// unchecked one returns the current ReportRate, so it never overwrites a choice made by
        /// another radio.
        /// </summary>
        private int ConvertReportRateV2VM(int v, bool? a)
        {
            if (a == true)
            {
                return v;
            }
            else
            {
                return ViewModel.ReportRate;
            }
        }

        /// <summary>
        /// Model-to-view converter: the radio with index v is checked only when ReportRate equals
        /// v.
        /// </summary>
        private bool? ConvertReportRateVM2V(int v, int a)
        {
            return v == a;
        }

        /// <summary>
        /// Same rule as ConvertReportRateV2VM, applied to ReportRate_W.
        /// </summary>
        private int ConvertReportRateV2VM_W(int v, bool? a)
        {
            if (a == true)
            {
                return v;
            }
            else
            {
                return ViewModel.ReportRate_W;
            }
        }

        private bool? ConvertReportRateVM2V_W(int v, int a)
        {
            return v == a;
        }


        /// <summary>
        /// A checked DPI entry returns its index. An unchecked one keeps the current
        /// DPIActiveIndex, because unchecking an old selection must not undo the new one.
        /// </summary>
        private int ConvertActiveIndexV2VM(int index, bool arg)
        {
            if (arg == true)
            {
                return index;
            }
            else
            {
                return ViewModel.DPIActiveIndex;
            }
        }

        /// <summary>
        /// Checks DPI entry number index only when it equals DPIActiveIndex.
        /// </summary>
        private bool ConvertActiveIndexVM2V(int index, int arg)
        {
            return index == arg;
        }

        private int ConvertDPIVisibilityV2VM(int index, Visibility arg)
        {
            if (arg == Visibility.Visible)
            {
                return index;
            }
            else
            {
                return ViewModel.DPILevel;
            }
        }

        /// <summary>
        /// A container is visible when its index is below DPILevel. With DPILevel 3, containers 1
        /// and 2 are visible and 3 and 4 are collapsed.
        /// </summary>
        private Visibility ConvertDPIVisibilityVM2V(int index, int arg)
        {
            if (index < arg)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads the color back from a button background; the brush is expected to be a
        /// SolidColorBrush.
        /// </summary>
        private System.Windows.Media.Color ConvertToColor(Brush b)
        {
            var scb = b as SolidColorBrush;
            return scb.Color;
        }

        /// <summary>
        /// Builds a new brush for each color change coming from the view model.
        /// </summary>
        private Brush ConvertToSolidColorBrush(System.Windows.Media.Color c)
        {
            return new SolidColorBrush(c);
        }

        /// <summary>
        /// Highlights the lighting indicator only while the pointer is over the lighting stack;
        /// MouseLeave clears it.
        /// </summary>
        private void LightingStack1_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LightingIndicator1.IsHighlight = true;
        }

        private void LightingStack1_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LightingIndicator1.IsHighlight = false;
        }

        /// <summary>
        /// Runs DeviceVersion.exe with param and waits for it to exit. It returns true only when a
        /// new firmware is reported, and it fills msg with a localized explanation. If starting or
        /// waiting throws, it returns false and leaves msg unchanged.
        /// </summary>
        public static bool CheckFw_Update(string param ,ref string msg)
        {
            try
            {           
                // true here is passed to CreateNoWindow, so the version checker runs without a
                // console window.
                Process p = CreateProcessTasks("DeviceUpdate\\DeviceVersion.exe", param, true);            
                p.Start();                   
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                p.WaitForExit();
                // Bit 0 of the exit code's low byte decides whether anything was found. Among the
                // other bits, 6 or 7 come first, then 5, then 4. For example, exit code 33 (bits 0
                // and 5) gives the Lack_M600Dongle_Text message and false; exit code 1 gives
                // New_firmware and true.
                if (GetBitValue(p.ExitCode, 0))
                {
                    if (GetBitValue(p.ExitCode, 6) || GetBitValue(p.ExitCode, 7))
                    {
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.M600Unnecessary_Text");
                        return false;
                    }
                    else if (GetBitValue(p.ExitCode, 5))
                    {
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.Lack_M600Dongle_Text");
                        return false;
                    }
                    else if (GetBitValue(p.ExitCode, 4))
                    {
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.Lack_M600Mouse_Text");
                        return false;
                    }
                    else
                    {
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.New_firmware");
                        return true;
                    }
                }
                else if (!GetBitValue(p.ExitCode, 0))
                {
                    msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.Latest_version");
                    return false;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }
        /// <summary>
        /// Tests one bit of the low byte of value; higher bits of value are discarded by the cast.
        /// index must be 0 to 7, or the array lookup throws.
        /// </summary>
        public static bool GetBitValue(int value, ushort index)
        {
            Byte b = (Byte)value;

            Boolean[] array = new Boolean[8];

            // j doubles each pass (1, 2, 4 … 128), so array[i] holds bit i of b.
            for (int i = 0, j = 1; i < 8; ++i, j <<= 1)
            {
                array[i] = ((b & j) == 0) ? false : true;
            }

            return array[index];
        }
        /// <summary>
        /// Only builds a configured Process; the caller must call Start. All three standard streams
        /// are redirected, which requires UseShellExecute to be false.
        /// </summary>
        public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
        {
            Process process_task = new Process()
            {
                StartInfo = { FileName = exe_path, Arguments = str_arguments,UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = b_create_win },
                EnableRaisingEvents = true
            };

            return process_task;
        }

        /// <summary>
        /// Launches the firmware updater with the same device arguments as CheckStatus and does not
        /// wait for it. Any start failure is absorbed by the empty catch.
        /// </summary>
        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The extra argument follows the connection mode: "wired" when IsWireMode is true,
                // "wireless" otherwise.
                var commandArgument = string.Format("device={0} device_path={1} extra={2}", "MG638", ViewModel.Device_Path.DevicePath, ViewModel.IsWireMode ? "wired" : "wireless");

                Process process1 = new Process();

                ProcessStartInfo startInfo1 = new ProcessStartInfo("DeviceUpdate\\JalnoVia_Fw.exe", commandArgument);

                process1.StartInfo = startInfo1;
                process1.StartInfo.UseShellExecute = true;
                process1.Start();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Can be called from any thread. The body runs synchronously on the application
        /// dispatcher, and the update button is enabled only when CheckFw_Update returns true.
        /// </summary>
        public void CheckStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    string msg = "";
                    // Because the call waits for DeviceVersion.exe to exit, the dispatcher stays
                    // busy until the version tool finishes.
                    var Check_Fw_result = CheckFw_Update(string.Format("device={0} device_path={1} extra={2}", "MG638", ViewModel.Device_Path.DevicePath, ViewModel.IsWireMode ? "wired" : "wireless"), ref msg);
                    if (Check_Fw_result == true)
                    {
                        btn_update_fw.IsEnabled = true;
                    }
                    else
                    {
                        btn_update_fw.IsEnabled = false;
                    }

                    // msg stays "" when the check threw before setting it, so the message area is
                    // then cleared.
                    tbl_msg.Text = msg;

                }));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Static lists shared by all instances; each activation clears them and puts in that
        /// view's controls for the static setters below.
        /// </summary>
        private static List<ComboBox> ComboBox_list = new List<ComboBox>();
        private static List<Button> Button_Focus = new List<Button>();

        /// <summary>
        /// Starts the pairing tool with no arguments and does not wait for it.
        /// </summary>
        private void Btn_pair_Click(object sender, RoutedEventArgs e)
        {
            Process process1 = new Process();
            ProcessStartInfo startInfo1 = new ProcessStartInfo("DeviceUpdate\\MG638\\MG638Pair.exe", "");

            process1.StartInfo = startInfo1;
            process1.StartInfo.UseShellExecute = false;
            process1.Start();
        }


        /// <summary>
        /// Sets the selected lighting effect from any thread; this also updates LightingEffect0
        /// through the two-way binding. It does nothing unless exactly one combo box is registered.
        /// </summary>
        public static void SetLightingEffect(int intIdex)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ComboBox_list.Count == 1)
                {
                    ComboBox_list[0].SelectedIndex = intIdex;
                }
            }));
        }

        /// <summary>
        /// Moves keyboard focus to the registered focus button on the UI thread; it does nothing
        /// unless exactly one button is registered.
        /// </summary>
        public static void SetButtonClick()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (Button_Focus.Count == 1)
                {
                    Button_Focus[0].Focus();
                }
            }));
        }
    }
}

/*
 * Code-behind for a device profile page built on ReactiveUI. On each activation it binds the view
 * model's lighting, DPI stages, report rates, battery and surface-tuning properties to named XAML
 * controls, and it ties all of these bindings to the activation's disposables. It also runs an
 * external version-check executable, decodes bits of its exit code to enable or disable the update
 * button and set a message, and can launch updater and pairing executables. Static lists hold this
 * activation's combo box, check box and focus button, so static setters can drive those controls
 * on the UI thread. A static MainWindow.Fw_Msg event reruns the firmware check.
 */
using LiteDB;
using Galbetor.UI;
using Galbetor.UI.KeyLayout;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Galbetor.Module.MG638A
{
    /// <summary>
    /// ProfileView.xaml 的互動邏輯
    /// </summary>
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
    {
        private DispatcherTimer timer;

        public ProfileView()
        {
            // Creates the named XAML elements that the activation block reads; they must exist
            // before any activation runs.
            this.InitializeComponent();
            // The block runs on every activation. Everything passed to DisposeWith is released on
            // deactivation, so bindings do not pile up when the view is shown again.
            this.WhenActivated((disposables) =>
            {
                // The eight indicator controls take view models by position, so ButtonIndicator
                // must hold at least eight entries or the indexing throws.
                this.ButtonIndicator1.ViewModel = this.ViewModel.ButtonIndicator[0];
                this.ButtonIndicator2.ViewModel = this.ViewModel.ButtonIndicator[1];
                this.ButtonIndicator3.ViewModel = this.ViewModel.ButtonIndicator[2];
                this.ButtonIndicator4.ViewModel = this.ViewModel.ButtonIndicator[3];
                this.ButtonIndicator5.ViewModel = this.ViewModel.ButtonIndicator[4];
                this.ButtonIndicator6.ViewModel = this.ViewModel.ButtonIndicator[5];
                this.ButtonIndicator7.ViewModel = this.ViewModel.ButtonIndicator[6];
                this.ButtonIndicator8.ViewModel = this.ViewModel.ButtonIndicator[7];
                // The options are supplied before the SelectedIndex binding below, so the bound
                // index has items to select from.
                this.lighting_effect_0.ItemsSource = Protocol.Lighting.EffectOptions;
                try
                {
                    // If the setting is absent, Get returns null and bool.Parse throws; text that
                    // is not a boolean throws FormatException. Either way the catch keeps the XAML
                    // visibility of both text blocks.
                    if (bool.Parse(ConfigurationManager.AppSettings.Get("battery_verbose")))
                    {
                        BatteryDebugTextBlock.Visibility = Visibility.Visible;
                        BatteryTextBlock.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                { }

                // Two-way: the combo box index and LightingEffect0 update each other, so the
                // static SetLightingEffect also reaches the view model through this binding.
                this.Bind(this.ViewModel, m => m.LightingEffect0, v => v.lighting_effect_0.SelectedIndex)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.VisibilityLightControlPanel, (v) => v.LightingControlPanel.Visibility)
                    .DisposeWith(disposables);
                // The stealth indicator takes the opposite state to the lighting panel, through
                // NotVisibility: Visible becomes Hidden, and Hidden or Collapsed becomes Visible.
                this.OneWayBind(this.ViewModel, (m) => m.VisibilityLightControlPanel, (v) => v.StealthButtonIndicator.Visibility, (a) => NotVisibility(a))
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.VisibilityLightControlPanel, (v) => v.LightingIndicator1.Visibility)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.LightingTip, (v) => v.LightingTipTextBlock.Text)
                .DisposeWith(disposables);

                this.BindCommand(this.ViewModel, m => m.CommandColor0, v => v.lighting_color_0)
                    .DisposeWith(disposables);
                // Toward the view, each Color becomes a new SolidColorBrush; toward the view
                // model, ConvertToColor reads the brush back.
                this.Bind(this.ViewModel, m => m.Color0, v => v.lighting_color_0.Background, ConvertToSolidColorBrush, ConvertToColor)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.VisibilityColor0, (v) => v.lighting_color_0.Visibility)
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel, m => m.CommandColor0Alt, v => v.lighting_color_0_alt)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.Color0Alt, v => v.lighting_color_0_alt.Background, ConvertToSolidColorBrush, ConvertToColor)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.VisibilityColor0Alt, (v) => v.lighting_color_0_alt.Visibility)
                    .DisposeWith(disposables);

                // frequency
                this.OneWayBind(this.ViewModel, (m) => m.VisibilityFrequency, (v) => v.FrequencyPanel.Visibility)
                    .DisposeWith(disposables);
                // Two-way between the slider's double Value and Frequency.
                this.Bind(this.ViewModel, m => m.Frequency, v => v.SliderFreq.Value)
                    .DisposeWith(disposables); ;

                // layout
                this.Bind(this.ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel)
                    .DisposeWith(disposables);
                // performance
                this.DPI0.Title.Text = string.Format("{0} 1", Legion.Haller.Internationalization.FindString("Legion.Mouse.DPIText"));
                this.DPI1.Title.Text = string.Format("{0} 2", Legion.Haller.Internationalization.FindString("Legion.Mouse.DPIText"));
                this.DPI2.Title.Text = string.Format("{0} 3", Legion.Haller.Internationalization.FindString("Legion.Mouse.DPIText"));
                this.DPI3.Title.Text = string.Format("{0} 4", Legion.Haller.Internationalization.FindString("Legion.Mouse.DPIText"));
                this.DPI4.Title.Text = string.Format("{0} 5", Legion.Haller.Internationalization.FindString("Legion.Mouse.DPIText"));

                // All five DPI sliders share this single upper bound.
                int DPIMaxx = 26000;
                this.DPI0.SliderDPI.Maximum = DPIMaxx;
                this.DPI1.SliderDPI.Maximum = DPIMaxx;
                this.DPI2.SliderDPI.Maximum = DPIMaxx;
                this.DPI3.SliderDPI.Maximum = DPIMaxx;
                this.DPI4.SliderDPI.Maximum = DPIMaxx;

                this.Bind(this.ViewModel, m => m.DPI0, v => v.DPI0.Value)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DPI1, v => v.DPI1.Value)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DPI2, v => v.DPI2.Value)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DPI3, v => v.DPI3.Value)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DPI4, v => v.DPI4.Value)
                    .DisposeWith(disposables);
                // The five DPI controls share one DPIActiveIndex. Each shows as checked only when
                // the index equals its position. Checking one writes its own position back;
                // unchecking one writes back the current value unchanged. Example: checking DPI2
                // sets the index to 2, and DPI0, DPI1, DPI3 and DPI4 then evaluate to false.
                this.Bind(this.ViewModel, m => m.DPIActiveIndex, v => v.DPI0.IsChecked,
                    a => ConvertActiveIndexVM2V(0, a), a => ConvertActiveIndexV2VM(0, a))
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DPIActiveIndex, v => v.DPI1.IsChecked,
                    a => ConvertActiveIndexVM2V(1, a), a => ConvertActiveIndexV2VM(1, a))
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DPIActiveIndex, v => v.DPI2.IsChecked,
                    a => ConvertActiveIndexVM2V(2, a), a => ConvertActiveIndexV2VM(2, a))
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DPIActiveIndex, v => v.DPI3.IsChecked,
                    a => ConvertActiveIndexVM2V(3, a), a => ConvertActiveIndexV2VM(3, a))
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DPIActiveIndex, v => v.DPI4.IsChecked,
                    a => ConvertActiveIndexVM2V(4, a), a => ConvertActiveIndexV2VM(4, a))
                    .DisposeWith(disposables);
                // Containers 1 to 4 stay visible only while their position is below DPILevel. DPI0
                // has no container binding here. Example: DPILevel 3 shows containers 1 and 2 and
                // collapses 3 and 4, so three stages appear counting DPI0.
                this.OneWayBind(this.ViewModel, (m) => m.DPILevel, (v) => v.DPIContainer1.Visibility,
                    (a) => ConvertDPIVisibilityVM2V(1, a))
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.DPILevel, (v) => v.DPIContainer2.Visibility,
                    (a) => ConvertDPIVisibilityVM2V(2, a))
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.DPILevel, (v) => v.DPIContainer3.Visibility,
                    (a) => ConvertDPIVisibilityVM2V(3, a))
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.DPILevel, (v) => v.DPIContainer4.Visibility,
                    (a) => ConvertDPIVisibilityVM2V(4, a))
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.DPILevel, (v) => v.DPILevel.Text,
                    (i) => string.Format("{0}", i))
                    .DisposeWith(disposables);
                // The add and remove commands change DPILevel, which the visibility bindings above
                // then follow.
                this.BindCommand(this.ViewModel, m => m.CommandPerformanceAddLevel, v => v.ButtonAdd)
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel, m => m.CommandPerformanceRemoveLevel, v => v.ButtonRemove)
                    .DisposeWith(disposables);
                // Wired report-rate radios 0 to 3 share ReportRate and use the same
                // checked-position scheme as the DPI controls.
                this.Bind(this.ViewModel, m => m.ReportRate, v => v.RadioReportRate0.IsChecked,
                    a => ConvertReportRateVM2V(0, a), a => ConvertReportRateV2VM(0, a))
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.ReportRate, v => v.RadioReportRate1.IsChecked,
                    a => ConvertReportRateVM2V(1, a), a => ConvertReportRateV2VM(1, a))
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.ReportRate, v => v.RadioReportRate2.IsChecked,
                    a => ConvertReportRateVM2V(2, a), a => ConvertReportRateV2VM(2, a))
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.ReportRate, v => v.RadioReportRate3.IsChecked,
                    a => ConvertReportRateVM2V(3, a), a => ConvertReportRateV2VM(3, a))
                    .DisposeWith(disposables);
                // Only positions 0 and 3 are bound for the wireless rate.
                this.Bind(this.ViewModel, m => m.ReportRate_W, v => v.RadioReportRateW0.IsChecked,
                    a => ConvertReportRateVM2V_W(0, a), a => ConvertReportRateV2VM_W(0, a))
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.ReportRate_W, v => v.RadioReportRateW3.IsChecked,
                    a => ConvertReportRateVM2V_W(3, a), a => ConvertReportRateV2VM_W(3, a))
                    .DisposeWith(disposables);
                // Only the panel for the current connection mode accepts input.
                this.OneWayBind(this.ViewModel, (m) => m.IsWireMode, (v) => v.WireReportRatePanel.IsEnabled)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.IsWirelessMode, (v) => v.WirelessReportRatePanel.IsEnabled)
                    .DisposeWith(disposables);

                // Battery
                this.OneWayBind(this.ViewModel, (m) => m.Battery, (v) => v.BatteryTextBlock.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.BatteryDebug, (v) => v.BatteryDebugTextBlock.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.BatteryIcon, (v) => v.BatteryImage.Source)
                    .DisposeWith(disposables);
                // Both GIF images appear only while BatteryIcon is null. The wireless GIF needs
                // wireless mode, and the charging GIF needs any other mode.
                this.OneWayBind(this.ViewModel, (m) => m.BatteryIcon, (v) => v.BatteryGifImage.Visibility,
                    ConvertVisbility)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (m) => m.BatteryIcon, (v) => v.BatteryChargingGifImage.Visibility,
                    ConvertVisbilityWire)
                    .DisposeWith(disposables);

                //     surface tuning
                this.Bind(this.ViewModel, (m) => m.CutoffHeighty, (v) => v.SliderHeight.Value)
                    .DisposeWith(disposables);
                // Binds the button to the view model's tuning command. The binding at
                // ButtonSurfaceTuning.IsEnabled below also writes the enabled state.
                this.BindCommand(this.ViewModel, m => m.CommandStartTuning, v => v.ButtonSurfaceTuning)
                    .DisposeWith(disposables); ;
                this.OneWayBind(this.ViewModel, (m) => m.SurfaceValue, (v) => v.TextSurfaceValue.Text,
                    (i) => string.Format("{0}", i))
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, (m) => m.SurfaceDisable, (v) => v.CheckSurfaceDisable.IsChecked)
                    .DisposeWith(disposables);
                // Bound two-way, so a command that toggles the button's enabled state would also
                // write SurfaceStartIsEnabled.
                this.Bind(this.ViewModel, (m) => m.SurfaceStartIsEnabled, (v) => v.ButtonSurfaceTuning.IsEnabled)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, (m) => m.SurfaceHeightIsEnabled, (v) => v.SliderHeight.IsEnabled)
                    .DisposeWith(disposables);
                // The static lists are cleared and refilled on each activation so they hold only
                // this view's controls. The static setters act only when a list holds exactly one
                // entry.
                ComboBox_list.Clear();
                CheckBox_list.Clear();
                Button_Focus.Clear();
                // The key-layout button list is also reset on each activation.
                KeyLayoutButtonView.Button_list.Clear();
                ComboBox_list.Add(lighting_effect_0);
                CheckBox_list.Add(CheckSurfaceDisable);
                Button_Focus.Add(BtnFocus);
                // Removing before adding means repeated activations leave exactly one handler on
                // the static event; the handler is removed again on deactivation.
                MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
                MainWindow.Fw_Msg += ViewModel_Fw_Msg;
                Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);
               
                // Runs the external version check once at activation; the call blocks until the
                // helper process exits.
                CheckStatus();
            }
            );
        }
        /// <summary>
        /// Raised through the static MainWindow event; reruns the same check and refreshes the
        /// button and message.
        /// </summary>
        private void ViewModel_Fw_Msg()
        {
            CheckStatus(); ;
        }

        /// <summary>
        /// Reruns the same firmware check on each tick.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            CheckStatus();
        }

        /// <summary>
        /// Returns Visible only when no static battery icon is set and the device is not in
        /// wireless mode. IsWirelessMode is read at conversion time, and the bound property is
        /// BatteryIcon, so the result is re-evaluated only when BatteryIcon changes.
        /// </summary>
        private Visibility ConvertVisbilityWire(ImageSource arg)
        {
            if (arg != null) return Visibility.Collapsed;
            if (this.ViewModel.IsWirelessMode) return Visibility.Collapsed;
            return Visibility.Visible;
        }

        /// <summary>
        /// Mirror of ConvertVisbilityWire: returns Visible only when the icon is null and the
        /// device is in wireless mode.
        /// </summary>
        private Visibility ConvertVisbility(ImageSource arg)
        {
            if (arg != null) return Visibility.Collapsed;
            if (!this.ViewModel.IsWirelessMode) return Visibility.Collapsed;
            return Visibility.Visible;
        }

        /// <summary>
        /// Maps false to Hidden, so the element keeps its layout space instead of collapsing.
        /// </summary>
        private Visibility BoolVisibility(bool arg)
        {
            if (arg == false) return Visibility.Hidden;
            return Visibility.Visible;
        }

        /// <summary>
        /// Collapsed and Hidden both map to Visible; only Visible maps to Hidden.
        /// </summary>
        private Visibility NotVisibility(Visibility arg)
        {
            if (arg == Visibility.Visible) return Visibility.Hidden;
            return Visibility.Visible;
        }

        /// <summary>
        /// A checked radio reports its own position. An unchecked or null state returns the current
        /// rate, so unchecking the previous radio cannot overwrite the rate just chosen by another.
        /// </summary>
        private int ConvertReportRateV2VM(int v, bool? a)
        {
            if (a == true)
            {
                return v;
            }
            return this.ViewModel.ReportRate;
        }

        /// <summary>
        /// True exactly when this radio's position equals the stored rate; the result is never
        /// null.
        /// </summary>
        private bool? ConvertReportRateVM2V(int v, int a)
        {
            return v == a;
        }

        /// <summary>
        /// Same scheme as ConvertReportRateV2VM, but for the wireless ReportRate_W.
        /// </summary>
        private int ConvertReportRateV2VM_W(int v, bool? a)
        {
            if (a == true)
            {
                return v;
            }
            return this.ViewModel.ReportRate_W;
        }

        private bool? ConvertReportRateVM2V_W(int v, int a)
        {
            return v == a;
        }

        /// <summary>
        /// A checked DPI control reports its own position; unchecking returns the current
        /// DPIActiveIndex, so the other control's write wins.
        /// </summary>
        private int ConvertActiveIndexV2VM(int index, bool arg)
        {
            if (arg) return index;
            return this.ViewModel.DPIActiveIndex;
        }

        private bool ConvertActiveIndexVM2V(int index, int arg)
        {
            return index == arg;
        }

        /// <summary>
        /// Inverse of ConvertDPIVisibilityVM2V: Visible returns this index, and anything else
        /// returns the current DPILevel.
        /// </summary>
        private int ConvertDPIVisibilityV2VM(int index, Visibility arg)
        {
            if (arg == Visibility.Visible) return index;
            return this.ViewModel.DPILevel;
        }

        /// <summary>
        /// The boundary is exclusive. A container whose index equals the level is collapsed; for
        /// example, index 2 with level 2 is Collapsed.
        /// </summary>
        private Visibility ConvertDPIVisibilityVM2V(int index, int arg)
        {
            if (index >= arg) return Visibility.Collapsed;
            return Visibility.Visible;
        }

        /// <summary>
        /// The background must be a SolidColorBrush; for any other brush the as-cast yields null
        /// and reading Color throws.
        /// </summary>
        private Color ConvertToColor(Brush b)
        {
            return (b as SolidColorBrush).Color;
        }

        private Brush ConvertToSolidColorBrush(Color c)
        {
            return new SolidColorBrush(c);
        }

        /// <summary>
        /// Highlights the lighting indicator while the pointer is over the lighting stack; the
        /// MouseLeave handler below clears it.
        /// </summary>
        private void LightingStack1_MouseEnter(object sender, MouseEventArgs e)
        {
            this.LightingIndicator1.IsHighlight = true;
        }

        private void LightingStack1_MouseLeave(object sender, MouseEventArgs e)
        {
            this.LightingIndicator1.IsHighlight = false;
        }

        /// <summary>
        /// Runs the version helper synchronously with the given parameters and decodes the low byte
        /// of its exit code. Bits 6 or 7 are tested first, then 5, then 4; each sets a message and
        /// returns false. Only with bit 0 set and none of these does it return true. Example: exit
        /// code 33 has bits 0 and 5 set, giving the missing-dongle message and false. Any
        /// exception, for instance a missing executable, returns false and leaves msg unchanged.
        /// </summary>
        public static bool CheckFw_Update(string param, ref string msg)
        {
            try
            {
                // 執行外部檢查 韌體及驅動程式
                Process proc =  CreateProcessTasks(@"DeviceUpdate\DeviceVersion.exe", param, true);
                // The asynchronous reads start before WaitForExit so the redirected output and
                // error pipes keep draining while the helper runs.
                proc.Start();
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                proc.WaitForExit();

                // ExitCode is read only after WaitForExit has returned.
                if (GetBitValue(proc.ExitCode, 0))
                {                               // 1 = Getting FirmwareVersion done,
                    if (GetBitValue(proc.ExitCode, 6) || GetBitValue(proc.ExitCode,7) )  
                    {                           // 64 = M600 try connect to fwUpdateTool faile
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.M600Unnecessary_Text");
                        return false;
                    }
                    if (GetBitValue(proc.ExitCode, 5))
                    {                               // 32 = Lack M600 dongle,
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.Lack_M600Dongle_Text");
                        return false;
                    }
                    if ( GetBitValue(proc.ExitCode, 4))
                    {                               // 16 = Lack M600 Mouse
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.Lack_M600Mouse_Text");
                        return false;
                    }
                    msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.New_firmware");
                    return true;
                }
                else
                {
                    // With bit 0 clear, the result is reported as already up to date.
                    if (!GetBitValue(proc.ExitCode, 0))
                    {
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.Latest_version");
                        return false;
                    }
                }
            }
            catch (Exception ex) 
            {
            }
            // Reached after an exception.
            return false;
        }

        /// <summary>
        /// Only the lowest eight bits count because of the byte cast, and index must be 0 to 7 or
        /// the array access throws. Example: 289 becomes byte 33, so indexes 0 and 5 return true.
        /// </summary>
        public static  bool GetBitValue(int value, ushort index)
        {
            byte _value = (byte)value;
            var bits = new bool[8];
            for (int i = 0; i < 8; i++)
            {
                //where 1, 2, 4, 8, 16, 32, 64, 128...:
                int mask = 1 << i;
                bits[i] = ((_value & mask) >> i) != 0;
            }
            return bits[index];
        }
        /// <summary>
        /// Builds the process but does not start it; the caller must call Start. UseShellExecute is
        /// false because stream redirection requires it. CreateNoWindow takes b_create_win
        /// directly, so passing true runs the process with no window.
        /// </summary>
        public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
        {
            Process _stask = new Process();
            _stask.StartInfo.FileName = exe_path;
            _stask.StartInfo.Arguments = str_arguments;
            _stask.StartInfo.UseShellExecute = false;
            _stask.StartInfo.RedirectStandardInput = true;
            _stask.StartInfo.RedirectStandardOutput = true;
            _stask.StartInfo.RedirectStandardError = true;
            _stask.StartInfo.CreateNoWindow = b_create_win;
            _stask.EnableRaisingEvents = true;
            return _stask;
        }
        /// <summary>
        /// Builds the same parameter string as CheckStatus and starts the updater through the shell
        /// without waiting for it. Any failure, including a null device path, is swallowed by the
        /// catch.
        /// </summary>
        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
              string  param = string.Format("device={0} device_path={1} extra={2}",
            "MG638A",
           this.ViewModel.Device_Path.DevicePath,
          this.ViewModel.IsWireMode ? "wired" : "wireless");

                Process pro = new Process();// 建立Process元件
                ProcessStartInfo info = new ProcessStartInfo(@"DeviceUpdate\JalnoVia_Fw.exe", param);  // 建立要執行的檔案訊息
                pro.StartInfo = info;
                pro.StartInfo.UseShellExecute = true; // 跳出視窗
                pro.Start(); // 執行參數所指定的檔案
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Dispatcher.Invoke runs the delegate on the UI thread and waits, and the helper process
        /// runs inside it, so the UI stays blocked until the check ends. The update button is
        /// enabled only when the check returns true. An exception in the delegate surfaces through
        /// Invoke and is caught here, leaving the button and text as they were.
        /// </summary>
        public void CheckStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(
                () =>
                {
                    // Starts empty so the message text is cleared when the check throws before
                    // assigning a message.
                    string msg = "";
                    string param = string.Format("device={0} device_path={1} extra={2}", "MG638A", this.ViewModel.Device_Path.DevicePath, this.ViewModel.IsWireMode ? "wired" : "wireless");
                    if (CheckFw_Update(param, ref msg) == true)
                    { btn_update_fw.IsEnabled = true; }
                    else { btn_update_fw.IsEnabled = false; }

                    tbl_msg.Text = msg;
                });

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Starts the pairing tool with no arguments and does not wait for it to exit.
        /// </summary>
        private void Btn_pair_Click(object sender, RoutedEventArgs e)
        {
            Process pro = new Process();// 建立Process元件
            ProcessStartInfo info = new ProcessStartInfo(@"DeviceUpdate\MG638A\MG638APair.exe", "");  // 建立要執行的檔案訊息
            pro.StartInfo = info;
            pro.StartInfo.UseShellExecute = false;
            pro.Start(); // 執行參數所指定的檔案
        }
        /// <summary>
        /// Static, so every instance shares the lists; each activation resets them to hold that
        /// view's controls.
        /// </summary>
        private static List<ComboBox> ComboBox_list = new List<ComboBox>();
        private static List<CheckBox> CheckBox_list = new List<CheckBox>();
        private static List<Button> Button_Focus = new List<Button>();

        /// <summary>
        /// Marshals to the UI thread. It sets the index only when exactly one combo box is
        /// registered, and the two-way binding then carries the value to LightingEffect0.
        /// </summary>
        public static void SetLightingEffect(int intIdex)
        {
            Application.Current.Dispatcher.Invoke(
                () => {
                    if (ComboBox_list.Count == 1)
                    {
                        ComboBox_list[0].SelectedIndex = intIdex;
                    }
                });
        }
        /// <summary>
        /// Moves keyboard focus to the registered focus button when exactly one is registered.
        /// </summary>
        public static void SetButtonClick()
        {
            Application.Current.Dispatcher.Invoke(
                () => {
                    if (Button_Focus.Count == 1)
                    {
                        Button_Focus[0].Focus();
                    }
                });
        }
        /// <summary>
        /// Sets the registered check box, and through its two-way binding the SurfaceDisable
        /// property, only when exactly one check box is registered.
        /// </summary>
        public static void SetCheckBox(bool isBool)
        {
            Application.Current.Dispatcher.Invoke(
                 () => {
                     if (CheckBox_list.Count == 1)
                     {
                         CheckBox_list[0].IsChecked = isBool;
                     }
                 });
        }

        public enum EventType
        {
            Inserted = 2,
            Removed = 3,
        }
    }
}

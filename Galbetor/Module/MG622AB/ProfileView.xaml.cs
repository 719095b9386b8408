/*
 * Drives the MG622AB settings page: each activation wires the page's controls to a
 * ProfileViewModel, and the bindings and subscriptions are released when the page deactivates.
 * Device changes flow through the view model's setters, which write to Profile. Firmware-check
 * events from MainWindow refresh the update button and message. The static fields hold the
 * controls of the most recently activated page, so the static methods reach only that page. Those
 * methods marshal onto the UI dispatcher and do nothing until an activation has filled the lists.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Galbetor.UI.KeyLayout;
using Legion.Haller;
using ReactiveUI;

namespace Galbetor.Module.MG622AB
{
    /// <summary>
    /// The MG622AB page: the MG638A's without lighting, with the charge speed. The device client
    /// reaches the page of the latest activation through the static methods.
    /// </summary>
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
    {
        /// <summary>
        /// Holds CheckSurfaceDisable of the latest activation; every activation clears and refills
        /// it, so it holds at most one entry.
        /// </summary>
        private static List<CheckBox> CheckBox_list = new List<CheckBox>();
        /// <summary>
        /// Holds BtnFocus of the latest activation; SetButtonClick acts only when this holds
        /// exactly one button.
        /// </summary>
        private static List<Button> Button_Focus = new List<Button>();

        public ProfileView()
        {
            InitializeComponent();
            // Runs on every activation; everything added to disposables is undone on deactivation,
            // so the wiring below is rebuilt each time.
            this.WhenActivated(disposables =>
            {
                // The view model creates eight indicators, one for each button slot in the key
                // layout, in this order.
                ButtonIndicator1.ViewModel = ViewModel.ButtonIndicator[0];
                ButtonIndicator2.ViewModel = ViewModel.ButtonIndicator[1];
                ButtonIndicator3.ViewModel = ViewModel.ButtonIndicator[2];
                ButtonIndicator4.ViewModel = ViewModel.ButtonIndicator[3];
                ButtonIndicator5.ViewModel = ViewModel.ButtonIndicator[4];
                ButtonIndicator6.ViewModel = ViewModel.ButtonIndicator[5];
                ButtonIndicator7.ViewModel = ViewModel.ButtonIndicator[6];
                ButtonIndicator8.ViewModel = ViewModel.ButtonIndicator[7];
                // bool.Parse throws on a missing or non-boolean setting; the catch then leaves
                // both text blocks with their markup visibility.
                try
                {
                    if (bool.Parse(ConfigurationManager.AppSettings.Get("battery_verbose")))
                    {
                        BatteryDebugTextBlock.Visibility = Visibility.Visible;
                        BatteryTextBlock.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception)
                { }

                this.Bind(ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel).DisposeWith(disposables);

                // Titles read as the localized DPI word followed by the step number 1 to 5.
                DPI0.Title.Text = string.Format("{0} 1", Internationalization.FindString("Legion.Mouse.DPIText"));
                DPI1.Title.Text = string.Format("{0} 2", Internationalization.FindString("Legion.Mouse.DPIText"));
                DPI2.Title.Text = string.Format("{0} 3", Internationalization.FindString("Legion.Mouse.DPIText"));
                DPI3.Title.Text = string.Format("{0} 4", Internationalization.FindString("Legion.Mouse.DPIText"));
                DPI4.Title.Text = string.Format("{0} 5", Internationalization.FindString("Legion.Mouse.DPIText"));
                // All five sliders share this ceiling, so no step can be dragged above 26000.
                int DPIMax = 26000;
                DPI0.SliderDPI.Maximum = DPIMax;
                DPI1.SliderDPI.Maximum = DPIMax;
                DPI2.SliderDPI.Maximum = DPIMax;
                DPI3.SliderDPI.Maximum = DPIMax;
                DPI4.SliderDPI.Maximum = DPIMax;
                this.Bind(ViewModel, m => m.DPI0, v => v.DPI0.Value).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPI1, v => v.DPI1.Value).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPI2, v => v.DPI2.Value).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPI3, v => v.DPI3.Value).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPI4, v => v.DPI4.Value).DisposeWith(disposables);
                // Checking a step writes its index. An unchecked step returns the current index,
                // and the DPIActiveIndex setter still sends that unchanged value to Profile.
                this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI0.IsChecked, a => a == 0, a => a ? 0 : ViewModel.DPIActiveIndex).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI1.IsChecked, a => a == 1, a => a ? 1 : ViewModel.DPIActiveIndex).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI2.IsChecked, a => a == 2, a => a ? 2 : ViewModel.DPIActiveIndex).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI3.IsChecked, a => a == 3, a => a ? 3 : ViewModel.DPIActiveIndex).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI4.IsChecked, a => a == 4, a => a ? 4 : ViewModel.DPIActiveIndex).DisposeWith(disposables);
                // DPI0 is always shown; container n only while n < DPILevel.
                this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPIContainer1.Visibility, a => a > 1 ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPIContainer2.Visibility, a => a > 2 ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPIContainer3.Visibility, a => a > 3 ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPIContainer4.Visibility, a => a > 4 ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
                // Shows the step count; it updates together with the container visibilities above.
                this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPILevel.Text, i => string.Format("{0}", i)).DisposeWith(disposables);
                // The view model enables Add only while DPILevel is below 5, and Remove only while
                // it is above 1.
                this.BindCommand(ViewModel, m => m.CommandPerformanceAddLevel, v => v.ButtonAdd).DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandPerformanceRemoveLevel, v => v.ButtonRemove).DisposeWith(disposables);

                // Only a radio being checked writes its value; one being unchecked keeps the
                // current one.
                this.Bind(ViewModel, m => m.ReportRate, v => v.RadioReportRate0.IsChecked, a => a == 0, a => a == true ? 0 : ViewModel.ReportRate).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ReportRate, v => v.RadioReportRate1.IsChecked, a => a == 1, a => a == true ? 1 : ViewModel.ReportRate).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ReportRate, v => v.RadioReportRate2.IsChecked, a => a == 2, a => a == true ? 2 : ViewModel.ReportRate).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ReportRate, v => v.RadioReportRate3.IsChecked, a => a == 3, a => a == true ? 3 : ViewModel.ReportRate).DisposeWith(disposables);
                // The wireless rate offers only indexes 0 and 3.
                this.Bind(ViewModel, m => m.ReportRate_W, v => v.RadioReportRateW0.IsChecked, a => a == 0, a => a == true ? 0 : ViewModel.ReportRate_W).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ReportRate_W, v => v.RadioReportRateW3.IsChecked, a => a == 3, a => a == true ? 3 : ViewModel.ReportRate_W).DisposeWith(disposables);
                // IsWireMode raises no change notification, so this binding and the charge-speed
                // visibility take its value when bound.
                this.OneWayBind(ViewModel, m => m.IsWireMode, v => v.WireReportRatePanel.IsEnabled).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.IsWirelessMode, v => v.WirelessReportRatePanel.IsEnabled).DisposeWith(disposables);
                // Charge speed 1 is fast and 2 slow; it is shown only when wired.
                this.Bind(ViewModel, m => m.ChargeBatteryMode, v => v.RadioChargeBattery_Fast.IsChecked, a => a == 1, a => a == true ? 1 : ViewModel.ChargeBatteryMode).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ChargeBatteryMode, v => v.RadioChargeBattery_Slow.IsChecked, a => a == 2, a => a == true ? 2 : ViewModel.ChargeBatteryMode).DisposeWith(disposables);
                // The bool converts to Visible when wired and to Collapsed otherwise.
                this.OneWayBind(ViewModel, m => m.IsWireMode, v => v.Grid_ChargeBattery.Visibility).DisposeWith(disposables);

                this.OneWayBind(ViewModel, m => m.Battery, v => v.BatteryTextBlock.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.BatteryDebug, v => v.BatteryDebugTextBlock.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.BatteryIcon, v => v.BatteryImage.Source).DisposeWith(disposables);
                // With no battery icon, the charging animation shows when wired, the other when
                // wireless.
                this.OneWayBind(ViewModel, m => m.BatteryIcon, v => v.BatteryGifImage.Visibility, i => i == null && ViewModel.IsWirelessMode ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
                // The converter reads IsWirelessMode only when BatteryIcon changes, so a mode
                // change alone does not swap the animations.
                this.OneWayBind(ViewModel, m => m.BatteryIcon, v => v.BatteryChargingGifImage.Visibility, i => i == null && !ViewModel.IsWirelessMode ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

                // Moving the slider goes through CutoffHeighty, which writes Profile and refreshes
                // HeightValue. For example, 3 shows as "0.8mm".
                this.Bind(ViewModel, m => m.CutoffHeighty, v => v.SliderHeight.Value).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.HeightValue, v => v.txt_HeightValue.Text).DisposeWith(disposables);
                // The command only sends a request; the measured value arrives later and updates
                // SurfaceValue.
                this.BindCommand(ViewModel, m => m.CommandStartTuning, v => v.ButtonSurfaceTuning).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.SurfaceValue, v => v.TextSurfaceValue.Text, i => string.Format("{0}", i)).DisposeWith(disposables);
                // Checking this forces the height to step 6 and clears the two enable flags bound
                // below, which disables the tuning button and the slider.
                this.Bind(ViewModel, m => m.SurfaceDisable, v => v.CheckSurfaceDisable.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.SurfaceStartIsEnabled, v => v.ButtonSurfaceTuning.IsEnabled).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.SurfaceHeightIsEnabled, v => v.SliderHeight.IsEnabled).DisposeWith(disposables);

                // Clearing before adding keeps the static lists pointing only at this activation's
                // controls.
                CheckBox_list.Clear();
                Button_Focus.Clear();
                KeyLayoutButtonView.Button_list.Clear();
                CheckBox_list.Add(CheckSurfaceDisable);
                Button_Focus.Add(BtnFocus);
                // Removing before adding keeps a single subscription across repeated activations,
                // and the disposable removes it on deactivation.
                MainWindow.Fw_Msg -= CheckStatus;
                MainWindow.Fw_Msg += CheckStatus;
                Disposable.Create(() => MainWindow.Fw_Msg -= CheckStatus).DisposeWith(disposables);
                // Runs the check once at once rather than waiting for the first Fw_Msg event.
                CheckStatus();
            });
        }

        /// <summary>
        /// Built on each read, so it reflects the current mode. For example: "device=MG622AB
        /// device_path=&lt;path&gt; extra=wired".
        /// </summary>
        private string FwArguments => string.Format("device={0} device_path={1} extra={2}", "MG622AB", ViewModel.Device_Path.DevicePath, ViewModel.IsWireMode ? "wired" : "wireless");

        /// <summary>
        /// Starts the updater with the same arguments used for the check; a failure to launch is
        /// ignored.
        /// </summary>
        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The executable path is relative, so it resolves against the current directory.
                Process.Start(new ProcessStartInfo(@"DeviceUpdate\JalnoVia_Fw.exe", FwArguments) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fw_Msg may be raised off the UI thread, so the control updates go through the
        /// dispatcher.
        /// </summary>
        public void CheckStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    string msg = "";
                    // The sibling module's check decides whether the button is enabled and fills
                    // msg through the ref argument.
                    btn_update_fw.IsEnabled = MG622A.ProfileView.CheckFw_Update(FwArguments, ref msg);
                    // Any exception leaves the button and message as they were.
                    tbl_msg.Text = msg;
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The page has no lighting controls, so a lighting change on the mouse has nothing to
        /// show.
        /// </summary>
        public static void SetLightingEffect(int intIdex)
        {
        }

        /// <summary>
        /// Moves keyboard focus to BtnFocus of the latest page; Invoke blocks the caller until this
        /// is done.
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

        /// <summary>
        /// Setting IsChecked feeds the two-way binding, so the value reaches SurfaceDisable and
        /// from there Profile.
        /// </summary>
        public static void SetCheckBox(bool isBool)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (CheckBox_list.Count == 1)
                {
                    CheckBox_list[0].IsChecked = isBool;
                }
            });
        }
    }
}

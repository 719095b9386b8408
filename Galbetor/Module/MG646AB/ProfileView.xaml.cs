/*
 * Code-behind for a settings page of a pointing device. It binds a ReactiveUI view model to
 * sliders, radio groups, text blocks and images, and it starts firmware check, update and pairing
 * programs. Each activation builds a set of two-way and one-way bindings with converters. Most
 * converters turn integer view-model values into IsChecked or Visibility, and in the other
 * direction ignore an unchecked control so it keeps the current value. Static lists hold
 * references to a few controls from the most recently activated view, so static methods can reach
 * them on the UI thread through the dispatcher. The firmware check runs an external program,
 * blocks until it exits and reads flags from the low bits of its exit code to set the update
 * button, panel and message texts.
 */
using LiteDB;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Configuration;
using UserControl = System.Windows.Controls.UserControl;
using Color = System.Windows.Media.Color;
using Legion.Haller;
using System.Runtime.InteropServices;

namespace Galbetor.Module.MG646AB
{
    public partial class ProfileView : ReactiveUI.ReactiveUserControl<ProfileViewModel>
    {
        /// <summary>
        /// Static lists are shared by every instance. They are cleared and refilled on activation,
        /// so the static setters below act on the view activated last, and only when a list holds
        /// exactly one control.
        /// </summary>
        private static List<ComboBox> ComboBox_list = new List<ComboBox>();
        private static List<CheckBox> CheckBox_list = new List<CheckBox>();
        private static List<Button> Button_Focus = new List<Button>();
        /// <summary>
        /// Holds the four button report rate radios in order. SetReportRate_Change enables a prefix
        /// of this list, so the order of adding matters.
        /// </summary>
        private static List<RadioButton> ButtonReportRate_list = new List<RadioButton>();
        private DispatcherTimer timer;
        /// <summary>
        /// Passed to the help window when it opens. It is separate from the activation-scoped
        /// disposables used by the bindings.
        /// </summary>
        private CompositeDisposable Disposables = new CompositeDisposable();

        public enum EventType
        {
            Inserted = 2,
            Removed = 3,
        }

        public ProfileView()
        {
            InitializeComponent();
            // WhenActivated runs this block on every activation, and the bindings registered with
            // `disposables` are torn down on deactivation. Repeated activation therefore rebuilds
            // everything below, and the static lists must be cleared each time.
            this.WhenActivated((CompositeDisposable disposables) => 
            {
                // ButtonIndicator must have at least six entries, or indexing throws before any
                // binding is set up.
                ButtonIndicator1.ViewModel = this.ViewModel.ButtonIndicator[0];
                ButtonIndicator2.ViewModel = this.ViewModel.ButtonIndicator[1];
                ButtonIndicator3.ViewModel = this.ViewModel.ButtonIndicator[2];
                ButtonIndicator4.ViewModel = this.ViewModel.ButtonIndicator[3];
                ButtonIndicator5.ViewModel = this.ViewModel.ButtonIndicator[4];
                ButtonIndicator6.ViewModel = this.ViewModel.ButtonIndicator[5];
                // 缿电顯示
                try
                {
                    // If the key is missing, Get returns null and bool.Parse throws. Text other
                    // than true/false also throws. The empty catch then leaves both battery text
                    // blocks at their markup visibility.
                    var battery_verbose = ConfigurationManager.AppSettings.Get("battery_verbose");
                    if (bool.Parse(battery_verbose))
                    {
                        this.BatteryDebugTextBlock.Visibility = Visibility.Visible;
                        this.BatteryTextBlock.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {

                }

                this.Bind(ViewModel, v => v.KeyActionViewModel, v => v.LayoutViewAction.ViewModel).DisposeWith(disposables);

                // Slot titles are numbered from 1, so DPI0 is shown as the first level.
                DPI0.Title.Text = string.Format("{0} 1", Internationalization.FindString("Legion.Mouse.DPIText"));
                DPI1.Title.Text = string.Format("{0} 2", Internationalization.FindString("Legion.Mouse.DPIText"));
                DPI2.Title.Text = string.Format("{0} 3", Internationalization.FindString("Legion.Mouse.DPIText"));
                DPI3.Title.Text = string.Format("{0} 4", Internationalization.FindString("Legion.Mouse.DPIText"));
                DPI4.Title.Text = string.Format("{0} 5", Internationalization.FindString("Legion.Mouse.DPIText"));

                int maxDPI = 26000;
                DPI0.SliderDPI.Maximum = maxDPI;
                DPI1.SliderDPI.Maximum = maxDPI;
                DPI2.SliderDPI.Maximum = maxDPI;
                DPI3.SliderDPI.Maximum = maxDPI;
                DPI4.SliderDPI.Maximum = maxDPI;
                // The lift slider's maximum of 3 matches the three labels that the
                // txtLiftCutoffHeight binding indexes with CutoffHeighty - 1.
                SliderHeight.SliderHeight.Maximum = 3;

                // Cleared before refilling because the list is static. Without the clear, each
                // activation would append four more radios and SetReportRate_Change would also
                // touch buttons from an earlier activation.
                ButtonReportRate_list.Clear();
                ButtonReportRate_list.Add(RadioButtonReportRate0);
                ButtonReportRate_list.Add(RadioButtonReportRate1);
                ButtonReportRate_list.Add(RadioButtonReportRate2);
                ButtonReportRate_list.Add(RadioButtonReportRate3);

                this.Bind(ViewModel, v => v.DPI0, v => v.DPI0.Value).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.DPI1, v => v.DPI1.Value).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.DPI2, v => v.DPI2.Value).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.DPI3, v => v.DPI3.Value).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.DPI4, v => v.DPI4.Value).DisposeWith(disposables);

                // DPIActiveIndex is zero-based, and each slot is checked only when its index
                // equals it. For example, DPIActiveIndex 2 checks DPI2 and unchecks the rest. An
                // unchecked slot writes back the current index, so it cannot overwrite the slot
                // that was just selected.
                this.Bind(ViewModel, v => v.DPIActiveIndex, v => v.DPI0.IsChecked, a => ConvertActiveIndexVM2V(0, a), a => ConvertActiveIndexV2VM(0, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.DPIActiveIndex, v => v.DPI1.IsChecked, a => ConvertActiveIndexVM2V(1, a), a => ConvertActiveIndexV2VM(1, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.DPIActiveIndex, v => v.DPI2.IsChecked, a => ConvertActiveIndexVM2V(2, a), a => ConvertActiveIndexV2VM(2, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.DPIActiveIndex, v => v.DPI3.IsChecked, a => ConvertActiveIndexVM2V(3, a), a => ConvertActiveIndexV2VM(3, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.DPIActiveIndex, v => v.DPI4.IsChecked, a => ConvertActiveIndexVM2V(4, a), a => ConvertActiveIndexV2VM(4, a)).DisposeWith(disposables);

                // DPILevel is the number of slots shown. Container k is visible only when k <
                // DPILevel, so a level of 3 shows containers 1 and 2 and collapses 3 and 4. Only
                // containers 1 to 4 are bound here.
                this.OneWayBind(ViewModel, v => v.DPILevel, v => v.DPIContainer1.Visibility, a => ConvertDPIVisibilityVM2V(1, a)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, v => v.DPILevel, v => v.DPIContainer2.Visibility, a => ConvertDPIVisibilityVM2V(2, a)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, v => v.DPILevel, v => v.DPIContainer3.Visibility, a => ConvertDPIVisibilityVM2V(3, a)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, v => v.DPILevel, v => v.DPIContainer4.Visibility, a => ConvertDPIVisibilityVM2V(4, a)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, v => v.DPILevel, v => v.DPILevel.Text, i => $"{i}").DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.CommandPerformanceAddLevel, v => v.ButtonAdd).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CommandPerformanceRemoveLevel, v => v.ButtonRemove).DisposeWith(disposables);

                // ButtonReportRate is one-based, values 1 to 4, and each radio maps to one value.
                this.Bind(ViewModel, v => v.ButtonReportRate, v => v.RadioButtonReportRate0.IsChecked, a => ConvertButtonReportRateVM2V(1, a), a => ConvertButtonReportRateV2VM(1, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.ButtonReportRate, v => v.RadioButtonReportRate1.IsChecked, a => ConvertButtonReportRateVM2V(2, a), a => ConvertButtonReportRateV2VM(2, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.ButtonReportRate, v => v.RadioButtonReportRate2.IsChecked, a => ConvertButtonReportRateVM2V(3, a), a => ConvertButtonReportRateV2VM(3, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.ButtonReportRate, v => v.RadioButtonReportRate3.IsChecked, a => ConvertButtonReportRateVM2V(4, a), a => ConvertButtonReportRateV2VM(4, a)).DisposeWith(disposables);

                // ReportRate is one-based, values 1 to 4. When the user checks one of these
                // radios, the converter also calls SetReportRate_Change, which enables only the
                // first v button report rate radios. A change that starts in the view model does
                // not run that step.
                this.Bind(ViewModel, v => v.ReportRate , v => v.RadioReportRate0.IsChecked, a => ConvertReportRateVM2V(1, a), a => ConvertReportRateV2VM(1, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.ReportRate, v => v.RadioReportRate1.IsChecked, a => ConvertReportRateVM2V(2, a), a => ConvertReportRateV2VM(2, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.ReportRate, v => v.RadioReportRate2.IsChecked, a => ConvertReportRateVM2V(3, a), a => ConvertReportRateV2VM(3, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.ReportRate, v => v.RadioReportRate3.IsChecked, a => ConvertReportRateVM2V(4, a), a => ConvertReportRateV2VM(4, a)).DisposeWith(disposables);

                this.OneWayBind(ViewModel, v => v.Battery, v => v.BatteryTextBlock.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, v => v.BatteryDebug, v => v.BatteryDebugTextBlock.Text).DisposeWith(disposables);
                // A null BatteryIcon leaves BatteryImage empty. The two converters below then show
                // exactly one of the animated images, chosen by IsWirelessMode. Any non-null icon
                // collapses both.
                this.OneWayBind(ViewModel, v => v.BatteryIcon, v => v.BatteryImage.Source).DisposeWith(disposables);
                this.OneWayBind(ViewModel, v => v.BatteryIcon, v => v.BatteryGifImage.Visibility, ConvertVisbility).DisposeWith(disposables);
                this.OneWayBind(ViewModel, v => v.BatteryIcon, v => v.BatteryChargingGifImage.Visibility, ConvertVisbilityWire).DisposeWith(disposables);

                this.Bind(ViewModel, v => v.CutoffHeighty, v => v.SliderHeight.Value).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CommandStartTuning, v => v.ButtonSurfaceTuning).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.SurfaceStartIsEnabled, v => v.ButtonSurfaceTuning.IsEnabled).DisposeWith(disposables);

                this.Bind(ViewModel, v => v.SurfaceHeightIsEnabled, v => v.SliderHeight.IsEnabled).DisposeWith(disposables);

                // SurfaceOption is 0, 1 or 2, and each value belongs to one of these three
                // checkboxes, used as a single-choice group.
                this.Bind(ViewModel, v => v.SurfaceOption, v => v.CheckSurfaceManual.IsChecked, a => ConvertSurfaceOptionVM2V(2, a), a => ConvertSurfaceOptionV2VM(2, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.SurfaceOption, v => v.CheckSurfaceAouto.IsChecked, a => ConvertSurfaceOptionVM2V(1, a), a => ConvertSurfaceOptionV2VM(1, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.SurfaceOption, v => v.CheckSurfaceDisable.IsChecked, a => ConvertSurfaceOptionVM2V(0, a), a => ConvertSurfaceOptionV2VM(0, a)).DisposeWith(disposables);

                this.OneWayBind(ViewModel, v => v.CutoffHeighty, v => v.txtLiftCutoffHeight.Text, i =>
                {
                    string ret = "";
                    // CutoffHeighty must be 1 to 3. A value of 0 or above 3 makes row[i - 1]
                    // throw.
                    string[] row = { Internationalization.FindString("Legion.UI.Low"), Internationalization.FindString("sytemex.UI.Middle"), Internationalization.FindString("Legion.UI.High") };
                    ret = row[i - 1];
                    return ret;
                }).DisposeWith(disposables);

                // Shows the Value of the DPI control at the active index, read from the controls
                // rather than from the view model. The index must be 0 to 4.
                this.OneWayBind(ViewModel, v => v.DPIActiveIndex, v => v.txtDPI.Text, i =>
                {
                    string ret = "";
                    int[] row = { DPI0.Value, DPI1.Value, DPI2.Value, DPI3.Value, DPI4.Value };
                    ret = row[i].ToString();
                    return ret;
                }).DisposeWith(disposables);

                // The five bindings below refresh txtDPI when one level's value changes. They
                // write a new value only if that level is the active one; otherwise they return
                // the current text unchanged.
                this.OneWayBind(ViewModel, v => v.DPI0, v => v.txtDPI.Text, i =>
                {
                    string ret = txtDPI.Text;
                    if (ViewModel.DPIActiveIndex == 0)
                    {
                        ret = DPI0.Value.ToString();
                    }
                    return ret;
                }).DisposeWith(disposables);

                this.OneWayBind(ViewModel, v => v.DPI1, v => v.txtDPI.Text, i =>
                {
                    string ret = txtDPI.Text;
                    if (ViewModel.DPIActiveIndex == 1)
                    {
                        ret = DPI1.Value.ToString();
                    }
                    return ret;
                }).DisposeWith(disposables);

                this.OneWayBind(ViewModel, v => v.DPI2, v => v.txtDPI.Text, i =>
                {
                    string ret = txtDPI.Text;
                    if (ViewModel.DPIActiveIndex == 2)
                    {
                        ret = DPI2.Value.ToString();
                    }
                    return ret;
                }).DisposeWith(disposables);

                this.OneWayBind(ViewModel, v => v.DPI3, v => v.txtDPI.Text, i =>
                {
                    string ret = txtDPI.Text;
                    if (ViewModel.DPIActiveIndex == 3)
                    {
                        ret = DPI3.Value.ToString();
                    }
                    return ret;
                }).DisposeWith(disposables);

                this.OneWayBind(ViewModel, v => v.DPI4, v => v.txtDPI.Text, i =>
                {
                    string ret = txtDPI.Text;
                    if (ViewModel.DPIActiveIndex == 4)
                    {
                        ret = DPI4.Value.ToString();
                    }
                    return ret;
                }).DisposeWith(disposables);

                // Each radio stands for one of the values 60, 300, 600 and 1800. Any other
                // PowerPolicyMode leaves all four unchecked.
                this.Bind(ViewModel, v => v.PowerPolicyMode, v => v.RadioPowerPolicy1.IsChecked, a => ConvertPowerPolicyModeVM2V(60, a), a => ConvertPowerPolicyModeV2VM(60, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.PowerPolicyMode, v => v.RadioPowerPolicy2.IsChecked, a => ConvertPowerPolicyModeVM2V(300, a), a => ConvertPowerPolicyModeV2VM(300, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.PowerPolicyMode, v => v.RadioPowerPolicy3.IsChecked, a => ConvertPowerPolicyModeVM2V(600, a), a => ConvertPowerPolicyModeV2VM(600, a)).DisposeWith(disposables);
                this.Bind(ViewModel, v => v.PowerPolicyMode, v => v.RadioPowerPolicy4.IsChecked, a => ConvertPowerPolicyModeVM2V(1800, a), a => ConvertPowerPolicyModeV2VM(1800, a)).DisposeWith(disposables);

                this.OneWayBind(ViewModel, v => v.PowerPolicyMode, v => v.txtPowerPolicy.Text, i =>
                {
                    // Integer division by 60: 300 shows "5" and 1800 shows "30". A value below 60
                    // would show "0".
                    return (i / 60).ToString();
                }).DisposeWith(disposables);

                this.Bind(ViewModel, v => v.XYAxisSet, v => v.SliderXYAxisSet.Value).DisposeWith(disposables);

                // The axis value text is bound two-way to the slider's own text box, next to the
                // numeric slider binding above.
                this.Bind(ViewModel, v => v.XYAxisVal, v => v.SliderXYAxisSet.txtXYAxisVal.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, v => v.XYAxisVal, v => v.txtXYAxis.Text, i =>
                {
                    // Empty or null text shows "0°". Any other text is shown as typed, even when
                    // it does not parse as a number.
                    return (!string.IsNullOrEmpty(i) ? $"{i}°" : $"{Convert.ToInt16("0")}°");
                }).DisposeWith(disposables);
                this.OneWayBind(ViewModel, v => v.XYAxisVal, v => v.rotateTransform.Angle, i =>
                {
                    // Empty text gives 0°. Text that does not parse as a 16-bit integer also
                    // gives 0° for the rotation.
                    short angle;
                    return !string.IsNullOrEmpty(i) && short.TryParse(i, out angle) ? angle : 0;
                }).DisposeWith(disposables);

                // This binding also triggers side effects on every FwVersion change. In wired mode
                // it runs the blocking firmware check. Otherwise it sets the update panel from
                // isFwUpdate. The version text itself is passed through unchanged.
                this.OneWayBind(ViewModel, v => v.FwVersion, v => v.txtFwVersion.Text, i =>
                {
                    if (ViewModel.IsWireMode)
                    {
                        CheckStatus();
                    }
                    else
                    {
                        Set_FwUpdate(ViewModel.isFwUpdate);
                    }

                    // The font size of the upgrade text depends on the mode only while an update
                    // is flagged. Otherwise it keeps its previous size.
                    if (ViewModel.isFwUpdate)
                    {
                        if (ViewModel.IsWireMode)
                        {
                            tbl_Upgrade.FontSize = 22;
                        }
                        else
                        {
                            tbl_Upgrade.FontSize = 15;
                        }
                    }

                    return i;
                }).DisposeWith(disposables);

                this.OneWayBind(ViewModel, v => v.ReportRate, v => v.txtReportRate.Text, i =>
                {
                    // ReportRate 1 to 4 maps to "1000" through "8000". Any value outside that
                    // range throws an index exception inside the binding.
                    return new string[] { "1000", "2000", "4000", "8000" }[i - 1];
                }).DisposeWith(disposables);

                // Both scan texts use GetSensorScan, which runs opposite to the rate text: index 1
                // gives "1000" and index 4 gives "125".
                this.OneWayBind(ViewModel, v => v.ReportRate, v => v.txtPoppanScan.Text, i =>
                {
                    return GetSensorScan(i);
                }).DisposeWith(disposables);

                this.OneWayBind(ViewModel, v => v.ButtonReportRate, v => v.txtSensorScan.Text, i =>
                {
                    return GetSensorScan(i);
                }).DisposeWith(disposables);

                // Runs once per activation after the bindings exist. It syncs the triangle image
                // and the button report rate grid with the stored TriangleIndex.
                Set_imgTriangle(ViewModel.TriangleIndex);

                // Clears the static registries, including the key layout view's list, and then
                // registers this view's checkbox and focus button so the static setters reach this
                // instance.
                ComboBox_list.Clear();
                CheckBox_list.Clear();
                Button_Focus.Clear();
                Galbetor.UI.KeyLayout.KeyLayoutButtonView.Button_list.Clear();

                CheckBox_list.Add(CheckSurfaceDisable);
                Button_Focus.Add(BtnFocus);
            });
        }

        /// <summary>
        /// Maps 1→1000, 2→500, 3→250, 4→125. Any other index falls back to "125".
        /// </summary>
        string GetSensorScan(int index)
        {
            string ret = "125";
            switch (index)
            {
                case 1: ret = "1000";break;
                case 2: ret = "500"; break;
                case 3: ret = "250"; break;
                case 4: ret = "125"; break;
            }
            return ret;
        }

        // fw_msg
        private void ViewModel_Fw_Msg()
        {
            // Runs the full firmware check, which blocks the UI thread until the version program
            // exits.
            CheckStatus();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // 固件檢查
            CheckStatus();
        }

        /// <summary>
        /// Visible only when there is no battery icon and the device is not in wireless mode. It is
        /// the counterpart of ConvertVisbility, so at most one of the two images shows.
        /// </summary>
        private Visibility ConvertVisbilityWire(ImageSource arg)
        {
            if (arg == null && !ViewModel.IsWirelessMode)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        private Visibility ConvertVisbility(ImageSource arg)
        {
            if (arg == null && ViewModel.IsWirelessMode)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Maps false to Hidden rather than Collapsed, so the element keeps its layout space.
        /// </summary>
        private Visibility BoolVisibility(bool arg)
        {
            if (arg)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Treats both Hidden and Collapsed as not visible and returns Visible for them. Visible
        /// becomes Hidden.
        /// </summary>
        private Visibility NotVisibility(Visibility arg)
        {
            if (arg != Visibility.Visible)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// A radio that becomes unchecked returns the current ReportRate, so deselecting the old
        /// radio does not undo the new choice. Only a checked radio changes the value and
        /// re-enables the button rate radios.
        /// </summary>
        private int ConvertReportRateV2VM(int v, bool? a)
        {
            if (a == true)
            {
                SetReportRate_Change(v);
                return v;
            }

            return ViewModel.ReportRate;
        }

        /// <summary>
        /// Same pattern without a side effect: only a checked radio supplies its value, and an
        /// unchecked one writes back the current ButtonReportRate.
        /// </summary>
        private int ConvertButtonReportRateV2VM(int v, bool? a)
        {
            if (a == true)
            {
                return v;
            }

            return ViewModel.ButtonReportRate;
        }

        private bool? ConvertReportRateVM2V(int v, int a)
        {
            return v == a;
        }

        private bool? ConvertButtonReportRateVM2V(int v, int a)
        {
            return v == a;
        }

        /// <summary>
        /// An unchecked radio writes back the current PowerPolicyMode. A checked one supplies its
        /// value in seconds-like units: 60, 300, 600 or 1800.
        /// </summary>
        private int ConvertPowerPolicyModeV2VM(int v, bool? a)
        {
            if (a == true)
            {
                return v;
            }

            return ViewModel.PowerPolicyMode;
        }

        /// <summary>
        /// An unchecked checkbox writes back the current SurfaceOption, so unchecking the previous
        /// option does not reset the choice.
        /// </summary>
        private int ConvertSurfaceOptionV2VM(int v, bool? a)
        {
            if (a == true)
            {
                return v;
            }

            return ViewModel.SurfaceOption;
        }

        private bool? ConvertPowerPolicyModeVM2V(int v, int a)
        {
            return v == a;
        }

        private bool? ConvertSurfaceOptionVM2V(int v, int a)
        {
            return v == a;
        }

        /// <summary>
        /// Takes a non-nullable bool, unlike the radio converters. An unchecked slot keeps the
        /// current DPIActiveIndex.
        /// </summary>
        private int ConvertActiveIndexV2VM(int index, bool arg)
        {
            if (arg)
            {
                return index;
            }

            return ViewModel.DPIActiveIndex;
        }

        private bool ConvertActiveIndexVM2V(int index, int arg)
        {
            return index == arg;
        }

        /// <summary>
        /// Reverse of ConvertDPIVisibilityVM2V: a visible container reports its index, and any
        /// other state keeps the current DPILevel.
        /// </summary>
        private int ConvertDPIVisibilityV2VM(int index, Visibility arg)
        {
            if (arg == Visibility.Visible)
            {
                return index;
            }

            return ViewModel.DPILevel;
        }

        private Visibility ConvertDPIVisibilityVM2V(int index, int arg)
        {
            // Uses >= so that container k is shown only while k < DPILevel. For example, a level
            // of 1 collapses containers 1 to 4.
            if (index >= arg)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        private Color ConvertToColor(Brush b)
        {
            // Only a SolidColorBrush works here. Any other brush type, or null, makes `as` yield
            // null, and reading Color then throws NullReferenceException.
            return (b as SolidColorBrush).Color;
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

        #region fw update
        /// <summary>
        /// 檢查是否有更新
        /// </summary>
        public static bool CheckFw_Update(string param, ref string msg)
        {
            try
            {
                // The relative path is resolved from the process's current directory. The last
                // argument ends up as CreateNoWindow = true, so no console window appears.
                Process proc = CreateProcessTasks(@"DeviceUpdate\DeviceVersion.exe", param, true);
                proc.Start();
                // Both redirected streams are read asynchronously with no handlers, so the output
                // is discarded. Reading them lets the child keep writing while this thread waits
                // for it to exit.
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                proc.WaitForExit();
                // Flags come from the low byte of the exit code. Bit 0 set means a newer version,
                // unless bit 6 or 7 also marks it unnecessary. For example, exit code 1 returns
                // true, 65 (bits 0 and 6) returns false, and 0 reports the latest version.
                if (GetBitValue(proc.ExitCode, 0))
                {
                    if (GetBitValue(proc.ExitCode, 6) || GetBitValue(proc.ExitCode, 7))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.M600Unnecessary_Text");
                        return false;
                    }
                    else
                    {
                        msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                        return true;
                    }
                }
                else if (!GetBitValue(proc.ExitCode, 0))
                {
                    msg = Internationalization.FindString("Legion.Firmware.Latest_version");
                    return false;
                }
            }
            catch (Exception ex) { }

            // Reached only after an exception, such as a missing program. In that case msg keeps
            // the value the caller passed in.
            return false;
        }

        public static bool GetBitValue(int value, UInt16 index)
        {
            // The cast keeps only the low 8 bits, so index must be 0 to 7 or the array read
            // throws. For example, 321 becomes 65 (0x41), which makes bits 0 and 6 true.
            byte bytevalue = (byte)value;
            bool[] BitStates = new bool[8];

            int I = 0;
            int bit = 1;

            for (I = 0; I < 8; I++)
            {
                BitStates[I] = (bytevalue & bit) == 0 ? false : true;
                bit <<= 1;
            }

            return BitStates[index];
        }

        /// <summary>
        /// Builds but does not start the process; the caller calls Start. All three streams are
        /// redirected, which requires UseShellExecute = false, and EnableRaisingEvents lets the
        /// Exited event fire.
        /// </summary>
        public static System.Diagnostics.Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
        {
            System.Diagnostics.Process prcs = new System.Diagnostics.Process();
            prcs.StartInfo.FileName = exe_path;
            prcs.StartInfo.Arguments = str_arguments;
            prcs.StartInfo.UseShellExecute = false;//是否啟用shell啟動進程（linux中不需要）
            prcs.StartInfo.RedirectStandardInput = true;//重定向輸入
            prcs.StartInfo.RedirectStandardOutput = true;//重定向輸出
            prcs.StartInfo.RedirectStandardError = true;//重定向錯誤輸出
            prcs.StartInfo.CreateNoWindow = b_create_win;//是否在Console窗口裡啟動程序（如果是true則不會彈出console窗口）
            prcs.EnableRaisingEvents = true;
            return prcs;
        }

        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The argument string has the form "device=… device_path=<path>
                // extra=wired|wireless". A null Device_Path throws here and is swallowed by the
                // catch.
                var param = string.Format("device={0} device_path={1} extra={2}", "VM800", ViewModel.Device_Path.DevicePath, ViewModel.IsWireMode ? "wired" : "wireless");
                Process p = new Process();
                ProcessStartInfo startinfo = new ProcessStartInfo(@"DeviceUpdate\JalnoVia_Fw.exe", param);
                p.StartInfo = startinfo;
                p.StartInfo.UseShellExecute = true;//是否啟用shell啟動進程（linux中不需要）
                // Started through the shell and not awaited. The page does not learn the update
                // result from this call.
                p.Start();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// When an update is flagged, both update buttons are disabled and the panel is shown with
        /// the wireless-update message. Otherwise only the update button is disabled and the panel
        /// is hidden. ButtonDeviceUpdate is left as it was in that case.
        /// </summary>
        private void Set_FwUpdate(bool isUpdte)
        {
            string msg = "";
            if (isUpdte)
            {
                ButtonDeviceUpdate.IsEnabled = false;
                btn_update_fw.IsEnabled = false;
                Grid_DeviceUpdate.Visibility = Visibility.Visible;
                msg = Internationalization.FindString("sytemex.Mouse_DeviceUpdate_Wireless");
            }
            else
            {
                btn_update_fw.IsEnabled = false;
                Grid_DeviceUpdate.Visibility = Visibility.Hidden;
                msg = Internationalization.FindString("Legion.Firmware.Latest_version");
            }
            tbl_msg.Text = msg;
            tbl_Upgrade.Text = msg;
        }

        public void CheckStatus()
        {
            try
            {
                // Invoke runs the block synchronously on the UI thread, so this can be called from
                // a timer or a background thread. The firmware process wait then blocks the UI
                // until the process exits. Exceptions thrown inside the block come back through
                // Invoke and are caught below.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var msg = "";
                    var param = string.Format("device={0} device_path={1} extra={2}", "VM800", ViewModel.Device_Path.DevicePath, ViewModel.IsWireMode ? "wired" : "wireless");
                    // The same message goes to both text blocks. The button and panel follow the
                    // result of CheckFw_Update.
                    if (CheckFw_Update(param, ref msg))
                    {
                        btn_update_fw.IsEnabled = true;
                        Grid_DeviceUpdate.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btn_update_fw.IsEnabled = false;
                        Grid_DeviceUpdate.Visibility = Visibility.Hidden;
                    }
                    tbl_msg.Text = msg;
                    tbl_Upgrade.Text = msg;
                });
            }
            catch (Exception ex) { }
        }
        
        public static int GetNewFwVersion()
        {
            var FwVersion = 0;
            // Every '&' is removed before parsing, so the text contains no ampersand for the XML
            // parser to read as a reference. Each matching sub_device with a non-empty fw_ver is
            // read as hex, and the last one wins. For example, "0105" gives 261, and no match
            // leaves 0.
            foreach (var item in XDocument.Parse(File.ReadAllText(@"DeviceUpdate\ThirdPartyInvoke.xml").Replace("&", "")).Descendants("vid_056epid_0193").Descendants("sub_device"))
            {
                var value = item.Attribute("fw_ver")?.Value;
                if (!string.IsNullOrEmpty(value))
                    FwVersion = Convert.ToInt16(value, 16);
            }
            return FwVersion;
        }

        private void Btn_pair_Click(object sender, RoutedEventArgs e)
        {
            Process p = new Process();
            ProcessStartInfo startinfo = new ProcessStartInfo(@"DeviceUpdate\MG646AB\MG646ABPair.exe", "");
            p.StartInfo = startinfo;
            p.StartInfo.UseShellExecute = false;//是否啟用shell啟動進程（linux中不需要）
            // Starts the pairing program with no arguments and returns at once, without waiting
            // for it or reading its result.
            p.Start();
        }
        #endregion

        #region combobox setting and button focus 
        /// <summary>
        /// 設置場景右灯效風格
        /// <para>intIdex:灯效風格的INDEX(0-3)</para>
        /// </summary>
        /// <param name="intIdex">場景右灯效風格</param>

        public static void SetLightingEffect(int intIdex)
        {
            // Marshals to the UI thread and sets the selection only when exactly one combo box is
            // registered. Otherwise the call does nothing.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ComboBox_list.Count == 1)
                {
                    ComboBox_list[0].SelectedIndex = intIdex;
                }
            });
        }

        public static void SetButtonClick()
        {
            // Moves focus to the registered button, which activation sets to BtnFocus. With no
            // registered view, the call does nothing.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Button_Focus.Count == 1)
                {
                    Button_Focus[0].Focus();
                }
            });
        }

        public static void SetCheckBox(bool isBool)
        {
            // Sets the registered checkbox, which activation sets to CheckSurfaceDisable. It runs
            // on the UI thread, so callers on other threads can use it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (CheckBox_list.Count == 1)
                {
                    CheckBox_list[0].IsChecked = isBool;
                }
            });
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            (sender as CheckBox).IsChecked = true;
            e.Handled = true;
        }

        private void Select_MouseDown(object sender, RoutedEventArgs e)
        {
            // The sender must be a StackPanel or the cast throws. Each known panel name scrolls to
            // a fixed vertical offset, and an unknown name scrolls to the top (offset 0).
            StackPanel item = (StackPanel)sender;
            var offset = 0.0;
            switch (item.Name)
            {
                case "SP_ShowDPI": offset = 663; break;
                case "SP_ShowReportRate":
                case "SP_ShowPowerPolicy":
                case "SP_ShowPoppanScan":
                case "SP_ShowSensorScan": 
                    offset = 1105;
                    break;
                case "SP_ShowLiftCutoffHeight": offset = 2150; break;
            }
            ScrollViewer.ScrollToVerticalOffset(offset);  
        }

        private void TriangleImage_MouseDown(object sender, RoutedEventArgs e)
        {
            var str = imgTriangle.Source.ToString();
            // The number is the text between the first '_' and ".png". For example, "…/tri_1.png"
            // gives "1". This runs outside the try, so a source without '_' throws here uncaught.
            var strNum = str.Split('_')[1].Replace(".png", "");

            try
            {
                var num = Convert.ToInt16(strNum);
                // Toggles between 1 and 2, and any other number becomes 1. The new image, the grid
                // visibility and TriangleIndex are all updated from the same value.
                if (num == 1) num = 2; else num = 1;
                var newStr = str.Replace(strNum + ".png", $"{num}.png");
                imgTriangle.Source = new BitmapImage(new Uri(newStr));

                Set_Grid_ButtonReportRate(num);
                ViewModel.TriangleIndex = num;
            }
            catch (Exception ex) { }
        }

        private void Set_imgTriangle(int index)
        {
            // Reloads the image only when the number in the file name differs from index. The grid
            // visibility is always updated.
            var str = imgTriangle.Source.ToString();
            var strNum = str.Split('_')[1].Replace(".png", "");
            if (strNum != index.ToString())
            {
                var newStr = str.Replace(strNum + ".png", $"{index}.png");
                imgTriangle.Source = new BitmapImage(new Uri(newStr));
            }
            Set_Grid_ButtonReportRate(index);
        }

        private void Set_Grid_ButtonReportRate(int index)
        {
                if(index == 2)
                {
                    // Only index 2 shows the button report rate grid. Any other value hides it but
                    // keeps its layout space.
                    Grid_ButtonReportRate.Visibility = Visibility.Visible; ;
                }
                else
                {
                    Grid_ButtonReportRate.Visibility = Visibility.Hidden;
                }
        }

        private void XYAxisImage_MouseDown(object sender, RoutedEventArgs e)
        {
            var str = imgXYAxisSet2.Source.ToString();
            // Unlike the triangle image, the number is taken after the second '_'. For example,
            // "…/xy_axis_3.png" gives "3".
            var strNum = str.Split('_')[2].Replace(".png", "");

            try
            {
                var num = Convert.ToInt16(strNum);
                // Cycles 1→2→3→4→1 and stores the new position in XYAxisSourceIndex.
                if (num == 4) num = 1; else num++;
                var newStr = str.Replace(strNum + ".png", $"{num}.png");
                imgXYAxisSet2.Source = new BitmapImage(new Uri(newStr));

                ViewModel.XYAxisSourceIndex = num;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Swaps the axis image to the given number when it differs. It does not touch the view
        /// model.
        /// </summary>
        private void SetImage(int index)
        {
            var str = imgXYAxisSet2.Source.ToString();
            var strNum = str.Split('_')[2].Replace(".png", "");
            if (strNum != index.ToString())
            {
                var newStr = str.Replace(strNum + ".png", $"{index}.png");
                imgXYAxisSet2.Source = new BitmapImage(new Uri(newStr));
            }
        }

        private void BtnHelp_MouseDown(object sender, RoutedEventArgs e)
        {
            // Opens modally, owned by the main window, and receives this view's instance-level
            // Disposables.
            Galbetor.UI.ReportRateHepl helpWind = new Galbetor.UI.ReportRateHepl(Disposables);
            helpWind.Owner = Application.Current.MainWindow;
            helpWind.ShowDialog();
        }

        private void BtnXYAxisSetReset_MouseDown(object sender, RoutedEventArgs e)
        {
            var str = imgXYAxisSet2.Source.ToString();
            var strNum = str.Split('_')[2].Replace(".png", "");
            // Always resets the image to number 1. Setting the slider to 0 then flows to XYAxisSet
            // through the two-way binding.
            var newStr = str.Replace(strNum + ".png", "1.png");
            imgXYAxisSet2.Source = new BitmapImage(new Uri(newStr));
            SliderXYAxisSet.Value = 0;
        }

        /// <summary>
        /// Enables the first `index` radios and disables the rest. For example, index 3 enables
        /// three and disables the fourth. An index of 0 or below disables all four, and 4 or more
        /// enables all.
        /// </summary>
        private void SetReportRate_Change(int index)
        {
            var j = 0;
            foreach (var item in ButtonReportRate_list)
            {
                if (j < index)
                {
                    item.IsEnabled = true;
                }
                else
                {
                    item.IsEnabled = false;
                }
                j++;
            }
        }
        #endregion
    }
}

/*
 * Code-behind for a ReactiveUI user control that shows and edits a device's settings: DPI slots,
 * report rates, lift cutoff height, surface tuning, power policy, XY axis angle, battery state and
 * firmware status. On activation it assigns child view models and two-way binds radio buttons and
 * check boxes to integer view-model properties through paired converters, each of which only
 * writes a value when its own control becomes checked. Firmware checks run an external helper
 * process and decode bits of its exit code into a message and button state. Static control lists,
 * refilled on every activation, let static methods reach the current view's controls through the
 * application dispatcher.
 */
using DynamicData;
using Legion.Haller;
using Galbetor.UI;
using Galbetor.UI.KeyLayout;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ReactiveUI;
using Newtonsoft.Json;
using System.Configuration;
using System.Xml.Linq;
using Splat;

namespace Galbetor.Module.MG647AB
{
    /// <summary>
    /// ProfileView.xaml 的互動邏輯
    /// </summary>
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
    {
	/// <summary>
	/// Separate from the activation disposables: it lives as long as the control and is handed to
	/// the help window.
	/// </summary>
	private CompositeDisposable Disposables = new CompositeDisposable();
	public enum EventType
	{
	    Inserted = 2,
	    Removed = 3,
	}
	DispatcherTimer timer;
	/// <summary>
	/// These lists are static so the static setter methods can reach controls without an instance;
	/// each activation clears them and adds the newest view's controls.
	/// </summary>
	private static List<ComboBox> ComboBox_list = new List<ComboBox>();
	private static List<CheckBox> CheckBox_list = new List<CheckBox>();
	private static List<Button> Button_Focus = new List<Button>();
	private static List<RadioButton> ButtonReportRate_list = new List<RadioButton>();

	/// <summary>
	/// Every binding is created inside WhenActivated and added to its disposables, so all of them
	/// are torn down when the view deactivates and rebuilt on the next activation.
	/// </summary>
	public ProfileView()
	{
	    InitializeComponent();
	    this.WhenActivated(disposables =>
	    {
		// ViewModel.ButtonIndicator must hold at least six entries, or these index accesses throw.
		this.ButtonIndicator1.ViewModel = this.ViewModel.ButtonIndicator[0];
		this.ButtonIndicator2.ViewModel = this.ViewModel.ButtonIndicator[1];
		this.ButtonIndicator3.ViewModel = this.ViewModel.ButtonIndicator[2];
		this.ButtonIndicator4.ViewModel = this.ViewModel.ButtonIndicator[3];
		this.ButtonIndicator5.ViewModel = this.ViewModel.ButtonIndicator[4];
		this.ButtonIndicator6.ViewModel = this.ViewModel.ButtonIndicator[5];
		///// Battery Debug TextBlock
		try
		{
		    // A missing or non-boolean "battery_verbose" setting makes bool.Parse throw; the empty
		    // catch then leaves both battery text blocks at the visibility set in XAML.
		    bool Show_BatteryDebug = bool.Parse(ConfigurationManager.AppSettings.Get("battery_verbose"));
		    if (Show_BatteryDebug)
		    {
			this.BatteryDebugTextBlock.Visibility = Visibility.Visible;
			this.BatteryTextBlock.Visibility = Visibility.Visible;
		    }
		}
		catch (Exception)
		{
		}

		//////對照設定
		this.Bind(this.ViewModel, x => x.KeyActionViewModel, x => x.LayoutViewAction.ViewModel).DisposeWith(disposables);

		//// update text
		this.DPI0.Title.Text = string.Format("{0} 1", Internationalization.FindString("Legion.Mouse.DPIText"));
		// Control names count from 0, but the labels are the localized DPI text followed by 1 to
		// 5.
		this.DPI1.Title.Text = string.Format("{0} 2", Internationalization.FindString("Legion.Mouse.DPIText"));
		this.DPI2.Title.Text = string.Format("{0} 3", Internationalization.FindString("Legion.Mouse.DPIText"));
		this.DPI3.Title.Text = string.Format("{0} 4", Internationalization.FindString("Legion.Mouse.DPIText"));
		this.DPI4.Title.Text = string.Format("{0} 5", Internationalization.FindString("Legion.Mouse.DPIText"));
		//////DPI初始值
		int DPImaxvalue = 26000;
		// Every DPI slider gets the same fixed maximum of 26000.
		this.DPI0.SliderDPI.Maximum = DPImaxvalue;
		this.DPI1.SliderDPI.Maximum = DPImaxvalue;
		this.DPI2.SliderDPI.Maximum = DPImaxvalue;
		this.DPI3.SliderDPI.Maximum = DPImaxvalue;
		this.DPI4.SliderDPI.Maximum = DPImaxvalue;
		// A maximum of 3 matches the txtLiftCutoffHeight lookup below, which indexes a three-entry
		// array with CutoffHeighty - 1.
		this.SliderHeight.SliderHeight.Maximum = 3d;
		//////Multi Rate 按鈕
		ButtonReportRate_list.Clear();
		// The list is filled before the ReportRate bindings because ConvertReportRateV2VM calls
		// SetReportRate_Change, which enables or disables these buttons by position.
		ButtonReportRate_list.Add(RadioButtonReportRate0);
		ButtonReportRate_list.Add(RadioButtonReportRate1);
		ButtonReportRate_list.Add(RadioButtonReportRate2);
		ButtonReportRate_list.Add(RadioButtonReportRate3);

		//////DPI
		this.Bind(this.ViewModel, x => x.DPI0, x => x.DPI0.Value).DisposeWith(disposables);
		// Each DPI slot's value is bound two-way, so slider moves write straight into the matching
		// view-model property.
		this.Bind(this.ViewModel, x => x.DPI1, x => x.DPI1.Value).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.DPI2, x => x.DPI2.Value).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.DPI3, x => x.DPI3.Value).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.DPI4, x => x.DPI4.Value).DisposeWith(disposables);

		//DPI  Index 定位
		this.Bind(this.ViewModel, x => x.DPIActiveIndex, x => x.DPI0.IsChecked, a => ConvertActiveIndexVM2V(0, a), a => ConvertActiveIndexV2VM(0, a)).DisposeWith(disposables);
		// All five slots share DPIActiveIndex: a slot shows checked when its index equals the
		// active index, and checking it writes its index back.
		this.Bind(this.ViewModel, x => x.DPIActiveIndex, x => x.DPI1.IsChecked, a => ConvertActiveIndexVM2V(1, a), a => ConvertActiveIndexV2VM(1, a)).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.DPIActiveIndex, x => x.DPI2.IsChecked, a => ConvertActiveIndexVM2V(2, a), a => ConvertActiveIndexV2VM(2, a)).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.DPIActiveIndex, x => x.DPI3.IsChecked, a => ConvertActiveIndexVM2V(3, a), a => ConvertActiveIndexV2VM(3, a)).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.DPIActiveIndex, x => x.DPI4.IsChecked, a => ConvertActiveIndexVM2V(4, a), a => ConvertActiveIndexV2VM(4, a)).DisposeWith(disposables);

		//////DPI設定狀態
		this.OneWayBind(this.ViewModel, x => x.DPILevel, x => x.DPIContainer1.Visibility, a => ConvertDPIVisibilityVM2V(1, a)).DisposeWith(disposables);
		// Containers with an index below DPILevel are shown; with DPILevel 3, containers 1 and 2
		// stay visible and 3 and 4 collapse.
		this.OneWayBind(this.ViewModel, x => x.DPILevel, x => x.DPIContainer2.Visibility, a => ConvertDPIVisibilityVM2V(2, a)).DisposeWith(disposables);
		this.OneWayBind(this.ViewModel, x => x.DPILevel, x => x.DPIContainer3.Visibility, a => ConvertDPIVisibilityVM2V(3, a)).DisposeWith(disposables);
		this.OneWayBind(this.ViewModel, x => x.DPILevel, x => x.DPIContainer4.Visibility, a => ConvertDPIVisibilityVM2V(4, a)).DisposeWith(disposables);
		this.OneWayBind(this.ViewModel, x => x.DPILevel, x => x.DPILevel.Text, i => string.Format("{0}", i)).DisposeWith(disposables);

		//////增減DPI組數
		this.BindCommand(this.ViewModel, x => x.CommandPerformanceAddLevel, x => x.ButtonAdd).DisposeWith(disposables);
		// The add and remove commands change DPILevel, and the visibility bindings above then show
		// or hide containers.
		this.BindCommand(this.ViewModel, x => x.CommandPerformanceRemoveLevel, x => x.ButtonRemove).DisposeWith(disposables);

		//////Multi Rate
		this.Bind(this.ViewModel, x => x.ButtonReportRate, x => x.RadioButtonReportRate0.IsChecked, a => ConvertButtonReportRateVM2V(1, a), a => ConvertButtonReportRateV2VM(1, a)).DisposeWith(disposables);
		// The four buttons map to values 1 to 4 in order; RadioButtonReportRate0 stands for 1.
		this.Bind(this.ViewModel, x => x.ButtonReportRate, x => x.RadioButtonReportRate1.IsChecked, a => ConvertButtonReportRateVM2V(2, a), a => ConvertButtonReportRateV2VM(2, a)).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.ButtonReportRate, x => x.RadioButtonReportRate2.IsChecked, a => ConvertButtonReportRateVM2V(3, a), a => ConvertButtonReportRateV2VM(3, a)).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.ButtonReportRate, x => x.RadioButtonReportRate3.IsChecked, a => ConvertButtonReportRateVM2V(4, a), a => ConvertButtonReportRateV2VM(4, a)).DisposeWith(disposables);

		//////Report Rate
		this.Bind(this.ViewModel, x => x.ReportRate, x => x.RadioReportRate0.IsChecked, a => ConvertReportRateVM2V(1, a), a => ConvertReportRateV2VM(1, a)).DisposeWith(disposables);
		// Checking one of these also runs SetReportRate_Change, which limits which
		// ButtonReportRate buttons stay enabled.
		this.Bind(this.ViewModel, x => x.ReportRate, x => x.RadioReportRate1.IsChecked, a => ConvertReportRateVM2V(2, a), a => ConvertReportRateV2VM(2, a)).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.ReportRate, x => x.RadioReportRate2.IsChecked, a => ConvertReportRateVM2V(3, a), a => ConvertReportRateV2VM(3, a)).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.ReportRate, x => x.RadioReportRate3.IsChecked, a => ConvertReportRateVM2V(4, a), a => ConvertReportRateV2VM(4, a)).DisposeWith(disposables);

		//////Battery
		this.OneWayBind(this.ViewModel, x => x.Battery, x => x.BatteryTextBlock.Text).DisposeWith(disposables);
		// The battery texts are always bound, but whether they are seen depends on the
		// battery_verbose setting read above.
		this.OneWayBind(this.ViewModel, x => x.BatteryDebug, x => x.BatteryDebugTextBlock.Text).DisposeWith(disposables);
		this.OneWayBind(this.ViewModel, x => x.BatteryIcon, x => x.BatteryImage.Source).DisposeWith(disposables);
		// An animated image appears only when BatteryIcon is null: this one in wireless mode, the
		// next one when not in wireless mode.
		this.OneWayBind(this.ViewModel, x => x.BatteryIcon, x => x.BatteryGifImage.Visibility, i => ConvertVisbility(i)).DisposeWith(disposables);
		this.OneWayBind(this.ViewModel, x => x.BatteryIcon, x => x.BatteryChargingGifImage.Visibility, i => ConvertVisbilityWire(i)).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.CutoffHeighty, x => x.SliderHeight.Value).DisposeWith(disposables);
		this.BindCommand(this.ViewModel, x => x.CommandStartTuning, x => x.ButtonSurfaceTuning).DisposeWith(disposables);
		//////Surface Height
		this.Bind(this.ViewModel, x => x.SurfaceStartIsEnabled, x => x.ButtonSurfaceTuning.IsEnabled).DisposeWith(disposables);
		// Both enabled flags are bound two-way, so the view model can lock the tuning button and
		// height slider.
		this.Bind(this.ViewModel, x => x.SurfaceHeightIsEnabled, x => x.SliderHeight.IsEnabled).DisposeWith(disposables);
		//////Surface Option
		this.Bind(this.ViewModel, x => x.SurfaceOption, x => x.CheckSurfaceManual.IsChecked, a => ConvertSurfaceOptionVM2V(2, a), a => ConvertSurfaceOptionV2VM(2, a)).DisposeWith(disposables);
		// Manual, auto and disable stand for SurfaceOption 2, 1 and 0; the shared converters make
		// the three boxes behave as one exclusive choice.
		this.Bind(this.ViewModel, x => x.SurfaceOption, x => x.CheckSurfaceAouto.IsChecked, a => ConvertSurfaceOptionVM2V(1, a), a => ConvertSurfaceOptionV2VM(1, a)).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.SurfaceOption, x => x.CheckSurfaceDisable.IsChecked, a => ConvertSurfaceOptionVM2V(0, a), a => ConvertSurfaceOptionV2VM(0, a)).DisposeWith(disposables);
		//// Cutoff Height Level Setting
		this.OneWayBind(this.ViewModel, x => x.CutoffHeighty, x => x.txtLiftCutoffHeight.Text, i => new[] { Internationalization.FindString("Legion.UI.Low"), Internationalization.FindString("sytemex.UI.Middle"), Internationalization.FindString("Legion.UI.High") }[i - 1]).DisposeWith(disposables);
		//// DPI Text Binding
		this.OneWayBind(this.ViewModel, x => x.DPIActiveIndex, x => x.txtDPI.Text, i => new[] { this.DPI0.Value, this.DPI1.Value, this.DPI2.Value, this.DPI3.Value, this.DPI4.Value }[i].ToString()).DisposeWith(disposables);
		// Each slot's binding updates txtDPI only when that slot is the active one; otherwise it
		// returns the current text, leaving the display unchanged.
		this.OneWayBind(this.ViewModel, x => x.DPI0, x => x.txtDPI.Text, i =>
		{
		    if (this.ViewModel.DPIActiveIndex == 0)
		    {
			return this.DPI0.Value.ToString();
		    }
		    return this.txtDPI.Text;
		}).DisposeWith(disposables);
		this.OneWayBind(this.ViewModel, x => x.DPI1, x => x.txtDPI.Text, i =>
		{
		    if (this.ViewModel.DPIActiveIndex == 1)
		    {
			return this.DPI1.Value.ToString();
		    }
		    return this.txtDPI.Text;
		}).DisposeWith(disposables);

		this.OneWayBind(this.ViewModel, x => x.DPI2, x => x.txtDPI.Text, i =>
		{
		    if (this.ViewModel.DPIActiveIndex == 2)
		    {
			return this.DPI2.Value.ToString();
		    }
		    return this.txtDPI.Text;
		}).DisposeWith(disposables);
		this.OneWayBind(this.ViewModel, x => x.DPI3, x => x.txtDPI.Text, i =>
		{
		    if (this.ViewModel.DPIActiveIndex == 3)
		    {
			return this.DPI3.Value.ToString();
		    }
		    return this.txtDPI.Text;
		}).DisposeWith(disposables);
		this.OneWayBind(this.ViewModel, x => x.DPI4, x => x.txtDPI.Text, i =>
		{
		    if (this.ViewModel.DPIActiveIndex == 4)
		    {
			return this.DPI4.Value.ToString();
		    }
		    return this.txtDPI.Text;
		}).DisposeWith(disposables);

		//// Power Policy
		this.Bind(this.ViewModel, x => x.PowerPolicyMode, x => x.RadioPowerPolicy1.IsChecked, a => ConvertPowerPolicyModeVM2V(60, a), a => ConvertPowerPolicyModeV2VM(60, a)).DisposeWith(disposables);
		// The four radio buttons stand for PowerPolicyMode values 60, 300, 600 and 1800.
		this.Bind(this.ViewModel, x => x.PowerPolicyMode, x => x.RadioPowerPolicy2.IsChecked, a => ConvertPowerPolicyModeVM2V(300, a), a => ConvertPowerPolicyModeV2VM(300, a)).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.PowerPolicyMode, x => x.RadioPowerPolicy3.IsChecked, a => ConvertPowerPolicyModeVM2V(600, a), a => ConvertPowerPolicyModeV2VM(600, a)).DisposeWith(disposables);
		this.Bind(this.ViewModel, x => x.PowerPolicyMode, x => x.RadioPowerPolicy4.IsChecked, a => ConvertPowerPolicyModeVM2V(1800, a), a => ConvertPowerPolicyModeV2VM(1800, a)).DisposeWith(disposables);
		// Integer division by 60, so a mode of 600 shows "10" and 300 shows "5".
		this.OneWayBind(this.ViewModel, x => x.PowerPolicyMode, x => x.txtPowerPolicy.Text, i => (i / 60).ToString()).DisposeWith(disposables);
		//// XY軸Binding
		this.Bind(this.ViewModel, x => x.XYAxisSet, x => x.SliderXYAxisSet.Value).DisposeWith(disposables);
		// The slider's own text box is bound two-way to XYAxisVal as a string.
		this.Bind(this.ViewModel, x => x.XYAxisVal, x => x.SliderXYAxisSet.txtXYAxisVal.Text).DisposeWith(disposables);
		// A null or empty value shows as "0°".
		this.OneWayBind(this.ViewModel, x => x.XYAxisVal, x => x.txtXYAxis.Text, i => { return !string.IsNullOrEmpty(i) ? string.Format("{0}°", i) : string.Format("{0}°", "0"); }).DisposeWith(disposables);
		// An empty string, or one that does not parse as a 16-bit integer, gives 0.
		this.OneWayBind(this.ViewModel, x => x.XYAxisVal, x => x.rotateTransform.Angle, i => { short angle; return !string.IsNullOrEmpty(i) && short.TryParse(i, out angle) ? angle : 0d; }).DisposeWith(disposables);
		// The selector is used for side effects: wired mode runs the helper check in CheckStatus,
		// wireless mode sets the update UI from isFwUpdate, and the upgrade text size follows the
		// mode; the version string passes through unchanged.
		this.OneWayBind(this.ViewModel, x => x.FwVersion, x => x.txtFwVersion.Text, i =>
		{
		    if ((this.ViewModel.IsWireMode))
		    {
			CheckStatus();
		    }
		    else
		    {
			Set_FwUpdate(this.ViewModel.isFwUpdate);
		    }
		    if (this.ViewModel.isFwUpdate)
		    {
			if (this.ViewModel.IsWireMode)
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
		// Valid only for ReportRate 1 to 4; 1 shows "1000" and 4 shows "8000".
		this.OneWayBind(this.ViewModel, x => x.ReportRate, x => x.txtReportRate.Text, i => new string[] { "1000", "2000", "4000", "8000" }[i - 1]).DisposeWith(disposables);
		// ReportRate and ButtonReportRate share GetSensorScan, so the same index gives the same
		// text in both blocks.
		this.OneWayBind(this.ViewModel, x => x.ReportRate, x => x.txtPoppanScan.Text, i =>
		{
		    return GetSensorScan(i);
		}).DisposeWith(disposables);
		this.OneWayBind(this.ViewModel, x => x.ButtonReportRate, x => x.txtSensorScan.Text, i =>
		{
		    return GetSensorScan(i);
		}).DisposeWith(disposables);

		// Runs once per activation, after the bindings, so the triangle image and the
		// ButtonReportRate grid match the stored TriangleIndex.
		Set_imgTriangle(this.ViewModel.TriangleIndex);
		////focus

		ComboBox_list.Clear();
		// KeyLayoutButtonView.Button_list is cleared along with this view's lists.
		CheckBox_list.Clear();
		Button_Focus.Clear();
		KeyLayoutButtonView.Button_list.Clear();

		// Only one check box and one focus button are added, so the static setters find exactly
		// one entry and act.
		CheckBox_list.Add(this.CheckSurfaceDisable);
		Button_Focus.Add(this.BtnFocus);
	    });
	}
	/// <summary>
	/// 1 gives "1000", 2 gives "500", 3 gives "250"; 4 and any other value fall back to "125".
	/// </summary>
	private string GetSensorScan(int index)
	{
	    string text = "125";
	    switch (index)
	    {
		case 1:
                    text = "1000";
		    break;
		case 2:
                    text = "500";
		    break;
		case 3:
                    text = "250";
		    break;
		case 4:
                    text = "125";
		    break;
        }
	    return text;
	}
	private void ViewModel_Fw_Msg()
	{
            CheckStatus();
	}
	/// <summary>
	/// The timer tick and ViewModel_Fw_Msg both just re-run the full firmware check.
	/// </summary>
	private void Timer_Tick(object sender, EventArgs e)
	{
	    CheckStatus();
	}
	#region Convert Method
	/// <summary>
	/// True only when there is no battery icon and the device is not in wireless mode.
	/// </summary>
	private Visibility ConvertVisbilityWire(ImageSource arg)
	{
	    return arg == null && !this.ViewModel.IsWirelessMode ? Visibility.Visible : Visibility.Collapsed;
	}

	private Visibility ConvertVisbility(ImageSource arg)
	{
	    return arg == null && this.ViewModel.IsWirelessMode ? Visibility.Visible : Visibility.Collapsed;
	}


	/// <summary>
	/// Uses Hidden, not Collapsed, so a hidden element still keeps its layout space.
	/// </summary>
	private Visibility BoolVisibility(bool arg)
	{
	    return arg == true ? Visibility.Visible : Visibility.Hidden;
	}

	private Visibility NotVisibility(Visibility arg)
	{
	    return arg == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
	}
	/// <summary>
	/// Checking a button writes its value and re-limits the button report rate choices; unchecking
	/// returns the current value, so the sibling that WPF unchecks never overwrites the choice.
	/// </summary>
	private int ConvertReportRateV2VM(int v, bool? a)
	{
            if (a == true)
	    {
                SetReportRate_Change(v);
                return v;
	    }
            return this.ViewModel.ReportRate;
	}

	/// <summary>
	/// Same pattern as the other V2VM converters: only a checked control supplies a new value.
	/// </summary>
	private int ConvertButtonReportRateV2VM(int v, bool? a)
	{
	    if (a == true)
	    {
		return v;
	    }
	    return this.ViewModel.ButtonReportRate;
	}

	private bool? ConvertReportRateVM2V(int v, int a)
	{
	    return v == a;
	}
	private bool? ConvertButtonReportRateVM2V(int v, int a)
	{
	    return v == a;
	}
	private int ConvertPowerPolicyModeV2VM(int v, bool? a)
	{
	    if (a == true)
	    {
		return v;
	    }
	    return this.ViewModel.PowerPolicyMode;
	}

	private int ConvertSurfaceOptionV2VM(int v, bool? a)
	{
	    if (a == true)
	    {
		return v;
	    }
	    return this.ViewModel.SurfaceOption;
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
	/// Returning the current index when unchecked means deselecting a slot does not move the active
	/// index.
	/// </summary>
	private int ConvertActiveIndexV2VM(int index, bool arg)
	{
	    if (arg == true)
	    {
		return index;
	    }
	    return this.ViewModel.DPIActiveIndex;
	}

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
	    return this.ViewModel.DPILevel;
	}

	/// <summary>
	/// Collapses when index &gt;= level: with DPILevel 1, all four bound containers collapse.
	/// </summary>
	private Visibility ConvertDPIVisibilityVM2V(int index, int arg)
	{
	    if (index >= arg)
	    {
		return Visibility.Collapsed;
	    }
	    return Visibility.Visible;
	}

	/// <summary>
	/// The brush must be a SolidColorBrush: for any other brush the as cast gives null and reading
	/// Color throws.
	/// </summary>
	private System.Windows.Media.Color ConvertToColor(Brush b)
	{
	    return (b as SolidColorBrush).Color;
	}

	private Brush ConvertToSolidColorBrush(System.Windows.Media.Color c)
	{
	    return new SolidColorBrush(c);
	}

	#endregion

	#region Mouse Event
	private void LightingStack1_MouseEnter(object sender, MouseEventArgs e)
	{
	}

	private void LightingStack1_MouseLeave(object sender, MouseEventArgs e)
	{
	}
	#endregion

	#region Firmware CheckUpdate
	/// <summary>
	/// Runs the version helper with the device arguments, waits for it to exit, then reads bits of
	/// its exit code; any exception returns false and leaves msg as it was.
	/// </summary>
	public static bool CheckFw_Update(string param, ref string msg)
	{
	    try
	    {
		Process process = CreateProcessTasks(@"DeviceUpdate\DeviceVersion.exe", param, true);
		process.Start();
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		process.WaitForExit();
		// Bit 0 set means an update is reported, but bit 6 or 7 overrides it: exit code 1 returns
		// true, 65 returns false with the unnecessary message, and 0 returns false with the
		// latest-version message.
		if (GetBitValue(process.ExitCode, 0))
		{
		    if (GetBitValue(process.ExitCode, 6) || GetBitValue(process.ExitCode, 7))
		    {
			msg = Internationalization.FindString("Legion.Firmware.M600Unnecessary_Text");
			return false;
		    }
		    msg = Internationalization.FindString("Legion.Firmware.New_firmware");
		    return true;
		}
		if (!GetBitValue(process.ExitCode, 0))
		{
		    msg = Internationalization.FindString("Legion.Firmware.Latest_version");
		    return false;
		}
	    }
	    catch (Exception)
	    {
	    }
	    return false;
	}
	/// <summary>
	/// Only the low byte is examined: 256 casts to 0, so every bit reads false; index must be 0 to
	/// 7 or the array access throws.
	/// </summary>
	public static bool GetBitValue(int value, ushort index)
	{
	    byte b = (byte)value;
	    bool[] array = new bool[8];
	    int num = 0;
	    int num2 = 1;
	    while (num < 8)
	    {
		array[num] = ((b & num2) != 0);
		num2 <<= 1;
		num++;
	    }
	    return array[(int)index];
	}

	/// <summary>
	/// Output and error are redirected, so callers must start asynchronous reads as CheckFw_Update
	/// does; passing true for b_create_win sets CreateNoWindow.
	/// </summary>
	public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
	{
	    Process process = new Process();
	    process.StartInfo.FileName = exe_path;
	    process.StartInfo.Arguments = str_arguments;
	    process.StartInfo.UseShellExecute = false;
	    process.StartInfo.RedirectStandardInput = true;
	    process.StartInfo.RedirectStandardOutput = true;
	    process.StartInfo.RedirectStandardError = true;
	    process.StartInfo.CreateNoWindow = b_create_win;
	    process.EnableRaisingEvents = true;
	    return process;
	}

	/// <summary>
	/// Builds the same argument string as CheckStatus and starts the update tool through the shell
	/// without waiting; any start failure is swallowed.
	/// </summary>
	private void Update_fw_Click(object sender, RoutedEventArgs e)
	{
	    try
	    {
		String param = string.Format("device={0} device_path={1} extra={2}", "VM800L",
		    base.ViewModel.Device_Path.DevicePath,
		    base.ViewModel.IsWireMode ? "wired" : "wireless");
		Process p = new Process();
		ProcessStartInfo startInfo = new ProcessStartInfo(@"DeviceUpdate\JalnoVia_Fw.exe", param);
		p.StartInfo = startInfo;
		p.StartInfo.UseShellExecute = true;
		p.Start();
	    }
	    catch (Exception)
	    {
	    }
	}

	/// <summary>
	/// Both branches disable btn_update_fw; only the true branch also disables ButtonDeviceUpdate
	/// and shows the update grid.
	/// </summary>
	private void Set_FwUpdate(bool isUpdte)
	{
	    string text = "";
	    if (isUpdte)
	    {
		ButtonDeviceUpdate.IsEnabled = false;
		btn_update_fw.IsEnabled = false;
		this.Grid_DeviceUpdate.Visibility = Visibility.Visible;
		text = Internationalization.FindString("sytemex.Mouse_DeviceUpdate_Wireless");
	    }
	    else
	    {
		btn_update_fw.IsEnabled = false;
		this.Grid_DeviceUpdate.Visibility = Visibility.Hidden;
		text = Internationalization.FindString("Legion.Firmware.Latest_version");
	    }
	    tbl_msg.Text = text;
            tbl_Upgrade.Text = text;
	}
        /// <summary>
        /// 線程
        /// </summary>
        public void CheckStatus()
        {
            try
            {
                // Dispatcher.Invoke runs synchronously on the UI thread, so the helper process and
                // its WaitForExit run on that thread until the tool exits.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    string logstr = string.Empty;
                    if (CheckFw_Update(string.Format("device={0} device_path={1} extra={2}", "VM800L",
                    base.ViewModel.Device_Path.DevicePath,
                    base.ViewModel.IsWireMode ? "wired" : "wireless"), ref logstr))
                    {
                        btn_update_fw.IsEnabled = true;
                        this.Grid_DeviceUpdate.Visibility = Visibility.Visible;

                    }
                    else
                    {
                        btn_update_fw.IsEnabled = false;
                        this.Grid_DeviceUpdate.Visibility = Visibility.Hidden;
                    }
                    tbl_msg.Text = logstr;
                    tbl_Upgrade.Text = logstr;
                });
            }
            catch (Exception)
            {
            }
        }
	/// <summary>
	/// Returns 0 when no sub_device carries a non-empty fw_ver attribute.
	/// </summary>
	public static int GetNewFwVersion()
	{
	    // Every '&' is removed before parsing, so the text can contain no escaped entity
	    // references after this step.
	    XDocument xdocument = XDocument.Parse(File.ReadAllText(@"DeviceUpdate\ThirdPartyInvoke.xml").Replace("&", ""));
	    int result = 0;
	    foreach (XElement xelement in xdocument.Descendants("vid_056epid_0197").Descendants("sub_device"))
	    {
		string value = xelement.Attribute("fw_ver")?.Value;
		if (!string.IsNullOrEmpty(value))
		{
		    // Parsed as hexadecimal, so "0105" gives 261; when several sub_device elements
		    // qualify, the last one wins.
		    result = Convert.ToInt16(value, 16);
		}
	    }
	    return result;
	}

	#endregion

	#region Fw Pair
	/// <summary>
	/// Starts the pairing executable directly, without the shell, and does not wait for it.
	/// </summary>
	private void Btn_pair_Click(object sender, RoutedEventArgs e)
	{
	    Process process = new Process();
	    ProcessStartInfo startInfo = new ProcessStartInfo(@"DeviceUpdate\MG647AB\MG647ABPair.exe", "");
	    process.StartInfo = startInfo;
	    process.StartInfo.UseShellExecute = false;
	    process.Start();
	}

	#endregion


	#region 主程式調用下拉式選單
	/// <summary>
	/// Callable from any thread: work is marshaled to the dispatcher, and nothing happens unless
	/// the list holds exactly one control.
	/// </summary>
	public static void SetLightingEffect(int intIdex)
	{
	    Application.Current.Dispatcher.Invoke((Action)(() =>
	    {
		if (ComboBox_list.Count == 1)
		{
		    ComboBox_list[0].SelectedIndex = intIdex;
		}
	    }));

	}
	public static void SetButtonClick()
	{

	    Application.Current.Dispatcher.Invoke((Action)(() =>
	    {
		if (Button_Focus.Count == 1)
		{
		    Button_Focus[0].Focus();
		}
	    }));

	}

	public static void SetCheckBox(bool isBool)
	{

	    Application.Current.Dispatcher.Invoke((Action)(() =>
	    {
		if (CheckBox_list.Count == 1)
		{
		    CheckBox_list[0].IsChecked = isBool;
		}
	    }));

	}


	#endregion
	/// <summary>
	/// Forces the box back to checked and marks the event handled, so a click can never leave it
	/// unchecked.
	/// </summary>
	private void CheckBox_Click(object sender, RoutedEventArgs e)
	{
	    (sender as CheckBox).IsChecked = true;
	    e.Handled = true;
	}

	#region scroll
	/// <summary>
	/// Maps the clicked panel's Name to a fixed scroll offset; a name not listed leaves offset 0
	/// and scrolls to the top.
	/// </summary>
	private void Select_MouseDown(object sender, RoutedEventArgs e)
	{
	    StackPanel panel = (StackPanel)sender;
	    double offset = 0;

	    switch (panel.Name)
	    {
		case "SP_ShowDPI": offset = 663; break;
		case "SP_ShowLiftCutoffHeight":
		    offset = 2150;
		    break;

		case "SP_ShowReportRate":
		case "SP_ShowPowerPolicy":
		case "SP_ShowPoppanScan":
		case "SP_ShowSensorScan":
		    offset = 1105;
		    break;
	    }
	    this.ScrollViewer.ScrollToVerticalOffset(offset);
	}
	#endregion

	#region Triangle
	/// <summary>
	/// Toggles the index in the image file name between 1 and 2 (any other value becomes 1), then
	/// updates the grid and TriangleIndex to match.
	/// </summary>
	private void TriangleImage_MouseDown(object sender, RoutedEventArgs e)
	{
	    string path = this.imgTriangle.Source.ToString();
	    // The index is taken from the second '_'-separated segment of the source URI, so a path
	    // "a_1.png" yields "1"; an earlier underscore in the URI would shift it.
	    string index = path.Split('_')[1].Replace(".png", "");
	    try
	    {
		int temp = Convert.ToInt16(index);
		if (temp == 1)
		{
		    temp = 2;
		}
		else
		{
		    temp = 1;
		}
		string pathNew = path.Replace((index + ".png"), (temp + ".png"));
		this.imgTriangle.Source = new BitmapImage(new Uri(pathNew));
		Set_Grid_ButtonReportRate(temp);
		this.ViewModel.TriangleIndex = temp;
	    }
	    catch (Exception)
	    {
	    }
	}

	/// <summary>
	/// Swaps the image only when its file index differs, but always sets the grid visibility.
	/// </summary>
	private void Set_imgTriangle(int index)
	{
	    string path = this.imgTriangle.Source.ToString();
	    string path_index = path.Split('_')[1].Replace(".png", "");
	    if (path_index != index.ToString())
	    {
		string pathNew = path.Replace((path_index + ".png"), (index + ".png"));
		this.imgTriangle.Source = new BitmapImage(new Uri(pathNew));
	    }
	    Set_Grid_ButtonReportRate(index);
	}

	/// <summary>
	/// Only index 2 shows the button report rate grid; every other value hides it while keeping its
	/// space.
	/// </summary>
	private void Set_Grid_ButtonReportRate(int index)
	{
	    if (index == 2)
	    {
		this.Grid_ButtonReportRate.Visibility = Visibility.Visible;
	    }
	    else
	    {
		this.Grid_ButtonReportRate.Visibility = Visibility.Hidden;
	    }
	}
	#endregion

	#region XYAxisSet
	/// <summary>
	/// Reads the index from the third '_'-separated segment and cycles 1, 2, 3, 4, back to 1; a
	/// parse failure is swallowed and nothing changes.
	/// </summary>
	private void XYAxisImage_MouseDown(object sender, RoutedEventArgs e)
	{
	    string path = this.imgXYAxisSet2.Source.ToString();
	    string index = path.Split('_')[2].Replace(".png", "");
	    try
	    {
		int temp = Convert.ToInt16(index);
		if (temp == 4)
		{
		    temp = 1;
		}
		else
		{
		    temp = temp + 1;
		}
		string pathNew = path.Replace((index + ".png"), (temp + ".png"));
		this.imgXYAxisSet2.Source = new BitmapImage(new Uri(pathNew));
		this.ViewModel.XYAxisSourceIndex = temp;
	    }
	    catch (Exception)
	    {
	    }
	}
	/// <summary>
	/// Same file-name swap as the click handler, but for a given index and without updating the
	/// view model.
	/// </summary>
	private void SetImage(int index)
	{
	    string path = this.imgXYAxisSet2.Source.ToString();
	    string path_index = path.Split('_')[2].Replace(".png", "");
	    if (path_index != index.ToString())
	    {
		string pathNew = path.Replace((path_index + ".png"), (index + ".png"));
		this.imgXYAxisSet2.Source = new BitmapImage(new Uri(pathNew));
	    }

	}
	#endregion

	#region BtnHelp
	/// <summary>
	/// Shows the help window modally, owned by the main window, and blocks until it closes.
	/// </summary>
	private void BtnHelp_MouseDown(object sender, RoutedEventArgs e)
	{
	    ReportRateHepl win = new ReportRateHepl(this.Disposables);
	    win.Owner = System.Windows.Application.Current.MainWindow;
	    win.ShowDialog();
	}
	#endregion

	#region 按下Reset調用的事件

	/// <summary>
	/// Points the XY image at index 1 and moves the slider to 0, which the two-way binding pushes
	/// into XYAxisSet.
	/// </summary>
	private void BtnXYAxisSetReset_MouseDown(object sender, RoutedEventArgs e)
	{
	    string path = this.imgXYAxisSet2.Source.ToString();
	    string path_index = path.Split('_')[2].Replace(".png", "");

	    string pathNew = path.Replace((path_index + ".png"), ("1" + ".png"));
	    this.imgXYAxisSet2.Source = new BitmapImage(new Uri(pathNew));
	    this.SliderXYAxisSet.Value = 0;
	}

	#endregion

        /// <summary>
        /// 設定報點
        /// </summary>
        /// <param name="index"></param>
        private void SetReportRate_Change(int index)
        {
            // Enables the buttons whose position is below index: with index 2, positions 0 and 1
            // are enabled and 2 and 3 are disabled.
            for(int i = 0; i < ButtonReportRate_list.Count; i++)
            {
                if(i < index)
                {
                    ButtonReportRate_list[i].IsEnabled = true;
                }
                else
                {
                    ButtonReportRate_list[i].IsEnabled = false;
                }
            }
        }
    }
}

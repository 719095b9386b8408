/*
 * Code-behind for a device profile page that, on each activation, binds view-model properties to
 * controls with ReactiveUI: button indicators, the key layout, five DPI slots with an active-slot
 * radio choice and level-driven visibility, wired and wireless report rates, charge mode and
 * battery display. Each radio group uses a pair of converters: view-model to view checks whether
 * the control's fixed index equals the stored value, and view to view-model writes that index only
 * when checked, otherwise returning the current value. Firmware status comes from running an
 * external version checker and reading bits of its exit code. The check runs on activation and on
 * each main-window firmware message. Static control lists let static methods reach the most
 * recently activated view's controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Galbetor.UI.KeyLayout;
using ReactiveUI;
using Legion.Haller;
using static Galbetor.UI.KeyLayout.KeyLayoutButtonView;

namespace Galbetor.Module.MG647A
{
  /// <summary>
  /// ProfileView.xaml 的互動邏輯
  /// </summary>
  public partial class ProfileView
  {
    #region sys event fuc

    DispatcherTimer timer;

    /// <summary>
    /// Static so the static SetLightingEffect and SetButtonClick can reach controls; both lists are
    /// cleared and refilled on every activation, so they hold the latest view's controls.
    /// </summary>
    static List<ComboBox> ComboBox_list = new List<ComboBox>();
    static List<Button> Button_Focus = new List<Button>();

    public enum EventType
    {
      Inserted = 2,
      Removed = 3
    }

    public ProfileView() : base()
    {
      InitializeComponent();
      // The block runs on each activation, and everything added to disposables is torn down on
      // deactivation, including bindings and the Fw_Msg subscription.
      this.WhenActivated(disposables =>
      {
        //Button Indicator
        
        ButtonIndicator1.ViewModel = ViewModel.ButtonIndicator[0];
        // ViewModel.ButtonIndicator needs at least eight entries, or indexing throws and the rest
        // of activation is skipped.
        ButtonIndicator2.ViewModel = ViewModel.ButtonIndicator[1];
        ButtonIndicator3.ViewModel = ViewModel.ButtonIndicator[2];
        ButtonIndicator4.ViewModel = ViewModel.ButtonIndicator[3];
        ButtonIndicator5.ViewModel = ViewModel.ButtonIndicator[4];
        ButtonIndicator6.ViewModel = ViewModel.ButtonIndicator[5];
        ButtonIndicator7.ViewModel = ViewModel.ButtonIndicator[6];
        ButtonIndicator8.ViewModel = ViewModel.ButtonIndicator[7];

        try
        {
          // bool.Parse throws when the setting is missing or not "true"/"false"; the empty catch
          // then leaves both battery text blocks at their XAML visibility.
          if(bool.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("battery_verbose")))
          {
            BatteryDebugTextBlock.Visibility = Visibility.Visible;
            BatteryTextBlock.Visibility = Visibility.Visible;
          }
        }
        catch(Exception)
        {
 
        }

        //Button Key
        this.Bind(this.ViewModel,
                  m => m.KeyActionViewModel,
                  v => v.LayoutViewAction.ViewModel).DisposeWith(disposables);
       

        //DPI

        DPI0.Title.Text = string.Format("{0} 1", Internationalization.FindString("Legion.Mouse.DPIText"));
        // Titles are the localized DPI text plus a 1-based number, so slot DPI0 shows 1 and DPI4
        // shows 5.
        DPI1.Title.Text = string.Format("{0} 2", Internationalization.FindString("Legion.Mouse.DPIText"));
        DPI2.Title.Text = string.Format("{0} 3", Internationalization.FindString("Legion.Mouse.DPIText"));
        DPI3.Title.Text = string.Format("{0} 4", Internationalization.FindString("Legion.Mouse.DPIText"));
        DPI4.Title.Text = string.Format("{0} 5", Internationalization.FindString("Legion.Mouse.DPIText"));

        // All five sliders share this one upper bound.
        int Max_DPI = 12000;
        DPI0.SliderDPI.Maximum = Max_DPI;
        DPI1.SliderDPI.Maximum = Max_DPI;
        DPI2.SliderDPI.Maximum = Max_DPI;
        DPI3.SliderDPI.Maximum = Max_DPI;
        DPI4.SliderDPI.Maximum = Max_DPI;
        this.Bind(this.ViewModel,
              m => m.DPI0,
              v => v.DPI0.Value).DisposeWith(disposables);
        this.Bind(this.ViewModel,
              m => m.DPI1,
              v => v.DPI1.Value).DisposeWith(disposables);
        this.Bind(this.ViewModel,
              m => m.DPI2,
              v => v.DPI2.Value).DisposeWith(disposables);
        this.Bind(this.ViewModel,
              m => m.DPI3,
              v => v.DPI3.Value).DisposeWith(disposables);
        this.Bind(this.ViewModel,
              m => m.DPI4,
              v => v.DPI4.Value).DisposeWith(disposables);

        //RadioButton
        this.Bind(this.ViewModel,
              m => m.DPIActiveIndex,
              v => v.DPI0.IsChecked,
              a => ConvertActiveIndexVM2V(0, a),
              a => ConvertActiveIndexV2VM(0, a)).DisposeWith(disposables);
        // Each slot radio shares DPIActiveIndex; see ConvertActiveIndexVM2V and
        // ConvertActiveIndexV2VM for how one index drives five check states.
        this.Bind(this.ViewModel,
              m => m.DPIActiveIndex,
              v => v.DPI1.IsChecked,
              a => ConvertActiveIndexVM2V(1, a),
              a => ConvertActiveIndexV2VM(1, a)).DisposeWith(disposables);
        this.Bind(this.ViewModel,
          m => m.DPIActiveIndex,
          v => v.DPI2.IsChecked,
          a => ConvertActiveIndexVM2V(2, a),
          a => ConvertActiveIndexV2VM(2, a)).DisposeWith(disposables);
        this.Bind(this.ViewModel,
          m => m.DPIActiveIndex,
          v => v.DPI3.IsChecked,
          a => ConvertActiveIndexVM2V(3, a),
          a => ConvertActiveIndexV2VM(3, a)).DisposeWith(disposables);
        this.Bind(this.ViewModel,
          m => m.DPIActiveIndex,
          v => v.DPI4.IsChecked,
          a => ConvertActiveIndexVM2V(4, a),
          a => ConvertActiveIndexV2VM(4, a)).DisposeWith(disposables);


        // Slot containers 1 to 4 follow DPILevel through ConvertDPIVisibilityVM2V; no container
        // for slot 0 is bound here.
        this.OneWayBind(this.ViewModel,
          m => m.DPILevel,
            v => v.DPIContainer1.Visibility,
            a => ConvertDPIVisibilityVM2V(1, a)).DisposeWith(disposables);
        this.OneWayBind(this.ViewModel,
          m => m.DPILevel,
            v => v.DPIContainer2.Visibility,
            a => ConvertDPIVisibilityVM2V(2, a)).DisposeWith(disposables);
        this.OneWayBind(this.ViewModel,
          m => m.DPILevel,
            v => v.DPIContainer3.Visibility,
            a => ConvertDPIVisibilityVM2V(3, a)).DisposeWith(disposables);
        this.OneWayBind(this.ViewModel,
          m => m.DPILevel,
            v => v.DPIContainer4.Visibility,
            a => ConvertDPIVisibilityVM2V(4, a)).DisposeWith(disposables);

        // Shows the level count as plain digits.
        this.OneWayBind(this.ViewModel,
          m => m.DPILevel,
            v => v.DPILevel.Text,
            i => string.Format("{0}", i)).DisposeWith(disposables);
        // Add and remove buttons run the view-model's level commands, which change DPILevel and so
        // the container visibility above.
        this.BindCommand(this.ViewModel,
          m => m.CommandPerformanceAddLevel,
          v => v.ButtonAdd).DisposeWith(disposables);
        this.BindCommand(this.ViewModel,
          m => m.CommandPerformanceRemoveLevel,
          v => v.ButtonRemove).DisposeWith(disposables);


        // Wired report-rate radios map to ReportRate values 0 through 3.
        this.Bind(this.ViewModel,
              m => m.ReportRate,
              v => v.RadioReportRate0.IsChecked,
              a => ConvertReportRateVM2V(0, a),
              a => ConvertReportRateV2VM(0, a)).DisposeWith(disposables);

        this.Bind(this.ViewModel,
              m => m.ReportRate,
              v => v.RadioReportRate1.IsChecked,
              a => ConvertReportRateVM2V(1, a),
              a => ConvertReportRateV2VM(1, a)).DisposeWith(disposables);

        this.Bind(this.ViewModel,
              m => m.ReportRate,
              v => v.RadioReportRate2.IsChecked,
              a => ConvertReportRateVM2V(2, a),
              a => ConvertReportRateV2VM(2, a)).DisposeWith(disposables);

        this.Bind(this.ViewModel,
              m => m.ReportRate,
              v => v.RadioReportRate3.IsChecked,
              a => ConvertReportRateVM2V(3, a),
              a => ConvertReportRateV2VM(3, a)).DisposeWith(disposables);

        // Only values 0 and 3 have wireless radios, so any other ReportRate_W value leaves both
        // unchecked.
        this.Bind(this.ViewModel,
              m => m.ReportRate_W,
              v => v.RadioReportRateW0.IsChecked,
              a => ConvertReportRateVM2V_W(0, a),
              a => ConvertReportRateV2VM_W(0, a)).DisposeWith(disposables);

        this.Bind(this.ViewModel,
              m => m.ReportRate_W,
              v => v.RadioReportRateW3.IsChecked,
              a => ConvertReportRateVM2V_W(3, a),
              a => ConvertReportRateV2VM_W(3, a)).DisposeWith(disposables);

        // Charge mode 1 checks the fast radio and 2 the slow one; any other value checks neither.
        this.Bind(this.ViewModel,
              m => m.ChargeBatteryMode,
              v => v.RadioChargeBattery_Fast.IsChecked,
              a => ConvertChargeBatteryModeVM2V(1, a),
              a => ConvertChargeBatteryModeV2VM(1, a)).DisposeWith(disposables);

        this.Bind(this.ViewModel,
              m => m.ChargeBatteryMode,
              v => v.RadioChargeBattery_Slow.IsChecked,
              a => ConvertChargeBatteryModeVM2V(2, a),
              a => ConvertChargeBatteryModeV2VM(2, a)).DisposeWith(disposables);

        // IsWireMode drives both enabling and visibility of the charge grid, the latter through
        // ReactiveUI's boolean-to-visibility conversion.
        this.OneWayBind(this.ViewModel,
          m => m.IsWireMode,
          v => v.Grid_ChargeBattery.IsEnabled).DisposeWith(disposables);

        this.OneWayBind(this.ViewModel,
          m => m.IsWireMode,
          v => v.WireReportRatePanel.IsEnabled).DisposeWith(disposables);

        this.OneWayBind(this.ViewModel,
          m => m.IsWireMode,
          v => v.Grid_ChargeBattery.Visibility).DisposeWith(disposables);


        // The wireless report-rate panel is enabled from its own flag, separate from IsWireMode.
        this.OneWayBind(this.ViewModel,
          m => m.IsWirelessMode,
          v => v.WirelessReportRatePanel.IsEnabled).DisposeWith(disposables);

        //BatteryTextBlock
        this.OneWayBind(this.ViewModel,
          m => m.Battery,
          v => v.BatteryTextBlock.Text).DisposeWith(disposables);

        this.OneWayBind(this.ViewModel,
          m => m.BatteryDebug,
          v => v.BatteryDebugTextBlock.Text).DisposeWith(disposables);

        this.OneWayBind(this.ViewModel,
          m => m.BatteryIcon,
          v => v.BatteryImage.Source).DisposeWith(disposables);

        // Both animated battery images appear only while BatteryIcon is null, split by
        // IsWirelessMode in the two converters.
        this.OneWayBind(this.ViewModel,
          m => m.BatteryIcon,
          v => v.BatteryGifImage.Visibility,
          ConvertVisbility).DisposeWith(disposables);
        this.OneWayBind(this.ViewModel,
          m => m.BatteryIcon,
          v => v.BatteryChargingGifImage.Visibility,
            ConvertVisbilityWire).DisposeWith(disposables);


        // Clearing first keeps controls of an earlier activation out of the shared static lists.
        ComboBox_list.Clear();
        Button_Focus.Clear();
        KeyLayoutButtonView.Button_list.Clear(); //add for keyboard
        Button_Focus.Add(BtnFocus);
        // Removing before adding keeps one handler even if activation repeats, and the disposable
        // removes it on deactivation.
        MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
        MainWindow.Fw_Msg += ViewModel_Fw_Msg;
        Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);

        // Runs synchronously until the external checker exits, then updates the update button and
        // message.
        CheckStatus();
      });
    }

    /// <summary>
    /// Raised through the static MainWindow.Fw_Msg event; re-runs the firmware check.
    /// </summary>
    private void ViewModel_Fw_Msg()
    {
      CheckStatus();
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
      CheckStatus();
    }

    #endregion

    #region UI bind class

    /// <summary>
    /// Example: BatteryIcon null and IsWirelessMode false gives Visible; any non-null icon or
    /// wireless mode gives Collapsed.
    /// </summary>
    private Visibility ConvertVisbilityWire(ImageSource arg)
    {
      if(arg is null && ViewModel .IsWirelessMode == false)
        return Visibility.Visible;
      else
        return Visibility.Collapsed;
    }

    /// <summary>
    /// Mirror of ConvertVisbilityWire: visible only for a null icon in wireless mode.
    /// </summary>
    Visibility ConvertVisbility(ImageSource arg)
    {
      if(arg is null && ViewModel.IsWirelessMode == true)
        return Visibility.Visible;
      else
        return Visibility.Collapsed;
    }

    /// <summary>
    /// False maps to Hidden, which keeps the element's layout space, not Collapsed.
    /// </summary>
    Visibility BoolVisibility(bool arg)
    {
      if(arg == false)
        return Visibility.Hidden;
      else  return Visibility.Visible;
    }

    /// <summary>
    /// Visible becomes Hidden; Hidden or Collapsed become Visible.
    /// </summary>
    Visibility NotVisibility(Visibility arg)
    {
      if(arg != Visibility.Visible)
        return Visibility.Visible;
      else  return Visibility.Hidden;
    }

    /// <summary>
    /// Example: ReportRate 1 and the user checks radio 2, so radio 2 returns 2; any radio reporting
    /// unchecked returns the current ReportRate, leaving it unchanged.
    /// </summary>
    int ConvertReportRateV2VM(int v, bool? a)
    {

      if(a == true)
      {
        return v;
      }
      else
      {
        return ViewModel.ReportRate;
      }
    }

    /// <summary>
    /// True only for the radio whose index equals the stored rate, so at most one radio is checked.
    /// </summary>
    bool? ConvertReportRateVM2V(int v, int a)
    {
      if(v == a)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Same rule as ConvertReportRateV2VM, applied to ReportRate_W.
    /// </summary>
    int ConvertReportRateV2VM_W(int v, bool? a)
    {

      if(a == true)
      {
        return v;
      }
      else
      {
        return ViewModel.ReportRate_W;
      }
    }

    /// <summary>
    /// Checked radio supplies its mode number; unchecked keeps ChargeBatteryMode.
    /// </summary>
    int ConvertChargeBatteryModeV2VM(int v, bool? a)
    {

      if(a == true)
      {
        return v;
      }
      else
      {
        return ViewModel.ChargeBatteryMode;
      }
    }

    /// <summary>
    /// Wireless counterpart of ConvertReportRateVM2V.
    /// </summary>
    bool? ConvertReportRateVM2V_W(int v, int a)
    {
      if(v == a)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Checks the radio whose mode number matches ChargeBatteryMode.
    /// </summary>
    bool? ConvertChargeBatteryModeVM2V(int v, int a)
    {
      if(v == a)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Example: active index 1, user checks slot 3, so slot 3 returns 3; slot 1 reporting false
    /// returns the current index, not 1.
    /// </summary>
    int ConvertActiveIndexV2VM(int index, bool arg)
    {
      if(arg == true)
      {
        return index;
      }
      return ViewModel.DPIActiveIndex;
    }

    /// <summary>
    /// With DPIActiveIndex 2, only DPI2 gets true and the other four get false.
    /// </summary>
    bool ConvertActiveIndexVM2V(int index, int arg)
    {
      if(index == arg)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Visible returns the given index; anything else returns the current DPILevel.
    /// </summary>
    int ConvertDPIVisibilityV2VM(int index, Visibility arg)
    {
      if(arg == Visibility.Visible)
      {
        return index;
      }
      return ViewModel.DPILevel;
    }
    /// <summary>
    /// Strict less-than: with DPILevel 3, containers 1 and 2 are Visible and containers 3 and 4 are
    /// Collapsed.
    /// </summary>
    Visibility ConvertDPIVisibilityVM2V(int index, int arg)
    {
      if(index < arg)
        return Visibility.Visible;
      else
        return Visibility.Collapsed;
    }

    /// <summary>
    /// The as-cast yields null for any brush that is not a SolidColorBrush, and reading Color then
    /// throws NullReferenceException.
    /// </summary>
    Color ConvertToColor(Brush b)
    {
      return (b as SolidColorBrush).Color;
    }

    /// <summary>
    /// Creates a new brush for each call.
    /// </summary>
    Brush ConvertToSolidColorBrush(Color c)
    {
      return new SolidColorBrush(c);
    }
    #endregion
    #region rather not  file region

    /// <summary>
    /// Empty handler; entering the stack has no effect.
    /// </summary>
    private void LightingStack1_MouseEnter(object sender, MouseEventArgs e)
    {
    }

    /// <summary>
    /// Empty handler; leaving the stack has no effect.
    /// </summary>
    private void LightingStack1_MouseLeave(object sender, MouseEventArgs e)
    {
    }
    /// <summary>
    /// 檢查是否有新版韌體更新
    /// </summary>
    public static bool CheckFw_Update(string param, ref String msg)
    {
      // Bit precedence after bit 0: bits 6 or 7 first, then 5, then 4. Example: exit code 0x21 has
      // bits 0 and 5 set and returns false with the dongle message. Any exception, such as a
      // missing executable, leaves msg unchanged and falls through to false.
      try
      {
        //Create process
        Process pProcess = CreateProcessTasks("DeviceUpdate\\DeviceVersion.exe",
                         param, true);

        // All three streams are redirected and no data handlers are attached, so these calls drain
        // the output asynchronously and drop it.
        pProcess.Start();
        pProcess.BeginOutputReadLine();
        pProcess.BeginErrorReadLine();

        //Wait for process to finish
        pProcess.WaitForExit();

        if(GetBitValue(pProcess.ExitCode, 0))  //檢查是否有新版韌體
        {
          if(GetBitValue(pProcess.ExitCode, 6) || GetBitValue(pProcess.ExitCode, 7))  //check
          {
            msg = Internationalization.FindString("Legion.Firmware.M600Unnecessary_Text");
            return false;
          }
          else if (GetBitValue(pProcess.ExitCode, 5))  //check adapter required
          {
            msg = Internationalization.FindString("Legion.Firmware.Lack_M600Dongle_Text");
            return false;
          }
          else if (GetBitValue(pProcess.ExitCode, 4)) //check wired required
          {
            msg = Internationalization.FindString("Legion.Firmware.Lack_M600Mouse_Text");
            return false;
          }
          msg = Internationalization.FindString("Legion.Firmware.New_firmware");
          return true;  //有新的韌體
        }

        // The complement of the test above, so this branch runs exactly when bit 0 is clear.
        if(!GetBitValue(pProcess.ExitCode, 0))
        {
          msg = Internationalization.FindString("Legion.Firmware.Latest_version");
          return false;//沒有新的韌體
        }
      }
      catch(Exception)
      {

      }

      // Reached only through the catch, since both branches above return.
      return false;
    }

    public static bool GetBitValue(int value, ushort index)
    {
      // Only the low 8 bits are kept, e.g. 0x121 becomes 0x21, giving bits 0 and 5 true. An index
      // above 7 throws IndexOutOfRangeException.
      byte b = (byte)value;
      bool[] arr = new bool[8];
      int pos = 0;
      int act = 1;
      while(pos < 8)
      {
        arr[pos] = (b & act) == 0 ? false : true;
        pos++;
        act = act << 1;
      }
      return arr[index];
    }

    public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
    {
      // Builds the process but does not start it; CheckFw_Update calls Start.
      ProcessStartInfo pProcessInfo = new ProcessStartInfo(exe_path, str_arguments);

      Process pProcess =
      new Process()
      {
        StartInfo = pProcessInfo
      };

      //Set UseShellExecute to false for redirection
      pProcess.StartInfo.UseShellExecute = false;

      // Redirecting these streams requires UseShellExecute false, set above.
      pProcess.StartInfo.RedirectStandardInput = true;
      pProcess.StartInfo.RedirectStandardOutput = true;
      pProcess.StartInfo.RedirectStandardError = true;
      pProcess.StartInfo.CreateNoWindow = b_create_win;
      // Lets the Process raise Exited when the child ends.
      pProcess.EnableRaisingEvents = true;

      return pProcess;
    }

    private void Update_fw_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Same argument format as CheckStatus, with extra set to wired or wireless from
        // IsWireMode.
        string str = String.Format("device={0} device_path={1} extra={2}","MG647A",ViewModel.Device_Path.DevicePath, ViewModel.IsWireMode ? "wired":"wireless");
        Process process = new Process();
        ProcessStartInfo startInfo = new ProcessStartInfo("DeviceUpdate\\JalnoVia_Fw.exe", str);
        process.StartInfo = startInfo;
        process.StartInfo.UseShellExecute = true;
        // Launched through the shell and not awaited; start failures are swallowed by the catch.
        process.Start();
      }
      catch(Exception)
      {

      }
    }

    /// <summary>
    /// 檢查有無新版韌體更新
    /// </summary>
    public void CheckStatus()
    {
      try
      {
        // Invoke runs the delegate on the UI thread, so the controls can be touched even when
        // Fw_Msg is raised elsewhere.
        Application.Current.Dispatcher.Invoke(new System.Action(() =>
        {
          string msg = "";

          if(CheckFw_Update(String.Format("device={0} device_path={1} extra={2}", "MG647A", ViewModel.Device_Path.DevicePath, ViewModel.IsWireMode ? "wired" : "wireless"), ref msg))
          {
            // Enabled only when the checker reports newer firmware and none of the blocking bits
            // are set.
            btn_update_fw.IsEnabled = true;
          }
          else
          {
            btn_update_fw.IsEnabled = false;
          }

          // Stays empty when CheckFw_Update throws internally, since msg starts as "".
          tbl_msg.Text = msg;
        }));
      }
      catch(Exception)
      {
      }
    }

    private void Btn_pair_Click(object sender, RoutedEventArgs e)
    {
      Process process = new Process();
      // Starts the pairing tool and returns without waiting for it.
      ProcessStartInfo startInfo = new ProcessStartInfo(@"DeviceUpdate\MG647A\MG647APair.exe", "");
      process.StartInfo = startInfo;
      process.StartInfo.UseShellExecute = false;
      process.Start();
    }

    #endregion

    #region public fuc

    public static void SetLightingEffect(int intIdex)
    {
      Application.Current.Dispatcher.Invoke(new System.Action(() =>
      {
        // Changes the selection only when exactly one ComboBox is registered; otherwise the call
        // does nothing.
        if(ComboBox_list.Count == 1)
          ComboBox_list[0].SelectedIndex = intIdex;
      }));
    }

    public static void SetButtonClick()
    {
      Application.Current.Dispatcher.Invoke(new System.Action(() =>
      {
        // The count check skips the call when no view has activated yet and BtnFocus is not
        // registered.
        if(Button_Focus.Count == 1)
        {
          Button_Focus[0].Focus();
        }
      }));
    }
    #endregion
  }
}

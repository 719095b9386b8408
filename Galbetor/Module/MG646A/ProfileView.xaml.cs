/*
 * A ReactiveUI view for one mouse profile page, which binds its controls to ProfileViewModel each
 * time it is activated and checks for firmware updates. Radio and check-box groups share one
 * integer view-model property, and paired converters map it both ways. The VM2V converter checks
 * the control whose own value equals the property. The V2VM converter writes that value back when
 * the control becomes checked. Firmware status is refreshed on activation and on every
 * MainWindow.Fw_Msg: CheckStatus runs an external version tool, decodes its exit code, enables the
 * update button and shows a message. Static control lists let the static helpers at the end reach
 * the page that was activated last.
 */
using ReactiveUI;
using System;
using System.Windows;
using System.Reactive.Disposables;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Galbetor.UI.KeyLayout;
using Legion.Haller;
using System.Diagnostics;

namespace Galbetor.Module.MG646A
{
  /// <summary>
  /// ProfileView.xaml 的互動邏輯
  /// </summary>
  public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
  {
    public enum EventType
    {
      Inserted = 2,
      Removed = 3
    }

    /// <summary>
    /// Static, so shared by every ProfileView instance and cleared on each activation;
    /// SetLightingEffect acts only when it holds exactly one combo box.
    /// </summary>
    private static List<ComboBox> ComboBox_list = new List<ComboBox>();
    /// <summary>
    /// Holds the BtnFocus of the page that was activated last, because activation clears the list
    /// and adds that page's button; SetButtonClick relies on a count of exactly one.
    /// </summary>
    private static List<Button> Button_Focus = new List<Button>();

    System.Windows.Threading.DispatcherTimer timer = null;

    public ProfileView()
    {
      InitializeComponent();

      // Everything registered into disposables is torn down on deactivation and rebuilt on the
      // next activation, so the whole block runs again each time the page is shown.
      this.WhenActivated(disposables =>
      {
        // Indexes 0 to 7 require ButtonIndicator to hold at least eight entries; with fewer, the
        // indexer throws here.
        ButtonIndicator1.ViewModel = this.ViewModel.ButtonIndicator[0];
        ButtonIndicator2.ViewModel = this.ViewModel.ButtonIndicator[1];
        ButtonIndicator3.ViewModel = this.ViewModel.ButtonIndicator[2];
        ButtonIndicator4.ViewModel = this.ViewModel.ButtonIndicator[3];
        ButtonIndicator5.ViewModel = this.ViewModel.ButtonIndicator[4];
        ButtonIndicator6.ViewModel = this.ViewModel.ButtonIndicator[5];
        ButtonIndicator7.ViewModel = this.ViewModel.ButtonIndicator[6];
        ButtonIndicator8.ViewModel = this.ViewModel.ButtonIndicator[7];

        try
        {
          // AppSettings.Get returns null for a missing key, and Boolean.Parse then throws; the
          // catch leaves both battery text blocks at their XAML visibility.
          if (Boolean.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("battery_verbose")))
          {
            BatteryDebugTextBlock.Visibility = System.Windows.Visibility.Visible;
            BatteryTextBlock.Visibility = System.Windows.Visibility.Visible;
          }
        }
        catch (Exception ex) { }

        this.Bind(ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel).DisposeWith(disposables);

        // Titles count from 1 while the controls count from 0, so DPI0 shows the DPI text followed
        // by "1".
        DPI0.Title.Text = $"{Internationalization.FindString("Legion.Mouse.DPIText")} 1";
        DPI1.Title.Text = $"{Internationalization.FindString("Legion.Mouse.DPIText")} 2";
        DPI2.Title.Text = $"{Internationalization.FindString("Legion.Mouse.DPIText")} 3";
        DPI3.Title.Text = $"{Internationalization.FindString("Legion.Mouse.DPIText")} 4";
        DPI4.Title.Text = $"{Internationalization.FindString("Legion.Mouse.DPIText")} 5";
        const int iMaxDPI = 12000;
        DPI0.SliderDPI.Maximum = iMaxDPI;
        DPI1.SliderDPI.Maximum = iMaxDPI;
        DPI2.SliderDPI.Maximum = iMaxDPI;
        DPI3.SliderDPI.Maximum = iMaxDPI;
        DPI4.SliderDPI.Maximum = iMaxDPI;
        this.Bind(ViewModel, m => m.DPI0, v => v.DPI0.Value).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.DPI1, v => v.DPI1.Value).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.DPI2, v => v.DPI2.Value).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.DPI3, v => v.DPI3.Value).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.DPI4, v => v.DPI4.Value).DisposeWith(disposables);

        // All five boxes bind the same DPIActiveIndex. With the index at 2, only DPI2 is checked;
        // checking DPI4 writes 4. Unchecking a box writes back the current index, so the selection
        // does not change.
        this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI0.IsChecked, a => ConvertActiveIndexVM2V(0, a), a => ConvertActiveIndexV2VM(0, a)).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI1.IsChecked, a => ConvertActiveIndexVM2V(1, a), a => ConvertActiveIndexV2VM(1, a)).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI2.IsChecked, a => ConvertActiveIndexVM2V(2, a), a => ConvertActiveIndexV2VM(2, a)).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI3.IsChecked, a => ConvertActiveIndexVM2V(3, a), a => ConvertActiveIndexV2VM(3, a)).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.DPIActiveIndex, v => v.DPI4.IsChecked, a => ConvertActiveIndexVM2V(4, a), a => ConvertActiveIndexV2VM(4, a)).DisposeWith(disposables);

        // DPILevel counts the visible DPI levels: container N shows only when N < DPILevel. With
        // DPILevel 3, containers 1 and 2 show and 3 and 4 collapse. DPI0's container is not bound
        // here.
        this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPIContainer1.Visibility, a => ConvertDPIVisibilityVM2V(1, a)).DisposeWith(disposables);
        this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPIContainer2.Visibility, a => ConvertDPIVisibilityVM2V(2, a)).DisposeWith(disposables);
        this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPIContainer3.Visibility, a => ConvertDPIVisibilityVM2V(3, a)).DisposeWith(disposables);
        this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPIContainer4.Visibility, a => ConvertDPIVisibilityVM2V(4, a)).DisposeWith(disposables);
        this.OneWayBind(ViewModel, m => m.DPILevel, v => v.DPILevel.Text, i => $"{i}").DisposeWith(disposables);

        this.BindCommand(ViewModel, m => m.CommandPerformanceAddLevel, v => v.ButtonAdd).DisposeWith(disposables);
        this.BindCommand(ViewModel, m => m.CommandPerformanceRemoveLevel, v => v.ButtonRemove).DisposeWith(disposables);

        // Four radios cover report-rate values 0 to 3; a value outside that range leaves all of
        // them unchecked.
        this.Bind(ViewModel, m => m.ReportRate, v => v.RadioReportRate0.IsChecked, a => ConvertReportRateVM2V(0, a), a => ConvertReportRateV2VM(0, a)).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.ReportRate, v => v.RadioReportRate1.IsChecked, a => ConvertReportRateVM2V(1, a), a => ConvertReportRateV2VM(1, a)).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.ReportRate, v => v.RadioReportRate2.IsChecked, a => ConvertReportRateVM2V(2, a), a => ConvertReportRateV2VM(2, a)).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.ReportRate, v => v.RadioReportRate3.IsChecked, a => ConvertReportRateVM2V(3, a), a => ConvertReportRateV2VM(3, a)).DisposeWith(disposables);

        // Only values 0 and 3 have wireless radios, so any other ReportRate_W value leaves both
        // unchecked.
        this.Bind(ViewModel, m => m.ReportRate_W, v => v.RadioReportRateW0.IsChecked, a => ConvertReportRateVM2V_W(0, a), a => ConvertReportRateV2VM_W(0, a)).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.ReportRate_W, v => v.RadioReportRateW3.IsChecked, a => ConvertReportRateVM2V_W(3, a), a => ConvertReportRateV2VM_W(3, a)).DisposeWith(disposables);

        // Charge mode 1 is fast and 2 is slow; any other value, such as 0, leaves both radios
        // unchecked.
        this.Bind(ViewModel, m => m.ChargeBatteryMode, v => v.RadioChargeBattery_Fast.IsChecked, a => ConvertChargeBatteryModeVM2V(1, a), a => ConvertChargeBatteryModeV2VM(1, a)).DisposeWith(disposables);
        this.Bind(ViewModel, m => m.ChargeBatteryMode, v => v.RadioChargeBattery_Slow.IsChecked, a => ConvertChargeBatteryModeVM2V(2, a), a => ConvertChargeBatteryModeV2VM(2, a)).DisposeWith(disposables);
        this.OneWayBind(ViewModel, m => m.IsWireMode, v => v.Grid_ChargeBattery.IsEnabled).DisposeWith(disposables);
        this.OneWayBind(ViewModel, m => m.IsWireMode, v => v.WireReportRatePanel.IsEnabled).DisposeWith(disposables);
        // The same IsWireMode flag drives the charge grid's Visibility, using ReactiveUI's
        // bool-to-Visibility conversion.
        this.OneWayBind(ViewModel, m => m.IsWireMode, v => v.Grid_ChargeBattery.Visibility).DisposeWith(disposables);
        this.OneWayBind(ViewModel, m => m.IsWirelessMode, v => v.WirelessReportRatePanel.IsEnabled).DisposeWith(disposables);

        this.OneWayBind(ViewModel, m => m.Battery, v => v.BatteryTextBlock.Text).DisposeWith(disposables);
        this.OneWayBind(ViewModel, m => m.BatteryDebug, v => v.BatteryDebugTextBlock.Text).DisposeWith(disposables);
        this.OneWayBind(ViewModel, m => m.BatteryIcon, v => v.BatteryImage.Source).DisposeWith(disposables);

        // Both GIFs collapse while a static BatteryIcon is set. When it is null, wireless mode
        // shows BatteryGifImage and wired mode shows BatteryChargingGifImage. IsWirelessMode is
        // read only when BatteryIcon changes, so a mode change alone does not re-evaluate these.
        this.OneWayBind(ViewModel, m => m.BatteryIcon, v => v.BatteryGifImage.Visibility, ConvertVisbility).DisposeWith(disposables);
        this.OneWayBind(ViewModel, m => m.BatteryIcon, v => v.BatteryChargingGifImage.Visibility, ConvertVisbilityWire).DisposeWith(disposables);

        // The lists are static, so entries left by an earlier activation or instance are removed
        // before this page registers its own.
        ComboBox_list.Clear();
        Button_Focus.Clear();
        // buttons in this page
        KeyLayoutButtonView.Button_list.Clear();
        Button_Focus.Add(this.BtnFocus);

        // Removing the handler before adding it keeps repeated activations from stacking duplicate
        // subscriptions; the Disposable below removes it again on deactivation.
        MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
        MainWindow.Fw_Msg += ViewModel_Fw_Msg;
        Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);
        CheckStatus();
      });

    }

    /// <summary>
    /// Re-runs the firmware check each time MainWindow raises Fw_Msg.
    /// </summary>
    private void ViewModel_Fw_Msg()
    {
      CheckStatus();
    }

    /// <summary>
    /// Re-runs the firmware check on each tick of whatever timer this handler is attached to.
    /// </summary>
    private void Timer_Tick(object sender, EventArgs e)
    {
      CheckStatus();
    }

    private Visibility ConvertVisbilityWire(System.Windows.Media.ImageSource arg)
    {
      if (arg != null || ViewModel.IsWirelessMode)
        return Visibility.Collapsed;
      else
        return Visibility.Visible;
    }

    private Visibility ConvertVisbility(System.Windows.Media.ImageSource arg)
    {
      if (arg != null || !ViewModel.IsWirelessMode)
        return Visibility.Collapsed;
      else
        return Visibility.Visible;
    }

    /// <summary>
    /// Hidden rather than Collapsed, so a false value keeps the element's layout space.
    /// </summary>
    private Visibility BoolVisibility(bool arg)
    {
      if (!arg)
        return Visibility.Hidden;
      else
        return Visibility.Visible;
    }

    /// <summary>
    /// Every value other than Visible, including Collapsed, maps to Visible.
    /// </summary>
    private Visibility NotVisibility(Visibility arg)
    {
      if (arg == Visibility.Visible)
        return Visibility.Hidden;
      else
        return Visibility.Visible;
    }

    /// <summary>
    /// An unchecked radio returns the current ReportRate, so unchecking never changes the view
    /// model; only the newly checked radio writes its value.
    /// </summary>
    private int ConvertReportRateV2VM(int v, bool? a)
    {
      if (a == true)
        return v;
      else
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
      else
        return ViewModel.ReportRate_W;
    }

    private int ConvertChargeBatteryModeV2VM(int v, bool? a)
    {
      if (a == true)
      {
        return v;
      }
      else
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

    /// <summary>
    /// Same pattern as the report-rate converters, for a non-nullable bool.
    /// </summary>
    private int ConvertActiveIndexV2VM(int index, bool arg)
    {
      if (arg)
        return index;
      else
        return ViewModel.DPIActiveIndex;
    }

    private bool ConvertActiveIndexVM2V(int index, int arg)
    {
      return index == arg;
    }

    /// <summary>
    /// Visible maps to the container's index; any other visibility keeps the current DPILevel.
    /// </summary>
    private int ConvertDPIVisibilityV2VM(int index, Visibility arg)
    {
      if (arg == Visibility.Visible)
        return index;
      else
        return ViewModel.DPILevel;
    }

    /// <summary>
    /// With index 4 and DPILevel 5, 4 &lt; 5 gives Visible; with DPILevel 4, it gives Collapsed.
    /// </summary>
    private Visibility ConvertDPIVisibilityVM2V(int index, int arg)
    {
      if (index < arg)
        return Visibility.Visible;
      else
        return Visibility.Collapsed;
    }

    private System.Windows.Media.Color ConvertToColor(System.Windows.Media.Brush b)
    {
      // Reads the Color of a SolidColorBrush; this is the only brush type the method handles.
      return (b as System.Windows.Media.SolidColorBrush).Color;
    }

    private System.Windows.Media.Brush ConvertToSolidColorBrush(System.Windows.Media.Color c)
    {
      return new System.Windows.Media.SolidColorBrush(c);
    }

    private void LightingStack1_MouseEnter(object sender, MouseEventArgs e)
    {
    }

    private void LightingStack1_MouseLeave(object sender, MouseEventArgs e)
    {
    }

    //
    // 摘要:
    //     Executes a query for the firmware version number, firmware code and mcu number.
    //
    //
    // 參數:
    //   param:
    //     device name, device path and connection mode
    //
    // 傳回:
    //     True if new firmware is available; otherwise false.
    public static bool CheckFw_Update(string param, ref string msg)
    {
      try
      {
        // Passing true sets CreateNoWindow, so the console tool runs without a window; the
        // relative path resolves against the current working directory.
        Process process = CreateProcessTasks($"DeviceUpdate\\DeviceVersion.exe", param, true);
        process.Start();
        // Output and error are redirected, so they are read asynchronously to keep the child from
        // blocking on a full pipe before WaitForExit; no handlers are attached, so the lines are
        // discarded.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        process.WaitForExit();

        // Only the low byte of the exit code is examined. 0x01 means new firmware and returns
        // true, 0x41 hits bit 6 (matching failed), and 0x21 hits bit 5 (dongle firmware). Bits 6
        // and 7 are checked first, then 5, then 4.
        if (GetBitValue(process.ExitCode, 0))
        {
          if (GetBitValue(process.ExitCode, 6) || GetBitValue(process.ExitCode, 7))
          {
            // matching failed
            msg = Internationalization.FindString("Legion.Firmware.M600Unnecessary_Text");
            return false;
          }

          if (GetBitValue(process.ExitCode, 5))
          {
            // dongle main firmware 
            msg = Internationalization.FindString("Legion.Firmware.Lack_M600Dongle_Text");
            return false;
          }
          else if (GetBitValue(process.ExitCode, 4))
          {
            // mouse main firmware 
            msg = Internationalization.FindString("Legion.Firmware.Lack_M600Mouse_Text");
            return false;
          }
          else
          {
            // new firmware available
            msg = Internationalization.FindString("Legion.Firmware.New_firmware");
            return true;
          }
        }

        // Every path inside the bit-0 branch returns, so this is reached only when bit 0 is clear,
        // for example with exit code 0.
        if (!GetBitValue(process.ExitCode, 0))
        {
          msg = Internationalization.FindString("Legion.Firmware.Latest_version");

          return false;
        }
      }
      catch (Exception ex)
      {
      }
      // Reached when starting or waiting on the tool throws; msg is then left as the caller passed
      // it.
      return false;
    }

    //
    // 摘要:
    //     Reads one bit of the lowest byte of a value.
    //
    //
    // 參數:
    //   value:
    //
    //   index:
    //
    // 傳回:
    //     True if the bit is set; otherwise false.
    public static bool GetBitValue(int value, UInt16 index)
    {
      // Stored and displayed in LSB to MSB order
      byte lsbValue = (byte)value;
      // Convert to usable bool[]
      bool[] ary = new bool[8];
      // Unpacks all eight bits of the low byte, LSB first. For value 0x121 the byte is 0x21, so
      // ary[0] and ary[5] are true. An index above 7 throws IndexOutOfRangeException.
      int i = 0;
      int filter = 0x01;
      while (i < 8)
      {
        ary[i] = (lsbValue & filter) == 0 ? false : true;
        filter <<= 1;
        i++;
      }

      return ary[index];
    }

    //!
    //!\brief execute commands from console
    //!
    //!\param[in]  exe_path       executable path, like: /usr/bin/echo
    //!\param[in]  str_arguments  arguments, like: 80x25
    //!\param[in]  b_create_win   suppress the new window or not where 
    //!                            consle application excuted
    //!\return process instance
    //!
    public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
    {
      // The process is only configured, not started; callers must call Start. UseShellExecute
      // false is required for the stream redirection. EnableRaisingEvents lets Exited fire.
      return new Process()
      {
        StartInfo = new ProcessStartInfo
        {
          FileName = exe_path, // specify the exe_path
          Arguments = str_arguments, // the str_arguments
          UseShellExecute = false,
          RedirectStandardInput = true,  // set redirect all the message flags, but remember copy the message
          RedirectStandardOutput = true,
          RedirectStandardError = true,
          CreateNoWindow = b_create_win  // not create the new window
        },
        EnableRaisingEvents = true // raising events like: Exited
      };
    }

    private void Update_fw_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Same argument string that CheckStatus sends to the version tool, for example
        // "device=MG646A device_path=<path> extra=wired".
        string str_send = $"device=MG646A" +
                     $" device_path={this.ViewModel.Device_Path.DevicePath}" +
                     $" extra={(this.ViewModel.IsWireMode ? "wired" : "wireless")}";
        Process process = new Process();
        ProcessStartInfo start_info = new ProcessStartInfo(@"DeviceUpdate\JalnoVia_Fw.exe", str_send);
        process.StartInfo = start_info;
        // Starts the updater through the shell and returns at once without waiting; the page is
        // not re-checked when the updater finishes, and any failure to start is ignored.
        process.StartInfo.UseShellExecute = true;
        process.Start();
      }
      catch (Exception ex)
      {
      }
    }

    public void CheckStatus()
    {
      try
      {
        // Dispatcher.Invoke runs the check on the UI thread because it writes to controls, and it
        // blocks the caller until the version tool exits.
        Application.Current.Dispatcher.Invoke(() =>
        {
          string str_send = $"device=MG646A" +
                      $" device_path={this.ViewModel.Device_Path.DevicePath}" +
                      $" extra={(this.ViewModel.IsWireMode ? "wired" : "wireless")}";
          // Starts empty, so if CheckFw_Update throws, tbl_msg is cleared and the button is
          // disabled.
          string str_msg = "";
          if (CheckFw_Update(str_send, ref str_msg))
          {
            btn_update_fw.IsEnabled = true;
          }
          else
          {
            btn_update_fw.IsEnabled = false;
          }
          tbl_msg.Text = str_msg;
        });

      }
      catch (Exception ex)
      {
      }
    }

    private void Btn_pair_Click(object sender, RoutedEventArgs e)
    {
      Process p = new Process();
      ProcessStartInfo info = new ProcessStartInfo(@"DeviceUpdate\MG646A\MG646APair.exe", "");

      p.StartInfo = info;
      p.StartInfo.UseShellExecute = false;
      // Launches the pairing tool and returns immediately, without waiting for it or reading its
      // result.
      p.Start();
    }

    public static void SetLightingEffect(int intIdex)
    {
      // Marshals to the UI thread so static callers on any thread can change the selection; unless
      // exactly one combo box is registered, nothing happens.
      Application.Current.Dispatcher.Invoke(() =>
      {
        if (ComboBox_list.Count == 1)
        {
          ComboBox_list[0].SelectedIndex = intIdex;
        }
      });
    }

    //根據篩選的結果來選取快速鍵頁面Focus
    public static void SetButtonClick()
    {
      // Focuses the BtnFocus of the page that was activated last; if none is registered, nothing
      // happens.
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

/*
 * Code-behind for a keyboard profile page. On activation it binds the view's controls to the view
 * model: nested layout views, game-mode check boxes, keyboard-mode radios, lighting effect and
 * colours, and the trigger and reset point text boxes. It then either collapses the settings grids
 * for a bootloader or forced-upgrade state, or subscribes to MainWindow.Fw_Msg and runs a firmware
 * check. The firmware check runs DeviceVersion.exe and decodes bits of its exit code, and the
 * update button launches JalnoVia_Fw.exe with the device path. Static lists hold this view's
 * effect ComboBox, colour button and focus button, so that static setters can reach the current
 * instance's controls through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ReactiveUI;
using Galbetor.UI;
using Galbetor.UI.KeyLayout;
using Legion.Haller;
using LightingColor = System.Windows.Media.SolidColorBrush;
using Galbetor.Module.KG836URJP.Protocol;

namespace Galbetor.Module.KG836URJP
{
    /// <summary>
    /// ProfileView.xaml 的交互逻辑
    /// </summary>
    public partial class ProfileView
    {
        /// <summary>
        /// Shared by every instance. Each activation clears these lists and adds exactly one
        /// control to each, and the static setters below act only when a list's Count is 1.
        /// </summary>
        public static List<ComboBox> ComboBox_list = new List<ComboBox>();
        private static List<Button> Button_list = new List<Button>();
        private static List<Button> Button_Focus = new List<Button>();
        /// <summary>
        /// Text of the trigger or reset box at the moment it got focus. It is restored when the
        /// input is not numeric, and it is compared with the new value so that an unchanged value
        /// is not sent to the view model.
        /// </summary>
        private string mPoint_Old = "";
        /// <summary>
        /// Separate from the activation disposables. It is only handed to the help window.
        /// </summary>
        private CompositeDisposable Disposables = new CompositeDisposable();

        /// <summary>
        /// 加载时
        /// </summary>
        public ProfileView()
        {
            InitializeComponent();

            // Everything bound or registered inside this block is disposed when the view
            // deactivates, and the whole block runs again on the next activation.
            this.WhenActivated(disposables =>
            {
                // Combox赋值
                lighting_effect.ItemsSource = Lighting.EffectOptions;

                // Two-way binds of nested view models, so the layout views follow whichever child
                // view models the profile view model currently holds.
                this.Bind(this.ViewModel, m => m.LightingLayoutViewModel, v => v.LayoutViewLighting.ViewModel)
                    .DisposeWith(disposables);

                this.Bind(this.ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.FunctionViewModel, v => v.LayoutViewFunction.ViewModel)
                    .DisposeWith(disposables);

                // game mode
                this.Bind(this.ViewModel, m => m.DisableWin, v => v.CheckBoxWin.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableShiftTab, v => v.CheckBoxShiftTab.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableAltTab, v => v.CheckBoxAltTab.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableAltF4, v => v.CheckBoxAltF4.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableEJ, v => v.CheckBoxEJ.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableChange, v => v.CheckBoxChange.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableNotChange, v => v.CheckBoxNotChange.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableCapsLock, v => v.CheckBoxCapsLock.IsChecked)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableROMA, v => v.CheckBoxROMA.IsChecked)
                    .DisposeWith(disposables);

                // keyboardMode
                //===============
                this.Bind(this.ViewModel, m => m.KeyBoardMode, v => v.RadioNormal.IsChecked,
                     a => ConvertKeyBoardModeVM2V(1, a),
                     a => ConvertKeyBoardModeV2VM(1, a))
                    .DisposeWith(disposables);

                this.Bind(this.ViewModel, m => m.KeyBoardMode, v => v.RadioFnMode.IsChecked,
                     a => ConvertKeyBoardModeVM2V(2, a),
                     a => ConvertKeyBoardModeV2VM(2, a))
                     .DisposeWith(disposables);

                this.Bind(this.ViewModel, m => m.UsbBackLight, v => v.CheckBoxUsbBackLight.IsChecked)
                 .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.AntiMalfunction, v => v.CheckBoxAntiMalfunction.IsChecked)
                .DisposeWith(disposables);

                // The text boxes are edited through the focus handlers below. InputVal_isOK calls
                // SetTriggerPoint1 or SetResetPoint with the clamped, one-decimal text.
                this.Bind(this.ViewModel, m => m.TriggerPoint1, v => v.TriggerPoint1.Text)
                   .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.ResetPoint, v => v.ResetPoint.Text)
                    .DisposeWith(disposables);

                //特效
                this.Bind(this.ViewModel, m => m.LightingEffect, v => v.lighting_effect.SelectedIndex)
                  .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, m => m.VisibilityFrequency, v => v.FrequencyPanel.Visibility)
             .DisposeWith(disposables);

                //频率
                this.Bind(this.ViewModel, m => m.Frequency, v => v.SliderFreq.Value)
                    .DisposeWith(disposables);
                //按钮绑定VM
                this.BindCommand(this.ViewModel, m => m.CommandCustomActionClearAll, v => v.ButtonClearAllAction)
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel, m => m.CommandCustomActionFnClearAll, v => v.ButtonClearAllActionFn)
                    .DisposeWith(disposables);

                //颜色
                this.BindCommand(this.ViewModel, m => m.CommandColor, v => v.lighting_color)
                            .DisposeWith(disposables);
                this.BindCommand(this.ViewModel, m => m.CommandCustomLightingClearAll, v => v.ButtonClearAllLighting)
                    .DisposeWith(disposables);
                //关联
                this.OneWayBind(this.ViewModel, m => m.VisibilityColor, v => v.lighting_color.Visibility)
                    .DisposeWith(disposables);
                // The converters map between the view model's Color and the button's Background
                // brush. ConvertToColor expects that brush to be a SolidColorBrush.
                this.Bind(this.ViewModel, m => m.ColorPrimary, v => v.lighting_color.Background, ConvertToSolidColorBrush, ConvertToColor)
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel, m => m.CommandColorAlt, v => v.lighting_color_alt)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.ColorAlt, v => v.lighting_color_alt.Background, ConvertToSolidColorBrush, ConvertToColor)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, m => m.VisibilityColorAlt, v => v.lighting_color_alt.Visibility)
                    .DisposeWith(disposables);

                // custom?
                this.OneWayBind(this.ViewModel, m => m.VisibilityLayout, v => v.CustomPanel.Visibility)
                            .DisposeWith(disposables);

                // In recovery or forced-upgrade state, the three settings grids get zero margin,
                // zero height and Collapsed, leaving only the firmware area. The update button is
                // enabled without running DeviceVersion.exe.
                if (ViewModel.IsBootloader || ViewModel.IsUpgradeMust)
                {
                    // 禁止所有ui，进入fwViewModel
                    // 强制更新固件，忽略检查
                    var thickness = new Thickness(0, 0, 0, 0);
                    Grid_Keyboard.Margin = thickness;
                    Grid_GameMode.Margin = thickness;
                    Grid_Lighting.Margin = thickness;

                    Grid_Keyboard.Visibility = Visibility.Collapsed;
                    Grid_Keyboard.Height = 0.0f;
                    Grid_GameMode.Visibility = Visibility.Collapsed;
                    Grid_GameMode.Height = 0.0f;
                    Grid_Lighting.Visibility = Visibility.Collapsed;
                    Grid_Lighting.Height = 0.0f;

                    btn_update_fw.IsEnabled = true;
                    // IsBootloader takes precedence when both flags are set, showing the
                    // update-failed title and the recovery message.
                    if (ViewModel.IsBootloader)
                    {
                        // 检查并且更新固件
                        txt_FWUpdate.Text = Internationalization.FindString("Legion.FW.UpdateFailed");
                        tbl_msg.Text = Internationalization.FindString("Legion.Bootloader.Recovery");
                    }
                    else if (ViewModel.IsUpgradeMust)
                    {
                        tbl_msg.Text = Internationalization.FindString("Legion.Firmware.New_firmware");
                    }
                }
                else
                {
                    // 固件版本检查
                    MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
                    MainWindow.Fw_Msg += ViewModel_Fw_Msg;
                    Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);
                    // Initial check. Later checks run whenever MainWindow raises Fw_Msg.
                    CheckStatus();
                }

                // 清空
                ComboBox_list.Clear();
                Button_list.Clear();
                Button_Focus.Clear();
                KeyLayoutButtonView_KB.Button_list.Clear();
                KeyboardLayoutView_KB.mButtonView_list.Clear();
                KeyLayoutButtonView_FN.Button_Fn_list.Clear();
                KeyboardLayoutView_FN.mButtonView_Fn_list.Clear();
                KeyLayoutButtonView_KB.buttonSelect_list.Clear();
                // Resets the Ctrl-multi-select state of the key buttons. This reads
                // ViewModel.KeyActionViewModel, so it needs the view model to be set at this
                // point.
                ClearAllSelected_Ctrl();

                ComboBox_list.Add(lighting_effect);
                Button_list.Add(lighting_color);
                Button_Focus.Add(BtnFocus);
            });
        }

        /// <summary>
        /// 绑定buttonModelView状态刷新
        /// </summary>
        /// <param name="v"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        private bool? ConvertKeyBoardModeVM2V(int v, int a)
        {
            // Checks the radio whose mode number equals the current mode. With mode 2, RadioNormal
            // (v=1) gets false and RadioFnMode (v=2) gets true.
            return v == a;
        }
        /// <summary>
        /// button状态刷新调用
        /// </summary>
        /// <param name="v"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        private int ConvertKeyBoardModeV2VM(int v, bool? a)
        {
            // A radio that turns on writes its own mode number to the view model.
            if (a == true)
            {
                return v;
            }
            // An unchecked radio keeps the current mode and only swaps the panels for the mode
            // being switched to, the one that v (the radio turning off) is not. Mode 1 shows the
            // key-action layout and its clear button; any other value shows the Fn layout.
            if (v != 1)
            {
                Canvas_ViewAction.Visibility = Visibility.Visible;
                Canvas_ViewFunction.Visibility = Visibility.Collapsed;
                ButtonClearAllAction.Visibility = Visibility.Visible;
                ButtonClearAllActionFn.Visibility = Visibility.Collapsed;
            }
            else
            {
                Canvas_ViewAction.Visibility = Visibility.Collapsed;
                Canvas_ViewFunction.Visibility = Visibility.Visible;
                ButtonClearAllAction.Visibility = Visibility.Collapsed;
                ButtonClearAllActionFn.Visibility = Visibility.Visible;
            }
            return ViewModel.KeyBoardMode;
        }
        /// <summary>
        /// Reruns the firmware check each time MainWindow raises Fw_Msg.
        /// </summary>
        private void ViewModel_Fw_Msg()
        {
            CheckStatus();
        }
        void Timer_Tick(object sender, EventArgs e)
        {
            CheckStatus();
        }
        /// <summary>
        /// 将SolidColorBrush转换成Color
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        private Color ConvertToColor(Brush b)
        {
            // The as-cast yields null for any other brush type, so the .Color access then throws.
            return (b as SolidColorBrush).Color;
        }
        /// <summary>
        /// 将Color转换成SolidColorBrush
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private Brush ConvertToSolidColorBrush(Color c)
        {
            // LightingColor is the alias for SolidColorBrush declared in the usings.
            return new LightingColor(c);
        }

        //更新固件
        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The extra argument defaults to "836". For layout 2, a device path containing
                // "pid_10be" selects "wirelessonly" and any other path selects "wiredonly".
                string device_model = "836";
                if (KG836URJPExtra.GetKG836URJPKeyboardLayout(ViewModel.Device_Path) == 2)
                {
                    if (ViewModel.Device_Path.DevicePath.Contains("pid_10be"))
                    {
                        device_model = "wirelessonly";
                    }
                    else
                    {
                        device_model = "wiredonly";
                    }
                }
                // Produces, for example, "device=KG836URJP device_path=<path> extra=wiredonly".
                string param = string.Format("device={0} device_path={1} extra={2}",
                    "KG836URJP", ViewModel.Device_Path.DevicePath, device_model);

                Process fw_update = new Process();
                ProcessStartInfo fw_start_info = new ProcessStartInfo(@"DeviceUpdate\JalnoVia_Fw.exe", param);
                fw_update.StartInfo = fw_start_info;
                // The updater is started and not waited on. Any start failure, such as a missing
                // executable, is swallowed by the catch below.
                fw_update.StartInfo.UseShellExecute = true;
                fw_update.Start();
            }
            catch (Exception) { ;/* sometimes file not found */}
        }
        //检查固件更新
        public void CheckStatus()
        {
            try
            {
                // Runs synchronously on the UI thread, since it touches controls and may be
                // triggered from elsewhere. The external check process is also awaited on that
                // thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    string msg = "";
                    // Unlike the update click, extra is fixed to "wired" here.
                    string param = string.Format("device={0} device_path={1} extra={2}", "KG836URJP", ViewModel.Device_Path.DevicePath, "wired");
                    // A true result enables the update button. msg is shown in either case and
                    // stays empty if the check threw.
                    if (CheckFw_Update(param, ref msg))
                    {
                        // 待更新
                        btn_update_fw.IsEnabled = true;
                    }
                    else
                    {
                        // 已经更新
                        btn_update_fw.IsEnabled = false;
                    }
                    tbl_msg.Text = msg;
                });
            }
            catch (Exception) { ; /* maybe LegionUI has all released*/}
        }
        /// <summary>
        /// Returns true only when exit-code bit 0 is set and bits 4 to 7 are all clear. Exit code 1
        /// returns true with New_firmware. 33 (bits 0 and 5) returns false with New_firmware. 65
        /// (bits 0 and 6) returns false with KeyboardUnnecessary_Text. 0 returns false with
        /// Latest_version.
        /// </summary>
        public static bool CheckFw_Update(string param, ref string msg)
        {
            try
            {
                const string strexe = @"DeviceUpdate\DeviceVersion.exe";
                // Passing true here sets CreateNoWindow to true.
                Process proc = CreateProcessTasks(strexe, param, true);
                proc.Start();
                // Starts asynchronous reads of the redirected output and error streams. No
                // handlers are attached, so the data is discarded, but the pipes keep draining
                // while WaitForExit blocks.
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                proc.WaitForExit();
                if (GetBitValue(proc.ExitCode, 0))
                {
                    if (GetBitValue(proc.ExitCode, 6) || GetBitValue(proc.ExitCode, 7))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.KeyboardUnnecessary_Text");
                        return false;
                    }
                    else if (GetBitValue(proc.ExitCode, 5))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                        return false;
                    }
                    else if (GetBitValue(proc.ExitCode, 4))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                        return false;
                    }
                    msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                    return true;
                }
                else if (!GetBitValue(proc.ExitCode, 0))
                {
                    msg = Internationalization.FindString("Legion.Firmware.Latest_version");
                    return false;
                }
            }
            catch (Exception) { ; /* sometimes file not found */}
            return false;
        }
        //建立功能实列
        public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
        {
            // Redirecting the standard streams requires UseShellExecute to be false.
            // EnableRaisingEvents lets the Exited event fire.
            return new Process
            {
                StartInfo =
                {
                    FileName = exe_path,
                    Arguments = str_arguments,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = b_create_win,
                },
                EnableRaisingEvents = true,

            };
        }
        // 取低8位中指定位的值
        public static bool GetBitValue(int value, ushort index)
        {
            // Only the low byte of value is examined, and index must be 0 to 7 or the array access
            // throws. For 289 (0x121) the low byte is 0x21, so bits 0 and 5 are true and bit 8
            // cannot be read.
            byte low = (byte)value;
            bool[] bits = new bool[8];
            int mask = 1;
            for (int i = 0; i < 8; i++)
            {
                bits[i] = (low & mask) != 0;
                mask <<= 1;
            }
            return bits[index];
        }

        /// <summary>
        /// Static entry point for code outside the view. DeviceClient.isLight_Change_Syc is
        /// incremented only when the index actually changes, just before the ComboBox selection is
        /// set.
        /// </summary>
        public static void SetLightingEffect(int intIdex)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ComboBox_list.Count == 1)
                {
                    if (ComboBox_list[0].SelectedIndex != intIdex)
                    {
                        DeviceClient.isLight_Change_Syc++;
                        ComboBox_list[0].SelectedIndex = intIdex;
                    }
                }
            });
        }
        /// <summary>
        /// Sets the colour button's Background directly on the registered button, not through the
        /// view model.
        /// </summary>
        public static void SetLightingColor(Color color)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Button_list.Count == 1)
                {
                    Button_list[0].Background = new LightingColor(color);
                }
            });
        }
        /// <summary>
        /// Moving focus to BtnFocus makes a focused trigger or reset box lose focus, which runs its
        /// validation.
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
        /// Clears the box so the user types a fresh value. The old text is kept for restoring or
        /// for comparison on LostFocus.
        /// </summary>
        private void TriggerPoint1_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            mPoint_Old = textBox.Text;
            textBox.Text = "";
        }
        private void TriggerPoint1_LostFocus(object sender, RoutedEventArgs e)
        {
            InputVal_isOK(sender);
        }

        /// <summary>
        /// Enter commits the value by moving focus away, which fires LostFocus and so
        /// InputVal_isOK.
        /// </summary>
        private void TriggerPoint1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (Button_Focus.Count == 1)
                {
                    Button_Focus[0].Focus();
                }
            }
        }
        // 查看输入是否ok
        private void InputVal_isOK(object sender)
        {
            TextBox textBox = sender as TextBox;
            // Converts full-width characters to half-width before the numeric check, so "１.５"
            // becomes "1.5".
            string strttmp = ToDBC(textBox.Text.Trim());
            if (IsNumeric(strttmp))
            {
                double tmpVal = 0.0;
                try
                {
                    // The regex already accepted the string. If conversion throws anyway, tmpVal
                    // stays 0 and is clamped to 0.1 below.
                    tmpVal = Convert.ToDouble(strttmp, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }

                // Clamps to the range 0.1 to 3.8. For example, "-2" and "0" become "0.1", "5"
                // becomes "3.8", and "2.04" is formatted as "2.0".
                if (tmpVal <= 0)
                {
                    tmpVal = 0.1;
                }
                else if (tmpVal > 3.8)
                {
                    tmpVal = 3.8;
                }

                textBox.Text = tmpVal.ToString("f1");

                string strName = textBox.Name;
                // Dispatch is by control name. Any other text box is only reformatted, and a value
                // equal to the text at focus time is not sent.
                if (mPoint_Old != textBox.Text)
                {
                    string str = textBox.Text;
                    if (strName == "TriggerPoint1")
                    {
                        ViewModel.SetTriggerPoint1(str);
                    }
                    else if (strName == "ResetPoint")
                    {
                        ViewModel.SetResetPoint(str);
                    }
                }
            }
            else
            {
                // Non-numeric input restores the old text. This includes an empty box, since
                // GotFocus cleared it.
                textBox.Text = mPoint_Old;
            }
        }
        private string ToDBC(string input)
        {
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // U+3000 ideographic space becomes an ASCII space. Full-width forms U+FF01 to
                // U+FF5E are shifted down by 0xFEE0 onto ASCII 33 to 126, so full-width '１'
                // (65297) becomes '1' (49).
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }
        /// <summary>
        /// Accepts an optional leading minus, digits and an optional fraction with at least one
        /// digit. Strings such as ".5", "1.", "+1" and "1e3" are rejected and fall back to the old
        /// text.
        /// </summary>
        private bool IsNumeric(string value)
        {
            try
            {
                //Use regular expression matching. There will be some small points, but it does not affect.
                return System.Text.RegularExpressions.Regex.IsMatch(value, @"^(-?\d+)(\.\d+)?$");
            }
            catch (System.Exception)
            { }
            return false;
        }
        private void BtnHelp_MouseDown(object sender, RoutedEventArgs e)
        {
            // Modal dialog owned by the main window. It receives the page's own Disposables and
            // the device's model name.
            TriggerPointHelp1Window helpWindow = new TriggerPointHelp1Window(Disposables, this.ViewModel.Device_Path.ModelName);
            helpWindow.Owner = System.Windows.Application.Current.MainWindow;
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// Pressing any key while neither Ctrl key is held drops the current Ctrl-based
        /// multi-selection of key buttons.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ClearAllSelected_Ctrl();
            }
        }
        /// <summary>
        /// Clears the IsCtrlSelected flag on each key-action button view model and empties the
        /// static Ctrl selection list of KeyLayoutButtonView_KB.
        /// </summary>
        private void ClearAllSelected_Ctrl()
        {
            foreach (KeyLayoutButtonViewModel_KB tmp in ViewModel.KeyActionViewModel.KeyLayoutButtonViewModels_KB)
            {
                if (tmp.IsCtrlSelected)
                {
                    tmp.IsCtrlSelected = false;
                }
            }
            KeyLayoutButtonView_KB.buttonCtrl_list.Clear();
        }
    }
}

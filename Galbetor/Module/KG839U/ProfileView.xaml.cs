/*
 * Code-behind for the KG839U profile page. On each activation it binds the view model's layout,
 * key-blocking, keyboard-mode, long-space, trigger-point, lighting and color properties and
 * commands to the controls. It then either collapses the settings grids for a device in bootloader
 * or runs an external version checker to set the firmware-update button and message. It also
 * refills three static control lists, through which static setters called from elsewhere push
 * lighting changes and focus into the current instance. The trigger-point text boxes are validated
 * and clamped on focus loss before the value is sent to the view model.
 */
using Legion.Haller;
using Galbetor.Module.KG839U.Protocol;
using Galbetor.UI;
using Galbetor.UI.KeyLayout;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Galbetor.Module.KG839U
{
    /// <summary>
    /// User Control:ProfileView.xaml
    /// </summary>
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
    {
        /// <summary>
        /// Not bound or disposed here; it is only handed to the trigger-point help window.
        /// </summary>
        private CompositeDisposable Disposables = new CompositeDisposable();
        public ProfileView()
        {
            InitializeComponent();

            // Everything below is redone on every activation, and the bindings are dropped through
            // `disposables` on deactivation.
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                lighting_effect.ItemsSource = Lighting.EffectOptions;

                this.Bind(ViewModel, m => m.LightingLayoutViewModel, v => v.LayoutViewLighting.ViewModel).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.FunctionViewModel, v => v.LayoutViewFunction.ViewModel).DisposeWith(disposables);

                this.Bind(ViewModel, m => m.DisableWin, v => v.CheckBoxWin.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableShiftTab, v => v.CheckBoxShiftTab.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableAltTab, v => v.CheckBoxAltTab.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableAltF4, v => v.CheckBoxAltF4.IsChecked).DisposeWith(disposables);

                this.Bind(ViewModel, m => m.DisableEJ, v => v.CheckBoxEJ.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableChange, v => v.CheckBoxChange.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableNotChange, v => v.CheckBoxNotChange.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableCapsLock, v => v.CheckBoxCapsLock.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableROMA, v => v.CheckBoxROMA.IsChecked).DisposeWith(disposables);

                // Both radio buttons bind to the same KeyBoardMode through converters: RadioNormal
                // stands for 1 and RadioFnMode for 2, so only the radio whose number equals the
                // mode shows as checked.
                this.Bind(ViewModel, vm => vm.KeyBoardMode, v => v.RadioNormal.IsChecked, a => ConvertKeyBoardModeVM2V(1, a), a => ConvertKeyBoardModeV2VM(1, a)).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.KeyBoardMode, v => v.RadioFnMode.IsChecked, a => ConvertKeyBoardModeVM2V(2, a), a => ConvertKeyBoardModeV2VM(2, a)).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.UsbBackLight, v => v.CheckBoxUsbBackLight.IsChecked).DisposeWith(disposables);

                // LongSpace works the same way, with RadioLongSpace standing for 1 and
                // RadioNoChangeLongSpace for 0.
                this.Bind(ViewModel, vm => vm.LongSpace, v => v.RadioLongSpace.IsChecked, a => ConvertLongSpaceModeVM2V(1, a), a => ConvertLongSpaceModeV2VM(1, a)).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.LongSpace, v => v.RadioNoChangeLongSpace.IsChecked, a => ConvertLongSpaceModeVM2V(0, a), a => ConvertLongSpaceModeV2VM(0, a)).DisposeWith(disposables);

                this.Bind(ViewModel, m => m.AntiMalfunction, v => v.CheckBoxAntiMalfunction.IsChecked).DisposeWith(disposables);

                this.Bind(ViewModel, m => m.TriggerPoint1, v => v.TriggerPoint1.Text).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ResetPoint, v => v.ResetPoint.Text).DisposeWith(disposables);

                this.Bind(ViewModel, m => m.LightingEffect, v => v.lighting_effect.SelectedIndex).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityFrequency, v => v.FrequencyPanel.Visibility).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.Frequency, v => v.SliderFreq.Value).DisposeWith(disposables);

                this.BindCommand(ViewModel, m => m.CommandCustomActionClearAll, v => v.ButtonClearAllAction).DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandCustomActionFnClearAll, v => v.ButtonClearAllActionFn).DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandColor, v => v.lighting_color).DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandCustomLightingClearAll, v => v.ButtonClearAllLighting).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityColor, v => v.lighting_color.Visibility).DisposeWith(disposables);
                // Colors cross as brushes: the view gets a new SolidColorBrush, and the reverse
                // direction reads the Color back out of the button's brush.
                this.Bind(ViewModel, m => m.ColorPrimary, v => v.lighting_color.Background, a => ConvertToSolidColorBrush(a), a => ConvertToColor(a)).DisposeWith(disposables);

                this.BindCommand(ViewModel, m => m.CommandColorAlt, v => v.lighting_color_alt).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ColorAlt, v => v.lighting_color_alt.Background, a => ConvertToSolidColorBrush(a), a => ConvertToColor(a)).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityColorAlt, v => v.lighting_color_alt.Visibility).DisposeWith(disposables);

                //加载布局
                this.OneWayBind(ViewModel, m => m.VisibilityLayout, v => v.CustomPanel.Visibility).DisposeWith(disposables);

                // In bootloader mode the page only offers recovery: the margins are zeroed and
                // heights set to 0 so the collapsed grids leave no gap, and the update button is
                // enabled without running the version check.
                if (ViewModel.IsBootloader)
                {
                    //隐藏页面内容
                    Thickness tk = new Thickness(0, 0, 0, 0);
                    Grid_Keyboard.Margin = tk;
                    Grid_GameMode.Margin = tk;
                    Grid_Lighting.Margin = tk;

                    this.Grid_Keyboard.Visibility = Visibility.Collapsed;
                    this.Grid_Keyboard.Height = 0;
                    this.Grid_GameMode.Visibility = Visibility.Collapsed;
                    this.Grid_GameMode.Height = 0;
                    this.Grid_Lighting.Visibility = Visibility.Collapsed;
                    this.Grid_Lighting.Height = 0;

                    //显示更新固件
                    btn_update_fw.IsEnabled = true;
                    txt_FWUpdate.Text = Internationalization.FindString("Legion.FW.UpdateFailed");
                    tbl_msg.Text = Internationalization.FindString("Legion.Bootloader.Recovery");

                }
                else
                {
                    //更新固件状态
                    MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
                    // Removing the handler first keeps repeated activations from attaching it
                    // twice; the disposable below detaches it again on deactivation.
                    MainWindow.Fw_Msg += ViewModel_Fw_Msg;
                    Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);
                    // Runs the external version checker right away, so the button state is correct
                    // before any Fw_Msg event arrives.
                    CheckStatus();
                }

                // These static lists are emptied and refilled each activation so that they hold
                // exactly this view's controls; the static setters further down act only when a
                // list has exactly one entry.
                ComboBox_list.Clear();
                Button_list.Clear();
                Button_Focus.Clear();

                KeyLayoutButtonView_KB.Button_list.Clear();    //用于本地设置和快捷键改变时键盘界面同步原本设置功能键为橙色的边框，如果为空则指代没有绘制按钮
                KeyboardLayoutView_KB.mButtonView_list.Clear();
                KeyLayoutButtonView_FN.Button_Fn_list.Clear();
                KeyboardLayoutView_FN.mButtonView_Fn_list.Clear();
                KeyLayoutButtonView_KB.buttonSelect_list.Clear();   //每次刷新设置键帽也要删除原来的按键容器，以达到可以重绘，否则会导致绘制异常

                ComboBox_list.Add(lighting_effect);             //用于本地设置时界面同步
                Button_list.Add(lighting_color);                //用于本地设置和快捷键改变时边框颜色而同步
                Button_Focus.Add(BtnFocus);                     //只能获得button的获得焦点是因为button可以获得矩形焦点
            }, null);
        }

        #region 键盘模式互斥处理
        /// <summary>
        /// 长按切换,不要获取Ischecked设置的值,长按切换按钮没有写逻辑处理，应该调用设置的逻辑处理
        /// </summary>
        /// <param name="v"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        private bool? ConvertLongSpaceModeVM2V(int v, int a)
        {
            return (v == a);
        }

        /// <summary>
        /// Called when a long-space radio's IsChecked changes. A checked radio returns its own
        /// number as the new LongSpace. An unchecked one returns the current LongSpace unchanged,
        /// so only the radio that became checked sets the value. It also calls ButtonViewHiddenl
        /// with true when RadioNoChangeLongSpace (0) is the one unchecked, and false when
        /// RadioLongSpace (1) is.
        /// </summary>
        private int ConvertLongSpaceModeV2VM(int v, bool? a)
        {

            if (a == true)
            {
                return v;
            }
            else
            {
                ViewModel.ButtonViewHiddenl(v == 0 ? true : false);

                return ViewModel.LongSpace;
            }
        }

        /// <summary>
        /// 修改按键布局
        /// </summary>
        /// <param name="v"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        private bool? ConvertKeyBoardModeVM2V(int v, int a)
        {
            return (v == a);
        }

        /// <summary>
        /// Same pattern as the long-space converter, with the layout swap done on the radio being
        /// unchecked. When RadioNormal (1) loses its check, the Fn mode was picked, so the function
        /// canvas and its clear-all button are shown. When RadioFnMode (2) loses it, the action
        /// canvas and its button are shown. Returning the current KeyBoardMode keeps the unchecked
        /// radio from overwriting the value the checked one set.
        /// </summary>
        private int ConvertKeyBoardModeV2VM(int v, bool? a)
        {
            if (a == true)
            {
                return v;
            }
            else
            {
                if (v != 1)
                {
                    Canvas_ViewAction.Visibility = Visibility.Visible;
                    Canvas_ViewFunction.Visibility = Visibility.Hidden;
                    ButtonClearAllAction.Visibility = Visibility.Visible;
                    ButtonClearAllActionFn.Visibility = Visibility.Hidden;
                }
                else
                {
                    Canvas_ViewAction.Visibility = Visibility.Hidden;
                    Canvas_ViewFunction.Visibility = Visibility.Visible;
                    ButtonClearAllAction.Visibility = Visibility.Hidden;
                    ButtonClearAllActionFn.Visibility = Visibility.Visible;
                }

                return ViewModel.KeyBoardMode;
            }
        }

        #endregion 键盘模式互斥处理

        #region 固件更新=================================================================================================
        private void ViewModel_Fw_Msg()
        {
            CheckStatus();
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            CheckStatus();
        }

        private Color ConvertToColor(Brush b)
        {
            // The brush from the bound Background is expected to be a SolidColorBrush.
            return (b as SolidColorBrush).Color;
        }

        private Brush ConvertToSolidColorBrush(Color c)
        {
            return new SolidColorBrush(c);
        }

        /// <summary>
        /// Starts the firmware updater as a separate process and does not wait for it; any failure
        /// to start is swallowed.
        /// </summary>
        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                // The `extra` argument defaults to "839" and is replaced only when the layout
                // query returns 2. In that case the device path decides between "wirelessonly"
                // (path contains "pid_10c7") and "wiredonly".
                var galbetor_Id = "839";
                if (KG839UExtra.GetKG839UKeyboardLayout(ViewModel.Device_Path)==2)
                {
                    if (ViewModel.Device_Path.DevicePath.Contains("pid_10c7"))
                    {
                        galbetor_Id = "wirelessonly";
                    }
                    else
                    {
                        galbetor_Id = "wiredonly";
                    }
                }

                var devid = string.Format("device={0} device_path={1} extra={2}", "KG839U", ViewModel.Device_Path.DevicePath, galbetor_Id);
                Process proc = new Process();
                ProcessStartInfo psi =
                    new ProcessStartInfo(@"DeviceUpdate\JalnoVia_Fw.exe", devid);
                proc.StartInfo = psi;
                proc.StartInfo.UseShellExecute = true;
                proc.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 检查固件更新状态
        /// </summary>
        public void CheckStatus()
        {
            try
            {
                // Invoke runs the check synchronously on the UI thread, so callers on other
                // threads, such as Fw_Msg handlers, can use this method. The UI is blocked until
                // DeviceVersion.exe exits.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    string msg = "";
                    // The check always passes "wired" as extra, unlike the update launch, which
                    // picks the value from the keyboard layout.
                    if (CheckFw_Update(string.Format("device={0} device_path={1} extra={2}", "KG839U", ViewModel.Device_Path.DevicePath, "wired"), ref msg))
                    {
                        btn_update_fw.IsEnabled = true;
                    }
                    else
                    {
                        btn_update_fw.IsEnabled = false;
                    }
                    tbl_msg.Text = msg;
                });
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// 检查固件更新状态
        /// </summary>
        /// <param name="param"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool CheckFw_Update(string param, ref string msg)
        {
            try
            {
                var proc = CreateProcessTasks(@"DeviceUpdate\DeviceVersion.exe", param, true);
                proc.Start();
                // Output and error are redirected, so starting the asynchronous reads keeps those
                // pipes drained while WaitForExit blocks.
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                proc.WaitForExit();


                if (GetBitValue(proc.ExitCode, 0))//更新
                {

                    if (GetBitValue(proc.ExitCode, 6) ||
                        GetBitValue(proc.ExitCode, 7))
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
                else//已是最新版本
                {
                    // Always true in this branch, because bit 0 was already found clear.
                    if (!GetBitValue(proc.ExitCode, 0))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.Latest_version");

                        return false;
                    }

                }
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// Builds a process that is not started, with all three standard streams redirected. This
        /// requires UseShellExecute to be false. Despite its name, b_create_win is assigned to
        /// CreateNoWindow, so passing true hides the window.
        /// </summary>
        public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
        {
            var proc = new Process()
            {
                StartInfo =
                {
                    FileName = exe_path,
                    Arguments = str_arguments,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = b_create_win
                },
                EnableRaisingEvents = true
            };

            return proc;
        }
        /// <summary>
        /// Only the low 8 bits of value count, and index must be 0 to 7, or the array access
        /// throws. Example: value 33 (binary 0010 0001) gives true for indexes 0 and 5 only.
        /// </summary>
        public static bool GetBitValue(int value, ushort index)
        {
            byte bValue = (byte)value;

            bool[] flags = new bool[8];
            int i = 0;
            int b = 1;
            for (; i < 8; i++)
            {
                flags[i] = ((bValue & b) != 0 ? true : false);
                b <<= 1;
            }
            return flags[index];
        }
        #endregion

        /// <summary>
        /// Shared by every instance. Each activation points these lists at the latest view's
        /// controls: the lighting-effect combo box, the primary color button and the hidden focus
        /// button.
        /// </summary>
        public static List<ComboBox> ComboBox_list = new List<ComboBox>();
        static List<Button> Button_list = new List<Button>();
        static List<Button> Button_Focus = new List<Button>();

        /// <summary>
        /// 快捷设置时同步键盘布局界面和本地设置界面发光方式功能
        /// </summary>
        /// <param name="intIdex"></param>
        public static void SetLightingEffect(int intIdex)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ComboBox_list.Count == 1 && ComboBox_list[0].SelectedIndex != intIdex)
                {
                    DeviceClient.isLight_Change_Syc++;
                    ComboBox_list[0].SelectedIndex = intIdex;
                }
            });
        }

        /// <summary>
        /// 快捷设置时同步键盘布局界面和本地设置界面颜色按钮的背景色
        /// </summary>
        /// <param name="color"></param>
        public static void SetLightingColor(Color color)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ProfileView.Button_list.Count == 1)
                {
                    Button_list[0].Background = new SolidColorBrush(color);
                }
            });
        }

        /// <summary>
        /// Moves keyboard focus to BtnFocus on the UI thread, which takes focus away from whichever
        /// trigger-point box holds it.
        /// </summary>
        public static void SetButtonClick()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ProfileView.Button_Focus.Count == 1)
                {
                    Button_Focus[0].Focus();
                }
            });
        }

        #region 动作触发方式设置=====================================================================================

        /// <summary>
        /// Text of the trigger-point box that last got focus. The trigger-point and reset-point
        /// boxes share this value and these handlers.
        /// </summary>
        private string mPoint_Old = "";

        private void TriggerPoint1_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            mPoint_Old = textBox.Text;
            // The box is emptied for typing. If focus leaves with it still empty, the input fails
            // the numeric check and the old text is put back.
            textBox.Text = "";
        }

        private void TriggerPoint1_LostFocus(object sender, RoutedEventArgs e)
        {
            InputVal_isOK(sender);
        }

        /// <summary>
        /// 按键盘回车键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TriggerPoint1_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits by moving focus to BtnFocus, which fires LostFocus and so runs the
            // validation below.
            if (e.Key == Key.Enter)
            {
                if (Button_Focus.Count == 1)
                {
                    Button_Focus[0].Focus();
                }
            }
        }

        /// <summary>
        /// Validates and clamps a trigger-point or reset-point entry, then forwards it by the box's
        /// Name. Full-width digits are first converted, so "１.５" becomes "1.5". Values at or below
        /// 0 become 0.1 and values above 2.3 become 2.3. The result is shown with one decimal, so
        /// "0" becomes "0.1" and "5" becomes "2.3". The view model is called only when this text
        /// differs from the one saved on focus; rejected input restores the saved text.
        /// </summary>
        private void InputVal_isOK(object sender)
        {
            TextBox textBox = sender as TextBox;

            string val = ToDBC(textBox.Text.Trim());

            if (IsNumeric(val))
            {
                double val1 = 0;
                try
                {
                    val1 = Convert.ToDouble(val, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }

                if (val1 <= 0)
                {
                    val1 = (double)0.1;
                }
                else if (val1 > (double)2.3)
                {
                    val1 = (double)2.3;
                }
                textBox.Text = val1.ToString("f1");

                string name_id = textBox.Name;

                if (mPoint_Old != textBox.Text)
                {

                    string value = textBox.Text;
                    switch (name_id)
                    {
                        case ("TriggerPoint1"): ViewModel.SetTriggerPoint1(value); break;
                        case ("ResetPoint"): ViewModel.SetResetPoint(value); break;
                    }
                }
            }
            else
            {
                textBox.Text = mPoint_Old;
            }
        }

        /// <summary>
        /// 全角转半角:
        /// </summary>
        /// <param name="input">任意字符串</param>
        /// <returns>半角字符串</returns>
        private string ToDBC(string input)
        {
            // Full-width forms U+FF01–U+FF5E map to ASCII by subtracting 65248. For example, '１'
            // (65297) becomes '1' (49). The ideographic space (12288) becomes an ordinary space.
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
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
        /// 判断是否为数字
        /// </summary>
        /// <param name="value">字符串</param>
        /// <returns></returns>
        private bool IsNumeric(string value)
        {
            try
            {
                // Accepts an optional minus sign, digits, and an optional fraction with digits on
                // both sides of the dot. So "1.5" and "-2" pass, while ".5", "1." and "1e2" are
                // rejected.
                return Regex.IsMatch(value, @"^(-?\d+)(\.\d+)?$");
            }
            catch (Exception)
            {
                return false;
            }

        }

        #endregion

        #region 帮助信息

        private void BtnHelp_MouseDown(object sender, RoutedEventArgs e)
        {
            // Opens the trigger-point help as a modal dialog owned by the main window, passing the
            // device's model name.
            var triggerWindow = new TriggerPointHelp1Window(Disposables, ViewModel.Device_Path.ModelName) { Owner = System.Windows.Application.Current.MainWindow };
            triggerWindow.ShowDialog();
        }
        #endregion 帮助信息
    }
}

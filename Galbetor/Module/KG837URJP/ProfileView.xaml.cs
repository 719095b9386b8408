/*
 * Code-behind for a keyboard profile page that binds the view model's lighting, key-layout,
 * key-disable, mode and trigger-point settings to controls each time the view is activated. On
 * activation it either shows a bootloader recovery state or subscribes to firmware messages and
 * checks for updates. The check runs an external version tool, decodes bits of its exit code into
 * a message, and enables or disables the update button, which launches a separate updater. Static
 * lists hold the current instance's effect combo box, colour button and focus button, so static
 * setters can push changes into the UI through the dispatcher. Trigger and reset point boxes are
 * validated on focus loss, clamped to 0.1–3.8 and sent to the view model only when their text
 * changed.
 */
using Galbetor.UI;
using Galbetor.UI.KeyLayout;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Galbetor.Module.KG837URJP
{
using Legion.Haller;

/// <summary>
/// ProfileView.xaml 的交互逻辑
/// </summary>
public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
{
    /// <summary>
    /// Lgihint Combobox
    /// </summary>
    public static List<ComboBox> ComboBox_list = new List<ComboBox>();

    /// <summary>
    /// Lgihint Color
    /// </summary>
    private static List<Button> Button_list = new List<Button>();
    /// <summary>
    /// Holds the button that receives focus from SetButtonClick and from the Return key in the
    /// point boxes; moving focus there makes the point box lose focus, which runs its validation.
    /// </summary>
    private static List<Button> Button_Focus = new List<Button>();

    /// <summary>
    /// All bindings, subscriptions and static-list registrations are made inside WhenActivated, so
    /// they are rebuilt on each activation and the bindings and the firmware-message handler are
    /// released when the view deactivates.
    /// </summary>
    public ProfileView()
    {
        InitializeComponent();

        // The disposables collection is the scope for every binding below; anything added with
        // DisposeWith is undone on deactivation.
        this.WhenActivated(disposables =>
        {

            // 亮灯列表的绑定
            this.lighting_effect.ItemsSource = Protocol.Lighting.EffectOptions;
            // 亮灯布局
            this.Bind(ViewModel, v => v.LightingLayoutViewModel, view => view.LayoutViewLighting.ViewModel).DisposeWith(disposables);
            // 动作
            this.Bind(ViewModel, v => v.KeyActionViewModel, view => view.LayoutViewAction.ViewModel).DisposeWith(disposables);
            // 功能
            this.Bind(ViewModel, v => v.FunctionViewModel, view => view.LayoutViewFunction.ViewModel).DisposeWith(disposables);
            // 关闭键盘Win键
            this.Bind(ViewModel, v => v.DisableWin, view => view.CheckBoxWin.IsChecked).DisposeWith(disposables);
            // 关闭键盘Shift_Tab键
            this.Bind(ViewModel, v => v.DisableShiftTab, view => view.CheckBoxShiftTab.IsChecked).DisposeWith(disposables);
            // 关闭键盘Alt_Tab键
            this.Bind(ViewModel, v => v.DisableAltTab, view => view.CheckBoxAltTab.IsChecked).DisposeWith(disposables);
            // 关闭键盘Alt_F4键
            this.Bind(ViewModel, v => v.DisableAltF4, view => view.CheckBoxAltF4.IsChecked).DisposeWith(disposables);
            // 关闭键盘EJ键
            this.Bind(ViewModel, v => v.DisableEJ, view => view.CheckBoxEJ.IsChecked).DisposeWith(disposables);
            // 关闭键盘换字键
            this.Bind(ViewModel, v => v.DisableChange, view => view.CheckBoxChange.IsChecked).DisposeWith(disposables);
            // 关闭键盘无换字键
            this.Bind(ViewModel, v => v.DisableNotChange, view => view.CheckBoxNotChange.IsChecked).DisposeWith(disposables);
            // 关闭键盘CapsLock键
            this.Bind(ViewModel, v => v.DisableCapsLock, view => view.CheckBoxCapsLock.IsChecked).DisposeWith(disposables);
            // 关闭键盘ローマ字键
            this.Bind(ViewModel, v => v.DisableROMA, view => view.CheckBoxROMA.IsChecked).DisposeWith(disposables);
            // 键盘模式切换
            this.Bind(ViewModel, m => m.KeyBoardMode, v => v.RadioNormal.IsChecked
                                                        , e => ConvertKeyBoardModeVM2V(1, e), e => ConvertKeyBoardModeV2VM(1, e)).DisposeWith(disposables);
            // Both radios bind to the same KeyBoardMode: RadioNormal stands for value 1 and
            // RadioFnMode for value 2. For example, KeyBoardMode 2 makes the converters report
            // false for RadioNormal and true for RadioFnMode.
            this.Bind(ViewModel, m => m.KeyBoardMode, v => v.RadioFnMode.IsChecked
                                                        , e => ConvertKeyBoardModeVM2V(2, e), e => ConvertKeyBoardModeV2VM(2, e)).DisposeWith(disposables);
            // USB背光
            this.Bind(ViewModel, v => v.UsbBackLight, view => view.CheckBoxUsbBackLight.IsChecked).DisposeWith(disposables);
            //入力反映速度
            this.Bind(ViewModel, m => m.LongSpace, v => v.RadioLongSpace.IsChecked
                                                        , e => ConvertLongSpaceModeVM2V(1, e), e => ConvertLongSpaceModeV2VM(1, e)).DisposeWith(disposables);
            // RadioLongSpace stands for LongSpace value 1 and RadioNoChangeLongSpace for value 0,
            // the same pairing pattern as the keyboard-mode radios.
            this.Bind(ViewModel, m => m.LongSpace, v => v.RadioNoChangeLongSpace.IsChecked
                                                        , e => ConvertLongSpaceModeVM2V(0, e), e => ConvertLongSpaceModeV2VM(0, e)).DisposeWith(disposables);
            // 防止触控防止切换
            this.Bind(ViewModel, v => v.AntiMalfunction, view => view.CheckBoxAntiMalfunction.IsChecked).DisposeWith(disposables);
            // The point text boxes are bound here, but edits reach the view model through
            // SetTriggerPoint1 or SetResetPoint after InputVal_isOK has checked and clamped them.
            this.Bind(ViewModel, v => v.TriggerPoint1, view => view.TriggerPoint1.Text).DisposeWith(disposables);
            this.Bind(ViewModel, v => v.ResetPoint, view => view.ResetPoint.Text).DisposeWith(disposables);

            // 亮灯特效
            this.Bind(ViewModel, v => v.LightingEffect, view => view.lighting_effect.SelectedIndex).DisposeWith(disposables);
            // 频率
            this.OneWayBind(ViewModel, v => v.VisibilityFrequency, view => view.FrequencyPanel.Visibility).DisposeWith(disposables);
            this.Bind(ViewModel, v => v.Frequency, view => view.SliderFreq.Value).DisposeWith(disposables);
            // Action全部清除
            this.BindCommand(ViewModel, v => v.CommandCustomActionClearAll, view => view.ButtonClearAllAction).DisposeWith(disposables);
            // Function全部清除
            this.BindCommand(ViewModel, v => v.CommandCustomActionFnClearAll, view => view.ButtonClearAllActionFn).DisposeWith(disposables);
            // Color
            this.BindCommand(ViewModel, v => v.CommandColor, view => view.lighting_color).DisposeWith(disposables);
            // The primary colour button runs CommandColor when clicked, while its Background is
            // two-way bound to ColorPrimary below.
            this.BindCommand(ViewModel, v => v.CommandCustomLightingClearAll, view => view.ButtonClearAllLighting).DisposeWith(disposables);
            this.OneWayBind(ViewModel, v => v.VisibilityColor, view => view.lighting_color.Visibility).DisposeWith(disposables);
            // Background and ColorPrimary are converted both ways through a SolidColorBrush, so
            // when SetLightingColor assigns a new brush, its colour also flows back into
            // ColorPrimary.
            this.Bind(ViewModel, v => v.ColorPrimary, view => view.lighting_color.Background,
                ConvertToSolidColorBrush, ConvertToColor).DisposeWith(disposables);

            // Color Alt
            this.BindCommand(ViewModel, v => v.CommandColorAlt, view => view.lighting_color_alt).DisposeWith(disposables);
            this.Bind(ViewModel, v => v.ColorAlt, view => view.lighting_color_alt.Background,
                ConvertToSolidColorBrush, ConvertToColor).DisposeWith(disposables);
            // 某些常见特效如不支持IsAlt...
            this.OneWayBind(ViewModel, v => v.VisibilityColorAlt, view => view.lighting_color_alt.Visibility).DisposeWith(disposables);
            // Layout
            this.OneWayBind(ViewModel, v => v.VisibilityLayout, view => view.CustomPanel.Visibility).DisposeWith(disposables);
                // In bootloader state the three settings grids are hidden and their heights and
                // margins set to zero; Hidden alone would still reserve their layout space, so
                // this collapses the page to the firmware update area.
                if (this.ViewModel.IsBootloader)
                {
                    Thickness mThickness = new Thickness(0, 0, 0, 0);
                    this.Grid_Keyboard.Margin = mThickness;
                    this.Grid_GameMode.Margin = mThickness;
                    this.Grid_Lighting.Margin = mThickness;
                    // 本体FW更新
                    this.Grid_Keyboard.Visibility = Visibility.Hidden;
                    this.Grid_Keyboard.Height = 0.0;

                    this.Grid_GameMode.Visibility = Visibility.Hidden;
                    this.Grid_GameMode.Height = 0.0;

                    this.Grid_Lighting.Visibility = Visibility.Hidden;
                    this.Grid_Lighting.Height = 0.0;

                    // The update button is enabled outright here, without the CheckStatus version
                    // check, so recovery can be started from bootloader state.
                    this.btn_update_fw.IsEnabled = true;

                    this.txt_FWUpdate.Text = Internationalization.FindString("Legion.FW.UpdateFailed");
                    this.tbl_msg.Text = Internationalization.FindString("Legion.Bootloader.Recovery");
                    
                }
                else
                {
                    // Removing the handler before adding it keeps repeated activations from
                    // subscribing twice. Removal works with a new delegate instance because
                    // delegates compare equal by target and method.
                    MainWindow.Fw_Msg -= new MainWindow.Fw_Msg_Event(ViewModel_Fw_Msg);
                    MainWindow.Fw_Msg += new MainWindow.Fw_Msg_Event(ViewModel_Fw_Msg);
                    // Unsubscribes from Fw_Msg when the view deactivates, so the static event no
                    // longer calls into this view.
                    Disposable.Create(() => MainWindow.Fw_Msg -= new MainWindow.Fw_Msg_Event(ViewModel_Fw_Msg)).DisposeWith(disposables);
                    // Runs the firmware version check once on activation; later checks follow each
                    // Fw_Msg event.
                    CheckStatus();
                }
                // Focus
                ComboBox_list.Clear();
                // The static lists are emptied before this instance registers its controls, so
                // each holds at most the controls of the most recently activated view. The static
                // setters act only when a list has exactly one entry.
                Button_list.Clear();
                Button_Focus.Clear();
            // The static button lists of the key layout views are also emptied here, on each
            // activation of this page.
            KeyLayoutButtonView_KB.Button_list.Clear();
            KeyboardLayoutView_KB.mButtonView_list.Clear();

            KeyLayoutButtonView_FN.Button_Fn_list.Clear();
            KeyboardLayoutView_FN.mButtonView_Fn_list.Clear();

            KeyLayoutButtonView_KB.buttonSelect_list.Clear();

                ComboBox_list.Add(lighting_effect);
                Button_list.Add(lighting_color);
                Button_Focus.Add(BtnFocus);
        });

    }

    /// <summary>
    /// 长入力反映速度的数据类转换ViewModel -> View
    /// </summary>
    /// <param name="v">View端传的true的值</param>
    /// <param name="a">ViewModel端的真正的值</param>
    /// <returns></returns>
    private bool? ConvertLongSpaceModeVM2V(int v, int a)
    {
        // Returns true only when this radio's value equals the view model value; for example,
        // LongSpace 0 checks RadioNoChangeLongSpace and unchecks RadioLongSpace.
        return v == a ? true : false;
    }

    /// <summary>
    /// 长入力反映速度の数据类转换ViewModel <- View
    /// </summary>
    /// <remarks>
    /// 隐藏实际未被选中的组件
    /// </remarks>
    /// <param name="v">View端传的true的值</param>
    /// <param name="a">bool?绑定传过来的值，内部不做处理，因为两个bool是互斥的</param>
    /// <returns></returns>
    private int ConvertLongSpaceModeV2VM(int v, bool? a)
    {
        // A checked radio writes its own value. An unchecked one leaves LongSpace unchanged, so
        // only the radio that becomes checked changes the mode.
        if (a == true)
        {
            return v;
        }
        // Passes true when the radio turning off is RadioNoChangeLongSpace (value 0) and false
        // when it is RadioLongSpace.
        ViewModel.ButtonViewHiddenl(v == 0);
        return ViewModel.LongSpace;
    }

    /// <summary>
    /// 键盘模式的数据类转换ViewModel -> View
    /// </summary>
    /// <param name="v">View端传的true的值</param>
    /// <param name="a">ViewModel端的真正的值</param>
    /// <returns></returns>
    private bool? ConvertKeyBoardModeVM2V(int v, int a)
    {
        // Same mapping as for LongSpace: for example, KeyBoardMode 1 checks RadioNormal and
        // unchecks RadioFnMode.
        return v == a ? true : false;
    }

    /// <summary>
    /// 键盘模式的数据类转换ViewModel <- View
    /// </summary>
    /// <remarks>
    /// 隐藏实际未被选中的组件
    /// </remarks>
    /// <param name="v">View端传的true的值</param>
    /// <param name="a">bool?绑定传过来的值，内部不做处理，因为两个bool是互斥的</param>
    /// <returns></returns>
    private int ConvertKeyBoardModeV2VM(int v, bool? a)
    {
        // An unchecked radio returns the current KeyBoardMode unchanged. Visibility follows
        // the mode being switched to, the one that v (the radio turning off) is not: 1 shows the
        // action layout and its clear button, and any other value shows the function layout.
        if (a == true)
        {
            return v;
        }
        this.Canvas_ViewAction.Visibility = v != 1 ? Visibility.Visible : Visibility.Hidden;
        this.Canvas_ViewFunction.Visibility = v != 1 ? Visibility.Hidden : Visibility.Visible;

        this.ButtonClearAllAction.Visibility = v != 1 ? Visibility.Visible : Visibility.Hidden;
        this.ButtonClearAllActionFn.Visibility = v != 1 ? Visibility.Hidden : Visibility.Visible;

        return ViewModel.KeyBoardMode;
    }

    /// <summary>
    /// Handler for MainWindow.Fw_Msg; it runs the version check again so the button and message
    /// follow the latest firmware state.
    /// </summary>
    private void ViewModel_Fw_Msg()
    {
        CheckStatus();
    }
    
    /// <summary>
    /// Runs the same firmware check on each tick of whatever timer it is attached to.
    /// </summary>
    private void Timer_Tick(object sender, EventArgs e)
    {
        CheckStatus();
    }

    /// <summary>
    /// 转换到Colore後
    /// </summary>
    /// <param name="b"></param>
    /// <returns></returns>
    private Color ConvertToColor(Brush b)
    {
        // Reads the colour back from a Background brush for the two-way colour bindings.
        return (b as SolidColorBrush).Color;
    }

    /// <summary>
    /// 调色盘色彩转换
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    private Brush ConvertToSolidColorBrush(Color c)
    {
        // Wraps a view model colour in a new brush for a button Background.
        return new SolidColorBrush(c);
    }

    /// <summary>
    /// 固件更新
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Update_fw_Click(object sender, RoutedEventArgs e)
    {
        try
        {   
            // The extra argument is "837" unless the layout query returns 2. In that case a device
            // path containing "pid_10c2" selects "wirelessonly", and any other path selects
            // "wiredonly".
            string mExtra = "837";
            if (KG837URJPExtra.GetKG837URJPKeyboardLayout(ViewModel.Device_Path) == 2)
            {
                if (ViewModel.Device_Path.DevicePath.Contains("pid_10c2"))
                {
                    mExtra = "wirelessonly";
                }else
                {
                    mExtra = "wiredonly";
                }
            }
            // For example, with extra "837" the arguments read "device=KG837URJP
            // device_path=<path> extra=837".
            string mUpdatePara = string.Format("device={0} device_path={1} extra={2}",
                                        "KG837URJP", ViewModel.Device_Path.DevicePath, mExtra);
            Process mProcess = new Process();
            ProcessStartInfo mProcessStartInfo = new ProcessStartInfo("DeviceUpdate\\JalnoVia_Fw.exe", mUpdatePara);
            mProcess.StartInfo = mProcessStartInfo;
            // With shell execute the updater runs as its own application and no output is
            // redirected. The click returns at once without waiting, and any start failure is
            // caught and ignored.
            mProcess.StartInfo.UseShellExecute = true;
            mProcess.Start();

        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// CheckFwStatus
    /// </summary>
    public void CheckStatus()
    {
        try
        {
            // Invoke runs synchronously on the UI thread, so this method can be called from the
            // Fw_Msg event or any other thread. The UI thread waits inside it until the version
            // tool has exited.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                //固件更新
                String mMsg = "";
                // The version check always passes extra "wired", whatever value Update_fw_Click
                // would choose for the update itself.
                if (CheckFw_Update(String.Format("device={0} device_path={1} extra={2}", "KG837URJP", ViewModel.Device_Path.DevicePath, "wired"), ref mMsg) == true)
                {
                    this.btn_update_fw.IsEnabled = true;
                }
                else
                {
                    this.btn_update_fw.IsEnabled = false;
                }

                // If CheckFw_Update threw before setting a message, mMsg is still empty and the
                // text block is cleared.
                this.tbl_msg.Text = mMsg;
                
            }));

        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    ///  Call to DeviceVersion.exe
    /// </summary>
    /// <param name="param">Parameter to be specified when running DeviceVersion.exe </param>
    /// <param name="msg">String to display on screen</param>
    /// <returns></returns>
    public static bool CheckFw_Update(String param, ref String msg)
    {
        try
        {
            // The tool is created with output redirected and no window, because true is passed for
            // CreateNoWindow.
            Process mExe = CreateProcessTasks(@"DeviceUpdate\DeviceVersion.exe", param, true);
            mExe.Start();
            // Starting asynchronous reads drains the redirected stdout and stderr while the code
            // waits. No handlers are attached, so the output is discarded.
            mExe.BeginOutputReadLine();
            mExe.BeginErrorReadLine();
            mExe.WaitForExit();

            // Only the low byte of the exit code is tested. With bit 0 set, the checks run in
            // order: bit 6 or 7, then bit 5, then bit 4, each returning false. Only when none of
            // them is set does the method return true.
            if (GetBitValue(mExe.ExitCode, 0))
            {
                    // Example: exit code 0x41 (bits 0 and 6) gives the not-required message and
                    // false; 0x21 gives the new-firmware message but false; 0x01 gives the same
                    // message and true.
                    if (GetBitValue(mExe.ExitCode, 6) || GetBitValue(mExe.ExitCode, 7))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.KeyboardUnnecessary_Text"); // Keyboard firmware is not required because connected the wireless receiver.
                        return false;
                    }

                    if (GetBitValue(mExe.ExitCode, 5))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.New_firmware"); // New Firmware
                        return false;
                    }

                    if (GetBitValue(mExe.ExitCode, 4))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.New_firmware"); // New Firmware
                        return false;
                    }

                    msg = Internationalization.FindString("Legion.Firmware.New_firmware"); // New Firmware
                    return true;
            }
            else
            {
                // This test is always true in the else branch, so a clear bit 0 (for example exit
                // code 0 or 256) returns false with the latest-version message.
                if (!GetBitValue(mExe.ExitCode, 0))
                {
                    msg = Internationalization.FindString("Legion.Firmware.Latest_version"); // Firmware is latest version.
                    return false;
                }

            }
        }
        catch (Exception)
        {

        }

        // Reached only when an exception was thrown. msg then keeps the value the caller passed
        // in.
        return false;
    }

    /// <summary>
    /// CreateProcessTasks
    /// </summary>
        /// <param name="exe_path">CreateProcessTasks</param>
        /// <param name="str_arguments">CreateProcessTasks</param>
        /// <param name="b_create_win">false</param>
        public static Process CreateProcessTasks(string exe_path
            , string str_arguments, bool b_create_win = false)
    {
        // Builds the process without starting it, so the caller must call Start and, because
        // stdout and stderr are redirected, should read or drain them.
        Process p = new Process();
        p.StartInfo.FileName = exe_path;
        p.StartInfo.Arguments = str_arguments;
        // Shell execute must be off for any of the standard streams to be redirected.
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardInput = true;//Allow Receive Information
        p.StartInfo.RedirectStandardOutput = true;//Allow Return Information
        p.StartInfo.RedirectStandardError = true;//Allow Return Error Information
        p.StartInfo.CreateNoWindow = b_create_win; //false:NonHide true:Hide

        p.EnableRaisingEvents = true; // This is required if you want to use the Exit event

        return p;
    }

    /// <summary>
    /// GetBitValue
    /// </summary>
    /// <param name="value"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public static bool GetBitValue(int value, ushort index)
    {
        // Only the low 8 bits of value are kept, so index must be 0–7; a larger index throws
        // IndexOutOfRangeException. Example: value 0x21 gives true for index 0 and 5 only.
        byte By = (byte)value;
        bool[] bits = new bool[8];
        for (int n = 0, m = 1; n < 8; n++)
        {
            bits[n] = (By & m) == 0 ? false : true;
            m <<= 1;
        }

        return bits[index];
    }

    /// <summary>
    /// 设置LightingEffect
    /// </summary>
    /// <param name="intIdex">index</param>
    public static void SetLightingEffect(int intIdex)
    {

        // Runs on the UI thread so it can be called from non-UI threads. It does nothing unless
        // exactly one view has registered its combo box.
        Application.Current.Dispatcher.Invoke((Action)(() =>
        {
            if (ComboBox_list.Count == 1)
            {

                if (ComboBox_list[0].SelectedIndex !=intIdex)
                {
                    // The sync counter is raised only when the index really changes, just before
                    // the assignment that changes the selection and, through the binding,
                    // LightingEffect.
                    DeviceClient.isLight_Change_Syc++;
                    ComboBox_list[0].SelectedIndex = intIdex;
                }
            }
        }));
    }

    /// <summary>
    /// 设置Lighting
    /// </summary>
    /// <param name="color"></param>
    public static void SetLightingColor(Color color)
    {
        Application.Current.Dispatcher.Invoke((Action)(() =>
        {
            if (Button_list.Count == 1)
            {
                // Through the two-way Background binding, the new brush also updates ColorPrimary
                // in the view model.
                Button_list[0].Background = new SolidColorBrush(color); ;
            }

        }));
    }

    /// <summary>
    /// 设置ButtonClick
    /// </summary>
    public static void SetButtonClick()
    {
        Application.Current.Dispatcher.Invoke((Action)(() =>
        {
            if (Button_Focus.Count == 1)
            {
                // Moving focus to this button takes it away from a point text box, which runs that
                // box's LostFocus validation.
                Button_Focus[0].Focus();
            }

        }));
    }

    /// <summary>
    /// Text a point box held when it gained focus. One field serves both boxes, which works because
    /// only one of them has focus at a time.
    /// </summary>
    private string mPoint_Old = "";
    /// <summary>
    /// Passed to the help window each time it is opened.
    /// </summary>
    private CompositeDisposable Disposables = new CompositeDisposable();

    /// <summary>
    /// 取得Focus
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TriggerPoint1_GotFocus(object sender, RoutedEventArgs e)
    {
        TextBox mTextBox = sender as TextBox;
        // The old value is saved before the box is cleared, so invalid input can be rolled back
        // and an unchanged value is not sent again.
        mPoint_Old = mTextBox.Text;
        mTextBox.Text = "";
    }

    /// <summary>
    /// 丟失Focus
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TriggerPoint1_LostFocus(object sender, RoutedEventArgs e)
    {
        InputVal_isOK(sender);
    }

    /// <summary>
    /// TriggerPoint1_KeyDown
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TriggerPoint1_KeyDown(object sender, KeyEventArgs e)
    {
        // Return commits the entry by moving focus away, which triggers TriggerPoint1_LostFocus.
        if (e.Key== Key.Return)
        {

            if (Button_Focus.Count == 1)
            {
                Button_Focus[0].Focus();
            }
        }

    }

    /// <summary>
    /// InputVal_isOK
    /// </summary>
    /// <param name="sender"></param>
    private void InputVal_isOK(object sender)
    {
        TextBox mTextBox = sender as TextBox;
        // Full-width digits and signs are converted first, so "２．５" is parsed as "2.5".
        String mInput = ToDBC(mTextBox.Text.Trim());

        if (IsNumeric(mInput) == true)
        {
            double mPoint = 0.0;
            try
            {
                // Invariant culture makes the dot the decimal separator regardless of system
                // locale, matching the regex in IsNumeric.
                mPoint = Convert.ToDouble(mInput, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }

            // Values are clamped to 0.1–3.8: "-1" and "0" become 0.1, and "5" becomes 3.8.
            if (mPoint <= 0.0)
            {
                mPoint = 0.1;
               
            }
            else if (mPoint > 3.8)
            {
                mPoint = 3.8;
            }

            mTextBox.Text = mPoint.ToString("f1");
            string mName = mTextBox.Name;

            // The view model is only called when the formatted text differs from the text held
            // before focus. For example, re-entering "2.0" over "2.0" sends nothing.
            if (mPoint_Old != mTextBox.Text)
            {
                string mNewValue = mTextBox.Text;
                // Dispatching by the box's Name lets the same focus handlers serve both the
                // TriggerPoint1 and ResetPoint boxes.
                switch (mName)
                {
                    case "TriggerPoint1":
                        ViewModel.SetTriggerPoint1(mNewValue);
                    break;
                   case "ResetPoint":
                        ViewModel.SetResetPoint(mNewValue);
                   break;
                }
            }

        }
        else
        {
            // Input that fails the pattern, including an empty box, restores the saved text and
            // sends nothing.
            mTextBox.Text = mPoint_Old;
        }
    }

    /// <summary>
    /// ToDBC
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    private string ToDBC(string input)
    {
        char[] c = input.ToCharArray();

        for (int i = 0; i < c.Length; i++)
        {
            // 12288 is the ideographic space U+3000, which becomes an ordinary space.
            if (c[i] == 12288)
            {
                c[i] = (char)32;
                continue;
            }

            // 65281–65374 is the full-width ASCII range U+FF01–U+FF5E; subtracting 65248 maps each
            // to its ASCII form, for example '２' (65298) to '2' (50).
            if (c[i] > 65280 && c[i] < 65375)
            {
                c[i] = (char)(c[i] - 65248);
            }
        }

        return new string(c);
    }


    private bool IsNumeric(string value)
    {
        try
        {
            // Accepts an optional minus, digits, and an optional dot followed by digits: "1.5" and
            // "-2" match, while ".5", "1." and "1e3" do not.
            return System.Text.RegularExpressions.Regex.IsMatch(value, @"^(-?\d+)(\.\d+)?$");
        }
        catch (Exception)
        {
        }

        return false;
    }

    /// <summary>
    /// BtnHelp_MouseDown
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnHelp_MouseDown(object sender, RoutedEventArgs e)
    {
        // Opens a modal help window owned by the main window, passing the shared disposables and
        // the device's model name; the click waits until the window closes.
        TriggerPointHelp1Window mTriggerPointHelp1Window = new TriggerPointHelp1Window(Disposables, ViewModel.Device_Path.ModelName);
        mTriggerPointHelp1Window.Owner = Application.Current.MainWindow;
        mTriggerPointHelp1Window.ShowDialog();
    }
}
}

/*
 * Code-behind for a keyboard profile page. On activation it binds the page's checkboxes, radio
 * buttons, trigger-point text boxes, lighting controls and layout sub-views to ProfileViewModel.
 * It then either switches the page into a firmware-recovery layout or subscribes to firmware
 * messages and checks the firmware state. Firmware checks run DeviceVersion.exe and decode its
 * exit-code bits; the update button launches a separate updater. Static lists keep the most
 * recently activated view's effect combo box, colour button and focus button, so static setters
 * can push lighting changes and focus moves onto the UI thread. Trigger and reset point boxes are
 * validated, clamped to 0.1–2.3 and sent to the view model on focus loss.
 */
using JetBrains.Annotations;
using Legion.Haller;
using Galbetor.Module.KG839US.Protocol;
using Galbetor.UI;
using Galbetor.UI.KeyLayout;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Galbetor.Module.KG839US
{
    /// <summary>
    /// ProfileView.xaml 的互動邏輯
    /// </summary>
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
    {
        /// <summary>
        /// Text the trigger or reset box held when it last gained focus. InputVal_isOK uses it to
        /// skip unchanged values and to restore rejected input.
        /// </summary>
        private string mPoint_Old = "";
        /// <summary>
        /// Handed to each help window opened by BtnHelp_MouseDown.
        /// </summary>
        private readonly CompositeDisposable Disposables = new CompositeDisposable();
        public ProfileView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // The effect options are assigned before the SelectedIndex binding below, so the
                // bound LightingEffect index refers to a populated list.
                lighting_effect.ItemsSource = Lighting.EffectOptions;

                this.Bind(ViewModel, m => m.LightingLayoutViewModel, v => v.LayoutViewLighting.ViewModel)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.FunctionViewModel, v => v.LayoutViewFunction.ViewModel)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableWin, v => v.CheckBoxWin.IsChecked)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableShiftTab, v => v.CheckBoxShiftTab.IsChecked)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableAltTab, v => v.CheckBoxAltTab.IsChecked)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableAltF4, v => v.CheckBoxAltF4.IsChecked)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableEJ, v => v.CheckBoxEJ.IsChecked)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableChange, v => v.CheckBoxChange.IsChecked)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableNotChange, v => v.CheckBoxNotChange.IsChecked)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableCapsLock, v => v.CheckBoxCapsLock.IsChecked)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableROMA, v => v.CheckBoxROMA.IsChecked)
                .DisposeWith(disposables);
                // RadioNormal and RadioFnMode share KeyBoardMode and stand for values 1 and 2.
                // Each radio is checked when the mode equals its value. Checking one writes that
                // value, and unchecking the other leaves the mode unchanged while switching the
                // layout panels.
                this.Bind(ViewModel, m => m.KeyBoardMode, v => v.RadioNormal.IsChecked, a => ConvertKeyBoardModeVM2V(1, a), a => ConvertKeyBoardModeV2VM(1, a))
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.KeyBoardMode, v => v.RadioFnMode.IsChecked, a => ConvertKeyBoardModeVM2V(2, a), a => ConvertKeyBoardModeV2VM(2, a))
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.UsbBackLight, v => v.CheckBoxUsbBackLight.IsChecked)
                .DisposeWith(disposables);
                // RadioLongSpace and RadioNoChangeLongSpace share LongSpace and stand for values 1
                // and 0, using the same pattern as the keyboard-mode radios.
                this.Bind(ViewModel, m => m.LongSpace, v => v.RadioLongSpace.IsChecked, a => ConvertLongSpaceModeVM2V(1, a), a => ConvertLongSpaceModeV2VM(1, a))
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.LongSpace, v => v.RadioNoChangeLongSpace.IsChecked, a => ConvertLongSpaceModeVM2V(0, a), a => ConvertLongSpaceModeV2VM(0, a))
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.AntiMalfunction, v => v.CheckBoxAntiMalfunction.IsChecked)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.TriggerPoint1, v => v.TriggerPoint1.Text)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ResetPoint, v => v.ResetPoint.Text)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.LightingEffect, v => v.lighting_effect.SelectedIndex)
                .DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityFrequency, v => v.FrequencyPanel.Visibility)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.Frequency, v => v.SliderFreq.Value)
                .DisposeWith(disposables);
                this.BindCommand(this.ViewModel, m => m.CommandCustomActionClearAll, v => v.ButtonClearAllAction)
                .DisposeWith(disposables);
                this.BindCommand(this.ViewModel, m => m.CommandCustomActionFnClearAll, v => v.ButtonClearAllActionFn)
                .DisposeWith(disposables);
                this.BindCommand(this.ViewModel, m => m.CommandColor, v => v.lighting_color)
                .DisposeWith(disposables);
                this.BindCommand(this.ViewModel, m => m.CommandCustomLightingClearAll, v => v.ButtonClearAllLighting)
                .DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityColor, v => v.lighting_color.Visibility)
                .DisposeWith(disposables);
                // Colours travel as a SolidColorBrush on the button background. ConvertToColor
                // reads it back, which relies on the background being the brush
                // ConvertToSolidColorBrush created.
                this.Bind(ViewModel, m => m.ColorPrimary, v => v.lighting_color.Background, ConvertToSolidColorBrush, ConvertToColor)
                .DisposeWith(disposables);

                this.BindCommand(this.ViewModel, m => m.CommandColorAlt, v => v.lighting_color_alt)
                .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ColorAlt, v => v.lighting_color_alt.Background, ConvertToSolidColorBrush, ConvertToColor)
                .DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityColorAlt, v => v.lighting_color_alt.Visibility)
                .DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityLayout, v => v.CustomPanel.Visibility)
                .DisposeWith(disposables);

                // In bootloader mode the keyboard, game-mode and lighting grids are collapsed to
                // zero height and margin. The update button is enabled unconditionally, and the
                // recovery text replaces the firmware check.
                if (ViewModel.IsBootloader)
                {
                    Thickness Tn = new Thickness(0, 0, 0, 0);
                    this.Grid_Keyboard.Margin = Tn;
                    this.Grid_GameMode.Margin = Tn;
                    this.Grid_Lighting.Margin = Tn;

                    this.Grid_Keyboard.Visibility = Visibility.Hidden;
                    this.Grid_Keyboard.Height = 0;
                    this.Grid_GameMode.Visibility = Visibility.Hidden;
                    this.Grid_GameMode.Height = 0;
                    this.Grid_Lighting.Visibility = Visibility.Hidden;
                    this.Grid_Lighting.Height = 0;
                    this.btn_update_fw.IsEnabled = true;
                    this.txt_FWUpdate.Text = Internationalization.FindString("Legion.FW.UpdateFailed");//回復
                    this.tbl_msg.Text = Internationalization.FindString("Legion.Bootloader.Recovery");//緊急回復模式
                }
                else
                {
                    // Removing the handler before adding it keeps one subscription when the view
                    // is activated again. The disposable removes it on deactivation.
                    MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
                    MainWindow.Fw_Msg += ViewModel_Fw_Msg;
                    Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);
                    CheckStatus();
                }


                // The lists are static, so entries from an earlier activation are cleared before
                // this view's controls are registered. The static setters act only when a list
                // holds exactly one entry.
                ComboBox_list.Clear();
                Button_list.Clear();
                Button_Focus.Clear();
                // Registries on the layout button and layout view classes are reset at the same
                // time, so they are rebuilt for this activation.
                KeyLayoutButtonView_KB.Button_list.Clear();
                KeyboardLayoutView_KB.mButtonView_list.Clear();
                KeyLayoutButtonView_FN.Button_Fn_list.Clear();
                KeyboardLayoutView_FN.mButtonView_Fn_list.Clear();
                KeyLayoutButtonView_KB.buttonSelect_list.Clear();

                ComboBox_list.Add(this.lighting_effect);
                Button_list.Add(this.lighting_color);
                Button_Focus.Add(this.BtnFocus);


            });
        }

        /// <summary>
        /// Model-to-view side of a LongSpace radio: true when the model value a equals the radio's
        /// value v. For example, LongSpace 0 checks RadioNoChangeLongSpace only.
        /// </summary>
        private bool? ConvertLongSpaceModeVM2V(int v, [UsedImplicitly] int a)
        {
            return v == a;
        }

        /// <summary>
        /// Runs for both radios on each toggle. The checked radio writes its v. The unchecked one
        /// returns the current LongSpace, so the model is unchanged, and calls ButtonViewHiddenl
        /// with true only when radio 0 is the one turning off.
        /// </summary>
        private int ConvertLongSpaceModeV2VM(int v, bool? a)
        {
            if (a == true)
                return v;

            this.ViewModel.ButtonViewHiddenl(v == 0);
            return this.ViewModel.LongSpace;
        }

        private bool? ConvertKeyBoardModeVM2V(int v, [UsedImplicitly] int a)
        {
            return v == a;
        }

        /// <summary>
        /// Example: moving from Normal to Fn mode, RadioFnMode (v=2) becomes checked and returns 2.
        /// RadioNormal (v=1) unchecks and takes the else branch, showing the function canvas and
        /// its clear button.
        /// </summary>
        private int ConvertKeyBoardModeV2VM(int v, bool? a)
        {
            if (a == true)
                return v;

            // Visibility is refreshed on the uncheck path for the mode being switched to, the one
            // that v (the radio turning off) is not. Mode 1 shows the action layout and its clear
            // button; any other value shows the Fn pair.
            if (v != 1)
            {
                this.Canvas_ViewAction.Visibility = Visibility.Visible;
                this.Canvas_ViewFunction.Visibility = Visibility.Hidden;
                this.ButtonClearAllAction.Visibility = Visibility.Visible;
                this.ButtonClearAllActionFn.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Canvas_ViewAction.Visibility = Visibility.Hidden;
                this.Canvas_ViewFunction.Visibility = Visibility.Visible;
                this.ButtonClearAllAction.Visibility = Visibility.Hidden;
                this.ButtonClearAllActionFn.Visibility = Visibility.Visible;
            }
            return this.ViewModel.KeyBoardMode;
        }

        /// <summary>
        /// Public so other code can reach the lighting-effect combo box. Together with the two
        /// button lists, it holds controls from the latest activation only.
        /// </summary>
        public static List<ComboBox> ComboBox_list = new List<ComboBox>();
        private static readonly List<Button> Button_list = new List<Button>();
        private static readonly List<Button> Button_Focus = new List<Button>();
        private void ViewModel_Fw_Msg()
        {
            CheckStatus();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            CheckStatus();
        }

        /// <summary>
        /// Cast back to SolidColorBrush, the only brush type the colour bindings assign.
        /// </summary>
        private System.Windows.Media.Color ConvertToColor(System.Windows.Media.Brush b)
        {
            return (b as SolidColorBrush).Color;
        }

        private Brush ConvertToSolidColorBrush(System.Windows.Media.Color c)
        {
            return new SolidColorBrush(c);
        }

        /// <summary>
        /// The updater is started through the shell and not awaited. Any failure to resolve the
        /// layout or start the process is swallowed, so the click then does nothing.
        /// </summary>
        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string extraArg = "839";
                // The default extra argument "839" is replaced only for layout 2, where the device
                // path's product id decides between "wirelessonly" and "wiredonly".
                if (KG839USExtra.GetKG839USKeyboardLayout(ViewModel.Device_Path) == 2)
                {
                    if (ViewModel.Device_Path.DevicePath.Contains(@"pid_10cf"))
                    {
                        extraArg = "wirelessonly";
                    }
                    else
                    {
                        extraArg = "wiredonly";
                    }
                }
                string param = string.Format("device={0} device_path={1} extra={2}", "KG839US", ViewModel.Device_Path.DevicePath, extraArg);
                Process proFwUpdate = new Process();
                ProcessStartInfo Info = new ProcessStartInfo(@"DeviceUpdate\JalnoVia_Fw.exe", param);
                proFwUpdate.StartInfo = Info;
                proFwUpdate.StartInfo.UseShellExecute = true;
                proFwUpdate.Start();
            }
            catch { }
        }
        /// <summary>
        /// Marshals onto the UI thread with a synchronous Invoke. CheckFw_Update waits for
        /// DeviceVersion.exe to exit, so the caller and the UI thread block until it finishes. The
        /// button state and message always come from that one result.
        /// </summary>
        public void CheckStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        String result_msg = "";
                        string extraArg = "wired";
                        // The extra argument is always "wired" here, unlike the choice made in
                        // Update_fw_Click.
                        if (ProfileView.CheckFw_Update(string.Format("device={0} device_path={1} extra={2}", "KG839US", ViewModel.Device_Path.DevicePath, extraArg), ref result_msg))
                        {
                            this.btn_update_fw.IsEnabled = true;
                        }
                        else
                        {
                            this.btn_update_fw.IsEnabled = false;
                        }
                        this.tbl_msg.Text = result_msg;
                    }
                    )
                );
            }
            catch { }
        }
        /// <summary>
        /// Maps DeviceVersion.exe's exit code to a message and whether the update button should be
        /// enabled. Example: exit code 1 has only bit 0 set, giving New_firmware and true. Exit
        /// code 33 (bits 0 and 5) gives New_firmware but false. Exit code 0 gives Latest_version
        /// and false. Any exception returns false and leaves msg unchanged.
        /// </summary>
        public static bool CheckFw_Update(String param, ref String msg)
        {
            try
            {
                System.Diagnostics.Process processFw = CreateProcessTasks(@"DeviceUpdate\DeviceVersion.exe", param, true);
                // Both redirected streams are read asynchronously with no handlers attached, which
                // drains the pipes so WaitForExit can return.
                processFw.Start();
                processFw.BeginOutputReadLine();
                processFw.BeginErrorReadLine();
                processFw.WaitForExit();
                if (GetBitValue(processFw.ExitCode, 0) == true)
                {
                    // Bits 6 or 7 take priority over bits 4 and 5. With bit 0 set, true is
                    // returned only when bits 4 to 7 are all clear.
                    if (GetBitValue(processFw.ExitCode, 6) == true || GetBitValue(processFw.ExitCode, 7) == true)
                    {
                        msg = Internationalization.FindString("Legion.Firmware.KeyboardUnnecessary_Text");
                        return false;
                    }
                    else
                    {
                        if (GetBitValue(processFw.ExitCode, 5) == true)
                        {
                            msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                            return false;
                        }
                        else
                        {
                            if (GetBitValue(processFw.ExitCode, 4) == true)
                            {
                                msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                                return false;
                            }
                            else
                            {
                                msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    if (GetBitValue(processFw.ExitCode, 0) == false)
                    {
                        msg = Internationalization.FindString("Legion.Firmware.Latest_version");
                        return false;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Builds an unstarted process with stdin, stdout and stderr redirected, which requires
        /// UseShellExecute false. The third argument is passed straight to CreateNoWindow.
        /// </summary>
        static public System.Diagnostics.Process CreateProcessTasks(String exe_path, String str_arguments, bool b_create_win = false)
        {
            return new System.Diagnostics.Process()
            {
                StartInfo = new ProcessStartInfo()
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
        /// <summary>
        /// Only the low byte of value is examined, so index must be 0 to 7, or the array access
        /// throws. Example: value 0x121 becomes 0x21, so bits 0 and 5 read true and bit 8 cannot be
        /// asked for.
        /// </summary>
        public static bool GetBitValue(int value, ushort index)
        {
            byte dec = (byte)value;

            bool[] binary = new bool[8];
            int i = 0;
            int flag = 1;
            while (i < 8)
            {
                binary[i] = ((dec & flag) == 0 ? 0 : 1) == 1 ? true : false;
                flag <<= 1;
                i++;
            }
            return binary[index];
        }
        /// <summary>
        /// Runs synchronously on the UI thread. When the index actually changes, the shared sync
        /// counter is incremented just before SelectedIndex is set, so the bound LightingEffect
        /// update follows the increment. Nothing happens unless exactly one combo box is
        /// registered.
        /// </summary>
        public static void SetLightingEffect(int intIdex)
        {
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    var i = 0;
                    if (ComboBox_list.Count == 1)
                    {
                        if (ComboBox_list[i].SelectedIndex != intIdex)
                        {
                            DeviceClient.isLight_Change_Syc++;
                            ComboBox_list[i].SelectedIndex = intIdex;
                        }
                    }
                }
                )
            );
        }

        /// <summary>
        /// Sets the registered colour button's background directly. The ColorPrimary binding then
        /// carries the new colour back into the view model.
        /// </summary>
        public static void SetLightingColor(Color color)
        {
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    var i = 0;
                    if (Button_list.Count == 1)
                    {
                        Button_list[i].Background = new SolidColorBrush(color);
                    }
                }
                )
            );
        }
        /// <summary>
        /// Moves keyboard focus to the registered focus button. This makes a trigger or reset box
        /// lose focus and so runs its validation.
        /// </summary>
        public static void SetButtonClick()
        {
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    var i = 0;
                    if (Button_Focus.Count == 1)
                    {
                        Button_Focus[i].Focus();
                    }
                }
                )
            );
        }

        /// <summary>
        /// Saves the current value for later comparison and restore, then clears the box so the
        /// user types a fresh value.
        /// </summary>
        private void TriggerPoint1_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            mPoint_Old = tb.Text;
            tb.Text = "";
        }
        private void TriggerPoint1_LostFocus(object sender, RoutedEventArgs e)
        {
            InputVal_isOK(sender);
        }
        /// <summary>
        /// Enter commits by moving focus away to BtnFocus. LostFocus then validates the input.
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
        /// <summary>
        /// Example: typing "５" becomes "5", then 2.3 after clamping, then "2.3". Typing "-1"
        /// becomes "0.1". Empty or non-numeric text fails the pattern and restores the saved value.
        /// The view model is called only when the formatted text differs from the saved value, so
        /// retyping "1" over "1.0" sends nothing.
        /// </summary>
        private void InputVal_isOK(object sender)
        {
            TextBox tb = sender as TextBox;
            string strInput = ToDBC(tb.Text.Trim());     //半形
            if (IsNumeric(strInput))
            {
                double dblValue = 0;

                try
                {
                    // The invariant culture matches the pattern, which accepts only "." as the
                    // decimal separator.
                    dblValue = Convert.ToDouble(strInput, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }

                if (dblValue <= 0)
                {
                    dblValue = 0.1;
                }
                else if (dblValue > 2.3)
                {
                    dblValue = 2.3;
                }
                tb.Text = dblValue.ToString("f1");

                string n = tb.Name;
                if (mPoint_Old != tb.Text)
                {

                    string value = tb.Text;
                    // The target setter is chosen by the control's name. A box with any other name
                    // is formatted but not sent.
                    switch (n)
                    {
                        case "TriggerPoint1":
                            {
                                this.ViewModel.SetTriggerPoint1(value);
                                break;
                            }
                        case "ResetPoint":
                            {
                                this.ViewModel.SetResetPoint(value);
                                break;
                            }
                    }
                }

            }
            else
            {
                tb.Text = mPoint_Old;
            }
        }
        /// <summary>
        /// Converts full-width characters U+FF01–U+FF5E to their ASCII equivalents by subtracting
        /// 0xFEE0, and the ideographic space U+3000 to a normal space. Example: '５' (65301) becomes
        /// '5' (53). All other characters pass through.
        /// </summary>
        private string ToDBC(string input)
        {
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
            return new String(c);
        }

        private bool IsNumeric(string value)
        {
            try
            {
                // Accepts an optional minus sign, digits, and an optional fraction with at least
                // one digit after the point. "1." and ".5" are therefore rejected.
                return Regex.IsMatch(value, @"^(-?\d+)(\.\d+)?$");
            }
            catch (Exception) { return false; }
        }

        private void BtnHelp_MouseDown(object sender, RoutedEventArgs e)
        {
            // Opens the trigger-point help as a modal dialog owned by the main window, passing the
            // device's model name.
            TriggerPointHelp1Window win = new TriggerPointHelp1Window(Disposables, ViewModel.Device_Path.ModelName)
            {
                Owner = Application.Current.MainWindow
            };

            win.ShowDialog();
        }
    }
}

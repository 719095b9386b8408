/*
 * Code-behind for a keyboard profile page that binds a ReactiveUI view model to its controls each
 * time the view is activated. For bootloader or wireless devices it collapses the settings grids
 * and shows only the firmware or wireless panel. Otherwise it subscribes to MainWindow.Fw_Msg and
 * calls CheckStatus. CheckStatus runs an external version checker and reads bits of its exit code
 * to set the update button and message. Static lists keep the current view's effect combo box,
 * colour button and focus button so the public static setters can change them on the UI
 * dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reactive.Disposables;
using ReactiveUI;
using Galbetor.Module.KG839F.Protocol;
using Galbetor.UI.KeyLayout;
using Microsoft.Win32;
using System.Collections.Generic;
using NLog;
using System.Diagnostics;
using Legion.Haller;
using System.Windows.Threading;
using System;
namespace Galbetor.Module.KG839F {
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel> {
        
        
        public ProfileView() {
            this.InitializeComponent();

            // Every binding and the Fw_Msg subscription is added to the activation's disposables,
            // so all of them are removed on deactivation and built again on the next activation.
            this.WhenActivated(disposables => {
                // The effect options are assigned before SelectedIndex is bound below, so the view
                // model's LightingEffect index refers to an item that already exists.
                this.lighting_effect.ItemsSource = Lighting.EffectOptions;
                this.Bind(this.ViewModel, m => m.LightingLayoutViewModel, v => v.LayoutViewLighting.ViewModel).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.FunctionViewModel, v => v.LayoutViewFunction.ViewModel).DisposeWith(disposables);

                this.Bind(this.ViewModel, m => m.DisableWin, v => v.CheckBoxWin.IsChecked).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableShiftTab, v => v.CheckBoxShiftTab.IsChecked).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableAltTab, v => v.CheckBoxAltTab.IsChecked).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableAltF4, v => v.CheckBoxAltF4.IsChecked).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableEJ, v => v.CheckBoxEJ.IsChecked).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableChange, v => v.CheckBoxChange.IsChecked).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableNotChange, v => v.CheckBoxNotChange.IsChecked).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableCapsLock, v => v.CheckBoxCapsLock.IsChecked).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.DisableROMA, v => v.CheckBoxROMA.IsChecked).DisposeWith(disposables);

                // Both radios bind to the same KeyBoardMode, and each converter gets the mode that
                // its radio stands for. For KeyBoardMode 2, RadioNormal gets 1==2 (false) and
                // RadioFnMode gets 2==2 (true).
                this.Bind(this.ViewModel, m => m.KeyBoardMode, v => v.RadioNormal.IsChecked, a => ConvertKeyBoardModeVM2V(1, a), a => ConvertKeyBoardModeV2VM(1, a)).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.KeyBoardMode, v => v.RadioFnMode.IsChecked, a => ConvertKeyBoardModeVM2V(2, a), a => ConvertKeyBoardModeV2VM(2, a)).DisposeWith(disposables);

                this.Bind(this.ViewModel, m => m.UsbBackLight, v => v.CheckBoxUsbBackLight.IsChecked).DisposeWith(disposables);

                // Same pattern for LongSpace: RadioLongSpace stands for value 1 and
                // RadioNoChangeLongSpace for value 0.
                this.Bind(this.ViewModel, m => m.LongSpace, v => v.RadioLongSpace.IsChecked, a => ConvertLongSpaceModeVM2V(1, a), a => ConvertLongSpaceModeV2VM(1, a)).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.LongSpace, v => v.RadioNoChangeLongSpace.IsChecked, a => ConvertLongSpaceModeVM2V(0, a), a => ConvertLongSpaceModeV2VM(0, a)).DisposeWith(disposables);

                this.Bind(this.ViewModel, m => m.LightingEffect, v => v.lighting_effect.SelectedIndex).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, m => m.VisibilityFrequency, v => v.FrequencyPanel.Visibility).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.Frequency, v => v.SliderFreq.Value).DisposeWith(disposables);
                this.BindCommand(this.ViewModel, m => m.CommandCustomActionClearAll, v => v.ButtonClearAllAction).DisposeWith(disposables);
                this.BindCommand(this.ViewModel, m => m.CommandCustomActionFnClearAll, v => v.ButtonClearAllActionFn).DisposeWith(disposables);
                this.BindCommand(this.ViewModel, m => m.CommandColor, v => v.lighting_color).DisposeWith(disposables);
                this.BindCommand(this.ViewModel, m => m.CommandCustomLightingClearAll, v => v.ButtonClearAllLighting).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, m => m.VisibilityColor, v => v.lighting_color.Visibility).DisposeWith(disposables);
                // The colour buttons show the view model Color as a SolidColorBrush background and
                // convert it back when the background changes.
                this.Bind(this.ViewModel, m => m.ColorPrimary, v => v.lighting_color.Background, ConvertToSolidColorBrush, ConvertToColor).DisposeWith(disposables);

                this.BindCommand(this.ViewModel, m => m.CommandColorAlt, v => v.lighting_color_alt).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.ColorAlt, v => v.lighting_color_alt.Background, ConvertToSolidColorBrush, ConvertToColor).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, m => m.VisibilityColorAlt, v => v.lighting_color_alt.Visibility).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, m => m.VisibilityLayout, v => v.CustomPanel.Visibility).DisposeWith(disposables);

                // Hidden alone still reserves layout space, so each grid also gets height 0 and a
                // zero margin to give its space up.
                if (ViewModel.IsBootloader || ViewModel.IsWireless) {
                    Thickness thickness = new Thickness(0, 0, 0, 0);
                    Grid_Keyboard.Margin = thickness;
                    Grid_GameMode.Margin = thickness;
                    Grid_Lighting.Margin = thickness;

                    Grid_Keyboard.Visibility = Visibility.Hidden;
                    Grid_Keyboard.Height = 0;
                    Grid_GameMode.Visibility = Visibility.Hidden;
                    Grid_GameMode.Height = 0;
                    Grid_Lighting.Visibility = Visibility.Hidden;
                    Grid_Lighting.Height = 0;
                    // In these modes the update button is enabled directly, without running the
                    // version check.
                    btn_update_fw.IsEnabled = true;
                    if (ViewModel.IsBootloader) {
                        txt_FWUpdate.Text = Internationalization.FindString("Legion.FW.UpdateFailed");
                        tbl_msg.Text = Internationalization.FindString("Legion.Bootloader.Recovery");
                    }else if (ViewModel.IsWireless) {
                        Grid_FWUpdate.Visibility = Visibility.Hidden;
                        Grid_FWUpdate.Height = 0;
                        Grid_Wireless.Height = 110;
                        // The wireless panel is given more height when the current culture is
                        // "en".
                        if (Internationalization.CurrentCultureName == "en") {
                            Grid_Wireless.Height = 130;
                        }
                    }
                } else {
                    // Removing the handler before adding it keeps one subscription when the view
                    // is activated more than once, and the Disposable below removes it on
                    // deactivation.
                    MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
                    MainWindow.Fw_Msg += ViewModel_Fw_Msg;
                    Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);
                    CheckStatus();
                }
                // These static lists are cleared and filled again on each activation, so each
                // holds only the current view's control. The static setters act only when the
                // count is exactly 1.
                ComboBox_list.Clear();
                Button_list.Clear();
                Button_Focus.Clear();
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
        /// Returns true only when the radio's value v equals the view model value a.
        /// </summary>
        private bool? ConvertLongSpaceModeVM2V(int v, int a) {
            return v == a;
        }
        /// <summary>
        /// A checked radio returns its own value. An unchecked radio returns the current LongSpace
        /// unchanged and calls ButtonViewHiddenl with whether it is the value-0 radio. Example:
        /// choosing RadioLongSpace unchecks the 0 radio, which calls ButtonViewHiddenl(true).
        /// </summary>
        private int ConvertLongSpaceModeV2VM(int v, bool? a) {
            if (a == true)
            {
                return v;
            }
            ViewModel.ButtonViewHiddenl(v==0);
            return ViewModel.LongSpace;
        }
        private bool? ConvertKeyBoardModeVM2V(int v, int a) {
            return v == a;
        }
        /// <summary>
        /// A checked radio returns its mode. When a radio is unchecked, this swaps the visible
        /// canvas and clear button and returns KeyBoardMode unchanged. Example: selecting Fn mode
        /// unchecks the v=1 radio, which shows the function canvas and ButtonClearAllActionFn.
        /// </summary>
        private int ConvertKeyBoardModeV2VM(int v, bool? a) {
            if (a == true) {
                return v;
            }
            if (v != 1) {
                this.Canvas_ViewAction.Visibility = Visibility.Visible;
                this.Canvas_ViewFunction.Visibility = Visibility.Hidden;
                this.ButtonClearAllAction.Visibility = Visibility.Visible;
                this.ButtonClearAllActionFn.Visibility = Visibility.Hidden;
            } else {
                this.Canvas_ViewAction.Visibility = Visibility.Hidden;
                this.Canvas_ViewFunction.Visibility = Visibility.Visible;
                this.ButtonClearAllAction.Visibility = Visibility.Hidden;
                this.ButtonClearAllActionFn.Visibility = Visibility.Visible;
            }
            return ViewModel.KeyBoardMode;
        }

        /// <summary>
        /// Runs the firmware check again whenever MainWindow raises Fw_Msg.
        /// </summary>
        void ViewModel_Fw_Msg() {
            CheckStatus();
        }
        private void Timer_Tick(object sender, System.EventArgs e) {
            CheckStatus();
        }

        /// <summary>
        /// Expects a SolidColorBrush background, which is what ConvertToSolidColorBrush produces
        /// for these buttons.
        /// </summary>
        Color ConvertToColor(Brush b) {
            return (b as SolidColorBrush).Color;
        }
        Brush ConvertToSolidColorBrush(Color c) {
            return new SolidColorBrush(c);
        }

        /// <summary>
        /// Starts the firmware updater with this device's path. The extra value is "837" unless
        /// GetKG839FKeyboardLayout returns 2. In that case it is "wirelessonly" for paths
        /// containing pid_10c2 and "wiredonly" for any other path.
        /// </summary>
        private void Update_fw_Click(object sender, RoutedEventArgs e) {
            try {
                string Exta = "837";
                if (KG839FExtra.GetKG839FKeyboardLayout(ViewModel.Device_Path) == 2) {
                    if (ViewModel.Device_Path.DevicePath.Contains("pid_10c2")) {
                        Exta = "wirelessonly";
                    } else
                        Exta = "wiredonly";
                }
                //Param String Format. device={0} device_path={1} extra={2} 
                string args_param = string.Format("device={0} device_path={1} extra={2}",
                         "KG839F",
                          ViewModel.Device_Path.DevicePath,
                          Exta);
                // The updater is started with shell execute and the code does not wait for it. An
                // exception from building the arguments or starting the process is caught and
                // dropped.
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo("DeviceUpdate\\JalnoVia_Fw.exe", args_param);
                process.StartInfo = startInfo;
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }catch(Exception e1) {

            }
        }
        /// <summary>
        /// Runs the whole check through Dispatcher.Invoke, so the caller waits. CheckFw_Update
        /// waits for the checker to exit, so the UI thread is held until it finishes. The extra
        /// value here is always "wired".
        /// </summary>
        public void CheckStatus() {
            try {
                Application.Current.Dispatcher.Invoke(() => {

                    string message = "";
                    string Exta = "wired";
                    if (CheckFw_Update(string.Format("device={0} device_path={1} extra={2}",
                                                 "KG839F",
                                                  ViewModel.Device_Path.DevicePath,
                                                  Exta), ref message)) {
                        // The button is enabled only when CheckFw_Update reports new firmware, and
                        // the returned message is shown in tbl_msg in every case.
                        btn_update_fw.IsEnabled = true;
                    } else {
                        btn_update_fw.IsEnabled = false;
                    }
                    tbl_msg.Text = message;
                });
            } catch {

            }
        }


        /// <summary>
        /// Reads the low byte of the checker's exit code. If bit 0 is clear, the result is "latest
        /// version" (false). If bit 0 is set: bit 6 or 7 gives "unnecessary" (false), bit 5 or 4
        /// gives the missing-device text (false), otherwise "new firmware" (true). Examples: 0x01
        /// gives true; 0x41 gives false. If an exception occurs, the result is false and msg is
        /// left as it was.
        /// </summary>
        public static bool CheckFw_Update(string param, ref string msg) {
            try {
                Process check_process = CreateProcessTasks("DeviceUpdate\\DeviceVersion.exe", param, true);
                check_process.Start();
                // Asynchronous reads keep the redirected pipes draining so the child can exit. No
                // data handlers are attached here, so the text is not kept.
                check_process.BeginOutputReadLine();
                check_process.BeginErrorReadLine();
                check_process.WaitForExit();
                // Bit 0 decides which branch runs. The else branch re-tests it, and that test
                // always passes there, so both exits return false.
                if (GetBitValue(check_process.ExitCode, 0)) {
                    if (GetBitValue(check_process.ExitCode, 6) || GetBitValue(check_process.ExitCode, 7)) {
                        msg = Internationalization.FindString("Legion.Firmware.KeyboardUnnecessary_Text");
                        return false;
                    }
                    if (GetBitValue(check_process.ExitCode, 5)) {
                        //keyboard lack
                        msg = Internationalization.FindString("sytemex.Keyboard_Lack_KeyboardDongle_Text");
                        return false;
                    }
                    if (GetBitValue(check_process.ExitCode, 4)) {
                        //dongle device lack
                        msg = Internationalization.FindString("sytemex.Keyboard_Lack_KeyboardDongle_Text");
                        return false;
                    }
                    msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                    return true;
                } else {
                    if (!GetBitValue(check_process.ExitCode, 0)) {
                        msg = Internationalization.FindString("Legion.Firmware.Latest_version");
                        return false;
                    }
                }

            } catch {

            }
            return false;
        }
        /// <summary>
        /// Builds a process that is not yet started, with stdin, stdout and stderr redirected,
        /// which requires UseShellExecute false. The window flag is passed straight through as
        /// CreateNoWindow.
        /// </summary>
        public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false) {
            return new Process {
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
        }
        /// <summary>
        /// Only the low 8 bits of value are examined, and index must be 0 to 7. Example: 0x121
        /// becomes byte 0x21, so bits 0 and 5 are true. An index of 8 or more throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static bool GetBitValue(int value, ushort index) {
            byte bvalue = (byte)value;
            bool[] bits = new bool[8];
            int bit = 0x1;
            for (int i = 0; i < 8; i++) {
                bits[i] = (bvalue & bit) == 0 ? false : true;
                // The cast keeps the mask within a byte; after bit 7 it becomes 0, and no later
                // iteration remains to use it.
                bit = (byte)(bit << 1);
            }
            return bits[index];
        }
        /// <summary>
        /// Filled during activation with the single effect combo box of the current view.
        /// </summary>
        public static List<ComboBox> ComboBox_list = new List<ComboBox>();
        static List<Button> Button_list = new List<Button>();
        static List<Button> Button_Focus = new List<Button>();
        /// <summary>
        /// Changes the selection only when one combo box is registered and the index differs. The
        /// two-way binding on SelectedIndex then carries the new index to LightingEffect.
        /// </summary>
        public static void SetLightingEffect(int intIdex) {
            Application.Current.Dispatcher.Invoke(() => {
                if (ComboBox_list.Count == 1) {
                    if (ComboBox_list[0].SelectedIndex != intIdex) {
                        ComboBox_list[0].SelectedIndex = intIdex;
                    }
                }
            });
        }
        /// <summary>
        /// Sets the registered primary colour button's background. Its two-way binding converts the
        /// brush back through ConvertToColor into ColorPrimary.
        /// </summary>
        public static void SetLightingColor(Color color) {
            Application.Current.Dispatcher.Invoke(() => {
                if (Button_list.Count == 1) {
                    Button_list[0].Background = new SolidColorBrush(color);
                }
            });
        }
        /// <summary>
        /// Moves keyboard focus to the registered BtnFocus button when exactly one is present.
        /// </summary>
        public static void SetButtonClick() {
            Application.Current.Dispatcher.Invoke(() => {
                if (Button_Focus.Count == 1) {
                    Button_Focus[0].Focus();
                }
            });
        }
    }
}

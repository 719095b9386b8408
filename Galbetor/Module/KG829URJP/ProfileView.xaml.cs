/*
 * Shows a ReactiveUI keyboard profile page whose controls are bound, on activation, to the view
 * model's key-disable switches, lighting effect, colors, frequency and layout panels. In
 * bootloader mode it collapses the keyboard, game-mode and lighting grids and leaves only firmware
 * recovery. Otherwise it subscribes to MainWindow.Fw_Msg and runs CheckStatus, which runs an
 * external version tool and reads bits of its exit code to set the update button and message.
 * Static lists hold the latest activated view's effect combo box, color button and focus button so
 * the static setters can change them on the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Legion.Haller;
using Galbetor.UI.KeyLayout;
using ReactiveUI;

namespace Galbetor.Module.KG829URJP
{
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
    {
        /// <summary>
        /// These lists are static and shared by all instances; each activation clears and refills
        /// them, so they hold the most recently activated view's controls, and the static setters
        /// act only when a list has exactly one entry.
        /// </summary>
        public static List<ComboBox> ComboBox_list = new List<ComboBox>();
        private static List<Button> Button_list = new List<Button>();
        private static List<Button> Button_Focus = new List<Button>();

        public ProfileView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // Items are assigned before the SelectedIndex binding pushes the view model's
                // index, so the index has entries to point at.
                lighting_effect.ItemsSource = Protocol.Lighting.EffectOptions;

                this.Bind(ViewModel, m => m.LightingLayoutViewModel, v => v.LayoutViewLighting.ViewModel).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel).DisposeWith(disposables);

                this.Bind(ViewModel, m => m.DisableWin, v => v.CheckBoxWin.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableShiftTab, v => v.CheckBoxShiftTab.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableAltTab, v => v.CheckBoxAltTab.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableAltF4, v => v.CheckBoxAltF4.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableEJ, v => v.CheckBoxEJ.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableChange, v => v.CheckBoxChange.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableNotChange, v => v.CheckBoxNotChange.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableCapsLock, v => v.CheckBoxCapsLock.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableROMA, v => v.CheckBoxROMA.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.UsbBackLight, v => v.CheckBoxUsbBackLight.IsChecked).DisposeWith(disposables);

                this.Bind(ViewModel, m => m.LightingEffect, v => v.lighting_effect.SelectedIndex).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityFrequency, v => v.FrequencyPanel.Visibility).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.Frequency, v => v.SliderFreq.Value).DisposeWith(disposables);

                this.BindCommand(ViewModel, m => m.CommandCustomActionClearAll, v => v.ButtonClearAllAction).DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandColor, v => v.lighting_color).DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandCustomLightingClearAll, v => v.ButtonClearAllLighting).DisposeWith(disposables);

                this.OneWayBind(ViewModel, m => m.VisibilityColor, v => v.lighting_color.Visibility).DisposeWith(disposables);
                // Two-way binding between a Color and a Brush: ConvertToSolidColorBrush runs
                // toward the button, and ConvertToColor runs back toward ColorPrimary.
                this.Bind(ViewModel, m => m.ColorPrimary, v => v.lighting_color.Background, ConvertToSolidColorBrush, ConvertToColor).DisposeWith(disposables);

                this.BindCommand(ViewModel, m => m.CommandColorAlt, v => v.lighting_color_alt).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ColorAlt, v => v.lighting_color_alt.Background, ConvertToSolidColorBrush, ConvertToColor).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityColorAlt, v => v.lighting_color_alt.Visibility).DisposeWith(disposables);

                this.OneWayBind(ViewModel, m => m.VisibilityLayout, v => v.CustomPanel.Visibility).DisposeWith(disposables);

                if (ViewModel.IsBootloader)
                {
                    // Hidden still reserves layout space, so margins and heights are also zeroed
                    // to make the three grids take no room.
                    Thickness noMargin = new Thickness(0, 0, 0, 0);
                    Grid_Keyboard.Margin = noMargin;
                    Grid_GameMode.Margin = noMargin;
                    Grid_Lighting.Margin = noMargin;
                    Grid_Keyboard.Visibility = Visibility.Hidden;
                    Grid_Keyboard.Height = 0;
                    Grid_GameMode.Visibility = Visibility.Hidden;
                    Grid_GameMode.Height = 0;
                    Grid_Lighting.Visibility = Visibility.Hidden;
                    Grid_Lighting.Height = 0;
                    btn_update_fw.IsEnabled = true;
                    txt_FWUpdate.Text = Internationalization.FindString("Legion.FW.UpdateFailed");
                    tbl_msg.Text = Internationalization.FindString("Legion.Bootloader.Recovery");
                }
                else
                {
                    // Removing before adding keeps one handler per instance across repeated
                    // activations, because delegates built from the same target and method compare
                    // equal.
                    MainWindow.Fw_Msg -= new MainWindow.Fw_Msg_Event(ViewModel_Fw_Msg);
                    MainWindow.Fw_Msg += new MainWindow.Fw_Msg_Event(ViewModel_Fw_Msg);
                    // Unsubscribes on deactivation so a deactivated view no longer reacts to
                    // firmware messages.
                    Disposable.Create(() => MainWindow.Fw_Msg -= new MainWindow.Fw_Msg_Event(ViewModel_Fw_Msg)).DisposeWith(disposables);
                    CheckStatus();
                }

                // The lists in this view and in the key layout views are emptied first, so
                // controls from an earlier activation are not kept and the Count == 1 checks in
                // the setters hold.
                ComboBox_list.Clear();
                Button_list.Clear();
                Button_Focus.Clear();
                KeyLayoutButtonView_KB.Button_list.Clear();
                KeyboardLayoutView_KB.mButtonView_list.Clear();
                ComboBox_list.Add(lighting_effect);
                Button_list.Add(lighting_color);
                Button_Focus.Add(BtnFocus);
            });
        }

        private void ViewModel_Fw_Msg()
        {
            CheckStatus();
        }

        /// <summary>
        /// Runs the same status refresh as the firmware message handler.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            CheckStatus();
        }

        /// <summary>
        /// Inverse of ConvertToSolidColorBrush; it reads the Color of the button's solid brush.
        /// </summary>
        private Color ConvertToColor(Brush brush)
        {
            return (brush as SolidColorBrush).Color;
        }

        private Brush ConvertToSolidColorBrush(Color color)
        {
            return new SolidColorBrush(color);
        }

        /// <summary>
        /// Starts the updater through the shell with the same argument string that CheckStatus
        /// passes to the version tool, and does not wait for it; a failed launch is swallowed and
        /// leaves the page unchanged.
        /// </summary>
        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // For example, "device=KG829URJP device_path=<DevicePath> extra=wired".
                string param = string.Format("device={0} device_path={1} extra={2}", "KG829URJP", ViewModel.Device_Path.DevicePath, "wired");
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo("DeviceUpdate\\JalnoVia_Fw.exe", param);
                process.StartInfo = startInfo;
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The whole check, including the wait for the external tool, runs inside Dispatcher.Invoke
        /// so the button and text are updated on the UI thread; any exception leaves the controls
        /// as they were.
        /// </summary>
        public void CheckStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    string msg = "";
                    string param = string.Format("device={0} device_path={1} extra={2}", "KG829URJP", ViewModel.Device_Path.DevicePath, "wired");
                    if (CheckFw_Update(param, ref msg))
                    {
                        btn_update_fw.IsEnabled = true;
                    }
                    else
                    {
                        btn_update_fw.IsEnabled = false;
                    }
                    tbl_msg.Text = msg;
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true only when bit 0 of the exit code is set and bits 4 to 7 are clear. Exit
        /// code 1 returns true with the New_firmware text. Exit code 33 (bits 0 and 5) returns
        /// false with the same text. Bit 6 or 7 picks the Unnecessary text. Exit code 0 gives
        /// Latest_version. On an exception it returns false and leaves msg unchanged.
        /// </summary>
        public static bool CheckFw_Update(string param, ref string msg)
        {
            try
            {
                // Passing true makes CreateNoWindow true, so the tool runs without a console
                // window.
                Process process = CreateProcessTasks("DeviceUpdate\\DeviceVersion.exe", param, true);
                process.Start();
                // Asynchronous reads drain the redirected pipes while WaitForExit blocks; no
                // DataReceived handler is attached here, so the text is discarded.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
                int exitCode = process.ExitCode;

                if (GetBitValue(exitCode, 0))
                {
                    if (GetBitValue(exitCode, 6) || GetBitValue(exitCode, 7))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.KeyboardUnnecessary_Text");
                        return false;
                    }
                    if (GetBitValue(exitCode, 5))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                        return false;
                    }
                    if (GetBitValue(exitCode, 4))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                        return false;
                    }
                    msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                    return true;
                }

                msg = Internationalization.FindString("Legion.Firmware.Latest_version");
                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// The flag is passed straight to CreateNoWindow, so true hides the window. Output
        /// redirection requires UseShellExecute to be false.
        /// </summary>
        public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
        {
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
                    CreateNoWindow = b_create_win
                },
                EnableRaisingEvents = true
            };
        }

        /// <summary>
        /// Only the low byte of value is examined, so index must be 0 to 7, and a larger index
        /// throws. For example, value 289 (0x121) truncates to 0x21, so indexes 0 and 5 are true.
        /// </summary>
        public static bool GetBitValue(int value, ushort index)
        {
            byte bits = (byte)value;
            bool[] flags = new bool[8];
            int mask = 1;
            for (int i = 0; i < 8; i++)
            {
                flags[i] = (bits & mask) != 0;
                mask <<= 1;
            }
            return flags[index];
        }

        /// <summary>
        /// The counter is bumped once per real change, before the new SelectedIndex fires the
        /// binding to LightingEffect; an index already selected changes nothing.
        /// </summary>
        public static void SetLightingEffect(int intIdex)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ComboBox_list.Count == 1 && ComboBox_list[0].SelectedIndex != intIdex)
                {
                    DeviceClient.isLight_Change_Syc++;
                    ComboBox_list[0].SelectedIndex = intIdex;
                }
            }));
        }

        /// <summary>
        /// Setting the button's Background goes through the two-way binding to ColorPrimary via
        /// ConvertToColor.
        /// </summary>
        public static void SetLightingColor(Color color)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (Button_list.Count == 1)
                {
                    Button_list[0].Background = new SolidColorBrush(color);
                }
            }));
        }

        /// <summary>
        /// Only moves keyboard focus to BtnFocus; no click is raised.
        /// </summary>
        public static void SetButtonClick()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (Button_Focus.Count == 1)
                {
                    Button_Focus[0].Focus();
                }
            }));
        }
    }
}

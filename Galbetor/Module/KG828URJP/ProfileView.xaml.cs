/*
 * Hosts the keyboard profile page: each time it is activated it binds the view model's key-disable
 * switches, lighting effect, colours, frequency and layout sub-views to controls. It then either
 * shows a bootloader recovery layout or checks for a firmware update by running DeviceVersion.exe
 * and reading bits of its exit code. That check runs on the UI thread through the dispatcher and
 * sets the update button state and the message text, while the update button starts a separate
 * updater program. Static lists keep the controls of the most recently activated instance, so
 * static setters called from elsewhere can change the effect, the colour and the focus through the
 * dispatcher; they do nothing until an activation has filled those lists.
 */
using System;
using System.Reactive.Disposables;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ReactiveUI;

using Legion.Haller;

namespace Galbetor.Module.KG828URJP
{
    /// <summary>
    /// ProfileView.xaml の相互作用ロジック
    /// </summary>
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
    {
        public static List<ComboBox> ComboBox_list = new List<ComboBox> { };            //すべてのComboBoxの格納、Focus取得用
        private static List<Button> Button_list = new List<Button>();                   //Color disable制御
        private static List<Button> Button_Focus = new List<Button>();                  //キーマップ一時保存画面時に、他の画面にカーソルがある場合
                                                                                        //ライティング関連の関数は、このページは非アクティブため、ハイライトを消すのに他の画面のフォーカスを強制的に当てる

        public ProfileView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // The effect list is assigned before SelectedIndex is bound, so the bound index
                // refers to items that already exist.
                this.lighting_effect.ItemsSource = Protocol.Lighting.EffectOptions;

                this.Bind(ViewModel, m => m.LightingLayoutViewModel, v => v.LayoutViewLighting.ViewModel)
                        .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel)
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
                this.Bind(ViewModel, m => m.UsbBackLight, v => v.CheckBoxUsbBackLight.IsChecked)
                        .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.LightingEffect, v => v.lighting_effect.SelectedIndex)
                        .DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityFrequency, v => v.FrequencyPanel.Visibility)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, m => m.Frequency, v => v.SliderFreq.Value)
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandCustomActionClearAll, v => v.ButtonClearAllAction)
                        .DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandColor, v => v.lighting_color)
                        .DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandCustomLightingClearAll, v => v.ButtonClearAllLighting)
                        .DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityColor, v => v.lighting_color.Visibility)
                        .DisposeWith(disposables);
                // ColorPrimary is a Color while Background is a Brush, so a new SolidColorBrush is
                // built for the view and the Color is read back out of it for the view model.
                this.Bind(
                    ViewModel,
                    m => m.ColorPrimary,
                    v => v.lighting_color.Background,
                    ConvertToSolidColorBrush,
                    ConvertToColor
                    ).DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandColorAlt, v => v.lighting_color_alt)
                        .DisposeWith(disposables);
                this.Bind(
                    ViewModel,
                    m => m.ColorAlt,
                    v => v.lighting_color_alt.Background,
                    ConvertToSolidColorBrush,
                    ConvertToColor
                    ).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityColorAlt, v => v.lighting_color_alt.Visibility)
                        .DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityLayout, v => v.CustomPanel.Visibility)
                        .DisposeWith(disposables);


                // In bootloader mode the three setting grids get zero margin and zero height as
                // well as being hidden, so they take up no space. The update button is enabled
                // without any version check, and the failure and recovery texts are shown instead.
                if (this.ViewModel.IsBootloader)
                {
                    Thickness thickness = new Thickness(0, 0, 0, 0);
                    this.Grid_Keyboard.Margin = thickness;
                    this.Grid_GameMode.Margin = thickness;
                    this.Grid_Lighting.Margin = thickness;

                    this.Grid_Keyboard.Visibility = Visibility.Hidden;                    //系 メインメニューをを隠す
                    this.Grid_Keyboard.Height = 0;
                    this.Grid_GameMode.Visibility = Visibility.Hidden;
                    this.Grid_GameMode.Height = 0;
                    this.Grid_Lighting.Visibility = Visibility.Hidden;
                    this.Grid_Lighting.Height = 0;
                    this.btn_update_fw.IsEnabled = true;
                    this.txt_FWUpdate.Text = Internationalization.FindString("Legion.FW.UpdateFailed");
                    this.tbl_msg.Text = Internationalization.FindString("Legion.Bootloader.Recovery");
                }
                else
                {
                    // Removing the handler before adding it keeps a single subscription when the
                    // view is activated more than once, and the disposable removes it again on
                    // deactivation.
                    MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
                    MainWindow.Fw_Msg += ViewModel_Fw_Msg;
                    Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);
                    CheckStatus();
                }

                // The static lists are emptied and refilled on every activation, so each holds
                // exactly one control, the one from this instance, which is the count the static
                // setters below require.
                ComboBox_list.Clear();
                Button_list.Clear();
                Button_Focus.Clear();
                UI.KeyLayout.KeyLayoutButtonView_KB.Button_list.Clear();
                UI.KeyLayout.KeyboardLayoutView_KB.mButtonView_list.Clear();

                ComboBox_list.Add(this.lighting_effect);
                Button_list.Add(this.lighting_color);
                Button_Focus.Add(this.BtnFocus);

            });
        }

        private void ViewModel_Fw_Msg()
        {
            CheckStatus();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            CheckStatus();
        }

        /// <summary>
        /// Assumes the background is a SolidColorBrush, which holds as long as backgrounds are set
        /// through ConvertToSolidColorBrush or SetLightingColor.
        /// </summary>
        private System.Windows.Media.Color ConvertToColor(System.Windows.Media.Brush b) => (b as System.Windows.Media.SolidColorBrush).Color;
        private System.Windows.Media.Brush ConvertToSolidColorBrush(System.Windows.Media.Color c) => new System.Windows.Media.SolidColorBrush(c);

        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Builds the same device, path and "wired" argument string that CheckStatus passes
                // to DeviceVersion.exe.
                string strParam = string.Format("device={0} device_path={1} extra={2}", "KG828URJP", this.ViewModel.Device_Path.DevicePath, "wired");

                // The relative path is resolved against the process working directory. The updater
                // is started with shell execute and is not waited for, and any failure to start it
                // is silently ignored.
                ProcessStartInfo startInfo = new ProcessStartInfo("DeviceUpdate\\JalnoVia_Fw.exe", strParam);
                Process proc = new Process();
                proc.StartInfo = startInfo;
                proc.StartInfo.UseShellExecute = true;
                proc.Start();
            }
            catch (Exception)
            {
            }
        }

        public void CheckStatus()
        {
            try
            {
                // Invoke is synchronous, so when it is called from another thread, as with the
                // firmware message event, the caller waits while the UI thread runs the version
                // tool to completion.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    string strState = "";
                    if (CheckFw_Update(string.Format("device={0} device_path={1} extra={2}", "KG828URJP", this.ViewModel.Device_Path.DevicePath, "wired"), ref strState))
                    {
                        this.btn_update_fw.IsEnabled = true;
                    }
                    else
                    {
                        this.btn_update_fw.IsEnabled = false;
                    }
                    this.tbl_msg.Text = strState;
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Bit 0 of the tool's exit code selects between an update being possible and the latest
        /// version already being installed. With bit 0 set, bit 6 or 7 means no update is needed,
        /// and bit 5 or 4 gives the new-firmware text with no update allowed. Examples: exit code
        /// 0x01 returns true; 0x21 gives the new-firmware text and false; 0x41 gives the
        /// unnecessary text and false; 0x00 gives Latest_version and false. If an exception is
        /// thrown, msg keeps its old value and the result is false.
        /// </summary>
        public static bool CheckFw_Update(string param, ref string msg)
        {
            try
            {
                var process = CreateProcessTasks(@"DeviceUpdate\DeviceVersion.exe", param, true);
                process.Start();
                // Starting the asynchronous reads drains the redirected output and error streams,
                // so the tool cannot block on a full pipe while WaitForExit waits.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();

                if (GetBitValue(process.ExitCode, 0))
                {
                    if (GetBitValue(process.ExitCode, 6)||GetBitValue(process.ExitCode, 7))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.KeyboardUnnecessary_Text");
                        return false;
                    }
                    else if (GetBitValue(process.ExitCode, 5))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                        return false;
                    }
                    else if (GetBitValue(process.ExitCode, 4))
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
                else
                {
                    if (!GetBitValue(process.ExitCode, 0))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.Latest_version");
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }


            return false;
        }

        /// <summary>
        /// 產生並返回一個Process用於開啟背景程式進行作業
        /// </summary>
        /// <param name="exe_path">Exe執行檔位置</param>
        /// <param name="str_arguments">傳入參數</param>
        /// <param name="b_create_win">true:不顯示命令列視窗,false:顯示</param>
        /// <returns>啟動的Process</returns>
        public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
        {
            // UseShellExecute must be false for the standard streams to be redirected.
            // EnableRaisingEvents lets the Exited event fire.
            return new Process()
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
        /// 獲取Int數值中某一位值，小端序
        /// </summary>
        /// <param name="value"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static bool GetBitValue(int value, UInt16 index)
        {
            byte byteValue = (byte)value;
            bool[] bitVaue = new bool[8];
            for (int i = 0, temp = 0x01; i < 8; i++)
            {
                bitVaue[i] = (byteValue & temp) == 0 ? false : true;
                temp = temp << 1;
            }
            return bitVaue[index];
        }

        /// <summary>
        /// Nothing happens unless an activation has registered the effect ComboBox. The
        /// DeviceClient counter is incremented only when the selection really changes, and before
        /// the new index is assigned.
        /// </summary>
        public static void SetLightingEffect(int intIdex)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if ((ComboBox_list.Count == 1))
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
        /// Replaces the colour button's brush directly. Because the background is bound to
        /// ColorPrimary, the new colour also reaches the view model through ConvertToColor.
        /// </summary>
        public static void SetLightingColor(System.Windows.Media.Color color)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Button_list.Count == 1)
                {
                    Button_list[0].Background = new System.Windows.Media.SolidColorBrush(color);
                }
            });
        }

        /// <summary>
        /// Moves keyboard focus to the registered BtnFocus button through the dispatcher; it does
        /// nothing if no activation has registered it.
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


    }
}

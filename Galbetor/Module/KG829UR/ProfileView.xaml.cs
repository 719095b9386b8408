/*
 * Code-behind for a keyboard profile page. On activation it binds the checkboxes, lighting
 * controls and two layout subviews to the view model. In bootloader mode it then collapses the
 * settings grids; otherwise it subscribes to a firmware message event and checks firmware status.
 * That status comes from running an external version tool, waiting for it to exit and reading bits
 * of its exit code. Static lists hold this view's effect combo box, color button and focus button,
 * so static setters can reach them on the UI dispatcher; activation refills the lists, so the
 * setters act on the most recently activated view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Galbetor.Module.KG829UR.Protocol;
using Galbetor.UI.KeyLayout;
using Legion.Haller;
using ReactiveUI;

namespace Galbetor.Module.KG829UR;

public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
{
    /// <summary>
    /// Shared by every instance; after activation each list holds one control, and the static
    /// setters do nothing unless the count is exactly one.
    /// </summary>
    private static readonly List<ComboBox> ComboBox_list = new();
    private static readonly List<Button> Button_list = new();
    private static readonly List<Button> Button_Focus = new();
    public ProfileView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            // The options are assigned here, and the SelectedIndex binding further down picks
            // among them by position.
            this.lighting_effect.ItemsSource = Lighting.EffectOptions;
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
            this.Bind(ViewModel, m => m.DisableCapsLock, v => v.CheckBoxCapsLock.IsChecked)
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
            // ConvertToSolidColorBrush carries the view model color to the button, and
            // ConvertToColor carries a changed background back to ColorPrimary.
            this.Bind(ViewModel, m => m.ColorPrimary, v => v.lighting_color.Background, ConvertToSolidColorBrush,
                    ConvertToColor)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, m => m.CommandColorAlt, v => v.lighting_color_alt)
                .DisposeWith(disposables);
            this.Bind(ViewModel, m => m.ColorAlt, v => v.lighting_color_alt.Background, ConvertToSolidColorBrush,
                    ConvertToColor)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, m => m.VisibilityColorAlt, v => v.lighting_color_alt.Visibility)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, m => m.VisibilityLayout, v => v.CustomPanel.Visibility)
                .DisposeWith(disposables);

            // In bootloader mode the three settings grids get zero margin, zero height and
            // Collapsed visibility, so only the firmware area takes space; the update button is
            // enabled and a recovery message is shown without running the version check.
            if (this.ViewModel.IsBootloader)
            {
                var margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                this.Grid_Keyboard.Margin = margin;
                this.Grid_GameMode.Margin = margin;
                this.Grid_Lighting.Margin = margin;
                this.Grid_Keyboard.Visibility = Visibility.Collapsed;
                this.Grid_Keyboard.Height = 0.0;
                this.Grid_GameMode.Visibility = Visibility.Collapsed;
                this.Grid_GameMode.Height = 0.0;
                this.Grid_Lighting.Visibility = Visibility.Collapsed;
                this.Grid_Lighting.Height = 0.0;
                this.btn_update_fw.IsEnabled = true;
                txt_FWUpdate.Text = Internationalization.FindString("Legion.FW.UpdateFailed");
                tbl_msg.Text = Internationalization.FindString("Legion.Bootloader.Recovery");
            }
            else
            {
                // Removing before adding keeps a single handler on the static event even if
                // activation repeats; the disposable removes it on deactivation, so a hidden view
                // stops re-running CheckStatus.
                MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
                MainWindow.Fw_Msg += ViewModel_Fw_Msg;
                Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);
                CheckStatus();
            }
            // Clearing first ensures each list holds only this view's controls, not those of an
            // earlier instance.
            ComboBox_list.Clear();
            Button_list.Clear();
            Button_Focus.Clear();
            ComboBox_list.Add(this.lighting_effect);
            Button_list.Add(this.lighting_color);
            Button_Focus.Add(this.BtnFocus);
            KeyLayoutButtonView_KB.Button_list.Clear();
            KeyboardLayoutView_KB.mButtonView_list.Clear();
        });
    }

    private void ViewModel_Fw_Msg()
    {
        CheckStatus();
    }

    private void Timer_Tick(object? sender, EventArgs e)
    {
        CheckStatus();
    }

    /// <summary>
    /// The cast throws InvalidCastException if the background is anything other than a
    /// SolidColorBrush.
    /// </summary>
    private Color ConvertToColor(Brush b)
    {
        return ((SolidColorBrush)b).Color;
    }

    private Brush ConvertToSolidColorBrush(Color c)
    {
        return new SolidColorBrush(c);
    }

    /// <summary>
    /// Starts the updater through the shell with the same argument string the version check uses;
    /// any exception, such as a missing executable, is swallowed without feedback.
    /// </summary>
    private void Update_fw_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Produces text of the form "device=KG829UR device_path=<path> extra=wired".
            var param = $"device={"KG829UR"} device_path={ViewModel.Device_Path.DevicePath} extra={"wired"}";
            var process = new System.Diagnostics.Process
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo("DeviceUpdate\\JalnoVia_Fw.exe", param)
            };
            process.StartInfo.UseShellExecute = true;
            process.Start();
        }
        catch (Exception)
        {
        }
    }

    public void CheckStatus()
    {
        try
        {
            // Invoke runs synchronously on the UI thread, and the version tool runs inside it, so
            // the UI waits until the tool exits; an exception leaves the button and message as
            // they were.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var param = $"device={"KG829UR"} device_path={ViewModel.Device_Path.DevicePath} extra={"wired"}";
                var msg = "";
                if (CheckFw_Update(param, ref msg))
                    btn_update_fw.IsEnabled = true;
                else
                    btn_update_fw.IsEnabled = false;
                tbl_msg.Text = msg;
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Exit-code bits decide the result: bit 0 clear means latest version (false). With bit 0 set,
    /// bit 6 or 7 means an update is unnecessary (false), and bit 5 or 4 shows the new-firmware
    /// text but still returns false. Only bit 0 alone among these returns true. Example: exit code
    /// 1 gives true, 33 (bits 0 and 5) gives false with the new-firmware text, and 65 gives the
    /// unnecessary text.
    /// </summary>
    public static bool CheckFw_Update(string param, ref string msg)
    {
        try
        {
            Process process = CreateProcessTasks("DeviceUpdate\\DeviceVersion.exe", param, true);
            process.Start();
            // Both streams are redirected, so they are read asynchronously while WaitForExit
            // blocks, which keeps the tool from stalling on a full pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();

            if (GetBitValue(process.ExitCode, 0))
            {
                if (GetBitValue(process.ExitCode, 6) || GetBitValue(process.ExitCode, 7))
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
            else if (!GetBitValue(process.ExitCode, 0))
            {
                msg = Internationalization.FindString("Legion.Firmware.Latest_version");
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }

        return false;
    }
    /// <summary>
    /// Redirecting the streams requires UseShellExecute to be false. CreateNoWindow takes the flag
    /// directly, so the version check's true suppresses the console window.
    /// </summary>
    public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
    {
        var process = new Process();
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
    /// Only the low byte is kept, so 256 reads as 0 and every bit is false. The mask doubles from 1
    /// to 128 to fill eight flags; for 0x21, flags 0 and 5 are true. An index above 7 throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static bool GetBitValue(int value, ushort index)
    {
        var buffer = (byte)value;
        var flag = new bool[8];
        var i = 0;
        var j = 1;

        while (i < 8)
        {
            flag[i] = (buffer & j) != 0;
            j <<= 1;
            i++;
        }

        return flag[index];
    }
    /// <summary>
    /// The counter is raised only when the index actually changes, and before the assignment, so it
    /// is already incremented when the new selection flows through the binding into LightingEffect.
    /// </summary>
    public static void SetLightingEffect(int intIdex)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (ComboBox_list.Count == 1)
                if (ComboBox_list[0].SelectedIndex != intIdex)
                {
                    DeviceClient.isLight_Change_Syc++;
                    ComboBox_list[0].SelectedIndex = intIdex;
                }
        });
    }
    /// <summary>
    /// The two-way background binding passes this brush back through ConvertToColor into
    /// ColorPrimary.
    /// </summary>
    public static void SetLightingColor(Color color)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (Button_list.Count == 1) Button_list[0].Background = new SolidColorBrush(color);
        });
    }
    /// <summary>
    /// Moves keyboard focus to BtnFocus, marshalled onto the UI thread like the other static
    /// setters.
    /// </summary>
    public static void SetButtonClick()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (Button_Focus.Count == 1)
                Button_Focus[0].Focus();
        });
    }
}

/*
 * Binds a profile view model to this control each time it is activated: the disable checkboxes,
 * the lighting effect list, the frequency slider, the two color buttons and the two key layout
 * views. When the view model reports bootloader mode, the keyboard and game mode areas collapse
 * and a recovery message shows. Otherwise the control listens for firmware messages and runs an
 * external version check, whose exit code bits set the update button and message text. Static
 * lists keep the controls of the latest activated instance, so static setters called from
 * elsewhere can change effect, color and focus on the UI thread.
 */
using Galbetor.Module.KG828U.Protocol;
using Galbetor.UI.KeyLayout;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Disposables;
using Legion.Haller;

namespace Galbetor.Module.KG828U
{
  
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
    {
        public ProfileView()
        {
            this.InitializeComponent();
            // Every binding and subscription added with DisposeWith is undone on deactivation, and
            // the whole block runs again on the next activation.
            this.WhenActivated(disposables => {
                // The effect options are assigned before the SelectedIndex binding below, so the
                // bound index has entries to select.
                this.lighting_effect.ItemsSource = Protocol.Lighting.EffectOptions;
                this.Bind(this.ViewModel, m => m.LightingLayoutViewModel, v => v.LayoutViewLighting.ViewModel).DisposeWith(disposables);
                this.Bind(this.ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel).DisposeWith(disposables);
                // Each checkbox is bound two-way, so toggling it writes the matching Disable flag
                // on the view model and the flag's changes move the checkbox.
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.DisableWin, (ProfileView v) => v.CheckBoxWin.IsChecked, null, null, null).DisposeWith(disposables);
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.DisableShiftTab, (ProfileView v) => v.CheckBoxShiftTab.IsChecked, null, null, null).DisposeWith(disposables);
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.DisableAltTab, (ProfileView v) => v.CheckBoxAltTab.IsChecked, null, null, null).DisposeWith(disposables);
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.DisableAltF4, (ProfileView v) => v.CheckBoxAltF4.IsChecked, null, null, null).DisposeWith(disposables);
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.DisableEJ, (ProfileView v) => v.CheckBoxEJ.IsChecked, null, null, null).DisposeWith(disposables);
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.DisableChange, (ProfileView v) => v.CheckBoxChange.IsChecked, null, null, null).DisposeWith(disposables);
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.DisableNotChange, (ProfileView v) => v.CheckBoxNotChange.IsChecked, null, null, null).DisposeWith(disposables);
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.DisableCapsLock, (ProfileView v) => v.CheckBoxCapsLock.IsChecked, null, null, null).DisposeWith(disposables);
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.DisableROMA, (ProfileView v) => v.CheckBoxROMA.IsChecked, null, null, null).DisposeWith(disposables);

                // LightingEffect is used as an index into the effect options, two-way, so picking
                // an entry writes its position back.
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.LightingEffect, (ProfileView v) => v.lighting_effect.SelectedIndex, null, null, null).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel,(ProfileViewModel m) => m.VisibilityFrequency, (ProfileView v) => v.FrequencyPanel.Visibility, null, null).DisposeWith(disposables);
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.Frequency, (ProfileView v) => v.SliderFreq.Value, null, null, null).DisposeWith(disposables);
                this.BindCommand<ProfileView, ProfileViewModel, ReactiveCommand<Unit, Unit>, Button>(this.ViewModel, (ProfileViewModel m) => m.CommandCustomActionClearAll, (ProfileView v) => v.ButtonClearAllAction, null).DisposeWith(disposables);
                this.BindCommand<ProfileView, ProfileViewModel, ReactiveCommand<Unit, Unit>, Button>(this.ViewModel, (ProfileViewModel m) => m.CommandColor, (ProfileView v) => v.lighting_color, null).DisposeWith(disposables);
                this.BindCommand<ProfileView, ProfileViewModel, ReactiveCommand<Unit, Unit>, Button>(this.ViewModel, (ProfileViewModel m) => m.CommandCustomLightingClearAll, (ProfileView v) => v.ButtonClearAllLighting, null).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (ProfileViewModel m) => m.VisibilityColor, (ProfileView v) => v.lighting_color.Visibility, null, null).DisposeWith(disposables);
                // Each ColorPrimary change makes a new SolidColorBrush for the button; the reverse
                // direction reads the Color of the background brush as a SolidColorBrush.
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.ColorPrimary, (ProfileView v) => v.lighting_color.Background, new Func<Color, Brush>(this.ConvertToSolidColorBrush), new Func<Brush, Color>(this.ConvertToColor)).DisposeWith(disposables);
                this.BindCommand<ProfileView, ProfileViewModel, ReactiveCommand<Unit, Unit>, Button>(this.ViewModel, (ProfileViewModel m) => m.CommandColorAlt, (ProfileView v) => v.lighting_color_alt, null).DisposeWith(disposables);
                this.Bind(this.ViewModel, (ProfileViewModel m) => m.ColorAlt, (ProfileView v) => v.lighting_color_alt.Background, new Func<Color, Brush>(this.ConvertToSolidColorBrush), new Func<Brush, Color>(this.ConvertToColor)).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (ProfileViewModel m) => m.VisibilityColorAlt, (ProfileView v) => v.lighting_color_alt.Visibility, null, null).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, (ProfileViewModel m) => m.VisibilityLayout, (ProfileView v) => v.CustomPanel.Visibility, null, null).DisposeWith(disposables);              

                // In bootloader mode no firmware check runs, the update button is enabled without
                // a check, and the two grids are hidden with zero height and margin so they take
                // no space.
                if (this.ViewModel.IsBootloader)
                {
                    Thickness thickness = new Thickness(0.0, 0.0, 0.0, 0.0);
                    this.Grid_Keyboard.Margin = thickness;
                    this.Grid_GameMode.Margin = thickness;
                    this.Grid_Keyboard.Visibility = Visibility.Hidden;
                    this.Grid_Keyboard.Height = 0.0;
                    this.Grid_GameMode.Visibility = Visibility.Hidden;
                    this.Grid_GameMode.Height = 0.0;
                    this.btn_update_fw.IsEnabled = true;
                    this.txt_FWUpdate.Text = Internationalization.FindString("Legion.FW.UpdateFailed");
                    this.tbl_msg.Text = Internationalization.FindString("Legion.Bootloader.Recovery");
                }
                else
                {
                    // WhenActivated runs on every activation. Removing before adding keeps a
                    // single handler, so one message triggers one CheckStatus. The handler is
                    // removed again on deactivation, so the static event does not keep this view.
                    MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
                    MainWindow.Fw_Msg += ViewModel_Fw_Msg;
                    Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);
                    // CheckStatus runs the version check and waits for it to exit before this
                    // activation continues.
                    CheckStatus();
                }

                // The static lists are emptied first, so after this block they hold only this
                // instance's controls, not controls from earlier activations or other instances.
                ComboBox_list.Clear();
                Button_list.Clear();
                Button_Focus.Clear();
                KeyLayoutButtonView_KB.Button_list.Clear();
                KeyboardLayoutView_KB.mButtonView_list.Clear();


                // Each list gets exactly one entry; the static setters act only when the Count is
                // 1.
                ComboBox_list.Add(lighting_effect);
                Button_list.Add(lighting_color);
                Button_Focus.Add(BtnFocus);
                

            });
        }
        /// <summary>
        /// Static, so the list is shared by all instances and read by the static setters.
        /// </summary>
        public static List<ComboBox> ComboBox_list = new List<ComboBox>();

        private static List<Button> Button_list = new List<Button>();
        private static List<Button> Button_Focus = new List<Button>();


        /// <summary>
        /// Called on each MainWindow.Fw_Msg while the view is active and reruns the firmware check.
        /// </summary>
        private void ViewModel_Fw_Msg()
        {
            this.CheckStatus();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            this.CheckStatus();
        }

        private Color ConvertToColor(Brush b)
        {
            return (b as SolidColorBrush).Color;
        }

        private Brush ConvertToSolidColorBrush(Color c)
        {
            return new SolidColorBrush(c);
        }

        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Yields text such as "device=KG828U device_path=<device path> extra=wired"; the
                // updater path is relative to the working directory.
                string param = string.Format("device={0} device_path={1} extra={2}", "KG828U", this.ViewModel.Device_Path.DevicePath, "wired");
                Process process = new Process();
                ProcessStartInfo processStart = new ProcessStartInfo("DeviceUpdate\\JalnoVia_Fw.exe", param);
                process.StartInfo = processStart;
                // Started through the shell, not waited on; a failure to start is caught and
                // ignored, and the button stays as it is.
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }
            catch (Exception ex)
            {            
            }
        }

        /// <summary>
        /// Marshals the work to the UI thread with Dispatcher.Invoke, so it can be called from
        /// threads that may not own the controls; the button state and message come from
        /// CheckFw_Update.
        /// </summary>
        public void CheckStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    string msg = "";

                    // Uses the same argument text as the updater. msg starts empty, so if the
                    // check throws, the message text is cleared.
                    if (CheckFw_Update(string.Format("device={0} device_path={1} extra={2}", "KG828U", this.ViewModel.Device_Path.DevicePath, "wired"), ref msg))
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
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs the version-check executable, waits for it, and reads the low byte of its exit
        /// code. It returns true only when bit 0 is set and bits 4 to 7 are clear. Exit code 1
        /// returns true with the new-firmware message; 0x21 (bits 0 and 5) returns false with the
        /// same message; 0x41 returns false with the unnecessary message; 0 returns false with the
        /// latest-version message.
        /// </summary>
        public static bool CheckFw_Update(string param, ref string msg)
        {
            try
            {
                Process process = CreateProcessTasks("DeviceUpdate\\DeviceVersion.exe", param, true);
                process.Start();
                // Output and error are redirected, so reading starts here without waiting for it
                // to finish; no line handlers are attached, so the lines go unused.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Blocks the calling thread, here the UI thread via CheckStatus, until the child
                // process ends.
                process.WaitForExit();
                if (GetBitValue(process.ExitCode, 0) == true)
                {
                    // Bits 6 and 7 are checked before bits 5 and 4, so if both groups are set the
                    // unnecessary message wins.
                    if ((GetBitValue(process.ExitCode, 6) == true) || (GetBitValue(process.ExitCode, 7) == true))
                    {
                        msg = Internationalization.FindString("Legion.Firmware.KeyboardUnnecessary_Text");
                        return false;
                    }
                    if (GetBitValue(process.ExitCode, 5) == true)
                    {
                        msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                        return false;
                    }
                    if (GetBitValue(process.ExitCode, 4) == true)
                    {
                        msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                        return false;
                    }
                    msg = Internationalization.FindString("Legion.Firmware.New_firmware");
                    return true;
                }
                else if(GetBitValue(process.ExitCode,0)==false )
                {
                    msg = Internationalization.FindString("Legion.Firmware.Latest_version");
                    return false;
                }
            }
            catch (Exception err)
            {
            }
            return false;
        }

     

        /// <summary>
        /// Builds the process but does not start it; the caller must call Start. Redirecting the
        /// streams requires UseShellExecute to be false. b_create_win is passed straight to
        /// CreateNoWindow, so true means no console window.
        /// </summary>
        public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
        {
            var process = new Process()
            {
                StartInfo = {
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

            return process;
        }

        /// <summary>
        /// Keeps only the low 8 bits of value, so index must be 0 to 7 or the array access throws.
        /// Example: 300 becomes 44 (0b00101100), so indexes 2, 3 and 5 are true.
        /// </summary>
        public static bool GetBitValue(int value, ushort index)
        {
            byte _value = (byte)value;

            bool[] bits = new bool[8];
            for (int i = 0, k = 1; i < 8; ++i, k <<= 1)
            {
                bits[i] = ((_value & k) == 0 ? false : true);
            }
            return bits[index];
        }

        /// <summary>
        /// Acts only when exactly one combo box is registered and its index differs from intIdex;
        /// then DeviceClient.isLight_Change_Syc goes up by one. The new SelectedIndex flows back to
        /// LightingEffect through the two-way binding.
        /// </summary>
        public static void SetLightingEffect(int intIdex)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if ((ComboBox_list.Count == 1) && (ComboBox_list[0].SelectedIndex != intIdex))
                {
                    DeviceClient.isLight_Change_Syc++;
                    ComboBox_list[0].SelectedIndex = intIdex;
                }
            }));
        }

        /// <summary>
        /// Replaces the background brush of the registered color button with a new brush of the
        /// given color, on the UI thread.
        /// </summary>
        public static void SetLightingColor(System.Windows.Media.Color color)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (Button_list.Count == 1)
                {
                    Button_list[0].Background = new System.Windows.Media.SolidColorBrush(color);
                }
            }));
        }


        /// <summary>
        /// Gives keyboard focus to the registered focus button on the UI thread; it does nothing
        /// when no instance has been activated.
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

/*
 * A WPF ReactiveUI control binds a mouse profile view model to lighting, low-battery colour,
 * paired-device and firmware-update controls, and lets the user toggle five mouse button images.
 * On each activation it wires bindings and commands, clears the shared static control lists and
 * runs a firmware check. That check launches an external version tool and reads bits of its exit
 * code. It then paints the button images from a selection byte. Each image shows one of four
 * variants, picked by string replacement in its source URI: imageA (off), imageB (off, hovered),
 * imageC (on) and imageD (on, hovered). A click rebuilds the byte from the images that show imageC
 * and writes it back to the view model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Galbetor.Module.RG66.Protocol;
using Galbetor.UI.KeyLayout;
using ReactiveUI;

namespace Galbetor.Module.RG66
{
    /// <summary>
    /// 設定滑鼠按鍵、模式、移動速度
    /// </summary>
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
    {
        /// <summary>
        /// These lists are static, so every ProfileView instance shares them, and each activation
        /// clears them. The static Set… helpers act only when a list holds exactly one control.
        /// </summary>
        private static List<ComboBox> ComboBox_list = new List<ComboBox>();
        private static List<CheckBox> CheckBox_list = new List<CheckBox>();
        private static List<Button> Button_Focus = new List<Button>();
        /// <summary>
        /// This list is per instance. Its index equals the bit index in SelectedMouseBtns: 0 is
        /// left, 1 right, 2 wheel, 3 side 1 and 4 side 2.
        /// </summary>
        private List<Image> Image_list = new List<Image>();
        private System.Windows.Threading.DispatcherTimer timer;
        public ProfileView()
        {
            InitializeComponent();
            // Everything registered with DisposeWith is torn down on deactivation, and this block
            // runs again on the next activation.
            this.WhenActivated(disposables =>
            {
                lighting_effect_0.ItemsSource = Lighting.EffectOptions;
                this.Bind(ViewModel, vm => vm.LightingEffect0, v => v.lighting_effect_0.SelectedIndex).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.VisibilityFrequency, v => v.FrequencyPanel.Visibility).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.Frequency, v => v.SliderFreq.Value).DisposeWith(disposables);
                // 點下按鈕，產生顏色對話方塊
                this.BindCommand(ViewModel, vm => vm.CommandColor0, v => v.lighting_color).DisposeWith(disposables);
                // 顯示顏色
                this.OneWayBind(ViewModel, vm => vm.VisibilityColor0, v => v.lighting_color.Visibility).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.VisibilityRandomColor, v => v.CheckBoxRandom.Visibility).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.RandomColor, v => v.CheckBoxRandom.IsChecked).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.VisibilityColorOff, v => v.imageColorOff.Visibility).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.VisibilitySpMouseButton, v => v.SP_MouseButton.Visibility).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.UsbBackLight, v => v.CheckBoxUsbBackLight.IsChecked).DisposeWith(disposables);
                // The two-way colour binding wraps a Color in a new SolidColorBrush. On the way
                // back it reads the brush's Color, so the background must stay a SolidColorBrush.
                this.Bind(ViewModel, vm => vm.Color0, v => v.lighting_color.Background, ConvertToSolidColorBrush, ConvertToColor).DisposeWith(disposables);

                // Add new driver
                this.BindCommand(ViewModel, vm => vm.CommandDevicePair, v => v.ButtonAddNewDriver).DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.CommandLowBatteryColor1, v => v.LowBattery_Color1).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CommandLowBatteryColor2, v => v.LowBattery_Color2).DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.LowBatteryColor1, v => v.LowBattery_Color1.Background, ConvertToSolidColorBrush, ConvertToColor).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.LowBatteryColor2, v => v.LowBattery_Color2.Background, ConvertToSolidColorBrush, ConvertToColor).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.VisibilityDriverTitle, v => v.Grid_DriverTitle.Visibility).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.VisibilityDriver_1, v => v.Grid_Driver_1.Visibility).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.VisibilityDriver_2, v => v.Grid_Driver_2.Visibility).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.DriverName_1, v => v.DriverName_1.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DriverName_2, v => v.DriverName_2.Text).DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.DriverLowBattery_1, v => v.DriverLowBattery_1.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.DriverLowBattery_2, v => v.DriverLowBattery_2.IsChecked).DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.DriverConnecting_1, v => v.DriverConnecting_1.Source).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.DriverConnecting_2, v => v.DriverConnecting_2.Source).DisposeWith(disposables);
                // A device counts as connected unless the bound image's string form contains
                // "Disconnecting". A null image also shows the connected tooltip.
                this.OneWayBind(ViewModel, vm => vm.DriverConnecting_1, v => v.DriverConnecting_1.ToolTip, i => (i == null || !i.ToString().Contains("Disconnecting")) ? Legion.Haller.Internationalization.FindString("sytemex.Mouse_DeviceConnected") : Legion.Haller.Internationalization.FindString("sytemex.Mouse_DeviceNotConnected")).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DriverConnecting_2, v => v.DriverConnecting_2.ToolTip, i => (i == null || !i.ToString().Contains("Disconnecting")) ? Legion.Haller.Internationalization.FindString("sytemex.Mouse_DeviceConnected") : Legion.Haller.Internationalization.FindString("sytemex.Mouse_DeviceNotConnected")).DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.CommandDriverDelete1, v => v.DriverDelete_1).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CommandDriverDelete2, v => v.DriverDelete_2).DisposeWith(disposables);

                // The lists are cleared before anything is added, so controls left over from an
                // earlier activation or instance are dropped.
                ComboBox_list.Clear();
                CheckBox_list.Clear();
                Button_Focus.Clear();
                Image_list.Clear();

                KeyLayoutButtonView.Button_list.Clear();

                // CheckStatus waits for the external version tool to exit. Activation is held up
                // until it finishes.
                CheckStatus();

                // The order of these additions sets the bit mapping. Changing it swaps which bit
                // each image reads and writes.
                Image_list.Add(imageMouse_Left_0);
                Image_list.Add(imageMouse_Right_1);
                Image_list.Add(imageMouse_Wheel_2);
                Image_list.Add(imageMouse_Side1_3);
                Image_list.Add(imageMouse_Side2_4);
                // This call must follow filling Image_list, because it indexes images 0 through 4
                // directly.
                SelectedMouseBtns();
            });

        }
        /// <summary>
        /// Reruns the firmware check and refreshes the update panel and message text.
        /// </summary>
        private void ViewModel_Fw_Msg()
        {
            CheckStatus();
        }
        /// <summary>
        /// Each tick repeats the same firmware check as ViewModel_Fw_Msg.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            CheckStatus();
        }
        /// <summary>
        /// Maps false to Hidden, not Collapsed, so the element keeps its layout space.
        /// </summary>
        private Visibility BoolVisibility(bool arg)
        {
            if (!arg)
                return Visibility.Hidden;

            return Visibility.Visible;
        }
        /// <summary>
        /// Hidden and Collapsed both become Visible, and Visible becomes Hidden.
        /// </summary>
        private Visibility NotVisibility(System.Windows.Visibility arg)
        {
            if (arg != Visibility.Visible)
                return Visibility.Visible;

            return Visibility.Hidden;
        }
        /// <summary>
        /// Assumes a SolidColorBrush, which is what ConvertToSolidColorBrush produces for the
        /// colour bindings.
        /// </summary>
        private Color ConvertToColor(Brush b)
        {
            return (b as SolidColorBrush).Color;
        }
        private Brush ConvertToSolidColorBrush(Color c)
        {
            return new SolidColorBrush(c);
        }
        private void LightingStack1_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        private void LightingStack1_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        #region Fw Update
        /// <summary>
        /// Only the exit code's low byte is used. If bit 0 is set, bits 6 or 7, then 5, then 4 are
        /// tested in that priority, and each yields its own message and false. With none of them
        /// set it returns true. If bit 0 is clear, it returns false with the latest-version
        /// message. Example: exit code 0x21 sets bits 0 and 5, giving the missing-dongle message
        /// and false. Any exception, such as a missing tool, returns false and leaves msg
        /// untouched.
        /// </summary>
        public static bool CheckFw_Update(string param, ref string msg)
        {
            try
            {
                // Passing true hides the console window, because CreateProcessTasks assigns this
                // flag to CreateNoWindow.
                Process process = CreateProcessTasks(@"DeviceUpdate\DeviceVersion.exe", param, true);
                process.Start();
                // Both redirected streams are drained asynchronously so the child cannot stall on
                // a full pipe. No handler is attached here, so the lines are discarded.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();

                if (GetBitValue(process.ExitCode, 0))
                {
                    if (GetBitValue(process.ExitCode, 6) || GetBitValue(process.ExitCode, 7))
                    {
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.M600Unnecessary_Text");
                        return false;
                    }
                    if (GetBitValue(process.ExitCode, 5))
                    {
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.Lack_M600Dongle_Text");
                        return false;
                    }
                    if (GetBitValue(process.ExitCode, 4))
                    {
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.Lack_M600Mouse_Text");
                        return false;
                    }

                    msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.New_firmware");//fw update
                    return true;
                }
                else if (!GetBitValue(process.ExitCode, 0))
                {
                    msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.Latest_version");
                    return false;
                }
            }
            catch (System.Exception)
            {
            }

            return false;
        }
        /// <summary>
        /// Truncates value to its low 8 bits and tests bit index. An index above 7 throws
        /// IndexOutOfRangeException. Example: 0x121 truncates to 0x21, so indexes 0 and 5 return
        /// true.
        /// </summary>
        public static bool GetBitValue(int value, ushort index)
        {
            byte val = (byte)value;
            bool[] flags = new bool[8];
            for (int i = 0, mask = 1; i < 8; i++, mask <<= 1)
            {
                flags[i] = (val & mask) != 0;
            }
            return flags[index];
        }

        /// <summary>
        /// Builds the process but does not start it; the caller calls Start. Redirecting the
        /// streams requires UseShellExecute to be false. EnableRaisingEvents lets Exited fire.
        /// </summary>
        public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
        {
            Process process = new Process
            {
                StartInfo =
                { FileName = exe_path, Arguments = str_arguments, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
                // 導向 stdout
                , RedirectStandardError = true// 導向 stderr
                , CreateNoWindow = b_create_win // 不顯示 dos 視窗
            },
                EnableRaisingEvents = true
            };
            return process;
        }
        /// <summary>
        /// Starts the firmware tool through the shell with the same argument string the version
        /// check uses, and does not wait for it. Launch failures are swallowed.
        /// </summary>
        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string arg = string.Format("device={0} device_path={1} extra={2}", "EG02A", this.ViewModel.Device_Path.DevicePath, "wired");
                Process newProcess = new Process();
                ProcessStartInfo newProcessInfo = new ProcessStartInfo(@"DeviceUpdate\JalnoVia_Fw.exe", arg);
                newProcess.StartInfo = newProcessInfo;
                newProcess.StartInfo.UseShellExecute = true;
                newProcess.Start();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the check synchronously on the UI thread, so the UI is blocked
        /// while the tool runs. The update grid shows only when the check returns true. Both text
        /// blocks get msg either way, which stays empty if the check threw.
        /// </summary>
        public void CheckStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    string msg = "";
                    if (CheckFw_Update(string.Format("device={0} device_path={1} extra={2}", "EG02A", this.ViewModel.Device_Path.DevicePath, "wired"), ref msg))
                    {
                        this.btn_update_fw.IsEnabled = true;
                        this.Grid_DeviceUpdate.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.btn_update_fw.IsEnabled = false;
                        this.Grid_DeviceUpdate.Visibility = Visibility.Collapsed;
                    }
                    this.tbl_msg.Text = msg;
                    this.tbl_Upgrade.Text = msg;
                });
            }
            catch (System.Exception)
            {
            }
        }
        #endregion

        #region Modify UI

        // 切換燈效
        public static void SetLightingEffect(int intIdex)
        {
            // Safe to call from any thread, since the work is marshalled to the dispatcher. It
            // does nothing unless exactly one combo box is registered.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ComboBox_list.Count == 1)
                {
                    ComboBox_list[0].SelectedIndex = intIdex;
                }
            });
        }

        // 藉由更換Focus，讓監控程式偵測有無讀取
        public static void SetButtonClick()
        {
            // Does nothing unless exactly one button is registered.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Button_Focus.Count == 1)
                {
                    Button_Focus[0].Focus();
                }
            });
        }

        /// <summary>
        /// Does nothing unless exactly one check box is registered.
        /// </summary>
        public static void SetCheckBox(bool isBool)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (CheckBox_list.Count == 1)
                {
                    CheckBox_list[0].IsChecked = isBool;
                }
            });
        }
        #endregion

        #region MouseButton
        /// <summary>
        /// Pads the binary form to at least five digits and keeps the last five, so bits above 4
        /// are dropped. It then reverses the result so list index i holds bit i. Example: 0x0B is
        /// "1011", padded and cut to "01011", reversed to 1,1,0,1,0, meaning bits 0, 1 and 3 are
        /// set.
        /// </summary>
        public List<string> GetBtyeString(byte b)
        {
            string text = Convert.ToString(b, 2);
            text = "00000" + text;
            text = text.Substring(text.Length - 5, 5);
            List<string> array = new List<string>(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                array.Add(text.Substring(i, 1));
            }
            array.Reverse();

            return array;
        }
        /// <summary>
        /// Swaps only between imageA and imageC, so a hover variant (B or D) is left as it is. This
        /// relies on Image_list holding five images.
        /// </summary>
        private void SelectedMouseBtns()
        {
            byte tmpByte = ViewModel.SelectedMouseBtns;

            List<string> chkList = GetBtyeString(tmpByte);
            for (int i = 0; i < chkList.Count; i++)
            {
                string tmpPath = Image_list[i].Source.ToString();
                if (chkList[i] == "1")
                {
                    Image_list[i].Source = new BitmapImage(new Uri(tmpPath.Replace("imageA", "imageC")));
                }
                else
                {
                    Image_list[i].Source = new BitmapImage(new Uri(tmpPath.Replace("imageC", "imageA")));
                }
            }
        }
        /// <summary>
        /// Takes the third underscore-separated part of the name as the bit index, so
        /// "imageMouse_Side1_3" gives 3. It returns "0" if parsing fails or the index is out of
        /// range.
        /// </summary>
        private string GetMouseImage_Val(string name)
        {
            string flag = "0";
            try
            {
                int index = Convert.ToInt16(name.Split('_')[2]);
                flag = this.GetBtyeString(this.ViewModel.SelectedMouseBtns)[index];
            }
            catch (System.Exception)
            {
            }

            return flag;
        }
        /// <summary>
        /// Moves to the hovered variant: imageA becomes imageB, and otherwise imageC becomes
        /// imageD.
        /// </summary>
        private void MouseImage_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Image img = (Image)sender;

            string path = img.Source.ToString();

            if (path.Contains("A"))
            {
                img.Source = new BitmapImage(new Uri(path.Replace("imageA", "imageB")));
            }
            else
            {
                img.Source = new BitmapImage(new Uri(path.Replace("imageC", "imageD")));
            }
        }
        /// <summary>
        /// Chooses the un-hovered variant from the view model's bit rather than the image path.
        /// </summary>
        private void MouseImage_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Image img = (Image)sender;

            string path = img.Source.ToString();

            if (GetMouseImage_Val(img.Name)=="1")
            {
                img.Source = new BitmapImage(new Uri(path.Replace("imageD", "imageC")));
            }
            else
            {
                img.Source = new BitmapImage(new Uri(path.Replace("imageB", "imageA")));
            }
        }
        /// <summary>
        /// Flips the clicked image. A set bit sends any variant to imageA, and a clear bit sends it
        /// to imageC.
        /// </summary>
        private void MouseImage_MouseDown(object sender, System.Windows.RoutedEventArgs e)
        {
            Image img = (Image)sender;

            string path = img.Source.ToString();
            string isDefault = "0";

            int num = Convert.ToInt16(img.Name.Split('_')[2]);
            isDefault = GetBtyeString(this.ViewModel.SelectedMouseBtns)[num];

            string tmpStr = path;
            if (isDefault == "1")
            {
                tmpStr = tmpStr.Replace("imageB", "imageA");
                tmpStr = tmpStr.Replace("imageC", "imageA");
                tmpStr = tmpStr.Replace("imageD", "imageA");
            }
            else
            {
                tmpStr = tmpStr.Replace("imageA", "imageC");
                tmpStr = tmpStr.Replace("imageB", "imageC");
                tmpStr = tmpStr.Replace("imageD", "imageC");
            }

            img.Source = new BitmapImage(new Uri(tmpStr));

            string tmpbyte = "";
            // Walks from the last image to the first, so the string's first character is bit 4.
            // Example: images 0 and 2 showing imageC give "00101", which is 5.
            for (int i = Image_list.Count - 1; i >= 0; i--)
            {
                if (Image_list[i].Source.ToString().Contains("imageC"))
                {
                    tmpbyte += "1";
                }
                else
                {
                    tmpbyte += "0";
                }
            }
            // There are at most five digits, so the result is at most 31 and the byte cast loses
            // nothing.
            int result = Convert.ToInt32(tmpbyte, 2);

            ViewModel.SelectedMouseBtns = (byte)result;
        }
        #endregion
    }
}

/*
 * Code-behind for the KG828UR profile page: on each activation it binds the page's checkboxes,
 * lighting effect picker, colour buttons, frequency slider and layout views to ProfileViewModel,
 * then either shows a bootloader recovery state or runs an external version checker to decide
 * whether the firmware update button is enabled. The check is rerun whenever MainWindow raises
 * Fw_Msg. Static lists keep the current view's effect combo box, colour button and focus button,
 * so the static Set* methods can reach that view's controls from other code on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using ReactiveUI;
using Galbetor.UI;
using Galbetor.UI.KeyLayout;
using Galbetor.Module.KG828UR.Protocol;

namespace Galbetor.Module.KG828UR
{
    /// <summary>
    /// Interaction logic for ProfileView.xaml
    /// </summary>
    public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
    {
	/// <summary>
	/// Hold at most one control each: every activation clears these lists and adds the current
	/// view's control, so the static setters only reach the most recently activated view.
	/// </summary>
	static private List<ComboBox> ComboBox_list = new List< ComboBox >( );
	
	static private List<Button> Button_list = new List< Button >( );
	static private List<Button> Button_Focus = new List< Button >( );

        public ProfileView()
        {
            InitializeComponent();
            

            // Everything here runs on each activation; bindings and the Fw_Msg subscription are
            // tied to the disposables and end on deactivation.
            this.WhenActivated(disposables =>
            {
                // The effect list is set before the LightingEffect binding so the bound
                // SelectedIndex refers to an existing item.
                lighting_effect.ItemsSource = Lighting.EffectOptions;

                this.Bind(ViewModel, m => m.LightingLayoutViewModel, v => v.LayoutViewLighting.ViewModel).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel).DisposeWith(disposables);

                this.Bind(ViewModel, m => m.DisableWin, v => v.CheckBoxWin.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableShiftTab, v => v.CheckBoxShiftTab.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableAltTab, v => v.CheckBoxAltTab.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableAltF4, v => v.CheckBoxAltF4.IsChecked).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.DisableCapsLock, v => v.CheckBoxCapsLock.IsChecked).DisposeWith(disposables);

                this.Bind(ViewModel, m => m.UsbBackLight, v => v.CheckBoxUsbBackLight.IsChecked).DisposeWith(disposables);

                this.Bind(ViewModel, m => m.LightingEffect, v => v.lighting_effect.SelectedIndex).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityFrequency, v => v.FrequencyPanel.Visibility).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.Frequency, v => v.SliderFreq.Value).DisposeWith(disposables);

                this.BindCommand(ViewModel, m => m.CommandCustomActionClearAll, v => v.ButtonClearAllAction).DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandColor, v => v.lighting_color).DisposeWith(disposables);
                this.BindCommand(ViewModel, m => m.CommandCustomLightingClearAll, v => v.ButtonClearAllLighting).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityColor, v => v.lighting_color.Visibility).DisposeWith(disposables);
                // The view model holds a Color, while the button holds a Brush; the two converters
                // translate each way, so Background must stay a SolidColorBrush.
                this.Bind(ViewModel, m => m.ColorPrimary, v => v.lighting_color.Background,
                    ConvertToSolidColorBrush, ConvertToColor).DisposeWith(disposables);

                this.BindCommand(ViewModel, m => m.CommandColorAlt, v => v.lighting_color_alt).DisposeWith(disposables);
                this.Bind(ViewModel, m => m.ColorAlt, v => v.lighting_color_alt.Background,
                    ConvertToSolidColorBrush, ConvertToColor).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityColorAlt, v => v.lighting_color_alt.Visibility).DisposeWith(disposables);
                this.OneWayBind(ViewModel, m => m.VisibilityLayout, v => v.CustomPanel.Visibility).DisposeWith(disposables);

                // In bootloader mode the keyboard, game mode and lighting sections are collapsed
                // to zero height and margin, the update button is forced on and no version check
                // is made.
                if (ViewModel.IsBootloader)
                {
                    Thickness td = new Thickness(0, 0, 0, 0);

                    Grid_Keyboard.Margin = (Thickness)td;
                    Grid_GameMode.Margin = (Thickness)td;
                    Grid_Lighting.Margin = (Thickness)td;
                    Grid_Keyboard.Visibility = Visibility.Collapsed;
                    Grid_Keyboard.Height = 0;
                    Grid_GameMode.Visibility = Visibility.Collapsed;
                    Grid_GameMode.Height = 0;
                    Grid_Lighting.Visibility = Visibility.Collapsed;
                    Grid_Lighting.Height = 0;

                    btn_update_fw.IsEnabled = true;
                    txt_FWUpdate.Text = Legion.Haller.Internationalization.FindString("Legion.FW.UpdateFailed");
                    tbl_msg.Text = Legion.Haller.Internationalization.FindString("Legion.Bootloader.Recovery");
                }
                else
                {

                    // Removing before adding keeps a single subscription across repeated
                    // activations; a new delegate for the same target and method compares equal,
                    // so the removal matches.
                    MainWindow.Fw_Msg -= new MainWindow.Fw_Msg_Event(ViewModel_Fw_Msg);
                    MainWindow.Fw_Msg += new MainWindow.Fw_Msg_Event(ViewModel_Fw_Msg);					
                    Disposable.Create(() => MainWindow.Fw_Msg -= new MainWindow.Fw_Msg_Event(ViewModel_Fw_Msg)).DisposeWith(disposables);
                    // The initial check runs at activation; later checks come from Fw_Msg.
                    CheckStatus();
                }

		// Cleared and refilled on every activation so the lists never hold controls from an
		// earlier activation.
		ComboBox_list.Clear( );
		Button_list.Clear( );
		Button_Focus.Clear( );

		Galbetor.UI.KeyLayout.KeyLayoutButtonView_KB.Button_list.Clear( );
		Galbetor.UI.KeyLayout.KeyboardLayoutView_KB.mButtonView_list.Clear( );
		ComboBox_list.Add( lighting_effect );
		Button_list.Add( lighting_color );
		Button_Focus.Add( BtnFocus );
            });
        }

        private void ViewModel_Fw_Msg()
        {
            CheckStatus();
        }


        void Timer_Tick(object sender, EventArgs e)
        {
            CheckStatus();
        }


        /// <summary>
        /// The 'as' cast yields null for any brush that is not a SolidColorBrush, so reading .Color
        /// would then throw.
        /// </summary>
        Color ConvertToColor(Brush b) => (b as SolidColorBrush).Color;
        Brush ConvertToSolidColorBrush(Color c) => new SolidColorBrush(c);

        /// <summary>
        /// Starts the updater with the same device, path and "wired" arguments used for the version
        /// check, through the shell, and returns without waiting for it.
        /// </summary>
        private void Update_fw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string param = string.Format("device={0} device_path={1} extra={2}", "KG828UR", ViewModel.Device_Path.DevicePath, "wired");
                var process = new Process();
                var startInfo = new ProcessStartInfo(@"DeviceUpdate\JalnoVia_Fw.exe", param);
                process.StartInfo = startInfo;
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher, so the external checker blocks the UI thread
        /// until it exits; the message text is set whatever the result.
        /// </summary>
        public void CheckStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    string fwmsg = "";
                    if (CheckFw_Update(string.Format("device={0} device_path={1} extra={2}", "KG828UR", ViewModel.Device_Path.DevicePath, "wired"), ref fwmsg))
                    {
                        btn_update_fw.IsEnabled = true;
                    }
                    else
                    {
                        btn_update_fw.IsEnabled = false;
                    }
                    tbl_msg.Text = fwmsg;
                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Decides from bits of the checker's exit code, tested in order. Bit 0 set with bit 6 or 7
        /// gives the KeyboardUnnecessary text and false; with bit 5 or bit 4 (and not 6/7) the
        /// New_firmware text and false; with none of them the New_firmware text and true. Bit 0
        /// clear gives Latest_version and false. Example: exit code 0x21 has bits 0 and 5, so false
        /// with New_firmware; 0x01 returns true. If starting the process fails, msg is left as
        /// passed in and false is returned.
        /// </summary>
        public static bool CheckFw_Update(string param, ref string msg)
        {
            try
            {
                var process = CreateProcessTasks(@"DeviceUpdate\DeviceVersion.exe", param, true);

                process.Start();
                // Output and error are read asynchronously with no handlers attached, draining the
                // redirected pipes so the child cannot stall on a full buffer while WaitForExit
                // blocks.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
                
                if (GetBitValue(process.ExitCode, 0))
                {                    
                    if (GetBitValue(process.ExitCode, 6) || GetBitValue(process.ExitCode, 7))
                    {
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.KeyboardUnnecessary_Text");
                        return false;
                    }

                    if (GetBitValue(process.ExitCode, 5))
                    {
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.New_firmware");
                        return false;
                    }

                    if (GetBitValue(process.ExitCode, 4))
                    {
                        msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.New_firmware");
                        return false;
                    }
					
                    msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.New_firmware");
                    return true;
                }

                // Reached only when bit 0 is clear, so this branch always applies here.
                if (!GetBitValue(process.ExitCode, 0))
                {
                    msg = Legion.Haller.Internationalization.FindString("Legion.Firmware.Latest_version");
                    return false;
                }
            }
            catch (Exception ex)
            {

            }

            return false;
        }       

        /// <summary>
        /// UseShellExecute must be false for stream redirection; the b_create_win flag maps
        /// directly to CreateNoWindow, so passing true hides the console.
        /// </summary>
        public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
        {
            return new Process()
            {
                StartInfo = new ProcessStartInfo()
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
        /// Only the low byte of value is examined, so index must be 0 to 7. Example: value 0x121
        /// truncates to 0x21, giving true for indexes 0 and 5.
        /// </summary>
        public static bool GetBitValue(int value, UInt16 index)
        {
            byte newValue = (byte)value;
            bool[] temp = new bool[8];
            for (int i = 0, flag = 0x01; i < 8; i++)
            {
                temp[i] = (newValue & flag) == 0 ? false : true;
                flag = flag << 1;
            }

            return temp[index];
        }  
	
        /// <summary>
        /// Acts only when exactly one combo box is registered and the index actually differs; the
        /// counter is raised before the assignment, so it is already incremented when the selection
        /// change flows through the LightingEffect binding.
        /// </summary>
        public static void SetLightingEffect(Int32 intIdex)
        {	    
		Application.Current.Dispatcher.Invoke(() =>
                {
			if( ComboBox_list.Count == 1)
			{
				if( ComboBox_list[0].SelectedIndex != intIdex )
				{
					DeviceClient.isLight_Change_Syc++;
					ComboBox_list[0].SelectedIndex = intIdex;
				}
			}
                });
        }

	
        /// <summary>
        /// Sets the registered colour button's background directly on the UI thread; nothing
        /// happens if no view has been activated.
        /// </summary>
        public static void SetLightingColor(Color color)
        {	    
		Application.Current.Dispatcher.Invoke(() =>
                {
			if( Button_list.Count == 1)
			{	
				Button_list[0].Background = new SolidColorBrush(color ); 				
			}
                });
        }

	
        /// <summary>
        /// Moves keyboard focus to the registered focus button of the most recently activated view.
        /// </summary>
        public static void SetButtonClick()
        {	    
		Application.Current.Dispatcher.Invoke(() =>
                {
			if( Button_Focus.Count == 1)
			{				
				Button_Focus[0].Focus( );
			}
                });
        }	
    }
}

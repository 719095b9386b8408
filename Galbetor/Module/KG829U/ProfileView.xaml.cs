/*
 * Code-behind for a keyboard profile page. On activation it binds view-model settings for disabled
 * keys, lighting effect, colours and frequency to the controls. It then either shows a bootloader
 * recovery state or checks firmware status. That check runs an external version tool, reads bits
 * of its exit code, and enables the update button to match. Static lists hold this view's effect
 * combo box, colour button and focus button so the static setters can change them on the UI
 * thread. The lists are cleared and refilled on each activation, so the setters reach the most
 * recently activated view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Legion.Haller;
using ReactiveUI;

using Galbetor.UI.KeyLayout;
using Brush = System.Windows.Media.Brush;
using UserControl = System.Windows.Controls.UserControl;

namespace Galbetor.Module.KG829U
{
	public partial class ProfileView : ReactiveUserControl<ProfileViewModel>
	{
		/// <summary>
		/// Holds the effect combo box from activation; SetLightingEffect acts only when the list
		/// has exactly one entry.
		/// </summary>
		public static List<ComboBox> ComboBox_list = new List<ComboBox>();
		/// <summary>
		/// Colour button target for SetLightingColor, used under the same one-entry rule.
		/// </summary>
		static List<Button> Button_list = new List<Button>();
		/// <summary>
		/// Focus target for SetButtonClick, used under the same one-entry rule.
		/// </summary>
		private static List<Button> Button_Focus = new List<Button>();

		public ProfileView()
		{
			InitializeComponent();

			// Every binding and the firmware-event subscription go into disposables, so they are
			// released when the view deactivates.
			this.WhenActivated(
				disposables =>
				{
					// The effect items are assigned before LightingEffect is bound to
					// SelectedIndex, so the bound index refers to a populated list.
					lighting_effect.ItemsSource = Protocol.Lighting.EffectOptions;

					this.Bind(ViewModel, m => m.LightingLayoutViewModel, v => v.LayoutViewLighting.ViewModel)
						.DisposeWith(disposables);

					this.Bind(ViewModel, m => m.KeyActionViewModel, v => v.LayoutViewAction.ViewModel)
						.DisposeWith(disposables);

					this.Bind(ViewModel, m => m.DisableWin, v => v.CheckBoxWin.IsChecked)
						.DisposeWith(disposables);

					this.Bind(
							ViewModel,
							m => m.DisableShiftTab,
							v => v.CheckBoxShiftTab.IsChecked
						)
						.DisposeWith(disposables);

					this.Bind(
							ViewModel,
							m => m.DisableAltTab,
							v => v.CheckBoxAltTab.IsChecked
						)
						.DisposeWith(disposables);

					this.Bind(
							ViewModel,
							m => m.DisableAltF4,
							v => v.CheckBoxAltF4.IsChecked
						)
						.DisposeWith(disposables);

					this.Bind(ViewModel, m => m.DisableEJ, v => v.CheckBoxEJ.IsChecked)
						.DisposeWith(disposables);

					this.Bind(
							ViewModel,
							m => m.DisableChange,
							v => v.CheckBoxChange.IsChecked
						)
						.DisposeWith(disposables);

					this.Bind(
							ViewModel,
							m => m.DisableNotChange,
							v => v.CheckBoxNotChange.IsChecked
						)
						.DisposeWith(disposables);

					this.Bind(
							ViewModel,
							m => m.DisableCapsLock,
							v => v.CheckBoxCapsLock.IsChecked
						)
						.DisposeWith(disposables);

					this.Bind(
							ViewModel,
							m => m.DisableROMA,
							v => v.CheckBoxROMA.IsChecked
						)
						.DisposeWith(disposables);

					this.Bind(ViewModel, m => m.LightingEffect, v => v.lighting_effect.SelectedIndex)
						.DisposeWith(disposables);

					this.OneWayBind(
							ViewModel,
							m => m.VisibilityFrequency,
							v => v.FrequencyPanel.Visibility
						)
						.DisposeWith(disposables);

					this.Bind(ViewModel, m => m.Frequency, v => v.SliderFreq.Value)
						.DisposeWith(disposables);

					this.BindCommand(
							ViewModel,
							m => m.CommandCustomActionClearAll,
							v => v.ButtonClearAllAction
						)
						.DisposeWith(disposables);

					this.BindCommand(ViewModel, m => m.CommandColor, v => v.lighting_color)
						.DisposeWith(disposables);

					this.BindCommand(
							ViewModel,
							m => m.CommandCustomLightingClearAll,
							v => v.ButtonClearAllLighting
						)
						.DisposeWith(disposables);

					this.OneWayBind(
							ViewModel,
							m => m.VisibilityColor,
							v => v.lighting_color.Visibility
						)
						.DisposeWith(disposables);

					// The view model holds a Color, while the button background is a Brush; the
					// two converters translate in each direction.
					this.Bind(
							ViewModel,
							m => m.ColorPrimary,
							v => v.lighting_color.Background,
							ConvertToSolidColorBrush,
							ConvertToColor
						)
						.DisposeWith(disposables);

					this.BindCommand(ViewModel, m => m.CommandColorAlt, v => v.lighting_color_alt)
						.DisposeWith(disposables);

					this.Bind(
							ViewModel,
							m => m.ColorAlt,
							v => v.lighting_color_alt.Background,
							ConvertToSolidColorBrush,
							ConvertToColor
						)
						.DisposeWith(disposables);

					this.OneWayBind(
							ViewModel,
							m => m.VisibilityColorAlt,
							v => v.lighting_color_alt.Visibility
						)
						.DisposeWith(disposables);

					this.OneWayBind(
							ViewModel,
							m => m.VisibilityLayout,
							v => v.CustomPanel.Visibility
						)
						.DisposeWith(disposables);

					// In bootloader mode the keyboard and game-mode grids are collapsed with zero
					// margin and height. The update button is enabled and recovery text is shown
					// without running the version check.
					if (ViewModel.IsBootloader)
					{
						Thickness marginrect = new Thickness(0, 0, 0, 0);

						Grid_Keyboard.Margin = marginrect;
						Grid_GameMode.Margin = marginrect;

						Grid_Keyboard.Visibility = Visibility.Collapsed;
						Grid_Keyboard.Height = 0;
						Grid_GameMode.Visibility = Visibility.Collapsed;
						Grid_GameMode.Height = 0;
						btn_update_fw.IsEnabled = true;
						txt_FWUpdate.Text = Internationalization.FindString("Legion.FW.UpdateFailed");
						tbl_msg.Text = Internationalization.FindString("Legion.Bootloader.Recovery");
					}
					else
					{
						// Removing the handler before adding it keeps repeated activations from
						// stacking duplicate handlers. The Disposable below removes it again on
						// deactivation.
						MainWindow.Fw_Msg -= ViewModel_Fw_Msg;
						MainWindow.Fw_Msg += ViewModel_Fw_Msg;
						Disposable.Create(() => MainWindow.Fw_Msg -= ViewModel_Fw_Msg).DisposeWith(disposables);
						CheckStatus();
					}

					// Clearing first leaves exactly one entry per list after the Adds below, which
					// is the count the static setters require.
					ComboBox_list.Clear();
					Button_list.Clear();
					Button_Focus.Clear();
					KeyLayoutButtonView_KB.Button_list.Clear();
					KeyboardLayoutView_KB.mButtonView_list.Clear();

					ComboBox_list.Add(this.lighting_effect);
					Button_list.Add(this.lighting_color);
					Button_Focus.Add(this.BtnFocus);
				}
			);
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
		/// Reads the Color back from a background that ConvertToSolidColorBrush set as a
		/// SolidColorBrush.
		/// </summary>
		private Color ConvertToColor(Brush b) => ((b as SolidColorBrush)!).Color;

		private Brush ConvertToSolidColorBrush(Color c) => new SolidColorBrush(c);

		private void Update_fw_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Produces "device=KG829U device_path=<path> extra=wired", the same argument form
				// that CheckStatus passes to the version tool.
				string arguments = string.Format("device={0} device_path={1} extra={2}", "KG829U", ViewModel!.Device_Path.DevicePath!, "wired");
				Process proc = new Process();
				ProcessStartInfo procStart = new ProcessStartInfo("DeviceUpdate\\JalnoVia_Fw.exe", arguments);
				proc.StartInfo = procStart;
				// The updater is launched through the shell and not awaited; any launch exception
				// is swallowed.
				proc.StartInfo.UseShellExecute = true;
				proc.Start();
			}
			catch (Exception exception)
			{
			}
		}

		public void CheckStatus()
		{
			try
			{
				// Runs the check on the UI thread via Dispatcher.Invoke. The caller blocks until
				// the version tool exits, because CheckFw_Update waits for the process.
				Application.Current.Dispatcher.Invoke(
					() =>
					{
						string msg = "";
						if (
							CheckFw_Update(
								string.Format("device={0} device_path={1} extra={2}", "KG829U", ViewModel!.Device_Path.DevicePath!, "wired"),
								ref msg
							)
						)
						{
							btn_update_fw.IsEnabled = true;
						}
						else
						{
							btn_update_fw.IsEnabled = false;
						}

						tbl_msg.Text = msg;
					}
				);
			}
			catch (Exception exception)
			{
			}
		}

		/// <summary>
		/// Decides from the exit code's low byte. With bit 0 clear it reports the latest version
		/// and returns false. With bit 0 set, bit 6 or 7 gives the unnecessary-update text, and bit
		/// 5 or 4 gives new-firmware text; both return false. Otherwise it returns true. Exit code
		/// 1 returns true, while 33 (bits 0 and 5) returns false. On an exception msg stays
		/// unchanged and the result is false.
		/// </summary>
		public static bool CheckFw_Update(string param, ref string msg)
		{
			try
			{
				Process proc = CreateProcessTasks("DeviceUpdate\\DeviceVersion.exe", param, true);
				proc.Start();
				// Reading the redirected streams asynchronously drains them, so the child is not
				// stalled on a full pipe while WaitForExit waits.
				proc.BeginOutputReadLine();
				proc.BeginErrorReadLine();
				proc.WaitForExit();

				if (GetBitValue(proc.ExitCode, 0) == true)
				{
					if (GetBitValue(proc.ExitCode, 6) == true || GetBitValue(proc.ExitCode, 7) == true)
					{
						msg = Internationalization.FindString("Legion.Firmware.KeyboardUnnecessary_Text");
						return false;
					}
					if (GetBitValue(proc.ExitCode, 5) == true)
					{
						msg = Internationalization.FindString("Legion.Firmware.New_firmware");
						return false;
					}
					if (GetBitValue(proc.ExitCode, 4) == true)
					{
						msg = Internationalization.FindString("Legion.Firmware.New_firmware");
						return false;
					}
					msg = Internationalization.FindString("Legion.Firmware.New_firmware");
					return true;
				}
				else if (GetBitValue(proc.ExitCode, 0) == false)
				{
					msg = Internationalization.FindString("Legion.Firmware.Latest_version");
					return false;
				}
			}
			catch (Exception exception)
			{
			}

			return false;
		}

		/// <summary>
		/// Builds an unstarted process with no shell and redirected input, output and error.
		/// CreateNoWindow takes b_create_win directly, so passing true hides the console window.
		/// </summary>
		public static Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_win = false)
		{
			Process proc = new Process();
			proc.StartInfo.FileName = exe_path;
			proc.StartInfo.Arguments = str_arguments;
			proc.StartInfo.UseShellExecute = false;
			proc.StartInfo.RedirectStandardInput = true;
			proc.StartInfo.RedirectStandardOutput = true;
			proc.StartInfo.RedirectStandardError = true;
			proc.StartInfo.CreateNoWindow = b_create_win;
			proc.EnableRaisingEvents = true;
			return proc;
		}

		/// <summary>
		/// Only the low byte of value is examined, so index must be 0 to 7 or the array access
		/// throws. For example, 289 (0x121) truncates to 0x21, making bits 0 and 5 true.
		/// </summary>
		public static bool GetBitValue(int value, ushort index)
		{
			byte data = (byte)value;
			bool[] x = new bool[8];
			for (int i = 0, mask = 1; i < 8; i++, mask <<= 1)
			{
				x[i] = (data & mask) == 0 ? false : true;
			}
			return x[index];
		}

		public static void SetLightingEffect(int intIdex)
		{
			Application.Current.Dispatcher.Invoke(
				() =>
				{
					if (ComboBox_list.Count == 1)
					{
						if (ComboBox_list[0].SelectedIndex != intIdex)
						{
							// The counter rises only when the selection actually changes, once per
							// real change, and before SelectedIndex is set.
							DeviceClient.isLight_Change_Syc++;
							ComboBox_list[0].SelectedIndex = intIdex;
						}
					}
				}
			);
		}

		public static void SetLightingColor(System.Windows.Media.Color color)
		{
			Application.Current.Dispatcher.Invoke(
				() =>
				{
					if (Button_list.Count == 1)
					{
						// Replaces the background with a new brush built from the given colour.
						Button_list[0].Background = new SolidColorBrush(color);
					}
				}
			);
		}

		public static void SetButtonClick()
		{
			Application.Current.Dispatcher.Invoke(
				() =>
				{
					if (Button_Focus.Count == 1)
					{
						// Moves keyboard focus to BtnFocus on the UI thread.
						Button_Focus[0].Focus();
					}
				}
			);
		}
	}
}

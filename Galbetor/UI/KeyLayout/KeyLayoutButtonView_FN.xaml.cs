/*
 * Code-behind for one key button on the function-layer keyboard layout. On activation it binds the
 * view model's selection flags, key name, tooltip and image name to the button. It also appends
 * the button to a shared static list and rewrites its label, tooltip, icon and font size from the
 * key name. The static helpers run in a fixed order: the index overload calls the per-button
 * overload, which calls KeyButton_Change_Name and then KeyButton_Change_Iamge. That order matters
 * because the image step reads the tooltip the earlier steps wrote. A click either opens a context
 * menu built by the view model or toggles selection when the button is in toggle mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NLog;
using ReactiveUI;
using Legion.Haller;

namespace Galbetor.UI.KeyLayout
{
	public partial class KeyLayoutButtonView_FN : ReactiveUserControl<KeyLayoutButtonViewModel_FN>
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// 按鍵元件存放的位置
		/// 依照所屬的鍵盤類別 在不同的鍵盤排列位址中
		/// 抓取對應的元件
		/// </summary>
		public static List<Button> Button_Fn_list = new List<Button>();

		/// <summary>
		/// 初始化
		/// 處理Gaming Mode 的繫結
		/// </summary>
		public KeyLayoutButtonView_FN()
		{
			this.InitializeComponent();

			// Everything added to disposables is disposed when the view deactivates, and this
			// block runs again on each activation.
			this.WhenActivated(disposables =>
			{
				this.WhenAnyValue(v => v.ViewModel.IsSelected).Subscribe(x =>
				{
					// Mirrors IsSelected onto the button's attached checked state, so toggling
					// IsSelected in KeyButton_Click redraws the button through this subscription.
					ButtonIsCheckedExtension.SetIsChecked(KeyButton, x);

				}).DisposeWith(disposables);

				this.WhenAnyValue(v => v.ViewModel.IsVolumeSelected).Subscribe(x =>
				{
					ButtonIsCheckedExtension.SetEnableVolumeToggle(KeyButton, x);

				}).DisposeWith(disposables);

				this.WhenAnyValue(v => v.ViewModel.IsHiddenlSelected).Subscribe(x =>
				{
					ButtonIsCheckedExtension.SetEnableHiddenToggle(KeyButton, x);

				}).DisposeWith(disposables);

				this.WhenAnyValue(v => v.ViewModel.IsDisableSelected).Subscribe(x =>
				{
					ButtonIsCheckedExtension.SetEnableDisableToggle(KeyButton, x);

				}).DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, m => m.KeyName, v => v.KeyButton.Content).DisposeWith(disposables);
				this.OneWayBind(this.ViewModel, m => m.ToolTip, v => v.KeyButton.ToolTip).DisposeWith(disposables);
				// The image name travels to the button through ContentStringFormat rather than
				// through a dedicated property.
				this.OneWayBind(this.ViewModel, m => m.ImageURL, v => v.KeyButton.ContentStringFormat).DisposeWith(disposables);

				Button_Fn_list.Add(KeyButton);
				// Passes the bound key name trimmed as the new name and untrimmed as the old name,
				// so the text the binding just set is immediately rewritten into its display form.
				KeyButton_Change_UI(KeyButton, ViewModel.Device.ModelName, KeyButton.Content.ToString().Trim(), KeyButton.Content.ToString());

				// CloseMenu_KB is owned by the activation scope and is disposed together with the
				// bindings.
				disposables.Add(new CloseMenu_KB(KeyButton));

			});
		}

		/// <summary>
		/// Walks the menu tree depth-first, recursing into each MenuItem's own ItemsSource, so
		/// nested submenus are handled as well.
		/// </summary>
		private void ProcessButtonCommand(IEnumerable ItemsSource)
		{
			if (ItemsSource != null)
			{
				foreach (var i in ItemsSource)
				{
					if (i is MenuItem mi)
					{
						if (mi.Header is Button child && child.Command != null)
						{
							var command = child.Command;
							// Replaces the header button's command with a wrapper that closes
							// KeyContextMenu first. The captured original runs only if it is a
							// ReactiveCommand<Unit, Unit>; any other command type is not executed
							// by the wrapper.
							child.Command = ReactiveUI.ReactiveCommand.Create(() =>
							{
								KeyContextMenu.IsOpen = false;
								if (command is ReactiveCommand<Unit, Unit> cmd)
									cmd.Execute().Subscribe();
							});
						}
						this.ProcessButtonCommand(mi.ItemsSource);
					}
				}
			}
		}

		/// <summary>
		/// 按鍵-點擊事件
		/// 加入標籤選中 的處理事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void KeyButton_Click(object sender, RoutedEventArgs e)
		{
			// A disabled key ignores clicks entirely: it neither opens a menu nor toggles.
			if (ViewModel.IsDisableSelected)
				return;

			if (KeyButton.ContextMenu != null)
			{
				// When the button is not in toggle mode, a click opens the action menu; otherwise
				// the else branch flips selection.
				if (!KeyButton.GetEnableToggle())
				{
					var _Items = this.ViewModel.DynamicGenerateKeyActionContextMenu_Fn();
					// A null item list leaves the menu closed and the event unhandled.
					if (_Items != null)
					{
						KeyButton.ContextMenu.PlacementTarget = sender as UIElement;
						KeyButton.ContextMenu.Placement = PlacementMode.Bottom;
						KeyButton.ContextMenu.IsOpen = true;
						KeyButton.ContextMenu.ItemsSource = _Items;
						// Wraps the commands only after ItemsSource is assigned, because the
						// wrapper is applied to the items now in the menu.
						this.ProcessButtonCommand(KeyButton.ContextMenu.ItemsSource);
						e.Handled = true;
					}
				}
				else
				{
					var b = ViewModel.IsSelected;
					// Flipping IsSelected updates the checked state through the IsSelected
					// subscription set up on activation.
					ViewModel.IsSelected = !b;
				}
			}
		}

		private void KeyButton_MouseEnter(object sender, MouseEventArgs e)
		{

		}

		private void KeyButton_MouseLeave(object sender, MouseEventArgs e)
		{
			// In toggle mode, leaving the button moves keyboard focus to BtnFocus.
			if (KeyButton.GetEnableToggle())
			{
				this.BtnFocus.Focus();
			}
		}

		/// <summary>
		/// 無用
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		#region BindingFun

		/// <summary>
		/// 透過dependency object 取下子元件中的 指定元件物件
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public static T GetChildObject<T>(DependencyObject obj, string name) where T : FrameworkElement
		{
			DependencyObject child = null;
			T grandChild = null;

			// Searches depth-first in child order and returns the first element of type T whose
			// Name matches. A null or empty name matches any T, and null is returned when nothing
			// matches. For example, asking for TextBlock "TextBlock" on a button returns the first
			// such block found under its template, however deep.
			for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
			{
				child = VisualTreeHelper.GetChild(obj, i);

				if (child is T && (((T)child).Name == name | string.IsNullOrEmpty(name)))
				{
					return (T)child;
				}
				else
				{
					grandChild = GetChildObject<T>(child, name);
					if (grandChild != null)
						return grandChild;
				}
			}
			return null;
		}

		/// <summary>
		/// 按鍵變更UI處理
		/// 依照現有預設鍵盤的資訊進行修改
		/// </summary>
		/// <param name="oldName"></param>
		/// <param name="newName"></param>
		/// <param name="offsetIndex"></param>
		/// <param name="deviceModule"></param>
		public static void KeyButton_Change_UI(string oldName, string newName, int offsetIndex, string deviceModule)
		{
			// Always updates the button at offsetIndex first; the model checks below may then
			// update one extra button that shares the same right Fn key.
			KeyButton_Change_UI(Button_Fn_list[offsetIndex], deviceModule, newName, oldName);

			// 特殊處理機種的右Fn部分
			if (deviceModule == "KG837URJP" || deviceModule == "KG839U")
			{
				// For these two models, index 77 also updates the neighbouring button 78.
				if (offsetIndex == 77)
				{
					KeyButton_Change_UI(Button_Fn_list[offsetIndex + 1], deviceModule, newName, oldName);
				}
			}
			if (deviceModule == "KG837UR" || deviceModule == "KG839US")
			{
				// For these models, the same pairing is made at 75 and 76.
				if (offsetIndex == 75)
				{
					KeyButton_Change_UI(Button_Fn_list[offsetIndex + 1], deviceModule, newName, oldName);
				}
			}
			if (deviceModule == "KG838" || deviceModule == "KG839F")
			{
				// For these models, the partner is fixed at 88 rather than offsetIndex + 1, so the
				// list must hold at least 89 buttons.
				if (offsetIndex == 77)
				{
					// 如果是特殊的右FN鍵盤
					KeyButton_Change_UI(Button_Fn_list[88], deviceModule, newName, oldName);
				}
			}
		}

		/// <summary>
		/// 按鍵-改變UI效果
		/// </summary>
		/// <param name="btn"></param>
		/// <param name="deviceModule"></param>
		/// <param name="newName"></param>
		/// <param name="oldName"></param>
		public static void KeyButton_Change_UI(Button btn, string deviceModule, string newName, string oldName)
		{
			btn.Content = newName;
			// The tooltip starts as the unrenamed key name. For example, "Up" keeps tooltip "Up"
			// even after its label is cleared, and KeyButton_Change_Iamge sizes the icon from that
			// tooltip.
			string _ToolTip = newName;
			string _ImageURL = "";

			KeyButton_Change_Name(ref newName, ref _ToolTip, ref _ImageURL, deviceModule);
			btn.Content = newName;
			// An empty tooltip becomes null, so no empty tooltip pops up.
			if (!string.IsNullOrEmpty(_ToolTip))
				btn.ToolTip = _ToolTip;
			else
				btn.ToolTip = null;

			// Must run after the tooltip is set, because icon sizing and the "RT" padding read
			// btn.ToolTip.
			KeyButton_Change_Iamge(btn, _ImageURL, deviceModule, oldName);


			var keytext = KeyLayoutButtonView_FN.GetChildObject<TextBlock>(btn, "TextBlock");
			// Names of five or more characters get size 10. Otherwise, a child TextBlock whose
			// current text is "Kana" gets 12, and everything else gets 14. For example, "Caps
			// Lock" shortened to "Caps" (4 characters) gets 14.
			if (newName.Length >= 5)
			{
				keytext.FontSize = 10;
			}
			else if (newName.Length > 4 || keytext.Text == "Kana")
			{
				keytext.FontSize = 12;
			}
			else
			{
				keytext.FontSize = 14;
			}
		}



		/// <summary>
		/// 按鍵-更改名稱
		/// </summary>
		/// <param name="_KeyName"></param>
		/// <param name="_ToolTip"></param>
		/// <param name="_ImageURL"></param>
		/// <param name="deviceModule"></param>
		public static void KeyButton_Change_Name(ref string _KeyName, ref string _ToolTip, ref string _ImageURL, string deviceModule)
		{
			// Rewrites the three ref values in place. A key whose name is set to "" shows only its
			// image, and a case that leaves _ImageURL empty keeps a text-only key. For example,
			// "Control" becomes label and tooltip "Ctrl" with no image.
			switch (_KeyName)
			{
				#region 特殊按鍵名稱處理

				case "半角/全角":
					_ToolTip = "E/J";
					_ImageURL = "EJ";
					break;
				case "Control":
					_KeyName = "Ctrl";
					_ToolTip = "Ctrl";
					break;
				case "Gaming mode":
					_ToolTip = "Gaming mode";
					_ImageURL = "3_gaming mode";
					break;
				case "Windows":
				case "L-Windows":
				case "R-Windows":
					_KeyName = _KeyName.Replace("Windows", "Win");
					break;
				case "Caps Lock":
					_KeyName = "Caps";
					break;
				case "Fn":
					_ToolTip = "Function";
					_ImageURL = "";
					break;
				case "Backspace":
					_KeyName = "";
					_ImageURL = "6_backspace";
					break;
				case "Enter":
					_KeyName = "";
					_ImageURL = "5_enter";
					break;
				case "Prnt Scrn":
					_KeyName = "PS";
					_ToolTip = "Print Screen";
					break;
				case "Scroll Lock":
					_KeyName = "SL";
					break;
				case "Pause":
					_KeyName = "PB";
					_ToolTip = "Pause Break";
					break;
				case "Insert":
					_KeyName = "Ins";
					break;
				case "Home":
					_KeyName = "Hm";
					break;
				case "Page Up":
					_KeyName = "PU";
					break;
				case "Delete":
					_KeyName = "Del";
					break;
				case "Page Down":
					_KeyName = "PD";
					break;
				case "Up":
					_KeyName = "";
					_ImageURL = "7_up";
					break;
				case "Down":
					_KeyName = "";
					_ImageURL = "8_down";
					break;
				case "Left":
					_KeyName = "";
					_ImageURL = "9_left";
					break;
				case "Right":
					_KeyName = "";
					_ImageURL = "10_right";
					break;
				case "NL":
					_ToolTip = "Num Lock";
					break;
				case "Application":
					_KeyName = "";
					_ImageURL = "4_menu";
					break;

				// KG838,KG828UR symbol
				case "'":
					_KeyName = "";
					_ImageURL = "'";
					break;
				case "-":
					_KeyName = "";
					_ImageURL = "-";
					break;
				case "@":
					_KeyName = "";
					_ImageURL = "@";
					break;
				case "[":
					_KeyName = "";
					_ImageURL = "[";
					break;
				case "]":
					_KeyName = "";
					_ImageURL = "]";
					break;
				case "^":
					_KeyName = "";
					_ImageURL = "^";
					break;
				case "=":
					_KeyName = "";
					_ImageURL = "=";
					break;
				case "`":
					_KeyName = "";
					_ImageURL = "back quate";
					break;
				case "\\":
					// Only under the "ja" culture does the backslash key get the full-width ＼ as
					// its tooltip.
					if (Legion.Haller.Internationalization.CurrentCultureName == "ja")
					{
						_ToolTip = "＼";
					}
					_KeyName = "";
					_ImageURL = "back slash";
					break;
				case "/":
					_KeyName = "";
					_ImageURL = "backslash";
					break;
				case ":":
					_KeyName = "";
					_ImageURL = "colon";
					break;
				case ",":
					_KeyName = "";
					_ImageURL = "comma";
					break;
				case ".":
					_KeyName = "";
					_ImageURL = "period";
					break;
				case ";":
					_KeyName = "";
					_ImageURL = "semicolon";
					break;
				case "L-Shift":
				case "Shift":
					break;
				case "変換":
					_ImageURL = "20_henkan";
					break;
				case "無変換":
					_ImageURL = "19_muhenkan";
					break;
				case "IME ON":
					_ImageURL = "IME_ON";
					break;
				case "IME OFF":
					_ImageURL = "IME_OFF";
					break;
				case "Bluetooth":
					_ImageURL = "Bluetooth";
					break;

				// 沒有具體的文字
				default:
					// These names come from localized resources, so a match depends on the current
					// culture's string. The cases are tried in order, and the first match wins.
					if (_KeyName == Internationalization.FindString("Legion.Keyboard.PlayPause"))
					{
						_ImageURL = "11_play pause";
					}
					else if (_KeyName == Internationalization.FindString("Legion.Keyboard.PreviouseTrack"))
					{
						_ImageURL = "12_previous";
					}
					else if (_KeyName == Internationalization.FindString("Legion.Keyboard.NextTrack"))
					{
						_ImageURL = "13_forward";
					}
					else if (_KeyName == Internationalization.FindString("Legion.Keyboard.VolumeUp"))
					{
						_ImageURL = "15_volume up";
					}
					else if (_KeyName == Internationalization.FindString("Legion.Keyboard.VolumeDown"))
					{
						_ImageURL = "14_volume down";
					}
					else if (_KeyName == Internationalization.FindString("Legion.Keyboard.Mute"))
					{
						_ImageURL = "16_mute";
					}
					else if (_KeyName == Internationalization.FindString("Legion.Mouse.LightingNoOff"))
					{
						_ImageURL = "17_light on off";
					}
					else if (_KeyName == Internationalization.FindString("Legion.Mouse.LightingSwitch"))
					{
						_ImageURL = "18_light pattern";
					}
					else if (_KeyName == Internationalization.FindString("Legion.Action.Disable"))
					{
						_ImageURL = "mukouka";
					}
					else if (_KeyName == Internationalization.FindString("sytemex.Keyboard.DisableFn"))
					{
						_ImageURL = "mukouka";
					}
					else if (_KeyName == Internationalization.FindString("Legion.Keyboard.NotChangeKey"))
					{
						_ImageURL = "19_muhenkan";
					}
					else if (_KeyName == Internationalization.FindString("Legion.Keyboard.ChangeKey"))
					{
						_ImageURL = "20_henkan";
					}
					else if (_KeyName.Contains("RT"))
					{
						_ImageURL = "setting";
					}
					else if(_KeyName == Internationalization.FindString("sytemex.Keyboard.Profile1"))
					{
						_ImageURL = "profile_1";
					}
					else if(_KeyName == Internationalization.FindString("sytemex.Keyboard.Profile2"))
					{
						_ImageURL = "profile_2";
					}
					else if(_KeyName == Internationalization.FindString("sytemex.Keyboard.Profile3"))
					{
						_ImageURL = "profile_3";
					}
					else if(_KeyName == Internationalization.FindString("sytemex.Keyboard.Cycle"))
					{
						_ImageURL = "profile_switch";
					}
					else if(_KeyName == Internationalization.FindString("sytemex.Keyboard.MouseLeft"))
					{
						_ImageURL = "Left_Click";
					}
					else if(_KeyName == Internationalization.FindString("sytemex.Keyboard.MouseRight"))
					{
						_ImageURL = "Right_Click";
					}
					else if(_KeyName == Internationalization.FindString("sytemex.Keyboard.MouseMiddle"))
					{
						_ImageURL = "Wheel_Click";
					}
					else if(_KeyName == Internationalization.FindString("sytemex.Keyboard.Mouse4"))
					{
						_ImageURL = "Side_Back";
					}
					else if(_KeyName == Internationalization.FindString("sytemex.Keyboard.Mouse5"))
					{
						_ImageURL = "Side_Front";
					}
					else if(_KeyName == Internationalization.FindString("sytemex.Keyboard.Mouseup"))
					{
						_ImageURL = "Wheel_UP";
					}
					else if(_KeyName == Internationalization.FindString("sytemex.Keyboard.Mousedown"))
					{
						_ImageURL = "Wheel_Down";
					}
					break;

					#endregion
			}
		}

		/// <summary>
		/// 按鍵-更改圖片
		/// </summary>
		/// <param name="btn"></param>
		/// <param name="imageName"></param>
		/// <param name="deviceModule"></param>
		/// <param name="oldName"></param>
		public static void KeyButton_Change_Iamge(Button btn, string imageName, string deviceModule, string oldName)
		{
			// The image element is looked up by name inside the button template each time this
			// method runs.
			Image img = GetChildObject<Image>(btn, "BtnImage");

			img.Margin = new Thickness(0, 0, 0, 0);

			// 如果沒有資訊就進行 空白圖檔的置入
			// 並且去改變字體的位置 高度差
			if (string.IsNullOrEmpty(imageName))
			{
				// An empty image name installs a blank bitmap. On tall keys the text is lifted
				// with a 25-unit bottom margin instead of the icon.
				img.Source = new BitmapImage();
				// RenderSize reflects the last layout pass, so before the first layout it is zero
				// and the tall-key branch is skipped.
				if (btn.RenderSize.Height > 60)
				{
					//字元要上移=> 30mm
					var btnText = GetChildObject<TextBlock>(btn, "TextBlock");
					btnText.Margin = new Thickness(0, 0, 0, 25);
				}
				return;
			}
			else
			{
				// Clearing Content leaves the image as the key's only visual, except for the "RT"
				// case below, which writes text back.
				btn.Content = "";
				// Image names map to PNG files in the application's packed media folder; the name
				// is used as the file name unchanged.
				img.Source = new BitmapImage(new Uri("pack://application:,,,/Module/KG828UR/Media/" + imageName + ".png"));
				// 字元要上移=> 30mm
				if (btn.RenderSize.Height > 60)
				{
					img.Margin = new Thickness(0, 0, 0, 25);
				}
			}

			// 調整ICON 大小
			string content = "";
			if (btn.ToolTip != null)
			{
				content = btn.ToolTip.ToString();
			}
			// Icon size is chosen from the tooltip text, not from the image name.
			switch (content)
			{
				case "Up":
				case "Down":
				case "Left":
				case "Right":
					img.Width = 18;
					img.Height = 18;
					break;

				case "Profile1":
				case "Profile2":
				case "Profile3":
					img.Width = 20;
					img.Height = 20;
					break;

				case "Enter":
					img.Width = 22;
					img.Height = 22;
					break;

				default:
					if(Internationalization.CurrentCultureName == "ja"
						&& (deviceModule == "KG837URJP" || deviceModule == "KG839U")
						&& content == "ENTER")
					{
						img.Width = 22;
						img.Height = 22;
					}
					else
					{
						img.Width = 22;
						img.Height = 22;
					}
					// An "RT" tooltip gets a 14-unit icon, and the tooltip minus "RT" becomes the
					// content, padded with spaces so the text sits beside the icon. For example,
					// tooltip "RT1" on a short key gives content "    1" and a right margin of 15.
					if (btn.ToolTip.ToString().Contains("RT"))
					{
						img.Width = 14;
						img.Height = 14;
						string _ToolTip = btn.ToolTip.ToString().Replace("RT", "");
						if (btn.RenderSize.Height > 60)
						{
							img.Margin = new Thickness(0, 0, 0, 0);
							btn.Content = "        " + _ToolTip;
						}
						else
						{
							img.Margin = new Thickness(0, 0, 15, 0);
							btn.Content = "    " + _ToolTip;
						}
					}
					break;
			}
		}
		#endregion
	}
}

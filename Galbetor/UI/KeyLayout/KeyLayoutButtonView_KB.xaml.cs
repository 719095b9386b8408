/*
 * Code-behind for one key on an on-screen keyboard layout. On activation it binds the key button
 * to its view model, works out how many keys the device model has, adds the button to a list
 * shared by all keys, and rewrites the key's label, tooltip and icon. The static
 * KeyButton_Change_UI overloads, KeyButton_Change_Name and KeyButton_Change_Iamge do that rewrite,
 * and callers can also reach a key by its offset, which is used as an index into the shared list.
 * A click does one of three things: it toggles a Ctrl multi-selection (capped at 20 together with
 * RT keys), flips IsSelected in toggle mode, or opens a context menu of key actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Legion.Haller;
using Galbetor.UI.KeyAction;
using NLog;
using ReactiveUI;
using Application = System.Windows.Application;
using MenuItem = System.Windows.Controls.MenuItem;
using Size = System.Windows.Size;
using UserControl = System.Windows.Controls.UserControl;

namespace Galbetor.UI.KeyLayout;

public partial class KeyLayoutButtonView_KB : ReactiveUserControl<KeyLayoutButtonViewModel_KB>
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Static, so every key view appends to the same list. Entries are expected to follow key
    /// offset order because other code indexes it by offsetIndex.
    /// </summary>
    public static List<Button> Button_list = new List<Button>();
    /// <summary>
    /// Device actions of keys currently Ctrl-selected, shared across all key views. GetCtrlNotRT
    /// counts its non-RT entries toward the limit of 20.
    /// </summary>
    public static List<IDeviceButtonAction> buttonCtrl_list = new List<IDeviceButtonAction>();
    public static List<KeyLayoutButtonViewModel_KB> buttonSelect_list = new List<KeyLayoutButtonViewModel_KB>();
    /// <summary>
    /// Upper bound on how many buttons are put into Button_list. Device models not matched in the
    /// constructor keep 90.
    /// </summary>
    public int butCount = 90;

    public KeyLayoutButtonView_KB()
    {
        InitializeComponent();
        // The subscriptions and bindings below are disposed when the view deactivates, so pushes
        // from a view model that is no longer shown stop.
        this.WhenActivated(disposables =>
        {
            // These four subscriptions push view-model flags into KeyButton's own checked and
            // toggle-mode state. KeyButton_Click reads that state back through GetEnableToggle.
            this.WhenAnyValue(v => v.ViewModel.IsSelected).Subscribe(x =>
            {
                KeyButton.SetIsChecked(x);
            }).DisposeWith(disposables);

            this.WhenAnyValue(v => v.ViewModel.IsCtrlSelected).Subscribe(x =>
            {
                KeyButton.SetEnableCtrlToggle(x);
            }).DisposeWith(disposables);
            this.WhenAnyValue(v => v.ViewModel.IsVolumelSelected).Subscribe(x =>
            {
                KeyButton.SetEnableVolumeToggle(x);
            }).DisposeWith(disposables);

            this.WhenAnyValue(v => v.ViewModel.IsHiddenlSelected).Subscribe(x =>
            {
                KeyButton.SetEnableHiddenToggle(x);
            }).DisposeWith(disposables);

            this.OneWayBind(ViewModel, m => m.KeyName, v => v.KeyButton.Content).DisposeWith(disposables);
            this.OneWayBind(ViewModel, m => m.ToolTip, v => v.KeyButton.ToolTip).DisposeWith(disposables);
            // The image name is carried in ContentStringFormat rather than in a dedicated
            // property.
            this.OneWayBind(ViewModel, m => m.ImageURL, v => v.KeyButton.ContentStringFormat).DisposeWith(disposables);
            // Sets the key count from the exact model name. Several models share a value, for
            // example 71 or 89.
            if (ViewModel!.Device!.ModelName == "KG836URJP")
            {
                butCount = 71;
            }
            else if (ViewModel!.Device!.ModelName == "KG838")
            {
                butCount = 89;
            }
            else if (ViewModel!.Device!.ModelName == "KG837UR")
            {
                butCount = 87;
            }
            else if (ViewModel!.Device!.ModelName == "KG837URJP")
            {
                butCount = 89;
            }
            else if (ViewModel!.Device!.ModelName == "KG828U")
            {
                butCount = 90;
            }
            else if (ViewModel!.Device!.ModelName == "KG828URJP")
            {
                butCount = 90;
            }
            else if (ViewModel!.Device!.ModelName == "KG828UR")
            {
                butCount = 87;
            }
            else if (ViewModel!.Device!.ModelName == "KG829U")
            {
                butCount = 71;
            }
            else if (ViewModel!.Device!.ModelName == "KG829URJP")
            {
                butCount = 71;
            }
            else if (ViewModel!.Device!.ModelName == "KG829UR")
            {
                butCount = 68;
            }
            else if (ViewModel!.Device!.ModelName == "KG828")
            {
                butCount = 89;
            }
            else if (ViewModel!.Device!.ModelName == "KG839F")
            {
                butCount = 89;
            }
            else if (ViewModel!.Device!.ModelName == "KG839U")
            {
                butCount = 89;
            }
            else if (ViewModel!.Device!.ModelName == "KG839US")
            {
                butCount = 87;
            }
            // Adds this button only while the shared list holds fewer than butCount entries, so
            // the list stops growing at the device's key count.
            if (Button_list.Count < butCount) Button_list.Add(KeyButton);

            // The bound KeyName is already in Content here. The trimmed text is sent through the
            // same rename and icon pipeline used for later key changes.
            KeyButton_Change_UI(KeyButton,ViewModel.Device.ModelName, KeyButton.Content.ToString().Trim(), KeyButton.Content.ToString());
            // The CloseMenu_KB object is disposed together with the bindings when the view
            // deactivates.
            disposables.Add(new CloseMenu_KB(KeyButton));
        });
    }
    
    /// <summary>
    /// Walks menu items recursively. For each MenuItem whose Header is a Button with a command, it
    /// swaps in a command that first closes KeyContextMenu and then runs the original, but only
    /// when that original is a ReactiveCommand&lt;Unit, Unit&gt;.
    /// </summary>
    private void ProcessButtonCommand(IEnumerable ItemsSource)
    {
        if (ItemsSource != null)
        {
            foreach (var item in ItemsSource)
            {
                if (item is MenuItem menuItem)
                {
                    var btn = menuItem.Header as Button;
                    if (btn is {Command: not null})
                    {
                        // Captured before reassignment so the new command can still invoke the old
                        // one.
                        var commandInner = btn.Command;
                        var commandNewInner = ReactiveCommand.Create(() =>
                        {
                            KeyContextMenu.IsOpen = false;
                            if (commandInner is ReactiveCommand<Unit, Unit> cmd)
                                cmd.Execute().Subscribe();
                        });
                        //此操作会重新为Command赋值,从而使Command绑定失效。
                        btn.Command = commandNewInner;
                    }

                    // Submenus are handled the same way, so nested action buttons also close the
                    // menu.
                    ProcessButtonCommand(menuItem.ItemsSource);
                }
            }
        }
    }


    /// <summary>
    /// Ctrl-click on the matching model families toggles Ctrl multi-selection and returns. A plain
    /// click outside toggle mode opens the generated action menu. In toggle mode the click only
    /// flips IsSelected.
    /// </summary>
    private void KeyButton_Click(object sender, RoutedEventArgs e)
    {
        if (KeyButton.ContextMenu != null) //阻止误点击
            if (KeyButton.GetEnableToggle() == false)
            {
                var deviceModuleName = ViewModel!.Device!.ModelName;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Substring checks, so any model name containing one of these family prefixes
                    // takes the Ctrl path.
                    if (deviceModuleName.Contains("KG836")
                        || deviceModuleName.Contains("KG837")
                        || deviceModuleName.Contains("KG839U"))
                    {
                        // For example, butCount 87 gives 84, so offsets 84 and above are ignored
                        // on the two families tested below.
                        int ctrl_butcount = this.butCount - 3;
                        int count = GetKeyRT_Count();
                        // Keys whose tooltip already contains "RT" skip the limit checks and can
                        // always be toggled.
                        if (!KeyButton.ToolTip.ToString().Contains("RT"))
                        {
                            if (this.ViewModel!.OffsetIndex >= ctrl_butcount)
                                if (deviceModuleName.Contains("KG837")
                                    || deviceModuleName.Contains("KG839U"))
                                    return;
                            // The combined total is the distinct RT tooltips plus the
                            // Ctrl-selected non-RT actions. For example, with 12 RT keys and 8
                            // Ctrl keys the total is 20: clicking a selected key deselects it, and
                            // clicking an unselected key does nothing.
                            if (count + GetCtrlNotRT() > 20) return;
                            if (count + GetCtrlNotRT() == 20)
                            {
                                if (this.ViewModel.IsCtrlSelected
                                    && buttonCtrl_list.Contains(this.ViewModel.DeviceAction))
                                {
                                    this.ViewModel.IsCtrlSelected = false;
                                    buttonCtrl_list.Remove(this.ViewModel.DeviceAction);
                                }

                                return;
                            }
                        }

                        // Flips the flag first. If the key is now unselected and was tracked, its
                        // action is removed; in every other case the action is appended to the
                        // list.
                        this.ViewModel!.IsCtrlSelected = !this.ViewModel.IsCtrlSelected;
                        if (this.ViewModel.IsCtrlSelected == false
                            && buttonCtrl_list.Contains(this.ViewModel.DeviceAction))
                        {
                            buttonCtrl_list.Remove(this.ViewModel.DeviceAction);
                        }
                        else
                        {
                            buttonCtrl_list.Add(this.ViewModel.DeviceAction);
                        }

                        return;
                    }
                }

                // A null result leaves the menu closed and the click unhandled.
                var details = ViewModel.DynamicGenerateKeyActionContextMenu();
                if (details != null)
                {
                    KeyButton.ContextMenu.PlacementTarget = sender as UIElement;
                    KeyButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    KeyButton.ContextMenu.IsOpen = true;
                    // The items are set after the menu is opened, and ProcessButtonCommand then
                    // wraps the commands of the items just assigned.
                    KeyButton.ContextMenu.ItemsSource = details;
                    this.ProcessButtonCommand(KeyButton.ContextMenu.ItemsSource);
                    e.Handled = true;
                }
            }
            else
            {
                this.ViewModel!.IsSelected = !this.ViewModel.IsSelected;
            }
    }

    /// <summary>
    /// Depth-first, pre-order search of the visual tree. It returns the first T whose Name equals
    /// name, or the first T of any name when name is null or empty. It returns null when nothing
    /// matches.
    /// </summary>
    public static T GetChildObject<T>(DependencyObject obj, string name)
        where T : FrameworkElement
    {
        DependencyObject child = null;
        var grandChild = default(T);

        for (var i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
        {
            child = VisualTreeHelper.GetChild(obj, i);
            if (child is T && ((T) child).Name == name |
                string.IsNullOrEmpty(name))
                return (T) child;
            grandChild = GetChildObject<T>(child, name);
            if (grandChild != null)
                return grandChild;
        }

        return null;
    }

    /// <summary>
    /// Renames the button at offsetIndex in the shared list. For certain models a fixed offset also
    /// renames a second button (the next index, or index 88), so both buttons show the same label.
    /// </summary>
    public static void KeyButton_Change_UI(string oldName, string newName, int offsetIndex, string deviceModule)
    {
        
        KeyButton_Change_UI(Button_list[offsetIndex], deviceModule, newName, oldName);
        if (deviceModule == "KG837URJP" || deviceModule == "KG839U")
        {
            if (offsetIndex == 77) KeyButton_Change_UI(Button_list[offsetIndex + 1], deviceModule, newName, oldName);
        }
        else if (deviceModule == "KG837UR" || deviceModule == "KG839US")
        {
            if (offsetIndex == 75) KeyButton_Change_UI(Button_list[offsetIndex + 1], deviceModule, newName, oldName);
        }
        else if (deviceModule == "KG838" || deviceModule == "KG839F")
        {
            if (offsetIndex == 77)
                KeyButton_Change_UI(Button_list[88], deviceModule, newName, oldName);
        }
    }

    /// <summary>
    /// Pipeline for a single button. The tooltip starts as newName, then KeyButton_Change_Name may
    /// shorten the label, replace the tooltip and choose an image. An empty or null tooltip is
    /// cleared, and the image step may then blank the content.
    /// </summary>
    public static void KeyButton_Change_UI(Button btn, string deviceModule, string newName, string oldName)
    {
        var tool_tip = "";
        var ImageURL = "";
        
        btn.Content = newName;
        tool_tip = newName;
        KeyButton_Change_Name(ref newName, ref tool_tip, ref ImageURL, deviceModule);
        
        btn.Content = newName;
        if (tool_tip != "" && tool_tip != null)
            btn.ToolTip = tool_tip;
        else
            btn.ToolTip = null;
        KeyButton_Change_Iamge(btn, ImageURL, deviceModule, oldName);
    

        // Font size follows the final label: 5 or more characters get 10, as with "Gaming mode". A
        // shorter label gets 12 only when the text block shows "Kana", and otherwise 14, as with
        // "Caps".
        var textBlock = GetChildObject<TextBlock>(btn, "TextBlock");
        if (newName.Length >= 5)
            textBlock.FontSize = 10;
        else if (newName.Length > 4 || textBlock.Text == "Kana")
            textBlock.FontSize = 12;
        else
            textBlock.FontSize = 14;
    }

    /// <summary>
    /// Maps a raw key name to a short label, tooltip and image name, all passed by reference.
    /// Values it leaves alone keep what the caller set, so for "Backspace" the label becomes empty,
    /// the tooltip stays "Backspace" and the image is "6_backspace".
    /// </summary>
    public static void KeyButton_Change_Name(ref string _KeyName, ref string _ToolTip, ref string _ImageURL,
        string deviceModule)
    {
        switch (_KeyName)
        {
            case "半角/全角":
                _ToolTip = "E/J";
                _ImageURL = "EJ";
                break;
            case "Caps Lock":
                _KeyName = "Caps";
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
                // Covers all three Windows key names. For example, "L-Windows" becomes "L-Win".
                _KeyName = _KeyName.Replace("Windows", "Win");
                break;
            case "Fn":
                _ToolTip = "Function";
                _ImageURL = "";
                break;
            case "Backspace":
                // An empty label plus an image name means the key is drawn as an icon only.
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
                // Only under the Japanese UI culture is the tooltip replaced with a full-width
                // backslash. In other cultures it stays as the key name.
                if (Internationalization.CurrentCultureName == "ja") _ToolTip = "＼";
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
            case "Shift":
                break;
            default:
                // These comparisons use strings looked up for the current UI language, so a name
                // matches only in the language it was produced in.
                if (_KeyName == Internationalization.FindString("Legion.Keyboard.PlayPause"))
                    _ImageURL = "11_play pause";
                else if (_KeyName == Internationalization.FindString("Legion.Keyboard.PreviouseTrack"))
                    _ImageURL = "12_previous";
                else if (_KeyName == Internationalization.FindString("Legion.Keyboard.NextTrack"))
                    _ImageURL = "13_forward";
                else if (_KeyName == Internationalization.FindString("Legion.Keyboard.VolumeUp"))
                    _ImageURL = "15_volume up";
                else if (_KeyName == Internationalization.FindString("Legion.Keyboard.VolumeDown"))
                    _ImageURL = "14_volume down";
                else if (_KeyName == Internationalization.FindString("Legion.Keyboard.Mute")) _ImageURL = "16_mute";
                else if (_KeyName == Internationalization.FindString("Legion.Mouse.LightingNoOff"))
                    _ImageURL = "17_light on off";
                else if (_KeyName == Internationalization.FindString("Legion.Mouse.LightingSwitch"))
                    _ImageURL = "18_light pattern";
                else if (_KeyName == Internationalization.FindString("Legion.Action.Disable"))
                    _ImageURL = "mukouka";
                else if (_KeyName == Internationalization.FindString("Legion.Keyboard.NotChangeKey"))
                    _ImageURL = "19_muhenkan";
                else if (_KeyName == Internationalization.FindString("Legion.Keyboard.ChangeKey"))
                    _ImageURL = "20_henkan";
                else if (_KeyName.Contains("RT"))
                    _ImageURL = "setting";
                else if (_KeyName == Internationalization.FindString("sytemex.Keyboard.Profile1"))
                    _ImageURL = "profile_1";
                else if (_KeyName == Internationalization.FindString("sytemex.Keyboard.Profile2"))
                    _ImageURL = "profile_2";
                else if (_KeyName == Internationalization.FindString("sytemex.Keyboard.Profile3"))
                    _ImageURL = "profile_3";
                else if (_KeyName == Internationalization.FindString("sytemex.Keyboard.Cycle"))
                    _ImageURL = "profile_switch";
                else if (_KeyName == Internationalization.FindString("sytemex.Keyboard.MouseLeft"))
                    _ImageURL = "Left_Click";
                else if (_KeyName == Internationalization.FindString("sytemex.Keyboard.MouseRight"))
                    _ImageURL = "Right_Click";
                else if (_KeyName == Internationalization.FindString("sytemex.Keyboard.MouseMiddle"))
                    _ImageURL = "Wheel_Click";
                else if (_KeyName == Internationalization.FindString("sytemex.Keyboard.Mouse4"))
                    _ImageURL = "Side_Back";
                else if (_KeyName == Internationalization.FindString("sytemex.Keyboard.Mouse5"))
                    _ImageURL = "Side_Front";
                else if (_KeyName == Internationalization.FindString("sytemex.Keyboard.Mouseup"))
                    _ImageURL = "Wheel_UP";
                else if (_KeyName == Internationalization.FindString("sytemex.Keyboard.Mousedown"))
                    _ImageURL = "Wheel_Down";
                break;
        }
    }

    /// <summary>
    /// Loads the named icon into the button's BtnImage element and sizes it by tooltip. When there
    /// is no image name, it clears the icon and returns without resizing. Buttons taller than 60 px
    /// get a bottom margin of 25 on the text or the icon.
    /// </summary>
    public static void KeyButton_Change_Iamge(Button btn, string imageName, string deviceModule,
        string oldName)
    {
        var image = GetChildObject<Image>(btn, "BtnImage");
        image.Margin = new Thickness(0,0,0,0);
        if (string.IsNullOrEmpty(imageName))
        {
            image.Source = new BitmapImage();
            var textblock = GetChildObject<TextBlock>(btn, "TextBlock");
            if (btn.RenderSize.Height > 60)
            {
                textblock.Margin = new Thickness(0,0,0,25);
            }
            return ;
        }
        else
        {
            // The image is a PNG packed into the application's resources, named by imageName plus
            // ".png". Clearing Content afterwards leaves only the icon visible.
            image.Source = new BitmapImage(new Uri("pack://application:,,,/Module/KG828UR/Media/" + imageName + ".png"));
            btn.Content = "";
            if (btn.RenderSize.Height > 60)
            {
                image.Margin = new Thickness(0,0,0,25);
            }
        } 
            
        // Icon size is chosen by tooltip text: 18 for the arrow keys, 20 for the profile names,
        // and 22 for everything else.
        switch (btn.ToolTip.ToString())
        {
            case "Up":
            case "Down":
            case "Left":
            case "Right":
                image.Width = 18;
                image.Height = 18;
                break;
            case "Profile1":
            case "Profile2":
            case "Profile3":
                image.Width = 20;
                image.Height = 20;
                break;
            case "Enter":
                image.Width = 22;
                image.Height = 22;
                break;
            default:
                image.Width = 22;
                image.Height = 22;
                // RT keys get a small 14 px icon. The label is rebuilt from the tooltip with "RT"
                // removed and padded with leading spaces: eight on tall buttons, four on short
                // ones, which also get a 15 px right margin.
                if (btn.ToolTip.ToString().Contains("RT"))
                {
                    image.Width = 14;
                    image.Height = 14;
                    var new_tool_tip = btn.ToolTip.ToString().Replace("RT", "");
                    if (btn.RenderSize.Height > 60)
                    {
                        image.Margin = new Thickness(0,0,0,0);
                        btn.Content = "        " + new_tool_tip;
                    }
                    else
                    {
                        image.Margin = new Thickness(0,0,15,0);
                        btn.Content = "    " + new_tool_tip;
                    }
                } 
                break;
        }
        
    }

    /// <summary>
    /// Counts distinct tooltip texts containing "RT" across all registered buttons. Two buttons
    /// renamed together share one tooltip, so they count once.
    /// </summary>
    public static int GetKeyRT_Count()
    {
        var lists = new List<string>();
        foreach (var btn in Button_list)
            if (btn.ToolTip != null && btn.ToolTip.ToString().Contains("RT") &&
                !lists.Contains(btn.ToolTip.ToString()))
                lists.Add(btn.ToolTip.ToString());
        return lists.Count;
    }

    /// <summary>
    /// Counts Ctrl-selected actions whose current action name lacks "RT". Added to GetKeyRT_Count,
    /// it gives the total checked against 20.
    /// </summary>
    private int GetCtrlNotRT()
    {
        var count = 0;

        foreach (var deviceButtonAction in buttonCtrl_list)
            if (!deviceButtonAction.CurrentAction.Name.Contains("RT"))
                count++;
        return count;
    }
    
    private void KeyButton_MouseEnter(object sender, MouseEventArgs e)
    {
  
    }   
    private void KeyButton_MouseLeave(object sender, MouseEventArgs e)
    {
        // In toggle mode, leaving the key moves keyboard focus to the BtnFocus element.
        if (KeyButton.GetEnableToggle())
        {
            BtnFocus.Focus();
        }
    }
    
    private void Button_LostFocus(object sender, RoutedEventArgs e)
    {
    }
}

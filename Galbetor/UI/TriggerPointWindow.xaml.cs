/*
 * Edits a key's trigger settings in a modal dialog: up to three start keys, an optional second set
 * of three end keys, a trigger point and a reset point, each section switched on by its own
 * checkbox. The constructor loads state either from a raw action buffer or, when that is null,
 * from the current action's key matrix plus a separate buffer of key pairs, then enables the
 * sections to match the flags. Key slots are rebound through a child key-capture dialog that
 * writes both the shown name and the rb_ byte pair. Point boxes are filtered while typing and
 * clamped to maxPoint on focus loss. They are copied with the flags into the public r_ fields only
 * when OK is pressed, which also sets DialogResult to true for the caller.
 */
using Galbetor.Module.KG837URJP.Protocol.Layout.Mutation;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyAction.Keyboard;
using System.Reactive.Disposables;

namespace Galbetor.UI
{
    public partial class TriggerPointWindow : Window, IDisposable
    {
        /// <summary>
        /// Section flags: set from the incoming data in the constructor, driven by the checkboxes
        /// afterwards, and overwritten from the checkboxes when OK is pressed.
        /// </summary>
        public bool r_Key2_Change;
        public bool r_Trigger_Change;
        public bool r_ResetPoint_Change;

        /// <summary>
        /// Two-byte key codes for the three start and three end slots; an all-zero pair means an
        /// empty slot and shows as a blank name.
        /// </summary>
        public byte[] rb_KeyStr1 = new byte[2];
        public byte[] rb_KeyStr2 = new byte[2];
        public byte[] rb_KeyStr3 = new byte[2];
        public byte[] rb_KeyEnd1 = new byte[2];
        public byte[] rb_KeyEnd2 = new byte[2];
        public byte[] rb_KeyEnd3 = new byte[2];

        /// <summary>
        /// Trimmed point texts, filled only by SureButton_Click.
        /// </summary>
        public string r_TriggerPoint1 = "";
        public string r_ResetPoint = "";

        /// <summary>
        /// Upper bound for both point boxes; 3.8 unless the model name selects 2.3.
        /// </summary>
        private double maxPoint = 3.8;
        /// <summary>
        /// Text a point box held before it gained focus, restored when the typed value is not
        /// numeric.
        /// </summary>
        private string mPoint_Old = "";

        /// <summary>
        /// Handed to the child key-capture and help dialogs.
        /// </summary>
        CompositeDisposable Disposables = new CompositeDisposable();
        /// <summary>
        /// With mActionKey, bytes 2 to 13 are read as six pairs for the slots in order (start 1 to
        /// 3, then end 1 to 3); bytes 1, 14 and 17 equal to 1 turn on the second key set, trigger
        /// point and reset point; byte 18 gives the reset point in tenths.
        /// </summary>
        public TriggerPointWindow(CompositeDisposable disposables, IDeviceButtonAction param, string mTriggerPoint1, string mResetPoint, byte[] mActionKey, string mTriggerPoint1_a, string mResetPoint_a, byte[] mKeySet_Two,
           string modelName)
        {
            this.InitializeComponent();
            if (modelName == "KG839U"|| modelName == "KG839US")
            {
                maxPoint = 2.3;
                this.Image_KeySwitch.Source = new BitmapImage(new Uri("pack://application:,,,/Module/KG839U/Media/key_switch_LP_2.png"));
            }
            if (mActionKey != null)
            {
                this.rb_KeyStr1 = new byte[2] { mActionKey[2], mActionKey[3] };
                this.rb_KeyStr2 = new byte[2] { mActionKey[4], mActionKey[5] };
                this.rb_KeyStr3 = new byte[2] { mActionKey[6], mActionKey[7] };
                this.rb_KeyEnd1 = new byte[2] { mActionKey[8], mActionKey[9] };
                this.rb_KeyEnd2 = new byte[2] { mActionKey[10], mActionKey[11] };
                this.rb_KeyEnd3 = new byte[2] { mActionKey[12], mActionKey[13] };

                this.ActionKeyStr1.Text = this.GetKeyName(this.rb_KeyStr1);
                this.ActionKeyStr2.Text = this.GetKeyName(this.rb_KeyStr2);
                this.ActionKeyStr3.Text = this.GetKeyName(this.rb_KeyStr3);
                this.ActionKeyEnd1.Text = this.GetKeyName(this.rb_KeyEnd1);
                this.ActionKeyEnd2.Text = this.GetKeyName(this.rb_KeyEnd2);
                this.ActionKeyEnd3.Text = this.GetKeyName(this.rb_KeyEnd3);

                if (mActionKey[1] == 0x01)
                {
                    this.ActionKey2_Change.IsChecked = true;
                    this.r_Key2_Change = true;
                }

                if (mActionKey[14] == 0x01)
                {
                    this.TriggerPoint_Change.IsChecked = true;
                    this.r_Trigger_Change = true;
                }

                if (mActionKey[17] == 0x01)
                {
                    this.ResetPoint_Change.IsChecked = true;
                    this.r_ResetPoint_Change = true;
                    // Byte 18 is in tenths, so a value of 15 shows as 1.5; without the flag the
                    // passed mResetPoint is shown.
                    this.ResetPoint.Text = GetPointData(mActionKey[18]);

                }
                else
                {
                    this.ResetPoint.Text = mResetPoint;
                }
            }
            else
            {
                // Without a buffer, the current action's key matrix fills the first start slot,
                // and its second byte picks the case: 0x0e or 0x0f compares each point with its
                // "_a" counterpart to flag a change, and 0x0e alone also turns on the second key
                // set.
                byte[] mTemp = KeyboardActionTable.GetKeyMatrixRaw(param.CurrentAction);
                this.ActionKeyStr1.Text = this.GetKeyName(mTemp);
                this.rb_KeyStr1 = mTemp;
                byte[] mNow = KeyboardActionTable.GetKeyMatrixRaw(param.CurrentAction);
                if (mNow[1] == 0x0e || mNow[1] == 0x0f)
                {
                    if (mTriggerPoint1 != mTriggerPoint1_a)  //点内容有改变
                    {
                        this.r_Trigger_Change = true;
                    }
                    if (mResetPoint != mResetPoint_a)   //点内容有改变
                    {
                        this.r_ResetPoint_Change = true;
                    }
                }
                
                if (mNow[1] == 0x0e)   //存在第2组操作内容,更改为多组resetpoint
                {
                    this.r_Key2_Change = true;

                    // n walks mKeySet_Two two bytes at a time while i counts pairs; pair i lands
                    // in slot i (0 to 2 start, 3 to 5 end), zero pairs are skipped so the slot
                    // keeps its earlier value, pairs past the sixth are ignored, and an odd
                    // trailing byte is never read.
                    int n = 0;
                    for (int i = 0; i < mKeySet_Two.Length / 2; i++)
                    {
                        byte ii = mKeySet_Two[n];
                        byte iii = mKeySet_Two[n + 1];
                        byte[] b = new byte[2] { ii, iii };
                        n += 2;

                        if (ii == 0x00 && iii == 0x00)
                        {
                            continue;
                        }
                        switch (i)
                        {
                            case 0:
                                this.ActionKeyStr1.Text = this.GetKeyName(b);
                                this.rb_KeyStr1 = b;
                                break;
                            case 1:
                                this.ActionKeyStr2.Text = this.GetKeyName(b);
                                this.rb_KeyStr2 = b;
                                break;
                            case 2:
                                this.ActionKeyStr3.Text = this.GetKeyName(b);
                                this.rb_KeyStr3 = b;
                                break;
                            case 3:
                                this.ActionKeyEnd1.Text = this.GetKeyName(b);
                                this.rb_KeyEnd1 = b;
                                break;
                            case 4:
                                this.ActionKeyEnd2.Text = this.GetKeyName(b);
                                this.rb_KeyEnd2 = b;
                                break;
                            case 5:
                                this.ActionKeyEnd3.Text = this.GetKeyName(b);
                                this.rb_KeyEnd3 = b;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // The reset box is set here only on the null-buffer path because the other path
            // already chose its text from byte 17.
            this.TriggerPoint1.Text = mTriggerPoint1;
            if (mActionKey == null) this.ResetPoint.Text = mResetPoint;

            // These setters also sync the checkboxes to the flags, so a flag set from the data
            // shows as checked with its inputs enabled.
            this.SetActionKeyEnd_IsEnabled(this.r_Key2_Change);
            this.SetTriggerPoint_IsEnabled(this.r_Trigger_Change);
            this.SetResetPoint_IsEnabled(this.r_ResetPoint_Change);

            //只要是鼠标按下了，那么制定按钮的事件就会触发
            this.ActionKeyStr1.AddHandler(TextBox.MouseDownEvent, new MouseButtonEventHandler(ActionKey_MouseDown), true);
            // Passing true also receives mouse-down events the TextBox's own handling has already
            // marked handled; without it, clicks on these boxes could be swallowed before reaching
            // ActionKey_MouseDown.
            this.ActionKeyStr2.AddHandler(TextBox.MouseDownEvent, new MouseButtonEventHandler(ActionKey_MouseDown), true);
            this.ActionKeyStr3.AddHandler(TextBox.MouseDownEvent, new MouseButtonEventHandler(ActionKey_MouseDown), true);
            this.ActionKeyEnd1.AddHandler(TextBox.MouseDownEvent, new MouseButtonEventHandler(ActionKey_MouseDown), true);
            this.ActionKeyEnd2.AddHandler(TextBox.MouseDownEvent, new MouseButtonEventHandler(ActionKey_MouseDown), true);
            this.ActionKeyEnd3.AddHandler(TextBox.MouseDownEvent, new MouseButtonEventHandler(ActionKey_MouseDown), true);
        }

        public void Close_Dispose()
        {
        }
        /// <summary>
        /// Closes the dialog with a false result unless a result was already set.
        /// </summary>
        public void Dispose()
        {
            if (!this.DialogResult.HasValue)
                this.DialogResult = false;
        }
        /// <summary>
        /// 设置项目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SureButton_Click(object sender, RoutedEventArgs e)
        {
            // The flags are re-read from the checkboxes, so the caller sees the final UI state
            // rather than the values loaded in the constructor; the rb_ key pairs were already
            // updated as each slot was rebound.
            this.r_Key2_Change = this.ActionKey2_Change.IsChecked.Value;
            this.r_TriggerPoint1 = this.TriggerPoint1.Text.Trim();
            this.r_Trigger_Change = this.TriggerPoint_Change.IsChecked.Value;
            this.r_ResetPoint = this.ResetPoint.Text.Trim();
            this.r_ResetPoint_Change = this.ResetPoint_Change.IsChecked.Value;

            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            this.DialogResult = true;
            Close_Dispose();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.DialogResult.HasValue)
                this.DialogResult = false;

            Close_Dispose();
        }
        /// <summary>
        /// Reset更改、不更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetChange_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            // Only the radio button named ResetNoChange disables the reset box; any other sender
            // enables it.
            if (rb.Name == "ResetNoChange")
            {
                this.ResetPoint.IsEnabled = false;
            }
            else
            {
                this.ResetPoint.IsEnabled = true;
            }
        }
        /// <summary>
        /// 使用2组操作键内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActionKey2_Change_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            // The checkbox's new state enables or disables the three end-key boxes and their
            // joining label.
            this.SetActionKeyEnd_IsEnabled(cb.IsChecked.Value);
        }
        /// <summary>
        /// 触发点物理量更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TriggerPoint_Change_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            this.SetTriggerPoint_IsEnabled(cb.IsChecked.Value);
        }
        /// <summary>
        /// Point反应点更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetPoint_Change_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            this.SetResetPoint_IsEnabled(cb.IsChecked.Value);
        }
        /// <summary>
        /// Sets the checkbox itself too, so calls from the constructor and from the click handler
        /// leave box and inputs in step.
        /// </summary>
        private void SetActionKeyEnd_IsEnabled(bool isChecked)
        {
            if (isChecked)
            {
                this.ActionKeyEnd1.IsEnabled = true;
                this.ActionKeyEnd2.IsEnabled = true;
                this.ActionKeyEnd3.IsEnabled = true;
                this.Text_2and.IsEnabled = true;

                this.ActionKey2_Change.IsChecked = true;
            }
            else
            {
                this.ActionKeyEnd1.IsEnabled = false;
                this.ActionKeyEnd2.IsEnabled = false;
                this.ActionKeyEnd3.IsEnabled = false;
                this.Text_2and.IsEnabled = false;

                this.ActionKey2_Change.IsChecked = false;
            }
        }
        private void SetTriggerPoint_IsEnabled(bool isChecked)
        {
            if (isChecked)
            {
                this.TriggerPoint1.IsEnabled = true;
                this.TriggerPoint_Change.IsChecked = true;
            }
            else
            {
                this.TriggerPoint1.IsEnabled = false;
                this.TriggerPoint_Change.IsChecked = false;
            }
        }
        private void SetResetPoint_IsEnabled(bool isChecked)
        {
            if (isChecked)
            {
                this.ResetPoint.IsEnabled = true;
                this.ResetPoint_Change.IsChecked = true;
            }
            else
            {
                this.ResetPoint.IsEnabled = false;
                this.ResetPoint_Change.IsChecked = false;
            }
        }

        //第一位不能为0，而小数点后必须要有数据
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox ccb = sender as TextBox;

            // Blocks a second dot and a dot typed into an empty box, rejects "0" typed at the
            // start of a "0." value, and rejects typed text containing any character outside the
            // bracketed set, such as letters.
            if ((ccb.Text.StartsWith(".") || string.IsNullOrWhiteSpace(ccb.Text) || ccb.Text.Contains(".")))
            {
                if (e.Text == ".")
                {
                    e.Handled = true;
                    return;
                }
            }
            int index = ((TextBox)e.Source).CaretIndex;

            if (ccb.Text.StartsWith("0.") && index == 0 && e.Text == "0")
            {
                e.Handled = true;
                return;
            }

            if (Regex.IsMatch(e.Text, @"[^\d+\.{0,1}\d+]+"))
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Cleans the text after each key: "005" loses its "00" to become "5", "05.2" matches the
        /// leading-zero pattern and becomes "5.2", and characters outside the set are removed.
        /// </summary>
        private void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            TextBox ccb = sender as TextBox;

            if (!string.IsNullOrWhiteSpace(ccb.Text))
            {
                if (ccb.Text == "0.0" || ccb.Text.StartsWith("00"))
                {
                    ccb.Text = ccb.Text.Replace("00", "");
                }

                if (!ccb.Text.StartsWith("0.") && Regex.IsMatch(ccb.Text, @"0+[1-9]+\.*\d+", RegexOptions.IgnoreCase))
                {
                    ccb.Text = ccb.Text.TrimStart('0');
                }
                Regex re = new Regex("[^\\d+\\.{0,1}\\d+]", RegexOptions.IgnoreCase);
                ccb.Text = re.Replace(ccb.Text, "");

                // An unparsable text leaves test at 0, so nothing is trimmed; otherwise a value
                // above maxPoint drops the last character, e.g. "3.9" with a 3.8 cap becomes "3."
                // and the caret moves to the end.
                double test = 0;
                try
                {
                    test = Convert.ToDouble(ccb.Text.TrimEnd('.'));
                }
                catch { }

                if (test > maxPoint)
                {
                    ccb.Text = ccb.Text.Substring(0, ccb.Text.Length - 1);
                    ccb.SelectionStart = ccb.Text.Length;
                }
            }
        }

        /// <summary>
        /// Marking the right-button release handled keeps the box's context menu from opening.
        /// </summary>
        private void TextBox_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Clears the box for fresh input after saving its old text, which InputVal_isOK restores
        /// if focus leaves with a non-numeric entry, including an empty one.
        /// </summary>
        private void TriggerPoint1_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            this.mPoint_Old = tb.Text;
            tb.Text = "";
        }

        /// <summary>
        /// Clicking elsewhere moves focus to BtnFocus, which makes a point box lose focus and run
        /// validation; Enter in a point box does the same.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.BtnFocus.Focus();
        }

        //验证
        private void TriggerPoint1_LostFocus(object sender, RoutedEventArgs e)
        {
            this.InputVal_isOK(sender);
        }
        private void TriggerPoint1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.BtnFocus.Focus();
            }
        }
        /// <summary>
        /// Normalizes full-width characters, then requires an optional minus, digits and an
        /// optional fraction; a match is clamped so zero or less becomes 0.1 and anything above
        /// maxPoint becomes maxPoint, then shown with one decimal, e.g. "5" with a 3.8 cap gives
        /// "3.8" and "2" gives "2.0".
        /// </summary>
        private void InputVal_isOK(object sender)
        {
            TextBox txt = sender as TextBox;
            string str = this.ToDBC(txt.Text.Trim());
            if (this.IsNumeric(str))
            {
                double num = 0.0;
                try
                {
                    num = Convert.ToDouble(str);
                }
                catch (Exception)
                {
                }
                if (num <= 0.0)
                {
                    num = 0.1;
                }
                else if (num > this.maxPoint)
                {
                    num = this.maxPoint;
                }
                txt.Text = num.ToString("f1");
                return;
            }
            txt.Text = this.mPoint_Old;
        }
        /// <summary>
        ///全角转半角
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string ToDBC(string input)
        {
            // The ideographic space becomes an ordinary space, and each full-width form strictly
            // between 65280 and 65375 moves down by 65248 to its ASCII counterpart, so a
            // full-width "3" becomes "3".
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }

        /// <summary>
        /// 是否为数字   纯数字，有小数""
        /// </summary>
        /// <param name="value">字符串</param>
        /// <returns></returns>
        private bool IsNumeric(string value)
        {
            // Regex.IsMatch throws on a null value, which this turns into false.
            try
            {
                return Regex.IsMatch(value, @"^(-?\d+)(\.\d+)?$");
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Opens the key-capture dialog and, when it returns true, writes its shown name and byte
        /// code into the slot whose box was clicked, matched by the box's Name; other senders
        /// change nothing.
        /// </summary>
        private void ActionKey_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBox ccb = sender as TextBox;

            TriggerBindKeyWindow dlg = new TriggerBindKeyWindow(this.Disposables)
            {
                Owner = Application.Current.MainWindow
            };

            dlg.ShowDialog();
            if (dlg.DialogResult == true)
            {
                string a = dlg.TextKeyName.Text;
                byte[] c = dlg.rBtye;

                switch (ccb.Name)
                {
                    case "ActionKeyStr1":
                        this.ActionKeyStr1.Text = a;
                        this.rb_KeyStr1 = c;
                        break;
                    case "ActionKeyStr2":
                        this.ActionKeyStr2.Text = a;
                        this.rb_KeyStr2 = c;
                        break;
                    case "ActionKeyStr3":
                        this.ActionKeyStr3.Text = a;
                        this.rb_KeyStr3 = c;
                        break;
                    case "ActionKeyEnd1":
                        this.ActionKeyEnd1.Text = a;
                        this.rb_KeyEnd1 = c;
                        break;
                    case "ActionKeyEnd2":
                        this.ActionKeyEnd2.Text = a;
                        this.rb_KeyEnd2 = c;
                        break;
                    case "ActionKeyEnd3":
                        this.ActionKeyEnd3.Text = a;
                        this.rb_KeyEnd3 = c;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// 得到按键GetKeyName(params byte[] bytes)
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private string GetKeyName(byte[] bytes)
        {
            // A single zero byte or an all-zero pair is an empty slot and gets no name.
            if (bytes.Length == 1 && bytes[0] == 0x00)
            {
                return "";
            }    
            if (bytes.Length == 2 && bytes[0] == 0x00 && bytes[1] == 0x00)
            {
                return "";
            }

            string name = "";
            // The key-matrix table is tried first; if it yields no KBBaseAction, a KBAction is
            // built from the first byte alone, and a failure there leaves the name empty.
            var action = KeyboardActionTable.GetKeyMatrixAction(bytes) as KBBaseAction;

            if (action != null)
            {
                name = action.Name;
            }
            else
            {
                byte[] bb = new byte[] { bytes[0] };
                try
                {
                    action = new KBAction(bb, true);
                }
                catch (Exception)
                {
                }
                if (action != null)
                {
                    name = action.Name;
                }
            }
            // The pair, formatted as "first,second" in decimal, then picks an override name from
            // the fixed list in the second overload.
            string strCode = $"{bytes[0]},{bytes[1]}";
            name = this.GetKeyName(strCode, name);
            return name;
        }
        /// <summary>
        /// Returns oldName unless strCode is one of the listed pairs, several of which share one
        /// name.
        /// </summary>
        private string GetKeyName(string strCode, string oldName)
        {
            string str = oldName;
            switch (strCode)
            {
                case "125,255":
                    str = "¥";
                    break;
                case "115,193":
                    str = "\\";
                    break;
                case "41,243":
                case "41,244":
                case "42,243":
                case "42,244":
                    str = "E/J";
                    break;
                case "123,29":
                case "123,235":
                    str = "無変換";
                    break;
                default:
                    break;
            }
            return str;
        }

        /// <summary>
        /// Converts a count of tenths to one-decimal text, e.g. 23 gives "2.3".
        /// </summary>
        private string GetPointData(byte mdata)
        {
            string val = (mdata * 0.1).ToString("f1");
            return val;
        }

        /// <summary>
        /// Opens the help dialog modally, owned by the main window.
        /// </summary>
        private void BtnHelp_MouseDown(object sender, RoutedEventArgs e)
        {
            TriggerPointHelp2Window dlg = new TriggerPointHelp2Window(this.Disposables)
            {
                Owner = Application.Current.MainWindow
            };
            dlg.ShowDialog();
        }
    }
}

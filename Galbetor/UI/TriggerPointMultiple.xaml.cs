/*
 * A WPF dialog for editing a trigger point and a reset point as values with one decimal place. The
 * constructor picks the stored byte values from a model-specific profile by model name, scales
 * them by 0.1 for display, and sets the upper bound. Key handlers filter typed characters and trim
 * or clip the text while typing. Losing focus either clamps the text to a value between 0.1 and
 * the bound or restores the text saved on focus. OK copies the trimmed texts into the public
 * result fields and sets DialogResult true; Cancel and Dispose set it false if it is still unset.
 */
using Galbetor.Module.KG836URJP.Protocol.Layout.Mutation;
using Galbetor.UI.KeyAction.Keyboard;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Linq;
using Galbetor.Module.KG837URJP.Protocol;

namespace Galbetor.UI
{
    /// <summary>
    /// TriggerPointMultiple.xaml 的交互逻辑
    /// </summary>
    public partial class TriggerPointMultiple : Window, IDisposable
    {       

        public string r_TriggerPoint = "";
        public string r_ResetPoint = "";
        /// <summary>
        /// Upper bound for both values, used by key-up clipping and focus-loss clamping; the
        /// constructor lowers it to 2.3 for KG839U and KG839US.
        /// </summary>
        private double maxPoint = 3.8;
        /// <summary>
        /// Text the focused box held before GotFocus cleared it; both boxes share this field, so
        /// each focus overwrites it.
        /// </summary>
        private string mPoint_Old = "";
        private CompositeDisposable Disposables = new CompositeDisposable();
        public TriggerPointMultiple(CompositeDisposable disposables , string modelName)
        {
            InitializeComponent();
            // If the model name matches no case, both boxes show "1.0" and maxPoint stays 3.8.
            var mTriggerPoint = "1.0";
            var mResetPoint = "1.0";
            switch (modelName)
            {
                case "KG837URJP":                    
                    mTriggerPoint = GetPointData(Galbetor.Module.KG837URJP.Protocol.Profile.pTriggerPoint);
                    mResetPoint = GetPointData(Galbetor.Module.KG837URJP.Protocol.Profile.pResetPoint);
                    break;
                case "KG837UR":
                    mTriggerPoint = GetPointData(Galbetor.Module.KG837UR.Protocol.Profile.pTriggerPoint);
                    mResetPoint = GetPointData(Galbetor.Module.KG837UR.Protocol.Profile.pResetPoint);
                    break;

                case "KG839U":
                    mTriggerPoint = GetPointData(Galbetor.Module.KG839U.Protocol.Profile.pTriggerPoint);
                    mResetPoint = GetPointData(Galbetor.Module.KG839U.Protocol.Profile.pResetPoint);
                    this.maxPoint = 2.3;
                    break;

                case "KG839US":
                    mTriggerPoint = GetPointData(Galbetor.Module.KG839US.Protocol.Profile.pTriggerPoint);
                    mResetPoint = GetPointData(Galbetor.Module.KG839US.Protocol.Profile.pResetPoint);
                    this.maxPoint = 2.3;
                    break;
            }
            TriggerPoint.Text = mTriggerPoint;
            ResetPoint.Text = mResetPoint;


        }

        public void Close_Dispose()
        {
        }

        public void Dispose()
        {
            // The HasValue guard keeps a true result already set by OK from being overwritten.
            if (DialogResult.HasValue == false)
            {
                DialogResult = false;
            }
        }

        private void SureButton_Click(object sender, RoutedEventArgs e)
        {

            // Results are kept as trimmed text, not parsed numbers.
            r_TriggerPoint = TriggerPoint.Text.Trim();
            r_ResetPoint = ResetPoint.Text.Trim();
            DialogResult = true;
            Close_Dispose();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {

            if (DialogResult.HasValue == false)
            {
                DialogResult = false;
            }
            Close_Dispose();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // A "." is swallowed when the box is blank or already holds a dot, so at most one dot
            // can be typed.
            if ((tb.Text.StartsWith(".") || string.IsNullOrWhiteSpace(tb.Text) || tb.Text.Contains(".")))
            {
                if (e.Text == ".")
                {
                    e.Handled = true;
                    return;
                }
            }

            int temCaretIndex = ((TextBox)e.Source).CaretIndex;
            // Example: with text "0.5" and the caret at 0, typing "0" would give "00.5", so it is
            // blocked.
            if (tb.Text.StartsWith("0.") && temCaretIndex == 0 && e.Text == "0")
            {
                ///第一位是0.，不允许在第一位输入0
                e.Handled = true;
                return;
            }
            // The brackets form one character class, so typed text passes only if every character
            // is a digit or one of '.', '+', ',', '{', '}'.
            Regex regex = new Regex(@"[^\d+\.{0,1}\d+]+");
            if (regex.IsMatch(e.Text))
            {
                e.Handled = true;  //匹配
                return;
            }
        }

        private void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (!string.IsNullOrWhiteSpace(tb.Text))
            {
                if (tb.Text == "0.0" || tb.Text.StartsWith("00"))
                {
                    // Every "00" pair is removed, e.g. "005" becomes "5".
                    tb.Text = tb.Text.Replace("00", "");

                }


                // Drops leading zeros before a nonzero digit when a decimal part follows, e.g.
                // "05.2" becomes "5.2"; "05" does not match because the pattern needs a digit
                // after the nonzero run.
                if (!tb.Text.StartsWith("0.") && Regex.IsMatch(tb.Text, "0+[1-9]+\\.*\\d+", RegexOptions.IgnoreCase))
                {
                    tb.Text = tb.Text.TrimStart('0');

                }
                Regex regex = new Regex(@"[^\d+\.{0,1}\d+]", RegexOptions.IgnoreCase);
                tb.Text = regex.Replace(tb.Text, "");

                // If parsing fails, the value stays 0 and nothing is clipped; TrimEnd lets a
                // trailing dot such as "3." parse as 3.
                double doubleCount = 0;
                try
                {
                    doubleCount = Convert.ToDouble(tb.Text.TrimEnd('.'));
                }
                catch { }
                // Only the last character is removed per key release, e.g. with maxPoint 2.3,
                // "2.5" becomes "2." and the caret moves to the end.
                if (doubleCount > maxPoint)
                {
                    tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
                    tb.SelectionStart = tb.Text.Length;
                }


            }
        }

        private void TextBox_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button release handled keeps it from reaching the text box.
            e.Handled = true;
        }

        private void TriggerPoint1_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // The box is emptied so a fresh value can be typed; an empty or invalid entry later
            // brings this text back.
            mPoint_Old = tb.Text;
            tb.Text = "";
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Moving focus to BtnFocus makes the text box lose focus, which runs the validation in
            // InputVal_isOK; Enter does the same below.
            this.BtnFocus.Focus();
        }

        private void TriggerPoint1_LostFocus(object sender, RoutedEventArgs e)
        {
            InputVal_isOK(sender);
        }

        private void TriggerPoint1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.BtnFocus.Focus();
            }
        }

        private void InputVal_isOK(object sender)
        {
            TextBox tb = sender as TextBox;

            // Full-width characters are converted first so that full-width digits pass the numeric
            // check.
            string okStr = ToDBC(tb.Text.Trim());
            if (IsNumeric(okStr))
            {
                double doubleCount = 0;
                try
                {
                    doubleCount = Convert.ToDouble(okStr);
                }
                catch (Exception ex) { }
                // Examples: "0" or "-1" becomes "0.1"; with maxPoint 3.8, "5" becomes "3.8".
                if (doubleCount <= 0)
                {
                    doubleCount = 0.1;
                }
                else if (doubleCount > maxPoint)
                {
                    doubleCount = maxPoint;
                }
                tb.Text = doubleCount.ToString("f1");
            }
            else
            {
                // Non-numeric text, including the empty text left by GotFocus, restores the saved
                // value.
                tb.Text = mPoint_Old;
            }

        }

        private String ToDBC(String input)
        {
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // U+3000 (ideographic space) becomes an ASCII space; U+FF01 to U+FF5E shift down
                // by 65248 to ASCII, e.g. '５' (65301) becomes '5' (53).
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                }
                else if (c[i] > 65280 && c[i] < 65375)
                {
                    c[i] = (char)(c[i] - 65248);
                }
            }
            string returnStr = new string(c);
            return returnStr;
        }

        private bool IsNumeric(string value)
        {
            try
            {
                // Accepts an optional minus, then digits and an optional fraction with at least
                // one digit, so "3." and ".5" fail.
                return (Regex.IsMatch(value, @"^(-?\d+)(\.\d+)?$"));
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        //根據code獲取鍵名
        private string GetKeyName(byte[] bytes)
        {
            //清空為0 就不需要取得鍵名了
            if (bytes[0] == 0)
            {
                // A zero first byte means the key is cleared and has no name.
                return "";
            }
            string keyName = "";
            // Looks up the full byte code first; on a miss, it builds an action from the first
            // byte alone, and a failed construction leaves the name empty.
            KBAction kbAction = (KBAction)KeyboardActionTable.GetKeyMatrixAction(bytes);
            if (kbAction != null)
            {
                keyName = kbAction.Name;     //KBAction.Name                
            }
            else
            {
                byte[] bytes1 = new byte[] { bytes[0] };  //隻有第一個byte
                try
                {
                    kbAction = new KBAction(bytes1, true);
                }
                catch (Exception ex) { }
                if (kbAction != null)
                {
                    keyName = kbAction.Name;     //KBAction.Name   
                }
            }

            // When the first byte is nonzero, at least two bytes are needed; the pair then selects
            // a fixed name override.
            string strCode = bytes[0] + "," + bytes[1];
            keyName = GetKeyName(strCode, keyName);

            return keyName;
        }
        private string GetKeyName(string strCode, string oldName)
        {
            string keyname = oldName;

            // Listed pairs replace any looked-up name; unlisted pairs keep oldName.
            switch (strCode)
            {
                case "125,255":
                    keyname = "¥";
                    break;
                case "115,193":
                    keyname = "\\";
                    break;
                case "41,243":
                case "41,244":
                case "42,243":
                case "42,244":
                    keyname = "E/J";
                    break;
                case "123,29":
                case "123,235":
                    keyname = "無変換";
                    break;
            }

            return keyname;
        }

        private string GetPointData(byte mdata)
        {
            // A stored byte counts tenths, so 0–255 maps to "0.0"–"25.5", e.g. 15 becomes "1.5".
            return (mdata * 0.1).ToString("f1");
        }

        private void BtnHelp_MouseDown(object sender, RoutedEventArgs e)
        {
            // The help window gets this dialog's own Disposables and is shown modally, owned by
            // the application's main window.
            TriggerPointHelp2Window w = new TriggerPointHelp2Window(Disposables);
            w.Owner = System.Windows.Application.Current.MainWindow;
            w.ShowDialog();
        }
    }
}

/*
 * Edits a three-key combination. The constructor reads the key codes from bytes 1 to 3 of keyData,
 * turns them into display names with GetKeyName(byte), and keeps an index for each slot that got a
 * non-empty name. Clicking one of the three text boxes opens a BindKeyWindow as a modal dialog. A
 * confirmed result there overwrites that slot's text, byte array and function index. The confirm
 * button copies the three texts into the key*_Name fields and sets DialogResult to true, after
 * which the caller can read the public fields.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KBAction = Galbetor.UI.KeyAction.Keyboard.KBAction;
using Galbetor.Module.KG836URJP.Protocol.Layout.Mutation;

namespace Galbetor.UI
{
    public partial class BindKeyWindow_Multiple : Window, IDisposable
    {
        /// <summary>
        /// Per-slot function index. It stays 0 unless the constructor found a named key for the
        /// slot or a child dialog returned one.
        /// </summary>
        public int Key_Function_Index_1 = 0x00;
        public int Key_Function_Index_2 = 0x00;
        public int Key_Function_Index_3 = 0x00;

        /// <summary>
        /// Starts as two zero bytes. It is replaced only by the child window's rBtye; the
        /// constructor does not fill it from keyData.
        /// </summary>
        public byte[] rb_KeyStr1 = new byte[2];
        public byte[] rb_KeyStr2 = new byte[2];
        public byte[] rb_KeyStr3 = new byte[2];

        /// <summary>
        /// Set only by SureButton_Click, so these stay empty if the dialog is cancelled.
        /// </summary>
        public string key1_Name = "";
        public string key2_Name = "";
        public string key3_Name = "";

        private String strModeName = "";

        CompositeDisposable Disposables = new CompositeDisposable();

        public BindKeyWindow_Multiple(CompositeDisposable disposables, string modelName, int keyIndex, byte[] keyData)
        {
            InitializeComponent();
            // keyData must hold at least four bytes; byte 0 is not read here. For example, keyData
            // {x, 0, 5, 0} leaves slots 1 and 3 blank because a zero byte maps to "".
            ActionKeyStr1.Text = GetKeyName(keyData[1]);
            ActionKeyStr2.Text = GetKeyName(keyData[2]);
            ActionKeyStr3.Text = GetKeyName(keyData[3]);

            // The index is copied only when a name was produced. A zero byte, or a code whose
            // action has an empty name, leaves the index at 0.
            if (!string.IsNullOrEmpty(ActionKeyStr1.Text))
            {
                Key_Function_Index_1 = keyData[1];
            }
            if (!string.IsNullOrEmpty(ActionKeyStr2.Text))
            {
                Key_Function_Index_2 = keyData[2];
            }
            if (!string.IsNullOrEmpty(ActionKeyStr3.Text))
            {
                Key_Function_Index_3 = keyData[3];
            }


            strModeName = modelName;

            // Passing true for handledEventsToo makes the handler run even when the TextBox has
            // already marked the mouse-down as handled.
            ActionKeyStr1.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(ActionKey_MouseDown), true);
            ActionKeyStr2.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(ActionKey_MouseDown), true);
            ActionKeyStr3.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(ActionKey_MouseDown), true);
        }


        /// <summary>
        /// A zero byte means no key and gives "". Any other byte goes through ConventCode, is
        /// formatted as two hex digits and parsed back to a byte, and that single byte builds the
        /// KBAction whose Name is returned.
        /// </summary>
        public string GetKeyName(byte keyByte)
        {
            if (keyByte == 0)
            {
                return "";
            }

            var ck = new ConventKeys();
            var code = Convert.ToByte(ck.ConventCode(keyByte).ToString("X2"), 16);

            var kbAction = new KBAction(new byte[] { code }, true);
            if (kbAction != null)
            {
                return kbAction.Name;
            }
            return "";
        }

        private void ActionKey_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender's Name picks which of the three slots gets updated.
            var b0 = sender as TextBox;

            // The child window is registered with this window's own Disposables group, not with
            // the one passed to the constructor.
            var bkw = new BindKeyWindow(Disposables);
            bkw.deviceModule = strModeName;
            bkw.Owner = Application.Current.MainWindow;
            bkw.ShowDialog();
            // Only a true result updates a slot; a cancelled or closed child leaves the slot's
            // text, bytes and index unchanged.
            if (bkw.DialogResult == true)
            {
                var name = bkw.TextKeyName.Text;
                var ab = bkw.rBtye;
                int key_Function_Index = bkw.Key_Function_Index;
                // The case labels must match the XAML names of the text boxes; any other sender
                // falls to default and changes nothing.
                switch (b0.Name)
                {
                    case ("ActionKeyStr1"):
                        ActionKeyStr1.Text = name;
                        rb_KeyStr1 = ab;
                        Key_Function_Index_1 = key_Function_Index;
                        break;
                    case ("ActionKeyStr2"):
                        ActionKeyStr2.Text = name;
                        rb_KeyStr2 = ab;
                        Key_Function_Index_2 = key_Function_Index;
                        break;
                    case ("ActionKeyStr3"):
                        ActionKeyStr3.Text = name;
                        rb_KeyStr3 = ab;
                        Key_Function_Index_3 = key_Function_Index;
                        break;
                    default:
                        break;
                }
            }
        }


        public void Close_Dispose()
        { }

        public void Dispose()
        {
            // The result is set only when none exists yet, so a confirmed true result is not
            // overwritten.
            if (DialogResult == null)
            {
                DialogResult = false;
            }
        }

        private void SureButton_Click(object sender, RoutedEventArgs e)
        {
            key1_Name = ActionKeyStr1.Text;
            key2_Name = ActionKeyStr2.Text;
            key3_Name = ActionKeyStr3.Text;
            // Setting DialogResult closes a window shown with ShowDialog and hands this value back
            // to the caller.
            DialogResult = true;
            Close_Dispose();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (DialogResult == null)
            {
                DialogResult = false;
            }
            Close_Dispose();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the window background moves keyboard focus off the three text boxes.
            BtnFocus.Focus();
        }



        /// <summary>
        /// Needs at least two bytes, because bytes[1] is read. A zero first byte gives "".
        /// Otherwise the whole array is looked up in the key matrix table first. If no action is
        /// found, a KBAction is built from the first byte, and any exception leaves the name "".
        /// The "first,second" pair can then override the result, for example {125,255} gives "¥".
        /// </summary>
        private string GetKeyName(byte[] bytes)
        {
            if (bytes[0] == 0)
            {
                return "";
            }
            string name = "";
            var kg = (Galbetor.UI.KeyAction.Keyboard.KBAction)KeyboardActionTable.GetKeyMatrixAction(bytes);
            if (kg != null)
            {
                name = kg.Name;
            }
            else
            {
                var o = new byte[] { bytes[0] };
                try
                {
                    kg = new KBAction(o, true);
                }
                catch (Exception)
                {
                }
                if (kg != null)
                {
                    name = kg.Name;
                }
            }

            string strcode = bytes[0] + "," + bytes[1];
            name = GetKeyName(strcode, name);
            return name;
        }
        /// <summary>
        /// Replaces the name only for the listed "a,b" code pairs; every other pair keeps oldName.
        /// </summary>
        private string GetKeyName(string strCode, String oldName)
        {
            string newName = oldName;
            switch (strCode)
            {
                case "125,255":
                    newName = "¥";
                    break;
                case "115,193":
                    newName = "\\";
                    break;
                case "41,243":
                case "41,244":
                case "42,243":
                case "42,244":
                    newName = "E/J";
                    break;
                case "123,29":
                case "123,235":
                    newName = "無変換";
                    break;
                default:
                    break;
            }
            return newName;
        }

        private string GetPointData(byte mdata)
        {
            // Scales by one tenth with one decimal in the current culture, so 25 becomes "2.5".
            return (mdata * 0.1).ToString("f1");
        }
    }
}

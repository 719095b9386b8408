/*
 * Captures a single key press for binding through a keyboard hook and shows the resulting key
 * name. The constructor installs the hook. Each hooked message with wParam 0x100 or 0x104 builds a
 * "scanCode,vkCode" string and tries GetKeyBytes with the key action table first. Otherwise it
 * falls back to a one-byte KBAction built from the converted virtual-key code, and leaves the
 * result in mKBAction and rBtye for the caller. Clicking the keyboard image starts or re-shows the
 * on-screen keyboard, which a worker thread then positions. Close_Dispose removes the hook and
 * closes that process; it runs from both buttons and again from OnClosed.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Galbetor.Service;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.Module.KG828UR.Protocol.Layout.Mutation;
namespace Galbetor.UI
{
   
    /// <summary>
    /// BindKeyWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class BindKeyWindow : Window, IDisposable
    {
        private int flags;
       
        /// <summary>
        /// Low byte of the last key's virtual-key code, passed to ConventCode.
        /// </summary>
        private byte VKCode;
        /// <summary>
        /// 键名
        /// </summary>
        public KBBaseAction mKBAction;
        
        /// <summary>
        /// On-screen keyboard process started by Start_Process; null before the first start and
        /// after Close_Dispose.
        /// </summary>
        private System.Diagnostics.Process myProcess;
        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll ")]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        /// <summary>
        /// Raw virtual-key code of the last handled key message; starts at 0.
        /// </summary>
        public int Key_Function_Index;

        public ISet<string> NameList { get; internal set; }


        /// <summary>
        /// Two-digit uppercase hex of the converted key code, e.g. "1E"; "00" means the converter
        /// returned zero.
        /// </summary>
        private string vkCodeKey = string.Empty;

        private CommonClass MyComm = new CommonClass();
        private ConventKeys MyKeys = new ConventKeys();

        /// <summary>
        /// Bytes of the last captured key: the table's two bytes when a matrix action was found,
        /// otherwise the converted code followed by 0; empty until a key is handled.
        /// </summary>
        public Byte[] rBtye = new Byte[0];

        public string deviceModule = "";

        public BindKeyWindow(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            InitializeComponent();
            Key_Function_Index = 0;
            NameList = new HashSet<string>();
            // Adds the window to the caller's CompositeDisposable, so disposing that group calls
            // Dispose below.
            this.DisposeWith(disposables);
            TextKeyName.Focus();

            // The hook stays installed until Close_Dispose calls UnInsertHook, so key messages
            // keep reaching KeyboardHookProc while the dialog lives.
            MyComm.InsertHook(KeyboardHookProc);
        }

        /// <summary>
        /// 设置光标到最右侧
        /// </summary>
        public void MoveCaretEnd()
        {
            // Selecting zero characters at the end of the text puts the caret after the last
            // character.
            TextKeyName.Select(TextKeyName.Text.Length, 0);
        }



        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window also closes it; the hook and the process are
            // released right away instead of waiting for OnClosed.
            DialogResult = true;
            Close_Dispose();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // A result that is already set is kept; otherwise the dialog reports cancel.
            if (!DialogResult.HasValue)
            {
                DialogResult = false;
            }
            Close_Dispose();
        }
        private void KeyBoardImage_MouseDown(object sender, RoutedEventArgs e)
        {
            // The first click starts the on-screen keyboard. Later clicks look up its window by
            // the process's current title and show it again, or start a new process when no window
            // is found or the title is empty. Any exception is swallowed and the click has no
            // further effect.
            try
            {
                if (myProcess == null)
                {
                    Start_Process();
                }
                else
                {
                    string ProName = myProcess.MainWindowTitle;

                    IntPtr p = FindWindow(null, ProName);
                    if ((p == (IntPtr)0) || string.IsNullOrEmpty(ProName))
                    {
                        Start_Process();
                    }
                    else
                    {
                        ShowWindow(p, 1);
                    }
                }
            }
            catch
            {

            }
        }

        private void Start_Process()
        {
            string File_Pro = @"C:\windows\system32\osk.exe";
            // If the executable is missing, nothing starts and myProcess keeps its previous value.
            if (!System.IO.File.Exists(File_Pro))
            {
                return;
            }
            myProcess = new Process();
            myProcess.StartInfo.FileName = File_Pro;
            myProcess.StartInfo.CreateNoWindow = true;
            myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            myProcess.Start();





            // Placement runs on its own thread because the new window may not exist yet, and
            // polling for it there keeps the UI thread free.
            Start_Thread(myProcess);
        }

        private void Start_Thread(Process p)
        {

            // Selects the object overload below as the thread's start routine and passes the
            // process as its argument.
            Thread trd = new Thread(Start_Thread);
            trd.Start(p);
        }

        private void Start_Thread(object mobject)
        {
            Process p = mobject as Process;

            // Uses a fixed 850x300 size, centred horizontally and 30 pixels above the bottom of
            // the primary working area. Integer division applies, so a 1920x1040 area gives X =
            // 960 - 425 - 1 = 534 and Y = 1040 - 300 - 30 = 710.
            int Win_Width = 850;
            int Win_Height = 300;

            double iWidth = System.Windows.Forms.SystemInformation.WorkingArea.Width;
            double iHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height;

            int Screen_Width = Convert.ToInt32(iWidth);
            int Screen_Height = Convert.ToInt32(iHeight);
            int X = Convert.ToInt32(Screen_Width / 2 - Win_Width / 2 - 1);
            int Y = Convert.ToInt32(Screen_Height - Win_Height - 30);

            // An InvalidOperationException, raised when the process can no longer be queried, ends
            // the placement quietly.
            try
            {
                // Ten passes run: a pass without a window handle sleeps 50 ms and a pass with one
                // moves the window again, so the thread gives up after about 500 ms if the window
                // never appears.
                for (int i = 0; i < 10; i++)
                {
                    if (p.MainWindowHandle != IntPtr.Zero)
                    {
                        MoveWindow(p.MainWindowHandle, X, Y, Win_Width, Win_Height, true);
                    }
                    else
                    {
                        Thread.Sleep(50);
                        continue;
                    }
                }
            }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// 关闭资源
        /// </summary>
        public void Close_Dispose()
        {

            // The hook is removed first so that no further key messages reach this window.
            MyComm.UnInsertHook();

            if (myProcess != null)
            {
                // Asks the keyboard window to close, then releases the Process handle. Clearing
                // the field makes a second call, such as from OnClosed after a button click, skip
                // this block.
                myProcess.CloseMainWindow();
                myProcess.Close();
                myProcess = null;
            }

        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Covers closing by the title bar or any other path that bypasses the buttons.
            Close_Dispose();
        }

        public void Dispose()
        {
            // Only records a cancel result; it neither closes the window nor removes the hook.
            if (!DialogResult.HasValue)
            {
                DialogResult = false;
            }
        }



        /// <summary>
        /// 键盘钩子处理
        /// </summary>
        private int KeyboardHookProc(int nCode, int wParam, System.IntPtr lParam)
        {

            // Copies the unmanaged hook structure at lParam into MyComm.m on every call, before
            // the message type is checked.
            this.MyComm.m = (CommonClass.KeyMSG)Marshal.PtrToStructure(lParam, typeof(CommonClass.KeyMSG));
            // Only wParam 0x100 and 0x104 are handled; every other message returns 0 with nothing
            // changed.
            if (wParam == 0x100 || wParam == 0x104)
            {
                flags = MyComm.m.flags;
                int vkcode = MyComm.m.vkCode;
                int scanCode = MyComm.m.scanCode;

                byte[] r = new Byte[0];

                string strName = "";

                this.Key_Function_Index = vkcode;
                this.VKCode = (byte)MyComm.m.vkCode;
                // The converted code is kept as two hex digits for the fallback path below.
                this.vkCodeKey = this.MyKeys.ConventCode(VKCode).ToString("X2");


                // Builds the key identity, e.g. scan code 30 with virtual-key 65 gives "30,65";
                // both lookup tables switch on this exact text.
                string MyCode = scanCode + "," + vkcode;

                r = GetKeyBytes(MyCode);
                // The lookup result picks the path: a non-null action keeps the table bytes,
                // otherwise a new action is built from the converted code.
                mKBAction = (KBBaseAction)KeyboardActionTable.GetKeyMatrixAction(r);

                if (mKBAction != null)
                {
                    rBtye = r;
                    strName = mKBAction.Name;
                }
                else
                {
                    // A converted code of zero means no bindable key, so the text box is cleared
                    // and mKBAction stays null from the lookup.
                    if (vkCodeKey == "00")
                    {
                        TextKeyName.Text = "";
                        return 0;
                    }

                    // Parses the hex back to a byte, e.g. "1E" gives 0x1E, which is stored as
                    // {0x1E, 0} and passed to KBAction as a one-byte array.
                    byte By_KeyCode = Convert.ToByte(vkCodeKey, 16);
                    rBtye = new byte[2] { By_KeyCode, 0 };

                    r = new byte[1] { By_KeyCode };
                    this.mKBAction = new KBAction(r, true);

                    if (mKBAction != null)
                    {
                        strName = mKBAction.Name;
                    }
                }


                // Certain pairs get a fixed display name in place of the action's name.
                TextKeyName.Text = GetKeyName(MyCode, strName);


                return 0;
            }
            else
            {
                return 0;
            }

        }

        private byte[] GetKeyBytes(string strCode)
        {


            // Only the listed scan/virtual-key pairs get a two-byte code ending in 0, and several
            // pairs share one code, such as "41,243" and "41,244". Any other pair returns this
            // empty array, which is passed unchanged to GetKeyMatrixAction.
            byte[] r = new byte[0];

            switch (strCode)
            {
                case "115,193":
                    r = new byte[2] { 0x87, 0x0 };
                    break;
                case "13,222":
                    r = new byte[2] { 0x2E, 0x0 };
                    break;
                case "125,220":
                    r = new byte[2] { 0x89, 0x0 };
                    break;
                case "125,255":
                    r = new byte[2] { 0x89, 0x0 };
                    break;
                case "26,192":
                    r = new byte[2] { 0x2F, 0x0 };
                    break;
                case "27,219":
                    r = new byte[2] { 0x30, 0x0 };
                    break;
                case "39,187":
                    r = new byte[2] { 0x33, 0x0 };
                    break;
                case "40,186":
                    r = new byte[2] { 0x34, 0x0 };
                    break;
                case "43,221":
                    r = new byte[2] { 0x32, 0x0 };
                    break;
                case "115,226":
                    r = new byte[2] { 0x87, 0x0 };
                    break;
                case "41,243":
                case "41,244":
                    r = new byte[2] { 0x35, 0x0 };
                    break;
                case "112,242":
                    r = new byte[2] { 0x88, 0x0 };
                    break;
                case "121,28":
                case "121,255":
                    r = new byte[2] { 0x8A, 0x0 };
                    break;
                case "123,29":
                case "123,235":
                    r = new byte[2] { 0x8B, 0x0 };
                    break;
                case "58,240":
                    r = new byte[2] { 0x39, 0x0 };
                    break;
                case "112,255":
                    r = new byte[2] { 0x88, 0x0 };
                    break;
            }
            return r;
        }

        private string GetKeyName(string strCode, string oldName)
        {
            // Returns oldName unless the pair is listed; this table also covers "42,243" and
            // "42,244", which GetKeyBytes does not.
            string Key_Name = oldName;

            switch (strCode)
            {
                case "125,255":
                    Key_Name = "¥";
                    break;
                case "115,193":
                    Key_Name = "\\";
                    break;
                case "41,243":
                case "41,244":
                case "42,243":
                case "42,244":
                    Key_Name = "E/J";
                    break;
                case "123,29":
                case "123,235":
                    Key_Name = "無変換";
                    break;
            }
            return Key_Name;
        }



        /// <summary>
        /// Hovering shows the alternate keyboard image from the application's resources, and
        /// MouseLeave restores the normal one.
        /// </summary>
        void KeyBoardImage_MouseEnter(object sender, MouseEventArgs e)
        {
            KeyBoardImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"pack://application:,,,/Module/KG828UR/Media/SWKB2.png"));
        }

        void KeyBoardImage_MouseLeave(object sender, MouseEventArgs e)
        {
            KeyBoardImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri( @"pack://application:,,,/Module/KG828UR/Media/SWKB.png"));
        }

       
    }
}

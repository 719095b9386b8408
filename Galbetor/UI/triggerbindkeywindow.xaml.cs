/*
 * Lets the user pick a key for a trigger binding, either by pressing it on the physical keyboard
 * or by choosing an entry from a context menu, and shows the chosen key's name in TextKeyName. A
 * keyboard hook installed in the constructor sends key-downs to KeyboardHookProc. That method
 * turns the scan code and virtual-key code into a byte code, through GetKeyBytes and the key
 * action table or through a fallback built from the converted code, and into a display name
 * through GetKeyName. The menu commands and the hook write the same two fields, mKBAction and
 * rBtye, so the most recent input wins. Clicking the keyboard image starts or reshows the system
 * on-screen keyboard, and a background thread then moves and resizes its window. Close_Dispose
 * removes the hook and closes that process the first time it is called.
 */
using Galbetor.Module.KG837URJP.Protocol.Layout.Mutation;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.Menu;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Galbetor.UI
{
    /// <summary>
    /// triggerbindkeywindow.xaml 的交互逻辑
    /// </summary>
    public partial class TriggerBindKeyWindow : Window, IDisposable
    {
        /// <summary>
        /// MoveWindow places the on-screen keyboard from the helper thread, while FindWindow and
        /// ShowWindow bring back one that is already running.
        /// </summary>
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool SetWindowPos(IntPtr hWnd, Int32 hWndInsertAfter, Int32 X, Int32 Y, Int32 cx, Int32 cy, UInt32 uFlags);

        [DllImport("user32.dll ")]
        // hwnd为指定窗体的句柄
        // nCmdShow参数用于指定窗体的显示状态，值可以查msdn
        public static extern Int32 ShowWindow(IntPtr hwnd, Int32 nCmdShow);

        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);


        /// <summary>
        /// Raw flags of the last key-down seen by the hook.
        /// </summary>
        private int flags;
        /// <summary>
        /// Uppercase hex text, at least two digits long, of the code ConventCode returns for the
        /// virtual key; the hook treats "00" as a key it has no code for.
        /// </summary>
        private string vkCodeKey = string.Empty;
        private byte VKCode;
        public ISet<string> NameList { get; internal set; }
        public KBBaseAction mKBAction;

        private CommonClass MyComm = new CommonClass();
        private ConventKeys MyKeys = new ConventKeys();
        /// <summary>
        /// Code bytes of the current selection: a GetKeyBytes table entry, a menu action's
        /// Scancode, or {key index, modifier byte} from the hook's fallback.
        /// </summary>
        public byte[] rBtye = new byte[2];
        /// <summary>
        /// On-screen keyboard process started by this window; null until the first image click, and
        /// reset to null when a start fails.
        /// </summary>
        private Process myProcess;
        /// <summary>
        /// Set by the first Close_Dispose call so that later calls return at once.
        /// </summary>
        private bool released;

        public string deviceModule = "";
        /// <summary>
        /// The keyboard hook is installed here and stays in place until Close_Dispose runs, which
        /// OK, Cancel and closing the window all call.
        /// </summary>
        public TriggerBindKeyWindow(CompositeDisposable disposables)
        {
            InitializeComponent();

            NameList = new HashSet<string>();

            // Registers the window with the caller's CompositeDisposable, so disposing that
            // collection runs Dispose here.
            this.DisposeWith(disposables);

            TextKeyName.Focus();

            // From here key events reach KeyboardHookProc for as long as the hook stays in place.
            MyComm.InsertHook(KeyboardHookProc);
            // Closing through the title bar also unhooks; after OK or Cancel this second call does
            // nothing because released is already set.
            Closed += (s, e) => Close_Dispose();

        }

        /// <summary>
        /// Collapses the selection to a zero-length range after the last character, which puts the
        /// caret at the end of the text.
        /// </summary>
        public void MoveCaretEnd()
        {
            TextKeyName.Select(TextKeyName.Text.Length, 0);
        }

        /// <summary>
        /// Setting DialogResult on a modal window also closes it; the hook and the on-screen
        /// keyboard are released right away instead of waiting for Closed.
        /// </summary>
        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close_Dispose();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // False is written only when no result is set yet, so a result already recorded is
            // kept.
            if (DialogResult == null)
            {
                DialogResult = false; // 或设置默认值
            }
            Close_Dispose();

        }

        /// <summary>
        /// Reuses a running on-screen keyboard when its window can still be found by title and
        /// starts a new one otherwise. Every exception is swallowed, including a failed start, and
        /// because Start_Process clears myProcess on failure, the next click tries again.
        /// </summary>
        private void KeyBoardImage_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                if ( myProcess == null)
                {
                    Start_Process();
                }
                else
                {
                    // The window is found by the process's current main window title; an empty
                    // title or no matching window both lead to a fresh start.
                    string strname = myProcess.MainWindowTitle;
                    IntPtr hWnd = FindWindow(null, strname);
                    if (hWnd == IntPtr.Zero || string.IsNullOrEmpty(strname))
                    {
                        Start_Process();
                    }
                    else
                    {
                        // 1 is the Win32 SW_SHOWNORMAL value, which restores and shows the
                        // existing window.
                        ShowWindow(hWnd, 1);
                    }
                }

            }
            catch
            { }

        }

        /// <summary>
        /// A new menu is built on every click. Fixed entries use action, and submenu entries use
        /// bareButtonAction, which casts each IBareButtonAction to KBBaseAction and so requires
        /// every submenu item to be one. Both commands set the name, mKBAction and rBtye, the same
        /// fields the hook writes.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu SubMenu = new ContextMenu();

            var action = ReactiveCommand.Create<KBBaseAction, Unit>(param =>
            {
                TextKeyName.Text = param.Name;
                mKBAction = param;
                rBtye = mKBAction.Scancode;
                return Unit.Default;

            });

            var bareButtonAction = ReactiveCommand.Create<IBareButtonAction, Unit>(param =>
            {
                TextKeyName.Text = param.Name;
                mKBAction = (KBBaseAction)param;
                rBtye = mKBAction.Scancode;
                return Unit.Default;

            });


            SubMenu.Items.Add(MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Profile"), LoadProfile(bareButtonAction)));

            SubMenu.Items.Add(MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("Legion.Media"), LoadMedia(bareButtonAction)));

            SubMenu.Items.Add(MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Mouse"), LoadMouse(bareButtonAction)));

            SubMenu.Items.Add(MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Keyboard.GameModeNoOff"), (KBBaseAction)KeyboardActionTable.GameModeNoOff, action));

            SubMenu.Items.Add(MenuUtility.Create(Legion.Haller.Internationalization.FindString("Legion.Keyboard.FnKey"), (KBBaseAction)KeyboardActionTable.Fn, action));

            SubMenu.Items.Add(MenuUtility.CreateSubmenu("IME", LoadImeOnOff(bareButtonAction)));

            SubMenu.Items.Add(MenuUtility.Create(KeyboardActionTable.LightingNoOff.Name, (KBBaseAction)KeyboardActionTable.LightingNoOff, action));

            SubMenu.Items.Add(MenuUtility.Create(KeyboardActionTable.LightingSwitch.Name, (KBBaseAction)KeyboardActionTable.LightingSwitch, action));

            SubMenu.Items.Add(MenuUtility.Create(KeyboardActionTable.Disable.Name, (KBBaseAction)KeyboardActionTable.Disable, action));

            // Anchors the popup to the edit button and opens it at once; no reference to it is
            // kept, so each click works with a fresh menu.
            SubMenu.PlacementTarget = EditButton;
            SubMenu.IsOpen = true;
        }

        /// <summary>
        /// Launches the Windows on-screen keyboard from its fixed system32 path. If Start fails,
        /// the field is reset to null before the exception propagates, so no failed process is
        /// kept.
        /// </summary>
        private void Start_Process()
        {
            myProcess = new Process();
            myProcess.StartInfo.FileName = "C:\\windows\\system32\\osk.exe";
            myProcess.StartInfo.CreateNoWindow = true;
            myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            try { myProcess.Start(); } catch { myProcess = null; throw; }
            Start_Thread(myProcess);
        }

        /// <summary>
        /// Hands the process to a new thread so the wait for its window does not block the UI; the
        /// delegate binds to the object overload below.
        /// </summary>
        private void Start_Thread(Process p)
        {
            Thread NewThread = new Thread(new ParameterizedThreadStart(Start_Thread));
            object obj = p;
            NewThread.Start(obj);
        }

        //进程启动后，控制屏幕键盘窗口的大小和位置
        private void Start_Thread(object mobject)
        {
            Process p = (Process)mobject;
            int cx = 850;       //设置屏幕键盘窗口的宽度
            int cy = 300;      //设置屏幕键盘窗口的高度
            double fsw = System.Windows.Forms.SystemInformation.WorkingArea.Width;  //获取屏幕宽度
            double fsh = System.Windows.Forms.SystemInformation.WorkingArea.Height; //获取屏幕高度
            int isw = Convert.ToInt32(fsw);
            int ish = Convert.ToInt32(fsh);
            // With a 1920 by 1040 working area, fx = 960 - 425 - 1 = 534 and fy = 1040 - 300 - 30
            // = 710, so the 850 by 300 window sits centred just above the bottom; integer division
            // drops the half for odd widths.
            int fx = Convert.ToInt32(isw / 2 - (cx / 2) - 1);   //将屏幕键盘窗口设置在屏幕水平中间位置
            int fy = Convert.ToInt32(ish - cy - 30);           //将屏幕键盘窗口设置在屏幕底部位置
            try
            {
                // Polls up to ten times and sleeps 50 ms only while the handle is still zero, so
                // the thread waits about half a second at most. The loop has no break, so each
                // later iteration repeats the same MoveWindow. InvalidOperationException from
                // reading the handle ends the loop quietly.
                for (int i = 0; i < 10; i++)
                    if (p.MainWindowHandle != IntPtr.Zero)
                    {

                        MoveWindow(p.MainWindowHandle, fx, fy, cx, cy, true);//等屏幕键盘窗口创建成功后移动位置和改变大小
                    }
                    else
                        Thread.Sleep(50);
            }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Runs its teardown only once: it unhooks the keyboard, asks the on-screen keyboard to
        /// close its main window and releases the Process object.
        /// </summary>
        public void Close_Dispose()
        {
            if (released)
            {
                return;
            }
            released = true;
            // Unhooking comes first, so no more key events reach a window that is being torn down.
            MyComm.UnInsertHook();

            if (myProcess != null)
            {
                myProcess.CloseMainWindow();
                myProcess.Close();
            }
        }

        /// <summary>
        /// Called through the CompositeDisposable. It only fills in a false result when none is
        /// set, and leaves unhooking to Close_Dispose.
        /// </summary>
        public void Dispose()
        {
            if (DialogResult == null)
            {
                DialogResult = false; // 或设置默认值
            }
        }


        /// <summary>
        /// Only wParam 256 and 260, the Win32 WM_KEYDOWN and WM_SYSKEYDOWN messages, are handled;
        /// key-ups and all other messages return 0 untouched. The key is first looked up as a
        /// "scanCode,vkCode" pair through GetKeyBytes and the key action table. If that finds
        /// nothing, the converted code becomes a new KBAction instead.
        /// </summary>
        private int KeyboardHookProc(int nCode, Int32 wParam, IntPtr lParam)
        {
            // The structure behind lParam is copied into MyComm.m on every call, key-ups included.
            MyComm.m = (CommonClass.KeyMSG)Marshal.PtrToStructure(lParam, typeof(CommonClass.KeyMSG));
            if ((wParam == 256) || (wParam == 260))
            {
                flags = MyComm.m.flags;
                int vkCode = MyComm.m.vkCode;
                int scanCode = MyComm.m.scanCode;
                byte[] code = new byte[2];
                string Names = "";

                VKCode = (byte)MyComm.m.vkCode;
                vkCodeKey = MyKeys.ConventCode(VKCode).ToString("X2");
                // Builds the lookup key shared by GetKeyBytes and GetKeyName; for example, scan
                // code 41 and virtual key 243 give "41,243".
                string strCode = scanCode.ToString() + "," + vkCode.ToString();

                code = GetKeyBytes(strCode);
                // For "41,243" the table lookup receives {0x35, 0x00}; a pair that GetKeyBytes
                // does not list sends an empty array.
                mKBAction = (KBBaseAction)KeyboardActionTable.GetKeyMatrixAction(code);

                if (mKBAction != null)
                {
                    rBtye = code;
                    Names = mKBAction.Name;
                }
                else
                {
                    // A converted code of 0 has nothing to fall back to: the name box is cleared,
                    // mKBAction keeps the null from the lookup, and rBtye keeps its previous
                    // bytes.
                    if (vkCodeKey == "00")
                    {
                        TextKeyName.Text = "";
                        return 0;
                    }
                    byte keyIndex = Convert.ToByte(vkCodeKey, 16);

                    byte modify = 0;
                    // Indices 0xE0 through 0xE6 get 8 as the second byte and all others get 0; for
                    // example, index 0xE1 gives rBtye {0xE1, 0x08}.
                    if (keyIndex == 0xE0 || keyIndex == 0xE1 || keyIndex == 0xE2 || keyIndex == 0xE3
                        || keyIndex == 0xE4 || keyIndex == 0xE5 || keyIndex == 0xE6)
                    {
                        modify = 8;
                    }

                    rBtye = new byte[] { keyIndex, modify };
                    code = new byte[] { keyIndex };
                    // The fallback action is built from the single index byte, not from the
                    // two-byte rBtye.
                    mKBAction = new KBAction(code, true);
                    if (mKBAction != null)
                    {
                        Names = mKBAction.Name;
                    }
                }

                // GetKeyName replaces the action's name for a few pairs and otherwise returns it
                // unchanged.
                TextKeyName.Text = GetKeyName(strCode, Names);

                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Maps the "scanCode,vkCode" pairs that need a fixed code to two-byte codes whose second
        /// byte is 0. Several pairs share one code; for example, "125,220" and "125,255" both give
        /// 0x89. Any unlisted pair returns an empty array.
        /// </summary>
        private byte[] GetKeyBytes(string strCode)
        {
            byte[] code = new byte[0];
            switch (strCode)
            {
                case "115,193":
                    code = new byte[] { 0x87, 0x00 };
                    break;
                case "13,222":
                    code = new byte[] { 0x2E, 0x00 };
                    break;
                case "125,220":     //"/_";本代有两个_的键,用125,宏+键码区别
                    code = new byte[] { 0x89, 0x00 };
                    break;
                case "125,255":     //"/_";本代有两个_的键,用125,宏+键码区别
                    code = new byte[] { 0x89, 0x00 };
                    break;
                case "26,192":      //"@"
                    code = new byte[] { 0x2F, 0x00 };
                    break;
                case "27,219":      //"["
                    code = new byte[] { 0x30, 0x00 };
                    break;
                case "39,187":      //":"
                    code = new byte[] { 0x33, 0x00 };
                    break;
                case "40,186":      //";"
                    code = new byte[] { 0x34, 0x00 };
                    break;
                case "43,221":      //"]"
                    code = new byte[] { 0x32, 0x00 };
                    break;
                case "115,226":
                    code = new byte[] { 0x87, 0x00 };
                    break;
                case "41,243":      //"全角/半角"为两个键，其中之一用125+该键码区别
                case "41,244":      //"全角/半角
                    code = new byte[] { 0x35, 0x00 };
                    break;
                case "112,242":      //"Kana"
                    code = new byte[] { 0x88, 0x00 };
                    break;
                case "121,28":
                case "121,255":
                    code = new byte[] { 0x8A, 0x00 };
                    break;
                case "123,29":
                case "123,235":
                    code = new byte[] { 0x8B, 0x00 };
                    break;
                case "58,240":
                    code = new byte[] { 0x39, 0x00 };
                    break;
                case "112,255":
                    code = new byte[] { 0x88, 0x00 };
                    break;
            }
            return code;
        }

        /// <summary>
        /// Display names for a few pairs, applied over whatever name the lookup produced. "42,243"
        /// and "42,244" get "E/J" here even though GetKeyBytes has no entry for them.
        /// </summary>
        private string GetKeyName(string strCode, string oldName)
        {
            string Name = oldName;
            switch (strCode)
            {
                case "125,255":     //"/_";本代有两个_的键,用125,宏+键码区别
                    Name = "¥";
                    break;
                case "115,193":
                    Name = @"\";
                    break;
                case "41,243":      //"全角/半角"为两个键，其中之一用41+该键码区别
                case "41,244":      //"全角/半角
                case "42,243":
                case "42,244":
                    Name = "E/J";
                    break;
                case "123,29":      //无変換
                case "123,235":
                    Name = "無変換";
                    break;
            }
            return Name;
        }

        /// <summary>
        /// Hover handlers swap between two images from the application's resources.
        /// </summary>
        private void KeyBoardImage_MouseEnter(object sender, MouseEventArgs e)
        {
            KeyBoardImage.Source = new BitmapImage(new Uri("pack://application:,,,/Module/KG828UR/Media/SWKB2.png"));
        }

        private void KeyBoardImage_MouseLeave(object sender, MouseEventArgs e)
        {
            KeyBoardImage.Source = new BitmapImage(new Uri("pack://application:,,,/Module/KG828UR/Media/SWKB.png"));
        }

        private void EditButton_MouseEnter(object sender, MouseEventArgs e)
        {
            btnImage.Source = new BitmapImage(new Uri("pack://application:,,,/Module/KG828UR/Media/humberger_2.png"));
        }

        private void EditButton_MouseLeave(object sender, MouseEventArgs e)
        {
            btnImage.Source = new BitmapImage(new Uri("pack://application:,,,/Module/KG828UR/Media/humberger_1.png"));
        }

        /// <summary>
        /// Each Load method returns the items of one submenu in the order listed, each built from a
        /// table action and the shared command.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(ReactiveCommand<IBareButtonAction, Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                //媒体
                //item 0
                MenuUtility.CreateFromAction(KeyboardActionTable.PlayPause, Command),
                //item 1
                MenuUtility.CreateFromAction(KeyboardActionTable.PrevTrack, Command),
                //item 2
                MenuUtility.CreateFromAction(KeyboardActionTable.NextTrack, Command),
                //item 3
                MenuUtility.CreateFromAction(KeyboardActionTable.VolUp, Command),
                //item 4
                MenuUtility.CreateFromAction(KeyboardActionTable.VolDown, Command),
                //item 5
                MenuUtility.CreateFromAction(KeyboardActionTable.VolMute, Command),
            };
        }

        protected ObservableCollection<Control> LoadProfile(ReactiveCommand<IBareButtonAction, Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                //프로파일
                //item 0
                MenuUtility.CreateFromAction(KeyboardActionTable.Profile1, Command),
                //item 1
                MenuUtility.CreateFromAction(KeyboardActionTable.Profile2, Command),
                //item 2
                MenuUtility.CreateFromAction(KeyboardActionTable.Profile3, Command),
                //item 3
                MenuUtility.CreateFromAction(KeyboardActionTable.ProfileCycle, Command),
            };
        }

        protected ObservableCollection<Control> LoadMouse(ReactiveCommand<IBareButtonAction, Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                //item 0
                MenuUtility.CreateFromAction(KeyboardActionTable.MouseLeft, Command),
                //item 1
                MenuUtility.CreateFromAction(KeyboardActionTable.MouseRight, Command),
                //item 2
                MenuUtility.CreateFromAction(KeyboardActionTable.MouseMiddle, Command),
                //item 3
                MenuUtility.CreateFromAction(KeyboardActionTable.Mouse4, Command),
                //item 4
                MenuUtility.CreateFromAction(KeyboardActionTable.Mouse5, Command),
                //item 5
                MenuUtility.CreateFromAction(KeyboardActionTable.MouseUp, Command),
                //item 6
                MenuUtility.CreateFromAction(KeyboardActionTable.MouseDown, Command),

            };
        }

        protected ObservableCollection<Control> LoadImeOnOff(ReactiveCommand<IBareButtonAction, Unit> Command)
        {
            return new ObservableCollection<Control>
            {
                MenuUtility.CreateFromAction(KeyboardActionTable.ImeOn, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.ImeOff, Command),

            };
        }
    }
}

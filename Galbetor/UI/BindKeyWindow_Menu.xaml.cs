/*
 * Runs a dialog for choosing what a key will do, either by pressing a physical key or by picking a
 * preset from a pop-up menu. While the dialog is open, a keyboard hook turns each key-down into a
 * scan-code and virtual-key pair. It looks that pair up through GetKeyBytes and the key action
 * table, then writes the action to mKBAction, its bytes to rBtye and its label to TextKeyName. A
 * pick from the menu writes only mKBAction and the label. A button also starts the on-screen
 * keyboard and positions it from a worker thread, and Close_Dispose or OnClosed removes the hook.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Galbetor.UI.KeyAction.Keyboard;
using System.Runtime.InteropServices;
using ReactiveUI;
using Galbetor.UI.KeyAction.Interface;
using Galbetor.UI.Menu;

using DynamicData;
using Galbetor.Module.KG837URJP.Protocol.Layout.Mutation;
using static Legion.Haller.Internationalization;

namespace Galbetor.UI
{
    public partial class BindKeyWindow_Menu : Window, IDisposable
    {
        private int flags;
        /// <summary>
        /// Low byte of the last key-down's virtual-key code; the cast to byte drops any higher
        /// bits.
        /// </summary>
        private byte VKCode;
        /// <summary>
        /// The dialog's result. Every handled key-down and every menu pick overwrites it, so the
        /// last one wins, and it stays null until one of them happens.
        /// </summary>
        public Galbetor.UI.KeyAction.Keyboard.KBBaseAction mKBAction = null;
        /// <summary>
        /// Bytes of the last pressed key: the two-byte GetKeyBytes entry when the table knows the
        /// key, otherwise the converted virtual key followed by 0x00. Menu picks leave it
        /// untouched, so after a pick it can still hold an earlier key's bytes.
        /// </summary>
        public byte[] rBtye = new byte[0];
        public string deviceModule = "";
        /// <summary>
        /// Compared with the Fn action's name in Edit_Click; with the one-argument constructor it
        /// stays empty.
        /// </summary>
        private string layoutType = "";

        public BindKeyWindow_Menu(CompositeDisposable disposables)
        {
            Initialization(disposables);
        }

        /// <summary>
        /// Stores type after Initialization. Only Edit_Click reads it, and that happens later, so
        /// the hook set up in Initialization does not depend on it.
        /// </summary>
        public BindKeyWindow_Menu(CompositeDisposable disposables, string type)
        {
            Initialization(disposables);
            this.layoutType = type;
        }

        /// <summary>
        /// Shared by both constructors. InitializeComponent must come first because TextKeyName
        /// exists only after it. DisposeWith ties this window to the caller's CompositeDisposable,
        /// so disposing that set calls Dispose below.
        /// </summary>
        public void Initialization(CompositeDisposable disposables)
        {
            this.InitializeComponent();

            NameList = new HashSet<string>();

            this.DisposeWith(disposables);
            this.TextKeyName.Focus();

            // The hook lives from construction until Close_Dispose or the window closing, whichever
            // comes first. Until then every key press rewrites TextKeyName.
            MyComm.InsertHook(KeyboardHookProc);
        }
        /// <summary>
        /// A zero-length selection after the last character puts the caret at the end of the label.
        /// </summary>
        public void MoveCaretEnd()
        {
            this.TextKeyName.Select(this.TextKeyName.Text.Length, 0);
        }

        /// <summary>
        /// In WPF, setting DialogResult on a window shown with ShowDialog closes it, which runs
        /// OnClosed. Close_Dispose then also closes the on-screen keyboard.
        /// </summary>
        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;

            Close_Dispose();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Keeps any result already set, so cancelling never overturns an earlier true.
            if (!this.DialogResult.HasValue)
            {
                this.DialogResult = false;
            }

            Close_Dispose();
        }

        /// <summary>
        /// Win32 imports. MoveWindow, FindWindow and ShowWindow are used to position, find and
        /// raise the on-screen keyboard window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MoveWindow")]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern bool SetWindowPos(IntPtr hWnd, Int32 hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        static public extern IntPtr FindWindow(string lpClassName, String lpWindowName);

        [DllImport("user32.dll ", EntryPoint = "ShowWindow")]
        public static extern int ShowWindow(IntPtr hwnd, Int32 nCmdShow);

        /// <summary>
        /// Starts the on-screen keyboard on the first click. On later clicks it tries to bring the
        /// existing window back by its title; an empty title, or a title that no window matches,
        /// starts a new process instead. Any exception ends the click quietly.
        /// </summary>
        private void KeyBoardImage_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                if (myProcess == null)
                {
                    Start_Process();
                }
                else
                {
                    string m_title = myProcess.MainWindowTitle;
                    IntPtr myIntPtr = FindWindow(null, m_title);

                    if (myIntPtr != IntPtr.Zero && !string.IsNullOrEmpty(m_title))
                    {
                        // 1 is SW_SHOWNORMAL, which restores and shows the window.
                        ShowWindow(myIntPtr, 1);
                    }
                    else
                    {
                        Start_Process();
                    }
                }
            }
            catch { }
        }

        #region eidt

        /// <summary>
        /// Given a new empty set on each Initialization; the internal setter lets other code in the
        /// assembly replace it.
        /// </summary>
        public ISet<string> NameList { get; internal set; }
        /// <summary>
        /// Two-digit uppercase hex text of ConventCode's result for the last key-down, so a result
        /// of 0x1B gives "1B". The text "00" marks a key with no usable code.
        /// </summary>
        private string vkCodeKey = string.Empty;
        private CommonClass MyComm = new CommonClass();
        private ConventKeys MyKeys = new ConventKeys();

        /// <summary>
        /// Each Load helper builds one submenu from fixed action-table entries, all wired to the
        /// same command, so clicking an entry passes its action to that command.
        /// </summary>
        protected ObservableCollection<Control> LoadMedia(ReactiveCommand<IBareButtonAction, Unit> Command)
        {
            return new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction<Unit>(KeyboardActionTable.PlayPause, Command),
                MenuUtility.CreateFromAction<Unit>(KeyboardActionTable.PrevTrack, Command),
                MenuUtility.CreateFromAction<Unit>(KeyboardActionTable.NextTrack, Command),
                MenuUtility.CreateFromAction<Unit>(KeyboardActionTable.VolUp, Command),
                MenuUtility.CreateFromAction<Unit>(KeyboardActionTable.VolDown, Command),
                MenuUtility.CreateFromAction<Unit>(KeyboardActionTable.VolMute, Command),
            };
        }

        protected ObservableCollection<Control> LoadProfile(ReactiveCommand<IBareButtonAction, Unit> Command)
        {
            return new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(KeyboardActionTable.Profile1, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.Profile2, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.Profile3, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.ProfileCycle, Command),
            };
        }

        protected ObservableCollection<Control> LoadMouse(ReactiveCommand<IBareButtonAction, Unit> Command)
        {
            return new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(KeyboardActionTable.MouseLeft, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.MouseRight, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.MouseMiddle, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.Mouse4, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.Mouse5, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.MouseUp, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.MouseDown, Command),
            };
        }

        protected ObservableCollection<Control> LoadImeOnOff(ReactiveCommand<IBareButtonAction, Unit> Command)
        {
            return new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(KeyboardActionTable.ImeOn, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.ImeOff, Command),
            };
        }

        /// <summary>
        /// Builds a fresh context menu on every click. Both commands write the picked action's name
        /// into TextKeyName and the action into mKBAction. buttonSelected casts from
        /// IBareButtonAction, so a submenu action that is not a KBBaseAction would throw
        /// InvalidCastException.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            var contextMenu = new ContextMenu();

            ReactiveCommand<KBBaseAction, Unit> schemeSelected = ReactiveCommand.Create<KBBaseAction, Unit>((param) =>
            {
                this.TextKeyName.Text = param.Name;
                this.mKBAction = param;

                return Unit.Default;
            });

            ReactiveCommand<IBareButtonAction, Unit> buttonSelected = ReactiveCommand.Create<IBareButtonAction, Unit>((param) =>
            {
                this.TextKeyName.Text = param.Name;
                this.mKBAction = (KBBaseAction)param;

                return Unit.Default;
            });

            //preset key combinations
            contextMenu.Items.Add(MenuUtility.CreateSubmenu(FindString("sytemex.Keyboard.Profile"), this.LoadProfile(buttonSelected)));
            contextMenu.Items.Add(MenuUtility.CreateSubmenu(FindString("Legion.Media"), this.LoadMedia(buttonSelected)));
            contextMenu.Items.Add(MenuUtility.CreateSubmenu(FindString("sytemex.Keyboard.Mouse"), this.LoadMouse(buttonSelected)));

            //shortcut
            contextMenu.Items.Add(MenuUtility.Create<KBBaseAction, Unit>(FindString("Legion.Keyboard.GameModeNoOff"), (KBBaseAction)KeyboardActionTable.GameModeNoOff, schemeSelected));

            //fn
            if (this.layoutType != KeyboardActionTable.Fn.Name)
            {
                // Skipped when layoutType equals the Fn action's name, so a window opened with
                // that type offers no Fn entry.
                contextMenu.Items.Add(MenuUtility.Create<KBBaseAction, Unit>(FindString("Legion.Keyboard.FnKey"), (KBBaseAction)KeyboardActionTable.Fn, schemeSelected));
            }

            // ime
            contextMenu.Items.Add(MenuUtility.CreateSubmenu("IME", this.LoadImeOnOff(buttonSelected)));

            //lighting
            contextMenu.Items.Add(MenuUtility.Create<KBBaseAction, Unit>(KeyboardActionTable.LightingNoOff.Name, (KBBaseAction)KeyboardActionTable.LightingNoOff, schemeSelected));
            contextMenu.Items.Add(MenuUtility.Create<KBBaseAction, Unit>(KeyboardActionTable.LightingSwitch.Name, (KBBaseAction)KeyboardActionTable.LightingSwitch, schemeSelected));

            //Disable
            contextMenu.Items.Add(MenuUtility.Create<KBBaseAction, Unit>(KeyboardActionTable.Disable.Name, (KBBaseAction)KeyboardActionTable.Disable, schemeSelected));

            // Anchors the menu to EditButton; setting IsOpen right after shows it on a left click
            // without needing a right-click.
            contextMenu.PlacementTarget = EditButton;

            contextMenu.IsOpen = true;
        }

        private Process myProcess;
        /// <summary>
        /// Starts a process only if the executable exists. Otherwise myProcess keeps its old value,
        /// and a first click does nothing.
        /// </summary>
        private void Start_Process()
        {
            string path = @"C:\windows\system32\osk.exe";

            if (File.Exists(path))
            {
                myProcess = new Process();
                myProcess.StartInfo.FileName = path;
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                myProcess.Start();
                // Positioning runs on a worker thread so that waiting for the window handle does
                // not block the UI thread.
                Start_Thread(myProcess);
            }
        }

        private void Start_Thread(Process p)
        {
            //WaitFindHandle
            Thread m_thread = new Thread(Start_Thread);
            // new Thread(Start_Thread) binds to the object overload, the only one that matches
            // ParameterizedThreadStart, so the process is handed over as the start argument.
            object mobject = p;
            m_thread.Start(mobject);
        }

        /// <summary>
        /// Polls the process ten times for a main window handle, sleeping 50 ms after each miss. It
        /// calls MoveWindow on every pass where the handle is set, which gives the window about
        /// half a second to appear.
        /// </summary>
        private void Start_Thread(object mobject)
        {
            //On-Screen Keyboard Resolution
            int m_height = 850;
            int m_width = 300;

            var screenWidth = System.Windows.Forms.SystemInformation.WorkingArea.Width;
            var screenHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            int w = Convert.ToInt32(screenWidth);
            int h = Convert.ToInt32(screenHeight);
            // 850 is passed as the width and 300 as the height. With a 1920 by 1040 working area,
            // left = 960 - 425 - 1 = 534 and top = 1040 - 300 - 30 = 710. That centres the window
            // horizontally with its bottom edge 30 pixels above the bottom of the working area.
            int left = Convert.ToInt32((w / 2) - (m_height / 2) - 1);
            int top = Convert.ToInt32(h - m_width - 30);
            Process mprocessdata = (Process)mobject;
            try
            {
                for (int i = 0; i < 10; i++)
                {
                    if (mprocessdata.MainWindowHandle != IntPtr.Zero)
                    {
                        MoveWindow(mprocessdata.MainWindowHandle, left, top, m_height, m_width, true);
                    }
                    else
                    {
                        Thread.Sleep(50); //sleep 50 milisec and try again
                    }
                }
            }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Removes the hook, then asks the on-screen keyboard to close its window. CloseMainWindow
        /// only requests the close, and Close then frees this object's handle to the process.
        /// </summary>
        public void Close_Dispose()
        {
            MyComm.UnInsertHook();

            if (myProcess != null)
            {
                myProcess.CloseMainWindow();  //Close OnScreenKeyboard
                myProcess.Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unhooks on any close, including from the title bar, so the hook does not outlive the
            // window. When a button closes the window, this runs in addition to Close_Dispose.
            MyComm.UnInsertHook();
        }

        /// <summary>
        /// Only records false when no result exists yet. The hook and the on-screen keyboard are
        /// handled by Close_Dispose and OnClosed.
        /// </summary>
        public void Dispose()
        {
            if (!this.DialogResult.HasValue)
            {
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// Called for each hook message. Only 0x100 and 0x104 (WM_KEYDOWN and WM_SYSKEYDOWN) are
        /// handled, so key-ups and other messages pass through untouched. Every path returns 0.
        /// </summary>
        int KeyboardHookProc(int nCode, Int32 wParam, IntPtr lParam)
        {
            //declare struct of keyboard hook
            MyComm.m = (CommonClass.KeyMSG)Marshal.PtrToStructure(lParam, typeof(CommonClass.KeyMSG));

            if ((wParam == 0x100) || (wParam == 0x104))
            {
                flags = (int)MyComm.m.flags;  // bit 7 is up/down
                int vkCode = MyComm.m.vkCode;  // CodeKey
                int scanCode = MyComm.m.scanCode;  //Scan Code
                byte[] tmpBtye = new byte[0];
                string tmpName = "";
                VKCode = (byte)MyComm.m.vkCode;
                vkCodeKey = MyKeys.ConventCode(VKCode).ToString("X2");
                // Builds the lookup key as the scan code, then the virtual key, both in decimal:
                // scan code 115 with virtual key 193 gives "115,193".
                string code = scanCode + "," + vkCode;
                tmpBtye = GetKeyBytes(code); ;

                // The table lookup comes first and uses the bytes from GetKeyBytes, which are
                // empty for any pair GetKeyBytes does not list.
                mKBAction = (KBBaseAction)KeyboardActionTable.GetKeyMatrixAction(tmpBtye);

                if (mKBAction != null)
                {
                    rBtye = tmpBtye;
                    tmpName = mKBAction.Name;
                }
                // その他のボタンの場合
                else
                {
                    // A converted code of 00 clears the label. mKBAction stays as the lookup above
                    // left it (null in this branch), and rBtye is left unchanged.
                    if (vkCodeKey == "00")
                    {
                        this.TextKeyName.Text = "";
                        return 0;
                    }

                    // Parses the hex text back into a byte: "1B" gives 0x1B. rBtye stores it as
                    // {0x1B, 0x00}, while KBAction gets the one-byte form.
                    byte bVkcode = Convert.ToByte(vkCodeKey, 16);
                    rBtye = new byte[] { bVkcode, 0x00 };
                    tmpBtye = new byte[] { bVkcode };

                    mKBAction = new KBAction(tmpBtye, true);
                    if (mKBAction != null)
                    {
                        tmpName = mKBAction.Name;
                    }
                }

                // GetKeyName can replace the action's name for a few JIS codes.
                this.TextKeyName.Text = this.GetKeyName(code, tmpName);
                return 0;
            }
            else
                return 0;
        }

        //get bytes of ms
        private byte[] GetKeyBytes(string strCode)
        {
            // Maps a "scan,vk" string to a two-byte code. Several pairs share one code, such as
            // 115,193 and 115,226. Unlisted pairs return an empty array.
            byte[] tmpByte = new byte[0] { };

            switch (strCode)
            {
                case "115,193":  //JIS \,_ key
                    tmpByte = new byte[] { 0x87, 0x00 };
                    break;
                case "13,222": // JIS @ key
                    tmpByte = new byte[] { 0x2e, 0x00 };
                    break;
                case "125,220": // JIS ¥ key
                case "125,255": //JIS ¥ key (Emergency treatment)
                    tmpByte = new byte[] { 0x89, 0x00 };
                    break;
                case "26,192":
                    tmpByte = new byte[] { 0x2f, 0x00 };
                    break;
                case "27,219":
                    tmpByte = new byte[] { 0x30, 0x00 };
                    break;
                case "39,187":
                    tmpByte = new byte[] { 0x33, 0x00 };
                    break;
                case "40,186":
                    tmpByte = new byte[] { 0x34, 0x00 };
                    break;
                case "43,221":
                    tmpByte = new byte[] { 0x32, 0x00 };
                    break;
                case "115,226": //Convert key
                    tmpByte = new byte[] { 0x87, 0x00 };
                    break;
                case "41,243":
                case "41,244":
                    tmpByte = new byte[] { 0x35, 0x00 };
                    break;
                case "112,242": //Katakana/Hiragana/Romaji key ("ひらがな" Key)
                    tmpByte = new byte[] { 0x88, 0x00 };
                    break;
                case "121,28":
                case "121,255":
                    tmpByte = new byte[] { 0x8a, 0x00 };
                    break;
                case "123,29":
                case "123,235":
                    tmpByte = new byte[] { 0x8b, 0x00 };
                    break;
                case "58,240":
                    tmpByte = new byte[] { 0x39, 0x00 };
                    break;
                case "112,255":
                    tmpByte = new byte[] { 0x88, 0x00 };
                    break;
                default:
                    break;
            }
            return tmpByte;
        }

        //get name of ms
        private string GetKeyName(string strCode, string oldName)
        {
            // Starts from the action's name and overrides it only for the listed pairs. 42,243 and
            // 42,244 get the E/J label here, but GetKeyBytes has no entry for them, so their
            // action comes from the virtual-key path.
            string strName = oldName;

            switch (strCode)
            {
                case "125,255":  //JIS ¥ key
                    strName = "¥";
                    break;
                case "115,193":  //JIS \,_ key
                    strName = "\\";
                    break;
                case "41,243":
                case "41,244":
                case "42,243":
                case "42,244":
                    strName = "E/J";
                    break;
                case "123,29":
                case "123,235":
                    strName = "無変換";
                    break;
                default:
                    break;
            }
            return strName;
        }

        /// <summary>
        /// On mouse enter, the keyboard image switches to its hover version, and on leave it
        /// switches back. The Edit button handlers below do the same for btnImage.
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

        #endregion //eidt
    }
}

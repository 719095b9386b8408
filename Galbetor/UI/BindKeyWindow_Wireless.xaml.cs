/*
 * Captures one key assignment in a modal dialog. While it is open, a keyboard hook installed
 * through CommonClass sends each key press to KeyboardHookProc. That method turns the scan and
 * virtual codes into a table action or a single-byte KBAction, stores the bytes in rBtye and the
 * action in mKBAction, and shows the name in TextKeyName. The Edit menu can instead pick special
 * actions, which set the name and mKBAction but leave rBtye as it is. Clicking the keyboard image
 * starts or restores an external process, and a background thread positions its window.
 * Close_Dispose removes the hook and closes that process; it runs after the buttons, on OnClosed
 * and in Dispose, and nulls its fields so repeated calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Reactive.Disposables;
using KBAction = Galbetor.UI.KeyAction.Keyboard.KBAction;
using KBBaseAction = Galbetor.UI.KeyAction.Keyboard.KBBaseAction;
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;
using Galbetor.UI.Menu;
using Galbetor.Module.KG838.Protocol.Layout.Mutation;
using Galbetor.UI.KeyAction.Interface;

namespace Galbetor.UI
{
    public partial class BindKeyWindow_Wireless : Window, IDisposable
    {
        public ISet<string> NameList { get; internal set; }

        private CommonClass MyComm = new CommonClass();
        private ConventKeys MyKeys = new ConventKeys();
        /// <summary>
        /// Empty until a key is captured. The hook sets it to the table bytes, or to {code, 0} when
        /// the table has no match; menu picks do not change it.
        /// </summary>
        public byte[] rBtye = new byte[0];
        private int flags;
        private byte VKCode;
        public KBBaseAction mKBAction = null;
        public string deviceModule = "";
        /// <summary>
        /// Null until Start_Process launches the program, and reset to null by Close_Dispose.
        /// </summary>
        private Process myProcess;

        /// <summary>
        /// When this equals the Fn action's name, the Fn entry is left out of the Edit menu.
        /// </summary>
        private string layoutType = "";

        public BindKeyWindow_Wireless(CompositeDisposable disposables)
        {
            Initialization(disposables);
        }
        public BindKeyWindow_Wireless(CompositeDisposable disposables, String type)
        {
            Initialization(disposables);
            // Set after Initialization, so the hook is already installed by the time the layout
            // type is known.
            layoutType = type;
        }
        public void Initialization(CompositeDisposable disposables)
        {
            // InitializeComponent must run before TextKeyName is touched. DisposeWith ties this
            // window to the caller's group, so disposing that group calls Dispose here. The hook
            // is installed last, once the controls it writes to exist.
            InitializeComponent();
            NameList = new HashSet<string>();
            this.DisposeWith(disposables);
            TextKeyName.Focus();

            MyComm.InsertHook(new CommonClass.HookProc(KeyboardHookProc));
        }
        public void MoveCaretEnd()
        {
            // A zero-length selection at the text's end places the caret after the last character.
            TextKeyName.Select(TextKeyName.Text.Length, 0);
        }

        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog; OnClosed then calls Close_Dispose again,
            // which does nothing because the fields are already null.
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

        /// <summary>
        /// Two hex digits of the converted virtual-key code from the last press. "00" makes the
        /// hook clear the name and stop.
        /// </summary>
        string vkCodeKey = string.Empty;

        /// <summary>
        /// 画面スクリーン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyBoardImage_MouseDown(object sender, RoutedEventArgs e)
        {
            // Any exception from the process or window calls is swallowed, so a click never
            // throws.
            try
            {
                if (myProcess == null)
                {
                    Start_Process();
                }
                else
                {
                    string MainWindowTitle = myProcess.MainWindowTitle;
                    IntPtr mainWindowHandle = FindWindow(null, MainWindowTitle);

                    // An empty title or a zero handle means the earlier window is gone, so a new
                    // process is started. Otherwise the existing window is shown with command 1.
                    // FindWindow matches any top-level window with that title.
                    if (mainWindowHandle == IntPtr.Zero || string.IsNullOrEmpty(MainWindowTitle))
                    {
                        Start_Process();
                    }
                    else
                    {
                        ShowWindow(mainWindowHandle, 1);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// メニュー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            var previewMenu = new ContextMenu();
            // The menu and both commands are rebuilt on every click. clickButtonCommand casts its
            // IBareButtonAction to KBBaseAction, so an item of another type throws
            // InvalidCastException.
            var clickCommand = ReactiveCommand.Create<KBBaseAction, Unit>(param =>
            {
                TextKeyName.Text = param.Name;
                mKBAction = param;
                return Unit.Default;
            });
            var clickButtonCommand = ReactiveCommand.Create<IBareButtonAction, Unit>(param =>
            {
                TextKeyName.Text = param.Name;
                mKBAction = (KBBaseAction)param;
                return Unit.Default;
            });

            previewMenu.Items.Add(MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Profile"), LoadProfile(clickButtonCommand)));
            previewMenu.Items.Add(MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("Legion.Media"), LoadMedia(clickButtonCommand)));
            previewMenu.Items.Add(MenuUtility.CreateSubmenu(Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Mouse"), LoadMouse(clickButtonCommand)));
            previewMenu.Items.Add(MenuUtility.Create<KBBaseAction, Unit>(Legion.Haller.Internationalization.FindString("Legion.Keyboard.GameModeNoOff"), (KBBaseAction)KeyboardActionTable.GameModeNoOff, clickCommand));
            if (layoutType != KeyboardActionTable.Fn.Name)
            {
                previewMenu.Items.Add(MenuUtility.Create<KBBaseAction, Unit>(Legion.Haller.Internationalization.FindString("Legion.Keyboard.FnKey"), (KBBaseAction)KeyboardActionTable.Fn, clickCommand));
            }
            previewMenu.Items.Add(MenuUtility.CreateSubmenu("IME", LoadImeOnOff(clickButtonCommand)));
            previewMenu.Items.Add(MenuUtility.Create<KBBaseAction, Unit>(KeyboardActionTable.LightingNoOff.Name, (KBBaseAction)KeyboardActionTable.LightingNoOff, clickCommand));
            previewMenu.Items.Add(MenuUtility.Create<KBBaseAction, Unit>(KeyboardActionTable.LightingSwitch.Name, (KBBaseAction)KeyboardActionTable.LightingSwitch, clickCommand));
            previewMenu.Items.Add(MenuUtility.Create<KBBaseAction, Unit>(KeyboardActionTable.Disable.Name, (KBBaseAction)KeyboardActionTable.Disable, clickCommand));
            previewMenu.PlacementTarget = EditButton;
            // The menu is anchored to EditButton and opened at once, without being attached to the
            // button's ContextMenu property.
            previewMenu.IsOpen = true;
        }
        /// <summary>
        /// 画面を開く
        /// </summary>
        private void Start_Process()
        {
            string tempurl = "C:\\windows\\system32\\osk.exe";
            // If the file is missing, myProcess stays null and the next image click tries again.
            if (!System.IO.File.Exists(tempurl))
            {
                return;
            }

            myProcess = new Process();
            myProcess.StartInfo.FileName = tempurl;
            myProcess.StartInfo.CreateNoWindow = true;
            myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            myProcess.Start();
            Start_Thread(myProcess);//移動位置
        }
        private void Start_Thread(Process p)
        {
            // The method group resolves to the Object overload, the only one that fits
            // ParameterizedThreadStart. The process is passed in as the thread argument.
            Thread myThread = new Thread(Start_Thread);
            Object obj_object = p;
            myThread.Start(obj_object);
        }
        private void Start_Thread(Object mobject)
        {
            Process process = (Process)mobject;

            int Width = 850;
            int Height = 300;
            double DisplayW = System.Windows.Forms.SystemInformation.WorkingArea.Width;
            double DisplayH = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            int ScreenW = Convert.ToInt32(DisplayW);
            int ScreenH = Convert.ToInt32(DisplayH);

            // Centres an 850x300 window horizontally and puts it 30 pixels above the working
            // area's bottom. For a 1920x1040 area: X = 960 - 425 - 1 = 534, Y = 1040 - 300 - 30 =
            // 710.
            int X = Convert.ToInt32(ScreenW / 2 - Width / 2 - 1);
            int Y = Convert.ToInt32(ScreenH - Height - 30);

            try
            {
                // Ten rounds in all, each either moving the window or sleeping 50 ms, so the wait
                // for a handle lasts at most about 500 ms. Once the handle exists, every remaining
                // round calls MoveWindow again.
                for (int i = 0; i < 10; i++)
                {
                    if (process.MainWindowHandle != IntPtr.Zero)
                    {
                        MoveWindow(process.MainWindowHandle, X, Y, Width, Height, true);
                    }
                    else
                    {
                        Thread.Sleep(50);
                    }
                }
            }
            catch (InvalidOperationException) { }
        }
        [DllImport("user32.dll", EntryPoint = "MoveWindow")]
        public static extern bool MoveWindow(IntPtr hWnd, Int32 X, Int32 Y, Int32 nWidth, Int32 nHeight, bool bRepaint);
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern bool SetWindowPos(
             IntPtr hWnd,
             Int32 hWndInsertAfter,
             Int32 X,
             Int32 Y,
             Int32 cx,
             Int32 cy,
             UInt32 uFlags);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll ")]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);




        public void Close_Dispose()
        {
            // The hook is removed before the reference is dropped. The null checks make a second
            // call a no-op.
            if (MyComm != null)
            {
                MyComm.UnInsertHook();
                MyComm = null;
            }
            if (myProcess != null)
            {
                // CloseMainWindow asks the window to close, and Close frees this Process object's
                // resources; neither call waits for the program to exit.
                myProcess.CloseMainWindow();
                myProcess.Close();
                myProcess = null;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Runs for every way of closing, including the title bar, so the hook never outlives
            // the window.
            base.OnClosed(e);
            Close_Dispose();
        }

        public void Dispose()
        {
            Close_Dispose();
            // Only fills in a result when none was set, so an earlier true result is kept.
            if (DialogResult == null)
            {
                DialogResult = false;
            }
        }

        private Int32 KeyboardHookProc(int nCode, Int32 wParam, IntPtr lParam)
        {
            // The hook data at lParam is copied into MyComm.m and read from there.
            MyComm.m = (CommonClass.KeyMSG)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(CommonClass.KeyMSG));

            // Only messages 0x100 and 0x104 are handled. Every other message returns 0 without
            // changing any state.
            if (wParam == 0x100 || wParam == 0x104)
            {
                flags = MyComm.m.flags;
                int vkCodeStr1 = MyComm.m.vkCode;
                int scanCodeStr1 = MyComm.m.scanCode;
                byte[] rb = new byte[0];
                string kname = "";
                VKCode = (byte)MyComm.m.vkCode;
                vkCodeKey = MyKeys.ConventCode(VKCode).ToString("X2");
                // The lookup key is "scan,vk" in decimal. For example, scan 115 with vk 193 gives
                // "115,193", which GetKeyBytes maps to {0x87, 0x00}. If the table has an action
                // for those bytes, rBtye takes them, and GetKeyName then shows "\\".
                string strcode = scanCodeStr1 + "," + vkCodeStr1;
                // For a pair not listed in GetKeyBytes this returns an empty array, which is still
                // passed to the table lookup.
                rb = GetKeyBytes(strcode);
                mKBAction = (KBBaseAction)KeyboardActionTable.GetKeyMatrixAction(rb);
                if (mKBAction != null)
                {
                    rBtye = rb;
                    kname = mKBAction.Name;
                }
                else
                {
                    // "00" means the converted code has no key, so the shown name is cleared and
                    // mKBAction and rBtye keep their earlier values.
                    if (vkCodeKey == "00")
                    {
                        TextKeyName.Text = "";
                        return 0;
                    }
                    var code = Convert.ToByte(vkCodeKey, 16);
                    // rBtye gets a trailing zero byte to keep the two-byte shape, while the
                    // KBAction is built from the single code byte.
                    rBtye = new byte[] { code, 0x00 };
                    rb = new byte[] { code };

                    mKBAction = new KBAction(rb, true);
                    if (mKBAction != null)
                    {
                        kname = mKBAction.Name;
                    }
                }
                // The fixed override names replace the action's name only for the listed pairs.
                TextKeyName.Text = GetKeyName(strcode, kname);
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Maps the listed "scan,vk" pairs to two-byte arrays whose second byte is 0, and any other
        /// pair to an empty array. Several pairs share one result, for example "115,193" and
        /// "115,226" both give {0x87, 0x00}.
        /// </summary>
        private byte[] GetKeyBytes(string strCode)
        {
            var bytes = new byte[0];
            switch (strCode)
            {
                case "115,193":
                    bytes = new byte[] { 0x87, 0x00 };
                    break;
                case "13,222":
                    bytes = new byte[] { 0x2e, 0x00 };
                    break;
                case "125,220":
                case "125,255":
                    bytes = new byte[] { 0x89, 0x00 };
                    break;
                case "26,192":
                    bytes = new byte[] { 0x2f, 0x00 };
                    break;
                case "27,219":
                    bytes = new byte[] { 0x30, 0x00 };
                    break;
                case "39,187":
                    bytes = new byte[] { 0x33, 0x00 };
                    break;
                case "40,186":
                    bytes = new byte[] { 0x34, 0x00 };
                    break;
                case "43,221":
                    bytes = new byte[] { 0x32, 0x00 };
                    break;
                case "115,226":
                    bytes = new byte[] { 0x87, 0x00 };
                    break;
                case "41,243":
                case "41,244":
                    bytes = new byte[] { 0x35, 0x00 };
                    break;
                case "112,242":
                    bytes = new byte[] { 0x88, 0x00 };
                    break;
                case "121,28":
                case "121,255":
                    bytes = new byte[] { 0x8a, 0x00 };
                    break;
                case "123,29":
                case "123,235":
                    bytes = new byte[] { 0x8b, 0x00 };
                    break;
                case "58,240":
                    bytes = new byte[] { 0x39, 0x00 };
                    break;
                case "112,255":
                    bytes = new byte[] { 0x88, 0x00 };
                    break;
                default:
                    break;
            }
            return bytes;
        }

        /// <summary>
        /// Uses the same override table as the GetKeyName(string, string) in
        /// BindKeyWindow_Multiple. It changes only the shown text, never rBtye.
        /// </summary>
        private string GetKeyName(string strCode, string oldName)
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

        private void KeyBoardImage_MouseEnter(object sender, MouseEventArgs e)
        {
            // Pack URIs resolve only if the images are built into the application as resources;
            // the hover image is swapped back on MouseLeave.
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

        protected ObservableCollection<Control> LoadMedia(ReactiveCommand<IBareButtonAction, Unit> Command)
        {
            // Each call builds a fresh collection. Every item is bound to the same command, and
            // the items appear in the submenu in this order.
            return new ObservableCollection<Control>()
            {
                MenuUtility.CreateFromAction(KeyboardActionTable.PlayPause, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.PrevTrack, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.NextTrack, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.VolUp, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.VolDown, Command),
                MenuUtility.CreateFromAction(KeyboardActionTable.VolMute, Command),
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
    }
}

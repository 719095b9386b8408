/*
 * Holds the fields the DeviceClient parts share and the Win32 entry points they call. The kernel32
 * INI functions read and write the MES_SN value in setting.ini, and CreateFile opens the HID
 * device path so its attributes can be read while the device connects.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LiteDB;
using Galbetor.Module.Common.KeyboardMouse;
using Galbetor.Module.KG836URJP.Protocol;
using Galbetor.Module.KG836URJP.Protocol.Layout.Mutation;
using Galbetor.Service;
using Galbetor.UI;
using Galbetor.UI.KeyLayout;
using Galbetor.UI.Macro;
using Galbetor.UI.Menu;
using Galbetor.UI.Navigation;
using Microsoft.Win32.SafeHandles;
using NLog;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Splat;
using Timer = System.Timers.Timer;

namespace Galbetor.Module.KG836URJP
{
    // Win32 file access
    public partial class DeviceClient : BaseDeviceClient
    {
        // Profile database
        ILiteCollection<ProfileRaw> ProfilesCollection;
        /// <summary>
        /// Null until a sync reply or the embedded default sets it. It then holds the first 1408
        /// bytes of the default profile and is forwarded with every profile edit message.
        /// </summary>
        private byte[] DefaultProfileData = null; //Replace with DefaultProfileData Read by Keyboard
        /// <summary>
        /// Per-layout record whose ActivedProfile names the active stored profile.
        /// </summary>
        Configuration CurrentConfiguration;
        protected LiteDatabase CurrentDatabase;
        private Timer view_Clock;
        /// <summary>
        /// Last list position mapped from a profile_index event.
        /// </summary>
        int profileIndex;
        /// <summary>
        /// Key ids held down in the last key event, diffed against the next event to find presses
        /// and releases.
        /// </summary>
        HashSet<ushort> CurrentKeyQueue;
        #region "SDK extras"
        //Win32 API Extras
        #region declarations

        internal const int FILE_FLAG_OVERLAPPED = 0x40000000;
        /// <summary>
        /// OnDeviceConnected passes the share, read access, open and overlapped flags to
        /// CreateFile.
        /// </summary>
        internal const int FILE_SHARE_READ = 0x00000001;
        internal const int FILE_SHARE_WRITE = 0x00000002;
        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;
        internal const int INVALID_HANDLE_VALUE = -1;
        internal const int OPEN_EXISTING = 3;
        internal const int WAIT_TIMEOUT = 258;
        internal const int WAIT_OBJECT_0 = 0;
        
        internal const int HWND_BROADCAST = 0xFFFF;
        internal const int SPIF_UPDATEINIFILE = 0x1;
        internal const int SPIF_SENDWININICHANGE = 0x2;

        #endregion

        #region kernel32 imported dlls
        /// <summary>
        /// The INI calls are used only for the MES_SN entry in the KG836URJP section of
        /// setting.ini.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        //------------------------------
        //HID USB Device Attributes
        //------------------------------
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern SafeFileHandle CreateFile
            (
            String lpFileName,         // file name
            UInt32 dwDesiredAccess,    // access mode
            Int32 dwShareMode,         // share mode
            IntPtr lpSecurityAttributes, // SD
            Int32 dwCreationDisposition, // how to create
            Int32 dwFlagsAndAttributes,  // file attributes
            Int32 hTemplateFile          // handle to template file
            );
        
        #endregion

        #endregion "SDK extras"

    }
}

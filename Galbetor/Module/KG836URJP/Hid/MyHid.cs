using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Galbetor.Module.KG836URJP.Hid
{
    /// <summary>
    /// Reads the HID attributes (vendor, product, firmware version) of an opened device.
    /// </summary>
    public class MyHid
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct HIDD_ATTRIBUTES
        {
            public Int32 Size;
            public UInt16 VendorID;
            public UInt16 ProductID;
            public UInt16 VersionNumber;
        }

        /// <summary>
        /// A field, so that it can be passed by ref; Size must be set before the call.
        /// </summary>
        public HIDD_ATTRIBUTES DeviceAttributes;

        [DllImport("hid.dll", SetLastError = true)]
        public static extern Boolean HidD_GetAttributes(SafeFileHandle HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);
    }
}

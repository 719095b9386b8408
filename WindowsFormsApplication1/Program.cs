/*
 * Defines integer result codes and static fields that any caller can read or overwrite, so their
 * values stay shared between calls.
 */
using System.Security.Cryptography;
using System.Xml;
namespace WindowsFormsApplication1
{
    public class GetCmdParam
    {
        public const int SUCCESS = 0;
        public const int NODEVICE = 1;
        public const int REMOVEDEVICE_FAIL = 2;
        public const int READBINFAIL = 3;
        public const int DEVICESUSPENDED = 4;
        public const int MULDEVICE = 5;

        /// <summary>
        /// Not explicitly initialized, so it starts at 0, which equals SUCCESS.
        /// </summary>
        public static int returncode;
        public const int RESENDSECONDSREMAINING = 3;

        public static XmlNode m_RootXmlNode = null;

        public static string m_strDeviceViDPid = string.Empty;
        public static string device_path = string.Empty;
        public static string file = string.Empty;
        /// <summary>
        /// Starts at 3, copied from RESENDSECONDSREMAINING.
        /// </summary>
        public static int m_nRetryTimes = RESENDSECONDSREMAINING;

    }

}

/*
 * Version helpers. One method reads the product version from the file behind the executing
 * assembly, and another formats a Version as text.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Galbetor.UI
{
    class VersionUtility
    {
        internal static string VersionString()
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return versionInfo.ProductVersion;
        }

        internal static string ConvertVerionToString(System.Version version)
        {

            return string.Format("{0}.{1}.{2}.{3:D5}", version.Major, version.Minor, version.Build, version.MinorRevision);
        }

        internal static void Check()
        {
        }
    }
}

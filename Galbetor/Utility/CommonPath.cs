/*
 * Maps a file name to a per-user location under the common application data folder and creates
 * that folder if needed. It then tries to grant the world SID full control of the file, and
 * returns the path, or null on failure.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;

namespace Galbetor.Utility
{
    public class CommonPath
    {
        public static string GetFilePath(string full_filename, string version = null)
        {
            try
            {
                // Only the name and extension of full_filename are used; any directory part is
                // dropped.
                var extension = Path.GetExtension(full_filename);
                var filename = Path.GetFileNameWithoutExtension(full_filename);
                var commonDocuments = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); // C:\ProgramData
                string userName = Environment.UserName;
                string filepath = string.Format("{0}\\SYTEMEX\\SYTEMEX\\Input\\{1}", commonDocuments, userName);
                if (!Directory.Exists(filepath))
                {
                    // CreateDirectory also creates missing parent folders, so the first call
                    // builds the whole chain.
                    Directory.CreateDirectory(filepath);
                }
                string filename_full_path;
                if (version == null)
                {
                    filename_full_path = string.Format("{0}\\{1}{2}", filepath, filename, extension);
                }
                else
                {
                    // The version goes between name and extension: "layout.json" with version "2"
                    // becomes "layout_2.json".
                    filename_full_path = string.Format("{0}\\{1}_{3}{2}", filepath, filename, extension, version);
                }
                // Any failure while setting permissions is ignored, and the path is still
                // returned.
                try
                {
                    // C:\ProgramData\SYTEMEX\SYTEMEX\Input にユーザーフォルダを追加し、全ユーザからから読み書き可能にする。
                    FileInfo fi = new FileInfo(filename_full_path);
                    FileSecurity fs = new FileSecurity();
                    fs.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow)); // 全ユーザからのストリームへのアクセス
                    fi.SetAccessControl(fs);
                }
                catch (Exception)
                {
                }
                return filename_full_path;
            }
            catch (Exception ex)
            {
                // Other failures, such as being unable to create the folder, show the exception in
                // a message box, and the method then returns null, so callers must handle null.
                MessageBox.Show(string.Format("Cannot get file path: {1}\n{0}", ex, full_filename));
            }

            return null;
        }
    }
}

/*
 * Decides whether a path sits on a mapped network drive and, if it does, rewrites the drive prefix
 * into the remote name that the Windows WNetGetConnection API reports for that drive.
 * ConvertRemoteDriveToUNC uses IsRemoteDrive as a gate, and it returns the input unchanged for
 * empty input, non-network paths, an API failure or any exception.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace SearchManager.Common
{
    public class Path
    {
        #region Uncを取得するためのAPI
        /// <summary>
        /// Win32 call from mpr.dll that takes a drive name such as "Z:", fills remoteName with the
        /// connected remote name and uses length as the buffer size in characters; zero means
        /// success.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint = "WNetGetConnection", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(
            [MarshalAs(UnmanagedType.LPTStr)] string localName,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
            ref int length);
        #endregion

        #region Path が割り当てられているドライブの種類を取得
        /// <summary>
        /// True only for a path longer than two characters that starts with an ASCII letter and a
        /// colon, on a drive that DriveInfo reports as Network; "Z:" alone, "\\server\share" and
        /// any exception all give false.
        /// </summary>
        public static bool IsRemoteDrive(string path)
        {
            try
            {
                //空文字でないか
                if (String.IsNullOrEmpty(path)) return false;

                //ルートドライブ名がなかったらエラー
                string root = System.IO.Path.GetPathRoot(path);
                if (String.IsNullOrEmpty(root)) return false;

                char drive = path[0];
                if (path.Length > 2 && path[1] == ':')
                {
                    //Driveの頭に'\'や'?'が存在してなければ処理を続行
                    if ((('a' <= drive && drive <= 'z') || ('A' <= drive && drive <= 'Z')))
                    {
                        DriveInfo di = new DriveInfo(root);
                        if (di == null) return false;

                        if (di.DriveType == DriveType.Network)
                            return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return false;
            }
        }
        #endregion
        #region リモートドライブをUNCパスへ変換
        public static string ConvertRemoteDriveToUNC(string originalPath)
        {
            try
            {
                //空文字でないか
                if (String.IsNullOrEmpty(originalPath))
                    return originalPath;

                //リモートドライブでないならReturn
                if (!IsRemoteDrive(originalPath))
                    return originalPath;

                StringBuilder sb = new StringBuilder(512);
                int size = sb.Capacity;
                //ローカルネットワーク以外のみ実行
                if (WNetGetConnection(originalPath.Substring(0, 2), sb, ref size) != 0)
                    return originalPath;

                // Example: for "Z:\docs\a.txt" with Z: connected to "\\srv\share", the root "Z:\"
                // is cut from the full path, which leaves "docs\a.txt", and the result is
                // "\\srv\share\docs\a.txt".
                return System.IO.Path.Combine(sb.ToString().TrimEnd(), System.IO.Path.GetFullPath(originalPath).Substring(System.IO.Path.GetPathRoot(originalPath).Length));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return originalPath;
            }
        }
        #endregion
    }
}

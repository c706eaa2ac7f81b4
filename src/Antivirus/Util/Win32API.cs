/*
 * Wraps the shell32 call that writes a shell folder's path into a buffer the caller supplies, and
 * returns that path as a string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dorlavik.Antivirus.Util
{
    public static class Win32API
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 SHGetFolderPath(IntPtr hwndOwner, Int32 nFolder, IntPtr hToken, UInt32 dwFlags, StringBuilder pszPath);

        /// <summary>
        /// The path of the shell folder that csidl names.
        /// </summary>
        public static String GetShFolderPath(Enums.CSIDL csidl)
        {
            // 260 characters is the Windows MAX_PATH length, the most that SHGetFolderPath writes
            // into the buffer.
            StringBuilder path = new StringBuilder(260);
            SHGetFolderPath(IntPtr.Zero, (Int32)csidl, IntPtr.Zero, 0, path);
            return path.ToString();
        }
    }
}

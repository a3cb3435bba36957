/*
 * Exposes shell32's SHGetFileInfo through P/Invoke, with the flag values for asking a file's icon
 * in large or small size.
 */
using System;
using System.Runtime.InteropServices;


namespace TorsaLio
{
    class Win32
    {
        public const uint SHGFI_ICON = 0x0100;
        /// <summary>
        /// Large is 0, so passing SHGFI_ICON alone requests the large icon.
        /// </summary>
        public const uint SHGFI_LARGEICON = 0x0;// 'Large icon
        public const uint SHGFI_SMALLICON = 0x1;// 'Small icon
        [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo")]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags
);
    }

}

/*
 * Declares a P/Invoke binding to one function exported by the native hxcurl.dll library.
 */
using System.Runtime.InteropServices;

namespace TorsaLio
{
    class HxCurl
    {
        /// <summary>
        /// All text arguments are byte arrays, so CharSet.Ansi has no effect and callers encode
        /// text themselves.
        /// </summary>
        [DllImport("hxcurl.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int Hx_CallSvrByCurlEx(byte[] p_szurl, byte[] p_szParam, byte[] p_szContent_type, int p_RequestType, byte[] p_szRet, int p_nTimeOut);
    }
}

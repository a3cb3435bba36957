/*
 * Static helpers used by the signing code: a reflection copy of same-named public properties,
 * marshalling between structures and raw bytes through unmanaged memory, and Unix-style
 * millisecond timestamps. The byte conversions allocate a buffer of Marshal.SizeOf bytes and
 * always free it in finally. A private instance method also produces a Base64 SHA-1 fingerprint of
 * a file, read in blocks so the whole file is never held in memory at once.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace TorsaLio
{
    public class HxUtil
    {
        /// <summary>
        /// Source properties come from the runtime type of s and destination ones from the
        /// compile-time type D; every pair with equal names is assigned, so a type mismatch makes
        /// SetValue throw, and a null s throws before anything is copied.
        /// </summary>
        public static void PropertiesCopy<D, S>(D d, S s)
        {
            try
            {
                Type ts = s.GetType();
                Type td = typeof(D);
                PropertyInfo[] Sproperty = ts.GetProperties();
                PropertyInfo[] Dproperty = td.GetProperties();
                foreach (PropertyInfo ss in Sproperty)
                {
                    foreach (PropertyInfo dd in Dproperty)
                    {
                        if (dd.Name == ss.Name)
                        {
                            dd.SetValue(d, ss.GetValue(s, null), null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// bytes must hold at least Marshal.SizeOf(strcutType) bytes from index 0, otherwise
        /// Marshal.Copy throws; any extra bytes are ignored.
        /// </summary>
        private static object BytesToStruct(byte[] bytes, Type strcutType)
        {
            Int32 size = Marshal.SizeOf(strcutType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                return Marshal.PtrToStructure(buffer, strcutType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
        private static byte[] StructToBytes(object structObj)
        {
            int size = Marshal.SizeOf(structObj);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structObj, buffer, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
        public static string GetTimeStamp(DateTime time)
        {
            return ConvertDateTimeToInt(time).ToString();
        }

        /// <summary>
        /// Ticks are 100 ns, so dividing by 10000 gives milliseconds since the epoch taken in local
        /// time; e.g. a time one second after that local epoch yields 1000.
        /// </summary>
        public static long ConvertDateTimeToInt(System.DateTime time)
        {
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0, 0));
            long t = (time.Ticks - startTime.Ticks) / 10000;            //除10000调整为13位      
            return t;
        }

        /// <summary>
        /// Each read of up to 200 KB is fed to TransformBlock, then an empty TransformFinalBlock
        /// completes the digest; any failure, such as a missing file, returns an empty string, and
        /// the stream is closed in finally.
        /// </summary>
        private string GetFileHashCode(string p_strFileName)
        {
            string strResult = "";
            System.IO.FileStream objFileStream = null;
            try
            {
                System.Security.Cryptography.HashAlgorithm objHashAlgorithm = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                objFileStream = new System.IO.FileStream(p_strFileName
                    , System.IO.FileMode.Open, System.IO.FileAccess.Read);
                     int intSize = 0;
                int intBlockSize = 1024 * 200;
                byte[] dataToRead = new byte[intBlockSize];
                int count = 0; int j = (int)objFileStream.Length / intBlockSize;
                while ((intSize = objFileStream.Read(dataToRead, 0, intBlockSize)) > 0)
                {
                    objHashAlgorithm.TransformBlock(dataToRead, 0, intSize, dataToRead, 0);
                    count++;
                }
                // 汇总运算
                objHashAlgorithm.TransformFinalBlock(dataToRead, 0, 0);
                strResult = Convert.ToBase64String(objHashAlgorithm.Hash);
                return strResult;
            }
            catch (Exception ex)
            {
                return "";
            }
            finally
            {
                if (objFileStream != null)
                    objFileStream.Close();
            }
        }
    }
}

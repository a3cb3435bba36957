/*
 * Computes SHA-256 of a string's UTF-8 bytes and returns the digest as a 64-character lowercase
 * hex string.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace TorsaLio
{
    class Hxsh256
    {
        //二进制转字符串
        public static string ByteArrayToHexString(byte[] data, bool toLowerCase = true)
        {
            string hexString = BitConverter.ToString(data).Replace("-", string.Empty);
            return toLowerCase ? hexString.ToLower() : hexString.ToUpper();
        }
        /// <summary>
        /// SHA256函数
        /// </summary>
        /// <param name="data">原始字符串</param>
        /// <returns>SHA256结果</returns>
        public static string Sha256Hex(string data)
        {
            byte[] t_bytes = Encoding.UTF8.GetBytes(data);
            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] hash = sha256Hash.ComputeHash(t_bytes);
                return ByteArrayToHexString(hash);

            }
        }
    }
}

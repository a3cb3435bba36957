/*
 * P/Invoke declarations that let managed code call HxSKFAtlHelper.dll for SM2 signing and
 * encryption, random bytes, SM3 hashing, key PIN clearing and certificate export. The SM3 calls
 * pass no context handle, so any hash state lives inside the native library: call Init, then
 * Update any number of times, then Final, without interleaving two hashes.
 */
using System.Runtime.InteropServices;

namespace HxSKF
{
    public class HxSKFHelper
    {
        /// <summary>
        /// SetLastError lets callers read the native error through Marshal.GetLastWin32Error. No
        /// output length is passed, so p_btSignedData must already be large enough for whatever the
        /// native side writes.
        /// </summary>
        [DllImport("HxSKFAtlHelper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int Hx_SM2Sign(byte[] p_btCert, int p_nCertLen, byte[] p_btForSign, int p_nForsignLen, byte[] p_btSignedData, byte[] p_btPassword, int iKeyType, byte[] p_btSkfName, int iMsgType);

        [DllImport("HxSKFAtlHelper.dll", EntryPoint = "Hx_GenRandom")]
        public static extern int Hx_GenRandom(byte[] p_pbData, int p_nDataLen);

        [DllImport("HxSKFAtlHelper.dll", EntryPoint = "Hx_SMCheck")]
        public static extern int Hx_SMCheck(int p_iForce);

        /// <summary>
        /// The cipher length is passed by reference, so the native code can write a length back
        /// into the caller's variable.
        /// </summary>
        [DllImport("HxSKFAtlHelper.dll", EntryPoint = "Hx_SM2ExECCEncrypt")]
        public static extern int Hx_SM2ExECCEncrypt(byte[] p_btPubKey, byte[] p_btData, int p_iDataLen, byte[] p_btCipherData, ref int p_piCipherDataLen);

        [DllImport("HxSKFAtlHelper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern void Hx_SM3Init();

        [DllImport("HxSKFAtlHelper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern void Hx_SM3Update(byte[] p_btData, int p_nDataLen);

        [DllImport("HxSKFAtlHelper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern void Hx_SM3Final(byte[] p_btHash);

        [DllImport("HxSKFAtlHelper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern void Hx_CleanKeyPIn();

        /// <summary>
        /// Only the buffer is passed, with no size, so the caller must preallocate p_btCert big
        /// enough for the certificate.
        /// </summary>
        [DllImport("HxSKFAtlHelper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int Hx_SM2ExprotCertificateV2(byte[] p_btCert);
    }
}

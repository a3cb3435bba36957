/*
 * Exposes PDF signing to COM clients. IComTest fixes a DispId for each method, and ComTest passes
 * each call to one shared HxPdfSign, sometimes under another name and sometimes with an argument
 * fixed. Results come back as ints, bools or strings, whatever HxPdfSign returns. Any state
 * HxPdfSign keeps between calls lasts for the life of one ComTest object and is not shared between
 * objects.
 */
using System;

using System.Runtime.InteropServices;
using TorsaLio;
namespace Testlib
{
    /// <summary>
    /// Script clients bind by DispId, so renumbering or reusing one here changes which method
    /// existing callers reach.
    /// </summary>
    [Guid("4C57C12A-A114-472D-9391-3792F270228D")]
    [ComVisible(true)]
    public interface IComTest
    {
        [DispId(1)]
        int Plus(int one, int two);
        [DispId(2)]
        string GetSignQr(string result);
        [DispId(3)]
        int AddWatermarkToPdf(string strFilePath, string strftransparency, string strText);

        [DispId(4)]
        int SetCertBase64(string strCertbase64, string strSkfName, int iKeyType);

        [DispId(5)]
        int SetSignedData(string strSignedDataBase64, string strFileNameOnly, string strMsgParam,string strCn);

        [DispId(6)]
        string VerifySignature(string strFilePath, string strSignName);

        [DispId(7)]
        string GetAllPageWidth(string strFilePath);

        [DispId(8)]
        string GetSignQrByHis();

        [DispId(9)]
        string GetPositionByKeyWord(string strPdfInfo);

        [DispId(10)]
        void HxClearPin();

        [DispId(11)]
        int HxGetPageCount(string strPdfFilePath);

        [DispId(12)]
        int GetPdfSignatureCount(string strPdfFileName,string strPdfFilePsd);
        [DispId(13)]
        bool VerifySM2SignedData(string pubKey, string msg, string signdata);
        [DispId(14)]
        string GetSignInfo(string p_strPdfFileName, string p_strPdfFilePsd);
        [DispId(15)]
        string InsertSignature(string strParamIn);
        [DispId(16)]
        void FreeFileClose();
        [DispId(17)]
        void SetSealListData(string strSealList);
    }
    /// <summary>
    /// ClassInterfaceType.None gives the class no interface of its own, so COM clients reach these
    /// methods only through IComTest and its DispIds.
    /// </summary>
    [Guid("D76B97FD-C350-48F8-B2F4-4232AB41D961")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ComTest : IComTest
    {

        /// <summary>
        /// Every method below works on this one instance, so whatever one call leaves in it is what
        /// the next call on the same COM object sees.
        /// </summary>
        private HxPdfSign g_hps = new HxPdfSign();

        public int Plus(int a, int b)
        {
            // Plain int addition in the default unchecked context: int.MaxValue plus 1 wraps to
            // int.MinValue.
            return a + b;
        }

        public int SetCertBase64(string strCertbase64, string strSkfName, int iKeyType)
        {
            int result = -1;

            result = g_hps.SetCertbase64(strCertbase64, strSkfName, iKeyType);


            return result;
        }

        public int SetSignedData(string strSignedDataBase64,string strFileNameOnly, string strMsgParam,string strCn)
        {
            return g_hps.SetSignedData(strSignedDataBase64, strFileNameOnly, strMsgParam,strCn);
        }

        public string GetSignQr(string strjsonParamIn)
        {
            // The COM name GetSignQr maps to HxPdfSign.GetHashdata, and the JSON text is passed on
            // unchanged.
            return g_hps.GetHashdata(strjsonParamIn);
        }

        public string VerifySignature(string strFilePath, string strSignName)
        {
            // Starts empty, so "" comes back if VerifyPdfSignature leaves it untouched. The call's
            // own return value is dropped, and the same fixed second argument is used for every
            // file.
            string strRetInfo = "";
            g_hps.VerifyPdfSignature(strFilePath, "123456", strSignName, ref strRetInfo);

            return strRetInfo;
        }

        public int AddWatermarkToPdf(string strFilePath, string strftransparency, string strText)
        {
            return g_hps.AddPDFWatermark(strFilePath, strftransparency, strText);
        }

        public string GetAllPageWidth(string strFilePath)
        {
            return g_hps.GetAllPageWidth(strFilePath);
        }
        public string GetSignQrByHis()
        {
            // Returns an empty string in every case, without calling g_hps.
            return "";
        }
        public string GetPositionByKeyWord(string strPdfInfo)
        {
            string strRetInfo = g_hps.GetPositionByKeyWord(strPdfInfo);
            return strRetInfo;
        }

        /// <summary>
        /// Here and in FreeFileClose the COM names differ from the HxPdfSign methods they call
        /// (ClearKeyPin, close), so trace these calls by the callee's name.
        /// </summary>
        public void HxClearPin()
        {
            g_hps.ClearKeyPin();
        }

        public int HxGetPageCount(string strPdfFilePath)
        {
            return g_hps.HxGetPageCount(strPdfFilePath);
        }

        public int GetPdfSignatureCount(string strPdfFileName, string p_strPdfFilePsd)
        {
            return g_hps.GetPdfSignatureCount(strPdfFileName, p_strPdfFilePsd);
        }
        public bool VerifySM2SignedData(string pubKey, string msg, string signdata)
        {
            return g_hps.VerifySM2SignedData(pubKey, msg, signdata);
        }
        public string GetSignInfo(string p_strPdfFileName, string p_strPdfFilePsd)
        {
            return g_hps.GetSignInfo(p_strPdfFileName, p_strPdfFilePsd);
        }
        public string InsertSignature(string strParamIn)
        {
            return g_hps.InsertSignature(strParamIn);
        }
        public void FreeFileClose()
        {
            g_hps.close();
        }
        public void SetSealListData(string strSealList)
        {
            g_hps.SetSealListData(strSealList);
        }

    }
}

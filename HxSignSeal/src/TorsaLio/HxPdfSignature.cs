/*
 * Gives iTextSharp an external signer for certificates whose signature algorithm OID equals
 * SM2SM3ALG: it names SM3 as the digest and SM2-1 as the encryption algorithm, and Sign hands the
 * bytes iTextSharp asks to be signed, together with the certificate and SkfName, to
 * HxSKFHelper.Hx_SM2Sign. SignerCert, iKeyType and SkfName must be set before signing, and each
 * result is also kept in SignedDataB64 for later readers.
 */
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using HxSKF;
using System;
using System.Text;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1;
using iTextSharp.text.pdf.security;
using SealServer;
using System.Security.Cryptography.X509Certificates;

namespace TorsaLio
{
    internal class HxPdfSignature : IExternalSignature
    {
        private X509Certificate2 _SignerCert;

        public const string SM2SM3ALG = "1.2.156.10197.1.501";

        private CSealService _SealService;

        private RemoteSealSignParamIn _RssParamIn;

        private string _SignedDataB64;

        private byte[] _SM2SignedHash;

        public HxPdfSign.SealType SealType;

        private string _SkfName;

        private int _iKeyType;

        public X509Certificate2 SignerCert
        {
            get { return _SignerCert;}
            set { _SignerCert = value;}
        }

        internal CSealService SealService
        {
            get { return _SealService;}
            set { _SealService = value;}
        }

        public RemoteSealSignParamIn RssParamIn
        {
            get { return _RssParamIn;}
            set { _RssParamIn = value;}
        }

        public string SignedDataB64
        {
            get { return _SignedDataB64; }
            set { _SignedDataB64 = value; }
        }

        public byte[] SM2SignedHash
        {
            get { return _SM2SignedHash; }
            set { _SM2SignedHash = value; }
        }

        public string SkfName
        {
            get { return _SkfName; }
            set { _SkfName = value; }
        }

        public int iKeyType
        {
            get { return _iKeyType; }
            set { _iKeyType = value; }
        }

        /// <summary>
        /// True only when SignerCert, RssParamIn and SealService are all set; Sign does not call
        /// it, so callers must run it first.
        /// </summary>
        public bool CheckMemberVariable()
        {
            if (_SignerCert == null || _RssParamIn == null || _SealService == null)
                return false;
            return true;
        }

        public string GetEncryptionAlgorithm()
        {
            return "SM2-1";
        }

        public string GetHashAlgorithm()
        {
            return "SM3";
        }

        public byte[] Sign(byte[] message)
        {
            try
            {
                // A certificate with any other algorithm gets null; a null SignerCert throws here
                // and ends in the catch below, which also gives null.
                if (SignerCert.SignatureAlgorithm.Value == SM2SM3ALG)
                {
                    //SM2证书签名
                    byte[] sigMsg = new byte[64];
                    if (message == null)
                    {
                        //失败
                        throw new Exception("签名原文参数错误！");
                    }
                    // The certificate goes in as its DER bytes and SkfName as bytes of
                    // Encoding.Default, the system ANSI code page, so characters outside that code
                    // page are not passed as typed; any non-zero return code yields null.
                    int ret = HxSKFHelper.Hx_SM2Sign(
                        SignerCert.RawData, SignerCert.RawData.Length,
                        message, message.Length, sigMsg, sigMsg, iKeyType, Encoding.Default.GetBytes(SkfName), iKeyType);
                    if (ret != 0)
                    {
                        //失败
                        return null;
                    }
                    //得到Hash取密文的BASE64
                    SignedDataB64 = Convert.ToBase64String(sigMsg);

                    if (SignedDataB64 == "")
                    {
                        throw new Exception("SM2证书签名失败");
                    }
                }
                else
                {
                    //不支持的证书类型
                    return null;
                }

            }
            catch (Exception ex)
            {
                // Errors surface only as a message box captioned debug and a null return; no
                // exception reaches iTextSharp from here.
                MessageBox.Show(ex.Message,"debug");
                return null;
            }
            // Decoding SignedDataB64 gives back the whole 64-byte buffer, so on success the
            // returned array is always 64 bytes long.
            return Convert.FromBase64String(SignedDataB64);
        }
    }
}

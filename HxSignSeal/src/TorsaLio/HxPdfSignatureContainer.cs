/*
 * Implements iTextSharp's external signature container interface so a signing flow can set the
 * Filter and SubFilter of the PDF signature dictionary while carrying the certificate chain, seal
 * service and request parameters. The pair is stored in a private PdfDictionary when the object is
 * built and copied into iTextSharp's dictionary by ModifySigningDictionary.
 */
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using HxSKF;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1;
using iTextSharp.text.pdf.security;
using SealServer;

namespace TorsaLio
{
    /// <summary>
    /// Signature container for remote sealing signing, derived from iTextSharp.text.pdf.IExternalSignatureContainer
    /// </summary>
    internal class HxPdfSignatureContainer : IExternalSignatureContainer    
    {
        private PdfDictionary _SigDic;
        /// <summary>
        /// PDF signature dictionary
        /// </summary>
        public PdfDictionary SigDic
        {
            get { return _SigDic; }
            set { _SigDic = value; }
        }

        private X509Certificate[] _CertChain;
        /// <summary>
        /// array of certificates
        /// </summary>
        public X509Certificate[] CertChain
        {
            get { return _CertChain; }
            set { _CertChain = value; }
        }

        private CSealService _SealService;

        private RemoteSealSignParamIn _RssParamIn;

        internal CSealService SealService
        {
            get { return _SealService; }
            set { _SealService = value; }
        }

        public RemoteSealSignParamIn RssParamIn
        {
            get { return _RssParamIn; }
            set { _RssParamIn = value; }
        }

        /// <summary>
        /// Also requires SigDic, which both constructors set but the public setter can replace with
        /// null.
        /// </summary>
        public bool CheckMemberVariable()
        {
            if (_CertChain == null || _RssParamIn == null || _SealService == null || _SigDic == null)
                return false;
            return true;
        }  


        /// <summary>
        /// Starts a new dictionary on each call, so it holds only these two entries.
        /// </summary>
        private void init(PdfName filter, PdfName subFilter)
        {
            _SigDic = new PdfDictionary();
            _SigDic.Put(PdfName.FILTER, filter);
            _SigDic.Put(PdfName.SUBFILTER, subFilter);
        }
        public HxPdfSignatureContainer()
        {
            // Default pair: the Adobe.PPKLite filter with the adbe.pkcs7.detached subfilter.
            init(PdfName.ADOBE_PPKLITE, PdfName.ADBE_PKCS7_DETACHED);
        }
        public HxPdfSignatureContainer(PdfName filter, PdfName subFilter)
        {
            init(filter, subFilter);
        }

        public void ModifySigningDictionary(PdfDictionary signDic)
        {
            // Both names are read back from _SigDic, so a null SigDic makes this throw a
            // NullReferenceException.
            signDic.Put(PdfName.FILTER, _SigDic.GetAsName(PdfName.FILTER));
            signDic.Put(PdfName.SUBFILTER, _SigDic.GetAsName(PdfName.SUBFILTER));
        }

        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        public byte[] Sign(Stream data)
        {
            return null;
        }
    }
}

/*
 * Packs an error-log report into an ASN.1 SEQUENCE: certificate bytes as one OCTET STRING,
 * followed by the operation type, the log text and a strMac value as three UTF8Strings. The object
 * only builds this outgoing form. The constructor stores references to the arguments, so the
 * certificate array is not copied.
 */
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Cms;

namespace HxSignSeal
{
	public class SESealErrorlogRequest: Asn1Encodable
    {
        private byte[] btCert;
        private string strOptType;
        private string strErrorContent; // 错误日志内容
        private string strMac;

        public SESealErrorlogRequest(byte[] btCert, string strOptType, string strErrorContent, string strMac)
        {
            this.btCert = btCert;
            this.strOptType = strOptType;
            this.strErrorContent = strErrorContent; 
            this.strMac = strMac;
        }

        #region DERObject Overrides
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector toSignData = new Asn1EncodableVector();
            // The certificate goes in as an opaque OCTET STRING, so whatever encoding the bytes
            // use passes through unchanged.
            toSignData.Add(new DerOctetString(btCert));
            toSignData.Add(new DerUtf8String(strOptType));
            toSignData.Add(new DerUtf8String(strErrorContent));
            toSignData.Add(new DerUtf8String(strMac));
            return new DerSequence(toSignData);
        }
        #endregion


    }
}

/*
 * Encodes a two-field request for sending: the strSignId value first and the strMac value second,
 * matching the constructor order. Both are written as an ASN.1 SEQUENCE of two UTF8Strings.
 */
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Asn1;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Security.Cryptography;
using System.Web.Script.Serialization;


using System.Net; // HttpWebRequest类 继承 WebRequest类
using System.IO; // Stream类
using System.Security; // SecureString类

namespace HxSignSeal
{
	public class SERevokeRevokeRequest: Asn1Encodable
    {
        private string strSignId;
        private string strMac;

        public SERevokeRevokeRequest(string strSignId, string strMac)
        {
            this.strSignId = strSignId;
            this.strMac = strMac;
        }

        #region DERObject Overrides
        /// <summary>
        /// Both strings are written as UTF8String, so non-ASCII text passes unchanged, unlike the
        /// IA5String fields used by other requests here.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector toSignData = new Asn1EncodableVector();
            toSignData.Add(new DerUtf8String(strSignId));
            toSignData.Add(new DerUtf8String(strMac));
            return new DerSequence(toSignData);
        }
        #endregion
    }
}

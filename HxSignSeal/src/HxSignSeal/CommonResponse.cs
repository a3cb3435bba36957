/*
 * Carries a status triple of version, numeric result code and text message, and converts it both
 * ways between objects and an ASN.1 SEQUENCE of INTEGER, INTEGER and UTF8String. The
 * three-argument constructor and ToAsn1Object build the outgoing form. The DerSequence constructor
 * reads the same layout back, matching elements by position. Several response types in this
 * namespace embed one of these as their first element and decode it through that constructor.
 */
using System;
using System.Text;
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
    public class CommonResponse : Asn1Encodable
    {
        private int version;
        public int Version
        {
            get { return version; }
            set { version = value; }
        }
        private int iRetCode;
        public int IRetCode
        {
            get { return iRetCode; }
            set { iRetCode = value; }
        }
        private string strRetMsg;
        public string StrRetMsg
        {
            get { return strRetMsg; }
            set { strRetMsg = value; }
        }

        public CommonResponse(int version, int iRetCode,string strRetMsg)
        {
            this.version = version;
            this.iRetCode = iRetCode;           
            this.strRetMsg = strRetMsg;
        }
        #region DERObject Overrides
        /// <summary>
        /// Element order here is the wire contract. The parsing constructor reads index 0 as
        /// version, 1 as the code and 2 as the message, so reordering either side breaks the round
        /// trip.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector toSignData = new Asn1EncodableVector();
            toSignData.Add(new DerInteger(version));
            toSignData.Add(new DerInteger(iRetCode));
            toSignData.Add(new DerUtf8String(strRetMsg));
            
            return new DerSequence(toSignData);

        }
        /// <summary>
        /// Walks the sequence by position. Elements past index 2 are ignored, and missing ones
        /// leave the fields at 0 or null. An element of the wrong ASN.1 type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public CommonResponse(DerSequence seq)
        {
            int i = 0;
            foreach (Asn1Object obj in seq)
            {
                switch (i)
                {
                    case 0:
                        {
                            this.version = ((DerInteger)obj).Value.IntValue;
                            break;
                        }
                    case 1:
                        {
                            this.iRetCode = ((DerInteger)obj).Value.IntValue;
                            break;
                        }
                    case 2:
                        {
                            this.strRetMsg = ((DerUtf8String)obj).GetString();
                            break;
                        }
                    default: break;
                }
                i++;
            }
        }
        #endregion
    }
	
}

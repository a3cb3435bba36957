/*
 * Pairs a TBSign structure with signature bytes and encodes them as an ASN.1 SEQUENCE of that
 * structure followed by a BIT STRING. Both constructors also decode the signature bytes into an
 * SM2Signature, exposed as SM2SignedData. The bytes must therefore be a DER SEQUENCE of two
 * INTEGERs, or construction fails.
 */
using System.Text;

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


namespace HxSignSeal
{
    public class SESignature : Asn1Encodable
    {
        private TBSign toSign;
        public TBSign ToSign
        {
            get { return toSign; }
            set { toSign = value; }
        }

        private byte[] signature;
        public byte[] Signature
        {
            get { return signature; }
            set { signature = value; }
        }

        private SM2Signature sm2signedData;

        public SM2Signature SM2SignedData
        {
            get { return sm2signedData; }
        }
        public SESignature(TBSign toSign, byte[] signature)
        {
            this.toSign = toSign;
            this.signature = signature;
            // Type 0 makes SM2Signature read the bytes as DER-encoded r and s, giving fixed
            // 32-byte values that ToSignData can join.
            this.sm2signedData = new SM2Signature(signature, 0);
        }
        /// <summary>
        /// 解析
        /// </summary>
        public SESignature(DerSequence seq)
        {
            int i = 0;
            // Rejects any count other than exactly two elements, putting the count in the message,
            // before any field is read.
            if (seq.Count != 2)
            {
                throw new Org.BouncyCastle.Security.InvalidParameterException("序列的项数目不对：" + seq.Count.ToString());
            }
            foreach (Asn1Object obj in seq)
            {
                switch (i)
                {
                    case 0:
                        {
                            this.toSign = new TBSign((DerSequence)obj);
                            break;
                        }
                    case 1:
                        {
                            // GetBytes returns the BIT STRING content, and the same bytes are then
                            // parsed again into r and s.
                            this.signature = ((DerBitString)obj).GetBytes();
                            this.sm2signedData = new SM2Signature(signature, 0);
                            break;
                        }
                    default: break;
                }
                i++;
            }
        }

        #region DERObject Overrides
        public override Asn1Object ToAsn1Object()
        {
            //成员顺序和类型必须对应
            Asn1EncodableVector toSignData = new Asn1EncodableVector();
            // ToSign is written as its own nested structure, matching position 0 in the parsing
            // constructor.
            toSignData.Add(toSign);
            toSignData.Add(new DerBitString(signature));
            return new DerSequence(toSignData);
        }
        #endregion


    }
}

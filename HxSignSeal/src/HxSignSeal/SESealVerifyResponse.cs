/*
 * Carries a seal verification response: the verification info, the OID of the signature algorithm
 * and the signature bytes, encoded as a three-element DER SEQUENCE in that order. The DerSequence
 * constructor decodes by position and hands the first element to the ESealVerifyInfo decoder.
 * ToAsn1Object nests that object's sequence back in, so both sides share one layout.
 */
using System.Text;
using Org.BouncyCastle.Asn1;

namespace HxSignSeal
{
    public class SESealVerifyResponse : Asn1Encodable
    {
        /// <summary>
        /// 电子签章验签信息
        /// ESealVerifyInfo
        /// </summary>
        private ESealVerifyInfo esealvtfinfo;
        /// <summary>
        ///  签名算法
        /// object identifier
        /// </summary>
        private string strsignatureAlgorithm;
        /// <summary>
        /// 签名数据
        /// bit string
        /// </summary>
        private byte[] btsigndata;

        public ESealVerifyInfo Esealvtfinfo
        {
            get { return esealvtfinfo; }
            set { esealvtfinfo = value; }
        }
        public string StrsignatureAlgorithm
        {
            get { return strsignatureAlgorithm; }
            set { strsignatureAlgorithm = value; }
        }
        public byte[] Btsigndata
        {
            get { return btsigndata; }
            set { btsigndata = value; }
        }
        public SESealVerifyResponse(ESealVerifyInfo esealvtfinfo, string strsignatureAlgorithm, byte[] btsigndata)
        {
            this.esealvtfinfo = esealvtfinfo;
            this.strsignatureAlgorithm = strsignatureAlgorithm;
            this.btsigndata = btsigndata;
        }
        /// <summary>
        ///解包
        /// </summary>
        /// <param name="seq"></param>
        public SESealVerifyResponse(DerSequence seq)
        {
            int i = 0;
            // Elements beyond the third are ignored, and missing ones leave their fields null. An
            // element of the wrong type makes its cast throw InvalidCastException.
            foreach (Asn1Object obj in seq)
            {
                switch (i)
                {
                    case 0:
                        {
                            this.esealvtfinfo = new ESealVerifyInfo((DerSequence)obj);
                            break;
                        }
                    case 1:
                        {
                            this.strsignatureAlgorithm = ((DerObjectIdentifier)obj).Id;
                            break;
                        }
                    case 2:
                        {
                            // Only the content bytes are kept and the unused-bits count is not
                            // stored, so re-encoding writes the bytes with zero unused bits.
                            this.btsigndata = ((DerBitString)obj).GetBytes();
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                i++;
            }
        }
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector vector = new Asn1EncodableVector(new Asn1Encodable[0]);
            vector.Add(esealvtfinfo);
            // The string must be a valid dotted OID, otherwise the DerObjectIdentifier constructor
            // throws.
            vector.Add(new DerObjectIdentifier(strsignatureAlgorithm));
            vector.Add(new DerBitString(btsigndata));
            return new DerSequence(vector);
        }
    }
}

/*
 * Wraps a single CommonResponse as the only element of a DER SEQUENCE. ToAsn1Object encodes it,
 * and the DerSequence constructor decodes it.
 */
using Org.BouncyCastle.Asn1;

namespace HxSignSeal
{
    public class SERevokeSignatureResponse : Asn1Encodable
    {
        /// <summary>
        /// 结果
        /// </summary>
        private CommonResponse crps;
        public CommonResponse Crps
        {
            get { return crps; }
            set { crps = value; }
        }
        public SERevokeSignatureResponse(CommonResponse crps)
        {
            this.crps = crps;
        }
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector vector = new Asn1EncodableVector(new Asn1Encodable[0]);
            // The decoder below expects this element back as a DerSequence, so CommonResponse must
            // encode as a SEQUENCE for a round trip to work.
            vector.Add(crps);
            return new DerSequence(vector);
        }
        /// <summary>
        /// 解包
        /// </summary>
        /// <param name="seq"></param>
        public SERevokeSignatureResponse(DerSequence seq)
        {
            // Only the first element is read and later ones are skipped. An empty sequence leaves
            // Crps null.
            int i = 0;
            foreach (Asn1Object obj in seq)
            {
                switch (i)
                {
                    case 0:
                        {
                            this.crps = new CommonResponse((DerSequence)obj);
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
    }
}

/*
 * Decodes a SEQUENCE whose first element is a CommonResponse and exposes it through Crps. There is
 * no value constructor, so instances come only from the DerSequence constructor.
 */
using Org.BouncyCastle.Asn1;

namespace HxSignSeal
{
    /// <summary>
    /// 错误日志返回结果
    /// </summary>
    public class SErrorLogStrResponse : Asn1Encodable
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

        /// <summary>
        /// 错误日志返回结果解包
        /// </summary>
        /// <param name="seq"></param>
        public SErrorLogStrResponse(DerSequence seq)
        {
            int i = 0;
            // Only index 0 is used and any further elements are skipped. An empty sequence leaves
            // crps null.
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
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector vector = new Asn1EncodableVector(new Asn1Encodable[0]);
            // Re-encoding writes just the CommonResponse, so extra elements seen while decoding
            // are not kept.
            vector.Add(crps);
            return new DerSequence(vector);
        }
    }
}

/*
 * Holds the result code and time of a seal verification, and converts it to and from a two-element
 * DER SEQUENCE of INTEGER then UTCTime. The DerSequence constructor reads the elements by
 * position, and ToAsn1Object writes them in the same order, so the two must change together.
 */
using System;
using Org.BouncyCastle.Asn1;

namespace HxSignSeal
{
    /// <summary>
    /// seq
    /// 电子签章验签信息
    /// </summary>
    public class ESealVerifyInfo : Asn1Encodable
    {
        /// <summary>
        /// 电子签章验签结果
        /// enum 
        /// </summary>
        private int iResult;
        /// <summary>
        /// 验签时间
        /// utctime
        /// </summary>
        private DateTime vetiftime;

        public int IResult
        {
            get { return iResult; }
            set { iResult = value; }
        }
        public DateTime Vetiftime
        {
            get { return vetiftime; }
            set { vetiftime = value; }
        }
        public ESealVerifyInfo(int iResult, DateTime vetiftime)
        {
            this.iResult = iResult;
            this.vetiftime = vetiftime;
        }
        /// <summary>
        /// 解包
        /// </summary>
        /// <param name="seq"></param>
        public ESealVerifyInfo(DerSequence seq)
        {
            int i = 0;
            // Elements are matched by index only. Extra elements are ignored, and a missing one
            // leaves its field at the default, 0 or DateTime.MinValue.
            foreach (Asn1Object obj in seq)
            {
                switch (i)
                {
                    case 0:
                        {
                            // A first element that is not an INTEGER makes this cast throw
                            // InvalidCastException.
                            this.iResult = ((DerInteger)obj).Value.IntValue;
                            break;
                        }
                    case 1:
                        {
                            this.vetiftime = ((DerUtcTime)obj).ToDateTime();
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
            vector.Add(new DerInteger(iResult));
            // UTCTime keeps whole seconds with a two-digit year, so fractions of a second are lost
            // on a round trip.
            vector.Add(new DerUtcTime(vetiftime));
            return new DerSequence(vector);
        }
    }
}

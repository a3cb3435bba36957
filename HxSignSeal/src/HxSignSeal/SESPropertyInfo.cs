/*
 * Holds the metadata for one signature (version, signature ID, signed range, signature data and
 * file name) and carries it to and from JSON. The signed range is stored as Base64 text of a
 * serialized long array. PutRange must set it before GetRange can decode it.
 */
using System;

namespace HxSignSeal
{
    public class SESPropertyInfo
    {
        private string ver; //版本号
        private string signId; //当前签名ID
        private string signRange; //被签名数据范围
        private string signMac;   //签名数据
        private string signFileName;//当前签名文件名
        public string Ver
        {
            get { return ver; }
            set { ver = value; }
        }
        public string SignId
        {
            get { return signId; }
            set { signId = value; }
        }
        public string SignRange
        {
            get { return signRange; }
            set { signRange = value; }
        }
        public string SignMac
        {
            get { return signMac; }
            set { signMac = value; }
        }

        public string SignFileName
        {
            get { return signFileName; }
            set { signFileName = value; }
        }
        /// <summary>
        /// Newtonsoft writes the public properties, so SignRange goes out in its Base64 form.
        /// </summary>
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        public void PutRange(long[] range)
        {
            byte[] byteRange = PdfSigner.Utilities.SerializeObject(range);
            signRange = Convert.ToBase64String(byteRange);
        }

        public long[] GetRange()
        {
            // A null SignRange makes FromBase64String throw.
            byte[] byteRange = Convert.FromBase64String(signRange);
            object objectRange = PdfSigner.Utilities.DeserializeObject(byteRange);
            // The cast throws InvalidCastException if the bytes held something other than a long
            // array.
            long[] range = (long[])objectRange;
            return range;
        }

        public static SESPropertyInfo FromJsonString(string json)
        {
            try
            {
                return (SESPropertyInfo)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(SESPropertyInfo));
            }
            catch
            {
                // Any parse failure yields an instance whose fields are all null, rather than an
                // exception.
                return new SESPropertyInfo();
            }
        }
    }
}

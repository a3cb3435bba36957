/*
 * Request and reply types for the seal-data call. The request writes its four lower-case
 * properties as JSON through Newtonsoft. The reply fills itself from JSON by deserialising a fresh
 * instance and copying its properties across with HxUtil.PropertiesCopy. HxPdfSign.DoAddAnnotation
 * sends the request through CSealService.ServiceCallByJson and then checks Rslt and Seseal on the
 * reply.
 */
using TorsaLio;

namespace SealServer
{
    /// <summary>
    /// Request for the SES seal data of one seal id.
    /// </summary>
    public class GetTripCertSealParamIn : IParamInJson
    {
        private string Appid;
        private string Time;
        private string Hashdata;
        private string Sealid;

        public string appid
        {
            get { return Appid; }
            set { Appid = value; }
        }
        public string time
        {
            get { return Time; }
            set { Time = value; }
        }
        public string hashdata
        {
            get { return Hashdata; }
            set { Hashdata = value; }
        }
        public string sealid
        {
            get { return Sealid; }
            set { Sealid = value; }
        }

        /// <summary>
        /// Newtonsoft writes public properties, not the private capitalised fields, so the JSON
        /// keys are appid, time, hashdata and sealid. A property left null is written as null.
        /// </summary>
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// Reply with the seal's SES data; rslt is "success" when it was found.
    /// </summary>
    public class GetTripCertSealParamOut : IParamOutJson
    {
        private string rslt;
        private string seseal;

        public string Rslt
        {
            get { return rslt; }
            set { rslt = value; }
        }
        public string Seseal
        {
            get { return seseal; }
            set { seseal = value; }
        }

        /// <summary>
        /// Returns 0 after a successful parse and copy, and -1 when either step throws. The
        /// exception is swallowed, so callers must test the return value to tell a failed parse
        /// from an empty reply.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                GetTripCertSealParamOut Obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetTripCertSealParamOut)) as GetTripCertSealParamOut;
                HxUtil.PropertiesCopy(this, Obj);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }
}

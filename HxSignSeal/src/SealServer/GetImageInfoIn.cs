/*
 * Holds the six string fields of a seal-image request and serializes them to JSON for
 * CSealService.ServiceCallByJson, which posts it.
 */
namespace SealServer
{
    /// <summary>
    /// Request for the seal images of a certificate.
    /// </summary>
    public class GetImageInfoIn : IParamInJson
    {
        private string Appid;
        private string Cert;
        private string Time;
        private string Hashdata;
        private string CertType;
        private string Sealid;

        public string appid
        {
            get { return Appid; }
            set { Appid = value; }
        }
        public string cert
        {
            get { return Cert; }
            set { Cert = value; }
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
        public string certType
        {
            get { return CertType; }
            set { CertType = value; }
        }
        public string sealid
        {
            get { return Sealid; }
            set { Sealid = value; }
        }

        /// <summary>
        /// JsonConvert serializes public properties by default, so the JSON keys are the lowercase
        /// property names such as appid and certType, the private fields are skipped, and unset
        /// values come out as null.
        /// </summary>
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}

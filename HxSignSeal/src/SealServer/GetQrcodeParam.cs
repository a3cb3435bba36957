namespace SealServer
{
    /// <summary>
    /// Request for a QR code of a type.
    /// </summary>
    public class GetQrcodeParamIn : IParamInJson
    {
        private string Appid;
        private string Secret;
        private string Time;
        private string Type;
        private string Hashdata;

        public string appid
        {
            get { return Appid; }
            set { Appid = value; }
        }
        public string secret
        {
            get { return Secret; }
            set { Secret = value; }
        }
        public string time
        {
            get { return Time; }
            set { Time = value; }
        }
        public string type
        {
            get { return Type; }
            set { Type = value; }
        }
        public string hashdata
        {
            get { return Hashdata; }
            set { Hashdata = value; }
        }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// The QR reply under its other name: the same class as GetQrcodeParamOutA.
    /// </summary>
    public class GetQrcodeParamOut : GetQrcodeParamOutA
    {
    }
}

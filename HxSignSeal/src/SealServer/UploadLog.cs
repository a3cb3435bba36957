/*
 * Holds appid, signature, time, cnName, sealId and an integer sealType for a log record, and
 * serialises them to JSON under those lowercase property names. The static FromJsonString does not
 * build an UploadLog. It parses the JSON into a TorsaLio.keyPointWite instead, and on any
 * exception it returns a newly constructed instance. A caller therefore gets an object rather than
 * an exception, and can only spot a parse failure by what that object holds.
 */
using System;
using Newtonsoft.Json;

namespace SealServer
{
    public class UploadLog : IParamInJson
    {
        private string Appid;
        private string Signature;
        private string Time;
        private string CnName;
        private string SealId;
        private int SealType;

        public string appid
        {
            get
            {
                return Appid;
            }
            set
            {
                Appid = value;
            }
        }
        public string signature
        {
            get
            {
                return Signature;
            }
            set
            {
                Signature = value;
            }
        }
        public string time
        {
            get
            {
                return Time;
            }
            set
            {
                Time = value;
            }
        }
        public string cnName
        {
            get
            {
                return CnName;
            }
            set
            {
                CnName = value;
            }
        }
        public string sealId
        {
            get
            {
                return SealId;
            }
            set
            {
                SealId = value;
            }
        }
        public int sealType
        {
            get
            {
                return SealType;
            }
            set
            {
                SealType = value;
            }
        }

        public string ToJsonString()
        {
            string json = JsonConvert.SerializeObject(this);
            return json;
        }
        /// <summary>
        /// This is static and returns a different type, so it cannot match the instance
        /// FromJsonString pattern used by the other parameter classes.
        /// </summary>
        public static TorsaLio.keyPointWite FromJsonString(string json)
        {
            try
            {
                TorsaLio.keyPointWite obj = (TorsaLio.keyPointWite)JsonConvert.DeserializeObject(json, typeof(TorsaLio.keyPointWite));
                return obj;
            }
            catch (Exception)
            {
                // A malformed string and a null string both reach this line.
                return new TorsaLio.keyPointWite();
            }
        }
    }
}

/*
 * Holds response data read from JSON: Status carries a code, text, request id and timestamp, and
 * Seals carries one seal's name, GUID, data and type. Each fills itself through FromJsonString.
 * That method deserializes into a temporary instance, passes it to HxUtil.PropertiesCopy, and
 * returns 0 on success or -1 on any exception.
 */
using System;
using TorsaLio;

namespace SealServer
{
    /// <summary>
    /// The properties are capitalized, so they serialize as Code, Text, Reqid and Timestamp.
    /// Newtonsoft matches incoming keys case-insensitively by default, so lowercase keys such as
    /// "code" still bind.
    /// </summary>
    public class Status : IParamOutJson
    {
        /// <summary>
        /// Int32 defaults to 0, so when the JSON lacks a code key, the temporary instance holds
        /// Code 0.
        /// </summary>
        private Int32 code;
        private string text;
        private string reqid;
        private string timestamp;

        public Int32 Code
        {
            get
            {
                return code;
            }
            set
            {
                code = value;
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        public string Reqid
        {
            get
            {
                return reqid;
            }
            set
            {
                reqid = value;
            }
        }

        public string Timestamp
        {
            get
            {
                return timestamp;
            }
            set
            {
                timestamp = value;
            }
        }
        public int FromJsonString(string json)
        {
            try
            {
                Status tPrecinctSort = (Status)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(Status));
                HxUtil.PropertiesCopy(this, tPrecinctSort);
                return 0;
            }
            catch
            {
                // Any exception, including one from malformed JSON, maps to -1; when
                // deserialization fails, this object keeps its previous values.
                return -1;
            }
        }
    }

    public class Seals : IParamOutJson
    {
        private string sealname;
        private string sealguid;
        private string sealdata;
        private string sealtype;
        //印章名
        public string Sealname
        {
            get
            {
                return sealname;
            }
            set
            {
                sealname = value;
            }
        }
        //印章GUID
        public string Sealguid
        {
            get
            {
                return sealguid;
            }
            set
            {
                sealguid = value;
            }
        }
        //印章
        public string Sealdata
        {
            get
            {
                return sealdata;
            }
            set
            {
                sealdata = value;
            }
        }
        //印章类型
        public string Sealtype
        {
            get
            {
                return sealtype;
            }
            set
            {
                sealtype = value;
            }
        }
        /// <summary>
        /// Uses the same flow as Status.FromJsonString, applied to a single seal entry.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                Seals tSeals = (Seals)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(Seals));
                HxUtil.PropertiesCopy(this, tSeals);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }
}

/*
 * Carries a result as JSON: an error code with three message strings, plus optional fields for a
 * seal and a file. The constructor sets ErrCode to 0 and the message strings to empty, while the
 * other fields start as null, zero or DateTime.MinValue. ToJsonString and FromJsonString
 * round-trip through Json.NET. A parse failure returns a fresh instance, which looks the same as
 * an empty result with ErrCode 0.
 */
using System;
using Newtonsoft.Json;

namespace TorsaLio
{
    public class ResultForMobile
    {
        private int errCode;
        private string value;
        private string retValue;
        private string errValue;

        private string strUuid;
        private string strSeSeal;
        private System.DateTime dateTime;
        private string strOsFile;
        private int iSize;
        private string strSeData;
        private int iSeData;
        private string strSealName;
        private string strFileHash;        
       
        /// <summary>
        /// Json.NET also calls this constructor when deserializing, so keys missing from the JSON
        /// keep these defaults.
        /// </summary>
        public ResultForMobile()
        {
            this.errCode = 0;
            this.value = "";
            this.retValue = "";
            this.errValue = "";
        }
        public int ErrCode
        {
            get { return errCode; }
            set { errCode = value; }
        }
        public string Value
        {
            get { return this.value; }
            // The field shares its name with the setter's implicit value, so this. is needed to
            // reach the field.
            set { this.value = value; }
        }
        public string RetValue
        {
            get { return retValue; }
            set { retValue = value; }
        }
        public string ErrValue
        {
            get { return errValue; }
            set { errValue = value; }
        }
        public string StrUuid
        {
            get { return strUuid; }
            set { strUuid = value; }
        }
        public string StrSeSeal
        {
            get { return strSeSeal; }
            set { strSeSeal = value; }
        }
        public DateTime DateTime
        {
            get { return dateTime; }
            set { dateTime = value; }
        }
        public string StrOsFile
        {
            get { return strOsFile; }
            set { strOsFile = value; }
        }
        public int ISize
        {
            get { return iSize; }
            set { iSize = value; }
        }
        public string StrSeData
        {
            get { return strSeData; }
            set { strSeData = value; }
        }
        public int ISeData
        {
            get { return iSeData; }
            set { iSeData = value; }
        }		
        public string StrSealName
        {
            get { return strSealName; }
            set { strSealName = value; }
        }
        public string StrFileHash
        {
            get { return strFileHash; }
            set { strFileHash = value; }
        }
        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static ResultForMobile FromJsonString(string json)
        {
            try
            {
                // JSON text that is the literal null deserializes to null without throwing, so
                // callers can get null rather than a new instance.
                return (ResultForMobile)JsonConvert.DeserializeObject(json, typeof(ResultForMobile));
            }
            catch
            {
                return new ResultForMobile();
            }
        }
    }
}

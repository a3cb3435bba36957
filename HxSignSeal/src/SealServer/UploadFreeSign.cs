/*
 * A JSON result model: status, error code, error message and a data string, each held in a public
 * field and mirrored by a public property, that writes itself to JSON and fills itself back from
 * JSON through Newtonsoft.Json.
 */
namespace SealServer
{
    public class UploadFreeSign : IParamOutJson
    {
        public string status;
        public string Status
        {
            get { return status; }
            set { status = value; }
        }
        
        public string errorcode;
        public string Errorcode
        {
            get { return errorcode; }
            set { errorcode = value; }
        }

        public string errormsg;
        public string Errormsg
        {
            get { return errormsg; }
            set { errormsg = value; }
        }
        public string Data;
        public string data
        {
            get { return Data; }
            set { Data = value; }
        }

        #region IParamOutJson 成员

        public string ToJsonString()
        {
            // Newtonsoft.Json writes public fields and properties alike, so each value appears in
            // the output under both of its names.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Parses the text into a new instance, then copies its values onto this one with
        /// HxUtil.PropertiesCopy; returns 0 on success and -1 if either step throws.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                UploadFreeSign obj = (UploadFreeSign)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(UploadFreeSign));
                TorsaLio.HxUtil.PropertiesCopy(this, obj);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
        #endregion
    }
}

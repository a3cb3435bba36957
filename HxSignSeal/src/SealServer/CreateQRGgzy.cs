/*
 * Defines the request bodies sent as JSON for QR code and seal calls: CreateQRGgzy wraps a Head
 * with a Params, and Params in turn carries a Qrinfo that holds one CertObject and a list of
 * Signatureobjects. Each type serializes itself with Newtonsoft.Json, which writes public fields
 * and properties but not the private backing fields. The JSON keys are therefore the lowercase
 * property names plus the public field names head, params, qrinfo, certObject and
 * signatureobjects. Qrinfo and CertObject can also be filled back from JSON, returning 0 on
 * success and -1 on any exception.
 */
using System.Collections.Generic;
using TorsaLio;

namespace SealServer
{
    public class CreateQRGgzy : IParamInJson
    {
        /// <summary>
        /// Both members start as empty objects, so ToJsonString emits nested objects rather than
        /// null even when nothing has been set.
        /// </summary>
        public Head head = new Head();
        public Params @params = new Params();
        public string ToJsonString() { return Newtonsoft.Json.JsonConvert.SerializeObject(this); }
    }

    public class Qrinfo : IParamInJson
    {
        private string Qrcodetype;
        private string Platformcode;
        private string Timestamp;
        //二维码类型
        public string qrcodetype { get { return this.Qrcodetype; } set { this.Qrcodetype = value; } }
        //二维码展示平台编码
        public string platformcode { get { return this.Platformcode; } set { this.Platformcode = value; } }
        //二维码时间戳
        public string timestamp { get { return this.Timestamp; } set { this.Timestamp = value; } }
        public CertObject certObject = new CertObject();
        public List<Signatureobjects> signatureobjects = new List<Signatureobjects>();
        public string ToJsonString() { return Newtonsoft.Json.JsonConvert.SerializeObject(this); }
        /// <summary>
        /// Deserializes into a temporary Qrinfo, copies it into this instance through
        /// HxUtil.PropertiesCopy, then assigns the two public fields separately. For the input
        /// "null" the deserializer yields null; if nothing earlier throws, reading
        /// tQrinfo.certObject does, so the result is -1.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                Qrinfo tQrinfo = (Qrinfo)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(Qrinfo));
                HxUtil.PropertiesCopy(this, tQrinfo);
                // These are public fields rather than properties, so they are assigned here
                // directly, and this instance then shares the deserialized objects.
                this.certObject = tQrinfo.certObject;
                this.signatureobjects = tQrinfo.signatureobjects;
                return 0;
            }
            catch
            {
                // The bare catch swallows every exception type, so callers get only -1 with no
                // detail; when deserialization itself fails, this instance is left unchanged.
                return -1;
            }
        }
    }

    public class CertObject : IParamInJson,IParamOutJson
    {
        private string Devicenum;
        private string Dognum;
        private string Signaturecert;
        private string Signcert;
        private string Decryptcert;
        //设备编号
        public string devicenum { get { return this.Devicenum; } set { this.Devicenum = value; } }
        //dongle主题标识
        public string dognum { get { return this.Dognum; } set { this.Dognum = value; } }
        //签名证书
        public string signaturecert { get { return this.Signaturecert; } set { this.Signaturecert = value; } }
        //签名证书HASH
        public string signcert { get { return this.Signcert; } set { this.Signcert = value; } }
        //加密证书
        public string decryptcert { get { return this.Decryptcert; } set { this.Decryptcert = value; } }
        public string ToJsonString() { return Newtonsoft.Json.JsonConvert.SerializeObject(this); }
        /// <summary>
        /// Follows the same pattern as Qrinfo.FromJsonString, but there are no public fields to
        /// carry over, so HxUtil.PropertiesCopy alone moves the data in.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                CertObject tCertObject = (CertObject)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(CertObject));
                HxUtil.PropertiesCopy(this, tCertObject);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    public class Signatureobjects : IParamInJson
    {
        private string Oid;
        private string Org;
        private string Signed;
        private string Desc;
        //本次签名对象唯一代码
        public string oid { get { return this.Oid; } set { this.Oid = value; } }
        //原始pdf文件（的）HASH
        public string org { get { return this.Org; } set { this.Org = value; } }
        //本次签名(的)HASH
        public string signed { get { return this.Signed; } set { this.Signed = value; } }
        //签名位置描述
        public string desc { get { return this.Desc; } set { this.Desc = value; } }
        public string ToJsonString() { return Newtonsoft.Json.JsonConvert.SerializeObject(this); }
    }

    public class Head:IParamInJson
    {
        private string Token;
        private string Platformcode;
        private string timestamp;
        private string Reqid;
        public string token { get { return this.Token; } set { this.Token = value; } }
        public string platformcode { get { return this.Platformcode; } set { this.Platformcode = value; } }
        /// <summary>
        /// Unlike its sibling properties, this one is capitalized, so it serializes under the key
        /// "Timestamp".
        /// </summary>
        public string Timestamp { get { return timestamp; } set { timestamp = value; } }
        public Head() { }
        //请求流水号 10位数字字母，前缀0-9，a-z，A-Z，同一平台编码下唯一
        public string reqid { get { return this.Reqid; } set { this.Reqid = value; } }
        public string ToJsonString() { return Newtonsoft.Json.JsonConvert.SerializeObject(this); }
    }

    public class Params: IParamInJson
    {
        private string Dognum;
        private string Qrcodeid;
        //加密狗主题序列号
        public string dognum { get { return this.Dognum; } set { this.Dognum = value; } }
        //二维码唯一编号
        public string qrcodeid { get { return this.Qrcodeid; } set { this.Qrcodeid = value; } }
        public string ToJsonString() { return Newtonsoft.Json.JsonConvert.SerializeObject(this); }
        /// <summary>
        /// Public field, so it serializes as the nested key "qrinfo" inside params, next to dognum
        /// and qrcodeid.
        /// </summary>
        public Qrinfo qrinfo = new Qrinfo();
    }
}

/*
 * Message types for a JSON seal service. Requests carry appid, time and hashdata beside fields for
 * each call, such as a seal id, QR signing data, a uuid or signatures to verify; replies carry
 * status or rslt with errorcode and errormsg and a nested data object. Every class serializes
 * itself with Json.NET, so its public property and field names are the wire keys. Replies are
 * parsed either in place, where FromJsonString returns 0 or -1, or through static FromJsonString
 * methods that return a new object and fall back to an empty one. The uuid field in the QR reply,
 * the by-uuid request and the verify request lets one call's result feed the next.
 */
using TorsaLio;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Management;

namespace SealServer
{
    /// <summary>
    /// Holds the seal image inside GetSeSeal.data. Json.NET writes both the public field and the
    /// public property, so serialized text carries the same value under sealData and under
    /// SealData.
    /// </summary>
    public class seSeal_data
    {
        public string sealData;
        /// <summary>
        /// 印章图像Base64编码
        /// </summary>
        public string SealData
        {
            get { return sealData; }
            set { sealData = value; }
        }
    }

    /// <summary>
    /// Seal lookup request. The backing fields are private, so only the lowercase public properties
    /// become JSON keys.
    /// </summary>
    public class GetSeSealIn : IParamInJson
    {
        private string Appid;
        private string Time;
        private string Hashdata;
        private string Sealid;
        private string SignCert;

        /// <summary>
        /// 开发者在印控平台申请的唯一标识 （与secret 配对，使用secret 加密串提交，保障安全）
        /// </summary>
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

        /// <summary>
        /// 请求密文
        /// </summary>
        public string hashdata
        {
            get { return Hashdata; }
            set { Hashdata = value; }
        }

        /// <summary>
        /// String（64）	印章ID	Y	16进制
        /// </summary>
        public string sealId
        {
            get { return Sealid; }
            set { Sealid = value; }
        }
        /// <summary>
        /// 文件签名证书
        /// </summary>
        public string signCert
        {
            get { return SignCert; }
            set { SignCert = value; }
        }

        /// <summary>
        /// For a fresh object filled with values, the output looks like
        /// {"appid":..,"time":..,"hashdata":..,"sealId":..,"signCert":..}; any property left unset
        /// is written as null.
        /// </summary>
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns 0 once parsing and HxUtil.PropertiesCopy finish, and -1 on any exception, such
        /// as null or malformed json. The exception itself is swallowed, so the caller only sees
        /// the code.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                GetTripCertSealParamIn Obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetTripCertSealParamIn)) as GetTripCertSealParamIn;
                HxUtil.PropertiesCopy(this, Obj);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// Reply to the seal lookup. Each status value is a public lowercase field with a capitalised
    /// property over it, and the seal image sits one level down in data.
    /// </summary>
    public class GetSeSeal : IParamOutJson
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
            set { errorcode =  value; }
        }
        public string errormsg;
        
        public string Errormsg
        {
            get { return errormsg; }
            set { errormsg = value; }
        }

        public seSeal_data data { get; set; }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Parses into a separate GetSeSeal and passes it to HxUtil.PropertiesCopy with this
        /// instance; 0 means both steps finished, and -1 means an exception was swallowed.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                GetSeSeal Obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetSeSeal)) as GetSeSeal;
                HxUtil.PropertiesCopy(this, Obj);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// QR signing request holding a single Reqdata. Because it derives from SignQuararelParam, a
    /// variable typed as the base runs the base's FromJsonString, while
    /// GetCreateqrcode.FromJsonString runs this class's static method.
    /// </summary>
    public class GetCreateqrcode:SignQuararelParam
    {
        private string Appid;
        private string Secret;
        private string Time;
        private string Hashdata;
        private string Type;        
        private Reqdata ReqData;
        private string CertSn;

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

        public string hashdata
        {
            get { return Hashdata; }
            set { Hashdata = value; }
        }

        public string type
        {
            get { return Type; }
            set { Type = value; }
        }
        /// <summary>
        /// Serialized as a nested object, e.g. "reqData":{"hashData":..,"toBeSign":..}, or as null
        /// if never set.
        /// </summary>
        public Reqdata reqData
        {
            get { return ReqData; }
            set { ReqData = value; }
        }
        public string certSn
        {
            get { return CertSn; }
            set { CertSn = value; }
        }
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Builds a new request from text. On any exception it returns an empty instance with every
        /// member null, so a parse failure only shows up as null fields. The JSON text null yields
        /// a null reference, not an empty object.
        /// </summary>
        public static GetCreateqrcode FromJsonString(string json)
        {
            try
            {
                GetCreateqrcode qrcode = (GetCreateqrcode)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetCreateqrcode));
                return qrcode;
            }
            catch
            {
                return new GetCreateqrcode();
            }
        }
    }

    /// <summary>
    /// The hashData and toBeSign pair carried by GetCreateqrcode.
    /// </summary>
    public class Reqdata
    {
        private string HashData;
        private string ToBeSign;

        public string hashData
        {
            get { return HashData; }
            set { HashData = value; }
        }
        public string toBeSign
        {
            get { return ToBeSign; }
            set { ToBeSign = value; }
        }
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Same contract as the other static parsers: a new object on success, an empty one on
        /// exception, and null for the JSON text null.
        /// </summary>
        public static Reqdata FromJsonString(string json)
        {
            try
            {
                Reqdata Qrcode = (Reqdata)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(Reqdata));
                return Qrcode;
            }
            catch
            {
                return new Reqdata();
            }
        }
    }
    /// <summary>
    /// Batch form of GetCreateqrcode, carrying a list of ReqdataA entries in place of one Reqdata.
    /// </summary>
    public class GetCreateqrcodeA : SignQuararelParam
    {
        private string Appid;
        private string Secret;
        private string Time;
        private string Hashdata;
        private string Type;
        /// <summary>
        /// Starts as an empty list, so a fresh request serializes as "reqData":[] and items can be
        /// added without a null check.
        /// </summary>
        public System.Collections.Generic.List<ReqdataA> reqData = new System.Collections.Generic.List<ReqdataA>();
        private string CertSn;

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

        public string hashdata
        {
            get { return Hashdata; }
            set { Hashdata = value; }
        }

        public string type
        {
            get { return Type; }
            set { Type = value; }
        }
        
        public string certSn
        {
            get { return CertSn; }
            set { CertSn = value; }
        }
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Returns a new GetCreateqrcodeA on success; on exception it returns an empty instance
        /// whose reqData list is empty, not null.
        /// </summary>
        public static GetCreateqrcodeA FromJsonString(string json)
        {
            try
            {
                GetCreateqrcodeA qrcode = (GetCreateqrcodeA)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetCreateqrcodeA));
                return qrcode;
            }
            catch
            {
                return new GetCreateqrcodeA();
            }
        }
    }

    /// <summary>
    /// List entry for GetCreateqrcodeA; it adds uniqueId to the hashData and toBeSign pair.
    /// </summary>
    public class ReqdataA
    {
        private string HashData;
        private string ToBeSign;
        private string UniqueId;

        public string hashData
        {
            get { return HashData; }
            set { HashData = value; }
        }
        public string toBeSign
        {
            get { return ToBeSign; }
            set { ToBeSign = value; }
        }

        public string uniqueId
        {
            get { return UniqueId; }
            set { UniqueId = value; }
        }
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Returns an empty ReqdataA on any exception, so one entry's failure cannot be told apart
        /// from an entry with no values.
        /// </summary>
        public static ReqdataA FromJsonString(string json)
        {
            try
            {
                ReqdataA Qrcode = (ReqdataA)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(ReqdataA));
                return Qrcode;
            }
            catch
            {
                return new ReqdataA();
            }
        }
    }
    /// <summary>
    /// Reply to a QR signing request. Every value, timeout included, stays a string, and nothing
    /// here parses or checks it.
    /// </summary>
    public class GetQrcodeParamOutA : IParamOutJson
    {
        private string Rslt;
        private string Errorcode;
        private string Errormsg;
        private string Picdata;
        private string Uuid;
        private string Timeout;
        public string rslt
        {
            get { return Rslt; }
            set { Rslt = value; }
        }

        public string errorcode
        {
            get { return Errorcode; }
            set { Errorcode = value; }
        }

        public string errormsg
        {
            get { return Errormsg; }
            set { Errormsg = value; }
        }

        public string picdata
        {
            get { return Picdata; }
            set { Picdata = value; }
        }

        public string uuid
        {
            get { return Uuid; }
            set { Uuid = value; }
        }

        public string timeout
        {
            get { return Timeout; }
            set { Timeout = value; }
        }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns 0 after parsing and HxUtil.PropertiesCopy, and -1 if either throws; the
        /// exception is not kept.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                GetQrcodeParamOut Obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetQrcodeParamOut)) as GetQrcodeParamOut;
                HxUtil.PropertiesCopy(this, Obj);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// Request that fetches the signing outcome for a uuid, together with certSN and the usual
    /// appid, secret, time and hashdata.
    /// </summary>
    public class GetdatabyuuidIn:SignQuararelParam
    {
        private string Appid;
        private string Secret;
        private string Time;
        private string Hashdata;
        private string Uuid;
        private string CertSN;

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
        
        public string hashdata
        {
            get { return Hashdata; }
            set { Hashdata = value; }
        }

        public string uuid
        {
            get { return Uuid; }
            set { Uuid = value; }
        }
        public string certSN
        {
            get { return CertSN; }
            set { CertSN = value; }
        }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Returns an empty GetdatabyuuidIn when parsing throws, and null for the JSON text null.
        /// </summary>
        public static GetdatabyuuidIn FromJsonString(string json)
        {
            try
            {
                GetdatabyuuidIn Qrcode = (GetdatabyuuidIn)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetdatabyuuidIn));
                return Qrcode;
            }
            catch
            {
                return new GetdatabyuuidIn();
            }
        }

    }

    /// <summary>
    /// Reply to the by-uuid request. Parsing fills a three-level tree: this object, its Data and
    /// that Data's Certdata.
    /// </summary>
    public class GetdatabyuuidOut : IParamOutJson
    {
        private string Rslt;
        private string Errorcode;
        private string Errormsg;
        private Data Data;
        public string rslt
        {
            get { return Rslt; }
            set { Rslt = value; }
        }

        public string errorcode
        {
            get { return Errorcode; }
            set { Errorcode = value; }
        }

        public string errormsg
        {
            get { return Errormsg; }
            set { Errormsg = value; }
        }

        public Data data
        {
            get { return Data; }
            set { Data = value; }
        }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// On success, the nested data object, including certdata, reaches this instance through
        /// HxUtil.PropertiesCopy; any exception gives -1.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                GetdatabyuuidOut Obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetdatabyuuidOut)) as GetdatabyuuidOut;
                HxUtil.PropertiesCopy(this, Obj);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// Signing result held in GetdatabyuuidOut.data. A reply without a certdata key leaves certdata
    /// null, so readers must check it before going further down.
    /// </summary>
    public class Data
    {
        private string Uuid;
        private string Signdata;
        private string ToBeSigndata;
        private string Cert;
        private string Keydata;
        private Certdata Certdata;
        public string uuid
        {
            get { return Uuid; }
            set { Uuid = value; }
        }
        public string signdata
        {
            get { return Signdata; }
            set { Signdata = value; }
        }
        public string toBeSigndata
        {
            get { return ToBeSigndata; }
            set { ToBeSigndata = value; }
        }

        public string cert
        {
            get { return Cert; }
            set { Cert = value; }
        }

        public string keydata
        {
            get { return Keydata; }
            set { Keydata = value; }
        }
        public Certdata certdata
        {
            get { return Certdata; }
            set { Certdata = value; }
        }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Static parse with the same fallback: an empty Data on exception, whose certdata is then
        /// null as well.
        /// </summary>
        public static Data FromJsonString(string json)
        {
            try
            {
                Data Qrcode = (Data)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(Data));
                return Qrcode;
            }
            catch
            {
                return new Data();
            }
        }
    }

    /// <summary>
    /// Certificate details nested in Data. All ten values, the start and end dates included, stay
    /// strings, so no date parsing or format check happens here.
    /// </summary>
    public class Certdata
    {
        private string GivenName;
        private string CommonName;
        private string SerialNumber;
        private string IssuerCn;
        private string StartDate;
        private string FinalDate;
        private string Uniscid;
        private string Zch;
        private string Corpid;
        private string Ou;
        public string givenName
        {
            get { return GivenName; }
            set { GivenName = value; }
        }
        public string commonName
        {
            get { return CommonName; }
            set { CommonName = value; }
        }
        public string serialNumber
        {
            get { return SerialNumber; }
            set { SerialNumber = value; }
        }

        public string issuerCn
        {
            get { return IssuerCn; }
            set { IssuerCn = value; }
        }

        public string startDate
        {
            get { return StartDate; }
            set { StartDate = value; }
        }
        public string finalDate
        {
            get { return FinalDate; }
            set { FinalDate = value; }
        }

        public string uniscid
        {
            get { return Uniscid; }
            set { Uniscid = value; }
        }
        public string zch
        {
            get { return Zch; }
            set { Zch = value; }
        }
        public string corpid
        {
            get { return Corpid; }
            set { Corpid = value; }
        }

        public string ou
        {
            get { return Ou; }
            set { Ou = value; }
        }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        public static Certdata FromJsonString(string json)
        {
            try
            {
                Certdata Qrcode = (Certdata)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(Certdata));
                return Qrcode;
            }
            catch
            {
                return new Certdata();
            }
        }
    }

    /// <summary>
    /// Base for the QR, by-uuid, verify and signing-judgment requests. SerializeObject(this) uses
    /// the runtime type, so calling this ToJsonString on a derived object still writes all of the
    /// derived object's public members.
    /// </summary>
    public class SignQuararelParam
    {
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Always parses into GetSignjudgmentOut, whatever the runtime type of this is; on any
        /// exception it returns a new, empty GetSignjudgmentOut.
        /// </summary>
        public GetSignjudgmentOut FromJsonString(string json)
        {
            try
            {
                GetSignjudgmentOut Qrcode = (GetSignjudgmentOut)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetSignjudgmentOut));
                return Qrcode;
            }
            catch
            {
                return new GetSignjudgmentOut();
            }
        }
    }

    /// <summary>
    /// Verify request that combines a uuid, the returned cert and signdata, and certSN with appid,
    /// secret, time and hashdata; all eight properties are written as JSON keys.
    /// </summary>
    public class InfoVerifyIn : SignQuararelParam
    {
        private string Appid;
        private string Secret;
        private string Time;
        private string Hashdata;
        private string Uuid;
        private string Cert;
        private string Signdata;
        private string CertSN;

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
        public string hashdata
        {
            get { return Hashdata; }
            set { Hashdata = value; }
        }
        public string uuid
        {
            get { return Uuid; }
            set { Uuid = value; }
        }
        public string cert
        {
            get { return Cert; }
            set { Cert = value; }
        }
        public string signdata
        {
            get { return Signdata; }
            set { Signdata = value; }
        }
        public string certSN
        {
            get { return CertSN; }
            set { CertSN = value; }
        }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Returns an empty InfoVerifyIn when parsing throws, so a caller that needs to know about
        /// a failure has to look for null members.
        /// </summary>
        public static InfoVerifyIn FromJsonString(string json)
        {
            try
            {
                InfoVerifyIn Qrcode = (InfoVerifyIn)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(InfoVerifyIn));
                return Qrcode;
            }
            catch
            {
                return new InfoVerifyIn();
            }

        }
    }

    /// <summary>
    /// Verify reply with only rslt, errorcode and errormsg as strings; no value is read as a number
    /// or flag here.
    /// </summary>
    public class InfoVerifyOut : IParamOutJson
    {
        private string Rslt;
        private string Errorcode;
        private string Errormsg;
        public string rslt
        {
            get { return Rslt; }
            set { Rslt = value; }
        }

        public string errorcode
        {
            get { return Errorcode; }
            set { Errorcode = value; }
        }

        public string errormsg
        {
            get { return Errormsg; }
            set { Errormsg = value; }
        }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns 0 after parsing and the HxUtil.PropertiesCopy call, and -1 on any exception,
        /// with the exception dropped.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                InfoVerifyOut Obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(InfoVerifyOut)) as InfoVerifyOut;
                HxUtil.PropertiesCopy(this, Obj);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }
    /// <summary>
    /// One signature to verify, given by name and by its sesSignatureHex string. Both verify
    /// requests below carry lists of these.
    /// </summary>
    public class sesSignatureInfoDtosIn
    {
        private string SignatureName;
        private string SesSignatureHex;
        public string signatureName { get { return SignatureName; } set { SignatureName = value; } }
        public string sesSignatureHex { get { return SesSignatureHex; } set { SesSignatureHex = value; } }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// Signature verify request. sesSignatureInfoDtos has no initializer, so it serializes as null
    /// until a list is assigned.
    /// </summary>
    public class verifySesSignatureIn:IParamInJson
    {
        private string Appid;
        private string Time;
        private string Hashdata;
        public List<sesSignatureInfoDtosIn> sesSignatureInfoDtos { get; set; }
        public string appid { get { return Appid; } set { Appid = value; } }
        public string time { get { return Time; } set { Time = value; } }
        public string hashdata
        {
            get { return Hashdata; }
            set { Hashdata = value; }
        }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        public static verifySesSignatureIn FromJsonString(string json)
        {
            try
            {
                verifySesSignatureIn Qrcode = (verifySesSignatureIn)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(verifySesSignatureIn));
                return Qrcode;
            }
            catch
            {
                return new verifySesSignatureIn();
            }
        }
    }

    public class verifySesSignatureOut : IParamOutJson
    {
        public string signatureName { get; set; }
        public string success { get; set; }
        public string message { get; set; }
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        public int FromJsonString(string json)
        {
            try
            {
                verifySesSignatureOut Obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(verifySesSignatureOut)) as verifySesSignatureOut;
                HxUtil.PropertiesCopy(this, Obj);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// File verify request, with the same shape and the same null-list default as
    /// verifySesSignatureIn.
    /// </summary>
    public class verifySesFileIn:IParamInJson
    {
        private string Appid;
        private string Time;
        private string Hashdata;
        public List<sesSignatureInfoDtosIn> sesSignatureInfoDtos { get; set; }
        public string appid { get { return Appid; } set { Appid = value; } }
        public string time { get { return Time; } set { Time = value; } }
        public string hashdata
        {
            get { return Hashdata; }
            set { Hashdata = value; }
        }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        public static verifySesFileIn FromJsonString(string json)
        {
            try
            {
                verifySesFileIn Qrcode = (verifySesFileIn)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(verifySesFileIn));
                return Qrcode;
            }
            catch
            {
                return new verifySesFileIn();
            }
        }
    }

    /// <summary>
    /// Result for one signature, built by verifySesFileOut.FromJsonString; all three values are
    /// taken as strings.
    /// </summary>
    public class sesSignatureVerifyDtos
    {
        public string signatureName { get; set; }
        public string code { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// File verify reply. Unlike the other replies, it is read field by field from a JObject,
    /// because the results sit two levels down, under data.sesSignatureVerifyDtos.
    /// </summary>
    public class verifySesFileOut : IParamOutJson
    {
        public bool success;
        public bool Success
        {
            get { return success; }
            set { success = value; }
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
        /// <summary>
        /// Stays null until FromJsonString succeeds, which then always gives a list, possibly an
        /// empty one.
        /// </summary>
        public List<sesSignatureVerifyDtos> data { get; set; }
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Expects the server's nested form, not this class's own ToJsonString output. For example,
        /// {"success":false,"errorCode":"1","errorMsg":"x","data":{"sesSignatureVerifyDtos":[{"code":"0","message":"ok","signatureName":"S1"}]}}
        /// logs the raw text, gives success false, and leaves one entry named S1 in data, with a
        /// return value of 0.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                // All values are collected here first; this instance is not touched until the
                // final copy, so a throw at any step leaves it as it was.
                verifySesFileOut SesObj = new verifySesFileOut();
                //定义签名对象

                JObject obj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(json);

                // A missing data object or a missing array key throws here, so the method returns
                // -1 even when success and errorCode are present.
                string str2 = obj["data"]["sesSignatureVerifyDtos"].ToString();


                // If sesSignatureVerifyDtos holds anything other than an array, this cast throws
                // and the method returns -1.
                JArray array2 = (JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(str2);

                // The explicit bool conversion throws when the success key is missing or cannot be
                // read as a boolean.
                SesObj.success = (bool)obj["success"];
                // The keys here are errorCode and errorMsg in camel case. A missing key throws,
                // while a JSON null value turns into an empty string.
                SesObj.errorcode = obj["errorCode"].ToString();
                SesObj.Errormsg = obj["errorMsg"].ToString();
                // A failed verification is only logged, with the full response. Parsing goes on,
                // so the method still returns 0 and the caller must check success.
                if(SesObj.success==false)
                {
                    HxPdfSign.WriteLogFile("调用接口验章fail" +json, true);
                }
                SesObj.data = new List<sesSignatureVerifyDtos>();
                for (int i = 0; i < array2.Count; i++)
                {
                    // Each element is parsed again as an object. One entry without code, message
                    // or signatureName throws and discards every entry already built.
                    JObject ob = JObject.Parse(array2[i].ToString());
                    sesSignatureVerifyDtos Des = new sesSignatureVerifyDtos();
                    Des.code = ob["code"].ToString();
                    Des.message = ob["message"].ToString();
                    Des.signatureName = ob["signatureName"].ToString();
                    SesObj.data.Add(Des);
                }

                // This copy is the only step that changes this instance.
                HxUtil.PropertiesCopy(this, SesObj);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    //获取剩余量查询
    public class free_data
    {
        /// <summary>
        /// Remaining free signing count, kept as a string and never converted to a number here.
        /// </summary>
        public string free;
        /// <summary>
        /// 剩余免费签数量
        /// </summary>
        public string Free
        {
            get { return free; }
            set { free = value; }
        }
    }

    /// <summary>
    /// Quota query request that sends cnName with appid, time and hashdata.
    /// </summary>
    public class GetUserStatueIn: IParamInJson
    {
        private string Appid;
        private string Time;
        private string Hashdata;
        private string CnName;
        /// <summary>
        /// 开发者在印控平台申请的唯一标识 （与secret 配对，使用secret 加密串提交，保障安全）
        /// </summary>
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

        /// <summary>
        /// 请求密文
        /// </summary>
        public string hashdata
        {
            get { return Hashdata; }
            set { Hashdata = value; }
        }

        /// <summary>
        /// String（64）	证书CN	Y	16进制
        /// </summary>
        public string cnName
        {
            get { return CnName; }
            set { CnName = value; }
        }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Parses into a separate GetUserStatueIn and then calls HxUtil.PropertiesCopy; the result
        /// is 0 on completion and -1 on any exception.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                GetUserStatueIn Obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetUserStatueIn)) as GetUserStatueIn;
                HxUtil.PropertiesCopy(this, Obj);
                return 0;
            }
            catch
            {
                return -1;
            }
        }

    }

    /// <summary>
    /// Quota reply with the same status, errorcode and errormsg layout as GetSeSeal, but data holds
    /// free_data.
    /// </summary>
    public class GetUserStatue : IParamOutJson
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
            set { errorcode =  value; }
        }
        public string errormsg;
        
        public string Errormsg
        {
            get { return errormsg; }
            set { errormsg = value; }
        }

        public free_data data { get; set; }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns 0 after parsing and copying through HxUtil.PropertiesCopy, and -1 if any step
        /// throws.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                GetUserStatue Obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetUserStatue)) as GetUserStatue;
                HxUtil.PropertiesCopy(this, Obj);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// Signing-judgment request with only sealId, certSn, docName and macAddress. It has no appid,
    /// time or hashdata, unlike the other requests.
    /// </summary>
    public class GetSignjudgmentIn : SignQuararelParam
    {
        private string SealId;
        private string CertSn;
        private string DocName;
        private string MacAddress;
        public string sealId
        {
            get { return SealId; }
            set { SealId = value; }
        }
        public string certSn
        {
            get { return CertSn; }
            set { CertSn = value; }
        }

        public string docName
        {
            get { return DocName; }
            set { DocName = value; }
        }
        public string macAddress
        {
            get { return MacAddress; }
            set { MacAddress = value; }
        }
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Has the same signature and behaviour as the base method it hides: it parses a
        /// GetSignjudgmentOut reply and falls back to an empty one on exception.
        /// </summary>
        public GetSignjudgmentOut FromJsonString(string json)
        {
            try
            {
                GetSignjudgmentOut qrcode = (GetSignjudgmentOut)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetSignjudgmentOut));
                return qrcode;
            }
            catch
            {
                return new GetSignjudgmentOut();
            }
        }
    }

    /// <summary>
    /// Request that sends sealId, docName, macAddress and cnName together with appid, time and
    /// hashdata.
    /// </summary>
    public class UploadFreeSignIn: IParamInJson
    {
        private string Appid;
        private string Time;
        private string Hashdata;
        private string SealId;
        private string DocName;
        private string MacAddress;
        private string CnName;

        /// <summary>
        /// 开发者在印控平台申请的唯一标识 （与secret 配对，使用secret 加密串提交，保障安全）
        /// </summary>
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

        /// <summary>
        /// String（64）	印章ID	Y	16进制
        /// </summary>
        public string sealId
        {
            get { return SealId; }
            set { SealId = value; }
        }

        public string docName
        {
            get { return DocName; }
            set { DocName = value; }
        }
        public string macAddress
        {
            get { return MacAddress; }
            set { MacAddress = value; }
        }
        public string cnName
        {
            get { return CnName; }
            set { CnName = value; }
        }

        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Parses the text into a fresh UploadFreeSignIn before HxUtil.PropertiesCopy; malformed or
        /// null json gives -1.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                UploadFreeSignIn Obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(UploadFreeSignIn)) as UploadFreeSignIn;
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

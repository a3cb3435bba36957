/*
 * Carries the parameters of one cloud PDF signing request as plain get/set properties, with a
 * nested PosBean for the seal position, and converts them to and from JSON with Newtonsoft.Json
 * default settings. Nothing here validates or fills in values, so every property holds exactly
 * what a caller or the parsed text supplied, and checks belong to the code that consumes it.
 */
using System;
using Newtonsoft.Json;

namespace TorsaLio
{
    /// <summary>
    /// 云签章传输参数
    /// </summary>
    public class CloudSignPdfParamIn
    {
        /// <summary>
        /// Each private field only backs the property after it; Json.NET writes and reads public
        /// properties, not these fields, so the JSON keys are the property names such as DstPdfFile
        /// and renaming a property changes the wire format.
        /// </summary>
        private String dstPdfFile;
        /// <summary>
        /// 签名后的PDF文件路径
        /// </summary>
        public String DstPdfFile
        {
            get { return dstPdfFile; }
            set { dstPdfFile = value; }
        }
        

        private string accountId;
        /// <summary>
        /// 客户端APP编号
        /// </summary>
        public string AccountId
        {
            get { return accountId; }
            set { accountId = value; }
        }

        private string appid;
        /// <summary>
        /// 用户名
        /// </summary>
        public string Appid
        {
            get { return appid; }
            set { appid = value; }
        }

        private string time;
        /// <summary>
        /// 时间戳
        /// </summary>
        public string Time
        {
            get { return time; }
            set { time = value; }
        }

        private string hashdata;
        /// <summary>
        /// 要签名的数据的HASH值
        /// </summary>
        public string Hashdata
        {
            get { return hashdata; }
            set { hashdata = value; }
        }

        private string cert;
        /// <summary>
        /// 签名证书
        /// </summary>
        public string Cert
        {
            get { return cert; }
            set { cert = value; }
        }

        /// <summary>
        /// The JSON key is strSignPost, taken from the property, not sSignPos; a text that uses
        /// sSignPos is skipped as an unknown key and the value stays null.
        /// </summary>
        private string sSignPos;
        /// <summary>
        /// 印章关键字
        /// </summary>
        public string strSignPost
        {
            get { return sSignPos; }
            set { sSignPos = value; }
        }

        private string btTBsign;
        /// <summary>
        /// 是否骑缝提示，1表示骑缝
        /// </summary>
        public string BtTBsign
        {
            get { return btTBsign; }
            set { btTBsign = value; }
        }

        private string signtime;
        /// <summary>
        /// 签名是否签时间戮，1表示签时间戮
        /// </summary>
        public string Signtime
        {
            get { return signtime; }
            set { signtime = value; }
        }

        private string modelPicName;
        /// <summary>
        /// 印章图片名
        /// </summary>
        public string ModelPicName
        {
            get { return modelPicName; }
            set { modelPicName = value; }
        }

        private int top;
        /// <summary>
        /// 印章高度
        /// </summary>
        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        private int left;
        /// <summary>
        /// 印章宽度
        /// </summary>
        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        private string signeVersion;
        /// <summary>
        /// 签章类型, 当前固定值“01”
        /// </summary>
        public string SigneVersion
        {
            get { return signeVersion; }
            set { signeVersion = value; }
        }

        private string password;
        /// <summary>
        /// 印章口令密码
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private string srcPdfFile;
        /// <summary>
        /// 待签名的PDF文件路径
        /// </summary>
        public string SrcPdfFile
        {
            get { return srcPdfFile; }
            set { srcPdfFile = value; }
        }

        /// <summary>
        /// Written as a nested object from PosBean's public properties; it is null when the key is
        /// absent or the parse failed, so check it before reading coordinates.
        /// </summary>
        private PosBean signPos;
        /// <summary>
        /// 骑缝签章的坐标信息
        /// </summary>
        public PosBean SignPos
        {
            get { return signPos; }
            set { signPos = value; }
        }

        /// <summary>
        /// SealId and SignType are ints: an absent key leaves 0, and a value that cannot be
        /// converted to int fails the whole parse, so FromJsonString returns an empty instance
        /// rather than a partly filled one.
        /// </summary>
        private int sealId;
        /// <summary>
        /// 印章ID
        /// </summary>
        public int SealId
        {
            get { return sealId; }
            set { sealId = value; }
        }

        private int signType;
        /// <summary>
        /// 类型,秘钥类型：“01”表示农信证书，“02”表示实体KEY，“03”表示实体UKEY
        /// </summary>
        public int SignType
        {
            get { return signType; }
            set { signType = value; }
        }

        /// <summary>
        /// 将类中的所有属性转换为Json字符串
        /// </summary>
        /// <returns></returns>
        public String ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// 从Json字符串转换为该类
        /// </summary>
        /// <param name="json">json字符串</param>
        /// <returns>类实例</returns>
        public static CloudSignPdfParamIn FromJsonString(String json)
        {
            try
            {
                // Keys match property names without regard to case when no exact match exists, and
                // unknown keys are ignored.
                return (CloudSignPdfParamIn)JsonConvert.DeserializeObject(json, typeof(CloudSignPdfParamIn));
            }
            catch
            {
                // Any failure, a null or malformed json included, yields a new instance with null
                // strings, zero ints and a null SignPos, so a bad input and an empty request
                // cannot be told apart by the return.
                return new CloudSignPdfParamIn();
            }
        }
    }
}

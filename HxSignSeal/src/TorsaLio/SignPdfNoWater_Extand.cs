/*
 * Defines the JSON data shapes used to place and describe PDF signatures. SignReasonExt carries
 * the reason text, extension info, Base64 seal and timestamp server; Qfdata describes how a
 * cross-page seal is cut; PosSingBen and PosBean give page coordinates, with PosBean adding the
 * seal type, cross-page data, percentage position and a fallback keyword; PageWith gives page
 * size. Each class wraps private fields in properties and serializes with Newtonsoft.Json, and its
 * static parser returns a default instance instead of throwing when the text cannot be parsed.
 */
using System;
using Newtonsoft.Json;

namespace TorsaLio
{
    /// <summary>
    /// Pdf签名原因
    /// </summary>
    public class SignReasonExt
    {
        /// <summary>
        /// JSON keys are Reason, PropertyInfo, ESealBase64 and Smtsa, taken from the properties;
        /// the strings are stored as given, with no Base64 or address check.
        /// </summary>
        private String reason;
        /// <summary>
        /// 签名原因
        /// </summary>
        public String Reason
        {
            get { return reason; }
            set { reason = value; }
        }

        private string propertyInfo;
        /// <summary>
        /// 扩展信息
        /// </summary>
        public string PropertyInfo
        {
            get { return propertyInfo; }
            set { propertyInfo = value; }
        }

        private string eSealBase64;
        /// <summary>
        /// 电子印章
        /// </summary>
        public string ESealBase64
        {
            get { return eSealBase64; }
            set { eSealBase64 = value; }
        }

        private string smtsa;
        /// <summary>
        /// 时间戳服务器地址
        /// </summary>
        public string Smtsa
        {
            get { return smtsa; }
            set { smtsa = value; }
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
        public static SignReasonExt FromJsonString(String json)
        {
            try
            {
                return (SignReasonExt)JsonConvert.DeserializeObject(json, typeof(SignReasonExt));
            }
            catch
            {
                // A failed parse, null input included, returns an instance with every property
                // null, so a missing reason and a bad input look the same.
                return new SignReasonExt();
            }
        }
    }


    /// <summary>
    /// 骑缝信息
    /// </summary>
    public class Qfdata
    {
        /// <summary>
        /// Capitalized fields back lowercase properties, so the JSON keys are blocksize, lastsize,
        /// sealid, pagebegin and pageend.
        /// </summary>
        private int Blocksize;
        /// <summary>
        /// 每页切割块宽度(点)，同白云端骑缝字段：blocksize
        /// </summary>
        public int blocksize
        {
            get { return Blocksize; }
            set { Blocksize = value; }
        }

        /// <summary>
        /// Sizes are ints with no range check; an absent key leaves 0.
        /// </summary>
        private int Lastsize;
        /// <summary>
        /// 最后一页切割大小(点)，同白云端骑缝字段：lastsize
        /// </summary>
        public int lastsize
        {
            get { return Lastsize; }
            set { Lastsize = value; }
        }

        private String Sealid;
        /// <summary>
        /// 印章ID（占位）
        /// </summary>
        public String sealid
        {
            get { return Sealid; }
            set { Sealid = value; }
        }

        private Int32 Pagebegin;
        /// <summary>
        /// 从第几页；整篇骑简章，为1；单个骑缝章，不小于1，同白云端骑缝字段：pagebegin
        /// </summary>
        public Int32 pagebegin
        {
            get { return Pagebegin; }
            set { Pagebegin = value; }
        }

        /// <summary>
        /// pageend is a non-nullable Int32, so an absent key gives 0, which counts as the last
        /// page, while an explicit JSON null cannot be stored and makes the whole parse fail.
        /// </summary>
        private Int32 Pageend;
        /// <summary>
        /// 印章结束页数(如果到最后一页填0或者为空)，同白云端骑缝字段：pageend
        /// </summary>
        public Int32 pageend
        {
            get { return Pageend; }
            set { Pageend = value; }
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
        public static Qfdata FromJsonString(String json)
        {
            try
            {
                return (Qfdata)JsonConvert.DeserializeObject(json, typeof(Qfdata));
            }
            catch
            {
                // On failure every int is 0 and sealid is null, so a pagebegin of 0 marks input
                // that could not be used.
                return new Qfdata();
            }
        }
    }

    /// <summary>
    /// PDF签名页面数、横坐标、纵坐标
    /// </summary>
    public class PosSingBen
    {
        /// <summary>
        /// PosSingBen's keys are page, x, y, pageWidth and iPageHeight; the height key keeps its i
        /// prefix while the width key does not.
        /// </summary>
        private Int32 Page;
        /// <summary>
        /// pdf签名页面数，传签章的位置接口返回
        /// </summary>
        public Int32 page
        {
            get { return Page; }
            set { Page = value; }
        }

        /// <summary>
        /// Coordinates are floats copied as given; nothing here converts units or checks them
        /// against the page size.
        /// </summary>
        private float X;
        /// <summary>
        /// pdf签名页面横坐标，传签章的位置接口返回
        /// </summary>
        public float x
        {
            get { return X; }
            set { X = value; }
        }

        private float Y;
        /// <summary>
        /// pdf签名页面纵坐标，传签章的位置接口返回
        /// </summary>
        public float y
        {
            get { return Y; }
            set { Y = value; }
        }


        private float PageWidth;
        /// <summary>
        /// pdf骑缝签章坐标接口返回的页面宽度
        /// </summary>
        public float pageWidth
        {
            get { return PageWidth; }
            set { PageWidth = value; }
        }


        private float PageHeight;
        /// <summary>
        /// pdf骑缝签章坐标接口返回的页面高度
        /// </summary>
        public float iPageHeight
        {
            get { return PageHeight; }
            set { PageHeight = value; }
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
        public static PosSingBen FromJsonString(String json)
        {
            try
            {
                return (PosSingBen)JsonConvert.DeserializeObject(json, typeof(PosSingBen));
            }
            catch
            {
                // A failed parse gives page 0 and zero coordinates.
                return new PosSingBen();
            }
        }
    }


    /// <summary>
    /// 印章位置
    /// </summary>
    public class PosBean
    {
        /// <summary>
        /// PosType签章类型 1：全文骑；2：指定页面骑；3：指定单页文件骑；4：关键字骑 5：透底章
        /// </summary>
        private int posType;

        /// <summary>
        /// PosType is a plain int; values outside the five listed are stored as they are, and 0 is
        /// what an absent key or a failed parse leaves.
        /// </summary>
        public int PosType
        {
            get { return posType; }
            set { posType = value; }
        }

        /// <summary>
        /// 骑缝数据
        /// </summary>
        public Qfdata qfdata
        {
            // Property and field are both named after the Qfdata type; the JSON key is qfdata and
            // the nested object is read with Qfdata's own properties, so a JSON null pageend
            // inside it fails the whole PosBean parse.
            get { return Qfdata; }
            set { Qfdata = value; }
        }
        private Qfdata Qfdata;

        private int posPage;
        /// <summary>
        /// 指定骑缝签署的页面数，从1开始算起；当PosType为2时有效
        /// </summary>
        public int PosPage
        {
            get { return posPage; }
            set { posPage = value; }
        }


        /// <summary>
        /// page, x, y and pageWidth use the same JSON keys as PosSingBen, so the same text fills
        /// those values in both types alike; PosBean has no page height.
        /// </summary>
        private Int32 Page;
        /// <summary>
        /// pdf签名页面数，传签章的位置接口返回
        /// </summary>
        public Int32 page
        {
            get { return Page; }
            set { Page = value; }
        }

        private float X;
        /// <summary>
        /// pdf签名页面横坐标，传签章的位置接口返回
        /// </summary>
        public float x
        {
            get { return X; }
            set { X = value; }
        }

        private float Y;
        /// <summary>
        /// pdf签名页面纵坐标，传签章的位置接口返回
        /// </summary>
        public float y
        {
            get { return Y; }
            set { Y = value; }
        }

        private float PageWidth;
        /// <summary>
        /// pdf骑缝签章坐标接口返回的页面宽度
        /// </summary>
        public float pageWidth
        {
            get { return PageWidth; }
            set { PageWidth = value; }
        }

        /// <summary>
        /// PosX and PosY are stored as given, with no range check.
        /// </summary>
        private float posX;
        /// <summary>
        /// pdf签署位置在指定页面的百分比位置，x轴
        /// </summary>
        public float PosX
        {
            get { return posX; }
            set { posX = value; }
        }

        private float posY;
        /// <summary>
        /// pdf签署位置在指定页面的百分比位置，y轴
        /// </summary>
        public float PosY
        {
            get { return posY; }
            set { posY = value; }
        }


        private String Sealid;
        /// <summary>
        /// 印章唯一ID
        /// </summary>
        public String sealid
        {
            get { return Sealid; }
            set { Sealid = value; }
        }

        private string key;
        /// <summary>
        /// 当指定关键字为签署位置时，key为不可用或不存在时的备用关键字
        /// </summary>
        public string Key
        {
            get { return key; }
            set { key = value; }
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
        public static PosBean FromJsonString(String json)
        {
            try
            {
                return (PosBean)JsonConvert.DeserializeObject(json, typeof(PosBean));
            }
            catch
            {
                // A failed parse returns PosType 0, which is none of the listed types, and a null
                // qfdata, so callers should check both before placing a seal.
                return new PosBean();
            }
        }
    }


    /// <summary>
    /// pdf页面
    /// </summary>
    public class PageWith
    {
        /// <summary>
        /// The JSON keys are iPageNo, iPageSize and iPageHeight, all taken from the property names.
        /// </summary>
        private Int32 PageNo;
        /// <summary>
        /// 获取首页的宽度
        /// </summary>
        public Int32 iPageNo
        {
            get { return PageNo; }
            set { PageNo = value; }
        }

        private float PageSize;
        /// <summary>
        /// 获取首页的宽度
        /// </summary>
        public float iPageSize
        {
            get { return PageSize; }
            set { PageSize = value; }
        }

        private float PageHeight;
        /// <summary>
        /// 第一页高度
        /// </summary>
        public float iPageHeight
        {
            get { return PageHeight; }
            set { PageHeight = value; }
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
        public static PageWith FromJsonString(String json)
        {
            try
            {
                return (PageWith)JsonConvert.DeserializeObject(json, typeof(PageWith));
            }
            catch
            {
                // On failure all three values are 0, so a zero width or height must be checked
                // before it is used as a divisor.
                return new PageWith();
            }
        }

    }
}

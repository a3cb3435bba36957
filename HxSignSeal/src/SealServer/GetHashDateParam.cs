/*
 * Defines the parameters for a signing request: file path, service URLs and credentials, signing
 * info, certificate type, a hidden flag, and a position that says where seals go. The position
 * holds single-page placements (data), page-range placements (continuousPage) and qfdata entries,
 * which have a page range, block sizes and a Y value. GetHashDateParam turns itself into JSON with
 * ToJsonString. Every class loads from JSON through FromJsonString, which returns 0 on success and
 * -1 on any exception. Nested objects and lists are replaced by the parsed instances, not merged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TorsaLio;

namespace SealServer
{
    public class GetHashDateParam : IParamOutJson
    {
        /// <summary>
        /// Starts as an empty position, so a freshly built instance serialises empty arrays instead
        /// of null.
        /// </summary>
        public position position = new position();
        private string appid;
        private string filepath;
        private string secret;
        private string serverurl;
        private string timeappid;
        private string timesecert;
        private string timesvrurl;
        private string signInfo;
        private string certType;
        private bool isHidden;

        public string Appid
        {
            get
            {
                return appid;
            }
            set
            {
                appid = value;
            }
        }
        public string Filepath
        {
            get
            {
                return filepath;
            }
            set
            {
                filepath = value;
            }
        }
        public string Secret
        {
            get
            {
                return secret;
            }
            set
            {
                secret = value;
            }
        }
        public string Serverurl
        {
            get
            {
                return serverurl;
            }
            set
            {
                serverurl = value;
            }
        }
        public string Timeappid
        {
            get
            {
                return timeappid;
            }
            set
            {
                timeappid = value;
            }
        }
        public string Timesecert
        {
            get
            {
                return timesecert;
            }
            set
            {
                timesecert = value;
            }
        }
        public string Timesvrurl
        {
            get
            {
                return timesvrurl;
            }
            set
            {
                timesvrurl = value;
            }
        }
        public string SignInfo
        {
            get
            {
                return this.signInfo;
            }
            set
            {
                this.signInfo = value;
            }
        }
        public string CertType
        {
            get
            {
                return this.certType;
            }
            set
            {
                this.certType = value;
            }
        }
        public bool IsHidden
        {
            get
            {
                return isHidden;
            }
            set
            {
                isHidden = value;
            }
        }

        /// <summary>
        /// Newtonsoft emits the public properties and the public position field under their exact
        /// names, such as "Timesecert" and "IsHidden". Renaming a property therefore changes the
        /// JSON key. Secret and Timesecert are included in the output.
        /// </summary>
        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public int FromJsonString(string json)
        {
            try
            {
                // If the JSON has no position key, the parsed object keeps its own initialised
                // empty position, and this.position is replaced by it. An explicit "position":
                // null sets it to null.
                GetHashDateParam obj = (GetHashDateParam)JsonConvert.DeserializeObject(json, typeof(GetHashDateParam));
                this.position = obj.position;
                HxUtil.PropertiesCopy<GetHashDateParam, GetHashDateParam>(this, obj);
                return 0;
            }
            catch (Exception)
            {
                // Any failure, including malformed JSON or a null string, is reported only as -1;
                // the exception is discarded.
                return -1;
            }
        }
    }
    /// <summary>
    /// One seal placed across a range of pages, from StartPage to EndPage, at float X and Y, with
    /// integer page and seal widths.
    /// </summary>
    public class continuousPage : IParamOutJson
    {
        private int endPage;
        private int pageWidth;
        private int sealWidth;
        private string sealid;
        private string sealtype;
        private int startPage;
        private float x;
        private float y;

        public int EndPage
        {
            get
            {
                return endPage;
            }
            set
            {
                endPage = value;
            }
        }
        public int PageWidth
        {
            get
            {
                return pageWidth;
            }
            set
            {
                pageWidth = value;
            }
        }
        public int SealWidth
        {
            get
            {
                return sealWidth;
            }
            set
            {
                sealWidth = value;
            }
        }
        public string Sealid
        {
            get
            {
                return sealid;
            }
            set
            {
                sealid = value;
            }
        }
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
        public int StartPage
        {
            get
            {
                return startPage;
            }
            set
            {
                startPage = value;
            }
        }
        public float X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
            }
        }
        public float Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }

        public int FromJsonString(string json)
        {
            try
            {
                // Only properties are copied by PropertiesCopy. This class has no public fields,
                // so nothing else needs to be assigned by hand.
                continuousPage obj = (continuousPage)JsonConvert.DeserializeObject(json, typeof(continuousPage));
                HxUtil.PropertiesCopy(this, obj);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
    /// <summary>
    /// One seal placed on a single Page at float X and Y. It has the same width and seal fields as
    /// continuousPage, but no page range.
    /// </summary>
    public class data : IParamOutJson
    {
        private int pageWidth;
        private int page;
        private int sealWidth;
        private string sealid;
        private string sealtype;
        private float x;
        private float y;

        public int PageWidth
        {
            get
            {
                return pageWidth;
            }
            set
            {
                pageWidth = value;
            }
        }
        public int Page
        {
            get
            {
                return page;
            }
            set
            {
                page = value;
            }
        }
        public int SealWidth
        {
            get
            {
                return sealWidth;
            }
            set
            {
                sealWidth = value;
            }
        }
        public string Sealid
        {
            get
            {
                return sealid;
            }
            set
            {
                sealid = value;
            }
        }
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
        public float X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
            }
        }
        public float Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }

        public int FromJsonString(string json)
        {
            try
            {
                data obj = (data)JsonConvert.DeserializeObject(json, typeof(data));
                HxUtil.PropertiesCopy(this, obj);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
    /// <summary>
    /// Unlike the other placement types, this one has an integer Y and no X. Besides the page range
    /// it stores Blocksize and Lastsize.
    /// </summary>
    public class qfdata : IParamOutJson
    {
        private int pageend;
        private int sealWidth;
        private string sealid;
        private int pagebegin;
        private int blocksize;
        private int lastsize;
        private int y;

        public int Pageend
        {
            get
            {
                return pageend;
            }
            set
            {
                pageend = value;
            }
        }
        public int SealWidth
        {
            get
            {
                return sealWidth;
            }
            set
            {
                sealWidth = value;
            }
        }
        public string Sealid
        {
            get
            {
                return sealid;
            }
            set
            {
                sealid = value;
            }
        }
        public int Pagebegin
        {
            get
            {
                return pagebegin;
            }
            set
            {
                pagebegin = value;
            }
        }
        public int Blocksize
        {
            get
            {
                return blocksize;
            }
            set
            {
                blocksize = value;
            }
        }
        public int Lastsize
        {
            get
            {
                return lastsize;
            }
            set
            {
                lastsize = value;
            }
        }
        public int Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }

        public int FromJsonString(string json)
        {
            try
            {
                qfdata obj = (qfdata)JsonConvert.DeserializeObject(json, typeof(qfdata));
                HxUtil.PropertiesCopy(this, obj);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
    /// <summary>
    /// Groups the three kinds of placement. Each list starts empty, so a request with no placements
    /// serialises as three empty arrays.
    /// </summary>
    public class position : IParamOutJson
    {
        public List<qfdata> qfdata = new List<qfdata>();//骑缝章
        public List<data> data = new List<data>();
        public List<continuousPage> continuousPage = new List<continuousPage>();

        public int FromJsonString(string json)
        {
            try
            {
                // Each list reference is replaced. A list key missing from the JSON leaves the
                // parsed object's empty initialiser, so that list becomes empty here.
                position obj = (position)JsonConvert.DeserializeObject(json, typeof(position));
                this.qfdata = obj.qfdata;
                this.data = obj.data;
                this.continuousPage = obj.continuousPage;
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}

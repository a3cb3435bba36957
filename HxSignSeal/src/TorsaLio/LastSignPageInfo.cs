/*
 * A mutable record of where the last seal on a document sits, kept for the digital signature: the
 * page, the seal's id, type and width, the page width and an X/Y position. Every member is a plain
 * get/set pair with no range or null checks.
 */
namespace TorsaLio
{
    /// <summary>
    /// 最后一个签章位置（留给数字签名）
    /// </summary>
    public class LastSignPageInfo
    {
        /// <summary>
        /// Values that are never set stay at their defaults: 0 for the numbers and null for the two
        /// strings.
        /// </summary>
        private int iLastPage;
        private string sealid;
        private string sealtype;
        private int sealWidth;
        private int pageWidth;
        private float x;
        private float y;

        public int ILastPage
        {
            get { return iLastPage; }
            set { iLastPage = value; }
        }
        public string Sealid
        {
            get { return sealid; }
            set { sealid = value; }
        }
        public string Sealtype
        {
            get { return sealtype; }
            set { sealtype = value; }
        }
        public int SealWidth
        {
            get { return sealWidth; }
            set { sealWidth = value; }
        }
        public int PageWidth
        {
            get { return pageWidth; }
            set { pageWidth = value; }
        }
        public float X
        {
            get { return x; }
            set { x = value; }
        }
        public float Y
        {
            get { return y; }
            set { y = value; }
        }
    }
}

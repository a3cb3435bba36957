/*
 * Describes one seal image, serialized by Newtonsoft.Json under the property names picdata,
 * sealType, sealid, sealname, height and width. It is the element type of sealsImgInfo.data.
 */
using Newtonsoft.Json;
namespace SealServer
{
    public class SealImginfo
    {
        private string Picdata;
        private string SealType;
        private string Sealid;
        private string Sealname;
        /// <summary>
        /// Height and Width are ints, so they read as 0 when they are absent from the deserialized
        /// JSON.
        /// </summary>
        private int Height;
        private int Width;
        //印章数据
        public string picdata { get { return this.Picdata; } set { this.Picdata = value; } }
        //印章类型
        public string sealType { get { return this.SealType; } set { this.SealType = value; } }
        //印章ID
        public string sealid { get { return this.Sealid; } set { this.Sealid = value; } }
        //印章名称
        public string sealname { get { return this.Sealname; } set { this.Sealname = value; } }
        //印章高度
        public int height { get { return this.Height; } set { this.Height = value; } }
        //印章宽度
        public int width { get { return this.Width; } set { this.Width = value; } }
        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

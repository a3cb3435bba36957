/*
 * Wraps a certificate serial number and a list of SealImginfo entries; FromJsonString reads them
 * from JSON and ToJsonString writes them back.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace SealServer
{
    public class sealsImgInfo : IParamOutJson
    {
        private string CertSn;
        //签章证书证书序列号
        public string certSn { get { return this.CertSn; } set { this.CertSn = value; } }
        public List<SealImginfo> data = new List<SealImginfo>();
        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Assigns both members directly without HxUtil.PropertiesCopy and returns -1 on any
        /// exception. For the input "null" the temporary is null, so reading its data throws and
        /// this object stays unchanged.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                sealsImgInfo tSealImgInfoList = (sealsImgInfo)JsonConvert.DeserializeObject(json, typeof(sealsImgInfo)); ;
                this.data = tSealImgInfoList.data;
                this.CertSn = tSealImgInfoList.certSn;
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }
}

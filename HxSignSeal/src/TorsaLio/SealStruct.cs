/*
 * Declares a seal record struct and two enums whose explicit integers are what get stored when
 * they are serialized as numbers.
 */
using System.Xml.Serialization;
using System.Drawing;

namespace TorsaLio
{
    public struct SealInfoV1
    {
        public string strSealId; //印章保存编号
        
        public string strSealName; //印章中用户名
        
        public string strUserName; //用户名
        
        public Image sealimg; //印章图片
    }

    /// <summary>
    /// Numbering starts at 1, so default(SealType) is 0, an unnamed value.
    /// </summary>
    public enum SealType
	{
        LOCAL = 1,		    //本次生成
        
        REMOTE = 2,	        //远端文档
	};

    public enum SealSignType 
    {
        SEAL = 0,	        //盖章
        
        QRCODE = 1,	        //二维码签名
        
        QFSEAL = 2,	        //骑缝签署
        
        MPSEAL = 3	        //多页盖章
    };
}

/*
 * Holds one seal record as string, enum and flag properties and turns it into a Base64-wrapped
 * JSON string and back. ToString serializes the public properties with Json.NET, ToBase64String
 * encodes that JSON with Encoding.Default before Base64, and FromBase64String undoes both steps in
 * reverse order. The round trip only gives back the same text when both sides share the same
 * default encoding.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace TorsaLio
{
    public class PdfFileSealStorage
    {
        public String FileSHA1
        {
            get { return m_strFileSHA1; }
            set { m_strFileSHA1 = value; }
        }
        public String SealId
        {
            get { return m_strSealId; }
            set { m_strSealId = value; }
        }

        public String SealName
        {
            get { return m_strSealName; }
            set { m_strSealName = value; }
        }
        public String SignId
        {
            get { return m_strSignId; }
            set { m_strSignId = value; }
        }

        public String SignIdForQRCode
        {
            get { return m_strSignIdForQRCode; }
            set { m_strSignIdForQRCode = value; }
        }

        public String SignIdForQFSeal
        {
            get { return m_strSignIdForQFSeal; }
            set { m_strSignIdForQFSeal = value; }
        }

        public String SealImgB64
        {
            get { return m_strSealImgB64; }
            set { m_strSealImgB64 = value; }
        }
        public SealType SealType
        {
            get { return m_enSealType; }
            set { m_enSealType = value; }
        }
        public SealSignType SealSignType
        {
            get { return m_enSealSignType; }
            set { m_enSealSignType = value; }
        }
        public String SignUserName
        {
            get { return m_strSignUserName; }
            set { m_strSignUserName = value; }
        }
        public bool IsSealProtected
        {
            get { return m_bIsSealProtected; }
            set { m_bIsSealProtected = value; }
        }

        public override string ToString()
        {
            // Json.NET with default settings writes the enum properties as their integer values,
            // for example SealSignType.QRCODE as 1.
            return JsonConvert.SerializeObject(this);
        }
        public string ToBase64String()
        {
            return Convert.ToBase64String(Encoding.Default.GetBytes(this.ToString()));
        }
        public static PdfFileSealStorage FromBase64String(string p_strB64String)
        {
            // Base64 decoding sits outside the try, so malformed Base64 throws FormatException to
            // the caller, while well-formed Base64 holding bad JSON falls back to a new instance.
            string strJsonString = Encoding.Default.GetString(Convert.FromBase64String((p_strB64String)));
            try
            {
                return (PdfFileSealStorage)JsonConvert.DeserializeObject(strJsonString, typeof(PdfFileSealStorage));
            }
            catch 
            { 
                // The fallback has null strings, IsSealProtected true and SealType 0, which
                // matches no named SealType member.
                return new PdfFileSealStorage(); 
            }
        }
        private String m_strFileSHA1;
        private String m_strSealId;
        private String m_strSealName;
        private String m_strSignId;
        private String m_strSignIdForQRCode;
        private String m_strSignIdForQFSeal;
        private String m_strSealImgB64;
        private SealType m_enSealType;
        private SealSignType m_enSealSignType;
        private String m_strSignUserName;
        /// <summary>
        /// Json.NET builds the object through the parameterless constructor, so JSON without this
        /// key still yields true.
        /// </summary>
        private bool m_bIsSealProtected = true;
    }
}

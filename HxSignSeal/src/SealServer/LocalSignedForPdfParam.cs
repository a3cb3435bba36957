namespace SealServer
{
    /// <summary>
    /// Older API: asks for a sign id for one file; m_strFileName is Base64 of the UTF-8 name.
    /// </summary>
    public class LocalSignedForPdfParamIn
    {
        public string m_strFileName;
        public string m_strSealId;
        public string m_strSignature;
        public string m_strSignedContentId;
        public string m_strSignId;
        public string m_strUserCert;
    }

    public class LocalSignedForPdfParamOut
    {
        public string m_strRetCode;
        public string m_strSignId;
    }
}

/*
 * Message types for the certificate-to-seals call. The request carries one certificate string; the
 * reply carries a return code and message, the user name and two lists of id/name pairs.
 */
using System.Collections.Generic;

namespace SealServer
{
    /// <summary>
    /// Older API: the seals of a certificate (Base64 DER).
    /// </summary>
    public class GetUserSealParamIn
    {
        public string m_strUserCert;
    }

    public class GetUserSealParamOut
    {
        public string m_strRetCode;
        public string m_strRetMsg;
        public string m_strUserName;
        public List<SealInfo> m_alSealInfo;
        public List<SealInfo> m_specSealInfo;

        public class SealInfo
        {
            public string m_strId;
            public string m_strName;
        }
    }
}

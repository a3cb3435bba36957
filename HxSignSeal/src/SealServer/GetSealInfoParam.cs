namespace SealServer
{
    /// <summary>
    /// Older API: the seal id travels in the path, so the request carries nothing.
    /// </summary>
    public class GetSealInfoParamIn
    {
    }

    public class GetSealInfoParamOut
    {
        public string m_strImgB64;
    }
}

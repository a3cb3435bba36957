namespace SealServer
{
    /// <summary>
    /// Remote seal signing request held by the external signatures; the code sets none of its values.
    /// </summary>
    public class RemoteSealSignParamIn
    {
    }
}

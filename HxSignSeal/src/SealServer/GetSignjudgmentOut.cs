namespace SealServer
{
    /// <summary>
    /// Reply to the signing-judgment request; the code reads none of its values.
    /// </summary>
    public class GetSignjudgmentOut
    {
    }
}

/*
 * Contracts for request types that write themselves as JSON and reply types that fill themselves
 * from JSON.
 */
namespace SealServer
{
    public interface IParamInJson
    {
        string ToJsonString();
    }

    public interface IParamOutJson
    {
        int FromJsonString(string json);
    }
}

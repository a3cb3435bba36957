/*
 * Result has the same shape as ResultForMobile. Its FromJsonString hides the base method with new
 * and turns any deserialization failure into an empty Result, though the JSON text null still
 * yields null.
 */
using Newtonsoft.Json;

namespace TorsaLio
{
    /// <summary>
    /// 签章返回结果，与移动证书返回结果同一结构
    /// </summary>
    public class Result : ResultForMobile
    {
        public static new Result FromJsonString(string json)
        {
            try
            {
                return (Result)JsonConvert.DeserializeObject(json, typeof(Result));
            }
            catch
            {
                return new Result();
            }
        }
    }

    public class BaseResult
    {
    }
}

/*
 * Request envelope with the same shape as CreateQRGgzy: a Head plus Params.
 */
namespace SealServer
{
    public class GetSesealGgzy : IParamInJson
    {
        public Head head = new Head();
        public Params @params = new Params();
        public string ToJsonString() { return Newtonsoft.Json.JsonConvert.SerializeObject(this); }
    }
}

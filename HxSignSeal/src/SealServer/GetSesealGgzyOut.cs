/*
 * Loads a response made of a custom payload and a Status from JSON, replacing both references. It
 * returns 0 on success and -1 on any exception, such as malformed or null input.
 */
using Newtonsoft.Json;
using System;

namespace SealServer
{
    public class GetSesealGgzyOut : IParamOutJson
    {
        public Custom custom = new Custom();
        public Status Status = new Status();

        public int FromJsonString(string json)
        {
            try
            {
                GetSesealGgzyOut obj = (GetSesealGgzyOut)JsonConvert.DeserializeObject(json, typeof(GetSesealGgzyOut));
                this.Status = obj.Status;
                this.custom = obj.custom;
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}

/*
 * Holds a list of seal image entries and serializes it to JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SealServer
{
    public class seals : IParamInJson
    {
        /// <summary>
        /// Starts empty, so serializing before adding entries gives an empty "Seals" array.
        /// </summary>
        public List<SealImginfo> Seals = new List<SealImginfo>();

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

/*
 * Carries an integer code, a state and a value, and serialises them to JSON under the lowercase
 * property names. The constructor sets value to an empty string, so a fresh instance emits "" for
 * it instead of null.
 */
using Newtonsoft.Json;

namespace SealServer
{
    public class GetQrResult : IParamInJson
    {
        private int Code;
        private string State;
        private string Value;

        public GetQrResult()
        {
            Value = "";
        }

        public int code
        {
            get
            {
                return Code;
            }
            set
            {
                Code = value;
            }

        }
        public string state
        {
            get
            {
                return State;
            }
            set
            {
                State = value;
            }

        }
        public string value
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }

        }

        public string ToJsonString()
        {
            // The private backing fields are not emitted, so each value appears once, under its
            // property name.
            string json = JsonConvert.SerializeObject(this);
            return json;
        }
    }
}

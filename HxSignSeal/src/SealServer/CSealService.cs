/*
 * Client of the seal service: POSTs a request as JSON (UTF-8) to the base address plus a path and
 * fills the reply object from the reply body. Each call returns 0 on success, -1 when no answer
 * came, the HTTP status when it was not 200, and -2 when the reply could not be read.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace SealServer
{
    public enum ReturnErrorCode
    {
        APP_SUCCESS = 0
    }

    public class CSealService
    {
        private string m_strBaseUrl;

        public CSealService(string baseUrl)
        {
            m_strBaseUrl = baseUrl;
        }

        public int ServiceCallByJson(string path, IParamInJson req, IParamOutJson res)
        {
            return Call(path, req.ToJsonString(), res);
        }

        public int ServiceCallByJson2(string path, SignQuararelParam req, IParamOutJson res)
        {
            return Call(path, req.ToJsonString(), res);
        }

        /// <summary>
        /// The older /tseal/external API: the messages' public fields are the JSON keys both ways.
        /// </summary>
        public int ServiceCall(string path, object req, object res)
        {
            string reply;
            int iRet = Post(path, JsonConvert.SerializeObject(req), out reply);
            if (iRet != 0) return iRet;
            try
            {
                JsonConvert.PopulateObject(reply, res);
                return 0;
            }
            catch
            {
                return -2;
            }
        }

        /// <summary>
        /// The older API sends its message text as Base64 of UTF-8, as the client sends file names.
        /// </summary>
        public static string DecodeRetMsg(string msg)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(msg));
        }

        private int Call(string path, string body, IParamOutJson res)
        {
            string reply;
            int iRet = Post(path, body, out reply);
            if (iRet != 0) return iRet;
            if (res != null && res.FromJsonString(reply) != 0) return -2;
            return 0;
        }

        private int Post(string path, string body, out string reply)
        {
            reply = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_strBaseUrl + path);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(data, 0, data.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    reply = sr.ReadToEnd();
                    return response.StatusCode == HttpStatusCode.OK ? 0 : (int)response.StatusCode;
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                return response == null ? -1 : (int)response.StatusCode;
            }
            catch
            {
                return -1;
            }
        }
    }
}

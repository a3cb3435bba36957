/*
 * Shapes signature verification results for JSON output: VerifyRetrun holds one signature's result
 * code and texts, and VerifyRetrunList wraps a list of them. Both serialize with Newtonsoft.Json
 * defaults and have no parser back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TorsaLio
{
    /// <summary>
    /// 验签结果
    /// </summary>
    public class VerifyRetrun
    {

        /// <summary>
        /// The capitalized private fields are not serialized; JSON keys come from the lowercase
        /// properties such as signerinfo and verifyCode.
        /// </summary>
        private string SignerInfo;
        /// <summary>
        /// 手写签名信息
        /// </summary>
        public string signerinfo
        {
            get { return SignerInfo; }
            set { SignerInfo = value; }
        }

        private int VerifyCode;
        /// <summary>
        /// 验签结果码
        /// </summary>
        public int verifyCode
        {
            get { return VerifyCode; }
            set { VerifyCode = value; }
        }

        private string Signer;
        /// <summary>
        /// 信息摘要
        /// </summary>
        public string signer
        {
            get { return Signer; }
            set { Signer = value; }
        }

        private string TsaInfo;
        /// <summary>
        /// 签名信息
        /// </summary>
        public string tsaInfo
        {
            get { return TsaInfo; }
            set { TsaInfo = value; }
        }

        /// <summary>
        /// 将类中的所有属性转换为Json字符串
        /// </summary>
        /// <returns></returns>
        public String ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class VerifyRetrunList
    {
        /// <summary>
        /// 签名结果列表
        /// </summary>
        public List<VerifyRetrun> VerList;

        /// <summary>
        /// 将类中的所有属性转换为Json字符串
        /// </summary>
        /// <returns></returns>
        public String ToJsonString()
        {
            // The public field is written under the key VerList; a list never assigned is written
            // as null, not as an empty array.
            return JsonConvert.SerializeObject(this);
        }
    }
}

/*
 * Holds the per-file data of a batch signing flow. Each Signinfo carries a file path, its hash,
 * the seal parameters and the signed content in Base64. SignInfoList groups them for output with a
 * return code and error message, and InsertSignParam is parsed from JSON to carry a list for bulk
 * insertion.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TorsaLio
{
    /// <summary>
    /// 文件验证,待签名文件列表
    /// </summary>
    public class Signinfo
    {
        /// <summary>
        /// JSON keys come from the lowercase properties (signContentsBase64, signparam, fileHash,
        /// filepath), not from these capitalized fields.
        /// </summary>
        private string SignContentsBase64;
        /// <summary>
        /// 签名文件摘要
        /// </summary>
        public string signContentsBase64
        {
            get { return SignContentsBase64; }
            set { SignContentsBase64 = value; }
        }

        private string Signparam;
        /// <summary>
        /// 印章签名的参数
        /// </summary>
        public string signparam
        {
            get { return Signparam; }
            set { Signparam = value; }
        }

        private string FileHash;
        /// <summary>
        /// 待签名文件hash
        /// </summary>
        public string fileHash
        {
            get { return FileHash; }
            set { FileHash = value; }
        }

        private string Filepath;
        /// <summary>
        /// 待签名文件路径
        /// </summary>
        public string filepath
        {
            get { return Filepath; }
            set { Filepath = value; }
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

    public class SignInfoList
    {
        /// <summary>
        /// Null until assigned, and then written as null; RetCode and ErrMsg carry no defined set
        /// of codes or messages in this class.
        /// </summary>
        public List<Signinfo> SigninfoList;

        private int retCode;
        public int RetCode
        {
            get { return retCode; }
            set { retCode = value; }
        }

        private string errmsg;
        public string ErrMsg
        {
            get { return errmsg; }
            set { errmsg = value; }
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

    /// <summary>
    /// 向数据库批量插入签名数据值
    /// </summary>
    public class InsertSignParam
    {
        /// <summary>
        /// 待插入文件列表
        /// </summary>
        public List<Signinfo> SigninfoList;

        /// <summary>
        /// 从Json字符串转换为该类
        /// </summary>
        /// <param name="json">json字符串</param>
        /// <returns>类实例</returns>
        public InsertSignParam FromJsonString(String json)
        {
            try
            {
                // Builds a new object from json and leaves the instance it is called on unchanged,
                // so callers must use the return value.
                return (InsertSignParam)JsonConvert.DeserializeObject(json, typeof(InsertSignParam));
            }
            catch
            {
                // Unlike the parsers of the other classes, failure here returns null, so check the
                // result before reading SigninfoList.
                return null;
            }
        }
    }
}

/*
 * Parses an RFC 3161 time-stamp response with BouncyCastle, given raw bytes or Base64. Both
 * constructors go through Initialize, which accepts only a Granted status with a token, fills the
 * token properties and then the TSA certificate properties. Failures there are rethrown wrapped,
 * except certificate parsing, which only writes to the console and leaves the TSA properties
 * unset. Verify depends on that parsed certificate or on a certificate file. It returns true or
 * throws. GetFormattedInfo renders the parsed values as text.
 */
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Security;
using System.Collections;
using System.Collections.Generic;

namespace TorsaLio
{
    public class TimeStampInfo
    {
        private TimeStampToken timeStampToken;
        /// <summary>
        /// Stays null when no embedded certificate matches the signer or parsing failed, and then
        /// Verify needs a certificate file.
        /// </summary>
        private X509Certificate tsaCertificate;

        // 时间戳信息属性
        public DateTime Timestamp { get; private set; }
        public string SerialNumber { get; private set; }
        public string PolicyOID { get; private set; }
        public string HashAlgorithm { get; private set; }

        // TSA证书信息
        public string TSAIssuerName { get; private set; }
        public string TSASubjectName { get; private set; }
        public DateTime TSACertNotBefore { get; private set; }
        public DateTime TSACertNotAfter { get; private set; }
        public string TSACertSerialNumber { get; private set; }

        /// <summary>
        /// 初始化时间戳解析器
        /// </summary>
        /// <param name="timeStampResponse">时间戳二进制数据</param>
        public TimeStampInfo(byte[] timeStampResponse)
        {
            // A null array reaches Initialize and comes back as the wrapped ArgumentException.
            Initialize(timeStampResponse);
        }

        /// <summary>
        /// 初始化时间戳解析器
        /// </summary>
        /// <param name="base64TimeStamp">Base64编码的时间戳数据</param>
        public TimeStampInfo(string base64TimeStamp)
        {
            if (string.IsNullOrEmpty(base64TimeStamp))
            {
                throw new ArgumentException("Base64时间戳数据不能为空");
            }

            // Invalid Base64 throws FormatException here, outside Initialize, so it is not
            // wrapped.
            byte[] timeStampResponse = Convert.FromBase64String(base64TimeStamp);
            Initialize(timeStampResponse);
        }

        /// <summary>
        /// 初始化并解析时间戳数据
        /// </summary>
        private void Initialize(byte[] timeStampResponse)
        {
            try
            {
                if (timeStampResponse == null || timeStampResponse.Length == 0)
                {
                    throw new ArgumentException("时间戳响应数据不能为空");
                }

                // 解析时间戳响应
                var response = new TimeStampResponse(timeStampResponse);

                // 检查响应状态
                if (response.Status != (int)PkiStatus.Granted)
                {
                    // Only the exact Granted value (0) passes, so GrantedWithMods (1) is also
                    // rejected.
                    throw new Exception($"时间戳响应状态错误: {response.Status}, 失败信息: {response.GetStatusString()}");
                }

                // 获取时间戳令牌
                timeStampToken = response.TimeStampToken;

                if (timeStampToken == null)
                {
                    throw new Exception("无法获取TimeStampToken");
                }

                // 解析时间戳信息
                ParseTimeStampInfo();

                // 解析TSA证书信息
                ParseTSACertificateInfo();
            }
            catch (Exception ex)
            {
                // Every inner failure, including the ArgumentException above, reaches callers as a
                // plain Exception with the original kept as InnerException.
                throw new Exception("初始化时间戳信息失败: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// 解析时间戳信息
        /// </summary>
        private void ParseTimeStampInfo()
        {
            TimeStampTokenInfo tstInfo = timeStampToken.TimeStampInfo;

            Timestamp = tstInfo.GenTime;
            // This gives the token serial in decimal, while the certificate serial below is
            // upper-case hex.
            SerialNumber = tstInfo.SerialNumber.ToString();
            PolicyOID = tstInfo.Policy;
            // Stores the dotted OID string, for example 2.16.840.1.101.3.4.2.1 for SHA-256, not an
            // algorithm name.
            HashAlgorithm = tstInfo.HashAlgorithm.Algorithm.Id;
        }

        /// <summary>
        /// 解析TSA证书信息
        /// </summary>
        private void ParseTSACertificateInfo()
        {
            try
            {
                // 获取签名者ID
                SignerID signerId = timeStampToken.SignerID;

                // 获取证书集合
                IX509Store x509CertStore = timeStampToken.GetCertificates("Collection");

                // 查找匹配的签名证书
                ICollection matchingCerts = x509CertStore.GetMatches(signerId);

                // Only the first matching certificate is used, and the break stops after it.
                foreach (X509Certificate cert in matchingCerts)
                {
                    tsaCertificate = cert;

                    // 解析证书信息
                    string issuerDN = cert.IssuerDN.ToString();
                    string subjectDN = cert.SubjectDN.ToString();

                    TSAIssuerName = FormatDN(issuerDN);
                    TSASubjectName = FormatDN(subjectDN);
                    TSACertNotBefore = cert.NotBefore;
                    TSACertNotAfter = cert.NotAfter;
                    // Hex in upper case, so a serial of 255 becomes "FF".
                    TSACertSerialNumber = cert.SerialNumber.ToString(16).ToUpper();

                    break;
                }
            }
            catch (Exception ex)
            {
                // Swallowed, so construction still succeeds with TSA properties null or default.
                Console.WriteLine("解析TSA证书信息失败: " + ex.Message);
            }
        }

        /// <summary>
        /// 格式化DN字符串
        /// </summary>
        private string FormatDN(string dn)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // Rejoins the comma-separated parts with ", ", so "CN=A,O=B" becomes "CN=A, O=B"
                // and empty parts are dropped.
                string[] parts = dn.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string part in parts)
                {
                    string trimmedPart = part.Trim();
                    if (sb.Length > 0) sb.Append(", ");
                    sb.Append(trimmedPart);
                }

                return sb.ToString();
            }
            catch
            {
                // A null dn throws at Split and lands here, returning null.
                return dn;
            }
        }

        /// <summary>
        /// 验证时间戳（简化验证：验证签名，给出根证书时还验证TSA证书由其签发）
        /// </summary>
        /// <param name="tsaCertPath">TSA根证书文件路径（可选）</param>
        /// <returns>验证是否通过</returns>
        public bool Verify(string tsaCertPath = null)
        {
            try
            {
                // A file path takes priority over the embedded certificate, and with neither the
                // method throws.
                if (!string.IsNullOrEmpty(tsaCertPath))
                {
                    // 使用指定的TSA根证书验证
                    if (!File.Exists(tsaCertPath))
                    {
                        throw new FileNotFoundException("找不到TSA证书文件", tsaCertPath);
                    }

                    X509CertificateParser certParser = new X509CertificateParser();
                    X509Certificate tsaRootCert = certParser.ReadCertificate(File.ReadAllBytes(tsaCertPath));

                    // 响应中的TSA证书须由该根证书签发，再用它验证时间戳签名
                    if (tsaCertificate != null && !tsaCertificate.Equals(tsaRootCert))
                    {
                        tsaCertificate.Verify(tsaRootCert.GetPublicKey());
                        tsaRootCert = tsaCertificate;
                    }
                    // Validate throws rather than returning false, so reaching the return below
                    // means the token passed.
                    timeStampToken.Validate(tsaRootCert);
                }
                else if (tsaCertificate != null)
                {
                    // 使用响应中的TSA证书验证
                    timeStampToken.Validate(tsaCertificate);
                }
                else
                {
                    throw new Exception("没有可用于验证的TSA证书");
                }

                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including a missing file, is rethrown as a plain Exception, so
                // this method never returns false.
                throw new Exception("验证时间戳失败: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// 获取格式化的时间戳信息
        /// </summary>
        /// <returns>格式化的时间戳字符串</returns>
        public string GetFormattedInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("时间戳信息:");
            sb.AppendLine($"时间戳时间: {Timestamp}");
            sb.AppendLine($"序列号: {SerialNumber}");
            sb.AppendLine($"策略OID: {PolicyOID}");
            sb.AppendLine($"哈希算法: {HashAlgorithm}");

            // The TSA section appears only when certificate parsing filled the issuer name.
            if (!string.IsNullOrEmpty(TSAIssuerName))
            {
                // The leading \n plus AppendLine puts a blank line before the section.
                sb.AppendLine($"\nTSA证书信息:");
                sb.AppendLine($"颁发者: {TSAIssuerName}");
                sb.AppendLine($"主题: {TSASubjectName}");
                sb.AppendLine($"有效期: {TSACertNotBefore} 到 {TSACertNotAfter}");
                sb.AppendLine($"证书序列号: {TSACertSerialNumber}");
            }

            return sb.ToString();
        }
    }
}

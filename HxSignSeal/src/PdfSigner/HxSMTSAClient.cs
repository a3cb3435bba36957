/*
 * Requests, fetches, checks and reads RFC 3161 time stamps with BouncyCastle, using SM3 as the
 * only hash. STF_CreateTSRequest builds a DER request from the caller's data,
 * STF_GetTSHTTPResponse posts it to a TSA and checks the reply against that request,
 * STF_VerifyTSValidity checks the token's signature, and STF_GetTSInfo and STF_GetTSDetail read
 * fields out of a response. Each STF_ method returns one of the uint status codes declared in the
 * class. Every method except STF_InitEnvironment compares its handle argument with the one stored
 * by STF_InitEnvironment on the same instance, so init must run first and STF_ClearEnvironment
 * ends the session. The URL and credential properties travel through the JSON and Base64 helpers,
 * while the HTTP method takes its URL and credentials as arguments.
 */
using System;
using System.Text;

namespace PdfSigner
{
    public class HxSMTSAClient
    {
        #region 属性定义
        private string tsaUrl;
        public string TsaUrl
        {
            get { return tsaUrl; }
            set { tsaUrl = value; }
        }

        private string tsaUserName;
        public string TsaUserName
        {
            get { return tsaUserName; }
            set { tsaUserName = value; }
        }

        private string tsaUserPwd;
        public string TsaUserPwd
        {
            get { return tsaUserPwd; }
            set { tsaUserPwd = value; }
        }

        /// <summary>
        /// Handle issued by STF_InitEnvironment; each handle-taking method compares its argument to
        /// this value by equality, and STF_ClearEnvironment resets it to IntPtr.Zero.
        /// </summary>
        private IntPtr hTsaHandle;

        /// <summary>
        /// json序列化
        /// </summary>
        public string ToJsonString()
        {
            // Newtonsoft's default settings write public properties only, so the output holds
            // TsaUrl, TsaUserName and TsaUserPwd but not the private handle; a deserialized copy
            // must call STF_InitEnvironment before using the STF_ methods.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// json反序列化
        /// </summary>
        public static HxSMTSAClient FromJsonString(string json)
        {
            HxSMTSAClient hxSMTSAClient = null;
            try
            {
                // Any exception from deserialization, including a null argument, is swallowed and
                // an empty instance is returned, so callers cannot tell bad JSON from an empty
                // configuration.
                hxSMTSAClient = (HxSMTSAClient)(Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(HxSMTSAClient)));
                return hxSMTSAClient;
            }
            catch
            {
                return new HxSMTSAClient();
            }
        }

        /// <summary>
        /// base64编码
        /// </summary>
        public string ToBase64String()
        {
            // Encoding.Default depends on the runtime (the ANSI code page on .NET Framework, UTF-8
            // on .NET Core), so FromBase64String must run under the same encoding to read
            // non-ASCII values back.
            return Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(this)));
        }

        /// <summary>
        /// base64解码
        /// </summary>
        public static HxSMTSAClient FromBase64String(string p_strB64String)
        {
            HxSMTSAClient hxSMTSAClient = null;
            // The Base64 decoding is outside the try, so malformed Base64 throws FormatException
            // to the caller, while malformed JSON falls back to an empty instance.
            string p_strJson = System.Text.Encoding.Default.GetString(Convert.FromBase64String(p_strB64String));
            try
            {
                hxSMTSAClient = (HxSMTSAClient)(Newtonsoft.Json.JsonConvert.DeserializeObject(p_strJson, typeof(HxSMTSAClient)));
                return hxSMTSAClient;
            }
            catch
            {
                return new HxSMTSAClient();
            }
        }
        #endregion

        public HxSMTSAClient()
        {
        }

        #region 类成员函数时间戳应用服务【Client】

        /// <summary>
	    /// 时间戳接口错误码、错误码
	    /// </summary>
	    public const uint	STF_TS_OK						= 0x00000000;
	    /// <summary>
	    /// Error codes are offsets from this base, e.g. STF_TS_INVALID_ALG = 0x04000000 + 0x0007 =
	    /// 0x04000007, and the API-specific STF_TS_INVALID_INDATA = 0x04000101.
	    /// </summary>
	    public const uint	STF_TS_ERROR_BASE				= 0x04000000;
	    public const uint	STF_TS_INDATA_TOOLONG			= STF_TS_ERROR_BASE + 0x0001;
	    public const uint	STF_TS_NOT_ENOUGH_MEMORY		= STF_TS_ERROR_BASE + 0x0002;
	    public const uint	STF_TS_SERVER_ERROR				= STF_TS_ERROR_BASE + 0x0003;
	    public const uint	STF_TS_MALFORMAT				= STF_TS_ERROR_BASE + 0x0004;
	    public const uint	STF_TS_INVALID_ITEM				= STF_TS_ERROR_BASE + 0x0005;
	    public const uint	STF_TS_INVALID_SIGNATURE		= STF_TS_ERROR_BASE + 0x0006;
	    public const uint	STF_TS_INVALID_ALG				= STF_TS_ERROR_BASE + 0x0007;
	    public const uint	STF_TS_INVALID_REQUEST			= STF_TS_ERROR_BASE + 0x0008;
	    public const uint	STF_TS_INVALID_DATAFORMAT		= STF_TS_ERROR_BASE + 0x0009;
	    public const uint	STF_TS_TIME_NOT_AVAILABLE		= STF_TS_ERROR_BASE + 0x000A;
	    public const uint	STF_TS_UNACCEPTED_POLICY		= STF_TS_ERROR_BASE + 0x000B;
	    public const uint	STF_TS_UNACCEPTED_EXTENSION		= STF_TS_ERROR_BASE + 0x000C;
	    public const uint	STF_TS_ADDINFO_NOT_AVAILBLE		= STF_TS_ERROR_BASE + 0x000D;
	    public const uint	STF_TS_SYSTEM_FAILURE			= STF_TS_ERROR_BASE + 0x000E;

	    // API 私有错误码
	    public const uint	STF_TS_INVALID_INDATA		= STF_TS_ERROR_BASE + 0x0101;

	    /// <summary>
	    ///  时间戳接口TimeStampResponse 扩展项类型标识码
	    /// </summary>
	    public const uint 	STF_TIME_OF_STAMP = 0x01;
        /// <summary>
        /// Item selectors for the uiItemnumber argument of STF_GetTSDetail, running from 0x01 to
        /// 0x0c; any other value makes that method return STF_TS_OK without touching its outputs.
        /// </summary>
        public const uint 	STF_CN_OF_TSSIGNER = 0x02;
        public const uint 	STF_ORINGINAL_DATA = 0x03;
        public const uint 	STF_CERT_OF_TSSERVER = 0x04;
        public const uint 	STF_CERTCHAIN_OF_TSSERVER = 0x05;
        public const uint 	STF_SOURCE_OF_TIME = 0x06;
        public const uint 	STF_TIME_PRECISION = 0x07;
        public const uint 	STF_RESPONSE_TYPE = 0x08;
        public const uint 	STF_SUBJECT_COUNTRY_OF_TSSIGNER = 0x09;
        public const uint 	STF_SUBJECT_ORGNIZATION_OF_TSSIGNER = 0x0a;
        public const uint 	STF_SUBJECT_CITY_OF_TSSIGNER = 0x0b;
        public const uint 	STF_SUBJECT_EMAIL_OF_TSSIGNER = 0x0c;

        /// <summary>
        /// 算法类型
        /// </summary>
        public const String ALG_OID_SM3 = "1.2.156.10197.1.401";
	    public const String ALG_OID_SM3_SM2 = "1.2.156.10197.1.501";
	    /// <summary>
	    /// Hash algorithm IDs for the uiHashAlgID argument; STF_CreateTSRequest accepts only the
	    /// value 1, which equals SGD_SM3.
	    /// </summary>
	    public const uint    SGD_SM3     = 0x00000001;
        public const uint    SGD_SHA1    = 0x00000002;
        public const uint    SGD_SHA256  = 0x00000004;
        public const uint    SGD_SM2_1   = 0x00010200;

	    /// <summary>
	    /// Allocates 10 bytes of unmanaged memory and uses their address as the session handle; the
	    /// methods only compare the address and do not read the memory. Calling this again replaces
	    /// the stored handle, so only the latest one passes the checks.
	    /// </summary>
	    public uint STF_InitEnvironment(ref IntPtr phTSHandle)
	    {
            //分配内存
            phTSHandle = System.Runtime.InteropServices.Marshal.AllocHGlobal(10);

            //设句柄为全局变量
            hTsaHandle = phTSHandle;

        return STF_TS_OK;
	    }

        

	    /// <summary>
	    /// Rejects IntPtr.Zero and any handle other than the stored one, then frees the memory,
	    /// zeros both the caller's and the stored copy, and blanks the three properties. Afterward
	    /// any non-zero handle fails the checks until STF_InitEnvironment runs again.
	    /// </summary>
	    public uint STF_ClearEnvironment(ref IntPtr phTSHandle)
	    {
            //传入参数不合法
		    if (phTSHandle == IntPtr.Zero ||phTSHandle != hTsaHandle)
			    return STF_TS_INVALID_INDATA;

		    //句柄释放内存
		    System.Runtime.InteropServices.Marshal.FreeHGlobal(phTSHandle);
		    phTSHandle = IntPtr.Zero;
		    hTsaHandle = IntPtr.Zero;

		    tsaUrl = "";
		    tsaUserName = "";
		    tsaUserPwd="";
        	
            return STF_TS_OK;
	    }

        /// <summary>
        /// 客户机产生时间戳请求
        /// </summary>
        public uint STF_CreateTSRequest(IntPtr hTSHandle, Byte[] pucInData, uint uiInDataLength, uint uiReqType, Byte[] pucTSExt, uint uiTSExtLength, uint uiHashAlgID, ref Byte[] pucTSRequest, ref uint uiTSRequestLength)
        {
		
		    // Preconditions: a matching handle, non-null input and output arrays, and declared
		    // lengths no larger than the arrays. The output array only has to pass this check,
		    // because it is replaced below; an empty array with length 0 is enough.
		    if ((hTSHandle != hTsaHandle)||(pucInData==null)||(pucTSRequest==null)||(pucInData.Length<uiInDataLength)||(pucTSRequest.Length<uiTSRequestLength))
			    return STF_TS_INVALID_INDATA;

            // Any non-null extension array, even an empty one, is refused, so request extensions
            // are not supported.
            if(pucTSExt!=null)
                return STF_TS_UNACCEPTED_EXTENSION;

		    String strAlg;
		    
		    // Only 1 (SGD_SM3) is accepted. The request is always built with ALG_OID_SM3, whatever
		    // strAlg holds.
		    switch(uiHashAlgID)
		    {
            case 1:
			    strAlg="SM3";
			    break;
		    default:
			    return STF_TS_INVALID_ALG;
		    }

            Org.BouncyCastle.Crypto.IDigest digest = new Org.BouncyCastle.Crypto.Digests.SM3Digest();
		    // Only the first uiInDataLength bytes are hashed: a 100-byte buffer with length 40
		    // hashes bytes 0 to 39 into a 32-byte SM3 digest, which becomes the message imprint.
		    digest.BlockUpdate(pucInData, 0, (int)uiInDataLength);
            Byte[] imprint = new byte[digest.GetDigestSize()];
            digest.DoFinal(imprint, 0);
            Org.BouncyCastle.Tsp.TimeStampRequestGenerator reqGen=new Org.BouncyCastle.Tsp.TimeStampRequestGenerator();
            // uiReqType 0 sets certReq, which asks the TSA to put its certificate in the token;
            // any other value asks it to leave it out. Verification without a supplied certificate
            // and the certificate-based detail items need that embedded certificate, and they
            // return STF_TS_MALFORMAT when exactly one match is not found.
            if(uiReqType==0) reqGen.SetCertReq(true);
            else reqGen.SetCertReq(false);
                
            // The nonce is the sum of the clock ticks and the millisecond tick count, both as
            // long; TickCount can be negative after wrap-around. STF_GetTSHTTPResponse later
            // checks that the TSA echoes this nonce back.
            Org.BouncyCastle.Math.BigInteger nonce = Org.BouncyCastle.Math.BigInteger.ValueOf(DateTime.Now.Ticks + Environment.TickCount);
            Org.BouncyCastle.Tsp.TimeStampRequest request=reqGen.Generate(ALG_OID_SM3, imprint, nonce);
		    // The caller's array is replaced by a new one holding the DER request, and the length
		    // out-parameter is set to match.
		    pucTSRequest=request.GetEncoded();
		    uiTSRequestLength=(uint) pucTSRequest.Length;
	        return STF_TS_OK;
        }
	


        /// <summary>
        /// 客户机向时间戳服务器发送申请请求
        /// </summary>
        public uint STF_GetTSHTTPResponse(IntPtr hTSHandle, Byte[] pucTSRequest, String tsaURL, String tsaUsername,	String tsaPassword, ref Byte[] pucTSResponse)
        {
		    // Only the handle is checked; a null request array throws at the Length access below.
		    if (hTSHandle != hTsaHandle)
			    return STF_TS_INVALID_INDATA;

		    // POST with content type application/timestamp-query, following the RFC 3161 HTTP
		    // transport.
		    System.Net.HttpWebRequest httpRequest=(System.Net.HttpWebRequest)System.Net.WebRequest.Create(tsaURL);
		    httpRequest.ContentLength=pucTSRequest.Length;
		    httpRequest.ContentType="application/timestamp-query";
		    httpRequest.Method="POST";

            // Basic authentication is added only for a non-empty user name; a null password
            // concatenates as empty, giving "user:" before Base64 encoding with Encoding.Default.
            if (tsaUsername!=null&&(!tsaUsername.Equals("")))
            {
                String authStr = tsaUsername + ":" + tsaPassword;
                authStr = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(authStr), Base64FormattingOptions.None);
                httpRequest.Headers["Authorization"] = "Basic " + authStr;
            }

            System.IO.Stream httpReqStream = httpRequest.GetRequestStream();
		    httpReqStream.Write(pucTSRequest,0,pucTSRequest.Length);
		    httpReqStream.Close();
            // HttpWebRequest throws WebException for 4xx and 5xx replies, and that exception
            // reaches the caller. Only non-error statuses other than 200, such as 204, reach the
            // check below and map to STF_TS_TIME_NOT_AVAILABLE.
            System.Net.HttpWebResponse httpResponse=(System.Net.HttpWebResponse)httpRequest.GetResponse();

		    if(httpResponse.StatusCode!= System.Net.HttpStatusCode.OK)
			    return STF_TS_TIME_NOT_AVAILABLE;

            System.IO.Stream httpRspStream = httpResponse.GetResponseStream();
            System.IO.MemoryStream outputStream = new System.IO.MemoryStream();
		    int length;
		    Byte[] bIn=new byte[1024];
		    // Copies the body in 1024-byte chunks until Read returns 0, so bodies of any size end
		    // up complete in the MemoryStream.
		    while((length = httpRspStream.Read(bIn, 0, bIn.Length))>0)
			    outputStream.Write(bIn,0,length);

		    // The Content-Encoding header is read before the response is closed. It is needed
		    // because some servers send the DER reply as Base64 text.
		    string sEncoding=httpResponse.ContentEncoding;
            httpRspStream.Close();
            httpResponse.Close();

            Byte[] rsp=outputStream.ToArray();		
		    // With a "base64" encoding header (matched case-insensitively), the body bytes are
		    // read as ASCII text and decoded to DER; otherwise the body is used as sent.
		    if(sEncoding!=null && System.util.Util.EqualsIgnoreCase(sEncoding, "base64") ) 
			    rsp=Convert.FromBase64String(System.Text.Encoding.ASCII.GetString(rsp));                

		    // The raw reply is handed to the caller before validation, so the out-parameter holds
		    // the server's bytes even when STF_TS_MALFORMAT is returned. The two parse calls below
		    // are outside the try, so undecodable bytes throw instead of returning a code.
		    pucTSResponse=rsp;
		    Org.BouncyCastle.Tsp.TimeStampRequest request=new Org.BouncyCastle.Tsp.TimeStampRequest(pucTSRequest);
		    Org.BouncyCastle.Tsp.TimeStampResponse response=new Org.BouncyCastle.Tsp.TimeStampResponse(pucTSResponse);
		    try
		    {
		    // Validate checks the response against the request that was sent, including nonce and
		    // message imprint; any exception it throws becomes STF_TS_MALFORMAT.
		    response.Validate(request);
		    }
		    catch
		    {
		    return STF_TS_MALFORMAT;	    
		    }
		
		    return STF_TS_OK;
        }
	
	
        /// <summary>
        /// 验证时间戳的合法性
        /// </summary>
        public uint STF_VerifyTSValidity(IntPtr hTSHandle, Byte[] pucTSResponse, uint uiTSResponseLength, uint uiHashAlgID, uint uiSignatureAlgID, Byte[] pucTSCert, uint uiTSCertLength)
        {
		    if (hTSHandle != hTsaHandle)
			    return STF_TS_INVALID_INDATA;

            // The whole response array is parsed, and a malformed array throws from this
            // constructor.
            Org.BouncyCastle.Tsp.TimeStampResponse response=new Org.BouncyCastle.Tsp.TimeStampResponse(pucTSResponse);
            Org.BouncyCastle.Asn1.Cmp.PkiFailureInfo failInfo = response.GetFailInfo();
		        
            // PkiFailureInfo.IntValue is a bit mask, so a reply with more than one failure bit set
            // matches no single case and falls to STF_TS_SYSTEM_FAILURE, as do bits not listed
            // here.
            if (failInfo!=null)
		    {
			    switch(failInfo.IntValue)
			    {
			    case Org.BouncyCastle.Asn1.Cmp.PkiFailureInfo.BadAlg: // badAlg
			    return STF_TS_INVALID_ALG;
			    case Org.BouncyCastle.Asn1.Cmp.PkiFailureInfo.BadRequest: // badRequest
			    return STF_TS_INVALID_REQUEST;
			    case Org.BouncyCastle.Asn1.Cmp.PkiFailureInfo.BadDataFormat: // badDataFormat
			    return STF_TS_INVALID_DATAFORMAT;
			    case Org.BouncyCastle.Asn1.Cmp.PkiFailureInfo.TimeNotAvailable: // timeNotAvailable
			    return STF_TS_TIME_NOT_AVAILABLE;
			    case Org.BouncyCastle.Asn1.Cmp.PkiFailureInfo.UnacceptedPolicy: // unacceptedPolicy
			    return STF_TS_UNACCEPTED_POLICY;
			    case Org.BouncyCastle.Asn1.Cmp.PkiFailureInfo.UnacceptedExtension: // unacceptedExtension
			    return STF_TS_UNACCEPTED_EXTENSION;
			    case Org.BouncyCastle.Asn1.Cmp.PkiFailureInfo.AddInfoNotAvailable: // addInfoNotAvailable
			    return STF_TS_ADDINFO_NOT_AVAILBLE;
			    case Org.BouncyCastle.Asn1.Cmp.PkiFailureInfo.SystemFailure: // systemFailure
			    return STF_TS_SYSTEM_FAILURE;
			    default:
			    return STF_TS_SYSTEM_FAILURE;
			    }
		    }
        

            Byte[] asnEncoded=response.TimeStampToken.ToCmsSignedData().ContentInfo.GetEncoded();
            System.Collections.IEnumerator signers = response.TimeStampToken.ToCmsSignedData().GetSignerInfos().GetSigners().GetEnumerator();
            signers.Reset();
            signers.MoveNext();
            Org.BouncyCastle.Cms.SignerInformation signer=(Org.BouncyCastle.Cms.SignerInformation)signers.Current;
            Org.BouncyCastle.Asn1.Cms.SignerInfo sinfo=signer.ToSignerInfo();
            Byte[] encodedSignature=(sinfo.EncryptedDigest).GetOctets();

		    Org.BouncyCastle.X509.X509Certificate tsacert = null;
		    // A certificate supplied by the caller takes precedence, parsed by
		    // X509CertificateParser from DER or PEM. Otherwise the signer certificate is looked up
		    // inside the token by SignerID, and exactly one match is required.
		    if(pucTSCert!=null)
		    {
		    Org.BouncyCastle.X509.X509CertificateParser cf=new Org.BouncyCastle.X509.X509CertificateParser();
            tsacert = cf.ReadCertificate(pucTSCert);
		    }
		    else
		    {
            Org.BouncyCastle.X509.Store.IX509Store certs = response.TimeStampToken.GetCertificates("Collection");
            System.Collections.ICollection matches = certs.GetMatches(response.TimeStampToken.SignerID);
    		
		    if(matches.Count!=1) return STF_TS_MALFORMAT;
		    
		    signers=matches.GetEnumerator();
		    signers.Reset();
		    signers.MoveNext();
            tsacert = (Org.BouncyCastle.X509.X509Certificate)signers.Current;
		    }
        
            try
            {
                // Validate checks the token's signature and its link to the certificate; any
                // exception from it is reported as STF_TS_INVALID_SIGNATURE.
                response.TimeStampToken.Validate(tsacert);
            }
            catch
            {
                return STF_TS_INVALID_SIGNATURE;
            }

		    return STF_TS_OK;
	    }
	


        /// <summary>
        /// Returns the DER encoding of the TSA GeneralName from TSTInfo, and the generation time as
        /// text in the "u" pattern yyyy-MM-dd HH:mm:ssZ. The TSA name is optional in a token; when
        /// it is absent, GetEncoded is called on null and throws.
        /// </summary>
        public uint STF_GetTSInfo(IntPtr hTSHandle, Byte[] pucTSResponse, uint uiTSResponseLength, ref Byte[] pucIssuerName, ref uint puiIssuerNameLength, ref Byte[] pucTime, ref uint puiTimeLength)
        {
		    if (hTSHandle != hTsaHandle)
			    return STF_TS_INVALID_INDATA;

            Org.BouncyCastle.Tsp.TimeStampResponse ts=new Org.BouncyCastle.Tsp.TimeStampResponse(pucTSResponse);
		    pucIssuerName=(ts.TimeStampToken.TimeStampInfo.Tsa).GetEncoded();
		    puiIssuerNameLength=(uint) pucIssuerName.Length;
            pucTime = System.Text.Encoding.Default.GetBytes(ts.TimeStampToken.TimeStampInfo.GenTime.ToString("u"));
		    puiTimeLength=(uint) pucTime.Length;
		    return STF_TS_OK;
	    }
	

        /// <summary>
        /// Parses the response once and fills the outputs for the selected item. Unknown selectors
        /// fall through to default, leaving the outputs as passed in, and still return STF_TS_OK.
        /// </summary>
        public uint STF_GetTSDetail(IntPtr hTSHandle,Byte[] pucTSResponse, uint uiTSResponseLength, uint uiItemnumber, ref Byte[] pucItemValue, ref uint puiItemValueLength)
        {
		    if (hTSHandle != hTsaHandle)
			    return STF_TS_INVALID_INDATA;
		
		    Org.BouncyCastle.Tsp.TimeStampResponse ts=new Org.BouncyCastle.Tsp.TimeStampResponse(pucTSResponse);

		    switch(uiItemnumber)
		    {
            case STF_TIME_OF_STAMP:
                pucItemValue = System.Text.Encoding.Default.GetBytes(ts.TimeStampToken.TimeStampInfo.GenTime.ToString("u"));
                puiItemValueLength = (uint)pucItemValue.Length;
			    break;
            case STF_CN_OF_TSSIGNER:
                pucItemValue = (ts.TimeStampToken.TimeStampInfo.Tsa).GetEncoded();
                puiItemValueLength = (uint)pucItemValue.Length;
			    break;
            case STF_ORINGINAL_DATA:
                pucItemValue = ts.TimeStampToken.TimeStampInfo.GetMessageImprintDigest();
                puiItemValueLength = (uint)pucItemValue.Length;
			    break;
            case STF_CERT_OF_TSSERVER:
                // The signer certificate lookup is the same as in STF_VerifyTSValidity: zero or
                // several matches on SignerID give STF_TS_MALFORMAT, and one match is returned as
                // DER.
                Org.BouncyCastle.X509.Store.IX509Store certs = ts.TimeStampToken.GetCertificates("Collection");
                System.Collections.ICollection matches = certs.GetMatches(ts.TimeStampToken.SignerID);

                if (matches.Count != 1) return STF_TS_MALFORMAT;

                System.Collections.IEnumerator signers = matches.GetEnumerator();
                signers.Reset();
                signers.MoveNext();
                Org.BouncyCastle.X509.X509Certificate tsacert = (Org.BouncyCastle.X509.X509Certificate)signers.Current;
                pucItemValue = tsacert.GetEncoded();
                puiItemValueLength = (uint)pucItemValue.Length;
			    break;
            case STF_CERTCHAIN_OF_TSSERVER:
                Org.BouncyCastle.X509.Store.IX509Store certs2 =ts.TimeStampToken.GetCertificates("Collection");
                // A null selector on the collection store returns every certificate. Those whose
                // serial number equals the signer's are skipped, and the rest are joined as Base64
                // DER separated by ';', e.g. "AAA;BBB". With no others the result is an empty byte
                // array.
                System.Collections.ICollection alls = certs2.GetMatches(null);
                string strchain = "";
                foreach (Org.BouncyCastle.X509.X509Certificate cert in alls )
                {
                    if (ts.TimeStampToken.SignerID.SerialNumber.Equals(cert.SerialNumber))
                        continue;
                    else
                        strchain += Convert.ToBase64String(cert.GetEncoded()) + ";";
                }
                strchain = strchain.TrimEnd(';');                    
                pucItemValue = System.Text.Encoding.Default.GetBytes(strchain);
                puiItemValueLength = (uint)pucItemValue.Length;
			    break;
            case STF_SOURCE_OF_TIME:
                // A fixed text encoded with Encoding.Default, not read from the response, so every
                // response gives the same bytes.
                pucItemValue=System.Text.Encoding.Default.GetBytes("中国科学院国家授时中心");
                puiItemValueLength=(uint) pucItemValue.Length;
			    break;
            case STF_TIME_PRECISION:
                // DER encoding of the optional accuracy field of TSTInfo; when the TSA omits it,
                // the call on null throws.
                pucItemValue = (ts.TimeStampToken.TimeStampInfo.Accuracy).GetEncoded();
                puiItemValueLength = (uint)pucItemValue.Length;
			    break;
            case STF_RESPONSE_TYPE:
                pucItemValue = System.Text.Encoding.Default.GetBytes(ts.TimeStampToken.TimeStampInfo.Policy);
                puiItemValueLength = (uint)pucItemValue.Length;
			    break;

            case STF_SUBJECT_COUNTRY_OF_TSSIGNER:
                Org.BouncyCastle.X509.Store.IX509Store certs9 = ts.TimeStampToken.GetCertificates("Collection");
                System.Collections.ICollection matches9 = certs9.GetMatches(ts.TimeStampToken.SignerID);

                if (matches9.Count != 1) return STF_TS_MALFORMAT;

                System.Collections.IEnumerator signers9 = matches9.GetEnumerator();
                signers9.Reset();
                signers9.MoveNext();
                Org.BouncyCastle.X509.X509Certificate cert9 = (Org.BouncyCastle.X509.X509Certificate)signers9.Current;
                // Reads the country (C) attribute of the signer certificate's subject. Exactly one
                // value yields its bytes; no value or several values yield null and length 0, and
                // the method still returns STF_TS_OK.
                System.Collections.IList values9 = cert9.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.C);
                if (values9.Count == 1)
                {
                    String val = (String)values9[0];
                    pucItemValue = System.Text.Encoding.Default.GetBytes(val);
                    puiItemValueLength = (uint)pucItemValue.Length;
                }
                else
                {
                    pucItemValue = null;
                    puiItemValueLength = 0;
                }
                break;
            case STF_SUBJECT_ORGNIZATION_OF_TSSIGNER:
                Org.BouncyCastle.X509.Store.IX509Store certs10 = ts.TimeStampToken.GetCertificates("Collection");
                System.Collections.ICollection matches10 = certs10.GetMatches(ts.TimeStampToken.SignerID);

                if (matches10.Count != 1) return STF_TS_MALFORMAT;

                System.Collections.IEnumerator signers10 = matches10.GetEnumerator();
                signers10.Reset();
                signers10.MoveNext();
                Org.BouncyCastle.X509.X509Certificate cert10 = (Org.BouncyCastle.X509.X509Certificate)signers10.Current;
                // Same as the country item, but for the organization (O) attribute.
                System.Collections.IList values10 = cert10.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.O);
                if (values10.Count == 1)
                {
                    String val = (String)values10[0];
                    pucItemValue = System.Text.Encoding.Default.GetBytes(val);
                    puiItemValueLength = (uint)pucItemValue.Length;
                }
                else
                {
                    pucItemValue = null;                    
                    puiItemValueLength = 0;
                }
                break;
            case STF_SUBJECT_CITY_OF_TSSIGNER:
                Org.BouncyCastle.X509.Store.IX509Store certs11 = ts.TimeStampToken.GetCertificates("Collection");
                System.Collections.ICollection matches11 = certs11.GetMatches(ts.TimeStampToken.SignerID);

                if (matches11.Count != 1) return STF_TS_MALFORMAT;

                System.Collections.IEnumerator signers11 = matches11.GetEnumerator();
                signers11.Reset();
                signers11.MoveNext();
                Org.BouncyCastle.X509.X509Certificate cert11 = (Org.BouncyCastle.X509.X509Certificate)signers11.Current;
                // Same rule for the locality (L) attribute: exactly one value, or null with length
                // 0.
                System.Collections.IList values11 = cert11.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.L);
                if (values11.Count == 1)
                {
                    String val = (String)values11[0];
                    pucItemValue = System.Text.Encoding.Default.GetBytes(val);
                    puiItemValueLength = (uint)pucItemValue.Length;
                }
                else
                {
                    pucItemValue = null;
                    puiItemValueLength = 0;
                }
                break;
            case STF_SUBJECT_EMAIL_OF_TSSIGNER:
                Org.BouncyCastle.X509.Store.IX509Store certs12 = ts.TimeStampToken.GetCertificates("Collection");
                System.Collections.ICollection matches12 = certs12.GetMatches(ts.TimeStampToken.SignerID);

                if (matches12.Count != 1) return STF_TS_MALFORMAT;

                System.Collections.IEnumerator signers12 = matches12.GetEnumerator();
                signers12.Reset();
                signers12.MoveNext();
                Org.BouncyCastle.X509.X509Certificate cert12 = (Org.BouncyCastle.X509.X509Certificate)signers12.Current;
                // Same rule for the e-mail (E) attribute of the subject DN.
                System.Collections.IList values12 = cert12.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.E);
                if (values12.Count == 1)
                {
                    String val = (String)values12[0];
                    pucItemValue = System.Text.Encoding.Default.GetBytes(val);
                    puiItemValueLength = (uint)pucItemValue.Length;
                }
                else
                {
                    pucItemValue = null;
                    puiItemValueLength = 0;
                }
                break;
            default:
			    break;
		    }
		
		    return STF_TS_OK;
	    }
        #endregion
    }


}

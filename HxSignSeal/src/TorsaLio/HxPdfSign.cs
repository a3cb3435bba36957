/*
 * Stamps seal images onto PDF pages as stamp annotations and adds a visible, timestamped digital
 * signature with iTextSharp, signing either on a local key device or in two phases with a mobile
 * signer. It also verifies and lists signatures, removes one, adds watermarks, and reports page
 * sizes and keyword positions. In a signing run, GetHashdata parses the request and calls
 * checkFile to open the source and a signature stamper over a temporary file. It then fetches seal
 * pictures into gsealsImageOut, lets GetLastPage choose the signature spot, draws the other seals
 * in DoAddAnnotation, and signs or returns the data to sign. For mobile certificates SetSignedData
 * or SetSignedDataQuaraRel later embeds the returned signature, copies the temporary file over the
 * source and uploads a seal log. The session lives in shared fields (g_reader, g_stp, g_sap,
 * g_sgn, btTosign, estimatedSize, strOsFile), which close and close2 release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509.Store;
using System.Management;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using iTextSharp.text.pdf.parser;
using System.Drawing.Imaging;
using Asn1 = Org.BouncyCastle.Asn1;
using Bc = Org.BouncyCastle;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using System.Web.Security;
using Rectangle = iTextSharp.text.Rectangle;
using Path = System.IO.Path;

namespace TorsaLio
{
    /// <summary>
    /// One instance holds one signing session at a time in its g_ fields. GetHashdata,
    /// DoAddAnnotation, SetSignedData and the close methods all read and replace the same reader,
    /// stamper and appearance, so calls on one instance must not overlap. The static keyword state
    /// is shared by every instance.
    /// </summary>
    public class HxPdfSign
    {
        //本库支持的PDF加载库
        private enum _UsingPdfLib
        {
            USE_PDFBOX_GS = 1,
            USE_ABCPDF = 2   
        }
        //SDK返回码定义
        public enum HxPdfRetCode
        {
            /// <summary>
            /// These values are returned as plain ints by the signing methods. For example,
            /// GetHashdata returns CERT_EXPIRED, DoAddAnnotation returns GETSESEAL_ERROR and
            /// SetSignedData returns SIGNATURE_VERIFY_FAILD, so renumbering a member changes what
            /// callers receive.
            /// </summary>
            SUCCESS = 0, UNDEFINED_ERR = 1, FILE_NOT_EXISTS = 2, NEED_SPEC_CERT = 3, OCX_SIGN_ERR = 4, SIGNCERT_UNFOUND = 5, SIGN_CONTENT_IS_NULL = 6
            , OCX_SIGN_CONTENT_IS_NULL = 7, PDF_PAGENO_ERR = 8, LIB_EXPIRED = 9, USBKEY_NOT_EXISTS = 10, USBKEY_GET_SLOT_ERR = 11, USBKEY_STATE_ERR = 12, USBKEY_PWS_ERR = 13
            , USBKEY_LOCKED = 14, USBKEY_CONNECT_ERR = 15, USBKEY_READ_SEAL_ERR = 16, USBKEY_SEAL_NOT_EXISTS = 17, USBKEY_READ_CERT_ERR = 18, USBKEY_CERT_NOT_FOUND = 19, 
            USBKEY_CLOSE_CONN_ERR = 20, USBKEY_SPEC_CERT_NOT_DS = 21, USBKEY_SAVE_SEAL_ERR = 22, USBKEY_COLOR_SEARL_ERR = 23, CERT_EXPIRED = 24, SHARE_MEMORY_OPEN_FAILED=25, SHARE_MEMORY_STATUS_CLEARED=26, SHARE_MEMORY_STATUS_NOTCOMPLETE=27,
            GET_TRIP_CERT_SEAL = 28, PARAM_IS_NULL = 29, REQUEST_ERROR = 30, SIGNATURE_VERIFY_FAILD = 31, GETSESEAL_ERROR = 32

        }
        //印章签章类型
        public enum SealSignType
        {
            //单盖章
            SEAL = 0,
            //二维码
            QRCODE = 1,
            //骑缝章(云签使用)
            QFSEAL = 2,
            //骑缝章
            MPSEAL = 3
        }
        //印章来源类型
        public enum SealType
        {
            //本地证书
            LOCAL =1,
            //远程证书           
            REMOTE = 2
        }

        /// <summary>
        /// 页签章位置模式定义
        /// </summary>
        public enum HxPdfSignPageMode
        {
            //指定页码
            SpecPageNo = 0,
            //最后一页
            LastPage = 1
            

        }
        /// <summary>
        /// 签章示意图位置定义
        /// </summary>
        public enum HxPdfSignPos
        {
            //中间
            CenterMiddle = 0,
            //中上
            TopMiddle = 1,
            //中下
            BottomMiddle = 2,
            //左上
            TopLeft = 3,
            //右上
            TopRight = 4,
            //左中
            CenterLeft = 5,
            //右中
            CenterRight = 6,
            //左下
            BottomLeft = 7,
            //右下
            BottomRight = 8,
            //指定位置
            SpecSignPos = 9
        }

        //证书类型
        private const string UKEK_CERT = "1";
        /// <summary>
        /// GetHashDateParam.CertType is compared with these two strings. "1" selects the key-device
        /// server endpoints and certType LOCAL. "2" selects the mobile endpoints and the two-phase
        /// signing path through m_mapMobileSign.
        /// </summary>
        private const string APP_CERT = "2";
        private X509Certificate2 CertBySelect;
        private Rectangle _rectSignArea;
        private System.Drawing.Rectangle _rectImgSignArea;

        //获取当前使用的pdf文件名
        private string GetCurUseFileName()
        {
            // Temporary names rotate over _iTmpFileNum slots. With _strTmpPdfFile "C:\a.pdf" and
            // _iCurUseFileNo 4, the result is "C:\a.pdf1.pdf", because 4 % 3 = 1.
            string strCurUseFileName = string.Format("{0}{1}.pdf", _strTmpPdfFile, _iCurUseFileNo % _iTmpFileNum);
            return strCurUseFileName;
        }
        /// <summary>
        /// Reads a display name from signcert, which must already be set; GetHashdata and
        /// SetSignedDataQuaraRel assign it. The subject is split on '=' and ',' into alternating
        /// key and value pieces. A value containing either character, or an odd number of pieces,
        /// makes the pairing below go out of range, and a repeated key makes Dictionary.Add throw.
        /// </summary>
        private string GetNameFormCert()
        {
            string cname = "";
            string strSubject = signcert.Subject.ToString();
            strSubject.Replace(" ", "");
            // Keys are used exactly as split, so every key after the first begins with the space
            // that follows its comma. The organisation lookup below is written with that leading
            // space.
            string[] strsubject = strSubject.Split(new char[] { '=', ',' });
            Dictionary<string, string> ssubject = new Dictionary<string, string>();
            for (int i = 0; i < strsubject.Length; i=i+2)
            {
                ssubject.Add(strsubject[i], strsubject[i + 1]);
            }
            // When an ST key exists, the CN is used only for one particular ST value, and the name
            // stays empty for any other value. Without ST, the organisation value is used, and a
            // subject without that key throws KeyNotFoundException.
            if ((ssubject.ContainsKey("ST")))
            {
                string sss = ssubject["ST"];
                if (("浙江" == sss))
                {
                    cname = ssubject["CN"];
                    
                }
            }
            else
            {
                cname = ssubject[" O"];
            }
            return cname;
        }
        //获取下一个要使用的pdf文件名
        private string GetNextUseFileName()
        {
            // The counter is advanced before formatting, so calls starting from 0 cycle through
            // slots 1, 2, 0, 1 and so on. _iMaxUseFileNo keeps the highest number handed out so
            // far.
            _iCurUseFileNo++;
            _iMaxUseFileNo = Math.Max(_iMaxUseFileNo, _iCurUseFileNo);

            string strCurUseFileName = string.Format("{0}{1}.pdf", _strTmpPdfFile, _iCurUseFileNo % _iTmpFileNum);
            return strCurUseFileName;
        }
        public const string m_strSM4Key = "SM4_KEY_PLACEHOLDER";
        string m_strSignId = "";
        public string m_strUserMac = "";
        string m_strPath = "";
        /// <summary>
        /// Base path for the rotating temporary files. RemoveSignature sets it to the file being
        /// processed, and a slot digit plus ".pdf" or ".png" is appended to it.
        /// </summary>
        private string _strTmpPdfFile;//临时文件名称
        /// <summary>
        /// Number of rotating slots, so a fourth request reuses the path of the first slot in the
        /// cycle.
        /// </summary>
        private const int _iTmpFileNum = 3;//临时文件个数
        /// <summary>
        /// GetHashdata compares signcert.SignatureAlgorithm.Value with this OID. Only certificates
        /// carrying it are signed; any other certificate gets an unsupported-certificate error.
        /// </summary>
        public const string SM2SM3ALG = "1.2.156.10197.1.501";//签名算法类型

        //签章图片region
        private PdfSignatureAppearance g_sap;
        //证书
        private X509Certificate2 signcert ;
        /// <summary>
        /// Temporary output PDF that the signature stamper writes into. checkFile creates it under
        /// FilrTmpDir, and the finishing steps copy it over the source and delete it.
        /// </summary>
        string strOsFile;
        /// <summary>
        /// GetHashdata sets this to the TEMP folder plus hxTemp before checkFile runs. checkFile
        /// creates the folder and builds strOsFile inside it, and FileDirDelete empties it once
        /// signing finishes.
        /// </summary>
        string FilrTmpDir;
        private string m_strHxSignBase64String = "";


        public string StrHxSignBase64String
        {
            get { return m_strHxSignBase64String; }
            set { m_strHxSignBase64String = value; }
        }
        public string StrPath
        {
            get { return m_strPath; }
            set { m_strPath = value; }
        }
        /// <summary>
        /// GetPdfSignatureCount sets it to "#OK" or "#" plus an error, and GetAllPageWidth sets it
        /// to a bare exception message.
        /// </summary>
        public string ErrMsg
        {
            get { return m_strErrMsg; }

        }
        public X509Certificate2 Certificate
        {
            get { return m_Certificate; }
            set { m_Certificate = value; }

        }

        /// <summary>
        /// Signing container passed to MakeSignature.SignDetached. GetHashdata fills its seal type,
        /// certificate and device name before each local signature.
        /// </summary>
        HxPdfSignature hps = new HxPdfSignature();
        /// <summary>
        /// checkFile sets it only after the file opened successfully. SetSignedData copies the
        /// signed temporary file back onto this path, and HxGetPageCount falls back to it for an
        /// empty argument.
        /// </summary>
        private string m_strPdfFileName = "";//经过验证比较后最新的要传入的名字
        //签名信息赋值
        public string sgCreator =  "JAPDFSEAL V" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + " © 2015 Example Software Co.,Ltd[www.vendor.example]";
        //云签
        static CloudSignPdfParamIn m_cSignIn = new CloudSignPdfParamIn();
        /// <summary>
        /// Static, so every instance shares it. GetPositionByKeyWord stores the file path and
        /// keyword here, and MyTextRenderListener reads the keyword from it while page text is
        /// parsed. Two keyword searches running at the same time would overwrite each other's
        /// keyword.
        /// </summary>
        static keyPointWite s_cSignIn = new keyPointWite();

        //是否拥有pdf文档的密码
        byte[] _PdfPassword = null;
        //骑缝章实现
        private List<PdfSigner.SignInfo> _ltMPPreList = new List<PdfSigner.SignInfo>();
        /// <summary>
        /// Seal ids already added to g_SealInfo during the current GetHashdata call, so each seal
        /// is logged once in UploadSeallog however many positions use it. GetHashdata clears it at
        /// the start.
        /// </summary>
        private List<string> _sealIdList = new List<string>();
        private int _iCurUserImageNo = 0;
        private int _iMaxUseFileNo = 0;
        private SealType m_enumSealType = default(SealType);
        private string _strFileName = "";
        //获取图像展示位置
        private string GetimagePath()
        {
            // Has its own counter but shares _iMaxUseFileNo with GetNextUseFileName. With base
            // "C:\a" and the counter moving from 2 to 3, the result is "C:\a0.png".
            _iCurUserImageNo++;

            _iMaxUseFileNo = Math.Max(_iMaxUseFileNo, _iCurUserImageNo);

            string strCurUserImageNo = string.Format("{0}{1}.png", _strTmpPdfFile, _iCurUserImageNo % _iTmpFileNum);//图片存放地址
            return strCurUserImageNo;
        }



        //当前使用的临时文件编号
        private int _iCurUseFileNo = 0;
        //保存盖够章的章组服务器传入的盖章组list
        private List<SealServer.Seals> g_SealInfo = new List<SealServer.Seals>();
            //printserver
            string m_strServer = "";
        /// <summary>
        /// Side length, in PDF points, of the square a seal occupies. Each seal entry in
        /// DoAddAnnotation and GetHashdata overwrites it with its SealWidth before drawing.
        /// PDFAddinamge, PDFAddSealAnnotation and the bounds checks read it, so it must be set
        /// before they run.
        /// </summary>
        int m_strsgnwith = 119;
        /// <summary>
        /// Produces the numeric id that GetHashdata stores as the signature's Reason.
        /// </summary>
        private IdWorker idworker = new IdWorker(1);
        //pdf文件读取器

        private PdfReader g_reader = null;
        //个人单独签 盖档章的印章对象
        private PdfPKCS7 g_sgn = null;
        /// <summary>
        /// Bytes the mobile signer must sign. DoAppSignDetached fills it through a ref parameter,
        /// and SetSignedData checks the returned signature against it.
        /// </summary>
        private byte[] btTosign = null;
        //PDF文件输出流
        private PdfStamper g_stp = null;
        /// <summary>
        /// Space reserved in the PDF for the signature contents. The first signing phase sets it,
        /// and the second phase must receive the same value to embed the signature into that space.
        /// </summary>
        int estimatedSize = 0; 
        //输出文件流
        FileStream fsPdf = null;
        private ArrayList _alSignedList = new ArrayList();
        SealServer.GetQrcodeParamIn m_qrParIn = new SealServer.GetQrcodeParamIn();
        //签章证书
        string m_strCertbase64 = "";
        //ukey名称
        string m_strSkfName="";

        int m_iKeytype = 0;
        /// <summary>
        /// Parameters of the current signing request. GetHashdata parses it and
        /// SetSignedDataQuaraRel parses it again. SetSignedData and UploadSeallog read the
        /// time-server URL, app id and secret from it.
        /// </summary>
        private SealServer.GetHashDateParam hashParam = new SealServer.GetHashDateParam();
        private BaseResult baseRet = new BaseResult();

        String m_strErrMsg = "";

        X509Certificate2 m_Certificate = null;

        private int _iSavedFileNo = 0;
        //印章服务器返回的印章图片列表
        private SealServer.sealsImgInfo gsealsImageOut = new SealServer.sealsImgInfo();
        //移动证书批量签章：各文件待完成的签章对象
        private Dictionary<string, Tuple<PdfSignatureAppearance, PdfPKCS7, PdfStamper, PdfReader>> m_mapMobileSign = new Dictionary<string, Tuple<PdfSignatureAppearance, PdfPKCS7, PdfStamper, PdfReader>>();


        public HxPdfSign()
        {


        }

        //是否是像素点索引图
        private static bool IsPixelFormatIndexed(PixelFormat imgPixelFormat)
        {
            // Linear search of the table below; Undefined and DontCare also count as indexed here.
            foreach (PixelFormat pf in indexedPixelFormats)
            {
                if (pf.Equals(imgPixelFormat))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Per-user application data folder; WriteLogFile creates it on first use.
        /// </summary>
        public static string LOG_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            + "\\Galtenix\\TorsaLio\\log";


        private static PixelFormat[] indexedPixelFormats =
        {
            PixelFormat.Undefined, PixelFormat.DontCare,
            PixelFormat.Format16bppArgb1555, PixelFormat.Format1bppIndexed, PixelFormat.Format4bppIndexed,
            PixelFormat.Format8bppIndexed
        };

        //写入日志记录
        public static void WriteLogFile(string p_strLogMsg, bool p_bFlag)
        {
            try
            {
                StackTrace st = new StackTrace();
                StackFrame sf = st.GetFrame(1);

                System.Reflection.MethodBase method = sf.GetMethod();


                if (!Directory.Exists(LOG_PATH)) Directory.CreateDirectory(LOG_PATH);
                // One log file per day and per thread. The name combines the date, the thread's
                // hash code and a pool-thread marker, so concurrent threads append to different
                // files.
                int threadid = System.Threading.Thread.CurrentThread.GetHashCode();
                string threadtype = System.Threading.Thread.CurrentThread.IsThreadPoolThread ? "poolthread" : "";

                string filepath = LOG_PATH + "\\LogFile-" + DateTime.Now.ToString("yyyy-MM-dd") + "-" + threadid + threadtype + ".txt";
                string logmsg = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + "]" + p_strLogMsg + Environment.NewLine;

                // AppendAllText opens, appends and closes the file on every call, so each line is
                // on disk before the method returns.
                File.AppendAllText(filepath, logmsg);

            }
            catch (Exception ex)
            {
                // A failure to write the log is rethrown, so a logging error aborts the operation
                // that was logging.
                throw ex;
            }
        }

        public bool VerifySM2SignedData(string pubKey,string msg,string signdata)
		{
            // pubKey is the hex form of an encoded curve point, msg is passed as its UTF-8 bytes
            // and signdata is Base64. Malformed hex, Base64 or point data throws rather than
            // returning false.
            HxSM2Sharp.SM2 sm2 = HxSM2Sharp.SM2.Instance;
            return sm2.Verify(sm2.ecc_curve.DecodePoint(Bc.Utilities.Encoders.Hex.Decode(pubKey)), Encoding.UTF8.GetBytes(msg), Convert.FromBase64String(signdata));
        }

        /// <summary>
        /// 返回一个pdf文件的签章数量
        /// </summary>
        /// <param name="p_strPdfFileName">pdf文件路径</param>
        /// <param name="p_strPdfFilePsd">pdf文件密码</param>
        /// <returns>
        /// 返回PDF文件签名列表数量，如果返回<0则表示失败
        /// </returns> 
        public int GetPdfSignatureCount(string p_strPdfFileName, string p_strPdfFilePsd)
        {
            try
            {

                HxPdfRetCode _retcode = HxPdfRetCode.SUCCESS;

                m_strErrMsg = "#OK";

                byte[] pdfFilePsd = null;

                // An empty password string means no password. Otherwise the ASCII bytes are
                // passed, so non-ASCII characters are replaced by '?' before the PDF reader sees
                // them.
                if (p_strPdfFilePsd != "")
                {
                    pdfFilePsd = System.Text.Encoding.ASCII.GetBytes(p_strPdfFilePsd);
                }

                PdfReader reader = new PdfReader(p_strPdfFileName, pdfFilePsd);

                AcroFields formFields = reader.AcroFields;

                List<string> sigNames = formFields.GetSignatureNames();

                reader.Close();

                return sigNames.Count;

            }
            catch (Exception ex)
            {
                // Any failure, including a missing file or a wrong password, returns -2 with
                // ErrMsg set to "#" plus the exception message. A file without signatures returns
                // 0.
                m_strErrMsg = "#" + ex.Message;
                return (int)-2;
            }
        }
        //读取pdf总页数
        public int HxGetPageCount(string p_strPdfFileName)
        {
            PdfReader reader = null;
            int iPageCount = 0;
            try
            {
                // An empty path falls back to the file remembered by checkFile. Any failure,
                // including a missing file, returns -1.
                if (p_strPdfFileName == "")
                {
                    reader = new iTextSharp.text.pdf.PdfReader(m_strPdfFileName);
                }
                else
                {
                    reader = new iTextSharp.text.pdf.PdfReader(p_strPdfFileName);
                }
                iPageCount = reader.NumberOfPages;

                reader.Close();

                return iPageCount;
            }
            catch
            {
                if (reader != null) reader.Close();

                return -1;
            }
        }
        //给pdf文件添加水印
        public int AddPDFWatermark(string inputfilepath, string strfFillOracity, string strModelPic)
        {
            //写日志
            WriteLogFile("给" + inputfilepath + "添加水印", true);
            float fFillOracity = 1f;
            PdfReader reader = null;
            PdfStamper stamper = null;
            // An empty watermark text is replaced by a fixed label followed by the current date
            // and time.
            if (strModelPic == "")
                strModelPic = "招投标" + DateTime.Now.ToString();

            //临时生成一个文件名
            string strTmpFileName = DateTime.Now.ToString("yyyyMMddhhmmssfff") + ".pdf";
            // bDone becomes true only after every page has been stamped. The finally block copies
            // the temporary file over the input only in that case, so a failed run leaves the
            // input untouched.
            bool bDone = false;
            try
            {
                //读取pdf
                reader = new PdfReader(inputfilepath);

                // The temporary name has no folder, so the file is created in the current working
                // directory.
                stamper = new PdfStamper(reader, new FileStream(strTmpFileName, FileMode.Create));
                //pdf单页数
                int inputFilePageCount = reader.NumberOfPages;

                PdfContentByte over;
                // The font is loaded from a fixed Windows font path. If the font is missing, the
                // exception is caught below and -1 is returned.
                BaseFont sgbase = BaseFont.CreateFont("C:\\WINDOWS\\Fonts\\SIMFANG.TTF", "Identity-H", true);

                PdfGState gs = new PdfGState();

                //循环每页
                for (int i = 0; i < inputFilePageCount; i++)
                {
                    //获取该页的大小
                    Rectangle pageSize = reader.GetPageSize(i + 1);
                    //高度和宽度确定
                    float width = pageSize.Width;
                    float height = pageSize.Height;

                    //放置内容的管道
                    over = stamper.GetOverContent(i + 1);

                    // The opacity text is parsed for every page; a value that does not parse gives
                    // full opacity 1.
                    if (!float.TryParse(strfFillOracity, out fFillOracity))
                        fFillOracity = 1f;

                    gs.FillOpacity = fFillOracity;
                    over.SetGState(gs);


                    over.BeginText();
                    over.SetFontAndSize(sgbase, 30);

                    // len is the drawn width of the text at size 30. height1 is the ascent plus
                    // descent at size 40 and is used as the second spacing term.
                    float len = over.GetEffectiveStringWidth(strModelPic, false);
                    //斜体的高度
                    float height1 = sgbase.GetAscentPoint(strModelPic, 40) + sgbase.GetDescentPoint(strModelPic, 40);

                    float cos = (float)Math.Cos((45) * Math.PI / 180);
                    float sin = (float)Math.Sin((45) * Math.PI / 180);

                    float y = 0;
                    // The text is tiled at 45 degrees. With len 200 and height1 20, each outer
                    // step is 200·0.707·0.5 + 20·0.707·0.5 ≈ 77.8 points and each inner step is
                    // 200·0.707 + 20·0.707 ≈ 155.6 points. The outer variable runs across the page
                    // width and is passed as the x coordinate; the inner one runs up the height
                    // and is passed as y.
                    for (; y < pageSize.Width; y = y + (len * cos * 0.5f) + (height1 * sin * 0.5f))
                    {
                        for (float x = -10 * sin; x < pageSize.Height; x = x + (len * sin) + (height1 * cos))
                        {
                            over.ShowTextAligned(Element.ALIGN_CENTER, strModelPic, y, x, 45);
                        }
                    }

                    //结束设置
                    over.EndText();
                }
                bDone = true;

            }
            catch (Exception e1)
            {
                string _strErrMsg = e1.Message.Trim();
                return -1;
            }
            finally
            {
                // The stamper is closed before the reader and before the copy, because closing it
                // finishes writing the temporary file.
                if (stamper != null) stamper.Close();
                if (reader != null) reader.Close();

                //水印全部加完才覆盖原文件
                if (bDone) File.Copy(strTmpFileName, inputfilepath, true);

                // The temporary file is deleted whether or not it was copied over the input.
                File.Delete(strTmpFileName);
            }

            return 0;
        }
        public void UploadSeallog(SealServer.GetHashDateParam pParam, string strCname)
        {
            // The strCname argument is replaced by the name read from signcert, so signcert must
            // be set before this runs.
            strCname = GetNameFormCert();
            SealServer.CSealService sservice = new SealServer.CSealService(pParam.Timesvrurl);
            //开始盖章写日志
            SealServer.UploadLog log = new SealServer.UploadLog();
            log.appid = pParam.Timeappid;
            // This time is the culture-dependent default date string, not the yyyyMMddHHmmss stamp
            // used by the other requests. It is hashed exactly as sent.
            log.time = DateTime.Now.ToLocalTime().ToString();
            // The request signature is the SHA-256 hex of app id, time string and time-server
            // secret, concatenated in that order.
            log.signature = Hxsh256.Sha256Hex(log.appid+ log.time+ pParam.Timesecert);
            log.cnName = strCname;
            // One request is sent for each seal recorded in g_SealInfo, reusing one log object
            // with its seal type and id replaced each time. With no recorded seals nothing is
            // sent. Sealtype must convert to an int or Convert.ToInt32 throws. No reply object is
            // passed, so server answers are not read.
            foreach (SealServer.Seals item in g_SealInfo)
            {
                log.sealType = Convert.ToInt32(item.Sealtype);
                log.sealId = item.Sealguid;

                sservice.ServiceCallByJson("/api/UploadSealLog", log, null);

            }
            
        }


        //判断pdf文件是否有签章
        //p_strVerifyResult 如果验证通过，则是表示该LIST列表的JSON
        public bool VerifyPdfSignature(string p_strPdfFileName, string p_strPdfFilePsd, string p_strSignName, ref string p_strVerifyResult)
        {
            WriteLogFile("进入签章验证接口" + p_strPdfFileName, true);
            PdfReader reader = null;

            try
            {


                byte[] pdfFilePsd = null;

                if (p_strPdfFilePsd != "")
                {
                    pdfFilePsd = System.Text.Encoding.ASCII.GetBytes(p_strPdfFilePsd);
                }

                reader = new PdfReader(p_strPdfFileName, pdfFilePsd);

                if (reader == null)
                {
                    WriteLogFile("PdfReader 对象创建失败", true);
                    p_strVerifyResult = "PdfReader 对象创建失败";
                    return false;
                }


                AcroFields formFields = reader.AcroFields;

                List<string> sigNames = formFields.GetSignatureNames();

                // A file without signatures returns false with a message starting with '#', as
                // exceptions do. Callers tell success apart by the return value.
                if (sigNames.Count == 0)
                {
                    if (reader != null) reader.Close();
                    p_strVerifyResult = "#没有发现签章";
                    return false;
                }


                VerifyRetrunList verList = new VerifyRetrunList();

                verList.VerList = new List<VerifyRetrun>();

                for (int k = 0; k < sigNames.Count; k++)
                {
                    string name = sigNames[k];
                    // Fields that IsOesSignature reports for revision 0 produce no entry in the
                    // result.
                    if (formFields.IsOesSignature(name, 0))
                    {
                        //说明是签章

                    }
                    else
                    {
                        bool verified = false;
                        VerifyRetrun cvr = new VerifyRetrun();
                        PdfPKCS7 pk = null;
                        // A non-empty p_strSignName limits the result to the field with exactly
                        // that name.
                        if (p_strSignName != "" && p_strSignName != name)
                        {
                            continue;
                        }
                        // The last field in the list is verified with false and every earlier
                        // field with true.
                        if (k == sigNames.Count - 1)
                        {
                            pk = formFields.VerifySignature(name, false);//boolean 是否做了修订
                            verified = pk.Verify();
                        }
                        else
                        {
                            pk = formFields.VerifySignature(name, true);//boolean 是否做了修订
                            verified = pk.Verify();
                        }
                        if (pk == null)
                        {
                            continue;
                        }

                        DateTime dt = pk.SignDate;
                        WriteLogFile("进入签章验证", true);


                        // The first certificate in the signature is treated as the signer. Its
                        // issuer and subject strings are split into key/value pairs as in
                        // GetNameFormCert, with the same throwing cases.
                        var originalCert = pk.Certificates[0];
                        //签发者证书
                        string strIssuServer = originalCert.IssuerDN.ToString();
                        //证书信息格式切割
                        string[] strsubserver = strIssuServer.Split(new char[] { '=', ',' });

                        string strSubject = originalCert.SubjectDN.ToString();
                        WriteLogFile("VerifyPdfSignature 证书内容为:" + strSubject, true);
                        strSubject.Replace(" ", "");
                        string[] strsubject = strSubject.Split(new char[] { '=', ',' });
                        //签章者
                        cvr.signerinfo = strSubject;

                        Dictionary<string, string> ssubserver = new Dictionary<string, string>();
                        //转换签发者数据
                        for (int i = 0; i < strsubserver.Length; i = i + 2)
                        {
                            ssubserver.Add(strsubserver[i], strsubserver[i + 1]);
                        }

                        Dictionary<string, string> ssubject = new Dictionary<string, string>();
                        //转换拥有者数据
                        for (int i = 0; i < strsubject.Length; i = i + 2)
                        {
                            ssubject.Add(strsubject[i], strsubject[i + 1]);
                        }
                        //当前时间戳
                        string tsaInfo = "";
                        // With a timestamp token, the text gives the token time in local time, the
                        // local standard time-zone name and the organisation of the timestamp
                        // authority. Without a token it gives the signing date stored in the
                        // signature.
                        if (pk.TimeStampToken != null)
                        {
                            DateTime time = TimeZone.CurrentTimeZone.ToLocalTime(pk.TimeStampDate);
                            tsaInfo = string.Format("时间戳时间：{0}[{1}]&&时间戳提供者：{2}",
                                time.ToString("yyyy-MM-dd HH:mm:ss"),
                                     System.TimeZone.CurrentTimeZone.StandardName,
                                     ((Asn1.X509.X509Name)pk.TimeStampToken.TimeStampInfo.Tsa.Name).GetValueList(Asn1.X509.X509Name.O)[0]
                                );
                            
                        }
                        else
                        {
                            tsaInfo = string.Format("\n签章时间：{0}", dt.ToString("yyyy-MM-dd HH:mm:ss"));
                        }

                        cvr.tsaInfo = tsaInfo;
                        cvr.verifyCode = 0;
                        // For one particular issuer CN the signer is the subject CN, otherwise the
                        // subject O. An issuer without CN, or a subject without the chosen key,
                        // throws. That exception ends the whole verification with false.
                        if (ssubserver["CN"] == "ZJCA OCA1")
                        {
                            cvr.signer = ssubject["CN"];
                            
                        }
                        else
                        {
                            cvr.signer = ssubject["O"];

                        }
                        // An empty or null signer name falls back to the full subject string.
                        if ((cvr.signer == "")|| (cvr.signer == null))
                            cvr.signer = cvr.signerinfo;
                        // A failed cryptographic check is still listed, with verifyCode -1; 0
                        // means the signature verified.
                        if (!verified)
                        {
                            cvr.verifyCode = -1;
                        }

                        verList.VerList.Add(cvr);

                        GC.Collect();
                    }
                }

                reader.Close();

                // The result is the JSON of the whole list. It may be empty when every field was
                // skipped or filtered out, and true is still returned.
                p_strVerifyResult = verList.ToJsonString();

                return true;
            }
            catch (Exception ex)
            {
                if (reader != null) reader.Close();

                // MessageBox.Show blocks until the user closes it, so an error here waits for user
                // interaction before returning.
                MessageBox.Show(ex.Message);
                p_strVerifyResult = "#" + ex.Message;

                return false;
            }
        }
        public void ClearKeyPin()
        {
            HxSKF.HxSKFHelper.Hx_CleanKeyPIn();
        }
        //返回文件签章信息
        public string GetSignInfo(string p_strPdfFileName, string p_strPdfFilePsd)
        {
            // Always returns JSON. RetCode is 0 with one entry per signature the reader could
            // parse, or -1 with ErrMsg for an unsigned or unreadable file.
            SignInfoList ret = new SignInfoList();

            

            ret.SigninfoList = new List<Signinfo>();
            
            WriteLogFile("GetSignInfo in" + p_strPdfFileName, true);
            PdfReader reader = null;

            try
            {
                byte[] pdfFilePsd = null;
                
               if (p_strPdfFilePsd != "")
                {
                    pdfFilePsd = System.Text.Encoding.ASCII.GetBytes(p_strPdfFilePsd);
                }

                reader = new PdfReader(p_strPdfFileName, pdfFilePsd);

                if (reader == null)
                {
                    WriteLogFile("PdfReader 对象创建失败", true);
                    ret.RetCode = -1;
                    ret.ErrMsg = "PdfReader 对象创建失败";
                    return ret.ToJsonString();
                }


                AcroFields formFields = reader.AcroFields;

                List<string> sigNames = formFields.GetSignatureNames();

                if (sigNames.Count == 0)
                {
                    if (reader != null) reader.Close();
                    ret.RetCode = -1;
                    ret.ErrMsg = "文件无签章";
                    return ret.ToJsonString();
                }


                for (int k = 0; k < sigNames.Count; k++)
                {
                    string strPos = "";
                    string name = sigNames[k];
                    IList<AcroFields.FieldPosition> fld = formFields.GetFieldPositions(name);

                    Signinfo sinfo = new Signinfo();
                    PdfPKCS7 pk = null;


                   // This VerifySignature overload also returns, through strPos, a string that is
                   // stored as signContentsBase64. Fields it cannot parse come back null and are
                   // skipped.
                   pk = formFields.VerifySignature(name, ref strPos);
                    if (pk == null)
                    {
                        continue;
                    }

                    //获取文件hash
                    sinfo.fileHash = Convert.ToBase64String(pk.SignedDigest);
                    sinfo.signContentsBase64 = strPos;

                    // Base64 of the signature's raw signed data; fileHash above holds the digest
                    // the signature covers.
                    sinfo.signparam = Convert.ToBase64String(pk.SignedRSAdata);

                    ret.SigninfoList.Add(sinfo);

                }

                reader.Close();

                ret.RetCode = 0;

                return ret.ToJsonString();
            }
            catch (Exception ex)
            {
                if (reader != null) reader.Close();

                MessageBox.Show(ex.Message);

                ret.RetCode = -1;
                ret.ErrMsg = ex.Message;
                return ret.ToJsonString();
            }
        }
        public bool VerifyLastSign(PdfReader reader)
        {
            WriteLogFile("进入签章验证", true);
            // Only the final signature field is examined, because the loop starts at the last
            // index. A file with no signatures, or a last field that is skipped by name or cannot
            // be parsed, returns true.
            bool verified = true;

            try
            {

                AcroFields formFields = reader.AcroFields;

                List<string> sigNames = formFields.GetSignatureNames();

                if (sigNames.Count == 0)
                {
                    return true;
                }
                string strs = "Signature";
                for (int k = sigNames.Count - 1; k < sigNames.Count; k++)
                {
                    string name = sigNames[k];

                    int i = name.IndexOf(strs);
                    // The field is checked only if its name contains "Signature" or starts with
                    // "hx", the prefix GetHashdata gives its own fields.
                    if (-1 == i && !name.StartsWith("hx"))
                    {
                        continue;
                    }
                    PdfPKCS7 pk = formFields.VerifySignature(name, false);//boolean 是否做了修订
                    if (pk == null)
                    {
                        continue;
                    }

                    if (k == sigNames.Count - 1)
                    {
                        verified = pk.Verify();
                    }
                }

                WriteLogFile("出签章验证", true);


                return verified;

            }
            catch (Exception ex)
            {
                // On error the caller's reader is closed here, so the caller must not use it
                // afterwards, and false is returned after a message box.
                if (reader != null) reader.Close();

                MessageBox.Show(ex.Message);
                return false;
            }
        }

        private static void writeSealAnnotation(PdfReader pdfReader, PdfStamper pdfStamper, iTextSharp.text.Image image, Rectangle rectreg, string signId, int iPageNo, int OddFlag)
        {
            try
            {
                // The template is a square whose side is the image's smaller dimension. The image
                // is scaled to that square without keeping its aspect ratio, and the annotation
                // rectangle decides the final size on the page. Exceptions are shown in a message
                // box and swallowed, so PDFAddinamge still returns 0 after a failure here.
                PdfContentByte over = pdfStamper.GetOverContent(iPageNo);
                //创建印章模板
                PdfTemplate pt = PdfTemplate.CreateTemplate(pdfStamper.Writer, image.Height < image.Width ? image.Height : image.Width
                    , image.Height < image.Width ? image.Height : image.Width);
                // OddFlag carries the page's /Rotate value in degrees. It is converted to radians
                // and added to the image's current rotation, so a page rotated by 90 turns the
                // image by a further π/2.
                if (OddFlag != 0) //页面有旋转时印章同步旋转
                {
                    image.Rotation = image.GetImageRotation() + (float)(OddFlag * Math.PI / 180);
                }
                image.ScaleAbsoluteHeight(image.Height < image.Width ? image.Height : image.Width);
                image.ScaleAbsoluteWidth(image.Height < image.Width ? image.Height : image.Width);
                pt.AddImage(image);


                PdfAnnotation signnote = createSealAnnotation(pdfStamper.Writer, rectreg, signId, pt);

                over.AddAnnotation(signnote, true);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        //产生注释对象
        public static PdfAnnotation createSealAnnotation(PdfWriter writer, Rectangle rectangle, string signId, PdfTemplate pdfTemplate)
        {
            // The sign id serves as contents, name, title and subject. SUBJECT is put twice, so
            // the id is the value that remains. RemoveSignature later picks seal stamps by the
            // length of this title.
            PdfAnnotation annot = PdfAnnotation.CreateStamp(writer, rectangle, signId, signId);
            annot.Title = signId;

            PdfDate date = new PdfDate();
            annot.Put(PdfName.CREATIONDATE, date);
            annot.Put(PdfName.M, date);
            annot.Put(PdfName.TYPE, PdfName.ANNOT);
            // 132 is Print (4) plus Locked (128) among the PDF annotation flags, so the stamp
            // prints and cannot be moved or deleted in a viewer. NM gets a fresh 32-character
            // GUID.
            annot.Flags = 132;
            annot.Put(PdfName.SUBJECT, new PdfString("hxAnnot"));
            annot.Put(PdfName.SUBJECT, new PdfString(signId));
            annot.Put(PdfName.NM, new PdfString(Guid.NewGuid().ToString("N")));
            annot.SetAppearance(PdfName.N, pdfTemplate);
            return annot;
        }

        //根据硬盘序列号生成授权标识
        public string GetLiciense()
        {
            // Uses the serial number of the first physical medium that reports one.
            ManagementClass mc = new ManagementClass("Win32_PhysicalMedia");
            ManagementObjectCollection moc = mc.GetInstances();
            string strSerialNumber = null;
            HashAlgorithm hashAlg;
            byte[] btSerial, btHash;
            foreach (ManagementObject mo in moc)
            {
                if (mo.Properties["SerialNumber"] != null && mo.Properties["SerialNumber"].Value != null)
                {
                    strSerialNumber = mo.Properties["SerialNumber"].Value.ToString();
                    break;
                }
            }
            // Machines where no medium reports a serial number all fall back to the same fixed
            // string and so get the same identifier. The result is the Base64 of the MD5 of the
            // serial's UTF-8 bytes, always 24 characters.
            if (strSerialNumber == null || strSerialNumber == "")
            {
                strSerialNumber = "HXPDF";
            }
            Trace.WriteLine("SerialNumber=" + strSerialNumber);
            hashAlg = HashAlgorithm.Create("MD5");
            btSerial = Encoding.UTF8.GetBytes(strSerialNumber);
            btHash = hashAlg.ComputeHash(btSerial);
            return Convert.ToBase64String(btHash);
        }

        //页面旋转角度是否为90或270
        private bool IsOdd(int num)
        {
            // Integer division by 90, then parity. 90 gives 1 (true), 180 gives 2 (false), 270
            // gives 3 (true), 45 gives 0 (false). -90 gives -1, whose remainder -1 is not 1, so
            // negative quarter turns count as not swapped.
            return num / 90 % 2 == 1;
        }

        public string GenerateMD5(string txt)
        {
            WriteLogFile("1", true);
            using (MD5 md5 = MD5.Create())
            {
                // The text is encoded with the system default code page, so the digest of
                // non-ASCII text depends on the machine's code page. The output is 32 lowercase
                // hex digits.
                byte[] inputBytes = Encoding.Default.GetBytes(txt);
                WriteLogFile("2", true);
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                StringBuilder sb = new StringBuilder();
                WriteLogFile("3", true);
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        //根据印章id获取印章信息
        public SealServer.SealImginfo getSealinfo(string strselaid)
        {
            // Returns the first entry whose sealid matches exactly, or null when none does.
            // Callers in DoAddAnnotation treat null as an unknown seal.
            if (gsealsImageOut.data.Count > 0)
            {
                foreach (SealServer.SealImginfo item in gsealsImageOut.data)
                {
                    if (item.sealid == strselaid)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        //设置印章图片列表
        public void SetSealListData(string strSealList)
        {
            // Alternative to GetsealimgList when the caller already holds the seal-list JSON; it
            // fills the same gsealsImageOut.
            gsealsImageOut.FromJsonString(strSealList);
        }

        //获取证书对应的印章列表
        public void GetsealimgList(SealServer.GetHashDateParam hashParam)
        {
            // Requests the seal pictures for the certificate stored by SetCertbase64 and writes
            // the reply straight into gsealsImageOut.
            SealServer.CSealService sservice = new SealServer.CSealService(hashParam.Serverurl);
            SealServer.GetImageInfoIn imageIn = new SealServer.GetImageInfoIn();
            imageIn.appid = hashParam.Appid;
            imageIn.cert = m_strCertbase64;
            imageIn.time = DateTime.Now.ToString("yyyyMMddHHmmss");
            // hashdata is the lowercase MD5 hex of app id, yyyyMMddHHmmss timestamp and secret.
            // The seal-data request in DoAddAnnotation and the QR-code request build it the same
            // way.
            imageIn.hashdata = FormsAuthentication.HashPasswordForStoringInConfigFile(imageIn.appid + imageIn.time + hashParam.Secret, "MD5").ToLower();
            // A CertType other than "1" or "2" sends no request and leaves the previous list in
            // place.
            switch (hashParam.CertType)
            {
                case UKEK_CERT:
                    imageIn.certType = "LOCAL";
                    sservice.ServiceCallByJson("/api/eseal/getseallistbycert", imageIn, gsealsImageOut);
                    break;
                case APP_CERT:
                    imageIn.certType = "MOBILE";
                    sservice.ServiceCallByJson("/api/sealManage/getSealListForSign", imageIn, gsealsImageOut);
                    break;
            }
        }

        //检查并打开待签章文件
        public int checkFile(SealServer.GetHashDateParam hashParam, ref string strRetValue)
        {
            // Opens the input and leaves g_reader, g_stp and g_sap ready for DoAddAnnotation and
            // the signing step. Returns 0 on success, -2 for an encrypted file, -3 for a file the
            // reader had to rebuild, and -1 when anything throws.
            int iRet = -1;
            try
            {
                WriteLogFile("开始读取" + hashParam.Filepath, true);
                g_reader = new PdfReader(hashParam.Filepath);
                if (g_reader.IsEncrypted())
                {
                    WriteLogFile("文档被加密保护", true);
                    MessageBox.Show("文档被加密保护,请去除保护后再重新上传标书-进行电子签章操作！");
                    strRetValue = "文档被加密保护,请去除保护后重新操作";
                    if (g_reader != null)
                    {
                        g_reader.Close();
                        g_reader = null;
                    }
                    return -2;
                }
                // IsRebuilt is true when the reader had to reconstruct the file's cross-reference
                // table; such files are refused with -3.
                if (g_reader.IsRebuilt())
                {
                    MessageBox.Show("此文档格式有误，请使用常规PDF阅读器打开此文档-另存为此文档-再重新上传标书-进行电子签章操作！");
                    strRetValue = "此文档格式有误，请使用常规PDF阅读器打开此文档-另存为此文档-再重新上传标书-进行电子签章操作！";
                    close();
                    return -3;
                }
                strOsFile = FilrTmpDir + DateTime.Now.ToString("\\yyyyMMddhhmmssfff") + ".pdf";
                string strPieceFileName = "seal";
                WriteLogFile("开始创建文件" + strOsFile, true);
                Directory.CreateDirectory(FilrTmpDir);
                // The empty file is created first because FileCropping returns -1 unless this path
                // exists. FileCropping's result becomes checkFile's return value.
                using (File.Create(strOsFile))
                {
                }
                iRet = FileCropping(strOsFile, FilrTmpDir, strPieceFileName, 1);
                WriteLogFile("完成文件拷贝" + strOsFile, true);
                // Append mode keeps earlier revisions and signatures of the source intact. '\0'
                // keeps the source's PDF version, and the signed output is written to the
                // temporary file strOsFile.
                g_stp = PdfStamper.CreateSignature(g_reader, fsPdf, '\0', strOsFile, true);
                g_sap = g_stp.SignatureAppearance;
                // Recorded only on success, so HxGetPageCount and SetSignedData keep the previous
                // path after a failed open.
                m_strPdfFileName = hashParam.Filepath;
                return iRet;
            }
            catch (Exception ex)
            {
                WriteLogFile("文件读取失败", true);
                MessageBox.Show("严重错误，签章终止:" + ex.Message);
                strRetValue = "文件读取失败";
                close();
                return -1;
            }
        }

        //添加骑缝章、页面章和连续页章的注释
        public int DoAddAnnotation(ref PdfReader reader, SealServer.GetHashDateParam hashParam, PdfStamper stp, JArray jlist, LastSignPageInfo last, X509Certificate2 signcert, string strSealname, ref string seseal)
        {
            // Draws the seal pictures requested in hashParam.position through g_stp in three
            // groups: cross-page seals, single-page seals and continuous page ranges. It leaves
            // out the position GetHashdata reserved for the visible signature, then fetches the
            // SES data of that last seal. Returns 0 on success, -1 for a bad coordinate, unknown
            // seal or exception, or GETSESEAL_ERROR when the seal data cannot be fetched.
            int iRet = -1;
            // The picture of the seal being drawn is saved here. After the loops it holds the last
            // seal's picture, which GetHashdata loads as the signature graphic.
            string strImagePath = Path.GetTempPath() + "ImageSeal.png";
            SealServer.GetImageInfoIn gImageIn = new SealServer.GetImageInfoIn();
            m_strServer = hashParam.Serverurl;
            SealServer.CSealService sservice = new SealServer.CSealService(m_strServer);

            //骑缝章
            if (hashParam.position.qfdata.Count != 0)
            {
                gImageIn.appid = hashParam.Appid;
                WriteLogFile("骑缝章签章", true);
                foreach (SealServer.qfdata qf in hashParam.position.qfdata)
                {
                    // An unknown seal id makes sealInfo null. Reading its picdata then throws
                    // inside the try below, which closes everything and returns -1.
                    SealServer.SealImginfo sealInfo = getSealinfo(qf.Sealid);
                    m_strsgnwith = qf.SealWidth;
                    // A Y of 0 would make QFSealRightRect2 centre the strip vertically, so it is
                    // raised to 1, which puts the strip's bottom at that height. The ggzy_user
                    // branch passes 0 and keeps the strip centred.
                    if (qf.Y == 0) qf.Y = 1;
                    try
                    {
                        // For the app id ggzy_user, annotations are titled with the signature
                        // field name instead of the seal id; the same rule applies in the two
                        // groups below.
                        if (hashParam.Timeappid == "ggzy_user")
                            iRet = AddQfSealAnnotation(g_reader, ref g_stp, qf.Pagebegin, qf.Pageend, qf.Blocksize, qf.Lastsize, strSealname, sealInfo.picdata, 0);
                        else
                            iRet = AddQfSealAnnotation(g_reader, ref g_stp, qf.Pagebegin, qf.Pageend, qf.Blocksize, qf.Lastsize, qf.Sealid, sealInfo.picdata, qf.Y);
                    }
                    catch (Exception ex)
                    {
                        WriteLogFile("骑缝签章终止", true);
                        MessageBox.Show("骑缝签章终止:" + ex.Message);
                        // close also closes g_stp. The page and range groups below use close2,
                        // which leaves the stamper open.
                        close();
                        return -1;
                    }
                }
            }
            try
            {
                SealServer.GetTripCertSealParamIn tripIn;
                SealServer.GetTripCertSealParamOut tripOut;
                //页面章
                if (hashParam.position.data.Count != 0)
                {
                    WriteLogFile("页面签章", true);
                    iTextSharp.text.Image sealImage = null;
                    foreach (SealServer.data dataparam in hashParam.position.data)
                    {
                        // X is in the caller's display units, so it cannot exceed the display
                        // PageWidth it was measured against.
                        if (dataparam.PageWidth < dataparam.X)
                        {
                            MessageBox.Show("坐标有误，请刷新页面重新签章");
                            WriteLogFile("坐标有误dataparam.PageWidt= " + dataparam.PageWidth.ToString() + "X=" + dataparam.X.ToString(), true);
                            close2();
                            return -1;
                        }
                        // Each entry's seal size is checked just before it is drawn, so entries
                        // earlier in the list may already be on the page when a later one fails.
                        if (dataparam.SealWidth < 50 || dataparam.SealWidth > 600)
                        {
                            MessageBox.Show("印章大小应该在50-600之间，请重新设置后继续保存签章");
                            WriteLogFile("50-600之间，请重新设置后继续保存签章=== " + dataparam.SealWidth.ToString(), true);
                            close2();
                            return -1;
                        }
                        WriteLogFile("页面签章1", true);
                        WriteLogFile(jlist.ToString(), true);
                        gImageIn.appid = hashParam.Appid;
                        m_strsgnwith = dataparam.SealWidth;
                        // The picture is decoded only when the seal id changes or nothing is
                        // loaded yet, so consecutive entries with the same seal reuse one image.
                        // gImageIn.sealid acts as the current-seal marker across all three groups.
                        if (gImageIn.sealid != dataparam.Sealid || sealImage == null)
                        {
                            SealServer.SealImginfo sealInfo = getSealinfo(dataparam.Sealid);
                            if (sealInfo == null)
                            {
                                MessageBox.Show("根据传入的印章id无法获取到印章");
                                WriteLogFile("cant get sealinfo by sealid===" + dataparam.Sealid, true);
                                return -1;
                            }
                            gImageIn.sealid = dataparam.Sealid;
                            // A seal is recorded for the upload log once per id, however many
                            // positions use it.
                            if (_sealIdList.Find(sid => sid.Equals(gImageIn.sealid)) == null)
                            {
                                _sealIdList.Add(dataparam.Sealid);
                                SealServer.Seals seal = new SealServer.Seals();
                                seal.Sealguid = gImageIn.sealid;
                                seal.Sealtype = dataparam.Sealtype;
                                g_SealInfo.Add(seal);
                            }
                            // The Base64 picture is decoded and saved to strImagePath so that
                            // iTextSharp can load it from a file.
                            byte[] btPic = Convert.FromBase64String(sealInfo.picdata);
                            MemoryStream msPic = new MemoryStream(btPic);
                            System.Drawing.Image img = System.Drawing.Image.FromStream(msPic);
                            WriteLogFile("页面签章6", true);
                            img.Save(strImagePath);
                            WriteLogFile("页面签章7", true);
                            sealImage = iTextSharp.text.Image.GetInstance(strImagePath);
                        }
                        // writeSealAnnotation adds the page rotation to the image's rotation.
                        // Resetting it here stops one shared image from accumulating rotation
                        // across pages.
                        sealImage.Rotation = 0f;
                        //最后一个签章位置留给数字签名
                        if (!(dataparam.Page == last.ILastPage && dataparam.X == last.X && dataparam.Y == last.Y) || dataparam.Sealid != last.Sealid)
                        {
                            // The exact float comparison above works because GetLastPage copied
                            // the reserved position from these same entries.
                            if (hashParam.Timeappid == "ggzy_user")
                                iRet = PDFAddinamge(sealImage, g_reader, ref g_stp, dataparam.Page, dataparam.X, dataparam.Y, dataparam.PageWidth, strSealname);
                            else
                                iRet = PDFAddinamge(sealImage, g_reader, ref g_stp, dataparam.Page, dataparam.X, dataparam.Y, dataparam.PageWidth, dataparam.Sealid);
                            // PDFAddinamge returns -1 when the seal would extend past the page.
                            // close2 then releases reader and stream but leaves g_stp open.
                            if (iRet != 0)
                            {
                                WriteLogFile("坐标有误,页码==" + dataparam.Page.ToString(), true);
                                MessageBox.Show("坐标有误，请刷新页面重新签章");
                                close2();
                                return -1;
                            }
                        }
                    }
                }
                //连续页章
                if (hashParam.position.continuousPage.Count != 0)
                {
                    iTextSharp.text.Image contImage = null;
                    foreach (SealServer.continuousPage contparam in hashParam.position.continuousPage)
                    {
                        // Negative coordinates throw; the catch at the end of the method turns
                        // that into -1.
                        if (contparam.X < 0f || contparam.Y < 0f) throw new Exception("坐标数据有误,请刷新页面后重试");
                        WriteLogFile("页面签章1", true);
                        WriteLogFile(jlist.ToString(), true);
                        gImageIn.appid = hashParam.Appid;
                        m_strsgnwith = contparam.SealWidth;
                        if (gImageIn.sealid != contparam.Sealid || contImage == null)
                        {
                            gImageIn.sealid = contparam.Sealid;
                            if (_sealIdList.Find(sid => sid.Equals(gImageIn.sealid)) == null)
                            {
                                _sealIdList.Add(contparam.Sealid);
                                SealServer.Seals seal = new SealServer.Seals();
                                seal.Sealguid = gImageIn.sealid;
                                seal.Sealtype = contparam.Sealtype;
                                g_SealInfo.Add(seal);
                            }
                            // Unlike the page group, the seal is recorded for the log before its
                            // picture is looked up.
                            SealServer.SealImginfo sealInfo = getSealinfo(gImageIn.sealid);
                            if (sealInfo == null)
                            {
                                MessageBox.Show("根据传入的印章id无法获取到印章");
                                WriteLogFile("cant get sealinfo by sealid===" + contparam.Sealid, true);
                                return -1;
                            }
                            byte[] btPic = Convert.FromBase64String(sealInfo.picdata);
                            MemoryStream msPic = new MemoryStream(btPic);
                            System.Drawing.Image img = System.Drawing.Image.FromStream(msPic);
                            WriteLogFile("页面签章6", true);
                            img.Save(strImagePath);
                            WriteLogFile("页面签章7", true);
                            contImage = iTextSharp.text.Image.GetInstance(strImagePath);
                        }
                        // Every page from StartPage to EndPage inclusive gets the seal at the same
                        // display coordinates. Only the page matching the reserved position is
                        // skipped.
                        for (int iPage = contparam.StartPage; iPage <= contparam.EndPage; iPage++)
                        {
                            contImage.Rotation = 0f;
                            if (!(iPage == last.ILastPage && contparam.X == last.X && contparam.Y == last.Y) || contparam.Sealid != last.Sealid)
                            {
                                if (hashParam.Timeappid == "ggzy_user")
                                    iRet = PDFAddinamge(contImage, g_reader, ref g_stp, iPage, contparam.X, contparam.Y, contparam.PageWidth, strSealname);
                                else
                                    iRet = PDFAddinamge(contImage, g_reader, ref g_stp, iPage, contparam.X, contparam.Y, contparam.PageWidth, contparam.Sealid);
                                if (iRet != 0)
                                {
                                    WriteLogFile("坐标有误,页码==" + iPage.ToString(), true);
                                    MessageBox.Show("坐标有误，请刷新页面重新签章");
                                    close2();
                                    return -1;
                                }
                            }
                        }
                    }
                }
                //获取签章印章数据
                tripIn = new SealServer.GetTripCertSealParamIn();
                tripIn.appid = hashParam.Appid;
                tripIn.time = DateTime.Now.ToString("yyyyMMddHHmmss");
                tripIn.hashdata = FormsAuthentication.HashPasswordForStoringInConfigFile(tripIn.appid + tripIn.time + hashParam.Secret, "MD5").ToLower();
                tripIn.sealid = last.Sealid;
                tripOut = new SealServer.GetTripCertSealParamOut();
                // If the last decoded seal is not the signature's seal, its picture is decoded
                // again so that strImagePath holds the signature graphic GetHashdata will load.
                if (gImageIn.sealid != tripIn.sealid)
                {
                    SealServer.SealImginfo sealInfo = getSealinfo(tripIn.sealid);
                    if (sealInfo == null)
                    {
                        MessageBox.Show("根据传入的印章id无法获取到印章");
                        WriteLogFile("cant get sealinfo by sealid===" + tripIn.sealid, true);
                        return -1;
                    }
                    byte[] btPic = Convert.FromBase64String(sealInfo.picdata);
                    MemoryStream msPic = new MemoryStream(btPic);
                    System.Drawing.Image img = System.Drawing.Image.FromStream(msPic);
                    img.Save(strImagePath);
                }
                WriteLogFile("页面签章1-1", true);
                // Key-device certificates and any unrecognised type use the first endpoint; mobile
                // certificates use the second.
                if (hashParam.CertType == UKEK_CERT)
                    iRet = sservice.ServiceCallByJson("/api/eseal/getsesealbyid", tripIn, tripOut);
                else if (hashParam.CertType == APP_CERT)
                    iRet = sservice.ServiceCallByJson("/api/sealManage/getSeSealBase64BySealId", tripIn, tripOut);
                else
                    iRet = sservice.ServiceCallByJson("/api/eseal/getsesealbyid", tripIn, tripOut);
                // Success needs a zero call result, Rslt equal to "success" and a non-null Seseal.
                // Anything else releases the reader and returns GETSESEAL_ERROR.
                if (!(iRet == 0 && tripOut.Rslt == "success") || tripOut.Seseal == null)
                {
                    iRet = (int)HxPdfRetCode.GETSESEAL_ERROR;
                    close2();
                    return iRet;
                }
            }
            catch (Exception ex)
            {
                WriteLogFile("页面签章终止", true);
                MessageBox.Show("页面签章:" + ex.Message);
                close2();
                return -1;
            }
            return iRet;
        }

        //批量签章：取消的文件不签章；移动证书保存该文件待完成的签章数据
        public string GetHashdata(string strParamIn, bool bCancel)
        {
            // A cancelled file returns an error before anything is opened.
            if (bCancel)
            {
                return error(-1, "签章已取消");
            }
            // For mobile certificates the single-file call returns the data to sign and leaves the
            // stamper open. The appearance, signer, stamper and reader are stored under a new
            // 32-character key together with the temporary path, reserved size and sign date.
            // SetSignedDataQuaraRel can then finish this file after other files have reused the g_
            // fields.
            Result result = Result.FromJsonString(GetHashdata(strParamIn));
            if (result.ErrCode == 0 && hashParam.CertType == APP_CERT)
            {
                result.StrUuid = Guid.NewGuid().ToString("N");
                result.StrOsFile = strOsFile;
                result.ISize = estimatedSize;
                result.DateTime = g_sap.SignDate;
                m_mapMobileSign.Add(result.StrUuid, Tuple.Create(g_sap, g_sgn, g_stp, g_reader));
            }
            return result.ToJsonString();
        }

        //盖章并生成待签名数据
        public string GetHashdata(string strParamIn)
        {
            // First phase of signing; the steps must run in this order. Parameters are parsed, the
            // temporary folder is set, checkFile opens the file, and seal pictures are fetched.
            // Then the signature spot is chosen and the other seals are drawn, and finally the
            // appearance is configured and either signed locally or prepared for the mobile
            // signer.
            LastSignPageInfo last;
            // Field names are "hx" followed by 32 hex digits; VerifyLastSign recognises this
            // prefix.
            string strFieldName = "hx" + Guid.NewGuid().ToString("N");
            if (hashParam.FromJsonString(strParamIn) != 0)
            {
                return error(-1, "签章失败，传入参数有误");
            }
            // The per-call log lists are reset so that UploadSeallog reports only this file's
            // seals.
            g_SealInfo.Clear();
            _sealIdList.Clear();
            Result result = new Result();
            WriteLogFile("GetHashdata 已接收签章参数", true);
            string strImagePath = Path.GetTempPath() + "ImageSeal.png";
            string strTempDir = Environment.GetEnvironmentVariable("TEMP");
            // Must be set before checkFile, which builds strOsFile inside this folder.
            FilrTmpDir = strTempDir + "\\hxTemp\\";
            WriteLogFile(strTempDir, true);
            int iRet = -1;
            JArray jlist = new JArray();
            float fPosX = 0f;
            float fPosY = 0f;
            string strErr = "";
            if (checkFile(hashParam, ref strErr) != 0)
            {
                return error(-1, strErr);
            }
            GetsealimgList(hashParam);
            last = GetLastPage(hashParam);
            // The certificate is decoded from the Base64 stored by SetCertbase64, so that call
            // must come first. It is loaded with a fixed password argument.
            signcert = new X509Certificate2(Convert.FromBase64String(m_strCertbase64), "123456");
            string strSeseal = "";
            iRet = DoAddAnnotation(ref g_reader, hashParam, g_stp, jlist, last, signcert, strFieldName, ref strSeseal);
            if (iRet != 0)
            {
                return error(iRet, "签章失败，请刷新页面重试");
            }
            // Validity is checked only after the seals have been drawn. An expired or
            // not-yet-valid certificate closes everything and returns CERT_EXPIRED.
            if (signcert.NotBefore > DateTime.Now || signcert.NotAfter < DateTime.Now)
            {
                iRet = (int)HxPdfRetCode.CERT_EXPIRED;
                close();
                return error(iRet, "证书已过期,请延期之后再操作");
            }
            WriteLogFile("页面签章1-2", true);
            g_sap.SignatureCreator = sgCreator;
            // The graphic is the picture DoAddAnnotation left at strImagePath, which is the last
            // seal's picture.
            g_sap.SignatureGraphic = iTextSharp.text.Image.GetInstance(strImagePath);
            Rectangle pageSize = g_reader.GetPageSize(last.ILastPage);
            float fPageWidth = 0f;
            float fPageHeight = 0f;
            PdfDictionary page = g_reader.GetPageN(last.ILastPage);
            // For pages rotated by 90 or 270 degrees, width and height swap, so coordinates are
            // scaled against the page as displayed.
            PdfNumber n = page.GetAsNumber(PdfName.ROTATE);
            if (n == null)
            {
                fPageWidth = pageSize.Width;
                fPageHeight = pageSize.Height;
            }
            else
            {
                if (IsOdd(n.IntValue))
                {
                    fPageHeight = pageSize.Width;
                    fPageWidth = pageSize.Height;
                }
                else
                {
                    fPageWidth = pageSize.Width;
                    fPageHeight = pageSize.Height;
                }
            }
            // X and Y are both scaled by the width ratio alone. Example: a 595-point-wide page
            // shown 800 units wide, with X 400 and Y 200, gives 297.5 and 148.75 points.
            fPosX = last.X * (fPageWidth / last.PageWidth);
            fPosY = last.Y * (fPageWidth / last.PageWidth);
            m_strsgnwith = last.SealWidth;
            // The signature rectangle is a square of SealWidth points with its lower-left corner
            // at the scaled position.
            Rectangle rectSign = new Rectangle(fPosX, fPosY, fPosX + m_strsgnwith, fPosY + m_strsgnwith);
            g_sap.SetVisibleSignature(rectSign, last.ILastPage, null);
            g_sap.SignDate = DateTime.Now;
            g_sap.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;
            // Reason carries a fresh IdWorker id rather than readable text; Contact carries the
            // caller's SignInfo.
            g_sap.Reason = idworker.nextId().ToString();
            g_sap.Contact = hashParam.SignInfo;
            Bc.X509.X509CertificateParser parser = new Bc.X509.X509CertificateParser();
            Bc.X509.X509Certificate[] chain = new Bc.X509.X509Certificate[] { parser.ReadCertificate(signcert.RawData) };
            // The timestamp client uses the time-server URL, app id and secret from the
            // parameters, for both local and mobile signing.
            TSAClientBouncyCastle tsaClient = new TSAClientBouncyCastle(hashParam.Timesvrurl, hashParam.Timeappid, hashParam.Timesecert);
            try
            {
                // The check allows up to 2 points of overhang at the right and top edges. The
                // exception becomes the ErrValue of the returned JSON.
                if (last.X < 0f || last.Y < 0f || fPageWidth < fPosX + m_strsgnwith - 2f || fPageHeight < fPosY + m_strsgnwith - 2f)
                    throw new Exception("坐标数据有误,请刷新页面后重试");
                // The signature's own seal is recorded for the log if no drawn seal already used
                // it.
                if (_sealIdList.Find(sid => sid.Equals(last.Sealid)) == null)
                {
                    _sealIdList.Add(last.Sealid);
                    SealServer.Seals seal = new SealServer.Seals();
                    seal.Sealguid = last.Sealid;
                    seal.Sealtype = last.Sealtype;
                    g_SealInfo.Add(seal);
                }
                // Only certificates whose signature algorithm matches SM2SM3ALG are signed; any
                // other algorithm returns the unsupported-certificate error.
                if (signcert.SignatureAlgorithm.Value == SM2SM3ALG)
                {
                    hps.SealType = m_enumSealType;
                    hps.SignerCert = signcert;
                    hps.SkfName = m_strSkfName;
                    WriteLogFile("SignDetached签章实现", true);
                    g_sap.FieldName = strFieldName;
                    // Mobile path: the prepared data is returned Base64-encoded while the document
                    // stays open. btTosign, g_sgn and estimatedSize are filled through ref
                    // parameters for SetSignedData.
                    if (hashParam.CertType == APP_CERT)
                    {
                        //由移动端签名，返回待签名数据
                        byte[] btToSignData = MakeSignature.DoAppSignDetached(g_sap, hps, chain, null, null, tsaClient, ref estimatedSize, CryptoStandard.CMS, Encoding.Default.GetBytes(""), false, ref btTosign, ref g_sgn);
                        result.ErrCode = 0;
                        result.RetValue = Convert.ToBase64String(btToSignData);
                        return result.ToJsonString();
                    }
                    // Local path: the device signs through hps. A non-zero result closes
                    // everything and returns -1 in the JSON.
                    iRet = MakeSignature.SignDetached(g_sap, hps, chain, null, null, tsaClient, ref estimatedSize, CryptoStandard.CMS, Encoding.Default.GetBytes(""), false);
                    if (iRet != 0)
                    {
                        close();
                        result.ErrCode = -1;
                        result.ErrValue = "签章失败，请重试";
                        return result.ToJsonString();
                    }
                    // The stamper must be closed before the temporary file can be copied over the
                    // source. After the copy the temporary folder is emptied and the seal log is
                    // uploaded.
                    close();
                    File.Copy(strOsFile, hashParam.Filepath, true);
                    File.Delete(strOsFile);
                    FileDirDelete(FilrTmpDir);
                    UploadSeallog(hashParam, "");
                    return result.ToJsonString();
                }
                result.ErrCode = -1;
                result.ErrValue = "不支持的证书类型";
                return result.ToJsonString();
            }
            catch (Exception ex)
            {
                GC.Collect();
                result.ErrCode = -1;
                result.ErrValue = ex.Message.ToString();
                return result.ToJsonString();
            }
        }

        /// <summary>
        /// Returns an empty string for any input.
        /// </summary>
        public string InsertSignature(string strParamIn)
        {
            return "";
        }

        //获取最后一个签章位置
        public LastSignPageInfo GetLastPage(SealServer.GetHashDateParam hashParam)
        {
            // Chooses where the visible signature goes: the last single-page entry, unless the
            // last continuous-range entry ends on a later page. Example: single-page data ending
            // on page 3 and a range ending on page 5 give page 5 with the range's seal and
            // coordinates.
            LastSignPageInfo last = new LastSignPageInfo();
            if (hashParam.position.data.Count != 0)
            {
                SealServer.data dataparam = hashParam.position.data[hashParam.position.data.Count - 1];
                last.ILastPage = dataparam.Page;
                last.Sealid = dataparam.Sealid;
                last.Sealtype = dataparam.Sealtype;
                last.SealWidth = dataparam.SealWidth;
                last.PageWidth = dataparam.PageWidth;
                last.X = dataparam.X;
                last.Y = dataparam.Y;
            }
            if (hashParam.position.continuousPage.Count != 0)
            {
                SealServer.continuousPage contparam = hashParam.position.continuousPage[hashParam.position.continuousPage.Count - 1];
                // The comparison is strictly greater, so when both end on the same page the
                // single-page entry is kept.
                if (contparam.EndPage > last.ILastPage)
                {
                    last.ILastPage = contparam.EndPage;
                    last.Sealid = contparam.Sealid;
                    last.Sealtype = contparam.Sealtype;
                    last.SealWidth = contparam.SealWidth;
                    last.PageWidth = contparam.PageWidth;
                    last.X = contparam.X;
                    last.Y = contparam.Y;
                }
            }
            return last;
        }

        //页面显示宽度与pdf页面宽度的比例
        public float getProportion(PdfReader g_reader, int iPage, int PageWidth)
        {
            // Returns display width divided by PDF width, the inverse of the factor used in
            // GetHashdata and PDFAddinamge. Quarter-turn pages use their height as width. Example:
            // 800 over a 595-point page gives about 1.344.
            Rectangle pageSize = g_reader.GetPageSize(iPage);
            float fPageWidth = 0f;
            float fPageHeight = 0f;
            PdfNumber n;
            PdfDictionary page = g_reader.GetPageN(iPage);
            n = page.GetAsNumber(PdfName.ROTATE);
            if (n == null)
            {
                fPageWidth = pageSize.Width;
                fPageHeight = pageSize.Height;
                return PageWidth / fPageWidth;
            }
            else
            {
                if (IsOdd(n.IntValue))
                {
                    fPageHeight = pageSize.Width;
                    fPageWidth = pageSize.Height;
                    return PageWidth / fPageWidth;
                }
                else
                {
                    fPageWidth = pageSize.Width;
                    fPageHeight = pageSize.Height;
                    return PageWidth / fPageWidth;
                }
            }
        }

        /// <summary>
        /// Produces the same Result JSON shape as the success paths, so callers parse a single
        /// format.
        /// </summary>
        public string error(int errCode, string errormsg)
        {
            Result result = new Result();
            result.ErrCode = errCode;
            result.ErrValue = errormsg;
            return result.ToJsonString();
        }

        /// <summary>
        /// Releases the session in the order stamper, signer, reader, stream. Closing the stamper
        /// finishes the output file, so call this only after signing completes or when abandoning
        /// the file.
        /// </summary>
        public void close()
        {
            if (g_stp != null)
            {
                g_stp.Close();
                g_stp = null;
            }
            if (g_sgn != null)
            {
                g_sgn = null;
            }
            if (g_reader != null)
            {
                g_reader.Close();
                g_reader = null;
            }
            if (fsPdf != null)
            {
                fsPdf.Close();
                fsPdf = null;
            }
        }

        /// <summary>
        /// Same as close but leaves g_stp untouched, so the stamper and its output file are not
        /// finished by this call.
        /// </summary>
        public void close2()
        {
            if (g_sgn != null)
            {
                g_sgn = null;
            }
            if (g_reader != null)
            {
                g_reader.Close();
                g_reader = null;
            }
            if (fsPdf != null)
            {
                fsPdf.Close();
                fsPdf = null;
            }
        }

        /// <summary>
        /// Despite its parameters, only returns -1 when the input is missing and creates the output
        /// folder otherwise. checkFile uses it as an existence check on the new temporary file.
        /// </summary>
        public static int FileCropping(string inputImgPath, string outputDir, string pieceFileName, int row)
        {
            if (!File.Exists(inputImgPath))
            {
                return -1;
            }
            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }
            return 0;
        }

        //获取二维码
        public string GetSinQrBySn(string type)
        {
            // Uses the server URL remembered by the last DoAddAnnotation call. App id and secret
            // are sent empty, so the hashdata is the MD5 of the timestamp alone.
            SealServer.CSealService sservice = new SealServer.CSealService(m_strServer);
            SealServer.GetQrcodeParamOut qrOut = new SealServer.GetQrcodeParamOut();
            m_qrParIn.appid = "";
            m_qrParIn.secret = "";
            m_qrParIn.time = DateTime.Now.ToString("yyyyMMddHHmmss");
            m_qrParIn.type = type;
            m_qrParIn.hashdata = FormsAuthentication.HashPasswordForStoringInConfigFile(m_qrParIn.appid + m_qrParIn.time + m_qrParIn.secret, "MD5").ToLower();
            int iRet = sservice.ServiceCallByJson("/api/qrcode/createqrcode", m_qrParIn, qrOut);
            return qrOut.ToJsonString();
        }

        //合法字符验证
        private string UTF8FileNameOnlyB64
        {
            get
            {
                
                // The bare file name is encoded in the system default code page, converted to
                // UTF-8 and returned as Base64. Characters that code page cannot hold are lost
                // before the conversion.
                byte[] utf8FileUnameB = System.Text.Encoding.Default.GetBytes(FileNameOnly);
                byte[] utf8FileNameB = System.Text.Encoding.Convert(System.Text.Encoding.Default,System.Text.Encoding.UTF8 , utf8FileUnameB);
                String file = System.Convert.ToBase64String(utf8FileNameB);

                return file;
            }
        }
        
        private string GetUserMac()
        {
            string loc = "";
            ManagementClass mac = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mac.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                // Each IP-enabled adapter overwrites the result, so the MAC of the last such
                // adapter is returned, or an empty string when none is enabled.
                if ((bool)mo["IPEnabled"])
                    loc = mo["MacAddress"].ToString(); // get physical address
                mo.Dispose();
            }

            return loc;
        }

        public string GetAllPageWidth(string strFilePath)
        {
            // Returns JSON listing each page's displayed width and height, with the two swapped
            // for quarter-turn rotations. On failure it returns the bare exception message, so
            // callers must tell JSON from an error string.
            try
            {
                WriteLogFile("获取PDF文件纸张大小" + strFilePath, true);
                PdfReader pdfReader = new PdfReader(strFilePath);
                pdfpageinfo ret = new pdfpageinfo();
                if (pdfReader == null)
                {
                    return "error";
                }
                int page = pdfReader.NumberOfPages;

                List<PageWith> Pagewith = new List<PageWith>();
                //循环每页
                for (int i = 1; i <= page; i++)
                {
                    PageWith page1 = new PageWith();

                    Rectangle cropbox = pdfReader.GetPageSize(i);
                    Rectangle whole = pdfReader.GetCropBox(i);
                    
                    // Compares the page-size box with the crop box and shows a warning for each
                    // page where they disagree. The warning does not stop the listing.
                    if (whole.Right - cropbox.Left != cropbox.Width || whole.Height - whole.Bottom != cropbox.Height)
                    {
                        System.Windows.Forms.MessageBox.Show( "您好，检测到文档第"+i.ToString()+ "页经过裁剪，影响签章定位，保存签章后请仔细检查签章效果或重新制作文档后再签章。");
                    }

                    page1.iPageNo = i;
                    float PageWidth = 0;
                    float pageHeight = 0;
                    PdfNumber n;
                    PdfDictionary page2 = pdfReader.GetPageN(i);
                    n = page2.GetAsNumber(PdfName.ROTATE);
                    if (n == null)       
                    {
                        PageWidth = cropbox.Width;
                        pageHeight = cropbox.Height;
                    }
                    else
                    {
                        if (IsOdd(n.IntValue))
                        {
                            PageWidth = cropbox.Height;

                            
                            pageHeight = cropbox.Width;
                        }
                        else
                        {
                            PageWidth = cropbox.Width;
                            pageHeight = cropbox.Height;
                        }
                    }

                    page1.iPageHeight = pageHeight;
                    page1.iPageSize = PageWidth;
                    Pagewith.Add(page1);
                }

                ret.pageWidth = Pagewith;

                if (pdfReader != null)
                {
                    pdfReader.Close();
                    pdfReader = null;
                }
                WriteLogFile(ret.ToJsonString(), true);
                GC.Collect();
                return ret.ToJsonString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                m_strErrMsg = ex.Message;
                return m_strErrMsg;
            }

        }

        /// <summary>
        /// Places one seal picture on a page as a stamp annotation, converting display coordinates
        /// to PDF points with the page's displayed width. Returns -1 when the seal would not fit
        /// and 0 otherwise.
        /// </summary>
        public int PDFAddinamge(iTextSharp.text.Image image, PdfReader pdfReader, ref PdfStamper pdfStamper, int PageNo, float PosX, float PosY,float ipageW, string sealId)
        {
            try
            {
                Debug.WriteLine("PDFAddinamge1");
                int pageCount = pdfReader.NumberOfPages;

                
                Rectangle cropbox = pdfReader.GetPageSize(PageNo);
                int ioddflag = 0;
                float PageWidth = 0;
                float pageHeight = 0;
                
                PdfNumber n;
                PdfDictionary page = pdfReader.GetPageN(PageNo);
                n = page.GetAsNumber(PdfName.ROTATE);
                if (n == null)
                {
                    PageWidth = cropbox.Width;
                    pageHeight = cropbox.Height;
                }
                else
                {
                    //奇数
                    if (IsOdd(n.IntValue))
                    {
                        PageWidth = cropbox.Height;
                        pageHeight = cropbox.Width;
                        ioddflag = n.IntValue;
                        WriteLogFile("页面旋转角度" + ioddflag.ToString(), true);
                    }
                    else
                    {
                        ioddflag = n.IntValue;
                        PageWidth = cropbox.Width;
                        pageHeight = cropbox.Height;
                    }
                }

                // Example: PageWidth 595, ipageW 800 and PosX 100 give 100 · 595 / 800 = 74.375
                // points; Y uses the same factor.
                PosX = PosX * (PageWidth  / ipageW);
                PosY = PosY * (PageWidth  / ipageW);

                float imageWidth = image.Width;
                float imageHeight = image.Height;

                image.SetAbsolutePosition(0, 0);
                //x+y+w+h分别计数前两位是左下角坐标 后2位右上角坐标
                WriteLogFile("签章注释页面==" + PageNo.ToString() + "  X坐标=" + PosX.ToString() + " Y坐标=" + PosY.ToString()+" "+ m_strsgnwith.ToString()
                   +"页面宽度== "+ PageWidth.ToString() +"  页面高度== " +pageHeight.ToString()
                    , true);
                Rectangle rectreg = new Rectangle(0, 0, 0, 0);
                float radiusX = 0;//印章偏移量
                // The seal square of m_strsgnwith points may overhang the right or top edge by up
                // to 2 points.
                if (PageWidth < PosX + m_strsgnwith-2 || pageHeight < PosY + m_strsgnwith - 2)
                {
                    return -1;
                }
                // A wide picture fills the full width and is centred vertically in the square.
                // Example: a 300×200 picture at width 120 is 80 high with offset (120 − 80) / 2 =
                // 20, giving the rectangle (x, y+20) to (x+120, y+100).
                if (imageWidth > imageHeight)
                {
                    radiusX = ((m_strsgnwith - imageHeight * m_strsgnwith / imageWidth) / 2);
                    if (pageHeight < PosY + radiusX - 1)
                        return -1;
                    rectreg = new Rectangle(PosX, PosY + radiusX, PosX + m_strsgnwith, PosY + imageHeight * m_strsgnwith / imageWidth + radiusX);
                    WriteLogFile("页面==" + PageNo.ToString() + "X偏移量== " + m_strsgnwith.ToString()+ "  Y偏移量== " + (imageHeight * m_strsgnwith / imageWidth).ToString()+ radiusX.ToString(), true);
                }
                else if (imageWidth < imageHeight)//这里后续添加图片建议尺寸也是正方形这个计算值才有用
                {
                    // A tall picture fills the full height and is centred horizontally in the same
                    // way; a square picture fills the whole square.
                    radiusX = ((m_strsgnwith - imageWidth * m_strsgnwith / imageHeight) / 2);
                    int iw=(int)(m_strsgnwith * imageWidth / imageHeight);//印章压缩比例
                    rectreg = new Rectangle(PosX + radiusX, PosY, PosX + imageWidth * m_strsgnwith / imageHeight + radiusX, PosY + m_strsgnwith); //宽度减图片宽度/2
                }
                else
                    rectreg = new Rectangle(PosX, PosY , PosX + m_strsgnwith, PosY +  m_strsgnwith);

                Debug.WriteLine("PDFAddinamge2");
                // The rectangle sets the visible size, and the page rotation is passed so the
                // picture turns with the page.
                writeSealAnnotation(pdfReader, pdfStamper,image, rectreg, sealId, PageNo, ioddflag);
                Debug.WriteLine("PDFAddinamge3");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return 0;
        }
        /// <summary>
        /// Draws one slice of a cross-page seal at the right edge of a page; the slice count given
        /// in size sets how narrow the strip is.
        /// </summary>
        public int PDFAddSealAnnotation(string ImagePath, PdfReader pdfReader, ref PdfStamper pdfStamper, int PageNo,  string sealId,int size, int y)
        {
            try
            {
                int pageCount = pdfReader.NumberOfPages;

                Rectangle cropbox = pdfReader.GetPageSize(PageNo);
                int ioddflag = 0;
                float PageWidth = 0;
                float pageHeight = 0;
                
                PdfNumber n;
                PdfDictionary page;//====================获取某页
                page = pdfReader.GetPageN(PageNo);
                n = page.GetAsNumber(PdfName.ROTATE); //====================获取旋转角度

                if (n == null)          //====================如果没有旋转则获取文档原来的宽高
                {
                    PageWidth = cropbox.Width;
                    pageHeight = cropbox.Height;
                }
                else //====================如果有旋转则宽高用另外一种顺序来获取
                {
                    //====================页面旋转了90度或者270度
                    if (IsOdd(n.IntValue))
                    {
                        PageWidth = cropbox.Height;
                        pageHeight = cropbox.Width;
                        ioddflag = n.IntValue;
                        // On quarter-turn pages y is scaled by displayed height over width.
                        // Example: a page shown as 842×595 with y 100 gives 100 · 595 / 842 ≈
                        // 70.6, truncated to 70.
                        y = (int)(y * pageHeight /PageWidth);
                        WriteLogFile("页面旋转角度" + ioddflag.ToString(), true);
                    }
                    else
                    {
                        // For other rotations the angle is passed on only when it is a multiple of
                        // 180.
                        if ( n.IntValue % 180 == 0)
                            ioddflag = n.IntValue;
                        PageWidth = cropbox.Width;
                        pageHeight = cropbox.Height;
                    }
                }

                iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(ImagePath);

                float PosX = PageWidth - image.Width;
                float PosY = pageHeight / 2;

                image.SetAbsolutePosition(0, 0);
                Rectangle rectreg = null;

                // The seal width and height both come from m_strsgnwith, which DoAddAnnotation set
                // from the entry's SealWidth.
                rectreg = QFSealRightRect2(PageWidth, pageHeight, m_strsgnwith, m_strsgnwith, size, pageHeight, 0,y);
                writeSealAnnotation(pdfReader, pdfStamper,image, rectreg, sealId, PageNo, ioddflag);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return 0;
        }
        private Rectangle QFSealRightRect2(float fPageWidth, float fPageHeight, float fQFSealWidth, float fQFSealHeight, int ipiececount,
                                       float fbottom, int irotation, int y)
        {
            // Each page shows 1/ipiececount of the seal width at the right edge. A 120-point seal
            // over 4 pages gives a 30-point strip from PageWidth − 30 to PageWidth.
            float left = (fPageWidth - fQFSealWidth / (float)ipiececount);
            float right = fPageWidth;

            // With y 0 the seal height is centred on fbottom / 2; otherwise the strip's bottom
            // sits at y.
            if (y == 0)
            {
                float top = (float)(fQFSealHeight / 2 + fbottom / 2.0f);
                Rectangle r3 = new Rectangle(left, (fbottom / 2.0f - fQFSealHeight / 2), right, top);
                return r3;
            }
            else
            {
                var top = (float)(y + fQFSealHeight );
                Rectangle r3 = new Rectangle(left, y, right, top);
                return r3;
            }
        }

        /// <summary>
        /// Splits the seal picture into vertical slices and puts successive slices on successive
        /// pages, so the pieces meet across the page edges. Pages are stamped in full groups of
        /// blocksize. When lastsize differs, the final lastsize pages get a separate cut into
        /// lastsize slices.
        /// </summary>
        public int AddQfSealAnnotation(PdfReader pdfReader, ref PdfStamper pdfStamper, int iPageNoBegin, int iPageNoEnd, int blocksize, int lastsize, string sealId,string picdata
            , int y =0)
        {

            int fg = -1;

            //骑缝章的印章图片保存在TEMP下
            string strsealImagePath = Environment.GetEnvironmentVariable("TEMP") + "\\tmpsealfile.png";

            System.Drawing.Image iimg = System.Drawing.Image.FromStream(new MemoryStream(System.Convert.FromBase64String(picdata)));// 将base64转换成Image
            // The picture is saved to a fixed TEMP name in its own format. ImageCropping later
            // uses that file's extension to choose the slice format.
            iimg.Save(strsealImagePath, iimg.RawFormat);

            string strFileDir = Path.GetDirectoryName(strsealImagePath);

            string strPieceFileExt = Path.GetExtension(strsealImagePath);//获取扩展名
            string strOutputDir = strFileDir + "\\qfsealtmp";

            string strPieceFileName = "seal";

            //盖章功能可并发运行，这里采用删除细粒度文件的方式来清理。
            FileDirDelete(strOutputDir);//清理qfsealtmp中的文件

            // ImageCropping writes seal0, seal1 and so on with the source extension, which is the
            // naming the loop below rebuilds.
            fg = ImageCropping(strsealImagePath, strOutputDir, strPieceFileName, blocksize, 1);//按块数切割印章
            if (fg != 0)
                return -1;
            iTextSharp.text.Image[] imagePicType = new iTextSharp.text.Image[blocksize];

            string[] strLastImage = new string[blocksize];

            PdfTemplate[] Ptemp = new PdfTemplate[blocksize];

            //添加骑缝章
            for (int i = 0; i < blocksize; i++)
            {
                strLastImage[i] = strOutputDir + "\\" + strPieceFileName + i.ToString() + strPieceFileExt;

                imagePicType[i] = iTextSharp.text.Image.GetInstance(strLastImage[i]);

            }


            int j = 0;
            int iCount = 0;
            // Example: pages 1–10, blocksize 4 and lastsize 2 give iCount 8, so pages 1–8 receive
            // slices 0–3 twice and pages 9 and 10 receive the two halves of a fresh cut. When
            // lastsize equals blocksize, every page is covered by full groups.
            if (lastsize == blocksize)
            {
                iCount = (iPageNoEnd - iPageNoBegin + 1);//总页
            }
            else
            {
                iCount = (iPageNoEnd - iPageNoBegin + 1 - lastsize);//总页数。

            }
            while (j < iCount)
            {
                for (int i = 0; i < blocksize; i++)
                {
                    WriteLogFile("PDFAddSealAnnotation" + i.ToString(), true);
                    // Exceptions from stamping a slice propagate to DoAddAnnotation, which catches
                    // them and returns -1.
                    PDFAddSealAnnotation(strLastImage[i], pdfReader, ref pdfStamper, iPageNoBegin + j, sealId, blocksize, y);
                    j++;
                }
            }
            // The folder is emptied before recutting because the new slices reuse the names seal0,
            // seal1 and so on.
            if (lastsize != blocksize)//余下的页数骑缝章处理
            {
                //先清空路径文件缓存
                FileDirDelete(strOutputDir);
                string[] strs = new string[lastsize];
                iTextSharp.text.Image[] imx = new iTextSharp.text.Image[lastsize];
                fg = ImageCropping(strsealImagePath, strOutputDir, strPieceFileName, lastsize, 1);//按剩余页数切割印章
                PdfTemplate[] Ptm = new PdfTemplate[lastsize];
                for (int i = 0; i < lastsize; i++)
                {
                    strs[i] = strOutputDir + "\\" + strPieceFileName + i.ToString() + strPieceFileExt;
                }
                if (fg != 0)
                    return -1;
                for (int i = 0; i < lastsize; i++)
                {
                    j++;
                    WriteLogFile("PDFAddSealAnnotation" + i.ToString(), true);
                    PDFAddSealAnnotation(strs[i], pdfReader, ref pdfStamper, iPageNoEnd - lastsize + i + 1, sealId, lastsize, y);

                }
            }
            return 0;
        }
        //工具函数
        //创建骑缝章印章注释
        private PdfAnnotation CreateQFSealAnnotation(PdfWriter writer, string annotName, Rectangle rect, PdfTemplate template)
        {
            PdfDate date = new PdfDate(DateTime.Now);
            PdfAnnotation annot = PdfAnnotation.CreateStamp(writer, rect, annotName, annotName);
            annot.Title = annotName;

            annot.Put(PdfName.CREATIONDATE, date);
            annot.Put(PdfName.M, date);
            annot.Put(PdfName.TYPE, PdfName.ANNOT);
            // 4 sets only the Print flag, whereas createSealAnnotation also locks its stamps.
            annot.Flags = 4;

            annot.Put(PdfName.SUBJECT, new PdfString(annotName));
            annot.Put(PdfName.NM, new PdfString(Guid.NewGuid().ToString()));

            annot.SetAppearance(PdfName.N, template);


            return annot;
        }
        //删除文件夹中的文件
        public static void DeleteFolder(string dir)
        {
            // Deletes every file below dir, clearing read-only attributes first, and recurses into
            // subfolders. The folders themselves, including dir, are kept.
            foreach (string d in Directory.GetFileSystemEntries(dir))
            {
                if (File.Exists(d))
                {
                    FileInfo fi = new FileInfo(d);

                    if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)

                        fi.Attributes = FileAttributes.Normal;

                    File.Delete(d);

                    //直接删除其中的文件            
                }
                else
                    DeleteFolder(d);   //递归删除子文件夹 

            }
        }
        //***
        //imageCropping 截取印章图片
        //输入:
        //   inputImgPath: 输入印章图片文件
        //   outputDir: 输出路径
        //   pieceFileName: 输出文件名称
        //   col: 列
        //   row: 行
        //返回：
        //  <0: 失败
        //  =0: 成功
        public static int ImageCropping(string inputImgPath, string outputDir, string pieceFileName, int col, int row)
        {
            // Returns -1 for a missing input and -2 when col or row is 0. Otherwise it cuts a
            // col×row grid, read row by row, and writes files named pieceFileName plus 0, 1 and so
            // on into outputDir.
            if (!File.Exists(inputImgPath))
            {
                return -1;
            }

            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }

            int iTotal = col * row;

            if (iTotal == 0)
            {
                return -2;
            }

            System.Drawing.Image img = System.Drawing.Image.FromFile(inputImgPath);

            int width = img.Width;
            int height = img.Height;

            int colTmp = col;
            int rowTmp = row;

            // Integer division drops remainder pixels. A 301-pixel-wide image in 4 columns gives
            // 75-pixel slices at x 0, 75, 150 and 225, and pixel column 300 is in no slice.
            int widthPer = width / colTmp;
            int heightPer = height / rowTmp;

            ArrayList p_list = new ArrayList();

            int iIndex = 0;
            for (int i = 0; i < rowTmp; i++)
                for (int j = 0; j < colTmp; j++)
                {
                    int x = j * widthPer;
                    int y = i * heightPer;
                    int w = ((x + widthPer) > width) ? width - x : widthPer;
                    int h = ((y + heightPer) > height) ? height - y : heightPer;
                    string strItemParam = string.Format("{0};{1};{2};{3}", x, y, w, h);
                    System.Drawing.Rectangle rect = new System.Drawing.Rectangle(x, y, w, h);
                    p_list.Add(rect);

                    iIndex++;
                }

            for (int i = 0; i < p_list.Count; i++)
            {
                System.Drawing.Rectangle rt = (System.Drawing.Rectangle)p_list[i];

                string path = outputDir + "\\" + pieceFileName + i + Path.GetExtension(inputImgPath);

                // Each piece keeps the source pixel format. Graphics.FromImage throws for indexed
                // formats such as 8bppIndexed.
                Bitmap m_Bitmap = new System.Drawing.Bitmap(rt.Width, rt.Height, img.PixelFormat);

                Graphics gInput = Graphics.FromImage(m_Bitmap);
                gInput.DrawImage(img, new System.Drawing.Rectangle(0, 0, rt.Width, rt.Height), rt, System.Drawing.GraphicsUnit.Pixel);
                gInput.Save();
                gInput.Dispose();

                // The output format follows the input extension; anything other than jpg, jpeg or
                // gif is saved as PNG.
                switch (Path.GetExtension(inputImgPath).ToLower())
                {
                    case ".jpg":
                    case ".jpeg":
                        m_Bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                        break;

                    case ".gif":
                        m_Bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Gif);
                        break;

                    case ".png":
                        m_Bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                        break;
                    default:
                        m_Bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);// 其他后缀按png保存
                        break;
                }
                m_Bitmap.Dispose();

            }
            // Image.FromFile keeps the input file locked until the image is disposed, which
            // happens only after all pieces are written.
            img.Dispose();
            return 0;
        }
        //获取路径变量

        private string FileNameOnly
        {
            get
            {
                // Text after the last backslash. With no backslash, LastIndexOf gives -1 and the
                // whole string is returned.
                int iPosLst = _strFileName.LastIndexOf("\\");

                return _strFileName.Substring(iPosLst + 1);
            }
        }



        //关键字坐标列表
        public static List<Point> list = new List<Point>();
        private static List<int> PageList = new List<int>();


        /// <summary>
        /// Collects the points where s_cSignIn.signPos.Key occurs in page text into the static
        /// list. Characters go one by one into a rolling window the length of the key, so a key
        /// split across several text chunks is still found.
        /// </summary>
        public class MyTextRenderListener : IRenderListener
        {
            private bool p_bFlag;
            /// <summary>
            /// The window lives as long as the listener. GetPositionByKeyWord uses one listener for
            /// the whole document, so the window carries over between chunks and pages.
            /// </summary>
            private string m_strkeyWord = "";
            public void BeginTextBlock()
            {
            }

            public void EndTextBlock()
            {
            }
            public void RenderImage(ImageRenderInfo renderInfo)
            {

            }

            public void RenderText(TextRenderInfo renderInfo)
            {
                // Counts spaces in the current chunk. Spaces never enter the window but are added
                // to the index used for the x offset.
                int iNullWith = 0;

                //筛选掉空格后把关键字坐标放到列表中
              string strText = renderInfo.GetText();
                    if (strText != null && strText != " ")
                {
                    for (int i = 1; i <= strText.Length; i++)
                    {
                        string strString = strText.Substring(i-1, 1);
                        if (strString == null || strString== " ")
                        {
                            iNullWith = iNullWith + 1;
                        }
                        //判断关键字
                        else
                        {
                            m_strkeyWord = m_strkeyWord + strString;

                            //取关键字长度的遍历
                            if (m_strkeyWord.Length > HxPdfSign.s_cSignIn.signPos.Key.Length)
                            {
                                int iKeyLength = HxPdfSign.s_cSignIn.signPos.Key.Length;
                                // Window example: with key "AB" and text "xAB", the window is "x",
                                // then "xA", then "xAB" trimmed to "AB", which matches.
                                m_strkeyWord = m_strkeyWord.Substring(m_strkeyWord.Length - iKeyLength);
                            }
                            if (m_strkeyWord.IndexOf(HxPdfSign.s_cSignIn.signPos.Key) > -1)
                            {

                                LineSegment startPoint = renderInfo.GetBaseline();

                                Point Pt = new Point();
                                // The x position estimates where the key starts by dividing the
                                // chunk's baseline width by the window length and multiplying by
                                // the index. y is the baseline rectangle's Y.
                                int index = (int)(m_strkeyWord.IndexOf(HxPdfSign.s_cSignIn.signPos.Key) + iNullWith);

                                float fPianyi = renderInfo.GetBaseline().GetBoundingRectange().Width / m_strkeyWord.Length * index;
                                Pt.X = (int)(renderInfo.GetBaseline().GetBoundingRectange().X + fPianyi);
                                Pt.Y = (int)renderInfo.GetBaseline().GetBoundingRectange().Y;

                                list.Add(Pt);

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties the folder if it exists, swallows every error and always returns 0, so cleanup
        /// failures never interrupt signing.
        /// </summary>
        private int FileDirDelete(string FileDir)
        {
            int iRet = 0;
            try
            {
                if (Directory.Exists(FileDir))
                {
                    DeleteFolder(FileDir);
                }
            }
            catch
            {
            }
            return iRet;
        }
        /// <summary>
        /// Opens the file with _PdfPassword, and an encrypted file opened without full permissions
        /// is closed and opened again with the same password. Returns null on any error, which
        /// RemoveSignature checks.
        /// </summary>
        private PdfReader OpenPdfForWrite(string inputfile)
        {
            PdfReader reader = null;
            try
            {
                reader = (PdfReader)(new PdfReader(inputfile, _PdfPassword));
                if (reader.IsEncrypted() && !reader.IsOpenedWithFullPermissions)
                {
                    reader.Close();
                    reader = new PdfReader(inputfile, _PdfPassword);
                }
                return reader;
            }
            catch (Exception e)
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }

                string errMsg = "电子签章出错：" + e.Message + ";" + e.StackTrace + ";";
                return reader;
            }
        }
        /// <summary>
        /// Rewrites p_strFileName without one signature field and without matching seal stamps. The
        /// file is copied into a rotating slot, cut back to an earlier revision when there are
        /// several signatures, stripped of the field and stamps, and copied over the original.
        /// Returns the path, or "#" plus a message on failure.
        /// </summary>
        public string RemoveSignature(string p_strFileName)
        {
            try
            {
                string strLstSignName = "";
                // The input path becomes the base of the rotating names, so the slots sit beside
                // the input, named like it plus a digit and ".pdf".
                _strTmpPdfFile = p_strFileName;
                string strReadPdfFile = GetCurUseFileName();
                File.Copy(_strTmpPdfFile, strReadPdfFile, true);
                PdfReader reader = OpenPdfForWrite(strReadPdfFile);
                if (reader == null)
                {
                    return "#文件读取失败";
                }
                AcroFields formFields = reader.AcroFields;
                List<string> sigNames = formFields.GetSignatureNames();

                if (strLstSignName == "")
                {
                    // Picks the field with the smallest revision number; on equal revisions the
                    // name earlier in the list is kept.
                    foreach (string fname in sigNames)
                    {
                        // Take action only if fname is the name of a signature field.
                        if (strLstSignName == "")
                            strLstSignName = fname;
                        if (formFields.GetRevision(strLstSignName) > formFields.GetRevision(fname))
                            strLstSignName = fname;
                    }
                }

                int iStampCount = formFields.GetRevision(strLstSignName);
                int iRevisions = formFields.TotalRevisions;

                string strOldSignName = "";
                int iOldRevisions = 0;
                FileStream fileStream = null;
                //印章总数大于1，处理倒数第二个版本的印章
                if (sigNames.Count > 1)
                {
                    // With more than one signature, the revision to extract is the chosen field
                    // itself when its revision is 1. Otherwise it is the other field with the
                    // highest revision not above it.
                    if (iStampCount == 1)
                    {
                        iOldRevisions = iStampCount;
                        strOldSignName = strLstSignName;
                    }
                    else
                    {
                        foreach (string sname in sigNames)
                        {
                            if (sname == strLstSignName)
                                continue;

                            int iTmpRevisions = formFields.GetRevision(sname);
                            if (iTmpRevisions > formFields.GetRevision(strLstSignName))
                            {
                                continue;
                            }
                            if (iTmpRevisions > iOldRevisions)
                            {
                                iOldRevisions = iTmpRevisions;
                                strOldSignName = sname;
                            }
                        }
                    }

                    if (strOldSignName != "")
                    {
                        // ExtractRevision returns the document as it stood when that field was
                        // signed. It is copied in 10 KB blocks into the next slot.
                        Stream outp = formFields.ExtractRevision(strOldSignName);
                        strReadPdfFile = GetNextUseFileName();
                        fileStream = new FileStream(strReadPdfFile, FileMode.Create, FileAccess.Write);
                        byte[] bb = new byte[10240];
                        int x;
                        int cur = 0;
                        int len = (int)outp.Length;
                        while ((x = outp.Read(bb, 0, 10240)) != 0)
                        {
                            fileStream.Write(bb, 0, x);
                            cur += x;
                            float uu = ((float)70 * ((float)cur / (float)len)) + 20;

                        }
                        outp.Close();
                        fileStream.Close();
                        reader.Close();
                    }
                }
                // With more than one revision, work continues on the current slot, which after an
                // extraction holds the extracted revision. Otherwise the reader opened on the copy
                // is used.
                if (iRevisions > 1)
                {
                    reader = new PdfReader(GetCurUseFileName());
                    formFields = reader.AcroFields;
                }

                formFields.RemoveField(strLstSignName);

                _alSignedList.Clear();

                int n = reader.NumberOfPages;//====================获取文档页数


                //循环每一页，删除印章注释
                for (int i = 1; i <= n; i++)
                {
                    PdfDictionary page2 = reader.GetPageN(i);
                    PdfArray pageAnnots = page2.GetAsArray(PdfName.ANNOTS);
                    PdfArray xArray = new PdfArray(); //存放待删除的印章注释
                    if (pageAnnots == null)
                    {
                        continue;
                    }
                    foreach (PdfObject o in pageAnnots.ArrayList)
                    {

                        var anot = (PdfDictionary)PdfReader.GetPdfObject(o);

                        // Only stamp annotations whose title has length 1 or 32 are collected;
                        // stamps with other title lengths and all other annotation types stay.
                        if (PdfName.STAMP.Equals(anot.GetAsName(PdfName.SUBTYPE)))
                        {
                            PdfString instanceId = anot.GetAsString(PdfName.T);//签章者标识符

                            if (instanceId == null)
                            {
                                continue;
                            }
                            string strname = instanceId.ToString();
                            if (strname.Length == 1)
                            {
                                xArray.Add(o);
                            }
                            else if (strname.Length == 32)
                            {

                                xArray.Add(o);
                            }
                            else
                            {
                                continue;
                            }

                        }
                        else
                        {
                            continue;
                        }
                    }
                    //删除标识长度为32或1的印章注释
                    foreach (PdfObject o in xArray.ArrayList)
                    {
                        // Removals are collected first and applied after the scan, because
                        // removing from the list while enumerating it would throw.
                        pageAnnots.ArrayList.Remove(o);
                    }
                    if (_ltMPPreList.Count > 0)
                    {
                        _ltMPPreList.Clear();
                    }
                }



                // Objects no longer referenced, such as the removed annotations, are dropped
                // before writing.
                reader.RemoveUnusedObjects();

                string strOutPdfFile = GetNextUseFileName();
                fileStream = new FileStream(strOutPdfFile, FileMode.Create, FileAccess.Write);

                // A plain stamper writes a full rewrite rather than an incremental update.
                // CloseStream is false so that the stream is closed explicitly afterwards.
                PdfStamper src = new PdfStamper(reader, fileStream);
                src.Writer.CloseStream = false;
                src.Close();
                reader.Close();
                fileStream.Close();

                // The slot that was read is deleted, then the output slot is copied over the input
                // and deleted.
                File.Delete(strReadPdfFile);

                File.Copy(strOutPdfFile, p_strFileName, true);

                File.Delete(strOutPdfFile);
                return p_strFileName;
            }
            catch (Exception ex)
            {
                if (fsPdf != null) fsPdf.Close();
                return "#" + ex.Message;
            }
        }
        /// <summary>
        /// Second phase of mobile signing. The returned signature is checked against btTosign with
        /// the stored certificate, and only then embedded with a timestamp into the prepared
        /// appearance, using the same estimatedSize as the first phase. Returns 0,
        /// SIGNATURE_VERIFY_FAILD, or GETSESEAL_ERROR when the log upload or file copy throws.
        /// </summary>
        public int SetSignedData(string strSignedDataBase64, string strFileNameOnly, string strMsgParam, string strCn)
        {
            int iRet = 0;

            WriteLogFile("SetSignedData 验证签名并发送签章信息", true);

            Stopwatch sw_wrt = new Stopwatch();

            X509Certificate2 cert = signcert;
            var originalCert = new Bc.X509.X509CertificateParser().ReadCertificate(cert.RawData);

            byte[] signarrayByte = Convert.FromBase64String(strSignedDataBase64);

            //验证签名有效性
            if (!MakeSignature.verifySignature(signarrayByte, m_strCertbase64, btTosign))
            {
                iRet = (int)HxPdfRetCode.SIGNATURE_VERIFY_FAILD;
            }
            else
            {
                TSAClientBouncyCastle t2_tca = new TSAClientBouncyCastle(hashParam.Timesvrurl, hashParam.Timeappid, hashParam.Timesecert);

                // A new HxPdfSignature is passed here because the signature bytes are already
                // supplied; g_sgn is the signer prepared in the first phase.
                MakeSignature.SetSignDetached(g_sap, new HxPdfSignature(), new[] { originalCert }, null, null, t2_tca, estimatedSize, CryptoStandard.CMS, g_sgn, signarrayByte);
            }

            // close runs in both outcomes. After a failed check the document is closed without the
            // signature and the temporary file is not copied over the target.
            close();

            if (iRet == 0)
            {
                try
                {
                    // The log is uploaded before the copy. If either step throws, the error code
                    // replaces success, even when the log was already sent.
                    UploadSeallog(hashParam, strCn);
                    File.Copy(strOsFile, m_strPdfFileName, true);
                    File.Delete(strOsFile);
                }
                catch(Exception Ee)
                {
                    System.Windows.Forms.MessageBox.Show(Ee.Message);
                    iRet = (int)HxPdfRetCode.GETSESEAL_ERROR;
                }
            }
            // The temporary folder is emptied whatever the outcome.
            FileDirDelete(FilrTmpDir);
            sw_wrt.Stop();
            GC.Collect();
            return iRet;
        }
        //移动证书批量签章：用该文件保存的签章数据完成签章
        public int SetSignedDataQuaraRel(string strSignedDataBase64, string strOsFile, string strFileName, string strUuid, DateTime dateTime, string strTobeSign, int iSize, string strHashParam,
            string strSeData, int iSeData, string strSealName, string strFileHash, string strSeSeal, X509Certificate2 cert, bool bCancel)
        {
            // Restores the session saved for this key and removes it from the map, so each key can
            // be completed only once; an unknown key throws KeyNotFoundException. The other state
            // comes from the caller, who must pass back the values returned by the first phase.
            Tuple<PdfSignatureAppearance, PdfPKCS7, PdfStamper, PdfReader> kept = m_mapMobileSign[strUuid];
            m_mapMobileSign.Remove(strUuid);
            g_sap = kept.Item1;
            g_sgn = kept.Item2;
            g_stp = kept.Item3;
            g_reader = kept.Item4;
            this.strOsFile = strOsFile;
            m_strPdfFileName = strFileName;
            btTosign = Convert.FromBase64String(strTobeSign);
            estimatedSize = iSize;
            signcert = cert;
            m_strCertbase64 = Convert.ToBase64String(cert.RawData);
            hashParam.FromJsonString(strHashParam);
            // The entry is already removed, so a cancelled file cannot be resumed. Cancelling
            // closes the document, deletes its temporary file and returns -1.
            if (bCancel)
            {
                close();
                File.Delete(strOsFile);
                return -1;
            }
            return SetSignedData(strSignedDataBase64, strFileName, "", "");
        }
        public int SetCertbase64(string strCertBase64, string strSkfName,int iKeyType)
        {
            // Stores certificate, device name and key type for the next GetHashdata; the full
            // certificate string is also written to the log. Always returns 0.
            WriteLogFile("SetCertbase64====" + strCertBase64, true);
            m_strCertbase64 = strCertBase64;
            m_strSkfName = strSkfName;
            m_iKeytype = iKeyType;
            return 0;
        }

        public string GetPositionByKeyWord(string strkeyWite)
        {


            // Scans every page for the keyword and returns JSON with one entry per hit. Each entry
            // holds the page, x and y on the page as displayed, and the displayed width and
            // height. Errors close the reader and are rethrown as ArgumentException carrying the
            // original message.
            PdfReader reader = null;
            try
            {
                WriteLogFile("进行关键字签章", true);
                //获取对象数据
                JObject jobj = null;
                jobj = JObject.Parse(strkeyWite);

                // The input JSON must contain filepath and keyWord. Both are stored in the static
                // s_cSignIn so the listener can read the keyword while parsing.
                s_cSignIn.filepath = (string)jobj["filepath"];

                reader = new PdfReader(s_cSignIn.filepath);

                PosBean pos = new PosBean();
                //获取渲染服务
                IRenderListener listener = new MyTextRenderListener();

                KeyPointWrite wit = new KeyPointWrite();
                pos.Key = (string)jobj["keyWord"];

                WriteLogFile("关键字为" + pos.Key, true);

                s_cSignIn.signPos = pos;

                List<PosSingBen> listxy = new List<PosSingBen>();
                //域对象
                PdfContentStreamProcessor processor = new PdfContentStreamProcessor(listener);


                for (int pageNo = 1; pageNo <= reader.NumberOfPages; pageNo++)
                {
                    reader.Appendable = false;

                    // The static hit list is cleared per page, so it holds only the current page's
                    // hits while they are converted.
                    list.Clear();

                    PdfDictionary pageDic = reader.GetPageN(pageNo);

                    //获取页面的资源
                    PdfDictionary resourcesDic = pageDic.GetAsDict(PdfName.RESOURCES);
                    //文档分析
                    processor.ProcessContent(ContentByteUtils.GetContentBytesForPage(reader, pageNo), resourcesDic);


                    Rectangle pageSize = reader.GetPageSize(pageNo);

                    //坐标信息序列化
                    if (list.Count != 0)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            PosSingBen posB = new PosSingBen();
                            posB.page = pageNo;
                            posB.x = list[i].X;
                            posB.y = list[i].Y;

                            float fPageWidth = 0;
                            float fPageHeight = 0;

                            PdfNumber n;
                            PdfDictionary page = reader.GetPageN(pageNo);
                            n = page.GetAsNumber(PdfName.ROTATE);
                            //通过pageNo 获取当前页面旋转的角度
                            if (n == null)
                            {
                                fPageWidth = pageSize.Width;
                                fPageHeight = pageSize.Height;
                            }
                            else
                            {
                                //奇数
                                if (IsOdd(n.IntValue))
                                {
                                    fPageWidth = pageSize.Height;
                                    fPageHeight = pageSize.Width;
                                }
                                else
                                {
                                    fPageWidth = pageSize.Width;
                                    fPageHeight = pageSize.Height;
                                }
                                // Rotation maps hits to the displayed page. 180 mirrors both axes,
                                // 90 maps (x, y) to (y, H − x), and 270 maps it to (W − y, x),
                                // where W and H are the displayed width and height. Example: on a
                                // 90-rotated A4 page shown as 842×595, a hit at (100, 300) becomes
                                // (300, 495).
                                if (n.IntValue == 180)
                                {
                                    posB.x = fPageWidth - posB.x;
                                    posB.y = fPageHeight - posB.y;
                                }
                                if (n.IntValue == 90)
                                {
                                    float xx = 0;
                                    xx = posB.x;
                                    posB.x = posB.y;
                                    posB.y = fPageHeight - xx;

                                }
                                if (n.IntValue == 270)
                                {
                                    float xx = 0;
                                    xx = posB.x;
                                    posB.x = fPageWidth  - posB.y;
                                    posB.y = xx;

                                }


                            }

                            posB.pageWidth = fPageWidth;
                            posB.iPageHeight = fPageHeight;

                            listxy.Add(posB);
                        }

                        // The same list, growing page by page, is assigned again after each page
                        // with hits, so a file without hits leaves position unset.
                        wit.position = listxy;


                    }
                }
                if (reader != null)
                {
                    if (reader != null) reader.Close();

                }

                string strRet = wit.ToJsonString();

               

                return strRet;
            }
            catch (Exception ex)
            {
                if (reader != null)
                {
                    if (reader != null) reader.Close();

                }
                WriteLogFile("关键字为" + ex.Message, true);

                throw new ArgumentException("Create From Asn1Sequence: " + ex.Message);

            }
        }



        //将二进制序列转换为16进制字符串
        public static string byteToHexStr(byte[] bytes)
        {
            // Uppercase hex, two digits per byte; a null array gives an empty string.
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }
        //将16进制字符串转换为二进制序列
        private static byte[] strToToHexByte(string hexString)
        {
            // Spaces are removed first. An odd-length string gets a trailing space, so its last
            // byte is parsed from one digit followed by a space.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }
    }
}

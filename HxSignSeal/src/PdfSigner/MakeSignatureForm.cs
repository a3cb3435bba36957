/*
 * Shows a QR code for a mobile certificate and waits for a phone to answer it with a certificate
 * and one signature per submitted hash. A constructor stores the app id, secret, certificate
 * serial and hashes, then GetCertByPhone calls GetQrCodeData to register the hashes with the seal
 * service and draw the returned image. A background thread then calls Request, which polls by the
 * QR uuid until the service reports success, stores the certificate, fills mapTobeSign and
 * confirms receipt through Infoverify. The thread then closes the form on the UI thread. A shared
 * WinForms timer swaps in a timeout image once the code's lifetime passes, and clicking the image
 * fetches a new code.
 */
using HxSM2Sharp;
using Org.BouncyCastle.Crypto.Digests;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SealServer;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 证书验证窗口
    /// </summary>
    public class MakeSignatureForm : Form
    {
        /// <summary>
        /// Created lazily by Request from the QRSealSvr app setting and reused on later polls;
        /// GetQrCodeData and Infoverify build their own service instead.
        /// </summary>
        private CSealService _SealService;
        private string Appid;
        private string M_CertSn;
        /// <summary>
        /// Hash bytes and their length from the five-argument constructor; GetQrCodeData does not
        /// read them, because it builds its request entries from mapHash.
        /// </summary>
        private byte[] M_Hashdata;
        private int M_SigndataLength;
        private string Secret;
        private string PicData;
        /// <summary>
        /// Uuid of the QR code currently shown. Every successful GetQrCodeData replaces it, and
        /// each pass of Request reads it afresh, so polling follows a refreshed code.
        /// </summary>
        private string M_Uuid;
        /// <summary>
        /// 二维码失效定时器
        /// </summary>
        static System.Windows.Forms.Timer invalidationQrCodeTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Lifetime of the QR code in seconds, as text from the service; it sets the timer interval
        /// only when the QrCodeTimeOut setting is absent.
        /// </summary>
        private string TimeOut;
        private string M_Signdata;
        
        private string m_ToBeSigndata;
        private string M_KeyData;
        /// <summary>
        /// Certificate returned by the phone; the polling thread closes the form once Request has
        /// stored a non-empty value.
        /// </summary>
        private string M_Cert;
        private string Farg;
        /// <summary>
        /// Set when the form closes; the polling thread and Request stop on it.
        /// </summary>
        private volatile bool M_Closed;

        private System.ComponentModel.IContainer components = null;
        private PictureBox HxMakeSignbox;
        private PictureBox HxMakeSignClose;

        /// <summary>
        /// 二维码失效定时器响应函数
        /// </summary>
        /// <param name="myObject"></param>
        /// <param name="myEventArgs"></param>
        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // Stopping first makes the expiry image appear once per start; GetQrCodeData starts
            // the timer again when a new code is fetched.
            invalidationQrCodeTimer.Stop();
            string path = Application.StartupPath;

            string dpath = path + "/skin/timeOut.png";

            // Reads skin\timeOut.png from the application folder and shows it in place of the QR
            // code; if the file is missing, ReadAllBytes throws FileNotFoundException on the UI
            // thread.
            byte[] stsignDataArry = System.IO.File.ReadAllBytes(dpath);
            // The Base64 encode and decode give back the same bytes, so the image is built
            // straight from the file contents.
            string stsignDataStr = Convert.ToBase64String(stsignDataArry);
            HxMakeSignbox.BackgroundImage = System.Drawing.Image.FromStream(new System.IO.MemoryStream(System.Convert.FromBase64String(stsignDataStr)));
        }

        /// <summary>
        /// Builds the controls only; nothing is requested from the service until GetCertByPhone is
        /// called.
        /// </summary>
        public MakeSignatureForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数,主要用于使用printCloud调用的时候取用户信息使用
        /// </summary>
        /// <param name="args"></param>
        /// <param name="Uuid"></param>
        public MakeSignatureForm(string args, string Uuid)
        {
            InitializeComponent();
            Farg = args;
            M_Uuid = Uuid;
            // Requests and shows the QR code at once, so Appid, Secret and mapHash are whatever
            // they hold at this point; GetCertByPhone does not read the two arguments passed to
            // it.
            GetCertByPhone(Farg, M_Uuid);
        }
        /// <summary>
        /// 构造函数,主要用于pdf和ofd制章使用
        /// </summary>
        /// <param name="Appid"></param>
        /// <param name="secret"></param>
        /// <param name="strCertSN"></param>
        /// <param name="strHashData"></param>
        /// <param name="iHashDataLength"></param>
        public MakeSignatureForm(string Appid, string secret, string strCertSN, byte[] strHashData, int iHashDataLength)
        {
            InitializeComponent();
            // These assignments must come before GetCertByPhone, because GetQrCodeData reads
            // appid, secret and the certificate serial when it builds its request.
            this.secret = secret;
            this.appid = Appid;
            this.m_CertSn = strCertSN;
            this.M_hashdata = strHashData;
            this.m_Signdatalength = iHashDataLength;
            // mapHash is still empty with this constructor, so the QR request carries no hash
            // entries.
            GetCertByPhone(Farg, M_Uuid);
        }
        /// <summary>
        /// 构造函数,主要用于pas2a制章使用
        /// </summary>
        /// <param name="Appid"></param>
        /// <param name="secret"></param>
        /// <param name="strCertSN"></param>
        /// <param name="map"></param>
        public MakeSignatureForm(string Appid, string secret, string strCertSN, Dictionary<string, string> map)
        {
            InitializeComponent();
            this.secret = secret;
            this.appid = Appid;
            this.m_CertSn = strCertSN;
            // Each entry of map becomes one hash item in the QR request, numbered in enumeration
            // order by GetQrCodeData.
            this.mapHash = map;
            GetCertByPhone(Farg, M_Uuid);
        }
        public string appid
        {
            get { return Appid; }
            set { Appid = value; }
        }
        public string m_CertSn
        {
            get { return M_CertSn; }
            set { M_CertSn = value; }
        }
        public byte[] M_hashdata
        {
            get { return M_Hashdata; }
            set { M_Hashdata = value; }
        }
        public int m_Signdatalength
        {
            get { return M_SigndataLength; }
            set { M_SigndataLength = value; }
        }
        public string secret
        {
            get { return Secret; }
            set { Secret = value; }
        }
        public string picData
        {
            get { return PicData; }
            set { PicData = value; }
        }
        public string m_Uuid
        {
            get { return M_Uuid; }
            set { M_Uuid = value; }
        }
        public string timeout
        {
            get { return TimeOut; }
            set { TimeOut = value; }
        }
        public string m_signdata
        {
            get { return M_Signdata; }
            set { M_Signdata = value; }
        }
        public string m_toBeSigndata
        {
            get { return m_ToBeSigndata; }
            set { m_ToBeSigndata = value; }
        }
        public string m_keydata
        {
            get { return M_KeyData; }
            set { M_KeyData = value; }
        }
        public string m_Cert
        {
            get { return M_Cert; }
            set { M_Cert = value; }
        }
        public string farg
        {
            get { return Farg; }
            set { Farg = value; }
        }

        /// <summary>
        /// 增加的一个委托关闭，pdf二维码自动扫描之后可以自动关闭弹出的二维码窗口
        /// </summary>
        /// <param name="t"></param>
        public delegate void Action2<in T>(T t);
        /// <summary>
        /// Runs on the UI thread through Invoke from the polling thread. The argument is ignored,
        /// and the dialog result is always Cancel, even after a successful scan.
        /// </summary>
        public void CloseForm(int t)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// 计算请求所需的SM3摘要（Base64）
        /// </summary>
        /// <param name="strAppId"></param>
        /// <param name="strTime"></param>
        /// <param name="strSecret"></param>
        /// <returns></returns>
        public static string GetHashData(string strAppId, string strTime, string strSecret)
        {
            // If any input is an empty string, the method returns an empty string instead of a
            // digest.
            if ("" == strAppId || "" == strTime || "" == strSecret)
            {
                return "";
            }
            // The digest input is the ASCII bytes of appid, time and secret joined without
            // separators. The SM3 result is 32 bytes, so the Base64 text is 44 characters. Request
            // and Infoverify lower-case it, while GetQrCodeData sends it unchanged.
            string strData = strAppId + strTime + strSecret;
            byte[] dataBytes = Encoding.ASCII.GetBytes(strData);
            SM3Digest digest = new SM3Digest();
            digest.BlockUpdate(dataBytes, 0, dataBytes.Length);
            byte[] result = new byte[digest.GetDigestSize()];
            digest.DoFinal(result, 0);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Writes two upper-case hex digits per byte, so {0x0A, 0xFF} gives "0AFF"; a null array
        /// gives an empty string.
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    strB.Append(bytes[i].ToString("X2"));
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        /// <summary>
        /// Converts only the first iLength bytes. An iLength larger than the array throws
        /// IndexOutOfRangeException, and zero gives an empty string.
        /// </summary>
        public static string ToHexString(byte[] bytes, int iLength)
        {
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();
                for (int i = 0; i < iLength; i++)
                {
                    strB.Append(bytes[i].ToString("X2"));
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        /// <summary>
        /// 通过二维码的uuid增加的新的调用接口，获取图片和二维码以及cert等数据
        /// </summary>
        /// <param name="JpgBase64"></param>
        /// <param name="Uuid"></param>
        public void GetCertByPhone(string JpgBase64, string Uuid)
        {
            // GetQrCodeData also sets M_Uuid, which the thread below polls, and starts the expiry
            // timer.
            string dataBase64 = GetQrCodeData();
            this.HxMakeSignbox.BackgroundImage = System.Drawing.Image.FromStream(new System.IO.MemoryStream(System.Convert.FromBase64String(dataBase64)));
            // Each pass waits one second, then blocks in Request until the phone's data arrives
            // and is confirmed; closing the form has to go back to the UI thread through Invoke.
            // Once the form has closed, polling stops.
            Thread thread = new Thread(delegate ()
            {
                while (!M_Closed)
                {
                    System.Threading.Thread.Sleep(1000);
                    try
                    {
                        Request();
                    }
                    catch (Exception)
                    {
                        //通信失败，下一轮重新轮询
                        continue;
                    }
                    // Request returns normally after a successful fetch or once the form has
                    // closed; the check passes unless the form closed or the service sent an empty
                    // certificate string, in which case the loop polls again.
                    if (M_Cert != "" && !M_Closed)
                    {
                        Action2<int> action = new Action2<int>(CloseForm);
                        this.Invoke(action, (int)ReturnErrorCode.APP_SUCCESS);
                        break;
                    }
                }
            });
            thread.Start();
            // Marked as a background thread so it does not keep the process alive.
            thread.IsBackground = true;  
        }
        /// <summary>
        /// 请求证书列表
        /// </summary>
        private void Request()
        {
            // Each pass rebuilds the request with a fresh time stamp, a fresh hash and the current
            // m_Uuid, until the form closes.
            while (!M_Closed)
            {
                GetdatabyuuidIn Indatabyuuid = new GetdatabyuuidIn();
                GetdatabyuuidOut Outdatabyuuid = new GetdatabyuuidOut();
          
                Indatabyuuid.appid = this.Appid;
                Indatabyuuid.secret = this.Secret;
                Indatabyuuid.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                Indatabyuuid.uuid = this.m_Uuid;
                Indatabyuuid.certSN = m_CertSn;               
                Indatabyuuid.hashdata = GetHashData(Indatabyuuid.appid, Indatabyuuid.time, Secret).ToLower();          
                if (this.SealService == null)
                {
                    this.SealService = new CSealService(System.Configuration.ConfigurationManager.AppSettings["QRSealSvr"]);
                }
             
                // A nonzero transport result throws; the polling thread catches it and polls again.
                // A transport success whose rslt is not "success" waits a second and polls again.
                int iResult = this.SealService.ServiceCallByJson2("/api/newQrCode/getDataByUuid", Indatabyuuid, Outdatabyuuid);
                if (iResult == 0)
                {
                  
                    if (Outdatabyuuid.rslt == "success")
                    {
                        this.M_Cert = Outdatabyuuid.data.cert;
                        this.M_Signdata = Outdatabyuuid.data.signdata;

                        this.m_toBeSigndata = Outdatabyuuid.data.toBeSigndata;
                        this.M_KeyData = Outdatabyuuid.data.keydata;
                        this.m_CertSn = Outdatabyuuid.data.certdata.serialNumber;

                        // keydata is a JSON array. Each element carries signdata, toBeSigndata and
                        // uniqueId, where uniqueId is the index GetQrCodeData gave the hash.
                        JArray array = (JArray)JsonConvert.DeserializeObject(Outdatabyuuid.data.keydata);  //通过JsonConvert对其反序列化   
                        for (int i = 0; i < array.Count; i++)
                        {
                            JObject obj = JObject.Parse(array[i].ToString());  //转换为json格式的JObject
                            string strsignData = obj["signdata"].ToString();
                            string strtoBeSigndata = obj["toBeSigndata"].ToString();
                            string strI = obj["uniqueId"].ToString();
                            // Maps the index back to the caller's key. With mapHash {"a": h0, "b":
                            // h1}, mapId is {"a": 0, "b": 1}, so an element with uniqueId "1"
                            // stores its signdata under "b".
                            foreach (KeyValuePair<string, int> kv in mapId)
                            {
                                if (kv.Value.ToString() == strI)
                                {
                                    mapTobeSign[kv.Key] = strsignData;
                                }
                            }
                        }
                        // If confirmation fails, the loop polls again at once, skipping the
                        // one-second wait.
                        iResult = Infoverify();//向服务器发送已收到的确认
                        if (iResult != 0)
                        {
                            continue;
                        }
                        break;
                    }
               }
                else
                {
                    throw new Exception("调用签章服务失败：" + iResult.ToString());
                }
               System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Caller-supplied hashes keyed by the caller's own names; GetQrCodeData sends the values
        /// to the service.
        /// </summary>
        private Dictionary<string, string> mapHash = new Dictionary<string, string>();
        /// <summary>
        /// Maps each caller key to the uniqueId index sent with its hash; filled by GetQrCodeData.
        /// </summary>
        private Dictionary<string, int> mapId = new Dictionary<string, int>();
        /// <summary>
        /// The result: signdata from the phone under each caller key, filled by Request.
        /// </summary>
        public Dictionary<string, string> mapTobeSign = new Dictionary<string, string>();

        /// <summary>
        /// 请求二维码
        /// </summary>
        public string GetQrCodeData()
        {
            GetCreateqrcodeA req = new GetCreateqrcodeA();
            GetQrcodeParamOut res = new GetQrcodeParamOut();

            // The time stamp uses yyyyMMddHHmmss form, and the same string feeds GetHashData, so
            // the hash and the time stay paired.
            req.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            req.appid = this.Appid;
            req.certSn = this.m_CertSn;
            req.hashdata = GetHashData(req.appid, req.time, secret);
            req.type = "mutilSign";

            int icount = 0;
            mapId.Clear();
            // Numbers the entries 0, 1, 2 and so on in dictionary enumeration order, and records
            // each key's number in mapId so Request can match the returned signatures.
            foreach (KeyValuePair<string, string> kv in mapHash)
            {
                ReqdataA rd1 = new ReqdataA();

                rd1.uniqueId = icount.ToString();
                rd1.hashData = kv.Value;

                req.reqData.Add(rd1);
                mapId.Add(kv.Key, icount);
                icount = icount + 1;

            }
            string test = req.ToJsonString();
            TorsaLio.HxPdfSign.WriteLogFile("发给后端生成二维码的json" + test, true);
            // This call uses a fixed base address, unlike Request, which reads QRSealSvr.
            CSealService service = new CSealService("https://qrseal.example");//正式环境

            int iResult = service.ServiceCallByJson2("/api/newQrCode/createqrcodeV3", req, res);
            // A transport failure throws. A service answer other than "success" returns an empty
            // string, which callers pass straight to Base64 decoding and image loading.
            if (iResult != (int)ReturnErrorCode.APP_SUCCESS)
            {
                throw new Exception("调用签章服务失败：" + iResult.ToString());
            }
            else if (res.rslt != "success")
            {
                return "";
            }
            else
            {
                picData = res.picdata;
                this.M_Uuid = res.uuid;
                this.timeout = res.timeout;
                // The timer is static, so every form instance shares it; each open form keeps one
                // Tick handler, taken off again when the form closes.
                invalidationQrCodeTimer.Tick -= new EventHandler(TimerEventProcessor);
                invalidationQrCodeTimer.Tick += new EventHandler(TimerEventProcessor);
                string stCInterval = ConfigurationManager.AppSettings["QrCodeTimeOut"];
                // QrCodeTimeOut, in seconds, takes precedence over the service's timeout; "120"
                // gives 120000 ms. int.Parse throws if the chosen value is not a number.
                if (stCInterval != null)
                {
                    invalidationQrCodeTimer.Interval = int.Parse(stCInterval) * 1000;//如果配置文件里面有参数，那么取配置文件里面的参数
                }
                else
                {
                    invalidationQrCodeTimer.Interval = int.Parse(timeout) * 1000;//取二维码服务生成的串
                }
                invalidationQrCodeTimer.Start();
                return res.picdata;
            }
        }

        /// <summary>
        /// Holds the connection that Request creates lazily.
        /// </summary>
        internal CSealService SealService
        {
            get
            {
                return this._SealService;
            }
            set
            {
                this._SealService = value;
            }
        }


        /// <summary>
        /// 数据验签的请求和返回，据此可知二维码制章的标志
        /// </summary>
        /// <returns></returns>
        private int Infoverify()
        {
            InfoVerifyIn req = new InfoVerifyIn();
            InfoVerifyOut res = new InfoVerifyOut();
            // Confirms receipt by calling the getDataByUuid path again for the current uuid and
            // serial, through a new service on the fixed base address.
            CSealService service = new CSealService("https://qrseal.example");//正式环境

            req.appid = this.Appid;
            req.secret = this.Secret;
            req.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            req.hashdata = GetHashData(req.appid, req.time, Secret).ToLower();
            req.uuid = this.m_Uuid;
            req.certSN = m_CertSn;

            int iResult = service.ServiceCallByJson2("/api/newQrCode/getDataByUuid", req, res);
            // Only rslt decides the outcome, and the transport result is not checked; -11 makes
            // Request poll again.
            if (res.rslt != "success")
            {
                return -11;  //签名失败返回
            }
            return (int)ReturnErrorCode.APP_SUCCESS;
        }

        /// <summary>
        /// 窗口关闭：停止轮询，取下本窗口在失效定时器上的响应函数
        /// </summary>
        private void MakeSignatureForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            M_Closed = true;
            invalidationQrCodeTimer.Tick -= new EventHandler(TimerEventProcessor);
        }

        /// <summary>
        /// 获取制章的关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HxMakeSignClose_Click(object sender, EventArgs e)
        {
            // Gives the same dialog result as a completed scan, so Cancel comes back either way.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// 点击二维码图片重新获取二维码，并刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HxMakeSignbox_Click(object sender, EventArgs e)
        {
            // Fetches a new code and uuid and restarts the expiry timer; a polling thread that is
            // already running picks up the new uuid on its next pass.
            string dataBase64 = GetQrCodeData();
            this.HxMakeSignbox.BackgroundImage = System.Drawing.Image.FromStream(new System.IO.MemoryStream(System.Convert.FromBase64String(dataBase64)));
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer components only when called from Dispose, not from the
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the borderless, always-on-top 571×418 window: a stretched QR picture box that
        /// fetches a new code when clicked, and a 15×15 close box, with images taken from the
        /// form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PdfSigner.MakeSignatureForm));
            this.HxMakeSignbox = new System.Windows.Forms.PictureBox();
            this.HxMakeSignClose = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.HxMakeSignbox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.HxMakeSignClose)).BeginInit();
            this.SuspendLayout();
            // 
            // HxMakeSignbox
            // 
            this.HxMakeSignbox.BackColor = System.Drawing.Color.White;
            this.HxMakeSignbox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("HxMakeSignbox.BackgroundImage")));
            this.HxMakeSignbox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.HxMakeSignbox.Location = new System.Drawing.Point(196, 127);
            this.HxMakeSignbox.Name = "HxMakeSignbox";
            this.HxMakeSignbox.Size = new System.Drawing.Size(180, 179);
            this.HxMakeSignbox.TabIndex = 1;
            this.HxMakeSignbox.TabStop = false;
            this.HxMakeSignbox.Click += new System.EventHandler(this.HxMakeSignbox_Click);
            // 
            // HxMakeSignClose
            // 
            this.HxMakeSignClose.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("HxMakeSignClose.BackgroundImage")));
            this.HxMakeSignClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.HxMakeSignClose.Location = new System.Drawing.Point(544, 12);
            this.HxMakeSignClose.Name = "HxMakeSignClose";
            this.HxMakeSignClose.Size = new System.Drawing.Size(15, 15);
            this.HxMakeSignClose.TabIndex = 2;
            this.HxMakeSignClose.TabStop = false;
            this.HxMakeSignClose.Click += new System.EventHandler(this.HxMakeSignClose_Click);
            // 
            // MakeSignatureForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(571, 418);
            this.Controls.Add(this.HxMakeSignClose);
            this.Controls.Add(this.HxMakeSignbox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MakeSignatureForm";
            this.Text = "MakeSignatureForm";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MakeSignatureForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.HxMakeSignbox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.HxMakeSignClose)).EndInit();
            this.ResumeLayout(false);

        }
    }
}

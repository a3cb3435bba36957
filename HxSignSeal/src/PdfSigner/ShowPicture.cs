/*
 * Shows a single-signature QR code for a mobile certificate and waits until a phone answers it.
 * GetCertByPhone asks the seal service for a code, using an MD5 request hash over app id, time and
 * secret. It then shows the image and starts a background thread that calls Request every two
 * seconds. Request polls by uuid until the service reports success, stores the certificate,
 * signature data and serial, and confirms receipt through Infoverify; the thread then closes the
 * form on the UI thread. The close picture and the two image buttons record which control ended
 * the dialog in the Ccert app setting of the executable's config file.
 */
using SealServer;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Threading;
using System.Web.Security;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 用印时弹出证书验证窗口
    /// </summary>
    public class ShowPicture : Form
    {
        /// <summary>
        /// Created lazily from the QRSealSvr app setting by GetCertByPhone or Request, then reused.
        /// </summary>
        private CSealService _SealService;
        /// <summary>
        /// Null until Request stores the phone's certificate; a non-null value ends the polling
        /// threads.
        /// </summary>
        private string M_Cert;
        private int M_iCertType;
        private string M_Signdata;
        /// <summary>
        /// Uuid of the current QR code, taken from the service reply or passed in by the caller.
        /// </summary>
        private string M_Uuid;
        private string M_CertSn;
        /// <summary>
        /// Set when the form closes; every polling thread stops on it.
        /// </summary>
        private volatile bool M_Closed;

        public bool Flag = true;
        private string Secret;
        private string Appid;
        private string Farg;

        private static bool IsDrag;
        private double enterX;
        private double enterY;

        public ShowPicture()///构造函数
        {
            InitializeComponent();
        }
        /// <summary>
        /// Stores credentials for the QR request only; Request and Infoverify use their own fixed
        /// appid and secret values.
        /// </summary>
        public ShowPicture(string Appid, string secret)///构造函数
        {
            InitializeComponent();
            this.secret = secret;
            this.appid = Appid;
        }
        /// <summary>
        /// Builds a request of type sign with an empty certificate serial and an empty toBeSign.
        /// </summary>
        public void GetCertByPhone()
        {
            GetCreateqrcode req = new GetCreateqrcode();
            GetQrcodeParamOutA res = new GetQrcodeParamOutA();
            Reqdata reqdata1 = new Reqdata();
            reqdata1.hashData = "";
            reqdata1.toBeSign = "";

            req.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            req.appid = this.appid;
            req.certSn = "";
            req.type = "sign";
            req.reqData = reqdata1;
            // The chained assignment puts the same lower-cased MD5 hex digest, 32 characters long,
            // into both the request and its single data item.
            reqdata1.hashData = req.hashdata = FormsAuthentication.HashPasswordForStoringInConfigFile(req.appid + req.time + secret, "MD5").ToLower();

            if (SealService == null)
            {
                SealService = new CSealService(System.Configuration.ConfigurationManager.AppSettings["QRSealSvr"]);
            }
            int iResult = SealService.ServiceCallByJson2("/api/qrcode/createqrcode", req, res);

            // On a transport failure the user sees a message and the form closes, and no thread is
            // started.
            if (iResult != (int)ReturnErrorCode.APP_SUCCESS)
            {
                string strNote = "从服务器获取印章列表通信失败";
                MessageBox.Show(strNote);
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.Close();
            }
            else
            {
                M_Uuid = res.uuid;
                // Shows the code in the picture box, whereas the other overload sets the form's
                // own background.
                this.Showimagebox.BackgroundImage = System.Drawing.Image.FromStream(new System.IO.MemoryStream(System.Convert.FromBase64String(res.picdata)));
                // Each call starts another polling thread for the new uuid. A thread of an older
                // uuid stops once the uuid changes, and every thread stops when the form closes.
                Thread thread = new Thread(delegate ()
                {
                    while (!M_Closed)
                    {
                     
                        System.Threading.Thread.Sleep(2000);      // 暂停两秒
                        if (res.uuid != M_Uuid)
                        {
                            break;      //二维码已刷新，由新线程轮询
                        }

                        try
                        {
                            Request();
                        }
                        catch (Exception)
                        {
                            //通信失败，下一轮重新轮询
                            continue;
                        }
                        if (this.M_Cert!=null)
                        {
                            // Exceptions from Invoke, for instance when the form's handle no
                            // longer exists, are swallowed, and the loop still ends.
                            try
                            {
                                Action2<int> action = new Action2<int>(CloseForm);
                                this.Invoke(action, (int)ReturnErrorCode.APP_SUCCESS);
                            }
                            catch (Exception)
                            {

                            }
                            break;
                        }


                    }
                }
                );

                thread.Start();
                thread.IsBackground = true;   //此循环线程，放在窗口关闭则结束
            }
        }

        /// <summary>
        /// Shows an image and uuid supplied by the caller instead of asking the service for them.
        /// The loop has no pause of its own and relies on Request's one-second wait between
        /// unsuccessful polls, and on its own one-second wait after a transport failure.
        /// </summary>
        public void GetCertByPhone(string JpgBase64,string Uuid)
        {
            this.BackgroundImage = System.Drawing.Image.FromStream(new System.IO.MemoryStream(System.Convert.FromBase64String(JpgBase64)));
            this.M_Uuid = Uuid;
            Thread thread = new Thread(delegate ()
            {
                while (!M_Closed)
                {
                    try
                    {
                        Request();
                    }
                    catch (Exception)
                    {
                        //通信失败，一秒后重新轮询
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    if (this.M_Cert != null)
                    {
                        try
                        {
                            Action2<int> action = new Action2<int>(CloseForm);
                            this.Invoke(action, (int)ReturnErrorCode.APP_SUCCESS);
                        }
                        catch (Exception)
                        {

                        }
                        break;
                    }
                }
            }
            );

            thread.Start();
            thread.IsBackground = true;
        }

        private void Request()
        {
            GetdatabyuuidIn Indatabyuuid = new GetdatabyuuidIn();
            GetdatabyuuidOut Outdatabyuuid = new GetdatabyuuidOut();

            // Uses fixed appid and secret values, not the form's fields.
            Indatabyuuid.appid = "YOUR_APP_ID";
            Indatabyuuid.secret = "YOUR_APP_SECRET";
            Indatabyuuid.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            Indatabyuuid.uuid = this.M_Uuid;
            // The time stamp and hash are computed once here, so every retry in the loop below
            // sends the same pair.
            Indatabyuuid.hashdata = FormsAuthentication.HashPasswordForStoringInConfigFile(Indatabyuuid.appid + Indatabyuuid.time + Indatabyuuid.secret, "MD5").ToLower();

            if (SealService == null)
            {
                SealService = new CSealService(System.Configuration.ConfigurationManager.AppSettings["QRSealSvr"]);
            }
            // Polls until the uuid is replaced by a new code or the form closes.
            while (Indatabyuuid.uuid == this.M_Uuid && !M_Closed)
            {
                // A transport failure throws; the polling thread catches it and polls again. A
                // success whose rslt is not "success" waits one second and retries, and a failed
                // confirmation retries at once.
                int iResult = SealService.ServiceCallByJson2("/api/qrcode/getdatabyuuid", Indatabyuuid, Outdatabyuuid);
                if (iResult == (int)ReturnErrorCode.APP_SUCCESS)
                {
                    if (Outdatabyuuid.rslt == "success")
                    {
                        M_Cert = Outdatabyuuid.data.cert;
                        M_Signdata = Outdatabyuuid.data.signdata;
                        M_CertSn = Outdatabyuuid.data.certdata.serialNumber;
                        M_iCertType = 0;
                        iResult = Infoverify();//向服务器发送已收到的确认
                        if (iResult != (int)ReturnErrorCode.APP_SUCCESS)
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
        private int Infoverify()
        {
            InfoVerifyIn req = new InfoVerifyIn();
            InfoVerifyOut res = new InfoVerifyOut();
            // Builds a new service on every call, from the same QRSealSvr setting.
            CSealService service = new CSealService(System.Configuration.ConfigurationManager.AppSettings["QRSealSvr"]);
            req.appid = "YOUR_APP_ID";
            // Sends back the certificate and signature data just received, together with the same
            // uuid.
            req.cert = M_Cert;
            req.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            req.secret = "YOUR_APP_SECRET";
            req.hashdata = FormsAuthentication.HashPasswordForStoringInConfigFile(req.appid + req.time + "YOUR_APP_SECRET", "MD5").ToLower();
            req.signdata = M_Signdata;
            req.uuid = M_Uuid;


            int iResult = service.ServiceCallByJson2("/api/qrcode/getdatabyuuid", req, res);
            // Only rslt is checked and the transport result is ignored; -11 makes Request fetch
            // again.
            if (res.rslt != "success")
            {
                return -11;  //签名失败返回
            }
            return (int)ReturnErrorCode.APP_SUCCESS;
        }

        /// <summary>
        /// Generic one-argument delegate used to hand CloseForm to Invoke.
        /// </summary>
        public delegate void Action2<in T>(T t);
        /// <summary>
        /// Called through Invoke from a polling thread; the argument is ignored and the dialog
        /// result is Cancel.
        /// </summary>
        public void CloseForm(int t)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }
     
        private void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            M_Closed = true;
        }


        /// <summary>
        /// Lays out the borderless, always-on-top, double-buffered 713×391 window with the close
        /// picture, the QR picture box, two flat image buttons and two labels, the second of which
        /// opens the application page; all images come from resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PdfSigner.ShowPicture));
            this.HxCloseForm = new System.Windows.Forms.PictureBox();
            this.Showimagebox = new System.Windows.Forms.PictureBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.HxCloseForm)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Showimagebox)).BeginInit();
            this.SuspendLayout();
            // 
            // HxCloseForm
            // 
            this.HxCloseForm.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("HxCloseForm.BackgroundImage")));
            this.HxCloseForm.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.HxCloseForm.Location = new System.Drawing.Point(671, 12);
            this.HxCloseForm.Name = "HxCloseForm";
            this.HxCloseForm.Size = new System.Drawing.Size(34, 38);
            this.HxCloseForm.TabIndex = 0;
            this.HxCloseForm.TabStop = false;
            this.HxCloseForm.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // Showimagebox
            // 
            this.Showimagebox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Showimagebox.BackgroundImage")));
            this.Showimagebox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Showimagebox.Location = new System.Drawing.Point(54, 132);
            this.Showimagebox.Name = "Showimagebox";
            this.Showimagebox.Size = new System.Drawing.Size(124, 118);
            this.Showimagebox.TabIndex = 1;
            this.Showimagebox.TabStop = false;
            this.Showimagebox.Click += new System.EventHandler(this.Showimagebox_Click);
            // 
            // button1
            // 
            this.button1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("button1.BackgroundImage")));
            this.button1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Location = new System.Drawing.Point(62, 177);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(105, 29);
            this.button1.TabIndex = 3;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button1_MouseDown);
            this.button1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.button1_MouseUp);
            // 
            // button2
            // 
            this.button2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("button2.BackgroundImage")));
            this.button2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.button2.FlatAppearance.BorderSize = 0;
            this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button2.Location = new System.Drawing.Point(423, 272);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(209, 39);
            this.button2.TabIndex = 4;
            this.button2.UseVisualStyleBackColor = true;
            this.button2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button2_MouseDown);
            this.button2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.button2_MouseUp);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("等线", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(59, 323);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(119, 14);
            this.label1.TabIndex = 5;
            this.label1.Text = "还没有移动证书？";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.label2.Location = new System.Drawing.Point(184, 324);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 12);
            this.label2.TabIndex = 6;
            this.label2.Text = "立即领取";
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // ShowPicture
            // 
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(713, 391);
            this.ControlBox = false;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.Showimagebox);
            this.Controls.Add(this.HxCloseForm);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ShowPicture";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ShowPicture_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.HxCloseForm)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Showimagebox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region 设计器变量
        private PictureBox HxCloseForm;//关闭窗口
        /// <summary>
        /// Shows the QR image; clicking it requests a new code.
        /// </summary>
        private PictureBox Showimagebox;
        private Button button1;
        private Button button2;
        private Label label1;
        private Label label2;
        #endregion

        #region 属性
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
        public string m_Cert
        {
            get { return M_Cert; }
            set { M_Cert = value; }
        }
        public int m_iCertType
        {
            get { return M_iCertType; }
            set { M_iCertType = value; }
        }
        public string m_Signdata
        {
            get { return M_Signdata; }
            set { M_Signdata = value; }
        }
        public string m_Uuid
        {
            get { return M_Uuid; }
            set { M_Uuid = value; }
        }
        
        public string secret
        {
            get { return Secret; }
            set { Secret = value; }
        }
        public string appid
        {
            get { return Appid; }
            set { Appid = value; }
        }
        public string farg
        {
            get { return Farg; }
            set { Farg = value; }
        }
        public string m_CertSn
        {
            get { return M_CertSn; }
            set { M_CertSn = value; }
        }
        #endregion

        private void ShowPicture_Load(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Reads Ccert first, so a missing or non-numeric entry throws before anything is written.
        /// RefreshSection makes later AppSettings reads see the saved value, which tells which
        /// control ended the window: 2 here, 1 from button1 and 0 from button2.
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)///关闭窗口
        {
            int iValue = int.Parse(ConfigurationManager.AppSettings["Ccert"]);
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings["Ccert"].Value = "2";   //2 表示关掉窗口
            config.Save();
            System.Configuration.ConfigurationManager.RefreshSection("appSettings");

            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        private void Showimagebox_Click(object sender, EventArgs e)
        {
            GetCertByPhone();
        }

        /// <summary>
        /// Swaps in the pressed image while the mouse button is down.
        /// </summary>
        private void button1_MouseDown(object sender, MouseEventArgs e)
        {
            string a = System.Windows.Forms.Application.StartupPath + "/skin/erm-btn-hover.png";
            System.Drawing.Image img = System.Drawing.Image.FromFile(a);
            this.button1.BackgroundImage = img;
          }

        /// <summary>
        /// Restores the normal image but leaves button1 hidden, then records 1 in Ccert and requests
        /// a new QR code without closing the form.
        /// </summary>
        private void button1_MouseUp(object sender, MouseEventArgs e)
        {
            string a = System.Windows.Forms.Application.StartupPath + "/skin/erm-btn.png";
            System.Drawing.Image img = System.Drawing.Image.FromFile(a);
            this.button1.BackgroundImage = img;
            this.button1.Hide();
            int iValue = int.Parse(ConfigurationManager.AppSettings["Ccert"]);
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings["Ccert"].Value = "1";//1  重新获取二维码
            config.Save();
            System.Configuration.ConfigurationManager.RefreshSection("appSettings");
            GetCertByPhone();
        }

        private void button2_MouseDown(object sender, MouseEventArgs e)
        {
            string a = System.Windows.Forms.Application.StartupPath + "/skin/btn-hover.png";
            System.Drawing.Image img = System.Drawing.Image.FromFile(a);
            this.button2.BackgroundImage = img;
        }

        /// <summary>
        /// Restores the normal image, records 0 in Ccert and closes the dialog with Cancel.
        /// </summary>
        private void button2_MouseUp(object sender, MouseEventArgs e)
        {
            string a = System.Windows.Forms.Application.StartupPath + "/skin/btn.png";
            System.Drawing.Image img = System.Drawing.Image.FromFile(a);
            this.button2.BackgroundImage = img;

            int iValue = int.Parse(ConfigurationManager.AppSettings["Ccert"]);
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings["Ccert"].Value = "0";   //0 表示关掉窗口
            config.Save();
            System.Configuration.ConfigurationManager.RefreshSection("appSettings");

            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Opens the certificate application page with the shell's default handler for the address.
        /// </summary>
        private void label2_Click(object sender, EventArgs e)
        {
            string a = "http://www.certportal.example/client/topic/show/cert/applyMobile1";
            System.Diagnostics.Process.Start(a);
        }
    }
}

/*
 * Stamps a chosen seal from the seal server onto a queue of PDF files, driven from one Windows
 * Forms dialog. Load first obtains a certificate, either from the ShowPicture dialog (the mobile
 * path) or exported from the USB key, then fetches the certificate's seals into lvSealImg and
 * fills the position choices. Two background workers add files to lvFileList, and a third,
 * bgwBatchSign, signs them one at a time. For each file it builds a seal record, computes per-page
 * positions through getBleedSize, GetPostion and AddPostion/AddPostionV2, and calls
 * HxPdfSign.GetHashdata. USB-key replies are counted at once, while mobile replies wait in the map
 * fields until the last file, when one dialog signs them all. Worker threads touch the list views
 * only through Invoke-based helpers, and btnStart doubles as the stop button while any worker
 * runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TorsaLio
{
    /// <summary>
    /// The form holds all batch state: the chosen certificate and its kind, the chosen seal, the
    /// seal geometry read from the text boxes at start, and the per-file maps that carry
    /// mobile-certificate replies from one file to the end of the run.
    /// </summary>
    public class BatchSignSealForm : Form
    {
        public enum SL
        {
            LB, RB, LT, RT, ML, MR,

        }

        /// <summary>
        /// Base address of the seal service. It must be set before the form loads, because Load
        /// builds SealService from it and stops with a message when it is empty.
        /// </summary>
        public string StrServiceAddr
        {
            get { return m_strServiceAddr; }
            set { this.m_strServiceAddr = value; }
        }
        private string m_strServiceAddr = "";

        /// <summary>
        /// One HxPdfSign instance serves every file. The worker overwrites its signature record,
        /// certificate and output path before each GetHashdata call, so files must be handled
        /// strictly one after another.
        /// </summary>
        HxPdfSign m_hps = new HxPdfSign();
        private HxSM2Sharp.SM2Certificate m_sm2cert = new HxSM2Sharp.SM2Certificate();
        /// <summary>
        /// Filled from txtFileDir when a run starts, or by the directory button, and handed to
        /// m_hps.StrPath for each file.
        /// </summary>
        private string m_strPathDir = ""; //批量签章 签完印章生成文件目录
        public const string SM2SM3ALG = "1.2.156.10197.1.501";
        private int m_iSealIndex = 1;
        private string m_strCertSerialNo = "";
        private int m_iSealPosX = 100;
        private int m_iSealPosY = 100;
        /// <summary>
        /// Seal width in points, read from txtStamperWidth at start. GetPostion subtracts it from
        /// page extents, and in the top and middle cases it also sets the vertical offset; every
        /// position entry sends it as SealWidth.
        /// </summary>
        private int m_iSealWidth = 119;
        /// <summary>
        /// Height is read from txtStamperHeight and used only by the single-page clamp and in log
        /// lines.
        /// </summary>
        private int m_iSealHeight = 119;
        private Color m_SealColor = Color.Red;
        private int m_iPageNo = 1;

        private HxPdfSign.HxPdfSignPos m_hxSignPos = HxPdfSign.HxPdfSignPos.CenterMiddle;
        private ListViewItem m_CheckedSealItem = null;
        /// <summary>
        /// A value of 0 sends the worker down the mobile-certificate path (deferred signing after
        /// the last file). Any other value, including the default 1, takes the USB-key path, where
        /// results are final per file.
        /// </summary>
        private int m_iCertType = 1;
        private string m_strCertSn = "";
        /// <summary>
        /// Certificate used for the seal list, the sign id request, the hash request and the final
        /// mobile signing step; while it is null, Load closes the form and Start refuses to run.
        /// </summary>
        private X509Certificate2 CertBySelect = null;

        /// <summary>
        /// Temp PNG path set in Load. The worker saves the chosen seal image there before each
        /// file.
        /// </summary>
        private string m_strSealFile = "";
        /// <summary>
        /// Base64 form of the current file's PdfFileSealStorage record; it is copied into m_hps
        /// before the hash request.
        /// </summary>
        private string m_strHxSignBase64String = "";

        /// <summary>
        /// Running totals for one run: successes, failures, failed file names, charged uses and the
        /// last message. It is returned as the worker result, and only a run that ends without
        /// cancellation replaces it with a fresh object.
        /// </summary>
        public SignResult currentSignResult = new SignResult();
        private SealServer.CSealService SealService = null;
        /// <summary>
        /// Ids of seals from the server's special list; a mobile certificate may start a run only
        /// with one of these. Entries are only ever added, and the list is only queried with
        /// Contains, so repeats added by a refresh change nothing.
        /// </summary>
        private List<string> m_specSealList = new List<string>();
        /// <summary>
        /// Seal chosen at start. Its id, name, user name and image feed every file's record and
        /// every position entry.
        /// </summary>
        private SealInfoV1 m_SealInfo;
        /// <summary>
        /// This map and the ones after it hold each file's mobile-certificate reply, keyed by full
        /// path, from the hash step until the last file, when they are read back for signing and
        /// emptied by freeMap. Dictionary.Add throws on a repeated path, so each path may be stored
        /// once per run.
        /// </summary>
        private Dictionary<string, string> mapSign = new Dictionary<string, string>();
        private Dictionary<string, string> mapUuid = new Dictionary<string, string>();
        private Dictionary<string, DateTime> mapTime = new Dictionary<string, DateTime>();
        private Dictionary<string, string> mapOsFile = new Dictionary<string, string>();
        private Dictionary<string, int> mapSize = new Dictionary<string, int>();
        private Dictionary<string, string> mapHash = new Dictionary<string, string>();
        private Dictionary<string, string> mapSeData = new Dictionary<string, string>();
        private Dictionary<string, int> mapISeData = new Dictionary<string, int>();
        private Dictionary<string, string> mapSealName = new Dictionary<string, string>();
        private Dictionary<string, string> mapFileHash = new Dictionary<string, string>();
        private Dictionary<string, string> mapSeSeal = new Dictionary<string, string>();
        /// <summary>
        /// Per-file copy of m_isCancelFile as it stood when that file's hash was fetched; it is
        /// passed on at the final signing call.
        /// </summary>
        private Dictionary<string, bool> mapIsCancel = new Dictionary<string, bool>();
        /// <summary>
        /// Set by the start button when the user cancels only the current file. The worker passes
        /// it to GetHashdata and then clears it.
        /// </summary>
        private bool m_isCancelFile = false;
        private bool m_isCancelAllFile = false;

        #region WinForm设计器控件

        private Label lbSelectSeals;
        private ListView lvSealImg;
        private Label lbSelectColor;
        private ColorDialog myColorDialog;
        private Label lbFileList;
        private ListView lvFileList;
        private Button btnColorSelect;
        private Label lbStamperHeight;
        private Label lbStamperWidth;
        private TextBox txtStamperWidth;
        private TextBox txtStamperHeight;
        private Label lbSealSize;
        private Label lbSealPosition;
        private ComboBox cmbSealLocation;
        private Label lbSealPageNo;
        private TextBox txtSealPageNo;
        private Label lbSealPageNo2;
        private Button btnStart;
        private Button btnClose;
        private Label lbTipMsg;
        private ProgressBar progressBar1;
        private BackgroundWorker bgwBatchSign;
        private Button btnReflashSeal;
        private Button btnAddFile;
        private Button btnRemove;
        private Button btnClearAll;
        private Button btnAddDir;
        private ToolTip myToolTip;
        private ImageList ilSealImg;
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Label label2;
        private TextBox txtXValue;
        private TextBox txtYValue;
        private Label label3;
        private OpenFileDialog openFileDialog;
        private ImageList ilFileList;
        private FolderBrowserDialog folderBrowserDialog;
        private BackgroundWorker bgwAddFileToList;
        private BackgroundWorker bgwAddFileToList1;
        private Label lbFileCount;
        private TextBox txtFileDir;
        private CheckBox chkSealInLastPage;
        private Button btnDirSelect;
        #endregion

        public BatchSignSealForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a region that covers every pixel not equal to TransparentColor. Each row is
        /// scanned left to right, and each run of such pixels is merged as a one-pixel-high
        /// rectangle. Example row T,O,O,T with width 4: the run opens at x=1, and the transparent
        /// pixel at x=3 closes it with width 3-1=2, so rectangle (1,j,2,1) is merged. GetPixel is
        /// called once per pixel, so the cost grows with width times height.
        /// </summary>
        private System.Drawing.Region BmpRgn(Bitmap Picture, Color TransparentColor)
        {
            int w = Picture.Width;               //获取位图的宽度
            int h = Picture.Height;              //获取位图的高度                
            Region region = new Region();                  //创建一个空的区域
            // A new Region starts infinite, so it has to be emptied before any rectangles are
            // added with Union.
            region.MakeEmpty();

            bool TransparentColorMet;
            Color PixeColor;
            Rectangle rect;

            rect = new Rectangle();
            //初始化一个矩形坐标和宽高信息变量
            rect.Height = 1;

            int i = 0;
            int j = 0;
            for (j = 0; j < h; j++)
            {
                // Each row starts as if the previous pixel were transparent, so a run that touches
                // the left edge still opens at x=0.
                TransparentColorMet = true;                   //重新设置起始像素为透明色
                for (i = 0; i < w; i++)                       //循环扫描每一个水平像素
                {
                    PixeColor = Picture.GetPixel(i, j);            //获取该点的色值
                    // A run is closed either by a transparent pixel or by reaching the last column
                    // of the row.
                    if (PixeColor == TransparentColor || i == w - 1)        //如果是透明色或者到了行尾
                    {
                        if (!TransparentColorMet)             //如果起始不是透明色
                        {
                            rect.Width = i - rect.X;        //表示宽度为当前点的坐标 减去 起始像素的X坐标得出矩形框的宽度。            
                            region.Union(rect);             //将该矩形框并入区域集中           
                        }
                    }
                    else
                    {
                        //如果起始是透明色
                        if (TransparentColorMet)
                        {
                            rect.X = i;     //初始化起始点的X坐标
                            rect.Y = j; //初始化起始点的Y坐标
                        }
                    }
                    // Remembering whether this pixel was transparent lets the next pixel tell a
                    // run start from a run continuation.
                    TransparentColorMet = PixeColor == TransparentColor;    //跟新起始点为透明色
                }
            }
            return region;
        }

        private void btnColorSelect_Click(object sender, EventArgs e)
        {
            // Only the button's back colour changes here; btnStart copies it into m_SealColor when
            // a run begins.
            if (this.myColorDialog.ShowDialog() == DialogResult.OK)
            {
                btnColorSelect.BackColor = this.myColorDialog.Color;
            }
        }

        #region <<确认签章>>按钮及pdf签章三个事件

        private delegate ListViewItem GetListViewItemByItemIndexCallBack(ListView p_lv, int p_iIndex);

        /// <summary>
        /// Reads an item on the thread that created the list view. From a worker it re-enters
        /// itself through Invoke and returns the UI thread's answer. An empty list yields null,
        /// which is what ends the signing loop; a non-empty list with an index past its end throws
        /// instead.
        /// </summary>
        private ListViewItem GetListViewItemByItemIndex(ListView p_lv, int p_iIndex)
        {
            //这个方法用于解决多线程问题，将工作线程中的lv.Items.count;
            //lv.Items[0].checked等访问转移到创建该控件的主线程中判断

            if (p_lv.InvokeRequired)
            {
                GetListViewItemByItemIndexCallBack dl =
                        new GetListViewItemByItemIndexCallBack(GetListViewItemByItemIndex);
                object tmpLvItem = this.Invoke(dl, new object[] { p_lv, p_iIndex });
                if (tmpLvItem == null) return null;
                else return (ListViewItem)tmpLvItem;
            }
            else
            {
                if (p_lv.Items.Count == 0) return null;
                else
                    return p_lv.Items[p_iIndex];
            }
        }

        private delegate void RemoveListViewItemFormLvCallBack(ListView p_lv, ListViewItem p_lvi);
        /// <summary>
        /// Removes an item on the UI thread, marshalling through Invoke when called from a worker.
        /// It then refreshes the file count label, but only when the list is lvFileList, matched by
        /// control name.
        /// </summary>
        private void RemoveListViewItemFormLv(ListView p_lv, ListViewItem p_lvi)
        {
            //这个方法用于解决多线程问题
            if (p_lv.InvokeRequired)
            {
                RemoveListViewItemFormLvCallBack dl =
                    new RemoveListViewItemFormLvCallBack(RemoveListViewItemFormLv);
                this.Invoke(dl, new object[] { p_lv, p_lvi });

            }
            else
            {
                p_lv.Items.Remove(p_lvi);
                if (p_lv.Name == "lvFileList")
                {
                    lbFileCount.Text = "当前共有文件[" + p_lv.Items.Count.ToString() + "]个";
                }
            }

        }

        /// <summary>
        /// Asks the seal service for a sign id for one file. The name after the last backslash is
        /// used, so C:\docs\a.pdf gives a.pdf; it is re-encoded from the system code page to UTF-8
        /// and sent as base64 together with the seal id and the certificate. A transport error or a
        /// reply code other than "0" shows a message and returns an empty string, which the worker
        /// stores as the sign id without stopping the file.
        /// </summary>
        private string GetSignId(string strFileName)
        {
            string signId = "";
            string fileNameOnly = "";
            int index = strFileName.LastIndexOf(@"\");
            fileNameOnly = strFileName.Substring(index + 1);
            byte[] array1;
            array1 = System.Text.Encoding.Default.GetBytes(fileNameOnly);
            byte[] arUtf8 = System.Text.Encoding.Convert(System.Text.Encoding.Default, System.Text.Encoding.UTF8, array1);
            string strFileNameUtf8 = System.Convert.ToBase64String(arUtf8);
            SealServer.LocalSignedForPdfParamIn localSignedForPdfParamIn = new SealServer.LocalSignedForPdfParamIn();
            localSignedForPdfParamIn.m_strFileName = strFileNameUtf8;
            localSignedForPdfParamIn.m_strSealId = m_SealInfo.strSealId;
            localSignedForPdfParamIn.m_strSignature = "##";
            localSignedForPdfParamIn.m_strSignedContentId = "pdflocalsign";
            localSignedForPdfParamIn.m_strSignId = "#";
            localSignedForPdfParamIn.m_strUserCert = System.Convert.ToBase64String(CertBySelect.RawData);
            SealServer.LocalSignedForPdfParamOut localSignedForPdfParamOut = new SealServer.LocalSignedForPdfParamOut();
            int retcode = SealService.ServiceCall("/tseal/external/localSignedForPdfAction.do",
                localSignedForPdfParamIn, localSignedForPdfParamOut);
            if (retcode != 0)
            {
                MessageBox.Show("本地签章预处理出错1，错误代码:" + retcode.ToString(), "聚安PDF签章--获取印章图片"
                            , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return "";
            }

            if (localSignedForPdfParamOut.m_strRetCode != "0")
            {
                MessageBox.Show("本地签章预处理出错2，错误代码：" + localSignedForPdfParamOut.m_strRetCode, "聚安PDF签章--获取印章图片"
                            , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return "";
            }
            signId = localSignedForPdfParamOut.m_strSignId;
            return signId;

        }

        /// <summary>
        /// Hashes the whole file with SHA-1 in reads of 200 KB and returns the digest as base64. A
        /// 500 KB file is fed as 204800, 204800 and 102400 bytes, then TransformFinalBlock with
        /// zero bytes finishes the digest. Any error shows a message box and yields an empty
        /// string, and the stream is closed in finally on every path.
        /// </summary>
        private string GetFileHashCode(string p_strFileName, int p_iAlg)
        {
            string strHash = "";
            FileStream fs = null;
            try
            {
                HashAlgorithm ha = new SHA1CryptoServiceProvider();
                fs = new FileStream(p_strFileName, FileMode.Open, FileAccess.Read);
                int len = 0;
                int bufferLength = 1024 * 200;
                byte[] bufferArray = new byte[bufferLength];
                int i = 0;
                int cnt = (int)fs.Length / bufferLength;
                while ((len = fs.Read(bufferArray, 0, bufferLength)) > 0)
                {
                    ha.TransformBlock(bufferArray, 0, len, bufferArray, 0);
                    ++i;
                }


                ha.TransformFinalBlock(bufferArray, 0, 0);
                strHash = System.Convert.ToBase64String(ha.Hash);
                return strHash;
            }
            catch (Exception err)
            {
                System.Windows.Forms.MessageBox.Show(err.Message, "电子签章", MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return "";
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Turns an image into bytes in its own RawFormat by saving it to a memory stream,
        /// rewinding the stream and reading it back whole. The worker base64-encodes the result for
        /// the seal record.
        /// </summary>
        private byte[] ImagetoByte(Image image)
        {
            MemoryStream ms = new MemoryStream();
            //以图片原始格式存储图片
            image.Save(ms, image.RawFormat);
            byte[] byt = new byte[ms.Length];

            //设置当前流的位置为流的开始
            ms.Seek(0, SeekOrigin.Begin);
            //将流读入到字节数组中
            ms.Read(byt, 0, byt.Length);
            return byt;
        }

        /// <summary>
        /// Writes the first iLength bytes as upper-case hex, two characters each, so {0x0A, 0xFF}
        /// gives "0AFF". A null array yields an empty string, and an iLength beyond the array
        /// length throws.
        /// </summary>
        public static string ToHexString(byte[] bytes, int iLength)
        {
            string retStr = string.Empty;
            if (bytes != null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < iLength; i++)
                {
                    sb.Append(bytes[i].ToString("X2"));
                }
                retStr = sb.ToString();
            }

            return retStr;
        }

        /// <summary>
        /// Copies length bytes starting at startIndex into a new array. An index range that runs
        /// past the input throws IndexOutOfRangeException.
        /// </summary>
        public static byte[] SubByte(byte[] input, int startIndex, int length)
        {
            byte[] bt = new byte[length];

            for (int i = 0; i < length; i++)
            {
                bt[i] = input[i + startIndex];
            }

            return bt;
        }

        /// <summary>
        /// Shows an information box on the UI thread, re-invoking itself when called from a worker.
        /// It then restores a minimised window and brings the form to the front so the box is not
        /// left behind it.
        /// </summary>
        private void ShowMessage(string message)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(ShowMessage), new object[] { message });
                return;
            }

            MessageBox.Show(message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
            this.Activate();
        }

        /// <summary>
        /// Converts hex text to bytes two characters at a time after removing spaces, so "0A FF"
        /// becomes {0x0A, 0xFF}.
        /// </summary>
        private static byte[] strToToHexByte(String hexString)
        {
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }
        /// <summary>
        /// Runs on the worker thread and signs the listed files one by one. It always takes item 0
        /// and removes it once handled, until the handled count reaches the count passed in from
        /// btnStart. Each file gets a fresh seal record and sign id, seal positions for every page
        /// or for one chosen page, and one GetHashdata call. USB-key replies are counted at once,
        /// while mobile replies are kept until the last file, when one dialog signs them all.
        /// </summary>
        private void bgwBatchSign_DoWork(object sender, DoWorkEventArgs e)
        {
            // The first map holds the base64 to-be-signed value per full path and the second the
            // same value in hex; the hex map is what the mobile signing dialog receives.
            Dictionary<string, string> sealInfo = new Dictionary<string, string>();
            Dictionary<string, string> sealInfoHash = new Dictionary<string, string>();
            try
            {
                // Number of files in the list when the run started; it fixes which file counts as
                // the last one.
                int iFileCount = (int)e.Argument;
                //批量签章时先显示为各个印章指定了多少份文件，由于用户可能随时添加文件，
                //此后每次添加后都重新判断文件总数，每次根据文件总数发送是否签章成功的信息到用户界面
                ListViewItem lvitem = GetListViewItemByItemIndex(lvFileList, 0);
                int iCount = 0;
                while (lvitem != null)
                {
                    // Cancellation is checked only here, between files, so a file already in
                    // progress runs to its end.
                    if (bgwBatchSign.CancellationPending)  //增加主线程强行取消本线程相应 
                    {
                        e.Cancel = true;
                        return;
                    }
                    string strFile = lvitem.Tag.ToString();

                    HxPdfSign.WriteLogFile("========== 开始处理文件: " + strFile + " ==========", true);

                    try
                    {
                        // Record describing this stamp: seal id, name and image, sign id, the
                        // file's SHA-1 and the user name. Its base64 form is handed to m_hps
                        // before the hash request.
                        PdfFileSealStorage save = new PdfFileSealStorage();
                        save.SealId = m_SealInfo.strSealId;
                        save.SealName = m_SealInfo.strSealName;
                        save.SealImgB64 = System.Convert.ToBase64String(ImagetoByte(m_SealInfo.sealimg));
                        save.SealSignType = SealSignType.SEAL;
                        save.SealType = SealType.LOCAL;
                        // Both calls run for every file; a failed sign id or hash leaves an empty
                        // string in the record rather than stopping the file.
                        save.SignId = GetSignId(strFile);
                        save.FileSHA1 = GetFileHashCode(strFile, 0);
                        save.SignUserName = m_SealInfo.strUserName;
                        save.IsSealProtected = true;
                        m_strHxSignBase64String = save.ToBase64String();
                        m_hps.StrHxSignBase64String = m_strHxSignBase64String;
                        m_hps.Certificate = this.CertBySelect;
                        m_hps.StrPath = m_strPathDir;
                        // The temp seal image is rewritten before each file.
                        m_SealInfo.sealimg.Save(m_strSealFile); ;

                        SealServer.GetHashDateParam getHashDateParam = new SealServer.GetHashDateParam();
                        getHashDateParam.Appid = "YOUR_APP_ID";
                        // The certificate kind is sent as "2" on the mobile path (m_iCertType 0)
                        // and as "1" otherwise.
                        if (m_iCertType == 0)
                        {
                            getHashDateParam.CertType = "2";
                        }
                        else
                        {
                            getHashDateParam.CertType = "1";
                        }
                        getHashDateParam.Filepath = strFile;
                        getHashDateParam.IsHidden = false;
                        getHashDateParam.Secret = "YOUR_APP_SECRET";
                        getHashDateParam.Serverurl = "https://sign.example";
                        getHashDateParam.Timeappid = "YOUR_TSA_APP_ID";
                        getHashDateParam.Timesecert = "YOUR_TSA_SECRET";
                        getHashDateParam.Timesvrurl = "https://tsa.example";
                        getHashDateParam.SignInfo = "";
                        byte[] paswd = null;
                        // Opened without a password only to read page count, sizes, crop boxes and
                        // rotation; it is closed once the request JSON has been built.
                        iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(strFile, paswd);
                        int numberOfPages = 0;

                        // Passes the certificate to m_hps as base64 before the hash request is
                        // made.
                        m_hps.SetCertbase64(Convert.ToBase64String(CertBySelect.RawData), "", 8);

                        string strTobeSign = "";
                        SealServer.position pos = new SealServer.position();
                        // The checkbox selects stamping on all pages. When it is unchecked, only
                        // the page typed in txtSealPageNo is stamped.
                        if (chkSealInLastPage.Checked)
                        {
                            {
                                HxPdfSign.WriteLogFile(string.Format("开始处理多页签章，总页数: {0}", reader.NumberOfPages), true);

                                iTextSharp.text.Rectangle rcPageSize = reader.GetPageSizeWithRotation(1);
                                float fPrePageWidth = rcPageSize.Width;
                                float fPrePageHeight = rcPageSize.Height;
                                int iStartPage = 1;
                                int iEndPage = 1;
                                // The starting margin is one hundredth of page 1's width, for
                                // example 5.95 for a page 595 wide, before getBleedSize adds the
                                // crop offsets to it.
                                float fBleedSize = rcPageSize.Width / 100;
                                float fx = 0;
                                float fy = 0;

                                HxPdfSign.WriteLogFile(string.Format("第1页信息: 宽度={0}, 高度={1}, 初始BleedSize={2}", fPrePageWidth, fPrePageHeight, fBleedSize), true);

                                // A one-page document is positioned directly from page 1's crop
                                // box and rotation and sent as a single entry.
                                if (reader.NumberOfPages == 1)
                                {
                                    HxPdfSign.WriteLogFile("单页文档处理", true);
                                    fBleedSize = getBleedSize(reader, fBleedSize, 1);
                                    iTextSharp.text.Rectangle rc = reader.GetCropBox(1);
                                    iTextSharp.text.pdf.PdfDictionary sameNumberPageN = reader.GetPageN(1);
                                    iTextSharp.text.pdf.PdfNumber sameNumber = sameNumberPageN.GetAsNumber(iTextSharp.text.pdf.PdfName.ROTATE);
                                    if (sameNumber != null)
                                        GetPostion(rc.Top, rc.Bottom, sameNumber.IntValue, rc.Left, rc.Right, ref fx, ref fy, fBleedSize);
                                    else
                                        GetPostion(rc.Top, rc.Bottom, 0, rc.Left, rc.Right, ref fx, ref fy, fBleedSize);
                                    AddPostion(pos, fPrePageWidth, 1, fx, fy);
                                    HxPdfSign.WriteLogFile(string.Format("单页签章完成: 页面1, 位置({0}, {1})", fx, fy), true);
                                }
                                else
                                {
                                    // Groups consecutive pages of equal size into runs. A page
                                    // whose size differs from the run, and the last page, each
                                    // trigger a flush. A flush sends the run from iStartPage to
                                    // iEndPage as one page (AddPostion) or as a range
                                    // (AddPostionV2), placed from iStartPage's crop box.
                                    // Equal-size pages before the last only extend iEndPage.
                                    for (int i = 1; i <= reader.NumberOfPages; i++)
                                    {
                                        rcPageSize = reader.GetPageSizeWithRotation(i);
                                        float width = rcPageSize.Width;
                                        float height = rcPageSize.Height;

                                        // Each page's margin is one hundredth of its width plus its
                                        // own largest crop offset.
                                        fBleedSize = getBleedSize(reader, rcPageSize.Width / 100, i);
                                        HxPdfSign.WriteLogFile(string.Format("处理第{0}页: 宽度={1}, 高度={2}, BleedSize={3}", i, width, height, fBleedSize), true);
                                        HxPdfSign.WriteLogFile(string.Format("页面尺寸比较: 当前页({0}x{1}) vs 前一页({2}x{3})", width, height, fPrePageWidth, fPrePageHeight), true);

                                        // Example with three pages of 595x842: page 1 opens the run;
                                        // page 2 matches and extends the run to end at 2; page 3 is
                                        // the last page, so it flushes the run as the range 1 to 3.
                                        if (!(fPrePageWidth == rcPageSize.Width && fPrePageHeight == rcPageSize.Height && reader.NumberOfPages != i)) //跟前一页宽高度不相等
                                        {
                                            HxPdfSign.WriteLogFile(string.Format("页面{0}触发签章条件: 尺寸变化或最后一页", i), true);
                                            iTextSharp.text.Rectangle rc = reader.GetCropBox(iStartPage);
                                            iTextSharp.text.pdf.PdfDictionary sameNumberPageN = reader.GetPageN(iStartPage);
                                            iTextSharp.text.pdf.PdfNumber sameNumber = sameNumberPageN.GetAsNumber(iTextSharp.text.pdf.PdfName.ROTATE);
                                            if (sameNumber != null)
                                                GetPostion(rc.Top, rc.Bottom, sameNumber.IntValue, rc.Left, rc.Right, ref fx, ref fy, fBleedSize);
                                            else
                                                GetPostion(rc.Top, rc.Bottom, 0, rc.Left, rc.Right, ref fx, ref fy, fBleedSize);

                                            // A run of one page gets here either because it is the
                                            // last page or because a later page of another size
                                            // closed it.
                                            if (iStartPage == iEndPage) //只印章盖在单页上
                                            {
                                                HxPdfSign.WriteLogFile(string.Format("单页处理模式: 起始页={0}, 结束页={1}", iStartPage, iEndPage), true);
                                                if (reader.NumberOfPages == i) //这个单页是最后一页
                                                {
                                                    HxPdfSign.WriteLogFile(string.Format("最后一页处理: 当前页={0}, 总页数={1}", i, reader.NumberOfPages), true);
                                                    // When the last page differs in size from the run
                                                    // before it, the two are sent as separate
                                                    // single-page entries. Each is positioned from its
                                                    // own crop box and carries its own width.
                                                    if (fPrePageWidth != rcPageSize.Width || fPrePageHeight != rcPageSize.Height)
                                                    {
                                                        HxPdfSign.WriteLogFile(string.Format("最后一页尺寸不同，分别处理: 前一页({0}x{1}) vs 当前页({2}x{3})", fPrePageWidth, fPrePageHeight, rcPageSize.Width, rcPageSize.Height), true);
                                                        AddPostion(pos, fPrePageWidth, iStartPage, fx, fy);
                                                        iTextSharp.text.Rectangle rcLastPage = reader.GetCropBox(i);
                                                        iTextSharp.text.pdf.PdfDictionary sameNumberPageNLast = reader.GetPageN(i);
                                                        iTextSharp.text.pdf.PdfNumber sameNumberLastPage = sameNumberPageNLast.GetAsNumber(iTextSharp.text.pdf.PdfName.ROTATE);
                                                        if (sameNumberLastPage != null)
                                                            GetPostion(rcLastPage.Top, rcLastPage.Bottom, sameNumberLastPage.IntValue, rcLastPage.Left, rcLastPage.Right, ref fx, ref fy, fBleedSize);
                                                        else
                                                            GetPostion(rcLastPage.Top, rcLastPage.Bottom, 0, rcLastPage.Left, rcLastPage.Right, ref fx, ref fy, fBleedSize);
                                                        AddPostion(pos, rcPageSize.Width, reader.NumberOfPages, fx, fy);
                                                    }
                                                    else
                                                    {
                                                        HxPdfSign.WriteLogFile(string.Format("最后一页尺寸相同，连续处理: 页面{0}到{1}", iStartPage, reader.NumberOfPages), true);
                                                        AddPostionV2(pos, fPrePageWidth, iStartPage, reader.NumberOfPages, fx, fy);
                                                    }
                                                }
                                                else//这个单页不是最后一页
                                                {
                                                    HxPdfSign.WriteLogFile(string.Format("非最后一页，单页处理: 页面{0}", iStartPage), true);
                                                    AddPostion(pos, fPrePageWidth, iStartPage, fx, fy);
                                                }
                                            }
                                            else//印章盖在连续多页上
                                            {
                                                {
                                                    HxPdfSign.WriteLogFile(string.Format("多页连续处理模式: 起始页={0}, 结束页={1}", iStartPage, iEndPage), true);
                                                    if (reader.NumberOfPages == i) //这个单页是最后一页
                                                    {
                                                        HxPdfSign.WriteLogFile(string.Format("最后一页处理: 当前页={0}, 总页数={1}", i, reader.NumberOfPages), true);
                                                        // The same split for a longer run: the run goes as a
                                                        // range ending at iEndPage, and the differently
                                                        // sized last page gets its own single entry.
                                                        if (fPrePageWidth != rcPageSize.Width || fPrePageHeight != rcPageSize.Height)
                                                        {
                                                            HxPdfSign.WriteLogFile(string.Format("最后一页尺寸不同，分别处理: 前一页({0}x{1}) vs 当前页({2}x{3})", fPrePageWidth, fPrePageHeight, rcPageSize.Width, rcPageSize.Height), true);
                                                            AddPostionV2(pos, fPrePageWidth, iStartPage, iEndPage, fx, fy);
                                                            iTextSharp.text.Rectangle rcLastPage = reader.GetCropBox(i);
                                                            iTextSharp.text.pdf.PdfDictionary sameNumberPageNLast = reader.GetPageN(i);
                                                            iTextSharp.text.pdf.PdfNumber sameNumberLastPage = sameNumberPageNLast.GetAsNumber(iTextSharp.text.pdf.PdfName.ROTATE);
                                                            if (sameNumberLastPage != null)
                                                                GetPostion(rcLastPage.Top, rcLastPage.Bottom, sameNumberLastPage.IntValue, rcLastPage.Left, rcLastPage.Right, ref fx, ref fy, fBleedSize);
                                                            else
                                                                GetPostion(rcLastPage.Top, rcLastPage.Bottom, 0, rcLastPage.Left, rcLastPage.Right, ref fx, ref fy, fBleedSize);
                                                            AddPostion(pos, rcPageSize.Width, reader.NumberOfPages, fx, fy);
                                                        }
                                                        else
                                                        {
                                                            HxPdfSign.WriteLogFile(string.Format("最后一页尺寸相同，连续处理: 页面{0}到{1}", iStartPage, reader.NumberOfPages), true);
                                                            // An equal-size last page joins the run, so the
                                                            // range ends at the final page.
                                                            iEndPage = i;
                                                            AddPostionV2(pos, fPrePageWidth, iStartPage, iEndPage, fx, fy);
                                                        }
                                                    }
                                                    else//这个单页不是最后一页
                                                    {
                                                        HxPdfSign.WriteLogFile(string.Format("非最后一页，连续处理: 页面{0}到{1}", iStartPage, iEndPage), true);
                                                        AddPostionV2(pos, fPrePageWidth, iStartPage, iEndPage, fx, fy);
                                                    }
                                                }
                                            }
                                            // After a flush, the current page opens the next run
                                            // and becomes the size reference for the pages that
                                            // follow.
                                            iStartPage = i;
                                            iEndPage = i;
                                            fPrePageWidth = width;
                                            fPrePageHeight = height;
                                            HxPdfSign.WriteLogFile(string.Format("更新页面信息: 新起始页={0}, 新页面尺寸={1}x{2}", iStartPage, fPrePageWidth, fPrePageHeight), true);
                                        }
                                        else//页面跟上一页宽度还有高度相同且都不是最后一页
                                        {
                                            iEndPage = i;
                                            HxPdfSign.WriteLogFile(string.Format("页面{0}尺寸相同，扩展连续范围: {1}到{2}", i, iStartPage, iEndPage), true);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Single-page mode: the typed number is lowered to the page count when
                            // it is larger, so 9 on a 4-page file stamps page 4. Non-numeric text
                            // throws FormatException, which the per-file catch reports.
                            numberOfPages = System.Convert.ToInt32(this.txtSealPageNo.Text);
                            HxPdfSign.WriteLogFile(string.Format("单页签章模式: 指定页面={0}, 总页数={1}", numberOfPages, reader.NumberOfPages), true);
                            if (numberOfPages > reader.NumberOfPages)
                            {
                                numberOfPages = reader.NumberOfPages;
                                HxPdfSign.WriteLogFile(string.Format("页面号超出范围，调整为最后一页: {0}", numberOfPages), true);
                            }
                            iTextSharp.text.Rectangle rcPageSize = reader.GetPageSize(numberOfPages);

                            // 规则2：先确定页面宽度
                            float fPageWidth = rcPageSize.Width;   // 页面宽度 = GetPageSize().Width
                            float pageHeight = rcPageSize.Height;  // 页面高度

                            // 规则3：实际尺寸计算（裁剪前实际显示尺寸）
                            float fBaseBleedSize = rcPageSize.Width / 100;
                            float fx = 0;
                            float fy = 0;

                            HxPdfSign.WriteLogFile(string.Format("单页签章页面{0}信息: GetPageSize宽度={1}, 高度={2}, 初始BleedSize={3}",
                                numberOfPages, fPageWidth, pageHeight, fBaseBleedSize), true);

                            // 检查旋转角度，确定实际显示尺寸（规则3关键）
                            // 先获取页面旋转信息
                            iTextSharp.text.pdf.PdfDictionary pageN = reader.GetPageN(numberOfPages);
                            iTextSharp.text.pdf.PdfNumber rotate = pageN.GetAsNumber(iTextSharp.text.pdf.PdfName.ROTATE);

                            // 规则3：根据旋转角度确定实际显示尺寸
                            if (rotate != null)
                            {
                                // A quarter turn swaps width and height for the clamp further
                                // down; a half turn or no turn keeps them as they are.
                                if (IsOdd(rotate.IntValue))
                                {
                                    // 奇数90度则实际显示宽度=Height，高度=Width
                                    float temp = fPageWidth;
                                    fPageWidth = pageHeight;
                                    pageHeight = temp;
                                    HxPdfSign.WriteLogFile(string.Format("页面{0}旋转{1}度，调整尺寸: 宽度={2}, 高度={3}",
                                        numberOfPages, rotate.IntValue, fPageWidth, pageHeight), true);
                                }
                                // 偶数或0：ActualWidth=Width, ActualHeight=Height，不需要调整
                            }

                            // Adds this page's largest crop offset to the margin before the
                            // position is computed.
                            fBaseBleedSize = getBleedSize(reader, fBaseBleedSize, numberOfPages);

                            // 获取CropBox信息用于调试
                            iTextSharp.text.Rectangle rcCropBox = reader.GetCropBox(numberOfPages);
                            iTextSharp.text.Rectangle rcPageSizeInfo = reader.GetPageSize(numberOfPages);

                            HxPdfSign.WriteLogFile("cropBox:" + rcCropBox.Top + ";" +
                                                   rcCropBox.Bottom + ";" +
                                                   rcCropBox.Left + ";" +
                                                   rcCropBox.Right, true);

                            // 计算印章位置（传入裁剪框信息）
                            if (rotate != null)
                                GetPostion(rcCropBox.Top, rcCropBox.Bottom, rotate.IntValue, rcCropBox.Left, rcCropBox.Right,
                                    ref fx, ref fy, fBaseBleedSize);
                            else
                                GetPostion(rcCropBox.Top, rcCropBox.Bottom, 0, rcCropBox.Left, rcCropBox.Right,
                                    ref fx, ref fy, fBaseBleedSize);

                            // 规则2：传参页面宽度规则
                            float fActualPageWidth;
                            // The width sent with the entry is the displayed width: the page
                            // height for a quarter turn, the page width otherwise.
                            if (rotate != null)
                            {
                                // 奇数90度则实际显示宽度=Height
                                fActualPageWidth = IsOdd(rotate.IntValue) ? rcPageSizeInfo.Height : rcPageSizeInfo.Width;
                            }
                            else
                            {
                                fActualPageWidth = rcPageSizeInfo.Width;
                            }

                            HxPdfSign.WriteLogFile(string.Format("传参与规则: PageWidth={0}, 位置({1}, {2})",
                                fActualPageWidth, fx, fy), true);

                            // 边界调整
                            fx = Math.Max(0, Math.Min(fx, fPageWidth - this.m_iSealWidth));
                            fy = Math.Max(0, Math.Min(fy, pageHeight - this.m_iSealHeight));

                            // 传参页面宽度及位置
                            AddPostion(pos, fActualPageWidth, numberOfPages, fx, fy);
                            HxPdfSign.WriteLogFile(string.Format("单页签章完成: 页面{0}, 传参(PageWidth={1}, X={2}, Y={3})",
                                numberOfPages, fActualPageWidth, fx, fy), true);
                        }

                        // The collected entries are attached and serialised, and the reader is
                        // closed, before the request goes out.
                        getHashDateParam.position = pos;
                        string jsonformat = getHashDateParam.ToJsonString();
                        reader.Close();

                        string hashrestjson = "";

                        // m_isCancelFile tells GetHashdata whether the user asked to cancel this
                        // particular file.
                        hashrestjson = m_hps.GetHashdata(jsonformat, m_isCancelFile);
                        HxPdfSign.WriteLogFile("GetHashdata return:" + hashrestjson, true);
                        // On the USB-key path the single-file cancel flag is cleared after every
                        // call. On the mobile path it is cleared only when the reply is accepted,
                        // after being recorded for that file.
                        if (m_iCertType != 0)
                        {
                            m_isCancelFile = false;
                        }
                        // A mobile reply with ErrCode 0 is not yet signed; its fields are stored
                        // under the file path for the final step. A non-zero ErrCode only counts a
                        // failure, and no prompt is shown.
                        if (m_iCertType == 0)
                        {
                            ResultForMobile resultForMob = new ResultForMobile();
                            resultForMob = ResultForMobile.FromJsonString(hashrestjson);
                            if (resultForMob.ErrCode != 0)
                            {
                                currentSignResult.FailCount++;
                                currentSignResult.FailedFiles.Add(strFile ?? "");
                            }
                            else
                            {
                                mapSign.Add(strFile, resultForMob.RetValue);
                                mapUuid.Add(strFile, resultForMob.StrUuid);
                                mapTime.Add(strFile, resultForMob.DateTime);
                                mapOsFile.Add(strFile, resultForMob.StrOsFile);
                                mapSize.Add(strFile, resultForMob.ISize);
                                mapHash.Add(strFile, jsonformat);

                                mapSeData.Add(strFile, resultForMob.StrSeData);
                                mapISeData.Add(strFile, resultForMob.ISeData);
                                mapSealName.Add(strFile, resultForMob.StrSealName);
                                mapFileHash.Add(strFile, resultForMob.StrFileHash);
                                mapSeSeal.Add(strFile, resultForMob.StrSeSeal);

                                // The returned value is decoded and hashed together with the
                                // certificate through SM3ForSign. The hex of that hash is written
                                // only to the log.
                                byte[] signedvalueb64 = Convert.FromBase64String(resultForMob.RetValue); //签名内容
                                String pubkeyB64 = CertBySelect.GetPublicKeyString();

                                byte[] hashresbyte = new byte[32];
                                //new hash
                                hashresbyte = HxSM2Sharp.SM2Certificate.SM3ForSign(
                                    CertBySelect.RawData
                                    , signedvalueb64);
                                string hashhexstr = ToHexString(hashresbyte, hashresbyte.Length);

                                strTobeSign = resultForMob.RetValue;
                                HxPdfSign.WriteLogFile("证书 == " + CertBySelect.GetPublicKeyString() + "计算完的tobesign tohex== " + hashhexstr, true);

                                // The signing dialog receives the hex of the raw returned value,
                                // not the SM3 hash computed above.
                                byte[] shared = Convert.FromBase64String(resultForMob.RetValue);
                                string strToBeSignHex = ToHexString(shared, shared.Length);
                                sealInfoHash.Add(strFile, strToBeSignHex);
                                sealInfo.Add(strFile, resultForMob.RetValue);

                                mapIsCancel.Add(strFile, m_isCancelFile);
                                m_isCancelFile = false;
                            }
                        }
                        else
                        {
                            // A USB-key reply is final. ErrCode 0 counts a success and, unless
                            // RetValue is "freeSeal", one charged use; any other code counts a
                            // failure and asks whether to go on, and No cancels the run.
                            Result result = new Result();
                            result = Result.FromJsonString(hashrestjson);
                            if (result.ErrCode != 0)
                            {
                                currentSignResult.FailCount++;
                                currentSignResult.FailedFiles.Add(strFile ?? "");
                                DialogResult dialogResult = MessageBox.Show(
                                    "签名文件 " + strFile + " 时发生错误:\n" + result.ErrValue + "\n\n是否继续处理其他文件?",
                                    "签名错误",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning,
                                    MessageBoxDefaultButton.Button1,
                                    MessageBoxOptions.DefaultDesktopOnly);
                                if (dialogResult == DialogResult.No)
                                {
                                    e.Cancel = true;
                                    return;
                                }
                            }
                            else
                            {
                                if (result.RetValue != "freeSeal")
                                    currentSignResult.TokensUsed++;
                                currentSignResult.SuccessCount++;
                                currentSignResult.RetMsg = (result.RetValue);
                            }
                        }

                        HxPdfSign.WriteLogFile("========== 文件处理完成: " + strFile + " ==========", true);
                        // Every file that reaches this point raises iCount and leaves the list,
                        // including files whose reply reported an error.
                        iCount++;  //完成了iCount个文件
                        RemoveListViewItemFormLv(this.lvFileList, lvitem);
                        // Reaching the starting count triggers the deferred mobile signing; after
                        // it, the maps are cleared and the loop ends.
                        if (iCount >= iFileCount)  //查到最后一个文件
                        {
                            if (m_iCertType == 0)
                            {
                                // Shows one dialog for all stored files, passing it the
                                // certificate serial and the path-to-hex map. The dialog returns
                                // the signed values in mapTobeSign under the same paths.
                                PdfSigner.MakeSignatureForm makeSignatureForm =
                                        new PdfSigner.MakeSignatureForm("YOUR_CERT_APP_ID", "YOUR_CERT_APP_SECRET",
                                            m_strCertSn, sealInfoHash);
                                try
                                {
                                    makeSignatureForm.StartPosition = FormStartPosition.CenterScreen;
                                    makeSignatureForm.ShowDialog();
                                    // If the dialog yields neither signed data nor key data, the
                                    // throw is caught at once and the worker returns without
                                    // writing any file, and the run is reported as cancelled.
                                    if (makeSignatureForm.m_signdata == null && makeSignatureForm.m_keydata == null)  //扫码签章不成功 直接返回
                                    {
                                        throw new Exception("移动证书签章失败");
                                    }
                                }
                                catch (Exception)
                                {
                                    e.Cancel = true;
                                    return;
                                }

                                foreach (KeyValuePair<string, string> keyPair in makeSignatureForm.mapTobeSign)
                                {
                                    string fileName = keyPair.Key;
                                    // An empty value for any file aborts the whole step: the maps
                                    // are cleared, a retry message is shown and no further file is
                                    // written.
                                    if (keyPair.Value == "")
                                    {
                                        HxPdfSign.WriteLogFile("二维码扫码完成后返回为空", true);
                                        freeMap();
                                        MessageBox.Show("签章失败, 请重试");
                                        return;
                                    }
                                    else
                                    {
                                        HxPdfSign.WriteLogFile("二维码扫码完成后返回hash == " + keyPair.Value, true);
                                        // Completes one file by passing the returned value, every
                                        // stored field for that path, the certificate and the
                                        // file's cancel flag to m_hps. Only a return value of 0
                                        // counts as a success.
                                        int res = m_hps.SetSignedDataQuaraRel(keyPair.Value, mapOsFile[fileName],
                                            keyPair.Key, mapUuid[fileName], mapTime[fileName],
                                            mapSign[fileName], mapSize[fileName], mapHash[fileName], mapSeData[fileName],
                                            mapISeData[fileName], mapSealName[fileName], mapFileHash[fileName]
                                            , mapSeSeal[fileName], CertBySelect, mapIsCancel[fileName]);

                                        if (res == 0)
                                        {
                                            currentSignResult.SuccessCount++;
                                            currentSignResult.RetMsg = ("签章成功");
                                        }
                                        else
                                        {
                                            currentSignResult.FailCount++;
                                            currentSignResult.FailedFiles.Add(fileName);
                                        }
                                    }


                                }

                            }
                            freeMap();
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception for one file counts a failure together with its message and
                        // asks whether to continue; No cancels the run.
                        currentSignResult.FailCount++;
                        currentSignResult.FailedFiles.Add(strFile + ": " + ex.Message);
                        DialogResult dialogResult = MessageBox.Show(
                                           "签名文件 " + strFile + " 时发生错误:\n" + ex.Message + "\n\n是否继续处理其他文件?",
                                           "签名错误",
                                           MessageBoxButtons.YesNo,
                                           MessageBoxIcon.Warning,
                                           MessageBoxDefaultButton.Button1,
                                           MessageBoxOptions.DefaultDesktopOnly);
                        if (dialogResult == DialogResult.No)
                        {
                            e.Cancel = true;
                            return;
                        }
                        // The failed file is done with: it leaves the list and counts.
                        iCount++;
                        RemoveListViewItemFormLv(this.lvFileList, lvitem);
                    }

                    // Progress is a share of the starting count: 3 of 8 files gives 37, with
                    // "[3/8]" as the label text.
                    bgwBatchSign.ReportProgress((int)(100d * iCount / iFileCount), "[" + iCount + "/" + iFileCount + "]");
                    // Item 0 is read again because handled items were removed; an empty list
                    // returns null and ends the loop.
                    lvitem = GetListViewItemByItemIndex(this.lvFileList, 0);
                }

            }
            catch (Exception err)
            {
                DialogResult dialogResult = 
                                MessageBox.Show("批量签名过程发生错误: " + err.Message + "\n是否继续签名?", 
                                "签名错误",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1,
                                MessageBoxOptions.DefaultDesktopOnly);
            }
            finally
            {
                // Runs on every exit, including cancellation and early returns, so the completion
                // handler always receives the totals and the next run starts with empty maps.
                e.Result = currentSignResult;
                freeMap();
            }
        }

        /// <summary>
        /// Empties every per-file map so a following run starts with no leftover paths; without
        /// this, Add on a path already present would throw.
        /// </summary>
        private void freeMap()
        {
            mapSign.Clear();
            mapUuid.Clear();
            mapTime.Clear();
            mapOsFile.Clear();
            mapSize.Clear();
            mapHash.Clear();
            mapSeData.Clear();
            mapISeData.Clear();
            mapSealName.Clear();
            mapFileHash.Clear();
            mapSeSeal.Clear();
            mapIsCancel.Clear();
        }

        /// <summary>
        /// getBleedSize
        /// </summary>
        static float getBleedSize(iTextSharp.text.pdf.PdfReader reader, float fBleedSize, int ipage)
        {
            // Adds the largest gap between the page box and the crop box, taken over the four
            // sides, to the given margin. Example: page box 0,0,612,792 and crop box 10,20,600,780
            // give offsets 10, 20, 12 and 12, so 20 is added and a margin of 6.12 becomes 26.12.
            iTextSharp.text.Rectangle rc = reader.GetCropBox(ipage);
            iTextSharp.text.Rectangle rcpage = reader.GetPageSize(ipage);

            // 输出详细的裁剪框信息
            float cropLeft = rc.Left;
            float cropBottom = rc.Bottom;
            float cropRight = rc.Right;
            float cropTop = rc.Top;

            HxPdfSign.WriteLogFile(string.Format("页面{0}裁剪信息详情: MediaBox[L:{1}, B:{2}, R:{3}, T:{4}] CropBox[L:{5}, B:{6}, R:{7}, T:{8}]",
                ipage, rcpage.Left, rcpage.Bottom, rcpage.Right, rcpage.Top,
                cropLeft, cropBottom, cropRight, cropTop), true);

            // 计算四个方向的偏移量
            float offsetLeft = cropLeft - rcpage.Left;
            // A crop box that extends past the page box gives negative offsets; when all four are
            // negative, the margin shrinks.
            float offsetBottom = cropBottom - rcpage.Bottom;
            float offsetRight = rcpage.Right - cropRight;
            float offsetTop = rcpage.Top - cropTop;

            HxPdfSign.WriteLogFile(string.Format("页面{0}裁剪偏移: Left:{1}, Bottom:{2}, Right:{3}, Top:{4}",
                ipage, offsetLeft, offsetBottom, offsetRight, offsetTop), true);

            // 使用最大的偏移量作为裁剪尺寸，并增加边界检查
            float maxOffset = Math.Max(Math.Max(offsetLeft, offsetBottom), Math.Max(offsetRight, offsetTop));

            // 计算页面的尺寸
            float pageWidth = rcpage.Width;
            float pageHeight = rcpage.Height;

            // 裁剪偏移量的合理性检查
            // 裁剪偏移不应该超过页面的一半，否则是不合理的
            float maxReasonableOffset = Math.Min(pageWidth, pageHeight) * 0.5f;

            if (maxOffset > maxReasonableOffset)
            {
                HxPdfSign.WriteLogFile(string.Format("警告: 页面{0}裁剪偏移量异常! 最大偏移={1}, 页面尺寸={2}x{3}, 允许最大偏移={4}",
                    ipage, maxOffset, pageWidth, pageHeight, maxReasonableOffset), true);
                HxPdfSign.WriteLogFile("建议: 此PDF文档可能存在页面定义问题，建议重新制作PDF文档", true);
                // 限制最大偏移量到合理范围，防止极端值影响
                maxOffset = Math.Min(maxOffset, 50.0f); // 最大裁剪偏移50
                HxPdfSign.WriteLogFile(string.Format("页面{0}异常处理: 限制最大偏移为{1}", ipage, maxOffset), true);
            }

            // fBleedSize是在规则2中使用的裁剪尺寸，它根据实际的偏移量动态设置
            fBleedSize += maxOffset;

            HxPdfSign.WriteLogFile(string.Format("页面{0}裁剪计算: 原始fBleedSize={1}, 最大裁剪偏移={2}, 最终fBleedSize={3}",
                ipage, fBleedSize - maxOffset, maxOffset, fBleedSize), true);

            return fBleedSize;
        }

        /// <summary>
        /// Tells whether a rotation is an odd number of quarter turns: 90 and 270 give true, and 0
        /// and 180 give false. Integer division drops partial turns, and -90 gives -1 % 2 = -1, so
        /// it returns false.
        /// </summary>
        bool IsOdd(int num)
        {
            return (num / 90) % 2 == 1;
        }
        /// <summary>
        /// GetPostion
        /// </summary>
        private void GetPostion(float cropTop, float cropBottom, int rotation, float cropLeft, float cropRight, ref float fx, ref float fy, float fBleedSize)
        {

            // 添加详细日志记录页面和印章尺寸信息
            if (IsOdd(rotation))
                HxPdfSign.WriteLogFile(string.Format("GetPostion输入参数: 页面宽度={0}, 页面高度={1}, BleedSize={2}, 旋转角度={3},  CropLeft={4}, CropRight={5},cropBottom={6},cropTop={7}",
              Math.Abs(cropBottom - cropTop), Math.Abs(cropLeft - cropRight), fBleedSize, rotation, cropLeft, cropRight, cropBottom, cropTop), true);
            else
                HxPdfSign.WriteLogFile(string.Format("GetPostion输入参数: 页面宽度={0}, 页面高度={1}, BleedSize={2}, 旋转角度={3}, CropLeft={4}, CropRight={5},cropBottom={6},cropTop={7}",
               Math.Abs(cropLeft - cropRight), Math.Abs(cropBottom - cropTop), fBleedSize, rotation, cropLeft, cropRight, cropBottom, cropTop), true);

            // 边界补偿值：确保印章位置在合理范围内
            float borderOffset = Math.Max(fBleedSize, 10); // 至少10像素的边距

            // Chooses the lower-left point of the seal from the combo index, whose order must
            // match InitSealImgLocation: 0 bottom-left, 1 bottom-right, 2 top-left, 3 top-right, 4
            // middle-left, 5 middle-right. The margin is the bleed size, but at least 10. For a
            // quarter-turned page, the crop box's top-bottom span serves as the horizontal extent
            // and its left-right span as the vertical one.
            switch (cmbSealLocation.SelectedIndex)
            {
                // Example for an unturned crop box 0,0,595,842 with margin 10: fx=10 and
                // fy=0+10=10.
                case 0: // 底部靠左
                    if (IsOdd(rotation))
                    {
                        fx = (float)borderOffset;//靠左边隔10
                        fy = (float)(Math.Min(cropRight, cropLeft) + borderOffset);//cropbox左下角距顶点多远
                        HxPdfSign.WriteLogFile(string.Format("位置计算[左下角-旋转{0}°规则]: fx={1}(固定10), fy={2}(CropLeft)",
                            rotation, fx, fy), true);
                    }
                    else
                    {
                        fx = (float)borderOffset;//靠左边隔10
                        fy = (float)(Math.Min(cropTop, cropBottom) + borderOffset);//cropbox左下角距顶点多远
                        HxPdfSign.WriteLogFile(string.Format("位置计算[左下角]: fx={0}(中间靠左X), fy={1}(底部Y)",
                            fx, fy), true);
                    }
                    break;
                // Same box with a 119 seal: fx = 595 - 119 - 10 = 466 and fy = 10.
                case 1: //底部靠右
                    if (IsOdd(rotation))
                    {
                        fx = (float)Math.Abs(cropTop - cropBottom) - m_iSealWidth - borderOffset;
                        fy = (float)(Math.Min(cropRight, cropLeft) + borderOffset);
                        HxPdfSign.WriteLogFile(string.Format("位置计算[左下角-旋转{0}°规则]: fx={1}(固定10), fy={2}(CropLeft)",
                            rotation, fx, fy), true);
                    }
                    else
                    {
                        fx = (float)Math.Abs(cropRight - cropLeft) - m_iSealWidth - borderOffset;
                        fy = (float)(Math.Min(cropTop, cropBottom) + borderOffset);
                        HxPdfSign.WriteLogFile(string.Format("位置计算[左下角]: fx={0}(中间靠左X), fy={1}(底部Y)",
                            fx, fy), true);
                    }
                    break;
                // At the top edge, fy = 842 - 119 - 10 = 713; the seal width, not its height, is
                // taken off vertically.
                case 2: //顶部靠左
                    if (IsOdd(rotation))
                    {
                        fx = (float)borderOffset;
                        fy = (float)(Math.Max(cropRight, cropLeft) - m_iSealWidth - borderOffset);
                        HxPdfSign.WriteLogFile(string.Format("位置计算[左上角-旋转{0}°规则]: fx={1}(中间靠左X), fy={2}(CropWidth)",
                            rotation, fx, fy), true);
                    }
                    else
                    {
                        fx = (float)borderOffset;
                        fy = (float)(Math.Max(cropTop, cropBottom) - m_iSealWidth - borderOffset);
                        HxPdfSign.WriteLogFile(string.Format("位置计算[左上角]: fx={0}(中间靠左X), fy={1}(顶部Y)",
                          fx, fy), true);
                    }
                    break;
                case 3: //顶部靠右
                    if (IsOdd(rotation))
                    {
                        fx = (float)Math.Abs(cropTop - cropBottom) - m_iSealWidth - borderOffset;
                        fy = (float)(Math.Max(cropRight, cropLeft) - m_iSealWidth - borderOffset);

                        HxPdfSign.WriteLogFile(string.Format("位置计算[右上角-旋转{0}°规则]: fx={1}(固定10), fy={2}(CropLeft)",
                            rotation, fx, fy), true);
                    }
                    else
                    {
                        fx = (float)Math.Abs(cropRight - cropLeft) - m_iSealWidth - borderOffset;
                        fy = (float)(Math.Max(cropTop, cropBottom) - m_iSealWidth - borderOffset);
                        HxPdfSign.WriteLogFile(string.Format("位置计算[右上角]: fx={0}(中间靠左X), fy={1}(底部Y)",
                            fx, fy), true);
                    }
                    break;
                // Vertical centre minus half the seal width: 842/2 + 0 - 59.5 = 361.5. X is
                // computed as in the bottom-right case.
                case 5: //中间靠右
                    if (IsOdd(rotation))
                    {
                        fx = (float)Math.Abs(cropTop - cropBottom) - m_iSealWidth - borderOffset;
                        fy = (float)(Math.Abs(cropRight - cropLeft) / 2 + Math.Min(cropRight, cropLeft) - (float)0.5*m_iSealWidth);
                        HxPdfSign.WriteLogFile(string.Format("位置计算[中间靠右-旋转{0}°规则]: fx={1}(中间靠左X), fy={2}(CropWidth)",
                            rotation, fx, fy), true);
                    }
                    else
                    {
                        fx = (float)Math.Abs(cropRight-cropLeft) - m_iSealWidth - borderOffset;
                        fy = (float)(Math.Abs(cropTop - cropBottom) / 2 + Math.Min(cropTop, cropBottom) - (float)0.5 * m_iSealWidth);
                        HxPdfSign.WriteLogFile(string.Format("位置计算[中间靠右]: fx={0}(中间靠左X), fy={1}(中间Y)",
                          fx, fy), true);
                    }
                    HxPdfSign.WriteLogFile(string.Format("位置计算[中间靠右]: fx={0}(中间靠右X), fy={1}(中间Y)",
                        fx, fy), true);
                    break;
                // Unturned, X is the crop box's left edge itself, 0 here, with no margin added;
                // quarter-turned, X is the margin.
                case 4: //中间靠左
                    if (IsOdd(rotation))
                    {
                        fx = (float)borderOffset;
                        fy = (float)(Math.Abs(cropRight - cropLeft) / 2 + Math.Min(cropRight, cropLeft) - (float)0.5 * m_iSealWidth);
                        HxPdfSign.WriteLogFile(string.Format("位置计算[中间靠左-旋转{0}°规则]: fx={1}(中间靠左X), fy={2}(CropWidth)",
                            rotation, fx, fy), true);
                    }
                    else
                    {
                        fx = (float)(Math.Min(cropRight, cropLeft));
                        fy = (float)(Math.Abs(cropTop - cropBottom) / 2 + Math.Min(cropTop, cropBottom) - (float)0.5 * m_iSealWidth);
                        HxPdfSign.WriteLogFile(string.Format("位置计算[中间靠左]: fx={0}(中间靠左X), fy={1}(中间Y)",
                            fx, fy), true);
                    }
                    HxPdfSign.WriteLogFile(string.Format("位置计算[中间靠左]: fx={0}(中间靠左X), fy={1}(中间Y)",
                        fx, fy), true);
                    break;
                // Any other index leaves fx and fy as the caller passed them in.
                default:
                    HxPdfSign.WriteLogFile(string.Format("位置计算[未知位置索引]: {0}", cmbSealLocation.SelectedIndex), true);
                    break;
            }

            // 位置有效性验证
            bool hasValidationError = false;
            string validationErrorMsg = "";

            // 左边界检查
            float originalFx = fx;
            float originalFy = fy;

            // Only a negative X is corrected, back to the margin; Y is passed on unchanged.
            if (fx < 0)
            {
                hasValidationError = true;
                validationErrorMsg += string.Format("X坐标超出左边界: {0} < 0; ", fx);
                fx = borderOffset;
                HxPdfSign.WriteLogFile(string.Format("X坐标修正: {0} -> {1} (使用安全边距)", originalFx, fx), true);
            }

            HxPdfSign.WriteLogFile(string.Format("最终位置计算结果: fx={0}, fy={1}, 印章尺寸={2}x{3}",
                fx, fy, m_iSealWidth, m_iSealHeight), true);
        }

        /// <summary>
        /// 按<连续页面签章>规则添加印章
        /// 规则2：传参页面宽度规则
        /// 连续页面请求传参(StartPage,EndPage,PageWidth=GetPageSize // 使用GetPageSize
        /// </summary>
        private void AddPostionV2(SealServer.position position, float fPrePageWidth, int iStartPage, int iEndPage, float fx, float fy)
        {
            HxPdfSign.WriteLogFile(string.Format("AddPostionV2: 连续页面{0}-{1}, 页面宽度={2}, 位置({3}, {4}), 印章尺寸={5}x{6}",
               iStartPage, iEndPage, fPrePageWidth, fx, fy, this.m_iSealWidth, this.m_iSealHeight), true);
            // Appends one range entry for pages iStartPage to iEndPage to position.continuousPage.
            // It carries the chosen seal, its width, the point and the page width truncated to an
            // int, so 595.3 becomes 595.
            SealServer.continuousPage CPage = new SealServer.continuousPage();
            CPage.EndPage = iEndPage;
            CPage.StartPage = iStartPage;
            CPage.Sealid = this.m_SealInfo.strSealId;
            CPage.Sealtype = "0";
            CPage.SealWidth = this.m_iSealWidth;
            CPage.X = fx;
            CPage.Y = fy;
            CPage.PageWidth = (int)fPrePageWidth; // 使用实际页面宽度
            position.continuousPage.Add(CPage);
            HxPdfSign.WriteLogFile(string.Format("AddPostionV2完成: 添加连续页面签章 {0}-{1}", iStartPage, iEndPage), true);
        }

        /// <summary>
        /// 按单页签章规则添加印章
        /// 规则2：传参页面宽度规则
        /// 单页请求传参(Page,PageWidth=GetPageSize // 使用GetPageSize
        /// </summary>
        private void AddPostion(SealServer.position position, float fPrePageWidth, int iStartPage, float fx, float fy)
        {
            HxPdfSign.WriteLogFile(string.Format("AddPostion: 单页面{0}, 页面宽度={1}, 位置({2}, {3}), 印章尺寸={4}x{5}",
               iStartPage, fPrePageWidth, fx, fy, this.m_iSealWidth, this.m_iSealHeight), true);
            // Appends one single-page entry to position.data with the same fields. Entries from
            // one file accumulate on the same position object until it is serialised.
            SealServer.data dada = new SealServer.data();
            dada.Page = iStartPage;
            dada.PageWidth = (int)fPrePageWidth; // 使用实际页面宽度
            dada.Sealtype = "0";
            dada.SealWidth = this.m_iSealWidth;
            dada.Sealid = this.m_SealInfo.strSealId;
            dada.X = fx;
            dada.Y = fy;
            position.data.Add(dada);
            HxPdfSign.WriteLogFile(string.Format("AddPostion完成: 添加单页面签章 {0}", iStartPage), true);
        }

        private void bgwBatchSign_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Values above 100 are shifted down by 100 before being shown; the label shows the
            // [done/total] text from the worker.
            if (e.ProgressPercentage > 100)
            {
                progressBar1.Value = e.ProgressPercentage - 100;
            }
            else
            {
                progressBar1.Value = e.ProgressPercentage;
            }
            this.lbTipMsg.Text = e.UserState.ToString() + "正在签章.....";
        }

        /// <summary>
        /// Restores the controls and then summarises the run. A cancelled run shows counts only. A
        /// finished run also lists failed files and asks whether to carry on: No closes the form,
        /// and Yes clears the progress display.
        /// </summary>
        private void bgwBatchSign_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //所有印章都签完了
            progressBar1.Visible = false;
            lbTipMsg.Visible = false;
            SetCtrlStateInWorkThreadCompleted();
            btnStart.Text = "开 始";

            if (e.Cancelled)
            {
                MessageBox.Show("批量签名已取消\n" +
                              $"已完成: {currentSignResult.SuccessCount} 份\n" +
                              $"失败: {currentSignResult.FailCount} 份\n" +
                              $"扣费次数: {currentSignResult.TokensUsed} 次",
                              "签名结果",
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Information,
                              MessageBoxDefaultButton.Button1,
                              MessageBoxOptions.DefaultDesktopOnly);
            }
            else
            {
                // 构建完整的签名结果信息
                StringBuilder resultMessage = new StringBuilder();
                resultMessage.AppendLine("批量签名完成!");
                resultMessage.AppendLine($"成功签名: {currentSignResult.SuccessCount} 份");
                resultMessage.AppendLine($"签名失败: {currentSignResult.FailCount} 份");
                resultMessage.AppendLine($"扣费次数: {currentSignResult.TokensUsed} 次");
                resultMessage.AppendLine($"提示: {currentSignResult.RetMsg}");
                if (currentSignResult.FailedFiles.Count > 0)
                {
                    resultMessage.AppendLine("\n失败文件列表:");
                    foreach (string failedFile in currentSignResult.FailedFiles)
                    {
                        resultMessage.AppendLine(failedFile);
                    }
                }
                resultMessage.AppendLine("\n是否继续批量签章?");

                DialogResult dialogResult = MessageBox.Show(resultMessage.ToString(),
                    "签名完成",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.DefaultDesktopOnly);
                // Totals are reset here so the next run starts from zero; the cancelled branch
                // above keeps them.
                currentSignResult = new SignResult();
                if (dialogResult == DialogResult.No)
                {
                    this.Close();
                }
                else
                {
                    progressBar1.Value = 0;
                    lbTipMsg.Text = "";
                }
            }
        }
        #endregion
        //获取一个印章
        private void AddSealImgBySealId(SealInfoV1 sealinfo, int index)
        {
            // Fetches one seal's thumbnail by id, stores the image in sealinfo, and adds a list
            // item tagged with that same object. The item's image index is index-1, which matches
            // because the image list is cleared before numbering starts at 1 and images are
            // appended in the same order. A reply without an image shows a message and throws,
            // which InitSealImgList's catch reports and which stops the remaining seals.
            string sMsg;

            //请求印章图像
            SealServer.GetSealInfoParamIn getSealInfoParamIn = new SealServer.GetSealInfoParamIn();
            SealServer.GetSealInfoParamOut getSealInfoParamOut = new SealServer.GetSealInfoParamOut();
            string theaddr = "/tseal/external/seal-rest.do?/" + sealinfo.strSealId + "/getThumbnailById";
            int theret = SealService.ServiceCall(theaddr, getSealInfoParamIn, getSealInfoParamOut);
            if (getSealInfoParamOut.m_strImgB64 == null)
            {
                sMsg = "从服务器获取印章图像失败";
                MessageBox.Show(sMsg, "电子签章", MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                throw new Exception(sMsg);
            }

            Image imgSeal = Image.FromStream(new MemoryStream(Convert.FromBase64String(getSealInfoParamOut.m_strImgB64)));
            ilSealImg.Images.Add(imgSeal);
            sealinfo.sealimg = imgSeal;

            ListViewItem lvItem = new ListViewItem();
            lvItem.Tag = sealinfo;
            lvItem.Text = "第" + index.ToString() + "枚章";
            lvItem.ImageIndex = index - 1;
            lvSealImg.Items.Add(lvItem);
        }
        #region <<查看印章>>按钮事件
        private void InitSealImgList()
        {
            try
            {
                // Loads the chosen certificate's seals from the service. A transport error, a
                // reply code other than "0", or two empty lists each show a message and leave the
                // current list as it was. Code "2" shows the server's message as it is; other
                // codes show it through DecodeRetMsg.
                if (this.CertBySelect == null)
                {
                    MessageBox.Show("获取本地证书失败!", "电子签章"
                        , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }
                string sMsg = "";
                SealServer.GetUserSealParamIn getUserSealParamIn = new SealServer.GetUserSealParamIn();
                getUserSealParamIn.m_strUserCert = System.Convert.ToBase64String((CertBySelect.RawData));
                SealServer.GetUserSealParamOut getUserSealParamOut = new SealServer.GetUserSealParamOut();

                int retcode = SealService.ServiceCall("/tseal/external/getCertuserSealAction.do", getUserSealParamIn, getUserSealParamOut);
                if (retcode != 0)
                {
                    MessageBox.Show("从服务器获取印章列表通信失败", "电子签章"
                           , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }

                if (getUserSealParamOut.m_strRetCode != "0")
                {
                    if ("2" == getUserSealParamOut.m_strRetCode)
                    {
                        sMsg = getUserSealParamOut.m_strRetMsg;
                    }
                    else
                    {
                        sMsg = "从服务器获取印章列表服务调用失败：返回值=" + getUserSealParamOut.m_strRetCode + ":" + SealServer.CSealService.DecodeRetMsg(getUserSealParamOut.m_strRetMsg);
                    }
                    MessageBox.Show(sMsg, "电子签章"
                        , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }

                if (getUserSealParamOut.m_alSealInfo == null && getUserSealParamOut.m_specSealInfo == null)
                {
                    MessageBox.Show("从服务器获取印章列表为空", "电子签章"
                        , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }
                // List and images are cleared together so image indexes restart at 0. count then
                // runs across both server lists, so numbering continues from the first list into
                // the second.
                lvSealImg.Items.Clear();
                ilSealImg.Images.Clear();
                int count = 0;
                SealInfoV1 sealinfo = new SealInfoV1();
                sealinfo.strUserName = getUserSealParamOut.m_strUserName;
                if (getUserSealParamOut.m_alSealInfo != null)
                {
                    foreach (SealServer.GetUserSealParamOut.SealInfo temp in getUserSealParamOut.m_alSealInfo)
                    {
                        count++;
                        sealinfo.strSealId = temp.m_strId;
                        sealinfo.strSealName = temp.m_strName;
                        AddSealImgBySealId(sealinfo, count);
                    }
                }

                if (getUserSealParamOut.m_specSealInfo != null)
                {
                    foreach (SealServer.GetUserSealParamOut.SealInfo temp in getUserSealParamOut.m_specSealInfo)
                    {
                        count++;
                        sealinfo.strSealId = temp.m_strId;
                        sealinfo.strSealName = temp.m_strName;
                        // Ids from the special list are remembered for the mobile-certificate
                        // check in btnStart_Click.
                        m_specSealList.Add(sealinfo.strSealId);
                        AddSealImgBySealId(sealinfo, count);
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "电子签章", MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }
        }
        #endregion
        private void InitSealImgLocation()  // 添加印章签章位置
        {
            // Item order defines the indexes that GetPostion switches on; index 4, middle-left, is
            // preselected.
            this.cmbSealLocation.Items.Add("底部靠左");
            this.cmbSealLocation.Items.Add("底部靠右");
            this.cmbSealLocation.Items.Add("顶部靠左");
            this.cmbSealLocation.Items.Add("顶部靠右");
            this.cmbSealLocation.Items.Add("中间靠左");
            this.cmbSealLocation.Items.Add("中间靠右");
            this.cmbSealLocation.SelectedIndex = 4;
        }

        #region <<批量签章>>窗体基本事件处理过程
        private void BatchSignSealForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Requires StrServiceAddr, then builds the service client, sets the temp seal
                // image path and asks for a certificate. Without a certificate the form hides and
                // closes before any seal is fetched; otherwise the seals and positions are loaded
                // and the custom X and Y boxes are disabled.
                if (this.m_strServiceAddr == "")
                {
                    MessageBox.Show("获取本地服务器地址失败!", "电子签章"
                        , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }

                SealService = new SealServer.CSealService(m_strServiceAddr);

                m_strSealFile = Path.GetTempPath() + "ImageSeal.png";

                GetLocateCert();


                if (this.CertBySelect == null)
                {
                    MessageBox.Show("获取本地证书失败, 请插入UKey后选择正确的证书!", "电子签章",
                                          MessageBoxButtons.OK, MessageBoxIcon.Question,
                                          MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    // 直接关闭窗口，不执行后续初始化
                    this.Hide();
                    this.Opacity = 0;
                    this.Visible = false;
                    this.Close();
                    return;
                }
                this.myToolTip.SetToolTip(this.btnAddFile, "添加多个文件");
                this.myToolTip.SetToolTip(this.btnAddDir, "添加目录中的文件");
                this.InitSealImgList();
                this.InitSealImgLocation();
                this.txtYValue.Enabled = false;
                this.txtXValue.Enabled = false;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "电子签章"
                    , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// Exports the signing certificate from the key into a 4096-byte buffer, wraps it in an
        /// X509Certificate2 and lets the user confirm it in the system selection dialog. Declining
        /// offers a PFX file next to the executable instead, and refusing that too leaves
        /// CertBySelect null.
        /// </summary>
        private void GetCertByMySelf(X509Certificate2 p_cert)
        {
            byte[] signCert = new byte[4096];
            int iRet = HxSKF.HxSKFHelper.Hx_SM2ExprotCertificateV2(signCert);
            byte[] encCert = signCert;

            X509Certificate2 c = new X509Certificate2(encCert);

            X509Certificate2Collection collection2 = new X509Certificate2Collection();
            collection2.Add(c);  //往集合中存储X509V3Certificate证书

            X509Certificate2Collection collection = X509Certificate2UI.SelectFromCollection(collection2, "证书选择", "请选择需要使用的证书！",
                                                                           X509SelectionFlag.SingleSelection);
            if (collection.Count > 0)
            {
                CertBySelect = collection[0];
            }
            else
            {

                DialogResult dialogResult =
                    MessageBox.Show("没有选中证书，是否使用默认测试证书？", "电子签章",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.DefaultDesktopOnly);
                if (dialogResult == DialogResult.Yes)
                {
                    string m_strCertFileName = System.Windows.Forms.Application.StartupPath + "\\" + @"dzqztest.pfx";
                    CertBySelect = new X509Certificate2(m_strCertFileName, "YOUR_PFX_PASSWORD");
                }
                else
                    CertBySelect = null;
            }
        }

        private void GetLocateCert()
        {
            // Shows the ShowPicture dialog first. If it yields a certificate, that base64 PFX is
            // loaded with its password, and the dialog's certificate kind and serial are kept.
            // Otherwise the kind is set to 1 and the key-export path runs.
            PdfSigner.ShowPicture showPicture =
                   new PdfSigner.ShowPicture("YOUR_CERT_APP_ID", "YOUR_CERT_APP_SECRET");
            showPicture.StartPosition = FormStartPosition.CenterScreen;
            showPicture.ShowDialog();
            if (showPicture.m_Cert != null)
            {
                CertBySelect = new X509Certificate2(Convert.FromBase64String(showPicture.m_Cert), "YOUR_PFX_PASSWORD");
                this.m_iCertType = showPicture.m_iCertType;
                m_strCertSn = showPicture.m_CertSn;
            }
            else
            {
                m_iCertType = 1;
                GetCertByMySelf(null);
            }
        }

        private void myToolTip_Popup(object sender, PopupEventArgs e)
        {
        }
        #endregion

        #region <<窗体上控件>>被触发的事件处理函数
        private void btnReflashSeal_Click(object sender, EventArgs e)
        {
            InitSealImgList();  //刷新印章列表
        }
        private void cmbSealLocation_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The X and Y boxes are enabled only when the index is 9; every other index disables
            // them.
            if (cmbSealLocation.SelectedIndex == 9)
            {
                this.txtXValue.Enabled = true;
                this.txtYValue.Enabled = true;
            }
            else
            {
                this.txtYValue.Enabled = false;
                this.txtXValue.Enabled = false;
            }
        }
        private void SetCtrlStateInWorkThreadProcessing()
        {
            // Locks the settings and file buttons while a worker runs. btnStart stays enabled and
            // its caption changes, because btnStart_Click treats a click during work as a stop
            // request.
            this.btnAddDir.Enabled = false;
            this.btnAddFile.Enabled = false;
            this.btnClearAll.Enabled = false;
            this.btnClose.Enabled = false;
            this.btnColorSelect.Enabled = false;
            this.btnReflashSeal.Enabled = false;
            this.btnRemove.Enabled = false;
            this.btnStart.Text = "停 止";
            this.txtFileDir.Enabled = false;
            this.txtSealPageNo.Enabled = false;
            this.txtStamperHeight.Enabled = false;
            this.txtStamperWidth.Enabled = false;
            this.txtXValue.Enabled = false;
            this.txtYValue.Enabled = false;
            this.cmbSealLocation.Enabled = false;
        }

        //批量签章完成re enable部分按钮
        private void SetCtrlStateInWorkThreadCompleted()
        {
            // The start caption is also restored here, so the next click begins a run instead of
            // cancelling one.
            this.btnAddDir.Enabled = true;
            this.btnAddFile.Enabled = true;
            this.btnClearAll.Enabled = true;
            this.btnClose.Enabled = true;
            this.btnColorSelect.Enabled = true;
            this.btnReflashSeal.Enabled = true;
            this.btnRemove.Enabled = true;
            this.btnStart.Enabled = true;
            this.btnStart.Text = "开 始";
            this.txtSealPageNo.Enabled = true;
            this.txtStamperHeight.Enabled = true;
            this.txtStamperWidth.Enabled = true;
            this.txtFileDir.Enabled = true;
            if (cmbSealLocation.SelectedIndex == 9)
            {
                this.txtXValue.Enabled = true;
                this.txtYValue.Enabled = true;
            }
            this.cmbSealLocation.Enabled = true;
        }
        private delegate bool FileIsInListCallBack(string p_strPathFileName);
        /// <summary>
        /// Checks the list for the path ignoring case, so C:\A.PDF matches c:\a.pdf. Calls from a
        /// worker are marshalled to the UI thread and the boxed bool is unboxed.
        /// </summary>
        private bool FileIsInList(string p_strPathFileName)
        {
            //遍历列表中的Tag逐一进行对比
            if (lvFileList.InvokeRequired)
            {
                FileIsInListCallBack dl =
                    FileIsInList;
                return (bool)this.Invoke(dl, new object[] { p_strPathFileName });

            }
            else
            {
                foreach (ListViewItem lvi in lvFileList.Items)
                {
                    if (lvi.Tag.ToString().ToUpper() == p_strPathFileName.ToUpper())
                        return true;
                }
                return false;
            }
        }
        private void btnAddFile_Click(object sender, EventArgs e)
        {
            try
            {
                // The chosen names go to bgwAddFileToList1, and the controls stay locked until its
                // completion handler runs.
                if (this.openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    if (openFileDialog.FileNames.Length == 0) return;
                    progressBar1.Value = 0;
                    progressBar1.Visible = true;
                    lbTipMsg.Text = "正在添加选中的文件.....";
                    lbTipMsg.Visible = true;
                    SetCtrlStateInWorkThreadProcessing();
                    this.bgwAddFileToList1.RunWorkerAsync(this.openFileDialog.FileNames);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "电子签章"
                    , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            try
            {
                // Removes each selected file and refreshes the count after each removal.
                foreach (ListViewItem lvitem in this.lvFileList.SelectedItems)
                {
                    lvFileList.Items.Remove(lvitem);
                    lbFileCount.Text = "当前共有文件[" + lvFileList.Items.Count.ToString() + "]个";
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "电子签章"
                    , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        private void btnClearAll_Click(object sender, EventArgs e)
        {
            this.lvFileList.Items.Clear();
            lbFileCount.Text = "当前共有文件[" + this.lvFileList.Items.Count.ToString() + "]个";
        }

        private void btnAddDir_Click(object sender, EventArgs e)
        {
            // Only *.pdf files directly in the chosen folder are listed; GetFiles with a pattern
            // alone does not search subfolders.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                DirectoryInfo dir = new DirectoryInfo(folderBrowserDialog.SelectedPath);
                FileInfo[] pdfFiles = dir.GetFiles("*.pdf");
                progressBar1.Value = 0;
                progressBar1.Visible = true;
                lbTipMsg.Text = "正在添加目录中的文件.....";
                lbTipMsg.Visible = true;
                SetCtrlStateInWorkThreadProcessing();
                this.bgwAddFileToList.RunWorkerAsync(pdfFiles);
            }
        }


        //处理向ListView控件中插入项，以适应多线程访问ListView控件的问题

        private delegate void AddItemToListViewCallBack(ListView lv, ListViewItem lvi);
        private void AddItemToListView(ListView lv, ListViewItem lvi)
        {
            //这个方法用于解决多线程问题，要么在创建ListView控件所在的线程之外不能改变
            //ListView控件，要么项ListView对应的线程发送信息来改变控件，此处使用这种方法，
            //目前我们关心的有两类控件可能需要改变，一个是添加到文件列表中的文件，File List，
            //另一个是添加明细到批量签章后的明细信息中去
            if (lv.InvokeRequired)
            {
                AddItemToListViewCallBack dl =
                    new AddItemToListViewCallBack(AddItemToListView);
                this.Invoke(dl, new object[] { lv, lvi });

            }
            else
            {
                lv.Items.Add(lvi);
                if (lv.Name == "lvFileList")
                {
                    lbFileCount.Text = "当前共有文件[" + lv.Items.Count.ToString() + "]个";
                }
            }
        }

        private void bgwAddFileToList_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Adds folder files one at a time. Progress counts every file examined, so the 2nd
                // of 4 reports 50. Duplicates are skipped, and each new file gets its shell icon,
                // its name as text and its full path as Tag and tooltip. An exception shows a
                // message and stops the remaining files.
                FileInfo[] pdfFiles = (FileInfo[])e.Argument;
                int iFileCount = -1;
                IntPtr hSysImgList;
                SHFILEINFO shinfo;
                shinfo = new SHFILEINFO();

                foreach (FileInfo fi in pdfFiles)
                {
                    if (bgwAddFileToList.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // iFileCount starts at -1, so the first file examined gets position 0.
                    iFileCount++;
                    this.bgwAddFileToList.ReportProgress((int)(100 * (iFileCount + 1) / pdfFiles.Length));
                    if (FileIsInList(fi.FullName))
                    {
                        continue;
                    }
                    hSysImgList = Win32.SHGetFileInfo(fi.FullName, 0, ref shinfo,
                        (uint)Marshal.SizeOf(shinfo),
                        0x101u);
                    System.Drawing.Icon myIcon = System.Drawing.Icon.FromHandle(shinfo.hIcon);
                    ilFileList.Images.Add(myIcon);
                    ListViewItem lvItem = new ListViewItem();
                    lvItem.Text = fi.Name;
                    // The Tag holds the full path; both the signing worker and FileIsInList read
                    // it.
                    lvItem.Tag = fi.FullName;
                    lvItem.ImageIndex = ilFileList.Images.Count - 1;
                    lvItem.ToolTipText = fi.FullName;
                    AddItemToListView(this.lvFileList, lvItem);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "电子签章"
                    , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        private void bgwAddFileToList_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progressBar1.Value = e.ProgressPercentage;
        }

        private void bgwAddFileToList_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //文件列表更新完成
            progressBar1.Visible = false;
            lbTipMsg.Visible = false;
            SetCtrlStateInWorkThreadCompleted();
            btnStart.Text = "开 始";
        }

        private void bgwAddFileToList1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Adds the files picked in the open dialog in the same way, with the display name
                // taken after the last backslash; this worker reports no progress.
                string[] files = (string[])e.Argument;

                IntPtr hSysImgList;
                SHFILEINFO shinfo;
                shinfo = new SHFILEINFO();
                foreach (string fileName in files)
                {
                    if (bgwAddFileToList1.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    //判断文件是否已经存在在，如果已存在，则不再添加
                    if (FileIsInList(fileName))
                    {
                        continue;
                    }
                    hSysImgList = Win32.SHGetFileInfo(fileName, 0, ref shinfo,
                        (uint)Marshal.SizeOf(shinfo), 0x101u);
                    System.Drawing.Icon myIcon = System.Drawing.Icon.FromHandle(shinfo.hIcon);
                    this.ilFileList.Images.Add(myIcon);
                    ListViewItem lvItem = new ListViewItem();
                    int n = fileName.LastIndexOf(@"\");
                    lvItem.Text = fileName.Substring(n + 1, fileName.Length - n - 1);
                    lvItem.Tag = fileName;
                    lvItem.ImageIndex = this.ilFileList.Images.Count - 1;
                    lvItem.ToolTipText = fileName;
                    AddItemToListView(lvFileList, lvItem);

                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "电子签章"
                    , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }
        private void bgwAddFileToList1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progressBar1.Value = e.ProgressPercentage;
        }

        private void bgwAddFileToList1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //文件列表更新完成
            progressBar1.Visible = false;
            lbTipMsg.Visible = false;
            SetCtrlStateInWorkThreadCompleted();
            btnStart.Text = "开 始";
        }
        #endregion
        #region btnForward->开始(取消)按钮及签章处理过程
        private void btnStart_Click(object sender, EventArgs e)
        {
            // While a file worker runs, a click cancels it. While signing runs, Yes cancels the
            // whole run at the next file boundary, and No flags only the current file through
            // m_isCancelFile.
            if (bgwAddFileToList.IsBusy)
            {
                bgwAddFileToList.CancelAsync();
                return;
            }
            if (bgwAddFileToList1.IsBusy)
            {
                bgwAddFileToList1.CancelAsync();
                return;
            }
            if (bgwBatchSign.IsBusy)
            {
                DialogResult dialogResult = MessageBox.Show("是否取消所有文件批量签章？（只取消单份文件请选否）", "电子签章"
                    , MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                if (dialogResult == DialogResult.Yes)
                {
                    m_isCancelAllFile = true;
                    bgwBatchSign.CancelAsync();
                }
                else
                    m_isCancelFile = true;

                return;
            }

            // Checks before a run: a seal must exist and be checked, files must be listed and a
            // certificate must be chosen. Each failed check shows a message and returns.
            if (this.lvSealImg.Items.Count == 0)
            {
                MessageBox.Show("没有发现印章，请确认正确的含有签章的USBkey已经插在电脑上，然后点击左上角的[刷新]按钮", "电子签章"
                    , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            if (this.lvSealImg.Items.Count > 0 && this.lvSealImg.CheckedItems.Count == 0)
            {
                MessageBox.Show("请点击印章列表选择印章", "电子签章"
                    , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            if (this.lvFileList.Items.Count == 0)
            {
                MessageBox.Show("没有需要签章的PDF文件\n\n您可以点击右上角的[文件]或者[目录]按钮添加需要签章的文件", "电子签章"
                    , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            if (this.CertBySelect == null)
            {
                MessageBox.Show("没有选择证书!", "电子签章"
                    , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            if (m_CheckedSealItem.Tag != "" && m_strSealFile != "")
            {
                SealInfoV1 seal_item = ((SealInfoV1)m_CheckedSealItem.Tag);
                m_SealInfo = seal_item;
            }

            // A mobile certificate may use only a seal from the special list.
            if (this.m_iCertType == 0)
            {
                SealInfoV1 seal_item = ((SealInfoV1)m_CheckedSealItem.Tag);
                if (!m_specSealList.Contains(seal_item.strSealId))
                {
                    MessageBox.Show("移动证书签章需要法人授权，请选择档案专用章或进行单份文件授权及签章！", "电子签章"
                        , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }
            }


            if (MessageBox.Show("请检查批量签章的各个选项是否正确并确保文件没有在其他软件中打开!\n\n" +
                "点击按钮[是]开始签章。", "签章选项确认"
                    , MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                return;
            }


            // Settings are read once here. The worker still reads chkSealInLastPage and
            // txtSealPageNo directly when it handles each file.
            m_strCertSerialNo = CertBySelect.SerialNumber;
            m_iSealIndex = lvSealImg.CheckedItems[0].Index + 1;  //根据选择印章的Index找到对应的序列号

            this.m_SealColor = this.btnColorSelect.BackColor;
            // Page, seal size and position are read before the controls are locked: non-numeric
            // text shows the error and leaves the form as it was.
            try
            {
                this.m_iPageNo = System.Convert.ToInt32(this.txtSealPageNo.Text);
                if (this.chkSealInLastPage.Checked)
                {
                    this.m_iPageNo = 0;
                }
                // Seal size used by GetPostion and the clamps.
                this.m_iSealWidth = System.Convert.ToInt32(this.txtStamperWidth.Text);
                this.m_iSealHeight = System.Convert.ToInt32(this.txtStamperHeight.Text);
                this.m_hxSignPos = (HxPdfSign.HxPdfSignPos)(cmbSealLocation.SelectedIndex);
                this.m_iSealPosX = System.Convert.ToInt32(this.txtXValue.Text);
                this.m_iSealPosY = System.Convert.ToInt32(this.txtYValue.Text);
            }
            catch (FormatException err)
            {
                MessageBox.Show(err.Message, "电子签章"
                    , MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }
            this.m_strPathDir = this.txtFileDir.Text;
            txtFileDir.Text = "";

            //开始执行显示正在签章信息
            lbTipMsg.Text = "正在签章....";
            progressBar1.Value = 0;
            lbTipMsg.Visible = true;

            progressBar1.Visible = true;
            SetCtrlStateInWorkThreadProcessing();

            // The starting count tells the worker when the last file has been reached.
            this.bgwBatchSign.RunWorkerAsync(lvFileList.Items.Count);
        }
        #endregion

        private void lvFileList_ControlAdded(object sender, ControlEventArgs e)
        {

        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
            return;
        }
        //确保印章列表只有一个项被选中
        private void lvSealImg_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Keeps at most one seal checked by unchecking every other checked item.
            if (!e.Item.Checked) return;
            this.m_CheckedSealItem = e.Item;
            foreach (ListViewItem item in lvSealImg.CheckedItems)
            {
                if (item != this.m_CheckedSealItem)
                {
                    item.Checked = false;
                }
            }
        }
        private void BatchSignSealForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            //延迟一秒关闭，让pdfbox，itextsharp等先完成资源释放再关闭窗口
            if (this.bgwAddFileToList.IsBusy)
            {
                // Only the first busy worker is asked to cancel; the UI thread then sleeps for one
                // second before closing continues.
                this.bgwAddFileToList.CancelAsync();
                System.Threading.Thread.Sleep(1000);
            }
            else if (this.bgwAddFileToList1.IsBusy)
            {
                this.bgwAddFileToList1.CancelAsync();
                System.Threading.Thread.Sleep(1000);
            }
            else if (this.bgwBatchSign.IsBusy)
            {
                this.bgwBatchSign.CancelAsync();
                System.Threading.Thread.Sleep(1000);
            }
        }

        private void chkSealInLastPage_CheckedChanged(object sender, EventArgs e)
        {
            // The page box is disabled in all-pages mode because the worker does not read it
            // there.
            if (this.chkSealInLastPage.Checked)
            {
                this.txtSealPageNo.Enabled = false;
            }
            else
            {
                this.txtSealPageNo.Enabled = true;
            }
        }

        private void btnDirSelect_Click(object sender, EventArgs e)
        {
            // Sets both the hidden text box and m_strPathDir; a run copies the text box into the
            // field again at start.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                txtFileDir.Text = folderBrowserDialog.SelectedPath;
                m_strPathDir = txtFileDir.Text;
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Releases the designer components container before the base form disposes itself.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BatchSignSealForm));
            this.lbSelectSeals = new System.Windows.Forms.Label();
            this.lvSealImg = new System.Windows.Forms.ListView();
            this.ilSealImg = new System.Windows.Forms.ImageList(this.components);
            this.lbSelectColor = new System.Windows.Forms.Label();
            this.myColorDialog = new System.Windows.Forms.ColorDialog();
            this.lbFileList = new System.Windows.Forms.Label();
            this.lvFileList = new System.Windows.Forms.ListView();
            this.ilFileList = new System.Windows.Forms.ImageList(this.components);
            this.btnColorSelect = new System.Windows.Forms.Button();
            this.lbStamperHeight = new System.Windows.Forms.Label();
            this.lbStamperWidth = new System.Windows.Forms.Label();
            this.txtStamperWidth = new System.Windows.Forms.TextBox();
            this.txtStamperHeight = new System.Windows.Forms.TextBox();
            this.lbSealSize = new System.Windows.Forms.Label();
            this.lbSealPosition = new System.Windows.Forms.Label();
            this.cmbSealLocation = new System.Windows.Forms.ComboBox();
            this.lbSealPageNo = new System.Windows.Forms.Label();
            this.txtSealPageNo = new System.Windows.Forms.TextBox();
            this.lbSealPageNo2 = new System.Windows.Forms.Label();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.lbTipMsg = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.bgwBatchSign = new System.ComponentModel.BackgroundWorker();
            this.btnReflashSeal = new System.Windows.Forms.Button();
            this.btnAddFile = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnClearAll = new System.Windows.Forms.Button();
            this.btnAddDir = new System.Windows.Forms.Button();
            this.myToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtXValue = new System.Windows.Forms.TextBox();
            this.txtYValue = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.bgwAddFileToList = new System.ComponentModel.BackgroundWorker();
            this.bgwAddFileToList1 = new System.ComponentModel.BackgroundWorker();
            this.lbFileCount = new System.Windows.Forms.Label();
            this.txtFileDir = new System.Windows.Forms.TextBox();
            this.chkSealInLastPage = new System.Windows.Forms.CheckBox();
            this.btnDirSelect = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbSelectSeals
            // 
            this.lbSelectSeals.AutoSize = true;
            this.lbSelectSeals.Location = new System.Drawing.Point(12, 9);
            this.lbSelectSeals.Name = "lbSelectSeals";
            this.lbSelectSeals.Size = new System.Drawing.Size(77, 12);
            this.lbSelectSeals.TabIndex = 0;
            this.lbSelectSeals.Text = "请选择印章：";
            // 
            // lvSealImg
            // 
            this.lvSealImg.CheckBoxes = true;
            this.lvSealImg.LargeImageList = this.ilSealImg;
            this.lvSealImg.Location = new System.Drawing.Point(12, 29);
            this.lvSealImg.MultiSelect = false;
            this.lvSealImg.Name = "lvSealImg";
            this.lvSealImg.Size = new System.Drawing.Size(219, 260);
            this.lvSealImg.TabIndex = 1;
            this.lvSealImg.UseCompatibleStateImageBehavior = false;
            this.lvSealImg.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvSealImg_ItemChecked);
            // 
            // ilSealImg
            // 
            this.ilSealImg.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.ilSealImg.ImageSize = new System.Drawing.Size(128, 128);
            this.ilSealImg.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // lbSelectColor
            // 
            this.lbSelectColor.AutoSize = true;
            this.lbSelectColor.Location = new System.Drawing.Point(246, 7);
            this.lbSelectColor.Name = "lbSelectColor";
            this.lbSelectColor.Size = new System.Drawing.Size(65, 12);
            this.lbSelectColor.TabIndex = 2;
            this.lbSelectColor.Text = "印章颜色：";
            this.lbSelectColor.Visible = false;
            // 
            // lbFileList
            // 
            this.lbFileList.AutoSize = true;
            this.lbFileList.Location = new System.Drawing.Point(490, 9);
            this.lbFileList.Name = "lbFileList";
            this.lbFileList.Size = new System.Drawing.Size(83, 12);
            this.lbFileList.TabIndex = 3;
            this.lbFileList.Text = "PDF文件列表：";
            // 
            // lvFileList
            // 
            this.lvFileList.Location = new System.Drawing.Point(492, 31);
            this.lvFileList.Name = "lvFileList";
            this.lvFileList.ShowItemToolTips = true;
            this.lvFileList.Size = new System.Drawing.Size(321, 258);
            this.lvFileList.SmallImageList = this.ilFileList;
            this.lvFileList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvFileList.TabIndex = 4;
            this.lvFileList.UseCompatibleStateImageBehavior = false;
            this.lvFileList.View = System.Windows.Forms.View.List;
            this.lvFileList.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.lvFileList_ControlAdded);
            // 
            // ilFileList
            // 
            this.ilFileList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.ilFileList.ImageSize = new System.Drawing.Size(16, 16);
            this.ilFileList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // btnColorSelect
            // 
            this.btnColorSelect.BackColor = System.Drawing.Color.Red;
            this.btnColorSelect.FlatAppearance.BorderSize = 0;
            this.btnColorSelect.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnColorSelect.Location = new System.Drawing.Point(309, 4);
            this.btnColorSelect.Margin = new System.Windows.Forms.Padding(0);
            this.btnColorSelect.Name = "btnColorSelect";
            this.btnColorSelect.Size = new System.Drawing.Size(20, 15);
            this.btnColorSelect.TabIndex = 5;
            this.myToolTip.SetToolTip(this.btnColorSelect, "点击改变印章颜色");
            this.btnColorSelect.UseVisualStyleBackColor = false;
            this.btnColorSelect.Click += new System.EventHandler(this.btnColorSelect_Click);
            this.btnColorSelect.Visible = false;
            // 
            // lbStamperHeight
            // 
            this.lbStamperHeight.AutoSize = true;
            this.lbStamperHeight.Location = new System.Drawing.Point(402, 60);
            this.lbStamperHeight.Name = "lbStamperHeight";
            this.lbStamperHeight.Size = new System.Drawing.Size(29, 12);
            this.lbStamperHeight.TabIndex = 17;
            this.lbStamperHeight.Text = "高：";
            // 
            // lbStamperWidth
            // 
            this.lbStamperWidth.AutoSize = true;
            this.lbStamperWidth.Location = new System.Drawing.Point(342, 60);
            this.lbStamperWidth.Name = "lbStamperWidth";
            this.lbStamperWidth.Size = new System.Drawing.Size(29, 12);
            this.lbStamperWidth.TabIndex = 16;
            this.lbStamperWidth.Text = "宽：";
            // 
            // txtStamperWidth
            // 
            this.txtStamperWidth.Location = new System.Drawing.Point(372, 55);
            this.txtStamperWidth.Name = "txtStamperWidth";
            this.txtStamperWidth.Size = new System.Drawing.Size(26, 21);
            this.txtStamperWidth.TabIndex = 15;
            this.txtStamperWidth.Text = "119";
            this.txtStamperWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // txtStamperHeight
            // 
            this.txtStamperHeight.Location = new System.Drawing.Point(431, 55);
            this.txtStamperHeight.Name = "txtStamperHeight";
            this.txtStamperHeight.Size = new System.Drawing.Size(26, 21);
            this.txtStamperHeight.TabIndex = 14;
            this.txtStamperHeight.Text = "119";
            this.txtStamperHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lbSealSize
            // 
            this.lbSealSize.AutoSize = true;
            this.lbSealSize.Location = new System.Drawing.Point(246, 60);
            this.lbSealSize.Name = "lbSealSize";
            this.lbSealSize.Size = new System.Drawing.Size(101, 12);
            this.lbSealSize.TabIndex = 13;
            this.lbSealSize.Text = "图章大小(像素)：";
            // 
            // lbSealPosition
            // 
            this.lbSealPosition.AutoSize = true;
            this.lbSealPosition.Location = new System.Drawing.Point(246, 89);
            this.lbSealPosition.Name = "lbSealPosition";
            this.lbSealPosition.Size = new System.Drawing.Size(65, 12);
            this.lbSealPosition.TabIndex = 18;
            this.lbSealPosition.Text = "图章位置：";
            // 
            // cmbSealLocation
            // 
            this.cmbSealLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSealLocation.FormattingEnabled = true;
            this.cmbSealLocation.Location = new System.Drawing.Point(310, 85);
            this.cmbSealLocation.Name = "cmbSealLocation";
            this.cmbSealLocation.Size = new System.Drawing.Size(147, 20);
            this.cmbSealLocation.TabIndex = 19;
            this.cmbSealLocation.SelectedIndexChanged += new System.EventHandler(this.cmbSealLocation_SelectedIndexChanged);
            // 
            // lbSealPageNo
            // 
            this.lbSealPageNo.AutoSize = true;
            this.lbSealPageNo.Location = new System.Drawing.Point(245, 31);
            this.lbSealPageNo.Name = "lbSealPageNo";
            this.lbSealPageNo.Size = new System.Drawing.Size(65, 12);
            this.lbSealPageNo.TabIndex = 20;
            this.lbSealPageNo.Text = "图章盖在第";
            // 
            // txtSealPageNo
            // 
            this.txtSealPageNo.Location = new System.Drawing.Point(316, 26);
            this.txtSealPageNo.Name = "txtSealPageNo";
            this.txtSealPageNo.Size = new System.Drawing.Size(26, 21);
            this.txtSealPageNo.TabIndex = 21;
            this.txtSealPageNo.Text = "1";
            this.txtSealPageNo.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lbSealPageNo2
            // 
            this.lbSealPageNo2.AutoSize = true;
            this.lbSealPageNo2.Location = new System.Drawing.Point(350, 31);
            this.lbSealPageNo2.Name = "lbSealPageNo2";
            this.lbSealPageNo2.Size = new System.Drawing.Size(41, 12);
            this.lbSealPageNo2.TabIndex = 22;
            this.lbSealPageNo2.Text = "页或在";
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(246, 266);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(75, 23);
            this.btnStart.TabIndex = 23;
            this.btnStart.Text = "开 始";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(400, 266);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 24;
            this.btnClose.Text = "关 闭";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lbTipMsg
            // 
            this.lbTipMsg.AutoSize = true;
            this.lbTipMsg.Location = new System.Drawing.Point(246, 215);
            this.lbTipMsg.Name = "lbTipMsg";
            this.lbTipMsg.Size = new System.Drawing.Size(41, 12);
            this.lbTipMsg.TabIndex = 25;
            this.lbTipMsg.Text = "label1";
            this.lbTipMsg.Visible = false;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(248, 237);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(227, 23);
            this.progressBar1.TabIndex = 26;
            this.progressBar1.Visible = false;
            // 
            // bgwBatchSign
            // 
            this.bgwBatchSign.WorkerReportsProgress = true;
            this.bgwBatchSign.WorkerSupportsCancellation = true;
            this.bgwBatchSign.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwBatchSign_DoWork);
            this.bgwBatchSign.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwBatchSign_ProgressChanged);
            this.bgwBatchSign.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwBatchSign_RunWorkerCompleted);
            // 
            // btnReflashSeal
            // 
            this.btnReflashSeal.Location = new System.Drawing.Point(84, 6);
            this.btnReflashSeal.Name = "btnReflashSeal";
            this.btnReflashSeal.Size = new System.Drawing.Size(75, 19);
            this.btnReflashSeal.TabIndex = 27;
            this.btnReflashSeal.Text = "刷新";
            this.myToolTip.SetToolTip(this.btnReflashSeal, "刷新以重新读取Usbkey中的图章");
            this.btnReflashSeal.UseVisualStyleBackColor = true;
            this.btnReflashSeal.Click += new System.EventHandler(this.btnReflashSeal_Click);
            // 
            // btnAddFile
            // 
            this.btnAddFile.Font = new System.Drawing.Font("宋体", 8F);
            this.btnAddFile.Location = new System.Drawing.Point(579, 6);
            this.btnAddFile.Name = "btnAddFile";
            this.btnAddFile.Size = new System.Drawing.Size(51, 19);
            this.btnAddFile.TabIndex = 28;
            this.btnAddFile.Text = "文件";
            this.btnAddFile.UseVisualStyleBackColor = true;
            this.btnAddFile.Click += new System.EventHandler(this.btnAddFile_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Font = new System.Drawing.Font("宋体", 8F);
            this.btnRemove.Location = new System.Drawing.Point(693, 6);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(56, 19);
            this.btnRemove.TabIndex = 29;
            this.btnRemove.Text = "移除";
            this.myToolTip.SetToolTip(this.btnRemove, "移除选中的文件");
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnClearAll
            // 
            this.btnClearAll.Font = new System.Drawing.Font("宋体", 8F);
            this.btnClearAll.Location = new System.Drawing.Point(757, 6);
            this.btnClearAll.Name = "btnClearAll";
            this.btnClearAll.Size = new System.Drawing.Size(56, 19);
            this.btnClearAll.TabIndex = 30;
            this.btnClearAll.Text = "清空";
            this.myToolTip.SetToolTip(this.btnClearAll, "清空文件列表");
            this.btnClearAll.UseVisualStyleBackColor = true;
            this.btnClearAll.Click += new System.EventHandler(this.btnClearAll_Click);
            // 
            // btnAddDir
            // 
            this.btnAddDir.Font = new System.Drawing.Font("宋体", 8F);
            this.btnAddDir.Location = new System.Drawing.Point(636, 6);
            this.btnAddDir.Name = "btnAddDir";
            this.btnAddDir.Size = new System.Drawing.Size(49, 19);
            this.btnAddDir.TabIndex = 31;
            this.btnAddDir.Text = "目录";
            this.btnAddDir.UseVisualStyleBackColor = true;
            this.btnAddDir.Click += new System.EventHandler(this.btnAddDir_Click);
            // 
            // myToolTip
            // 
            this.myToolTip.Popup += new System.Windows.Forms.PopupEventHandler(this.myToolTip_Popup);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(411, 134);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(17, 12);
            this.label1.TabIndex = 35;
            this.label1.Text = "Y:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(286, 134);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(17, 12);
            this.label2.TabIndex = 34;
            this.label2.Text = "X:";
            // 
            // txtXValue
            // 
            this.txtXValue.Location = new System.Drawing.Point(306, 129);
            this.txtXValue.Name = "txtXValue";
            this.txtXValue.Size = new System.Drawing.Size(23, 21);
            this.txtXValue.TabIndex = 33;
            this.txtXValue.Text = "100";
            this.txtXValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // txtYValue
            // 
            this.txtYValue.Location = new System.Drawing.Point(431, 129);
            this.txtYValue.Name = "txtYValue";
            this.txtYValue.Size = new System.Drawing.Size(23, 21);
            this.txtYValue.TabIndex = 32;
            this.txtYValue.Text = "100";
            this.txtYValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(246, 114);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(185, 12);
            this.label3.TabIndex = 36;
            this.label3.Text = "自定义图章位置(左下角为原点)";
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "pdf";
            this.openFileDialog.Filter = "pdf文件(*.pdf)|*.pdf";
            this.openFileDialog.Multiselect = true;
            // 
            // folderBrowserDialog
            // 
            this.folderBrowserDialog.Description = "请选择一个含有PDF文件的文件夹";
            // 
            // bgwAddFileToList
            // 
            this.bgwAddFileToList.WorkerReportsProgress = true;
            this.bgwAddFileToList.WorkerSupportsCancellation = true;
            this.bgwAddFileToList.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwAddFileToList_DoWork);
            this.bgwAddFileToList.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwAddFileToList_ProgressChanged);
            this.bgwAddFileToList.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwAddFileToList_RunWorkerCompleted);
            // 
            // bgwAddFileToList1
            // 
            this.bgwAddFileToList1.WorkerReportsProgress = true;
            this.bgwAddFileToList1.WorkerSupportsCancellation = true;
            this.bgwAddFileToList1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwAddFileToList1_DoWork);
            this.bgwAddFileToList1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwAddFileToList1_ProgressChanged);
            this.bgwAddFileToList1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwAddFileToList1_RunWorkerCompleted);
            // 
            // lbFileCount
            // 
            this.lbFileCount.AutoSize = true;
            this.lbFileCount.Location = new System.Drawing.Point(246, 189);
            this.lbFileCount.Name = "lbFileCount";
            this.lbFileCount.Size = new System.Drawing.Size(95, 12);
            this.lbFileCount.TabIndex = 37;
            this.lbFileCount.Text = "当前共有文件0个";
            // 
            // txtFileDir
            // 
            this.txtFileDir.AcceptsReturn = true;
            this.txtFileDir.Location = new System.Drawing.Point(327, 155);
            this.txtFileDir.Name = "txtFileDir";
            this.txtFileDir.Size = new System.Drawing.Size(140, 21);
            this.txtFileDir.TabIndex = 39;
            this.txtFileDir.Visible = false;
            // 
            // chkSealInLastPage
            // 
            this.chkSealInLastPage.AutoSize = true;
            this.chkSealInLastPage.Location = new System.Drawing.Point(391, 30);
            this.chkSealInLastPage.Name = "chkSealInLastPage";
            this.chkSealInLastPage.Size = new System.Drawing.Size(72, 16);
            this.chkSealInLastPage.TabIndex = 40;
            this.chkSealInLastPage.Text = "全部页面";
            this.chkSealInLastPage.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.chkSealInLastPage.UseVisualStyleBackColor = true;
            this.chkSealInLastPage.CheckedChanged += new System.EventHandler(this.chkSealInLastPage_CheckedChanged);
            // 
            // btnDirSelect
            // 
            this.btnDirSelect.Location = new System.Drawing.Point(243, 154);
            this.btnDirSelect.Name = "btnDirSelect";
            this.btnDirSelect.Size = new System.Drawing.Size(75, 23);
            this.btnDirSelect.TabIndex = 41;
            this.btnDirSelect.Text = "路径选择";
            this.btnDirSelect.UseVisualStyleBackColor = true;
            this.btnDirSelect.Visible = false;
            this.btnDirSelect.Click += new System.EventHandler(this.btnDirSelect_Click);
            // 
            // BatchSignSealForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(825, 301);
            this.Controls.Add(this.btnDirSelect);
            this.Controls.Add(this.chkSealInLastPage);
            this.Controls.Add(this.txtFileDir);
            this.Controls.Add(this.lbFileCount);
            this.Controls.Add(this.btnAddDir);
            this.Controls.Add(this.btnClearAll);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAddFile);
            this.Controls.Add(this.btnReflashSeal);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lbTipMsg);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.lbSealPageNo2);
            this.Controls.Add(this.txtSealPageNo);
            this.Controls.Add(this.lbSealPageNo);
            this.Controls.Add(this.cmbSealLocation);
            this.Controls.Add(this.lbSealPosition);
            this.Controls.Add(this.lbStamperHeight);
            this.Controls.Add(this.lbStamperWidth);
            this.Controls.Add(this.txtStamperWidth);
            this.Controls.Add(this.txtStamperHeight);
            this.Controls.Add(this.lbSealSize);
            this.Controls.Add(this.btnColorSelect);
            this.Controls.Add(this.lvFileList);
            this.Controls.Add(this.lbFileList);
            this.Controls.Add(this.lbSelectColor);
            this.Controls.Add(this.lvSealImg);
            this.Controls.Add(this.lbSelectSeals);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BatchSignSealForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "汇信PDF批量签章";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BatchSignSealForm_FormClosing);
            this.TopMost = true;
            this.Load += new System.EventHandler(this.BatchSignSealForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}

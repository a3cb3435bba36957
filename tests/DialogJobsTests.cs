/*
 * Drives the client's WinForms dialogs from tests: a custom message box, the QR-code dialog that
 * fetches the phone's certificate, the dialog that collects the phone's signatures for a map of
 * hashes, and the batch signing dialog from opening to its summary. The batch dialog's position
 * and bleed arithmetic is also called directly by reflection. A module initializer starts one STA
 * thread with a message loop, and Ui runs each ShowDialog on it. Meanwhile the test thread polls
 * Application.OpenForms, reads private fields by reflection and answers message boxes. The phone
 * is played by posting a QR code's uuid to the server's answer endpoint, and signatures are
 * checked against the certificate in phone.der.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using HxSM2Sharp;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using PdfSigner;
using SealServer;
using Testlib;
using TorsaLio;
using Xunit;

namespace System.Runtime.CompilerServices { [AttributeUsage(AttributeTargets.Method)] sealed class ModuleInitializerAttribute : Attribute { } }

// The dialogs, shown as a host shows them and driven as a user drives them (the phone answers through its stand-in).
public class DialogJobsTests : IDisposable
{
    /// <summary>
    /// Host.Init runs for each test instance, before the server or fixture files are used.
    /// </summary>
    public DialogJobsTests() { Host.Init(); }

    // MakeSignatureForm leaves its static QR expiry timer running after it closes: stopped here. A failed test leaves its dialogs open:
    // closed here.
    public void Dispose()
    {
        ((System.Windows.Forms.Timer)typeof(MakeSignatureForm).GetField("invalidationQrCodeTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Stop();
        // Closes every visible dialog on its own thread. A modal message box is first given No, so
        // that a caller waiting on it sees a refusal.
        foreach (Form f in Forms().Where(f => f.Visible))
            f.BeginInvoke((Action)(() => { if (f.Modal && MessageText(f) != null) f.DialogResult = DialogResult.No; f.Close(); }));
        // Waits up to ten seconds, so the next test starts with no visible dialogs.
        Until(() => !Forms().Any(f => f.Visible), "the dialogs to close", 10);
    }

    /// <summary>
    /// Read at type initialisation. The ?? "" keeps Path.Combine from throwing on a null folder.
    /// </summary>
    static readonly X509Certificate Phone = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(Host.Run ?? "", "phone.der")));
    /// <summary>
    /// The serial as upper-case hex, the form MakeSignatureForm is given and ShowPicture must
    /// report.
    /// </summary>
    static string PhoneSn => Phone.SerialNumber.ToString(16).ToUpper();

    // Mono's WindowsFormsSynchronizationContext posts (BackgroundWorker's progress and completion) to the first thread that used
    // WinForms: one long-lived UI thread, started as the test assembly loads, shows every dialog, as one host program would.
    internal static class Pump
    {
        /// <summary>
        /// A hidden control whose handle belongs to the UI thread; BeginInvoke on it runs work on
        /// that thread.
        /// </summary>
        internal static Control Control;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start()
        {
            var ready = new ManualResetEventSlim();
            var t = new Thread(() =>
            {
                try
                {
                    // Creating and disposing the context makes this thread the first to use
                    // WinForms.
                    new WindowsFormsSynchronizationContext().Dispose();
                    Control = new Control();
                    Control.CreateControl();
                }
                catch (Exception) { ready.Set(); return; } // no display: the dialog tests fail, the others run
                ready.Set();
                // With no form, Application.Run keeps the loop alive. The thread is a background
                // thread, so it does not keep the test process alive.
                Application.Run();
            }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // Waits at most 20 s. Without a display, Control stays null, and Ui fails on it.
            ready.Wait(TimeSpan.FromSeconds(20));
        }
    }

    // Runs body (which blocks in ShowDialog) on the UI thread while the test drives the dialog; Wait fails after the time limit.
    class Ui<T>
    {
        /// <summary>
        /// These fields are written on the UI thread before done is set, and read only after done
        /// is seen set.
        /// </summary>
        T result;
        Exception error;
        readonly ManualResetEventSlim done = new ManualResetEventSlim();
        /// <summary>
        /// Exceptions from body are captured here instead of escaping into the shared message loop,
        /// where they would affect later tests.
        /// </summary>
        public Ui(Func<T> body) => Pump.Control.BeginInvoke((Action)(() => { try { result = body(); } catch (Exception e) { error = e; } done.Set(); }));
        public bool Done => done.IsSet;
        public T Wait(int seconds = 30)
        {
            // On timeout, lists the open forms for the message and asks each to close, so the
            // blocked ShowDialog can return before the next test.
            if (!done.Wait(TimeSpan.FromSeconds(seconds)))
            {
                string open = string.Join(", ", Forms().Select(Describe));
                foreach (Form f in Forms()) f.BeginInvoke((Action)f.Close);
                throw new TimeoutException("the dialog did not end within " + seconds + " s; open: " + open);
            }
            // Rethrows the body's exception with its original stack trace.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }
    }

    static List<Form> Forms()
    {
        // OpenForms can change while it is being copied from this thread, which throws
        // InvalidOperationException; the copy is then simply retried.
        for (; ; )
            try { return Application.OpenForms.Cast<Form>().ToList(); } catch (InvalidOperationException) { }
    }

    static string Describe(Form f) => f.GetType().Name + " '" + f.Text + "' " + MessageText(f);
    /// <summary>
    /// A message box is recognised by its private msgbox_text field; any other form gives null.
    /// </summary>
    static string MessageText(Form f) => f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) as string;

    static void Until(Func<bool> done, string what, int seconds = 30)
    {
        // Polls every 100 ms and reports the open dialogs when the time runs out.
        for (DateTime end = DateTime.Now.AddSeconds(seconds); !done(); Thread.Sleep(100))
            if (DateTime.Now > end) throw new TimeoutException("waited in vain for " + what + "; open: " + string.Join(", ", Forms().Select(Describe)));
    }

    // The dialog that match finds; when the dialog thread ended first (an exception), Wait shows why.
    static Form WaitForm<T>(Func<Form, bool> match, string what, Ui<T> ui = null)
    {
        Form found = null;
        // Stops as soon as a shown dialog matches, or once the UI body has already returned.
        Until(() => (found = Forms().FirstOrDefault(f => f.IsHandleCreated && f.Visible && match(f))) != null || (ui?.Done ?? false), what);
        // Wait(0) rethrows the body's exception if there was one; otherwise the dialog ended
        // without ever matching.
        if (found == null) { ui.Wait(0); throw new InvalidOperationException("the dialog ended before " + what); }
        return found;
    }
    static Form WaitForm(Func<Form, bool> match, string what) => WaitForm<int>(match, what);

    // Waits for the message box the check shows, compares its text and answers it.
    static string Expect(string text, DialogResult answer = DialogResult.OK)
    {
        // Any form with a message text counts, so only one message box should be open at a time.
        Form box = WaitForm(f => MessageText(f) != null, "a message box saying " + text);
        string shown = MessageText(box);
        // Setting DialogResult on the box's own thread closes the modal box and lets its caller go
        // on.
        box.BeginInvoke((Action)(() => box.DialogResult = answer));
        Until(() => !Forms().Contains(box), "the message box to close");
        // The text is checked only after the box has closed, so a mismatch cannot leave it open.
        // StartsWith allows text appended after the expected start.
        Assert.StartsWith(text, shown);
        return shown;
    }

    /// <summary>
    /// Get also searches public fields, while Set searches only non-public ones.
    /// </summary>
    static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
    static void Set(object o, string field, object value) => o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
    /// <summary>
    /// Invoke runs f on the control's thread and waits for its result.
    /// </summary>
    static T On<T>(Control c, Func<T> f) => (T)c.Invoke(f);

    // A user's click: the control's own Click handlers, on its thread.
    static void OnClick(Control c) => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
    /// <summary>
    /// Posts the click without waiting, because the handler may open a modal dialog that would
    /// block an Invoke.
    /// </summary>
    static void Click(Control c) => c.BeginInvoke((Action)(() => OnClick(c)));

    // Runs a on c's thread and hands back what it threw.
    static Exception Try(Control c, Action a) => On(c, () =>
    {
        // Reflection wraps the handler's exception in TargetInvocationException, so the inner
        // exception is returned.
        try { a(); return null; }
        catch (TargetInvocationException e) { return e.InnerException; }
        catch (Exception e) { return e; }
    });

    static void PhoneAnswers(string uuid)
    {
        var wc = new WebClient();
        wc.Headers[HttpRequestHeader.ContentType] = "application/json";
        // The server's answer endpoint takes the uuid of a shown QR code and must reply with rslt
        // "success".
        var reply = JObject.Parse(wc.UploadString(Host.Server + "/standin/phone/answer", new JObject { ["uuid"] = uuid }.ToString()));
        Assert.Equal("success", (string)reply["rslt"]);
    }

    /// <summary>
    /// Checks a base64 signature over the hex hash, using the public point of the certificate in
    /// phone.der.
    /// </summary>
    static bool Verifies(string hashHex, string signB64) => SM2.Instance.Verify(
        SM2.Instance.ecc_curve.DecodePoint(Phone.CertificateStructure.SubjectPublicKeyInfo.PublicKeyData.GetBytes()), Hex.Decode(hashHex), Convert.FromBase64String(signB64));

    [Theory]
    [InlineData(MessageBoxButtons.YesNo, "继续", DialogResult.Yes, "继续|取消")]
    [InlineData(MessageBoxButtons.YesNo, "取消", DialogResult.No, "继续|取消")]
    [InlineData(MessageBoxButtons.OK, "确定", DialogResult.OK, "确定")]
    public void CustomMessageBox_ItsButtonsSetDialogResult(MessageBoxButtons buttons, string click, DialogResult expected, string shown)
    {
        var ui = new Ui<DialogResult>(() => new CustomMessageBox("文件已签章，是否继续？", "提示", buttons).ShowDialog());
        Form box = WaitForm(f => f is CustomMessageBox, "the CustomMessageBox", ui);
        // The label and buttons sit one level down, inside the box's direct child controls.
        var all = On(box, () => box.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).ToList());
        Assert.Contains(all, c => c is Label && c.Text == "文件已签章，是否继续？");
        var btns = all.OfType<Button>().ToList();
        Assert.Equal(shown, string.Join("|", btns.Select(b => b.Text)));
        // Each button must lie fully inside the box's client width.
        Assert.All(btns, b => Assert.InRange(b.Left, 0, box.ClientSize.Width - b.Width));
        // PerformClick runs on the UI thread, as a user's click would.
        box.BeginInvoke((Action)btns.Single(b => b.Text == click).PerformClick);
        Assert.Equal(expected, ui.Wait());
    }

    [Fact]
    public void ShowPicture_ShowsTheQrCodeAndClosesWithThePhonesCertificate()
    {
        ShowPicture sp = null;
        var ui = new Ui<DialogResult>(() => (sp = new ShowPicture("YOUR_CERT_APP_ID", "YOUR_CERT_APP_SECRET")).ShowDialog());
        WaitForm(f => f is ShowPicture, "the ShowPicture dialog", ui);
        var qr = Get<PictureBox>(sp, "Showimagebox");
        Image before = On(qr, () => qr.BackgroundImage);
        // m_Uuid stays null until the picture is clicked, and the click fetches a QR code and
        // replaces the image.
        Click(qr);
        Until(() => sp.m_Uuid != null, "a QR code");
        Image shown = On(qr, () => qr.BackgroundImage);
        Assert.NotSame(before, shown);
        Assert.Equal(240, shown.Width);
        Assert.True(sp.Visible);
        // Once the phone answers, the dialog closes itself with the certificate, its serial and
        // type 0 filled in.
        PhoneAnswers(sp.m_Uuid);
        ui.Wait();
        Assert.Equal(Phone.GetEncoded(), Convert.FromBase64String(sp.m_Cert));
        Assert.Equal(PhoneSn, sp.m_CertSn);
        Assert.Equal(0, sp.m_iCertType);
    }

    [Fact]
    public void MakeSignatureForm_ReturnsThePhonesSignatureForEachKey()
    {
        var rnd = new Random();
        // Three file names, each mapped to a random 32-byte hash in upper-case hex, so each
        // signature must match its own key's hash.
        var map = new[] { "合同一.pdf", "合同二.pdf", "合同三.pdf" }.ToDictionary(k => k, k => { var b = new byte[32]; rnd.NextBytes(b); return Hex.ToHexString(b).ToUpper(); });
        MakeSignatureForm msf = null;
        var ui = new Ui<DialogResult>(() => (msf = new MakeSignatureForm("YOUR_CERT_APP_ID", "YOUR_CERT_APP_SECRET", PhoneSn, map)).ShowDialog());
        WaitForm(f => f is MakeSignatureForm, "the MakeSignatureForm", ui);
        PhoneAnswers(msf.m_Uuid);
        ui.Wait();
        // Every key must come back, each with a signature that verifies over its own hash.
        Assert.Equal(map.Keys.OrderBy(k => k), msf.mapTobeSign.Keys.OrderBy(k => k));
        Assert.All(map, kv => Assert.True(Verifies(kv.Value, msf.mapTobeSign[kv.Key]), kv.Key));
        Assert.Equal(Phone.GetEncoded(), Convert.FromBase64String(msf.m_Cert));
    }

    [Fact]
    public void MakeSignatureForm_AClickOnTheCodeFetchesANewOneThatThePhoneAnswers()
    {
        MakeSignatureForm msf = null;
        var ui = new Ui<DialogResult>(() => (msf = new MakeSignatureForm("YOUR_CERT_APP_ID", "YOUR_CERT_APP_SECRET", PhoneSn, new Dictionary<string, string> { ["a.pdf"] = "00FF" })).ShowDialog());
        WaitForm(f => f is MakeSignatureForm, "the MakeSignatureForm", ui);
        try
        {
            var box = Get<PictureBox>(msf, "HxMakeSignbox");
            string first = msf.m_Uuid;
            // As after the code expired: the user clicks it for a new one.
            Assert.Null(Try(box, () => OnClick(box)));
            // The new code must have a different uuid, and the phone answers that one rather than
            // the first.
            Until(() => msf.m_Uuid != first, "a new QR code");
            PhoneAnswers(msf.m_Uuid);
            ui.Wait();
            Assert.True(Verifies("00FF", msf.mapTobeSign["a.pdf"]));
        }
        finally
        {
            // If an assertion failed while the dialog was still open, closes it and waits, so it
            // does not outlive the test.
            if (!ui.Done) { msf.BeginInvoke((Action)msf.Close); ui.Wait(); }
        }
    }

    [Fact]
    public void MakeSignatureForm_ClosedBeforeTheScanPollsNoMore()
    {
        MakeSignatureForm msf = null;
        var ui = new Ui<DialogResult>(() => (msf = new MakeSignatureForm("YOUR_CERT_APP_ID", "YOUR_CERT_APP_SECRET", PhoneSn, new Dictionary<string, string> { ["a.pdf"] = "00FF" })).ShowDialog());
        WaitForm(f => f is MakeSignatureForm, "the MakeSignatureForm", ui);
        // The close picture ends the dialog with Cancel before the phone has answered.
        Click(Get<PictureBox>(msf, "HxMakeSignClose"));
        Assert.Equal(DialogResult.Cancel, ui.Wait());
        // The phone answers the closed form's code later: nothing takes the answer.
        PhoneAnswers(msf.m_Uuid);
        // Gives any poll still running three seconds to act on the late answer; the map must stay
        // empty.
        Thread.Sleep(3000);
        Assert.Empty(msf.mapTobeSign);
    }

    // Opens the batch dialog as a host does; its Load gets the mobile certificate through ShowPicture, which the phone answers.
    static (Ui<DialogResult>, BatchSignSealForm) OpenBatch(string serviceAddr, string loadMessage = null)
    {
        BatchSignSealForm form = null;
        bool shown = false;
        var ui = new Ui<DialogResult>(() =>
        {
            form = new BatchSignSealForm { StrServiceAddr = serviceAddr };
            // Shown fires only after Load, including its ShowPicture step, has finished.
            form.Shown += (s, e) => shown = true;
            return form.ShowDialog();
        });
        var sp = (ShowPicture)WaitForm(f => f is ShowPicture, "the ShowPicture dialog of Load", ui);
        // As in the ShowPicture test, the QR code appears only after the picture is clicked.
        Click(Get<PictureBox>(sp, "Showimagebox"));
        Until(() => sp.m_Uuid != null, "a QR code");
        PhoneAnswers(sp.m_Uuid);
        // A message that Load shows, such as a failed seal list, must be answered before the form
        // can be shown.
        if (loadMessage != null) Expect(loadMessage);
        Until(() => shown, "the batch dialog");
        return (ui, form);
    }

    static ListView Seals(BatchSignSealForm form) => Get<ListView>(form, "lvSealImg");
    /// <summary>
    /// Sets Checked on the UI thread.
    /// </summary>
    static void Tick(BatchSignSealForm form, int index, bool on = true) => form.Invoke((Action)(() => Seals(form).Items[index].Checked = on));

    // What btnAddFile does with the names its file dialog returns.
    static void AddFiles(BatchSignSealForm form, params string[] files)
    {
        var list = Get<ListView>(form, "lvFileList");
        int before = On(list, () => list.Items.Count);
        var worker = Get<System.ComponentModel.BackgroundWorker>(form, "bgwAddFileToList1");
        // Feeds the names to the worker the add button uses, without the file dialog.
        form.Invoke((Action)(() => worker.RunWorkerAsync(files)));
        // The step is done only when all names are listed, the worker is idle, and the start
        // button shows its idle text again.
        Until(() => On(list, () => list.Items.Count == before + files.Length && !worker.IsBusy && Get<Button>(form, "btnStart").Text == "开 始"), "the files in the list");
    }

    static void CloseBatch(Ui<DialogResult> ui, BatchSignSealForm form)
    {
        // Closes the dialog through its own close button, then waits for ShowDialog to return.
        Click(Get<Button>(form, "btnClose"));
        ui.Wait();
    }

    [Fact]
    public void BatchSignSealForm_SignsTheListWithTheMobileCertificate()
    {
        string pdf = Host.Pdf((595, 842, 0, "Batch page 1"), (595, 842, 0, "Batch page 2"));
        // The list is sorted by path: the damaged file comes first.
        string damaged = Path.Combine(Path.GetTempPath(), "0damaged" + Guid.NewGuid().ToString("N") + ".pdf");
        File.WriteAllText(damaged, "not a pdf");
        // The damaged file's name begins with 0, so it sorts ahead of the real PDF.
        var (ui, form) = OpenBatch(Host.Server);
        var seals = Seals(form);
        // The server lists two seals, and the test ticks the second one.
        Assert.Equal(new[] { "phone-1", "phone-2" }, On(seals, () => seals.Items.Cast<ListViewItem>().Select(i => ((SealInfoV1)i.Tag).strSealId).ToArray()));
        Tick(form, 1);
        AddFiles(form, damaged, pdf);
        Click(Get<Button>(form, "btnStart"));
        // The options confirmation is answered Yes, which starts the batch.
        Expect("请检查批量签章的各个选项是否正确", DialogResult.Yes);
        // The damaged file fails; the user goes on with the others.
        Expect("签名文件 " + damaged, DialogResult.Yes);
        // The batch then shows one MakeSignatureForm for the files it could prepare, and the phone
        // answers it.
        var msf = (MakeSignatureForm)WaitForm(f => f is MakeSignatureForm, "the MakeSignatureForm for the batch", ui);
        PhoneAnswers(msf.m_Uuid);
        // The summary box is answered No, after which the dialog ends.
        string summary = Expect("批量签名完成!", DialogResult.No);
        ui.Wait();
        Assert.Contains("成功签名: 1 份", summary);
        Assert.Contains("签名失败: 1 份", summary);
        // ComTest verifies the signed PDF: it must hold exactly one signature, with code 0, that
        // names the phone certificate's holder.
        var sig = (JObject)JObject.Parse(new ComTest().VerifySignature(pdf, ""))["VerList"].Single();
        Assert.Equal(0, (int)sig["verifyCode"]);
        Assert.Contains("李四", sig.ToString());
    }

    [Fact]
    public void BatchSignSealForm_StartRefusesWithoutSealTickFileOrCertificate()
    {
        string pdf = Host.Pdf((595, 842, 0, "Checks"));
        // A seal service address where every call gets 404: the seal list stays empty.
        var (ui, form) = OpenBatch(Host.Server + "/nothing", "从服务器获取印章列表通信失败");
        Click(Get<Button>(form, "btnStart"));
        // With no seals, Start stops at this first check.
        Expect("没有发现印章");
        CloseBatch(ui, form);

        (ui, form) = OpenBatch(Host.Server);
        Click(Get<Button>(form, "btnStart"));
        // Seals are listed but none is ticked.
        Expect("请点击印章列表选择印章");
        Tick(form, 0);
        Click(Get<Button>(form, "btnStart"));
        // A seal is ticked, but the file list is empty.
        Expect("没有需要签章的PDF文件");
        AddFiles(form, pdf);
        Click(Get<Button>(form, "btnStart"));
        // With seal 0 ticked and a file listed, the check on seal 0 with the mobile certificate is
        // reached.
        Expect("移动证书签章需要法人授权");
        Tick(form, 0, false);
        Tick(form, 1);
        // Clearing CertBySelect with seal 1 ticked reaches the certificate check.
        Set(form, "CertBySelect", null);
        Click(Get<Button>(form, "btnStart"));
        Expect("没有选择证书!");
        // Ticking another seal moves the tick to it: one seal stays ticked.
        Tick(form, 0);
        // The ticked indexes are read before the dialog closes, and asserted afterwards so a
        // failure cannot leave the dialog open.
        int[] ticked = On(Seals(form), () => Seals(form).CheckedItems.Cast<ListViewItem>().Select(i => i.Index).ToArray());
        CloseBatch(ui, form);
        Assert.Equal(new[] { 0 }, ticked);
    }

    // Host.Pdf's pages with a CropBox on each (the xref rebuilt).
    static string Cropped(string crop, int w, int h)
    {
        // Inserts a CropBox before each /Rotate. This moves every later object, so the old
        // cross-reference table no longer fits.
        string s = File.ReadAllText(Host.Pdf((w, h, 0, "Crop")), System.Text.Encoding.ASCII).Replace("/Rotate", "/CropBox [" + crop + "] /Rotate");
        // Drops the old xref table and trailer.
        s = s.Substring(0, s.IndexOf("xref\n"));
        // Each entry is a ten-digit start offset in file order. The entries are positional, so the
        // objects must appear in the text numbered 1 to n in order, and the ASCII text makes
        // character offsets equal byte offsets.
        var at = System.Text.RegularExpressions.Regex.Matches(s, @"(?m)^\d+ 0 obj").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Index.ToString("D10") + " 00000 n \n").ToList();
        string path = Path.Combine(Path.GetTempPath(), "hxcrop" + Guid.NewGuid().ToString("N") + ".pdf");
        // /Size counts entry 0 as well, and startxref is the length of s, where the new table
        // begins.
        File.WriteAllText(path, s + "xref\n0 " + (at.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(at) + "trailer\n<< /Size " + (at.Count + 1) +
                                " /Root 1 0 R >>\nstartxref\n" + s.Length + "\n%%EOF\n", System.Text.Encoding.ASCII);
        return path;
    }

    // GetPostion: (location index, rotation, crop box left bottom right top, bleed) -> the seal's lower-left point, a 119 seal.
    [Theory]
    [InlineData(0, 0, "0 0 595 842", 5.95f, 10f, 10f)]
    [InlineData(1, 0, "0 0 595 842", 5.95f, 466f, 10f)]
    [InlineData(2, 0, "0 0 595 842", 5.95f, 10f, 713f)]
    [InlineData(3, 0, "0 0 595 842", 5.95f, 466f, 713f)]
    [InlineData(4, 0, "0 0 595 842", 5.95f, 0f, 361.5f)]
    [InlineData(5, 0, "0 0 595 842", 5.95f, 466f, 361.5f)]
    [InlineData(0, 0, "0 0 595 842", 26.12f, 26.12f, 26.12f)]
    [InlineData(1, 0, "10 20 600 780", 10f, 461f, 30f)]
    [InlineData(1, 90, "0 0 595 842", 5.95f, 713f, 10f)]
    [InlineData(3, 270, "0 0 595 842", 5.95f, 713f, 466f)]
    [InlineData(4, 90, "0 0 595 842", 5.95f, 10f, 238f)]
    [InlineData(1, 0, "0 0 100 842", 5.95f, 10f, 10f)]
    public void BatchSignSealForm_PositionRules(int location, int rotation, string crop, float bleed, float x, float y)
    {
        var form = new BatchSignSealForm();
        form.GetType().GetMethod("InitSealImgLocation", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
        Get<ComboBox>(form, "cmbSealLocation").SelectedIndex = location;
        float[] c = crop.Split(' ').Select(float.Parse).ToArray();
        // The argument order follows GetPostion's parameters: crop top, crop bottom, rotation,
        // crop left, crop right, x and y as by-ref outputs, then bleed.
        object[] args = { c[3], c[1], rotation, c[0], c[2], 0f, 0f, bleed };
        form.GetType().GetMethod("GetPostion", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        // For example, location 1 on an upright 595x842 crop gives x = 595 − 119 − 10 = 466 and y
        // = 10. Location 2 gives y = 842 − 119 − 10 = 713, and location 4 gives y = (842 − 119) /
        // 2 = 361.5.
        Assert.Equal(x, (float)args[5], 2);
        Assert.Equal(y, (float)args[6], 2);
    }

    // getBleedSize: a page with this crop box adds its largest crop offset to the margin, at most 50 when it exceeds half the page.
    [Theory]
    [InlineData(612, 792, "0 0 612 792", 6.12f)]
    [InlineData(612, 792, "10 20 600 780", 26.12f)]
    [InlineData(612, 792, "0 0 612 300", 56.12f)]
    public void BatchSignSealForm_BleedRules(int w, int h, string crop, float expected)
    {
        var reader = new iTextSharp.text.pdf.PdfReader(Cropped(crop, w, h));
        // Width over 100 is the base margin. On a 612-wide page that is 6.12; the crop's largest
        // offset, 20, makes it 26.12. A top of 300 leaves an offset of 492, over half of 792, so
        // 50 is added instead, giving 56.12.
        float got = (float)typeof(BatchSignSealForm).GetMethod("getBleedSize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { reader, w / 100f, 1 });
        reader.Close();
        Assert.Equal(expected, got, 2);
    }

    // The page-run grouping of "all pages": each page gets a seal at its own size's place, pages of one size in a run; read from the
    // requests the batch holds when it asks the phone to sign.
    [Fact]
    public void BatchSignSealForm_GroupsPagesOfOneSizeIntoRuns()
    {
        // Each file maps to the size group of each of its pages: 1 for portrait 595x842 and 2 for
        // landscape 842x595.
        var files = new Dictionary<string, int[]>
        {
            [Host.Pdf((595, 842, 0, "one"))] = new[] { 1 },
            [Host.Pdf((595, 842, 0, "a"), (595, 842, 0, "a"), (595, 842, 0, "a"))] = new[] { 1, 1, 1 },
            [Host.Pdf((595, 842, 0, "a"), (595, 842, 0, "a"), (842, 595, 0, "b"))] = new[] { 1, 1, 2 },
            [Host.Pdf((595, 842, 0, "a"), (842, 595, 0, "b"), (842, 595, 0, "b"), (595, 842, 0, "a"))] = new[] { 1, 2, 2, 1 },
        };
        var (ui, form) = OpenBatch(Host.Server);
        Tick(form, 1);
        // With this box ticked, the requests carry a seal for each page, as the checks below
        // require.
        form.Invoke((Action)(() => Get<CheckBox>(form, "chkSealInLastPage").Checked = true));
        AddFiles(form, files.Keys.ToArray());
        Click(Get<Button>(form, "btnStart"));
        Expect("请检查批量签章的各个选项是否正确", DialogResult.Yes);
        var msf = (MakeSignatureForm)WaitForm(f => f is MakeSignatureForm, "the MakeSignatureForm for the batch", ui);
        // Copies mapHash at this point, so later changes to the form's own map cannot affect the
        // checks.
        var requests = new Dictionary<string, string>(Get<Dictionary<string, string>>(form, "mapHash"));
        PhoneAnswers(msf.m_Uuid);
        string summary = Expect("批量签名完成!", DialogResult.No);
        ui.Wait();
        Assert.Contains("成功签名: 4 份", summary);
        // Middle-left (the preset place): x at the crop box's left edge, y at mid-height less half the seal.
        var place = new Dictionary<int, (int width, float x, float y)> { [1] = (595, 0f, 361.5f), [2] = (842, 0f, 238f) };
        foreach (var file in files)
        {
            var p = new GetHashDateParam();
            Assert.Equal(0, p.FromJsonString(requests[file.Key]));
            // Single-page entries and continuous runs are flattened into one (page, width, x, y)
            // entry per page.
            var seals = p.position.data.Select(d => (page: d.Page, d.PageWidth, d.X, d.Y))
                .Concat(p.position.continuousPage.SelectMany(c => Enumerable.Range(c.StartPage, c.EndPage - c.StartPage + 1).Select(pg => (page: pg, c.PageWidth, c.X, c.Y)))).ToList();
            // Every page from 1 to n must have exactly one seal.
            Assert.Equal(Enumerable.Range(1, file.Value.Length), seals.Select(s => s.page).OrderBy(n => n));
            Assert.All(seals, s => Assert.Equal(place[file.Value[s.page - 1]], (s.PageWidth, s.X, s.Y)));
            // Each continuous run must cover pages of only one size group.
            Assert.All(p.position.continuousPage, c => Assert.Single(Enumerable.Range(c.StartPage, c.EndPage - c.StartPage + 1).Select(pg => file.Value[pg - 1]).Distinct()));
        }
    }
}

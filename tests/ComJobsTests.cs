/*
 * Drives the signing library through ComTest and HxPdfSign against PDFs made by Host.Pdf, with
 * Host.Server as both the seal server and the TSA. Results are checked by reading the PDFs back
 * with iTextSharp and BouncyCastle. Each test sets a certificate (Sign.Usb or Sign.MobileStart)
 * and sends the JSON request that Sign.Request builds. It then reads VerifySignature, the Stamp
 * annotations or the server's seal log. Calls that may raise the library's message boxes go
 * through Sign.Dismissing, which closes them from a timer on the same thread.
 * [Collection("signing")] makes xUnit run these tests one at a time with any other class in that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Testlib;
using TorsaLio;
using Xunit;

// One test per call of the COM API and of HxPdfSign's other public calls, each through Testlib.ComTest or HxPdfSign as a host calls them.
[Collection("signing")]
public class ComJobsTests
{
    /// <summary>
    /// xUnit constructs the class anew for each test, so every test works on its own ComTest object
    /// and Host.Init runs before each one.
    /// </summary>
    readonly ComTest com = new ComTest();

    public ComJobsTests() { Host.Init(); }

    [Fact]
    public void Plus() => Assert.Equal(5, com.Plus(2, 3));

    [Fact]
    public void UsbKeySigningStampsEverySealAndSignsTheLast()
    {
        string pdf = Host.Pdf((595, 842, 0, "one"), (595, 842, 0, "two"), (595, 842, 0, "three"));
        int logs = Sign.SealLogs("usbkey-1");
        string r = Sign.Usb(com, pdf, new
        {
            data = new[] { Sign.At(1, 100, 100), Sign.At(3, 200, 300) },
            continuousPage = new[] { new { StartPage = 1, EndPage = 2, X = 300, Y = 600, SealWidth = 100, PageWidth = 595, Sealid = "usbkey-2", Sealtype = "3" } },
            qfdata = new[] { new { Pagebegin = 1, Pageend = 3, Blocksize = 3, Lastsize = 3, SealWidth = 120, Y = 300, Sealid = "usbkey-1" } }
        });
        Assert.Equal(0, (int)JObject.Parse(r)["ErrCode"]);
        // Page 3 expects one Stamp although two entries reach it, so one of them lands as
        // something other than a Stamp annotation, which Stamps does not count.
        Assert.Equal(new[] { 3, 2, 1 }, new[] { 1, 2, 3 }.Select(p => Sign.Stamps(pdf, p).Count));
        Assert.Equal(0, (int)Sign.Verify(com, pdf)[0]["verifyCode"]);
        Assert.True(Sign.SealLogs("usbkey-1") > logs);
    }

    [Fact]
    public void MobileCertificateSignsWhatGetSignQrReturns()
    {
        string pdf = Host.Pdf((595, 842, 0, "mobile"));
        byte[] toSign = Sign.MobileStart(com, pdf);
        // The signature is made over the exact bytes GetSignQr returned in RetValue, and
        // SetSignedData gets the bare file name, not the path given to GetSignQr.
        Assert.Equal(0, com.SetSignedData(Convert.ToBase64String(Sign.Sm2("phone", toSign)), Path.GetFileName(pdf), "", "phone"));
        JToken v = Sign.Verify(com, pdf)[0];
        Assert.Equal(0, (int)v["verifyCode"]);
        Assert.Contains("CN=", (string)v["signerinfo"]);
        Assert.Equal(1, com.GetPdfSignatureCount(pdf, ""));
    }

    [Fact]
    public void WatermarkTilesTheTextOverEveryPage()
    {
        string pdf = Host.Pdf((595, 842, 0, "one"), (842, 595, 0, "two"));
        Assert.Equal(0, com.AddWatermarkToPdf(pdf, "0.3", "WMARK"));
        // Hits are counted per page: a tiled watermark puts the text many times on the portrait
        // page and on the landscape page alike, hence more than five on each.
        var pages = JObject.Parse(com.GetPositionByKeyWord(JsonConvert.SerializeObject(new { filepath = pdf, keyWord = "WMARK" })))["position"]
            .GroupBy(p => (int)p["page"]).ToDictionary(g => g.Key, g => g.Count());
        Assert.True(pages.ContainsKey(1) && pages.ContainsKey(2) && pages.Values.All(n => n > 5), JsonConvert.SerializeObject(pages));
        // No opacity given: the watermark is drawn opaque, not invisible.
        Assert.Equal(0, com.AddWatermarkToPdf(pdf, "", "WMARK"));
        // Reading as ISO-8859-1 maps every byte to one character, so the binary parts of the file
        // can't break the search. /ca is the PDF graphics-state key for fill opacity, so "/ca 1"
        // means fully opaque.
        Assert.Contains("/ca 1", File.ReadAllText(pdf, Encoding.GetEncoding("ISO-8859-1")));
        // A file that isn't a PDF: -1, and the file stays as it was.
        string notPdf = Host.NotPdf();
        Assert.Equal(-1, com.AddWatermarkToPdf(notPdf, "0.3", "WMARK"));
        Assert.Equal("not a pdf", File.ReadAllText(notPdf));
    }

    [Fact]
    public void VerifySignatureListsSignerTimeStampAndCode()
    {
        string pdf = Host.Pdf((595, 842, 0, "verify"));
        // Before any signing VerifySignature returns an error text, which starts with "#" rather
        // than the "{" of a result.
        Assert.StartsWith("#", com.VerifySignature(pdf, ""));
        Sign.Usb(com, pdf, new { data = new[] { Sign.At(1, 200, 300) } });
        JToken v = Sign.Verify(com, pdf).Single();
        Assert.Equal("测试单位", (string)v["signer"]);
        Assert.Contains("Stand-in TSA", (string)v["tsaInfo"]);
        Assert.Equal(0, (int)v["verifyCode"]);
    }

    [Fact]
    public void GetAllPageWidthGivesEveryPage()
    {
        string pdf = Host.Pdf((595, 842, 0, "a"), (300, 200, 0, "b"));
        var pages = JObject.Parse(com.GetAllPageWidth(pdf))["pageWidth"];
        // iPageSize is the width and iPageHeight the height, so each entry reads page:width x
        // height.
        Assert.Equal(new[] { "1:595x842", "2:300x200" }, pages.Select(p => p["iPageNo"] + ":" + p["iPageSize"] + "x" + p["iPageHeight"]));
    }

    [Fact]
    public void GetPositionByKeyWordFindsEveryOccurrence()
    {
        string pdf = Host.Pdf((595, 842, 0, "nothing"), (595, 842, 0, "HERE to sign"), (400, 600, 0, "HERE again"));
        var found = JObject.Parse(com.GetPositionByKeyWord(JsonConvert.SerializeObject(new { filepath = pdf, keyWord = "HERE" })))["position"];
        Assert.Equal(new[] { 2, 3 }, found.Select(p => (int)p["page"]));
        // The same window of a few points holds on the 595×842 page and on the 400×600 page.
        Assert.All(found, p => { Assert.InRange((float)p["x"], 98, 102); Assert.InRange((float)p["y"], 496, 502); });
        // pageWidth belongs to the page the hit lies on: the second hit is on page 3, which is 400
        // wide.
        Assert.Equal(400f, (float)found[1]["pageWidth"]);
    }

    [Fact]
    public void HxClearPinReachesTheKey() => Assert.Null(Record.Exception(() => com.HxClearPin()));

    [Fact]
    public void HxGetPageCount()
    {
        Assert.Equal(3, com.HxGetPageCount(Host.Pdf((595, 842, 0, "a"), (595, 842, 0, "b"), (595, 842, 0, "c"))));
        string notPdf = Host.NotPdf();
        Assert.Equal(-1, com.HxGetPageCount(notPdf));
    }

    [Fact]
    public void GetPdfSignatureCount()
    {
        string pdf = Host.Pdf((595, 842, 0, "count"));
        Assert.Equal(0, com.GetPdfSignatureCount(pdf, ""));
        Sign.Usb(com, pdf, new { data = new[] { Sign.At(1, 200, 300) } });
        Assert.Equal(1, com.GetPdfSignatureCount(pdf, ""));
        // A path with no file gives -2, unlike the -1 that HxGetPageCount gives for a file that
        // isn't a PDF.
        Assert.Equal(-2, com.GetPdfSignatureCount(pdf + ".missing", ""));
    }

    [Fact]
    public void VerifySM2SignedDataAcceptsAValidSignature()
    {
        byte[] sig = Sign.Sm2("phone", Encoding.UTF8.GetBytes("message to sign"));
        // The message goes in as text and the signature as Base64. PublicKeyHex gives the encoded
        // EC point from the phone certificate.
        Assert.True(com.VerifySM2SignedData(Sign.PublicKeyHex("phone"), "message to sign", Convert.ToBase64String(sig)));
    }

    [Fact]
    public void GetSignInfoGivesEachSignature()
    {
        string pdf = Host.Pdf((595, 842, 0, "info"));
        // With no signature the call reports RetCode -1, and Dismissing closes any message box it
        // shows.
        Assert.Equal(-1, (int)JObject.Parse(Sign.Dismissing(() => com.GetSignInfo(pdf, "")))["RetCode"]);
        Sign.Usb(com, pdf, new { data = new[] { Sign.At(1, 200, 300) } });
        JObject info = JObject.Parse(com.GetSignInfo(pdf, ""));
        Assert.Equal(0, (int)info["RetCode"]);
        JToken s = info["SigninfoList"].Single();
        // signContentsBase64 is a CMS SignedData. Its one signer must carry usbkey.der's serial
        // number, its messageDigest attribute must equal fileHash, and its signature bytes must
        // equal signparam.
        var cms = new CmsSignedData(Convert.FromBase64String((string)s["signContentsBase64"]));
        var signer = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
        Assert.Equal(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(Host.Run, "usbkey.der"))).SerialNumber, signer.SignerID.SerialNumber);
        Assert.Equal(((Org.BouncyCastle.Asn1.Asn1OctetString)signer.SignedAttributes[Org.BouncyCastle.Asn1.Cms.CmsAttributes.MessageDigest].AttrValues[0]).GetOctets(),
                     Convert.FromBase64String((string)s["fileHash"]));
        Assert.Equal(signer.GetSignature(), Convert.FromBase64String((string)s["signparam"]));
    }

    [Fact]
    public void FreeFileCloseEndsAnUnfinishedSigning()
    {
        // After FreeFileClose the mobile signing that GetSignQr began can no longer be finished: the file stays as it was.
        string pdf = Host.Pdf((595, 842, 0, "left open"));
        byte[] before = File.ReadAllBytes(pdf);
        byte[] toSign = Sign.MobileStart(com, pdf);
        com.FreeFileClose();
        // Record.Exception swallows whatever SetSignedData throws, so only the file's bytes decide
        // the test.
        Record.Exception(() => Sign.Dismissing(() => com.SetSignedData(Convert.ToBase64String(Sign.Sm2("phone", toSign)), Path.GetFileName(pdf), "", "phone")));
        Assert.Equal(before, File.ReadAllBytes(pdf));
    }

    [Fact]
    public void SetSealListDataGivesTheSealsSigningUses()
    {
        // A CertType other than 1 (USB key) and 2 (mobile) asks the server for no seal list: the host's list is the one used.
        string pdf = Host.Pdf((595, 842, 0, "host list"));
        var request = new { data = new[] { Sign.At(1, 200, 300) } };
        var shown = new List<string>();
        // Without a host list, the CertType "3" signing fails with ErrCode -1 and a message box
        // whose text lands in shown.
        Assert.Equal(-1, (int)JObject.Parse(Sign.Usb(com, pdf, request, "3", shown))["ErrCode"]);
        Assert.Contains("根据传入的印章id无法获取到印章", shown);
        // The list given here is still in effect for the next call on com, which now finds
        // usbkey-1 in it.
        com.SetSealListData(Sign.SealList("usbkey-1"));
        Assert.Equal(0, (int)JObject.Parse(Sign.Usb(com, pdf, request, "3"))["ErrCode"]);
        Assert.Equal(0, (int)Sign.Verify(com, pdf)[0]["verifyCode"]);
    }

    [Fact]
    public void GetSignQrByHisAndInsertSignatureStayEmpty()
    {
        Assert.Equal("", com.GetSignQrByHis());
        Assert.Equal("", com.InsertSignature("{}"));
    }

    [Fact]
    public void RemoveSignatureLeavesNoSignatureAndNoneBroken()
    {
        // RemoveSignature takes away seal annotations whose title (the seal id) has 32 characters: the host's list gives such a seal.
        string pdf = Host.Pdf((595, 842, 0, "remove"));
        // The first signing uses the server's list (CertType "1"). The second, with CertType "3",
        // uses the host list set just before it.
        Sign.Usb(com, pdf, new { data = new[] { Sign.At(1, 200, 300) } });
        com.SetSealListData(Sign.SealList("usbkey-1", new string('a', 32)));
        Sign.Usb(com, pdf, new { data = new[] { Sign.At(1, 100, 100, id: new string('a', 32)), Sign.At(1, 300, 500) } }, "3");
        // Three seals sit on page 1 (usbkey-1 twice and the 32-character one), yet two signatures
        // and one Stamp are expected. That Stamp is the seal RemoveSignature must take away.
        Assert.Equal(2, com.GetPdfSignatureCount(pdf, ""));
        Assert.Single(Sign.Stamps(pdf, 1));
        // On success RemoveSignature returns the path it was given; afterwards neither signatures
        // nor Stamps remain.
        Assert.Equal(pdf, new HxPdfSign().RemoveSignature(pdf));
        Assert.Equal(0, com.GetPdfSignatureCount(pdf, ""));
        Assert.Equal("#没有发现签章", Sign.Dismissing(() => com.VerifySignature(pdf, "")));
        Assert.Empty(Sign.Stamps(pdf, 1));
        // A file it can't read: an error, not the file name.
        string notPdf = Host.NotPdf();
        Assert.StartsWith("#", new HxPdfSign().RemoveSignature(notPdf));
    }

    [Fact]
    public void GetSinQrBySnAsksTheSealServerOfTheLastSigning()
    {
        var hps = new HxPdfSign();
        // HxPdfSign is used directly here, with its own SetCertbase64, not through ComTest.
        hps.SetCertbase64(Sign.Cert("usbkey"), "skf", 1);
        string pdf = Host.Pdf((595, 842, 0, "qr"));
        Assert.Equal(0, (int)JObject.Parse(hps.GetHashdata(Sign.Request(pdf, "1", new { data = new[] { Sign.At(1, 200, 300) } })))["ErrCode"]);
        // The only server address this test gives is Serverurl in the GetHashdata request above.
        JObject qr = JObject.Parse(hps.GetSinQrBySn("sign"));
        Assert.Equal("success", (string)qr["rslt"]);
        Assert.False(string.IsNullOrEmpty((string)qr["uuid"]));
        // Decoding picdata as an image checks that it is a real picture, not just non-empty
        // Base64.
        using (var img = System.Drawing.Image.FromStream(new MemoryStream(Convert.FromBase64String((string)qr["picdata"]))))
            Assert.True(img.Width > 0);
    }
}

// What the tests of signing share: the request a page sends, the phone's SM2 signature, and reading the results.
static class Sign
{
    /// <summary>
    /// Base64 of a DER certificate from the run folder, named without its .der extension.
    /// </summary>
    public static string Cert(string name) => Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Host.Run, name + ".der")));

    public static object At(int page, float x, float y, int width = 120, string id = "usbkey-1", int pageWidth = 595)
        => new { Page = page, X = x, Y = y, SealWidth = width, PageWidth = pageWidth, Sealid = id, Sealtype = "1" };

    public static string Request(string pdf, string certType, object position) => JsonConvert.SerializeObject(new
    {
        Appid = "YOUR_APP_ID", Secret = "YOUR_APP_SECRET", Filepath = pdf, Serverurl = Host.Server, Timeappid = "YOUR_TSA_APP_ID",
        Timesecert = "YOUR_TSA_SECRET", Timesvrurl = Host.Server, CertType = certType, position
    });

    // Signs with the USB key (its certificate set as a page does), dismissing and collecting any message box.
    public static string Usb(ComTest com, string pdf, object position, string certType = "1", List<string> shown = null, string cert = null)
    {
        // "skf" and 1 set the USB key, where MobileStart passes "" and 2 for the phone. A failed
        // SetCertBase64 stops the test here.
        Assert.Equal(0, com.SetCertBase64(cert ?? Cert("usbkey"), "skf", 1));
        return Dismissing(() => com.GetSignQr(Request(pdf, certType, position)), shown);
    }

    // GetSignQr with the phone's certificate: the data the phone must sign.
    public static byte[] MobileStart(ComTest com, string pdf)
    {
        com.SetCertBase64(Cert("phone"), "", 2);
        // Places the phone's first seal, phone-1, on page 1. On success RetValue holds the Base64
        // of the bytes the phone must sign.
        JObject r = JObject.Parse(Dismissing(() => com.GetSignQr(Request(pdf, "2", new { data = new[] { At(1, 200, 300, id: "phone-1") } }))));
        Assert.Equal(0, (int)r["ErrCode"]);
        return Convert.FromBase64String((string)r["RetValue"]);
    }

    public static JArray Verify(ComTest com, string pdf)
    {
        string v = Dismissing(() => com.VerifySignature(pdf, ""));
        // A result is JSON starting with "{". Anything else, such as a "#" error text, fails the
        // test with that text as the message.
        Assert.True(v.StartsWith("{"), v);
        return (JArray)JObject.Parse(v)["VerList"];
    }

    // The library shows message boxes on its error paths: a timer on the calling thread closes them and keeps their text.
    public static T Dismissing<T>(Func<T> call, List<string> shown = null)
    {
        // A Windows Forms timer, so Tick runs on this thread. It can fire while call is blocked
        // because a modal message box pumps this thread's messages.
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            // ToList copies the matching forms first, since closing a form changes
            // Application.OpenForms while it is being enumerated.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                // The text is read from the private msgbox_text field by reflection; if there is
                // no such field, null is added.
                shown?.Add((string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(f));
                f.Close();
            }
        };
        timer.Start();
        // finally disposes the timer on return or exception, so no tick outlives the call.
        try { return call(); } finally { timer.Dispose(); }
    }

    // SM2 signature (r||s) of data with the key file's private key, e = SM3(Z || data) as the phone makes it.
    public static byte[] Sm2(string key, byte[] data)
    {
        // Strips the PEM armour lines and all whitespace, leaving the Base64 of a PKCS#8
        // PrivateKeyInfo that holds the EC private key d.
        string pem = Regex.Replace(File.ReadAllText(Path.Combine(Host.Run, key + ".key")), "-----[^-]+-----|\\s", "");
        BigInteger d = ECPrivateKeyStructure.GetInstance(PrivateKeyInfo.GetInstance(Convert.FromBase64String(pem)).ParsePrivateKey()).GetKey();
        var sm2 = HxSM2Sharp.SM2.Instance;
        // Z is computed from the public point d·G, so the key file alone is enough.
        BigInteger e = new BigInteger(1, sm2.SM3ForSign(sm2.ecc_point_g.Multiply(d), data)), r, s;
        do
        {
            // 256 random bits mod (n−1) lie in 0..n−2; adding one gives k in 1..n−1.
            BigInteger k = new BigInteger(256, new SecureRandom()).Mod(sm2.ecc_n.Subtract(BigInteger.One)).Add(BigInteger.One);
            // SM2 signing: r = (e + x1) mod n, with x1 the x coordinate of k·G, then s =
            // (1+d)⁻¹·(k − r·d) mod n. The loop draws a new k whenever r or s is zero.
            r = e.Add(sm2.ecc_point_g.Multiply(k).Normalize().AffineXCoord.ToBigInteger()).Mod(sm2.ecc_n);
            s = d.Add(BigInteger.One).ModInverse(sm2.ecc_n).Multiply(k.Subtract(r.Multiply(d))).Mod(sm2.ecc_n);
        } while (r.SignValue == 0 || s.SignValue == 0);
        // r and s are each left-padded to 32 big-endian bytes, so the result is always 64 bytes;
        // an r of 31 bytes gets one leading zero.
        return Arrays.Concatenate(BigIntegers.AsUnsignedByteArray(32, r), BigIntegers.AsUnsignedByteArray(32, s));
    }

    /// <summary>
    /// The raw bit-string bytes of the certificate's SubjectPublicKeyInfo, that is the encoded EC
    /// point, as hex.
    /// </summary>
    public static string PublicKeyHex(string cert) => Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(new Org.BouncyCastle.X509.X509CertificateParser()
        .ReadCertificate(File.ReadAllBytes(Path.Combine(Host.Run, cert + ".der"))).CertificateStructure.SubjectPublicKeyInfo.PublicKeyData.GetBytes());

    // The host's own seal list: the seal id with a red square as its image.
    public static string SealList(params string[] ids)
    {
        using (var bmp = new System.Drawing.Bitmap(100, 100))
        using (var ms = new MemoryStream())
        {
            using (var g = System.Drawing.Graphics.FromImage(bmp)) g.Clear(System.Drawing.Color.Red);
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            // The Select is lazy, but it runs inside SerializeObject while ms is still open.
            return JsonConvert.SerializeObject(new { data = ids.Select(id => new { sealid = id, sealname = "host seal", sealType = "1", picdata = Convert.ToBase64String(ms.ToArray()), width = 100, height = 100 }) });
        }
    }

    // The seal (Stamp) annotations of a page: title and rectangle.
    public static List<(string title, float[] rect)> Stamps(string pdf, int page) => Annots(pdf, page, PdfName.STAMP);

    // The rectangles of a page's signature fields.
    public static List<float[]> Widgets(string pdf, int page) => Annots(pdf, page, new PdfName("Widget")).Select(a => a.rect).ToList();

    static List<(string title, float[] rect)> Annots(string pdf, int page, PdfName subtype)
    {
        var reader = new PdfReader(pdf);
        var annots = reader.GetPageN(page).GetAsArray(PdfName.ANNOTS);
        // Entries of /Annots may be indirect references, so each is resolved first. A page with no
        // /Annots yields an empty list.
        var list = (annots == null ? new List<PdfObject>() : annots.ArrayList.ToList()).Select(o => (PdfDictionary)PdfReader.GetPdfObject(o))
            .Where(a => subtype.Equals(a.GetAsName(PdfName.SUBTYPE)))
            .Select(a => (a.GetAsString(PdfName.T)?.ToString(), a.GetAsArray(new PdfName("Rect")).ArrayList.Select(n => float.Parse(n.ToString(), CultureInfo.InvariantCulture)).ToArray()))
            .ToList();
        // ToList above forces the lazy query before the reader is closed.
        reader.Close();
        return list;
    }

    public static int SealLogs(string sealId)
    {
        // UploadString sends a POST with an empty body. The count covers every kept entry with
        // that sealId, "seal" logs and "localSign" records alike.
        using (var wc = new WebClient())
            return JObject.Parse(wc.UploadString(Host.Server + "/standin/seallog", ""))["logs"].Count(l => (string)l["sealId"] == sealId);
    }
}

/*
 * xUnit tests that push the signing component through its refusal paths, rotation handling, seal
 * layouts, verification, message loading and the mobile and batch signing routes. Each test builds
 * its own small PDF with Host.Pdf, signs or queries it through ComTest or HxPdfSign, and then
 * checks the returned JSON and the stamps, widgets or verification results in the file. All tests
 * sit in the "signing" collection and run one after another. Sm2Cert and RsaCert build base64 DER
 * certificates that CertificateIsRefused drops into the Host.Run folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Testlib;
using TorsaLio;
using Xunit;

// The rules, branches and error paths that signing, verifying and placing seals rest on.
[Collection("signing")]
public class SigningRulesTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own ComTest.
    /// </summary>
    readonly ComTest com = new ComTest();

    /// <summary>
    /// Host.Init has an empty body, but calling it makes Host's static constructor run first. That
    /// registers the SM2 OIDs and puts the watermark font in place before any signing starts.
    /// </summary>
    public SigningRulesTests() { Host.Init(); }

    [Fact]
    public void BadJsonIsRefused()
    {
        string pdf = Host.Pdf((595, 842, 0, "json"));
        // The JSON is cut off after "position":, so parsing the parameters fails before any
        // signing begins.
        JObject r = JObject.Parse(com.GetSignQr("{\"Filepath\":\"" + pdf + "\",\"position\":"));
        Assert.Equal(-1, (int)r["ErrCode"]);
        Assert.Equal("签章失败，传入参数有误", (string)r["ErrValue"]);
    }

    // Each position is refused with its own message (a message box or the result's ErrValue) and the file stays unsigned.
    [Theory]
    [InlineData("{data:[{Page:1,X:700,Y:300,SealWidth:120,PageWidth:595,Sealid:'usbkey-1'}]}", "坐标有误，请刷新页面重新签章")]
    [InlineData("{data:[{Page:1,X:100,Y:800,SealWidth:120,PageWidth:595,Sealid:'usbkey-1'},{Page:1,X:200,Y:300,SealWidth:120,PageWidth:595,Sealid:'usbkey-1'}]}", "坐标有误，请刷新页面重新签章")]
    [InlineData("{data:[{Page:1,X:200,Y:800,SealWidth:120,PageWidth:595,Sealid:'usbkey-1'}]}", "坐标数据有误,请刷新页面后重试")]
    [InlineData("{data:[{Page:1,X:200,Y:300,SealWidth:120,PageWidth:595,Sealid:'usbkey-1'}],continuousPage:[{StartPage:1,EndPage:1,X:-5,Y:300,SealWidth:120,PageWidth:595,Sealid:'usbkey-1'}]}", "页面签章:坐标数据有误,请刷新页面后重试")]
    [InlineData("{data:[{Page:1,X:200,Y:300,SealWidth:49,PageWidth:595,Sealid:'usbkey-1'}]}", "印章大小应该在50-600之间，请重新设置后继续保存签章")]
    [InlineData("{data:[{Page:1,X:200,Y:300,SealWidth:601,PageWidth:595,Sealid:'usbkey-1'}]}", "印章大小应该在50-600之间，请重新设置后继续保存签章")]
    [InlineData("{data:[{Page:1,X:200,Y:300,SealWidth:120,PageWidth:595,Sealid:'nosuch-1'}]}", "根据传入的印章id无法获取到印章")]
    public void PositionIsRefused(string position, string message)
    {
        string pdf = Host.Pdf((595, 842, 0, "refused"));
        // The original bytes are kept so the last check can show that nothing at all was appended
        // to the file, not even an empty revision.
        byte[] before = File.ReadAllBytes(pdf);
        var shown = new List<string>();
        JObject r = JObject.Parse(Sign.Usb(com, pdf, JObject.Parse(position), "1", shown));
        Assert.Equal(-1, (int)r["ErrCode"]);
        // Some refusals appear only in a shown message box and others only in ErrValue, so the
        // expected text is searched for in both.
        Assert.Contains(message, shown.Append((string)r["ErrValue"]));
        Assert.Equal(before, File.ReadAllBytes(pdf));
    }

    // A certificate put in the stand-in's folder gets seals "<file>-1" and "<file>-2", so the USB-key signing reaches its checks.
    [Theory]
    [InlineData("expired", 24, "证书已过期,请延期之后再操作")]
    [InlineData("not yet valid", 24, "证书已过期,请延期之后再操作")]
    [InlineData("RSA", -1, "不支持的证书类型")]
    public void CertificateIsRefused(string kind, int code, string message)
    {
        string pdf = Host.Pdf((595, 842, 0, "certificate"));
        // A fresh name keeps the certificate file and its seals from clashing with other runs. The
        // finally block removes the file so that later tests cannot pick up its seals.
        string name = "test" + Guid.NewGuid().ToString("N"), file = Path.Combine(Host.Run, name + ".der");
        // Sm2Cert(-2) is valid from two years ago until one year ago, so it has expired.
        // Sm2Cert(1) only starts a year from now. Both cases expect code 24 and the same message.
        string cert = kind == "RSA" ? RsaCert() : Sm2Cert(kind == "expired" ? -2 : 1);
        File.WriteAllBytes(file, Convert.FromBase64String(cert));
        try
        {
            // The seal id name + "-1" selects a seal of the certificate just written, so the
            // signing reaches the certificate checks.
            JObject r = JObject.Parse(Sign.Usb(com, pdf, new { data = new[] { Sign.At(1, 200, 300, id: name + "-1") } }, "1", null, cert));
            Assert.Equal(code, (int)r["ErrCode"]);
            Assert.Equal(message, (string)r["ErrValue"]);
            Assert.Equal(0, com.GetPdfSignatureCount(pdf, ""));
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void PageSizesFollowRotation()
    {
        string pdf = Host.Pdf((595, 842, 0, "a"), (595, 842, 90, "b"), (595, 842, 180, "c"), (595, 842, 270, "d"));
        var pages = JObject.Parse(com.GetAllPageWidth(pdf))["pageWidth"];
        // Pages rotated by 90 and 270 report width and height swapped, so a 595x842 page shows as
        // 842x595.
        Assert.Equal(new[] { "595x842", "842x595", "595x842", "842x595" }, pages.Select(p => p["iPageSize"] + "x" + p["iPageHeight"]));
    }

    // "KEY" is drawn at (100, 500) of a 595x842 page; the position is given as the rotated page shows it.
    [Theory]
    [InlineData(0, 100, 500, 595, 842)]
    [InlineData(90, 500, 495, 842, 595)]
    [InlineData(180, 495, 342, 595, 842)]
    [InlineData(270, 342, 100, 842, 595)]
    public void KeywordPositionFollowsRotation(int rotation, float x, float y, float width, float height)
    {
        string pdf = Host.Pdf((595, 842, rotation, "KEY"));
        // Single() requires that the keyword is found exactly once.
        JToken p = JObject.Parse(com.GetPositionByKeyWord(JsonConvert.SerializeObject(new { filepath = pdf, keyWord = "KEY" })))["position"].Single();
        // Example for rotation 90: text at (100, 500) on the unrotated page shows at x = 500 and y
        // = 595 - 100 = 495. For rotation 180 it shows at (595 - 100, 842 - 500) = (495, 342). A
        // tolerance of 3 points allows for where in the glyph box the position is measured.
        Assert.InRange((float)p["x"], x - 3, x + 3);
        Assert.InRange((float)p["y"], y - 3, y + 3);
        Assert.Equal(width, (float)p["pageWidth"]);
        Assert.Equal(height, (float)p["iPageHeight"]);
    }

    // A page seal on page 1 and the signature on page 2, both pages rotated alike: positions are scaled by the displayed width,
    // checked against the displayed page (a rotated 595x842 page is 842x595) and turned into the page's own space.
    [Theory]
    [InlineData(0, 595, 400, 600, new[] { 400f, 600, 520, 720 })]
    [InlineData(0, 1190, 400, 600, new[] { 200f, 300, 320, 420 })]
    [InlineData(90, 842, 400, 300, new[] { 295f, 400, 175, 520 })]
    [InlineData(90, 842, 400, 500, null)]
    public void SealRectanglesFollowRotation(int rotation, int pageWidth, float x, float y, float[] rect)
    {
        string pdf = Host.Pdf((595, 842, rotation, "one"), (595, 842, rotation, "two"));
        // Example: with pageWidth 1190, scaling by 595/1190 turns (400, 600) into (200, 300), and
        // the seal spans 120 from there. At rotation 90, (400, 300) maps to x = 595 - 300 = 295
        // and y = 400, giving corners 295-120 and 400+120. At (400, 500) the seal would reach 620
        // on a displayed height of 595, so it is refused.
        JObject r = JObject.Parse(Sign.Usb(com, pdf, new { data = new[] { Sign.At(1, x, y, pageWidth: pageWidth), Sign.At(2, x, y, pageWidth: pageWidth) } }));
        Assert.Equal(rect == null ? -1 : 0, (int)r["ErrCode"]);
        if (rect == null) return;
        // Page 1 carries the seal as a stamp and page 2 carries it as the signature widget. Both
        // are expected to have the same rectangle.
        Assert.Equal(rect, Sign.Stamps(pdf, 1).Single().rect);
        Assert.Equal(rect, Sign.Widgets(pdf, 2).Single());
    }

    // The riding seal is cut into Blocksize strips over the pages, the last Lastsize pages into Lastsize strips, at the right edge.
    [Theory]
    [InlineData(4, 1, 2, 2, new[] { 60f, 60, 60, 60 })]
    [InlineData(5, 1, 2, 3, new[] { 60f, 60, 40, 40, 40 })]
    [InlineData(6, 2, 2, 1, new[] { 0f, 60, 60, 60, 60, 120 })]
    public void RidingSealSplitsOverThePages(int pages, int first, int blocksize, int lastsize, float[] widths)
    {
        string pdf = Host.Pdf(Enumerable.Range(1, pages).Select(i => (595, 842, 0, "page " + i)).ToArray());
        JObject r = JObject.Parse(Sign.Usb(com, pdf, new
        {
            data = new[] { Sign.At(1, 100, 100) },
            qfdata = new[] { new { Pagebegin = first, Pageend = pages, Blocksize = blocksize, Lastsize = lastsize, SealWidth = 120, Y = 300, Sealid = "usbkey-2" } }
        }));
        // Example: with 5 pages, Blocksize 2 and Lastsize 3, pages 1-2 get strips 120/2 = 60 wide
        // and pages 3-5 get strips 120/3 = 40 wide. With Pagebegin 2 over 6 pages, page 1 gets
        // nothing (its 0 entry is never read) and the last page gets the whole 120.
        Assert.Equal(0, (int)r["ErrCode"]);
        for (int p = 1; p <= pages; p++)
            if (p < first) Assert.Empty(Sign.Stamps(pdf, p));
            else Assert.Equal(new[] { 595 - widths[p - 1], 300, 595, 420 }, Sign.Stamps(pdf, p).Single().rect);
        // The strips must not break the signature over the document.
        Assert.Equal(0, (int)Sign.Verify(com, pdf)[0]["verifyCode"]);
    }

    [Fact]
    public void ContinuousPageSealStampsEveryPageAndSignsTheLast()
    {
        string pdf = Host.Pdf((595, 842, 0, "1"), (595, 842, 0, "2"), (595, 842, 0, "3"));
        JObject r = JObject.Parse(Sign.Usb(com, pdf, new
        {
            continuousPage = new[] { new { StartPage = 1, EndPage = 3, X = 300, Y = 600, SealWidth = 100, PageWidth = 595, Sealid = "usbkey-2", Sealtype = "3" } }
        }));
        Assert.Equal(0, (int)r["ErrCode"]);
        // The 100-wide seal at (300, 600) lands as a stamp on pages 1 and 2 only. Page 3 carries
        // the same rectangle as the signature widget.
        Assert.All(new[] { 1, 2 }, p => Assert.Equal(new[] { 300f, 600, 400, 700 }, Sign.Stamps(pdf, p).Single().rect));
        Assert.Empty(Sign.Stamps(pdf, 3));
        Assert.Equal(new[] { 300f, 600, 400, 700 }, Sign.Widgets(pdf, 3).Single());
        Assert.Equal(0, (int)Sign.Verify(com, pdf).Single()["verifyCode"]);
    }

    [Fact]
    public void ChangedDocumentFailsVerification()
    {
        // Signed twice: a change to the first revision breaks both signatures.
        string pdf = Host.Pdf((595, 842, 0, "original"));
        Sign.Usb(com, pdf, new { data = new[] { Sign.At(1, 200, 300) } });
        Sign.Usb(com, pdf, new { data = new[] { Sign.At(1, 300, 500) } });
        // ISO-8859-1 maps each byte to one char and back, so the rewrite changes only the text.
        // "(original)" and "(tampered)" are both 10 characters long, so every xref offset stays
        // valid.
        string text = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(pdf));
        // This makes sure the page text is stored uncompressed, so that Replace really changes the
        // signed bytes.
        Assert.Contains("(original)", text);
        File.WriteAllBytes(pdf, Encoding.GetEncoding("ISO-8859-1").GetBytes(text.Replace("(original)", "(tampered)")));
        // The text lies in the first revision, which both signatures cover, so both must report
        // -1.
        Assert.Equal(new[] { -1, -1 }, Sign.Verify(com, pdf).Select(v => (int)v["verifyCode"]));
        Assert.False(new HxPdfSign().VerifyLastSign(new iTextSharp.text.pdf.PdfReader(pdf)));
    }

    // The seal server's messages load what their own JSON holds.
    [Fact]
    public void SealServerMessagesLoadTheirJson()
    {
        var pos = new SealServer.position();
        // The inputs use unquoted names and single quotes, and the messages are expected to accept
        // that.
        Assert.Equal(0, pos.FromJsonString("{data:[{Page:2,Sealid:'s1'}],qfdata:[{Pagebegin:3}],continuousPage:[{StartPage:4}]}"));
        Assert.Equal((2, "s1", 3, 4), (pos.data.Single().Page, pos.data[0].Sealid, pos.qfdata.Single().Pagebegin, pos.continuousPage.Single().StartPage));
        var data = new SealServer.data();
        data.FromJsonString("{Page:2,X:10.5,Sealid:'s1'}");
        Assert.Equal((2, 10.5f, "s1"), (data.Page, data.X, data.Sealid));
        var cont = new SealServer.continuousPage();
        cont.FromJsonString("{StartPage:3,EndPage:5,X:10.5}");
        Assert.Equal((3, 5, 10.5f), (cont.StartPage, cont.EndPage, cont.X));
        var qf = new SealServer.qfdata();
        qf.FromJsonString("{Pagebegin:1,Sealid:'s2'}");
        Assert.Equal((1, "s2"), (qf.Pagebegin, qf.Sealid));
        var custom = new SealServer.Custom();
        custom.FromJsonString("{qrcodeid:'q',Seals:[{Sealname:'公章'}],qrinfo:{qrcodetype:'t'},certobject:{dognum:'d'}}");
        Assert.Equal(("q", "公章", "t", "d"), (custom.qrcodeid, custom.Seals.Single().Sealname, custom.qrinfo.qrcodetype, custom.certobject.dognum));
        var qr = new SealServer.Qrinfo();
        qr.FromJsonString("{certObject:{dognum:'d'},signatureobjects:[{oid:'o'}]}");
        Assert.Equal(("d", "o"), (qr.certObject.dognum, qr.signatureobjects.Single().oid));
        var verified = new SealServer.verifySesSignatureOut();
        verified.FromJsonString("{signatureName:'n',success:'true',message:'m'}");
        Assert.Equal(("n", "true", "m"), (verified.signatureName, verified.success, verified.message));
        // The serialized output must carry back the signatureName that was loaded.
        Assert.Contains("\"n\"", verified.ToJsonString());
    }

    [Fact]
    public void WrongSm2SignatureIsRefused()
    {
        string signed = Convert.ToBase64String(Sign.Sm2("phone", Encoding.UTF8.GetBytes("message")));
        // The signature is checked once against a different message and once against the wrong
        // public key. Each check alone must fail.
        Assert.False(com.VerifySM2SignedData(Sign.PublicKeyHex("phone"), "other message", signed));
        Assert.False(com.VerifySM2SignedData(Sign.PublicKeyHex("usbkey"), "message", signed));

        string pdf = Host.Pdf((595, 842, 0, "mobile"));
        byte[] toSign = Sign.MobileStart(com, pdf);
        // The data is signed with the USB key's key but handed over as the "phone" signer. The
        // mismatch must return 31 and leave the PDF without a signature.
        Assert.Equal(31, com.SetSignedData(Convert.ToBase64String(Sign.Sm2("usbkey", toSign)), Path.GetFileName(pdf), "", "phone"));
        Assert.Equal(0, com.GetPdfSignatureCount(pdf, ""));
    }

    // The batch path: a cancelled file is not signed; a mobile file keeps what SetSignedDataQuaraRel needs to finish it later.
    [Fact]
    public void GetHashdataCancelsOrKeepsTheMobileSigning()
    {
        var hps = new HxPdfSign();
        hps.SetCertbase64(Sign.Cert("phone"), "", 2);
        string pdf = Host.Pdf((595, 842, 0, "batch"));
        string request = Sign.Request(pdf, "2", new { data = new[] { Sign.At(1, 200, 300, id: "phone-1") } });
        // Passing true takes the cancel branch: code -1 with the cancellation message, and the
        // file is left unsigned.
        JObject cancelled = JObject.Parse(hps.GetHashdata(request, true));
        Assert.Equal(-1, (int)cancelled["ErrCode"]);
        Assert.Equal("签章已取消", (string)cancelled["ErrValue"]);

        Result kept = Result.FromJsonString(Sign.Dismissing(() => hps.GetHashdata(request, false)));
        Assert.Equal(0, kept.ErrCode);
        // Until SetSignedDataQuaraRel is called, only the data to sign exists; nothing has been
        // written into the PDF.
        Assert.Equal(0, hps.GetPdfSignatureCount(pdf, ""));
        // RetValue is the base64 data to be signed. The phone key signs it outside the component,
        // as a mobile device would.
        byte[] sig = Sign.Sm2("phone", Convert.FromBase64String(kept.RetValue));
        var cert = new X509Certificate2(File.ReadAllBytes(Path.Combine(Host.Run, "phone.der")));
        // Every value returned by GetHashdata (temp file, uuid, time, data and size) is passed
        // back with the same request, so the component can finish the signature it started.
        Assert.Equal(0, hps.SetSignedDataQuaraRel(Convert.ToBase64String(sig), kept.StrOsFile, pdf, kept.StrUuid, kept.DateTime, kept.RetValue, kept.ISize,
            request, null, 0, null, null, null, cert, false));
        Assert.Equal(0, (int)Sign.Verify(com, pdf).Single()["verifyCode"]);
    }

    // An SM2 certificate for the USB key's key, issued by the CA, valid from years to years+1 from now.
    static string Sm2Cert(int years)
    {
        var parser = new X509CertificateParser();
        X509Certificate usb = parser.ReadCertificate(File.ReadAllBytes(Path.Combine(Host.Run, "usbkey.der")));
        X509Certificate ca = parser.ReadCertificate(File.ReadAllBytes(Path.Combine(Host.Run, "ca.pem")));
        // 1.2.156.10197.1.501 is the standard identifier for SM2 signatures with SM3, the
        // algorithm the CA signature below uses.
        var alg = new AlgorithmIdentifier(new DerObjectIdentifier("1.2.156.10197.1.501"));
        var tbs = new V3TbsCertificateGenerator();
        // Serials come from the clock, so certificates made in different tests differ.
        tbs.SetSerialNumber(new DerInteger(BigInteger.ValueOf(DateTime.Now.Ticks)));
        tbs.SetIssuer(ca.SubjectDN);
        tbs.SetSubject(usb.SubjectDN);
        tbs.SetStartDate(new Time(DateTime.UtcNow.AddYears(years)));
        tbs.SetEndDate(new Time(DateTime.UtcNow.AddYears(years + 1)));
        // The certificate reuses the USB key's public key, so the USB key's private key still
        // matches it.
        tbs.SetSubjectPublicKeyInfo(usb.CertificateStructure.SubjectPublicKeyInfo);
        tbs.SetSignature(alg);
        TbsCertificateStructure t = tbs.GenerateTbsCertificate();
        // Sign.Sm2 returns r and s as two 32-byte big-endian halves, which the next line wraps as
        // a DER SEQUENCE of two positive INTEGERs.
        byte[] rs = Sign.Sm2("ca", t.GetDerEncoded());
        var sig = new DerSequence(new DerInteger(new BigInteger(1, rs, 0, 32)), new DerInteger(new BigInteger(1, rs, 32, 32)));
        return Convert.ToBase64String(new X509CertificateStructure(t, alg, new DerBitString(sig.GetDerEncoded())).GetDerEncoded());
    }

    static string RsaCert()
    {
        // A 1024-bit self-signed RSA certificate, valid from yesterday for one year. Its dates are
        // valid, so only its key type can cause the refusal.
        IAsymmetricCipherKeyPairGenerator kpg = GeneratorUtilities.GetKeyPairGenerator("RSA");
        kpg.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
        AsymmetricCipherKeyPair kp = kpg.GenerateKeyPair();
        var g = new X509V3CertificateGenerator();
        var name = new X509Name("CN=RSA signer,O=测试单位");
        g.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
        g.SetIssuerDN(name);
        g.SetSubjectDN(name);
        g.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        g.SetNotAfter(DateTime.UtcNow.AddYears(1));
        g.SetPublicKey(kp.Public);
        return Convert.ToBase64String(g.Generate(new Asn1SignatureFactory("SHA256WITHRSA", kp.Private)).GetEncoded());
    }
}

/*
 * Checks the cryptographic pieces end to end, using key, certificate and PEM files from the
 * Host.Run folder and a server at Host.Server. SM2 encryption is tested in the raw C1||C2||C3 hex
 * form and in the ASN.1 form, with round trips and against the openssl command line using the same
 * key. Each SES ASN.1 structure is encoded, parsed back and encoded again. The other tests cover
 * the JSON form of SESPropertyInfo, the HxSMTSAClient time-stamp calls, and TimeStampInfo over a
 * response fetched from the server's /tsa endpoint. The ASN.1 theory draws its inputs from one
 * shared table of builders, keyed by the names the theory passes in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using HxSignSeal;
using HxSM2Sharp;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Encoders;
using PdfSigner;
using TorsaLio;
using Xunit;

// SM2 encryption, the SES ASN.1 classes, SESPropertyInfo, the TSA client and TimeStampInfo.
public class CryptoJobsTests
{
    /// <summary>
    /// xUnit creates an instance for each test, so Host.Init runs before each test reads Host.Run
    /// or Host.Server.
    /// </summary>
    public CryptoJobsTests() { Host.Init(); }

    /// <summary>
    /// Every fixture file is looked up in the folder Host.Run names.
    /// </summary>
    static string Run(string file) => Path.Combine(Host.Run, file);

    static string PrivHex()
    {
        // Removes the PEM armour lines and all whitespace, which leaves the base64 of a PKCS#8
        // PrivateKeyInfo.
        string b64 = Regex.Replace(File.ReadAllText(Run("usbkey.key")), "-----[^-]+-----|\\s", "");
        var pki = PrivateKeyInfo.GetInstance(Asn1Object.FromByteArray(Convert.FromBase64String(b64)));
        // The PKCS#8 wrapper holds an SEC1 ECPrivateKey, and its scalar comes back as hex with no
        // leading zeros, the form SM2CipherHelper's decrypt calls take here.
        return ECPrivateKeyStructure.GetInstance(pki.ParsePrivateKey()).GetKey().ToString(16);
    }

    /// <summary>
    /// The public key is the encoded EC point from the certificate's SubjectPublicKeyInfo BIT
    /// STRING, as hex, the form the encrypt calls take.
    /// </summary>
    static string PubHex() => Hex.ToHexString(X509CertificateStructure.GetInstance(
        Asn1Object.FromByteArray(File.ReadAllBytes(Run("usbkey.der")))).SubjectPublicKeyInfo.PublicKeyData.GetBytes());

    // OpenSSL's SM2 with the same key: an independent implementation of the ASN.1 form.
    static byte[] OpenSsl(string op, byte[] input)
    {
        // Each call works in a fresh temporary folder, so the fixed names in and out cannot clash
        // with another call.
        string dir = Path.Combine(Path.GetTempPath(), "hxsm2" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, "in"), input);
        // pkeyutl reads in and writes out relative to WorkingDirectory. Only standard error is
        // redirected, and it is read to the end before WaitForExit so a full pipe cannot stall the
        // process.
        var p = Process.Start(new ProcessStartInfo("openssl", "pkeyutl " + op + " -inkey " + Run("usbkey.key") + " -in in -out out")
            { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true });
        string err = p.StandardError.ReadToEnd();
        p.WaitForExit();
        // A non-zero exit fails the test and shows openssl's own error text.
        Assert.True(p.ExitCode == 0, "openssl " + op + ": " + err);
        return File.ReadAllBytes(Path.Combine(dir, "out"));
    }

    [Fact]
    public void SM2CipherHelper_RoundTripsBothFormsAndAgreesWithOpenSsl()
    {
        // The text is longer than 32 bytes, so the key stream needs more than one KDF block, and
        // it mixes multi-byte UTF-8 with ASCII.
        byte[] plain = Encoding.UTF8.GetBytes("电子签章 SM2 加密测试: more than one 32-byte KDF block of text.");
        string pub = PubHex(), priv = PrivHex();

        string hex = SM2CipherHelper.Encrypt(pub, plain);
        // The hex is C1 (a 65-byte uncompressed point), then C2 (as long as the plaintext), then
        // C3 (a 32-byte digest), at two digits per byte, so the length is (65 + n + 32) * 2 for an
        // n-byte text.
        Assert.Equal((65 + plain.Length + 32) * 2, hex.Length);
        // The plaintext's own hex must not appear anywhere, which shows the body really is masked.
        Assert.DoesNotContain(Hex.ToHexString(plain), hex);
        Assert.Equal(plain, SM2CipherHelper.Decrypt(priv, hex));
        // C1 || C2 || C3 as OpenSSL's SEQUENCE {x, y, C3, C2}: OpenSSL checks C3, so order and hash must be right.
        byte[] c = Hex.Decode(hex), c2 = c.Skip(65).Take(plain.Length).ToArray();
        // Rebuilds the DER form from the raw bytes. x and y are bytes 1..32 and 33..64 of C1, read
        // as unsigned integers, because byte 0 is the point's format prefix.
        var der = new DerSequence(new DerInteger(new Org.BouncyCastle.Math.BigInteger(1, c, 1, 32)), new DerInteger(new Org.BouncyCastle.Math.BigInteger(1, c, 33, 32)),
            new DerOctetString(c.Skip(65 + plain.Length).ToArray()), new DerOctetString(c2)).GetDerEncoded();
        Assert.Equal(plain, OpenSsl("-decrypt", der));

        // SMFormat_enc returns base64 of the ASN.1 form, as the decodes on the next lines rely on.
        string asn = SM2CipherHelper.SMFormat_enc(pub, plain);
        Assert.Equal(plain, SM2CipherHelper.SMFormat_dec(priv, asn));
        Assert.Equal(plain, OpenSsl("-decrypt", Convert.FromBase64String(asn)));
        // Tests the other direction: openssl encrypts with the key, and SMFormat_dec must read
        // openssl's DER.
        Assert.Equal(plain, SM2CipherHelper.SMFormat_dec(priv, Convert.ToBase64String(OpenSsl("-encrypt", plain))));

        // A ciphertext whose body changed on the way fails its C3 check in both forms.
        string changedHex = hex.Substring(0, 140) + (hex[140] == '0' ? '1' : '0') + hex.Substring(141);
        // Hex digit 140 is the first digit of byte 70, which lies in C2 just past the 65-byte C1.
        // Flipping it changes the body, so the C3 check must reject it.
        Assert.ThrowsAny<Exception>(() => SM2CipherHelper.Decrypt(priv, changedHex));
        // Parses the ASN.1 form, flips the low bit of the first ciphertext byte, and encodes it
        // again for the decrypt.
        var changed = new SM2Cipher(Seq(Convert.FromBase64String(asn)));
        changed.CipherText[0] ^= 1;
        Assert.ThrowsAny<Exception>(() => SM2CipherHelper.SMFormat_dec(priv, Convert.ToBase64String(changed.GetDerEncoded())));
    }

    /// <summary>
    /// Both helpers turn an encodable or its DER back into the DerSequence that every parsing
    /// constructor here takes. The cast throws if the outer element is not a SEQUENCE.
    /// </summary>
    static DerSequence Seq(Asn1Encodable a) => (DerSequence)Asn1Object.FromByteArray(a.GetDerEncoded());
    static DerSequence Seq(byte[] der) => (DerSequence)Asn1Object.FromByteArray(der);

    /// <summary>
    /// The certificate bytes that go into the seal, the signer info and several requests.
    /// </summary>
    static readonly byte[] Cert = File.ReadAllBytes(Path.Combine(Host.Run ?? "", "usbkey.der"));
    /// <summary>
    /// A fixed UTC instant, so that both encodings in a case carry identical times and can be
    /// compared byte for byte.
    /// </summary>
    static readonly DateTime Now = new DateTime(2026, 12, 18, 8, 30, 15, DateTimeKind.Utc);
    // An r||s signature whose s has its top bit set, and one whose r has a leading zero byte (a 31-byte integer, 1 in 256 signatures).
    static readonly byte[] RS = Enumerable.Range(0, 64).Select(i => (byte)(i == 0 ? 0x5a : i == 32 ? 0x9a : i * 7)).ToArray();
    /// <summary>
    /// The remaining bytes are i*7 truncated to a byte; byte 40, for example, is 280 &amp; 0xff =
    /// 24. In RS, byte 32 = 0x9a sets s's top bit, so its DER integer needs a 0x00 sign byte.
    /// </summary>
    static readonly byte[] RS0 = Enumerable.Range(0, 64).Select(i => (byte)(i == 0 ? 0 : i == 1 ? 0x7f : i * 7)).ToArray();
    /// <summary>
    /// The reference DER for RS: a SEQUENCE of two INTEGERs built directly with BouncyCastle.
    /// </summary>
    static byte[] DerRS() => new DerSequence(new DerInteger(new Org.BouncyCastle.Math.BigInteger(1, RS, 0, 32)),
                                             new DerInteger(new Org.BouncyCastle.Math.BigInteger(1, RS, 32, 32))).GetDerEncoded();

    /// <summary>
    /// A complete seal built from fixed values: header 4, one certificate, a validity window around
    /// Now, a small picture whose bytes begin with the PNG signature, one extension, and a
    /// signature over DerRS.
    /// </summary>
    static ESeal MakeESeal() => new ESeal(
        new ESealInfo(new ESHeader(4), "usbkey-1",
            new ESPropertyInfo(0, "测试单位公章", new List<byte[]> { Cert }, Now, Now.AddDays(-1), Now.AddYears(3)),
            new ESPictureInfo("png", new byte[] { 0x89, 0x50, 0x4e, 0x47, 1, 2, 3 }, 200, 180),
            new List<ExtData> { new ExtData("1.2.156.1", false, new byte[] { 5, 6 }) }),
        new HxSignSeal.SignInfo(Cert, "1.2.156.10197.1.501", DerRS()));

    /// <summary>
    /// A null tsa gives the plain-time variant and a byte array gives the time-stamp variant,
    /// matching the two TBSign cases.
    /// </summary>
    static TBSign MakeTBSign(byte[] tsa) => new TBSign(4, MakeESeal(), Now, tsa, new byte[32], "{\"ver\":\"1\"}", Cert, "1.2.156.10197.1.501");

    static CommonResponse Crps() => new CommonResponse(1, 0, "成功");

    // Each case: (what the class encodes, what it encodes again after parsing that back).
    static readonly Dictionary<string, Func<(byte[], byte[])>> Cases = new Dictionary<string, Func<(byte[], byte[])>>
    {
        // Every builder returns the first encoding and the re-encoding of its parse. The theory
        // compares them, so a field that is lost or encoded differently after parsing shows up as
        // a mismatch.
        ["ESeal"] = () => { var e = MakeESeal(); return (e.GetDerEncoded(), new ESeal(Seq(e)).GetDerEncoded()); },
        ["ESealInfo without extensions"] = () =>
        {
            var e = MakeESeal().EsealInfo;
            // Rebuilds the info as a four-element SEQUENCE (header, ID, property, picture), so the
            // parser meets the form that has no extension list.
            var four = new ESealInfo(Seq(new DerSequence(e.Header, new DerIA5String(e.EsID), e.Property, e.Picture)));
            byte[] d = four.GetDerEncoded();
            return (d, new ESealInfo(Seq(d)).GetDerEncoded());
        },
        ["TBSign with time"] = () => { var t = MakeTBSign(null); return (t.GetDerEncoded(), new TBSign(Seq(t)).GetDerEncoded()); },
        ["TBSign with time stamp"] = () => { var t = MakeTBSign(new byte[] { 1, 2, 3 }); return (t.GetDerEncoded(), new TBSign(Seq(t)).GetDerEncoded()); },
        ["SESignature"] = () =>
        {
            var s = new SESignature(MakeTBSign(null), DerRS());
            var back = new SESignature(Seq(s));
            // Besides the round trip, the signature inside must convert back to the same 64-byte
            // r||s.
            Assert.Equal(RS, back.SM2SignedData.ToSignData());
            return (s.GetDerEncoded(), back.GetDerEncoded());
        },
        ["SM2Signature"] = () =>
        {
            foreach (byte[] rs in new[] { RS, RS0 })
            {
                // Going from raw to DER and back must restore all 64 bytes, including RS0's
                // leading zero that its 31-byte integer drops.
                Assert.Equal(Hex.ToHexString(rs), Hex.ToHexString(new SM2Signature(new SM2Signature(rs, 1).GetDerEncoded(), 0).ToSignData()));
                // DER: each integer in its shortest form.
                Assert.Equal(new DerSequence(new DerInteger(new Org.BouncyCastle.Math.BigInteger(1, rs, 0, 32)), new DerInteger(new Org.BouncyCastle.Math.BigInteger(1, rs, 32, 32))).GetDerEncoded(),
                             new SM2Signature(rs, 1).GetDerEncoded());
            }
            // This case's own pair: RS0 compared with what the sequence parser gives back.
            return (RS0, new SM2Signature(Seq(new SM2Signature(RS0, 1))).ToSignData());
        },
        ["SM2Cipher"] = () =>
        {
            // RS's two halves serve as coordinates; only the round trip is tested, not whether
            // they form a point on the curve.
            var c = new SM2Cipher(RS.Take(32).ToArray(), RS.Skip(32).ToArray(), new byte[32], new byte[] { 9, 8, 7 });
            var back = new SM2Cipher(Seq(c));
            Assert.Equal(new byte[] { 9, 8, 7 }, back.CipherText);
            return (c.GetDerEncoded(), back.GetDerEncoded());
        },
        ["CommonResponse"] = () => (Crps().GetDerEncoded(), new CommonResponse(Seq(Crps())).GetDerEncoded()),
        ["SESealVerifyResponse"] = () =>
        {
            var r = new SESealVerifyResponse(new ESealVerifyInfo(0, Now), "1.2.156.10197.1.501", RS);
            return (r.GetDerEncoded(), new SESealVerifyResponse(Seq(r)).GetDerEncoded());
        },
        ["VerifyStrResponse"] = () => { var r = new VerifyStrResponse(Crps(), "auth", RS); return (r.GetDerEncoded(), new VerifyStrResponse(Seq(r)).GetDerEncoded()); },
        ["SERevokeSignatureResponse"] = () => { var r = new SERevokeSignatureResponse(Crps()); return (r.GetDerEncoded(), new SERevokeSignatureResponse(Seq(r)).GetDerEncoded()); },
        // The responses without a constructor from values: the server's DER, parsed and encoded again.
        ["SErrorLogStrResponse"] = () => { byte[] d = new DerSequence(Crps()).GetDerEncoded(); return (d, new SErrorLogStrResponse(Seq(d)).GetDerEncoded()); },
        ["SaveSignatureResponse"] = () => { byte[] d = new DerSequence(Crps(), new DerIA5String("sign-1")).GetDerEncoded(); return (d, new SaveSignatureResponse(Seq(d)).GetDerEncoded()); },
        ["GetSeSealResponse"] = () =>
        {
            // Builds the server's DER by hand: the common response, the seal wrapped in a further
            // SEQUENCE, an OID, RS as a BIT STRING, and an ID.
            byte[] d = new DerSequence(Crps(), new DerSequence(MakeESeal()), new DerObjectIdentifier("1.2.156.10197.1.501"),
                                       new DerBitString(RS), new DerIA5String("sign-1")).GetDerEncoded();
            return (d, new GetSeSealResponse(Seq(d)).GetDerEncoded());
        },
        // The requests have no parser of their own: the structures they carry parse back.
        ["SaveSignatureRequest"] = () =>
        {
            var s = new SESignature(MakeTBSign(null), DerRS());
            var r = Seq(new SaveSignatureRequest(1, "auth", RS, s));
            // Element 3 of the request's SEQUENCE is the signature it carries, so parsing that
            // element must reproduce the signature's encoding.
            return (s.GetDerEncoded(), new SESignature((DerSequence)r[3]).GetDerEncoded());
        },
        ["SESealVerifyRequest"] = () =>
        {
            var r = Seq(new SESealVerifyRequest(1, "1.2.156.10197.1.501", MakeESeal()));
            // Element 2 of the verify request is the seal.
            return (MakeESeal().GetDerEncoded(), new ESeal((DerSequence)r[2]).GetDerEncoded());
        },
        ["other requests"] = () =>
        {
            // Reads one field from each request by position and type: the IA5 auth string, the
            // UTF-8 sign string, the UTF-8 revoke ID and the certificate octets.
            var seqs = new[] { Seq(new GetSeSealRequest(1, Cert, "auth", RS, "1.2.156.10197.1.501")), Seq(new SESealErrorlogRequest(Cert, "sign", "错误", "mac")),
                               Seq(new SERevokeRevokeRequest("sign-1", "mac")), Seq(new VerifyStrRequest(1, Cert)) };
            // Both sides join their fields with '|' in the same order, so one comparison covers
            // all four values.
            return (Encoding.UTF8.GetBytes("auth|sign|sign-1|" + Hex.ToHexString(Cert)),
                    Encoding.UTF8.GetBytes(((DerIA5String)seqs[0][2]).GetString() + "|" + ((DerUtf8String)seqs[1][1]).GetString() + "|" +
                                           ((DerUtf8String)seqs[2][0]).GetString() + "|" + Hex.ToHexString(((DerOctetString)seqs[3][1]).GetOctets())));
        },
    };

    [Theory]
    [InlineData("ESeal")]
    [InlineData("ESealInfo without extensions")]
    [InlineData("TBSign with time")]
    [InlineData("TBSign with time stamp")]
    [InlineData("SESignature")]
    [InlineData("SM2Signature")]
    [InlineData("SM2Cipher")]
    [InlineData("CommonResponse")]
    [InlineData("SESealVerifyResponse")]
    [InlineData("VerifyStrResponse")]
    [InlineData("SERevokeSignatureResponse")]
    [InlineData("SErrorLogStrResponse")]
    [InlineData("SaveSignatureResponse")]
    [InlineData("GetSeSealResponse")]
    [InlineData("SaveSignatureRequest")]
    [InlineData("SESealVerifyRequest")]
    [InlineData("other requests")]
    public void Asn1Classes_ParseBackWhatTheyEncode(string name)
    {
        var (encoded, again) = Cases[name]();
        // Comparing as hex strings makes a failure show where the bytes first differ.
        Assert.Equal(Hex.ToHexString(encoded), Hex.ToHexString(again));
    }

    [Fact]
    public void SESPropertyInfo_JsonAndRange()
    {
        var p = new SESPropertyInfo { Ver = "1", SignId = "sign-1", SignMac = "mac", SignFileName = "合同.pdf" };
        // Four longs go in, and the same four must come out after ToJsonString and FromJsonString.
        p.PutRange(new long[] { 0, 1024, 5120, 300 });
        var back = SESPropertyInfo.FromJsonString(p.ToJsonString());
        Assert.Equal(new long[] { 0, 1024, 5120, 300 }, back.GetRange());
        Assert.Equal(("1", "sign-1", "mac", "合同.pdf"), (back.Ver, back.SignId, back.SignMac, back.SignFileName));
        // Text that is not JSON gives an object whose SignId is null, rather than an exception.
        Assert.Null(SESPropertyInfo.FromJsonString("{not json").SignId);
    }

    /// <summary>
    /// The 32-byte SM3 digest, used to check the message imprint read back from the response.
    /// </summary>
    static byte[] Sm3(byte[] data) { var d = new SM3Digest(); d.BlockUpdate(data, 0, data.Length); var r = new byte[32]; d.DoFinal(r, 0); return r; }

    static byte[] Tamper(byte[] response)
    {
        // The first "Stand-in TSA" is the TSA name inside the signed TSTInfo.
        byte[] name = Encoding.ASCII.GetBytes("Stand-in TSA"), t = (byte[])response.Clone();
        // Scans each offset for the name's bytes and takes the first match; First throws if the
        // name is absent.
        int at = Enumerable.Range(0, t.Length - name.Length).First(i => t.Skip(i).Take(name.Length).SequenceEqual(name));
        // Changing one byte inside the signed content keeps every DER length intact but breaks the
        // signature.
        t[at] = (byte)'X';
        return t;
    }

    [Fact]
    public void HxSMTSAClient_StampsVerifiesAndReadsTheResponse()
    {
        var tsa = new HxSMTSAClient();
        IntPtr h = IntPtr.Zero;
        // Every later call goes through the handle that this call fills in.
        Assert.Equal(HxSMTSAClient.STF_TS_OK, tsa.STF_InitEnvironment(ref h));
        byte[] data = Encoding.UTF8.GetBytes("待加盖时间戳的数据"), req = new byte[0], rsp = null;
        uint reqLen = 0;
        Assert.Equal(HxSMTSAClient.STF_TS_OK, tsa.STF_CreateTSRequest(h, data, (uint)data.Length, 0, null, 0, HxSMTSAClient.SGD_SM3, ref req, ref reqLen));
        // SHA-1 is refused with STF_TS_INVALID_ALG, while SM3 succeeded on the line above.
        Assert.Equal(HxSMTSAClient.STF_TS_INVALID_ALG, tsa.STF_CreateTSRequest(h, data, (uint)data.Length, 0, null, 0, HxSMTSAClient.SGD_SHA1, ref req, ref reqLen));
        // Posts the request to the server's /tsa endpoint with an app ID and secret, and fills rsp
        // with the reply.
        Assert.Equal(HxSMTSAClient.STF_TS_OK, tsa.STF_GetTSHTTPResponse(h, req, Host.Server + "/tsa", "YOUR_TSA_APP_ID", "YOUR_TSA_SECRET", ref rsp));

        Assert.Equal(HxSMTSAClient.STF_TS_OK, tsa.STF_VerifyTSValidity(h, rsp, (uint)rsp.Length, HxSMTSAClient.SGD_SM3, HxSMTSAClient.SGD_SM2_1, null, 0));
        // The tampered copy has the same length, so the only failure left to report is the
        // signature.
        Assert.Equal(HxSMTSAClient.STF_TS_INVALID_SIGNATURE, tsa.STF_VerifyTSValidity(h, Tamper(rsp), (uint)rsp.Length, HxSMTSAClient.SGD_SM3, HxSMTSAClient.SGD_SM2_1, null, 0));

        // BouncyCastle parses the same response independently and supplies the reference values.
        var token = new TimeStampResponse(rsp).TimeStampToken.TimeStampInfo;
        // Output buffers are passed by ref with length variables, and each call reports how many
        // bytes it filled.
        byte[] issuer = new byte[512], time = new byte[64], item = new byte[64];
        uint issuerLen = 0, timeLen = 0, itemLen = 0;
        Assert.Equal(HxSMTSAClient.STF_TS_OK, tsa.STF_GetTSInfo(h, rsp, (uint)rsp.Length, ref issuer, ref issuerLen, ref time, ref timeLen));
        Assert.Equal(token.Tsa.GetEncoded(), issuer.Take((int)issuerLen).ToArray());
        // The time must read as GenTime in the universal sortable "u" format, decoded with the
        // default encoding.
        Assert.Equal(token.GenTime.ToString("u"), Encoding.Default.GetString(time, 0, (int)timeLen));
        // The STF_ORINGINAL_DATA item returns the message imprint, which must equal the SM3 digest
        // of data.
        Assert.Equal(HxSMTSAClient.STF_TS_OK, tsa.STF_GetTSDetail(h, rsp, (uint)rsp.Length, HxSMTSAClient.STF_ORINGINAL_DATA, ref item, ref itemLen));
        Assert.Equal(Sm3(data), item.Take((int)itemLen).ToArray());
        Assert.Equal(HxSMTSAClient.STF_TS_OK, tsa.STF_ClearEnvironment(ref h));
    }

    static byte[] Stamp(byte[] data)
    {
        var gen = new TimeStampRequestGenerator();
        gen.SetCertReq(true);
        // Builds an RFC 3161 request over the SHA-256 of data and asks for the TSA certificate in
        // the reply, so the token can be verified from the response alone.
        byte[] req = gen.Generate(TspAlgorithms.Sha256, System.Security.Cryptography.SHA256.Create().ComputeHash(data)).GetEncoded();
        var wc = new WebClient();
        wc.Headers[HttpRequestHeader.ContentType] = "application/timestamp-query";
        return wc.UploadData(Host.Server + "/tsa", req);
    }

    [Fact]
    public void TimeStampInfo_ParsesVerifiesAndFormats()
    {
        byte[] rsp = Stamp(Encoding.UTF8.GetBytes("时间戳"));
        // The serial from BouncyCastle's own parse is the reference value.
        var serial = new TimeStampResponse(rsp).TimeStampToken.TimeStampInfo.SerialNumber.ToString();
        // Both constructors, one from DER bytes and one from its base64, must give the same view.
        foreach (var info in new[] { new TimeStampInfo(rsp), new TimeStampInfo(Convert.ToBase64String(rsp)) })
        {
            // Timestamp is compared with the current UTC clock, allowing five minutes either way.
            Assert.InRange(info.Timestamp, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
            Assert.Equal(serial, info.SerialNumber);
            Assert.Contains("Stand-in TSA", info.TSAIssuerName);
            Assert.True(info.Verify());
            // Verification must also succeed when given the TSA's certificate file or its root
            // file.
            Assert.True(info.Verify(Run("standin-tsa.pem")));
            Assert.True(info.Verify(Run("standin-tsa-root.pem")));
            string text = info.GetFormattedInfo();
            Assert.Contains(serial, text);
            Assert.Contains(info.TSASubjectName, text);
        }
        var tampered = new TimeStampInfo(Tamper(rsp));
        // Three cases must throw: the tampered token, a certificate file that does not chain to
        // the TSA, and a response with status 2 (rejection) and no token.
        Assert.ThrowsAny<Exception>(() => tampered.Verify());
        Assert.ThrowsAny<Exception>(() => new TimeStampInfo(rsp).Verify(Run("tlsca.pem")));
        Assert.ThrowsAny<Exception>(() => new TimeStampInfo(new TimeStampResp(new PkiStatusInfo(2), null).GetEncoded()));
    }
}

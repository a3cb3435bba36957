// Stands in for the remote services the code calls: the seal service (/api/..., /tseal/external/...), the QR service with a phone, and the TSA.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;

namespace StandIn
{
    class Seal { public string Id, Name, Type, Owner, CertB64, CertSn, Png, ESeal; public bool Special; }

    class QrSession { public string Uuid, Type, CertSn; public List<JObject> Items = new List<JObject>(); public JObject Answer; }

    static class Program
    {
        // appid -> secret, as the code sends them (BatchSignSealForm, ShowPicture, MakeSignatureForm; HxPdfSign.GetSinQrBySn sends both empty).
        static readonly Dictionary<string, string> Secrets = new Dictionary<string, string> {
            { "YOUR_APP_ID", "YOUR_APP_SECRET" }, { "YOUR_CERT_APP_ID", "YOUR_CERT_APP_SECRET" },
            { "YOUR_TSA_APP_ID", "YOUR_TSA_SECRET" }, { "", "" } };

        static readonly List<Seal> SealList = new List<Seal>();
        static readonly Dictionary<string, QrSession> Sessions = new Dictionary<string, QrSession>();
        static readonly List<JObject> Logs = new List<JObject>();
        static string Run, LogFile;
        static BigInteger PhoneKey, CaKey;
        static byte[] CaDer;
        static readonly HashSet<string> Loaded = new HashSet<string>();
        static X509Certificate PhoneCert;
        static Tsa TheTsa;

        static void Main()
        {
            Run = Environment.GetEnvironmentVariable("HX_STANDIN_RUN") ?? "stubs/run";
            string port = Environment.GetEnvironmentVariable("HX_STANDIN_PORT") ?? "8800";
            LogFile = Path.Combine(Run, "seallog.jsonl");
            CaKey = Sm2.LoadKey(Path.Combine(Run, "ca.key"));
            CaDer = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(Run, "ca.pem"))).GetEncoded();
            PhoneKey = Sm2.LoadKey(Path.Combine(Run, "phone.key"));
            PhoneCert = ReadCert(File.ReadAllBytes(Path.Combine(Run, "phone.der")));
            LoadSeals();
            TheTsa = new Tsa();
            foreach (var pem in new[] { Tuple.Create("standin-tsa.pem", TheTsa.Cert), Tuple.Create("standin-tsa-root.pem", TheTsa.Root) })
                File.WriteAllText(Path.Combine(Run, pem.Item1),
                    "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(pem.Item2.GetEncoded(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            HttpListener listener = new HttpListener();
            // Also the host names the code names itself, which reach this port through the TLS front.
            foreach (string host in new[] { "127.0.0.1", "sign.example", "tsa.example", "qrseal.example" })
                listener.Prefixes.Add("http://" + host + ":" + port + "/");
            listener.Start();
            Console.WriteLine("stand-in server on http://127.0.0.1:" + port + "/, seals: " + string.Join(", ", SealList.Select(s => s.Id + " " + s.Name)));
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        static X509Certificate ReadCert(byte[] der) { return new X509CertificateParser().ReadCertificate(der); }
        static string Name(X509Name n, DerObjectIdentifier oid) { var l = n.GetValueList(oid); return l.Count > 0 ? (string)l[0] : ""; }
        static string Sn(X509Certificate c) { return c.SerialNumber.ToString(16).ToUpper(); }

        // Two seals for each certificate (*.der) in the run folder, "<file name>-1" its official seal and "<file name>-2" its archive
        // seal (the one a mobile certificate may batch-sign with).
        // Certificates put in the run folder later (e.g. by the tests) get their seals when first asked for.
        static void LoadSeals()
        {
            lock (SealList)
                foreach (string f in Directory.GetFiles(Run, "*.der").OrderBy(f => f).Where(Loaded.Add))
                    try { AddSeals(f, CaKey, CaDer); } catch (Exception ex) { Console.WriteLine("no seals for " + f + ": " + ex.Message); }
        }

        static void AddSeals(string file, BigInteger caKey, byte[] caDer)
        {
            byte[] der = File.ReadAllBytes(file);
            X509Certificate cert = ReadCert(der);
            string owner = Name(cert.SubjectDN, X509Name.O);
            if (owner == "") owner = Name(cert.SubjectDN, X509Name.CN);
            string[][] kinds = { new[] { "1", "公章", "1" }, new[] { "2", "档案专用章", "3" } };
            foreach (string[] k in kinds)
            {
                Seal s = new Seal { Id = Path.GetFileNameWithoutExtension(file) + "-" + k[0], Name = owner + k[1], Type = k[2], Owner = Name(cert.SubjectDN, X509Name.CN),
                                    CertB64 = Convert.ToBase64String(der), CertSn = Sn(cert), Special = k[0] == "2" };
                byte[] png = Seals.SealPng(owner, k[1], 200);
                s.Png = Convert.ToBase64String(png);
                s.ESeal = Convert.ToBase64String(Seals.MakeESeal(s.Id, s.Name, png, 200, 200, der, caKey, caDer));
                SealList.Add(s);
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest rq = ctx.Request;
            byte[] body;
            using (MemoryStream ms = new MemoryStream()) { rq.InputStream.CopyTo(ms); body = ms.ToArray(); }
            int status = 200;
            byte[] reply;
            string type = "application/json; charset=utf-8";
            try
            {
                if ((rq.ContentType ?? "").StartsWith("application/timestamp-query"))
                {
                    string auth = rq.Headers["Authorization"];
                    if (auth != null && auth.StartsWith("Basic "))
                        Console.WriteLine("TSA request from " + Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(':')[0]);
                    reply = TheTsa.Respond(body);
                    type = "application/timestamp-reply";
                }
                else
                {
                    JObject j = body.Length > 0 ? JObject.Parse(Encoding.UTF8.GetString(body)) : new JObject();
                    JObject r = Route(rq.Url.AbsolutePath.ToLowerInvariant(), rq.Url.Query, j, rq.QueryString["uuid"]);
                    if (r == null) { status = 404; r = Fail("404", "no such path"); }
                    reply = Encoding.UTF8.GetBytes(r.ToString(Formatting.None));
                }
            }
            catch (Exception ex)
            {
                status = 500;
                reply = Encoding.UTF8.GetBytes(Fail("500", ex.Message).ToString(Formatting.None));
            }
            Console.WriteLine(rq.HttpMethod + " " + rq.Url.PathAndQuery + " -> " + status);
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = reply.Length;
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
            }
            catch (Exception ex) { Console.WriteLine("reply not sent: " + ex.Message); }
        }

        static JObject Route(string path, string query, JObject j, string uuid)
        {
            switch (path)
            {
                case "/api/eseal/getseallistbycert":
                case "/api/sealmanage/getseallistforsign": return SealsByCert(j);
                case "/api/eseal/getsesealbyid":
                case "/api/sealmanage/getsesealbase64bysealid": return SeSeal(j);
                case "/api/uploadseallog": return UploadLog(j);
                case "/api/qrcode/createqrcode": return CreateQr(j, "md5");
                case "/api/newqrcode/createqrcodev3": return CreateQr(j, "sm3");
                case "/api/qrcode/getdatabyuuid": return ByUuid(j, "md5");
                case "/api/newqrcode/getdatabyuuid": return ByUuid(j, "sm3");
                case "/tseal/external/getcertusersealaction.do": return UserSeals(j);
                case "/tseal/external/localsignedforpdfaction.do": return LocalSigned(j);
                case "/tseal/external/seal-rest.do": return Thumbnail(query);
                case "/standin/phone/answer": return PhoneAnswer(uuid ?? S(j, "uuid"));
                case "/standin/seallog": lock (Logs) return new JObject { ["logs"] = new JArray(Logs) };
            }
            return null;
        }

        static string S(JObject j, string k)
        {
            JToken t = j.GetValue(k, StringComparison.OrdinalIgnoreCase);
            return t == null || t.Type == JTokenType.Null ? null : t.ToString();
        }

        static JObject Fail(string code, string msg) { return new JObject { ["rslt"] = "fail", ["errorcode"] = code, ["errormsg"] = msg }; }
        static JObject OldFail(string msg) { return new JObject { ["m_strRetCode"] = "1", ["m_strRetMsg"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(msg)) }; }
        static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", "").ToLower(); }

        // The request's hashdata as the code computes it from appid, time and the appid's secret:
        // md5: lower-case hex MD5 (FormsAuthentication); sm3: Base64 SM3, "" when a part is empty (MakeSignatureForm.GetHashData,
        // which some calls lower-case, hence the case-blind compare); sha256: lower-case hex SHA-256 in "signature" (UploadSeallog).
        static string Check(JObject j, string kind)
        {
            string appid = S(j, "appid") ?? "", time = S(j, "time") ?? "", secret;
            if (!Secrets.TryGetValue(appid, out secret)) return "unknown appid " + appid;
            string data = appid + time + secret, want;
            if (kind == "md5") want = Hex(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(data)));
            else if (kind == "sha256") want = Hex(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(data)));
            else want = appid == "" || time == "" || secret == "" ? "" : Convert.ToBase64String(Sm2.Sm3(Encoding.ASCII.GetBytes(data)));
            return string.Equals(want, S(j, kind == "sha256" ? "signature" : "hashdata") ?? "", StringComparison.OrdinalIgnoreCase) ? null : "hashdata does not match";
        }

        static List<Seal> SealsOf(string certB64)
        {
            string norm = certB64 == null ? "" : Convert.ToBase64String(Convert.FromBase64String(certB64));
            LoadSeals();
            return SealList.Where(s => s.CertB64 == norm).ToList();
        }

        static Seal SealById(string id) { LoadSeals(); return SealList.FirstOrDefault(s => s.Id == id); }

        static JObject SealsByCert(JObject j)
        {
            string err = Check(j, "md5");
            List<Seal> seals = err == null ? SealsOf(S(j, "cert")) : new List<Seal>();
            if (seals.Count == 0) { JObject f = Fail(err == null ? "1002" : "1001", err ?? "no seal for this certificate"); f["data"] = new JArray(); return f; }
            return new JObject { ["rslt"] = "success", ["certSn"] = seals[0].CertSn, ["data"] = new JArray(seals.Select(s => new JObject {
                ["picdata"] = s.Png, ["sealType"] = s.Type, ["sealid"] = s.Id, ["sealname"] = s.Name, ["height"] = 200, ["width"] = 200 })) };
        }

        static JObject SeSeal(JObject j)
        {
            string err = Check(j, "md5");
            if (err != null) return Fail("1001", err);
            Seal s = SealById(S(j, "sealid"));
            if (s == null) return Fail("1003", "unknown seal id");
            return new JObject { ["rslt"] = "success", ["seseal"] = s.ESeal };
        }

        static void Keep(JObject log)
        {
            log["received"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            lock (Logs) { Logs.Add(log); File.AppendAllText(LogFile, log.ToString(Formatting.None) + "\n"); }
        }

        static JObject UploadLog(JObject j)
        {
            string err = Check(j, "sha256");
            if (err != null) return Fail("1001", err);
            if (SealById(S(j, "sealId")) == null) return Fail("1003", "unknown seal id");
            Keep(new JObject { ["kind"] = "seal", ["appid"] = S(j, "appid"), ["time"] = S(j, "time"), ["cnName"] = S(j, "cnName"),
                               ["sealId"] = S(j, "sealId"), ["sealType"] = S(j, "sealType") });
            return new JObject { ["rslt"] = "success" };
        }

        static JObject CreateQr(JObject j, string kind)
        {
            string err = Check(j, kind);
            if (err != null) return Fail("1001", err);
            QrSession q = new QrSession { Uuid = Guid.NewGuid().ToString("N"), Type = S(j, "type"), CertSn = S(j, "certSn") };
            JToken rd = j.GetValue("reqData", StringComparison.OrdinalIgnoreCase);
            if (rd is JObject) q.Items.Add(new JObject { ["uniqueId"] = "0", ["hashData"] = S((JObject)rd, "hashData") ?? "" });
            else if (rd is JArray)
                foreach (JObject it in rd) q.Items.Add(new JObject { ["uniqueId"] = S(it, "uniqueId"), ["hashData"] = S(it, "hashData") ?? "" });
            lock (Sessions) Sessions[q.Uuid] = q;
            return new JObject { ["rslt"] = "success", ["uuid"] = q.Uuid, ["picdata"] = Convert.ToBase64String(Seals.QrPng(q.Uuid)), ["timeout"] = "120" };
        }

        // Polling and the confirmation (InfoVerify: same path, with the cert and signdata it received) share one path.
        static JObject ByUuid(JObject j, string kind)
        {
            string err = Check(j, kind);
            if (err != null) return Fail("1001", err);
            QrSession q;
            lock (Sessions) Sessions.TryGetValue(S(j, "uuid") ?? "", out q);
            if (q == null) return Fail("1004", "unknown uuid");
            if (q.Answer == null) return new JObject { ["rslt"] = "wait", ["errorcode"] = "1005", ["errormsg"] = "not scanned yet" };
            string cert = S(j, "cert"), sign = S(j, "signdata");
            if ((cert != null && cert != S(q.Answer, "cert")) || (sign != null && sign != S(q.Answer, "signdata")))
                return Fail("1006", "confirmation does not match the phone's answer");
            return new JObject { ["rslt"] = "success", ["data"] = q.Answer };
        }

        static byte[] Unhex(string h)
        {
            if (h.Length % 2 != 0 || h.Any(c => !Uri.IsHexDigit(c))) return Encoding.UTF8.GetBytes(h);
            return Enumerable.Range(0, h.Length / 2).Select(i => Convert.ToByte(h.Substring(i * 2, 2), 16)).ToArray();
        }

        // The phone stand-in: scans a QR code (the given uuid, else the newest unanswered one for no or its certificate) and answers with its certificate and an
        // SM3withSM2 signature (r||s, Base64) of each hash (hex-decoded).
        static JObject PhoneAnswer(string uuid)
        {
            QrSession q;
            string sn = Sn(PhoneCert);
            lock (Sessions)
                q = uuid != null ? (Sessions.TryGetValue(uuid, out q) ? q : null)
                    : Sessions.Values.LastOrDefault(s => s.Answer == null && (string.IsNullOrEmpty(s.CertSn) || string.Equals(s.CertSn, sn, StringComparison.OrdinalIgnoreCase)));
            if (q == null) return Fail("1004", "no such QR code waiting");
            if (!string.IsNullOrEmpty(q.CertSn) && !string.Equals(q.CertSn, sn, StringComparison.OrdinalIgnoreCase))
                return Fail("1007", "the QR code asks for certificate " + q.CertSn + ", the phone holds " + sn);
            JArray keys = new JArray(q.Items.Select(it => new JObject { ["uniqueId"] = it["uniqueId"], ["toBeSigndata"] = it["hashData"],
                ["signdata"] = Convert.ToBase64String(Sm2.Sign(PhoneKey, Unhex((string)it["hashData"]))) }));
            X509Name subj = PhoneCert.SubjectDN;
            q.Answer = new JObject {
                ["uuid"] = q.Uuid, ["cert"] = Convert.ToBase64String(PhoneCert.GetEncoded()),
                ["signdata"] = keys.Count > 0 ? keys[0]["signdata"] : "", ["toBeSigndata"] = keys.Count > 0 ? keys[0]["toBeSigndata"] : "",
                ["keydata"] = keys.ToString(Formatting.None),
                ["certdata"] = new JObject { ["givenName"] = Name(subj, X509Name.GivenName), ["commonName"] = Name(subj, X509Name.CN),
                    ["serialNumber"] = sn, ["issuerCn"] = Name(PhoneCert.IssuerDN, X509Name.CN), ["ou"] = Name(subj, X509Name.OU),
                    ["startDate"] = PhoneCert.NotBefore.ToString("yyyy-MM-dd HH:mm:ss"), ["finalDate"] = PhoneCert.NotAfter.ToString("yyyy-MM-dd HH:mm:ss"),
                    ["uniscid"] = "", ["zch"] = "", ["corpid"] = "" } };
            return new JObject { ["rslt"] = "success", ["uuid"] = q.Uuid, ["type"] = q.Type, ["signed"] = keys.Count };
        }

        static JObject UserSeals(JObject j)
        {
            List<Seal> seals = SealsOf(S(j, "m_strUserCert"));
            if (seals.Count == 0) return OldFail("no seal for this certificate");
            Func<bool, JToken> list = special => new JArray(seals.Where(s => s.Special == special).Select(s => new JObject { ["m_strId"] = s.Id, ["m_strName"] = s.Name }));
            return new JObject { ["m_strRetCode"] = "0", ["m_strRetMsg"] = "", ["m_strUserName"] = seals[0].Owner,
                                 ["m_alSealInfo"] = list(false), ["m_specSealInfo"] = list(true) };
        }

        static JObject LocalSigned(JObject j)
        {
            Seal s = SealsOf(S(j, "m_strUserCert")).FirstOrDefault(x => x.Id == S(j, "m_strSealId"));
            if (s == null) return OldFail("the seal does not belong to this certificate");
            string signId = Guid.NewGuid().ToString("N");
            Keep(new JObject { ["kind"] = "localSign", ["signId"] = signId, ["sealId"] = s.Id, ["cnName"] = s.Owner,
                               ["file"] = Encoding.UTF8.GetString(Convert.FromBase64String(S(j, "m_strFileName") ?? "")) });
            return new JObject { ["m_strRetCode"] = "0", ["m_strRetMsg"] = "", ["m_strSignId"] = signId };
        }

        // /tseal/external/seal-rest.do?/<seal id>/getThumbnailById
        static JObject Thumbnail(string query)
        {
            string[] parts = query.TrimStart('?').Split('/');
            Seal s = parts.Length > 2 && parts[2] == "getThumbnailById" ? SealById(Uri.UnescapeDataString(parts[1])) : null;
            if (s == null) return OldFail("unknown seal id");
            return new JObject { ["m_strRetCode"] = "0", ["m_strImgB64"] = s.Png };
        }
    }
}

// Stands in for iTextSharp 5 with its maker's additions (iTextSharp.text.pdf.security): detached CMS signatures (SM2/SM3, RSA/ECDSA) through BouncyCastle 1.8.1 on iTextSharp.LGPLv2.Core's signature appearance.
extern alias lgpl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using L = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf.security
{
    public enum CryptoStandard { CMS, CADES }

    public interface IExternalSignature
    {
        string GetHashAlgorithm();
        string GetEncryptionAlgorithm();
        byte[] Sign(byte[] message);
    }

    public interface IExternalSignatureContainer
    {
        byte[] Sign(Stream data);
        void ModifySigningDictionary(PdfDictionary signDic);
    }

    /// <summary>RFC 3161 client over HTTP(S) POST, with basic authentication when a user is given.</summary>
    public class TSAClientBouncyCastle
    {
        string url, user, password;

        public TSAClientBouncyCastle(string url, string username, string password)
        {
            this.url = url; user = username; this.password = password;
        }

        internal byte[] GetTimeStampToken(byte[] data)
        {
            var gen = new TimeStampRequestGenerator();
            gen.SetCertReq(true);
            TimeStampRequest req = gen.Generate(TspAlgorithms.Sha256, DigestUtilities.CalculateDigest("SHA-256", data), BigInteger.ValueOf(DateTime.Now.Ticks));
            byte[] body = req.GetEncoded(), resp;
            var w = (HttpWebRequest)WebRequest.Create(url);
            w.Method = "POST";
            w.ContentType = "application/timestamp-query";
            if (!string.IsNullOrEmpty(user))
                w.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            using (Stream s = w.GetRequestStream()) s.Write(body, 0, body.Length);
            string enc;
            using (var r = (HttpWebResponse)w.GetResponse())
            using (var ms = new MemoryStream())
            {
                r.GetResponseStream().CopyTo(ms);
                resp = ms.ToArray();
                enc = r.Headers["Content-Transfer-Encoding"];
            }
            if (enc != null && System.util.Util.EqualsIgnoreCase(enc, "base64")) resp = Convert.FromBase64String(Encoding.ASCII.GetString(resp));
            var tr = new TimeStampResponse(resp);
            tr.Validate(req);
            if (tr.GetFailInfo() != null || tr.TimeStampToken == null)
                throw new IOException("TSA '" + url + "' failed to return a time stamp token: " + tr.GetStatusString());
            return tr.TimeStampToken.GetEncoded();
        }
    }

    public class MakeSignature
    {
        /// <summary>Signs the appearance's document: a detached CMS SignedData (with the TSA's token) in /Contents. 0 on success.</summary>
        public static int SignDetached(PdfSignatureAppearance sap, IExternalSignature externalSignature, ICollection<X509Certificate> chain,
            ICollection<object> crlList, object ocspClient, TSAClientBouncyCastle tsaClient, ref int estimatedSize, CryptoStandard sigtype, byte[] sealData, bool oes)
        {
            byte[] toSign = null;
            PdfPKCS7 sgn = null;
            DoAppSignDetached(sap, externalSignature, chain, crlList, ocspClient, tsaClient, ref estimatedSize, sigtype, sealData, oes, ref toSign, ref sgn);
            byte[] signature = externalSignature.Sign(toSign);
            if (signature == null)
            {
                Close(sap, estimatedSize, new byte[0]);
                return -1;
            }
            SetSignDetached(sap, externalSignature, chain, crlList, ocspClient, tsaClient, estimatedSize, sigtype, sgn, signature);
            return 0;
        }

        /// <summary>Reserves the signature space and returns the signed attributes that the signer must sign; sgn keeps the rest for SetSignDetached.</summary>
        public static byte[] DoAppSignDetached(PdfSignatureAppearance sap, IExternalSignature externalSignature, ICollection<X509Certificate> chain,
            ICollection<object> crlList, object ocspClient, TSAClientBouncyCastle tsaClient, ref int estimatedSize, CryptoStandard sigtype, byte[] sealData, bool oes,
            ref byte[] btTosign, ref PdfPKCS7 sgn)
        {
            if (estimatedSize == 0) estimatedSize = 8192 + (tsaClient != null ? 4192 : 0);
            X509Certificate cert = chain.First();
            var dic = new L.PdfSignature(L.PdfName.AdobePpklite, L.PdfName.AdbePkcs7Detached);
            dic.Reason = sap.Reason;
            dic.Contact = sap.Contact;
            dic.Date = new L.PdfDate(sap.SignDate);
            dic.Name = cert.SubjectDN.GetValueList(X509Name.CN).Cast<string>().FirstOrDefault();
            if (sap.SignatureCreator != null)
            {
                var app = new L.PdfDictionary();
                app.Put(L.PdfName.Name, new L.PdfName(sap.SignatureCreator));
                var build = new L.PdfDictionary();
                build.Put(new L.PdfName("App"), app);
                dic.Put(new L.PdfName("Prop_Build"), build);
            }
            sap.Place();
            sap.a.CryptoDictionary = dic;
            var exclusion = new lgpl::System.util.NullValueDictionary<L.PdfName, int>();
            exclusion[L.PdfName.Contents] = estimatedSize * 2 + 2;
            sap.a.PreClose(exclusion);
            sgn = new PdfPKCS7(chain.ToArray(), externalSignature.GetHashAlgorithm(), externalSignature.GetEncryptionAlgorithm());
            IDigest d = PdfPKCS7.Digest(sgn.digestOid);
            byte[] buf = new byte[8192];
            int n;
            using (Stream s = sap.a.RangeStream)
                while ((n = s.Read(buf, 0, buf.Length)) > 0) d.BlockUpdate(buf, 0, n);
            sgn.digest = DigestUtilities.DoFinal(d);
            btTosign = sgn.SignedAttributes();
            return btTosign;
        }

        /// <summary>Finishes what DoAppSignDetached began with the signer's signature (SM2 r||s or DER) and the TSA's token.</summary>
        public static void SetSignDetached(PdfSignatureAppearance sap, IExternalSignature externalSignature, ICollection<X509Certificate> chain,
            ICollection<object> crlList, object ocspClient, TSAClientBouncyCastle tsaClient, int estimatedSize, CryptoStandard sigtype, PdfPKCS7 sgn, byte[] signature)
        {
            byte[] value = sgn.SetSignature(signature);
            Close(sap, estimatedSize, sgn.Encode(tsaClient?.GetTimeStampToken(value)));
        }

        static void Close(PdfSignatureAppearance sap, int estimatedSize, byte[] encoded)
        {
            if (encoded.Length > estimatedSize) throw new IOException("Not enough space");
            byte[] contents = new byte[estimatedSize];
            Array.Copy(encoded, contents, encoded.Length);
            var update = new L.PdfDictionary();
            update.Put(L.PdfName.Contents, new L.PdfString(contents).SetHexWriting(true));
            sap.a.Close(update);
            sap.st.Signed();
        }

        /// <summary>SM2 verification (user id 1234567812345678) of data under the certificate's key; signature as r||s or DER.</summary>
        public static bool verifySignature(byte[] signature, string certBase64, byte[] data)
            => PdfPKCS7.SM2Verify(new X509CertificateParser().ReadCertificate(Convert.FromBase64String(certBase64)), data, signature);
    }

    public class PdfPKCS7
    {
        const string SM3 = "1.2.156.10197.1.401", SM2 = "1.2.156.10197.1.301.1", RSA = "1.2.840.113549.1.1.1";
        internal string digestOid, encOid;
        internal byte[] digest;
        byte[] attrs, messageDigest, sigValue, content;
        X509Certificate[] certs;
        X509Certificate signCert;
        TimeStampToken tst;

        internal PdfPKCS7(X509Certificate[] chain, string hashAlgorithm, string encryptionAlgorithm)
        {
            certs = chain;
            signCert = chain[0];
            digestOid = hashAlgorithm == "SM3" ? SM3 : DigestUtilities.GetObjectIdentifier(hashAlgorithm).Id;
            encOid = encryptionAlgorithm.StartsWith("SM2") ? SM2 : encryptionAlgorithm == "RSA" ? RSA : "1.2.840.10045.2.1";
        }

        /// <summary>Reads a signature's /Contents and digests the file's signed byte range.</summary>
        internal PdfPKCS7(byte[] contents, byte[] file, int[] range, DateTime signDate)
        {
            var sd = new CmsSignedData(contents);
            SignerInformation si = sd.GetSignerInfos().GetSigners().Cast<SignerInformation>().First();
            certs = sd.GetCertificates("Collection").GetMatches(null).Cast<X509Certificate>().ToArray();
            signCert = certs.First(c => si.SignerID.Match(c));
            digestOid = si.DigestAlgOid;
            encOid = si.EncryptionAlgOid;
            attrs = si.GetEncodedSignedAttributes();
            sigValue = si.GetSignature();
            Attribute md = si.SignedAttributes?[CmsAttributes.MessageDigest];
            messageDigest = md == null ? null : Asn1OctetString.GetInstance(md.AttrValues[0]).GetOctets();
            Attribute ts = si.UnsignedAttributes?[new DerObjectIdentifier("1.2.840.113549.1.9.16.2.14")];
            if (ts != null) tst = new TimeStampToken(ContentInfo.GetInstance(ts.AttrValues[0]));
            var ms = new MemoryStream();
            for (int i = 0; i + 1 < range.Length; i += 2) ms.Write(file, range[i], range[i + 1]);
            content = ms.ToArray();
            digest = DigestUtilities.DoFinal(Digest(digestOid), content);
            SignDate = signDate;
        }

        public DateTime SignDate { get; set; }
        public X509Certificate[] Certificates => certs;
        public X509Certificate SigningCertificate => signCert;
        public TimeStampToken TimeStampToken => tst;
        public DateTime TimeStampDate => tst == null ? DateTime.MaxValue : tst.TimeStampInfo.GenTime;
        /// <summary>The signed range's digest as the signature states it (messageDigest).</summary>
        public byte[] SignedDigest => messageDigest ?? digest;
        /// <summary>The signer's signature value.</summary>
        public byte[] SignedRSAdata => sigValue;

        /// <summary>True when the signed range still has the signed digest and the signature verifies under the signer's key.</summary>
        public bool Verify()
        {
            if (messageDigest != null && !Arrays.AreEqual(digest, messageDigest)) return false;
            byte[] signed = attrs ?? content;
            if (signCert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.Parameters?.ToString() == "1.2.156.10197.1.301")
                return SM2Verify(signCert, signed, sigValue);
            AsymmetricKeyParameter key = signCert.GetPublicKey();
            ISigner s = SignerUtilities.GetSigner(DigestUtilities.GetAlgorithmName(new DerObjectIdentifier(digestOid)).Replace("-", "")
                + "with" + (key is RsaKeyParameters ? "RSA" : "ECDSA"));
            s.Init(false, key);
            s.BlockUpdate(signed, 0, signed.Length);
            return s.VerifySignature(sigValue);
        }

        internal static IDigest Digest(string oid) => oid == SM3 ? new SM3Digest() : DigestUtilities.GetDigest(oid);

        internal byte[] SignedAttributes() => attrs = new DerSet(
            new Attribute(CmsAttributes.ContentType, new DerSet(CmsObjectIdentifiers.Data)),
            new Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(digest)))).GetEncoded(Asn1Encodable.Der);

        /// <summary>Keeps the signer's signature, an SM2 r||s turned into DER.</summary>
        internal byte[] SetSignature(byte[] signature) => sigValue = encOid == SM2 && signature.Length == 64
            ? new DerSequence(new DerInteger(new BigInteger(1, signature, 0, 32)), new DerInteger(new BigInteger(1, signature, 32, 32))).GetEncoded()
            : signature;

        internal byte[] Encode(byte[] timeStampToken)
        {
            var dig = new AlgorithmIdentifier(new DerObjectIdentifier(digestOid), DerNull.Instance);
            var enc = new AlgorithmIdentifier(new DerObjectIdentifier(encOid), encOid == RSA ? DerNull.Instance : null);
            var si = new SignerInfo(new SignerIdentifier(new IssuerAndSerialNumber(signCert.IssuerDN, signCert.SerialNumber)), dig,
                (Asn1Set)Asn1Object.FromByteArray(attrs), enc, new DerOctetString(sigValue), timeStampToken == null ? null
                : new DerSet(new Attribute(new DerObjectIdentifier("1.2.840.113549.1.9.16.2.14"), new DerSet(Asn1Object.FromByteArray(timeStampToken)))));
            var v = new Asn1EncodableVector();
            foreach (X509Certificate c in certs) v.Add(c.CertificateStructure);
            var sd = new SignedData(new DerSet(dig), new ContentInfo(CmsObjectIdentifiers.Data, null), new DerSet(v), null, new DerSet(si));
            return new ContentInfo(CmsObjectIdentifiers.SignedData, sd).GetEncoded(Asn1Encodable.Der);
        }

        static BigInteger H(string hex) => new BigInteger(hex, 16);
        static readonly BigInteger P = H("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00000000FFFFFFFFFFFFFFFF"), A = P.Subtract(BigInteger.Three),
            B = H("28E9FA9E9D9F5E344D5A9E4BCF6509A7F39789F515AB8F92DDBCBD414D940E93"), N = H("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFF7203DF6B21C6052B53BBF40939D54123");
        static readonly ECCurve C = new FpCurve(P, A, B, N, BigInteger.One);
        static readonly ECPoint G = C.CreatePoint(H("32C4AE2C1F1981195F9904466A39C9948FE30BBFF2660BE1715A4589334C74C7"), H("BC3736A2F4F6779C59BDCEE36B692153D0A9877CC62A474002DF32E52139F0A0"));

        /// <summary>SM2 verification: e = SM3(Z || data), Z for the key and the user id 1234567812345678.</summary>
        internal static bool SM2Verify(X509Certificate cert, byte[] data, byte[] signature)
        {
            ECPoint q = C.DecodePoint(cert.CertificateStructure.SubjectPublicKeyInfo.PublicKeyData.GetBytes());
            BigInteger r, s;
            if (signature.Length == 64) { r = new BigInteger(1, signature, 0, 32); s = new BigInteger(1, signature, 32, 32); }
            else { var seq = Asn1Sequence.GetInstance(signature); r = DerInteger.GetInstance(seq[0]).Value; s = DerInteger.GetInstance(seq[1]).Value; }
            if (r.SignValue <= 0 || s.SignValue <= 0 || r.CompareTo(N) >= 0 || s.CompareTo(N) >= 0) return false;
            var d = new SM3Digest();
            byte[] id = Encoding.ASCII.GetBytes("1234567812345678");
            d.Update((byte)(id.Length * 8 >> 8));
            d.Update((byte)(id.Length * 8));
            d.BlockUpdate(id, 0, id.Length);
            foreach (BigInteger v in new[] { A, B, G.AffineXCoord.ToBigInteger(), G.AffineYCoord.ToBigInteger(), q.AffineXCoord.ToBigInteger(), q.AffineYCoord.ToBigInteger() })
                d.BlockUpdate(BigIntegers.AsUnsignedByteArray(32, v), 0, 32);
            byte[] z = DigestUtilities.DoFinal(d);
            d.BlockUpdate(z, 0, z.Length);
            d.BlockUpdate(data, 0, data.Length);
            BigInteger e = new BigInteger(1, DigestUtilities.DoFinal(d)), t = r.Add(s).Mod(N);
            if (t.SignValue == 0) return false;
            ECPoint x = G.Multiply(s).Add(q.Multiply(t)).Normalize();
            return e.Add(x.AffineXCoord.ToBigInteger()).Mod(N).Equals(r);
        }
    }
}

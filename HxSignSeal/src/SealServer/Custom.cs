/*
 * Holds a parsed result with a QR code id and status, a list of Seals, QR info and a certificate
 * object. It loads itself from a JSON string, returning 0 on success or -1 on failure.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Org.BouncyCastle.X509;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;

using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Newtonsoft.Json;
using TorsaLio;
using PdfSigner;

namespace SealServer
{
    public class Custom : IParamOutJson
    {
        private string Qrcodeid;
        private string Qrstatus;
        public List<Seals> Seals = new List<Seals>();
        public Qrinfo qrinfo = new Qrinfo();
        public CertObject certobject = new CertObject();
        public string qrcodeid
        {
            get
            {
                return Qrcodeid;
            }
            set
            {
                Qrcodeid = value;
            }
        }
        public string qrstatus
        {
            get
            {
                return Qrstatus;
            }
            set
            {
                Qrstatus = value;
            }
        }

        public int FromJsonString(string json)
        {
            try
            {
                // If the JSON is the literal null, obj is null and reading obj.Seals throws. That
                // exception is caught, so the method returns -1.
                Custom obj = (Custom)JsonConvert.DeserializeObject(json, typeof(Custom));
                TorsaLio.HxUtil.PropertiesCopy(this, obj);
                // The public fields are assigned directly, so this object takes the parsed list
                // and objects by reference instead of keeping its initialised ones.
                this.Seals = obj.Seals;
                this.qrinfo = obj.qrinfo;
                this.certobject = obj.certobject;
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}

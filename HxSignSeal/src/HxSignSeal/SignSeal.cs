/*
 * Models an electronic seal as BouncyCastle ASN.1 DER structures. ESeal holds an ESealInfo
 * (header, seal ID, properties, picture, extension list) and a SignInfo (signer certificate,
 * algorithm OID, signature bits). Each class has a value constructor, a constructor that reads a
 * DerSequence by position, and ToAsn1Object, which writes the fields back in the same order, so
 * parsing and encoding must be changed together. Parsing runs top-down: ESeal builds ESealInfo and
 * SignInfo, and ESealInfo builds ESHeader, ESPropertyInfo, ESPictureInfo and each ExtData. An
 * element of the wrong ASN.1 type makes the cast throw InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Math;

using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;

namespace HxSignSeal
{
    /// <summary>
    /// SEQUENCE of IA5String tag, INTEGER version and IA5String vendor ID, in that order.
    /// </summary>
    public class ESHeader : Asn1Encodable
    {
        private int version;
        /// <summary>
        /// Field defaults are what a header built from a version alone encodes; parsing overwrites
        /// both.
        /// </summary>
        private string ID = "ES";
        private string Vid = "GALTENIX";

        public ESHeader(int version)
        {
            this.version = version;
        }
        /// <summary>
        /// Exactly three items are required; any other count throws InvalidParameterException
        /// before any field is read.
        /// </summary>
        public ESHeader(DerSequence seq)
        {
            int index = 0;

            if (seq.Count != 3)
                throw new Org.BouncyCastle.Security.InvalidParameterException("序列的项数目不对：" + seq.Count.ToString());

            // The position in the sequence, not a tag, decides which field an element fills.
            foreach (Asn1Encodable element in (Asn1Sequence)seq)
            {
                switch (index)
                {
                    case 0: // 标签，固定为“ES”
                        this.ID = ((DerIA5String)element).GetString();
                        break;
                    case 1: // 版本
                        this.version = ((DerInteger)element).Value.IntValue;
                        break;
                    case 2: // 厂商ＩＤ，固定为“GALTENIX”
                        this.Vid = ((DerIA5String)element).GetString();
                        break;
                    default:
                        break;
                }
                index++;
            }
        }

        /// <summary>
        /// Writes tag, version and vendor ID in the order the parsing constructor reads them, so a
        /// parsed header re-encodes to the same three items.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector(
                    new DerIA5String(ID),
                    new DerInteger(version),
                    new DerIA5String(Vid)
                    );
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// SEQUENCE of type, UTF8 name, a SEQUENCE of certificate octets, and three UTCTime dates
    /// (creation, validity start, validity end).
    /// </summary>
    public class ESPropertyInfo : Asn1Encodable
    {
        private int type;   // 印章类型，0：实章，1：试用章 
        private string name;    // 名称 
        private List<byte[]> certList = null;  // 证书列表
        /// <summary>
        /// The creation date has no property, so it can only be set through a constructor or by
        /// parsing.
        /// </summary>
        private DateTime createDate;    // 制章日期 
        private DateTime validStart;    // 有效期开始日期 
        private DateTime validEnd;  // 有效期结束日期

        public int Type { get => type; set => type = value; }
        public string Name { get => name; set => name = value; }
        public List<byte[]> CertList { get => certList; set => certList = value; }
        public DateTime ValidStart { get => validStart; set => validStart = value; }
        public DateTime ValidEnd { get => validEnd; set => validEnd = value; }

        public ESPropertyInfo(int type, string name, List<byte[]> certList, DateTime createDate, DateTime validStart, DateTime validEnd)
        {
            this.type = type;
            this.name = name;
            this.certList = certList;
            this.createDate = createDate;
            this.validStart = validStart;
            this.validEnd = validEnd;
        }
        /// <summary>
        /// Exactly six items are required, otherwise InvalidParameterException.
        /// </summary>
        public ESPropertyInfo(DerSequence seq)
        {
            int index = 0;
            
            if (seq.Count != 6)
                throw new Org.BouncyCastle.Security.InvalidParameterException("序列的项数目不对：" + seq.Count.ToString());

            foreach (Asn1Encodable element in (Asn1Sequence)seq)
            {
                switch (index)
                {
                    case 0: // 印章类型，0：实章，1：试用章 
                        this.type = ((DerInteger)element).Value.IntValue;
                        break;
                    case 1: // 名称 
                        this.name = ((DerUtf8String)element).GetString();
                        break;
                    case 2: // 证书列表
                        DerSequence certListSeq = (DerSequence)element;
                        // certList is null when this constructor starts, so a new list is created
                        // here; the Clear branch only runs if the field already holds a list.
                        if (this.CertList != null) { this.CertList.Clear(); }
                        else this.CertList = new List<byte[]>();

                        foreach (Asn1Encodable eachCert in (Asn1Sequence)certListSeq)
                        {
                            // Each certificate is kept as raw octets; nothing here parses it as
                            // X.509.
                            DerOctetString seqeex = (DerOctetString)eachCert;
                            this.certList.Add(seqeex.GetOctets());
                        }
                        break;
                    case 3: // 制章日期 
                        // UTCTime stores a two-digit year, so these dates cannot round-trip years
                        // outside the window the time type maps them to.
                        this.createDate = ((DerUtcTime)element).ToDateTime();
                        break;
                    case 4: // 有效期开始日期 
                        this.validStart = ((DerUtcTime)element).ToDateTime();
                        break;
                    case 5: // 有效期结束日期 
                        this.validEnd = ((DerUtcTime)element).ToDateTime();
                        break;
                    default:
                        break;
                }
                index++;
            }
        }

        /// <summary>
        /// certList must not be null here; an empty list encodes as an empty SEQUENCE.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();

            v.Add(new DerInteger(this.type));
            v.Add(new DerUtf8String(this.name));

            // 填充证书序列
            Asn1EncodableVector certVector = new Asn1EncodableVector();
            for (int eachIndex = 0; eachIndex < this.certList.Count; eachIndex++)
            {
                // Each certificate is wrapped as its own OCTET STRING, matching the parse loop
                // that unwraps one per element.
                certVector.Add(new DerOctetString(this.certList[eachIndex]));
            }
            v.Add(new DerSequence(certVector));

            v.Add(new DerUtcTime(this.createDate));
            v.Add(new DerUtcTime(this.validStart));
            v.Add(new DerUtcTime(this.validEnd));

            return new DerSequence(v);
        }
    }

    /// <summary>
    /// SEQUENCE of IA5String image type, OCTET STRING image bytes, and INTEGER width and height in
    /// pixels.
    /// </summary>
    public class ESPictureInfo : Asn1Encodable
    {
        /// <summary>
        /// The image type has no property, so it is set only through a constructor or by parsing.
        /// </summary>
        private string type;
        private byte[] data;
        private int width;   // 宽度，单位：像素 
        private int height;  // 高度，单位：像素

        public byte[] Data { get => data; set => data = value; }
        public int Width { get => width; set => width = value; }
        public int Height { get => height; set => height = value; }

        public ESPictureInfo(string type, byte[] data, int width, int height)
        {
            this.type = type;
            this.data = data;
            this.width = width;
            this.height = height;
        }

        public ESPictureInfo(DerSequence seq)
        {
            int index = 0;
            
            // Exactly four items are required, otherwise InvalidParameterException.
            if (seq.Count != 4)
                throw new Org.BouncyCastle.Security.InvalidParameterException("序列的项数目不对：" + seq.Count.ToString());

            foreach (Asn1Object element in (Asn1Sequence)seq)
            {
                switch (index)
                {
                    case 0: // png，jpeg，gif
                        this.type = ((DerIA5String)element).GetString();
                        break;
                    case 1: // 图片内容
                        this.data = ((DerOctetString)element).GetOctets();
                        break;
                    case 2: // 宽度，单位：像素 
                        this.width = ((DerInteger)element).Value.IntValue;
                        break;
                    case 3: // 高度，单位：像素
                        this.height = ((DerInteger)element).Value.IntValue;
                        break;
                    default:
                        break;
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();

            v.Add(new DerIA5String(this.type));
            v.Add(new DerOctetString(this.data));
            v.Add(new DerInteger(this.width));
            v.Add(new DerInteger(this.height));

            return new DerSequence(v);
        }
    }

    /// <summary>
    /// Extension triple of OBJECT IDENTIFIER, BOOLEAN critical flag and OCTET STRING value.
    /// </summary>
    public class ExtData : Asn1Encodable
    {
        // 以下的 Seq 只用于签章拥有者扩展名和拓展框架中扩展数据项使用
        private string extnID;
        private bool critical;
        private byte[] extnValue;

        public ExtData(string extnID, bool critical, byte[] extnValue)
        {
            this.extnID = extnID;
            this.critical = critical;
            this.extnValue = extnValue;
        }

        /// <summary>
        /// No item count is checked: missing trailing items leave extnID and extnValue null and
        /// critical false, and items past the third are ignored.
        /// </summary>
        public ExtData(DerSequence seq)
        {
            int index = 0;
            foreach (Asn1Encodable element in (Asn1Sequence)seq)
            {
                switch (index)
                {
                    case 0:
                        // The OID is kept as its dotted string and turned back into a
                        // DerObjectIdentifier on encode, so a set extnID must be a valid dotted
                        // OID.
                        this.extnID = ((DerObjectIdentifier)element).ToString();
                        break;
                    case 1:
                        this.critical = ((DerBoolean)element).IsTrue;
                        break;
                    case 2:
                        this.extnValue = ((DerOctetString)element).GetOctets();
                        break;
                    default:
                        break;
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerObjectIdentifier(this.extnID));
            // GetInstance maps the flag to the library's shared TRUE or FALSE object.
            v.Add(DerBoolean.GetInstance(this.critical));
            v.Add(new DerOctetString(this.extnValue));

            return new DerSequence(v);
        }
    }

    /// <summary>
    /// SEQUENCE of header, IA5String seal ID, property info, picture info, then one SEQUENCE
    /// holding all extension entries.
    /// </summary>
    public class ESealInfo : Asn1Encodable
    {
        private ESHeader header = null;   // 用于表头
        private string esID = null; // 必须签章主体唯一世界唯一的标识，可用于识别同一签章人的不同印章样式
        private ESPropertyInfo property = null;   // 签章属性
        private ESPictureInfo picture = null; // 印章图像数据
        /// <summary>
        /// Starts as an empty list, but the value constructor replaces it with whatever list is
        /// passed, including null.
        /// </summary>
        private List<ExtData> extDatas = new List<ExtData>();    // 扩展数据域集合

        public ESHeader Header { get => header; set => header = value; }
        public string EsID { get => esID; set => esID = value; }
        public ESPropertyInfo Property { get => property; set => property = value; }
        public ESPictureInfo Picture { get => picture; set => picture = value; }
        public List<ExtData> ExtDatas { get => extDatas; set => extDatas = value; }

        public ESealInfo(ESHeader header, string esID, 
            ESPropertyInfo property, 
            ESPictureInfo picture, 
            List<ExtData> extDatas)
        {
            this.header = header;
            this.esID = esID;
            this.property = property;
            this.picture = picture;
            this.extDatas = extDatas;
        }

        public ESealInfo(DerSequence seq)
        {
            int index = 0;
            
            // At least four items are required; the extension sequence at position four is
            // optional when reading.
            if (seq.Count < 4)
                throw new Org.BouncyCastle.Security.InvalidParameterException("序列的项数目不对：" + seq.Count.ToString());

            foreach (Asn1Encodable element in (Asn1Sequence)seq)
            {
                switch (index)
                {
                    case 0: // ESealHeader
                        this.header = new ESHeader((DerSequence)element);
                        break;
                    case 1: // 印章单位的编号
                        this.esID = ((DerIA5String)element).GetString();
                        break;
                    case 2: // ESPropertyInfo
                        this.property = new ESPropertyInfo((DerSequence)element);                        
                        break;
                    case 3: // ESPictureInfo
                        this.picture = new ESPictureInfo((DerSequence)element);
                        break;
                    // Every element from position four on lands here, and each one clears the list
                    // first, so if several trailing sequences are present only the last one's
                    // entries remain.
                    default:// 扩展数据集
                        DerSequence extSeq = (DerSequence)element;
                        if (this.extDatas != null) { this.extDatas.Clear(); }
                        else this.extDatas = new List<ExtData>();

                        foreach (Asn1Encodable extdata in (Asn1Sequence)extSeq)
                        {
                            // Each entry must itself be a DerSequence, which ExtData then reads by
                            // position.
                            ExtData thisSeq = new ExtData((DerSequence)extdata);
                            this.ExtDatas.Add(thisSeq);
                        }
                        break;
                }
                index++;
            }
        }

        /// <summary>
        /// The extension SEQUENCE is always written, even when empty, so a four-item seal that is
        /// parsed and re-encoded comes out with five items. extDatas must not be null here.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();

            // Nested objects are added as themselves and become DER sequences through their own
            // ToAsn1Object when encoded.
            v.Add(this.header);
            v.Add(new DerIA5String(this.esID));
            v.Add(this.property);
            v.Add(this.picture);
            
            // 扩展数据
            Asn1EncodableVector extVector = new Asn1EncodableVector();
            for (int eachIndex = 0; eachIndex < this.extDatas.Count; eachIndex++)
            {
                extVector.Add(this.extDatas[eachIndex]);
            }
            DerSequence extSeq = new DerSequence(extVector);
            v.Add(extSeq);

            return new DerSequence(v);
        }
    }

    /// <summary>
    /// SEQUENCE of OCTET STRING signer certificate, OBJECT IDENTIFIER signature algorithm and BIT
    /// STRING signature value.
    /// </summary>
    public class SignInfo : Asn1Encodable
    {
        private byte[] cert;
        private string signatureAlgorigthm;
        private byte[] signData;

        public SignInfo(byte[] cert, string signatureAlgorigthm, byte[] signData)
        {
            this.cert = cert;
            this.signatureAlgorigthm = signatureAlgorigthm;
            this.signData = signData;
        }

        /// <summary>
        /// No item count is checked; missing items leave their fields null and extras are ignored.
        /// </summary>
        public SignInfo(DerSequence seq)
        {
            int index = 0;
            foreach (Asn1Encodable element in (Asn1Sequence)seq)
            {
                switch (index)
                {
                    case 0: // signerCert
                        this.cert = ((DerOctetString)element).GetOctets();
                        break;
                    case 1: // 签名算法
                        this.signatureAlgorigthm = ((DerObjectIdentifier)element).ToString();
                        break;
                    case 2: // 签名值
                        // GetBytes returns the bit string's content bytes; encoding with new
                        // DerBitString(signData) writes zero pad bits, so whole-byte signatures
                        // round-trip unchanged.
                        this.signData = ((DerBitString)element).GetBytes();
                        break;
                    default:
                        break;
                }
                index++;
            }
        }
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector(new DerOctetString(this.cert),
                     new DerObjectIdentifier(this.signatureAlgorigthm),
                     new DerBitString(this.signData)
                     );

            return new DerSequence(v);
        }
    }

    /// <summary>
    /// Top-level SEQUENCE pairing the seal info with its signature info.
    /// </summary>
    public class ESeal : Asn1Encodable
    {
        private ESealInfo esealInfo;
        private SignInfo signInfo;

        public ESealInfo EsealInfo { get => esealInfo; set => esealInfo = value; }
        public SignInfo SignInfo { get => signInfo; set => signInfo = value; }

        public ESeal(ESealInfo esealInfo, SignInfo signInfo)
        {
            this.esealInfo = esealInfo;
            this.signInfo = signInfo;
        }

        public ESeal(DerSequence seq)
        {
            int index = 0;

            // Exactly two items are required, otherwise InvalidParameterException.
            if (seq.Count != 2)
                throw new Org.BouncyCastle.Security.InvalidParameterException("序列的项数目不对：" + seq.Count.ToString());

            foreach (Asn1Object element in (Asn1Sequence)seq)
            {
                switch (index)
                {
                    case 0: // eSealInfo
                        this.esealInfo = new ESealInfo((DerSequence)element);
                        break;
                    case 1: // Cert information
                        // The second element is read as the three-item SignInfo sequence.
                        this.signInfo = new SignInfo((DerSequence)element);
                        break;
                    default:
                        break;
                }
                index++;
            }
        }

        /// <summary>
        /// Order must stay seal info then signature info, matching the parsing constructor's
        /// positions.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(this.esealInfo);
            v.Add(this.signInfo);

            return new DerSequence(v);
        }
    }

}

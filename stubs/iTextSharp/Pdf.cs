// Stands in for iTextSharp 5 with its maker's additions (iTextSharp.text, iTextSharp.text.pdf): the called names, handing on to iTextSharp.LGPLv2.Core.
extern alias lgpl;
using System;
using System.Collections.Generic;
using System.IO;
using L = lgpl::iTextSharp.text.pdf;
using LT = lgpl::iTextSharp.text;

namespace iTextSharp.text
{
    public class Element { public const int ALIGN_CENTER = 1; }

    public class Rectangle
    {
        internal LT.Rectangle r;
        internal Rectangle(LT.Rectangle r) { this.r = r; }
        public Rectangle(float llx, float lly, float urx, float ury) { r = new LT.Rectangle(llx, lly, urx, ury); }
        public float Width => r.Width;
        public float Height => r.Height;
        public float Left => r.Left;
        public float Right => r.Right;
        public float Top => r.Top;
        public float Bottom => r.Bottom;
    }

    public class Image
    {
        internal LT.Image i;
        internal Image(LT.Image i) { this.i = i; }
        public static Image GetInstance(string filename) => new Image(LT.Image.GetInstance(File.ReadAllBytes(filename)));
        public float Width => i.Width;
        public float Height => i.Height;
        public float Rotation { set => i.Rotation = value; }
        public float GetImageRotation() => i.GetImageRotation();
        public void ScaleAbsoluteHeight(float h) => i.ScaleAbsoluteHeight(h);
        public void ScaleAbsoluteWidth(float w) => i.ScaleAbsoluteWidth(w);
        public void SetAbsolutePosition(float x, float y) => i.SetAbsolutePosition(x, y);
    }
}

namespace iTextSharp.text.pdf
{
    using iTextSharp.text;

    public class PdfObject
    {
        internal L.PdfObject o;
        internal PdfObject(L.PdfObject o) { this.o = o; }
        public override bool Equals(object x) => x is PdfObject p && Equals(o, p.o);
        public override int GetHashCode() => o.GetHashCode();
        public override string ToString() => o.ToString();
        internal static PdfObject W(L.PdfObject o) => o == null ? null : o is L.PdfDictionary d ? new PdfDictionary(d)
            : o is L.PdfArray a ? new PdfArray(a) : o is L.PdfName n ? new PdfName(n) : o is L.PdfNumber m ? new PdfNumber(m)
            : o is L.PdfString s ? new PdfString(s) : new PdfObject(o);
    }

    public class PdfName : PdfObject
    {
        internal PdfName(L.PdfName n) : base(n) { }
        public PdfName(string name) : base(new L.PdfName(name)) { }
        public static readonly PdfName FILTER = new PdfName("Filter"), SUBFILTER = new PdfName("SubFilter"),
            ADOBE_PPKLITE = new PdfName("Adobe.PPKLite"), ADBE_PKCS7_DETACHED = new PdfName("adbe.pkcs7.detached"),
            ROTATE = new PdfName("Rotate"), CREATIONDATE = new PdfName("CreationDate"), M = new PdfName("M"),
            TYPE = new PdfName("Type"), ANNOT = new PdfName("Annot"), SUBJECT = new PdfName("Subject"), NM = new PdfName("NM"),
            N = new PdfName("N"), RESOURCES = new PdfName("Resources"), ANNOTS = new PdfName("Annots"),
            STAMP = new PdfName("Stamp"), SUBTYPE = new PdfName("Subtype"), T = new PdfName("T");
        internal L.PdfName n => (L.PdfName)o;
    }

    public class PdfNumber : PdfObject
    {
        internal PdfNumber(L.PdfNumber n) : base(n) { }
        public int IntValue => ((L.PdfNumber)o).IntValue;
    }

    public class PdfString : PdfObject
    {
        internal PdfString(L.PdfString s) : base(s) { }
        public PdfString(string value) : base(new L.PdfString(value)) { }
    }

    public class PdfDate : PdfString
    {
        public PdfDate() : base(new L.PdfDate()) { }
        public PdfDate(DateTime d) : base(new L.PdfDate(d)) { }
    }

    public class PdfArray : PdfObject
    {
        internal PdfArray(L.PdfArray a) : base(a) { }
        public PdfArray() : base(new L.PdfArray()) { }
        public bool Add(PdfObject x) => ((L.PdfArray)o).Add(x.o);
        /// <summary>The array's items; Remove takes the item out of the array itself.</summary>
        public Items ArrayList => new Items((L.PdfArray)o);
        /// <summary>
        /// A copy: Add or Insert on it does not reach the PDF array, unlike iTextSharp, whose
        /// ArrayList is the array's own list; only Remove is passed on.
        /// </summary>
        public class Items : List<PdfObject>
        {
            L.PdfArray a;
            internal Items(L.PdfArray a) { this.a = a; foreach (var x in a.ArrayList) Add(W(x)); }
            public new bool Remove(PdfObject x) { a.ArrayList.Remove(x.o); return base.Remove(x); }
        }
    }

    public class PdfDictionary : PdfObject
    {
        internal PdfDictionary(L.PdfDictionary d) : base(d) { }
        public PdfDictionary() : base(new L.PdfDictionary()) { }
        internal L.PdfDictionary d => (L.PdfDictionary)o;
        public void Put(PdfName key, PdfObject value) => d.Put(key.n, value.o);
        T As<T>(PdfName key) where T : PdfObject => W(L.PdfReader.GetPdfObject(d.Get(key.n))) as T;
        public PdfNumber GetAsNumber(PdfName key) => As<PdfNumber>(key);
        public PdfDictionary GetAsDict(PdfName key) => As<PdfDictionary>(key);
        public PdfArray GetAsArray(PdfName key) => As<PdfArray>(key);
        public PdfName GetAsName(PdfName key) => As<PdfName>(key);
        public PdfString GetAsString(PdfName key) => As<PdfString>(key);
    }

    public class PdfAnnotation : PdfDictionary
    {
        PdfAnnotation(L.PdfAnnotation a) : base(a) { }
        internal L.PdfAnnotation a => (L.PdfAnnotation)o;
        public static PdfAnnotation CreateStamp(PdfWriter writer, Rectangle rect, string contents, string name)
            => new PdfAnnotation(L.PdfAnnotation.CreateStamp(writer.w, rect.r, contents, name));
        public string Title { set => a.Title = value; }
        public int Flags { set => a.Flags = value; }
        public void SetAppearance(PdfName ap, PdfTemplate template) => a.SetAppearance(ap.n, (L.PdfTemplate)template.c);
    }

    public class PdfWriter
    {
        internal L.PdfWriter w;
        internal PdfWriter(L.PdfWriter w) { this.w = w; }
        public bool CloseStream { get => w.CloseStream; set => w.CloseStream = value; }
    }

    public class PdfGState
    {
        internal L.PdfGState g = new L.PdfGState();
        public float FillOpacity { set => g.FillOpacity = value; }
    }

    public class BaseFont
    {
        internal L.BaseFont f;
        BaseFont(L.BaseFont f) { this.f = f; }
        public static BaseFont CreateFont(string name, string encoding, bool embedded) => new BaseFont(L.BaseFont.CreateFont(name, encoding, embedded));
        public float GetAscentPoint(string text, float fontSize) => f.GetAscentPoint(text, fontSize);
        public float GetDescentPoint(string text, float fontSize) => f.GetDescentPoint(text, fontSize);
    }

    public class PdfContentByte
    {
        internal L.PdfContentByte c;
        PdfStamper st;
        int page;
        internal PdfContentByte(L.PdfContentByte c, PdfStamper st, int page) { this.c = c; this.st = st; this.page = page; }
        public void SetGState(PdfGState gs) => c.SetGState(gs.g);
        public void BeginText() => c.BeginText();
        public void EndText() => c.EndText();
        public void SetFontAndSize(BaseFont bf, float size) => c.SetFontAndSize(bf.f, size);
        public float GetEffectiveStringWidth(string text, bool kerned) => c.GetEffectiveStringWidth(text, kerned);
        public void ShowTextAligned(int alignment, string text, float x, float y, float rotation) => c.ShowTextAligned(alignment, text, x, y, rotation);
        public void AddImage(Image image) => c.AddImage(image.i);
        /// <summary>Adds the annotation to the stamped page (the stamper turns its rectangle with the page's rotation).</summary>
        public void AddAnnotation(PdfAnnotation annot, bool applyCTM) => st.s.AddAnnotation(annot.a, page);
    }

    public class PdfTemplate : PdfContentByte
    {
        PdfTemplate(L.PdfTemplate t) : base(t, null, 0) { }
        public static PdfTemplate CreateTemplate(PdfWriter writer, float width, float height) => new PdfTemplate(L.PdfTemplate.CreateTemplate(writer.w, width, height));
    }

    public class PdfReader
    {
        internal L.PdfReader r;
        internal byte[] data;
        internal IDisposable pig;
        public PdfReader(string filename) : this(filename, null) { }
        public PdfReader(string filename, byte[] ownerPassword) { data = File.ReadAllBytes(filename); r = new L.PdfReader(data, ownerPassword); }
        public int NumberOfPages => r.NumberOfPages;
        public AcroFields AcroFields => new AcroFields(this);
        public bool IsOpenedWithFullPermissions => r.IsOpenedWithFullPermissions;
        public bool Appendable { get => r.Appendable; set => r.Appendable = value; }
        public bool IsEncrypted() => r.IsEncrypted();
        public bool IsRebuilt() => r.IsRebuilt();
        public Rectangle GetPageSize(int index) => new Rectangle(r.GetPageSize(index));
        public Rectangle GetPageSizeWithRotation(int index) => new Rectangle(r.GetPageSizeWithRotation(index));
        public Rectangle GetCropBox(int index) => new Rectangle(r.GetCropBox(index));
        public PdfDictionary GetPageN(int pageNum) => new PdfDictionary(r.GetPageN(pageNum));
        public static PdfObject GetPdfObject(PdfObject obj) => PdfObject.W(L.PdfReader.GetPdfObject(obj?.o));
        public int RemoveUnusedObjects() => r.RemoveUnusedObjects();
        public void Close() { r.Close(); pig?.Dispose(); }
    }

    public class PdfStamper
    {
        internal L.PdfStamper s;
        internal bool closed, signing;
        PdfSignatureAppearance sap;
        string file;
        MemoryStream mem;
        PdfStamper(L.PdfStamper s) { this.s = s; }
        public PdfStamper(PdfReader reader, Stream os) : this(new L.PdfStamper(reader.r, os)) { }

        /// <summary>A stamper for a signature; with no stream the signed file is written to tempFile (built in memory).</summary>
        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion, string tempFile, bool append)
        {
            var mem = os == null ? new MemoryStream() : null;
            return new PdfStamper(L.PdfStamper.CreateSignature(reader.r, os ?? mem, pdfVersion, null, append)) { file = tempFile, mem = mem, signing = true };
        }

        public PdfSignatureAppearance SignatureAppearance => sap ?? (sap = new PdfSignatureAppearance(s.SignatureAppearance, this));
        public PdfWriter Writer => new PdfWriter(s.Writer);
        public PdfContentByte GetOverContent(int pageNum) => new PdfContentByte(s.GetOverContent(pageNum), this, pageNum);
        /// <summary>Writes the file. A signature's stamper is written by MakeSignature: closed before or after it, it writes nothing.</summary>
        public void Close() { if (!closed && !signing) s.Close(); closed = true; }

        internal void Signed()
        {
            closed = true;
            if (mem != null) File.WriteAllBytes(file, mem.ToArray());
        }
    }

    public class PdfSignatureAppearance
    {
        public enum RenderingMode { DESCRIPTION, NAME_AND_DESCRIPTION, GRAPHIC_AND_DESCRIPTION, GRAPHIC }
        internal L.PdfSignatureAppearance a;
        internal PdfStamper st;
        Rectangle rect;
        int page;
        internal PdfSignatureAppearance(L.PdfSignatureAppearance a, PdfStamper st) { this.a = a; this.st = st; }
        /// <summary>
        /// Only kept on this object and never written to the file, unlike iTextSharp, which records
        /// it as the creating application in the signature dictionary.
        /// </summary>
        public string SignatureCreator { get; set; }
        public Image SignatureGraphic { get; set; }
        public RenderingMode SignatureRenderingMode { get; set; }
        public string FieldName { get; set; }
        public string Reason { get => a.Reason; set => a.Reason = value; }
        public string Contact { get => a.Contact; set => a.Contact = value; }
        public DateTime SignDate { get => a.SignDate; set => a.SignDate = value; }
        /// <summary>
        /// Only stores the values; nothing reaches the library until Place runs.
        /// </summary>
        public void SetVisibleSignature(Rectangle pageRect, int page, string fieldName) { rect = pageRect; this.page = page; FieldName = fieldName; }

        /// <summary>Places the field and draws its appearance: the graphic alone, fitted and centred, for GRAPHIC.</summary>
        internal void Place()
        {
            a.Acro6Layers = true;
            a.SetVisibleSignature(rect.r, page, FieldName);
            if (SignatureRenderingMode == RenderingMode.GRAPHIC)
            {
                LT.Image img = SignatureGraphic.i;
                float k = Math.Min(rect.Width / img.Width, rect.Height / img.Height), w = img.Width * k, h = img.Height * k;
                a.GetLayer(2).AddImage(img, w, 0, 0, h, (rect.Width - w) / 2, (rect.Height - h) / 2);
            }
        }
    }

    public class AcroFields
    {
        public class FieldPosition { public int page; public Rectangle position; }
        PdfReader rd;
        L.AcroFields f;
        internal AcroFields(PdfReader rd) { this.rd = rd; f = rd.r.AcroFields; }
        public List<string> GetSignatureNames() => new List<string>(f.GetSignatureNames());
        public int GetRevision(string field) => f.GetRevision(field);
        public int TotalRevisions => f.TotalRevisions;
        /// <summary>The file as it was when the field's signature was made (a stream whose Read gives 0 at the end).</summary>
        public Stream ExtractRevision(string field)
        {
            var ms = new MemoryStream();
            Stream s = f.ExtractRevision(field);
            byte[] b = new byte[8192];
            for (int n; (n = s.Read(b, 0, b.Length)) > 0;) ms.Write(b, 0, n);
            s.Close();
            ms.Position = 0;
            return ms;
        }
        public bool RemoveField(string name) => f.RemoveField(name);
        public IList<FieldPosition> GetFieldPositions(string name)
        {
            var l = new List<FieldPosition>();
            float[] p = f.GetFieldPositions(name);
            for (int i = 0; p != null && i + 4 < p.Length; i += 5)
                l.Add(new FieldPosition { page = (int)p[i], position = new Rectangle(p[i + 1], p[i + 2], p[i + 3], p[i + 4]) });
            return l;
        }

        /// <summary>True for a signature whose /SubFilter is not a PKCS#7/CMS one (an e-seal signature).</summary>
        public bool IsOesSignature(string name, int revision)
        {
            string sub = f.GetSignatureDictionary(name)?.GetAsName(L.PdfName.Subfilter)?.ToString();
            return Array.IndexOf(new[] { "/adbe.pkcs7.detached", "/adbe.pkcs7.sha1", "/ETSI.CAdES.detached", "/ETSI.RFC3161" }, sub) < 0;
        }

        /// <summary>The signature's PKCS#7, its digest taken over the signed byte range of the file.</summary>
        public iTextSharp.text.pdf.security.PdfPKCS7 VerifySignature(string name, bool revised)
        {
            string contents = null;
            return VerifySignature(name, ref contents);
        }

        /// <summary>As VerifySignature(name, bool); contentsBase64 receives the Base64 of the signature's /Contents.</summary>
        public iTextSharp.text.pdf.security.PdfPKCS7 VerifySignature(string name, ref string contentsBase64)
        {
            L.PdfDictionary v = f.GetSignatureDictionary(name);
            if (v == null) return null;
            byte[] contents = v.GetAsString(L.PdfName.Contents).GetOriginalBytes();
            contentsBase64 = Convert.ToBase64String(contents);
            var range = new List<int>();
            foreach (L.PdfObject x in v.GetAsArray(L.PdfName.Byterange).ArrayList) range.Add(((L.PdfNumber)x).IntValue);
            var m = v.GetAsString(L.PdfName.M);
            return new iTextSharp.text.pdf.security.PdfPKCS7(contents, rd.data, range.ToArray(), m == null ? DateTime.MinValue : L.PdfDate.Decode(m.ToString()));
        }
    }
}

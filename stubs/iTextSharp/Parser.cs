// Stands in for iTextSharp 5 with its maker's additions (iTextSharp.text.pdf.parser, System.util): the text of a page with its positions, handing on to PdfPig.
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;

namespace iTextSharp.text.pdf.parser
{
    public interface IRenderListener
    {
        void BeginTextBlock();
        void RenderText(TextRenderInfo renderInfo);
        void EndTextBlock();
        void RenderImage(ImageRenderInfo renderInfo);
    }

    public class ImageRenderInfo { }

    public class LineSegment
    {
        RectangleF r;
        internal LineSegment(RectangleF r) { this.r = r; }
        public RectangleF GetBoundingRectange() => r;
    }

    public class TextRenderInfo
    {
        string text;
        LineSegment baseline;
        internal TextRenderInfo(string text, LineSegment baseline) { this.text = text; this.baseline = baseline; }
        public string GetText() => text;
        public LineSegment GetBaseline() => baseline;
    }

    public static class ContentByteUtils
    {
        internal static readonly ConditionalWeakTable<byte[], Tuple<PdfReader, int>> pages = new ConditionalWeakTable<byte[], Tuple<PdfReader, int>>();

        public static byte[] GetContentBytesForPage(PdfReader reader, int pageNum)
        {
            byte[] b = reader.r.GetPageContent(pageNum);
            pages.Add(b, Tuple.Create(reader, pageNum));
            return b;
        }
    }

    public class PdfContentStreamProcessor
    {
        IRenderListener listener;
        public PdfContentStreamProcessor(IRenderListener renderListener) { listener = renderListener; }

        /// <summary>Reports the text of the page these bytes came from (GetContentBytesForPage), as PdfPig reads it: one
        /// RenderText per text-showing run of glyphs, its baseline in the page's user space.</summary>
        public void ProcessContent(byte[] contentBytes, PdfDictionary resources)
        {
            // iTextSharp parses the bytes it is given; this stub ignores their content and the
            // resources, and reads the page the bytes were fetched for instead, so bytes that did
            // not come from GetContentBytesForPage fail.
            ContentByteUtils.pages.TryGetValue(contentBytes, out Tuple<PdfReader, int> p);
            PdfReader rd = p.Item1;
            var doc = (PdfDocument)(rd.pig ?? (rd.pig = PdfDocument.Open(rd.data)));
            Page page = doc.GetPage(p.Item2);
            var letters = page.Letters;
            // This stub gives one Begin/EndTextBlock pair per page, where iTextSharp gives one per
            // BT/ET block, and it never calls RenderImage.
            listener.BeginTextBlock();
            for (int i = 0, j; i < letters.Count; i = j)
            {
                string text = letters[i].Value;
                for (j = i + 1; j < letters.Count && letters[j].TextSequence == letters[i].TextSequence
                    && Math.Abs(letters[j].StartBaseLine.X - letters[j - 1].EndBaseLine.X) + Math.Abs(letters[j].StartBaseLine.Y - letters[j - 1].EndBaseLine.Y) < 0.01; j++)
                    text += letters[j].Value;
                PointF a = User(page, letters[i].StartBaseLine), b = User(page, letters[j - 1].EndBaseLine);
                listener.RenderText(new TextRenderInfo(text, new LineSegment(RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y)))));
            }
            listener.EndTextBlock();
        }

        /// <summary>PdfPig's point (turned with the page and moved to the visible box's corner) back in user space.</summary>
        static PointF User(Page page, PdfPoint q)
        {
            PdfRectangle m = page.MediaBox.Bounds, c = page.CropBox.Bounds;
            double l = Math.Max(m.Left, c.Left), bt = Math.Max(m.Bottom, c.Bottom), w = Math.Min(m.Right, c.Right) - l, h = Math.Min(m.Top, c.Top) - bt;
            if (w <= 0 || h <= 0) { l = c.Left; bt = c.Bottom; w = c.Width; h = c.Height; }
            switch (page.Rotation.Value)
            {
                case 90: return new PointF((float)(l + w - q.Y), (float)(bt + q.X));
                case 180: return new PointF((float)(l + w - q.X), (float)(bt + h - q.Y));
                case 270: return new PointF((float)(l + q.Y), (float)(bt + h - q.X));
                default: return new PointF((float)(l + q.X), (float)(bt + q.Y));
            }
        }
    }
}

namespace System.util
{
    public static class Util
    {
        public static bool EqualsIgnoreCase(string s1, string s2) => string.Equals(s1, s2, StringComparison.OrdinalIgnoreCase);
    }
}

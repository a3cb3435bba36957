using System;
using System.IO;
using System.Linq;
using System.Text;

// The code shares temp file names between signings, so the tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// What the host does before it uses the library (as example/ does), and the small PDFs the tests sign.
public static class Host
{
    public static readonly string Server = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("HX_STANDIN_PORT") ?? "8800");
    public static readonly string Run = Environment.GetEnvironmentVariable("HX_STANDIN_RUN");

    static Host()
    {
        Program.RegisterSm2Oids();
        // AddPDFWatermark opens C:\WINDOWS\Fonts\SIMFANG.TTF: a Chinese font from Debian stands at that name here.
        string font = @"C:\WINDOWS\Fonts\SIMFANG.TTF";
        if (!File.Exists(font))
            System.Diagnostics.Process.Start("ln", "-sf /usr/share/fonts/truetype/arphic-gbsn00lp/gbsn00lp.ttf '" + font + "'").WaitForExit();
    }

    public static void Init() { }

    // A file that isn't a PDF: its text is "not a pdf".
    public static string NotPdf()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "not a pdf");
        return path;
    }

    // A PDF whose pages are (width, height, rotation, text at 100,500 in Helvetica 24).
    public static string Pdf(params (int w, int h, int rot, string text)[] pages)
    {
        Init();
        var objs = new System.Collections.Generic.List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
        foreach (var p in pages)
        {
            string content = "BT /F1 24 Tf 100 500 Td (" + p.text + ") Tj ET";
            objs.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            objs.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + p.w + " " + p.h + "] /Rotate " + p.rot + " /Resources << /Font << /F1 3 0 R >> >> /Contents " + objs.Count + " 0 R >>");
        }
        objs[1] = "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, pages.Length).Select(i => (5 + 2 * i) + " 0 R")) + "] /Count " + pages.Length + " >>";
        var sb = new StringBuilder("%PDF-1.4\n");
        var offsets = objs.Select((o, i) => { int at = sb.Length; sb.Append(i + 1).Append(" 0 obj\n").Append(o).Append("\nendobj\n"); return at; }).ToList();
        int xref = sb.Length;
        sb.Append("xref\n0 ").Append(objs.Count + 1).Append("\n0000000000 65535 f \n");
        offsets.ForEach(o => sb.Append(o.ToString("D10")).Append(" 00000 n \n"));
        sb.Append("trailer\n<< /Size ").Append(objs.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
        string path = Path.Combine(Path.GetTempPath(), "hx" + Guid.NewGuid().ToString("N") + ".pdf");
        File.WriteAllBytes(path, Encoding.ASCII.GetBytes(sb.ToString()));
        return path;
    }
}

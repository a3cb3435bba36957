// The host's part: what a COM client or a host program does with the library, and no more.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Testlib;
using TorsaLio;

public static class Program
{
    // Mono's OID table has no names for the SM2 OIDs, where .NET Framework returns the OID as it is.
    public static void RegisterSm2Oids()
    {
        var table = (Dictionary<string, string>)typeof(Oid).Assembly.GetType("Internal.Cryptography.OidLookup")
            .GetField("s_oidToFriendlyName", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        table["1.2.156.10197.1.501"] = "SM3withSM2";
        table["1.2.156.10197.1.301"] = "SM2";
    }

    [STAThread]
    static int Main(string[] args)
    {
        RegisterSm2Oids();
        if (args.Length == 0)
        {
            Console.WriteLine("usage: Example <ComTest method> [args...] [-- ...] [-] | BatchSignSealForm <service address> | CustomMessageBox <message> <title> [OK|YesNo]");
            return 2;
        }
        if (args[0] == "BatchSignSealForm")
        {
            Application.Run(new BatchSignSealForm { StrServiceAddr = args[1] });
            return 0;
        }
        if (args[0] == "CustomMessageBox")
        {
            var box = new CustomMessageBox(args[1], args[2], args.Length > 3 ? (MessageBoxButtons)Enum.Parse(typeof(MessageBoxButtons), args[3]) : MessageBoxButtons.OK);
            Console.WriteLine(box.ShowDialog());
            return 0;
        }
        var com = new ComTest();
        // A call may be followed by more, separated by "--" (one COM object for all, as a page uses it). A last
        // argument "-" reads further calls from standard input, a line each, the method and its arguments tab-separated.
        bool fromInput = args[args.Length - 1] == "-";
        var calls = string.Join("\0", args.Take(args.Length - (fromInput ? 1 : 0))).Split(new[] { "\0--\0" }, StringSplitOptions.None)
            .Where(c => c != "").Select(c => c.Split('\0'));
        IEnumerable<string[]> Input() { for (string line; (line = Console.ReadLine()) != null;) yield return line.Split('\t'); }
        foreach (var call in fromInput ? calls.Concat(Input()) : calls)
        {
            var method = typeof(ComTest).GetMethod(call[0]);
            var values = method.GetParameters().Select(p => Convert.ChangeType(call[1 + p.Position], p.ParameterType)).ToArray();
            Console.WriteLine(method.Invoke(com, values));
        }
        return 0;
    }
}

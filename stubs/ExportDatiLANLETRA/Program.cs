// Stand-in for ExportDatiLANLETRA.exe, another program of the suite (not its code). Started with
// the centre id as its argument, it writes BrivaRex.xml for that centre in its working folder and
// sets [ExportLANLETRA] EseguitoByCommand=1 in ETCS.ini of the Windows folder, which its callers
// read to know that the export ran.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int idCentro))
        {
            Console.Error.WriteLine("Uso: ExportDatiLANLETRA <idCentro>");
            return 1;
        }

        new XDocument(new XElement("BrivaRex",
            new XAttribute("IdCentro", idCentro),
            new XAttribute("DataEsportazione", DateTime.Now.ToString("s"))))
            .Save(Path.Combine(Environment.CurrentDirectory, "BrivaRex.xml"));

        var windowsDir = new StringBuilder(255);
        GetWindowsDirectory(windowsDir, 255);
        WritePrivateProfileString("ExportLANLETRA", "EseguitoByCommand", "1", Path.Combine(windowsDir.ToString(), "ETCS.ini"));
        return 0;
    }

    [DllImport("kernel32.dll")]
    private static extern uint GetWindowsDirectory(StringBuilder lpBuffer, uint uSize);

    [DllImport("kernel32.dll")]
    private static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);
}

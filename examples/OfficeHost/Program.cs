// Plays Office's part for the co-authoring add-ins (001 PowerPoint, 003 Word, 004 Excel):
//   mono OfficeHost.exe <powerpoint|word|excel> <open|save|saveas> <document path>
// It creates the add-in from its ProgId as Office does, connects it to a stand-in Application whose
// Path is this program's folder (where the stand-in POWERPNT.EXE, WINWORD.EXE and EXCEL.EXE lie),
// raises the event and prints what happened. A started program's https document is then opened in
// the same Application, as a running Office takes over a file its program was started with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using LANLALOR.CDM.Models;
using Microsoft.Win32;
using NetOffice.Tools;
using NetOffice.Tools.Native;
using PowerPoint = NetOffice.PowerPointApi;
using Word = NetOffice.WordApi;
using Excel = NetOffice.ExcelApi;

static class Program
{
    static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');

    static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: OfficeHost <powerpoint|word|excel> <open|save|saveas> <document path>");
            return 2;
        }
        string evt = args[1].ToLowerInvariant(), file = args[2];
        object app;
        string progId, exe;
        AppName appName;
        Action raise, openBefore = () => { };
        Action<string> openOnline;
        Func<IEnumerable<string>> openDocs;
        switch (args[0].ToLowerInvariant())
        {
            case "powerpoint":
                var pp = new PowerPoint.Application(Dir);
                (app, progId, exe, appName) = (pp, "CDMOfficeComMSPowerPoint.MSPowerPoint", "POWERPNT.EXE", AppName.PowerPoint);
                PowerPoint.Presentation pres = null;
                openBefore = () => pres = pp.Presentations.Open(file);
                raise = evt == "save" ? () => pres.Save() : (Action)(() => pp.Presentations.Open(file));
                openOnline = url => pp.Presentations.Open(url);
                openDocs = () => pp.Presentations.Cast<PowerPoint.Presentation>().Select(p => p.FullName);
                break;
            case "word":
                var wd = new Word.Application(Dir);
                (app, progId, exe, appName) = (wd, "CDMOfficeComMSWord.MSWord", "WINWORD.EXE", AppName.Word);
                Word.Document doc = null;
                openBefore = () => doc = evt == "saveas" ? wd.Documents.Add() : wd.Documents.Open(file);
                raise = evt == "saveas" ? () => doc.SaveAs(file) : evt == "save" ? () => doc.Save() : (Action)(() => wd.Documents.Open(file));
                openOnline = url => wd.Documents.Open(url);
                openDocs = () => wd.Documents.Cast<Word.Document>().Select(d => d.Path + "/" + d.Name);
                wd.DocumentBeforeSaveEvent += (Word.Document d, ref bool saveAsUI, ref bool cancel) =>
                {
                    if (!saveAsUI) Console.WriteLine($"saved {d.Path}/{d.Name}");
                };
                break;
            case "excel":
                var xl = new Excel.Application(Dir);
                (app, progId, exe, appName) = (xl, "CDMOfficeComMSExcel.MSExcel", "EXCEL.EXE", AppName.Excel);
                Excel.Workbook book = null;
                openBefore = () => book = xl.Workbooks.Add();
                raise = evt == "saveas" ? () => book.SaveAs(file) : (Action)(() => xl.Workbooks.Open(file));
                openOnline = url => xl.Workbooks.Open(url);
                openDocs = () => xl.Workbooks.Cast<Excel.Workbook>().Select(w => w.Path + "/" + w.Name);
                break;
            default:
                Console.Error.WriteLine("unknown host " + args[0]);
                return 2;
        }

        string record = Path.Combine(Dir, exe + ".args");
        File.Delete(record);
        // A document that is saved was open before, so it is open before the add-in connects.
        if (evt != "open") openBefore();
        var addin = (IDTExtensibility2)CreateFromProgId(progId);
        Array custom = new object[0];
        addin.OnConnection(app, ext_ConnectMode.ext_cm_AfterStartup, addin, ref custom);
        Console.WriteLine($"{progId} connected; {evt} {file}");
        raise();

        // The add-ins start the program from a thread of their own: wait for its record.
        for (int i = 0; i < 100 && !File.Exists(record); i++) Thread.Sleep(100);
        if (File.Exists(record))
        {
            string[] started = File.ReadAllLines(record);
            Console.WriteLine($"started {exe} with arguments: " + string.Join(" ", started.Select(a => "[" + a + "]")));
            string url = started.FirstOrDefault(a => a.StartsWith("https", StringComparison.OrdinalIgnoreCase));
            if (url != null) openOnline(Uri.UnescapeDataString(url));
            Thread.Sleep(2000); // the add-in's thread looks for the online copy once a second
        }
        else Console.WriteLine("no program was started");

        Console.WriteLine(openDocs().Contains(file) ? $"{file} stays open" : $"closed {file}");
        Console.WriteLine("open documents: " + string.Join(", ", openDocs()));
        var office = new OfficeDetails(Path.Combine(Dir, exe), appName);
        Console.WriteLine("MRU entries left: " + string.Join(", ", MruEntries(office)));
        return 0;
    }

    /// <summary>Finds the add-in class by its ProgId in the assembly the ProgId names, and creates it.</summary>
    static object CreateFromProgId(string progId)
    {
        var assembly = Assembly.LoadFrom(Path.Combine(Dir, progId.Split('.')[0] + ".dll"));
        return Activator.CreateInstance(assembly.GetTypes().Single(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == progId));
    }

    static IEnumerable<string> MruEntries(OfficeDetails office)
    {
        using (var mru = Registry.CurrentUser.OpenSubKey($@"SOFTWARE\Microsoft\Office\{office.Version}\{office.AppName}\User MRU"))
            foreach (var user in mru?.GetSubKeyNames() ?? new string[0])
                using (var files = mru.OpenSubKey(user + @"\File MRU"))
                    foreach (var name in files?.GetValueNames() ?? new string[0])
                        yield return $"{user}\\{name}={files.GetValue(name)}";
    }
}

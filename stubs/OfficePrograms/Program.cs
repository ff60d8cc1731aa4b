// Stand-in for the Office programs POWERPNT.EXE, WINWORD.EXE and EXCEL.EXE, which are not here.
// Each carries a 16.0 file version (OfficeDetails reads it), records the arguments it was started
// with to "<program>.args" beside itself, one a line, for a host to read.
using System;
using System.IO;
using System.Reflection;

static class Program
{
    static void Main(string[] args)
    {
        string record = Assembly.GetEntryAssembly().Location + ".args";
        string text = string.Concat(Array.ConvertAll(args, a => a + Environment.NewLine));
        // Written whole under a temporary name first, so a reader never sees half a record.
        File.WriteAllText(record + ".tmp", text);
        File.Delete(record);
        File.Move(record + ".tmp", record);
    }
}

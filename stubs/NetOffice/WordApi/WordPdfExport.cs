// Stand-in part of NetOffice's WordApi (see WordApi.cs): Document.ExportAsFixedFormat writes the
// document's text, line by line, on A4 pages with PDFsharp. It lays out no Word formatting.
using System;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace NetOffice.WordApi
{
    internal static class WordPdfExport
    {
        private const double Margin = 56, LineHeight = 13;

        internal static void Write(string path, string text)
        {
            FontFiles.Install();
            using var pdf = new PdfDocument();
            var font = new XFont(FontFiles.Family, 10);
            var lines = text.Replace("\u200B", string.Empty).Split('\r', '\v', '\n', '\a');
            PdfPage page = null;
            XGraphics graphics = null;
            double y = 0;
            foreach (var line in lines)
            {
                if (page == null || y > page.Height.Point - Margin)
                {
                    graphics?.Dispose();
                    page = pdf.AddPage();
                    graphics = XGraphics.FromPdfPage(page);
                    y = Margin;
                }
                graphics.DrawString(line.Replace('\t', ' '), font, XBrushes.Black, Margin, y);
                y += LineHeight;
            }
            graphics?.Dispose();
            pdf.Save(path);
        }
    }

    /// <summary>Gives PDFsharp one TrueType font from the system's font folders.</summary>
    internal sealed class FontFiles : IFontResolver
    {
        internal const string Family = "Export";
        private static readonly string[] Candidates =
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf"),
            "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
            "/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf",
        };

        private static byte[] data;

        internal static void Install()
        {
            if (GlobalFontSettings.FontResolver is FontFiles) return;
            string file = Candidates.FirstOrDefault(File.Exists)
                ?? Directory.EnumerateFiles("/usr/share/fonts", "*.ttf", SearchOption.AllDirectories).FirstOrDefault()
                ?? throw new FileNotFoundException("No TrueType font found for the PDF export.");
            data = File.ReadAllBytes(file);
            GlobalFontSettings.FontResolver = new FontFiles();
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new FontResolverInfo(Family);

        public byte[] GetFont(string faceName) => data;
    }
}

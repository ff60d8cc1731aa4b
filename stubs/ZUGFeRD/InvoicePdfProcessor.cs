// Stand-in for the PDF part of the ZUGFeRD-csharp library (not served here), written from the call
// in 008_GarriNia's ExportData: embeds the invoice's Cross Industry Invoice XML into a copy of the
// given PDF (PDFsharp), giving a hybrid ZUGFeRD PDF.
using System.IO;
using System.Threading.Tasks;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace s2industries.ZUGFeRD.PDF;

public static class InvoicePdfProcessor
{
    /// <summary>Name of the embedded invoice file of ZUGFeRD 2.x / Factur-X.</summary>
    public const string EmbeddedFileName = "factur-x.xml";

    public static Task SaveToPdfAsync(string targetPdfPath, ZUGFeRDVersion version, Profile profile, ZUGFeRDFormats format,
        string pdfSourcePath, InvoiceDescriptor descriptor, string password = null)
    {
        return Task.Run(() =>
        {
            var xml = new MemoryStream();
            descriptor.Save(xml, version, profile, format);
            xml.Position = 0;
            using var document = password == null
                ? PdfReader.Open(pdfSourcePath, PdfDocumentOpenMode.Modify)
                : PdfReader.Open(pdfSourcePath, password, PdfDocumentOpenMode.Modify);
            document.AddEmbeddedFile(EmbeddedFileName, xml);
            document.Info.Subject = $"{profile} {descriptor.InvoiceNo}";
            document.Save(targetPdfPath);
        });
    }
}

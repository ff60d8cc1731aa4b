using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace GarriNia.Tests
{
    public class ExportDataTests : IDisposable
    {
        static readonly XNamespace Ram = "urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100";
        readonly string dir = Path.Combine(Path.GetTempPath(), "garrinia-tests-" + Guid.NewGuid().ToString("N"));

        readonly InvoiceLineItems items = new InvoiceLineItems();
        readonly AdditionalChargesData charges = new AdditionalChargesData();
        readonly AdvancedPaymentData advances = new AdvancedPaymentData();
        readonly MiscData misc = new MiscData { PrePaidAmount = 10m };

        public ExportDataTests()
        {
            Directory.CreateDirectory(dir);
            items.LineItems.Add(Sample.Item("1", "Beratung", 10m, 100m, 19m, "h"));
            items.LineItems.Add(Sample.Item("2", "Fachbuch", 2m, 25m, 7m));
            // A line without a position number is left out of the XML and every total.
            items.LineItems.Add(Sample.Item("", "Entwurf", 1m, 999m, 19m));
            charges.AdditionalCharges.Add(new AdditionalChargeItem { ChargeType = "Zuschlag", ChargeAmount = 100m, ChargeReason = "Anfahrt", ReasonCode = "Anfahrtspauschale / Transport" });
            charges.AdditionalCharges.Add(new AdditionalChargeItem { ChargeType = "Nachlass", ChargeAmount = 50m, ChargeReason = "Rabatt" });
            advances.AdvancedPayments.Add(new AdvancedPaymentItem { Name = "AR-1", PaymentAmount = 200m });
        }

        public void Dispose() => Directory.Delete(dir, true);

        ExportData Export() => new ExportData(Sample.Company(), Sample.Invoice(), charges, advances, misc, items);

        static string Value(XElement parent, string name) => parent.Descendants(Ram + name).First().Value;

        [Fact]
        public async Task XRechnungHoldsTotalsPartiesAndLines()
        {
            string path = Path.Combine(dir, "RE-2024-001.xml");
            await Export().ExportInvoice(path, Sample.NewDocument(), true);

            var root = XDocument.Load(path).Root;
            Assert.Contains("xrechnung", Value(root, "GuidelineSpecifiedDocumentContextParameter"));
            Assert.Equal("380", root.Descendants(Ram + "TypeCode").First().Value);
            Assert.Equal("04011000-1234512345-06", Value(root, "BuyerReference"));
            Assert.Equal("Muster Bau GmbH", Value(root.Descendants(Ram + "SellerTradeParty").Single(), "Name"));
            Assert.Equal("DE136469985", root.Descendants(Ram + "SellerTradeParty").Descendants(Ram + "SpecifiedTaxRegistration").Single().Value);
            Assert.Equal("Stadt Musterhausen", Value(root.Descendants(Ram + "BuyerTradeParty").Single(), "Name"));
            // The Leitweg-ID is the buyer's electronic address under its own scheme (0204).
            var buyerAddress = root.Descendants(Ram + "BuyerTradeParty").Descendants(Ram + "URIID").Single();
            Assert.Equal(("0204", "04011000-1234512345-06"), (buyerAddress.Attribute("schemeID").Value, buyerAddress.Value));
            Assert.Equal("DE89370400440532013000", Value(root, "IBANID"));

            var lines = root.Descendants(Ram + "IncludedSupplyChainTradeLineItem").ToList();
            Assert.Equal(new[] { "1", "2" }, lines.Select(l => Value(l, "LineID")));
            Assert.Equal("HUR", lines[0].Descendants(Ram + "BilledQuantity").Single().Attribute("unitCode").Value);
            Assert.Equal("1000.00", Value(lines[0], "LineTotalAmount"));

            // 1050 net in lines, +100 surcharge, -50 allowance; VAT 199.50 at 19 % and 3.50 at 7 %;
            // 238 gross advance and 10 prepaid are deducted from 1303.
            var sum = root.Descendants(Ram + "SpecifiedTradeSettlementHeaderMonetarySummation").Single();
            Assert.Equal("1050.00", Value(sum, "LineTotalAmount"));
            Assert.Equal("1100.00", Value(sum, "TaxBasisTotalAmount"));
            Assert.Equal("203.00", Value(sum, "TaxTotalAmount"));
            Assert.Equal("1303.00", Value(sum, "GrandTotalAmount"));
            Assert.Equal("248.00", Value(sum, "TotalPrepaidAmount"));
            Assert.Equal("1055.00", Value(sum, "DuePayableAmount"));

            var taxes = root.Descendants(Ram + "ApplicableHeaderTradeSettlement").Elements(Ram + "ApplicableTradeTax").ToList();
            Assert.Equal(new[] { "3.50", "199.50" }, taxes.Select(t => Value(t, "CalculatedAmount")));
            var charge = root.Descendants(Ram + "SpecifiedTradeAllowanceCharge").First();
            Assert.Equal("AEH", Value(charge, "ReasonCode"));
        }

        [Fact]
        public async Task ZugferdPdfEmbedsTheInvoiceXml()
        {
            string path = Path.Combine(dir, "RE-2024-001.pdf");
            var doc = Sample.FromTemplate();
            await Export().ExportInvoice(path, doc, false);

            string pdf = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(path));
            Assert.StartsWith("%PDF", pdf);

            // The embedded file is read back out of the written PDF and holds this invoice.
            using var written = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            var names = written.Internals.Catalog.Elements.GetDictionary("/Names").Elements.GetDictionary("/EmbeddedFiles").Elements.GetArray("/Names");
            Assert.Equal("factur-x.xml", names.Elements.GetString(0));
            var file = names.Elements.GetDictionary(1).Elements.GetDictionary("/EF").Elements.GetDictionary("/F");
            var root = XDocument.Load(new MemoryStream(file.Stream.UnfilteredValue)).Root;
            Assert.Equal("1303.00", Value(root.Descendants(Ram + "SpecifiedTradeSettlementHeaderMonetarySummation").Single(), "GrandTotalAmount"));
            Assert.DoesNotContain(Directory.GetFiles(Path.GetTempPath(), "GarriNia_*.pdf"), f => File.GetLastWriteTimeUtc(f) > DateTime.UtcNow.AddMinutes(-1));
        }

        [Fact]
        public async Task VatGroupMadeNegativeByADiscountStaysInTheBreakdown()
        {
            // 50 net at 7 % less an 80 discount at 7 %: basis -30, tax 3.50 - 5.60 = -2.10.
            charges.AdditionalCharges.Add(new AdditionalChargeItem { ChargeType = "Nachlass", ChargeAmount = 80m, ChargeVAT = 7m, ChargeReason = "Rabatt" });
            string path = Path.Combine(dir, "RE-2024-001.xml");
            await Export().ExportInvoice(path, Sample.NewDocument(), true);

            var root = XDocument.Load(path).Root;
            var taxes = root.Descendants(Ram + "ApplicableHeaderTradeSettlement").Elements(Ram + "ApplicableTradeTax").ToList();
            Assert.Equal(new[] { "-2.10", "199.50" }, taxes.Select(t => Value(t, "CalculatedAmount")));
            Assert.Equal("197.40", Value(root, "TaxTotalAmount"));
        }

        [Fact]
        public async Task UnknownVatCategoryOrChargeTypeStopsTheExport()
        {
            items.LineItems[0].VATCategoryCode = "X";
            await Assert.ThrowsAsync<InvalidOperationException>(() => Export().ExportInvoice(Path.Combine(dir, "a.xml"), Sample.NewDocument(), true));

            items.LineItems[0].VATCategoryCode = "S";
            charges.AdditionalCharges[0].ChargeType = "Rabatt";
            Assert.Throws<InvalidOperationException>(() => Export().ExportDataDescriptor());
        }

        [Fact]
        public async Task ExportNeedsDocumentAndPath()
        {
            await Assert.ThrowsAsync<ArgumentException>(() => Export().ExportInvoice(Path.Combine(dir, "a.xml"), null, true));
            await Assert.ThrowsAsync<ArgumentException>(() => Export().ExportInvoice(" ", Sample.NewDocument(), true));
        }
    }
}

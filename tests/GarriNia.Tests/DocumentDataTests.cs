using System;
using System.Linq;
using GarriNia.UI.ViewModel;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using Xunit;

namespace GarriNia.Tests
{
    public class DocumentDataTests
    {
        static int PartsIn(Document doc, string ns) => ((NativeDocument)doc.UnderlyingObject).CustomXMLParts.SelectByNamespace(ns).Count;

        [Fact]
        public void DataSetsRoundTripThroughTheDocumentsCustomXml()
        {
            var doc = Sample.NewDocument();

            var misc = new MiscDataService();
            misc.MiscData.IntroText = "Vielen Dank für Ihren Auftrag.";
            misc.MiscData.RoundAmount = 0.05m;
            misc.SaveMiscData(doc);
            misc.SaveMiscData(doc);
            Assert.Equal(1, PartsIn(doc, "urn:garrinia:misc-data"));

            var lines = new LineItemsDataService();
            lines.LoadLineItemsData(doc);
            lines.LineItems.LineItems.Add(Sample.Item("1", "Beratung", 2m, 80m, 19m));
            lines.SaveLineItemsData(doc);

            var invoice = new InvoiceDataService();
            invoice.InvoiceData.InvoiceNumber = "RE-7";
            invoice.InvoiceData.LeitwegID = "04011000-1234512345-07";
            invoice.SaveInvoiceData(doc);

            var advances = new AdvancedPaymentDataService();
            advances.AdvancedPaymentData.AdvancedPayments.Add(new AdvancedPaymentItem { Name = "AR-1", PaymentAmount = 50m });
            advances.SaveAdvancedPaymentData(doc);

            var misc2 = new MiscDataService();
            misc2.LoadMiscData(doc);
            Assert.Equal("Vielen Dank für Ihren Auftrag.", misc2.MiscData.IntroText);
            Assert.Equal(0.05m, misc2.MiscData.RoundAmount);

            var lines2 = new LineItemsDataService();
            lines2.LoadLineItemsData(doc);
            var item = Assert.Single(lines2.LineItems.LineItems);
            Assert.Equal(160m, item.LineTotal);

            var invoice2 = new InvoiceDataService();
            invoice2.LoadInvoiceData(doc);
            Assert.Equal("RE-7", invoice2.InvoiceData.InvoiceNumber);
            // Loading goes through the setters, so the stored Leitweg-ID is checked again.
            Assert.True(invoice2.InvoiceData.IsLeitwegIDInvalid);

            var advances2 = new AdvancedPaymentDataService();
            advances2.LoadAdvancedPaymentData(doc);
            Assert.Equal(50m, Assert.Single(advances2.AdvancedPaymentData.AdvancedPayments).PaymentAmount);
        }

        [Fact]
        public void LoadingTellsTheSubscribers()
        {
            var doc = Sample.NewDocument();
            int raised = 0;
            var advances = new AdvancedPaymentDataService();
            advances.DataLoaded += () => raised++;
            advances.LoadAdvancedPaymentData(doc);
            var charges = new AdditionalChargesDataService();
            charges.DataLoaded += () => raised++;
            charges.LoadAdditionalChargesData(doc);
            Assert.Equal(2, raised);
        }

        [Fact]
        public void ResetClearsThePaymentTerms()
        {
            var invoice = new InvoiceData { UsePaymentTerms = true, PaymentTermsDays = "10", PaymentTermsPercent = "2" };
            invoice.ResetInvoiceData();
            Assert.False(invoice.UsePaymentTerms);
            Assert.Equal("", invoice.PaymentTermsDays + invoice.PaymentTermsPercent);
        }

        [Fact]
        public void NewPaymentsAndChargesGetUnusedIds()
        {
            var payments = new WindowAdvancedPaymentViewModel(new AdvancedPaymentDataService());
            for (int i = 0; i < 4; i++)
            {
                if (i == 3)
                    payments.DeleteCommand.Execute(payments.AdvancedPayments[0]);
                payments.TextInvoiceNumber = "AR-" + i; payments.TextName = "Abschlag"; payments.TextPaymentAmount = "100"; payments.PaymentDate = DateTime.Today;
                payments.AddCommand.Execute(null);
            }
            Assert.Equal(new[] { 2, 3, 4 }, payments.AdvancedPayments.Select(p => p.AdvancedPaymentID));

            var charges = new WindowAdditionalChargesViewModel(new AdditionalChargesDataService());
            for (int i = 0; i < 4; i++)
            {
                if (i == 3)
                    charges.DeleteCommand.Execute(charges.AdditionalCharges[0]);
                charges.TextChargeBasePrice = "100"; charges.TextChargePercentage = "10"; charges.TextChargeReason = "Anfahrt";
                charges.AddCommand.Execute(null);
            }
            Assert.Equal(new[] { 2, 3, 4 }, charges.AdditionalCharges.Select(c => c.ChargeID));
        }

        [Fact]
        public void SummaryShowsANegativeRoundingAmount()
        {
            var doc = Sample.FromTemplate();
            var items = new InvoiceLineItems();
            items.LineItems.Add(Sample.Item("1", "Beratung", 1m, 100m, 19m));
            WordContentControlHelper.FillSummaryBlock(doc, items, new AdditionalChargesData(), new AdvancedPaymentData(), new MiscData { RoundAmount = -0.05m }, "SummaryAnchor");
            Assert.Contains("-0,05 €", TableAfter(doc, "SummaryAnchor").Range.Text);
        }

        [Fact]
        public void NothingStoredKeepsDefaults()
        {
            var doc = Sample.NewDocument();
            var lines = new LineItemsDataService();
            Assert.Null(lines.LineItems);
            lines.LoadLineItemsData(doc);
            Assert.True(lines.IsLoaded);
            Assert.Empty(lines.LineItems.LineItems);

            var misc = new MiscDataService();
            misc.MiscData.EndingText = "Bleibt";
            misc.LoadMiscData(doc);
            Assert.Equal("Bleibt", misc.MiscData.EndingText);
        }

        [Fact]
        public void FillsTheTemplatesContentControlsAndTables()
        {
            var doc = Sample.FromTemplate();
            var invoice = Sample.Invoice();
            var company = Sample.Company();

            WordContentControlHelper.FillContentControls(doc, invoice);
            WordContentControlHelper.FillContentControls(doc, company);
            Assert.Equal("Stadt Musterhausen", doc.SelectContentControlsByTag("BuyerName")[1].Range.Text);
            Assert.Equal("Muster Bau GmbH", doc.SelectContentControlsByTag("SellerName")[1].Range.Text);

            WordContentControlHelper.FillTextTemplates(doc, new MiscData(), "SalutationText", "IntroText", "EndingText");
            Assert.StartsWith("Sehr geehrte Damen und Herren", doc.SelectContentControlsByTag("SalutationText")[1].Range.Text);

            WordContentControlHelper.FillDetails(doc, company, invoice, "detailsBlock");
            WordContentControlHelper.FillReferenceBlock(doc, invoice, "ReferenceBlock");
            WordContentControlHelper.FillPaymentDetails(doc, company, invoice, "PaymentDetails");
            WordContentControlHelper.FillFooterControls(doc, company, "FooterTax", "FooterReg", "FooterPaymentdetails");
            Assert.Contains("Erika Muster", TableAfter(doc, "detailsBlock").Range.Text);
            Assert.Contains("B-77", TableAfter(doc, "ReferenceBlock").Range.Text);
            Assert.Contains("Zahlung per Überweisung", doc.SelectContentControlsByTag("PaymentDetails")[1].Range.Text);
            Assert.Contains("IBAN: DE89370400440532013000", doc.SelectContentControlsByTag("FooterPaymentdetails")[1].Range.Text);
            Assert.Contains("USt.-ID DE136469985", doc.SelectContentControlsByTag("FooterReg")[1].Range.Text);

            var items = new InvoiceLineItems();
            items.LineItems.Add(Sample.Item("1", "Beratung", 10m, 100m, 19m));
            WordContentControlHelper.FillSummaryBlock(doc, items, new AdditionalChargesData(), new AdvancedPaymentData(), new MiscData { PrePaidAmount = 100m }, "SummaryAnchor");
            string summary = TableAfter(doc, "SummaryAnchor").Range.Text;
            Assert.Contains("1.000,00 €", summary);
            Assert.Contains("1.190,00 €", summary);
            Assert.Contains("1.090,00 €", summary);
        }

        [Fact]
        public void OnlyMarkedDocumentsAreInvoices()
        {
            var doc = Sample.NewDocument();
            Assert.False(GarriNiaDocumentHelper.IsGarriNiaDocument(doc));
            var marker = doc.Variables.Add("GarriNia_Document", "Brief");
            Assert.False(GarriNiaDocumentHelper.IsGarriNiaDocument(doc));
            marker.Value = "GarriNia_Invoice";
            Assert.True(GarriNiaDocumentHelper.IsGarriNiaDocument(doc));
        }

        static Table TableAfter(Document doc, string tag)
        {
            int end = doc.SelectContentControlsByTag(tag)[1].Range.End;
            var tables = doc.Tables;
            return Enumerable.Range(1, tables.Count).Select(i => tables[i]).First(t => t.Range.Start >= end);
        }
    }
}

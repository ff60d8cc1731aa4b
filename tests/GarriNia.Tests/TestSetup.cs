using System;
using System.IO;
using GarriNia;
using NetOffice.WordApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarriNia.Tests
{
    /// <summary>An invoice as the add-in's windows would fill it, and Word documents of the stand-in.</summary>
    internal static class Sample
    {
        internal static string TemplatePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "template", "basetemplate.dotx");

        internal static Document NewDocument() => new Application(string.Empty).Documents.Add();

        internal static Document FromTemplate() => new Application(string.Empty).Documents.Add(TemplatePath);

        internal static CompanyData Company() => new CompanyData
        {
            SellerName = "Muster Bau GmbH",
            SellerStreetName = "Hauptstraße 1",
            SellerPostalCode = "10115",
            SellerCityName = "Berlin",
            SellerCountryCode = "Deutschland (DE)",
            SellerContactPoint = "Erika Muster",
            SellerContactEmailAddress = "erika@muster-bau.de",
            SellerContactTelephoneNumber = "030 123456",
            SellerVATIdentifier = "DE136469985",
            PaymentAccountIdentifier = "DE89370400440532013000",
            PaymentServiceProviderIdentifier = "COBADEFFXXX",
            PaymentAccountName = "Muster Bau GmbH",
        };

        internal static InvoiceData Invoice() => new InvoiceData
        {
            InvoiceNumber = "RE-2024-001",
            InvoiceDate = new DateTime(2024, 3, 1),
            InvoicePeriodEndDate = new DateTime(2024, 3, 31),
            InvoiceTypeCode = InvoiceTypeCode.Rechnung,
            VATAccountingCurrencyCode = "Euro (EUR)",
            PaymentMeansTypeCode = PaymentMeansTypeCode.SEPA_Überweisung,
            BuyerName = "Stadt Musterhausen",
            BuyerStreetName = "Rathausplatz 2",
            BuyerPostCode = "20095",
            BuyerCityName = "Hamburg",
            BuyerCountryCode = "Deutschland (DE)",
            LeitwegID = "04011000-1234512345-06",
            PurchaseOrderReference = "B-77",
        };

        internal static InvoiceLineItem Item(string pos, string name, decimal quantity, decimal price, decimal rate, string unit = "Stk")
            => new InvoiceLineItem { PosNumber = pos, ArticleName = name, Quantity = quantity, UnitPrice = price, VATRate = rate, Unit = unit };
    }
}

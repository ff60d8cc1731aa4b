// Stand-in part of the ZUGFeRD-csharp library (not served here): writes an InvoiceDescriptor as
// UN/CEFACT Cross Industry Invoice XML (ZUGFeRD 2.3 / Factur-X, XRechnung CII syntax).
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace s2industries.ZUGFeRD;

internal static class CiiWriter
{
    private static readonly XNamespace Rsm = "urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100";
    private static readonly XNamespace Ram = "urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100";
    private static readonly XNamespace Udt = "urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100";
    private static readonly XNamespace Qdt = "urn:un:unece:uncefact:data:standard:QualifiedDataType:100";

    internal static string GuidelineId(Profile profile) => profile switch
    {
        Profile.XRechnung => "urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0",
        _ => "urn:cen.eu:en16931:2017#compliant#urn:factur-x.eu:1p0:basic"
    };

    internal static string Code(Enum value)
    {
        var field = value.GetType().GetFields().FirstOrDefault(f => f.IsLiteral && Equals(f.GetValue(null), value));
        var description = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
        return description?.Description ?? value.ToString();
    }

    public static void Write(InvoiceDescriptor d, Stream stream, ZUGFeRDVersion version, Profile profile)
    {
        var cur = d.Currency.ToString();
        var root = new XElement(Rsm + "CrossIndustryInvoice",
            new XAttribute(XNamespace.Xmlns + "rsm", Rsm), new XAttribute(XNamespace.Xmlns + "ram", Ram),
            new XAttribute(XNamespace.Xmlns + "udt", Udt), new XAttribute(XNamespace.Xmlns + "qdt", Qdt),
            new XElement(Rsm + "ExchangedDocumentContext",
                Opt(d.BusinessProcess, v => R("BusinessProcessSpecifiedDocumentContextParameter", R("ID", v))),
                R("GuidelineSpecifiedDocumentContextParameter", R("ID", GuidelineId(profile)))),
            new XElement(Rsm + "ExchangedDocument",
                R("ID", d.InvoiceNo),
                Opt(d.Name, v => R("Name", v)),
                R("TypeCode", Code(d.Type)),
                R("IssueDateTime", Date(d.InvoiceDate)),
                d.Notes.Select(n => R("IncludedNote", R("Content", n.Content), OptV(n.SubjectCode, v => R("SubjectCode", v.ToString()))))),
            new XElement(Rsm + "SupplyChainTradeTransaction",
                d.TradeLineItems.Select(i => LineItem(i, cur)),
                Agreement(d),
                R("ApplicableHeaderTradeDelivery",
                    Opt(d.ShipTo, p => TradeParty("ShipToTradeParty", p, null, null, null)),
                    OptV(d.ActualDeliveryDate, v => R("ActualDeliverySupplyChainEvent", R("OccurrenceDateTime", Date(v)))),
                    Opt(d.DespatchAdviceReferencedDocument?.ID, v => R("DespatchAdviceReferencedDocument", R("IssuerAssignedID", v)))),
                Settlement(d, cur)));
        new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(stream);
    }

    private static XElement Agreement(InvoiceDescriptor d) => R("ApplicableHeaderTradeAgreement",
        Opt(d.ReferenceOrderNo, v => R("BuyerReference", v)),
        TradeParty("SellerTradeParty", d.Seller, d.SellerContact, d.SellerElectronicAddress, d.SellerTaxRegistration),
        TradeParty("BuyerTradeParty", d.Buyer, d.BuyerContact, d.BuyerElectronicAddress, d.BuyerTaxRegistration),
        Opt(d.SellerTaxRepresentative, p => TradeParty("SellerTaxRepresentativeTradeParty", p, null, null, d.SellerTaxRepresentativeTaxRegistration)),
        Opt(d.SellerOrderReferencedDocument?.ID, v => R("SellerOrderReferencedDocument", R("IssuerAssignedID", v))),
        Opt(d.OrderNo, v => R("BuyerOrderReferencedDocument", R("IssuerAssignedID", v))),
        Opt(d.ContractReferencedDocument?.ID, v => R("ContractReferencedDocument", R("IssuerAssignedID", v))),
        d.AdditionalReferencedDocuments.Select(a => R("AdditionalReferencedDocument", R("IssuerAssignedID", a.ID),
            OptV(a.TypeCode, v => R("TypeCode", ((int)v).ToString(CultureInfo.InvariantCulture))))),
        Opt(d.SpecifiedProcuringProject, p => R("SpecifiedProcuringProject", R("ID", p.ID), R("Name", p.Name))));

    private static XElement Settlement(InvoiceDescriptor d, string cur) => R("ApplicableHeaderTradeSettlement",
        Opt(d.PaymentMeans?.SEPACreditorIdentifier, v => R("CreditorReferenceID", v)),
        Opt(d.PaymentReference, v => R("PaymentReference", v)),
        R("InvoiceCurrencyCode", cur),
        Opt(d.Payee, p => TradeParty("PayeeTradeParty", p, null, null, null)),
        Opt(d.PaymentMeans, pm => R("SpecifiedTradeSettlementPaymentMeans",
            R("TypeCode", ((int)pm.TypeCode).ToString(CultureInfo.InvariantCulture)),
            Opt(pm.Information, v => R("Information", v)),
            d.DebitorBankAccounts.Select(b => R("PayerPartyDebtorFinancialAccount", R("IBANID", b.IBAN))),
            d.CreditorBankAccounts.Select(b => new object[]
            {
                R("PayeePartyCreditorFinancialAccount", R("IBANID", b.IBAN), Opt(b.Name, v => R("AccountName", v))),
                Opt(b.BIC, v => R("PayeeSpecifiedCreditorFinancialInstitution", R("BICID", v)))
            }))),
        d.Taxes.Select(t => R("ApplicableTradeTax",
            Amount("CalculatedAmount", t.TaxAmount), R("TypeCode", t.TypeCode.ToString()),
            Opt(t.ExemptionReason, v => R("ExemptionReason", v)),
            Amount("BasisAmount", t.BasisAmount),
            OptV(t.LineTotalBasisAmount, v => Amount("LineTotalBasisAmount", v)),
            OptV(t.AllowanceChargeBasisAmount, v => Amount("AllowanceChargeBasisAmount", v)),
            R("CategoryCode", t.CategoryCode.ToString()),
            OptV(t.ExemptionReasonCode, v => R("ExemptionReasonCode", v.ToString().Replace('_', '-'))),
            R("RateApplicablePercent", Num(t.Percent)))),
        (d.BillingPeriodStart ?? d.BillingPeriodEnd) == null ? null : R("BillingSpecifiedPeriod",
            OptV(d.BillingPeriodStart, v => R("StartDateTime", Date(v))), OptV(d.BillingPeriodEnd, v => R("EndDateTime", Date(v)))),
        d.TradeAllowanceCharges.Select(c => R("SpecifiedTradeAllowanceCharge",
            R("ChargeIndicator", new XElement(Udt + "Indicator", c.ChargeIndicator ? "true" : "false")),
            OptV(c.ChargePercentage, v => R("CalculationPercent", Num(v))),
            OptV(c.BasisAmount, v => Amount("BasisAmount", v)),
            Amount("ActualAmount", c.ActualAmount),
            Opt(c.ReasonCode, v => R("ReasonCode", v)),
            Opt(c.Reason, v => R("Reason", v)),
            R("CategoryTradeTax", R("TypeCode", c.TaxType.ToString()), R("CategoryCode", c.TaxCategoryCode.ToString()),
                R("RateApplicablePercent", Num(c.TaxPercent))))),
        d.PaymentTermsList.Select(p => R("SpecifiedTradePaymentTerms",
            Opt(p.Description, v => R("Description", v)),
            OptV(p.DueDate, v => R("DueDateDateTime", Date(v))),
            Opt(d.PaymentMeans?.SEPAMandateReference, v => R("DirectDebitMandateID", v)))),
        R("SpecifiedTradeSettlementHeaderMonetarySummation",
            OptV(d.LineTotalAmount, v => Amount("LineTotalAmount", v)),
            OptV(d.ChargeTotalAmount, v => Amount("ChargeTotalAmount", v)),
            OptV(d.AllowanceTotalAmount, v => Amount("AllowanceTotalAmount", v)),
            OptV(d.TaxBasisAmount, v => Amount("TaxBasisTotalAmount", v)),
            OptV(d.TaxTotalAmount, v => new XElement(Ram + "TaxTotalAmount", new XAttribute("currencyID", cur), Num(v))),
            OptV(d.RoundingAmount, v => Amount("RoundingAmount", v)),
            OptV(d.GrandTotalAmount, v => Amount("GrandTotalAmount", v)),
            OptV(d.TotalPrepaidAmount, v => Amount("TotalPrepaidAmount", v)),
            OptV(d.DuePayableAmount, v => Amount("DuePayableAmount", v))));

    private static XElement LineItem(TradeLineItem i, string cur) => R("IncludedSupplyChainTradeLineItem",
        R("AssociatedDocumentLineDocument", R("LineID", i.LineID)),
        R("SpecifiedTradeProduct", R("Name", i.Name), Opt(i.Description, v => R("Description", v))),
        R("SpecifiedLineTradeAgreement",
            OptV(i.GrossUnitPrice, v => R("GrossPriceProductTradePrice", Amount("ChargeAmount", v))),
            R("NetPriceProductTradePrice", Amount("ChargeAmount", i.NetUnitPrice ?? 0m),
                i.UnitQuantity == 1m ? null : new XElement(Ram + "BasisQuantity", new XAttribute("unitCode", Code(i.UnitCode)), Num(i.UnitQuantity)))),
        R("SpecifiedLineTradeDelivery", new XElement(Ram + "BilledQuantity", new XAttribute("unitCode", Code(i.UnitCode)), Num(i.BilledQuantity))),
        R("SpecifiedLineTradeSettlement",
            R("ApplicableTradeTax", R("TypeCode", i.TaxType.ToString()), R("CategoryCode", i.TaxCategoryCode.ToString()),
                R("RateApplicablePercent", Num(i.TaxPercent))),
            R("SpecifiedTradeSettlementLineMonetarySummation", Amount("LineTotalAmount", i.LineTotalAmount ?? 0m))));

    private static XElement TradeParty(string name, Party p, Contact contact, ElectronicAddress address, System.Collections.Generic.IEnumerable<TaxRegistration> taxRegistrations)
    {
        if (p == null) return null;
        return R(name,
            Opt(p.ID?.ID, v => R("ID", v)),
            Opt(p.GlobalID, g => new XElement(Ram + "GlobalID", g.SchemeID == null ? null : new XAttribute("schemeID", Code(g.SchemeID.Value)), g.ID)),
            Opt(p.Name, v => R("Name", v)),
            Opt(p.Description, v => R("Description", v)),
            Opt(p.SpecifiedLegalOrganization, o => R("SpecifiedLegalOrganization",
                Opt(o.ID?.ID, v => new XElement(Ram + "ID", o.ID.SchemeID == null ? null : new XAttribute("schemeID", Code(o.ID.SchemeID.Value)), v)),
                Opt(o.TradingBusinessName, v => R("TradingBusinessName", v)))),
            Opt(contact, c => R("DefinedTradeContact",
                Opt(c.Name, v => R("PersonName", v)), Opt(c.OrgUnit, v => R("DepartmentName", v)),
                Opt(c.PhoneNo, v => R("TelephoneUniversalCommunication", R("CompleteNumber", v))),
                Opt(c.FaxNo, v => R("FaxUniversalCommunication", R("CompleteNumber", v))),
                Opt(c.EmailAddress, v => R("EmailURIUniversalCommunication", R("URIID", v))))),
            R("PostalTradeAddress",
                Opt(p.Postcode, v => R("PostcodeCode", v)), Opt(p.Street, v => R("LineOne", v)),
                Opt(p.AddressLine3, v => R("LineThree", v)), Opt(p.City, v => R("CityName", v)),
                OptV(p.Country, v => R("CountryID", v.ToString())), Opt(p.CountrySubdivisionName, v => R("CountrySubDivisionName", v))),
            Opt(address, a => R("URIUniversalCommunication", new XElement(Ram + "URIID", new XAttribute("schemeID", Code(a.SchemeID)), a.Address))),
            taxRegistrations?.Select(t => R("SpecifiedTaxRegistration", new XElement(Ram + "ID", new XAttribute("schemeID", t.SchemeID.ToString()), t.No))));
    }

    private static XElement R(string name, params object[] content) => new(Ram + name, content);

    private static object Opt<T>(T value, Func<T, object> make) => value == null || (value is string s && s.Length == 0) ? null : make(value);

    private static object OptV<T>(T? value, Func<T, object> make) where T : struct => value.HasValue ? make(value.Value) : null;

    private static XElement Amount(string name, decimal value) => R(name, Num(value));

    private static string Num(decimal value) => Math.Round(value, 4).ToString("0.00##", CultureInfo.InvariantCulture);

    private static XElement Date(DateTime value) => new(Udt + "DateTimeString", new XAttribute("format", "102"), value.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
}

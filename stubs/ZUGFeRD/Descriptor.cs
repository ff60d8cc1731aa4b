// Stand-in for the invoice model of the ZUGFeRD-csharp library (not served here), written from the
// calls of 008_GarriNia's ExportData: it holds what the add-in sets and writes it as Cross
// Industry Invoice XML (CiiWriter.cs).
using System;
using System.Collections.Generic;
using System.IO;

namespace s2industries.ZUGFeRD;

public class GlobalID
{
    public string ID { get; set; }
    public GlobalIDSchemeIdentifiers? SchemeID { get; set; }
}

public class LegalOrganization
{
    public LegalOrganization() { }
    public LegalOrganization(GlobalIDSchemeIdentifiers schemeId, string id, string tradingBusinessName)
    {
        ID = new GlobalID { ID = id, SchemeID = schemeId };
        TradingBusinessName = tradingBusinessName;
    }
    public GlobalID ID { get; set; }
    public string TradingBusinessName { get; set; }
}

public class Party
{
    public string Name { get; set; }
    public GlobalID ID { get; set; }
    public GlobalID GlobalID { get; set; }
    public string Description { get; set; }
    public string Street { get; set; }
    public string AddressLine3 { get; set; }
    public string City { get; set; }
    public string Postcode { get; set; }
    public string CountrySubdivisionName { get; set; }
    public CountryCodes? Country { get; set; }
    public LegalOrganization SpecifiedLegalOrganization { get; set; }
}

public class Contact
{
    public string Name { get; set; }
    public string OrgUnit { get; set; }
    public string EmailAddress { get; set; }
    public string PhoneNo { get; set; }
    public string FaxNo { get; set; }
}

public class TaxRegistration
{
    public string No { get; set; }
    public TaxRegistrationSchemeID SchemeID { get; set; }
}

public class ElectronicAddress
{
    public string Address { get; set; }
    public ElectronicAddressSchemeIdentifiers SchemeID { get; set; }
}

public class Note
{
    public string Content { get; set; }
    public SubjectCodes? SubjectCode { get; set; }
}

public class ReferencedDocument
{
    public string ID { get; set; }
}

public class ContractReferencedDocument : ReferencedDocument { }

public class AdditionalReferencedDocument : ReferencedDocument
{
    public AdditionalReferencedDocumentTypeCode? TypeCode { get; set; }
}

public class SpecifiedProcuringProject
{
    public string ID { get; set; }
    public string Name { get; set; }
}

public class BankAccount
{
    public string IBAN { get; set; }
    public string BIC { get; set; }
    public string Name { get; set; }
}

public class PaymentMeans
{
    public PaymentMeansTypeCodes TypeCode { get; set; }
    public string Information { get; set; }
    public string SEPACreditorIdentifier { get; set; }
    public string SEPAMandateReference { get; set; }
}

public class TradeLineItem
{
    public string LineID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public decimal? NetUnitPrice { get; set; }
    public decimal? GrossUnitPrice { get; set; }
    public decimal UnitQuantity { get; set; }
    public decimal BilledQuantity { get; set; }
    public QuantityCodes UnitCode { get; set; }
    public decimal? LineTotalAmount { get; set; }
    public TaxTypes TaxType { get; set; }
    public TaxCategoryCodes TaxCategoryCode { get; set; }
    public decimal TaxPercent { get; set; }
}

public class TradeAllowanceCharge
{
    public bool ChargeIndicator { get; set; }
    public decimal? BasisAmount { get; set; }
    public CurrencyCodes Currency { get; set; }
    public decimal ActualAmount { get; set; }
    public decimal? ChargePercentage { get; set; }
    public string Reason { get; set; }
    /// <summary>Name of the reason code, null when there is none.</summary>
    public string ReasonCode { get; set; }
    public TaxTypes TaxType { get; set; }
    public TaxCategoryCodes TaxCategoryCode { get; set; }
    public decimal TaxPercent { get; set; }
}

public class Tax
{
    public decimal BasisAmount { get; set; }
    public decimal Percent { get; set; }
    public decimal TaxAmount { get; set; }
    public TaxTypes TypeCode { get; set; }
    public TaxCategoryCodes CategoryCode { get; set; }
    public decimal? LineTotalBasisAmount { get; set; }
    public TaxExemptionReasonCodes? ExemptionReasonCode { get; set; }
    public string ExemptionReason { get; set; }
    public decimal? AllowanceChargeBasisAmount { get; set; }
}

public class PaymentTerms
{
    public string Description { get; set; }
    public DateTime? DueDate { get; set; }
}

public class InvoiceDescriptor
{
    public string InvoiceNo { get; set; }
    public DateTime InvoiceDate { get; set; }
    public CurrencyCodes Currency { get; set; }
    public string PaymentReference { get; set; }
    public InvoiceType Type { get; set; } = InvoiceType.Invoice;
    public string Name { get; set; }
    public string BusinessProcess { get; set; }
    public string OrderNo { get; set; }
    public string ReferenceOrderNo { get; set; }
    public List<Note> Notes { get; } = new();
    public ContractReferencedDocument ContractReferencedDocument { get; set; }
    public SpecifiedProcuringProject SpecifiedProcuringProject { get; set; }
    public ReferencedDocument DespatchAdviceReferencedDocument { get; set; } = new();
    public ReferencedDocument SellerOrderReferencedDocument { get; set; } = new();
    public List<AdditionalReferencedDocument> AdditionalReferencedDocuments { get; } = new();
    public Party Seller { get; set; }
    public Contact SellerContact { get; set; }
    public List<TaxRegistration> SellerTaxRegistration { get; } = new();
    public ElectronicAddress SellerElectronicAddress { get; set; }
    public Party SellerTaxRepresentative { get; set; }
    public List<TaxRegistration> SellerTaxRepresentativeTaxRegistration { get; } = new();
    public Party Buyer { get; set; }
    public Contact BuyerContact { get; set; }
    public List<TaxRegistration> BuyerTaxRegistration { get; } = new();
    public ElectronicAddress BuyerElectronicAddress { get; set; }
    public DateTime? ActualDeliveryDate { get; set; }
    public Party ShipTo { get; set; }
    public Party Payee { get; set; }
    public PaymentMeans PaymentMeans { get; set; }
    public List<BankAccount> CreditorBankAccounts { get; } = new();
    public List<BankAccount> DebitorBankAccounts { get; } = new();
    public DateTime? BillingPeriodStart { get; set; }
    public DateTime? BillingPeriodEnd { get; set; }
    public List<TradeLineItem> TradeLineItems { get; } = new();
    public List<TradeAllowanceCharge> TradeAllowanceCharges { get; } = new();
    public List<Tax> Taxes { get; } = new();
    public List<PaymentTerms> PaymentTermsList { get; } = new();
    public decimal? LineTotalAmount { get; set; }
    public decimal? ChargeTotalAmount { get; set; }
    public decimal? AllowanceTotalAmount { get; set; }
    public decimal? TaxBasisAmount { get; set; }
    public decimal? TaxTotalAmount { get; set; }
    public decimal? GrandTotalAmount { get; set; }
    public decimal? TotalPrepaidAmount { get; set; }
    public decimal? DuePayableAmount { get; set; }
    public decimal? RoundingAmount { get; set; }

    public static InvoiceDescriptor CreateInvoice(string invoiceNo, DateTime invoiceDate, CurrencyCodes currency, string invoiceNoAsReference = null)
        => new() { InvoiceNo = invoiceNo, InvoiceDate = invoiceDate, Currency = currency, PaymentReference = invoiceNoAsReference };

    public void AddNote(string note, SubjectCodes? subjectCode = null) => Notes.Add(new Note { Content = note, SubjectCode = subjectCode });

    public void SetSeller(string name, string postcode, string city, string street, CountryCodes country, string id = null,
        GlobalID globalID = null, string description = null, LegalOrganization specifiedLegalOrganization = null,
        string countrySubdivisionName = null, string additionalStreetname = null)
        => Seller = MakeParty(name, postcode, city, street, country, id, globalID, description, specifiedLegalOrganization, countrySubdivisionName, additionalStreetname);

    public void SetBuyer(string name, string postcode, string city, string street, CountryCodes country, string id = null,
        GlobalID globalID = null, string description = null, LegalOrganization legalOrganization = null,
        string countrySubdivisionName = null, string additionalStreetname = null)
        => Buyer = MakeParty(name, postcode, city, street, country, id, globalID, description, legalOrganization, countrySubdivisionName, additionalStreetname);

    private static Party MakeParty(string name, string postcode, string city, string street, CountryCodes country, string id,
        GlobalID globalID, string description, LegalOrganization legalOrganization, string subdivision, string additionalStreet)
        => new()
        {
            Name = name, Postcode = postcode, City = city, Street = street, Country = country,
            ID = id == null ? null : new GlobalID { ID = id }, GlobalID = globalID, Description = description,
            SpecifiedLegalOrganization = legalOrganization, CountrySubdivisionName = subdivision, AddressLine3 = additionalStreet
        };

    public void SetSellerContact(string name = null, string orgunit = null, string emailAddress = null, string phoneno = null, string faxno = null)
        => SellerContact = new Contact { Name = name, OrgUnit = orgunit, EmailAddress = emailAddress, PhoneNo = phoneno, FaxNo = faxno };

    public void SetBuyerContact(string name = null, string orgunit = null, string emailAddress = null, string phoneno = null, string faxno = null)
        => BuyerContact = new Contact { Name = name, OrgUnit = orgunit, EmailAddress = emailAddress, PhoneNo = phoneno, FaxNo = faxno };

    public void AddSellerTaxRegistration(string no, TaxRegistrationSchemeID schemeID) => SellerTaxRegistration.Add(new TaxRegistration { No = no, SchemeID = schemeID });

    public void AddBuyerTaxRegistration(string no, TaxRegistrationSchemeID schemeID) => BuyerTaxRegistration.Add(new TaxRegistration { No = no, SchemeID = schemeID });

    public void AddSellerTaxRepresentativeTaxRegistration(string no, TaxRegistrationSchemeID schemeID)
        => SellerTaxRepresentativeTaxRegistration.Add(new TaxRegistration { No = no, SchemeID = schemeID });

    public void SetSellerElectronicAddress(string address, ElectronicAddressSchemeIdentifiers scheme)
        => SellerElectronicAddress = new ElectronicAddress { Address = address, SchemeID = scheme };

    public void SetBuyerElectronicAddress(string address, ElectronicAddressSchemeIdentifiers scheme)
        => BuyerElectronicAddress = new ElectronicAddress { Address = address, SchemeID = scheme };

    public void SetPaymentMeans(PaymentMeansTypeCodes paymentCode, string information = "", string identifikationsnummer = null, string mandatsnummer = null)
        => PaymentMeans = new PaymentMeans { TypeCode = paymentCode, Information = information, SEPACreditorIdentifier = identifikationsnummer, SEPAMandateReference = mandatsnummer };

    public void SetBillingPeriod(DateTime? startDate, DateTime? endDate)
    {
        BillingPeriodStart = startDate;
        BillingPeriodEnd = endDate;
    }

    public TradeLineItem AddTradeLineItem(string lineID, string name, decimal? netUnitPrice, QuantityCodes unitCode, string description,
        decimal unitQuantity, decimal? grossUnitPrice, decimal billedQuantity, decimal? lineTotalAmount,
        TaxTypes taxType, TaxCategoryCodes categoryCode, decimal taxPercent)
    {
        var item = new TradeLineItem
        {
            LineID = lineID, Name = name, NetUnitPrice = netUnitPrice, UnitCode = unitCode, Description = description,
            UnitQuantity = unitQuantity, GrossUnitPrice = grossUnitPrice, BilledQuantity = billedQuantity,
            LineTotalAmount = lineTotalAmount, TaxType = taxType, TaxCategoryCode = categoryCode, TaxPercent = taxPercent
        };
        TradeLineItems.Add(item);
        return item;
    }

    public void AddTradeCharge(decimal? basisAmount, CurrencyCodes currency, decimal actualAmount, decimal? chargePercentage, string reason,
        TaxTypes taxTypeCode, TaxCategoryCodes taxCategoryCode, decimal taxPercent, ChargeReasonCodes? reasonCode = null)
        => TradeAllowanceCharges.Add(MakeAllowanceCharge(true, basisAmount, currency, actualAmount, chargePercentage, reason, taxTypeCode, taxCategoryCode, taxPercent,
            reasonCode.HasValue && Enum.IsDefined(typeof(ChargeReasonCodes), reasonCode.Value) ? reasonCode.Value.ToString() : null));

    public void AddTradeAllowance(decimal? basisAmount, CurrencyCodes currency, decimal actualAmount, decimal? chargePercentage, string reason,
        TaxTypes taxTypeCode, TaxCategoryCodes taxCategoryCode, decimal taxPercent, AllowanceReasonCodes? reasonCode = null)
        => TradeAllowanceCharges.Add(MakeAllowanceCharge(false, basisAmount, currency, actualAmount, chargePercentage, reason, taxTypeCode, taxCategoryCode, taxPercent,
            reasonCode.HasValue && Enum.IsDefined(typeof(AllowanceReasonCodes), reasonCode.Value) ? reasonCode.Value.ToString() : null));

    private static TradeAllowanceCharge MakeAllowanceCharge(bool isCharge, decimal? basisAmount, CurrencyCodes currency, decimal actualAmount,
        decimal? chargePercentage, string reason, TaxTypes taxType, TaxCategoryCodes category, decimal taxPercent, string reasonCode)
        => new()
        {
            ChargeIndicator = isCharge, BasisAmount = basisAmount, Currency = currency, ActualAmount = actualAmount,
            ChargePercentage = chargePercentage, Reason = reason, ReasonCode = reasonCode,
            TaxType = taxType, TaxCategoryCode = category, TaxPercent = taxPercent
        };

    public void AddApplicableTradeTax(decimal basisAmount, decimal percent, decimal taxAmount, TaxTypes taxType, TaxCategoryCodes? taxCategoryCode = null,
        decimal? lineTotalBasisAmount = null, TaxExemptionReasonCodes? exemptionReasonCode = null, string exemptionReason = null,
        decimal? allowanceChargeBasisAmount = null)
        => Taxes.Add(new Tax
        {
            BasisAmount = basisAmount, Percent = percent, TaxAmount = taxAmount, TypeCode = taxType,
            CategoryCode = taxCategoryCode ?? TaxCategoryCodes.S, LineTotalBasisAmount = lineTotalBasisAmount,
            ExemptionReasonCode = exemptionReasonCode, ExemptionReason = exemptionReason, AllowanceChargeBasisAmount = allowanceChargeBasisAmount
        });

    public void SetTotals(decimal? lineTotalAmount = null, decimal? chargeTotalAmount = null, decimal? allowanceTotalAmount = null,
        decimal? taxBasisAmount = null, decimal? taxTotalAmount = null, decimal? grandTotalAmount = null, decimal? totalPrepaidAmount = null,
        decimal? duePayableAmount = null, decimal? roundingAmount = null)
    {
        LineTotalAmount = lineTotalAmount; ChargeTotalAmount = chargeTotalAmount; AllowanceTotalAmount = allowanceTotalAmount;
        TaxBasisAmount = taxBasisAmount; TaxTotalAmount = taxTotalAmount; GrandTotalAmount = grandTotalAmount;
        TotalPrepaidAmount = totalPrepaidAmount; DuePayableAmount = duePayableAmount; RoundingAmount = roundingAmount;
    }

    public void AddTradePaymentTerms(string description, DateTime? dueDate = null) => PaymentTermsList.Add(new PaymentTerms { Description = description, DueDate = dueDate });

    /// <summary>Writes the invoice to the stream. Only Cross Industry Invoice is written by this stand-in.</summary>
    public void Save(Stream stream, ZUGFeRDVersion version, Profile profile, ZUGFeRDFormats format)
    {
        if (format != ZUGFeRDFormats.CII) throw new NotSupportedException("Only CII (Cross Industry Invoice) is written by the ZUGFeRD stand-in.");
        CiiWriter.Write(this, stream, version, profile);
    }
}

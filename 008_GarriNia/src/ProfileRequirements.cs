using System;
using System.Collections.Generic;
using System.Linq;

namespace GarriNia
{
    /// <summary>
    /// Required fields of the XRechnung profile (EN 16931 with the German business rules BR-DE),
    /// per data set: every public property of the data class is a key, true where it is required.
    /// The view models treat LeitwegID / BuyerIdentifier + BuyerContactEmailAddress and
    /// SellerVATIdentifier / SellerTaxRegistrationIdentifier + SellerCommercialRegistrationNumber
    /// as alternatives.
    /// </summary>
    public static class ProfileRequirements
    {
        public static Dictionary<string, bool> CompanyIsRequiredList() => Build(typeof(CompanyData),
            nameof(CompanyData.SellerName),                     // BT-27
            nameof(CompanyData.SellerStreetName),               // BT-35
            nameof(CompanyData.SellerCityName),                 // BT-37, BR-DE-3
            nameof(CompanyData.SellerPostalCode),               // BT-38, BR-DE-4
            nameof(CompanyData.SellerCountryCode),              // BT-40
            nameof(CompanyData.SellerContactPoint),             // BT-41, BR-DE-5
            nameof(CompanyData.SellerContactTelephoneNumber),   // BT-42, BR-DE-6
            nameof(CompanyData.SellerContactEmailAddress),      // BT-43, BR-DE-7
            nameof(CompanyData.SellerVATIdentifier),            // BT-31 (or BT-32)
            nameof(CompanyData.PaymentAccountIdentifier));      // BT-84, BR-DE-23

        public static Dictionary<string, bool> InvoiceIsRequiredList() => Build(typeof(InvoiceData),
            nameof(InvoiceData.InvoiceNumber),                  // BT-1
            nameof(InvoiceData.InvoiceDate),                    // BT-2
            nameof(InvoiceData.VATAccountingCurrencyCode),      // BT-5
            nameof(InvoiceData.LeitwegID),                      // BT-10, BR-DE-15
            nameof(InvoiceData.BuyerIdentifier),
            nameof(InvoiceData.BuyerContactEmailAddress),       // BT-49
            nameof(InvoiceData.BuyerName),                      // BT-44
            nameof(InvoiceData.BuyerCityName),                  // BT-52, BR-DE-8
            nameof(InvoiceData.BuyerPostCode),                  // BT-53, BR-DE-9
            nameof(InvoiceData.BuyerCountryCode));              // BT-55

        public static Dictionary<string, bool> ItemIsRequiredList() => Build(typeof(InvoiceLineItem),
            nameof(InvoiceLineItem.PosNumber),                  // BT-126
            nameof(InvoiceLineItem.ArticleName),                // BT-153
            nameof(InvoiceLineItem.Quantity),                   // BT-129
            nameof(InvoiceLineItem.Unit),                       // BT-130
            nameof(InvoiceLineItem.UnitPrice),                  // BT-146
            nameof(InvoiceLineItem.VATCategoryCode),            // BT-151
            nameof(InvoiceLineItem.VATRate));                   // BT-152

        private static Dictionary<string, bool> Build(Type type, params string[] required)
            => type.GetProperties().Select(p => p.Name).Distinct()
                .ToDictionary(name => name, name => required.Contains(name));
    }
}

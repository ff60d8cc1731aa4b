/*
 * Holds the XML namespace URIs, one for each section of invoice data, as constants so every reader
 * and writer uses identical strings.
 */
namespace GarriNia;

internal static class GarriNiaXmlNamespaces
{
    internal const string InvoiceData      = "urn:garrinia:invoice-data";
    internal const string LineItems        = "urn:garrinia:line-items";
    internal const string AdditionalCharges= "urn:garrinia:additional-charges";
    internal const string AdvancedPayments = "urn:garrinia:advanced-payments";
    internal const string MiscData         = "urn:garrinia:misc-data";
}

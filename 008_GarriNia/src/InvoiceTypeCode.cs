/*
 * Each enum member's integer value is the invoice type code itself, and its Description attribute
 * holds the German label used for display.
 */
using System.ComponentModel;

namespace GarriNia;

//https://www.ubl-bos.de/wiki/CII/Code/1001
public enum InvoiceTypeCode
{
    [Description("Handelsrechnung")]
    Rechnung = 22,
    [Description("Gutschrift")]
    Gutschrift = 23,
    [Description("Teilrechnung Bauwesen")]
    Teilrechnung_Bauwesen = 58,
    [Description("Teilschlussrechnung Bauwesen")]
    Teilschlussrechnung = 59,
    [Description("Schlussrechnung Bauwesen")]
    Schlussrechnung = 60,
    [Description("Rechnungskorrektur")]
    Korrekturrechnung = 26,
    [Description("Gutschrift im Gutschriftsverfahren")]
    Selbstfaktorierung = 31,
    [Description("Teilrechnung")]
    Teilrechnung = 20
}

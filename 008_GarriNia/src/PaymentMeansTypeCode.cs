/*
 * Each enum member's integer value is the payment means code itself, with a German label in its
 * Description attribute for display.
 */
using System.ComponentModel;

namespace GarriNia;

//https://www.ubl-bos.de/wiki/CII/Code/4461
public enum PaymentMeansTypeCode
{
    [Description("Barzahlung")]
    Barzahlung = 10,
    [Description("SEPA Überweisung")]
    SEPA_Überweisung = 58,
    [Description("SEPA Lastschrift")]
    SEPA_direct_debit = 59,
    [Description("Lastschrift")]
    Lastschrift = 49,
    [Description("Scheck")]
    Scheck = 20,
    [Description("Überweisung")]
    Überweisung = 30,
    [Description("Belastungsbuchung")]
    Belastungsbuchung = 31,
    [Description("Zahlung auf Bankkonto")]
    Bankkonto = 42,
    /// <summary>
    /// The values follow no numeric order, so a cast such as (PaymentMeansTypeCode)58 gives
    /// SEPA_Überweisung whatever the member's position.
    /// </summary>
    [Description("Kartenzahlung")]
    Kartenzahlung = 48
}

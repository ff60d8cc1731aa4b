/*
 * Collects the summed amounts of an exported invoice and groups tax totals by category code and
 * rate. Callers get a group through GetOrCreateVATSummary, which creates it on first use. They
 * then add basis and tax amounts and reason texts to the returned entry. Repeated calls with the
 * same code and rate return the same entry, so the totals build up across positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarriNia
{
    public class ExportInvoiceData
    {
        // Rechnungsbeträge
        public decimal LineTotalAmount { get; set; }                 // BT-106
        public decimal AllowanceTotalAmount { get; set; }           // BT-107
        public decimal ChargeTotalAmount { get; set; }              // BT-108
        public decimal GrandTotalAmount { get; set; }               // BT-112
        public decimal DuePayableAmount { get; set; }               // BT-115
        public decimal TotalAdvancedPaymentAmount { get; set; }     // BT-113

        public Dictionary<VATSummaryKey, VATSummaryEntry> VATSummary { get; set; } = new();

        /// <summary>
        /// Throws on a blank code. Otherwise " s " and "S" with the same rate resolve to one key,
        /// because the code is trimmed and upper-cased and the record struct compares by value.
        /// </summary>
        public VATSummaryEntry GetOrCreateVATSummary(string categoryCode, decimal rate)
        {
            if (string.IsNullOrWhiteSpace(categoryCode))
            {
                throw new ArgumentException("Die Umsatzsteuerkategorie darf nicht leer sein.", nameof(categoryCode));
            }

            var key = new VATSummaryKey(categoryCode.Trim().ToUpperInvariant(), rate);

            if (!VATSummary.TryGetValue(key, out var entry))
            {
                entry = new VATSummaryEntry();
                VATSummary.Add(key, entry);
            }

            return entry;
        }


        public readonly record struct VATSummaryKey(string CategoryCode, decimal Rate);

        public class VATSummaryEntry
        {
            // Gemeinsame Summen pro Steuerart / Satz
            public decimal BasisAmount { get; set; }   // BT-116
            public decimal TaxAmount { get; set; }     // BT-117
            public HashSet<string> ReasonTexts { get; set; } =
                new(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Blank texts are dropped. The set ignores case, so "Exempt" and " exempt " are stored
            /// once.
            /// </summary>
            public void AddReasonText(string? reasonText)
            {
                if (string.IsNullOrWhiteSpace(reasonText))
                {
                    return;
                }

                ReasonTexts.Add(reasonText.Trim());
            }

            /// <summary>
            /// Returns an empty string when no text was added. The order of the joined texts
            /// follows the set's enumeration.
            /// </summary>
            public string GetReasonText()
            {
                return string.Join(" / ", ReasonTexts);
            }
        }
    }
}

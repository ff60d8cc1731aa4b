/*
 * Holds the advance payments recorded for a document as a list of items. Each item has its own VAT
 * rate, category and code, defaulting to the 19 percent standard rate, plus an optional date and
 * amount. The class only adds, creates, removes and clears entries; AdvancedPaymentDataService
 * persists it.
 */
using System;
using System.Collections.Generic;
using GarriNia.UI.Core;

namespace GarriNia
{
    public class AdvancedPaymentItem
    {
        public int AdvancedPaymentID { get; set; }
        public string Name { get; set; } = String.Empty;
        public decimal VATRate { get; set; } = 19;
        public string VATCategory { get; set; } = "19% (Normalsatz)";
        public string VATCategoryCode { get; set; } = "S";
        public string VATReasonText { get; set; } = String.Empty;
        public string InvoiceNumber { get; set; } = String.Empty;
        public string AdditionalText { get; set; } = String.Empty;
        public DateTime? PaymentDate { get; set; }
        /// <summary>
        /// Nullable, so an unset amount stays distinct from a payment of zero.
        /// </summary>
        public decimal? PaymentAmount { get; set; }
    }

    public class AdvancedPaymentData : ObservableObject
    {
        public List<AdvancedPaymentItem> AdvancedPayments { get; set; } = new List<AdvancedPaymentItem>();

        public void AddAdvancedPayment(AdvancedPaymentItem newPayment)
        {
            AdvancedPayments.Add(newPayment);
        }

        public void CreateAndAddAdvancedPayment()
        {
            AdvancedPaymentItem newAdvancedPaymentItem = new AdvancedPaymentItem();
            AdvancedPayments.Add(newAdvancedPaymentItem);
        }

        public void RemoveAdvancedPayment(AdvancedPaymentItem itemToDelete)
        {
            // Matches by reference, because AdvancedPaymentItem does not override Equals; an item
            // that is not present is ignored.
            AdvancedPayments.Remove(itemToDelete);
        }

        public void ResetAdvancedPaymentData()
        {
            AdvancedPayments.Clear();
        }
    }
}

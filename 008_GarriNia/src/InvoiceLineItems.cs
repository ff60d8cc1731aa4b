/*
 * Holds the positions of an invoice in a plain list and computes each position's net, tax and
 * gross amounts from quantity, unit price and rate. The list wrapper only adds, removes and clears
 * entries. The totals on each item are calculated on every read. The quantity, price and rate
 * setters raise notifications for the totals that depend on them, and only when the value actually
 * changes.
 */
using System;
using System.Collections.Generic;
using GarriNia.UI.Core;

namespace GarriNia
{
    public class InvoiceLineItems : ObservableObject
    {
        public List<InvoiceLineItem> LineItems { get; set; } = new List<InvoiceLineItem>();

        /// <summary>
        /// Fügt eine neue Rechnungsposition hinzu.
        /// </summary>
        public void AddLineItem(InvoiceLineItem newLineItem)
        {
            LineItems.Add(newLineItem);
        }

        /// <summary>
        /// Erstellt eine neue Rechnungsposition mit Standardwerten und fügt sie hinzu.
        /// </summary>
        public void CreateAndAddLineItem()
        {
            var newLineItem = new InvoiceLineItem();
            LineItems.Add(newLineItem);
        }

        /// <summary>
        /// Entfernt eine Rechnungsposition.
        /// </summary>
        public void RemoveLineItem(InvoiceLineItem itemToDelete)
        {
            // Removes the first matching entry. An item that is not in the list leaves the list
            // unchanged.
            LineItems.Remove(itemToDelete);
        }

        public void ResetLineItemsData()
        {
            LineItems.Clear();
        }

    }

    public class InvoiceLineItem : ObservableObject
    {
        /// <summary>
        /// Each new item gets a fresh GUID string as its identifier.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string PosNumber { get; set; } = string.Empty;
        public string ArticleName { get; set; } = string.Empty;
        public string ArticleDescription { get; set; } = string.Empty;
        public string ArticleNumber { get; set; } = string.Empty;

        private decimal _quantity;
        public decimal Quantity
        {
            get => _quantity;
            set
            {
                if (_quantity != value)
                {
                    _quantity = value;
                    OnPropertyChanged(nameof(Quantity));
                    OnPropertyChanged(nameof(LineTotal));
                    OnPropertyChanged(nameof(VATAmount));
                    OnPropertyChanged(nameof(GrandLineTotal));
                }
            }
        }

        public string Unit { get; set; } = "Stk";

        public DateTime? ArticleStartDate { get; set; }

        public DateTime? ArticleEndDate { get; set; }

        private decimal _unitPrice;
        public decimal UnitPrice
        {
            get => _unitPrice;
            set
            {
                if (_unitPrice != value)
                {
                    _unitPrice = value;
                    OnPropertyChanged(nameof(UnitPrice));
                    OnPropertyChanged(nameof(LineTotal));
                    OnPropertyChanged(nameof(VATAmount));
                    OnPropertyChanged(nameof(GrandLineTotal));
                }
            }
        }

        /// <summary>
        /// Category text, category code and rate are independent properties, so changing one does
        /// not update the others. Their defaults all describe the same standard 19 percent case.
        /// </summary>
        public string VATCategory { get; set; } = "19% (Normalsatz)";
        public string VATReasonText { get; set; } = string.Empty;
        public string VATCategoryCode { get; set; } = "S";

        private decimal _vATRate = 19;
        public decimal VATRate
        {
            get => _vATRate;
            set
            {
                if (_vATRate != value)
                {
                    _vATRate = value;
                    OnPropertyChanged(nameof(VATRate));
                    // LineTotal is not notified here because the rate does not enter it.
                    OnPropertyChanged(nameof(VATAmount));
                    OnPropertyChanged(nameof(GrandLineTotal));
                }
            }
        }

        /// <summary>
        /// No rounding is applied. For example, 3 × 12.50 at 19 percent gives 37.50 net, 7.125 tax
        /// and 44.625 gross.
        /// </summary>
        public decimal LineTotal => Quantity * UnitPrice;

        public decimal VATAmount => LineTotal * VATRate / 100;

        public decimal GrandLineTotal => LineTotal + VATAmount;

    }

}

/*
 * Keeps a document's list of additional charges or discounts and offers add, create, remove and
 * clear operations on it. AdditionalChargesDataService saves and restores the whole object. Each
 * item carries amount, base, percentage and VAT fields, with defaults describing the 19 percent
 * standard rate.
 */
using System;
using System.Collections.Generic;
using GarriNia.UI.Core;

namespace GarriNia
{
    public class AdditionalChargesData : ObservableObject
    {
        public List<AdditionalChargeItem> AdditionalCharges { get; set; } = new List<AdditionalChargeItem>();

        // Methode, um neue AdditionalCharge hinzuzufügen
        public void AddAdditionalCharge(AdditionalChargeItem newCharge)
        {
            AdditionalCharges.Add(newCharge);
        }

        // Methode, um AdditionalCharge zu löschen
        public void RemoveAdditionalCharge(AdditionalChargeItem itemToDelete)
        {
            // Removes the first entry equal to the argument. AdditionalChargeItem does not
            // override Equals, so this matches by reference, and an item that is not in the list
            // leaves the list unchanged.
            AdditionalCharges.Remove(itemToDelete);
        }

        public void CreateAndAddAdditionalCharge()
        {
            AdditionalChargeItem newCharge = new AdditionalChargeItem();
            AdditionalCharges.Add(newCharge);
        }

        public void ResetAdditionalCharges()
        {
            AdditionalCharges.Clear();
        }
    }

    public class AdditionalChargeItem
    {
        public decimal ChargeAmount { get; set; }
        public decimal ChargeBasePrice { get; set; }
        public int ChargeID { get; set; } = 1;
        public decimal ChargePercentage { get; set; }
        public decimal ChargeVAT { get; set; } = 19;
        public string ChargeVATCategory { get; set; } = "19% (Normalsatz)";
        public string ChargeVATCategoryCode { get; set; } = "S";
        public string ChargeType { get; set; } = String.Empty;
        public string ChargeVATReasonText { get; set; } = String.Empty;
        public string ChargeReason { get; set; } = String.Empty;
        public string ReasonCode { get; set; } = String.Empty;
    }
}

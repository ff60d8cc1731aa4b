using System;
using GarriNia.UI.Core;

namespace GarriNia
{
    /// <summary>
    /// Free texts of the letter (salutation, intro, closing) and the prepaid and rounding amounts
    /// that the summary and the export subtract or add.
    /// </summary>
    public class MiscData : ObservableObject
    {
        public string SalutationText { get; set; } = string.Empty;
        public string IntroText { get; set; } = string.Empty;
        public string EndingText { get; set; } = string.Empty;
        public decimal? PrePaidAmount { get; set; }
        public decimal? RoundAmount { get; set; }

        public void ResetMiscData()
        {
            SalutationText = string.Empty;
            IntroText = string.Empty;
            EndingText = string.Empty;
            PrePaidAmount = null;
            RoundAmount = null;
        }
    }
}

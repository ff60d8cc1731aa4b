/*
 * Holds the editable header data of one invoice as a bindable object: numbers, dates, buyer and
 * delivery addresses, references and payment details. Most members are plain auto-properties that
 * raise no change notification. The payment account, buyer reference, buyer e-mail and buyer VAT
 * identifier work differently. They store the raw input, pass a normalized copy to a
 * ValidationMethods check and publish the result in a matching Is…Invalid flag, raising
 * notifications for both. ResetInvoiceData returns the fields to their initial values, and because
 * it goes through those setters it also clears the flags.
 */
using System;
using GarriNia.UI.Core;

namespace GarriNia
{
    public class InvoiceData : ObservableObject
    {

        public string InvoiceNumber { get; set; } = string.Empty;

        public DateTime? InvoiceDate { get; set; }

        /// <summary>
        /// Defaults to Rechnung, and ResetInvoiceData restores the same value.
        /// </summary>
        public InvoiceTypeCode InvoiceTypeCode { get; set; } = InvoiceTypeCode.Rechnung;

        /// <summary>
        /// The default is a display text with the code in parentheses, not a bare currency code.
        /// ResetInvoiceData restores this same text.
        /// </summary>
        public string VATAccountingCurrencyCode { get; set; } = "Euro (EUR)";

        /// <summary>
        /// This value is kept separately from InvoicingPeriodEndDate, and ResetInvoiceData clears
        /// both.
        /// </summary>
        public DateTime? InvoicePeriodEndDate { get; set; }

        /// <summary>
        /// Gibt an, ob die hinterlegten Zahlungsbedingungen in die Rechnung exportiert werden sollen.
        /// <para>
        /// BT-20
        /// </para>
        /// </summary>
        public bool UsePaymentTerms { get; set; }

        // || BG-19 INVOICING PERIOD | BT-73 Invoicing period start date [Rechnungszeitraum Beginn] ||
        public DateTime? InvoicingPeriodStartDate { get; set; }

        // || BG-19 INVOICING PERIOD | BT-74 Invoicing period end date [Rechnungszeitraum Ende] ||
        public DateTime? InvoicingPeriodEndDate { get; set; }



        /// <summary>
        /// Name des Rechnungsempfängers.
        /// <para>
        /// BT-44
        /// </para>
        /// </summary>
        public string BuyerName { get; set; } = string.Empty;

        /// <summary>
        /// Alternativer Name des Rechnungsempfängers.
        /// <para>
        /// BT-45
        /// </para>
        /// </summary>
        public string BuyerTradingName { get; set; } = string.Empty;

        /// <summary>
        /// Anlage-into.
        /// </summary>
        public string BuyerIdentifier { get; set; } = string.Empty;


        // ||  BG-9 INVOICE INFORMATION | BT-84 Payment account identifier [Zahlungskonto-Identifikator] ||
        private bool _isPaymentAccountIdentifierInvalid;
        /// <summary>
        /// Written by the PaymentAccountIdentifier setter. It notifies on every assignment, even
        /// when the value does not change.
        /// </summary>
        public bool IsPaymentAccountIdentifierInvalid
        {
            get { return _isPaymentAccountIdentifierInvalid; }
            set
            {
                _isPaymentAccountIdentifierInvalid = value;
                OnPropertyChanged(nameof(IsPaymentAccountIdentifierInvalid));
            }
        }
        private string _paymentAccountIdentifier = string.Empty;
        public string PaymentAccountIdentifier
        {
            get
            {
                return _paymentAccountIdentifier;
            }
            set
            {
                // Null is stored as an empty string, so the getter never returns null.
                _paymentAccountIdentifier = value ?? string.Empty;
                // Validation sees a trimmed, space-free, upper-cased copy, for example "de12 3456
                // 7890" becomes "DE1234567890". The stored value keeps the user's spacing.
                var normalizedIBAN = (value ?? string.Empty).Trim().Replace(" ", "").ToUpper();

                // Blank input (null, empty or spaces only) counts as valid, so an unfilled field
                // shows no error. This check runs on the raw value rather than on the normalized
                // copy.
                if (string.IsNullOrWhiteSpace(value))
                {
                    IsPaymentAccountIdentifierInvalid = false;
                }
                else
                {
                    IsPaymentAccountIdentifierInvalid = ValidationMethods.IsIBANInvalid(normalizedIBAN);
                }

                OnPropertyChanged(nameof(PaymentAccountIdentifier));
            }
        }

        public string BuyerStreetName { get; set; } = string.Empty;
        public string BuyerAlternativAdress { get; set; } = string.Empty;
        public string BuyerAdditionalStreetName { get; set; } = string.Empty;
        public string BuyerPostCode { get; set; } = string.Empty;
        public string BuyerCityName { get; set; } = string.Empty;
        public string BuyerCountrySubdivision { get; set; } = string.Empty;
        public string BuyerCountryCode { get; set; } = string.Empty;
        public string BuyerContactPoint { get; set; } = string.Empty;
        public string BuyerContactTelephoneNumber { get; set; } = string.Empty;

        // ||  BT-10 Buyer reference [Käuferreferenz] ||
        private bool _isLeitwegIDRequired;
        /// <summary>
        /// The setter only stores the flag and notifies. Within this class the flag is written only
        /// by ResetInvoiceData, which clears it just before LeitwegID.
        /// </summary>
        public bool IsLeitwegIDRequired
        {
            get { return _isLeitwegIDRequired; }
            set
            {
                _isLeitwegIDRequired = value;
                OnPropertyChanged(nameof(IsLeitwegIDRequired));
            }
        }
        private bool _isLeitwegIDInvalid;
        public bool IsLeitwegIDInvalid
        {
            get { return _isLeitwegIDInvalid; }
            set
            {
                _isLeitwegIDInvalid = value;
                OnPropertyChanged(nameof(IsLeitwegIDInvalid));
            }
        }
        private string? _leitwegID;
        public string LeitwegID
        {
            // The backing field may hold null, and the getter maps it to an empty string.
            get { return _leitwegID ?? string.Empty; }
            set
            {
                _leitwegID = value;
                // Uses the same normalization as the payment account: trim, remove all spaces,
                // upper-case. Here, however, the blank check runs on the normalized copy.
                var normalizedLeitwegID = (value ?? string.Empty).Trim().Replace(" ", "").ToUpper();

                if (string.IsNullOrWhiteSpace(normalizedLeitwegID))
                {
                    IsLeitwegIDInvalid = false;
                }
                else
                {
                    // The flag takes the result of IsLeitwegIDInvalid for the normalized text. The
                    // stored LeitwegID stays as entered.
                    IsLeitwegIDInvalid = ValidationMethods.IsLeitwegIDInvalid(normalizedLeitwegID);
                }

                OnPropertyChanged(nameof(LeitwegID));
            }
        }

        // ||  BT-16-00 Delivery information [Lieferinformationen]  "Empfänger" zum Aktualisieren des Tags ||
        public string DeliverToPartyName { get; set; } = string.Empty;
        public string DeliverToPartyIdentifier { get; set; } = string.Empty;
        public DateTime? ActualDeliveryDate { get; set; }

        public string DeliverToAddressLine1 { get; set; } = string.Empty;
        public string DeliverToAddressLine2 { get; set; } = string.Empty;
        public string DeliverToCityName { get; set; } = string.Empty;
        public string DeliverToPostCode { get; set; } = string.Empty;
        public string DeliverToCountrySubdivision { get; set; } = string.Empty;
        public string DeliverToCountryCode { get; set; } = string.Empty;

        // WICHTIG Diese Informationen HEIßEN NUR so und gehören eigentlich zu Rechnungsersteller

        // || BT-179-00 Invoiced object [Abgerechneter Vermögensgegenstand] ||
        public string InvoicedObjectIdentifier { get; set; } = string.Empty;

        /// <summary>
        /// Verwendete Zahlungskontiuon
        /// </summary>
        public string PaymentTerms { get; set; } = string.Empty;
        public string PaymentTermsDays { get; set; } = string.Empty;
        public string PaymentTermsPercent { get; set; } = string.Empty;

        /// <summary>
        /// Die Referenz auf das Polierdokument (Lieferschein)
        ///    BT-15-00
        /// </summary>
        public string DespatchAdviceReference { get; set; } = string.Empty;
        // || BT-29-01 Seller identifier [Verkäuferkennung] ||
        public string SellerIdentifier { get; set; } = string.Empty;

        // || BT-18-00 General project reference [Allgemeine Projektreferenz] ||
        public string ProjectReference { get; set; } = string.Empty;

        // || BT-12-00 General contract reference [Allgemeine Vertragsreferenz] ||
        public string ContractReference { get; set; } = string.Empty;

        // || BT-14-00 General order reference [Allgemeine Angebotsreferenz] ||
        public string SalesOrderReference { get; set; } = string.Empty;

        // || BT-13-00 General order reference [Allgemeine Bestellreferenz] ||
        public string PurchaseOrderReference { get; set; } = string.Empty;

        // || BT-17-00 General order reference [Allgemeine Auftragsreferenz] ||
        public string TenderOrLotReference { get; set; } = string.Empty;

        // || BT-81 Payment means type code [Code für die Zahlungsmethode] ||
        public PaymentMeansTypeCode PaymentMeansTypeCode { get; set; } = PaymentMeansTypeCode.SEPA_Überweisung;

        // || BT-89-00 SDD reference [SEPA-Mandatsreferenz]  ---->  Das ist eine SEPA Abbuchung!||
        public string MandateReference { get; set; } = string.Empty;

        // || BT-95-01 Purpose code [Verwendungszweck] ||
        public string PurposeOfUse { get; set; } = string.Empty;



        // ||  BT-34-01 Buyer electronic address identification scheme identifier [Käuferadresskennung] ||
        private string _buyerContactEmailAddress = string.Empty;
        private bool _isBuyerContactEmailAddressInvalid;
        /// <summary>
        /// Written only by the BuyerContactEmailAddress setter and by ResetInvoiceData through that
        /// setter. It notifies on every assignment.
        /// </summary>
        public bool IsBuyerContactEmailAddressInvalid
        {
            get { return _isBuyerContactEmailAddressInvalid; }
            set
            {
                _isBuyerContactEmailAddressInvalid = value;
                OnPropertyChanged(nameof(IsBuyerContactEmailAddressInvalid));
            }
        }
        public string BuyerContactEmailAddress
        {
            // Returns whatever was assigned, null included, unlike LeitwegID and
            // BuyerVATIdentifier, which map null to an empty string.
            get { return _buyerContactEmailAddress; }
            set
            {
                _buyerContactEmailAddress = value;
                // E-mail input is only trimmed and stripped of spaces before IsMailAddressInvalid
                // is called. It is not upper-cased, so the letter case passes through unchanged.
                string normalizedMailAddress = (value ?? string.Empty).Trim().Replace(" ", "");

                if (string.IsNullOrWhiteSpace(normalizedMailAddress))
                {
                    IsBuyerContactEmailAddressInvalid = false;
                }
                else
                {
                    IsBuyerContactEmailAddressInvalid = ValidationMethods.IsMailAddressInvalid(normalizedMailAddress);
                }

                OnPropertyChanged(nameof(BuyerContactEmailAddress));
            }
        }

        // ||  BT-31-00 Seller VAT Identifier [Verkäufer USt.-IdNr.] ||
        // Die eigentliche USt-IdNr. des Rechnungsempfänger!
        private bool _isBuyerVATIdentifierInvalid;
        private string? _BuyerVATIdentifier;
        public bool IsBuyerVATIdentifierInvalid
        {
            get { return _isBuyerVATIdentifierInvalid; }
            set
            {
                _isBuyerVATIdentifierInvalid = value;
                OnPropertyChanged(nameof(IsBuyerVATIdentifierInvalid));
            }
        }
        public string BuyerVATIdentifier
        {
            get
            {
                // The backing field may hold null after an assignment of null. The getter still
                // returns an empty string.
                return _BuyerVATIdentifier ?? string.Empty;
            }
            set
            {
                _BuyerVATIdentifier = value;
                // For example, " de 123 456 789 " becomes "DE123456789" before
                // IsVATIdentifierInvalid is called. An input that is empty after normalization
                // leaves the flag false.
                var normalizedVATIdentifier = (value ?? string.Empty).Trim().Replace(" ", "").ToUpper();

                if (string.IsNullOrWhiteSpace(normalizedVATIdentifier))
                {
                    IsBuyerVATIdentifierInvalid = false;
                }
                else
                {
                    IsBuyerVATIdentifierInvalid = ValidationMethods.IsVATIdentifierInvalid(normalizedVATIdentifier);
                }

                OnPropertyChanged(nameof(BuyerVATIdentifier));
            }
        }


        /// <summary>
        /// Restores the values set by the field initializers. Validated fields are reset through
        /// their setters, so their Invalid flags drop to false and change notifications fire. Plain
        /// auto-properties change without notification.
        /// </summary>
        public void ResetInvoiceData()
        {
            InvoiceNumber = string.Empty;
            InvoiceDate = null;
            InvoiceTypeCode = InvoiceTypeCode.Rechnung;
            VATAccountingCurrencyCode = "Euro (EUR)";

            InvoicePeriodEndDate = null;

            ProjectReference = string.Empty;
            ContractReference = string.Empty;
            PurchaseOrderReference = string.Empty;
            SalesOrderReference = string.Empty;
            TenderOrLotReference = string.Empty;
            InvoicedObjectIdentifier = string.Empty;
            PaymentTerms = string.Empty;
            UsePaymentTerms = false;
            PaymentTermsDays = string.Empty;
            PaymentTermsPercent = string.Empty;
            DespatchAdviceReference = string.Empty;

            SellerIdentifier = string.Empty;

            InvoicingPeriodStartDate = null;
            InvoicingPeriodEndDate = null;

            BuyerName = string.Empty;
            BuyerTradingName = string.Empty;
            BuyerIdentifier = string.Empty;

            BuyerStreetName = string.Empty;
            BuyerAlternativAdress = string.Empty;
            BuyerAdditionalStreetName = string.Empty;
            BuyerPostCode = string.Empty;
            BuyerCityName = string.Empty;
            BuyerCountrySubdivision = string.Empty;
            BuyerCountryCode = string.Empty;
            BuyerContactPoint = string.Empty;
            BuyerContactTelephoneNumber = string.Empty;

            DeliverToPartyName = string.Empty;
            DeliverToPartyIdentifier = string.Empty;
            ActualDeliveryDate = null;

            DeliverToAddressLine1 = string.Empty;
            DeliverToAddressLine2 = string.Empty;
            DeliverToCityName = string.Empty;
            DeliverToPostCode = string.Empty;
            DeliverToCountrySubdivision = string.Empty;
            DeliverToCountryCode = string.Empty;

            PaymentMeansTypeCode = PaymentMeansTypeCode.SEPA_Überweisung;
            MandateReference = string.Empty;
            PurposeOfUse = string.Empty;
            // Assigning an empty string here also sets IsPaymentAccountIdentifierInvalid to false
            // through the setter.
            PaymentAccountIdentifier = string.Empty;

            IsLeitwegIDRequired = false;
            // Resetting LeitwegID to empty sets IsLeitwegIDInvalid to false, independent of the
            // requirement flag cleared just before.
            LeitwegID = string.Empty;

            BuyerContactEmailAddress = string.Empty;
            // The e-mail and VAT identifier resets likewise clear their Invalid flags through the
            // setters.
            BuyerVATIdentifier = string.Empty;

        }
    }
}

/*
 * Holds the seller's master data for invoices. Name, address, payee, tax representative and
 * register details are plain properties. Six identifiers (account IBAN, tax number, e-mail, two
 * VAT IDs, BIC) have setters that validate the input. Each validating setter stores the value with
 * null turned into an empty string, sets one or two Is...Invalid flags through ValidationMethods,
 * then raises its own change notification. The flags also notify, so a bound view can mark the
 * field. Blank input clears the flags, and ResetData blanks every field.
 */
using System;
using GarriNia.UI.Core;

namespace GarriNia
{
    public class CompanyData : ObservableObject
    {
        #region private Felder

        //IsXxx
        private bool _isPaymentAccountIdentifierInvalid;
        private bool _isSellerTaxRegistrationIdentifierInvalid;
        private bool _isSellerTaxRegistrationIdentifierFormatInvalid;
        private bool _isSellerContactEmailAddressInvalid;
        private bool _isSellerVATIdentifierInvalid;
        private bool _isSellerTaxrepresentativeVATIdentifierInvalid;
        private bool _isPaymentServiceProviderIdentifierInvalid;

        //Xxx
        private string _paymentAccountIdentifier = string.Empty;
        private string _sellerTaxRegistrationIdentifier = string.Empty;
        private string _sellerContactEmailAddress = string.Empty;
        private string _sellerVATIdentifier = string.Empty;
        private string _sellerTaxrepresentativeVATIdentifier = string.Empty;
        private string _paymentServiceProviderIdentifier = string.Empty;

        #endregion

        #region com/seller/head - Seller + SellerTaxRepresentative
        /// <summary>
        /// Plain auto-properties. Assigning them raises no change notification, unlike the
        /// validated identifiers below.
        /// </summary>
        public string SellerName { get; set; } = string.Empty;
        public string SellerTradingName { get; set; } = string.Empty;
        public string SellerAdditionallegalinformation { get; set; } = string.Empty;
        public string SellerStreetName { get; set; } = string.Empty;
        public string SellerAdditionalStreetname { get; set; } = string.Empty;
        public string SellerCityName { get; set; } = string.Empty;
        public string SellerPostalCode { get; set; } = string.Empty;
        public string SellerCountrySubdivision { get; set; } = string.Empty;
        public string SellerCountryCode { get; set; } = string.Empty;
        public string SellerContactPoint { get; set; } = string.Empty;
        public string SellerContactTelephoneNumber { get; set; } = string.Empty;
        public string PayeeName { get; set; } = string.Empty;
        public string PayeeIdentifier { get; set; } = string.Empty;
        public string PayeeLegalRegistrationIdentifier { get; set; } = string.Empty;
        public string SellerTaxRepresentativeName { get; set; } = string.Empty;
        public string SellerTaxRepresentativeAddressLine1 { get; set; } = string.Empty;
        public string SellerTaxRepresentativeAddressLine2 { get; set; } = string.Empty;
        public string SellerTaxRepresentativeCity { get; set; } = string.Empty;
        public string SellerTaxRepresentativePostCode { get; set; } = string.Empty;
        public string SellerTaxRepresentativeCountrySubdivision { get; set; } = string.Empty;
        public string SellerTaxRepresentativeCountryCode { get; set; } = string.Empty;
        public string PaymentAccountName { get; set; } = string.Empty;
        public string CreditorIdentifier { get; set; } = string.Empty;
        public string SellerCEOName { get; set; } = string.Empty;
        public string SellerCommercialRegistrationNumber { get; set; } = string.Empty;
        public string SellerRegistrationOffice { get; set; } = string.Empty;
        public string SellerBaseCapital { get; set; } = string.Empty;

        #endregion

        #region Konstruktor, Get/Set + Reset

        /// <summary>
        /// Each flag setter notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsPaymentAccountIdentifierInvalid
        {
            get => _isPaymentAccountIdentifierInvalid;
            set { _isPaymentAccountIdentifierInvalid = value; OnPropertyChanged(nameof(IsPaymentAccountIdentifierInvalid)); }
        }

        public string PaymentAccountIdentifier
        {
            get => _paymentAccountIdentifier;
            set
            {
                // Stores the text as entered, except that null becomes empty. Spaces and case are
                // kept in the stored value and removed only for the check.
                _paymentAccountIdentifier = value ?? string.Empty;

                // Example: " de12 3456 " is stored unchanged but checked as "DE123456".
                // Whitespace-only input skips validation and clears the flag.
                if (string.IsNullOrWhiteSpace(value)) { IsPaymentAccountIdentifierInvalid = false; }
                else { var normalizedIBAN = (value ?? string.Empty).Trim().Replace(" ", "").ToUpper(); IsPaymentAccountIdentifierInvalid = ValidationMethods.IsIBANInvalid(normalizedIBAN); }

                // Raised after the flag, so a listener that reads the flag on this notification
                // sees the result of the current check.
                OnPropertyChanged(nameof(PaymentAccountIdentifier));
            }
        }

        /// <summary>
        /// True when ValidationMethods.IsTaxNumberInvalid rejected the trimmed tax number.
        /// </summary>
        public bool IsSellerTaxRegistrationIdentifierInvalid
        {
            get => _isSellerTaxRegistrationIdentifierInvalid;
            set { _isSellerTaxRegistrationIdentifierInvalid = value; OnPropertyChanged(nameof(IsSellerTaxRegistrationIdentifierInvalid)); }
        }

        /// <summary>
        /// The identifier setter always sets this to the same value as
        /// IsSellerTaxRegistrationIdentifierInvalid.
        /// </summary>
        public bool IsSellerTaxRegistrationIdentifierFormatInvalid
        {
            get => _isSellerTaxRegistrationIdentifierFormatInvalid;
            set { _isSellerTaxRegistrationIdentifierFormatInvalid = value; OnPropertyChanged(nameof(IsSellerTaxRegistrationIdentifierFormatInvalid)); }
        }

        public string SellerTaxRegistrationIdentifier
        {
            get => _sellerTaxRegistrationIdentifier;
            set
            {
                _sellerTaxRegistrationIdentifier = value ?? string.Empty;

                // Blank or whitespace input clears both tax-number flags without calling the
                // validator.
                if (string.IsNullOrWhiteSpace(value)) { IsSellerTaxRegistrationIdentifierInvalid = false; IsSellerTaxRegistrationIdentifierFormatInvalid = false; }
                else
                {
                    // The tax number is only trimmed before the check. Inner spaces and case are
                    // passed on to IsTaxNumberInvalid, unlike the other identifiers.
                    bool isInvalid = ValidationMethods.IsTaxNumberInvalid((value ?? string.Empty).Trim());
                    IsSellerTaxRegistrationIdentifierInvalid = isInvalid;
                    IsSellerTaxRegistrationIdentifierFormatInvalid = isInvalid;
                }

                // Notifies after both flags, so a view sees a consistent pair when this
                // notification arrives.
                OnPropertyChanged(nameof(SellerTaxRegistrationIdentifier));
            }
        }

        /// <summary>
        /// Reflects the last non-blank e-mail check; a blank address is treated as valid.
        /// </summary>
        public bool IsSellerContactEmailAddressInvalid
        {
            get => _isSellerContactEmailAddressInvalid;
            set { _isSellerContactEmailAddressInvalid = value; OnPropertyChanged(nameof(IsSellerContactEmailAddressInvalid)); }
        }

        public string SellerContactEmailAddress
        {
            get => _sellerContactEmailAddress;
            set
            {
                _sellerContactEmailAddress = value ?? string.Empty;

                // For the check, the e-mail is trimmed and its spaces removed, but its case is
                // kept. A value made only of spaces counts as blank and clears the flag.
                if (string.IsNullOrWhiteSpace(value)) { IsSellerContactEmailAddressInvalid = false; }
                else { var normalizedMailAddress = (value ?? string.Empty).Trim().Replace(" ", ""); IsSellerContactEmailAddressInvalid = ValidationMethods.IsMailAddressInvalid(normalizedMailAddress); }

                OnPropertyChanged(nameof(SellerContactEmailAddress));
            }
        }

        /// <summary>
        /// Set by the SellerVATIdentifier setter from IsVATIdentifierInvalid, using the normalised
        /// value.
        /// </summary>
        public bool IsSellerVATIdentifierInvalid
        {
            get => _isSellerVATIdentifierInvalid;
            set { _isSellerVATIdentifierInvalid = value; OnPropertyChanged(nameof(IsSellerVATIdentifierInvalid)); }
        }

        public string SellerVATIdentifier
        {
            get => _sellerVATIdentifier;
            set
            {
                // The stored VAT ID is upper-cased but not trimmed. For example, "de 123" is
                // stored as "DE 123" and checked as "DE123".
                _sellerVATIdentifier = (value ?? string.Empty).ToUpper();

                if (string.IsNullOrWhiteSpace(value)) { IsSellerVATIdentifierInvalid = false; }
                else { var normalizedVATIdentifier = (value ?? string.Empty).Trim().Replace(" ", "").ToUpper(); IsSellerVATIdentifierInvalid = ValidationMethods.IsVATIdentifierInvalid(normalizedVATIdentifier); }

                // The value's notification comes last, after IsSellerVATIdentifierInvalid has
                // already raised its own.
                OnPropertyChanged(nameof(SellerVATIdentifier));
            }
        }

        /// <summary>
        /// Tracks the tax representative's VAT ID the same way IsSellerVATIdentifierInvalid tracks
        /// the seller's.
        /// </summary>
        public bool IsSellerTaxrepresentativeVATIdentifierInvalid
        {
            get => _isSellerTaxrepresentativeVATIdentifierInvalid;
            set { _isSellerTaxrepresentativeVATIdentifierInvalid = value; OnPropertyChanged(nameof(IsSellerTaxrepresentativeVATIdentifierInvalid)); }
        }

        public string SellerTaxrepresentativeVATIdentifier
        {
            get => _sellerTaxrepresentativeVATIdentifier;
            set
            {
                // Same normalisation as SellerVATIdentifier, checked with the same
                // IsVATIdentifierInvalid.
                _sellerTaxrepresentativeVATIdentifier = (value ?? string.Empty).ToUpper();

                if (string.IsNullOrWhiteSpace(value)) { IsSellerTaxrepresentativeVATIdentifierInvalid = false; }
                else { var normalizedVATIdentifier = (value ?? string.Empty).Trim().Replace(" ", "").ToUpper(); IsSellerTaxrepresentativeVATIdentifierInvalid = ValidationMethods.IsVATIdentifierInvalid(normalizedVATIdentifier); }

                OnPropertyChanged(nameof(SellerTaxrepresentativeVATIdentifier));
            }
        }

        /// <summary>
        /// Holds the IsBICInvalid result for the last non-blank PaymentServiceProviderIdentifier.
        /// </summary>
        public bool IsPaymentServiceProviderIdentifierInvalid
        {
            get => _isPaymentServiceProviderIdentifierInvalid;
            set { _isPaymentServiceProviderIdentifierInvalid = value; OnPropertyChanged(nameof(IsPaymentServiceProviderIdentifierInvalid)); }
        }

        public string PaymentServiceProviderIdentifier
        {
            get => _paymentServiceProviderIdentifier;
            set
            {
                // The BIC is stored upper-cased with its spaces kept. The check uses the trimmed,
                // space-free form, so "abcd de ff" is checked as "ABCDDEFF".
                _paymentServiceProviderIdentifier = (value ?? string.Empty).ToUpper();

                // Whitespace-only input is stored as it is but skips IsBICInvalid and clears the
                // flag.
                if (string.IsNullOrWhiteSpace(value)) { IsPaymentServiceProviderIdentifierInvalid = false; }
                else { var normalizedBIC = (value ?? string.Empty).Trim().Replace(" ", "").ToUpper(); IsPaymentServiceProviderIdentifierInvalid = ValidationMethods.IsBICInvalid(normalizedBIC); }

                OnPropertyChanged(nameof(PaymentServiceProviderIdentifier));
            }
        }

        /// <summary>
        /// Clears every field to empty. The plain properties change without notifying. The six
        /// validated properties are assigned last, which resets all seven flags to false and raises
        /// notifications for both the flags and the values.
        /// </summary>
        public void ResetData()
        {
            SellerName = String.Empty;
            SellerTradingName = String.Empty;
            SellerAdditionallegalinformation = String.Empty;
            SellerStreetName = String.Empty;
            SellerAdditionalStreetname = String.Empty;
            SellerCityName = String.Empty;
            SellerPostalCode = String.Empty;
            SellerCountrySubdivision = String.Empty;
            SellerCountryCode = String.Empty;
            SellerContactPoint = String.Empty;
            SellerContactTelephoneNumber = String.Empty;
            PayeeName = String.Empty;
            PayeeIdentifier = String.Empty;
            PayeeLegalRegistrationIdentifier = String.Empty;
            SellerTaxRepresentativeName = String.Empty;
            SellerTaxRepresentativeAddressLine1 = String.Empty;
            SellerTaxRepresentativeAddressLine2 = String.Empty;
            SellerTaxRepresentativeCity = String.Empty;
            SellerTaxRepresentativePostCode = String.Empty;
            SellerTaxRepresentativeCountrySubdivision = String.Empty;
            SellerTaxRepresentativeCountryCode = String.Empty;
            PaymentAccountName = String.Empty;
            CreditorIdentifier = String.Empty;
            SellerCEOName = String.Empty;
            SellerCommercialRegistrationNumber = String.Empty;
            SellerRegistrationOffice = String.Empty;
            SellerBaseCapital = String.Empty;
            PaymentAccountIdentifier = String.Empty;
            SellerTaxRegistrationIdentifier = String.Empty;
            SellerContactEmailAddress = String.Empty;
            SellerVATIdentifier = String.Empty;
            SellerTaxrepresentativeVATIdentifier = String.Empty;
            PaymentServiceProviderIdentifier = String.Empty;
        }
        #endregion
    }
}

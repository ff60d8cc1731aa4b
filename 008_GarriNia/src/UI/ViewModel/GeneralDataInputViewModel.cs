/*
 * Binds an invoice entry form to the InvoiceData held by an InvoiceDataService, offering list
 * indices for combo boxes, flags for checkboxes, and Save and Reset commands. The index properties
 * translate between a selected position and a stored string or enum value, reading InvoiceData on
 * every get, so they follow any change that raises PropertyChanged. Saving checks each required
 * field by reflection and asks the user whether to go on if one is empty. It then raises
 * RequestSave followed by OnRequestCloseTaskPane for the view to handle. Reset clears the data
 * after confirmation, passes this view model to ViewActions and refreshes every binding at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GarriNia.Properties;
using GarriNia.UI.Core;
using GarriNia.UI.View;
using GarriNia.UI.ViewModel;

namespace GarriNia.UI.ViewModel
{
    public class GeneralDataInputViewModel : ObservableObject, IDisposable
    {
        // Das verbindende Daten-Objekt
        public InvoiceDataService _InvoiceDataService;

        /// <summary>
        /// Taken from the running WPF Application when there is one; otherwise the dispatcher of
        /// the thread that constructs the view model.
        /// </summary>
        private readonly Dispatcher _uiDispatcher;

        /// <summary>
        /// Not cached: each access goes to the service, so every index getter below sees whatever
        /// InvoiceData instance the service holds now.
        /// </summary>
        public InvoiceData InvoiceData
        {
            get { return _InvoiceDataService.InvoiceData; }
        }

        /// <summary>
        /// Raised only by ExecuteSave, after validation passes or the user agrees to save with
        /// missing fields; the subscriber does the actual writing.
        /// </summary>
        public event Action RequestSave;
        /// <summary>
        /// Raised right after RequestSave in the same call, so a handler can rely on the save
        /// having been requested first.
        /// </summary>
        public event Action OnRequestCloseTaskPane;

        public ICommand SaveCommand { get; }
        public ICommand ResetCommand { get; }

        /// <summary>
        /// Keys are InvoiceData property names and values say whether the field is mandatory;
        /// ExecuteSave looks each key up by reflection and skips any key without a matching
        /// property.
        /// </summary>
        public Dictionary<string, bool> RequiredFields { get; private set; }

        #region "Konstruktor"
        public GeneralDataInputViewModel(string docID, InvoiceDataService invoiceDataService)
        {
            this._InvoiceDataService = invoiceDataService;
            this._uiDispatcher = System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            RequiredFields = ProfileRequirements.InvoiceIsRequiredList();

            // Befehle initialisieren
            SaveCommand = new RelayCommand(ExecuteSave);
            ResetCommand = new RelayCommand(ExecuteReset);
        }
        #endregion

        #region Datenbindung via-Properties

        /// <summary>
        /// Item lists for the combo boxes; the Selected...Index properties below translate
        /// positions in these same lists.
        /// </summary>
        public List<string> States { get; } = GeneralData.States;
        public List<string> Countries { get; } = GeneralData.Countries;
        public List<string> Currencies { get; } = GeneralData.Currencies;

        /// <summary>
        /// This array and InvoiceTypeCodes both come from Enum.GetValues in the same order, so
        /// position n in the displayed descriptions is InvoiceTypeValues[n].
        /// </summary>
        private InvoiceTypeCode[] InvoiceTypeValues { get; } = (InvoiceTypeCode[])Enum.GetValues(typeof(InvoiceTypeCode));
        public List<string> InvoiceTypeCodes { get; } =
            Enum.GetValues(typeof(InvoiceTypeCode))
            .Cast<InvoiceTypeCode>()
            .Select(e => e.GetDescription())
            .ToList();

        /// <summary>
        /// Paired with PaymentMeansTypeCodes in the same way: the description list and the value
        /// array share one order.
        /// </summary>
        private PaymentMeansTypeCode[] PaymentMeansTypeValues { get; } = (PaymentMeansTypeCode[])Enum.GetValues(typeof(PaymentMeansTypeCode));
        public List<string> PaymentMeansTypeCodes { get; } =
            Enum.GetValues(typeof(PaymentMeansTypeCode))
            .Cast<PaymentMeansTypeCode>()
            .Select(e => e.GetDescription())
            .ToList();

        /// <summary>
        /// The getter gives -1 when the stored code is empty or not in Countries. In the setter,
        /// index 3 stores Countries[3], while -1 or any index past the end stores an empty string
        /// and so clears the field.
        /// </summary>
        [ResetToDefault(-1)]
        public int SelectedBuyerCountryCodeIndex
        {
            get => Countries.IndexOf(InvoiceData.BuyerCountryCode);
            set
            {
                if (value >= 0 && value < Countries.Count)
                {
                    InvoiceData.BuyerCountryCode = Countries[value];
                }
                else
                {
                    InvoiceData.BuyerCountryCode = string.Empty;
                }
                OnPropertyChanged(nameof(SelectedBuyerCountryCodeIndex));
            }
        }

        /// <summary>
        /// Same scheme as the country index, against the States list.
        /// </summary>
        [ResetToDefault(-1)]
        public int SelectedBuyerCountrySubdivisionIndex
        {
            get => States.IndexOf(InvoiceData.BuyerCountrySubdivision);
            set
            {
                if (value >= 0 && value < States.Count)
                {
                    InvoiceData.BuyerCountrySubdivision = States[value];
                }
                else
                {
                    InvoiceData.BuyerCountrySubdivision= string.Empty;
                }
                OnPropertyChanged(nameof(SelectedBuyerCountrySubdivisionIndex));
            }
        }

        [ResetToDefault(-1)]
        public int SelectedDeliverToCountryCodeIndex
        {
            get => Countries.IndexOf(InvoiceData.DeliverToCountryCode);
            set
            {
                if (value >= 0 && value < Countries.Count)
                {
                    InvoiceData.DeliverToCountryCode = Countries[value];
                }
                else
                {
                    InvoiceData.DeliverToCountryCode = string.Empty;
                }
                OnPropertyChanged(nameof(SelectedDeliverToCountryCodeIndex));
            }
        }

        [ResetToDefault(-1)]
        public int SelectedDeliverToCountrySubdivisionIndex
        {
            get => States.IndexOf(InvoiceData.DeliverToCountrySubdivision);
            set
            {
                if (value >= 0 && value < States.Count)
                {
                    InvoiceData.DeliverToCountrySubdivision = States[value];
                }
                else
                {
                    InvoiceData.DeliverToCountrySubdivision = string.Empty;
                }
                OnPropertyChanged(nameof(SelectedDeliverToCountrySubdivisionIndex));
            }
        }

        /// <summary>
        /// Same mapping, but the chosen currency is stored in VATAccountingCurrencyCode.
        /// </summary>
        [ResetToDefault(-1)]
        public int SelectedCurrencyIndex
        {
            get => Currencies.IndexOf(InvoiceData.VATAccountingCurrencyCode);
            set
            {
                if (value >= 0 && value < Currencies.Count)
                {
                    InvoiceData.VATAccountingCurrencyCode = Currencies[value];
                }
                else
                {
                    InvoiceData.VATAccountingCurrencyCode = string.Empty;
                }
                OnPropertyChanged(nameof(SelectedCurrencyIndex));
            }
        }

        /// <summary>
        /// Unlike the string lists, -1 does not clear the value but falls back to
        /// InvoiceTypeCode.Rechnung. Any other out-of-range index leaves the stored code unchanged,
        /// and PropertyChanged is still raised.
        /// </summary>
        [ResetToDefault(1)]
        public int SelectedInvoiceTypeCodeIndex
        {
            get => Array.IndexOf(InvoiceTypeValues, InvoiceData.InvoiceTypeCode);
            set
            {
                if (value == -1)
                {
                    InvoiceData.InvoiceTypeCode = InvoiceTypeCode.Rechnung;
                }
                else if (value >= 0 && value < InvoiceTypeValues.Length)
                {
                    InvoiceData.InvoiceTypeCode = InvoiceTypeValues[value];
                }

                OnPropertyChanged(nameof(SelectedInvoiceTypeCodeIndex));
            }
        }

        /// <summary>
        /// -1 falls back to Lastschrift; the range check that follows fails for -1, so it cannot
        /// overwrite that fallback.
        /// </summary>
        [ResetToDefault(0)]
        public int SelectedPaymentMeansTypeCodeIndex
        {
            get => Array.IndexOf(PaymentMeansTypeValues, InvoiceData.PaymentMeansTypeCode);
            set
            {
                if (value == -1)
                {
                    InvoiceData.PaymentMeansTypeCode = PaymentMeansTypeCode.Lastschrift;
                }

                if (value >= 0 && value < PaymentMeansTypeValues.Length)
                {
                    InvoiceData.PaymentMeansTypeCode = PaymentMeansTypeValues[value];
                }

                // The IsRequiredPaymentInfo setter ignores the assigned value and recomputes from
                // the payment code just stored; negating only triggers that recomputation and its
                // notification.
                IsRequiredPaymentInfo = !IsRequiredPaymentInfo;

                OnPropertyChanged(nameof(SelectedPaymentMeansTypeCodeIndex));
            }
        }

        #endregion

        #region Checkboxen definieren
        /// <summary>
        /// Starts false; ExecuteSave sets it true before checking and ExecuteReset sets it false
        /// again.
        /// </summary>
        private bool _showValidationErrors;
        public bool ShowValidationErrors
        {
            // Hiermit werden die Errors im XAML getriggert.
            get { return _showValidationErrors; }
            set
            {
                _showValidationErrors = value;
                OnPropertyChanged(nameof(ShowValidationErrors));
            }
        }

        private bool _hideOptionalFields;
        public bool HideOptionalFields
        {
            // Hiermit wird über das Visability-Binding im XAML die Sichtbarkeit gesteuert
            get { return _hideOptionalFields; }
            set
            {
                if (_hideOptionalFields != value)
                {
                    _hideOptionalFields = value;
                    OnPropertyChanged(nameof(HideOptionalFields));
                }
            }
        }

        /// <summary>
        /// No backing field: reads and writes InvoiceData.UsePaymentTerms directly, so a reset of
        /// InvoiceData shows here after the next binding refresh.
        /// </summary>
        public bool EnableSkontoFields // Wird auch im UI bei einigen Feldern gepflegt.
        {
            get { return InvoiceData.UsePaymentTerms; }
            set
            {
                if (InvoiceData.UsePaymentTerms != value)
                {
                    InvoiceData.UsePaymentTerms = value;
                    OnPropertyChanged(nameof(EnableSkontoFields));
                }
            }
        }

        private bool _isRequiredPaymentInfo;
        public bool IsRequiredPaymentInfo
        {
            get { return _isRequiredPaymentInfo; }
            // Whatever is assigned, the result depends only on InvoiceData.PaymentMeansTypeCode:
            // true for Belastungsbuchung, Lastschrift and SEPA_direct_debit, false for every other
            // code.
            set
            {
                switch (InvoiceData.PaymentMeansTypeCode)
                {
                    case PaymentMeansTypeCode.Belastungsbuchung:
                    case PaymentMeansTypeCode.Lastschrift:
                    case PaymentMeansTypeCode.SEPA_direct_debit:
                        _isRequiredPaymentInfo = true;
                        break;
                    default:
                        _isRequiredPaymentInfo = false;
                        break;
                }
                OnPropertyChanged(nameof(IsRequiredPaymentInfo));
            }
        }

        #endregion

        #region Zentrale Funktion "Execute-Funktionen"

        /// <summary>
        /// Nimmt die Eingaben im UI und schreibt diese in die XML-Objekte
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteSave(object? parameter)
        {
            // Pflichtfelder prüfen
            // Turned on before the check so the XAML marks empty required fields even when the
            // user saves anyway.
            ShowValidationErrors = true;

            // Set at the first required field that counts as empty, and the loop stops there.
            bool requiredFieldMissing = false;
            foreach (KeyValuePair<string, bool> field in RequiredFields)
            {
                if (!field.Value)
                {
                    continue; // Feld nicht pflichtig -> ist egal, ob es ausgefüllt ist.
                }
                PropertyInfo? prop = typeof(InvoiceData).GetProperty(field.Key);

                if (prop == null)
                {
                    continue; // Property nicht gefunden
                }

                var propValue = prop.GetValue(this.InvoiceData);
                // Empty means null, a blank string, DateTime.MinValue or an int of zero or less; a
                // value of any other type, such as an enum, counts as filled.
                var isTextBoxInvalid = false;

                if (propValue == null)
                {
                    isTextBoxInvalid = true;
                }
                else if (propValue is string s)
                {
                    isTextBoxInvalid = string.IsNullOrWhiteSpace(s);
                }
                else if (propValue is DateTime dt)
                {
                    isTextBoxInvalid = dt == DateTime.MinValue;
                }
                else if (propValue is int i)
                {
                    isTextBoxInvalid = i <= 0;
                }

                // Worked case for the exemptions below: with LeitwegID empty but BuyerIdentifier
                // and BuyerContactEmailAddress both filled, LeitwegID is skipped. With LeitwegID
                // filled, an empty BuyerIdentifier or e-mail address is skipped instead. Only when
                // neither holds does the field count as missing.
                if (isTextBoxInvalid)
                {
                    // Sonderfall LeitwegID
                    // Die Sachbearbeiterin ist eine neue Business-Term in einer XRECHNUNG 3.0
                    // (und daher bei W-Pferd noch nicht herausprogrammiert)
                    // Wurde sie angegeben, sind BuyerIdentifier und BuyerContactEmailAddress nicht mehr Pflicht.
                    if (field.Key == nameof(InvoiceData.LeitwegID))
                    {
                        // Zugriff auf die anderen Eigenschaften im generischen InvoiceData-Objekt
                        var buyerIdentifier = typeof(InvoiceData).GetProperty(nameof(InvoiceData.BuyerIdentifier))?.GetValue(this.InvoiceData) as string;
                        var buyerContactEmailAddress = typeof(InvoiceData).GetProperty(nameof(InvoiceData.BuyerContactEmailAddress))?.GetValue(this.InvoiceData) as string;

                        if (!string.IsNullOrWhiteSpace(buyerIdentifier) && !string.IsNullOrWhiteSpace(buyerContactEmailAddress))
                        {
                            isTextBoxInvalid = false;
                            continue;
                        }
                    }

                    if (field.Key == nameof(InvoiceData.BuyerIdentifier) || field.Key == nameof(InvoiceData.BuyerContactEmailAddress))
                    {
                        var leitwegID = typeof(InvoiceData).GetProperty(nameof(InvoiceData.LeitwegID))?.GetValue(this.InvoiceData) as string;
                        if (!string.IsNullOrWhiteSpace(leitwegID))
                        {
                            isTextBoxInvalid = false;
                            continue;
                        }
                    }

                    requiredFieldMissing = true;
                    break; // Schleife frühzeitig beenden, sobald ein Fehler gefunden wurde
                }
            }

            // Missing fields do not block the save: answering Yes goes on to RequestSave, and any
            // other answer returns with the markings left visible.
            if (requiredFieldMissing)
            {
                var result = System.Windows.MessageBox.Show(MessageTexts.MissingRequiredData_Text,
                     MessageTexts.MissingRequiredData_Title, MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (result != MessageBoxResult.Yes)
                {
                    return; // Abbruch vom Benutzer
                }
            }
            // Event an die View auslösen
            RequestSave?.Invoke();
            OnRequestCloseTaskPane?.Invoke();
        }

        /// <summary>
        /// Nothing changes unless the user answers Yes.
        /// </summary>
        private void ExecuteReset(object? parameter)
        {
            var result = System.Windows.MessageBox.Show(MessageTexts.ResetData_Text, MessageTexts.ResetData_Title,
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // The error markings go off first, so fields emptied by the reset are not shown as
                // errors.
                ShowValidationErrors = false;
                InvoiceData.ResetInvoiceData();
                ViewActions.ResetAllValidationFlags(this);     // Alle ValidationMarks zurücksetzen
                ViewActions.ResetMarkedProperties(this);       // Alle Defaultwerte wiederherstellen
                // A null property name tells WPF that every property changed, which re-reads all
                // index getters against the reset InvoiceData.
                OnPropertyChanged(null); // Damit Datenbindungen explizit aktualisieren.
            }
        }
        #endregion

        /// <summary>
        /// Empty; disposing releases nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

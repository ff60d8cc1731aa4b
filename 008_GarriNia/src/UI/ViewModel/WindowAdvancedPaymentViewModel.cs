/*
 * Backs a window that lists advance payments and lets the user add or delete them, mirroring
 * AdvancedPaymentDataService.AdvancedPaymentData. The list is rebuilt on the UI thread when the
 * service raises DataLoaded. Form input is held as raw strings plus a nullable date. AddPosition
 * validates that input, builds an item with the next free ID and the selected VAT option, stores
 * it in the service and the list, raises SaveRequested and clears the form. DeletePosition removes
 * an item from both and also raises SaveRequested.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json;
using System.Windows.Input;
using System.Windows.Threading;
using GarriNia.UI.Core;

namespace GarriNia.UI.ViewModel;

public class WindowAdvancedPaymentViewModel : ObservableObject
{
    private readonly AdvancedPaymentDataService _advancedPaymentDataService;
    private readonly Dispatcher _uiDispatcher;

    private int _SelectedVATRateIndex;
    private string? _textVATReason;
    private string? _textName;
    private string? _textPaymentAmount;
    private string? _textAdditionalText;
    private DateTime? _paymentDate;
    private string? _textInvoiceNumber;

    public ObservableCollection<AdvancedPaymentItem> AdvancedPayments { get; set; }

    /// <summary>
    /// These names fill the VAT combo box, but the selected index is resolved against
    /// GeneralData.VATOptions, so both lists have to be in the same order.
    /// </summary>
    public List<string> VATRate { get; } = GeneralData.VATCategories;
    public event Action? SaveRequested;

    public ICommand DeleteCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand AddCommand { get; }

    public WindowAdvancedPaymentViewModel(AdvancedPaymentDataService advancedPaymentDataService)
    {
        _advancedPaymentDataService = advancedPaymentDataService;
        var loadedData = _advancedPaymentDataService.AdvancedPaymentData.AdvancedPayments;

        AdvancedPayments = new ObservableCollection<AdvancedPaymentItem>(loadedData);
        // Dispatcher of the creating thread, used by OnDataLoaded to rebuild the bound list there.
        _uiDispatcher = Dispatcher.CurrentDispatcher;
        _advancedPaymentDataService.DataLoaded += OnDataLoaded;

        AddCommand = new RelayCommand(AddPosition);
        CancelCommand = new RelayCommand(ExecuteCancel);
        DeleteCommand = new RelayCommand(DeletePosition);
    }

    public int SelectedVATRateIndex
    {
        get => _SelectedVATRateIndex;
        set
        {
            if (_SelectedVATRateIndex == value)
                return;

            _SelectedVATRateIndex = value;

            // Choosing an option that needs no exemption reason clears the reason text before the
            // dependent properties are notified.
            if (!IsVATReasonRequired)
                TextVATReason = string.Empty;

            OnPropertyChanged(nameof(SelectedVATRateIndex));
            OnPropertyChanged(nameof(IsVATReasonRequired));
            OnPropertyChanged(nameof(VATReasonHasError));
        }
    }

    /// <summary>
    /// Null for an index outside GeneralData.VATOptions, which AddPosition treats as incomplete
    /// input.
    /// </summary>
    private VATOption? SelectedVATOption => _SelectedVATRateIndex >= 0 && _SelectedVATRateIndex < GeneralData.VATOptions.Count
                                            ? GeneralData.VATOptions[_SelectedVATRateIndex]
                                            : null;

    public bool IsVATReasonRequired => SelectedVATOption?.RequiresExemptionReason == true;

    public bool VATReasonHasError => ShowValidationErrors &&
                                      IsVATReasonRequired &&
                                      string.IsNullOrWhiteSpace(TextVATReason);

    public string TextVATReason
    {
        get => _textVATReason ?? string.Empty;
        set
        {
            if (_textVATReason == value)
                return;

            _textVATReason = value;
            OnPropertyChanged(nameof(TextVATReason));
            OnPropertyChanged(nameof(VATReasonHasError));
        }
    }

    public string TextName
    {
        get => _textName ?? string.Empty;
        set
        {
            _textName = value;
            OnPropertyChanged(nameof(TextName));
        }
    } 

    public string TextPaymentAmount
    {
        get => _textPaymentAmount ?? string.Empty;
        set 
        {
            _textPaymentAmount = value;
            OnPropertyChanged(nameof(TextPaymentAmount));
        }
    }

    public string TextAdditionalText
    {
        get => _textAdditionalText ?? string.Empty;
        set
        {
            _textAdditionalText = value;
            OnPropertyChanged(nameof(TextAdditionalText));
        }
    }

    public DateTime? PaymentDate
    {
        get => _paymentDate;
        set
        {
            _paymentDate = value;
            OnPropertyChanged(nameof(PaymentDate));
        }
    } 

    public string TextInvoiceNumber
    {
        get => _textInvoiceNumber ?? string.Empty;
        set
        {
            _textInvoiceNumber = value;
            OnPropertyChanged(nameof(TextInvoiceNumber));
        }
    }

    private void OnDataLoaded()
    {
        // Blocking Invoke rebuilds the bound collection on the UI thread; a null list leaves it
        // empty.
        _uiDispatcher.Invoke(() =>
        {
            // 1. Liste leeren
            AdvancedPayments.Clear();

            // 2. Daten erneut aus der geladenen Liste holen
            var data = _advancedPaymentDataService.AdvancedPaymentData.AdvancedPayments;

            // 3. Einzeln hinzufügen (Aktualisiert die UI)
            if (data != null)
            {
                foreach (var item in data)
                {
                    AdvancedPayments.Add(item);
                }
            }
        });
    }

    /// <summary>
    /// Nullable backing field, so the first assignment, even of false, counts as a change and
    /// notifies.
    /// </summary>
    private bool? _showValidationErrors;
    public bool ShowValidationErrors
    {
        get => _showValidationErrors ?? false;
        set
        {
            if (value == _showValidationErrors) return;
            _showValidationErrors = value;

            OnPropertyChanged(nameof(ShowValidationErrors));
            OnPropertyChanged(nameof(VATReasonHasError));
        }
    }

    private bool? _hideOptionalFields;
    public bool HideOptionalFields
    {
        get => _hideOptionalFields ?? false;
        set
        {
            if (_hideOptionalFields == value) return;
            _hideOptionalFields = value;

            OnPropertyChanged(nameof(HideOptionalFields));
        }
    }

    private void AddPosition(object parameter)
    {
        // Set before the checks so a missing VAT reason is marked even when the method returns
        // early.
        ShowValidationErrors = true;

        var selectedVAT = SelectedVATOption;
        // Invoice number, name, amount, date and a valid VAT option are required; the additional
        // text is optional.
        var isDataComplete = !string.IsNullOrWhiteSpace(TextInvoiceNumber) &&
            !string.IsNullOrWhiteSpace(TextName) &&
            !string.IsNullOrWhiteSpace(TextPaymentAmount) &&
            PaymentDate.HasValue &&
            selectedVAT != null;

        var isVATReasonValid = !IsVATReasonRequired || !string.IsNullOrWhiteSpace(TextVATReason);
        if (!isDataComplete || !isVATReasonValid)
        {
            return;
        }

        // An amount that does not parse as a decimal under the current culture aborts without a
        // message.
        if (!decimal.TryParse(TextPaymentAmount, out var amount))
            return;

        var vat = selectedVAT!;
        // Name and invoice number are trimmed, the additional text is stored as typed, and reason
        // text is kept only for options that need one.
        var advancedPayment = new AdvancedPaymentItem
        {
            AdvancedPaymentID = GetNewAdvancedPaymentID(),
            PaymentAmount = amount,
            AdditionalText = TextAdditionalText,
            PaymentDate = PaymentDate,
            Name = TextName.Trim(),
            InvoiceNumber = TextInvoiceNumber.Trim(),
            VATCategory = vat.DisplayName,
            VATRate = vat.Rate,
            VATCategoryCode = vat.CategoryCode,
            VATReasonText = vat.RequiresExemptionReason ? TextVATReason.Trim() : string.Empty
        };

        // Stored in the service first and then shown in the list; SaveRequested is raised after
        // both, and the form is cleared last.
        _advancedPaymentDataService.AdvancedPaymentData.AddAdvancedPayment(advancedPayment);
        AdvancedPayments.Add(advancedPayment);
        SaveRequested?.Invoke();
        ShowValidationErrors = false;
        EmptyFields();
    }

    /// <summary>
    /// The ID is one above the highest ID listed, so it stays unique after a deletion.
    /// </summary>
    private int GetNewAdvancedPaymentID()
    {
        // Example: payments with IDs 2 and 7 give 8; an empty list gives 1.
        if (AdvancedPayments.Count > 0)
            return AdvancedPayments.Max(p => p.AdvancedPaymentID) + 1;
        else
            return 1;
    }

    /// <summary>
    /// Also hides validation errors, so the cleared form shows no missing-field markers.
    /// </summary>
    private void EmptyFields()
    {
        TextAdditionalText = string.Empty;
        TextInvoiceNumber = string.Empty;
        TextName = string.Empty;
        TextPaymentAmount = string.Empty;
        PaymentDate = null;
        TextVATReason = string.Empty;
        ShowValidationErrors = false;
      }

    private void DeletePosition(object parameter)
    {
        // The view passes the row's item; any other parameter is ignored.
        if (parameter is AdvancedPaymentItem itemToDelete)
        {
            AdvancedPayments.Remove(itemToDelete);
            _advancedPaymentDataService.AdvancedPaymentData.RemoveAdvancedPayment(itemToDelete);
            SaveRequested?.Invoke();
        }
    }

    private void ExecuteCancel(object parameter)
    {
        if (parameter is System.Windows.Window window)
        {
            window.Close();
        }
    }
}

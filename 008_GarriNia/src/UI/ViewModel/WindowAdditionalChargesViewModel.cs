/*
 * Backs a window that lists allowances and charges and lets the user add or delete them. The list
 * mirrors AdditionalChargesDataService.AdditionalChargesData and is rebuilt on the UI thread
 * whenever the service raises DataLoaded. Entry fields are kept as raw strings: amount, base price
 * and percentage recalculate each other, and the reason-code list switches with the charge type.
 * AddPosition validates the fields, builds an item with the next free ID, stores it in the service
 * and the list, raises SaveRequested and clears the form. DeletePosition removes an item from both
 * and also raises SaveRequested.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows.Input;
using System.Windows.Threading;
using GarriNia.UI.Core;

namespace GarriNia.UI.ViewModel;

public class WindowAdditionalChargesViewModel : ObservableObject
{
    private readonly AdditionalChargesDataService _additionalChargesDataService;
    private readonly Dispatcher _uiDispatcher;
    private int _SelectedChargeTypeIndex;
    /// <summary>
    /// Index into ChargeReasonCode, whose contents depend on the selected charge type.
    /// </summary>
    private int _SelectedReasonCode;
    private int _SelectedChargeVATCategoryIndex;
    private string? _textChargeVATReason;
    private string? _textChargeAmount;
    private string? _textChargeBasePrice;
    private string? _textChargeReason;
    private string? _textChargePercentage;
    /// <summary>
    /// Guard set while one recalculation method writes the other field, so that write does not
    /// start the reverse recalculation and loop.
    /// </summary>
    private bool _isUpdating;

    public ObservableCollection<AdditionalChargeItem> AdditionalCharges { get; set; }
    public event Action? SaveRequested;

    /// <summary>
    /// Index 1 selects the charge reason codes in ChargeReasonCode; index 0 selects the allowance
    /// codes.
    /// </summary>
    public List<string> ChargeType { get; } = ["Nachlass", "Zuschlag"];
    public IReadOnlyList<VATOption> ChargeVATCategory { get; } = GeneralData.VATOptions;

    public ICommand DeleteCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand AddCommand { get; }

    public WindowAdditionalChargesViewModel(AdditionalChargesDataService additionalChargesDataService)
    {
        _additionalChargesDataService = additionalChargesDataService;
        // Read once here; later reloads arrive through OnDataLoaded.
        var data = _additionalChargesDataService.AdditionalChargesData.AdditionalCharges;

        AdditionalCharges = new ObservableCollection<AdditionalChargeItem>(data);
        // Captures the dispatcher of the constructing thread, so the view model has to be created
        // on the UI thread for OnDataLoaded to update the bound list there.
        _uiDispatcher = Dispatcher.CurrentDispatcher;
        _additionalChargesDataService.DataLoaded += OnDataLoaded;

        CancelCommand = new RelayCommand(ExecuteCancel);
        DeleteCommand = new RelayCommand(DeletePosition);
        AddCommand = new RelayCommand(AddPosition);
    }

    public int SelectedChargeTypeIndex
    {
        get => _SelectedChargeTypeIndex;
        set
        {
            if (_SelectedChargeTypeIndex == value) return;
            _SelectedChargeTypeIndex = value;
            OnPropertyChanged(nameof(SelectedChargeTypeIndex));
            OnPropertyChanged(nameof(ChargeReasonCode));
            // A new charge type swaps the reason-code list, so the selection goes back to the
            // first entry to stay inside the new list.
            SelectedReasonCode = 0;
        }
    }

    /// <summary>
    /// Built fresh on every read from the dictionary keys; any value other than 1 yields the
    /// allowance codes.
    /// </summary>
    public List<string> ChargeReasonCode
    {
        get
        {
            if (_SelectedChargeTypeIndex == 1)
                return GeneralData.ChargesReasonCodes.Keys.ToList();
            else
                return GeneralData.AllowanceReasonCodes.Keys.ToList();
        }
    }

    public int SelectedReasonCode
    {
        get => _SelectedReasonCode;
        set
        {
            _SelectedReasonCode = value;
            OnPropertyChanged(nameof(SelectedReasonCode));
        }
    }


    public int SelectedChargeVATCategoryIndex
    {
        get => _SelectedChargeVATCategoryIndex;
        set
        {
            if (_SelectedChargeVATCategoryIndex == value)
                return;

            _SelectedChargeVATCategoryIndex = value;
            OnPropertyChanged(nameof(SelectedChargeVATCategoryIndex));

            // Switching to an option that needs no exemption reason clears any typed reason.
            if (!IsChargeVATReasonRequired)
                TextChargeVATReason = string.Empty;

            OnPropertyChanged(nameof(SelectedChargeVATCategoryIndex));
            OnPropertyChanged(nameof(IsChargeVATReasonRequired));
            OnPropertyChanged(nameof(ChargeVATReasonHasError));
        }
    }

    /// <summary>
    /// Null for an index outside ChargeVATCategory, e.g. -1 with nothing selected, which makes
    /// AddPosition reject the input.
    /// </summary>
    private VATOption? SelectedChargeVATOption => _SelectedChargeVATCategoryIndex >= 0 &&
                                                  _SelectedChargeVATCategoryIndex < ChargeVATCategory.Count
                                                    ? ChargeVATCategory[_SelectedChargeVATCategoryIndex]
                                                    : null;

    public bool IsChargeVATReasonRequired => SelectedChargeVATOption?.RequiresExemptionReason == true;

    public bool ChargeVATReasonHasError => ShowValidationErrors &&
                                            IsChargeVATReasonRequired &&
                                            string.IsNullOrWhiteSpace(TextChargeVATReason);

    public string TextChargeVATReason
    {
        get => _textChargeVATReason ?? string.Empty;
        set
        {
            if (_textChargeVATReason == value)
                return;

            _textChargeVATReason = value;
            OnPropertyChanged(nameof(TextChargeVATReason));
            OnPropertyChanged(nameof(ChargeVATReasonHasError));
        }
    }

    public string TextChargeAmount
    {
        get => _textChargeAmount ?? string.Empty;
        set
        {
            if (_textChargeAmount != value)
            {
                _textChargeAmount = value;
                OnPropertyChanged(nameof(TextChargeAmount));
                // Typing an amount recomputes the percentage; the base price and percentage
                // setters work the other way and recompute the amount.
                UpdatePercentageFromAmount();
            }
        }
    }

    public string TextChargeBasePrice
    {
        get => _textChargeBasePrice ?? string.Empty;
        set
        {
            if (_textChargeBasePrice != value) 
            { 
                _textChargeBasePrice = value; 
                OnPropertyChanged(nameof(TextChargeBasePrice));
                // A new base price keeps the percentage and recomputes the amount from it.
                UpdateAmountFromPercentage();
            }
        }
    }

    public string TextChargeReason
    {
        get => _textChargeReason ?? string.Empty;
        set
        {
            _textChargeReason = value;
            OnPropertyChanged(nameof(TextChargeReason));
        }
    }

    public string TextChargePercentage
    {
        get => _textChargePercentage ?? string.Empty;
        set
        {
            if (_textChargePercentage != value)
            {
                _textChargePercentage = value;
                OnPropertyChanged(nameof(TextChargePercentage));
                UpdateAmountFromPercentage();
            }
        }
    }

    // Methode, um Menge aus Prozentsatz zu berechnen
    private void UpdateAmountFromPercentage()
    {
        if (_isUpdating)
            return;

        // Parses with the current culture and does nothing unless both fields parse. Example: base
        // 200 and percentage 5 give 200 × 0.05 = 10, written rounded to two places through the
        // TextChargeAmount setter, whose call back into UpdatePercentageFromAmount returns at once
        // because _isUpdating is set.
        if (Decimal.TryParse(TextChargeBasePrice, out var basePrice) &&
            Decimal.TryParse(TextChargePercentage, out var percentage))
        {
            _isUpdating = true;
            var calculatedAmount = basePrice * (percentage / 100);
            TextChargeAmount = Math.Round(calculatedAmount, 2).ToString();
            _isUpdating = false;
        }
    }

    // Methode, um Prozentsatz aus Menge zu berechnen
    private void UpdatePercentageFromAmount()
    {
        if (_isUpdating)
            return;

        // A zero base price is skipped so no division by zero occurs. Example: amount 15 on base
        // 200 gives 15 / 200 × 100 = 7.5, rounded to one place; the percentage setter then finds
        // _isUpdating set and does not recompute the amount.
        if (Decimal.TryParse(TextChargeBasePrice, out var basePrice) && basePrice != 0 &&
            Decimal.TryParse(TextChargeAmount, out var amount))
        {
            _isUpdating = true;
            var calculatedPercentage = (amount / basePrice) * 100;
            TextChargePercentage = Math.Round(calculatedPercentage, 1).ToString();
            _isUpdating = false;
        }
    }

    private void OnDataLoaded()
    {
        // Invoke blocks the raising thread until the bound collection has been rebuilt on the UI
        // thread; a null list leaves it empty.
        _uiDispatcher.Invoke(() =>
        {
            // 1. Liste leeren
            AdditionalCharges.Clear();

            // 2. Daten erneut aus der geladenen Liste holen
            var data = _additionalChargesDataService.AdditionalChargesData.AdditionalCharges;

            // 3. Einzeln hinzufügen (Aktualisiert die UI)
            if (data != null)
            {
                foreach (var item in data)
                {
                    AdditionalCharges.Add(item);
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
            OnPropertyChanged(nameof(ChargeVATReasonHasError));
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
        // Turned on first so the VAT reason marker shows even when the method returns early;
        // failed input shows no message.
        ShowValidationErrors = true;

        var selectedVAT = SelectedChargeVATOption;
        // Tests the backing fields for blank text: amount, base price, percentage and reason are
        // all required, along with a valid VAT option.
        var isDataComplete = !string.IsNullOrWhiteSpace(_textChargeAmount) &&
            !string.IsNullOrWhiteSpace(_textChargeBasePrice) &&
            !string.IsNullOrWhiteSpace(_textChargePercentage) &&
            !string.IsNullOrWhiteSpace(_textChargeReason) &&
            selectedVAT != null;

        var isVATReasonValid = !IsChargeVATReasonRequired || !string.IsNullOrWhiteSpace(TextChargeVATReason);
        if (!isDataComplete || !isVATReasonValid)
        {
            return;
        }

        // Text in any of the three number fields that does not parse aborts silently, with
        // validation errors still shown.
        if (!decimal.TryParse(TextChargeAmount, out var parsedChargeAmount))
            return;

        if (!decimal.TryParse(TextChargeBasePrice, out var parsedChargeBasePrice))
            return;

        if (!decimal.TryParse(TextChargePercentage, out var parsedChargePercentage))
            return;

        var vat = selectedVAT!;
        // The charge type and reason code are looked up by index, so the reason code comes from
        // the list that matches the current charge type.
        var additionalCharge = new AdditionalChargeItem
        {
            ChargeID = GetNewChargeID(),
            ChargeVAT = vat.Rate,
            ChargeVATCategoryCode = vat.CategoryCode,
            ChargeVATReasonText = vat.RequiresExemptionReason ? TextChargeVATReason.Trim() : string.Empty,
            ChargeType = ChargeType[_SelectedChargeTypeIndex],
            ChargeAmount = parsedChargeAmount,
            ChargeBasePrice = parsedChargeBasePrice,
            ChargePercentage = parsedChargePercentage,
            ChargeReason = TextChargeReason.Trim(),
            ReasonCode = ChargeReasonCode[SelectedReasonCode]
        };

        // Stored in the service first and then shown in the list; SaveRequested is raised only
        // after both, and the form is cleared last.
        _additionalChargesDataService.AdditionalChargesData.AddAdditionalCharge(additionalCharge);
        AdditionalCharges.Add(additionalCharge);
        SaveRequested?.Invoke();
        ShowValidationErrors = false;
        EmptyFields();
    }

    /// <summary>
    /// The ID is one above the highest ID listed, so after a deletion a new item still gets an ID
    /// of its own.
    /// </summary>
    private int GetNewChargeID()
    {
        // Example: IDs 1, 2 and 5 give 6; an empty list gives 1.
        if (AdditionalCharges.Count > 0)
            return AdditionalCharges.Max(c => c.ChargeID) + 1;
        else
            return 1;
    }

    /// <summary>
    /// Clearing the amount, base price and percentage also runs the recalculation methods, which do
    /// nothing because empty text does not parse.
    /// </summary>
    private void EmptyFields()
    {
        TextChargeAmount = string.Empty;
        TextChargeBasePrice = string.Empty;
        TextChargePercentage = string.Empty;
        TextChargeReason = string.Empty;
        TextChargeVATReason = string.Empty;
        ShowValidationErrors = false;
    }

    private void DeletePosition(object parameter)
    {
        // The view passes the row's item; any other parameter is ignored.
        if (parameter is AdditionalChargeItem itemToDelete)
        {
            AdditionalCharges.Remove(itemToDelete);
            _additionalChargesDataService.AdditionalChargesData.RemoveAdditionalCharge(itemToDelete);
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

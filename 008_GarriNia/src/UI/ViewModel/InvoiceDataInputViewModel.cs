/*
 * Backs an invoice line-item entry form that edits one InvoiceLineItem at a time through
 * CurrentEditItem, keeping the VAT and unit combo-box indexes in step with that item. Saved items
 * come from the list held by LineItemsDataService and are mirrored in the observable
 * _InvoiceLineItem collection. PrepareNewItem starts a blank item in add mode, and LoadItemForEdit
 * switches to edit mode for a stored item found by Id. ExecuteAdd validates the required fields
 * and appends only new items. It then raises RequestWordTableUpdate with the document id, the item
 * and the edit flag, and resets the form, so edited items are changed in place.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GarriNia.UI.Core;

namespace GarriNia.UI.ViewModel;

public class InvoiceDataInputViewModel : ObservableObject, IDisposable
{
    // UI Thread Scheduler
    private readonly Dispatcher _uiDispatcher;
    /// <summary>
    /// Shared store whose LineItems.LineItems list holds the saved items; new items are appended
    /// there as well as to _InvoiceLineItem.
    /// </summary>
    private readonly LineItemsDataService _lineItemsDataService;
    /// <summary>
    /// Passed unchanged to RequestWordTableUpdate so the handler can tell which document the item
    /// belongs to.
    /// </summary>
    private readonly string _docID;
    private InvoiceLineItem _currentEditItem;
    private bool isDuplicate = false;
    /// <summary>
    /// Set by LoadItemForEdit and cleared by PrepareNewItem; decides whether ExecuteAdd appends the
    /// item and which ButtonLabel text is shown.
    /// </summary>
    private bool _isEditMode = false;
    private int _SelectedVATIndex;
    public event Action<string, InvoiceLineItem, bool>? RequestWordTableUpdate;
    public event Action<string>? RequestAddSubtotal;
    public ObservableCollection<InvoiceLineItem> _InvoiceLineItem { get; set; }
    public Dictionary<string, bool> RequiredFields { get; private set; }
    public event Action? RequestCloseWindow;

    public InvoiceDataInputViewModel(string docID, LineItemsDataService lineItemsDataService)
    {
        // Maps InvoiceLineItem property names to a required flag; ExecuteAdd looks up each flagged
        // name by reflection.
        RequiredFields = ProfileRequirements.ItemIsRequiredList();
        _lineItemsDataService = lineItemsDataService;
        // A null container or list gives an empty collection, so the form still opens with no
        // saved items.
        var savedItems = _lineItemsDataService.LineItems?.LineItems ?? [];
        _InvoiceLineItem = new ObservableCollection<InvoiceLineItem>(savedItems);
        // Starts on the first saved item, or on a blank one when none exist, with edit mode off.
        CurrentEditItem = _InvoiceLineItem.FirstOrDefault() ?? new InvoiceLineItem();
        _uiDispatcher = System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        _docID = docID;

        AddCommand = new RelayCommand(ExecuteAdd);
        ResetCommand = new RelayCommand(ExecuteReset);
        AddSubtotalCommand = new RelayCommand(ExecuteAddSubtotal);

    }

    public InvoiceLineItems LineItem => _lineItemsDataService.LineItems;

    /// <summary>
    /// Besides the item itself, the VAT reason properties are re-raised because they read through
    /// to whichever item is current.
    /// </summary>
    public InvoiceLineItem CurrentEditItem
    {
        get => _currentEditItem;
        set
        {
            _currentEditItem = value;
            OnPropertyChanged(nameof(CurrentEditItem));
            OnPropertyChanged(nameof(VATReasonText));
            OnPropertyChanged(nameof(IsVATReasonRequired));
            OnPropertyChanged(nameof(VATReasonHasError));
        }
    }

    public string PosNumberError
    {
        get
        {
            if (!isDuplicate)
                return "Vergeben Sie eine Positionsnummer";

            return "Diese Position";
        }
    }

    public string ButtonLabel => _isEditMode ? "Änderung speichern" : "Position hinzufügen";

    public IReadOnlyList<VATOption> AvailableVATRates { get; } = GeneralData.VATOptions;

    /// <summary>
    /// The new item gets the VAT fields of option 0 through ApplySelectedVATOption, so a fresh item
    /// starts with the first VAT choice; validation markers are hidden and the label switches back
    /// to add mode.
    /// </summary>
    public void PrepareNewItem()
    {
        CurrentEditItem = new InvoiceLineItem();
        _isEditMode = false;
        _SelectedVATIndex = 0;
        ApplySelectedVATOption();
        ShowValidationErrors = false;
        OnPropertyChanged(nameof(SelectedVATIndex));
        OnPropertyChanged(nameof(IsVATReasonRequired));
        OnPropertyChanged(nameof(VATReasonText));
        OnPropertyChanged(nameof(VATReasonHasError));
        OnPropertyChanged(nameof(ButtonLabel));
    }

    public void LoadItemForEdit(string id)
    {
        // Searches the service's list, not _InvoiceLineItem; an unknown id or a null container
        // leaves the form unchanged.
        var itemToEdit = _lineItemsDataService.LineItems?.LineItems
                        .FirstOrDefault(i => i.Id == id);
        if (itemToEdit != null)
        {
            // Makes sure the item being edited is also present in the observable list the view
            // shows.
            if (!_InvoiceLineItem.Contains(itemToEdit))
                _InvoiceLineItem.Add(itemToEdit);

            CurrentEditItem = itemToEdit;
            _isEditMode = true;
            OnPropertyChanged(nameof(ButtonLabel));

            // Stays -1 unless an option matches both category code and rate; with no match the
            // previous VAT index remains selected.
            var vatIndex = -1;
            for (var i = 0; i < AvailableVATRates.Count; i++)
            {
                var option = AvailableVATRates[i];
                if (option.CategoryCode == itemToEdit.VATCategoryCode && option.Rate == itemToEdit.VATRate)
                {
                    vatIndex = i;
                    break;
                }
            }

            if (vatIndex >= 0)
            {
                // Writes the backing field instead of the SelectedVATIndex setter, so
                // ApplySelectedVATOption does not run and the loaded item's stored VAT fields and
                // reason text are not rewritten.
                _SelectedVATIndex = vatIndex;
                OnPropertyChanged(nameof(SelectedVATIndex));
                OnPropertyChanged(nameof(IsVATReasonRequired));
                OnPropertyChanged(nameof(VATReasonText));
                OnPropertyChanged(nameof(VATReasonHasError));
            }

            // The unit is matched by string equality; writing _selectedUnitIndex directly avoids
            // the setter, which would assign Unit back to the item.
            var unitIndex = AvailableUnits.IndexOf(itemToEdit.Unit);
            if (unitIndex >= 0)
            {
                _selectedUnitIndex = unitIndex;
                OnPropertyChanged(nameof(SelectedUnitIndex));
            }
        }
    }

    public List<string> AvailableUnits { get; } = GeneralData.UnitCodeTypes;

    public ICommand AddCommand { get; }

    public ICommand ResetCommand { get; }

    public ICommand AddSubtotalCommand { get; }

    /// <summary>
    /// The chosen option is copied into CurrentEditItem before the notifications, so bindings read
    /// the already updated item.
    /// </summary>
    public int SelectedVATIndex
    {
        get => _SelectedVATIndex;
        set
        {
            _SelectedVATIndex = value;
            ApplySelectedVATOption();
            OnPropertyChanged(nameof(SelectedVATIndex));
            OnPropertyChanged(nameof(IsVATReasonRequired));
            OnPropertyChanged(nameof(VATReasonText));
            OnPropertyChanged(nameof(VATReasonHasError));
        }
    }

    /// <summary>
    /// An index outside the option list, such as -1, is ignored and leaves the item unchanged;
    /// options that need no exemption reason clear any reason text so it is not saved with them.
    /// </summary>
    private void ApplySelectedVATOption()
    {
        if (CurrentEditItem is null)
            return;

        if (_SelectedVATIndex < 0 || _SelectedVATIndex >= AvailableVATRates.Count)
            return;

        var selectedVAT = AvailableVATRates[_SelectedVATIndex];
        CurrentEditItem.VATCategory = selectedVAT.DisplayName;
        CurrentEditItem.VATCategoryCode = selectedVAT.CategoryCode;
        CurrentEditItem.VATRate = selectedVAT.Rate;
        if (!selectedVAT.RequiresExemptionReason)
            CurrentEditItem.VATReasonText = string.Empty;
    }

    /// <summary>
    /// Range-checked so an invalid index reads as not required instead of throwing.
    /// </summary>
    public bool IsVATReasonRequired => _SelectedVATIndex >= 0
                                         && _SelectedVATIndex < AvailableVATRates.Count
                                         && AvailableVATRates[_SelectedVATIndex].RequiresExemptionReason;

    public string VATReasonText
    {
        get => CurrentEditItem?.VATReasonText ?? string.Empty;
        set
        {
            if (CurrentEditItem is null)
                return;

            if (CurrentEditItem.VATReasonText == value)
                return;

            CurrentEditItem.VATReasonText = value;
            OnPropertyChanged(nameof(VATReasonText));
            OnPropertyChanged(nameof(VATReasonHasError));
        }
    }

    /// <summary>
    /// True only after a commit attempt, for an option that needs a reason, while the reason is
    /// empty or whitespace.
    /// </summary>
    public bool VATReasonHasError => ShowValidationErrors &&
                                       IsVATReasonRequired &&
                                       string.IsNullOrWhiteSpace(VATReasonText);

    /// <summary>
    /// Starts at index 11 of AvailableUnits until an item is loaded or the user picks a unit.
    /// </summary>
    private int _selectedUnitIndex = 11;
    public int SelectedUnitIndex
    {
        get => _selectedUnitIndex;
        set
        {
            // -1, as a combo box reports with nothing selected, is not stored, so the item's Unit
            // keeps its value; the notification still fires so the view re-reads the kept index.
            if (value != -1)
            {
                _selectedUnitIndex = value;
                CurrentEditItem.Unit = AvailableUnits[_selectedUnitIndex];
            }
            OnPropertyChanged(nameof(SelectedUnitIndex));
        }
    }

    public bool HideOptionalFields { get; set; }

    private bool _showValidationErrors;
    public bool ShowValidationErrors
    {
        get => _showValidationErrors;
        set
        {
            if (_showValidationErrors == value)
                return;

            _showValidationErrors = value;
            OnPropertyChanged(nameof(ShowValidationErrors));
            OnPropertyChanged(nameof(VATReasonHasError));
        }
    }
    /// <summary>
    /// Validates, commits and resets in that order; showing validation errors first lets the VAT
    /// reason marker appear even when the method returns early.
    /// </summary>
    private void ExecuteAdd(object parameter)
    {
        if (CurrentEditItem is null) return;

        ShowValidationErrors = true;

        bool isDataInvalid = false;

        // 1. Pflichtfelder aus ProfileRequirements prüfen
        foreach (var check in RequiredFields)
        {
            // Only flagged fields are checked, and a name that is not a property of
            // InvoiceLineItem is skipped.
            if (check.Value == true)
            {
                PropertyInfo prop = typeof(InvoiceLineItem).GetProperty(check.Key);
                if (prop != null)
                {
                    var value = prop?.GetValue(CurrentEditItem);
                    bool propIsEmpty = false;

                    // Typ-Prüfung
                    if (value == null) propIsEmpty = true;
                    else if (value is string s) propIsEmpty = string.IsNullOrWhiteSpace(s);
                    else if (value is DateTime dt) propIsEmpty = dt == DateTime.MinValue;
                    else if (value is int i) propIsEmpty = i < 0;

                    // NEU: Prüfung für decimal (z.B. Rate/Betrag)
                    else if (value is decimal dec)
                    {
                        // Wir erlauben hier 0.00 nur in der Rate (Container), wollen aber eigentlich immer einen Wert.
                        // Wir greifen durch, wenn es kein VAT Rate Feld ist UND Wert <= 0 ist.
                        if (prop.Name != "VATRate")
                            propIsEmpty = dec <= 0.0m;
                    }

                    // The first empty field rejects the item. Examples: a decimal of 0 counts as
                    // empty unless the property is VATRate, so a 0 % rate passes; an int is empty
                    // only below 0 and a DateTime only at MinValue.
                    if (propIsEmpty)
                    {
                        isDataInvalid = true;
                        break;
                    }
                }
            }
        }
        // Checked separately because this requirement comes from the selected VAT option, not from
        // RequiredFields.
        if (IsVATReasonRequired && string.IsNullOrWhiteSpace(CurrentEditItem.VATReasonText))
        {
            isDataInvalid = true;
        }

        // 3. Abbruch und Meldung
        if (isDataInvalid)
        {
            MessageBox.Show("Es gibt fehlende Pflichtfehler.", Properties.MessageTexts.MissingRequiredData_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The reason is trimmed when the option needs one and cleared otherwise, so no leftover
        // text is committed.
        if (IsVATReasonRequired)
            CurrentEditItem.VATReasonText = CurrentEditItem.VATReasonText.Trim();
        else
            CurrentEditItem.VATReasonText = string.Empty;

        ShowValidationErrors = false;
        // 2. Position der Liste hinzufügen
        // Über ViewModel
        if (!_isEditMode)
        {
            // Only new items are appended to both lists; in edit mode the loaded object was
            // changed in place through the bindings and is already in them.
            _InvoiceLineItem.Add(CurrentEditItem);
            _lineItemsDataService.LineItems.LineItems.Add(CurrentEditItem);
        }

        // Word Update triggern
        RequestWordTableUpdate?.Invoke(_docID, CurrentEditItem, _isEditMode);
        // Runs after the event handlers have returned, so they get the committed item and edit
        // flag before the form is cleared.
        PrepareNewItem();
    }

    private void ExecuteReset(object parameter)
    {
        ShowValidationErrors = false;
        PrepareNewItem();        // Felder leeren, Combobox zurücksetzen
    }

    private void ExecuteAddSubtotal(object parameter)
    {
        // Passes the current item's Id, or null when there is no current item.
        RequestAddSubtotal?.Invoke(CurrentEditItem?.Id);
    }


    public void Dispose()
    {
    }
}

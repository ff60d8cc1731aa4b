/*
 * Backs the company data dialog. It loads the company record through the company service when
 * constructed and exposes it for direct binding. Four state and country fields are mapped to list
 * indices so combo boxes can select them. Saving checks the required-field map by reflection, asks
 * the user whether to continue when something is missing, then sets the window's dialog result,
 * saves and closes. Reset clears the record, the validation flags and the index properties marked
 * with ResetToDefault, then announces a change of every property so the view rebinds.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using GarriNia.Properties;
using GarriNia.UI.Core;

namespace GarriNia.UI.ViewModel
{

    /// <summary>
    /// ViewModel for the company data window.
    /// </summary>
    public class WindowCompanyDataViewModel : ObservableObject
    {
        private readonly CompanyDataService _companyDataService;
        private readonly InvoiceDataService _invoiceDataService;
        private bool _hideOptionalFields;
        /// <summary>
        /// Off until the first save attempt, and turned off again by reset.
        /// </summary>
        private bool _showValidationErrors;

        // The data object that this ViewModel manages. It's read-only to the view.
        public CompanyData CompanyData => _companyDataService.CompanyData;
        /// <summary>
        /// Maps CompanyData property names to whether they are required. Save checks only entries
        /// set to true, and reads their values as strings.
        /// </summary>
        public Dictionary<string, bool> RequiredFields { get; private set; }

        // View-specific data
        public List<string> States { get; } = GeneralData.States;
        public List<string> Countries { get; } = GeneralData.Countries;

        public WindowCompanyDataViewModel(CompanyDataService companyDataService, InvoiceDataService invoiceDataService)
        {
            _companyDataService = companyDataService;
            _invoiceDataService = invoiceDataService;

            RequiredFields = ProfileRequirements.CompanyIsRequiredList();

            // Initialize commands
            SaveCommand = new RelayCommand(ExecuteSave);
            ResetCommand = new RelayCommand(ExecuteReset);
            CancelCommand = new RelayCommand(ExecuteCancel);

            // CompanyData reads the service's record on every access, so bindings see whatever
            // this load puts there.
            _companyDataService.LoadCompanyData();
        }

        #region Properties exposed to View

        /// <summary>
        /// Reset sends -1 through the setter below, which stores an empty string in the model.
        /// </summary>
        [ResetToDefault(-1)]
        public int SelectedSellerTaxRepresentativeCountrySubdivisionIndex
        {
            // IndexOf gives -1 when the stored value is empty or not in States, and a combo box
            // shows that as no selection.
            get => States.IndexOf(CompanyData.SellerTaxRepresentativeCountrySubdivision);
            set
            {
                // Set the actual data model property
                if (value >= 0 && value < States.Count)
                {
                    CompanyData.SellerTaxRepresentativeCountrySubdivision = States[value];
                }
                else
                {
                    CompanyData.SellerTaxRepresentativeCountrySubdivision = string.Empty;
                }
                OnPropertyChanged(nameof(SelectedSellerTaxRepresentativeCountrySubdivisionIndex)); // Notify that THIS property changed for the View
            }
        }
        [ResetToDefault(-1)]
        public int SelectedSellerTaxRepresentativeCountryCodeIndex
        {
            // Same mapping as above, but against Countries.
            get => Countries.IndexOf(CompanyData.SellerTaxRepresentativeCountryCode);
            set
            {
                if (value >= 0 && value < Countries.Count)
                {
                    CompanyData.SellerTaxRepresentativeCountryCode = Countries[value];
                }
                else
                {
                    CompanyData.SellerTaxRepresentativeCountryCode = string.Empty;

                }
                OnPropertyChanged(nameof(SelectedSellerTaxRepresentativeCountryCodeIndex));
            }
        }

        [ResetToDefault(-1)]
        public int SelectedSellerCountrySubdivisionIndex
        {
            get => States.IndexOf(CompanyData.SellerCountrySubdivision);
            set
            {
                if (value >= 0 && value < States.Count)
                {
                    CompanyData.SellerCountrySubdivision = States[value];
                }
                else
                {
                    CompanyData.SellerCountrySubdivision = string.Empty;
                }
                OnPropertyChanged(nameof(SelectedSellerCountrySubdivisionIndex));
            }
        }
        [ResetToDefault(-1)]
        public int SelectedSellerCountryCodeIndex
        {
            get => Countries.IndexOf(CompanyData.SellerCountryCode);
            set
            {
                if (value >= 0 && value < Countries.Count)
                {
                    CompanyData.SellerCountryCode = Countries[value];
                }
                else
                {
                    CompanyData.SellerCountryCode = string.Empty;
                }
                OnPropertyChanged(nameof(SelectedSellerCountryCodeIndex)); // Notify that THIS property changed for the View
            }
        }

        public bool HideOptionalFields
        {
            get => _hideOptionalFields;
            set
            {
                if (_hideOptionalFields != value)
                {
                    _hideOptionalFields = value;
                    OnPropertyChanged(nameof(HideOptionalFields));
                }
            }
        }

        public bool ShowValidationErrors
        {
            get => _showValidationErrors;
            set
            {
                // Raises a change even when the value is unchanged, so setting it to true again on
                // a later save still refreshes the bindings.
                _showValidationErrors = value;
                OnPropertyChanged(nameof(ShowValidationErrors));
            }
        }
        #endregion

        #region Commands

        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ResetCommand { get; }

        private void ExecuteSave(object parameter)
        {
            // Turned on before the check, so the view highlights missing fields whether or not the
            // user goes on to save.
            ShowValidationErrors = true;
            bool isDataMissing = false;
            // Check if required properties are set.
            foreach (var entry in RequiredFields)
            {
                // Use reflection to get the property info dynamically by its name.
                if (entry.Value)
                {
                    // A property that does not exist or is not a string reads as null, so it
                    // counts as missing.
                    string value = typeof(CompanyData).GetProperty(entry.Key)?.GetValue(this.CompanyData) as string;
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        // Special Validation Rule: SellerVATIdentifier OR (SellerTaxRegistrationIdentifier AND SellerCommercialRegistrationNumber) must be filled.
                        if (entry.Key == "SellerVATIdentifier")
                        {
                            // Check alternative properties.
                            var taxRegProp = typeof(CompanyData).GetProperty("SellerTaxRegistrationIdentifier");
                            var commRegProp = typeof(CompanyData).GetProperty("SellerCommercialRegistrationNumber");

                            string taxRegValue = taxRegProp?.GetValue(this.CompanyData) as string;
                            string commRegValue = commRegProp?.GetValue(this.CompanyData) as string;

                            // If both alternatives are present, this "required field" is considered met, so we skip showing the alert.
                            if (!string.IsNullOrWhiteSpace(taxRegValue) && !string.IsNullOrWhiteSpace(commRegValue))
                            {
                                // Example: the VAT identifier is empty, but the tax registration
                                // and the commercial register are both filled, so the loop moves
                                // on to the next field. If either alternative is blank, the data
                                // counts as missing.
                                continue;
                            }
                        }
                        // At least one required field is empty, show the dialog.
                        isDataMissing = true;
                        // One missing field is enough to ask the user, so the remaining fields are
                        // not checked.
                        break;
                    }
                }
            }
            if (isDataMissing)
            {
                var result = MessageBox.Show(MessageTexts.MissingRequiredData_Text, MessageTexts.MissingRequiredData_Title, MessageBoxButton.YesNo, MessageBoxImage.Warning);

                // Any answer other than Yes leaves the window open with the errors shown.
                if (result != MessageBoxResult.Yes)
                {
                    return; // User clicked "No", so we stop.
                }
            }
            // Without a Window parameter nothing is saved or closed, even after the user has
            // confirmed.
            if (parameter is Window window)
            {
                // The caller of ShowDialog receives true.
                window.DialogResult = true;
                _companyDataService.SaveCompanyData(null);
                window.Close();
            }
        }

        private void ExecuteReset(object parameter)
        {
            // Nothing changes unless the user confirms.
            var result = MessageBox.Show(MessageTexts.ResetData_Text, MessageTexts.ResetData_Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                ShowValidationErrors = false;
                // The model is cleared first. The index setters that run afterwards through
                // ResetMarkedProperties then write empty strings into the freshly reset record.
                this.CompanyData.ResetData();
                ViewActions.ResetAllValidationFlags(this);
                ViewActions.ResetMarkedProperties(this);
                // A null property name tells WPF bindings that every property changed, which
                // refreshes the CompanyData-bound fields that raised no event of their own.
                OnPropertyChanged(null);
            }
        }

        private void ExecuteCancel(object parameter)
        {
            // Closes without setting DialogResult. Edits already written through bindings remain
            // in the loaded record.
            if (parameter is Window window)
            {
                window.Close();
            }
        }
        #endregion
    }
}

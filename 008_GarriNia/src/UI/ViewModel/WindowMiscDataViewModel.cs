using System;
using System.Windows;
using System.Windows.Input;
using GarriNia.Properties;
using GarriNia.UI.Core;

namespace GarriNia.UI.ViewModel
{
    /// <summary>
    /// ViewModel for the misc data window.
    /// Manages miscellaneous invoice data and settings.
    /// </summary>
    public class WindowMiscDataViewModel : ObservableObject
    {
        /// <summary>
        /// Supplies the MiscData object; this view model does not save it itself but raises
        /// SaveRequested instead.
        /// </summary>
        private readonly MiscDataService _miscDataService;
        private bool _hideOptionalFields;
        private bool _showValidationErrors;

        /// <summary>
        /// Occurs when the save operation is requested.
        /// </summary>
        public event Action SaveRequested;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowMiscDataViewModel"/> class.
        /// </summary>
        /// <param name="miscDataService">The <see cref="MiscDataService"/> instance.</param>
        public WindowMiscDataViewModel(MiscDataService miscDataService)
        {
            // Unlike the company window, no data is loaded here; MiscData is whatever the service
            // already holds.
            _miscDataService = miscDataService;
            // Initialize commands
            SaveCommand = new RelayCommand(ExecuteSave);
            ResetCommand = new RelayCommand(ExecuteReset);
            CancelCommand = new RelayCommand(ExecuteCancel);
        }

        /// <summary>
        /// Gets the command to save the changes and close the window.
        /// </summary>
        public ICommand SaveCommand { get; }

        /// <summary>
        /// Gets the command to cancel and close the window.
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Gets the command to reset the data to default values.
        /// </summary>
        public ICommand ResetCommand { get; }

        /// <summary>
        /// Gets the managed <see cref="MiscData"/> object.
        /// </summary>
        public MiscData MiscData => _miscDataService.MiscData;

        /// <summary>
        /// Gets or sets a value indicating whether optional fields should be hidden.
        /// </summary>
        public bool HideOptionalFields
        {
            get => _hideOptionalFields;
            set
            {
                // Notifies only on a real change; ShowValidationErrors notifies on every set.
                if (_hideOptionalFields != value)
                {
                    _hideOptionalFields = value;
                    OnPropertyChanged(nameof(HideOptionalFields));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether validation errors should be displayed.
        /// </summary>
        public bool ShowValidationErrors
        {
            get => _showValidationErrors;
            set
            {
                _showValidationErrors = value;
                OnPropertyChanged(nameof(ShowValidationErrors));
            }
        }

        /// <summary>
        /// Executes the save command.
        /// </summary>
        /// <param name="parameter">The window parameter.</param>
        private void ExecuteSave(object parameter)
        {
            if (parameter is Window window)
            {
                // DialogResult is set before the save handlers run, then the window closes;
                // without a Window parameter nothing is saved.
                window.DialogResult = true;
                SaveRequested?.Invoke();
                window.Close();
            }
        }

        /// <summary>
        /// Executes the reset command.
        /// </summary>
        /// <param name="parameter">The window parameter.</param>
        private void ExecuteReset(object parameter)
        {
            var result = MessageBox.Show(MessageTexts.ResetData_Text, MessageTexts.ResetData_Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Cleared before resetting so freshly reset empty fields are not marked as errors.
                ShowValidationErrors = false;
                this.MiscData.ResetMiscData();
                // Clears any public bool property ending in "Invalid" on this view model.
                ViewActions.ResetAllValidationFlags(this);
                ViewActions.ResetMarkedProperties(this);
                // A null name refreshes all bindings after the reset data and flags change.
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// Executes the cancel command.
        /// </summary>
        /// <param name="parameter">The window parameter.</param>
        private void ExecuteCancel(object parameter)
        {
            if (parameter is Window window)
            {
                window.Close();
            }
        }
    }
}

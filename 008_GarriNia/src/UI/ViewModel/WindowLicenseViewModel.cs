using System.Windows;
using System.Windows.Input;
using GarriNia.Properties;
using GarriNia.UI.Core;

namespace GarriNia.UI.ViewModel
{
    /// <summary>
    /// ViewModel for the license window.
    /// Manages license key entry, validation, and activation.
    /// </summary>
    public class WindowLicenseViewModel : ObservableObject
    {
        /// <summary>
        /// Null until typed; LicenseKey returns empty instead, so callers never see null.
        /// </summary>
        private string _licenseKey = null;
        private bool _isLoading = false;

        /// <summary>
        /// Gets the command to save the license key.
        /// </summary>
        public ICommand SaveCommand { get; }

        /// <summary>
        /// Gets the command to cancel and close the window.
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowLicenseViewModel"/> class.
        /// </summary>
        public WindowLicenseViewModel()
        {

            // Initialize commands
            SaveCommand = new RelayCommand(ExecuteSave);
            CancelCommand = new RelayCommand(ExecuteCancel);
        }
        public string LicenseKey
        {
            get => _licenseKey ?? string.Empty;
            set
            {
                _licenseKey = value;
                OnPropertyChanged(nameof(LicenseKey));
            }
        }
        public bool IsValidLicense
        {
            // Backed by shared License state, so this value is the same in every instance of the
            // view model.
            get => License.IsLicensed;
            set
            {
                License.IsLicensed = value;
                OnPropertyChanged(nameof(IsValidLicense));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Executes the save command - validates and activates the license.
        /// </summary>
        /// <param name="parameter">The window parameter.</param>
        private async void ExecuteSave(object parameter)
        {
            // Blank keys are rejected before any online call is made.
            if (string.IsNullOrWhiteSpace(LicenseKey))
            {
                MessageBox.Show(MessageTexts.License_Text, MessageTexts.License_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Because the method is async void, a second click can arrive while the first awaits;
            // this flag drops it.
            if (IsLoading) return; // Prevent multi-click

            try
            {
                IsLoading = true;

                // Only a successful online activation stores the key; on failure nothing is saved
                // and the in-use message is shown.
                if (await License.TryActivateOnlineAsync(LicenseKey))
                {
                    // Save license key.
                    License.SaveLicense(LicenseKey);

                    // Check whether the license check is now valid.
                    License.CheckLicense();

                    // IsValidLicense has no setter call here, so the view needs this explicit
                    // notification.
                    OnPropertyChanged(nameof(IsValidLicense));
                    if (IsValidLicense)
                    {
                        MessageBox.Show("Die Lizenz wurde erfolgreich aktiviert!", "Aktivierung", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Close window.
                        if (parameter is Window window)
                        {
                            // The window closes only after successful activation, and only when it
                            // was passed as the command parameter.
                            window.Close();
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show(MessageTexts.License_Text, MessageTexts.License_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show(MessageTexts.LicenseInUse_Text, MessageTexts.LicenseInUse_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                // Runs on every path, including the early returns and exceptions, so the button
                // never stays locked.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Executes the cancel command - closes the window.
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

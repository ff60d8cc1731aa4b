using System;
using System.Windows;
using FENDAVIO.Extensions;
using FENDAVIO.Language;
using Microsoft.Win32;

namespace FENDAVIO
{
    /// <summary>
    /// About box: the product name, the program's version and where the licence key is entered.
    /// Opened modal from a stop balloon and modeless from the tray menu.
    /// </summary>
    public partial class FRM_About : Window
    {
        public FRM_About()
        {
            InitializeComponent();
            Title = Resource.Menue_About;
            productName.Text = Resource.About_ProductName;
            version.Text = AssemblyAccessor.AssemblyVersion;
            licenceLabel.Text = Resource.Menue_LicenceK;
        }

        /// <summary>
        /// Writes the key where StartupSettings reads it and asks for a new run, whose licence
        /// gate decides on it.
        /// </summary>
        private void SaveLicence_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(licenceKey.Text)) return;
            using (var key = Registry.CurrentUser.CreateSubKey(StartupSettings.ProductKey))
                key.SetValue("Licence", licenceKey.Text.Trim());
            // Only a window opened modal takes a dialog result; the tray menu's closes.
            try { DialogResult = true; }
            catch (InvalidOperationException) { Close(); }
            App.Start();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

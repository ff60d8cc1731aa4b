/*
 * Gathers version and environment details for an About window once, when the view model is
 * constructed. The application version comes from the executing assembly and the runtime from
 * RuntimeInformation. The Word version is read by starting a Word application through NetOffice
 * and mapping its major version to release names. Each lookup that can fail has its own fallback
 * text, and an outer catch shows any other error in a message box.
 */
using NetOffice.WordApi;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using GarriNia.UI.Core;

namespace GarriNia.UI.ViewModel
{
    public class WindowAboutViewModel : ObservableObject
    {
        public ICommand CancelCommand { get; }

        public string CurrentVersion { get; private set; }
        public string DotNetVersion { get; private set; }
        public string WordVersion { get; private set; }
        public string InstallPath { get; private set; }
        public string ValidatorStatus { get; private set; }
        public string ValidatorVersion { get; private set; }

        public WindowAboutViewModel()
        {
            CancelCommand = new RelayCommand(ExecuteCancel);

            LoadSystemInformation();
        }

        private void LoadSystemInformation()
        {
            try
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                CurrentVersion = version != null ? $"{version.Major}.{version.Minor}.{version.Build}" : "Unbekannt";

                DotNetVersion = RuntimeInformation.FrameworkDescription;

                try
                {
                    NetOffice.WordApi.Application wordApplication = new NetOffice.WordApi.Application();
                    var wordMajorVersion = wordApplication.Version;
                    // This is the bitness of the current process, not a value read from Word.
                    var bitness = Environment.Is64BitProcess ? "64-Bit" : "32-Bit";
                    // Word 2016 through 365 all report 16.0 and so share one label; any unlisted
                    // version string is shown as reported.
                    string wordVersionYear = wordMajorVersion switch
                    {
                        "16.0" => "2016 / 2019 / 2021 / 365",
                        "15.0" => "2013",
                        "14.0" => "2010",
                        _ => wordMajorVersion
                    };
                    WordVersion = $"Word {wordVersionYear} ({bitness})";
                }
                catch
                {
                    // Any failure creating or querying Word, such as no Word being installed,
                    // falls back to this text.
                    WordVersion = "Konnte nicht ermittelt werden (Außerhalb von Word?)";
                }
                try
                {                         
                      InstallPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "Unbekannt";
                }
                catch
                {
                    InstallPath = "Pfad unbekannt";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Laden der Systeminfos: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The view passes its window as the command parameter; any other parameter does nothing.
        /// </summary>
        private void ExecuteCancel(object parameter)
        {
            if (parameter is System.Windows.Window window)
            {
                window.Close();
            }
        }
    }
}

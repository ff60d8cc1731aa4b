using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Xps.Serialization;
using GarriNia.Properties;
using GarriNia.UI.ViewModel;

namespace GarriNia.UI.View
{
    public partial class WindowAbout : System.Windows.Window
    {
        public WindowAbout(WindowAboutViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Every link from the window lands here; e.Handled is set at the end so WPF does not
        /// navigate the window itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // 1. Ermitteln des Installationsverzeichnisses Ihrer .NET-Assembly
                string? installPath = Path.GetDirectoryName(typeof(GarriNiaConnect).Assembly.Location);

                if (installPath == null)
                {
                    // Assembly.Location can be empty for single-file or in-memory loads;
                    // GetDirectoryName then yields null.
                    throw new DirectoryNotFoundException("Das Installationsverzeichnis von W-Pferd konnte nicht ermittelt werden.");
                }

                // 2. Relativen Pfad vom XAML (z. B. "./Readme.txt" oder "http://...") kombinieren
                string fullLocalPath = Path.Combine(installPath, e.Uri.OriginalString);

                // 3. Prüfen, ob es sich um eine absolute Webadresse (HTTP/HTTPS) handelt
                if (e.Uri.IsAbsoluteUri && (e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps || e.Uri.Scheme == Uri.UriSchemeMailto))
                {
                    // Im Standard-Webbrowser öffnen
                    // (durch UseShellExecute = true wird es korrekt an Edge/Chrome delegiert)
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = e.Uri.AbsoluteUri,
                        UseShellExecute = true
                    });
                }

                // 4. Prüfen, ob die lokale Datei im Installationsverzeichnis existiert
                else if (File.Exists(fullLocalPath))
                {
                    // A relative name such as "./Readme.txt" is resolved against the install
                    // folder, never against the current working directory.
                    Process.Start(new ProcessStartInfo
                    {
                        // Übergibt den echten, aufgelösten Dateipfad (Datei/Explorer.exe)
                        FileName = fullLocalPath,

                        // UseShellExecute = true öffnet die Datei im standardmäßigen Programm
                        UseShellExecute = true
                    });
                }
                else
                {
                    // Fehlermeldung für Entwicklungstests, falls die Datei noch nicht gebaut wurde
                    System.Windows.MessageBox.Show($"{MessageTexts.WindowAbout_FileNotFound_Text}\n{fullLocalPath}",
                                  MessageTexts.WindowAbout_FileNotFound_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"{MessageTexts.WindowAbout_Error_Text}\n{ex.Message}",
                              MessageTexts.WindowAbout_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Set even after an error so the original link never triggers a second navigation.
            e.Handled = true;
        }
    }
}

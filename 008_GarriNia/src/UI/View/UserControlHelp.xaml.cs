using MdXaml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Linq;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text.Json;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System;

namespace GarriNia.UI.View
{
    public partial class UserControlHelp : System.Windows.Controls.UserControl
    {
        // Definition der DependencyProperty, die das Binding ermöglichst
        public static readonly DependencyProperty MarkdownTextProperty =
            DependencyProperty.Register(
                nameof(MarkdownText),
                typeof(string),
                typeof(UserControlHelp),
                new PropertyMetadata(string.Empty)
            );

        public string MarkdownText
        {
            get => (string)GetValue(MarkdownTextProperty);
            set => SetValue(MarkdownTextProperty, value);
        }

        public UserControlHelp()
        {
            // Erstelle das Steuerelement
            InitializeComponent();

            // Erstellt die Verbindung zum DataContext
            this.DataContext = this;

            // Setzt Zuordnung der Links
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.GoToPage, OnLinkClick));

            // The parameterless overload runs here, so the control starts on "Help.md"; links
            // later load other files through the string overload.
            LoadMarkdownFile();
        }

        /// <summary>
        /// Lädt das Markdown von **eingebetten Ressource** in das UI.
        /// Wichtig: Stellen Sie sicher, dass die Datei in Visual Studio als "Eingebettete Ressource" 
        /// markiert ist, sonst wird sie nicht im Assembly gefunden.
        /// </summary>
        private void LoadMarkdownFile()
        {
            // 1. Zugriff auf die aktuelle Assembly (DLL)
            var assembly = Assembly.GetExecutingAssembly();

            // 2. Zusammensetzen des Ressourcennamens:
            // [Default Namespace] + [Relativer Ordnerpfad mit Punkten statt Slashes] + "Help.md"
            string resourceName = "GarriNia.Resources.Help.Help.md";

            // Every failure ends up as Markdown in the viewer instead of an exception, so opening
            // the help never throws.
            try
            {
                // 3. Datenstrom aus der Assembly öffnen
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        // 4. Lesen des Streams, um den String zu erhalten
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // Hier wird die Markdown an die Property übergeben, 
                            // was das Aktualiseren deiner MdXaml-UI auslöst.
                            this.MarkdownText = reader.ReadToEnd();
                        }
                    }
                    else
                    {
                        // With a missing resource the stream is null rather than an exception, so
                        // this text is the only sign of a wrong resource name.
                        this.MarkdownText = "# Fehler\n" +
                            $"Die eingebettete Ressource `{resourceName}` wurde in der Assembly nicht gefunden.\n\n" +
                            "> **Tipp für Entwickler:** Haben Sie in Visual Studio den Buildvorgang der Datei auf *Eingebettete Ressource* gestellt?";
                    }
                }
            }
            catch (Exception ex)
            {
                this.MarkdownText = "# Fehler beim Laden der Hilfe\n" +
                    ex.Message;
            }
        }

        /// <summary>
        /// Link targets are appended as they stand, so "sub/Page.md" is looked up as
        /// "GarriNia.Resources.Help.sub/Page.md" and is not found.
        /// </summary>
        private void LoadMarkdownFile(string fileName = "Hilfe.md") // Standarddatei
        {
            var assembly = Assembly.GetExecutingAssembly();
            string resourceName = $"GarriNia.Resources.Help.{fileName}";

            try
            {
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            this.MarkdownText = reader.ReadToEnd();
                        }
                    }
                    else
                    {
                        this.MarkdownText = $"# Seite nicht gefunden\nDie Datei `{fileName}` konnte in den Ressourcen nicht gefunden werden.";
                    }
                }
            }
            catch (Exception ex)
            {
                this.MarkdownText = $"# Fehler\n{ex.Message}";
            }
        }

        private void OnLinkClick(object sender, ExecutedRoutedEventArgs e)
        {
            // Only string parameters are handled; any other link parameter leaves the command
            // unhandled.
            if (e.Parameter is string url)
            {
                try
                {
                    // Web links go out first, so an address ending in ".md" opens in the browser
                    // instead of loading as a help page.
                    if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                        url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        // Externe Webseite immer im Windows-Standardbrowser öffnen
                        Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                        e.Handled = true;
                    }
                    else if (url.EndsWith(".md", StringComparison.OrdinalIgnoreCase))
                    {
                        // Nested Loading: Anderes Markdown laden
                        LoadMarkdownFile(url);
                        e.Handled = true;
                    }
                    else if (url.StartsWith("#"))
                    {
                        // Sprungmarke auf der aktuellen Seite anspringen
                        e.Handled = true;
                        // Anchor and block text both keep only letters and digits, lowercased, so
                        // "#Erste-Schritte" matches a block reading "Erste Schritte".
                        string cleanTarget = new string(url.Where(char.IsLetterOrDigit).ToArray()).ToLower();

                        if (MdViewer.Document != null)
                        {
                            foreach (var block in MdViewer.Document.Blocks)
                            {
                                // The first block whose whole text matches wins; a paragraph with
                                // the same wording as a heading above it would be hit too.
                                string blockText = new string(new TextRange(block.ContentStart, block.ContentEnd).Text.Where(char.IsLetterOrDigit).ToArray());
                                if (!string.IsNullOrEmpty(blockText) && blockText.ToLower() == cleanTarget)
                                {
                                    (block as FrameworkContentElement)?.BringIntoView();
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures from starting the browser as well as from jumping, so a bad
                    // link never escapes the command handler.
                    System.Windows.MessageBox.Show($"Der Link konnte nicht verarbeitet werden:\n{ex.Message}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
    }
}

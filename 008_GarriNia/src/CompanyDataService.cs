using System;
using System.IO;
using System.Text.Json;

namespace GarriNia
{
    /// <summary>
    /// Reads and writes the seller data as one JSON file in the user's local application data
    /// folder; the constructor already loads it, so file errors show up when the service is
    /// created.
    /// </summary>
    public class CompanyDataService
    {
        public CompanyData? CompanyData { get; private set; }
        public bool IsLoaded { get; private set; }

        // Zielordner für die Speicherdatei bestimmen --> wird aus GarriNiaConnect.InstallFolderName gebildet
        private readonly string AppFolder;

        /// <summary>
        /// Steuert/bestimmt den Namen der Datei, die die FIRMENDATEN in der Zieldatei enthält.
        /// </summary>
        public readonly string BaseCompanyDataFileName = "BaseCompanyData";

        /// <summary>
        /// Konstruktor von CompanyDataService. Stellt sicher, dass der Zielordner UserData besteht oder erzeugt diesen.
        /// Lädt anschließend die gespeicherten Firmendaten.
        /// </summary>
        public CompanyDataService()
        {
            // The folder is created before LoadCompanyData runs, so a later save has an existing
            // target directory.
            AppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            GarriNiaConnect.InstallFolderName, "UserData");

            if (!Directory.Exists(AppFolder))
                Directory.CreateDirectory(AppFolder);

            LoadCompanyData();
        }

        /// <summary>
        /// Liefert den Pfad der Datei im Ordner UserData, die als Ziel für den Speicher-Vorgang definiert ist.
        /// </summary>
        private string SelectCompanyDataFile()
        {
            // Immer die feste Datei verwenden
            string currentCompanyDataName = BaseCompanyDataFileName;

            // Builds the same path as AppFolder plus the fixed file name, so both places have to
            // change together.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            GarriNiaConnect.InstallFolderName, "UserData", currentCompanyDataName + ".json");
        }

        #region save/load

        /// <summary>
        /// Diese Methode speichert sämtliche Daten in einem gemeinsamen JSON-File im Ordner UserData mit einem Dateinahmen, den CompanyDataService.SelectCompanyDataFile() berechnet.
        /// </summary>
        public void SaveCompanyData(string filePath = null)
        {
            //Abfangen, dass keine Variable/Filepath übergeben wird
            if (string.IsNullOrWhiteSpace(filePath))
            {
                // An empty or blank filePath falls back to the fixed file.
                filePath = SelectCompanyDataFile();
            }

            // Saving before any load writes a blank record instead of "null".
            if (CompanyData == null)
                CompanyData = new CompanyData();

            // These options differ from the defaults used in LoadCompanyData; renaming a property
            // breaks reading files written before the rename.
            var json = JsonSerializer.Serialize(CompanyData, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(filePath, json);
        }

        
        /// <summary>
        /// Lädt die Firmendaten aus der Datei die durch CompanyDataService.SelectCompanyDataFile() gefunden wird.
        /// </summary>
        public void LoadCompanyData()
        {
            var firmendaten = SelectCompanyDataFile();

            if (File.Exists(firmendaten))
            {
                var json = File.ReadAllText(firmendaten);
                // A file containing the JSON literal "null" gives a blank record; malformed JSON
                // throws out of here and out of the constructor.
                CompanyData = JsonSerializer.Deserialize<CompanyData>(json) ?? new CompanyData();
            }
            else
            {
                CompanyData = new CompanyData();
            }
            IsLoaded = true;
        }

        #endregion
    }
}

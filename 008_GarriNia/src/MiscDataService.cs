using NetOffice.WordApi;
using System;

namespace GarriNia
{
    /// <summary>
    /// Keeps one MiscData instance for its lifetime, so loading copies values into it instead of
    /// replacing it.
    /// </summary>
    public class MiscDataService
    {
        public MiscData MiscData { get; } = new MiscData();
        public bool IsLoaded { get; private set; }

        public void SaveMiscData(Document doc)
        {
            ArgumentNullException.ThrowIfNull(doc, nameof(doc));
            WordCustomXmlStorage.SaveJson(doc, GarriNiaXmlNamespaces.MiscData, "MiscMetaData", MiscData, JsonSerializationTools.GetJsonOptions());
        }

        public void LoadMiscData(Document doc)
        {
            ArgumentNullException.ThrowIfNull(doc, nameof(doc));

            var loaded = WordCustomXmlStorage.LoadJson<MiscData>(doc, GarriNiaXmlNamespaces.MiscData, JsonSerializationTools.GetJsonOptions());
            if (loaded != null)
            {
                foreach (var prop in typeof(MiscData).GetProperties())
                {
                    if (prop.CanRead && prop.CanWrite)
                    {
                        prop.SetValue(MiscData, prop.GetValue(loaded));
                    }
                }
            }

            IsLoaded = true;
        }
    }
}

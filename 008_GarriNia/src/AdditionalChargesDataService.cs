/*
 * Saves the additional-charges data as JSON into a Word document's custom XML store under the
 * charges namespace, and loads it back into the same in-memory object. Listeners are then
 * signalled through DataLoaded.
 */
using NetOffice.WordApi;
using System;

namespace GarriNia
{
    public class AdditionalChargesDataService
    {
        public AdditionalChargesData AdditionalChargesData { get; } = new AdditionalChargesData();
        public event Action DataLoaded;
        public bool IsLoaded { get; private set; }

        private const string XmlNamespace = GarriNiaXmlNamespaces.AdditionalCharges;

        public void SaveAdditionalChargesData(Document doc)
        {
            ArgumentNullException.ThrowIfNull(doc, nameof(doc));

            WordCustomXmlStorage.SaveJson(doc, XmlNamespace, "AdditionalChargesMetaData", AdditionalChargesData, JsonSerializationTools.GetJsonOptions());
        }

        public void LoadAdditionalChargesData(Document doc)
        {
            ArgumentNullException.ThrowIfNull(doc, nameof(doc));

            var loaded = WordCustomXmlStorage.LoadJson<AdditionalChargesData>(doc, XmlNamespace, JsonSerializationTools.GetJsonOptions());

            if (loaded != null)
            {
                // Copies each public read-write property from the loaded copy into the existing
                // instance, so holders of AdditionalChargesData keep a valid reference. The
                // AdditionalCharges list itself is replaced by the loaded list.
                foreach (var prop in typeof(AdditionalChargesData).GetProperties())
                {
                    if (prop.CanRead && prop.CanWrite)
                    {
                        var value = prop.GetValue(loaded);
                        prop.SetValue(AdditionalChargesData, value);
                    }
                }
            }

            // Set and raised even when nothing was stored, in which case the current data stays as
            // it was.
            IsLoaded = true;
            DataLoaded?.Invoke();
        }
    }
}

/*
 * Stores the advance-payment data as JSON in the Word document's custom XML under its own
 * namespace, and restores it into the single AdvancedPaymentData instance. DataLoaded fires once
 * loading finishes.
 */
using NetOffice.WordApi;
using System;

namespace GarriNia
{
    public class AdvancedPaymentDataService
    {
        public AdvancedPaymentData AdvancedPaymentData { get; } = new AdvancedPaymentData();
        public event Action DataLoaded;
        public bool IsLoaded { get; private set; }

        private const string XmlNamespace = GarriNiaXmlNamespaces.AdvancedPayments;

        public void SaveAdvancedPaymentData(Document doc)
        {
            ArgumentNullException.ThrowIfNull(doc, nameof(doc));

            WordCustomXmlStorage.SaveJson(doc, XmlNamespace, "AdvancedPaymentMetaData", AdvancedPaymentData, JsonSerializationTools.GetJsonOptions());
        }

        public void LoadAdvancedPaymentData(Document doc)
        {
            ArgumentNullException.ThrowIfNull(doc, nameof(doc));

            var loaded = WordCustomXmlStorage.LoadJson<AdvancedPaymentData>(doc, XmlNamespace, JsonSerializationTools.GetJsonOptions());

            if (loaded != null)
            {
                // Reflection copies each public read-write property from the loaded object onto
                // the existing one instead of swapping the instance, so references to
                // AdvancedPaymentData stay current. A null load skips the copy but still sets
                // IsLoaded and fires DataLoaded.
                foreach (var prop in typeof(AdvancedPaymentData).GetProperties())
                {
                    if (prop.CanRead && prop.CanWrite)
                    {
                        var value = prop.GetValue(loaded);
                        prop.SetValue(AdvancedPaymentData, value);
                    }
                }
            }

            IsLoaded = true;
            DataLoaded?.Invoke();
        }
    }
}

/*
 * Keeps one InvoiceData instance for the lifetime of the service and moves it to and from a Word
 * document's custom XML storage as JSON, with enums written as names. Loading copies the values
 * into the existing instance instead of replacing it, so references already held to InvoiceData
 * stay valid.
 */
using NetOffice.WordApi;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GarriNia
{
    public class InvoiceDataService
    {
        public bool IsLoaded { get; private set; }

        public InvoiceData InvoiceData { get; } = new InvoiceData();

        //----------------------------------------------------------------------------------
        private const string XmlNamespace = GarriNiaXmlNamespaces.InvoiceData;
        private readonly Guid _instanceId;

        public InvoiceDataService()
        {
            _instanceId = Guid.NewGuid();
        }

        public void SaveInvoiceData(NetOffice.WordApi.Document doc)
        {
            ArgumentNullException.ThrowIfNull(doc);
            WordCustomXmlStorage.SaveJson(doc, XmlNamespace, "InvoiceMetaData", InvoiceData, JsonSerializationTools.GetJsonOptions());
        }

        public void LoadInvoiceData(Document doc)
        {
            ArgumentNullException.ThrowIfNull(doc);

            InvoiceData? loaded = WordCustomXmlStorage.LoadJson<InvoiceData>(doc, XmlNamespace, JsonSerializationTools.GetJsonOptions());
            if (loaded != null)
            {
                // Every public property that can be read and written is copied, so the validating
                // setters run again and raise their change notifications.
                foreach (PropertyInfo pi in typeof(InvoiceData).GetProperties())
                {
                    if (pi.CanRead && pi.CanWrite)
                    {
                        object? value = pi.GetValue(loaded);
                        pi.SetValue(InvoiceData, value);
                    }
                }
            }
            // Set even when no stored data was found and the instance kept its previous values.
            IsLoaded = true;
        }
        //----------------------------------------------------------------------------------
    }

}

using NetOffice.WordApi;
using System;

namespace GarriNia
{
    /// <summary>
    /// Holds the document's line items; null until the first load, which gives an empty list when
    /// nothing is stored. Later loads copy the stored items into the same instance.
    /// </summary>
    public class LineItemsDataService
    {
        public InvoiceLineItems LineItems { get; private set; }
        public bool IsLoaded { get; private set; }

        public void SaveLineItemsData(Document doc)
        {
            ArgumentNullException.ThrowIfNull(doc, nameof(doc));
            WordCustomXmlStorage.SaveJson(doc, GarriNiaXmlNamespaces.LineItems, "LineItemsMetaData", LineItems ?? new InvoiceLineItems(), JsonSerializationTools.GetJsonOptions());
        }

        public void LoadLineItemsData(Document doc)
        {
            ArgumentNullException.ThrowIfNull(doc, nameof(doc));

            var loaded = WordCustomXmlStorage.LoadJson<InvoiceLineItems>(doc, GarriNiaXmlNamespaces.LineItems, JsonSerializationTools.GetJsonOptions());
            LineItems ??= new InvoiceLineItems();
            if (loaded != null)
            {
                LineItems.LineItems = loaded.LineItems;
            }

            IsLoaded = true;
        }
    }
}

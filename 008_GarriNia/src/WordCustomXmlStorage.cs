/*
 * Persists data inside a Word document as Custom XML parts, keyed by an XML namespace that callers
 * pass to both save and load. SaveJson serializes an object to JSON, wraps it as the text of one
 * namespaced element and hands it to SaveXml. SaveXml deletes every part with that namespace and
 * then adds the new one. LoadJson reads the first matching part through LoadXml, parses it and
 * deserializes the element text. Word is reached late-bound through the NetOffice proxy's COM
 * object, and intermediate COM references are released in finally blocks.
 */
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Xml.Linq;

namespace GarriNia;

/// <summary>
///     Speichert und lädt Daten vollständig über die Custom XML Parts im Word-Dokument.
/// </summary>
public static class WordCustomXmlStorage
{
    /// <summary>
    ///     Enthält die Funktions-Daten zum speichern der Daten mit JSON.
    /// </summary>
    public static void SaveJson<T>(Document document, string xmlNamespace, string rootElementName, T data, JsonSerializerOptions jsonOptions)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentException.ThrowIfNullOrWhiteSpace(xmlNamespace);
        ArgumentException.ThrowIfNullOrWhiteSpace(rootElementName);
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(jsonOptions);

        // Serializing first means a serialization failure leaves the document's existing part
        // untouched.
        var json = JsonSerializer.Serialize(data, jsonOptions);

        // Passing the JSON as element content makes XElement escape characters such as < and &.
        // The root's namespace is what SelectByNamespace later matches on.
        var xmlElement = new XElement(
            (XNamespace)xmlNamespace + rootElementName,
            json
        );

        var xmlString = xmlElement.ToString(SaveOptions.DisableFormatting);

        SaveXml(document, xmlNamespace, xmlString);
    }

    /// <summary>
    ///     Enthält die Funktions-Daten zum laden der Daten mit JSON.
    /// </summary>
    public static T? LoadJson<T>(Document document, string xmlNamespace, JsonSerializerOptions jsonOptions)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentException.ThrowIfNullOrWhiteSpace(xmlNamespace);
        ArgumentNullException.ThrowIfNull(jsonOptions);

        var xmlString = LoadXml(document, xmlNamespace);

        if (string.IsNullOrWhiteSpace(xmlString))
        {
            return default;
        }

        // Parse throws XmlException if the stored part is not well-formed XML; nothing here
        // catches it.
        var xmlDocument = XDocument.Parse(xmlString);

        var root = xmlDocument.Root;
        
        if (root is null)
        {
            return default;
        }

        // Value returns the unescaped element text, which for a part written by SaveJson is
        // exactly the JSON string.
        var json = root.Value;

        if (string.IsNullOrWhiteSpace(json))
        {
            return default;
        }

        return JsonSerializer.Deserialize<T>(json, jsonOptions);
    }

    
    /// <summary>
    ///     Enthält die Funktions-Daten zum speichern der Daten mit XML.
    /// </summary>
    public static void SaveXml(Document document, string xmlNamespace, string xml)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentException.ThrowIfNullOrWhiteSpace(xmlNamespace);
        ArgumentException.ThrowIfNullOrWhiteSpace(xml);

        var nativeDocument = GetNativeDocument(document);

        dynamic? customXmlParts = null;
        dynamic? filteredParts = null;
        dynamic? insertedPart = null;

        try
        {
            customXmlParts = nativeDocument.CustomXMLParts;

            // Selects the parts whose root lies in the given namespace; saving and loading only
            // see parts selected this way.
            filteredParts = customXmlParts.SelectByNamespace(xmlNamespace);

            var count = (int)filteredParts.Count;

            // Indices are one-based. Running from Count down to 1 means deleting a part never
            // shifts an index still to be visited.
            for (var i = count; i >= 1; i--)
            {
                dynamic? part = null;

                try
                {
                    part = filteredParts.Item(i);
                    part.Delete();
                }
                finally
                {
                    ReleaseComObject(part);
                }
            }

            // Type.Missing omits the optional schema argument. The new part's namespace comes from
            // the root element of xml, so raw XML must use xmlNamespace on its root, or later
            // saves and loads with that namespace will not find it.
            insertedPart = customXmlParts.Add(
                xml,
                System.Type.Missing);
        }
        finally
        {
            // References are released in reverse order of acquisition; any still null after an
            // early failure are skipped.
            ReleaseComObject(insertedPart);
            ReleaseComObject(filteredParts);
            ReleaseComObject(customXmlParts);
        }
    }

    /// <summary>
    ///     Enthält die Funktions-Daten zum laden der Daten mit XML.
    /// </summary>
    public static string? LoadXml(Document document, string xmlNamespace)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentException.ThrowIfNullOrWhiteSpace(xmlNamespace);

        var nativeDocument = GetNativeDocument(document);

        dynamic? customXmlParts = null;
        dynamic? filteredParts = null;
        dynamic? part = null;

        try
        {
            customXmlParts = nativeDocument.CustomXMLParts;

            filteredParts = customXmlParts.SelectByNamespace(xmlNamespace);

            var count = (int)filteredParts.Count;

            if (count == 0)
            {
                return null;
            }

            // Only the first matching part is read; SaveXml leaves exactly one per namespace.
            part = filteredParts.Item(1);

            // XML is the part's full serialized content, including the root element. The as cast
            // yields null instead of throwing if the value is not a string.
            return part.XML as string;
        }
        finally
        {
            ReleaseComObject(part);
            ReleaseComObject(filteredParts);
            ReleaseComObject(customXmlParts);
        }
    }

    /// <summary>
    /// Accepts only NetOffice proxies. Anything else, or a proxy whose underlying object is null,
    /// raises InvalidOperationException.
    /// </summary>
    private static dynamic GetNativeDocument(Document document)
    {
        if (document is ICOMObjectProxy proxy)
        {
            var nativeDocument = proxy.UnderlyingObject;

            if (nativeDocument is null)
            {
                throw new InvalidOperationException(
                    "Das native COM-Objekt des Word-Dokuments ist nicht verfügbar."
                );
            }

            return nativeDocument;
        }

        throw new InvalidOperationException(
            "Das Word.Document ist kein NetOffice-COM-Objekt."
        );
    }

    /// <summary>
    /// Skips null and non-COM objects and swallows release errors, so cleanup in a finally block
    /// never replaces an exception from the work before it.
    /// </summary>
    private static void ReleaseComObject(object? comObject)
    {
        if (comObject is null)
        {
            return;
        }

        try
        {
            if (Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }
        catch (Exception)
        {
            // Das COM-Objekt war schon freigegeben oder nicht mehr verfügbar.
        }
    }
}

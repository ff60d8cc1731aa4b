using System;
using NetOffice.WordApi;

namespace GarriNia;

/// <summary>
/// Recognises invoice documents by a document variable, which travels with the file, so the marker
/// survives save, copy and reopen.
/// </summary>
internal class GarriNiaDocumentHelper
{
    /// <summary>Document Variable, mit dem ein Dokument als W-Pferd-Rechnung gekennzeichnet wird.</summary>
    internal const string DocumentMarker = "GarriNia_Document";
    internal const string DocumentMarkerValue = "GarriNia_Invoice";

    /// <summary>
    /// Prüft anhand einer Document-Variable, ob das gegebene Dokument eine mit W-Pferd
    /// erstellte Rechnung ist.
    /// </summary>
    public static bool IsGarriNiaDocument(Document document)
    {
        if (document == null)
        {
            return false;
        }

        Variables? variables = null;

        try
        {
            variables = document.Variables;

            // Word collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= variables.Count; i++)
            {
                Variable? variable = null;
                try
                {
                    variable = variables[i];
                    if (!string.Equals(variable.Name, DocumentMarker, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    // Only the first variable with the marker name decides; a matching name with
                    // another value yields false.
                    return string.Equals(variable.Value, DocumentMarkerValue, StringComparison.Ordinal);
                }
                finally
                {
                    // Each COM proxy is released right after use, including the one returned from
                    // inside the loop.
                    variable?.Dispose();
                }
            }

            return false;
        }
        catch
        {
            // Ungültiges/fremdes Dokument -> kein W-Pferd-Dokument
            return false;
        }
        finally
        {
            variables?.Dispose();
        }
    }
}

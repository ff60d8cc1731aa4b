using Microsoft.Extensions.DependencyInjection;
using NetOffice.WordApi;
using System.Runtime.InteropServices;

namespace GarriNia;

/// <summary>
/// Verwaltet einen DI-Scope für ein aktuell geöffnetes Word-Dokument.
/// =================================================================
///
/// Hintergrund
/// -----------
/// Der globale Container wird über AddInScope.Container bereitgestellt.
/// Diese Klasse erzeugt für ein konkretes NetOffice.WordApi.Document einen
/// Microsoft.Extensions.DependencyInjection.IServiceScope und liefert dessen
/// ServiceProvider zurück.
///
/// Persistenz
/// ----------
/// Jedem echten Word-Dokument wird eine stabile eindeutige ID in den
/// Dokumentvariablen zugeordnet. Dadurch wird für dasselbe geöffnete Dokument
/// derselbe Scope wiederverwendet.
///
/// Zusätzlich wird bewusst NICHT nur über den Dateipfad gesucht, weil dieselbe Datei
/// gleichzeitig mehrfach als Dokument geöffnet werden kann. Die persistent gespeicherte
/// Dokument-ID dient deshalb als Schlüssel.
///
/// Erweiterung
/// -----------
/// Zusätzlich zu GetProvider(document) stellt die Klasse Lookup-Methoden
/// über die persistent gespeicherte Dokument-ID bereit. Dadurch kann
/// zuverlässig derselbe vorhandene Scope referenziert werden,
/// solange das Dokument noch geöffnet ist.
/// </summary>
public static class DocumentScopeManager
{
    /// <summary>
    /// Schlüssel innerhalb der Word-Dokumentvariablen.
    /// </summary>
    private const string ScopeVariableName = "GarriNia_ScopeID";

    /// <summary>
    /// Aktive Scopes nach Word-Runtime-Identität.
    /// </summary>
    private static readonly Dictionary<nint, ScopeInfo> _scopesByRuntimeIdentity = [];

    /// <summary>
    /// Aktive Scopes nach persistent gespeicherter Dokument-ID.
    /// </summary>
    private static readonly Dictionary<string, ScopeInfo> _scopesByDocumentId = [];

    /// <summary>
    /// Einfache Thread-Sicherung für Dictionary-Zugriffe.
    /// </summary>
    private static readonly object _syncRoot = new();

    /// <summary>
    /// Container-Root ist read-only und bleibt zwischen Dokumenten erhalten.
    /// </summary>
    private static IServiceProvider RootProvider => AddInScope.Container
        ?? throw new InvalidOperationException("Der globale DI-Container wurde noch nicht initialisiert.");

    /// <summary>
    /// Gibt einen Scoped-ServiceProvider für ein konkretes Word-Dokument zurück.
    /// </summary>
    /// <param name="document">Das aktuell bearbeitete Word-Dokument.</param>
    /// <returns>ServiceProvider, der für genau dieses Dokument aufgelöst wird.</returns>
    public static IServiceProvider GetProvider(Document document)
    {
        ArgumentNullException.ThrowIfNull(document);

        // The first call for a document creates its scope and may write an ID variable into the
        // document, which changes its contents.
        return GetOrCreateScopeInfo(document).Provider;
    }

    /// <summary>
    /// Liefert die eindeutige Dokument-ID des angegebenen Word-Dokuments.
    /// </summary>
    /// <param name="document">Das aktuell bearbeitete Word-Dokument.</param>
    /// <returns>Persistent gespeicherte eindeutige Dokument-ID.</returns>
    public static string GetDocumentId(Document document)
    {
        ArgumentNullException.ThrowIfNull(document);

        return GetOrCreateScopeInfo(document).DocumentId;
    }

    /// <summary>
    /// Liefert den Scoped-ServiceProvider für die angegebene Dokument-ID.
    /// </summary>
    /// <param name="documentId">Persistent gespeicherte eindeutige Dokument-ID.</param>
    /// <returns>ServiceProvider des vorhandenen Scopes für die angegebene Dokument-ID.</returns>
    /// <exception cref="ArgumentException">Wird geworfen, wenn die Dokument-ID leer ist.</exception>
    /// <exception cref="InvalidOperationException">Wird geworfen, wenn für die Dokument-ID kein aktiver Scope oder kein aktueller Root-Provider vorhanden ist.</exception>
    public static IServiceProvider GetProviderByDocumentId(string documentId)
    {
        if (string.IsNullOrWhiteSpace(documentId))
        {
            throw new ArgumentException("Die Dokument-ID darf nicht leer sein.", nameof(documentId));
        }

        lock (_syncRoot)
        {
            // This only looks up existing scopes and never creates one, because without a document
            // there is nothing from which to read or create an ID.
            if (_scopesByDocumentId.TryGetValue(documentId, out ScopeInfo? scopeInfo))
            {
                return scopeInfo.Provider;
            }
        }

        throw new InvalidOperationException(
            $"Für die Dokument-ID '{documentId}' existiert kein aktiver Dokument-Scope. Der Scope muss zuerst über GetProvider(document) oder GetDocumentId(document) registriert werden.");
    }

    /// <summary>
    /// Versucht, den ServiceProvider für eine Dokument-ID zu liefern.
    /// </summary>
    /// <param name="documentId">Persistent gespeicherte eindeutige Dokument-ID.</param>
    /// <param name="provider">Gefundener ServiceProvider oder null.</param>
    /// <returns>True wenn ein aktiver Scope gefunden wurde, sonst False.</returns>
    public static bool TryGetProviderByDocumentId(string documentId, out IServiceProvider? provider)
    {
        provider = null;

        if (string.IsNullOrWhiteSpace(documentId))
        {
            return false;
        }

        lock (_syncRoot)
        {
            if (!_scopesByDocumentId.TryGetValue(documentId, out ScopeInfo? scopeInfo))
            {
                return false;
            }

            provider = scopeInfo.Provider;
            return true;
        }
    }

    /// <summary>
    /// Prüft, ob das angegebene Dokument zur erwarteten Dokument-ID gehört.
    /// </summary>
    public static bool IsDocumentRegisteredAs(Document document, string documentId)
    {
        ArgumentNullException.ThrowIfNull(document);

        if (string.IsNullOrWhiteSpace(documentId))
        {
            return false;
        }

        nint runtimeIdentity = GetRuntimeIdentity(document);

        lock (_syncRoot)
        {
            if (!_scopesByRuntimeIdentity.TryGetValue(runtimeIdentity, out ScopeInfo? scopeInfo))
            {
                return false;
            }

            // The comparison ignores case, matching how the IDs are compared when a scope is
            // resolved.
            return string.Equals(scopeInfo.DocumentId, documentId, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Prüft, ob für die angegebene Dokument-ID ein aktiver Scope vorhanden ist.
    /// </summary>
    public static bool HasScopeByDocumentId(string documentId)
    {
        if (string.IsNullOrWhiteSpace(documentId))
        {
            return false;
        }

        lock (_syncRoot)
        {
            return _scopesByDocumentId.ContainsKey(documentId);
        }
    }

    /// <summary>
    /// Entfernt einen vorhandenen Dokument-Scope gezielt für das angegebene Dokument.
    /// </summary>
    public static void RemoveScope(Document document)
    {
        if (document == null)
        {
            return;
        }

        nint runtimeIdentity;

        try
        {
            // A document that is already closed or disconnected can throw while its identity is
            // taken. Removal then does nothing, and PruneClosedScopes can clean it up later.
            runtimeIdentity = GetRuntimeIdentity(document);
        }
        catch (Exception)
        {
            return;
        }

        RemoveScopeByRuntimeIdentity(runtimeIdentity);
    }

    /// <summary>
    /// Entfernt einen vorhandenen Dokument-Scope gezielt für die angegebene Dokument-ID.
    /// </summary>
    public static void RemoveScopeByDocumentId(string documentId)
    {
        if (string.IsNullOrWhiteSpace(documentId))
        {
            return;
        }

        ScopeInfo? scopeToDispose = null;

        lock (_syncRoot)
        {
            if (!_scopesByDocumentId.TryGetValue(documentId, out scopeToDispose))
            {
                // An unknown ID is ignored, so removal can be called more than once without error.
                return;
            }

            RemoveScopeFromDictionariesLocked(scopeToDispose);
        }

        DisposeScope(scopeToDispose);
    }

    /// <summary>
    /// Entfernt Scopes für Dokumente, die in Word nicht mehr geöffnet sind.
    /// </summary>
    public static void PruneClosedScopes(Application application)
    {
        ArgumentNullException.ThrowIfNull(application);

        HashSet<nint> openDocumentIdentities = [];
        Documents? documents = null;

        try
        {
            documents = application.Documents;

            // Word collections are 1-based. A document that throws while being read is skipped, so
            // its scope counts as closed and is pruned.
            for (int i = 1; i <= documents.Count; i++)
            {
                Document? document = null;

                try
                {
                    document = documents[i];
                    nint runtimeIdentity = GetRuntimeIdentity(document);
                    openDocumentIdentities.Add(runtimeIdentity);
                }
                catch (Exception)
                {
                    continue;
                }
                finally
                {
                    // Each wrapper is disposed right away, so enumerating the documents leaves no
                    // COM references that would keep Word documents alive.
                    document?.Dispose();
                }
            }
        }
        finally
        {
            documents?.Dispose();
        }

        List<ScopeInfo> scopesToDispose = [];

        lock (_syncRoot)
        {
            // ToList takes a snapshot, because RemoveScopeFromDictionariesLocked changes the
            // dictionary while the loop runs.
            foreach (ScopeInfo scopeInfo in _scopesByRuntimeIdentity.Values.ToList())
            {
                if (openDocumentIdentities.Contains(scopeInfo.RuntimeIdentity))
                {
                    continue;
                }

                RemoveScopeFromDictionariesLocked(scopeInfo);
                scopesToDispose.Add(scopeInfo);
            }
        }

        // Scopes are disposed outside the lock, so service Dispose code that calls back into this
        // class cannot deadlock.
        foreach (ScopeInfo scopeInfo in scopesToDispose)
        {
            DisposeScope(scopeInfo);
        }
    }

    /// <summary>
    /// Entsorgt alle vorhandenen Scopes.
    /// </summary>
    public static void DisposeAll()
    {
        List<ScopeInfo> scopesToDispose;

        lock (_syncRoot)
        {
            // Distinct is applied to the values of a single dictionary. Every scope appears there
            // exactly once, so each scope is disposed only once.
            scopesToDispose = [.. _scopesByRuntimeIdentity.Values.Distinct()];
            _scopesByRuntimeIdentity.Clear();
            _scopesByDocumentId.Clear();
        }

        foreach (ScopeInfo scopeInfo in scopesToDispose)
        {
            DisposeScope(scopeInfo);
        }
    }

    /// <summary>
    /// Liefert den vorhandenen Scope für das angegebene Dokument oder erstellt ihn einmalig.
    /// </summary>
    private static ScopeInfo GetOrCreateScopeInfo(Document document)
    {
        nint runtimeIdentity = GetRuntimeIdentity(document);
        string documentFileName = GetDocumentFileName(document);
        // The ID is read or created outside the lock because COM calls into Word can be slow or
        // re-entrant. Holding _syncRoot during them would block every other scope lookup.
        string documentId = ReadOrCreateStoredDocumentId(document);

        ScopeInfo scopeInfo;
        string? newlyAssignedDocumentId = null;

        lock (_syncRoot)
        {
            if (_scopesByRuntimeIdentity.TryGetValue(runtimeIdentity, out ScopeInfo? existingByRuntimeIdentity))
            {
                if (!string.Equals(existingByRuntimeIdentity.DocumentFileName, documentFileName, StringComparison.OrdinalIgnoreCase))
                {
                    existingByRuntimeIdentity.DocumentFileName = documentFileName;
                }

                // A scope already exists for this runtime identity, but the stored variable holds
                // a different ID, for example a fresh in-memory ID after a failed read. The
                // scope's ID wins and is written back to the document below, so the dictionary key
                // never changes.
                if (!string.Equals(documentId, existingByRuntimeIdentity.DocumentId, StringComparison.OrdinalIgnoreCase))
                {
                    newlyAssignedDocumentId = existingByRuntimeIdentity.DocumentId;
                }

                scopeInfo = existingByRuntimeIdentity;
            }
            else
            {
                string effectiveDocumentId = documentId;

                // The stored ID already belongs to another live document, as happens when a
                // document is copied together with its variables. That document keeps the ID, and
                // this one gets a fresh ID, which is then written back to its variables.
                if (_scopesByDocumentId.TryGetValue(effectiveDocumentId, out ScopeInfo? existingByDocumentId) &&
                    existingByDocumentId.RuntimeIdentity != runtimeIdentity)
                {
                    effectiveDocumentId = CreateUniqueDocumentIdLocked();
                    newlyAssignedDocumentId = effectiveDocumentId;
                }

                // The scope is created inside the lock, so two concurrent calls for the same
                // document cannot both add an entry for one runtime identity.
                IServiceScope scope = RootProvider.CreateScope();

                scopeInfo = new ScopeInfo
                {
                    Scope = scope,
                    DocumentId = effectiveDocumentId,
                    RuntimeIdentity = runtimeIdentity,
                    DocumentFileName = documentFileName
                };

                _scopesByRuntimeIdentity.Add(runtimeIdentity, scopeInfo);
                _scopesByDocumentId.Add(effectiveDocumentId, scopeInfo);
                // The scope holds one reference on the document until DisposeScope, so a closed
                // document's address cannot pass to another document while its scope is listed.
                Marshal.AddRef(runtimeIdentity);
            }
        }

        // The write happens after the lock is released, for the same reason: it is a COM call. If
        // it fails, the scope still works, but only in memory.
        if (!string.IsNullOrWhiteSpace(newlyAssignedDocumentId))
        {
            TryWriteStoredDocumentId(document, newlyAssignedDocumentId);
        }

        return scopeInfo;
    }

    /// <summary>
    /// Liefert eine stabile technische Identität des geöffneten Word-Dokuments.
    /// </summary>
    private static nint GetRuntimeIdentity(Document document)
    {
        ArgumentNullException.ThrowIfNull(document);

        // NetOffice wrappers are unwrapped to their underlying COM object, so two wrapper
        // instances for the same Word document give the same IUnknown value.
        object target = document is NetOffice.ICOMObject comObject
            ? comObject.UnderlyingObject
            : document;

        nint unknownPointer = IntPtr.Zero;

        try
        {
            // Marshal.GetIUnknownForObject liefert für dasselbe COM-Objekt
            // denselben IUnknown-Zeiger. Dadurch identifizieren wir verschiedene
            // NetOffice-Wrapper-Instanzen, die auf dasselbe Word-Dokument verweisen.
            unknownPointer = Marshal.GetIUnknownForObject(target);
            // The pointer is returned only as an identity key and is never dereferenced. The
            // reference taken by GetIUnknownForObject is released in the finally block, so the
            // call leaves no extra COM reference behind.
            return unknownPointer;
        }
        finally
        {
            if (unknownPointer != IntPtr.Zero)
            {
                Marshal.Release(unknownPointer);
            }
        }
    }

    /// <summary>
    /// Liest die im Word-Dokument gespeicherte eindeutige ID oder erstellt eine neue.
    /// </summary>
    private static string ReadOrCreateStoredDocumentId(Document document)
    {
        Variables? variables = null;

        try
        {
            variables = document.Variables;

            for (int index = 1; index <= variables.Count; index++)
            {
                Variable? variable = null;

                try
                {
                    variable = variables[index];

                    if (!string.Equals(variable.Name, ScopeVariableName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Only a parseable GUID is accepted. It is normalised to "D" format, so
                    // different casings or brace formats of one GUID map to the same dictionary
                    // key.
                    if (Guid.TryParse(variable.Value ?? string.Empty, out Guid existingId))
                    {
                        return existingId.ToString("D");
                    }

                    // Ungültige alte Werte werden bewusst ersetzt.
                    string replacementId = Guid.NewGuid().ToString("D");
                    variable.Value = replacementId;
                    return replacementId;
                }
                finally
                {
                    variable?.Dispose();
                }
            }

            // Keine Variable vorhanden: neue ID vergeben und persistent ablegen.
            string newDocumentId = Guid.NewGuid().ToString("D");
            Variable? addedVariable = null;

            try
            {
                // This runs only when no variable with this name exists. The new ID is persisted,
                // so the next call returns the same value.
                addedVariable = variables.Add(ScopeVariableName, newDocumentId);
            }
            finally
            {
                addedVariable?.Dispose();
            }

            return newDocumentId;
        }
        catch (Exception)
        {
            // Falls der Variablenzugriff fehlschlägt, wird eine nicht gespeicherte
            // In-Memory-ID für den aktuellen Aufruf zurückgeliefert.
            return Guid.NewGuid().ToString("D");
        }
        finally
        {
            variables?.Dispose();
        }
    }

    /// <summary>
    /// Schreibt eine neu zugewiesene Dokument-ID in das Word-Dokument.
    /// Fehler führen nicht zum Abbruch, da der Scope in diesem Fall nur in-memory aktiv bleibt.
    /// </summary>
    private static bool TryWriteStoredDocumentId(Document document, string documentId)
    {
        Variables? variables = null;

        try
        {
            variables = document.Variables;

            for (int index = 1; index <= variables.Count; index++)
            {
                Variable? variable = null;

                try
                {
                    variable = variables[index];

                    // The name is compared ordinally here, while the read path ignores case. If no
                    // variable with the exact name matches, a new one is added.
                    if (!string.Equals(variable.Name, ScopeVariableName, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    variable.Value = documentId;
                    return true;
                }
                finally
                {
                    variable?.Dispose();
                }
            }

            Variable? addedVariable = null;

            try
            {
                addedVariable = variables.Add(ScopeVariableName, documentId);
            }
            finally
            {
                addedVariable?.Dispose();
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            variables?.Dispose();
        }
    }

    /// <summary>
    /// Liefert den Dateinamen des Dokuments für Diagnosezwecke.
    /// </summary>
    private static string GetDocumentFileName(Document document)
    {
        try
        {
            // FullName is preferred and Name is used as a fallback. Both can throw COM exceptions
            // for some documents, and the result is used only for diagnostics.
            if (!string.IsNullOrWhiteSpace(document.FullName))
            {
                return document.FullName;
            }
        }
        catch
        {
            // Manche Word-Ressourcen liefern beim Abrufen eine COM-Ausnahme zurück.
        }

        try
        {
            return document.Name ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Entfernt einen vorhandenen Scope für die technische Word-Identität.
    /// </summary>
    private static void RemoveScopeByRuntimeIdentity(nint runtimeIdentity)
    {
        ScopeInfo? scopeInfo = null;

        lock (_syncRoot)
        {
            if (!_scopesByRuntimeIdentity.TryGetValue(runtimeIdentity, out scopeInfo))
            {
                return;
            }

            RemoveScopeFromDictionariesLocked(scopeInfo);
        }

        DisposeScope(scopeInfo);
    }

    /// <summary>
    /// Entfernt einen Scope aus allen internen Referenzlisten.
    /// Muss innerhalb von _syncRoot aufgerufen werden.
    /// </summary>
    private static void RemoveScopeFromDictionariesLocked(ScopeInfo scopeInfo)
    {
        _scopesByRuntimeIdentity.Remove(scopeInfo.RuntimeIdentity);

        // The ID entry is removed only if it points to this exact ScopeInfo. This keeps a scope
        // that has taken over the same ID from being dropped by mistake.
        if (_scopesByDocumentId.TryGetValue(scopeInfo.DocumentId, out ScopeInfo? existingByDocumentId) &&
            ReferenceEquals(existingByDocumentId, scopeInfo))
        {
            _scopesByDocumentId.Remove(scopeInfo.DocumentId);
        }
    }

    /// <summary>
    /// Entsorgt einen Word-Dokument-Scope kontrolliert.
    /// </summary>
    private static void DisposeScope(ScopeInfo? scopeInfo)
    {
        try
        {
            // A null scope and exceptions from services are both swallowed, so one failing scope
            // does not stop the remaining scopes from being disposed.
            scopeInfo?.Scope.Dispose();
        }
        catch (Exception)
        {
            // Disposal darf das Entfernen weder blockieren noch den Add-In-Ablauf abbrechen.
        }

        if (scopeInfo != null)
        {
            Marshal.Release(scopeInfo.RuntimeIdentity);
        }
    }

    /// <summary>
    /// Erzeugt eine noch nicht verwendete Dokument-ID.
    /// Muss innerhalb von _syncRoot aufgerufen werden.
    /// </summary>
    private static string CreateUniqueDocumentIdLocked()
    {
        string documentId;

        // A clash between new GUIDs is practically impossible, but the loop guarantees that the ID
        // is not already a key in the dictionary.
        do
        {
            documentId = Guid.NewGuid().ToString("D");
        }
        while (_scopesByDocumentId.ContainsKey(documentId));

        return documentId;
    }

    /// <summary>
    /// Interner Container für einen Dokument-spezifischen Scope.
    /// </summary>
    private class ScopeInfo
    {
        public required IServiceScope Scope { get; init; }
        /// <summary>
        /// This is the ServiceProvider of the scope and resolves scoped services per document. It
        /// becomes unusable once the scope is disposed.
        /// </summary>
        public IServiceProvider Provider => Scope.ServiceProvider;
        public required nint RuntimeIdentity { get; init; }
        public required string DocumentId { get; init; }
        public string DocumentFileName { get; set; } = string.Empty;
    }
}

namespace GarriNia;

/// <summary>
/// Hält fachliche Zustandsinformationen für genau einen Dokumentlauf.
/// </summary>
internal sealed class DocumentSessionState
{
    /// <summary>
    /// Kennzeichnet, ob die Dokumentdaten bereits im aktuellen Dokumentlauf
    /// einmal aus Word in die Service-Schicht geladen wurden.
    /// </summary>
    public bool ServiceDataLoaded { get; set; }
}

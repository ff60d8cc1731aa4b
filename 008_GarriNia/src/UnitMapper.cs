/*
 * Translates unit strings from GAEB bills of quantities into ZUGFeRD QuantityCodes values. One
 * static, case-insensitive lookup table holds every accepted spelling, grouped by length, area,
 * volume, mass, piece goods, time, percent and shipping units, with several aliases for one code.
 * GetQuantityCode trims the input and looks it up. Blank or unlisted text yields the caller's
 * fallback, which defaults to QuantityCodes.One.
 */
using s2industries.ZUGFeRD;

namespace GarriNia;

/// <summary>
/// Vollständige Zuordnung der GAEB-Mengeneinheiten zu ZUGFeRD-Enum-Werten.
/// Quelle: GAEB DA XML 3.3
/// Deckt UN/ECE (Standard) und externe GAEB-Codelisten ab.
/// Unbekannte Einheiten werden auf One/C62 (Stk) zurückgefallen.
/// </summary>
public static class UnitMapper
{
    /// <summary>
    /// Keys compare with OrdinalIgnoreCase, so "stk", "Stk" and "STK" all hit the same entry. The
    /// initializer adds each pair, so two keys that differ only in case would throw when the class
    /// is first initialized; every new alias must be unique ignoring case. Many spellings may share
    /// one code: "PSCH", "PAUS", "PAUSCHAL" and "ANL" all give LumpSum.
    /// </summary>
    private static readonly Dictionary<string, QuantityCodes> GaebToEnumMap = new(StringComparer.OrdinalIgnoreCase)
    {
        // ---------------------------------------------------------
        // Länge
        // ---------------------------------------------------------
        { "M", QuantityCodes.Meter }, { "LFM", QuantityCodes.Meter }, { "METER", QuantityCodes.Meter },
        { "CM", QuantityCodes.Centimetre },
        { "MM", QuantityCodes.Millimetre },
        { "KM", QuantityCodes.Kilometre },

        // ---------------------------------------------------------
        // Fläche
        // ---------------------------------------------------------
        { "M2", QuantityCodes.SquareMetre }, { "M²", QuantityCodes.SquareMetre }, { "QM", QuantityCodes.SquareMetre },

        // ---------------------------------------------------------
        // Volumen
        // ---------------------------------------------------------
        { "M3", QuantityCodes.CubicMetre }, { "M³", QuantityCodes.CubicMetre }, { "CBM", QuantityCodes.CubicMetre },
        { "L", QuantityCodes.Litre }, { "LITER", QuantityCodes.Litre },

        // ---------------------------------------------------------
        // Masse / Gewicht
        // ---------------------------------------------------------
        { "KG", QuantityCodes.Kilogram },
        { "T", QuantityCodes.Tonne }, { "TO", QuantityCodes.Tonne },
        { "GR", QuantityCodes.Gram }, { "G", QuantityCodes.Gram },

        // ---------------------------------------------------------
        // Stückgut
        // ---------------------------------------------------------
        { "ST", QuantityCodes.Piece }, { "STK", QuantityCodes.Piece }, { "STÜCK", QuantityCodes.Piece },
        { "STUECK", QuantityCodes.Piece },
        { "PAAR", QuantityCodes.Pair },
        { "PSCH", QuantityCodes.LumpSum }, { "PAUS", QuantityCodes.LumpSum }, { "PAUSCHAL", QuantityCodes.LumpSum },
        { "ANL", QuantityCodes.LumpSum },

        // ---------------------------------------------------------
        // Zeit
        // ---------------------------------------------------------
        { "H", QuantityCodes.Hour }, { "STD", QuantityCodes.Hour }, { "STUNDE", QuantityCodes.Hour },

        { "TAG", QuantityCodes.Day_General }, { "TG", QuantityCodes.Day_General },
        { "TGE", QuantityCodes.Day_General },

        { "WO", QuantityCodes.Week }, { "WOCHE", QuantityCodes.Week },
        { "MON", QuantityCodes.Month }, { "MONAT", QuantityCodes.Month },
        { "JAHR", QuantityCodes.Year },

        // ---------------------------------------------------------
        // Prozent
        // ---------------------------------------------------------
        { "%", QuantityCodes.Percent }, { "PROZENT", QuantityCodes.Percent },

        // ---------------------------------------------------------
        // Versandeinheiten
        // ---------------------------------------------------------
        { "KARTON", QuantityCodes.Carton }, { "KTN", QuantityCodes.Carton }, { "KRT", QuantityCodes.Carton },
        { "BOX", QuantityCodes.Box },
        { "PALETTE", QuantityCodes.Pallet }, { "PAL", QuantityCodes.Pallet },
        { "PAKET", QuantityCodes.Package }, { "PAK", QuantityCodes.Package },
        { "PACKUNG", QuantityCodes.PackItem }, { "PKG", QuantityCodes.PackItem },
        { "ROLLE", QuantityCodes.Roll }, { "RL", QuantityCodes.Roll }, { "RO", QuantityCodes.Roll },
        { "SACK", QuantityCodes.Sack }, { "SK", QuantityCodes.Sack },
        { "SET", QuantityCodes.Set }, { "SATZ", QuantityCodes.Set },
        { "BUND", QuantityCodes.Bundle }, { "BD", QuantityCodes.Bundle },
        { "STANGE", QuantityCodes.Stick }, { "STG", QuantityCodes.Stick },
        { "DOSE", QuantityCodes.Can }, { "DS", QuantityCodes.Can },
        { "FLASCHE", QuantityCodes.Bottle }, { "FL", QuantityCodes.Bottle },
        { "KANISTER", QuantityCodes.Jerrycan }, { "KAN", QuantityCodes.Jerrycan },
        { "TUBE", QuantityCodes.Tube },
        { "EIMER", QuantityCodes.Bucket },
        { "FASS", QuantityCodes.Barrel },
        { "TROMMEL", QuantityCodes.Drum },
        { "KISTE", QuantityCodes.Crate },
        { "BEUTEL", QuantityCodes.Bag }
    };

    /// <summary>
    /// Returns the mapped code for a unit string, or fallbackUnit when it cannot be mapped. It does
    /// not throw for null or unknown input.
    /// </summary>
    public static QuantityCodes GetQuantityCode(string gaebUnit,
        QuantityCodes fallbackUnit = QuantityCodes.One)
    {
        // Null, empty and whitespace-only units such as "  " skip the lookup, which also keeps
        // Trim from running on null.
        if (string.IsNullOrWhiteSpace(gaebUnit))
        {
            return fallbackUnit;
        }

        // Only outer whitespace is removed: " m2 " becomes "m2" and maps to SquareMetre. "M 2"
        // keeps its inner space and "Stk." keeps its dot, so both fall through to the fallback.
        var key = gaebUnit.Trim();

        if (GaebToEnumMap.TryGetValue(key, out var code))
        {
            return code;
        }
        
        // Unlisted units are not reported. With the default argument, an unknown "XYZ" silently
        // becomes One, so a caller that must detect unknown units has to pass a fallback it can
        // tell apart.
        return fallbackUnit;
    }
}

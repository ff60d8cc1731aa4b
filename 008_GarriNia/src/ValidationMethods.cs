using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;

namespace GarriNia;

/// <summary>
///     Enthält alle nötigen Funktionen für die Validierung von Eingaben.
/// </summary>
public static class ValidationMethods
{
    /// <summary>
    ///     Überprüft eine Eingabe von einer IBAN auf ihre Richtigkeit.
    /// </summary>
    /// <param name="iBAN">Enthält den zu überprüfenden Inhalt.</param>
    /// <returns>True falls die Eingabe ungültig war und False wenn nicht.</returns>
    public static bool IsIBANInvalid(string iBAN)
    {
        if (string.IsNullOrWhiteSpace(iBAN))
        {
            return true;
        }
        
        if (iBAN.Length < 15 || iBAN.Length > 34)
        {
            return true;
        }

        // Only upper case letters pass, so lower case input counts as invalid even with a correct
        // checksum.
        if (!Regex.IsMatch(iBAN, @"^[A-Z]{2}[A-Z0-9]{1,32}$"))
        {
            return true;
        }
        
        // Moves the country code and check digits to the end, e.g. "DE89..." becomes "...DE89",
        // before the mod-97 test.
        var rearranged = iBAN[4..] + iBAN[..4];

        var numeric = new StringBuilder();
        
        foreach (var c in rearranged)
        {
            if (char.IsLetter(c))
            {
                // Letters become two-digit numbers, A=10 through Z=35, so "DE" turns into "1314".
                numeric.Append((c - 'A' + 10).ToString());
            }
            else
            {
                numeric.Append(c);
            }
        }

        var remainder = 0;

        foreach (var ch in numeric.ToString())
        {
            var digit = ch - '0';
            
            // Folds in one digit at a time so the remainder stays below 97, which avoids overflow
            // on numbers of up to about 68 digits.
            remainder = ((remainder * 10) + digit) % 97;
        }

        // A valid IBAN leaves a remainder of exactly 1.
        return remainder != 1;
    }

    /// <summary>
    ///     Überprüft eine Eingabe von einer USt-IdNr. auf ihre Richtigkeit.
    /// </summary>
    /// <param name="vatID">Enthält den zu überprüfenden Inhalt.</param>
    /// <returns>True falls die Eingabe ungültig war und False wenn nicht.</returns>
    public static bool IsVATIdentifierInvalid(string vatID)
    {
        if (string.IsNullOrWhiteSpace(vatID))
        {
            return true;
        }
        
        if (!Regex.IsMatch(vatID, @"^DE[0-9]{9}$"))
        {
            return true;
        }

        var digits = vatID[2..];

        // Iterative product method over the first eight digits; the ninth digit is the check
        // digit.
        var product = 10;
        
        for (var i = 0; i < 8; i++)
        {
            var sum = (int.Parse(digits[i].ToString()) + product) % 10;
            
            if (sum == 0)
            {
                // A sum of 0 counts as 10, so the product never becomes 0.
                sum = 10;
            }
            
            product = (2 * sum) % 11;
        }

        var checkDigit = 11 - product;
        
        // A computed value of 10 is stored as check digit 0.
        if (checkDigit == 10)
        {
            checkDigit = 0;
        }

        var actualCheck = int.Parse(digits[8].ToString());

        return checkDigit != actualCheck;
    }
    
    /// <summary>
    ///     Überprüft eine Eingabe von einer Mailadress auf ihre Richtigkeit.
    /// </summary>
    /// <param name="email">Enthält den zu überprüfenden Inhalt.</param>
    /// <returns>True falls die Eingabe ungültig war und False wenn nicht.</returns>
    public static bool IsMailAddressInvalid(string email)
    {
        if (string.IsNullOrEmpty(email))
        {
            return true;
        }

        try
        {
            var addr = new MailAddress(email);
            var ok = addr.Address == email;
            // Requires a dot in the host, so addresses like "user@localhost" count as invalid.
            var host = addr.Host.Contains(".");

            return !(ok && host);
        }
        catch
        {
            return true;
        }
    }

    /// <summary>
    ///     Überprüft eine Eingabe von einer BIC auf ihre Richtigkeit.
    /// </summary>
    /// <param name="bic">Enthält den zu überprüfenden Inhalt.</param>
    /// <returns>True falls die Eingabe ungültig war und False wenn nicht.</returns>
    public static bool IsBICInvalid(string bic)
    {
        if (string.IsNullOrWhiteSpace(bic)) return true;
        
        if (bic.Length != 8 && bic.Length != 11)
        {
            return true;
        }
        
        // Four bank letters, two country letters, two location characters and an optional
        // three-character branch code; only upper case passes.
        if (!Regex.IsMatch(bic, "^[A-Z]{4}[A-Z]{2}[A-Z0-9]{2}([A-Z0-9]{3})?$"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    ///     Überprüft eine Eingabe von einer LeitwegID auf ihre Richtigkeit.
    /// </summary>
    /// <param name="leitwegID">Enthält den zu überprüfenden Inhalt.</param>
    /// <returns>True falls die Eingabe ungültig war und False wenn nicht.</returns>
    public static bool IsLeitwegIDInvalid(string leitwegID)
    {
        if (string.IsNullOrWhiteSpace(leitwegID))
        {
            return true;
        }
        
        var pattern = new Regex(@"^([0-9]{2,12})(-[A-Z0-9]{0,30})?-([0-9]{2})$");
        
        if (!pattern.IsMatch(leitwegID))
        {
            return true;
        }

        // The hyphens are removed before the check, so the whole ID is tested as one string of
        // digits and letters.
        var withoutHyphens = leitwegID.Replace("-", "");

        var numericSb = new StringBuilder();
        
        foreach (var ch in withoutHyphens)
        {
            if (char.IsDigit(ch))
            {
                numericSb.Append(ch);
            }
            else if (char.IsLetter(ch))
            {
                // Subtracting 55 maps 'A' (65) to 10, the same letter values as the IBAN check.
                numericSb.Append((ch - 55).ToString());
            }
            else
            {
                // Only reached for characters such as Unicode digits or letters that the regex
                // would not let through.
                return true;
            }
        }

        var numeric = numericSb.ToString();

        var remainder = 0;
        
        foreach (var ch in numeric)
        {
            var digit = ch - '0';
            
            remainder = ((remainder * 10) + digit) % 97;
        }

        // As with the IBAN, only a remainder of 1 is accepted.
        return remainder != 1;
    }

    /// <summary>
    ///     Überprüft eine Eingabe von einer Steuernummer auf ihre Richtigkeit.
    /// </summary>
    /// <param name="taxNumber">Enthält den zu überprüfenden Inhalt.</param>
    /// <returns>True falls die Eingabe ungültig war und False wenn nicht.</returns>
    public static bool IsTaxNumberInvalid(string taxNumber)
    {
        if (string.IsNullOrWhiteSpace(taxNumber))
        {
            return true;
        }
        
        var normalized = Regex.Replace(taxNumber, @"[\s/\-]", "");

        if (!Regex.IsMatch(normalized, @"^\d+$"))
        {
            return true;
        }
        
        // Only 10, 11 or 13 digits pass once spaces, slashes and hyphens are removed.
        if (normalized.Length != 10 && normalized.Length != 11 && normalized.Length != 13)
        {
            return true;
        }
        
        if (normalized.Length == 13)
        {
            var bundesfinanzamtPaddings = new[]
            {
                "28", "9", "11", "30", "24", "22", "26", "40", "23", "5", "27", "31", "32", "10", "21", "41"
            };
            
            var validPrefix = false;
            
            foreach (var prefix in bundesfinanzamtPaddings)
            {
                // Prefixes are compared as text, and single-digit entries such as "9" and "5"
                // match any 13-digit number that starts with that digit.
                if (normalized.StartsWith(prefix))
                {
                    validPrefix = true;
                    break;
                }
            }
            
            if (!validPrefix)
            {
                return true;
            }
        }

        return false;
    }
}

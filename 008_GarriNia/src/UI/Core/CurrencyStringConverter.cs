using System;
using System.Globalization;
using System.Windows.Data; // Wichtig: Richtiger Namespace für IValueConverter

namespace GarriNia.UI.Core
{
    /// <summary>
    /// Only appends or strips the euro sign; it never parses or formats the number.
    /// </summary>
    public class CurrencyStringConverter : IValueConverter
    {
        // Wandelt von ViewModel (String) zu View (String mit €)
        // Beispiel: ViewModel "100,00" -> View "100,00 €"
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strVal = value as string;

            if (string.IsNullOrWhiteSpace(strVal))
            {
                return string.Empty;
            }

            // Prüfen, ob der String schon ein Eurozeichen enthält
            if (strVal.EndsWith(" €"))
            {
                return strVal;
            }

            return strVal + " €";
        }

        // Wandelt von View (String mit €) zurück ins ViewModel (String ohne €)
        // Beispiel: View "100,00 €" -> ViewModel "100,00"
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string strVal && !string.IsNullOrWhiteSpace(strVal))
                return strVal.Replace("€", "").Trim();

            return string.Empty;
        }
    }
}

using System;
using System.Globalization;
using System.Windows.Data; // Wichtig: Richtiger Namespace für IValueConverter

namespace GarriNia.UI.Core
{
    /// <summary>
    /// Only adds or strips the percent sign; the value itself stays an unparsed string.
    /// </summary>
    public class PercentageStringConverter : IValueConverter
    {
        // Wandelt von ViewModel (String) zu View (String mit %)
        // Beispiel: ViewModel "10" -> View "10 %"
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strVal = value as string;

            if (string.IsNullOrWhiteSpace(strVal))
            {
                return string.Empty;
            }

            // Prüfen, ob der String schon ein Prozentzeichen enthält
            if (strVal.EndsWith(" %"))
            {
                return strVal;
            }

            return strVal + " %";
        }

        // Wandelt von View (String mit %) zurück ins ViewModel (String ohne %)
        // Beispiel: View "10 %" -> ViewModel "10"
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string strVal && !string.IsNullOrWhiteSpace(strVal))
                return strVal.Replace("%", "").Trim();

            return string.Empty;
        }
    }
}

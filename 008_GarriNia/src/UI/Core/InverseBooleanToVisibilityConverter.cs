using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GarriNia.UI.Core
{
    /// <summary>
    /// Konvertiert einen booleschen Wert invertiert in einen Visibility-Wert.
    /// </summary>
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return b ? Visibility.Collapsed : Visibility.Visible;    // Hier: true in Collapsed konvertieren anstatt Sichtbarkeit
            }
            // A non-bool value, such as null, hides the element.
            return Visibility.Collapsed;    // Hier: Standardwert, wenn value nicht bool ist
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

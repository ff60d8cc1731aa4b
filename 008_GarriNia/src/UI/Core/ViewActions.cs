using System;
using System.Linq;
using System.Windows;

namespace GarriNia.UI.Core
{
    public static class ViewActions
    {
        /// <summary>
        /// Resets all validation flags in the view model.
        /// </summary>
        /// <param name="view">The view model.</param>
        public static void ResetAllValidationFlags(ObservableObject view)
        {
            foreach (var prop in view.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                if (prop.PropertyType == typeof(bool) && prop.CanWrite && prop.Name.EndsWith("Invalid"))
                {
                    prop.SetValue(view, false);
                }
            }
        }

        /// <summary>
        /// Resets properties marked with the <see cref="ResetToDefaultAttribute"/> to their default values.
        /// </summary>
        public static void ResetMarkedProperties(ObservableObject view)
        {
            if (view == null)
                return;

            // The value is set as given; it must match the property type, for example the int -1,
            // or SetValue throws.
            foreach (var prop in view.GetType().GetProperties())
            {
                if (Attribute.GetCustomAttribute(prop, typeof(ResetToDefaultAttribute)) is ResetToDefaultAttribute attr && prop.CanWrite)
                {
                    prop.SetValue(view, attr.DefaultValue);
                }
            }
        }

        /// <summary>
        /// Extracts the VAT rate from a category string.
        /// This is a very simple implementation that just looks for the last '%' character.
        /// And expects the VAT rate to be in the part before it.
        /// Variable names are explicit.
        /// </summary>
        public static decimal GetVATRateFromCategory(string input)
        {
            int start = 0;
            // With start at 0 this is simply the index of the last '%'; input with no '%' is read
            // as a whole.
            int end = input.LastIndexOf('%') - start;
            if (end < 0)
                end = input.Length;
            input = input.Substring(start, end).Trim();
            // An unparsable number yields 0, and parsing uses the current culture, so "19" works
            // but decimal separators depend on it.
            decimal.TryParse(input, out var result);
            return result;
        }
    }
}

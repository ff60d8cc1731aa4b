/*
 * Turns an enum value into display text: the value's DescriptionAttribute text if its field has
 * one, otherwise the value's own name.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace GarriNia.UI.Core
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            // Values matching no named field, such as combined flags or undefined numbers, yield
            // an empty string.
            if (fi == null)
            {
                return string.Empty;
            }
            if (Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute)) is DescriptionAttribute attr)
            {
                return attr.Description;
            }

            return value.ToString();
        }
    }
}

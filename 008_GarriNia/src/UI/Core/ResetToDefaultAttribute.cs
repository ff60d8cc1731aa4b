using System;

namespace GarriNia.UI.Core
{
    /// <summary>
    /// Attribute to mark properties that should be reset to a default value by <see cref="ViewActions.ResetMarkedProperties"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ResetToDefaultAttribute : Attribute
    {
        /// <summary>
        /// The default value to which the property will be reset.
        /// </summary>
        public object DefaultValue { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetToDefaultAttribute"/> class.
        /// </summary>
        /// <param name="defaultValue">The value to reset the property to.</param>
        public ResetToDefaultAttribute(object defaultValue)
        {
            // Attribute arguments must be compile-time constants, so only such values can serve as
            // defaults.
            DefaultValue = defaultValue;
        }
    }
}

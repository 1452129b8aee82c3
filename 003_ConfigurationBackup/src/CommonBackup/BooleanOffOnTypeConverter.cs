/*
 * Converts a switch between bool and the labels "Вкл"/"Выкл" for a property grid; anything else is
 * left to BooleanConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ConfigurationBackup.CommonBackup
{
    /// <summary>
    /// Shows a switch as "Вкл"/"Выкл" in the grid and reads those labels back.
    /// </summary>
    public sealed class BooleanOffOnTypeConverter : BooleanConverter
    {
        private const string On = "Вкл";
        private const string Off = "Выкл";

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A value that is not a string becomes null here and, like any text other than the two
            // labels, goes to BooleanConverter, which still accepts forms such as "True".
            switch (value as string)
            {
                case On:
                    return true;
                case Off:
                    return false;
                default:
                    return base.ConvertFrom(context, culture, value);
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only a bool shown as a string gets a label, so true becomes "Вкл"; other target
            // types go to the base.
            if (destinationType == typeof(string) && value is bool)
            {
                return (bool)value ? On : Off;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

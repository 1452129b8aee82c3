/*
 * Maps BackupType to and from the two localized labels shown in the property grid; an unknown
 * label or a null value falls back to Planar.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ConfigurationBackup.CommonBackup
{
    public sealed class BackupTypeConverter : EnumConverter
    {  
        public BackupTypeConverter(Type type) : base(type){}

        /// <summary>
        /// Expects a string. Enum member names such as "Cycle" are not recognised and also give
        /// Planar.
        /// </summary>
        public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            switch ((string)value)
            {
                case "Линейное":
                    return BackupType.Planar;
                case "Циклическое":
                    return BackupType.Cycle;
                default:
                    return BackupType.Planar;
            }
        }

        /// <summary>
        /// destinationType is not checked, so a label string is always returned.
        /// </summary>
        public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
        {
            switch ((BackupType?)value ?? BackupType.Planar)
            {
                case BackupType.Planar:
                    return "Линейное";
                case BackupType.Cycle:
                    return "Циклическое";
                default:
                    return "Линейное";
            }
        }
    }
}

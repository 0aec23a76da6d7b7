/*
 * Turns an enum value into display text by reading its DescriptionAttribute through reflection.
 */
using System;
using System.ComponentModel;

namespace IS.DaldeNia.UI.Common.Enums
{
    /// <summary>Расширения перечислений.</summary>
    public static class EnumExtensions
    {
        /// <summary>Текст [Description] значения (нет атрибута — имя значения).</summary>
        public static string GetDescription(this Enum value)
        {
            // Flag combinations and undefined numeric values have no matching field, so GetField
            // returns null and the value's name text is used.
            var field = value.GetType().GetField(value.ToString());
            var attributes = field == null ? null : (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            // Only the first attribute is read.
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }
}

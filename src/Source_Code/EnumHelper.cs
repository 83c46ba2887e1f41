/*
 * Turns an enum value into its display text by reading its [Description] attribute through
 * reflection.
 */
using System;
using System.ComponentModel;

namespace CMPTEditor.Source_Code
{
    public static class EnumHelper
    {
        /// <summary>
        /// The value's [Description] text, else its name.
        /// </summary>
        public static string GetDescriptionFromEnumValue(Enum value)
        {
            // A value that matches no named member gives no field here.
            var field = value.GetType().GetField(value.ToString());
            var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }
}

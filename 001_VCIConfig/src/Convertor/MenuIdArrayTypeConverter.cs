/*
 * Turns a XAML string such as "Device, Status" into a MenuId array and back, so a property typed
 * MenuId[] can be set from markup. Only string is accepted as the source and target type.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace VCIConfig.Convertor
{
    // Type converter that provides type capability to convert a string to Array of MenuId
    internal class MenuIdArrayTypeConverter : TypeConverter
    {
        /// <summary>
        /// Only string sources are offered, which is what the XAML parser supplies for attribute
        /// values.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "The source object is a null reference (Nothing in Visual Basic)");

            if (!(value is string))
                throw new ArgumentException("The source object is not a valid type that can be converted to an array of ConnectionTypeEnum", "value");

            // Note: Consider string such as "Device, Status"
            var result = ((string)value).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Separators are commas and spaces with empty entries dropped, so "Device, Status"
            // splits into two names: the space after the comma does not produce an empty item.
            var menuIds = new MenuId[result.Length];

            // An empty or separator-only string, for example "" or " , ", gives zero entries and
            // is rejected.
            if (result.Length == 0)
                throw new ArgumentException("The source object is empty and cannot be converted to an array of ConnectionTypeEnum", "value");

            for (var i = 0; i < result.Length; i++)
            {
                // Enum.TryParse is case-sensitive by default and also accepts numeric text. "3"
                // parses to Status, while "status" fails and throws.
                if (!Enum.TryParse<MenuId>(result[i], out var menuId))
                    throw new ArgumentException("The source object contains expressions that cannot be parsed into a value of type ConnectionTypeEnum", "value");

                menuIds[i] = menuId;
            }

            return menuIds;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value == null)
                throw new ArgumentNullException("value", "The object is a null reference (Nothing in Visual Basic)");

            if (!this.CanConvertTo(destinationType) || !(value is MenuId[]))
                throw new ArgumentException("The object is not an array of type ConnectionTypeEnum", "value");

            var menuIds = (MenuId[])value;
            var result = new string[menuIds.Length];

            for (var i = 0; i < menuIds.Length; i++)
                result[i] = menuIds[i].ToString();

            // The result is joined with a comma and no space: { Device, Status } becomes
            // "Device,Status", which ConvertFrom splits back into the same array.
            return string.Join(",", result);
        }
    }
}

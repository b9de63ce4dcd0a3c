/*
 * Converts an enum value to the text of its Description attribute when a string is requested,
 * falling back to the member name. Any other target type goes to the base EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

/// <summary>
/// Enum类型转换器
/// </summary>
public class EnumDescriptionTypeConverter : EnumConverter
{
    public EnumDescriptionTypeConverter(Type type)
        : base(type)
    {

    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        if (destinationType == typeof(string))
        {
            if (value != null)
            {
                // An undefined number such as 5, or a combined flags value, gives a string that
                // names no field, so fi is null and the result is the empty string.
                var fi = value.GetType().GetField(value.ToString());
                if (fi != null)
                {
                    var attributes = (DescriptionAttribute[])(fi.GetCustomAttributes(typeof(DescriptionAttribute), false));

                    // An empty Description counts as missing, so the member name is returned
                    // instead.
                    return ((attributes.Length > 0) && (!string.IsNullOrEmpty(attributes[0].Description))) ? attributes[0].Description : value.ToString();
                }
            }

            // Reached for a null value or for a value with no matching field.
            return string.Empty;
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }
}

/*
 * Converts an enum value to its Display attribute Name when a string is requested, falling back to
 * the member name. Other target types, and all conversion from text, go to the base EnumConverter,
 * which matches member names rather than display names.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


public class EnumDisplayTypeConverter : EnumConverter
{
    public EnumDisplayTypeConverter(Type type)
        : base(type)
    {
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        if (destinationType == typeof(string))
        {
            if (value != null)
            {
                // Undefined numbers and combined flags produce a string that matches no field, so
                // they fall through to the empty string below.
                var fi = value.GetType().GetField(value.ToString());
                if (fi != null)
                {
                    var attributes = (DisplayAttribute[])(fi.GetCustomAttributes(typeof(DisplayAttribute), false));

                    // A missing attribute or an empty Name returns the member name.
                    return ((attributes.Length > 0) && (!string.IsNullOrEmpty(attributes[0].Name))) ? attributes[0].Name : value.ToString();
                }
            }

            return string.Empty;
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        return base.ConvertFrom(context, culture, value);
    }
}

using System;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

public static class EnumHelper
{
    public static T GetAttribute<T>(this Enum value)
        where T : Attribute
    {
        var type = value.GetType();
        // An undefined value or flag combination has no member with that name, so memberInfo[0]
        // throws IndexOutOfRangeException.
        var memberInfo = type.GetMember(value.ToString());

        return (T)memberInfo[0].GetCustomAttributes(typeof(T), false).FirstOrDefault();
    }

    /// <summary>
    /// Gets the Display attribute from the enum parameter
    /// </summary>
    public static string ToDisplayName(this Enum value)
    {
        DisplayAttribute attr = value.GetAttribute<DisplayAttribute>();

        // A DisplayAttribute without a Name yields null, not the member name.
        return (attr != null) ? attr.Name : value.ToString();
    }

    /// <summary>
    /// Gets the Description attribute from the enum parameter
    /// </summary>
    public static string ToDescription(this Enum value)
    {
        DescriptionAttribute attr = value.GetAttribute<DescriptionAttribute>();

        return (attr != null) ? attr.Description : value.ToString();
    }
}

/// <summary>
/// Generic Enum Helper Class with Display attribute intense
/// </summary>
/// <typeparam name="T"></typeparam>
public static class EnumHelper<T>
{
    // matches the Display name if the field has one, otherwise the field name; throws if nothing matches
    public static T GetValueFromName(string name)
    {
        var type = typeof(T);

        // T is unconstrained, so non-enum types are rejected only at run time.
        if (!type.IsEnum)
            throw new InvalidOperationException();

        var fields = type.GetFields();

        foreach (var field in fields)
        {
            Attribute attribute = Attribute.GetCustomAttribute(field, typeof(DisplayAttribute));

            // Once a field has a DisplayAttribute, only its Display name matches; the member name
            // is no longer accepted.
            if (attribute is DisplayAttribute)
            {
                // The comparison is ordinal and case-sensitive, and the first match in field order
                // wins when names collide.
                if (((DisplayAttribute)attribute).Name == name)
                    return (T)field.GetValue(null);
            }
            else
            {
                if (field.Name == name)
                    return (T)field.GetValue(null);
            }
        }

        // A name that matches nothing throws ArgumentOutOfRangeException naming the "name"
        // parameter.
        throw new ArgumentOutOfRangeException("name");      // edge case of never getting here, ideally!
    }
}

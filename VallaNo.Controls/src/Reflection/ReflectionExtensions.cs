/*
 * Each method passes its receiver and type argument unchanged to the ReflectionUtility method of
 * the same name, so the results and failures are those of ReflectionUtility.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VallaNo.Reflection
{
    /// <summary>
    /// Extension forms of the <see cref="ReflectionUtility"/> attribute look-ups.
    /// </summary>
    public static class ReflectionExtensions
    {
        public static List<PropertyInfo> GetPropertiesWithAttribute<T>(this Type type) where T : Attribute
        {
            return ReflectionUtility.GetPropertiesWithAttribute<T>(type);
        }

        public static T GetAttribute<T>(this MemberInfo member, bool inherit) where T : Attribute
        {
            return ReflectionUtility.GetAttribute<T>(member, inherit);
        }

        /// <summary>
        /// For a Type receiver this overload wins over the MemberInfo one, because Type derives
        /// from MemberInfo and overload resolution prefers the more specific parameter.
        /// </summary>
        public static T GetAttribute<T>(this Type type, bool inherit) where T : Attribute
        {
            return ReflectionUtility.GetAttribute<T>(type, inherit);
        }
    }
}

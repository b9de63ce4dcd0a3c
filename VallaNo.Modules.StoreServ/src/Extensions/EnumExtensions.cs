using System;
using System.ComponentModel.DataAnnotations;

namespace VallaNo.Extensions
{
    /// <summary>
    /// Texts of an enum member for menus and messages (used by the StoreServ and Merlin modules).
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The Display name, else the member name.
        /// </summary>
        public static string GetDisplayName(this Enum value) => value.ToDisplayName();

        /// <summary>
        /// The Display description, else the Description attribute, else the member name.
        /// </summary>
        public static string GetDescription(this Enum value) => value.GetAttribute<DisplayAttribute>()?.Description ?? value.ToDescription();
    }
}

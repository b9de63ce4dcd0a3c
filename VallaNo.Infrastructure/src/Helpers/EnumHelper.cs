namespace VallaNo.Infrastructure.Helpers
{
	using System;
	using System.Linq;
	using System.ComponentModel;
	using System.ComponentModel.DataAnnotations;

	public static class EnumHelper
	{
		/// <summary>
		/// Gets an attribute on an enum field value
		/// </summary>
		/// <typeparam name="T">The type of the attribute you want to retrieve</typeparam>
		/// <param name="value">The enum value</param>
		/// <returns>The attribute of type T that exists on the enum value</returns>
		/// <example>string desc = myEnumVariable.GetAttribute&lt;DescriptionAttribute&gt;().Description;</example>
		public static T GetAttribute<T>(this Enum value) where T : Attribute
		{
			// Looks up the member named by value.ToString(). Returns null when the attribute is
			// absent. A value with no single named member leaves GetMember empty, so [0] throws.
			return (T)value.GetType().GetMember(value.ToString())[0].GetCustomAttributes(typeof(T), false).FirstOrDefault();
		}

		public static string ToDisplayName(this Enum value)
		{
			var attribute = value.GetAttribute<DisplayAttribute>();
			// Falls back to the member name when there is no Display attribute. A Display
			// attribute without a Name gives null.
			return attribute != null ? attribute.Name : value.ToString();
		}

		public static string ToDescription(this Enum value)
		{
			var attribute = value.GetAttribute<DescriptionAttribute>();
			return attribute != null ? attribute.Description : value.ToString();
		}
	}

	public static class EnumHelper<T>
	{
		/// <summary>
		/// A field with a Display attribute matches only its display name; other fields match their
		/// code name. A non-enum T throws InvalidOperationException, and no match throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static T GetValueFromName(string name)
		{
			var type = typeof(T);
			if (!type.IsEnum)
			{
				throw new InvalidOperationException();
			}

			foreach (var field in type.GetFields())
			{
				if (Attribute.GetCustomAttribute(field, typeof(DisplayAttribute)) is DisplayAttribute attribute)
				{
					if (attribute.Name == name)
					{
						return (T)field.GetValue(null);
					}
				}
				else
				{
					if (field.Name == name)
						return (T)field.GetValue(null);
				}
			}

			throw new ArgumentOutOfRangeException(nameof(name));
		}
	}
}

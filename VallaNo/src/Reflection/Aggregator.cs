using System;
using System.Reflection;

namespace VallaNo.Reflection
{
	/// <summary>
	/// Overlays one configuration object on another: every read-write member of the overlay that
	/// is not its type's default replaces the parent's; nested objects are overlaid member by
	/// member. Neither input is changed.
	/// </summary>
	public class Aggregator
	{
		public static readonly Aggregator Default = new Aggregator();

		public object Combine(object parent, object overlay, Type type)
		{
			if (overlay == null) return parent;
			if (parent == null) return ReflectionUtility.Copy(overlay, type);
			object result = ReflectionUtility.Copy(parent, type);
			foreach (FieldInfo field in ReflectionUtility.GetReadWriteFields(type))
				field.SetValue(result, Member(field.GetValue(result), field.GetValue(overlay), field.FieldType));
			foreach (PropertyInfo property in ReflectionUtility.GetReadWriteProperties(type))
				property.SetValue(result, Member(property.GetValue(result, null), property.GetValue(overlay, null), property.PropertyType), null);
			return result;
		}

		private object Member(object current, object overlay, Type type)
		{
			if (ReflectionUtility.IsDefault(overlay, type)) return current;
			bool nested = !type.IsValueType && type != typeof(string) && !ReflectionUtility.IsArray(type)
				&& !ReflectionUtility.IsSpecialCollection(type) && ReflectionUtility.IsMutable(type);
			return nested ? Combine(current, overlay, type) : ReflectionUtility.Copy(overlay, type);
		}
	}
}

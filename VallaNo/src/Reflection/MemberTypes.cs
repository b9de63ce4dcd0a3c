using System;

namespace VallaNo.Reflection
{
	/// <summary>Which members <see cref="ReflectionUtility.TrySetValue{T}"/> may set.</summary>
	[Flags]
	public enum MemberTypes
	{
		Field = 1,
		Property = 2,
		Both = Field | Property,
	}
}

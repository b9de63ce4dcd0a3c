using System.Collections.Generic;
using System.Xml.Serialization;
using VallaNo.Data;
using VallaNo.Reflection;

namespace VallaNo.Collections
{
	/// <summary>
	/// Represents a read-write collection of name-value items.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <remarks>
	/// NameValueCollections are not thread-safe.
	/// </remarks>
	public class NameValueCollection<T> : HashSet<NameValueItem<T>>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NameValueCollection{T}"/> class.
		/// </summary>
		public NameValueCollection() { }
	}
}

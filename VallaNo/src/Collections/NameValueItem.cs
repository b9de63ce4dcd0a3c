using System;

namespace VallaNo.Collections
{
	/// <summary>
	/// Item in a <see cref="NameValueCollection{T}"/>.
	/// </summary>
	/// <typeparam name="T">Type of value to contain.</typeparam>
	/// <remarks>
	/// In order to consider NameValueItem thread-safe, values and names
	/// must be immutable.
	/// </remarks>
	public class NameValueItem<T> : Data.Bindable
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="NameValueItem{T}"/> class.
		/// </summary>
		public NameValueItem() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="NameValueItem{T}"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="name">The name.</param>
		public NameValueItem(T value, String name)
		{
			// Fields are set directly, so no notice is raised and a null name stays null, unlike
			// through the Name setter.
			_Value = value;
			_Name = name;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NameValueItem{T}"/> class.
		/// </summary>
		/// <param name="other">The other.</param>
		public NameValueItem(NameValueItem<T> other)
		{
			// A null other throws NullReferenceException.
			_Value = other.Value;
			_Name = other.Name;
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public T Value
		{
			get { return _Value; }
			set
			{
				this.SetProperty<T>(ref _Value, value, "Value");
			}
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public String Name
		{
			get { return _Name; }
			set
			{
				// Null and empty are both stored as empty, so assigning null to an empty name
				// raises no notice.
				this.SetProperty<String>(ref _Name, String.IsNullOrEmpty(value) ? String.Empty : value, "Name");
			}
		}

		private T _Value;
		private String _Name = String.Empty;
	}
}

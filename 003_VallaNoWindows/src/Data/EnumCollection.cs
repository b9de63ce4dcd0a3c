using System;
using System.Collections.ObjectModel;
using VallaNo.Data;
using VallaNo.Text;

namespace VallaNo.Windows.Data
{
	/// <summary>
	/// Pick list with one item per enum name, in the order Enum.GetNames returns. Each label is
	/// spaced by TextUtility.Spacify.
	/// </summary>
	public class EnumCollection<T> : ObservableCollection<EnumItem<T>> where T : struct
	{
		public EnumCollection()
		{
			Clear();

			// Get a reference to all the data in the enum
			string[] names = Enum.GetNames(typeof(T));
			Array values = Enum.GetValues(typeof(T));

			for (int i = 0; i < names.Length; i++)
			{
				// Parsing by name means two names sharing a value give two items with equal
				// Values, and those items compare equal.
				Add(new EnumItem<T> { Value = (T)Enum.Parse(typeof(T), names[i]), Name = TextUtility.Spacify(names[i]) });
			}
		}
	}

	public class EnumItem<T> : Bindable where T : struct
	{
		private T _Value;
		private string _Name;

		public EnumItem() { }
		public EnumItem(T value, string name)
		{
			_Value = value;
			_Name = name;
		}

		public T Value
		{
			get { return _Value; }
			set
			{
				if (!value.Equals(_Value))
				{
					SetProperty<T>(ref _Value, value, "Value");
				}
			}
		}

		public string Name
		{
			get { return _Name; }
			set
			{
				if (!value.Equals(_Name))
				{
					SetProperty<string>(ref _Name, value, "Name");
				}
			}
		}

		/// <summary>
		/// Equality uses Value only, so an item from another collection matches for selection.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is EnumItem<T>) { return ((EnumItem<T>)obj).Value.Equals(this.Value); }
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			// An empty Name falls back to the enum value's own text.
			if (!string.IsNullOrEmpty(Name)) { return Name; }
			return Value.ToString();
		}

	}
}

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using VallaNo.Data;
using VallaNo.Text;

namespace VallaNo.Windows.Data
{
	/// <summary>
	/// Pick list with one item per enum value, in the order Enum.GetValues returns. Each label is
	/// the value's first declared name, spaced by TextUtility.Spacify.
	/// </summary>
	public class EnumCollection<T> : ObservableCollection<EnumItem<T>> where T : struct
	{
		public EnumCollection()
		{
			Clear();

			// Get a reference to all the data in the enum: each value once, under the first name
			// declared for it (the names declared after it for the same value are aliases).
			FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static);

			foreach (T value in Enum.GetValues(typeof(T)).Cast<T>().Distinct())
			{
				Add(new EnumItem<T> { Value = value, Name = TextUtility.Spacify(fields.First(f => value.Equals(f.GetValue(null))).Name) });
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
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			// An empty Name falls back to the enum value's own text.
			if (!string.IsNullOrEmpty(Name)) { return Name; }
			return Value.ToString();
		}

	}
}

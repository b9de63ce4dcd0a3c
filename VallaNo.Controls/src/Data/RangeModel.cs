/*
 * Builds bindable pick lists of evenly spaced values with display labels. RangeModel holds
 * Minimum, Maximum and Interval; each setter hands OnBoundsChanged to SetProperty. That callback
 * clears Items and, once Interval is positive, calls the subclass's GenerateRange, which steps
 * from Minimum up to and including Maximum. The parameterized constructors write the fields
 * directly and generate the list once, bypassing the setters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VallaNo.Windows.Data
{
	public abstract class RangeModel<T> : VallaNo.Data.Bindable
	{
		protected T _Interval;
		protected T _Minimum;
		protected T _Maximum;
		protected ObservableCollection<RangeItem<T>> _Items;

		public RangeModel() { }

		public T Interval
		{
			get { return _Interval; }
			set { SetProperty<T>(ref _Interval, value, OnBoundsChanged); }
		}

		public T Minimum
		{
			get { return _Minimum; }
			set { SetProperty<T>(ref _Minimum, value, OnBoundsChanged); }
		}

		public T Maximum
		{
			get { return _Maximum; }
			set { SetProperty<T>(ref _Maximum, value, OnBoundsChanged); }
		}

		/// <summary>
		/// Created on first read, so the subclasses' loops can add to it without a null check.
		/// </summary>
		public ObservableCollection<RangeItem<T>> Items
		{
			get
			{
				if (_Items == null) { _Items = new ObservableCollection<RangeItem<T>>(); }
				return _Items;
			}
		}

		protected abstract void GenerateRange();

		/// <summary>
		/// Clearing first makes a bounds change replace the list rather than add to it. Until
		/// Interval is positive (as while an object initializer sets the bounds first) the list
		/// stays empty, since the loop would never advance.
		/// </summary>
		protected virtual void OnBoundsChanged()
		{
			Items.Clear();
			// Comparer<T>.Default works for any T, so this positivity test needs no constraint on
			// T.
			if (Comparer<T>.Default.Compare(_Interval, default(T)) > 0)
				GenerateRange();
		}
	}

	public class PercentageRange : RangeModel<double>
	{
		public PercentageRange() { }
		public PercentageRange(double min, double max, double interval)
		{
			_Minimum = min;
			_Maximum = max;
			_Interval = interval;
			GenerateRange();
		}

		protected override void GenerateRange()
		{
			// For example, min 0, max 1 and interval 0.25 give 0, 0.25, 0.5, 0.75 and 1. The value
			// stays a fraction, and the label multiplies it by 100, giving "0%" to "100%".
			for (double d = Minimum; d <= Maximum; d += Interval)
			{
				var item = new RangeItem<double>(d, string.Format("{0}%", Math.Round(d * 100, 0)));
				Items.Add(item);
			}
		}
	}

	public class Int32Range : RangeModel<int>
	{
		public Int32Range() { }
		public Int32Range(int min, int max, int interval)
		{
			_Minimum = min;
			_Maximum = max;
			_Interval = interval;
			GenerateRange();
		}

		protected override void GenerateRange()
		{
			// For example, min 0, max 10 and interval 4 give 0, 4 and 8. The next step, 12, passes
			// Maximum, so 10 itself is not included.
			for (int i = Minimum; i <= Maximum; i += Interval)
			{
				var item = new RangeItem<int>(i, string.Format("{0}", i));
				Items.Add(item);
			}
		}
	}

	public class DoubleRange : RangeModel<double>
	{
		protected int _Decimals;

		public DoubleRange() { }
		public DoubleRange(double min, double max, double interval, int decimals = 0)
		{
			_Minimum = min;
			_Maximum = max;
			_Interval = interval;
			_Decimals = decimals;
			GenerateRange();
		}

		public int Decimals
		{
			get { return _Decimals; }
			// Changing Decimals goes through the same rebuild, so the labels are regenerated with
			// the new rounding.
			set { SetProperty<int>(ref _Decimals, value, OnBoundsChanged); }
		}

		protected override void GenerateRange()
		{
			for (double d = Minimum; d <= Maximum; d += Interval)
			{
				// Only the label is rounded and the item's value keeps full precision; for
				// example, 0.333 with Decimals 1 shows "0.3".
				var item = new RangeItem<double>(d, string.Format("{0}", Math.Round(d, Decimals)));
				Items.Add(item);
			}
		}
	}
}

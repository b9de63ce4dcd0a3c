/*
 * Two serializable holders: a PerformanceSummary has a label and a list of PerformanceItem
 * entries. Each entry carries an untyped value, a unit, a label and a fill brush.
 */
using System;
using System.Collections.ObjectModel;

namespace VallaNo.StoreOnce.Data
{
	[Serializable]
	public class PerformanceSummary
	{
		public string Label { get; set; }
		/// <summary>
		/// Values starts as an empty collection, so it is never null unless a caller assigns null.
		/// </summary>
		public ObservableCollection<PerformanceItem> Values { get; set; } = new ObservableCollection<PerformanceItem>();
	}

	[Serializable]
	public class PerformanceItem
	{
		public object Value { get; set; }
		public string Unit { get; set; }
		public string Label { get; set; }
		public System.Windows.Media.Brush Fill { get; set; }
	}
}

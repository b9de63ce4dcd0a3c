using VallaNo.Data;
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace VallaNo.StoreOnce.Data
{
	/// <summary>
	/// Represents a single series to be plotted on a performance graph
	/// </summary>
	[Serializable]
	public class PerformanceGraphSeries : Bindable
	{
		private string _Name;
		/// <summary>
		/// Held as a WPF brush so a view can bind to it directly.
		/// </summary>
		private SolidColorBrush _SeriesColor;
		/// <summary>
		/// Elements is created on first read and has no setter, so bindings always get the same
		/// collection and never null.
		/// </summary>
		private ObservableCollection<PerformanceGraphElement> _Elements;

		/// <summary>
		/// Basic default constructor
		/// </summary>
		public PerformanceGraphSeries() { }

		/// <summary>
		/// Name of the series
		/// </summary>
		public string Name { get { return _Name; } set { SetProperty(ref _Name, value); } }

		/// <summary>
		/// Color of the series
		/// </summary>
		public SolidColorBrush SeriesColor { get { return _SeriesColor; } set { SetProperty(ref _SeriesColor, value); } }

		/// <summary>
		/// Collection of Elements, or individual data points
		/// </summary>
		public ObservableCollection<PerformanceGraphElement> Elements { get { if (_Elements == null) _Elements = new ObservableCollection<PerformanceGraphElement>(); return _Elements; } }
	}
}

/*
 * Holds one performance result for data binding: a curve of drive points, a collection of labelled
 * rows, and peak and preferred response time, IOPS and MBPS figures. Each setter raises
 * PropertyChanged only when the stored value actually changes. MaxIOPS is computed from the curve
 * and has no setter, so it is announced whenever DataPoints is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace VallaNo.StoreServ.Model
{
	public class PerformanceData : System.ComponentModel.INotifyPropertyChanged
	{
		private List<Services.Data.DriveCurvePoint> _datapoints = new List<Services.Data.DriveCurvePoint>();
		public List<Services.Data.DriveCurvePoint> DataPoints
		{ 
			get { return this._datapoints; } 
			set 
			{
				// This is a reference comparison, so adding to or removing from the existing list
				// raises no notification; only assigning a different list does.
				if(this._datapoints != value) 
				{ 
					this._datapoints = value;
					OnPropertyChanged("DataPoints");
					// Raised here because MaxIOPS is derived from DataPoints and has no setter of
					// its own to announce a change.
					OnPropertyChanged("MaxIOPS");
				}
			} 
		}
		public double MaxIOPS
		{
			get 
			{
				// Null or empty DataPoints yields 0.
				double m = 0;
				if(DataPoints != null && DataPoints.Any())
				{
					// Uses the last point in list order, not the largest, scaled up by 0.1%, e.g.
					// a last IOPS of 50000 gives 50050.
					m = DataPoints.Last().IOPS * 1.001;
				}
				return m;
			}
		}

		private ObservableCollection<pemDataRow> _significantDataPoints;
		public ObservableCollection<pemDataRow> SignificantDataPoints
		{
			get {return this._significantDataPoints;}
			set
			{
				if(this._significantDataPoints != value)
				{
					this._significantDataPoints = value;
					OnPropertyChanged("SignificantDataPoints");
				}
			}
		}

		/// <summary>
		/// Keeps the subscriber delegates out of binary serialization of this object.
		/// </summary>
		[field: NonSerialized]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		private double _peakrt = 0.0;
		private double _peakiops = 0.0;
		private double _peakmbps = 0.0;
		private double _preferredrt = 0.0;
		private double _preferrediops = 0.0;
		private double _preferredmbps = 0.0;

		public double PeakRT	
		{ 
			get { return _peakrt; }
			set {  if(_peakrt != value) { _peakrt = value;  OnPropertyChanged("PeakRT"); } }
		}
		public double PeakIOPS	
		{
			get { return _peakiops; }
			set {  if(_peakiops != value) { _peakiops = value;  OnPropertyChanged("PeakIOPS"); } }
		}

		public double PeakMBPS	
		{
			get { return _peakmbps; }
			set {  if(_peakmbps != value) { _peakmbps = value;  OnPropertyChanged("PeakMBPS"); } }
		}

		public double PreferredRT	
		{
			get { return _preferredrt; }
			set {  if(_preferredrt != value) { _preferredrt = value;  OnPropertyChanged("PreferredRT"); } }
		}
		public double PreferredIOPS 
		{
			get { return _preferrediops; }
			set {  if(_preferrediops != value) { _preferrediops = value;  OnPropertyChanged("PreferredIOPS"); } }
		}

		public double PreferredMBPS	
		{
			get { return _preferredmbps; }
			set {  if(_preferredmbps != value) { _preferredmbps = value;  OnPropertyChanged("PreferredMBPS"); } }
		}

	}
	/// <summary>
	/// A plain row with no change notification, so edits to an existing row's properties raise no
	/// update.
	/// </summary>
	public class pemDataRow
	{
		public double Intensity { get; set; }
		public double IOPS { get; set; }
		/// <summary>
		/// Computed on every read as IOPS times BlockSize, e.g. IOPS 1000 with BlockSize 8 gives
		/// 8000; it has no setter.
		/// </summary>
		public double MBPS { get {return this.IOPS * this.BlockSize;} } 
		public double RT { get; set; }
		public int BlockSize { get; set; }
		public string Label { get; set; }
	}
}

using VallaNo.Data;
using System;

namespace VallaNo.StoreOnce.Data
{
	/// <summary>
	/// Defines a single element of performance graph data
	/// </summary>
	[Serializable]
	public class PerformanceGraphElement : Bindable
	{
		/// <summary>
		/// Time is the offset on the graph axis and Value the reading at that point; the default
		/// constructor gives zero for both.
		/// </summary>
		private TimeSpan _Time;
		private double _Value;

		/// <summary>
		/// Basic default constructor
		/// </summary>
		public PerformanceGraphElement() : this(TimeSpan.Zero, 0) { }
		/// <summary>
		/// Constructor that allows setting the Time and Value to elements
		/// </summary>
		/// <param name="time">Initial Time value</param>
		/// <param name="value">Initial Amount value</param>
		public PerformanceGraphElement(TimeSpan time, double value)
		{
			// Setting through the properties uses SetProperty rather than writing the fields
			// directly.
			this.Time = time;
			this.Value = value;
		}

		///<summary>
		/// Gets and sets the Time. Stored internally as a TimeSpan
		///</summary>
		public TimeSpan Time { get { return _Time; } set { SetProperty(ref _Time, value); } }

		///<summary>
		/// Gets and sets the value at the given time
		///</summary>
		public double Value { get { return _Value; } set { SetProperty(ref _Value, value); } }
	}
}

using System;

namespace VallaNo.Data
{
	/// <summary>
	/// The backup made on a day of a retention cycle. Each alias shares the value of the type it
	/// names (Empty is None, Complete is Full).
	/// </summary>
	public enum DataRetentionEventTypes
	{
		None = 0,
		Empty = None,
		Full = 1,
		Complete = Full,
		Incremental = 2,
		Differential = 3,
		Synthetic = 4,
		/// <summary>Incremental forever: counted with the incrementals.</summary>
		Forever = 5,
	}

	/// <summary>
	/// Flags of a retention day: the long-term tiers it feeds (Yearly is Annual) and the event
	/// types the schedule editor marks on it.
	/// </summary>
	[Flags]
	public enum DataRetentionDayFlags
	{
		None = 0,
		Weekly = 1,
		Monthly = 2,
		Annual = 4,
		Yearly = Annual,
		Full = 8,
		Incremental = 16,
		Differential = 32,
	}

	/// <summary>
	/// The retention limits a scheme applies. Primary is the daily limit; Weekly, Monthly and
	/// Yearly are the matching limits.
	/// </summary>
	[Flags]
	public enum DataRetentionIntervalFlags : short
	{
		None = 0,
		DailyLimit = 1,
		Primary = DailyLimit,
		WeeklyLimit = 2,
		Weekly = WeeklyLimit,
		MonthlyLimit = 4,
		Monthly = MonthlyLimit,
		YearlyLimit = 8,
		Yearly = YearlyLimit,
	}

	/// <summary>
	/// How the partial backups of a scheme are made. The *WithFulls names are the editor's names
	/// of the incremental and differential models.
	/// </summary>
	public enum DataRetentionSchemeModels
	{
		Incremental = 0,
		IncrementalWithFulls = Incremental,
		Differential = 1,
		DifferentialWithFulls = Differential,
		Synthetic = 2,
		LongTerm = 3,
		VTLOnly = 4,
		VFC = 5,
		Cloud = 6,
	}

	/// <summary>
	/// Unit of a <see cref="RetentionInterval"/>. Day to Year must stay consecutive (the unit
	/// combo steps through them); the plural and calendar names are aliases.
	/// </summary>
	public enum RetentionUnits
	{
		Day = 0,
		Days = Day,
		CalendarDay = Day,
		Week = 1,
		Weeks = Week,
		CalendarWeek = Week,
		Month = 2,
		Months = Month,
		CalendarMonth = Month,
		Year = 3,
		Years = Year,
		CalendarYear = Year,
	}
}

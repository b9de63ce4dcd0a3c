using System.Collections.Generic;
using System.Data;

namespace VallaNo.Data
{
	/// <summary>How a <see cref="SearchToken"/> joins the filter.</summary>
	public enum SearchBooleans
	{
		And,
		Or,
		Not,
	}

	/// <summary>The edit that produced an <see cref="ItemState{T}"/>. No caller names a state yet.</summary>
	public enum ModalEditStates
	{
	}

	/// <summary>A week of schedule days, independent of their value type.</summary>
	public interface IWeekSchedule
	{
		IList<IWeekScheduleDay> Days { get; }
	}

	/// <summary>Marks a day of an <see cref="IWeekSchedule"/>.</summary>
	public interface IWeekScheduleDay
	{
	}

	/// <summary>An object that checks its own state; called by <see cref="DataValidator"/>.</summary>
	public interface IValidatingDataObject
	{
		void Validate();
	}

	/// <summary>Builds one object from the current row of a reader.</summary>
	public delegate object ReadObject(IDataReader reader);

	/// <summary>An object that fills itself from the current row of a <see cref="DataReaderMapper"/>.</summary>
	public interface IDbReadable
	{
		void Read(DataReaderMapper mapper);
	}
}

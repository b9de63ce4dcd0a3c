/*
 * Holds string constants in three groups: section names, data names and data-group names. Each
 * data name's value is the same as its identifier. The data-group values are wrapped in double
 * angle brackets, which keeps them distinct from the plain data names even where the words
 * overlap.
 */
namespace VallaNo.StoreOnce.Data
{
	public class ExportConstants
	{
		// Section/Group Names
		public const string ScenarioMode = "ScenarioMode";

		// Data Names
		public const string DataSize = "DataSize";
		public const string CAGR = "CAGR";
		public const string GrowthYears = "GrowthYears";
		public const string TotalRequired = "TotalRequired";
		public const string TotalRequiredBase2 = "TotalRequiredBase2";
		public const string TotalSystems = "TotalSystems";
		public const string TotalWeight = "TotalWeight";
		public const string TotalRackUnits = "TotalRackUnits";
		public const string DataReduction = "DataReduction";
		public const string AvailableCapacity = "AvailableCapacity";
		public const string AvailableCapacityBase2 = "AvailableCapacityBase2";
		public const string RequiredPerformance = "RequiredPerformance";
		public const string Throughput = "Throughput";

		// Data Groups
		public const string CONFIGURATION_SUMMARY = "<<CONFIGURATION_SUMMARY>>";
		public const string CAPACITY_OVER_TIME = "<<CAPACITY_OVER_TIME>>";
		public const string JOB_LISTING = "<<JOB_LISTING>>";
		public const string BOM = "<<BOM>>";
	}
}

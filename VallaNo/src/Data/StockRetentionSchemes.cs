/*
 * Preset retention schemes; each read builds a new DataRetentionScheme, and both presets pass 28
 * as their first argument.
 */
namespace VallaNo.Data
{
	public class StockRetentionSchemes
	{
		public static DataRetentionScheme IncrementalDaily
		{
			get { return DataRetentionScheme.AsIncremental(28, true, false, false, 0, 0, 0); }
		}

		public static DataRetentionScheme FullDaily
		{
			get { return DataRetentionScheme.AsFulls(28); }
		}
	}
}

namespace VallaNo.Services {
	/// <summary>
	/// Settings object whose named values are read and changed through the indexer.
	/// </summary>
	public interface ISettings {
		/// <summary>
		/// Indexer to kep it dinamic under all uses.
		/// </summary>
		/// <example>
		/// Settings AlarmSettings["Enabled"] = x
		/// </example>
		object this[string propertyName] { get; set; }

		/// <summary>
		/// Persists the values changed through the indexer.
		/// </summary>
		void Save();
	}
}

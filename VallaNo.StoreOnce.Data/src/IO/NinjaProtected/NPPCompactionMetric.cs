/*
 * Holds a fixed table of compression figures for backup planning, keyed by data type, backup type
 * and retention period, plus the parsers that turn text labels into those enum keys. The string
 * constructor sends each label through ParseDataType, ParseBackupType and ParseRetentionPeriod.
 * Because of that, the table rows in DataTypes are written as readable labels but stored as enums.
 * The table is one static list that is filled on first read and shared by every caller. The
 * parsers are also public and used by the readers: ParseBackupType turns schedule or category text
 * into a backup type, and ParseRetentionPeriod does the same for XML retention values.
 */
namespace VallaNo.StoreOnce.IO.NinjaProtected
{
	using System;
	using VallaNo.StoreOnce.Data;
	using System.Collections.Generic;


	/// <summary>
	/// Represents a compaction metric.
	/// </summary>
	public class NPPCompactionMetric
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NPPCompactionMetric"/> class.
		/// </summary>
		public NPPCompactionMetric()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NPPCompactionMetric"/> class
		/// with the specified inputs
		/// </summary>
		/// <param name="policyType">Policy type.</param>
		/// <param name="backupType">Backup type.</param>
		/// <param name="retentionPeriod">Retention period.</param>
		/// <param name="initialCompression">Initial compression.</param>
		/// <param name="compressionRatio">Compression ratio.</param>
		/// <param name="netCompressionRatio">Net compression ratio.</param>
		public NPPCompactionMetric(String policyType, String backupType, String retentionPeriod, Double initialCompression, Double compressionRatio, Double netCompressionRatio)
		{
			// Each label is parsed rather than checked, so an unrecognised or misspelt label never
			// throws. It quietly becomes Mixed, Incrementals or Short through the parsers'
			// fallback branches, and the row is stored under that key.
			DataType = ParseDataType(policyType);
			BackupType = ParseBackupType(backupType);
			RetentionPeriod = ParseRetentionPeriod(retentionPeriod);
			InitialCompressionRatio = initialCompression;
			CompressionRatio = compressionRatio;
			NetCompressionRatio = netCompressionRatio;
		}


		/// <summary>
        /// Initializes a new instance of the <see cref="NPPCompactionMetric"/> class
		/// with the specified inputs
        /// </summary>
		/// <param name="dataType">Data type.</param>
		/// <param name="backupType">Backup type.</param>
		/// <param name="retentionPeriod">Retention period.</param>
		/// <param name="initialCompression">Initial compression.</param>
		/// <param name="compressionRatio">Compression ratio.</param>
		/// <param name="netCompressionRatio">Net compression ratio.</param>
		public NPPCompactionMetric(BackupDataTypes dataType, NPPBackupTypes backupType, NPPBackupRetentionPeriods retentionPeriod, Double initialCompression, Double compressionRatio, Double netCompressionRatio)
		{
			// Stores the enum values exactly as given, with no parsing or fallback. This suits
			// callers that already hold typed keys.
			DataType = dataType;
			BackupType = backupType;
			RetentionPeriod = retentionPeriod;
			InitialCompressionRatio = initialCompression;
			CompressionRatio = compressionRatio;
			NetCompressionRatio = netCompressionRatio;
		}

		/// <summary>
		/// Gets or sets the data type.
		/// </summary>
		public BackupDataTypes DataType { get; set; }

		/// <summary>
		/// Gets or sets the backup type.
		/// </summary>
		public NPPBackupTypes BackupType { get; set; }

		/// <summary>
		/// Gets or sets the retention period.
		/// </summary>
		public NPPBackupRetentionPeriods RetentionPeriod { get; set; }

		/// <summary>
		/// Gets or sets the initial compression ratio.
		/// </summary>
		public Double InitialCompressionRatio { get; set; }

		/// <summary>
		/// Gets or sets the compression ratio.
		/// </summary>
		public Double CompressionRatio { get; set; }

		/// <summary>
		/// Gets or sets the net compression ratio.
		/// </summary>
		public Double NetCompressionRatio { get; set; }

		/// <summary>
		/// This single list is shared across all instances and callers. It starts empty, and the
		/// DataTypes getter fills it the first time it finds it empty.
		/// </summary>
		private static List<NPPCompactionMetric> items = new List<NPPCompactionMetric>();

		/// <summary>
		/// The getter returns the shared list itself, not a copy. Anything a caller adds, removes
		/// or edits is seen by every later reader. The 96 rows are 16 data-type labels times two
		/// backup types times three retention periods.
		/// </summary>
		public static List<NPPCompactionMetric> DataTypes
		{
			get 
			{
				// This guard recreates the list if the field is ever null, so the fill step below
				// always has a list to add to.
				if(items == null)
				{
					items = new List<NPPCompactionMetric>();
				}

				// The list is refilled only when it holds no rows. If a caller clears the returned
				// list, the next read rebuilds all 96 rows. If a caller removes only some rows,
				// they are not restored.
				if(items.Count == 0)
				{
                    // Each row reads: data-type label, backup label, retention label,
                    // InitialCompressionRatio, CompressionRatio, NetCompressionRatio.
                    // "Incrementals & Fulls" has no exact match in ParseBackupType and falls to
                    // Incrementals, while "Fulls & Fulls" gives Fulls. This row therefore becomes
                    // JpegTiffPngAudio / Incrementals / Short with ratios 1.0, 1.0, 1.5.
                    items.Add(new NPPCompactionMetric("jpegs/tiff/png/audio", "Incrementals & Fulls", "Short",   1.0, 1.0, 1.5));
                    items.Add(new NPPCompactionMetric("jpegs/tiff/png/audio", "Incrementals & Fulls", "Medium",  1.0, 1.0, 2.2));
                    items.Add(new NPPCompactionMetric("jpegs/tiff/png/audio", "Incrementals & Fulls", "Long",    1.0, 1.0, 3.0));
                    items.Add(new NPPCompactionMetric("jpegs/tiff/png/audio", "Fulls & Fulls",        "Short",   1.0, 1.0, 4.0));
                    items.Add(new NPPCompactionMetric("jpegs/tiff/png/audio", "Fulls & Fulls",        "Medium",  1.0, 1.0, 8.0));
                    items.Add(new NPPCompactionMetric("jpegs/tiff/png/audio", "Fulls & Fulls",        "Long",   1.0, 1.0, 12.0));
                    items.Add(new NPPCompactionMetric("CAD/video/medical",    "Incrementals & Fulls", "Short",   1.8, 1.0, 1.0));
                    items.Add(new NPPCompactionMetric("CAD/video/medical",    "Incrementals & Fulls", "Medium",  1.8, 1.0, 2.0));
                    items.Add(new NPPCompactionMetric("CAD/video/medical",    "Incrementals & Fulls", "Long",    1.8, 1.0, 3.0));
                    items.Add(new NPPCompactionMetric("CAD/video/medical",    "Fulls & Fulls",        "Short",   1.8, 1.0, 4.0));
                    items.Add(new NPPCompactionMetric("CAD/video/medical",    "Fulls & Fulls",        "Medium",  1.8, 1.0, 9.0));
                    items.Add(new NPPCompactionMetric("CAD/video/medical",    "Fulls & Fulls",        "Long",  1.8, 1.0, 14.0));
                    // Within one data type, the last figure rises with retention and is higher for
                    // Fulls than for Incrementals. For File & Print it runs 3, 5, 7 for
                    // Incrementals and 10, 16, 24 for Fulls, while the first two figures stay the
                    // same.
                    items.Add(new NPPCompactionMetric("File & Print",         "Incrementals & Fulls", "Short",   2.0, 1.5, 3.0));
                    items.Add(new NPPCompactionMetric("File & Print",         "Incrementals & Fulls", "Medium",  2.0, 1.5, 5.0));
                    items.Add(new NPPCompactionMetric("File & Print",         "Incrementals & Fulls", "Long",    2.0, 1.5, 7.0));
                    items.Add(new NPPCompactionMetric("File & Print",         "Fulls & Fulls",        "Short",   2.0, 1.5, 10.0));
                    items.Add(new NPPCompactionMetric("File & Print",         "Fulls & Fulls",        "Medium",  2.0, 1.5, 16.0));
                    items.Add(new NPPCompactionMetric("File & Print",         "Fulls & Fulls",        "Long",    2.0, 1.5, 24.0));
                    items.Add(new NPPCompactionMetric("Mixed (catch all)", "Incrementals & Fulls", "Short",     2.0, 1.5, 3.0));
                    items.Add(new NPPCompactionMetric("Mixed (catch all)", "Incrementals & Fulls", "Medium",    2.0, 1.5, 4.0));
                    items.Add(new NPPCompactionMetric("Mixed (catch all)", "Incrementals & Fulls", "Long",      2.0, 1.5, 5.0));
                    items.Add(new NPPCompactionMetric("Mixed (catch all)", "Fulls & Fulls",        "Short",     2.0, 1.5, 8.0));
                    items.Add(new NPPCompactionMetric("Mixed (catch all)", "Fulls & Fulls",        "Medium",    2.0, 1.5, 13.0));
                    items.Add(new NPPCompactionMetric("Mixed (catch all)", "Fulls & Fulls",        "Long",      2.0, 1.5, 18.0));
                    items.Add(new NPPCompactionMetric("SQL",                  "Incrementals & Fulls", "Short",   1.5, 2.0, 2.0));
                    items.Add(new NPPCompactionMetric("SQL",                  "Incrementals & Fulls", "Medium",  1.5, 2.0, 2.5));
                    items.Add(new NPPCompactionMetric("SQL",                  "Incrementals & Fulls", "Long",    1.5, 2.0, 3.0));
                    items.Add(new NPPCompactionMetric("SQL",                  "Fulls & Fulls",        "Short",   1.5, 2.0, 5.0));
                    items.Add(new NPPCompactionMetric("SQL",                  "Fulls & Fulls",        "Medium",  1.5, 2.0, 8.0));
                    items.Add(new NPPCompactionMetric("SQL",                  "Fulls & Fulls",        "Long",   1.5, 2.0, 11.0));
                    items.Add(new NPPCompactionMetric("Oracle (RMAN)",        "Incrementals & Fulls", "Short",   1.5, 2.0, 2.0));
                    items.Add(new NPPCompactionMetric("Oracle (RMAN)",        "Incrementals & Fulls", "Medium",  1.5, 2.0, 2.5));
                    items.Add(new NPPCompactionMetric("Oracle (RMAN)",        "Incrementals & Fulls", "Long",    1.5, 2.0, 2.9));
                    items.Add(new NPPCompactionMetric("Oracle (RMAN)",        "Fulls & Fulls",        "Short",   1.5, 2.0, 5.0));
                    items.Add(new NPPCompactionMetric("Oracle (RMAN)",        "Fulls & Fulls",        "Medium",  1.5, 2.0, 7.5));
                    items.Add(new NPPCompactionMetric("Oracle (RMAN)",        "Fulls & Fulls",        "Long",   1.5, 2.0, 10.0));
                    items.Add(new NPPCompactionMetric("Exchange",             "Incrementals & Fulls", "Short",   1.7, 2.0, 2.5));
                    items.Add(new NPPCompactionMetric("Exchange",             "Incrementals & Fulls", "Medium",  1.7, 2.0, 3.0));
                    items.Add(new NPPCompactionMetric("Exchange",             "Incrementals & Fulls", "Long",    1.7, 2.0, 3.5));
                    items.Add(new NPPCompactionMetric("Exchange",             "Fulls & Fulls",        "Short",   1.7, 2.0, 6.0));
                    items.Add(new NPPCompactionMetric("Exchange",             "Fulls & Fulls",        "Medium",  1.7, 2.0, 10.0));
                    items.Add(new NPPCompactionMetric("Exchange",             "Fulls & Fulls",        "Long",  1.7, 2.0, 12.5));
                    items.Add(new NPPCompactionMetric("Notes and Domino",     "Incrementals & Fulls", "Short",   1.5, 2.0, 2.4));
                    items.Add(new NPPCompactionMetric("Notes and Domino",     "Incrementals & Fulls", "Medium",  1.5, 2.0, 2.8));
                    items.Add(new NPPCompactionMetric("Notes and Domino",     "Incrementals & Fulls", "Long",    1.5, 2.0, 3.2));
                    items.Add(new NPPCompactionMetric("Notes and Domino",     "Fulls & Fulls",        "Short",   1.5, 2.0, 6.0));
                    items.Add(new NPPCompactionMetric("Notes and Domino",     "Fulls & Fulls",        "Medium",  1.5, 2.0, 9.5));
                    items.Add(new NPPCompactionMetric("Notes and Domino",     "Fulls & Fulls",        "Long",   1.5, 2.0, 12.0));
                    items.Add(new NPPCompactionMetric("MS Sharepoint",        "Incrementals & Fulls", "Short",   2.0, 1.5, 3.0));
                    items.Add(new NPPCompactionMetric("MS Sharepoint",        "Incrementals & Fulls", "Medium",  2.0, 1.5, 4.0));
                    items.Add(new NPPCompactionMetric("MS Sharepoint",        "Incrementals & Fulls", "Long",    2.0, 1.5, 5.0));
                    items.Add(new NPPCompactionMetric("MS Sharepoint",        "Fulls & Fulls",        "Short",   2.0, 1.5, 9.0));
                    items.Add(new NPPCompactionMetric("MS Sharepoint",        "Fulls & Fulls",        "Medium",  2.0, 1.5, 13.0));
                    items.Add(new NPPCompactionMetric("MS Sharepoint",        "Fulls & Fulls",        "Long",   2.0, 1.5, 18.0));
                    items.Add(new NPPCompactionMetric("DB2",                  "Incrementals & Fulls", "Short",   1.5, 2.0, 2.0));
                    items.Add(new NPPCompactionMetric("DB2",                  "Incrementals & Fulls", "Medium",  1.5, 2.0, 2.4));
                    items.Add(new NPPCompactionMetric("DB2",                  "Incrementals & Fulls", "Long",    1.5, 2.0, 2.8));
                    items.Add(new NPPCompactionMetric("DB2",                  "Fulls & Fulls",        "Short",   1.5, 2.0, 5.0));
                    items.Add(new NPPCompactionMetric("DB2",                  "Fulls & Fulls",        "Medium",  1.5, 2.0, 8.0));
                    items.Add(new NPPCompactionMetric("DB2",                  "Fulls & Fulls",        "Long",   1.5, 2.0, 10.0));
                    items.Add(new NPPCompactionMetric("SAP HANA",             "Incrementals & Fulls", "Short",   1.5, 1.3, 1.8));
                    items.Add(new NPPCompactionMetric("SAP HANA",             "Incrementals & Fulls", "Medium",  1.5, 1.3, 1.9));
                    items.Add(new NPPCompactionMetric("SAP HANA",             "Incrementals & Fulls", "Long",    1.5, 1.3, 2.0));
                    items.Add(new NPPCompactionMetric("SAP HANA",             "Fulls & Fulls",        "Short",   1.5, 1.3, 4.0));
                    items.Add(new NPPCompactionMetric("SAP HANA",             "Fulls & Fulls",        "Medium",  1.5, 1.3, 5.5));
                    items.Add(new NPPCompactionMetric("SAP HANA",             "Fulls & Fulls",        "Long",   1.5, 1.3, 7.0));
                    items.Add(new NPPCompactionMetric("SAP HANA logs",        "Incrementals & Fulls", "Short",   1.3, 1.3, 1.0));
                    items.Add(new NPPCompactionMetric("SAP HANA logs",        "Incrementals & Fulls", "Medium",  1.3, 1.3, 1.0));
                    items.Add(new NPPCompactionMetric("SAP HANA logs",        "Incrementals & Fulls", "Long",    1.3, 1.3, 1.0));
                    items.Add(new NPPCompactionMetric("SAP HANA logs",        "Fulls & Fulls",        "Short",   1.3, 1.3, 1.0));
                    items.Add(new NPPCompactionMetric("SAP HANA logs",        "Fulls & Fulls",        "Medium",  1.3, 1.3, 1.0));
                    items.Add(new NPPCompactionMetric("SAP HANA logs",        "Fulls & Fulls",        "Long",   1.3, 1.3, 1.0));
                    // These rows and the transaction-log rows below keep the last figure at 1.0
                    // for every backup type and period. Only the first two figures vary.
                    items.Add(new NPPCompactionMetric("non dedup",            "Incrementals & Fulls", "Short",   1.0, 1.0, 1.0));
                    items.Add(new NPPCompactionMetric("non dedup",            "Incrementals & Fulls", "Medium",  1.0, 1.0, 1.0));
                    items.Add(new NPPCompactionMetric("non dedup",            "Incrementals & Fulls", "Long",    1.0, 1.0, 1.0));
                    items.Add(new NPPCompactionMetric("non dedup",            "Fulls & Fulls",        "Short",   1.0, 1.0, 1.0));
                    items.Add(new NPPCompactionMetric("non dedup",            "Fulls & Fulls",        "Medium",  1.0, 1.0, 1.0));
                    items.Add(new NPPCompactionMetric("non dedup",            "Fulls & Fulls",        "Long",   1.0, 1.0, 1.0));
                    items.Add(new NPPCompactionMetric("transaction/archive logs (DB)", "Incrementals & Fulls", "Short", 2.0, 2.0, 1.0));
                    items.Add(new NPPCompactionMetric("transaction/archive logs (DB)", "Incrementals & Fulls", "Medium",2.0,2.0, 1.0));
                    items.Add(new NPPCompactionMetric("transaction/archive logs (DB)", "Incrementals & Fulls", "Long",  2.0,2.0, 1.0));
                    items.Add(new NPPCompactionMetric("transaction/archive logs (DB)", "Fulls & Fulls",        "Short", 2.0, 2.0, 1.0));
                    items.Add(new NPPCompactionMetric("transaction/archive logs (DB)", "Fulls & Fulls",        "Medium",2.0, 2.0, 1.0));
                    items.Add(new NPPCompactionMetric("transaction/archive logs (DB)", "Fulls & Fulls",        "Long",  2.0, 2.0, 1.0));
                    // These rows have the largest initial figure in the table, 10.0. The Fulls,
                    // Long row reaches a last figure of 40.0.
                    items.Add(new NPPCompactionMetric("Virtual Machine Images","Incrementals & Fulls", "Short",  10.0, 1.5, 8.0));
                    items.Add(new NPPCompactionMetric("Virtual Machine Images","Incrementals & Fulls", "Medium", 10.0, 1.5, 11.0));
                    items.Add(new NPPCompactionMetric("Virtual Machine Images","Incrementals & Fulls", "Long",   10.0, 1.5, 14.0));
                    items.Add(new NPPCompactionMetric("Virtual Machine Images","Fulls & Fulls",        "Short",  10.0, 1.5, 20.0));
                    items.Add(new NPPCompactionMetric("Virtual Machine Images","Fulls & Fulls",        "Medium", 10.0, 1.5, 30.0));
                    items.Add(new NPPCompactionMetric("Virtual Machine Images","Fulls & Fulls",        "Long",   10.0, 1.5, 40.0));
                    // "service provider" parses to Mixed, the same key as "Mixed (catch all)". The
                    // table therefore holds two Mixed rows for each backup type and period, with
                    // different figures, for example 1.3 here against 3.0 at the catch-all Short
                    // row. A lookup by enum key can match either one.
                    items.Add(new NPPCompactionMetric("service provider", "Incrementals & Fulls", "Short",  1.2, 1.1, 1.3));
                    items.Add(new NPPCompactionMetric("service provider", "Incrementals & Fulls", "Medium", 1.2, 1.1, 1.4));
                    items.Add(new NPPCompactionMetric("service provider", "Incrementals & Fulls", "Long",   1.2, 1.1, 1.5));
                    items.Add(new NPPCompactionMetric("service provider", "Fulls & Fulls",        "Short",  1.2, 1.1, 3.0));
                    items.Add(new NPPCompactionMetric("service provider", "Fulls & Fulls",        "Medium", 1.2, 1.1, 4.5));
                    items.Add(new NPPCompactionMetric("service provider", "Fulls & Fulls",        "Long",   1.2, 1.1, 5.5));


				}

				// Returns the shared static instance, not a copy.
				return items;
			}
		}


		/// <summary>
		/// Parses the type of the backup.
		/// </summary>
		/// <returns>The NPP backup type.</returns>
		/// <param name="typeName">Type name.</param>
		public static NPPBackupTypes ParseBackupType(String typeName)
		{
			// Each comparison ignores case and must match the whole string, so "fulls" and "FULL"
			// both give Fulls. A null typeName compares as unequal to every label and falls
			// through to the last branch.
			if( String.Compare(typeName, "Fulls & Fulls", true) == 0 ||
			   String.Compare(typeName, "FULL", true) == 0 || 
			   String.Compare(typeName, "FULLS", true) == 0
				)
			{
				return NPPBackupTypes.Fulls;
			}
			else if (String.Compare(typeName, "Differentials & Fulls", true) == 0)
			{
				// Only this exact label, in any case, gives Differentials. No row in the DataTypes
				// table uses it.
				return NPPBackupTypes.Differentials;
			}
			else
			{
				// Every other input lands here, including "Incrementals & Fulls", empty text, null
				// and any unknown schedule name. So the result is Incrementals unless the input is
				// one of the Fulls or Differentials labels.
				return NPPBackupTypes.Incrementals;
			}
		}


		/// <summary>
		/// Parses the type of the data.
		/// </summary>
		/// <returns>The NPP backup data type.</returns>
		/// <param name="typeName">Type name.</param>
		public static BackupDataTypes ParseDataType(String typeName)
		{
            // Each check ignores case and compares the whole string, in the order below; the first
            // match wins. Because matching is whole-string, "SAP HANA logs" cannot be caught by
            // the earlier "SAP HANA" check.
            if (String.Compare(typeName, "jpegs/tiff/png/audio", true) == 0)
                return BackupDataTypes.JpegTiffPngAudio;

            if (String.Compare(typeName, "CAD/video/medical", true) == 0)
                return BackupDataTypes.CADVideoMedical;

            if (String.Compare(typeName, "File & Print", true) == 0)
                return BackupDataTypes.FileAndPrint;

            if (String.Compare(typeName, "Mixed (catch all)", true) == 0)
                return BackupDataTypes.Mixed;

            if (String.Compare(typeName, "SQL", true) == 0)
                return BackupDataTypes.SQLServer;

            if (String.Compare(typeName, "Oracle (RMAN)", true) == 0)
                return BackupDataTypes.Oracle;

			if (String.Compare(typeName, "Exchange", true) == 0)
                return BackupDataTypes.Exchange;


            if (String.Compare(typeName, "Notes and Domino", true) == 0)
                return BackupDataTypes.LotusNotes;

            if (String.Compare(typeName, "MS Sharepoint", true) == 0)
                return BackupDataTypes.SharePoint;

            if (String.Compare(typeName, "DB2", true) == 0)
                return BackupDataTypes.DB2;

            if (String.Compare(typeName, "SAP HANA", true) == 0)
                return BackupDataTypes.SAP_HANA;

            if (String.Compare(typeName, "SAP HANA logs", true) == 0)
                return BackupDataTypes.SAP_HANA_logs;

            if (String.Compare(typeName, "non dedup", true) == 0)
                return BackupDataTypes.NonDedupe;

            if (String.Compare(typeName, "transaction/archive logs (DB)", true) == 0)
                return BackupDataTypes.DbTransactionLogs;

            if (String.Compare(typeName, "Virtual Machine Images", true) == 0)
                return BackupDataTypes.VirtualMachineImages;

            // This label gives the same enum value as the catch-all label above.
            if (String.Compare(typeName, "service provider", true) == 0)
                return BackupDataTypes.Mixed;

            // Null, empty and any unlisted label also end here, so this method never throws for
            // bad input.
            return BackupDataTypes.Mixed; // Default for the lack of a better answer
		}

        /// <summary>
        /// Passes both values straight to NPPPolicyType.MapType. Unlike ParseDataType, the result
        /// can also depend on the application name. The JSON and XML readers call MapType directly
        /// for the same mapping.
        /// </summary>
        public static BackupDataTypes ParsePolicyType(string policyType, string applicationName)
        {
            return NPPPolicyType.MapType(policyType, applicationName);
        }

		/// <summary>
		/// Parses the retention period.
		/// </summary>
		/// <returns>The retention period.</returns>
		/// <param name="period">Period.</param>
		public static NPPBackupRetentionPeriods ParseRetentionPeriod(String period)
		{
			// Matching ignores case and needs the whole string. Null, empty text, "Short" and any
			// unknown value, such as "Weekly", all produce Short.
			if (String.Compare(period, "Medium", true) == 0)
			{
				return NPPBackupRetentionPeriods.Medium;
			}
			else if (String.Compare(period, "Long", true) == 0)
			{
				return NPPBackupRetentionPeriods.Long;
			}
			else
			{
				return NPPBackupRetentionPeriods.Short;
			}
				
		}




	}
}

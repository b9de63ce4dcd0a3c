/*
 * Loads StoreOnce reference data from an Excel workbook into the shared DataModel.Current. It uses
 * a workbook file of the resource's name in the current directory when one exists, and otherwise
 * the copy embedded in the assembly. Read picks the stream, and ReadWorkbook opens it with
 * ClosedXML and runs one reader per worksheet in a fixed order. Most readers clear one model
 * collection and refill it from XmlTableReader rows. Every sheet reader catches and logs its own
 * exceptions, so a failing sheet keeps only the rows read before the failure, later sheets still
 * load, and the overall result can still report success.
 */
namespace VallaNo.StoreOnce.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Stopwatch = System.Diagnostics.Stopwatch;
    using ClosedXML.Excel;
    using VallaNo.Data;
    using VallaNo.Infrastructure.Data;
    using VallaNo.ServiceModel;
    using VallaNo.StoreOnce.Data;

    /// <summary>
    /// Has only static members and keeps no state of its own; repeated calls to Read clear and
    /// refill the collections of whatever DataModel.Current returns.
    /// </summary>
    public class ResourceModelReader
    {
        /// <summary>
        /// Used twice by Read: first as a file path relative to the current working directory, and,
        /// when no such file exists, as the manifest resource name inside the executing assembly.
        /// </summary>
        private const string EXCEL_RESOURCE_FILE = "VallaNo.StoreOnce.StoreOnce_Data.xlsx";

        /// <summary>
        /// The result fails in three cases: opening the file or resource throws, ReadWorkbook
        /// reports a failure because the workbook could not be opened or DataModel.Current threw,
        /// or DataModel.Current is null on the embedded path. An exception inside a single sheet
        /// reader is only logged and leaves the result successful.
        /// </summary>
        public static ServiceResult<DataModel> Read()
        {
            var result = ServiceResult<DataModel>.Success;

            try
            {
                // Times the whole load, whichever source ends up being used.
                Stopwatch localStopWatch = Stopwatch.StartNew();

                // The path is relative, so it is looked up in the current working directory; a
                // file found there takes precedence over the embedded workbook, and its contents
                // are what get loaded.
                if ( File.Exists( EXCEL_RESOURCE_FILE ) )
                {
                    // FileMode.Open throws if the file is gone between the existence check and the
                    // open; the catch below turns that into a failed result.
                    using ( var stream = new FileStream( EXCEL_RESOURCE_FILE, FileMode.Open, FileAccess.Read ) )
                    {
                        result = ReadWorkbook( stream );
                    }
                }
                else
                {
                    // GetManifestResourceStream returns null when no resource has this exact name,
                    // namespace prefix included; a using block accepts a null resource, so any
                    // failure from a missing resource surfaces inside ReadWorkbook.
                    using ( var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream( EXCEL_RESOURCE_FILE ) )
                    {
                        // The ReadWorkbook result is kept on this path. Success here also
                        // requires DataModel.Current to be non-null.
                        result = ReadWorkbook( stream );
                    }

                    if ( result.Succeeded )
                    {
                        result.Value = DataModel.Current;
                        result.Succeeded = ( result.Value != null );
                    }
                }

                // Only reached when nothing above threw, so a load that ends in the catch logs no
                // timing, while a failed ReadWorkbook result still logs it because ReadWorkbook
                // returns instead of throwing.
                Trace.WriteLine( string.Format( "StoreOnce Database Seeding took {0}ms...", localStopWatch.ElapsedMilliseconds ) );
            }
            catch ( Exception ex )
            {
                // Any exception from the existence check, the file or resource stream, or disposal
                // ends up here and replaces the result built so far.
                result = ServiceResult<DataModel>.FromException( ex );
            }

            return result;
        }

        /// <summary>
        /// Succeeds whenever the workbook opens, even if some sheet readers logged failures,
        /// because each reader swallows its own exceptions; only a throw from DataModel.Current,
        /// the XLWorkbook constructor or its disposal reaches the catch here.
        /// </summary>
        private static ServiceResult<DataModel> ReadWorkbook( Stream stream )
        {
            var result = ServiceResult<DataModel>.Success;

            try
            {
                // Every sheet reader below writes into this shared instance, so the model is
                // updated in place rather than replaced.
                result.Value = DataModel.Current;

                using ( var workbook = new XLWorkbook( stream ) )
                {
                    ReadBackupDataTypes( workbook, result.Value );
                    ReadDataRetentionSchemes( workbook, result.Value );
                    ReadBackupModels( workbook, result.Value );
                    // Must stay after ReadBackupDataTypes and ReadDataRetentionSchemes: it matches
                    // rows against both collections. Run earlier, the types it decorated would
                    // then be cleared and rebuilt without any schemes.
                    ReadDataRetentionSchemeTypeAssociations( workbook, result.Value );
                    ReadDriveTypes( workbook, result.Value );
                    ReadCapacityReferenceMetrics( workbook, result.Value );
                    ReadProducts( workbook, result.Value );
                    ReadHeatAndPower( workbook, result.Value );
                    ReadPerformanceMatrix( workbook, result.Value );
                    ReadFlexIOCards( workbook, result.Value );
                }
            }
            catch ( Exception ex )
            {
                result = ServiceResult<DataModel>.FromException( ex );
            }

            return result;
        }

        /// <summary>
        /// Shared catch handler for the sheet readers; it only logs, so a failing sheet's exception
        /// never reaches ReadWorkbook or the caller's result.
        /// </summary>
        private static void OnException( Exception ex )
        {
            Trace.WriteLine( "EXCEPTION Reading Local Resource Data: " + ex.ToString() );
        }

        /// <summary>
        /// Reads one BackupDataType per row from the sheet named by a literal equal to
        /// SheetNames.BACKUP_DATA_TYPES. The list is cleared inside the try, so if opening the
        /// sheet throws, the list stays empty and the later association step finds no types to
        /// match.
        /// </summary>
        private static void ReadBackupDataTypes( XLWorkbook workbook, DataModel model )
        {
            try
            {
                model.BackupDataTypes.Clear();

                using ( var reader = XmlTableReader.Create( workbook, "Backup Data Types" ) )
                {
                    while ( reader.Read() )
                    {
                        // The second argument of each getter is the fallback handed to the reader:
                        // Tertiary for the data type and 0.0 for every ratio and change rate.
                        var resultItem = new BackupDataType()
                        {
                            DataType = reader.GetEnum( "DataType", BackupDataTypes.Tertiary ),
                            CompressionRatio = reader.GetDouble( "CompressionRatio", 0.0 ),
                            InitialCompressionRatio = reader.GetDouble( "InitialCompressionRatio", 0.0 ),
                            DailyChange = reader.GetDouble( "DailyChange", 0.0 ),
                            WeeklyChange = reader.GetDouble( "WeeklyChange", 0.0 ),
                            MonthlyChange = reader.GetDouble( "MonthlyChange", 0.0 ),
                            YearlyChange = reader.GetDouble( "YearlyChange", 0.0 ),
                        };

                        model.BackupDataTypes.Add( resultItem );
                    }
                }

                Trace.WriteLine( string.Format( "Read {0} Backup Data Types from Resource...", model.BackupDataTypes.Count ) );
            }
            catch ( Exception ex )
            {
                OnException( ex );
            }
        }

        /// <summary>
        /// Builds one DataRetentionScheme per row. A seven-day pattern from the Sun to Sat columns
        /// is repeated out to CycleLength days, then weekly, monthly and yearly days are flagged.
        /// Each of those intervals is enabled only when its day column is at least 1.
        /// </summary>
        private static void ReadDataRetentionSchemes( XLWorkbook workbook, DataModel model )
        {
            try
            {
                // Cleared inside the try, so a sheet that fails to open leaves the list empty and
                // the association step later attaches nothing.
                model.RetentionSchemes.Clear();

                using ( var reader = XmlTableReader.Create( workbook, SheetNames.DATA_RETENTION_SCHEMES ) )
                {
                    while ( reader.Read() )
                    {
                        var resultItem = new DataRetentionScheme();

                        resultItem.Id = reader.GetString( "SchemeID" );
                        // Every scheme starts with only the primary interval; EnableInterval below
                        // adds weekly, monthly or yearly as the row asks.
                        resultItem.IntervalFlags = DataRetentionIntervalFlags.Primary;
                        // With the fallback of 0, the copy loop below never runs and the scheme
                        // gets no days from this row.
                        int cycleLength = reader.GetInt32( "CycleLength", 0 );
                        // Column names for the weekday pattern; index 0 is Sunday, and this order
                        // decides which pattern day each cycle day copies.
                        string[] weekDays = new string[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

                        var cycleList = new List<DataRetentionDay>();
                        // Each cell holds a one-letter event code; blank or unknown codes become
                        // DataRetentionEventTypes.None through GetEventTypeFromCode.
                        for ( int j = 0; j < weekDays.Length; j++ )
                            cycleList.Add( new DataRetentionDay( j, GetEventTypeFromCode( reader.GetString( weekDays[ j ] ) ) ) );

                        // Repeats the weekly pattern across the cycle by wrapping the index: with
                        // CycleLength 10, day 7 copies Sunday (7 % 7 = 0) and day 9 copies Tuesday
                        // (9 % 7 = 2). Each copy takes its own day number j rather than the
                        // pattern's index.
                        for ( int j = 0; j < cycleLength; j++ )
                        {
                            var sourceItem = cycleList[ j % cycleList.Count ];
                            resultItem.Days.Add( new DataRetentionDay( j, sourceItem.EventType, sourceItem.Flags ) );
                        }

                        // The sheet numbers days from 1; subtracting 1 gives a zero-based index,
                        // and the fallback 0 becomes -1, which skips weekly handling entirely.
                        int weeklyDay = reader.GetInt32( "WeeklyDay", 0 ) - 1;
                        if ( weeklyDay >= 0 )
                        {
                            // Flags the same weekday in every week of the cycle: WeeklyDay 6 with
                            // a 21-day cycle gives index 5 and flags days 5, 12 and 19. The % 7
                            // folds a later start back into the first week, so WeeklyDay 10 (index
                            // 9) starts at day 2.
                            for ( int j = ( weeklyDay % 7 ); j < resultItem.Days.Count; j += 7 )
                            {
                                resultItem.SetFlags( j, DataRetentionDayFlags.Weekly );
                            }

                            resultItem.EnableInterval( DataRetentionIntervalFlags.Weekly );
                            // WeeklyRetain is read only when WeeklyDay is 1 or more; otherwise the
                            // column is ignored.
                            resultItem.WeeklyRetention = RetentionInterval.Parse( reader.GetString( "WeeklyRetain" ) );
                        }

                        // Unlike the weekly case, only one day is flagged and the index is not
                        // wrapped: MonthlyDay 28 flags index 27 and nothing else.
                        int monthlyDay = reader.GetInt32( "MonthlyDay", 0 ) - 1;
                        if ( monthlyDay >= 0 )
                        {
                            resultItem.SetFlags( monthlyDay, DataRetentionDayFlags.Monthly );
                            resultItem.EnableInterval( DataRetentionIntervalFlags.Monthly );
                            resultItem.MonthlyRetention = RetentionInterval.Parse( reader.GetString( "MonthlyRetain" ) );
                        }

                        // Same one-day rule as the monthly flag: YearlyDay 1 flags index 0 and
                        // enables the yearly interval with YearlyRetain.
                        int yearlyDay = reader.GetInt32( "YearlyDay", 0 ) - 1;
                        if ( yearlyDay >= 0 )
                        {
                            resultItem.SetFlags( yearlyDay, DataRetentionDayFlags.Yearly );
                            resultItem.EnableInterval( DataRetentionIntervalFlags.Yearly );
                            resultItem.YearlyRetention = RetentionInterval.Parse( reader.GetString( "YearlyRetain" ) );
                        }

                        model.RetentionSchemes.Add( resultItem );
                    }
                }
            }
            catch ( Exception ex )
            {
                OnException( ex );
            }
        }

        /// <summary>
        /// Builds BackupModelDescriptors from the Emulation column: VTL yields one descriptor, NAS
        /// two (CIFS and NFS) and Catalyst two (low and high band). All of them carry the row's
        /// Application and the same supported models. Any other Emulation text, including a
        /// different letter case, is skipped because == compares exactly.
        /// </summary>
        private static void ReadBackupModels( XLWorkbook workbook, DataModel model )
        {
            try
            {
                model.BackupModels.Clear();

                using ( var reader = XmlTableReader.Create( workbook, SheetNames.BACKUP_MODELS ) )
                {
                    while ( reader.Read() )
                    {
                        var emulation = reader.GetString( "Emulation", true );
                        if ( emulation == "VTL" )
                        {
                            var modelItem = new BackupModelDescriptor();
                            // Any exception while reading a row, here or in the overload below,
                            // ends the loop; descriptors already added stay in the list and the
                            // rest of the sheet is not read.
                            modelItem.Application = reader.GetEnum<BackupApplications>( "Application" );
                            modelItem.Emulation = TargetEmulation.VTL;
                            // Added before its models are filled, so the list keeps this
                            // descriptor even if filling its models throws partway.
                            model.BackupModels.Add( modelItem );
                            ReadBackupModels( reader, modelItem );
                        }
                        else if ( emulation == "NAS" )
                        {
                            var modelItem = new BackupModelDescriptor();
                            modelItem.Application = reader.GetEnum<BackupApplications>( "Application" );
                            modelItem.Emulation = TargetEmulation.NAS_CIFS;
                            model.BackupModels.Add( modelItem );
                            ReadBackupModels( reader, modelItem );
                            // A fresh object for the second variant; reusing the first one would
                            // change the emulation of the descriptor already in the list.
                            modelItem = new BackupModelDescriptor();
                            modelItem.Application = reader.GetEnum<BackupApplications>( "Application" );
                            modelItem.Emulation = TargetEmulation.NAS_NFS;
                            model.BackupModels.Add( modelItem );
                            ReadBackupModels( reader, modelItem );
                        }
                        else if ( emulation == "Catalyst" )
                        {
                            var modelItem = new BackupModelDescriptor();
                            modelItem.Application = reader.GetEnum<BackupApplications>( "Application" );
                            modelItem.Emulation = TargetEmulation.CatalystLowBand;
                            model.BackupModels.Add( modelItem );
                            ReadBackupModels( reader, modelItem );
                            modelItem = new BackupModelDescriptor();
                            modelItem.Application = reader.GetEnum<BackupApplications>( "Application" );
                            modelItem.Emulation = TargetEmulation.CatalystHighBand;
                            model.BackupModels.Add( modelItem );
                            ReadBackupModels( reader, modelItem );
                        }
                    }
                }

                // Counts descriptors, not rows: one VTL, one NAS and one Catalyst row log 5.
                Trace.WriteLine( string.Format( "Read {0} Backup Model Descriptors...", model.BackupModels.Count ) );
            }
            catch ( Exception ex )
            {
                OnException( ex );
            }
        }

        /// <summary>
        /// Rebuilds the descriptor's model list from three marker columns, in the order
        /// incremental, differential, synthetic. Any returned text other than the empty string
        /// marks that model as supported, so a cell holding x adds it.
        /// </summary>
        private static void ReadBackupModels( XmlTableReader reader, BackupModelDescriptor item )
        {
            item.Models.Clear();

            if ( ( reader.GetString( "Incrementals", true ) ) != string.Empty )
                item.Models.Add( DataRetentionSchemeModels.Incremental );
            if ( ( reader.GetString( "Differentials", true ) ) != string.Empty )
                item.Models.Add( DataRetentionSchemeModels.Differential );
            if ( ( reader.GetString( "Synthetic", true ) ) != string.Empty )
                item.Models.Add( DataRetentionSchemeModels.Synthetic );
        }

        /// <summary>
        /// Maps one-letter codes ignoring case: f or F gives Full, I Incremental, D Differential, S
        /// Synthetic. Anything else, including an empty string or null (string.Compare orders null
        /// before any text), falls through to None.
        /// </summary>
        private static DataRetentionEventTypes GetEventTypeFromCode( string code )
        {
            if ( string.Compare( code, "F", true ) == 0 )
                return DataRetentionEventTypes.Full;
            else if ( string.Compare( code, "I", true ) == 0 )
                return DataRetentionEventTypes.Incremental;
            else if ( string.Compare( code, "D", true ) == 0 )
                return DataRetentionEventTypes.Differential;
            else if ( string.Compare( code, "S", true ) == 0 )
                return DataRetentionEventTypes.Synthetic;

            return DataRetentionEventTypes.None;
        }

        /// <summary>
        /// Attaches retention schemes to data types and clears nothing first, relying on
        /// ReadBackupDataTypes having just built fresh BackupDataType objects. Rows whose DataType
        /// matches no loaded type are ignored.
        /// </summary>
        private static void ReadDataRetentionSchemeTypeAssociations( XLWorkbook workbook, DataModel model )
        {
            try
            {
                using ( var reader = XmlTableReader.Create( workbook, SheetNames.BACKUP_TYPE_RETENTION_SCHEMES ) )
                {
                    while ( reader.Read() )
                    {
                        var dataType = reader.GetEnum( "DataType", BackupDataTypes.Tertiary );
                        // Takes the first data type with this value; if the types sheet held the
                        // same type twice, the later entry never receives schemes.
                        var typeMatch = model.BackupDataTypes.Where( item => item.DataType == dataType ).FirstOrDefault();

                        if ( typeMatch != null )
                        {
                            // Reads up to ten columns, Scheme1 to Scheme10; blank cells are
                            // skipped, so a type may end up with fewer.
                            for ( int j = 1; j <= 10; j++ )
                            {
                                var schemeId = reader.GetString( string.Format( "Scheme{0}", j ) );

                                // Skips ids already attached to this type, compared ignoring case,
                                // so W1 listed in two rows, or once as w1, is added only once.
                                if ( ( !string.IsNullOrEmpty( schemeId ) ) && ( typeMatch.StockRetentionSchemes.Where( matchScheme => string.Compare( matchScheme.Id, schemeId, true ) == 0 ).FirstOrDefault() == null ) )
                                {
                                    // Looks the id up in the schemes read earlier, again ignoring
                                    // case; an id with no matching scheme is dropped without any
                                    // log entry.
                                    var masterScheme = model.RetentionSchemes.Where( masterItem => string.Compare( masterItem.Id, schemeId, true ) == 0 ).FirstOrDefault();
                                    if ( masterScheme != null )
                                    {
                                        typeMatch.StockRetentionSchemes.Add( masterScheme );
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                OnException( ex );
            }
        }

        /// <summary>
        /// One DriveType per row; an exception from MemorySize.Parse or from the Uri constructor
        /// stops the sheet at that row, keeping the rows before it.
        /// </summary>
        private static void ReadDriveTypes( XLWorkbook workbook, DataModel model )
        {
            try
            {
                model.DriveTypes.Clear();

                using ( var reader = XmlTableReader.Create( workbook, SheetNames.DRIVE_TYPES ) )
                {
                    while ( reader.Read() )
                    {
                        var resultItem = new VallaNo.StoreOnce.Data.DriveType();

                        resultItem.DisplayName = reader.GetString( "Display Name" );
                        // Builds a component-style resource path by appending the ImageName cell,
                        // so a.png gives .../Resources/DriveTypes/a.png.
                        resultItem.ImageUri = new Uri( "/VallaNo.Modules.StoreOnce;component/Resources/DriveTypes/" + reader.GetString( "ImageName" ), UriKind.RelativeOrAbsolute );
                        resultItem.Size = MemorySize.Parse( reader.GetString( "Size" ) );

                        model.DriveTypes.Add( resultItem );
                    }
                }

                Trace.WriteLine( string.Format( "Read {0} Drive Types from Resource...", model.DriveTypes.Count ) );
            }
            catch ( Exception ex )
            {
                OnException( ex );
            }
        }

        /// <summary>
        /// Builds CatalogProducts only from rows with a SKU; a row with a blank SKU is dropped
        /// before any other cell is read.
        /// </summary>
        private static void ReadProducts( XLWorkbook workbook, DataModel model )
        {
            try
            {
                model.CatalogProducts.Clear();

                using ( var reader = XmlTableReader.Create( workbook, SheetNames.PRODUCTS ) )
                {
                    while ( reader.Read() )
                    {
                        var resultItem = new CatalogProduct();

                        resultItem.SKU = reader.GetString( "SKU" );

                        if ( !string.IsNullOrEmpty( resultItem.SKU ) )
                        {
                            resultItem.Name = reader.GetString( "Description" );
                            resultItem.FamilyName = reader.GetString( "FamilyName" );
                            resultItem.ShortName = reader.GetString( "ShortName" );
                            resultItem.Kind = reader.GetEnum( "Kind", CatalogProductKinds.System );
                            // Capacity columns hold gigabyte numbers converted through
                            // MemorySize.FromGigabytes, with 0.0 as the fallback passed to the
                            // reader.
                            resultItem.Capacity = MemorySize.FromGigabytes( reader.GetDouble( "CapacityGB", 0.0 ), true ).Value;
                            resultItem.MinCapacity = MemorySize.FromGigabytes( reader.GetDouble( "MinCapacity", 0.0 ), true ).Value;
                            resultItem.MaxCapacity = MemorySize.FromGigabytes( reader.GetDouble( "MaxCapacity", 0.0 ), true ).Value;
                            // OptionForSKU lists parent SKUs separated by commas; ParseSKUList
                            // turns the cell into a set, empty when the cell is blank.
                            resultItem.ValidParents = ParseSKUList( reader.GetString( "OptionForSKU" ) );
                            resultItem.MaxInstances = reader.GetUInt32( "MaxInstances", 0u );
                            resultItem.MinInstances = reader.GetUInt32( "MinInstances", 0u );
                            resultItem.MaxKits = reader.GetUInt32( "MaxKits", 0u );
                            resultItem.MaxChildren = reader.GetUInt32( "MaxChildren", 0u );
                            resultItem.DriveCount = reader.GetUInt32( "DriveCount", 0u );
                            resultItem.AutoConfigMaximum = reader.GetInt32( "AutoConfigMax", 0 );
                            resultItem.Weight = reader.GetDouble( "Weight", 0.0 );
                            resultItem.RackUnits = reader.GetUInt32( "RackUnits", 0u );
                            resultItem.ImageUri = new Uri( "/VallaNo.Modules.StoreOnce;component/Resources/Products/" + reader.GetString( "ImageName" ), UriKind.RelativeOrAbsolute );
                            resultItem.IsNew = reader.GetBoolean( "IsNew", false );
                            resultItem.IsExclusive = reader.GetBoolean( "IsExclusive", false );
                            resultItem.BaseUnitCountsAsKit = reader.GetBoolean( "BaseUnitCountsAsKit", false );
                            resultItem.TreatDrawersAsFirstKit = reader.GetBoolean( "DrawerAsKit", false );
                            resultItem.Scale = reader.GetEnum( "Class", ProductScales.Small );
                            // With user pricing active, only DefaultPrice comes from the sheet and
                            // Price keeps the value it has after construction; otherwise both get
                            // the sheet price.
                            if ( UserPricing.IsUserPricingActive )
                                resultItem.DefaultPrice = reader.GetDouble( "Price", 0.0 );
                            else
                                resultItem.Price = resultItem.DefaultPrice = reader.GetDouble( "Price", 0.0 );
                            var sizeString = reader.GetString( "DriveSize" );
                            // Only the texts 4TB and 8TB, ignoring case, give 4.0 and 8.0; any
                            // other value, such as 2TB or 4 TB with a space, gives 0.0.
                            resultItem.DriveSize = ( string.Compare( sizeString, "4TB", true ) == 0 ) ? 4.0 : ( ( string.Compare( sizeString, "8TB", true ) == 0 ) ? 8.0 : 0.0 );

                            model.CatalogProducts.Add( resultItem );
                        }
                    }
                }

                // Counts only rows that had a SKU, since blank-SKU rows were skipped.
                Trace.WriteLine( string.Format( "Read {0} Catalog Products from Resource...", model.CatalogProducts.Count ) );
            }
            catch ( Exception ex )
            {
                OnException( ex );
            }
        }

        /// <summary>
        /// Copies one CapacityReferenceMetric per row; DriveSize stays raw text in DriveSizeFilter,
        /// unlike products, where it becomes a number.
        /// </summary>
        private static void ReadCapacityReferenceMetrics( XLWorkbook workbook, DataModel model )
        {
            try
            {
                model.CapacityMetrics.Clear();

                using ( var reader = XmlTableReader.Create( workbook, SheetNames.CAPACITY ) )
                {
                    while ( reader.Read() )
                    {
                        var resultItem = new CapacityReferenceMetric();

                        resultItem.Family = reader.GetString( "Family" );
                        resultItem.SKU = reader.GetString( "SKU" );
                        resultItem.Kits = reader.GetUInt32( "Kits", 0u );
                        resultItem.DriveSizeFilter = reader.GetString( "DriveSize" );
                        resultItem.CapacityGB = reader.GetDouble( "CapacityGB", 0.0 );

                        model.CapacityMetrics.Add( resultItem );
                    }
                }

                Trace.WriteLine( string.Format( "Read {0} Capacity Metrics from Resource...", model.CapacityMetrics.Count ) );
            }
            catch ( Exception ex )
            {
                OnException( ex );
            }
        }

        /// <summary>
        /// One FlexIOCard per row, with Primordial as the slot-order fallback handed to the reader.
        /// </summary>
        private static void ReadFlexIOCards( XLWorkbook workbook, DataModel model )
        {
            try
            {
                model.FlexIOCards.Clear();

                using ( var reader = XmlTableReader.Create( workbook, SheetNames.FLEX_IO_CARDS ) )
                {
                    while ( reader.Read() )
                    {
                        var resultItem = new FlexIOCard();

                        resultItem.SKU = reader.GetString( "SKU" );
                        resultItem.Name = reader.GetString( "Name" );
                        resultItem.ShortName = reader.GetString( "ShortName" );
                        resultItem.MaxThroughput = reader.GetDouble( "MaxThroughput", 0.0 );
                        resultItem.SlotOrdering = reader.GetEnum( "SlotOrder", FlexIOSlotOrdering.Primordial );

                        model.FlexIOCards.Add( resultItem );
                    }
                }

                Trace.WriteLine( string.Format( "Read {0} Flex I/O Cards from Resource...", model.FlexIOCards.Count ) );
            }
            catch ( Exception ex )
            {
                OnException( ex );
            }
        }


        /// <summary>
        /// Returns defaultValue when the cell is null or prints as empty text; otherwise
        /// Convert.ChangeType converts it, so ParseSafe&lt;int&gt;("12", 0) gives 12 and
        /// ParseSafe&lt;int&gt;("", 5) gives 5. A value that cannot convert, such as "abc" to int,
        /// throws instead of returning the default.
        /// </summary>
        private static T ParseSafe<T>( object cellValue, T defaultValue )
        {
            var result = defaultValue;

            if ( ( cellValue != null ) && ( !string.IsNullOrEmpty( cellValue.ToString() ) ) )
                result = (T)Convert.ChangeType( cellValue, typeof( T ) );

            return result;
        }

        /// <summary>
        /// Reads rows in pairs: the first row names the SKUs and carries normal power, and the next
        /// row carries maximum power for those same SKUs. The second row's own SKU cell is never
        /// read, so one stray row shifts the pairing of every later row.
        /// </summary>
        private static void ReadHeatAndPower( XLWorkbook workbook, DataModel model )
        {
            try
            {
                model.PowerMetrics.Clear();

                using ( var reader = XmlTableReader.Create( workbook, SheetNames.HEAT_POWER ) )
                {
                    while ( reader.Read() )
                    {
                        // One cell may list several SKUs separated by commas: A,B gives two
                        // entries holding identical figures. Spaces are not trimmed, so A, B gives
                        // the key " B".
                        var modelSKUs = reader.GetString( "SKU" );

                        var SKUsSeparator = new char[] { ',' };
                        var modelItems = new List<ModelPowerMetric>();
                        var allModelSKUs = modelSKUs.Split( SKUsSeparator, StringSplitOptions.RemoveEmptyEntries );

                        if ( ( allModelSKUs != null ) && ( allModelSKUs.Length > 0 ) )
                        {
                            foreach ( var individualSKU in allModelSKUs )
                            {
                                // The first pair naming a SKU wins: a SKU already in PowerMetrics
                                // gets no new entry and receives no figures from this pair.
                                if ( !model.PowerMetrics.ContainsKey( individualSKU ) )
                                {
                                    var newModelItem = new ModelPowerMetric();

                                    newModelItem.SKU = individualSKU;

                                    model.PowerMetrics.Add( newModelItem.SKU, newModelItem );
                                    modelItems.Add( newModelItem );
                                }
                            }
                        }

                        // Each new SKU gets one HeatPowerMetric per voltage standard, built from
                        // that voltage's A, W, VA and BTU columns.
                        foreach ( var modelItem in modelItems )
                        {
                            var metric208 = new HeatPowerMetric( PowerStandards.V208, reader.GetDouble( "208_A", 0.0 ), reader.GetDouble( "208_W", 0.0 ), reader.GetDouble( "208_VA", 0.0 ), reader.GetDouble( "208_BTU", 0.0 ) );
                            modelItem.NormalPower.Add( PowerStandards.V208, metric208 );

                            var metric220 = new HeatPowerMetric( PowerStandards.V220, reader.GetDouble( "220_A", 0.0 ), reader.GetDouble( "220_W", 0.0 ), reader.GetDouble( "220_VA", 0.0 ), reader.GetDouble( "220_BTU", 0.0 ) );
                            modelItem.NormalPower.Add( PowerStandards.V220, metric220 );

                            var metric240 = new HeatPowerMetric( PowerStandards.V240, reader.GetDouble( "240_A", 0.0 ), reader.GetDouble( "240_W", 0.0 ), reader.GetDouble( "240_VA", 0.0 ), reader.GetDouble( "240_BTU", 0.0 ) );
                            modelItem.NormalPower.Add( PowerStandards.V240, metric240 );
                        }

                        // Moves to the pair's second row; if the sheet ends here, the loop stops
                        // and these SKUs keep only normal power. After the maximum-power row, the
                        // Read in the while condition starts the next pair.
                        if ( !reader.Read() )
                            break;

                        foreach ( var modelItem in modelItems )
                        {
                            var metric208 = new HeatPowerMetric( PowerStandards.V208, reader.GetDouble( "208_A", 0.0 ), reader.GetDouble( "208_W", 0.0 ), reader.GetDouble( "208_VA", 0.0 ), reader.GetDouble( "208_BTU", 0.0 ) );
                            modelItem.MaxPower.Add( PowerStandards.V208, metric208 );

                            var metric220 = new HeatPowerMetric( PowerStandards.V220, reader.GetDouble( "220_A", 0.0 ), reader.GetDouble( "220_W", 0.0 ), reader.GetDouble( "220_VA", 0.0 ), reader.GetDouble( "220_BTU", 0.0 ) );
                            modelItem.MaxPower.Add( PowerStandards.V220, metric220 );

                            var metric240 = new HeatPowerMetric( PowerStandards.V240, reader.GetDouble( "240_A", 0.0 ), reader.GetDouble( "240_W", 0.0 ), reader.GetDouble( "240_VA", 0.0 ), reader.GetDouble( "240_BTU", 0.0 ) );
                            modelItem.MaxPower.Add( PowerStandards.V240, metric240 );
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                OnException( ex );
            }
        }

        /// <summary>
        /// One PerformanceMetric per row, holding a throughput figure for each of eleven
        /// emulations, each read from its own column with 0.0 as the fallback, so a row that reads
        /// without error adds all eleven keys.
        /// </summary>
        private static void ReadPerformanceMatrix( XLWorkbook workbook, DataModel model )
        {
            try
            {
                model.PerformanceMetrics.Clear();

                using ( var reader = XmlTableReader.Create( workbook, SheetNames.THROUGHPUT ) )
                {
                    while ( reader.Read() )
                    {
                        var resultItem = new PerformanceMetric();

                        resultItem.ModelSKU = reader.GetString( "ModelSKU" );
                        resultItem.ShelfCount = reader.GetInt32( "Shelves", 0 );
                        resultItem.ReferenceStreams = reader.GetInt32( "RefStreams", 0 );
                        resultItem.MaxStreams = reader.GetInt32( "MaxStreams", 0 );
                        resultItem.HousekeepingRate = reader.GetDouble( "HousekeepingRate", 0.0 );
                        resultItem.ThroughputMetrics.Add( TargetEmulation.NAS_NFS, reader.GetDouble( "NFS_Throughput", 0.0 ) );
                        resultItem.ThroughputMetrics.Add( TargetEmulation.NAS_CIFS, reader.GetDouble( "CIFS_Throughput", 0.0 ) );
                        resultItem.ThroughputMetrics.Add( TargetEmulation.VTL, reader.GetDouble( "VTL_Throughput", 0.0 ) );
                        resultItem.ThroughputMetrics.Add( TargetEmulation.CatalystHighBand, reader.GetDouble( "CatalystHBW_Throughput", 0.0 ) );
                        resultItem.ThroughputMetrics.Add( TargetEmulation.CatalystLowBand, reader.GetDouble( "CatalystLBW_Throughput", 0.0 ) );
                        resultItem.ThroughputMetrics.Add( TargetEmulation.StoreOnceSystem, reader.GetDouble( "StoreOnceSystem_Throughput", 0.0 ) );
                        resultItem.ThroughputMetrics.Add( TargetEmulation.B24ELRBucket, reader.GetDouble( "B24ELRBucket_Throughput", 0.0 ) );
                        resultItem.ThroughputMetrics.Add( TargetEmulation.B24Tape, reader.GetDouble( "B24Tape_Throughput", 0.0 ) );
                        resultItem.ThroughputMetrics.Add( TargetEmulation.B10Bucket, reader.GetDouble( "B10Bucket_Throughput", 0.0 ) );
                        resultItem.ThroughputMetrics.Add( TargetEmulation.B10Tape, reader.GetDouble( "B10Tape_Throughput", 0.0 ) );
                        resultItem.ThroughputMetrics.Add( TargetEmulation.B24Bucket, reader.GetDouble( "B24Bucket_Throughput", 0.0 ) );

                        model.PerformanceMetrics.Add( resultItem );
                    }
                }
            }
            catch ( Exception ex )
            {
                OnException( ex );
            }
        }


        /// <summary>
        /// Splits on commas and drops empty pieces, returning an empty set for null or empty text.
        /// The set removes exact duplicates but neither trims nor ignores case: A,,B,A gives {A, B}
        /// and A, b gives {A, " b"}.
        /// </summary>
        private static HashSet<string> ParseSKUList( string optionsText )
        {
            var result = new HashSet<string>();
            var separators = new char[] { ',' };

            if ( !string.IsNullOrEmpty( optionsText ) )
            {
                var allParents = optionsText.Split( separators, StringSplitOptions.RemoveEmptyEntries );
                if ( ( allParents != null ) && ( allParents.Length > 0 ) )
                {
                    foreach ( var item in allParents )
                        result.Add( item );
                }
            }

            return result;
        }
    }
}

namespace VallaNo.StoreOnce.IO.NinjaProtected
{
    /// <summary>
    /// Defines the <see cref="JobOutput" />
    /// </summary>
    public class JobOutput
    {
        /// <summary>
        /// Gets or sets the Comment
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the OutputType
        /// </summary>
        public string OutputType { get; set; }

        /// <summary>
        /// Gets or sets the FullSize
        /// </summary>
        public double FullSize { get; set; }

        /// <summary>
        /// Gets or sets the IncrementalSize
        /// </summary>
        public double IncrementalSize { get; set; }

        /// <summary>
        /// Gets or sets the NewDataSize
        /// </summary>
        public double NewDataSize { get; set; }

        /// <summary>
        /// Gets or sets the PartialSize
        /// </summary>
        public double PartialSize { get; set; }

        /// <summary>
        /// Gets or sets the MetaDataSize
        /// </summary>
        public double MetaDataSize { get; set; }

        /// <summary>
        /// Gets or sets the Incoming
        /// </summary>
        public double Incoming { get; set; }

        /// <summary>
        /// Gets or sets the TotalArrived
        /// </summary>
        public double TotalArrived { get; set; }

        /// <summary>
        /// Gets or sets the TotalStoreSize
        /// </summary>
        public double TotalStoreSize { get; set; }

        /// <summary>
        /// Gets or sets the DedupeRatio
        /// </summary>
        public double DedupeRatio { get; set; }
    }
}

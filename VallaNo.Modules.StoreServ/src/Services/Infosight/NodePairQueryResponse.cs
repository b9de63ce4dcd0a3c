/*
 * Maps a node pair query result for Newtonsoft.Json. Each member carries cage, capacity and disk
 * summaries. CageCapacity and DisksTotal serve both the node-pair level and each cage inside
 * CagesCollection, so changing either alters both levels. The disk summary comes in two shapes:
 * DisksCollection per cage, which adds slot counts, and FluffyDisks per node pair, which does not.
 * Both share DiskModel. The byType fields are typed object, so they arrive as untyped JSON tokens
 * that callers must inspect themselves.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNo.Services.Infosight
{
    public partial class NodePairQueryResponse
    {
        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("tookMillis")]
        public long TookMillis { get; set; }

        [JsonProperty("total")]
        public long Total { get; set; }

        [JsonProperty("count")]
        public long Count { get; set; }

        /// <summary>
        /// Unlike the disk response, this envelope has no next-page URI, so a page link in the JSON
        /// would be dropped.
        /// </summary>
        [JsonProperty("members")]
        public List<NodePairMember> Members { get; set; }
    }

    public partial class NodePairMember: IMember
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("serialNumberInserv")]
        public string SerialNumberInserv { get; set; }

        [JsonProperty("nodePair")]
        public string NodePair { get; set; }

        [JsonProperty("cages")]
        public CagesCollection Cages { get; set; }

        [JsonProperty("capacity")]
        public CageCapacity Capacity { get; set; }

        /// <summary>
        /// Uses FluffyDisks, not DisksCollection, so diskCountMax and diskSlotsEmpty at this level
        /// are not bound.
        /// </summary>
        [JsonProperty("disks")]
        public FluffyDisks Disks { get; set; }
    }

    public partial class CagesCollection
    {
        [JsonProperty("cageCount")]
        public long CageCount { get; set; }

        [JsonProperty("members")]
        public List<CagesMember> Members { get; set; }
    }

    public partial class CagesMember
    {
        [JsonProperty("cageId")]
        public long CageId { get; set; }

        [JsonProperty("capacity")]
        public CageCapacity Capacity { get; set; }

        [JsonProperty("formFactor")]
        public string FormFactor { get; set; }

        [JsonProperty("cageType")]
        public string CageType { get; set; }

        [JsonProperty("disks")]
        public DisksCollection Disks { get; set; }

        [JsonProperty("magazines")]
        public Magazines Magazines { get; set; }
    }

    public partial class CageCapacity
    {
        [JsonProperty("total")]
        public CapacityTotal Total { get; set; }

        /// <summary>
        /// Declared as object because its shape is not fixed here; Newtonsoft fills it with a
        /// JObject or other JToken.
        /// </summary>
        [JsonProperty("byType")]
        public object ByType { get; set; }

        [JsonProperty("arrayType")]
        public string ArrayType { get; set; }
    }

    public partial class CapacityTotal
    {
        [JsonProperty("sizeTiB")]
        public double SizeTiB { get; set; }

        [JsonProperty("freeTiB")]
        public double FreeTiB { get; set; }

        [JsonProperty("freePct")]
        public double FreePct { get; set; }
    }

    public partial class DisksCollection
    {
        [JsonProperty("total")]
        public DisksTotal Total { get; set; }

        [JsonProperty("byType")]
        public object ByType { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("sortState")]
        public string SortState { get; set; }

        /// <summary>
        /// Nullable with NullValueHandling.Ignore: a null or missing value leaves null, telling
        /// "not reported" apart from zero, and null is omitted when serializing.
        /// </summary>
        [JsonProperty("diskCountMax", NullValueHandling = NullValueHandling.Ignore)]
        public long? DiskCountMax { get; set; }

        [JsonProperty("diskSlotsEmpty", NullValueHandling = NullValueHandling.Ignore)]
        public long? DiskSlotsEmpty { get; set; }

        /// <summary>
        /// Each entry sums one disk model within the cage: Count disks of SizeTiB each give
        /// TotalSizeTiB, e.g. 4 of 1.92 gives 7.68 if the source is consistent.
        /// </summary>
        [JsonProperty("diskModels")]
        public List<DiskModel> DiskModels { get; set; }
    }

    public partial class DiskModel
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("totalSizeTiB")]
        public double TotalSizeTiB { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("sizeTiB")]
        public double SizeTiB { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public partial class DisksTotal
    {
        [JsonProperty("diskCount")]
        public long DiskCount { get; set; }

        /// <summary>
        /// Separate from DiskCount, so the difference between the two is the number of disks not
        /// counted as normal.
        /// </summary>
        [JsonProperty("diskCountNormal")]
        public long DiskCountNormal { get; set; }
    }

    public partial class Magazines
    {
        [JsonProperty("magazineCount")]
        public long MagazineCount { get; set; }

        /// <summary>
        /// Items are untyped JSON tokens; only MagazineCount is read as a number.
        /// </summary>
        [JsonProperty("members")]
        public List<object> Members { get; set; }
    }

    public partial class FluffyDisks
    {
        [JsonProperty("total")]
        public DisksTotal Total { get; set; }

        [JsonProperty("byType")]
        public object ByType { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("sortState")]
        public string SortState { get; set; }

        [JsonProperty("diskModels")]
        public List<DiskModel> DiskModels { get; set; }
    }
}

/*
 * Maps a paged disk query result for Newtonsoft.Json. The response envelope carries timing, total,
 * count, a next-page URI and a list of disk members. Each member nests an inventory, a location
 * and an environment object. JsonProperty strings bind the camel-case JSON keys to the Pascal-case
 * properties, so a property can be renamed safely but the attribute text must match the wire name
 * exactly. The numeric and DateTimeOffset fields are non-nullable: a missing key leaves zero or
 * the default date, while an explicit JSON null fails deserialization.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNo.Services.Infosight
{
    public partial class DiskQueryResponse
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
        /// The paging link is kept only as a string; nothing in these types follows it.
        /// </summary>
        [JsonProperty("nextPageUri")]
        public string NextPageUri { get; set; }

        /// <summary>
        /// Stays null if the key is absent, so callers should check before iterating.
        /// </summary>
        [JsonProperty("members")]
        public List<DiskMember> Members { get; set; }
    }

    public partial class DiskMember
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("serialNumberInserv")]
        public string SerialNumberInserv { get; set; }

        [JsonProperty("pdId")]
        public long PdId { get; set; }

        [JsonProperty("freePct")]
        public double FreePct { get; set; }

        [JsonProperty("freeTiB")]
        public double FreeTiB { get; set; }

        [JsonProperty("sortState")]
        public string SortState { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("detailedState")]
        public string DetailedState { get; set; }

        [JsonProperty("sedState")]
        public string SedState { get; set; }

        [JsonProperty("inventory")]
        public DiskInventory Inventory { get; set; }

        [JsonProperty("location")]
        public DiskLocation Location { get; set; }

        [JsonProperty("environment")]
        public DiskEnvironment Environment { get; set; }

        /// <summary>
        /// Parsed from the JSON date text with its offset kept, not converted to local time.
        /// </summary>
        [JsonProperty("updated")]
        public DateTimeOffset Updated { get; set; }

        /// <summary>
        /// The leading underscore in the JSON key is why an explicit name is needed here; default
        /// name matching would not bind it.
        /// </summary>
        [JsonProperty("_score")]
        public long Score { get; set; }
    }

    public partial class DiskEnvironment
    {
        [JsonProperty("readCorrErr")]
        public long ReadCorrErr { get; set; }

        [JsonProperty("readUnCorrErr")]
        public long ReadUnCorrErr { get; set; }

        [JsonProperty("writeCorrErr")]
        public long WriteCorrErr { get; set; }

        [JsonProperty("writeUnCorrErr")]
        public long WriteUnCorrErr { get; set; }

        [JsonProperty("tC")]
        public long TC { get; set; }

        [JsonProperty("lifeLeftPct")]
        public long LifeLeftPct { get; set; }
    }

    public partial class DiskInventory
    {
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

        [JsonProperty("formFactor")]
        public string FormFactor { get; set; }

        [JsonProperty("rpmK")]
        public long RpmK { get; set; }

        [JsonProperty("protocol")]
        public string Protocol { get; set; }

        [JsonProperty("mediaType")]
        public string MediaType { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("wwn")]
        public string Wwn { get; set; }

        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Same DateTimeOffset handling as Updated: absent means DateTimeOffset.MinValue.
        /// </summary>
        [JsonProperty("admissionTime")]
        public DateTimeOffset AdmissionTime { get; set; }
    }

    public partial class DiskLocation
    {
        [JsonProperty("nodePair")]
        public string NodePair { get; set; }

        /// <summary>
        /// The location numbers are int, unlike the long counters elsewhere, so a JSON number
        /// beyond int range makes deserialization throw instead of truncating.
        /// </summary>
        [JsonProperty("cage")]
        public int Cage { get; set; }

        [JsonProperty("diskPosition")]
        public int DiskPosition { get; set; }

        [JsonProperty("magazinePosition")]
        public int MagazinePosition { get; set; }

        [JsonProperty("portA")]
        public string PortA { get; set; }

        [JsonProperty("portB")]
        public string PortB { get; set; }
    }
}

/*
 * Plain classes for a phone-home status payload whose lowercase property names equal the JSON
 * keys, so no JsonProperty attributes are needed. Location turns its parts into one display
 * string. Severity groups a total count per level with six breakdown objects. The breakdown
 * objects have the same six counters but are distinct types, so they cannot be passed for one
 * another.
 */
using System;
using Newtonsoft.Json;

namespace VallaNo.Services.Infosight
{
    public class Location
    {
        public string city { get; set; }
        public string country { get; set; }
        public string state { get; set; }
        public string region { get; set; }

        /// <summary>
        /// Builds the text in city, state, country, region order. Example: city "lyon", state
        /// "ara", country "FR", region "EU" gives "LYON, ARA (FR) - EU".
        /// </summary>
        public override string ToString()
        {
            string s ="";
            if (!string.IsNullOrEmpty(city))
            {
                // The comma is added with the city, so with no state the text reads "LYON, (FR)"
                // once later spaces are joined.
                s += city.ToUpper() + ",";
            }
            if (!string.IsNullOrEmpty(state))
            {
                s += " " + state.ToUpper();
            }
            if (!string.IsNullOrEmpty(country))
            {
                // Country is kept in its original case, unlike city and state.
                s += " (" + country + ")";

            }
            // The region is always appended, even when null or empty; with every field empty the
            // result trims to just "-".
            s = s + " - "+ region;
            // Trim drops the leading space left when city is empty but state or country is set.
            return s.Trim();
        }
    }

    public class Sp
    {
        public string spId { get; set; }
}

    /// <summary>
    /// One counter per severity level; the matching ByType classes split each level by status.
    /// </summary>
    public class Total
    {
        public int fatalCount { get; set; }
        public int criticalCount { get; set; }
        public int majorCount { get; set; }
        public int degradedCount { get; set; }
        public int minorCount { get; set; }
        public int informationalCount { get; set; }
    }

    public class FatalByType
    {
        public int newCount { get; set; }
        public int newCountFresh { get; set; }
        public int newCountStale { get; set; }
        public int acknowledgedCount { get; set; }
        public int resolvedCount { get; set; }
        public int fixedCount { get; set; }
    }

    public class CriticalByType
    {
        public int newCount { get; set; }
        public int newCountFresh { get; set; }
        public int newCountStale { get; set; }
        public int acknowledgedCount { get; set; }
        public int resolvedCount { get; set; }
        public int fixedCount { get; set; }
    }

    public class MajorByType
    {
        public int newCount { get; set; }
        public int newCountFresh { get; set; }
        public int newCountStale { get; set; }
        public int acknowledgedCount { get; set; }
        public int resolvedCount { get; set; }
        public int fixedCount { get; set; }
    }

    public class DegradedByType
    {
        public int newCount { get; set; }
        public int newCountFresh { get; set; }
        public int newCountStale { get; set; }
        public int acknowledgedCount { get; set; }
        public int resolvedCount { get; set; }
        public int fixedCount { get; set; }
    }

    public class MinorByType
    {
        public int newCount { get; set; }
        public int newCountFresh { get; set; }
        public int newCountStale { get; set; }
        public int acknowledgedCount { get; set; }
        public int resolvedCount { get; set; }
        public int fixedCount { get; set; }
    }

    public class InformationalByType
    {
        public int newCount { get; set; }
        public int newCountFresh { get; set; }
        public int newCountStale { get; set; }
        public int acknowledgedCount { get; set; }
        public int resolvedCount { get; set; }
        public int fixedCount { get; set; }
    }

    /// <summary>
    /// Any member stays null when its key is missing from the JSON, so readers should check before
    /// drilling into counts.
    /// </summary>
    public class Severity
    {
        public Total total { get; set; }
        public FatalByType fatalByType { get; set; }
        public CriticalByType criticalByType { get; set; }
        public MajorByType majorByType { get; set; }
        public DegradedByType degradedByType { get; set; }
        public MinorByType minorByType { get; set; }
        public InformationalByType informationalByType { get; set; }
    }
}

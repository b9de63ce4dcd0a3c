/*
 * Marker strings, each wrapped in double angle brackets, naming the sections of an export such as
 * configuration, capacity, performance, BOM, data reduction and requirements.
 */
namespace VallaNo.Modules.Nimble.Models
{
    public class ExportConstants
    {
        public const string CONFIGURATION_SUMMARY = "<<CONFIGURATION_SUMMARY>>";
        public const string CAPACITY_SUMMARY = "<<CAPACITY_SUMMARY>>";
        public const string PERFORMANCE = "<<PERFORMANCE>>";
        public const string BOM = "<<BOM>>";
        public const string DATA_REDUCTION = "<<DATA_REDUCTION>>";
        public const string DATA_REDUCTION_APPS = "<<DATA_REDUCTION_APPS>>";
        public const string CONFIGURATION = "<<CONFIGURATION>>";
        public const string REQUIREMENTS = "<<REQUIREMENTS>>";
    }
}

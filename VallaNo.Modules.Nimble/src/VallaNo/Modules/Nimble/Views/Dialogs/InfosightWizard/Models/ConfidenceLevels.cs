using System.ComponentModel.DataAnnotations;
using System.Reactive;

namespace VallaNo.Modules.Nimble.Views.Dialogs.InfosightWizard.Models
{
    /// <summary>
    /// Each underlying value is a confidence percentage.
    /// </summary>
    public enum ConfidenceLevels
    {
        /// <summary>
        /// Economical is a 30% confidence level.
        /// </summary>
        Economical = 30,

        // Recommended 50% confidence
        Recommended = 50,

        // High confident 80% confidence
        Confident = 80
    }

    /// <summary>
    /// Values are ordered so that a smaller number means lower latency; Negligible is the smallest.
    /// </summary>
    public enum CacheLatencies
    {
        // Moderate Latency
        Moderate = 5,

        // Low Latency
        Low = 2,

        // Ultra Low Latency
        Negligible = 1
    }
}

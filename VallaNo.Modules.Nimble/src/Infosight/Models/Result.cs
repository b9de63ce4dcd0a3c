/*
 * Plain data classes for Infosight results: a cache value for each model and variable, the
 * capacity each application and category needs, and a controller entry. None of them raises change
 * notifications.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Dynamic;

namespace Infosight.Models
{
    public class Cache
    {
        public string model { get; set; }
        public string variable { get; set; }
        public double value { get; set; }
    }
    public class CapacityRequirement
    {
        public string App { get; set; }
        public string Category { get; set; }
        public double Needs_TB { get; set; }
    }

    public class Controller
    {
        public string model { get; set; }
        public string product_family { get; set; }
        public double cpu { get; set; }
        public long cpu_over100 { get; set; }
        public long number { get; set; }
        public string model_disp { get; set; }
        public long cpu_disp { get; set; }
        public string rec { get; set; }

        /// <summary>
        /// Returning model_disp, or an empty string when it is null, makes a bound list show the
        /// display name rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return model_disp ?? string.Empty;
        }
    }
}

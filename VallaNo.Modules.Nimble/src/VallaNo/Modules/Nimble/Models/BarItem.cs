/*
 * A numeric value paired with tooltip text.
 */
namespace VallaNo.Modules.Nimble.Models
{
    public class BarItem
    {
        public double Value { get; set; }
        public string ToolTip { get; set; }
    }
}

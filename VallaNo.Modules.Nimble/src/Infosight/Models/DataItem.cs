/*
 * Plain holder for a titled value in a category, with a display brush and info text; it raises no
 * change notifications.
 */
using System.Windows.Media;

namespace Infosight.Models
{
    public class DataItem
    {
        public string Category { get; set; }
        public string Title { get; set; }
        public Brush Color { get; set; }
        public double Value { get; set; }
        public string Info { get; set; }
    }
}

using System.Collections.Generic;
using Infosight.Models;

namespace VallaNo.Modules.Nimble.ViewModels
{
    /// <summary>
    /// One named series of chart points.
    /// </summary>
    public class SeriesViewModel
    {
        public string Title { get; set; }
        public IEnumerable<DataItem> Items { get; set; }
    }
}

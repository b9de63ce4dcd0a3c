/*
 * Holds a chart's title, group label and the series it displays.
 */
using System.Collections.Generic;
using Prism.Mvvm;

namespace VallaNo.Modules.Nimble.ViewModels
{
  public class ChartViewModel
  {
    public string Title { get; set; }
    public string Group { get; set; }

    public IEnumerable<SeriesViewModel> Items { get; set; }
  }
}

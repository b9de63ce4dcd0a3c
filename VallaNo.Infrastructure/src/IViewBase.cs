/*
 * Declares a settable view model and lists of ribbon tabs and backstage items. The list properties
 * have no setters, so callers fill the returned lists rather than replace them.
 */
using VallaNo.Windows.Data;
using System.Collections.Generic;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace VallaNo.Infrastructure
{
    public interface IViewBase
    {
        IViewModel ViewModel { get; set; }

        IList<object> RibbonTabs { get; }

        IList<object> BackstageItems { get; }
    }
}

/*
 * Describes a ribbon tab: its view model, selection state, tab index, and the header, name, brush
 * color and active flag of its contextual group.
 */
using VallaNo.Windows.Data;
using System.Windows.Media;

namespace VallaNo.Infrastructure
{
    public interface IRibbonTabItem
    {
        IViewModel ViewModel { get; set; }
        bool IsSelected { get; set; }
        string ContextualGroupHeader { get; set; }
        string ContextualGroupName { get; set; }
        bool SelectFirstTabOnActivation { get; set; }
        Brush ContextualGroupColor { get; set; }
        bool ContextualGroupIsActive { get; set; }
        int TabIndex { get; set; }
    }
}

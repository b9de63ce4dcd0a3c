using System.Windows;

namespace VallaNo.Windows.Behaviors
{
    /// <summary>
    /// Provides information about the content drag operation. Hosting control 
    /// can use this value to change the visual state to be more consistent with
    /// what part is actually being dragged.
    /// </summary>
    public interface IContentAdapter
    {
        /// <summary>
        /// Returns what is actually being dragged from the source element.
        /// </summary>
        object GetContent(FrameworkElement source);
    }
}

using System.Windows;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Provides rule feedback on behalf of an IPropertyDataTemplateSelector.
    /// </summary>
    public interface IPropertyDataTemplateRule
    {
        /// <summary>
        /// Answers whether this rule matches the given item within its container.
        /// </summary>
        bool Matches(object item, DependencyObject container);
    }

}

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Provides a way to choose a <see cref="DataTemplate"/> based on conditions of a property.
    /// </summary>
    [ContentProperty("Rules")]
    public class PropertyDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the default template of the selector.
        /// </summary>
        public DataTemplate DefaultTemplate { get; set; }
        public System.Type ItemType { get; set; }
        public List<PropertyDataTemplateRule> Rules { get; set; } = new List<PropertyDataTemplateRule>();

        /// <summary>
        /// Tests the object against the property rule instance.
        /// </summary>
        /// <param name="item">Instance.</param>
        /// <param name="container">Container.</param>
        /// <returns>The data template.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // An item of another exact type, derived types included, gets null rather than the
            // default template; a null item passes this check.
            if ((null != ItemType) && (null != item) && item.GetType() != ItemType)
            {
                return null;
            }

            // Rules are tried in order and the first match wins, so more specific rules must come
            // first.
            if (Rules.Count > 0)
            {
                foreach (PropertyDataTemplateRule rule in Rules)
                {
                    if (rule.Matches(item, container))
                    {
                        return rule.Template;
                    }
                }
            }

            return DefaultTemplate;
        }
    }
}

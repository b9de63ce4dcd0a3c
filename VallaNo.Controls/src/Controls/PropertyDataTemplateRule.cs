/*
 * Pairs a DataTemplate with a list of conditions. It reports a match when the item's exact runtime
 * type equals ItemType, if one is set, and every condition matches. With no conditions, any item
 * of the right type matches.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace VallaNo.Windows.Controls
{
    [ContentProperty("Conditions")]
    public class PropertyDataTemplateRule : IPropertyDataTemplateRule
    {
        public List<PropertyDataTemplateCondition> Conditions { get; set; } = new List<PropertyDataTemplateCondition>();

        /// <summary>
        /// Gets or sets the data template of the rule.
        /// </summary>
        public DataTemplate Template { get; set; }
        public System.Type ItemType { get; set; }

        /// <summary>
        /// Checks that the instance matches all conditions.
        /// </summary>
        /// <param name="item">Instance.</param>
        /// <param name="container">Container.</param>
        public virtual bool Matches(object item, DependencyObject container)
        {
            // This is exact type equality, so an item of a class derived from ItemType is
            // rejected. A null item skips this check, but any condition then returns false.
            if ((null != ItemType) && (null != item) && item.GetType() != ItemType)
            {
                return false;
            }

            if (Conditions.Count > 0)
            {
                foreach (PropertyDataTemplateCondition condition in Conditions)
                {
                    if (!condition.Matches(item, container))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}

/*
 * Tests one public instance property or field of an item, looked up by name through reflection,
 * against Value with the chosen Operator. A property is tried first, and a field only when no
 * property has that name. Matches returns false when the item, MemberName or Value is missing,
 * when the member is not found, or when its value is null, whatever the operator.
 */
using System.Reflection;
using System.Windows;

namespace VallaNo.Windows.Controls
{
    public class PropertyDataTemplateCondition : IPropertyDataTemplateRule
    {
        public PropertyDataTemplateCondition()
        { }

        public PropertyDataTemplateCondition(string memberName, PropertyConditionOperators op, object value)
        {
            MemberName = memberName;
            Operator = op;
            Value = value;
        }

        public string MemberName { get; set; }
        public object Value { get; set; }
        public PropertyConditionOperators Operator { get; set; }

        public bool Matches(object item, DependencyObject container)
        {
            bool result = false;

            if (item is not null && !string.IsNullOrEmpty(MemberName) && Value is not null)
            {
                object actualValue = null;

                System.Type type = item.GetType();
                PropertyInfo property = type.GetProperty(MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);

                if (property is not null)
                {
                    actualValue = property.GetValue(item);
                }
                else
                {
                    FieldInfo field = type.GetField(MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField);

                    if (field is not null)
                    {
                        actualValue = field.GetValue(item);
                    }
                }

                if (actualValue is not null)
                {
                    // An operator value with no case here leaves result false.
                    switch (Operator)
                    {
                        case PropertyConditionOperators.EqualTo:
                            // Equals compares type as well as value: an int property 5 does not
                            // equal a Value of the string "5", which is what a XAML attribute
                            // would supply.
                            result = actualValue.Equals(Value);
                            break;
                        case PropertyConditionOperators.NotEqualTo:
                            // A null or missing member has already yielded false above, so
                            // NotEqualTo never matches it.
                            result = !actualValue.Equals(Value);
                            break;
                        case PropertyConditionOperators.Contains:
                            // The text operators compare ToString results and are case-sensitive.
                            result = actualValue.ToString().Contains(Value.ToString());
                            break;
                        case PropertyConditionOperators.StartsWith:
                            result = actualValue.ToString().StartsWith(Value.ToString());
                            break;
                        case PropertyConditionOperators.EndsWith:
                            result = actualValue.ToString().EndsWith(Value.ToString());
                            break;
                    }
                }
            }

            return result;
        }
    }
}

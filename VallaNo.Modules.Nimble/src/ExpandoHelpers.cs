using System.Collections.Generic;
using System.Dynamic;

/// <summary>
/// Adds or overwrites a named member on an ExpandoObject, so a repeated name replaces the old value
/// and never throws.
/// </summary>
public static class ExpandoHelpers
{
    public static void AddProperty(ExpandoObject expando, string propertyName, object propertyValue)
    {
        // ExpandoObject supports IDictionary so we can extend it like this
        var expandoDict = expando as IDictionary<string, object>;
        if (expandoDict.ContainsKey(propertyName))
            expandoDict[propertyName] = propertyValue;
        else
            expandoDict.Add(propertyName, propertyValue);
    }
}

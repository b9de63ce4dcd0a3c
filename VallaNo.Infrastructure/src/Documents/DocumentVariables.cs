/*
 * Holds named values in a dictionary: Set adds a name or overwrites its value, and Remove does
 * nothing for a name that is not present.
 */
using System.Collections.Generic;

namespace VallaNo.Infrastructure.Documents
{
    public class DocumentVariables
    {
        private Dictionary<string, object> values = new Dictionary<string, object>();

        public DocumentVariables()
        { }


        public void Set(string name, object value)
        {
            if (values.ContainsKey(name))
            {
                values[name] = value;
            }
            else
            {
                values.Add(name, value);
            }
        }

        public void Remove(string name)
        {
            if (values.ContainsKey(name))
            {
                values.Remove(name);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections;
using VallaNo.Text;

namespace VallaNo.IO {
	// ******************************************************************
    /**
     * 
     * @Version 1.0
     * @Product .NET
     * @Category io
     * @Summary Provides methods for serializing to Comma Separated Values text
     *          format from objects.
     */
	public class CsvSerializer {

        // ------------------------------------------------------------------
        /// <summary>
        /// Serializes the specified instance object to comma separated values
        /// text.  If a collection is passed, the header is written using the
        /// property names of the instance type.
        /// </summary>
        /// <typeparam name="T">The type of object.</typeparam>
        /// <param name="instance">The object to serialize.</param>
        /// <param name="includeNames">If <code>true</code> then the output will
        /// include the property names on the first line.  This method
        /// looks at the object type to generate the property names.</param>
        /// <returns>Returns a serialized string in CSV format.</returns>
        public static string Serialize<T>(T instance, bool includeNames)
            where T : class {

            if (includeNames) {
                // walk the type members to build property names
                List<string> names = new List<string>();
				// Header names come from the element type when T is a list, otherwise from T itself.
				// String properties are left out because string is not a value type.
				foreach (PropertyInfo p in 
                            GetItemType(typeof(T)).GetProperties(
                                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty)) {
                                        
					// only include value types (no array or complex support)
                    if (p.PropertyType.IsValueType) {
                        names.Add(p.Name);
                    }
                }
                return Serialize<T>(instance, names.ToArray());
            }
            // With null, the next overload writes no header but still picks the value-type
            // properties of T (or its element type) for the rows.
            return Serialize<T>(instance, null);
        } // method : Serialize<T>(instance, includeNames)

        // ------------------------------------------------------------------
        /// <summary>
        /// Serializes the specified instance object to comma separated values
        /// text.
        /// </summary>
        /// <typeparam name="T">The type of object.</typeparam>
        /// <param name="instance">The object to serialize.</param>
        /// <returns>Returns a serialized string in CSV format.</returns>
        /// <remarks>
        /// This method will look at the object type to generate the property names.
        /// </remarks>
        public static string Serialize<T>(T instance)
            where T : class {
            return Serialize<T>(instance, true);
        } // method : Serialize<T>(instance)

        // ------------------------------------------------------------------
        /// <summary>
        /// Serializes the specified instance object to comma separated values
        /// text.
        /// </summary>
        /// <typeparam name="T">The type of object.</typeparam>
        /// <param name="instance">The object to serialize.</param>
        /// <param name="propertyNames">The names of each property to write 
        /// which are also extracted from the instance.  If omitted, then
        /// the object type is checked to see which property names should
        /// be used and no header line is written.
        /// </param>
        /// <returns>Returns a serialized string in CSV format.</returns>
        /// <remarks>
        /// This method will use the specified properties to extract values and
        /// serialize them into CVS text.
        /// </remarks>
        public static string Serialize<T>(T instance, 
                            string[] propertyNames)
                                where T : class {

            // create builder to generate target text
            CsvBuilder builder = new CsvBuilder();
            
            // Are property names supplied?
			if (propertyNames != null && propertyNames.Length > 0) {
                // yes - write names
				for (int i = 0; i < propertyNames.Length; i++) {
                    // A header line is written only when names are supplied.
                    builder.AppendElement(propertyNames[i]);
                }
                builder.EndLine();
            } else {
                // no property names supplied, use the property names of the type
                propertyNames = GetPropertyNames(GetItemType(typeof(T)));
            }

            // Is the specified instance a collection?
            if (instance is IList) {
                // yes - walk collection and write serialized csv text
                IList collection = instance as IList;
                // Arrays and List<T> both implement IList, so each element becomes one row in
                // index order. Any other enumerable is written as a single item.
                for (int i = 0; i < collection.Count; i++) {
                    object item = collection[i];
                    WriteItem(builder, item, propertyNames);
                }
            } else {
                // no - write element
                WriteItem(builder, instance, propertyNames);
            }
            // write ...
            return builder.ToString();
        } // method : Serialize<T>(instance, propertyNames)

        /// <summary>
        /// Writes one row per item. Nothing is written for a null item or an empty name list, so no
        /// blank line appears.
        /// </summary>
        private static void WriteItem(CsvBuilder builder, object item, string[] propertyNames) {

            // are there properties to check for values?
            if (propertyNames != null && propertyNames.Length > 0) {

                if (builder != null && item != null) {
                    Type type = item.GetType();

                    // yes - check for value for each named property
                    for (int i = 0; i < propertyNames.Length; i++) {

                        // verify the named property exists in the object instance
                        PropertyInfo prop = type.GetProperty(propertyNames[i]);
                        // A name the item lacks is skipped, and later values shift left in that
                        // row. Lookup uses the runtime type, so properties of a derived type are
                        // found.
                        if (prop != null) {
                            object val = prop.GetValue(item);
                            // write element ...
                            builder.AppendElement(val);
                        } // if found
                    } // for properties
                    builder.EndLine();
                } // if valid

            } // if properties
        } // method : WriteItem()

        /// <summary>
        /// Collects public instance properties whose type is a value type, such as int, DateTime,
        /// enums or nullable types. Column order follows GetProperties, which is not guaranteed to
        /// be declaration order.
        /// </summary>
        private static string[] GetPropertyNames(Type type) {
            List<string> names = new List<string>();
            // walk the type members to build property names
			foreach (PropertyInfo prop in type
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty)) {

                // only include value types (no array or complex support)
                if (prop.PropertyType.IsValueType) {
                    names.Add(prop.Name);
                }
            }
            return names.ToArray();
        } // method: GetPropertyNames()

        /// <summary>
        /// Returns the element type when the type is a generic list or array, otherwise the type.
        /// </summary>
        private static Type GetItemType(Type type) {
            Type list = new[] { type }.Concat(type.GetInterfaces()).FirstOrDefault(
                t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>));
            return list != null ? list.GetGenericArguments()[0] : type;
        } // method: GetItemType()

	} // class
} // ns

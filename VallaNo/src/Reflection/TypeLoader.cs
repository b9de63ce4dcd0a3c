/*
 * Finds a loaded Type by its full name, either across every assembly in the current AppDomain or,
 * for "Type, Assembly" text, in one assembly picked by name prefix.
 */
using System;
using System.Reflection;
using System.Linq;

namespace VallaNo.Reflection {
    public static class TypeLoader {

        public static Type GetType(string typeName) {
            if(typeName.Contains(",")) {
                // Only the first two comma parts are used. The first assembly whose full name
                // starts with the trimmed second part is searched, and if the type is not there
                // the result is null, with no other assembly tried.
                var typeParts = typeName.Split(',');
                foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                    if(assembly.FullName.StartsWith(typeParts[1].Trim())) {
                        return GetType(typeParts[0].Trim(), assembly);
                    }
                }
            }
            else {
                return GetType(typeName, AppDomain.CurrentDomain.GetAssemblies());
            }
            return null;
        }

        public static Type GetType(string typeName, params Assembly[] assemblies) {
            foreach(var assembly in assemblies) {
                Type[] types;
                try {
                    types = assembly.GetTypes();
                }
                catch(ReflectionTypeLoadException ex) {
                    types = ex.Types;
                }
                // Exact, case-sensitive full-name match; when GetTypes partly fails, the types
                // that did load are still searched.
                var values = from type in types
                             where type != null && String.Compare(type.FullName, typeName) == 0
                             select type;

                var value = values.FirstOrDefault();
                if(value != null) {
                    return value;
                }
            }
            return null;
        }
    }
}

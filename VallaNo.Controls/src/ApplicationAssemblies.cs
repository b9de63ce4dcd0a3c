using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VallaNo.Windows
{
    /// <summary>
    /// Provides a thread-safe container for VallaNo application resource assemblies.
    /// </summary>
    public static class ApplicationAssemblies
    {
        /// <summary>
        /// Gets a collection of assemblies, which are not specifically named within
        /// a Uri resource node, within which to search for named resources (e.g., styles,
        /// images, etc.)
        /// </summary>
        public static List<Assembly> Items { get { lock (syncRoot) { return sourceAssemblies.Values.ToList(); } } }

        /// <summary>
        /// Registers a resource assembly for inquiry.
        /// </summary>
        /// <param name="item">The resource assembly to register.</param>
        public static void Register(Assembly item)
        {
            if (item != null)
            {
                lock (syncRoot)
                {
                    // Keyed by full assembly name, so registering the same name twice keeps the
                    // first Assembly object and ignores the later one.
                    String key = item.GetName().FullName;
                    if (!sourceAssemblies.ContainsKey(key))
                    {
                        sourceAssemblies.Add(key, item);
                    }
                }
            }
        }

        /// <summary>
        /// Registers the resource assembly of a type.
        /// </summary>
        /// <param name="type">The type whose resource assembly should be registered.</param>
        public static void Register(Type type)
        {
            if (null != type)
            {
                // A null type is ignored rather than throwing, just as a null assembly is.
                Register(type.Assembly);
            }
        }

        /// <summary>
        /// Unregisters a resource assembly from inquiry.
        /// </summary>
        /// <param name="item">The resource assembly to unregister.</param>
        public static void Unregister(Assembly item)
        {
            if (item != null)
            {
                lock (syncRoot)
                {
                    String key = item.GetName().FullName;
                    // Unregistering an assembly that was never added is a no-op.
                    if (sourceAssemblies.ContainsKey(key))
                    {
                        sourceAssemblies.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters the resource assembly of a type.
        /// </summary>
        /// <param name="type">The type whose resource assembly should be unregistered.</param>
        public static void Unregister(Type type)
        {
            if (type != null)
            {
                Unregister(type.Assembly);
            }
        }

        /// <summary>
        /// Clears the collection of registered assemblies.
        /// </summary>
        public static void Clear()
        {
            // The null test is done outside the lock. The field is initialized when declared and
            // never reassigned in this class.
            if (sourceAssemblies != null)
            {
                lock (syncRoot)
                {
                    sourceAssemblies.Clear();
                }
            }
        }

        /// <summary>
        /// Guards every read and write of sourceAssemblies. Items hands back a copy, so callers can
        /// iterate it while others register.
        /// </summary>
        private static Object syncRoot = new Object();
        private static Dictionary<String, Assembly> sourceAssemblies = new Dictionary<String, Assembly>();
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace VallaNo.Reflection {
    /// <summary>
    /// TypeCatalog provides methods for searching available types for
    /// all assemblies currently loaded into app domain (including
    /// extra directories to search within - thus making it possible to
    /// stage plug-ins to be loaded into an app domain).
    /// </summary>
    public class TypeCatalog {
        /// <summary>
        /// Filled once by EnumerateTypes and refilled only while empty, so assemblies added after
        /// the first query are not searched.
        /// </summary>
        private List<Type> _Types;
        private List<Assembly> _KnownAssemblies;
        private string _PluginDirectory;

        /// <summary>
        /// Static, so a handler hears load failures from every catalog instance.
        /// </summary>
        public static event EventHandler<EventArgs<string>> AssemblyLoadFailed;

        public TypeCatalog() {
        }

        public TypeCatalog(IEnumerable<Assembly> assemblies) {
            _KnownAssemblies = new List<Assembly>(assemblies);
        }

        public string PluginDirectory {
            get { return _PluginDirectory; }
            set { _PluginDirectory = value; }
        }

        public List<Type> Types {
            get {
                if(_Types == null) {
                    _Types = new List<Type>();
                }
                return _Types;
            }
        }

        public List<Assembly> KnownAssemblies {
            get {
                if(_KnownAssemblies == null) {
                    _KnownAssemblies = new List<Assembly>();
                }
                return _KnownAssemblies;
            }
        }

        /// <summary>
        /// An assembly already in the list is not added twice.
        /// </summary>
        public void AddAssemblyByType(Type type) {
            var asm = type.Assembly;
            if(!KnownAssemblies.Contains(asm)) {
                KnownAssemblies.Add(asm);
            }
        }

        /// <summary>
        /// Find type information which begins with a sub-string from a source assembly's name.
        /// </summary>
        /// <param name="startsWith">Sub-string to seek on assemblies.</param>
        public void EnumerateAssemblies(string startsWith) {
            EnumerateAssemblies(startsWith, false);
        }

        public void EnumerateAssemblies(string startsWith, bool append) {
            // The prefix is tested against the full display name, so "VallaNo" matches
            // "VallaNo.Net, Version=...". The comparison uses the current culture and ignores
            // case.
            var relevant = from assembly in AppDomain.CurrentDomain.GetAssemblies()
                           where assembly.FullName.StartsWith(startsWith, StringComparison.CurrentCultureIgnoreCase)
                           select assembly;

            // Without append, earlier entries are dropped. Matches are added without checking for
            // entries already present.
            if(!append) {
                KnownAssemblies.Clear();
            }

            foreach (var assembly in relevant) {
                KnownAssemblies.Add(assembly);
            }
        }

        public void EnumerateAssemblies(Regex matching) {
            EnumerateAssemblies(matching, false);
        }

        public void EnumerateAssemblies(Regex matching, bool append) {
            // The pattern sees the whole display name, including version, culture and public key
            // token.
            var relevant = from assembly in AppDomain.CurrentDomain.GetAssemblies()
                           where matching.IsMatch(assembly.FullName)
                           select assembly;

            if (!append) {
                KnownAssemblies.Clear();
            }

            foreach (var assembly in relevant) {
                KnownAssemblies.Add(assembly);
            }
        }

        /// <summary>
        /// Query types by interface.
        /// </summary>
        /// <typeparam name="T">Interface type.</typeparam>
        public List<Type> QueryTypesByInterface<T>() {
            return QueryTypesByInterface(typeof(T));
        }

        public List<Type> QueryTypesByInterface(Type type) {
            return QueryTypesByInterface(type.Name);
        }

        /// <summary>
        /// Only the interface name is compared, so a same-named interface from another namespace
        /// also matches. GetInterface throws AmbiguousMatchException when a type implements more
        /// than one interface of that name.
        /// </summary>
        public List<Type> QueryTypesByInterface(string interfaceName) {
            EnumerateTypes();

            List<Type> matches = new List<Type>();
            for(int i = 0; i < Types.Count; i++) {
                Type type = Types[i];
                if(type != null && type.GetInterface(interfaceName) != null) {
                    matches.Add(type);
                }
            }

            return matches;
        }

        /// <summary>
        /// Query types by base class.
        /// </summary>
        /// <typeparam name="T">Base class type.</typeparam>
        public List<Type> QueryTypesByBase<T>() {
            return QueryTypesByBase(typeof(T));
        }

        /// <summary>
        /// Query types by base class.
        /// </summary>
        /// <param name="baseType">Base class type.</param>
        public List<Type> QueryTypesByBase(Type baseType) {
            // IsSubclassOf includes indirect subclasses but not baseType itself, and never matches
            // an interface.
            EnumerateTypes();

            var matches = new List<Type>();
            for(int i = 0; i < Types.Count; i++) {
                var type = Types[i];
                if(type != null && type.IsSubclassOf(baseType)) {
                    matches.Add(type);
                }
            }

            return matches;
        }

        /// <summary>
        /// Query types with custom attributes.
        /// </summary>
        public List<Type> QueryTypesByAttribute<T>() {
            return QueryTypesByAttribute(typeof(T));
        }

        /// <summary>
        /// Query types by custom attributes.
        /// </summary>
        /// <param name="attributeType">Attribute class to search for.</param>
        /// <example>
        /// <code>
        /// var types = catalog.QueryTypesByAttribute(typeof(MyCustomAttribute));
        /// </code>
        /// </example>
        public List<Type> QueryTypesByAttribute(Type attributeType) {
            EnumerateTypes();
            var matches = new List<Type>();
            for(int i = 0; i < Types.Count; i ++) {
                var type = Types[i];
                if(type != null) {
                    // With inherit true, an attribute on a base class also counts when its usage
                    // allows inheritance.
                    var attrs = type.GetCustomAttributes(attributeType, true);
                    if(attrs != null && attrs.Length > 0) {
                        matches.Add(type);
                    }
                }
            }
            return matches;
        }

        void EnumerateTypes() {
            // Locking on the instance keeps concurrent queries from filling the shared lists at
            // the same time.
            lock (this) {
                // With no assemblies named, everything loaded into the app domain is searched.
                if (KnownAssemblies.Count == 0) {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                        KnownAssemblies.Add(assembly);
                    }
                }

                // The plug-in directory is scanned before types are read, so plug-ins are part of
                // the first fill. It is scanned again on every query.
                if (!String.IsNullOrEmpty(PluginDirectory)) {
                    EnumerateDirectory();
                }

                if (Types.Count == 0) {
                    foreach (var asm in KnownAssemblies) {
                        Type[] asmTypes;
                        try {
                            asmTypes = asm.GetTypes();
                        }
                        catch (ReflectionTypeLoadException ex) {
                            asmTypes = ex.Types;
                        }
                        foreach (var type in asmTypes) {
                            if (type != null) {
                                Types.Add(type);
                            }
                        }
                    }
                }
            }
        }

        void EnumerateDirectory() {
            // Only "*.dll" files directly inside the directory are loaded. Subdirectories are not
            // searched.
            if(!String.IsNullOrEmpty(PluginDirectory) && Directory.Exists(PluginDirectory)) {
                var files = Directory.GetFiles(PluginDirectory, "*.dll");
                for(int i = 0; i < files.Length; i ++) {
                    EnumerateFileAssembly(files[i]);
                }
            }
        }

        /// <summary>
        /// Reflect an assembly's metadata from it's file.
        /// </summary>
        /// <param name="filePath">File path to .dll or .exe.</param>
        void EnumerateFileAssembly(string filePath) {
            // Any file that fails to load is reported through AssemblyLoadFailed rather than
            // thrown, so one bad file does not stop the scan. The Contains check keeps repeated
            // scans from listing an assembly twice.
            try {
                Assembly assembly = Assembly.LoadFile(filePath);
                if(!KnownAssemblies.Contains(assembly)) {
                    KnownAssemblies.Add(assembly);
                }
            }
            catch(Exception) {
                // squelch
                DispatchAssemblyLoadFailed(this, filePath);
            }

        }

        static void DispatchAssemblyLoadFailed(TypeCatalog catalog, string filePath) {
            // Exceptions from a handler are swallowed so a subscriber cannot break enumeration.
            try {
                if(AssemblyLoadFailed != null) {
                    AssemblyLoadFailed(catalog, new EventArgs<string>(filePath));
                }
            }
            catch(Exception) {
                // squelch
            }
        }
    }
}

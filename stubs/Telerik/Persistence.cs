// Stand-in for the Telerik persistence framework, written for this project.
using System;
using System.Collections.Generic;

namespace Telerik.Windows.Persistence.Services
{
    /// <summary>Marks a provider of extra properties to persist for a type.</summary>
    public interface ICustomPropertyProvider { }

    public static class ServiceProvider
    {
        private static readonly Dictionary<Type, object> providers = new Dictionary<Type, object>();
        public static void RegisterPersistenceProvider<T>(Type type, T provider) => providers[type] = provider;
    }
}

namespace Telerik.Windows.Persistence.Storage
{
    /// <summary>Saves and loads the settings of the elements given a storage id; this program gives none,
    /// so there is nothing to write or read.</summary>
    public class IsolatedStorageProvider
    {
        public void SaveToStorage(params string[] storageIds) { }
        public void LoadFromStorage(params string[] storageIds) { }
    }
}

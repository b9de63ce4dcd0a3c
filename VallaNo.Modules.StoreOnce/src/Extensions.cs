using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    /// <summary>Extension methods the module's view models use.</summary>
    public static class Extensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        /// <summary>Publishes the exception through Error without throwing.</summary>
        public static void PublishQuietly(this Exception ex)
        {
            Error.PublishQuietly(ex);
        }
    }
}

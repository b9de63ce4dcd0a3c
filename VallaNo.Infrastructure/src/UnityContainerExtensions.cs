using Prism.Ioc;
using System;

namespace VallaNo.Infrastructure
{
    /// <summary>
    /// Registers views for Prism navigation under their full type name. Navigation requests must
    /// then use the namespace-qualified name, not the short class name.
    /// </summary>
    public static class UnityContainerExtensions
    {
        /// <summary>
        /// RegisterTypeForNavigation: registers a type using the full name of the type as the name
        /// of the class in the container
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="container"></param>
        public static void RegisterTypeForNavigation<T, TViewModel>(this IContainerRegistry container) where TViewModel : class
        {
            // The view and TViewModel are registered together, so navigating to the view also sets
            // up TViewModel as its view model.
            container.RegisterForNavigation<T, TViewModel>(typeof(T).FullName);
        }

        public static void RegisterTypeForNavigation<T>(this IContainerRegistry container)
        {
            container.RegisterForNavigation(typeof(T), typeof(T).FullName);
        }

        /// <summary>
        /// RegisterTypeForNavigation: registers a type using a specified name for the
        /// type in the unit container
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="container"></param>
        /// <param name="name"></param>
        public static void RegisterTypeForNavigation<T>(this IContainerRegistry container, String name)
        {
            // Uses the caller's name, so the view must be navigated to by exactly that name.
            container.RegisterForNavigation(typeof(T), name);
        }

        /// <summary>
        /// RegisterTypeForNavigation: registers a type specified using the full name of the type as the name
        /// </summary>
        /// <param name="type"></param>
        /// <param name="container"></param>
        public static void RegisterTypeForNavigation(this IContainerRegistry container, Type type)
        {
            container.RegisterForNavigation(type, type.FullName);
        }
    }
}

using System;

namespace VallaNo.Windows
{
    /// <summary>
    /// Used to advertise a concrete type as a valid IModalComponent for use by the ModalService. 
    /// Concrete types will be registered by a ContextName to facilitate lookups.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModalPresenterAttribute : Attribute
    {
        /// <summary>
        /// The context name is the lookup key ModalService matches against when no presenter
        /// instance has been registered under it. The match is ordinal and case-sensitive.
        /// </summary>
        public ModalPresenterAttribute(string contextName)
        {
            ContextName = contextName;
        }

        /// <summary>
        /// The value that the current modal component is registered to with the ModalService
        /// </summary>
        public string ContextName { get; set; }
    }
}

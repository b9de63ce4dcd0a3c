using System;
using System.Windows;

using VallaNo.Windows.Input;

namespace VallaNo.Windows.Input
{
    /// <summary>
    /// Defines an object pattern that provides simple action context invocation.
    /// </summary>
    public interface IInvocation
    {
        /// <summary>
        /// Invokes the invocation target with a context-specific object parameter.
        /// </summary>
        /// <param name="context">The invocation related context.</param>
        void Invoke(Object context);
        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        Action<Object> Action { get; set; }
    }
}

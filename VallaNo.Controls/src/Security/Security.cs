/*
 * Declares the security states and the adapter contract for sessions, sign-in, sign-out, password
 * changes, paged user lookup and identity updates; the interface defines only signatures, so
 * behavior comes from the implementing class.
 */
using System;
using System.Windows;

using VallaNo.Windows.Controls;
using VallaNo.Windows.Controls.Diagrams;
using VallaNo.Windows.Security;

namespace VallaNo.Windows.Security
{
    /// <summary>
    /// Specifies security states.
    /// </summary>
    public enum SecurityStates { Authenticated, Unauthenticated, InProgress }

    /// <summary>
    /// Defines an adapter for security services.
    /// </summary>
    public interface ISecurityAdapter
    {
        Session EchoSession();

        Session AccessSession(String sessionId);

        /// <summary>
        /// Sign-in yields a Session, the same type as the two session lookups above.
        /// </summary>
        Session Authenticate(String userName, String password);

        VallaNo.ServiceModel.ServiceResult Logout(string sessionId);

        VallaNo.ServiceModel.ServiceResult ChangePassword(String userName, String password, String newpassword);

        /// <summary>
        /// Returns one page of matching identities; any limits on pageSize and pageNumber are left
        /// to the implementation.
        /// </summary>
        VallaNo.ServiceModel.PagedResult<Identity> QueryUsers(String keywords, Int32 pageSize, Int32 pageNumber);

        VallaNo.ServiceModel.ServiceResult UpdateIdentity(Identity identity);
    }
}

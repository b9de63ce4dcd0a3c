using System;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Web;

using VallaNo.Diagnostics;
using VallaNo.Net;
using VallaNo.Security;

namespace VallaNo.Data
{
	/// <summary>
	/// Base class for providing data that requires security.
	/// </summary>
	public class SecureDataProvider : DataProvider
	{
		/// <summary>
		/// Security checks start enabled; while false, every Demand method returns without checking
		/// anything.
		/// </summary>
		private bool _SecurityEnabled = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="SecureDataProvider"/> class.
		/// </summary>
		public SecureDataProvider()
		{
		}

		/// <summary>
		/// Gets or sets a value indicating whether security is enabled.
		/// </summary>
		public bool SecurityEnabled
		{
			get { return _SecurityEnabled; }
			set { _SecurityEnabled = value; }
		}

		public string CurrentIdentityName
		{
			get
			{
				// Never null or empty: a missing principal, a missing identity and an empty name
				// all give "System".
				if (CurrentIdentity == null)
					return "System";
				if (!String.IsNullOrEmpty(CurrentIdentity.Name))
					return CurrentIdentity.Name;
				return "System";
			}
		}
			
		/// <summary>
		/// Gets the current identity.
		/// </summary>
		/// <value>The current identity.</value>
		protected Identity CurrentIdentity
		{
			get
			{
				var principal = CurrentPrincipal;

				return principal == null ? null : principal.Identity;
			}
		}

		/// <summary>
		/// Returns the current principal, or null if not found.
		/// </summary>
		public Principal CurrentPrincipal
		{
			get
			{
				Principal principal = null;

				// Inside a web request only the request's user is consulted; a user that is not a
				// Principal gives null, with no fallback to the thread principal.
				if (HttpContext.Current != null)
				{
					principal = HttpContext.Current.User as Principal;
				}
				else
				{
					principal = Thread.CurrentPrincipal as Principal;
				}

				return principal;
			}
		}

		/// <summary>
		/// Gets the client address from the current web context.
		/// </summary>
		/// <returns>The client address.</returns>
		protected string GetClientAddress()
		{
			return WebServiceUtility.GetClientAddress();
		}

		/// <summary>
		/// Gets the name of the client host.
		/// </summary>
		/// <returns>The name of the client host.</returns>
		protected string GetClientHostName()
		{
			return WebServiceUtility.GetClientHostName();
		}

		/// <summary>
		/// Gets a value indicating whether the current identity is authenticated.
		/// </summary>
		public bool IsIdentityAuthenticated
		{
			get { return (CurrentIdentity != null && CurrentIdentity.IsAuthenticated); }
		}
		
		/// <summary>
		/// Determines whether the current identity has a specified permission.
		/// </summary>
		/// <param name="permissionName">Name of the permission.</param>
		/// <returns>
		/// 	<c>true</c> if current identity has the specified permission, otherwise <c>false</c>.
		/// </returns>
		public bool IdentityHasPermission(string permissionName)
		{
			// Authentication is required before HasPermission is asked, so an unauthenticated
			// identity is refused even if it holds the permission.
			return (CurrentPrincipal != null) && IsIdentityAuthenticated && CurrentPrincipal.HasPermission(permissionName);
		}

		/// <summary>
		/// Demands the current security context is authenticated.
		/// </summary>
		public void DemandAuthentication()
		{
			if (!SecurityEnabled)
				return;

			if (!IsIdentityAuthenticated)
				throw new System.Security.SecurityException(LanguageResources.ERROR_NOT_AUTHENTICATED);
		}

		/// <summary>
		/// Demands that the current user has a specified permission.
		/// </summary>
		/// <param name="permissionName">Name of the permission.</param>
		public void DemandPermission(string permissionName)
		{
			// DemandAuthentication returns early by itself when security is off, which is why the
			// flag is tested again before the permission check.
			DemandAuthentication();

			if (!SecurityEnabled)
				return;

			if (!IdentityHasPermission(permissionName))
				throw new System.Security.SecurityException(String.Format(LanguageResources.ERROR_NO_PERMISSION, permissionName) + "->" + CurrentIdentity.ToString());
		}

		/// <summary>
		/// Demands that the current identity has the specified name.
		/// </summary>
		/// <param name="identityName">Name of the identity.</param>
		/// <remarks>Throws a <see cref="System.Security.SecurityException" /> if the name of the identity does not match the parameter given.</remarks>
		public void DemandIdentity(string identityName)
		{
			DemandAuthentication();

			if (!SecurityEnabled)
				return;

			// Exact, case-sensitive comparison. Reaching here means the identity is authenticated
			// and so not null.
			if (CurrentIdentity.Name != identityName)
				throw new System.Security.SecurityException(LanguageResources.ERROR_NOT_AUTHENTICATED);
		}

		/// <summary>
		/// Demands the specified permission or identity.
		/// </summary>
		/// <param name="permissionName">Name of the permission.</param>
		/// <param name="identityName">Name of the identity.</param>
		/// <remarks>This demand will succeed if the <paramref name="permissionName"/> is granted to the current principal OR the current principal has the name specified by <paramref name="identityName"/>.</remarks>
		public void DemandPermissionOrIdentity(string permissionName, string identityName)
		{
			DemandAuthentication();

			if (!SecurityEnabled)
				return;

			// Either the permission or a matching name is enough; when both fail the
			// not-authenticated message is used, not the permission one.
			if (!IdentityHasPermission(permissionName) && CurrentIdentity.Name != identityName)
				throw new System.Security.SecurityException(LanguageResources.ERROR_NOT_AUTHENTICATED);
		}

		#region WCF support
		/// <summary>
		/// Gets the network (IP) Address of for the current request origin
		/// </summary>
		protected string RequestNetworkAddress
		{
			get
			{

				var result = String.Empty;

				if (OperationContext.Current != null)
				{

					MessageProperties properties = OperationContext.Current.IncomingMessageProperties;
					if (properties != null)
					{

						var endpoint =
							properties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
						if (endpoint != null)
						{
							result = endpoint.Address;


						}
					}
				}


				// Gives "Unknown" outside a WCF operation, without a remote endpoint property, or
				// when the address is empty.
				return String.IsNullOrEmpty(result) ? "Unknown" : result;
			}
		}
		#endregion

		#region Event dispatching
		/// <summary>
		/// Raises exception event and publishes the exception information.
		/// </summary>
		/// <param name="ex"><see cref="Exception"/> object containing exception information.</param>
		protected override void OnException(Exception ex)
		{
			OnException(ex, true);
		}

		/// <summary>
		/// Raises exception event, and writes based on how the <paramref name="publish"/> argument is specified.
		/// </summary>
		/// <param name="ex"><see cref="Exception"/> object containing exception information.</param>
		/// <param name="publish">True if the information should be written to the Windows event log, otherwise false.</param>
		protected override void OnException(Exception ex, bool publish)
		{
			if (publish)
			{
				// Whether a principal exists decides which PublishQuietly overload is used.
				if (CurrentPrincipal != null)
				{
					Error.PublishQuietly(ex, true);
				}
				else
				{
					Error.PublishQuietly(ex);
				}
			}

			OnProviderException(ex);
		}
		#endregion
	}
}

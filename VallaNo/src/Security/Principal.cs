using System.Collections.Generic;
using System.Security.Principal;

namespace VallaNo.Security
{
	/// <summary>
	/// A signed-in user with the roles and permissions the host gave it; placed on
	/// Thread.CurrentPrincipal or HttpContext.User for <see cref="Data.SecureDataProvider"/>.
	/// </summary>
	public class Principal : IPrincipal
	{
		public Principal(Identity identity)
		{
			Identity = identity;
		}

		public Identity Identity { get; private set; }

		IIdentity IPrincipal.Identity
		{
			get { return Identity; }
		}

		public ICollection<string> Roles { get; } = new HashSet<string>();

		public ICollection<string> Permissions { get; } = new HashSet<string>();

		public bool IsInRole(string role)
		{
			return Roles.Contains(role);
		}

		public bool HasPermission(string permissionName)
		{
			return Permissions.Contains(permissionName);
		}
	}

	/// <summary>The name and sign-in state of a <see cref="Principal"/>.</summary>
	public class Identity : IIdentity
	{
		public Identity(string name, bool isAuthenticated, string authenticationType = null)
		{
			Name = name;
			IsAuthenticated = isAuthenticated;
			AuthenticationType = authenticationType;
		}

		public string Name { get; private set; }

		public bool IsAuthenticated { get; private set; }

		public string AuthenticationType { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}
}

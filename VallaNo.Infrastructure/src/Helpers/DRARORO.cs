/*
 * Checks the current user's certificate store for a certificate from a named issuer, reads a
 * user's name and email from that certificate's subject, and pings an address to test
 * reachability. Both store methods open the store with OpenExistingOnly, take the first match from
 * a search by issuer name limited to valid certificates, and close the store in a finally block
 * even when the search throws. GetUser splits the subject on commas and keeps the CN and E parts.
 */
namespace VallaNo.Infrastructure.Helpers
{
	using System.Linq;
	using System.Threading.Tasks;
	using System.Net.NetworkInformation;
	using System.Security.Cryptography.X509Certificates;

	public static class DRARORO
	{
		/// <summary>
		/// The issuer looked for when the caller's settings name none.
		/// </summary>
		public const string PrivateRootIssuer = "Velvito Calmelix Enterprise Private Root CA";

		public static bool HasPrivateRootCertificate(string issuerName = PrivateRootIssuer)
		{
			var result = false;
			// This constructor opens the personal ("My") store of the current user, so
			// certificates in other stores are not searched.
			var root = new X509Store(StoreLocation.CurrentUser);
			try
			{
				root.Open(OpenFlags.OpenExistingOnly);
				// Returns true only when a matching certificate exists and its subject is
				// non-empty; any exception from Open or Find still propagates after the store is
				// closed.
				result = !string.IsNullOrEmpty(root.Certificates.Find(X509FindType.FindByIssuerName, issuerName, true).OfType<X509Certificate>().FirstOrDefault()?.Subject);
			}
			finally
			{
				root?.Close();
			}

			return result;
		}

		public static HPEuser GetUser(string issuerName = PrivateRootIssuer)
		{
			HPEuser user = null;
			var root = new X509Store(StoreLocation.CurrentUser);
			try
			{
				root.Open(OpenFlags.OpenExistingOnly);
				var certificate = root.Certificates.Find(X509FindType.FindByIssuerName, issuerName, true).OfType<X509Certificate>().FirstOrDefault();
				if (certificate != null)
				{
					// A subject such as "CN=Some Name, O=Org" gives the parts "CN=Some Name" and "
					// O=Org"; each part is trimmed before the prefix test, and Replace removes
					// every "CN=" or "E=" in that part.
					var subject = certificate.Subject.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
					// The user is null when no certificate matches; FullName or EmailAddress stays
					// null when the subject has no CN or E part.
					if (subject.Any())
					{
						user = new HPEuser
						{
							FullName = subject.Where(x => x.Trim().StartsWith("CN=")).Select(x => x.Replace("CN=", string.Empty).Trim()).FirstOrDefault(),
							EmailAddress = subject.Where(x => x.Trim().StartsWith("E=")).Select(x => x.Replace("E=", string.Empty).Trim()).FirstOrDefault()
						};
					}
				}
			}
			finally
			{
				root?.Close();
			}

			return user;
		}

		/// <summary>
		/// The address comes from the caller's settings (VallaNo.Services Settings.IntranetProbeAddress).
		/// </summary>
		public static async Task<bool> IsIntranetConnectedAsync(string address)
		{
			var ping = new Ping();
			// Waits at most 300 ms; any status other than Success, including a timeout, gives
			// false, while exceptions from SendPingAsync are not caught.
			return (await ping.SendPingAsync(address, 300)).Status == IPStatus.Success;
		}
	}

	public class HPEuser
	{
		public string FullName { get; set; }
		public string EmailAddress { get; set; }
	}
}

using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web;
using System.Net;

namespace VallaNo.Net {
    // ******************************************************************
    /**
     * 
     * @Version 1.0
     * @Product .NET
     * @Category networking
     * @Summary Provides helper methods for working with WCF or Web Service
     */
	public class WebServiceUtility {
        /// <summary>
        /// Returns the caller address as text. The result is an empty string when there is neither
        /// an ASP.NET request nor a WCF remote endpoint property.
        /// </summary>
        public static string GetClientAddress() {
			// The ASP.NET request is checked first, so its address is used when both contexts
			// exist.
			if (HttpContext.Current != null) {
                return HttpContext.Current.Request.UserHostAddress;
			} else if (OperationContext.Current != null) {
                RemoteEndpointMessageProperty prop;
				prop = OperationContext.Current.IncomingMessageProperties[
					RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
				if (prop != null) {
                    return prop.Address;
				}
			}
            return String.Empty;
        }
        public static string GetClientHostName() {
            string host = String.Empty;
			try {
                string address = GetClientAddress();
				if (!String.IsNullOrEmpty(address)) {
                    // A reverse DNS lookup that can block. Any failure, including a missing
                    // reverse entry, leaves the host name empty.
                    host = System.Net.Dns.GetHostEntry(address).HostName;
				} // if found
			} catch (Exception) {
				// could fail - in which case exit with empty string
            }
            return host;
        } // method : GetClientHostName()

    } // class
} // namespace

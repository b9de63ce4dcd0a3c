/*
 * Builds WCF client proxies over a BasicHttpBinding for a given address. The shorter CreateClient
 * overloads fill in 16 MiB size limits and no security, and all of them reach the full overload.
 * That overload configures the binding and constructs the proxy by reflection through its Binding
 * and EndpointAddress constructor.
 */
using System.ServiceModel;
using System.Reflection;

namespace VallaNo.ServiceModel  {
    public static class ServiceFactory {

        /// <summary>
        /// 16 * 1024 * 1024 is 16,777,216 bytes, used for both the buffer limit and the
        /// received-message limit.
        /// </summary>
        public const int DEFAULT_BUFFER_SIZE = 16 * 1024 * 1024;
        public const int DEFAULT_MESSAGE_RECEIVED_SIZE = 16 * 1024 * 1024;
        public static T CreateClient<T, TChannel>(string endpointUri) where T : System.ServiceModel.ClientBase<TChannel>, new() where TChannel : class {
            return CreateClient<T, TChannel>(endpointUri, DEFAULT_BUFFER_SIZE, DEFAULT_MESSAGE_RECEIVED_SIZE);
        }

        /// <summary>
        /// Keeps the default sizes but passes the chosen security mode, which an https address
        /// still overrides.
        /// </summary>
        public static T CreateClient<T,TChannel>(string endpointUri, BasicHttpSecurityMode securityMode) where T:ClientBase<TChannel>, new() where TChannel:class {
            return CreateClient<T, TChannel>(endpointUri, DEFAULT_BUFFER_SIZE, DEFAULT_MESSAGE_RECEIVED_SIZE, securityMode);
        }

        /// <summary>
        /// Creates a client from a specified channel type and endpoint uri
        /// </summary>
        public static T CreateClient<T, TChannel>(string endpointUri, int maxBufferSize, long maxMessageReceivedSize) where T : System.ServiceModel.ClientBase<TChannel>, new() where TChannel : class {
            return CreateClient<T, TChannel>(endpointUri, maxBufferSize, maxMessageReceivedSize, BasicHttpSecurityMode.None);
        }

        /// <summary>
        /// Creates a client from a specified channel type and endpoint uri
        /// </summary>
        public static T CreateClient<T, TChannel>(string endpointUri, int maxBufferSize, long maxMessageReceivedSize, BasicHttpSecurityMode securityMode) where T : System.ServiceModel.ClientBase<TChannel>, new() where TChannel : class {
            T client = default(T);
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxBufferSize = maxBufferSize;
            binding.MaxReceivedMessageSize = maxMessageReceivedSize;
            binding.Security.Mode = securityMode;

            // An address starting with lowercase https overrides the requested mode with Transport
            // security and no client credential. The check is case-sensitive, and any other
            // address keeps securityMode.
            if (endpointUri.StartsWith("https")) {
                binding.Security.Mode = BasicHttpSecurityMode.Transport;
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
                binding.Security.Transport.Realm = string.Empty;
                binding.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.Certificate;
                binding.Security.Message.AlgorithmSuite = System.ServiceModel.Security.SecurityAlgorithmSuite.Default;
            }

            EndpointAddress endpoint = new EndpointAddress(endpointUri);

            // The public constructors are scanned for one taking exactly a Binding and then an
            // EndpointAddress; the new() constraint is not used to build the client.
            ConstructorInfo[] constructors = typeof(T).GetConstructors();
            if (constructors != null && constructors.Length > 0) {
                foreach (ConstructorInfo ci in constructors) {
                    ParameterInfo[] parameters = ci.GetParameters();
                    if (parameters.Length == 2 &&
                        parameters[0].ParameterType == typeof(System.ServiceModel.Channels.Binding) &&
                        parameters[1].ParameterType == typeof(EndpointAddress)) {
                        client = ci.Invoke(new object[] { binding, endpoint }) as T;
                    }
                }
            }
            // Returns null when T has no such constructor.
            return client;
        }
    }
}

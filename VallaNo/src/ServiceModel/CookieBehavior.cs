/*
 * Attaches a CookieMessageInspector to a client endpoint's runtime so that outgoing requests carry
 * a Cookie header; the service-side, binding and validation hooks do nothing.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;

namespace VallaNo.ServiceModel {
    public class CookieBehavior : IEndpointBehavior {
        private string cookie;
        public CookieBehavior(string cookie) {
            this.cookie = cookie;
        }

        /// <summary>
        /// Affects only inspectors created by later ApplyClientBehavior calls, since each inspector
        /// keeps the value it was given.
        /// </summary>
        public void SetCookie(string value) {
            this.cookie = value;
        }

        public void AddBindingParameters(ServiceEndpoint serviceEndpoint, BindingParameterCollection bindingParameters) {
            
        }

        public void ApplyClientBehavior(ServiceEndpoint serviceEndpoint, ClientRuntime behavior) {
            behavior.MessageInspectors.Add(new CookieMessageInspector(this.cookie));
        }

        public void ApplyDispatchBehavior(ServiceEndpoint serviceEndpoint, EndpointDispatcher endpointDispatcher) {
            
        }

        public void Validate(ServiceEndpoint serviceEndpoint) {
            
        }
    }
}

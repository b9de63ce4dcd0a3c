/*
 * Adds a Cookie HTTP header to each outgoing client message before it is sent, working through the
 * message's HttpRequestMessageProperty.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System;
using System.ServiceModel;

namespace VallaNo.ServiceModel {
    public class CookieMessageInspector : IClientMessageInspector {
        private string cookie;
        public CookieMessageInspector(string cookie) {
            this.cookie = cookie;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState) {
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel) {
            HttpRequestMessageProperty property = null;
            
            object obj;
            if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out obj)) {
                property = obj as HttpRequestMessageProperty;
                // A Cookie header already set on the request wins; the stored value fills it only
                // when it is missing or empty.
                if (String.IsNullOrEmpty(property.Headers["Cookie"])) 
                    property.Headers["Cookie"] = cookie;
            }
            else {
                // When the message has no HTTP property yet, one is created and registered under
                // its standard name so the header is sent.
                property = new HttpRequestMessageProperty();
                property.Headers.Add("Cookie", cookie);
                request.Properties.Add(HttpRequestMessageProperty.Name, property);
            }

            // No correlation state is needed because AfterReceiveReply does nothing.
            return null;
        }
    }
}

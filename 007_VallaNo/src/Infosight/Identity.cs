using IdentityModel.Client;
using System;
using System.Threading.Tasks;

namespace Infosight
{
    public class Identity
    {
        /// <summary>
        /// Discovers the token endpoint from the authority, then gets a client-credentials token
        /// for the "api1" scope. A failed discovery or token request throws with its error text.
        /// </summary>
        public static async Task<TokenResponse> RequestTokenAsync(string authority)
        {
            var disco = await DiscoveryClient.GetAsync(authority);
            if (disco.IsError) throw new Exception(disco.Error);

            var tokenClient = new TokenClient(disco.TokenEndpoint, "<client-id>", "<client-secret>");
            var tokenResponse = await tokenClient.RequestClientCredentialsAsync("api1");
            if (tokenResponse.IsError) throw new Exception(tokenResponse.Error);

            return tokenResponse;
        }
    }
}

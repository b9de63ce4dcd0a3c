/*
 * Gets an access token by the client-credentials flow: it reads the authority's discovery document
 * to find the token endpoint, then requests a token for scope api1. An error at either step is
 * thrown as an Exception with its error text.
 */
using IdentityModel.Client;
using System;
using System.Threading.Tasks;

namespace Infosight
{
    public class Identity
    {
        public static async Task<TokenResponse> RequestTokenAsync(string authority)
        {
            var client = new System.Net.Http.HttpClient();
            var disco = await client.GetDiscoveryDocumentAsync(authority);
            if (disco.IsError) throw new Exception(disco.Error);

            var tokenResponse = await client.RequestClientCredentialsTokenAsync(new ClientCredentialsTokenRequest { Address = disco.TokenEndpoint, ClientId = "<client-id>", ClientSecret = "<client-secret>", Scope = "api1" });
            if (tokenResponse.IsError) throw new Exception(tokenResponse.Error);

            return tokenResponse;
        }
    }
}

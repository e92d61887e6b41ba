/*
 * Holds an authorization portal URL together with the client ID and code verifier that belong to
 * that request.
 */
using System.Security.Cryptography;

namespace Amazon.Auth.Map
{
    public struct UrlForAuthCode : IAuthPortalUrl
    {
        public UrlForAuthCode(string fullUrl, string clientId, string codeVerifier)
        {
            FullUrl = fullUrl;
            ClientId = clientId;
            CodeVerifier = codeVerifier;
        }

        public string FullUrl { get; }
        public string ClientId { get; }
        public string CodeVerifier { get; }
    }
}

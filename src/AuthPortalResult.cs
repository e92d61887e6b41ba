namespace Amazon.Auth.Map
{
    /// <summary>
    /// Result handed back from the sign-in page. The code verifier has to come back from the same
    /// flow as the authorization code, or the exchange cannot match them.
    /// </summary>
    public struct AuthPortalResult
    {
        /// <summary>
        /// The Client ID representing this service.
        /// </summary>
        public string ClientId { get; }

        /// <summary>
        /// The verifier for the authorization code, which should be sent back to Amazon while verifying the code.
        /// </summary>
        public string CodeVerifier { get; }

        /// <summary>
        /// Amazon Authorization Code handed back to the service, which can be converted into a token.
        /// </summary>
        public string AuthorizationCode { get; }

        // Only constructor available. This struct is never intended for manual construction.
        public AuthPortalResult(string clientId, string authorizationCode, string codeVerifier)
        {
            ClientId = clientId;
            AuthorizationCode = authorizationCode;
            CodeVerifier = codeVerifier;
        }
    }
}

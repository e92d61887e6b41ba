using System.Threading.Tasks;

namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// The calls of the device registration service. A failed call comes back as a reply whose
    /// IsSuccessStatusCode is false.
    /// </summary>
    public interface IPandaService
    {
        /// <summary>
        /// Registers this device with an email and a password.
        /// </summary>
        Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(string email, string password);

        /// <summary>
        /// Registers this device with an access token.
        /// </summary>
        Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(AmazonAccessToken accessToken);

        /// <summary>
        /// Registers this device with a code pair got from <see cref="CreateCodePairAsync"/>.
        /// </summary>
        Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(CodePair codePair);

        /// <summary>
        /// Registers this device with the authorization code that the sign-in page handed back.
        /// </summary>
        Task<PandaRegisterDeviceResponse> RegisterWithAuthorizationToken(string clientId, string codeVerifier, string authorizationCode);

        /// <summary>
        /// Deregisters the device that the access token belongs to.
        /// </summary>
        Task<PandaDeregisterDeviceResponse> DeregisterDeviceAsync(AmazonAccessToken accessToken);

        /// <summary>
        /// Gets a new access token for a refresh token.
        /// </summary>
        Task<PandaRefreshAccessTokenResponse> RefreshAccessTokenAsync(AmazonRefreshToken refreshToken);

        /// <summary>
        /// Gets an access token for a client and its scopes.
        /// </summary>
        Task<PandaRefreshAccessTokenResponse> GetScopedAccessTokenAsync(AmazonRefreshToken refreshToken, string clientId, string[] scopes = null);

        /// <summary>
        /// Gets the website cookies for a refresh token.
        /// </summary>
        Task<PandaWebsiteCookiesResponse> GetAuthCookiesAsync(AmazonRefreshToken refreshToken);

        /// <summary>
        /// Gets the profile of the user that the access token belongs to.
        /// </summary>
        Task<PandaGetUserProfileResponse> GetUserProfileAsync(AmazonAccessToken accessToken);

        /// <summary>
        /// Creates a code pair, of the given length and lifetime in seconds.
        /// </summary>
        Task<PandaCreateCodePairResponse> CreateCodePairAsync(string codeLength, string codeDuration);
    }
}

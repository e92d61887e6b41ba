namespace Amazon.Auth.Map
{
    /// <summary>
    /// A store for the access token and the refresh token.
    /// </summary>
    public interface ITokenProvider
    {
        /// <summary>
        /// Gets the access token, or an empty one when none is held.
        /// </summary>
        AmazonAccessToken GetAccessToken();

        /// <summary>
        /// Gets the refresh token, or an empty one when none is stored.
        /// </summary>
        AmazonRefreshToken GetRefreshToken();

        /// <summary>
        /// Sets the access token.
        /// </summary>
        void SetAccessToken(AmazonAccessToken accessToken);

        /// <summary>
        /// Sets and stores the refresh token.
        /// </summary>
        void SetRefreshToken(AmazonRefreshToken refreshToken);

        /// <summary>
        /// Removes the stored tokens.
        /// </summary>
        void RemoveStoredTokens();
    }
}

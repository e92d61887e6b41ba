/*
 * Wraps an access token string with a local expiry time fixed at construction. It can be built
 * from either of two Panda response shapes or from a bare string, and IsExpired compares the
 * stored time with the current clock.
 */
using Amazon.Auth.Map.Services.Panda;
using System;

namespace Amazon.Auth.Map
{
    public class AmazonAccessToken : AmazonToken
    {
        public AmazonAccessToken() : this(string.Empty, 0)
        {
        }

        public AmazonAccessToken(string value) : this(value, 0)
        {
        }

        /// <summary>
        /// expiration is in seconds from now. For example, 3600 gives Expiration = now + 3540 s,
        /// while the default 0 gives now − 60 s, so IsExpired is true at once.
        /// </summary>
        public AmazonAccessToken(string value, int expiration) : base(value)
        {
            // Give 60 seconds of extra time to ensure we are no longer in danger of using an expired token.
            expiration -= 60;

            Expiration = DateTimeOffset.Now.AddSeconds(expiration);
        }

        public DateTimeOffset Expiration { get; private set; }

        public bool IsExpired => Expiration <= DateTimeOffset.Now;

        public static AmazonAccessToken FromPanda(PandaRefreshAccessTokenResponse pandaResponse)
        {
            return new AmazonAccessToken(pandaResponse.access_token, pandaResponse.expires_in);
        }

        public static AmazonAccessToken FromPanda(PandaRegisterDeviceResponse pandaResponse)
        {
            return new AmazonAccessToken(pandaResponse.response.success.tokens.bearer.access_token, pandaResponse.response.success.tokens.bearer.expires_in);
        }

        public static AmazonAccessToken FromString(string accessToken)
        {
            return new AmazonAccessToken(accessToken);
        }
    }
}

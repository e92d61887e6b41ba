/*
 * Carries a refresh token string with no expiry, taken from the bearer tokens of a register-device
 * response or given directly.
 */
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.Auth.Map
{
    public class AmazonRefreshToken : AmazonToken
    {
        public AmazonRefreshToken() : this(string.Empty)
        {
        }

        public AmazonRefreshToken(string value) : base(value)
        {
        }

        public static AmazonRefreshToken FromPanda(PandaRegisterDeviceResponse pandaResponse)
        {
            return new AmazonRefreshToken(pandaResponse.response.success.tokens.bearer.refresh_token);
        }
    }
}

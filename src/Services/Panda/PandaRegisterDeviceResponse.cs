/*
 * Gives the registration reply's body as nested types. The response holds either success, with the
 * customer id and the bearer access token, refresh token and expires_in, or error, with a code and
 * a message. Program reads response.success only after IsSuccessStatusCode is true.
 */
namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// The reply to a device registration.
    /// </summary>
    public class PandaRegisterDeviceResponse : BasePandaHttpResponse, IPandaHttpResponse
    {
        public RegisterDeviceResult response { get; set; }
    }

    public class RegisterDeviceResult
    {
        public RegisterDeviceSuccess success { get; set; }
        public PandaError error { get; set; }
    }

    public class RegisterDeviceSuccess
    {
        public RegisterDeviceTokens tokens { get; set; }
        public string customer_id { get; set; }
    }

    public class RegisterDeviceTokens
    {
        public BearerToken bearer { get; set; }
    }

    public class BearerToken
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public int expires_in { get; set; }
    }

    public class PandaError
    {
        public string code { get; set; }
        public string message { get; set; }
    }
}

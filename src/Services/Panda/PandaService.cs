/*
 * Turns each registration-service call into a JSON body and sends it through the one SendAsync.
 * SendAsync joins BaseUrl and the path, adds the access token header where one is given, and reads
 * the reply into the typed response. The four registration calls differ only in the AuthData
 * fields they set. They share RegisterAsync, which adds device data from IAppInfo and
 * IEnvironment. The plain and the scoped token calls share GetAccessTokenAsync, and the calls that
 * need no refresh or access token in the body pass the access token in the header.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Amazon.Auth.Map.Utility;
using Newtonsoft.Json;

namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// The client of the device registration service, over HTTP. Every reply is read with
    /// HttpExtensions.TryReadAsAsync, so a failure comes back as a reply, not a throw.
    /// </summary>
    public class PandaService : IPandaService
    {
        /// <summary>
        /// Sent as the domain of the cookie exchange request, so the cookies asked for are those of
        /// this domain.
        /// </summary>
        private const string CookiesDomain = ".amazon.com";
        /// <summary>
        /// Sent as client_domain only with the authorization-code registration.
        /// </summary>
        private const string AuthCodeClientDomain = "DeviceLegacy";

        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            // Unset fields are not sent.
            NullValueHandling = NullValueHandling.Ignore
        };

        private readonly HttpClient _httpClient;
        private readonly IPandaSettings _settings;
        private readonly IAppInfo _appInfo;
        private readonly IEnvironment _environment;

        /// <summary>
        /// Throws ArgumentNullException for any null argument. The HttpClient is never disposed
        /// here, so the caller keeps ownership of it, as Program's using block does.
        /// </summary>
        public PandaService(HttpClient httpClient, IPandaSettings settings, IAppInfo appInfo, IEnvironment environment)
        {
            Require.IsNotNull(httpClient, nameof(httpClient));
            Require.IsNotNull(settings, nameof(settings));
            Require.IsNotNull(appInfo, nameof(appInfo));
            Require.IsNotNull(environment, nameof(environment));

            _httpClient = httpClient;
            _settings = settings;
            _appInfo = appInfo;
            _environment = environment;
        }

        /// <inheritdoc />
        public Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(string email, string password)
        {
            // The email is sent as user_id; the other AuthData fields stay null and are left out
            // of the JSON.
            return RegisterAsync(new AuthData { user_id = email, password = password });
        }

        /// <inheritdoc />
        public Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(AmazonAccessToken accessToken)
        {
            // accessToken must not be null, since its Value is read here.
            return RegisterAsync(new AuthData { access_token = accessToken.Value });
        }

        /// <inheritdoc />
        public Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(CodePair codePair)
        {
            return RegisterAsync(new AuthData { code_pair = codePair });
        }

        /// <inheritdoc />
        public Task<PandaRegisterDeviceResponse> RegisterWithAuthorizationToken(string clientId, string codeVerifier, string authorizationCode)
        {
            // The code verifier goes with the hash method named by
            // Constants.PandaAuthCodeHashMethod, so the service can check it against the code it
            // issued.
            return RegisterAsync(new AuthData
            {
                client_id = clientId,
                authorization_code = authorizationCode,
                code_verifier = codeVerifier,
                code_algorithm = Constants.PandaAuthCodeHashMethod,
                client_domain = AuthCodeClientDomain
            });
        }

        /// <inheritdoc />
        public Task<PandaDeregisterDeviceResponse> DeregisterDeviceAsync(AmazonAccessToken accessToken)
        {
            // The empty anonymous object is serialized as {}, so this POST carries a JSON body
            // while the token travels in the header.
            return SendAsync<PandaDeregisterDeviceResponse>(HttpMethod.Post, "/auth/deregister", new { }, accessToken);
        }

        /// <inheritdoc />
        public Task<PandaRefreshAccessTokenResponse> RefreshAccessTokenAsync(AmazonRefreshToken refreshToken)
        {
            return GetAccessTokenAsync(refreshToken, null, null);
        }

        /// <inheritdoc />
        public Task<PandaRefreshAccessTokenResponse> GetScopedAccessTokenAsync(AmazonRefreshToken refreshToken, string clientId, string[] scopes = null)
        {
            // Scopes are joined with spaces: ["a", "b"] gives "a b". Null scopes give a null
            // scope, which is left out of the body, while an empty array gives "" and is sent.
            return GetAccessTokenAsync(refreshToken, clientId, scopes == null ? null : string.Join(" ", scopes));
        }

        /// <inheritdoc />
        public Task<PandaWebsiteCookiesResponse> GetAuthCookiesAsync(AmazonRefreshToken refreshToken)
        {
            // The refresh token goes in the body, and no access token header is added for this
            // call.
            var body = new
            {
                source_token = refreshToken.Value,
                source_token_type = "refresh_token",
                requested_token_type = "auth_cookies",
                domain = CookiesDomain
            };
            return SendAsync<PandaWebsiteCookiesResponse>(HttpMethod.Post, "/ap/exchangetoken/cookies", body);
        }

        /// <inheritdoc />
        public Task<PandaGetUserProfileResponse> GetUserProfileAsync(AmazonAccessToken accessToken)
        {
            // The null body means no request content, so the token header is the only input.
            return SendAsync<PandaGetUserProfileResponse>(HttpMethod.Get, "/user/profile", null, accessToken);
        }

        /// <inheritdoc />
        public Task<PandaCreateCodePairResponse> CreateCodePairAsync(string codeLength, string codeDuration)
        {
            // The code pair carries the same device data as a registration; length and duration
            // are passed on as the strings given.
            var body = new
            {
                code_data = CreateRegistrationData(),
                code_length = codeLength,
                code_duration = codeDuration
            };
            return SendAsync<PandaCreateCodePairResponse>(HttpMethod.Post, "/auth/create/codepair", body);
        }

        private Task<PandaRegisterDeviceResponse> RegisterAsync(AuthData authData)
        {
            var request = new PandaRegisterDeviceRequest
            {
                auth_data = authData,
                registration_data = CreateRegistrationData()
            };
            return SendAsync<PandaRegisterDeviceResponse>(HttpMethod.Post, "/auth/register", request);
        }

        /// <summary>
        /// With clientId and scope both null, as RefreshAccessTokenAsync passes them,
        /// NullValueHandling.Ignore leaves client_id and scope out of the JSON.
        /// </summary>
        private Task<PandaRefreshAccessTokenResponse> GetAccessTokenAsync(AmazonRefreshToken refreshToken, string clientId, string scope)
        {
            var body = new
            {
                app_name = _appInfo.AppName,
                app_version = _appInfo.AppVersion,
                source_token = refreshToken.Value,
                source_token_type = "refresh_token",
                requested_token_type = "access_token",
                client_id = clientId,
                scope
            };
            return SendAsync<PandaRefreshAccessTokenResponse>(HttpMethod.Post, "/auth/token", body);
        }

        /// <summary>
        /// device_name comes from MachineName and os_version from IEnvironment.OS, not from
        /// OSVersion.
        /// </summary>
        private RegistrationData CreateRegistrationData()
        {
            return new RegistrationData
            {
                app_name = _appInfo.AppName,
                app_version = _appInfo.AppVersion,
                device_type = _appInfo.DeviceType,
                device_serial = _appInfo.DeviceSerialId,
                device_name = _environment.MachineName,
                os_version = _environment.OS
            };
        }

        /// <summary>
        /// Sends a call, with the access token in its header where one is given, and reads the
        /// reply; the request id comes from the header where the body has none.
        /// </summary>
        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body, AmazonAccessToken accessToken = null)
            where T : IPandaHttpResponse, new()
        {
            // TrimEnd removes every trailing slash, so a BaseUrl of "base/" or "base//" plus
            // "/auth/token" gives "base/auth/token" with a single slash.
            using (var request = new HttpRequestMessage(method, _settings.BaseUrl.TrimEnd('/') + path))
            {
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, SerializerSettings), Encoding.UTF8, "application/json");
                }

                if (accessToken != null)
                {
                    request.Headers.Add(Constants.AccessTokenHeaderName, accessToken.Value);
                }

                using (var response = await _httpClient.SendAsync(request))
                {
                    var result = await response.TryReadAsAsync<T>();
                    // A request id read from the body is kept, and the response header is used
                    // only when the body gave none.
                    result.AmazonRequestId = result.AmazonRequestId ?? response.Headers.GetValue(Constants.AmazonRequestIdHeaderName);
                    return result;
                }
            }
        }
    }
}

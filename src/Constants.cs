/*
 * Shared literal values: header and parameter names, algorithm strings, and the status code that
 * HttpExtensions puts on failures raised locally rather than returned by a server.
 */
using System.Net;

namespace Amazon.Auth.Map
{
    internal class Constants
    {
        public const HttpStatusCode LocalHttpFailure = (HttpStatusCode)700;

        public const string AmazonRequestIdHeaderName = "x-amzn-RequestId";
        public const string AccessTokenHeaderName = "x-amz-access-token";
        public const string AuthTokenParamKey = "openid.oa2.access_token";
        public const string HmacSalt = "HmacSHA256";
        public const string AesSalt = "AES/CBC/PKCS7Padding";
        public const int HmacLength = 8;

        // Panda Auth.
        public const string ChallengeMethodSha256 = "S256";
        public const string PandaAuthCodeHashMethod = "SHA-256";
    }
}

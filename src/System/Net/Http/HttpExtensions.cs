using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services.Panda;
using Amazon.Auth.Map.Utility;
using Newtonsoft.Json.Linq;

namespace System.Net.Http
{
    internal static class HttpExtensions
    {
        public static string GetValue(this HttpHeaders headers, string name)
        {
            Require.IsNotNull(headers, nameof(headers));

            if (!headers.TryGetValues(name, out var values))
            {
                return null;
            }

            // Several values under one header name are joined with commas into one string; returns
            // null when the header is absent.
            return string.Join(",", values);
        }

        // Create a response exception that can still be parsed with the standard API Response parsing process.
        public static TResult ToResponseException<TResult>(this Exception exc, string amznRequestId = null)
            where TResult : IPandaHttpResponse, new()
        {
            // The exception is folded into the result with the local failure status, so callers
            // can handle it like any failed reply.
            return new TResult
            {
                StatusCode = Constants.LocalHttpFailure,
                Error = exc.Message,
                ErrorType = "exception",
                ErrorDetails = exc.ToString(),
                AmazonRequestId = amznRequestId
            };
        }

        public static PandaHttpResponseException ToException(this IPandaHttpResponse response, Exception innerException = null)
        {
            return new PandaHttpResponseException(response, innerException);
        }

        public static T ReturnOrThrowExceptionOnFailure<T>(this T response)
            where T : IPandaHttpResponse
        {
            // Failed replies become a PandaHttpResponseException that carries the reply.
            if (response.IsSuccessStatusCode)
                return response;
            throw response.ToException();
        }


        public static async Task<T> ReturnOrThrowExceptionOnFailure<T>(this Task<T> responseTask)
            where T : IPandaHttpResponse
        {
            var response = await responseTask;
            if (response.IsSuccessStatusCode)
                return response;
            throw response.ToException();
        }

        public static async Task<TResult> TryReadAsAsync<TResult>(this HttpResponseMessage response)
            where TResult : IPandaHttpResponse, new()
        {
            // Read as object
            var jsonObject = await response.Content.TryReadAsJsonObjectAsync() ?? new JObject();

            // Read the unique Amazon request ID to aide in tracking down requests.
            jsonObject.TryGetStringValue("requestId", out string amazonRequestId, caseSensitive: false);

            // If we failed, still parse what we can into result, but return failure.
            if (response.IsSuccessStatusCode == false)
            {
                // Failure statuses skip typed deserialization. The body is passed to the error
                // parser as text and as the object already read, and the server status and request
                // ID are kept.
                var errorResult = new TResult
                {
                    StatusCode = response.StatusCode,
                    AmazonRequestId = amazonRequestId
                };
                var responseBody = await response.Content.TryReadAsStringAsync();
                var statusText = response.ReasonPhrase;
                errorResult.TryParseErrorFrom(statusText, responseBody, jsonObject);
                return errorResult;
            }

            try
            {
                // try to deserialize straight
                var deserializedResult = jsonObject.ToObject<TResult>();
                if (deserializedResult != null)
                {
                    // Status and request ID are set after deserialization so that JSON fields of
                    // the same name cannot override them.
                    deserializedResult.StatusCode = response.StatusCode;
                    deserializedResult.AmazonRequestId = amazonRequestId;
                    return deserializedResult;
                }
                // A null result is reported as a bad response with the local failure status.
                return new TResult()
                {
                    StatusCode = Constants.LocalHttpFailure,
                    ErrorType = "bad-response",
                    Error = "Null object response given"
                };
            }
            catch (Exception exc)
            {
                Logger.DebugForExc($"Caught exception while processing response into type {typeof(TResult).Name}", exc);
                return exc.ToResponseException<TResult>(amazonRequestId);
            }
        }

        /// <summary>
        /// Fills Error, ErrorType and ErrorDetails of a failed reply from its body: a register
        /// failure {"response":{"error":{"code","message"}}} or a token failure
        /// {"error","error_description"}; else from the status text. The body comes as its text
        /// and as the JSON object read from it, empty when the text is no JSON object.
        /// </summary>
        /// <returns>Whether the body held an error.</returns>
        public static bool TryParseErrorFrom(this IPandaHttpResponse response, string statusText, string responseBody, JObject body)
        {
            response.ErrorDetails = responseBody;
            if (body.SelectToken("response.error") is JObject error)
            {
                error.TryGetStringValue("code", out string code);
                error.TryGetStringValue("message", out string message);
                response.ErrorType = code;
                response.Error = message ?? code;
                return true;
            }

            if (body.TryGetStringValue("error", out string errorType))
            {
                body.TryGetStringValue("error_description", out string description);
                response.ErrorType = errorType;
                response.Error = description ?? errorType;
                return true;
            }

            response.ErrorType = ((int)response.StatusCode).ToString();
            response.Error = statusText;
            return false;
        }

        /// <summary>
        /// Gets a string property's value; false when the property is absent or not a string.
        /// </summary>
        public static bool TryGetStringValue(this JObject obj, string name, out string value, bool caseSensitive = true)
        {
            var token = obj.GetValue(name, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            value = token?.Type == JTokenType.String ? (string)token : null;
            return value != null;
        }

        public static async Task<JObject> TryReadAsJsonObjectAsync(this HttpContent content)
        {
            var json = await content.TryReadAsStringAsync();
            if (string.IsNullOrEmpty(json))
            {
                // Returns null, not an empty object, for an empty body or invalid JSON. Callers
                // must handle null.
                return default;
            }

            try
            {
                return JObject.Parse(json);
            }
            catch (Exception)
            {
                return default;
            }
        }

        public static async Task<string> TryReadAsStringAsync(this HttpContent content)
        {
            if (content == null)
            {
                // A missing body or a read error both come back as an empty string, so this method
                // never throws.
                return string.Empty;
            }

            try
            {
                return await content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}

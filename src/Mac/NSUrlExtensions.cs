using MonoMac.Foundation;
using System;
using System.Web;

namespace Amazon.Auth.Map.Mac
{
    public static class NSUrlExtensions
    {
        /// <summary>
        /// Get the parameter value specified by the given key from the NSUrl.
        /// </summary>
        /// <returns>The parameter value.</returns>
        /// <param name="url">The url</param>
        /// <param name="paramKey">The paramter key.</param>
        public static string GetParameterValue(this NSUrl url, string paramKey)
        {
            // A URL without a query, or without the key, gives an empty string, never null.
            if (url.Query == null)
                return String.Empty;

            // The query is split before each key and value is decoded, so an encoded '&' or '='
            // stays inside its value. Example: "a=1%262" yields "1&2".
            string[] keyValuePairs = url.Query.Split('&');

            foreach (string keyValuePair in keyValuePairs)
            {
                string[] keyValue = keyValuePair.Split('=');

                if (keyValue.Length >= 2 && HttpUtility.UrlDecode(keyValue[0]) == paramKey)
                    return HttpUtility.UrlDecode(keyValue[1]);
            }

            return String.Empty;
        }
    }
}

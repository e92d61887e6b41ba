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

            // The whole query is decoded before it is split, so an encoded '&' or '=' inside a
            // value breaks the split. Example: "a=1%262" decodes to "a=1&2", which yields "1".
            string unencodedString = HttpUtility.UrlDecode(url.Query);
            string[] keyValuePairs = unencodedString.Split('&');

            foreach (string keyValuePair in keyValuePairs)
            {
                string[] keyValue = keyValuePair.Split('=');

                if (keyValue.Length >= 2 && keyValue[0] == paramKey)
                    return keyValue[1];
            }

            return String.Empty;
        }
    }
}

/*
 * Returns the URL-decoded value of the first query parameter whose decoded key matches. It returns
 * an empty string when the query is missing or has no such key. For the query "a=1&code=x%20y" and
 * the key "code", it returns "x y".
 */
using System;
using System.Net;
using System.Reactive;
using Foundation;

namespace Amazon.Auth.Map
{
	public static class NSUrlExtensions
	{
		public static string GetParameterValue(this NSUrl url, string paramKey)
		{
			if (url.Query == null)
				return string.Empty;

			var queryString = url.Query;

            string[] parameters = queryString.Split('&',StringSplitOptions.None);

			foreach(var param in parameters)
			{
				string[] paramsKeyVal = param.Split('=',StringSplitOptions.None);

				if (paramsKeyVal.Length >= 2)
				{
					if (WebUtility.UrlDecode(paramsKeyVal[0]) == paramKey)
						return WebUtility.UrlDecode(paramsKeyVal[1]);
				}
			}

			return string.Empty;

		}
	}
}

using System.Collections.Generic;
using Newtonsoft.Json;

namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// The reply to a website cookies request.
    /// </summary>
    public class PandaWebsiteCookiesResponse : BasePandaHttpResponse, IPandaHttpResponse
    {
        public WebsiteCookiesResult response { get; set; }
    }

    public class WebsiteCookiesResult
    {
        public WebsiteCookiesTokens tokens { get; set; }
    }

    public class WebsiteCookiesTokens
    {
        /// <summary>
        /// The cookies of every domain, each with its Domain set.
        /// </summary>
        [JsonConverter(typeof(WebsiteCookiesSerializer))]
        public List<WebsiteCookie> cookies { get; set; }
    }
}

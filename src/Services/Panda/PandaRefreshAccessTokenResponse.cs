namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// The reply to an access token request.
    /// </summary>
    public class PandaRefreshAccessTokenResponse : BasePandaHttpResponse, IPandaHttpResponse
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string token_type { get; set; }
    }
}

namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// The reply to a user profile request.
    /// </summary>
    public class PandaGetUserProfileResponse : BasePandaHttpResponse, IPandaHttpResponse
    {
        public string user_id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
    }
}

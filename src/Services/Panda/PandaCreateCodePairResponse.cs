namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// The reply to a code pair request.
    /// </summary>
    public class PandaCreateCodePairResponse : BasePandaHttpResponse, IPandaHttpResponse
    {
        public string public_code { get; set; }
        public string private_code { get; set; }
        public int expires_in { get; set; }
        public int polling_interval { get; set; }
        public string verification_uri { get; set; }
    }
}

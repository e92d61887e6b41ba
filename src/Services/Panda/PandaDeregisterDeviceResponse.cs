namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// The reply to a device deregistration; its status tells the outcome.
    /// </summary>
    public class PandaDeregisterDeviceResponse : BasePandaHttpResponse, IPandaHttpResponse
    {
    }
}

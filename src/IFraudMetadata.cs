/*
 * Extends the JSON metadata contract with access to a website cookie.
 */
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.Auth.Map
{
    public interface IFraudMetadata : IMetadata
    {
        WebsiteCookie GetCookie();
    }
}

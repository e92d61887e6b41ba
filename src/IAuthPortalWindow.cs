using System.Threading.Tasks;

namespace Amazon.Auth.Map
{
    /// <summary>
    /// A sign-in window.
    /// </summary>
    public interface IAuthPortalWindow
    {
        /// <summary>
        /// Shows the sign-in page and completes with the access token it hands back.
        /// </summary>
        Task<string> ShowAuthPortal();
    }
}

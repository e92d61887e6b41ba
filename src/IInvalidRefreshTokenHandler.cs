/*
 * Declares one asynchronous operation, Handle, that completes with a boolean result.
 */
using System.Threading.Tasks;

namespace Amazon.Auth.Map
{
    public interface IInvalidRefreshTokenHandler
    {
        Task<bool> Handle();
    }
}

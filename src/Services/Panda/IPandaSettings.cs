/*
 * Read-only Panda client settings: base URL, back-off maximum and factor, retry count and network
 * wait timeout, read by RetriablePandaService.
 */
using System.Timers;

namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// A definition of panda settings.
    /// </summary>
    public interface IPandaSettings
    {
        string BaseUrl { get; }

        int PandaServiceMaxBackOffInSeconds { get; }

        double PandaServiceBackOffFactor { get; }

        int PandaServiceRetries { get; }

        int PandaNetworkTimeoutInSeconds { get; }
    }
}

using System;
using System.Threading.Tasks;

namespace Amazon.Auth.Map
{
    /// <summary>
    /// Tells whether the network is available, and its observers when that changes.
    /// </summary>
    public interface INetworkDetector : IObservable<NetworkChangedEventArgs>
    {
        /// <summary>
        /// Raised when the network becomes available or unavailable.
        /// </summary>
        event EventHandler<NetworkChangedEventArgs> AvailabilityChanged;

        /// <summary>
        /// Gives whether the network is available: the last known state, or with
        /// <paramref name="useCache"/> false the network's state asked afresh.
        /// </summary>
        Task<bool> CheckAvailabilityAsync(bool useCache = true);

        /// <summary>
        /// Completes at once when the network is available, else on the first change to available
        /// within the timeout, else with IsAvailable false once the timeout has passed.
        /// </summary>
        Task<NetworkChangedEventArgs> WaitUntilNetworkIsAvailable(TimeSpan timeout);
    }
}

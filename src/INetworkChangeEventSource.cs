/*
 * Disposable source reporting current network availability, with observable streams for address
 * changes, connects and disconnects.
 */
using System;

namespace Amazon.Auth.Map
{
    public interface INetworkChangeEventSource : IDisposable
    {
        bool IsNetworkAvailable();
        IObservable<object> NetworkAddressChanged { get; }
        IObservable<object> NetworkConnected { get; }
        IObservable<object> NetworkDisconnected { get; }
    }
}

/*
 * Turns macOS reachability callbacks into Rx observables. Construction registers a callback for
 * the general route and schedules it, and each callback emits a null item on either the connected
 * or the disconnected subject. Dispose releases the three subjects and the reachability object,
 * and the finalizer does the same when Dispose was never called.
 */
using System;
using System.Net;
using System.Reactive.Subjects;
using SystemConfiguration;

namespace Amazon.Auth.Map
{
    public class NetworkChangeEventSource : INetworkChangeEventSource, IDisposable
    {
        private readonly Subject<object> _networkAddressChanged;
        private readonly Subject<object> _networkConnected;
        private readonly Subject<object> _networkDisconnected;
        private readonly NetworkReachability _networkReachability; 

        public NetworkChangeEventSource()
        {
            _networkAddressChanged = new Subject<object>();
            _networkConnected = new Subject<object>();
            _networkDisconnected = new Subject<object>();
            // IPAddress.Any checks reachability of the default route rather than of a specific
            // host.
            _networkReachability = new NetworkReachability(IPAddress.Any);
            _networkReachability.SetNotification(
                OnNetworkChangeNotificationReceived);
            _networkReachability.Schedule();
        }

        ~NetworkChangeEventSource()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            _networkAddressChanged?.Dispose();
            _networkConnected?.Dispose();
            _networkDisconnected?.Dispose();
            _networkReachability?.Dispose();
        }

        public IObservable<object> NetworkAddressChanged => _networkAddressChanged;
        public IObservable<object> NetworkConnected => _networkConnected;
        public IObservable<object> NetworkDisconnected => _networkDisconnected;

        public bool IsNetworkAvailable()
        {
            return true;
        }

        private void OnNetworkChangeNotificationReceived(NetworkReachabilityFlags flags)
        {
            // Reachable without IsWWAN counts as connected. Reachable together with IsWWAN, or no
            // Reachable flag at all, emits on disconnected.
            if (flags.HasFlag(NetworkReachabilityFlags.Reachable) &&
                !flags.HasFlag(NetworkReachabilityFlags.IsWWAN))
            {
                _networkConnected.OnNext(null);
            }
            else
            {
                _networkDisconnected.OnNext(null);
            }
        }
    }
}

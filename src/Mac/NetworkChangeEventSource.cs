/*
 * Reports network state in two ways. A reachability monitor for any address calls
 * NetworkChangeNotificationReceived, which pushes into the connected or disconnected subject.
 * IsNetworkAvailable instead polls the interfaces on demand. The reachability callback stays
 * scheduled until Dispose unschedules and releases it.
 */
using MonoMac.SystemConfiguration;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Subjects;

namespace Amazon.Auth.Map.Mac
{
    public class NetworkChangeEventSource : INetworkChangeEventSource, IDisposable
    {
        private readonly NetworkReachability _networkReachability;
        private readonly Subject<object> _networkAddressChanged = new Subject<object>();
        private readonly Subject<object> _networkConnected = new Subject<object>();
        private readonly Subject<object> _networkDisconnected = new Subject<object>();

        public IObservable<object> NetworkAddressChanged => _networkAddressChanged;
        public IObservable<object> NetworkConnected => _networkConnected;
        public IObservable<object> NetworkDisconnected => _networkDisconnected;

        public NetworkChangeEventSource()
        {
            // IPAddress.Any asks about general reachability rather than a particular host.
            _networkReachability = new NetworkReachability(IPAddress.Any);
            _networkReachability.SetNotification(NetworkChangeNotificationReceived);
            // Scheduling starts the callbacks; Dispose must unschedule it before disposing.
            _networkReachability.Schedule();
        }

        public void Dispose()
        {
            _networkReachability.Unschedule();
            _networkReachability.Dispose();
        }

        public bool IsNetworkAvailable()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;

            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only interfaces that are up are considered; the first remaining one that passes
                // the filter below makes the method return true.
                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                    continue;

                //discard because of standard reasons
                if ((networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback) || 
                    (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel) ||
                    (networkInterface.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) || 
                    (networkInterface.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) || 
                    (networkInterface.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase)))
                    continue;

                return true;
            }

            return false;
        }

        private void NetworkChangeNotificationReceived(NetworkReachabilityFlags flags)
        {
            // Connected only when reachable and no connection must first be set up. Example:
            // Reachable together with ConnectionRequired goes to the disconnected subject.
            if (flags.HasFlag(NetworkReachabilityFlags.Reachable) && !flags.HasFlag(NetworkReachabilityFlags.ConnectionRequired))
                _networkConnected.OnNext(this);
            else
                _networkDisconnected.OnNext(this);
        }
    }
}

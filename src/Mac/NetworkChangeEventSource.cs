using MonoMac.SystemConfiguration;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Amazon.Auth.Map.Mac
{
    public class NetworkChangeEventSource : INetworkChangeEventSource, IDisposable
    {
        private readonly NetworkReachability _networkReachability;

        public event EventHandler NetworkAddressChanged;
        public event EventHandler NetworkConnected;
        public event EventHandler NetworkDisconnected;

        public NetworkChangeEventSource()
        {
            // Watching IPAddress.Any reports reachability of the network in general rather than of
            // a particular host.
            _networkReachability = new NetworkReachability(IPAddress.Any);
            _networkReachability.SetNotification(NetworkChangeNotificationReceived);
            _networkReachability.Schedule();
        }

        public void Dispose()
        {}

        public bool IsNetworkAvailable()
        {
            // The system-wide check comes first as a quick exit; the loop then looks for at least
            // one interface that is up and not loopback, tunnel or virtual.
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;

            foreach (var interfaces in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (interfaces.OperationalStatus != OperationalStatus.Up)
                    continue;

                //discard because of standard reasons
                if ((interfaces.NetworkInterfaceType == NetworkInterfaceType.Loopback) || 
                    (interfaces.NetworkInterfaceType == NetworkInterfaceType.Tunnel) ||
                    (interfaces.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) || 
                    (interfaces.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) || 
                    (interfaces.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase)))
                    continue;

                return true;
            }

            return false;
        }

        private void NetworkChangeNotificationReceived(NetworkReachabilityFlags flags)
        {
            // A route that exists but needs a connection to be set up first counts as
            // disconnected.
            if (flags.HasFlag(NetworkReachabilityFlags.Reachable) && !flags.HasFlag(NetworkReachabilityFlags.ConnectionRequired))
            {
                // The handler is copied to a local so an unsubscribe between the null check and
                // the call cannot cause a null invoke.
                var handlerNetworkConnected = NetworkConnected;
                if (handlerNetworkConnected != null)
                    handlerNetworkConnected(this, EventArgs.Empty);
            }
            else
            {
                var handlerNetworkDisconnected = NetworkDisconnected;
                if (handlerNetworkDisconnected != null)
                    handlerNetworkDisconnected(this, EventArgs.Empty);
            }
        }
    }
}

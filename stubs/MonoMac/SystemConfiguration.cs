// STAND-IN for MonoMac.SystemConfiguration, which only a Mac has: reachability whose flags come
// from System.Net.NetworkInformation, told once when scheduled and again at each address change.
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace MonoMac.SystemConfiguration
{
    [Flags]
    public enum NetworkReachabilityFlags
    {
        Reachable = 1 << 1,
        ConnectionRequired = 1 << 2,
        IsWWAN = 1 << 18
    }

    public class NetworkReachability : IDisposable
    {
        private Notification _notification;

        public delegate void Notification(NetworkReachabilityFlags flags);

        public NetworkReachability(IPAddress address)
        {
            Address = address;
        }

        public IPAddress Address { get; }

        public void SetNotification(Notification callback)
        {
            _notification = callback;
        }

        public void Schedule()
        {
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            OnNetworkAddressChanged(this, EventArgs.Empty);
        }

        public void Unschedule()
        {
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
        }

        public void Dispose()
        {
            _notification = null;
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            // Ignores Address and only reports whether any network is up, never ConnectionRequired
            // or IsWWAN, whereas the real class checks reachability of that address.
            _notification?.Invoke(NetworkInterface.GetIsNetworkAvailable() ? NetworkReachabilityFlags.Reachable : 0);
        }
    }
}

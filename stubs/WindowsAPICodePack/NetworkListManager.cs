// STAND-IN for WindowsAPICodePack's NetworkListManager, which is not served here: only the member
// that the Windows NetworkChangeEventSource calls, answered from System.Net.NetworkInformation.
using System.Linq;
using System.Net.NetworkInformation;

namespace Microsoft.WindowsAPICodePack.Net
{
    /// <summary>
    /// The state of this machine's network connections.
    /// </summary>
    public static class NetworkListManager
    {
        /// <summary>
        /// Whether an operational interface, not loopback or tunnel, has a gateway address.
        /// </summary>
        public static bool IsConnectedToInternet
        {
            get
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(networkInterface =>
                    networkInterface.OperationalStatus == OperationalStatus.Up &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                    networkInterface.GetIPProperties().GatewayAddresses.Count > 0);
            }
        }
    }
}

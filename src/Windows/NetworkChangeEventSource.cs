/*
 * Turns the static .NET NetworkChange events into three Rx subjects that callers subscribe to: one
 * for address changes, one for connects and one for disconnects. The constructor hooks both static
 * events, and the availability handler routes each event to the connect or disconnect subject by
 * its IsAvailable flag. Dispose, called directly or from the finalizer, unhooks the static events
 * and disposes the subjects. IsNetworkAvailable bypasses the subjects and asks the Windows API
 * Code Pack directly.
 */
using Microsoft.WindowsAPICodePack.Net;
using System;
using System.Net.NetworkInformation;
using System.Reactive.Subjects;

namespace Amazon.Auth.Map.Windows
{
    /// <summary>
    /// Platform-specific implementation of INetworkChangeEventSource for Windows
    /// </summary>
    public class NetworkChangeEventSource : INetworkChangeEventSource, IDisposable
    {
        private readonly Subject<object> _networkAddressChanged;
        private readonly Subject<object> _networkConnected;
        private readonly Subject<object> _networkDisconnected;

        public NetworkChangeEventSource()
        {
            _networkAddressChanged = new Subject<object>();
            _networkConnected = new Subject<object>();
            _networkDisconnected = new Subject<object>();

            // The static events keep this instance reachable until Dispose removes these handlers.
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChangedEvent;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChangedEvent;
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
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChangedEvent;
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChangedEvent;

            _networkAddressChanged?.Dispose();
            _networkConnected?.Dispose();
            _networkDisconnected?.Dispose();
        }

        public IObservable<object> NetworkAddressChanged => _networkAddressChanged;

        public IObservable<object> NetworkConnected => _networkConnected;

        public IObservable<object> NetworkDisconnected => _networkDisconnected;

        public bool IsNetworkAvailable()
        {
            return NetworkListManager.IsConnectedToInternet;
        }

        public void OnNetworkAddressChangedEvent(object sender, EventArgs e)
        {
            // Subscribers receive the event's sender, not its event args.
            _networkAddressChanged.OnNext(sender);
        }

        public void OnNetworkAvailabilityChangedEvent(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
        {
            // Each availability change reaches exactly one of the two subjects.
            if (e.IsAvailable)
            {
                _networkConnected.OnNext(sender);
            }
            else
            {
                _networkDisconnected.OnNext(sender);
            }
        }
    }
}

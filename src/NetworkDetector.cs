using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Amazon.Auth.Map.Utility;

namespace Amazon.Auth.Map
{
    /// <summary>
    /// An <see cref="INetworkDetector"/> that follows the events of an <see cref="INetworkChangeEventSource"/>
    /// and keeps the last known state.
    /// </summary>
    public class NetworkDetector : INetworkDetector, IDisposable
    {
        private readonly INetworkChangeEventSource _source;
        private readonly Subject<NetworkChangedEventArgs> _availabilityChanged = new Subject<NetworkChangedEventArgs>();
        private readonly IDisposable _subscriptions;
        private readonly object _stateLock = new object();
        private bool _isAvailable;

        /// <summary>
        /// Creates a detector that follows the given source.
        /// </summary>
        /// <param name="source">The source of the network's events.</param>
        public NetworkDetector(INetworkChangeEventSource source)
        {
            Require.IsNotNull(source, nameof(source));

            _source = source;
            _isAvailable = source.IsNetworkAvailable();
            _subscriptions = new CompositeDisposable(
                source.NetworkConnected.Subscribe(_ => SetAvailability(true)),
                source.NetworkDisconnected.Subscribe(_ => SetAvailability(false)),
                source.NetworkAddressChanged.Subscribe(_ => SetAvailability(source.IsNetworkAvailable())));
        }

        /// <inheritdoc />
        public event EventHandler<NetworkChangedEventArgs> AvailabilityChanged;

        /// <inheritdoc />
        public Task<bool> CheckAvailabilityAsync(bool useCache = true)
        {
            return Task.FromResult(useCache ? _isAvailable : _source.IsNetworkAvailable());
        }

        /// <inheritdoc />
        public Task<NetworkChangedEventArgs> WaitUntilNetworkIsAvailable(TimeSpan timeout)
        {
            // The changes are subscribed before the current state is read, so a change between
            // the two is not missed.
            return _availabilityChanged
                .Merge(Observable.Defer(() => Observable.Return(new NetworkChangedEventArgs(_isAvailable))))
                .FirstAsync(e => e.IsAvailable)
                .Timeout(timeout, Observable.Return(new NetworkChangedEventArgs(false)))
                .ToTask();
        }

        /// <inheritdoc />
        public IDisposable Subscribe(IObserver<NetworkChangedEventArgs> observer)
        {
            return _availabilityChanged.Subscribe(observer);
        }

        /// <summary>
        /// Stops following the source and completes the observers.
        /// </summary>
        public void Dispose()
        {
            _subscriptions.Dispose();
            _availabilityChanged.OnCompleted();
        }

        private void SetAvailability(bool isAvailable)
        {
            lock (_stateLock)
            {
                if (isAvailable == _isAvailable)
                {
                    return;
                }

                _isAvailable = isAvailable;
            }

            var args = new NetworkChangedEventArgs(isAvailable);
            AvailabilityChanged?.Invoke(this, args);
            _availabilityChanged.OnNext(args);
        }
    }
}

/*
 * Drives NetworkDetector through a TestNetwork whose subjects are fired by hand. It checks what
 * reaches both the AvailabilityChanged event and Subscribe observers, and how waiting for the
 * network ends.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Amazon.Auth.Map.Tests
{
    public class NetworkDetectorTests
    {
        [Fact]
        public async Task ChangesReachEventAndObservers()
        {
            var network = new TestNetwork();
            var detector = new NetworkDetector(network);
            var events = new List<bool>();
            var observed = new List<bool>();
            detector.AvailabilityChanged += (sender, e) => events.Add(e.IsAvailable);
            detector.Subscribe(e => observed.Add(e.IsAvailable));

            // Two disconnects in a row add one false, so repeated states are not passed on. The
            // plain check then returns that last state, false, although the source says true.
            // Passing false returns the source's true, which counts as a change.
            network.Disconnected.OnNext(null);
            network.Disconnected.OnNext(null);
            Assert.False(await detector.CheckAvailabilityAsync());
            Assert.True(await detector.CheckAvailabilityAsync(false));
            // Connected while already true adds nothing; the address change reads
            // IsNetworkAvailable, now false, giving the third entry.
            network.Connected.OnNext(null);
            network.IsAvailable = false;
            network.Changed.OnNext(null);

            Assert.Equal(new[] { false, true, false }, events);
            Assert.Equal(events, observed);
        }

        [Fact]
        public async Task WaitUntilNetworkIsAvailable()
        {
            var network = new TestNetwork();
            var detector = new NetworkDetector(network);
            // Completes at once while available; after a disconnect it stays pending until
            // Connected fires. If nothing arrives within 100 ms it gives a result with IsAvailable
            // false rather than throwing.
            Assert.True((await detector.WaitUntilNetworkIsAvailable(TimeSpan.FromMinutes(1))).IsAvailable);

            network.Disconnected.OnNext(null);
            var waiting = detector.WaitUntilNetworkIsAvailable(TimeSpan.FromMinutes(1));
            Assert.False(waiting.IsCompleted);
            network.Connected.OnNext(null);
            Assert.True((await waiting).IsAvailable);

            network.Disconnected.OnNext(null);
            Assert.False((await detector.WaitUntilNetworkIsAvailable(TimeSpan.FromMilliseconds(100))).IsAvailable);
        }
    }
}

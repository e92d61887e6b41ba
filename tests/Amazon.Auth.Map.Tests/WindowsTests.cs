/*
 * Exercises the Windows pieces: both registry token providers, the network change source feeding
 * NetworkDetector, and the machine identifiers read from the registry. The tests write to the
 * current user's hive. One test also writes to the local machine hive and restores the value it
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Amazon.Auth.Map.Windows;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Net;
using Xunit;

namespace Amazon.Auth.Map.Tests
{
    public class WindowsTests
    {
        [Theory]
        [InlineData(typeof(Amazon.Auth.Map.RegisteryTokenProvider))]
        [InlineData(typeof(Amazon.Auth.Map.Windows.RegisteryTokenProvider))]
        public void RegistryStoreKeepsTheRefreshTokenProtected(Type providerType)
        {
            // A new instance for each step shows that values come from the registry, not from one
            // object's memory.
            ITokenProvider NewProvider() => (ITokenProvider)Activator.CreateInstance(providerType);
            NewProvider().SetRefreshToken(new AmazonRefreshToken("Atzr|registry-token"));

            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Amazon"))
            {
                // The token is stored as a byte array under this key and value name, and those
                // bytes must not contain the token text.
                var stored = (byte[])key.GetValue("AmazonRefreshToken");
                Assert.DoesNotContain("registry-token", Encoding.UTF8.GetString(stored));
            }

            var provider = NewProvider();
            Assert.Equal("Atzr|registry-token", provider.GetRefreshToken().Value);
            // Setting an empty token is expected to clear the stored value, so a new provider then
            // finds none.
            provider.SetRefreshToken(new AmazonRefreshToken(""));
            Assert.False(NewProvider().GetRefreshToken().HasValue);
        }

        [Fact]
        public async Task NetworkChangeEventSourcePassesAvailabilityOn()
        {
            using (var source = new NetworkChangeEventSource())
            {
                // The source must report the same availability as
                // NetworkListManager.IsConnectedToInternet.
                Assert.Equal(NetworkListManager.IsConnectedToInternet, source.IsNetworkAvailable());
                var detector = new NetworkDetector(source);
                var changes = new List<bool>();
                detector.AvailabilityChanged += (sender, e) => changes.Add(e.IsAvailable);
                var initial = await detector.CheckAvailabilityAsync();

                // Flipping to the opposite of the current state and back gives exactly two change
                // events, whichever state the machine starts in.
                source.OnNetworkAvailabilityChangedEvent(null, Availability(!initial));
                source.OnNetworkAvailabilityChangedEvent(null, Availability(initial));

                Assert.Equal(new[] { !initial, initial }, changes);
            }
        }

        private static NetworkAvailabilityEventArgs Availability(bool isAvailable)
        {
            // NetworkChange raises these; their constructor is internal.
            return (NetworkAvailabilityEventArgs)Activator.CreateInstance(typeof(NetworkAvailabilityEventArgs),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { isAvailable }, null);
        }

        [Fact]
        public void DeviceInfoReadsTheMachineGuid()
        {
            // Needs write access to the local machine hive. The earlier value is saved and, in
            // finally, put back, or deleted if there was none.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                var saved = key.GetValue("MachineGuid");
                try
                {
                    // The property is expected to return the stored GUID text unchanged.
                    key.SetValue("MachineGuid", "6f1c9d3e-2a4b-4c5d-8e9f-0a1b2c3d4e5f");
                    Assert.Equal("6f1c9d3e-2a4b-4c5d-8e9f-0a1b2c3d4e5f", DeviceInfo.MachineGuid);
                    key.SetValue("MachineGuid", "00000000-0000-0000-0000-000000000000");
                    Assert.Equal("", DeviceInfo.MachineGuid);
                    Assert.Equal("", DeviceInfo.HardwareUuid);
                }
                finally
                {
                    if (saved == null)
                        key.DeleteValue("MachineGuid");
                    else
                        key.SetValue("MachineGuid", saved);
                }
            }
        }
    }
}

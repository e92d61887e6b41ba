/*
 * Supplies the two doubles the other tests hand to the library. TestApp gives a fixed application
 * identity, in-memory logging and service settings. TestNetwork gives an availability flag and
 * change events that the test sets and fires itself.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.Auth.Map.Tests
{
    /// <summary>
    /// What a calling application hands the library.
    /// </summary>
    public class TestApp : IAppInfo, ILogger, IPandaSettings
    {
        public string LocalStoragePath { get; set; } = System.IO.Path.GetTempPath();
        public string DeviceSerialId => "4C4C4544-0042-3510-8052-B3C04F4A4B32";
        public string AppName => "TestApp";
        public string AppVersion => "1.0";
        public string DeviceType => "A1B2C3D4";
        public List<string> Log { get; } = new List<string>();
        /// <summary>
        /// Messages are kept in order in Log so tests can assert what was written, or that nothing
        /// was.
        /// </summary>
        public void WriteLog(string message, Exception exception) => Log.Add(message + " " + exception.Message);
        public void WriteLog(string format, params object[] args) => Log.Add(string.Format(format, args));
        public void WriteLog(Exception exception, string message) => Log.Add(message + " " + exception.Message);
        public string BaseUrl { get; set; }
        /// <summary>
        /// A zero-second back-off cap and a one-second network timeout keep retry tests quick. The
        /// three retries match the three calls expected when every try fails.
        /// </summary>
        public int PandaServiceMaxBackOffInSeconds => 0;
        public double PandaServiceBackOffFactor => 2;
        public int PandaServiceRetries => 3;
        public int PandaNetworkTimeoutInSeconds => 1;
    }

    /// <summary>
    /// A network whose state the test sets.
    /// </summary>
    public class TestNetwork : INetworkChangeEventSource
    {
        /// <summary>
        /// IsNetworkAvailable reads this at call time, so setting it changes the next check without
        /// raising anything; in this class only OnNext on a subject raises a change.
        /// </summary>
        public bool IsAvailable { get; set; } = true;
        public bool IsNetworkAvailable() => IsAvailable;
        /// <summary>
        /// Each subject is exposed twice: as a Subject so tests can call OnNext, and as the
        /// observable the interface asks for.
        /// </summary>
        public Subject<object> Changed { get; } = new Subject<object>();
        public Subject<object> Connected { get; } = new Subject<object>();
        public Subject<object> Disconnected { get; } = new Subject<object>();
        public IObservable<object> NetworkAddressChanged => Changed;
        public IObservable<object> NetworkConnected => Connected;
        public IObservable<object> NetworkDisconnected => Disconnected;
        public void Dispose() { }
    }
}

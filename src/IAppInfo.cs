namespace Amazon.Auth.Map
{
    /// <summary>
    /// The information about the calling application, handed in by that application.
    /// </summary>
    public interface IAppInfo
    {
        /// <summary>
        /// The folder the application keeps its local files in.
        /// </summary>
        string LocalStoragePath { get; }

        /// <summary>
        /// The serial id of this device.
        /// </summary>
        string DeviceSerialId { get; }

        /// <summary>
        /// The application's name, as the device registration service knows it.
        /// </summary>
        string AppName { get; }

        /// <summary>
        /// The application's version.
        /// </summary>
        string AppVersion { get; }

        /// <summary>
        /// The device type the service registered this application under.
        /// </summary>
        string DeviceType { get; }
    }
}

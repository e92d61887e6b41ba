using System;

namespace Amazon.Auth.Map
{
    /// <summary>
    /// The operating system, runtime and machine this library runs on.
    /// </summary>
    public interface IEnvironment
    {
        string OS { get; }
        string OSModel { get; }
        string OSUserName { get; }
        Version OSVersion { get; }
        string Processor { get; }
        string DotNet { get; }
        string DotNetBits { get; }
        Version DotNetVersion { get; }
        string MachineName { get; }
        int ScreenWidth { get; set; }
        int ScreenHeight { get; set; }
    }
}

/*
 * Describes the host OS, runtime and machine for callers of IEnvironment, and every property is
 * virtual so a subclass can replace any value. OS and DotNet build display strings from the
 * version properties, so overriding OSVersion or DotNetVersion also changes them.
 */
using System;

namespace Amazon.Auth.Map
{
    public class Environment : IEnvironment
    {
        public virtual string OS
        {
            // ToString(3) needs at least three version parts; for version 10.15.7 this gives "Mac
            // 10.15.7".
            get { return OSModel + " " + OSVersion.ToString(3); }
        }

        public virtual string OSModel
        {
            get { return "Mac"; }
        }

        public virtual string OSUserName
        {
            get { return System.Environment.UserName; }
        }

        public virtual Version OSVersion
        {
            get { return System.Environment.OSVersion.Version; }
        }

        public virtual string Processor
        {
            get { return "Intel"; }
        }

        public virtual string DotNet
        {
            get { return ".NET " + DotNetVersion.ToString(3); }
        }

        public virtual string DotNetBits
        {
            get
            {
                // Pointer size is 4 bytes in a 32-bit process and 8 in a 64-bit one.
                switch (IntPtr.Size)
                {
                    case 4:
                        return "32bit";
                    case 8:
                        return "64bit";
                    default:
                        return "Unknown";
                }
            }
        }

        public virtual Version DotNetVersion
        {
            get { return System.Environment.Version; }
        }

        public virtual string MachineName
        {
            get { return System.Environment.MachineName; }
        }

        /// <summary>
        /// Nothing is computed for the screen size; it stays 0 until a caller sets it.
        /// </summary>
        public virtual int ScreenWidth { get; set; }

        public virtual int ScreenHeight { get; set; }
    }
}

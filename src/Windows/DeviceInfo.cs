using Microsoft.Win32;
using System;
using System.Linq;
using System.Management;

namespace Amazon.Auth.Map.Windows
{
    /// <summary>
    /// A class providing access to information about this device.
    /// </summary>
    public static class DeviceInfo
    {
        /// <summary>
        /// The hardware UUID. This is more permanent if the user reformats the HD drive.
        /// </summary>
        public static string HardwareUuid
        {
            get
            {
                try
                {
                    string result = GetInfo("Win32_ComputerSystemProduct", "UUID");

                    // Sometimes the value is "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF" or "00000000-0000-0000-0000-000000000000"
                    if (String.IsNullOrWhiteSpace(result) ||
                        result.Equals("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF") ||
                        result.Equals("00000000-0000-0000-0000-000000000000"))
                    {
                        return string.Empty;
                    }

                    return result;
                }
                catch 
                {
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The main disk serial number.
        /// </summary>
        public static string MainDiskSerialNumber
        {
            get
            {
                try
                {
                    return GetInfo("Win32_DiskDrive", "SerialNumber");
                }
                catch
                {
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The machine's Guid. This is more permanent if the user reinstalls anything.
        /// </summary>
        public static string MachineGuid
        {
            get
            {
                try
                {
                    // Microsoft guarantees this path will exist; the key is closed when done.
                    using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    {
                        // Also guaranteed to have the MachineGuid value.
                        if (rk != null && rk.GetValue("MachineGuid") != null)
                        {
                            string result = rk.GetValue("MachineGuid").ToString();

                            // Sometimes the value is "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF" or "00000000-0000-0000-0000-000000000000"
                            if (String.IsNullOrWhiteSpace(result) ||
                                result.Equals("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF") ||
                                result.Equals("00000000-0000-0000-0000-000000000000"))
                            {
                                return string.Empty;
                            }

                            return result;
                        }
                    }
                }
                catch
                {
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the specified property from the specified class as a string.
        /// </summary>
        /// <param name="wmiClass">The WMI enabled class.</param>
        /// <param name="wmiProperty">The property to get the value for.</param>
        /// <returns>The property as a string</returns>
        public static string GetInfo(string wmiClass, string wmiProperty)
        {
            using (var mc = new ManagementClass(wmiClass))
            using (var moc = mc.GetInstances())
            {
                foreach (ManagementBaseObject mo in moc)
                {
                    using (mo)
                    {
                        try
                        {
                            return mo.GetPropertyValue(wmiProperty).ToString();
                        }
                        catch { }
                    }
                }
            }
            return string.Empty;
        }
    }
}

/*
 * Reads hardware identifiers through WMI. GetProperty returns a named property of the first
 * instance of a WMI class, and GetNetworkMac returns the MAC address of the first IP-enabled
 * network adapter. WMI failures are logged, and the exception's message is returned as the result
 * instead of being thrown, so callers get text in every case.
 */
using System;
using System.Management;

namespace Lib.Config
{
    public static class WmiHelper
    {
        public static string GetBoardSerialNumber()
        {
            Logger.Log("WmiHelper.GetBoardSerialNumber()");
            return GetProperty("win32_baseboard", "SerialNumber");
        }

        public static string GetProcessorId()
        {
            Logger.Log("WmiHelper.GetProcessorId()");
            return GetProperty("win32_processor", "processorID");
        }

        public static string GetHardiskId()
        {
            Logger.Log("WmiHelper.GetHardiskId()");
            return GetProperty("win32_diskdrive", "SerialNumber");
        }

        public static string GetNetworkMac()
        {

			Logger.Log("WmiHelper.GetNetworkMac()");

			var result = string.Empty;

            try
            {
                var mc = new ManagementClass("win32_networkadapterconfiguration");
                var instances = mc.GetInstances();
                foreach (var instance in instances)
                {
                    // IPEnabled is compared as lower-case text; with no matching adapter the
                    // result stays empty.
                    if (instance["IPEnabled"].ToString().ToLower() == "true")
                    {
                        result = instance["MACAddress"].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
				result = ex.Message;
                Logger.Log(ex.ToString());
			}

            return result;
        }

        private static string GetProperty(string className, string propName)
        {
            var result = string.Empty;
            try
            {
                var mc = new ManagementClass(className);
                var instances = mc.GetInstances();

                foreach (var instance in instances)
                {


                    // Only the first instance is read, such as the first of several disks; a null
                    // value gives the text "<leer>", and a class with no instances gives an empty
                    // string.
                    var val = instance.Properties[propName].Value;
                    result = val == null ? "<leer>" : val.ToString();

                    break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
                result = ex.Message;
            }

            // Surrounding spaces are trimmed here, while GetNetworkMac returns its result
            // untrimmed.
            return result.Trim();
        }
    }
}

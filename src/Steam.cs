/*
 * Returns true only when ntdll exports wine_get_version with a non-null result and no video
 * controller resolution reported through WMI is taller than 1024. On plain Windows the missing
 * export throws EntryPointNotFoundException, which is caught and gives false. Other exceptions,
 * such as WMI failures, reach the caller.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace Launcher
{
    public static class Steam
    {
        [DllImport("ntdll.dll")]
        private static extern IntPtr wine_get_version();

        public static bool IsRunningOnSteamDeck()
        {
            try
            {
                if (wine_get_version() == IntPtr.Zero)
                {
                    return false;
                }
                var scope = new ManagementScope();
                var query = new ObjectQuery("SELECT * FROM CIM_VideoControllerResolution");

                // Use ManagementObjectSearcher with the specified scope and query.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                // Use the Get method to retrieve the video controller resolutions that match the query.
                using (ManagementObjectCollection queryCollection = searcher.Get())
                {
                    foreach (var obj in queryCollection)
                    {
                        // A single resolution taller than 1024 lines makes the result false.
                        if ((uint)obj["VerticalResolution"] > 1024)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (EntryPointNotFoundException)
            {

            }
            return false;
        }
    }
}

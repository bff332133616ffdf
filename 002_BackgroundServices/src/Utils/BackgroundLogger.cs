using System;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using Microsoft.Phone.Info;
using System.Windows;

namespace BackgroundServices.Utils
{
    public class BackgroundLogger
    {
        static DispatcherTimer timer = null;
        static DateTime startTime;
        static DateTime stopTime;

        /// <summary>
        /// CallerMemberName fills in the name of the calling method as the type label.
        /// </summary>
        public static void OnException(Exception e, [CallerMemberName] string type = "")
        {
            // Memory is freed first, because the exception may have come from running low on
            // memory.
            CommonUtilities.TryFreeMemory();

            WriteToFile(type + ":" + e.ToString());

            LogToURL(type, "Exception_" + GetDeviceUUID(), e.ToString());
        }

        public static void LogToURL(string type, string level, string message)
        {
 
        }

        public static void Log(string text)
        {
            text = DateTime.Now.ToLongTimeString() + ":" + text;
            WriteToFile(text);
        }

        private static void WriteToFile(string text)
        {

        }

        public static void LogMemory(string scenario)
        {
            Log(string.Format("CURRENT MEMORY: {0}:{1:F2}", scenario, ((float)DeviceStatus.ApplicationCurrentMemoryUsage) / 1024 / 1024));
            Log(string.Format("PEAK MEMORY: {0}:{1:F2}", scenario, ((float)DeviceStatus.ApplicationPeakMemoryUsage) / 1024 / 1024));
        }

        public static void StartTimer()
        {
        }

        public static void StopTimer()
        {
        }

        [ThreadStatic]
        static bool gettingDeviceUUID;

        /// <summary>
        /// Creates a per-device ID on first use and persists it, so later calls return the same
        /// value. Access is guarded by the named mutex "BG_UUID" (a mutex name
        /// cannot hold the file's '/'). A failed read or write of the ID file is logged through
        /// OnException, which asks for the ID again; that inner call gives an empty ID.
        /// </summary>
        private static string GetDeviceUUID()
        {
            if (gettingDeviceUUID)
            {
                return string.Empty;
            }

            gettingDeviceUUID = true;
            var filename = "/Shared/BG_UUID.txt";
            var uuid = string.Empty;

            if (IsolatedStorageHelper.IsFileExist(filename))
            {
                uuid = IsolatedStorageHelper.ReadObjectFromFile<string>(filename, "BG_UUID");
            }
            else
            {
                uuid = DeviceStatus.DeviceName + "_" + ((uint)Guid.NewGuid().GetHashCode()).ToString();
                // The ID is escaped so that it can be embedded in a URL.
                uuid = Uri.EscapeDataString(uuid);
                IsolatedStorageHelper.WriteObjectToFile<string>(filename, uuid, "BG_UUID");
            }

            gettingDeviceUUID = false;
            return uuid;
        }
    }
}

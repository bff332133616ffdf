// Stand-ins for the phone's device services: memory figures, lock screen, local folder, network
// state, HttpUtility and the two-argument ProtectedData (which refuses: nothing here encrypts).
using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        /// <summary>
        /// Reports the process's working set rather than the phone's own measure of the app's
        /// memory.
        /// </summary>
        public static long ApplicationCurrentMemoryUsage { get { return Process.GetCurrentProcess().WorkingSet64; } }

        public static long ApplicationPeakMemoryUsage { get { return Process.GetCurrentProcess().PeakWorkingSet64; } }

        public static string DeviceName { get { return Environment.MachineName; } }
    }
}

namespace Windows.Phone.System.UserProfile
{
    public static class LockScreenManager
    {
        /// <summary>The user's choice in the phone's settings.</summary>
        public static bool IsProvidedByCurrentApplication { get; set; }
    }

    public static class LockScreen
    {
        private static global::System.Uri imageUri;

        public static void SetImageUri(global::System.Uri uri)
        {
            // Stores any uri without checking anything, whereas the phone's LockScreen throws
            // unless the app is the current lock screen provider.
            imageUri = uri;
        }

        public static global::System.Uri GetImageUri()
        {
            return imageUri;
        }
    }
}

namespace Windows.Storage
{
    public class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get { return new StorageFolder(); } }
    }

    public class StorageFolder
    {
        /// <summary>The isolated store's root, without a trailing '/'.</summary>
        public string Path { get { return IsolatedStorageFile.RootPath; } }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlDecode(string url) { return WebUtility.UrlDecode(url); }

        public static string HtmlDecode(string html) { return WebUtility.HtmlDecode(html); }
    }
}

namespace System.Net.NetworkInformation
{
    public static class NetworkInterface
    {
        /// <summary>Whether the phone has a network; on until set otherwise.</summary>
        public static bool NetworkAvailable { get; set; } = true;

        public static bool GetIsNetworkAvailable() { return NetworkAvailable; }
    }
}

namespace System.Security.Cryptography
{
    public static class ProtectedData
    {
        public static byte[] Protect(byte[] userData, byte[] optionalEntropy)
        {
            // Always throws, unlike the phone's ProtectedData, which encrypts the data for the
            // app's user.
            throw new NotSupportedException("The phone's data protection is not available here.");
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy)
        {
            throw new NotSupportedException("The phone's data protection is not available here.");
        }
    }
}

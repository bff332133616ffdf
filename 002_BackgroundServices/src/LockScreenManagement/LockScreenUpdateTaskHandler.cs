/*
 * Builds and applies the lock screen image. OnUpdate acts only when this app is the current lock
 * screen provider. It asks the data provider for a LockScreenUpdateData and runs GetLockImageUri
 * on the dispatcher thread, waiting for it when called from elsewhere. GetLockImageUri draws the
 * JPEG background bytes and then the supplied UI element into one WriteableBitmap, saves it under
 * the LOCK_SCREEN folder and returns an ms-appdata URI for LockScreen.SetImageUri. File names
 * rotate through LockScreenImageCount numbered slots, picked from the most recently written file.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using BackgroundServices.UI;
using System.IO;
using System.IO.IsolatedStorage;
using BackgroundServices.Utils;
using System.Threading;

namespace BackgroundServices.LockScreenManagement
{
    public class LockScreenUpdateTaskHandler
    {
        /// <summary>
        /// Performs any desired updating before task is suspeneded.
        /// </summary>
        /// <param name="lockScreenUIConfig">LockScreen UI Config</param>
        /// <param name="lockScreenUpdateDataProvider">LockScreen update data provider</param>
        public void OnUpdate(LockScreenImageConfig lockScreenUIConfig, ILockScreenUpdateDataProvider lockScreenUpdateDataProvider)
        {
            BackgroundLogger.LogMemory("Lockscreen before");

            // If another app provides the lock screen, nothing is fetched or drawn.
            if (Windows.Phone.System.UserProfile.LockScreenManager.IsProvidedByCurrentApplication)
            {
                var lockScreenUpdateData = lockScreenUpdateDataProvider.GetLockScreenUpdateData();
                if (lockScreenUpdateData != null)
                {
                    Uri lockImageUri = null;

                    // WriteableBitmap work must run on the dispatcher thread. When already there,
                    // the call is made directly, because queuing and then waiting would block the
                    // thread that must run the queued work.
                    if (Deployment.Current.Dispatcher.CheckAccess())
                    {
                        lockImageUri = GetLockImageUri(lockScreenUIConfig, lockScreenUpdateData);
                    }
                    else
                    {
                        // From a background thread the work is queued to the dispatcher, and this
                        // thread blocks until the lambda signals; the URI comes back through the
                        // captured local.
                        var evt = new ManualResetEvent(false);
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            lockImageUri = GetLockImageUri(lockScreenUIConfig, lockScreenUpdateData);
                            evt.Set();
                        });
                        evt.WaitOne();              
                        evt.Dispose();

                       BackgroundLogger.LogMemory("Lockscreen after");
                    }
                    
                    if (lockImageUri != null)
                    {
                        // A null URI, from missing data or a caught exception, skips this and logs
                        // the failure instead.
                        Windows.Phone.System.UserProfile.LockScreen.SetImageUri(lockImageUri);
                        return;
                    }
                    else
                    {
                        BackgroundLogger.LogMemory("Lockscreen FAILED");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the LockScreen image URI.
        /// </summary>
        /// <param name="lockScreenUIConfig">The LockScreen UI config.</param>
        /// <param name="lockScreenUpdateData">The LockScreen update data.</param>
        /// <returns>URI of the lock screen image.</returns>
        public Uri GetLockImageUri(LockScreenImageConfig lockScreenUIConfig, LockScreenUpdateData lockScreenUpdateData)
        {
            CommonUtilities.TryFreeMemory();

            // Without a UI element there is nothing to draw, so the method returns null and
            // OnUpdate logs a failure.
            if (lockScreenUpdateData == null
                        || lockScreenUpdateData.LockScreenUIElementInfo == null
                        || lockScreenUpdateData.LockScreenUIElementInfo.UIElement == null)
            {
                return null;
            }

            var uiElementSize = lockScreenUpdateData.LockScreenUIElementInfo.Size;
            var backgroundImageSize = lockScreenUpdateData.BackgroundImageSize;
            Uri lockScreenImageUri = null;
            try
            {
                CommonUtilities.TryFreeMemory();
                UIElement lockScreenImageUIElement = lockScreenUpdateData.LockScreenUIElementInfo.UIElement;
                // The bitmap takes the background size truncated to whole pixels, for example
                // 480.6 becomes 480; the UI element is later drawn into this same bitmap.
                WriteableBitmap lockScreenImageBitmap = new WriteableBitmap((int)backgroundImageSize.Width, (int)backgroundImageSize.Height);

                if (lockScreenUpdateData.BackgroundImageBytes != null)
                {
                    // LoadJpeg decodes the bytes into the bitmap, and the property is then set to
                    // null so the update data no longer holds the array. With no bytes the
                    // background stays a blank bitmap.
                    lockScreenImageBitmap.LoadJpeg(new MemoryStream(lockScreenUpdateData.BackgroundImageBytes));
                    lockScreenUpdateData.BackgroundImageBytes = null;
                    lockScreenImageBitmap.Invalidate(); // Need to ivoke Invalidate explicitly
                }

                CommonUtilities.TryFreeMemory();

                if (lockScreenImageUIElement != null)
                {
                    // Render draws the element on top of the background with no transform;
                    // Invalidate is needed before the pixels show it.
                    lockScreenImageBitmap.Render(lockScreenImageUIElement, null);
                    lockScreenImageBitmap.Invalidate(); // Need to ivoke Invalidate explicitly
                    // This clears only the local parameter; the caller's reference to the data is
                    // unchanged.
                    lockScreenUpdateData = null;
                }

                CommonUtilities.TryFreeMemory();

                //lock screen image is created. now save it to isolated storage
                string lockScreenImageFileName = GetLockImageFileName(lockScreenUIConfig);
                // Combines the isostore scheme, the LOCK_SCREEN root and the rotated file name
                // into the path handed to ImageHelper.
                string lockScreenImageFilePath = Path.Combine(lockScreenUIConfig.StorageScheme, lockScreenUIConfig.ImageRootDir, lockScreenImageFileName);
                IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();

                // The folder is created when it does not exist yet, so the save below has
                // somewhere to write.
                if (!isolatedStorageFile.DirectoryExists(lockScreenUIConfig.ImageRootDir))
                {
                    isolatedStorageFile.CreateDirectory(lockScreenUIConfig.ImageRootDir);
                }

                // Encode BackgroundImage to JPEG and write to storage
                ImageHelper.SaveWriteableBitmapAsJpegToStorage(lockScreenImageBitmap, lockScreenUIConfig, lockScreenImageFilePath, backgroundImageSize);
                lockScreenImageBitmap = null;//hint GC
                CommonUtilities.TryFreeMemory();

                lockScreenImageUri = new Uri(String.Format("{0}{1}/{2}", @"ms-appdata:///Local", lockScreenUIConfig.ImageRootDir, lockScreenImageFileName));
            }
            catch (Exception ex)
            {
                // Any failure while decoding, drawing or saving is logged and leaves the URI null.
                BackgroundLogger.OnException(ex, "GetLockImageUri");
            }
            return lockScreenImageUri;
        }

        /// <summary>
        /// Overlay the UI element bitmap on the background image bitmap
        /// </summary>
        /// <param name="uiElementSize">UI element size</param>
        /// <param name="uiElementBitmap">UI element bitmap</param>
        /// <param name="backgroundImageSize">Background image size</param>
        /// <param name="backgroundImageBitmap">Background image bitmap</param>
        /// <param name="lockScreenUpdateData">lockscreen update data</param>
        private void OverlayUIElementBitmapOnBackgroundImageBitmap(Size uiElementSize, WriteableBitmap uiElementBitmap, Size backgroundImageSize, WriteableBitmap backgroundImageBitmap, LockScreenUpdateData lockScreenUpdateData)
        {
            // Copies pixels from the element bitmap into the background bitmap; Pixels arrays are
            // row-major, so row i and column j sit at i times that bitmap's row width plus j.
            for (int i = 0; i < (int)uiElementSize.Width; i++)
            {
                for (int j = 0; j < (int)uiElementSize.Width; j++)
                {
                    if (lockScreenUpdateData.FlowDirection.Equals(FlowDirection.RightToLeft))
                    {
                        backgroundImageBitmap.Pixels.SetValue(uiElementBitmap.Pixels[i * (int)uiElementSize.Width + j], i * (int)backgroundImageSize.Width + (j + (int)backgroundImageSize.Width - (int)backgroundImageSize.Width));
                    }
                    else
                    {
                        backgroundImageBitmap.Pixels.SetValue(uiElementBitmap.Pixels[i * (int)uiElementSize.Width + j], i * (int)backgroundImageSize.Width + j);
                    }
                }
            }
        }

        /// <summary>
        /// Flip the background image if right to left.
        /// </summary>
        /// <param name="backgroundImageBitmap">Background Image Bitmap</param>
        /// <param name="backgroundImageSize">Background Image Size</param>
        /// <param name="lockScreenUpdateData">LockScreen update data</param>
        private void HandleRTL(WriteableBitmap backgroundImageBitmap, Size backgroundImageSize, LockScreenUpdateData lockScreenUpdateData)
        {
            // Mirrors the background horizontally only for RightToLeft flow; left-to-right data is
            // left unchanged.
            if (lockScreenUpdateData.FlowDirection.Equals(FlowDirection.RightToLeft))
            {
                ImageHelper.ReverseBitmapRightToLeft(backgroundImageBitmap, backgroundImageSize);
            }
        }

        /// <summary>
        /// Get the Lockscreen image file name.
        /// </summary>
        /// <param name="config">LockScreen UI Config</param>
        /// <returns>Returns the name of the LockScreen image file</returns>
        private static string GetLockImageFileName(LockScreenImageConfig config)
        {
            // Picks the slot after the newest file, wrapping at LockScreenImageCount.
            // LOCKSCREEN3.JPG has 15 characters, and the one 5 from the end is 3, so (3 + 1) % 5
            // gives LOCKSCREEN4.JPG. LOCKSCREEN4.JPG wraps to LOCKSCREEN0.JPG.
            string fileName = GetLastLockScreenFileName(config);
            // With no earlier file, or a name of five characters or fewer, slot 0 is used.
            string val = "0";

            if (!string.IsNullOrEmpty(fileName) && fileName.Length > 5)
            {
                var number = fileName.Substring(fileName.Length - 5, 1);
                int num;
                // If that character is not a digit, TryParse leaves num at 0 and slot 1 is chosen.
                int.TryParse(number, out num);
                int id = (num + 1) % (config.LockScreenImageCount);
                val = id.ToString();
            }

            return config.LockScreenFileNameBase + val + config.LockScreenFileExtension;
        }

        /// <summary>
        /// Get the last modified Lockscreen file name
        /// </summary>
        /// <param name="config">LockScreen UI Config</param>
        /// <returns>Returns the newest Lockscreen file name</returns>
        private static string GetLastLockScreenFileName(LockScreenImageConfig config)
        {
            // Returns the bare name of the most recently written image in the lock screen folder,
            // or an empty string when the folder or any matching file is absent.
            IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
            string maxLastLockScreenFileName = null;
            DateTimeOffset maxLastWriteTime = new DateTimeOffset();

            //if directory not exists return empty string
            if (!isolatedStorageFile.DirectoryExists(config.ImageRootDir))
            {
                return string.Empty;
            }

            // GetFileNames returns names without their directory, so the directory is prefixed
            // again before each write time is read.
            string[] filesFullPath = isolatedStorageFile.GetFileNames(config.ImageRootDir + "\\" + "*" + config.ImageExtension);
            if (filesFullPath == null || filesFullPath.Length == 0)
            {
                return string.Empty;
            }
            foreach (var filePath in filesFullPath)
            {
                var time = isolatedStorageFile.GetLastWriteTime(config.ImageRootDir + "/" + filePath);
                // The first file seeds the maximum; after that only a strictly later time replaces
                // it, so on equal times the earlier listed file is kept.
                if (maxLastLockScreenFileName == null)
                {
                    maxLastLockScreenFileName = filePath;
                    maxLastWriteTime = time;
                }

                else
                {
                    if (time > maxLastWriteTime)
                    {
                        maxLastLockScreenFileName = filePath;
                        maxLastWriteTime = time;
                    }
                }
            }
            return maxLastLockScreenFileName;
        }
    }
}

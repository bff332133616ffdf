/*
 * Renders UI elements into bitmaps and writes them as JPEG files to isolated storage, returning a
 * URI made from the configured storage scheme and the file path. SaveUIElementAsJpegToStorage can
 * paint a JPEG background, renders the element over it, makes sure the root directory exists, and
 * then hands off to SaveWriteableBitmapAsJpegToStorage. That method writes only when the bitmap's
 * pixel size matches the requested size. Failures are logged and give a null URI. Two pixel
 * helpers mirror a bitmap in place and crop the top-left corner of a decoded JPEG.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using BackgroundServices.Utils;

namespace BackgroundServices.UI
{
    /// <summary>
    /// Helper class for Image maniupulations
    /// </summary>
    public class ImageHelper
    {
        /// <summary>
        /// for commands that need UI elements (e.g., text) try 
        /// UpdateLayout, a broadcast call, before saving to storage
        /// </summary>
        public static Uri SaveUIElementAsJpegToStorage(UIElementInfo uiElementInfo, ImageConfig config, IsolatedStorageFile isolatedStorageFile)
        {
            Uri imageUri = null;

            // A null element, or a null or empty file name, skips all work and returns null.
            if (uiElementInfo != null && uiElementInfo.UIElement != null &&
                uiElementInfo.ImageFileName != null && uiElementInfo.ImageFileName != string.Empty)
            {
                try
                {
                    WriteableBitmap image = new WriteableBitmap((int)uiElementInfo.Size.Width, (int)uiElementInfo.Size.Height);

                    // Background bytes, when given, are decoded into the bitmap first, so the
                    // element rendered next is drawn on top of them.
                    if (uiElementInfo.ImageBytes != null)
                    {
                        image.LoadJpeg(new MemoryStream(uiElementInfo.ImageBytes));
                        image.Invalidate();
                    }
                    image.Render(uiElementInfo.UIElement, null);
                    image.Invalidate();

                    if (!isolatedStorageFile.DirectoryExists(config.ImageRootDir))
                    {
                        isolatedStorageFile.CreateDirectory(config.ImageRootDir);
                    }
                    var imagePath = string.Format("{0}/{1}", config.ImageRootDir, uiElementInfo.ImageFileName);
                    // The path is the root directory and the file name joined by a slash; for
                    // example, root "tiles" and name "a.jpg" give "tiles/a.jpg".
                    imageUri = ImageHelper.SaveWriteableBitmapAsJpegToStorage(image, config, imagePath, uiElementInfo.Size);

                    // Dropping the reference before forcing a collection lets the bitmap's pixel
                    // memory be reclaimed before the method returns.
                    image = null;
                    CommonUtilities.TryFreeMemory();

                }
                catch (Exception e)
                {
                    BackgroundLogger.OnException(e);
                }
            }

            return imageUri;
        }

        public static Uri SaveWriteableBitmapAsJpegToStorage(WriteableBitmap bitmap, ImageConfig config, string imageFilePath, Size size)
        {
            Uri imageUri = null;

            if (bitmap != null && imageFilePath != null && imageFilePath != string.Empty)
            {
                try
                {
                    var isf = IsolatedStorageFile.GetUserStoreForApplication();

                    using (var imageStream = new IsolatedStorageFileStream(imageFilePath, FileMode.Create, isf))
                    {
                        // Sizes are compared after truncating the requested size to int. On a
                        // mismatch the file has already been created by FileMode.Create, so it is
                        // left empty, and null is returned.
                        if (bitmap.PixelHeight == (int)size.Height && bitmap.PixelWidth == (int)size.Width)
                        {
                            bitmap.SaveJpeg(imageStream, bitmap.PixelWidth, bitmap.PixelHeight, 0, config.JpegQuality);
                            // The scheme string and the path are joined with no separator, so the
                            // scheme must carry its own.
                            imageUri = new Uri(string.Format("{0}{1}", config.StorageScheme, imageFilePath));
                        }
                        // else image generation failed, return null

                        imageStream.Close();
                    }
                }
                catch (Exception e)
                {
                    BackgroundLogger.OnException(e);
                }
            }
            return imageUri;
        }

        /// <summary>
        /// Each pixel in the left half of a row is swapped with its mirror. For a width of 5,
        /// column 0 swaps with column 4 and column 1 with column 3, while column 2 stays put.
        /// Indices come from size, not from the bitmap, so size must not exceed the bitmap's
        /// dimensions.
        /// </summary>
        public static void ReverseBitmapRightToLeft(WriteableBitmap bitmap, Size size)
        {
            if (bitmap != null)
            {
                for (int row = 0; row < (int)size.Height; row++)
                {
                    for (int col = 0; col < (int)size.Width / 2; col++)
                    {
                        int left = (int)size.Width * row + col;
                        int right = (int)size.Width * row + ((int)size.Width - col - 1);
                        int tempPixel = bitmap.Pixels[left];
                        bitmap.Pixels.SetValue(bitmap.Pixels[right], left);
                        bitmap.Pixels.SetValue(tempPixel, right);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the top-left reducedSize region of the decoded JPEG, or returns null for null or
        /// empty bytes. With an original width of 200 and a reduced width of 100, the pixel at row
        /// 1, column 3 is read from index 203 and written to index 103.
        /// </summary>
        public static WriteableBitmap CropImage(byte[] imageBytes, Size originalSize, Size reducedSize)
        {
            if (imageBytes == null || imageBytes.Length <= 0)
            {
                return null;
            }

            // The pixel indices below assume the decoded image has exactly originalSize.Width
            // columns.
            WriteableBitmap originalBitmap = new WriteableBitmap((int)originalSize.Width, (int)originalSize.Height);
            originalBitmap.LoadJpeg(new MemoryStream(imageBytes));

            WriteableBitmap reducedBitmap = new WriteableBitmap((int)reducedSize.Width, (int)reducedSize.Height);
            for (int row = 0; row < (int)reducedSize.Height; row++)
            {
                for (int col = 0; col < (int)reducedSize.Width; col++)
                {
                    reducedBitmap.Pixels.SetValue(originalBitmap.Pixels[row * (int)originalSize.Width + col], row * (int)reducedSize.Width + col);
                }
            }

            originalBitmap = null;
            CommonUtilities.TryFreeMemory();

            return reducedBitmap;
        }
    }
}

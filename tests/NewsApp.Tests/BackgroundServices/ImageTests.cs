/*
 * Tests the background image code through its public calls: the lock-screen update handler,
 * mirroring and cropping bitmaps, and saving a rendered element as a JPEG in isolated storage.
 * Every test image comes from one generator that paints the left half red and the right half blue.
 * That way a single pixel check shows which region reached the output. The lock-screen tests share
 * the static LockScreenManager flag and LockScreen image URI, so each test sets them before
 * running the handler.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BackgroundServices.LockScreenManagement;
using BackgroundServices.TileMgmt;
using BackgroundServices.UI;
using Windows.Phone.System.UserProfile;
using Xunit;

namespace NewsApp.Tests.BackgroundServices
{
    public class ImageTests
    {
        /// <summary>
        /// Packed ARGB values with full alpha. Results are checked with IsRed rather than by
        /// equality, because JPEG encoding shifts the colours.
        /// </summary>
        private const int Red = unchecked((int)0xFFFF0000);
        private const int Blue = unchecked((int)0xFF0000FF);

        /// <summary>A JPEG whose left half is red and right half blue.</summary>
        private static byte[] Jpeg(int width, int height)
        {
            var bitmap = new WriteableBitmap(width, height);
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                // i % width is the column. For width 48, columns 0 to 23 are red and 24 to 47
                // blue; with an odd width the middle column goes blue.
                bitmap.Pixels[i] = i % width < width / 2 ? Red : Blue;
            }

            var stream = new MemoryStream();
            bitmap.SaveJpeg(stream, width, height, 0, 100);
            return stream.ToArray();
        }

        private static bool IsRed(int pixel)
        {
            // Bits 16 to 23 hold red and bits 0 to 7 blue. The loose thresholds accept red after
            // lossy compression but reject the blue half.
            return ((pixel >> 16) & 0xFF) > 200 && (pixel & 0xFF) < 60;
        }

        private class LockScreenImage : ILockScreenUpdateDataProvider
        {
            public int Calls { get; private set; }

            public LockScreenUpdateData GetLockScreenUpdateData()
            {
                Calls++;
                return new LockScreenUpdateData
                {
                    LockScreenUIElementInfo = new LockScreenUIElementInfo { UIElement = new TextBlock { Text = "Storm" }, Size = new Size(48, 20) },
                    BackgroundImageBytes = Jpeg(48, 80),
                    BackgroundImageSize = new Size(48, 80)
                };
            }
        }

        [Fact]
        public void LockScreenImageIsWrittenUnderFiveRotatingNamesAndSet()
        {
            LockScreenManager.IsProvidedByCurrentApplication = true;
            // Six runs, each with a new handler. The name cycles through slots 0 to 4 and wraps to
            // 0, so the rotation is kept outside the handler instance.
            foreach (var slot in new[] { 0, 1, 2, 3, 4, 0 })
            {
                new LockScreenUpdateTaskHandler().OnUpdate(new LockScreenImageConfig(), new LockScreenImage());

                Assert.Equal("ms-appdata:///Local/Shared/ShellContent/LOCK_SCREEN/LOCKSCREEN" + slot + ".JPG", LockScreen.GetImageUri().ToString());
            }

            // Slot 0 was written twice. Reading it back checks the last write's height and that
            // the top-left pixel came from the red half.
            var image = TileTests.ReadJpeg("/Shared/ShellContent/LOCK_SCREEN/LOCKSCREEN0.JPG");
            Assert.Equal(80, image.PixelHeight);
            Assert.True(IsRed(image.Pixels[0]));
        }

        [Fact]
        public void LockScreenIsLeftAloneWhenTheAppIsNotItsProvider()
        {
            // Clears any URI left by an earlier test, so the null check below can only mean that
            // this run set nothing.
            LockScreen.SetImageUri(null);
            LockScreenManager.IsProvidedByCurrentApplication = false;
            var provider = new LockScreenImage();

            new LockScreenUpdateTaskHandler().OnUpdate(new LockScreenImageConfig(), provider);

            Assert.Null(LockScreen.GetImageUri());
            // Zero calls shows that the provider check comes before any data is built.
            Assert.Equal(0, provider.Calls);
        }

        [Fact]
        public void ReverseMirrorsEachRow()
        {
            var bitmap = new WriteableBitmap(3, 2);
            new[] { 1, 2, 3, 4, 5, 6 }.CopyTo(bitmap.Pixels, 0);

            ImageHelper.ReverseBitmapRightToLeft(bitmap, new Size(3, 2));

            // The 3x2 pixels are stored row by row. Each row of three is reversed in place and the
            // row order is kept.
            Assert.Equal(new[] { 3, 2, 1, 6, 5, 4 }, bitmap.Pixels);
        }

        [Fact]
        public void CropKeepsTheTopLeftRegion()
        {
            // The left 16 columns of the 32x8 source are red, so an 8x8 crop from the top-left
            // lies wholly inside them.
            var cropped = ImageHelper.CropImage(Jpeg(32, 8), new Size(32, 8), new Size(8, 8));

            Assert.Equal(64, cropped.Pixels.Length);
            Assert.All(cropped.Pixels, pixel => Assert.True(IsRed(pixel)));
            // Empty image bytes give null instead of an exception.
            Assert.Null(ImageHelper.CropImage(new byte[0], new Size(32, 8), new Size(8, 8)));
        }

        [Fact]
        public void UIElementIsSavedAsJpegOnlyWithANameAndTheExpectedSize()
        {
            var config = new TileImageConfig();
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            var info = new UIElementInfo { UIElement = new StackPanel(), ImageFileName = "saved.jpg", Size = new Size(32, 8), ImageBytes = Jpeg(32, 8) };

            Assert.Equal(new Uri("isostore:/Shared/ShellContent/TILES/saved.jpg"), ImageHelper.SaveUIElementAsJpegToStorage(info, config, store));
            Assert.True(IsRed(TileTests.ReadJpeg("/Shared/ShellContent/TILES/saved.jpg").Pixels[0]));

            info.ImageBytes = Jpeg(16, 8);
            // Bytes 16 pixels wide against a stated Size of 32 give null. An empty file name,
            // below, also gives null.
            Assert.Null(ImageHelper.SaveUIElementAsJpegToStorage(info, config, store));
            info.ImageFileName = string.Empty;
            Assert.Null(ImageHelper.SaveUIElementAsJpegToStorage(info, config, store));
        }
    }
}

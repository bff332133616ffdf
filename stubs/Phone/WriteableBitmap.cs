// Stand-in for the phone's WriteableBitmap: ARGB pixels; JPEG decode and encode through SkiaSharp.
// Render draws nothing: the phone's renderer is not rebuilt.
using System.IO;
using System.Linq;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        /// <summary>Sized from the element's Width and Height.</summary>
        public WriteableBitmap(UIElement element, Transform transform)
            : this(PixelsOf((element as FrameworkElement)?.Width), PixelsOf((element as FrameworkElement)?.Height))
        {
        }

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        public int[] Pixels { get; private set; }

        public void Render(UIElement element, Transform transform)
        {
        }

        public void Invalidate()
        {
        }

        /// <summary>Takes the size and pixels of the JPEG.</summary>
        public void LoadJpeg(Stream source)
        {
            using (var bitmap = SKBitmap.Decode(source))
            {
                if (bitmap == null)
                {
                    throw new ArgumentException("not a JPEG image");
                }

                PixelWidth = bitmap.Width;
                PixelHeight = bitmap.Height;
                Pixels = bitmap.Pixels.Select(color => (int)(uint)color).ToArray();
            }
        }

        /// <summary>Encodes the pixels, scaled to the target size, as a JPEG.</summary>
        public void SaveJpeg(Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            // Pixels are read here as unpremultiplied BGRA, while the phone's Pixels hold
            // premultiplied ARGB. A partly transparent pixel therefore encodes differently; opaque
            // JPEG pixels come out the same either way.
            using (var bitmap = new SKBitmap(new SKImageInfo(PixelWidth, PixelHeight, SKColorType.Bgra8888, SKAlphaType.Unpremul)))
            {
                bitmap.Pixels = Pixels.Select(pixel => (SKColor)(uint)pixel).ToArray();
                var target = targetWidth == PixelWidth && targetHeight == PixelHeight ? bitmap : bitmap.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear));
                using (var data = target.Encode(SKEncodedImageFormat.Jpeg, quality))
                {
                    data.SaveTo(targetStream);
                }

                if (target != bitmap)
                {
                    target.Dispose();
                }
            }
        }

        private static int PixelsOf(double? length)
        {
            return length.HasValue && !double.IsNaN(length.Value) ? (int)length.Value : 0;
        }
    }
}

using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;

namespace BackgroundServices.UI
{
    /// <summary>
    /// Tile Configuration
    /// </summary>
    public class ImageConfig
    {
        /// <summary>
        /// Storage Scheme
        /// </summary>
        public virtual string StorageScheme
        {
            // Scheme prefix for isolated-storage paths, joined directly in front of a path that
            // starts with '/'.
            get { return @"isostore:"; }
        }

        /// <summary>
        /// Tile Image Root Directory
        /// </summary>
        public virtual string ImageRootDir
        {
            get
            {
                // Shell tile and lock screen images must live under /Shared/ShellContent for the
                // shell to read them.
                return @"/Shared/ShellContent";
            }
        }

        /// <summary>
        /// Tile Property constants from Manifest XML
        /// </summary>
        public virtual string ImageExtension
        {
            get
            {
                return ".jpg";
            }
        }

        /// <summary>
        /// Gets Jpeg Image Quality.
        /// </summary>
        public virtual int JpegQuality
        {
            get
            {
                // Full JPEG quality, the largest output size.
                return 100;
            }
        }
    }
}

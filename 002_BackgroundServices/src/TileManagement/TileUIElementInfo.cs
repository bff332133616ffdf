using System;
using System.Windows;

namespace BackgroundServices.TileManagement
{
    public class TileUIElementInfo
    {
        /// <summary>
        /// Gets or sets UIElement
        /// </summary>
        public UIElement UIElement { get; set; }

        /// <summary>
        /// Expiry time for the JPEG on disk; DateTime.MaxValue means it is kept.
        /// </summary>
        public DateTime TTL { get; set; } //TTL  to remove old jpg images

        /// <summary>
        /// Gets or sets image file name
        /// </summary>
        public string ImageFileName { get; set; }
    }
}

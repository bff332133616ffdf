using System;
using System.Windows;

namespace BackgroundServices.UI
{
    /// <summary>
    /// User interface element information
    /// </summary>
    public class UIElementInfo
    {
        /// <summary>
        /// Gets or sets UIElement
        /// </summary>
        public UIElement UIElement { get; set; }

        /// <summary>
        /// Gets or sets expiresat
        /// </summary>
        public DateTime ExpiresAt { get; set; }

        /// <summary>
        /// Gets or sets the name of the image file.
        /// </summary>
        /// <value>The name of the image file.</value>
        public string ImageFileName { get; set; }

        /// <summary>
        /// Gets or sets image size
        /// </summary>
        public Size Size { get; set; }

        /// <summary>
        /// image bytes.
        /// </summary>
        public byte[] ImageBytes;
    }
}

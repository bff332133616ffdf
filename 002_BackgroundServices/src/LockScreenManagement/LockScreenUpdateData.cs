using System.Windows;

namespace BackgroundServices.LockScreenManagement
{
    /// <summary>
    /// Input for one lock screen render: the overlay element, the background JPEG bytes, and the
    /// bitmap size to use.
    /// </summary>
    public class LockScreenUpdateData
    {
        /// <summary>
        /// Gets or sets LockScreen UI element
        /// </summary>
        public LockScreenUIElementInfo LockScreenUIElementInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets flow direction.
        /// </summary>
        public FlowDirection FlowDirection { get; set; }

        /// <summary>
        /// Gets or sets Background image bytes
        /// </summary>
        public byte[] BackgroundImageBytes { get; set; }

        /// <summary>
        /// Gets or sets Background Image size
        /// </summary>
        public Size BackgroundImageSize { get; set; }
        
    }
}

using System;

namespace BackgroundServices.UI
{
    /// <summary>
    /// Indicates Live tile template types.
    /// </summary>
    public enum TileTemplateType
    {
        /// <summary>
        /// Indicates Flip Tile Template Type
        /// </summary>
        Flip,
        /// <summary>
        /// Indicates Cyclic Tile Template Type
        /// </summary>
        Cyclic,
        /// <summary>
        /// Indicates Iconic Tile Template Type
        /// </summary>
        Iconic
    }
}

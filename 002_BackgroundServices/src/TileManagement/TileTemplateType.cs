using System;

namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Indicates Live tile template types.
    /// </summary>
    public enum TileTemplateType
    {
        /// <summary>
        /// Indicates Flip Tile Template Type
        /// </summary>
        FLIP = 0,
        /// <summary>
        /// Indicates Cyclic Tile Template Type
        /// </summary>
        CYCLIC = 1,
        /// <summary>
        /// Indicates Iconic Tile Template Type
        /// </summary>
        ICONIC = 2
    }
}

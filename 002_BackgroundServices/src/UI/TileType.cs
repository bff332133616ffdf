using System;

namespace BackgroundServices.UI
{
    /// <summary>
    /// Indicates Tile Type.
    /// </summary>
    public enum TileType
    {
        /// <summary>
        /// Indicates that tile is primary.
        /// </summary>
        Primary,

        /// <summary>
        /// Indicates that tile is secondary.
        /// </summary>
        Secondary
    }
}

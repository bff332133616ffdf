using System;

namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Indicates Tile Type.
    /// </summary>
    public enum TileType
    {
        /// <summary>
        /// Indicates that tile is primary.
        /// </summary>
        PRIMARY = 0,

        /// <summary>
        /// Indicates that tile is secondary.
        /// </summary>
        SECONDARY = 1
    }
}

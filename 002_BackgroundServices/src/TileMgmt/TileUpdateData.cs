using System;
using BackgroundServices.UI;

namespace BackgroundServices.TileMgmt
{
    /// <summary>
    /// Object containing all the TileUpdateData. Used for reference and storing mapping between tileId.
    /// </summary>
    public class TileUpdateData
    {
        /// <summary>
        /// Key for the cache entry and for finding the pinned tile.
        /// </summary>
        public string TileId { get; set; }

        public TileType TileType { get; set; }

        public string NavigationUri { get; set; }

        public TileTemplateType TileTemplateType { get; set; }

        public ITileInfoProvider TileInfoProvider { get; set; }
    }
}

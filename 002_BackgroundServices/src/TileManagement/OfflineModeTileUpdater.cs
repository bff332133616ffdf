/*
 * Refreshes a tile without the network by handing its id to a new TileUpdateHelper built on the
 * given TileCacheManager, passing null as the second argument; TileManager uses it when no network
 * is available.
 */
using BackgroundServices.Utils;
using Microsoft.Phone.Shell;

namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Handles offline tile update.
    /// </summary>
    internal class OfflineModeTileUpdater
    {
        /// <summary>
        /// Tile cache manager.
        /// </summary>
        private TileCacheManager tileCacheManager;

        public OfflineModeTileUpdater(TileCacheManager tileCacheManager)
        {
            this.tileCacheManager = tileCacheManager;
        }

        public void UpdateTile(string tileId)
        {
                TileUpdateHelper helper = new TileUpdateHelper(this.tileCacheManager);
                helper.UpdateTile(tileId, null);
        }
    }
}

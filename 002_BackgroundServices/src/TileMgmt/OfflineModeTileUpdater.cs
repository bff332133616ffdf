/*
 * Refreshes a tile from cached data alone: each call makes a TileUpdateHelper over the cache
 * manager given at construction and asks it to update the tile with that id.
 */
using BackgroundServices.Utils;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

namespace BackgroundServices.TileMgmt
{
    /// <summary>
    /// Updates tiles by only considering cached data from Tile cache
    /// </summary>
    class OfflineModeTileUpdater
    {
        TileCacheManager tileCacheManager;

        public OfflineModeTileUpdater(TileCacheManager tileCacheManager)
        {
            this.tileCacheManager = tileCacheManager;
        }

        public void UpdateTile(string tileId)
        {
            TileUpdateHelper tileUpdateHelper = new TileUpdateHelper(tileCacheManager);

            tileUpdateHelper.UpdateTile(tileId);
        }
    }
}

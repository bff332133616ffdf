using System;
using System.Linq;
using BackgroundServices.Utils;
using Microsoft.Phone.Shell;

namespace BackgroundServices.TileMgmt
{
    /// <summary>
    /// Updates one pinned tile with the next unexpired data from the tile cache; the cache manager
    /// is supplied by the caller.
    /// </summary>
    public class TileUpdateHelper
    {
        private TileCacheManager tileCacheManager;

        public TileUpdateHelper(TileCacheManager tileCacheManager)
        {
            this.tileCacheManager = tileCacheManager;
        }

        public void UpdateTile(string tileId, string navigationUri = null)
        {
            ShellTile tileToUpdate;

            // The primary tile is taken as the first entry in ActiveTiles; a secondary tile is
            // matched by a part of its navigation URI that ends where a query value ends, or else
            // by the tileId in it.
            if (tileId.Equals(TileConfigConstants.PrimaryTileId))
            {
                tileToUpdate = ShellTile.ActiveTiles.FirstOrDefault();
            }
            else if (navigationUri != null)
            {
                // An unpinned secondary tile is not found and is left alone.
                tileToUpdate = ShellTile.ActiveTiles.FirstOrDefault(
                    x => (x.NavigationUri + "&").Contains(navigationUri + "&"));
            }
            else
            {
                tileToUpdate = ShellTile.ActiveTiles.FirstOrDefault(
                    x => tileId.Equals(CommonUtilities.ExtractValueForKey(x.NavigationUri, "tileId")));
            }

            // The cached data is passed straight to Update, so the cache decides what the tile
            // shows; a tile with no cached data keeps what it shows.
            var nextTileData = tileCacheManager.GetUnexpiredTileUpdateData(tileId);

            if (tileToUpdate != null && nextTileData != null)
            {
                tileToUpdate.Update(nextTileData);
            }
        }
    }
}

using System;
using System.Linq;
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
            // matched by a substring of its navigation URI.
            if (tileId.Equals(TileConfigConstants.PrimaryTileId))
            {
                tileToUpdate = ShellTile.ActiveTiles.FirstOrDefault();
            }
            else if (navigationUri != null)
            {
                // First throws when no pinned tile's URI contains the value, so an unpinned
                // secondary tile makes this method throw.
                tileToUpdate = ShellTile.ActiveTiles.First(
                    x => x.NavigationUri.ToString().Contains(navigationUri));
            }
            else
            {
                tileToUpdate = ShellTile.ActiveTiles.First(
                    x => x.NavigationUri.ToString().Contains(tileId));
            }

            // The cached data is passed straight to Update, so the cache decides what the tile
            // shows.
            var nextTileData = tileCacheManager.GetUnexpiredTileUpdateData(tileId);

            tileToUpdate.Update(nextTileData);
        }
    }
}

using System.Collections.Generic;
using System.Windows;

namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Interface wtih service contract for Tile update data provider
    /// </summary>
    public interface ITileUpdateDataProvider
    {
        /// <summary>
        /// Gets the tile update data for primary tile.
        /// </summary>
        /// <returns>Tile update data for primary tile.</returns>
        TileUpdateData GetTileUpdateDataForPrimaryTile();
        
        /// <summary>
        /// Gets the enumerator for secondary tiles.
        /// </summary>
        /// <returns>Enumerator for secondary tiles or null.</returns>
        IEnumerable<TileUpdateData> GetTileUpdateDataForSecondaryTiles();

        /// <summary>
        /// Gets the tile updata data for watch list tile if enabled.
        /// </summary>
        /// <returns>Tile update data for watch list tile</returns>
        IEnumerable<TileUpdateData> GetUpdateDataForWatchListTile();
    }
}

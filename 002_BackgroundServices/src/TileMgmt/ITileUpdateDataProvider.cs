/*
 * Supplies update data for the primary tile and an enumerator over secondary-tile update data.
 */
using System.Collections.Generic;

namespace BackgroundServices.TileMgmt
{
    public interface ITileUpdateDataProvider
    {
        TileUpdateData GetTileUpdateDataForPrimaryTile();

        IEnumerator<TileUpdateData> GetTileUpdateDataEnumeratorForSecondaryTiles();
    }
}

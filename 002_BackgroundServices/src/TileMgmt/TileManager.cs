using BackgroundServices.UI;
using BackgroundServices.Utils;
using Microsoft.Phone.Shell;
using System.Collections.Generic;

namespace BackgroundServices.TileMgmt
{
    /// <summary>
    /// Responsible for preparing tile data and updates both default and secondary tiles, when app is in background mode.
    /// </summary>
    public class TileManager
    {
        private TileCacheManager tileCacheManager;

        //The TileUpdateDataProvider gives a list of items that can be used to create the TileData to update the tile
        ITileUpdateDataProvider tileUpdateDataProvider;

        TileImageConfig tileImageConfig;

        public TileManager(ITileUpdateDataProvider tileUpdateDataProvider, TileCacheManager tileCacheManager, TileImageConfig tileUIConfig)
        {
            this.tileCacheManager = tileCacheManager;
            this.tileUpdateDataProvider = tileUpdateDataProvider;
            this.tileImageConfig = tileUIConfig;
        }

        /// <summary>
        /// Falls back to the cache when there is no provider or it returns no data for the primary
        /// tile.
        /// </summary>
        public void UpdatePrimaryTile()
        {
            TileUpdateData tileUpdateData = tileUpdateDataProvider != null ? tileUpdateDataProvider.GetTileUpdateDataForPrimaryTile() : null;

            if (tileUpdateDataProvider != null && tileUpdateData != null)
            {
                TileManagerHelper tileManagerHelper = new TileManagerHelper(tileCacheManager, tileImageConfig);
                tileManagerHelper.UpdateTile(tileUpdateData);
            }
            else
            {
                OfflineModeTileUpdater offlineModeTileUpdater = new OfflineModeTileUpdater(tileCacheManager);
                offlineModeTileUpdater.UpdateTile(TileConfigConstants.PrimaryTileId);
            }
        }

        /// <summary>
        /// Updates a secondary Tile to the start page
        /// </summary>
        public void UpdateSecondaryTiles()
        {
            // A null enumerator from the provider skips secondary tiles entirely, even the offline
            // refresh from cache; without a provider, as for the primary tile, they are refreshed
            // from the cache.
            IEnumerator<TileUpdateData> tileUpdateDataEnumerator = tileUpdateDataProvider != null ? tileUpdateDataProvider.GetTileUpdateDataEnumeratorForSecondaryTiles() : null;
            if (tileUpdateDataEnumerator != null || tileUpdateDataProvider == null)
            {
                // Fresh rendering is chosen only when there is data and a network is available;
                // otherwise every pinned tile with a tileId key is rebuilt from cache.
                if (tileUpdateDataEnumerator != null && System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {

                    TileManagerHelper tileManagerHelper = new TileManagerHelper(tileCacheManager, tileImageConfig);

                    while (tileUpdateDataEnumerator.MoveNext())
                    {
                        tileManagerHelper.UpdateTile(tileUpdateDataEnumerator.Current);
                    }
                }
                else
                {
                    //No network. This app is running in off-line mode.
                    OfflineModeTileUpdater offlineModeTileUpdater = new OfflineModeTileUpdater(tileCacheManager);
                    foreach (var shellTile in ShellTile.ActiveTiles)
                    {
                        string tileId = CommonUtilities.ExtractValueForKey(shellTile.NavigationUri, "tileId");
                        // Tiles whose navigation URI has no tileId key are left untouched.
                        if (!string.IsNullOrEmpty(tileId))
                        {
                            offlineModeTileUpdater.UpdateTile(tileId);
                        }
                    }
                }
            }
        }
    }
}

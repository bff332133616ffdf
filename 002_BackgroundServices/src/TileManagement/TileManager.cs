/*
 * Chooses how to refresh tiles based on network availability. With a network, fresh TileUpdateData
 * from the ITileUpdateDataProvider is rendered and applied through a TileManagerHelper built on
 * TileCacheManager.Instance(). Without one, OfflineModeTileUpdater reapplies cached state using
 * the cache manager passed to the constructor. ExtractIdByType reads a query parameter from a
 * tile's navigation URI, which is how offline updates find each pinned tile's id.
 */
using System;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using System.Windows;
using Microsoft.Phone.Shell;

namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Tile Manager class.
    /// </summary>
    public class TileManager
    {
        /// <summary>
        /// TileCacheManager instance
        /// </summary>
        private TileCacheManager tileCacheManager;

        /// <summary>
        /// TileUpdateDataProvider instance
        /// </summary>
        private ITileUpdateDataProvider tileUpdateDataProvider;

        /// <summary>
        /// Initializes a new instance of the TileManager class.
        /// </summary>
        /// <param name="tileUpdateDataProvider">Tile data provider instance</param>
        /// <param name="tileCacheManager">Tile cache manager instance</param>
        public TileManager(ITileUpdateDataProvider tileUpdateDataProvider, TileCacheManager tileCacheManager)
        {
            this.tileCacheManager = tileCacheManager;
            this.tileUpdateDataProvider = tileUpdateDataProvider;
        }
      
        /// <summary>
        /// Update the Application Tile
        /// </summary>
        public void UpdateAppTile()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                TileManagerHelper helper = new TileManagerHelper(TileCacheManager.Instance());
                helper.UpdateTile(this.tileUpdateDataProvider.GetTileUpdateDataForPrimaryTile());
            }
            else
            {
                var uptadeTile = new OfflineModeTileUpdater(this.tileCacheManager);
                // Offline, the primary tile is refreshed under the fixed PRIMARY_TILE id without
                // reading any tile's navigation URI.
                uptadeTile.UpdateTile(TileConfigConstants.PrimaryTileId);
            }
        }

        public void UpdateSecondaryTiles(bool isWathlistTile = false)
        {
            // A null list from the provider means no update in either network state; offline, the
            // list is used only for that null check.
            var updateDataList = isWathlistTile ? tileUpdateDataProvider.GetUpdateDataForWatchListTile() : tileUpdateDataProvider.GetTileUpdateDataForSecondaryTiles();
            if (updateDataList != null)
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    TileManagerHelper helper = new TileManagerHelper(TileCacheManager.Instance());

                    foreach (var updateData in updateDataList)
                    {
                        helper.UpdateTile(updateData);
                    }
                }
                else
                {
                    var uptadeTile = new OfflineModeTileUpdater(this.tileCacheManager);
                    // Offline, every pinned tile whose navigation URI carries a tileId parameter
                    // is refreshed, whether or not it is a watchlist tile.
                    foreach (ShellTile tile in ShellTile.ActiveTiles)
                    {
                        string id = ExtractTileId(tile.NavigationUri);

                        if (id != null)
                        {
                            uptadeTile.UpdateTile(id);
                        }
                    }
                }
            }
        }

        public static string ExtractTileId(Uri navigationUri)
        {
            return ExtractIdByType(navigationUri, "tileId");
        }

        public static string ExtractIdByType(Uri navigationUri, string id)
        {
            if (navigationUri != null)
            {
                navigationUri = TileUpdateHelper.getDecodedString(navigationUri);

                // Splits at '?', then '&' and '=', and returns the value of the first parameter
                // whose name matches exactly: ?tileId=Movies&x=1 gives Movies for tileId. A value
                // containing '=' is cut there, so tileId=a=b gives a.
                var uriParams = navigationUri.ToString().Split(new[] { '?' });
                if (uriParams.Length > 1)
                {
                    var queryParams = uriParams[1].Split(new[] { '&' });

                    foreach (string param in queryParams)
                    {
                        string[] parameter = param.Split(new[] { '=' });
                        if (parameter != null && parameter.Length > 1 && parameter[0].Equals(id))
                        {
                            return parameter[1];
                        }
                    }
                }
            }

            // Null when the URI is null, has no query, or lacks the parameter.
            return null;
        }
    }
}

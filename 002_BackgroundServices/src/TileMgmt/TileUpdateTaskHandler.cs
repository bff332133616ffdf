using BackgroundServices.Utils;

namespace BackgroundServices.TileMgmt
{
    /// <summary>
    /// This handles the actions to trigger when there is an update to the Tile
    /// </summary>
    public class TileUpdateTaskHandler
    {
        /// <summary>
        /// The primary tile is updated before the secondary ones, and memory is logged after each,
        /// so the log shows what each stage adds.
        /// </summary>
        public void OnUpdate(TileImageConfig tileUIConfig, ITileUpdateDataProvider tileUpdateDataProvider)
        {
            TileCacheManager tileCacheManager = TileCacheManager.Instance(tileUIConfig);
            TileManager tileManager = new TileManager(tileUpdateDataProvider, tileCacheManager, tileUIConfig);

            tileManager.UpdatePrimaryTile();

            BackgroundLogger.LogMemory("Primary");

            tileManager.UpdateSecondaryTiles();

            BackgroundLogger.LogMemory("Secondary");
        }
    }
}

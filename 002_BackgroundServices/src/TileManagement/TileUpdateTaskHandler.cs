/*
 * Runs one tile refresh pass: it takes the shared tile cache, builds a tile manager from the given
 * data provider and that cache, and updates the app tile before the secondary tiles.
 */
using System.Security;
using BackgroundServices.TileManagement;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;

namespace BackgroundServices.TileManagement
{
    public class TileUpdateTaskHandler
    {
        public void OnUpdate(ITileUpdateDataProvider tileUpdateDataProvider )
        {
            var tileCacheManager = TileCacheManager.Instance();
            TileManager tileManager = new TileManager(tileUpdateDataProvider, tileCacheManager);
            
            tileManager.UpdateAppTile();

            tileManager.UpdateSecondaryTiles(false);
            
        }
    }
  
}

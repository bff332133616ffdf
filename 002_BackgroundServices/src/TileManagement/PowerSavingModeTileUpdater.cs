using BackgroundServices.Utils;
using Microsoft.Phone.Shell;
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;

namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Handles updating of the tile in power saving mode.
    /// </summary>
    internal class PowerSavingModeTileUpdater
    {
        public void UpdateTile(string tileId, string imageFilePath)
        {
            // Matches the tile whose navigation URI holds tileId as its tileId; a tile that is no
            // longer pinned is not found and nothing is updated.
            var tile = ShellTile.ActiveTiles.FirstOrDefault(x => tileId.Equals(TileManager.ExtractTileId(x.NavigationUri)));
            if (tile == null)
            {
                return;
            }

            CycleTileData tileData = new CycleTileData
            {
                CycleImages = new[]{ new Uri(imageFilePath) }
            };
            
            tile.Update(tileData);
            
        }
    }
}

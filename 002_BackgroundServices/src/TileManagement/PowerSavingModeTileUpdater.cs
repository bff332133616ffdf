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
            // Matches the first tile whose navigation URI contains tileId as a substring, so one
            // id that is a prefix of another can pick the wrong tile. First throws when no tile
            // matches.
            var tile = ShellTile.ActiveTiles.First(x => x.NavigationUri.ToString().Contains(tileId));

            CycleTileData tileData = new CycleTileData
            {
                CycleImages = new[]{ new Uri(imageFilePath) }
            };
            
            tile.Update(tileData);
            
        }
    }
}

using System.Windows;

namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Interface which defines the service contracts for Tile UIElementFactory service
    /// </summary>
    internal interface ITileUpdateHelper
    {
        /// <summary>
        /// Updates the tile.
        /// </summary>
        /// <param name="tileUpdateData">Tile update data containing tile's navigation URI and update interface.</param>
        void UpdateTile(TileUpdateData tileUpdateData);
    }
}

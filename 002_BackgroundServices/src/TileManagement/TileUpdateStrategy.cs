namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Indicates tile Update Strategy.
    /// </summary>
    public enum TileUpdateStrategy
    {
        /// <summary>
        /// While deleting the tile, execute the delete action and also create the tile with new URI and StandardTileData.
        /// </summary>
        DeleteAndCreateTileWithData,
        /// <summary>
        /// Only delete the tile.
        /// </summary>
        DeleteTile,
        /// <summary>
        /// Update only the tile data.
        /// </summary>
        UpdateTileData,
        /// <summary>
        /// Update the tile data and delete the tile if delete condition is true.
        /// </summary>
        UpdateTileDataAndDeletePinIfNotRequired
    }
}

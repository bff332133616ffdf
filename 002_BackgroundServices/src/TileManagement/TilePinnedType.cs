namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Indicates Tile Pinned type
    /// </summary>
    public enum TilePinnedType
    {
        /// <summary>
        /// Watch list tile type
        /// </summary>
        WATCHLIST = 0,

        /// <summary>
        /// Watch list item tile type
        /// </summary>
        WATCHLIST_ITEM
    }
}

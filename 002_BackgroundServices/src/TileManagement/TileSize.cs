namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Indicates tile size.
    /// </summary>
    public enum TileSize
    {
        /// <summary>
        /// Small tile size
        /// </summary>
        SMALL = 0,
        /// <summary>
        /// Medium tile size
        /// </summary>
        MEDIUM = 1,
        /// <summary>
        /// Large tile size
        /// </summary>
        LARGE = 2
    }
}

namespace BackgroundServices.UI
{
    /// <summary>
    /// Indicates the side of flip tile.
    /// </summary>
    public enum FlipTileSide
    {
        /// <summary>
        /// Indicates the front side of flip tile.
        /// </summary>
        Front,
        /// <summary>
        /// Indicates the back side of flip tile
        /// </summary>
        Back
    }
}

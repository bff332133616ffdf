using System.Runtime.Serialization;

namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Abstract Tile Data
    /// </summary>
    [DataContract]
    public abstract class TileDataWrapper
    {
        /// <summary>
        /// Gets or sets title.
        /// </summary>
        public string Title { get; set; }
    }

    /// <summary>
    /// Flip Tile data
    /// </summary>
    [DataContract(Name = "CyclicTileDataWrapper")]
    public class CyclicTileDataWrapper : TileDataWrapper
    {
        /// <summary>
        /// Gets or sets count.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets list of information about the cycle image uielements.
        /// </summary>
        public System.Collections.Generic.IEnumerable<TileUIElementInfo> CycleImageUIElementInfos { get; set; }

        /// <summary>
        /// Gets or sets information about the image on the medium background of tile.
        /// </summary>
        public TileUIElementInfo SmallBackgroundImageUIElementInfo { get; set; }
    }

    /// <summary>
    /// Flip Tile data
    /// </summary>
    [DataContract(Name = "FlipTileDataWrapper")]
    public class FlipTileDataWrapper : TileDataWrapper
    {
        /// <summary>
        /// Gets or sets Back title.
        /// </summary>
        public string BackTitle { get; set; }

        /// <summary>
        /// Gets or sets Back Content.
        /// </summary>
        public string BackContent { get; set; }

        /// <summary>
        /// Gets or sets Wide Back Content.
        /// </summary>
        public string WideBackContent { get; set; }

        /// <summary>
        /// Gets or sets small background image info.
        /// </summary>
        public TileUIElementInfo SmallBackgroundImageInfo { get; set; }

        /// <summary>
        /// Gets or sets background image info.
        /// </summary>
        public TileUIElementInfo BackgroundImageInfo { get; set; }

        /// <summary>
        /// Gets or sets Back background image info.
        /// </summary>
        public TileUIElementInfo BackBackgroundImageInfo { get; set; }

        /// <summary>
        /// Gets or sets Wide Background Image Info.
        /// </summary>
        public TileUIElementInfo WideBackgroundImageInfo { get; set; }

        /// <summary>
        /// Gets or sets Wide Back Background Image Info.
        /// </summary>
        public TileUIElementInfo WideBackBackgroundImageInfo { get; set; }
    }
}

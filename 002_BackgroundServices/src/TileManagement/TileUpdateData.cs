using System.Runtime.Serialization;
using BackgroundServices.TileManagement;

namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Tile Update Data
    /// </summary>
    [KnownType(typeof(FlipTileDataWrapper))]
    [KnownType(typeof(CyclicTileDataWrapper))]
    public class TileUpdateData
    {
        /// <summary>
        /// Gets or sets tile id.
        /// </summary>
        public string TileId { get; set; }

        /// <summary>
        /// Gets or sets tile type.
        /// </summary>
        public TileType TileType { get; set; }

        /// <summary>
        /// Gets or sets navigation uri.
        /// </summary>
        public string NavigationUri { get; set; }

        /// <summary>
        /// Gets or sets template type.
        /// </summary>
        public TileTemplateType TileTemplateType { get; set; }

        /// <summary>
        /// Gets or sets tile information.
        /// </summary>
        [DataMember]
        public TileDataWrapper TileInfo { get; set; }
    }
}

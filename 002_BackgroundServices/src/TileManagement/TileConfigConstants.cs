namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Tile Configuration
    /// </summary>
    public static class TileConfigConstants
    {
        public const string TileDataFile = "WatchlistTileData";
        public const string WatchlistTileId = "WatchList";

        /// <summary>
        /// Storage Scheme
        /// </summary>
        public static string StorageScheme
        {
            get { return @"isostore:"; }
        }

        /// <summary>
        /// Tile Image Root Directory
        /// </summary>
        public static string TileImageRootDir
        {
            get
            {
                return @"/Shared/ShellContent";
            }
        }

        /// <summary>
        /// Tile Property constants from Manifest XML
        /// </summary>
        public static string ImageExtension
        {
            get
            {
                return ".jpg";
            }
        }

        /// <summary>
        /// Gets Jpeg Image Quality.
        /// </summary>
        public static int JpegQuality
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// Gets Primary tile id.
        /// </summary>
        public static string PrimaryTileId
        {
            get
            {
                return "PRIMARY_TILE";
            }
        }

        /// <summary>
        /// Gets the count of WL item for each tile.
        /// </summary>
        public static int WLItemsPerTile
        {
            get
            {
                // Number of watchlist items shown on each tile.
                return 4;
            }
        }

        /// <summary>
        /// Wide tile width
        /// </summary>
        public static int WideTileWidth = 691;

        /// <summary>
        /// Wide tile height
        /// </summary>
        public static int WideTileHeight = 336;

        /// <summary>
        /// Medium tile width
        /// </summary>
        public static int MediumTileWidth = 336;

        /// <summary>
        /// Medium tile height
        /// </summary>
        public static int MediumTileHeight = 336;
    }
}

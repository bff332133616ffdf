/*
 * Holds shared names and sizes for tile handling: the primary tile id, the cache file path, the
 * cache mutex name, property names used by reflection, and tile pixel dimensions.
 */
namespace BackgroundServices.TileMgmt
{
    public static class TileConfigConstants
    {
        public static string PrimaryTileId { get { return "PRIMARY_TILE"; } }

        public static string TileCacheFile { get { return "/Shared/TileCache.json"; } }

        public static string TileCacheMutexName { get { return "TileCacheMutex"; } }

        /// <summary>
        /// These strings must equal property names exactly, because the cache and helper code look
        /// them up with GetProperty and GetMethod, adding "Info" or "Get…UIElementInfo" around
        /// them.
        /// </summary>
        public static string SmallBackgroundImagePropName = "SmallBackgroundImage";

        public static string BackBackgroundImagePropName = "BackBackgroundImage";

        public static string BackgroundImagePropName = "BackgroundImage";

        public static string WideBackBackgroundImagePropName = "WideBackBackgroundImage";

        public static string WideBackgroundImagePropName = "WideBackgroundImage";

        public static string TitlePropName = "Title";
        public static string BackTitlePropName = "BackTitle";
        public static string BackContentPropName = "BackContent";
        public static string WideBackContentName = "WideBackContent";

        public static int WideTileWidth = 691;
        public static int WideTileHeight = 336;
        public static int MediumTileWidth = 336;
        public static int MediumTileHeight = 336;
    }
}

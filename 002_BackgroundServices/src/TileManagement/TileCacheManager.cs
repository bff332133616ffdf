/*
 * Turns cached tile entries from the application settings store, keyed by tile id, into Shell tile
 * data that shows only images whose TTL is still ahead of the local clock. One shared instance
 * holds the settings reference. GetUnexpiredTileUpdateData looks an entry up and passes it, by
 * template type, to the flip or cyclic builder, which casts the entry's TileInfo to the matching
 * wrapper. An image that has not expired gets an absolute URI made of the storage scheme, tile
 * image root, tile id and file name. An expired flip image falls back to a relative URI when its
 * stored name starts with "/Assets/Logos/", and is otherwise left unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using Microsoft.Phone.Shell;


namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Holds no tile data of its own; every lookup reads the settings store at call time, so each
    /// call sees whatever entry is stored there when it runs.
    /// </summary>
    public class TileCacheManager
    {
        /// <summary>
        /// Unique instance for the TileCacheManager
        /// </summary>
        private static TileCacheManager instance = new TileCacheManager();

        /// <summary>
        /// Instance where all the tile data is stored.
        /// </summary>
        IsolatedStorageSettings tileUpdateDataEntries;

        /// <summary>
        /// Constructor for TileCacheManager
        /// </summary>
        private TileCacheManager()
        {
            tileUpdateDataEntries = IsolatedStorageSettings.ApplicationSettings;
        }

        /// <summary>
        /// Retrieves the singleton instance of the TileCacheManager
        /// </summary>
        /// <returns>singleton instnace of the TileCacheManager</returns>
        
        public static TileCacheManager Instance()
        {
            // Every caller receives the same object, created by the static field initializer when
            // the class is first used.
            return instance;
        }

        /// <summary>
        /// Returns null when there is no entry for the tile or the stored template type matches
        /// neither case.
        /// </summary>
        public ShellTileData GetUnexpiredTileUpdateData(string tileId)
        {
            TileUpdateData tileUpdateData = null;
            // A missing key leaves tileUpdateData null, which returns null below before the switch
            // is reached.
            tileUpdateDataEntries.TryGetValue(tileId, out tileUpdateData);

            ShellTileData shellTileData = null;
            if (tileUpdateData == null)
            {
                return null;
            }

            // The builders cast TileInfo with an explicit cast, so an entry's template type must
            // agree with the wrapper stored in TileInfo; a mismatch throws InvalidCastException
            // rather than returning null.
            switch (tileUpdateData.TileTemplateType)
            {
                case TileTemplateType.FLIP:
                    shellTileData = GetUnexpiredFlipTileData(tileUpdateData);
                    break;

                case TileTemplateType.CYCLIC:
                    shellTileData = GetUnexpiredCyclicTileData(tileUpdateData);
                    break;
            }

            return shellTileData;
        }

        /// <summary>
        /// Copies Title and Count unchanged and keeps only unexpired images, in stored order.
        /// Example: three cycle images whose second TTL has passed give CycleImages with the first
        /// and third URIs, while Count stays at its stored value.
        /// </summary>
        private CycleTileData GetUnexpiredCyclicTileData(TileUpdateData tileUpdateData)
        {
            CycleTileData cycleTileData = new CycleTileData();

            CyclicTileDataWrapper cyclicTileDataWrapper = (CyclicTileDataWrapper) tileUpdateData.TileInfo;
            cycleTileData.Title = cyclicTileDataWrapper.Title;
            cycleTileData.Count = cyclicTileDataWrapper.Count;

            // Compare(Now, TTL) < 0 holds only while the local time is strictly before TTL; at TTL
            // exactly the image counts as expired and SmallBackgroundImage stays unset.
            if (cyclicTileDataWrapper.SmallBackgroundImageUIElementInfo != null &&
                DateTime.Compare(DateTime.Now, cyclicTileDataWrapper.SmallBackgroundImageUIElementInfo.TTL) < 0)
            {
                cycleTileData.SmallBackgroundImage = new Uri(String.Format("{0}{1}/{2}/{3}", TileConfigConstants.StorageScheme, TileConfigConstants.TileImageRootDir, tileUpdateData.TileId, cyclicTileDataWrapper.SmallBackgroundImageUIElementInfo.ImageFileName), UriKind.Absolute);
            }

            // The list is assigned even when every image has expired, which gives CycleImages an
            // empty list.
            IList<Uri> cycleImages = new List<Uri>();
            // CycleImageUIElementInfos must not be null; foreach over null throws
            // NullReferenceException.
            foreach (var cycleImageInfo in cyclicTileDataWrapper.CycleImageUIElementInfos)
            {
                if (DateTime.Compare(DateTime.Now, cycleImageInfo.TTL) < 0)
                {
                    cycleImages.Add(new Uri(String.Format("{0}{1}/{2}/{3}", TileConfigConstants.StorageScheme, TileConfigConstants.TileImageRootDir, tileUpdateData.TileId, cycleImageInfo.ImageFileName), UriKind.Absolute));
                }
            }

            cycleTileData.CycleImages = cycleImages;

            return cycleTileData;
        }

        private FlipTileData GetUnexpiredFlipTileData(TileUpdateData tileUpdateData)
        {
            FlipTileData flipTileData = new FlipTileData();

            // Throws InvalidCastException if TileInfo holds something other than a
            // FlipTileDataWrapper.
            FlipTileDataWrapper flipTileDataWrapper = (FlipTileDataWrapper) tileUpdateData.TileInfo;

            // This is done because the title is not a mandatory value, 
            // and if not set the default value being written to XML is "Deserialized Tile"
            if (!string.IsNullOrEmpty(flipTileDataWrapper.Title))
            {
                flipTileData.Title = flipTileDataWrapper.Title;
            }
            else
            {
                flipTileData.Title = "";
            }
            if (!string.IsNullOrEmpty(flipTileDataWrapper.BackTitle))
            {
                flipTileData.BackTitle = flipTileDataWrapper.BackTitle;
            }
            else
            {
                flipTileData.BackTitle = "";
            }

            // Back texts are copied as stored, null included, unlike the titles above, which are
            // replaced by an empty string.
            flipTileData.BackContent = flipTileDataWrapper.BackContent;
            flipTileData.WideBackContent = flipTileDataWrapper.WideBackContent;

            // Back images follow three branches: a null info gives an empty relative URI; an
            // unexpired info gives the absolute storage URI; an expired info keeps its file name
            // as a relative app URI only when it starts with "/Assets/Logos/", and otherwise
            // leaves the property unset.
            if (flipTileDataWrapper.BackBackgroundImageInfo == null)
            {
                flipTileData.BackBackgroundImage = new Uri("", UriKind.Relative);
            }
            else if (DateTime.Compare(DateTime.Now, flipTileDataWrapper.BackBackgroundImageInfo.TTL) < 0)
            {
                flipTileData.BackBackgroundImage =
                new Uri(String.Format("{0}{1}/{2}/{3}", TileConfigConstants.StorageScheme, TileConfigConstants.TileImageRootDir, tileUpdateData.TileId, flipTileDataWrapper.BackBackgroundImageInfo.ImageFileName),
                UriKind.Absolute);
            }
            else if(flipTileDataWrapper.BackBackgroundImageInfo.ImageFileName != null && flipTileDataWrapper.BackBackgroundImageInfo.ImageFileName.StartsWith("/Assets/Logos/"))
            {
                // The stored name becomes the whole relative path, e.g. "/Assets/Logos/logo.png".
                flipTileData.BackBackgroundImage = new Uri(flipTileDataWrapper.BackBackgroundImageInfo.ImageFileName, UriKind.Relative);
            }

            // Front images differ from back images: a null info leaves BackgroundImage unset
            // instead of assigning an empty relative URI, while the expired-logo fallback still
            // applies.
            if (flipTileDataWrapper.BackgroundImageInfo != null && DateTime.Compare(DateTime.Now, flipTileDataWrapper.BackgroundImageInfo.TTL) < 0)
            {
                flipTileData.BackgroundImage =
                new Uri(String.Format("{0}{1}/{2}/{3}", TileConfigConstants.StorageScheme, TileConfigConstants.TileImageRootDir, tileUpdateData.TileId, flipTileDataWrapper.BackgroundImageInfo.ImageFileName),
                UriKind.Absolute);
            }
            else if (flipTileDataWrapper.BackgroundImageInfo != null && flipTileDataWrapper.BackgroundImageInfo.ImageFileName != null && flipTileDataWrapper.BackgroundImageInfo.ImageFileName.StartsWith("/Assets/Logos/"))
            {
                flipTileData.BackgroundImage = new Uri(flipTileDataWrapper.BackgroundImageInfo.ImageFileName, UriKind.Relative);
            }

            if (flipTileDataWrapper.SmallBackgroundImageInfo != null && DateTime.Compare(DateTime.Now, flipTileDataWrapper.SmallBackgroundImageInfo.TTL) < 0)
            {
                flipTileData.SmallBackgroundImage =
                new Uri(String.Format("{0}{1}/{2}/{3}", TileConfigConstants.StorageScheme, TileConfigConstants.TileImageRootDir, tileUpdateData.TileId, flipTileDataWrapper.SmallBackgroundImageInfo.ImageFileName),
                UriKind.Absolute);
            }
            else if (flipTileDataWrapper.SmallBackgroundImageInfo != null && flipTileDataWrapper.SmallBackgroundImageInfo.ImageFileName != null && flipTileDataWrapper.SmallBackgroundImageInfo.ImageFileName.StartsWith("/Assets/Logos/"))
            {
                flipTileData.SmallBackgroundImage = new Uri(flipTileDataWrapper.SmallBackgroundImageInfo.ImageFileName, UriKind.Relative);
            }

            // Same three-way rule as BackBackgroundImage, so a null info gives an empty relative
            // URI.
            if (flipTileDataWrapper.WideBackBackgroundImageInfo == null)
            {
                flipTileData.WideBackBackgroundImage = new Uri("", UriKind.Relative);
            }
            else if (DateTime.Compare(DateTime.Now, flipTileDataWrapper.WideBackBackgroundImageInfo.TTL) < 0)
            {
                flipTileData.WideBackBackgroundImage =
                new Uri(String.Format("{0}{1}/{2}/{3}", TileConfigConstants.StorageScheme, TileConfigConstants.TileImageRootDir, tileUpdateData.TileId, flipTileDataWrapper.WideBackBackgroundImageInfo.ImageFileName),
                UriKind.Absolute);
            }
            else if(flipTileDataWrapper.WideBackBackgroundImageInfo.ImageFileName != null && flipTileDataWrapper.WideBackBackgroundImageInfo.ImageFileName.StartsWith("/Assets/Logos/"))
            {
                flipTileData.WideBackBackgroundImage = new Uri(flipTileDataWrapper.WideBackBackgroundImageInfo.ImageFileName, UriKind.Relative);
            }

            // Same rule as the other front images, so a null info leaves WideBackgroundImage
            // unset.
            if (flipTileDataWrapper.WideBackgroundImageInfo != null && DateTime.Compare(DateTime.Now, flipTileDataWrapper.WideBackgroundImageInfo.TTL) < 0)
            {
                flipTileData.WideBackgroundImage =
                new Uri(String.Format("{0}{1}/{2}/{3}", TileConfigConstants.StorageScheme, TileConfigConstants.TileImageRootDir, tileUpdateData.TileId, flipTileDataWrapper.WideBackgroundImageInfo.ImageFileName),
                UriKind.Absolute);
            }
            else if(flipTileDataWrapper.WideBackgroundImageInfo != null && flipTileDataWrapper.WideBackgroundImageInfo.ImageFileName != null && flipTileDataWrapper.WideBackgroundImageInfo.ImageFileName.StartsWith("/Assets/Logos/"))
            {
                flipTileData.WideBackgroundImage = new Uri(flipTileDataWrapper.WideBackgroundImageInfo.ImageFileName, UriKind.Relative);
            }

            return flipTileData;
        }
    }
}

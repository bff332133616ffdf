/*
 * Keeps the tile cache as a dictionary from tile id to TileDataWrapper, stored whole in one
 * isolated storage file, and turns a cached entry into Shell tile data that carries only images
 * whose expiry is still ahead. One shared instance serves all callers. A write holds a named mutex
 * while it reads, changes and rewrites the whole dictionary, so writers in other processes that
 * use the same name take turns. A lookup rereads the file and dispatches by template type; for
 * flip tiles it copies properties by name through reflection, so wrapper and FlipTileData property
 * names must match.
 */
using BackgroundServices.Utils;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Xml.Linq;

namespace BackgroundServices.TileMgmt
{
    public class TileCacheManager
    {
        /// <summary>
        /// Unique instance for the TileCacheManager
        /// </summary>
        private static TileCacheManager instance = new TileCacheManager();

        TileImageConfig tileImageConfig;

        /// <summary>
        /// Constructor for TileCacheManager
        /// </summary>
        private TileCacheManager()
        {
            IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
            // The file is created only where it does not exist yet, so the entries that the app or
            // the agent stored survive a process start; the stream it returns is closed at once.
            if (!isolatedStorageFile.FileExists(TileConfigConstants.TileCacheFile))
            {
                isolatedStorageFile.CreateFile(TileConfigConstants.TileCacheFile).Dispose();
            }
        }

        /// <summary>
        /// Retrieves the singleton instance of the TileCacheManager
        /// </summary>
        /// <returns>singleton instnace of the TileCacheManager</returns>

        public static TileCacheManager Instance(TileImageConfig tileUIConfig)
        {
            // Each call replaces the config on the one shared instance, so the last value passed
            // applies to every holder.
            instance.tileImageConfig = tileUIConfig;
            return instance;
        }
        /// <summary>
        /// Replaces the entry for tileId: the whole dictionary is read, the key is dropped if
        /// present and added again with the new wrapper, and the whole dictionary is written back.
        /// A null wrapper is stored as a null value.
        /// </summary>
        public void RemoveIfPresentAndAddTileDataWrapper(string tileId, TileDataWrapper tileDataWrapper)
        {
            Dictionary<string, TileDataWrapper> tileDataWrapperDictionary = null;

            // A named mutex is visible across processes; taking it before the read keeps the
            // read-modify-write whole against other writers using this name. WaitOne has no
            // timeout.
            Mutex mutex = new Mutex(false, TileConfigConstants.TileCacheMutexName);
            
            mutex.WaitOne();

            try
            {
                try
                {
                    tileDataWrapperDictionary = IsolatedStorageHelper.ReadObjectFromFile<Dictionary<string, TileDataWrapper>>(TileConfigConstants.TileCacheFile, TileConfigConstants.TileCacheMutexName);
                }
                catch(Exception e)
                {
                    // A failed read is logged and treated like an empty file, so the write below
                    // replaces any old entries with the single new one.
                    BackgroundLogger.OnException(e, "RemoveIfPresentAndAddTileDataWrapper");
                }

                if (tileDataWrapperDictionary == null)
                {
                    tileDataWrapperDictionary = new Dictionary<string, TileDataWrapper>();
                }

                // Remove returns false without throwing for a missing key; removing first keeps
                // Add from throwing ArgumentException on a duplicate key.
                tileDataWrapperDictionary.Remove(tileId);
                tileDataWrapperDictionary.Add(tileId, tileDataWrapper);


                IsolatedStorageHelper.WriteObjectToFile(TileConfigConstants.TileCacheFile, tileDataWrapperDictionary, 
                    TileConfigConstants.TileCacheMutexName);
            }
            finally
            {
                // Runs even when the read or write throws, so once WaitOne has returned, the mutex
                // is released and its handle closed on every path.
                mutex.ReleaseMutex();
                mutex.Dispose();
            }
        }

        /// <summary>
        /// Rereads the whole file on each call and keeps nothing in memory, so a value written by
        /// another process shows up on the next lookup.
        /// </summary>
        public TileDataWrapper GetTileDataWrapper(string tileId)
        {
            TileDataWrapper tileDataWrapper = null;

            // A null result from the read (an empty or unreadable file) gives no wrapper.
            var tileCacheFile = IsolatedStorageHelper.ReadObjectFromFile<
                Dictionary<string, TileDataWrapper>>(TileConfigConstants.TileCacheFile, TileConfigConstants.TileCacheMutexName);

            if (tileCacheFile != null)
            {
                tileCacheFile.TryGetValue(tileId, out tileDataWrapper);
            }

            return tileDataWrapper;
        }

        /// <summary>
        /// Returns null for a missing entry or an unknown template type.
        /// </summary>
        public ShellTileData GetUnexpiredTileUpdateData(string tileId)
        {
            TileDataWrapper tileDataWrapper = GetTileDataWrapper(tileId);

            ShellTileData shellTileData = null;
            if (tileDataWrapper == null)
            {
                return null;
            }

            // The as casts give null when the stored subtype disagrees with TileTemplateType; the
            // flip builder then returns null.
            switch (tileDataWrapper.TileTemplateType)
            {
                case UI.TileTemplateType.Flip:
                    shellTileData = GetUnexpiredFlipTileData(tileDataWrapper as FlipTileDataWrapper);
                    break;

                case UI.TileTemplateType.Cyclic:
                    shellTileData = GetUnexpiredCyclicTileData(tileDataWrapper as CyclicTileDataWrapper);
                    break;
            }

            return shellTileData;
        }


        /// <summary>
        /// Texts are copied before images; each copy is skipped for a null source, so FlipTileData
        /// keeps its own default for that property.
        /// </summary>
        private FlipTileData GetUnexpiredFlipTileData(FlipTileDataWrapper flipTileDataWrapper)
        {
            if (flipTileDataWrapper == null)
            {
                return null;
            }

            FlipTileData flipTileData = new FlipTileData();

            SetTileTitleOrContentValue(flipTileData, flipTileDataWrapper, TileConfigConstants.TitlePropName);
            SetTileTitleOrContentValue(flipTileData, flipTileDataWrapper, TileConfigConstants.BackTitlePropName);
            SetTileTitleOrContentValue(flipTileData, flipTileDataWrapper, TileConfigConstants.BackContentPropName);
            SetTileTitleOrContentValue(flipTileData, flipTileDataWrapper, TileConfigConstants.WideBackContentName);

            SetImageUriIfImageUnexpired(flipTileData, flipTileDataWrapper, TileConfigConstants.SmallBackgroundImagePropName);
            SetImageUriIfImageUnexpired(flipTileData, flipTileDataWrapper, TileConfigConstants.BackBackgroundImagePropName);
            SetImageUriIfImageUnexpired(flipTileData, flipTileDataWrapper, TileConfigConstants.BackgroundImagePropName);
            SetImageUriIfImageUnexpired(flipTileData, flipTileDataWrapper, TileConfigConstants.WideBackBackgroundImagePropName);
            SetImageUriIfImageUnexpired(flipTileData, flipTileDataWrapper, TileConfigConstants.WideBackgroundImagePropName);

            return flipTileData;
        }

        private void SetImageUriIfImageUnexpired(FlipTileData flipTileData, FlipTileDataWrapper flipTileDataWrapper, 
            string imageFieldName)
        {
            Type flipTilewWrapperType = flipTileDataWrapper.GetType();
            // The wrapper property is the field name plus "Info", so "BackgroundImage" reads
            // BackgroundImageInfo. A name with no such property makes GetProperty return null, and
            // the call then throws NullReferenceException.
            ImageInfo imageInfo = flipTilewWrapperType.GetProperty(imageFieldName + "Info").GetValue(flipTileDataWrapper) as ImageInfo;
            // The property is set only while the local time is strictly before ExpiresAt; an
            // expired or missing image leaves it untouched.
            if (imageInfo != null && DateTime.Compare(DateTime.Now, imageInfo.ExpiresAt) < 0)
            {
                Type flipTileType = flipTileData.GetType();
                flipTileType.GetProperty(imageFieldName).SetValue(flipTileData, imageInfo.ImageUri);
            }
        }

        private void SetTileTitleOrContentValue(FlipTileData flipTile, FlipTileDataWrapper flipTileDataWrapper, 
            string field)
        {
            Type flipTileType = flipTile.GetType();
            // The same property name is read on the wrapper and written on FlipTileData; an empty
            // string is copied, and only null is skipped.
            object titleOrContentValue = flipTileDataWrapper.GetType().GetProperty(field).GetValue(flipTileDataWrapper);
            if (titleOrContentValue != null)
            {
                flipTileType.GetProperty(field).SetValue(flipTile, titleOrContentValue);
            }
        }

        /// <summary>
        /// Copies Title and Count unchanged; the small image and each cycle image are kept only
        /// while unexpired. Example: Count 3 with one expired image gives two CycleImages while
        /// Count stays 3.
        /// </summary>
        private CycleTileData GetUnexpiredCyclicTileData(CyclicTileDataWrapper cyclicTileDataWrapper)
        {
            CycleTileData cycleTileData = new CycleTileData();

            cycleTileData.Title = cyclicTileDataWrapper.Title;
            cycleTileData.Count = cyclicTileDataWrapper.Count;

            if (cyclicTileDataWrapper.SmallBackgroundImageInfo != null &&
                DateTime.Compare(DateTime.Now, cyclicTileDataWrapper.SmallBackgroundImageInfo.ExpiresAt) < 0)
            {
                cycleTileData.SmallBackgroundImage = cyclicTileDataWrapper.SmallBackgroundImageInfo.ImageUri;
            }

            IList<Uri> cycleImages = new List<Uri>();
            // ImageInfos must not be null; foreach over null throws NullReferenceException.
            foreach (var cycleImageInfo in cyclicTileDataWrapper.ImageInfos)
            {
                if (DateTime.Compare(DateTime.Now, cycleImageInfo.ExpiresAt) < 0)
                {
                    cycleImages.Add(cycleImageInfo.ImageUri);
                }
            }

            cycleTileData.CycleImages = cycleImages;

            return cycleTileData;
        }
    }
}

/*
 * Saves a tile's UI elements as images in isolated storage, records their URIs and expiry times in
 * a TileDataWrapper, stores that wrapper in the tile cache, and then has TileUpdateHelper refresh
 * the pinned tile. UpdateTile dispatches by template type. The flip path finds provider methods
 * and wrapper properties by name through reflection, while the cyclic path asks the provider for
 * each image by index. Each save runs on the UI dispatcher while the calling thread blocks until
 * it finishes, so callers must not be on the UI thread.
 */
using System;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using System.Reflection;
using System.Windows;
using System.Collections.Generic;
using System.Threading;
using BackgroundServices.UI;
using BackgroundServices.Utils;

namespace BackgroundServices.TileMgmt
{
    /// <summary>
    /// Contains methods for rendering, saving tile images and updating tiles. Also saved tile information in tile cache.
    /// </summary>
    public class TileManagerHelper
    {
        /// <summary>
        /// One store handle is reused by every image save this helper makes.
        /// </summary>
        private IsolatedStorageFile isolatedStorageFile;

        //The Tile cache manager is the cache where all the tile information is stored.
        private TileCacheManager tileCacheManager;

        TileImageConfig tileImageConfig;

        /// <summary>
        /// Initializes an instance of the TileManagerHelper
        /// </summary>
        public TileManagerHelper(TileCacheManager tileCacheManager, TileImageConfig tileUIConfig)
        {
            this.isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
            this.tileCacheManager = tileCacheManager;
            this.tileImageConfig = tileUIConfig;
        }


        /// <summary>
        /// Null data or a missing info provider does nothing. An unknown template type leaves the
        /// wrapper null, and that null is still cached for the tile id before the refresh.
        /// </summary>
        public void UpdateTile(TileUpdateData tileUpdateData)
        {
            if (tileUpdateData != null && tileUpdateData.TileInfoProvider != null)
            {
                TileDataWrapper tileDataWrapper = null;

                switch (tileUpdateData.TileTemplateType)
                {
                    case UI.TileTemplateType.Cyclic:
                        tileDataWrapper = SaveCyclicTileUIElementsAsJpegToDisk(tileUpdateData);
                        break;

                    case UI.TileTemplateType.Flip:
                        tileDataWrapper = SaveFlipTileUIElementsAsJpegToDisk(tileUpdateData);
                        break;
                }

                // TileUpdateHelper gets only the cache manager, tile id and navigation URI, so the
                // new wrapper has to be in the cache before it runs.
                tileCacheManager.RemoveIfPresentAndAddTileDataWrapper(tileUpdateData.TileId, tileDataWrapper);

                var tileUpdateHelper = new TileUpdateHelper(tileCacheManager);
                tileUpdateHelper.UpdateTile(tileUpdateData.TileId, tileUpdateData.NavigationUri);
            }
        }

        private TileDataWrapper SaveFlipTileUIElementsAsJpegToDisk(TileUpdateData tileUpdateData)
        {
            if (tileUpdateData == null)
            {
                return null;
            }

            FlipTileDataWrapper flipTileDataWrapper = new FlipTileDataWrapper();
            flipTileDataWrapper.TileTemplateType = UI.TileTemplateType.Flip;
            string tileId = tileUpdateData.TileId;

            // A provider that is not an IFlipTileInfoProvider becomes null here, and the first
            // reflection call below then throws NullReferenceException.
            IFlipTileInfoProvider flipTileInfoProvider = tileUpdateData.TileInfoProvider as IFlipTileInfoProvider;

            SetImageInfoAndSaveUIElementAsJpegToStorage(tileId, tileImageConfig,
                flipTileInfoProvider, flipTileDataWrapper, TileConfigConstants.BackBackgroundImagePropName);
            SetImageInfoAndSaveUIElementAsJpegToStorage(tileId, tileImageConfig,
                flipTileInfoProvider, flipTileDataWrapper, TileConfigConstants.BackgroundImagePropName);
            SetImageInfoAndSaveUIElementAsJpegToStorage(tileId, tileImageConfig,
                flipTileInfoProvider, flipTileDataWrapper, TileConfigConstants.SmallBackgroundImagePropName);
            SetImageInfoAndSaveUIElementAsJpegToStorage(tileId, tileImageConfig,
                flipTileInfoProvider, flipTileDataWrapper, TileConfigConstants.WideBackBackgroundImagePropName);
            SetImageInfoAndSaveUIElementAsJpegToStorage(tileId, tileImageConfig,
                flipTileInfoProvider, flipTileDataWrapper, TileConfigConstants.WideBackgroundImagePropName);

            flipTileDataWrapper.BackContent = flipTileInfoProvider.GetBackContent();
            flipTileDataWrapper.WideBackContent = flipTileInfoProvider.GetWideBackContent();
            flipTileDataWrapper.BackTitle = flipTileInfoProvider.GetBackTitle();
            flipTileDataWrapper.Title = flipTileInfoProvider.GetTitle();

            return flipTileDataWrapper;
        }

        /// <summary>
        /// Calls the provider's public parameterless method "Get" + name + "UIElementInfo", e.g.
        /// GetBackgroundImageUIElementInfo. It stores the result's URI and expiry in the wrapper
        /// property name + "Info", then saves the element. A null result leaves that wrapper
        /// property null and saves nothing.
        /// </summary>
        private void SetImageInfoAndSaveUIElementAsJpegToStorage(string tileId, TileImageConfig tileImageConfig,
            IFlipTileInfoProvider flipTileInfoProvider, FlipTileDataWrapper flipTileDataWrapper, string imageFieldName)
        {
            Type flipTileInfoProviderType = flipTileInfoProvider.GetType();
            // GetMethod searches the provider's runtime type; when no such method exists it
            // returns null and the call throws NullReferenceException.
            UIElementInfo uiElementInfo = flipTileInfoProviderType.GetMethod("Get" + imageFieldName + "UIElementInfo").Invoke(flipTileInfoProvider, new object[] { }) as UIElementInfo;
            if (uiElementInfo != null)
            {
                Type flipTileDataWrapperType = flipTileDataWrapper.GetType();
                flipTileDataWrapperType.GetProperty(imageFieldName + "Info").SetValue(flipTileDataWrapper, new ImageInfo
                {
                    ImageUri = GetImageUri(tileId, uiElementInfo.ImageFileName, tileImageConfig),
                    ExpiresAt = uiElementInfo.ExpiresAt
                });

                SaveUIElementAsJpegToStorageOnUIThread(uiElementInfo, tileImageConfig);
            }
        }

        /// <summary>
        /// Posts the save to the UI thread's dispatcher and blocks the calling thread on the event
        /// until the posted action calls Set; a call made on the UI thread itself would wait
        /// forever, because the posted action could not run.
        /// </summary>
        private void SaveUIElementAsJpegToStorageOnUIThread(UIElementInfo uiElementInfo, TileImageConfig tileImageConfig)
        {
            ManualResetEvent wait = new ManualResetEvent(false);

            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    ImageHelper.SaveUIElementAsJpegToStorage(uiElementInfo, tileImageConfig, isolatedStorageFile);
                    // Clearing the captured variable drops the closure's reference to the element
                    // info before the memory-freeing call.
                    uiElementInfo = null;
                    CommonUtilities.TryFreeMemory();
                    wait.Set();
                });

            wait.WaitOne();
            wait.Dispose();
        }

        /// <summary>
        /// GetCount sets both the stored Count and the loop bound: images 0 to Count-1 are fetched
        /// by index and saved, then the small image if present. Example: a count of 3 gives three
        /// ImageInfos and three saves, plus a fourth save for a small image.
        /// </summary>
        private TileDataWrapper SaveCyclicTileUIElementsAsJpegToDisk(TileUpdateData tileUpdateData)
        {
            if (tileUpdateData == null)
            {
                return null;
            }

            string tileId = tileUpdateData.TileId;

            CyclicTileDataWrapper cyclicTileDataWrapper = new CyclicTileDataWrapper();
            cyclicTileDataWrapper.TileTemplateType = UI.TileTemplateType.Cyclic;

            // A provider that is not an ICyclicTileInfoProvider becomes null, and the next line
            // then throws NullReferenceException.
            ICyclicTileInfoProvider cyclicTileInfoProvider = tileUpdateData.TileInfoProvider as ICyclicTileInfoProvider;
            cyclicTileDataWrapper.Title = cyclicTileInfoProvider.GetTitle();
            cyclicTileDataWrapper.Count = cyclicTileInfoProvider.GetCount();
            var imageInfos = new List<ImageInfo>();
            // The loop bound is reread from GetCount on each pass.
            for (int index = 0; index < cyclicTileInfoProvider.GetCount(); index++)
            {
                // There is no null check here, unlike the flip path, so each indexed info must be
                // non-null.
                UIElementInfo uiElementInfo = cyclicTileInfoProvider.GetNthImageUIElementInfo(index);
                imageInfos.Add(new ImageInfo
                {
                    ImageUri = GetImageUri(tileUpdateData.TileId, uiElementInfo.ImageFileName, tileImageConfig),
                    ExpiresAt = uiElementInfo.ExpiresAt
                }
                    );

                SaveUIElementAsJpegToStorageOnUIThread(uiElementInfo, tileImageConfig);
            }
            cyclicTileDataWrapper.ImageInfos = imageInfos;

            UIElementInfo smallUIElementInfo = cyclicTileInfoProvider.GetSmallBackgroundImageUIElementInfo();
            if (smallUIElementInfo != null)
            {
                cyclicTileDataWrapper.SmallBackgroundImageInfo = new ImageInfo
                {
                    ImageUri = GetImageUri(tileId, smallUIElementInfo.ImageFileName, tileImageConfig),
                    ExpiresAt = smallUIElementInfo.ExpiresAt
                };

                SaveUIElementAsJpegToStorageOnUIThread(smallUIElementInfo, tileImageConfig);
            }

            return cyclicTileDataWrapper;
        }

        private Uri GetImageUri(string tileId, string imageFileName, TileImageConfig tileImageConfig)
        {
            return new
            Uri(String.Format("{0}{1}/{2}", tileImageConfig.StorageScheme, tileImageConfig.ImageRootDir, imageFileName));

            
        }
    }
}

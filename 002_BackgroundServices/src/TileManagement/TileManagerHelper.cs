/*
 * Writes tile images and tile data so the shell can show them. UpdateTile first renders each
 * UIElement in the tile's TileInfo into a JPEG under /Shared/ShellContent/<tileId>/. It then
 * replaces the TileUpdateData stored under the tile id in IsolatedStorageSettings, and only then
 * asks TileUpdateHelper to apply the tile, so the images exist before they are referenced. Each
 * image is drawn on the dispatcher thread while the calling thread waits, so these methods must
 * not be called from the dispatcher thread.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BackgroundServices.UI;

namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Builds secondary tile
    /// </summary>
    public class TileManagerHelper
    {
        /// <summary>
        /// Isolated storage file
        /// </summary>
        private IsolatedStorageFile isolatedStorageFile;

        /// <summary>
        /// tile cache manager 
        /// </summary>
        private TileCacheManager tileCacheManager;

        /// <summary>
        /// Initializes a new instance of the TileManagerHelper class
        /// </summary>
        /// <param name="tileCacheManager">tile cache manager to use</param>
        public TileManagerHelper(TileCacheManager tileCacheManager)
        {
            this.isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
            this.tileCacheManager = tileCacheManager;
        }

        /// <summary>
        /// Update the Tile based on tile configuration
        /// </summary>
        /// <param name="tileUpdateData">Tile update data to save for hub launch.</param>
        public void UpdateTile(TileUpdateData tileUpdateData)
        {
           // save tile info for offline mode
            if (tileUpdateData != null && tileUpdateData.TileInfo != null)
            {
                // CYCLIC and FLIP pick the matching image writer; any other template writes no
                // images, but the data is still saved and the tile updated.
                switch (tileUpdateData.TileTemplateType)
                {
                    case TileTemplateType.CYCLIC:
                        this.WriteCyclicTileImageUIElementsAsJpegToDisk(tileUpdateData);
                        break;
                    case TileTemplateType.FLIP:
                        this.WriteFlipTileImageUIElementsAsJpegToDisk(tileUpdateData);
                        break;
                }

                // Save to isostore
                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                // Locking the shared settings object serializes the replacement among threads of
                // this process; removing first lets Add succeed, since Add with an existing key
                // throws.
                lock (settings)
                {
                    if (settings.Contains(tileUpdateData.TileId))
                    {
                        settings.Remove(tileUpdateData.TileId);
                    }

                    settings.Add(tileUpdateData.TileId, tileUpdateData);
                }

                TileUpdateHelper helper = new TileUpdateHelper(this.tileCacheManager);
                helper.UpdateTile(tileUpdateData.TileId, null);
            }
        }

        private void WriteFlipTileImageUIElementsAsJpegToDisk(TileUpdateData tileUpdateData)
        {
            if (tileUpdateData == null)
            {
                return;
            }

            // Save UIElements to disk as jpegs so that they can be consumed by the Tile API
            string tileId = tileUpdateData.TileId;
            // The direct cast throws if TileInfo is not a FlipTileDataWrapper; any of the five
            // images may be null, since the writer returns false for a missing entry.
            FlipTileDataWrapper flipTileData = (FlipTileDataWrapper)tileUpdateData.TileInfo;
            this.WriteOneTileUIElementAsJpegToDisk(tileId, flipTileData.BackBackgroundImageInfo);
            this.WriteOneTileUIElementAsJpegToDisk(tileId, flipTileData.BackgroundImageInfo);
            this.WriteOneTileUIElementAsJpegToDisk(tileId, flipTileData.SmallBackgroundImageInfo);
            this.WriteOneTileUIElementAsJpegToDisk(tileId, flipTileData.WideBackBackgroundImageInfo);
            this.WriteOneTileUIElementAsJpegToDisk(tileId, flipTileData.WideBackgroundImageInfo);
        }

        private void WriteCyclicTileImageUIElementsAsJpegToDisk(TileUpdateData tileUpdateData)
        {
            // Unlike the flip writer, a wrong wrapper type or a null image list returns quietly,
            // and the small background image is then skipped too.
            CyclicTileDataWrapper cyclicTileData = tileUpdateData.TileInfo as CyclicTileDataWrapper;
            if (cyclicTileData == null || cyclicTileData.CycleImageUIElementInfos == null)
            {
                return;
            }

            this.WriteOneTileUIElementAsJpegToDisk(tileUpdateData.TileId, cyclicTileData.SmallBackgroundImageUIElementInfo);
            foreach (TileUIElementInfo tileUIElementInfo in cyclicTileData.CycleImageUIElementInfos)
            {
                this.WriteOneTileUIElementAsJpegToDisk(tileUpdateData.TileId, tileUIElementInfo);
            }
        }

        public bool WriteOneTileUIElementAsJpegToDisk(string tileId, TileUIElementInfo tileUIElementInfo)
        {
            bool writtenSuccesfully = false;

            // Returns false without writing for a missing info or element, or for a file name
            // starting with /Assets/Logos.
            if (tileUIElementInfo == null || tileUIElementInfo.UIElement == null || (tileUIElementInfo.ImageFileName != null && tileUIElementInfo.ImageFileName.StartsWith("/Assets/Logos")))
            {
                return false;
            }

            var evt = new ManualResetEvent(false);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                IsolatedStorageFileStream fileStream = null;
                string imageFileNameWithPath = null;

                try
                {
                    // Write image to disk
                    WriteableBitmap wb = new WriteableBitmap(tileUIElementInfo.UIElement, null);
                    string tileSubDir = string.Format("{0}/{1}", TileConfigConstants.TileImageRootDir, tileId);
                    if (!this.isolatedStorageFile.DirectoryExists(tileSubDir))
                    {
                        this.isolatedStorageFile.CreateDirectory(tileSubDir);
                    }

                    // For tile id HERO_BACK and name Hero_Back_PRIMARY.jpg the file is
                    // /Shared/ShellContent/HERO_BACK/Hero_Back_PRIMARY.jpg; FileMode.Create
                    // replaces an older file of that name.
                    imageFileNameWithPath = string.Format("{0}/{1}/{2}", TileConfigConstants.TileImageRootDir, tileId, tileUIElementInfo.ImageFileName);
                    fileStream = new IsolatedStorageFileStream(imageFileNameWithPath, FileMode.Create, this.isolatedStorageFile);
                    // With zero height nothing is encoded, and the file created above stays empty.
                    // Quality comes from TileConfigConstants.JpegQuality, which is 100.
                    if (wb.PixelHeight > 0)
                    {
                        wb.SaveJpeg(fileStream, wb.PixelWidth, wb.PixelHeight, 0, TileConfigConstants.JpegQuality);
                    }

                    // Dropping the element after saving means a second call with the same info
                    // hits the guard above and returns false.
                    tileUIElementInfo.UIElement = null;
                    writtenSuccesfully = true;
                }
                catch (Exception)
                {
                    // When the stream was opened, a failure closes it and deletes the partial
                    // file; the variable is nulled so finally does not dispose it again. A failure
                    // before the stream opened leaves nothing to remove.
                    if (fileStream != null)
                    {
                        fileStream.Dispose();
                        fileStream = null;
                        this.isolatedStorageFile.DeleteFile(imageFileNameWithPath);
                    }
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Dispose();
                    }

                    // Signalled in finally so the waiting caller is released after success or
                    // failure.
                    evt.Set();
                }
            });
            evt.WaitOne();
            evt.Dispose();

            return writtenSuccesfully;
        }
    }
}

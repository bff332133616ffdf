/*
 * Turns CMS hero content into a flip tile update. CreateTile gets its CMSTileData in one of two
 * ways: the four-argument constructor supplies it, or it is fetched once from cmsHeroUrl unless
 * fromLocal is set. The tile's front images come from the CMS image URIs.
 * CreateMediumHeadlineImage then draws the headline in white on an appColor square on the
 * dispatcher thread and saves it through TileManagerHelper into the HERO_BACK folder. The tile is
 * updated only when that JPEG is found on disk. Fetched data stays in the cmsTileData field, so
 * later CreateTile calls on the same instance reuse it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BackgroundServices.TileManagement;
using Microsoft.Phone.Shell;
using Windows.Storage;
using BackgroundServices.Utils;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace BackgroundServices
{
    /// <summary>
    /// Hero tile data
    /// </summary>
    public class HeroTileUpdateDataProvider
    {
        /// <summary>
        /// if from local data
        /// </summary>
        private bool fromLocal;

        /// <summary>
        /// app color
        /// </summary>
        private System.Windows.Media.Color appColor;

        /// <summary>
        /// cms data
        /// </summary>
        private CMSTileData cmsTileData;

        /// <summary>
        /// tile title
        /// </summary>
        private string tileTitle = string.Empty;

        /// <summary>
        /// app color asset uri
        /// </summary>
        private string appColorAssetUri = string.Empty;

        /// <summary>
        /// CMS hero url
        /// </summary>
        private string cmsHeroUrl = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="HeroTileUpdateDataProvider"/> class.
        /// </summary>
        /// <param name="tileTitle">tile title</param>
        /// <param name="appColorAssetUri">app color asset uri</param>
        /// <param name="cmsHeroUrl">CMS hero url</param>
        /// <param name="fromLocal">from local data</param>
        /// <param name="appColor">app color</param>
        public HeroTileUpdateDataProvider(string tileTitle, string appColorAssetUri, string cmsHeroUrl, bool fromLocal, System.Windows.Media.Color appColor)
        {
            // Keeps a URL instead of data, so the first CreateTile call does the download when
            // fromLocal is false.
            this.appColorAssetUri = appColorAssetUri;
            this.tileTitle = tileTitle;
            this.appColor = appColor;
            this.fromLocal = fromLocal;
            this.cmsHeroUrl = cmsHeroUrl;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HeroTileUpdateDataProvider"/> class.
        /// </summary>
        /// <param name="tileTitle">tile title</param>
        /// <param name="appColorAssetUri">app color asset uri</param>
        /// <param name="cmsTileData">cms tie data</param>
        /// <param name="appColor">app color</param>
        public HeroTileUpdateDataProvider(string tileTitle, string appColorAssetUri, CMSTileData cmsTileData, System.Windows.Media.Color appColor)
        {
            // Data is supplied up front, so fromLocal stays false and cmsHeroUrl stays empty;
            // CreateTile never downloads for an instance made here.
            this.appColorAssetUri = appColorAssetUri;
            this.tileTitle = tileTitle;
            this.cmsTileData = cmsTileData;
            this.appColor = appColor;
        }

        /// <summary>
        /// get cms data
        /// </summary>
        /// <param name="url">url</param>
        /// <returns>cms tile data</returns>
        private CMSTileData GetCMSData(string url)
        {
            CMSTileData cmsTileData = null;
            try
            {
                // Blocks the calling thread on Result until the HTTP request completes; any
                // failure in the request, reading or parsing lands in the empty catch and yields
                // null.
                var task = TileHTTPHelper.GetAsync(url);
                var heroTileResponse = task.Result;
                var data = TileHTTPHelper.GetContentAsStringAsync(heroTileResponse);
                cmsTileData = CMSTileData.Populate(data);
            }
            catch (Exception)
            {
            }

            return cmsTileData;
        }

        /// <summary>
        /// create primary tile
        /// </summary>
        public void CreatePrimaryTile()
        {
            // Targets the first entry of ShellTile.ActiveTiles, which is the application's primary
            // tile; the empty identifier plays no part in the PRIMARY file name.
            CreateTile(TileType.PRIMARY, ShellTile.ActiveTiles.FirstOrDefault(), string.Empty);
        }

        /// <summary>
        /// Create the tile
        /// </summary>
        /// <param name="tileType">tile type</param>
        /// <param name="tile">tile</param>
        /// <param name="tileUniqueIdentifierForSecondaryTileImage">unique identifier</param>
        public void CreateTile(TileType tileType, ShellTile tile, string tileUniqueIdentifierForSecondaryTileImage = "")
        {
            // Downloads only when the data is not local, nothing is cached yet and a URL exists; a
            // failed download leaves the field null, so the next call tries again.
            if (!fromLocal && cmsTileData == null && !string.IsNullOrWhiteSpace(cmsHeroUrl))
            {
               cmsTileData = this.GetCMSData(cmsHeroUrl);
            }

            // With no data from either constructor or the download, the method returns without
            // touching the tile.
            if (cmsTileData != null)
            {
               
                // Both image URIs must be absolute; a relative, empty or null value makes the Uri
                // constructor throw, and nothing in this method catches it. Count 0 shows no
                // number on the tile.
                var newFlipTileData = new FlipTileData
                {
                    BackContent = string.Empty,
                    Count = 0,
                    WideBackContent = cmsTileData.Headline,
                    WideBackgroundImage = new Uri(cmsTileData.WideImageUri, UriKind.Absolute),
                    BackgroundImage = new Uri(cmsTileData.MediumImageUri, UriKind.Absolute),
                };

                // Only secondary tiles get the title on the front and back; for the primary tile
                // these properties are left unset in this update.
                if (TileType.SECONDARY == tileType)
                {
                    newFlipTileData.Title = this.tileTitle;
                    newFlipTileData.BackTitle = this.tileTitle;
                }

                string imageFileName = string.Empty;
                // Builds a distinct back-image name per tile: PRIMARY gives Hero_Back_PRIMARY.jpg,
                // and SECONDARY with identifier 42 gives Hero_Back_SECONDARY_42.jpg; any other
                // tile type leaves the name empty.
                switch (tileType)
                {
                    case TileType.PRIMARY:
                        imageFileName = string.Format("Hero_Back_{0}{1}", tileType, TileConfigConstants.ImageExtension);
                        break;
                    case TileType.SECONDARY:
                        imageFileName = string.Format("Hero_Back_{0}_{1}{2}", tileType, tileUniqueIdentifierForSecondaryTileImage, TileConfigConstants.ImageExtension);
                        break;
                }

                // True only when the headline image was both rendered and written as a JPEG.
                if (this.CreateMediumHeadlineImage(cmsTileData.Headline, imageFileName))
                {
                    // Rebuilds the path that WriteOneTileUIElementAsJpegToDisk uses with tile id
                    // HERO_BACK, for example /Shared/ShellContent/HERO_BACK/Hero_Back_PRIMARY.jpg,
                    // plus its isostore: URI for the tile.
                    var mediumHeadlinePath = string.Format("{0}/{1}/{2}", TileConfigConstants.TileImageRootDir, "HERO_BACK", imageFileName);
                    Uri mediumHeadlineUri = new Uri(string.Format("{0}{1}", TileConfigConstants.StorageScheme, mediumHeadlinePath));

                    // Checks for the file through the local folder's file-system path; if it is
                    // missing, the tile is not updated at all, not even with the CMS front images.
                    if (System.IO.File.Exists(ApplicationData.Current.LocalFolder.Path + mediumHeadlinePath))
                    {
                        newFlipTileData.BackBackgroundImage = mediumHeadlineUri;
                        // The wide back face uses the app-color asset given to the constructor, as
                        // a relative URI, instead of a rendered image.
                        newFlipTileData.WideBackBackgroundImage = new Uri(this.appColorAssetUri, UriKind.Relative);
                        tile.Update(newFlipTileData);
                    }
                }
            }
        }
   
        /// <summary>
        /// Renders the headline onto a medium-size square and saves it. The caller must not be on
        /// the dispatcher thread, because the wait below would block the very thread that has to
        /// run the queued rendering.
        /// </summary>
        private bool CreateMediumHeadlineImage(string headline, string imageFileName)
        {
            // Turns HTML entities in the CMS text into characters before drawing, for example
            // &amp; into &.
            headline = HttpUtility.HtmlDecode(headline);
            bool renderedSuccesfully = false;
            bool saveImageSuccessfully = false;
            TileUIElementInfo tileUIElementInfo = new TileUIElementInfo();
            // UI elements can only be built on the dispatcher thread, so the work is queued there
            // and this thread waits on the event.
            var evt = new ManualResetEvent(false);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    var border = new Border();
                    border.Measure(new Size(TileConfigConstants.MediumTileWidth, TileConfigConstants.MediumTileHeight));
                    border.Arrange(new Rect(0, 0, TileConfigConstants.MediumTileWidth, TileConfigConstants.MediumTileHeight));
                    border.UpdateLayout();

                    // The panel fills the whole 336 by 336 medium tile with appColor; the text
                    // inside wraps within margins of 20 left, 10 top, 15 right and 34 bottom.
                    var canvas = new StackPanel()
                    {
                        Width = TileConfigConstants.MediumTileWidth,
                        Height = TileConfigConstants.MediumTileHeight,
                        Background = new SolidColorBrush(appColor)
                    };

                    var tb = new TextBlock
                    {
                        Text = headline,
                        TextWrapping = TextWrapping.Wrap,
                        Foreground = new SolidColorBrush(Colors.White),
                        FontSize = 34,
                        FontFamily = new FontFamily("Segoe WP"),
                        Margin = new Thickness(20, 10, 15, 34),
                        FlowDirection = CommonUtilities.GetFlowDirection(System.Globalization.CultureInfo.CurrentCulture.Name),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Top
                    };
 
                    canvas.Children.Add(tb);
                    // Measure and Arrange lay out the panel even though it is never added to a
                    // visual tree, so it has a size when later drawn into a WriteableBitmap.
                    canvas.Measure(new Size(TileConfigConstants.MediumTileWidth, TileConfigConstants.MediumTileHeight));
                    canvas.Arrange(new Rect(0, 0, TileConfigConstants.MediumTileWidth, TileConfigConstants.MediumTileHeight));

                    tileUIElementInfo.UIElement = canvas;
                    tileUIElementInfo.ImageFileName = imageFileName;
                    // TTL is set to DateTime.MaxValue, the latest representable time.
                    tileUIElementInfo.TTL = DateTime.MaxValue;
                    renderedSuccesfully = true;
                }
                catch (Exception)
                {
                }

                // Set outside the try so the waiting thread is released even when building the
                // elements throws.
                evt.Set();
            });
            evt.WaitOne();
            evt.Dispose();

            try
            {
                if (renderedSuccesfully)
                {
                    // The helper gets no cache manager; writing one image uses only its isolated
                    // storage store. HERO_BACK serves as the tile id, which places the file under
                    // /Shared/ShellContent/HERO_BACK.
                    TileManagerHelper tileManagerHelper = new TileManagerHelper(null);
                    saveImageSuccessfully = tileManagerHelper.WriteOneTileUIElementAsJpegToDisk("HERO_BACK", tileUIElementInfo);
                }

            }
            catch (Exception)
            {
            }

            // Success needs both rendering and saving; a rendering failure skips the save and
            // returns false.
            return renderedSuccesfully ? saveImageSuccessfully : false;
        }
    }
}

/*
 * Drives both tile update stacks end to end against the shell tile emulation. It covers the hero
 * tile fed from a JSON feed, default tiles taken from manifest assets, the TileManagement handler
 * that caches tile data in application settings, and the TileMgmt handler that caches it in a
 * file. Each cache test runs its handler once online and checks the rendered isolated-storage
 * images and the tile data. It then clears the tiles, turns the network off and runs the handler
 * again to show the tiles are rebuilt from the cache. Because tests share the primary tile and the
 * network flag, the constructor and Dispose put them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BackgroundServices;
using BackgroundServices.UI;
using BackgroundServices.Utils;
using Microsoft.Phone.Shell;
using Xunit;
using Management = BackgroundServices.TileManagement;
using Mgmt = BackgroundServices.TileMgmt;

namespace NewsApp.Tests.BackgroundServices
{
    public class TileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with no data on the
        /// primary tile.
        /// </summary>
        public TileTests()
        {
            TestSupport.PrimaryTile.Update(null);
        }

        public void Dispose()
        {
            NetworkInterface.NetworkAvailable = true;
            // The first active tile is the primary one. Every secondary tile a test pinned is
            // removed, so later tests see only the primary.
            foreach (var tile in ShellTile.ActiveTiles.Skip(1))
            {
                tile.Delete();
            }
        }

        public static WriteableBitmap ReadJpeg(string path)
        {
            // A zero-size bitmap is enough because LoadJpeg sizes it from the file. PixelWidth and
            // PixelHeight then report the stored image's dimensions; ImageTests relies on this
            // too.
            var bitmap = new WriteableBitmap(0, 0);
            using (var stream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(path, FileMode.Open))
            {
                bitmap.LoadJpeg(stream);
            }

            return bitmap;
        }

        /// <summary>
        /// Only the feed URL varies between tests. The back asset path given here is what the wide
        /// back image is expected to keep.
        /// </summary>
        private static HeroTileUpdateDataProvider Hero(string url)
        {
            return new HeroTileUpdateDataProvider("News", "/Assets/NewsBack.png", url, false, Color.FromArgb(255, 172, 25, 61));
        }

        [Fact]
        public void HeroTileShowsTheFeedsHeadlineImagesAndARenderedBackImage()
        {
            Hero(TestSupport.FeedUrl("hero.json")).CreatePrimaryTile();

            var data = (FlipTileData)TestSupport.PrimaryTile.Data;
            // The headline is expected with its ampersand still written as an entity.
            Assert.Equal("City council approves new riverside park &amp; bike lanes", data.WideBackContent);
            Assert.Equal(new Uri("http://127.0.0.1/images/hero-wide.jpg"), data.WideBackgroundImage);
            Assert.Equal(new Uri("http://127.0.0.1/images/hero-medium.jpg"), data.BackgroundImage);
            // The medium back image is rendered into isolated storage under a name holding
            // PRIMARY, 336 pixels square. The wide back keeps the asset path given to Hero.
            Assert.Equal(new Uri("isostore:/Shared/ShellContent/HERO_BACK/Hero_Back_PRIMARY.jpg"), data.BackBackgroundImage);
            Assert.Equal(new Uri("/Assets/NewsBack.png", UriKind.Relative), data.WideBackBackgroundImage);
            var back = ReadJpeg("/Shared/ShellContent/HERO_BACK/Hero_Back_PRIMARY.jpg");
            Assert.Equal(336, back.PixelWidth);
            Assert.Equal(336, back.PixelHeight);
        }

        [Fact]
        public void HeroTileIsLeftAsItWasWhenTheFeedIsUnreachableOrMalformed()
        {
            var before = new FlipTileData { Title = "before" };
            TestSupport.PrimaryTile.Update(before);

            Hero(TestSupport.UnreachableUrl("hero.json")).CreatePrimaryTile();
            Hero(TestSupport.FeedUrl("missing.json")).CreatePrimaryTile();

            // Same, not Equal: a failed fetch or parse must not even replace the tile's data
            // object.
            Assert.Same(before, TestSupport.PrimaryTile.Data);
        }

        [Fact]
        public void DefaultTileTakesTheManifestsFlipImages()
        {
            Management.TileUpdateHelper.SetDefaultTile(Management.TileConfigConstants.PrimaryTileId, Management.TileTemplateType.FLIP);

            var data = (FlipTileData)TestSupport.PrimaryTile.Data;
            Assert.Equal("/Assets/Tiles/FlipCycleTileSmall.png", data.SmallBackgroundImage.ToString());
            Assert.Equal("/Assets/Tiles/FlipCycleTileMedium.png", data.BackBackgroundImage.ToString());
            Assert.Equal("/Assets/Tiles/FlipCycleTileLarge.png", data.WideBackBackgroundImage.ToString());
            Assert.Equal(string.Empty, data.WideBackContent);

            // A secondary tile whose uri is stored encoded.
            var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes("/Pages/Topic.xaml?tileId=sports"));
            // The navigation URI is a slash, then the escaped Base64 of the real URI's UTF-16
            // bytes, then ContextStr. SetDefaultTile has to decode it to find the tile id sports.
            ShellTile.Create(new Uri("/" + Uri.EscapeDataString(encoded) + Management.TileUpdateHelper.ContextStr, UriKind.Relative), new CycleTileData());
            Management.TileUpdateHelper.SetDefaultTile("sports", Management.TileTemplateType.FLIP);
            // The cast shows the cycle tile was replaced with flip data that carries the same
            // medium image as the primary.
            Assert.Equal(data.BackgroundImage, ((FlipTileData)ShellTile.ActiveTiles.Last().Data).BackgroundImage);
        }

        [Fact]
        public void SecondaryTileUrisAreDecodedFromBase64()
        {
            var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes("/Pages/Topic.xaml?tileId=sports"));
            var uri = new Uri("/" + Uri.EscapeDataString(encoded) + Management.TileUpdateHelper.ContextStr, UriKind.Relative);
            var plain = new Uri("/MainPage.xaml?tileId=sports", UriKind.Relative);

            Assert.Equal("/Pages/Topic.xaml?tileId=sports", Management.TileUpdateHelper.getDecodedString(uri).ToString());
            // A URI without the encoded form comes back as the very same instance.
            Assert.Same(plain, Management.TileUpdateHelper.getDecodedString(plain));
            // ExtractTileId finds the id inside the encoded URI, so it decodes before reading the
            // query.
            Assert.Equal("sports", Management.TileManager.ExtractTileId(uri));
        }

        /// <summary>
        /// Feeds the TileManagement handler a primary flip tile. Its front image is still valid,
        /// its wide image has already expired, and its small image is only an asset path with no
        /// element to render.
        /// </summary>
        private class SettingsCachedTiles : Management.ITileUpdateDataProvider
        {
            public Management.TileUpdateData GetTileUpdateDataForPrimaryTile()
            {
                return new Management.TileUpdateData
                {
                    TileId = Management.TileConfigConstants.PrimaryTileId,
                    TileTemplateType = Management.TileTemplateType.FLIP,
                    TileInfo = new Management.FlipTileDataWrapper
                    {
                        Title = "News",
                        BackContent = "Rates hold",
                        BackgroundImageInfo = new Management.TileUIElementInfo { UIElement = new StackPanel { Width = 336, Height = 336 }, ImageFileName = "front.jpg", TTL = DateTime.Now.AddHours(1) },
                        WideBackgroundImageInfo = new Management.TileUIElementInfo { UIElement = new StackPanel { Width = 691, Height = 336 }, ImageFileName = "wide.jpg", TTL = DateTime.Now.AddHours(-1) },
                        SmallBackgroundImageInfo = new Management.TileUIElementInfo { ImageFileName = "/Assets/Logos/small.png", TTL = DateTime.Now.AddHours(-1) }
                    }
                };
            }

            /// <summary>
            /// Two secondary updates. Africa has no pinned tile and must be skipped; world is a
            /// cycle tile with two 691-wide images and a 159-wide small one.
            /// </summary>
            public IEnumerable<Management.TileUpdateData> GetTileUpdateDataForSecondaryTiles()
            {
                return new[]
                {
                    // Its tile is not pinned (any more).
                    new Management.TileUpdateData { TileId = "africa", TileTemplateType = Management.TileTemplateType.FLIP, TileInfo = new Management.FlipTileDataWrapper { Title = "Africa" } },
                    new Management.TileUpdateData
                    {
                        TileId = "world",
                        TileTemplateType = Management.TileTemplateType.CYCLIC,
                        TileInfo = new Management.CyclicTileDataWrapper
                        {
                            Title = "World",
                            Count = 2,
                            CycleImageUIElementInfos = new[] { Element("world0.jpg", 691), Element("world1.jpg", 691) },
                            SmallBackgroundImageUIElementInfo = Element("small.jpg", 159)
                        }
                    }
                };
            }

            /// <summary>
            /// Returns null, so the runs below exercise the handler with no watch-list data.
            /// </summary>
            public IEnumerable<Management.TileUpdateData> GetUpdateDataForWatchListTile() { return null; }

            private static Management.TileUIElementInfo Element(string fileName, int width)
            {
                // Every element built here expires an hour from now, so each one is rendered.
                return new Management.TileUIElementInfo { UIElement = new StackPanel { Width = width, Height = 336 }, ImageFileName = fileName, TTL = DateTime.Now.AddHours(1) };
            }
        }

        [Fact]
        public void SettingsCachedFlipAndCyclicTilesAreRenderedCachedAndRebuiltOfflineWithoutExpiredImages()
        {
            // A tile with no data from the provider nor in the cache, and an id that holds "world".
            ShellTile.Create(new Uri("/MainPage.xaml?tileId=worldcup", UriKind.Relative), new CycleTileData { Title = "World cup" });
            // ActiveTiles.Last() is the tile just created. worldCup is kept to show that an id
            // merely containing world is left untouched.
            var worldCup = ShellTile.ActiveTiles.Last();
            ShellTile.Create(new Uri("/MainPage.xaml?tileId=world", UriKind.Relative), new CycleTileData());
            var world = ShellTile.ActiveTiles.Last();
            new Management.TileUpdateTaskHandler().OnUpdate(new SettingsCachedTiles());

            var online = (FlipTileData)TestSupport.PrimaryTile.Data;
            // Valid images are rendered into a folder named after the tile, PRIMARY_TILE for the
            // primary. The expired wide image leaves its slot null.
            Assert.Equal(new Uri("isostore:/Shared/ShellContent/PRIMARY_TILE/front.jpg"), online.BackgroundImage);
            Assert.Equal(336, ReadJpeg("/Shared/ShellContent/PRIMARY_TILE/front.jpg").PixelWidth);
            Assert.Null(online.WideBackgroundImage);
            // The small image had no element, so its file name is used as a relative URI.
            Assert.Equal(new Uri("/Assets/Logos/small.png", UriKind.Relative), online.SmallBackgroundImage);
            // The primary tile's data is cached in application settings under its id.
            Assert.True(IsolatedStorageSettings.ApplicationSettings.Contains(Management.TileConfigConstants.PrimaryTileId));
            var cycle = (CycleTileData)world.Data;
            Assert.Equal(new[] { new Uri("isostore:/Shared/ShellContent/world/world0.jpg"), new Uri("isostore:/Shared/ShellContent/world/world1.jpg") }, cycle.CycleImages);
            Assert.Equal(new Uri("isostore:/Shared/ShellContent/world/small.jpg"), cycle.SmallBackgroundImage);
            Assert.Equal(159, ReadJpeg("/Shared/ShellContent/world/small.jpg").PixelWidth);
            // The untouched title proves that the world update matched only the exact id.
            Assert.Equal("World cup", worldCup.Data.Title);

            // Clearing the tile data and disabling the network forces the second run to rebuild
            // each tile from the settings cache.
            TestSupport.PrimaryTile.Update(null);
            world.Update(null);
            NetworkInterface.NetworkAvailable = false;
            new Management.TileUpdateTaskHandler().OnUpdate(new SettingsCachedTiles());

            var offline = (FlipTileData)TestSupport.PrimaryTile.Data;
            Assert.Equal("Rates hold", offline.BackContent);
            // The same image URI offline shows the cached data still points at the files rendered
            // in the first run.
            Assert.Equal(online.BackgroundImage, offline.BackgroundImage);
            Assert.Equal(cycle.CycleImages, ((CycleTileData)world.Data).CycleImages);
            Assert.Equal("World cup", worldCup.Data.Title);
        }

        /// <summary>
        /// Size is width by 336. A negative hour count gives an image that has already expired.
        /// </summary>
        private static UIElementInfo Image(string fileName, int width, int hoursToExpiry)
        {
            return new UIElementInfo { UIElement = new StackPanel(), ImageFileName = fileName, Size = new Size(width, 336), ExpiresAt = DateTime.Now.AddHours(hoursToExpiry) };
        }

        /// <summary>
        /// Feeds the TileMgmt handler and also answers its flip and cycle queries. With Online
        /// false it gives no primary data and an empty secondary list, which is how the test takes
        /// the handler offline.
        /// </summary>
        private class FileCachedTiles : Mgmt.ITileUpdateDataProvider, Mgmt.IFlipTileInfoProvider, Mgmt.ICyclicTileInfoProvider
        {
            public bool Online { get; set; }

            public Mgmt.TileUpdateData GetTileUpdateDataForPrimaryTile()
            {
                return Online ? new Mgmt.TileUpdateData { TileId = Mgmt.TileConfigConstants.PrimaryTileId, TileTemplateType = TileTemplateType.Flip, TileInfoProvider = this } : null;
            }

            public IEnumerator<Mgmt.TileUpdateData> GetTileUpdateDataEnumeratorForSecondaryTiles()
            {
                var tiles = new[] { new Mgmt.TileUpdateData { TileId = "sports", NavigationUri = "tileId=sports", TileTemplateType = TileTemplateType.Cyclic, TileInfoProvider = this } };
                // Where runs lazily, so Online is read when the handler enumerates, not when the
                // enumerator is made.
                return tiles.Where(tile => Online).GetEnumerator();
            }

            public string GetTitle() { return "Headlines"; }
            public string GetBackTitle() { return "Top story"; }
            public string GetBackContent() { return "Storm heads north"; }
            public string GetWideBackContent() { return null; }
            public UIElementInfo GetSmallBackgroundImageUIElementInfo() { return Image("small.jpg", 159, 1); }
            public UIElementInfo GetBackgroundImageUIElementInfo() { return Image("medium.jpg", 336, 1); }
            public UIElementInfo GetBackBackgroundImageUIElementInfo() { return null; }
            /// <summary>
            /// The wide image has already expired: it is rendered and saved, yet kept off the tile.
            /// </summary>
            public UIElementInfo GetWideBackgroundImageUIElementInfo() { return Image("wide.jpg", 691, -1); }
            public UIElementInfo GetWideBackBackgroundImageUIElementInfo() { return null; }
            public int GetCount() { return 2; }
            /// <summary>
            /// Only image 0 is still valid; images 1 and up have expired.
            /// </summary>
            public UIElementInfo GetNthImageUIElementInfo(int n) { return Image("sports" + n + ".jpg", 691, n == 0 ? 1 : -1); }
        }

        [Fact]
        public void FileCachedFlipAndCyclicTilesAreRenderedCachedAndRefreshedOffline()
        {
            // A tile with no data from the provider nor in the cache, and an id that holds "sports".
            ShellTile.Create(new Uri("/MainPage.xaml?tileId=sportsnews", UriKind.Relative), new CycleTileData { Title = "Sports news" });
            var sportsNews = ShellTile.ActiveTiles.Last();
            ShellTile.Create(new Uri("/MainPage.xaml?tileId=sports", UriKind.Relative), new CycleTileData());
            var sports = ShellTile.ActiveTiles.Last();
            var provider = new FileCachedTiles { Online = true };

            new Mgmt.TileUpdateTaskHandler().OnUpdate(new Mgmt.TileImageConfig(), provider);

            var flip = (FlipTileData)TestSupport.PrimaryTile.Data;
            Assert.Equal("Storm heads north", flip.BackContent);
            // Images go into the shared TILES folder under their own file name, not into per-tile
            // folders.
            Assert.Equal(new Uri("isostore:/Shared/ShellContent/TILES/medium.jpg"), flip.BackgroundImage);
            Assert.Null(flip.WideBackgroundImage);
            // The expired wide image is still written to storage at 691 pixels, even though the
            // tile shows none.
            Assert.Equal(691, ReadJpeg("/Shared/ShellContent/TILES/wide.jpg").PixelWidth);
            var cycle = (CycleTileData)sports.Data;
            // With a count of 2, only the unexpired sports0 reaches the cycle, while the cache
            // below keeps both image infos.
            Assert.Equal(new[] { new Uri("isostore:/Shared/ShellContent/TILES/sports0.jpg") }, cycle.CycleImages);
            Assert.Equal(new Uri("isostore:/Shared/ShellContent/TILES/small.jpg"), cycle.SmallBackgroundImage);
            Assert.Equal("Sports news", sportsNews.Data.Title);
            // The cache file maps each tile id to a wrapper; the primary is stored as a flip
            // wrapper.
            var cache = IsolatedStorageHelper.ReadObjectFromFile<Dictionary<string, Mgmt.TileDataWrapper>>(Mgmt.TileConfigConstants.TileCacheFile);
            Assert.IsType<Mgmt.FlipTileDataWrapper>(cache[Mgmt.TileConfigConstants.PrimaryTileId]);
            Assert.Equal(2, ((Mgmt.CyclicTileDataWrapper)cache["sports"]).ImageInfos.Count());

            // The agent's process starts: its own cache manager over the same store.
            Activator.CreateInstance(typeof(Mgmt.TileCacheManager), true);
            // Clearing the tiles, the network and the provider's data leaves the cache as the only
            // source for the next run.
            TestSupport.PrimaryTile.Update(null);
            sports.Update(null);
            NetworkInterface.NetworkAvailable = false;
            provider.Online = false;
            new Mgmt.TileUpdateTaskHandler().OnUpdate(new Mgmt.TileImageConfig(), provider);

            // The title Headlines now comes from the cached flip wrapper.
            Assert.Equal("Headlines", TestSupport.PrimaryTile.Data.Title);
            Assert.Equal(cycle.CycleImages, ((CycleTileData)sports.Data).CycleImages);
            Assert.Equal(cycle.SmallBackgroundImage, ((CycleTileData)sports.Data).SmallBackgroundImage);
            Assert.Equal("Sports news", sportsNews.Data.Title);

            // Without a provider every tile is refreshed from the cache.
            TestSupport.PrimaryTile.Update(null);
            sports.Update(null);
            // A null provider is accepted, and the run refreshes from the cache alone.
            new Mgmt.TileUpdateTaskHandler().OnUpdate(new Mgmt.TileImageConfig(), null);

            Assert.Equal("Headlines", TestSupport.PrimaryTile.Data.Title);
            Assert.Equal(cycle.CycleImages, ((CycleTileData)sports.Data).CycleImages);

            // A cache file that holds nothing yet, as a new store's first start leaves it: the tiles keep what they show.
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile(Mgmt.TileConfigConstants.TileCacheFile);
            Activator.CreateInstance(typeof(Mgmt.TileCacheManager), true);
            // The primary still has its title from the previous run. So an empty cache leaves
            // tiles as they are rather than clearing them.
            new Mgmt.TileUpdateTaskHandler().OnUpdate(new Mgmt.TileImageConfig(), null);

            Assert.Equal("Headlines", TestSupport.PrimaryTile.Data.Title);
        }
    }
}

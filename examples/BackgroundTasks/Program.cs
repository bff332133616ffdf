// The library's caller: small providers of its own for the tile and lock screen handlers, run on a
// fresh store; prints the tiles, the files written in the store and the lock screen uri.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BackgroundServices.LockScreenManagement;
using BackgroundServices.UI;
using Microsoft.Phone.Shell;
using Windows.Phone.System.UserProfile;
using Management = BackgroundServices.TileManagement;
using Mgmt = BackgroundServices.TileMgmt;

namespace BackgroundTasks
{
    public static class Program
    {
        public static void Main()
        {
            // Removes the whole store folder recursively so every run starts empty;
            // Directory.Delete throws if that folder does not exist yet.
            Directory.Delete(IsolatedStorageFile.RootPath, true);

            // The settings-cached handler runs first, with a provider that fills only the primary
            // tile.
            new Management.TileUpdateTaskHandler().OnUpdate(new SettingsCachedTiles());
            PrintTiles("Tiles after TileManagement.TileUpdateTaskHandler.OnUpdate");

            // Pins a secondary tile whose uri carries tileId=world, the same query that
            // FileCachedTiles gives as the NavigationUri of its one secondary tile.
            ShellTile.Create(new Uri("/MainPage.xaml?tileId=world", UriKind.Relative), new CycleTileData());
            new Mgmt.TileUpdateTaskHandler().OnUpdate(new Mgmt.TileImageConfig(), new FileCachedTiles());
            PrintTiles("Tiles after TileMgmt.TileUpdateTaskHandler.OnUpdate");

            // The app is marked as the lock screen provider before the handler runs. The handler
            // then runs twice, and the uri is printed after each run so the two can be compared.
            LockScreenManager.IsProvidedByCurrentApplication = true;
            for (int run = 1; run <= 2; run++)
            {
                new LockScreenUpdateTaskHandler().OnUpdate(new LockScreenImageConfig(), new LockScreenImage());
                Console.WriteLine("Lock screen after run {0}: {1}", run, LockScreen.GetImageUri());
            }

            Console.WriteLine("Files in the store:");
            // Each path is printed relative to the store root by cutting off RootPath, so the
            // listing shows what the handlers wrote inside the store.
            foreach (var file in Directory.GetFiles(IsolatedStorageFile.RootPath, "*", SearchOption.AllDirectories))
            {
                Console.WriteLine("  {0} ({1} bytes)", file.Substring(IsolatedStorageFile.RootPath.Length), new FileInfo(file).Length);
            }
        }

        /// <summary>A JPEG of the given size in one colour.</summary>
        public static byte[] MakeJpeg(int width, int height, int argb)
        {
            // Pixels holds one ARGB int per pixel, so filling it colours the whole image; a 159 by
            // 159 image fills 25281 entries. SaveJpeg writes at orientation 0 and quality 90 into
            // a stream that is only read back through ToArray.
            var bitmap = new WriteableBitmap(width, height);
            Array.Fill(bitmap.Pixels, argb);
            var stream = new MemoryStream();
            bitmap.SaveJpeg(stream, width, height, 0, 90);
            return stream.ToArray();
        }

        private static void PrintTiles(string heading)
        {
            Console.WriteLine(heading + ":");
            foreach (var tile in ShellTile.ActiveTiles)
            {
                Console.WriteLine("  " + tile);
            }
        }

        private static UIElementInfo Image(string fileName, int width, int height, int argb)
        {
            // Pairs a StackPanel of the requested size with JPEG bytes that are already made, so
            // the handler gets both an element and ready image bytes; each result expires one hour
            // after the call.
            return new UIElementInfo
            {
                UIElement = new StackPanel { Width = width, Height = height },
                ImageFileName = fileName,
                Size = new Size(width, height),
                ImageBytes = MakeJpeg(width, height, argb),
                ExpiresAt = DateTime.Now.AddHours(1)
            };
        }

        /// <summary>The primary tile for the settings-cached variant.</summary>
        private class SettingsCachedTiles : Management.ITileUpdateDataProvider
        {
            /// <summary>
            /// Unlike the file-cached provider, this one gives the flip data directly: a 336 by 336
            /// StackPanel and a file name with a TTL an hour ahead, but no image bytes.
            /// </summary>
            public Management.TileUpdateData GetTileUpdateDataForPrimaryTile()
            {
                return new Management.TileUpdateData
                {
                    TileId = Management.TileConfigConstants.PrimaryTileId,
                    TileTemplateType = Management.TileTemplateType.FLIP,
                    TileInfo = new Management.FlipTileDataWrapper
                    {
                        Title = "News",
                        BackContent = "Markets rally as rates hold",
                        WideBackContent = "Markets rally as central bank holds rates",
                        BackgroundImageInfo = new Management.TileUIElementInfo
                        {
                            UIElement = new StackPanel { Width = 336, Height = 336 },
                            ImageFileName = "front.jpg",
                            TTL = DateTime.Now.AddHours(1)
                        }
                    }
                };
            }

            /// <summary>
            /// Both return null rather than an empty sequence, so the handler gets no secondary or
            /// watch list data from this provider.
            /// </summary>
            public IEnumerable<Management.TileUpdateData> GetTileUpdateDataForSecondaryTiles() { return null; }

            public IEnumerable<Management.TileUpdateData> GetUpdateDataForWatchListTile() { return null; }
        }

        /// <summary>A flip primary tile and a cyclic secondary tile for the file-cached variant.</summary>
        private class FileCachedTiles : Mgmt.ITileUpdateDataProvider
        {
            public Mgmt.TileUpdateData GetTileUpdateDataForPrimaryTile()
            {
                return new Mgmt.TileUpdateData { TileId = Mgmt.TileConfigConstants.PrimaryTileId, TileTemplateType = TileTemplateType.Flip, TileInfoProvider = new Flip() };
            }

            /// <summary>
            /// An iterator, so the single secondary tile's data is only built when the handler
            /// enumerates it.
            /// </summary>
            public IEnumerator<Mgmt.TileUpdateData> GetTileUpdateDataEnumeratorForSecondaryTiles()
            {
                yield return new Mgmt.TileUpdateData { TileId = "world", NavigationUri = "tileId=world", TileTemplateType = TileTemplateType.Cyclic, TileInfoProvider = new Cycle() };
            }
        }

        private class Flip : Mgmt.IFlipTileInfoProvider
        {
            public string GetTitle() { return "Headlines"; }
            public string GetBackTitle() { return "Top story"; }
            public string GetBackContent() { return "Storm heads north"; }
            public string GetWideBackContent() { return "Storm heads north after landfall on the coast"; }
            /// <summary>
            /// Small, medium and wide images are 159 by 159, 336 by 336 and 691 by 336, each in its
            /// own colour; both back images are null.
            /// </summary>
            public UIElementInfo GetSmallBackgroundImageUIElementInfo() { return Image("small.jpg", 159, 159, unchecked((int)0xFF1E90FF)); }
            public UIElementInfo GetBackgroundImageUIElementInfo() { return Image("medium.jpg", 336, 336, unchecked((int)0xFFAC193D)); }
            public UIElementInfo GetBackBackgroundImageUIElementInfo() { return null; }
            public UIElementInfo GetWideBackgroundImageUIElementInfo() { return Image("wide.jpg", 691, 336, unchecked((int)0xFF228B22)); }
            public UIElementInfo GetWideBackBackgroundImageUIElementInfo() { return null; }
        }

        private class Cycle : Mgmt.ICyclicTileInfoProvider
        {
            public string GetTitle() { return "World"; }
            public int GetCount() { return 2; }
            /// <summary>
            /// The unchecked cast makes the ARGB value a negative int, and n times 0x40 is added to
            /// the blue byte. For example, n of 1 gives 0xFF404080 and "world1.jpg", and n of 2
            /// gives 0xFF4040C0. An n of 3 would carry into the green byte and give 0xFF404100.
            /// </summary>
            public UIElementInfo GetNthImageUIElementInfo(int n) { return Image("world" + n + ".jpg", 691, 336, unchecked((int)0xFF404040) + n * 0x40); }
            public UIElementInfo GetSmallBackgroundImageUIElementInfo() { return Image("worldsmall.jpg", 159, 159, unchecked((int)0xFF404040)); }
        }

        /// <summary>A caption over a background JPEG it makes.</summary>
        private class LockScreenImage : ILockScreenUpdateDataProvider
        {
            public LockScreenUpdateData GetLockScreenUpdateData()
            {
                // A 480 by 200 caption, rendered from a TextBlock, goes with a full 480 by 800
                // background JPEG, so the handler gets both the element to draw and the image
                // beneath it.
                return new LockScreenUpdateData
                {
                    LockScreenUIElementInfo = new LockScreenUIElementInfo { UIElement = new TextBlock { Text = "Storm heads north" }, Size = new Size(480, 200) },
                    BackgroundImageBytes = MakeJpeg(480, 800, unchecked((int)0xFF102040)),
                    BackgroundImageSize = new Size(480, 800)
                };
            }
        }
    }
}

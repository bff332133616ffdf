// Stand-in for the maker's tile helpers: tile managers that pin, unpin and find a page's tile among
// the phone's tiles, and the old-to-new tile uri mappings kept in the settings.
using System;
using System.Linq;
using Microsoft.Phone.Shell;
using ValmeTec.Phone.Common.Settings;

namespace ValmeTec.Phone.Common.Tile
{
    public interface ITileManager
    {
        bool IsPagePinned();

        bool PinPage();

        bool UnpinPage();
    }

    /// <summary>The tile of one page, shown as an iconic tile with the page's name and logos.</summary>
    public class IconicTileManager : ITileManager
    {
        public IconicTileManager(Uri pageUri, string name, bool keepCount, Uri logoSource, Uri wideLogoSource)
        {
            PageUri = pageUri;
            Name = name;
            KeepCount = keepCount;
            LogoSource = logoSource;
            WideLogoSource = wideLogoSource;
        }

        public Uri PageUri { get; private set; }
        public string Name { get; private set; }
        public bool KeepCount { get; private set; }
        public Uri LogoSource { get; private set; }
        public Uri WideLogoSource { get; private set; }

        public bool IsPagePinned()
        {
            return Find() != null;
        }

        public bool PinPage()
        {
            if (IsPagePinned())
            {
                return false;
            }

            ShellTile.Create(PageUri, new IconicTileData { Title = Name, IconImage = WideLogoSource, SmallIconImage = LogoSource }, true);
            return true;
        }

        public bool UnpinPage()
        {
            var tile = Find();
            tile?.Delete();
            return tile != null;
        }

        private ShellTile Find()
        {
            return ShellTile.ActiveTiles.FirstOrDefault(tile => string.Equals(tile.NavigationUri.OriginalString, PageUri.OriginalString, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class TileManagerFactory
    {
        public static ITileManager CreateIconicTileManager(Uri pageUri, string name, bool keepCount, Uri logoSource, Uri wideLogoSource)
        {
            return new IconicTileManager(pageUri, name, keepCount, logoSource, wideLogoSource);
        }

        public static ITileManager CreateMappedIconicTileManager(Uri pageUri, string name, bool keepCount, Uri logoSource, Uri wideLogoSource)
        {
            return new IconicTileManager(pageUri, name, keepCount, logoSource, wideLogoSource);
        }
    }

    public static class TileMappingUtils
    {
        private const string Prefix = "TileMapping.";

        private static ISettingsManager Settings { get { return ApplicationService.Container.Resolve<ISettingsManager>(); } }

        public static void AddTileUriMapping(string oldUri, string newUri)
        {
            Settings.AddOrUpdateValue(Prefix + oldUri, newUri);
        }

        /// <summary>The new uri of an old tile uri, else null.</summary>
        public static string GetOldToNewTileMapping(string oldUri)
        {
            return Settings.GetValueOrDefault<string>(Prefix + oldUri, null);
        }
    }
}

using System;
using System.Linq;
using Microsoft.Phone.Shell;

using System.Windows;
using System.Collections.Concurrent;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using System.Text;
using BackgroundServices.UI;
using System.Xml.Linq;

namespace BackgroundServices.TileManagement
{
    /// <summary>
    /// Pushes cached tile data to the matching live tile and can reset a tile to the templates in
    /// the app manifest.
    /// </summary>
    public class TileUpdateHelper
    {
        /// <summary>
        /// Marker that getDecodedString looks for to recognise an encoded secondary-tile navigation
        /// URI.
        /// </summary>
        public const string ContextStr = "-context=secondary";
        private TileCacheManager tileCacheManager;

        public TileUpdateHelper(TileCacheManager tileCacheManager)
        {
            this.tileCacheManager = tileCacheManager;
        }

        public void UpdateTile(string tileId, string navigationUri = null)
        {
            ShellTile tileToUpdate;
            // The primary tile is taken as the first active tile; every other id is matched by the
            // tileId of the decoded navigation URI.
            if (tileId.Equals(TileConfigConstants.PrimaryTileId))
            {
                tileToUpdate = ShellTile.ActiveTiles.FirstOrDefault();
            }
            else
            {
                // A tile that is no longer pinned is not found and is left alone.
                tileToUpdate = ShellTile.ActiveTiles.FirstOrDefault(x => tileId.Equals(TileManager.ExtractTileId(x.NavigationUri)));
            }

            // Data comes only from the cache, so the cache entry must be written before this call;
            // navigationUri is not used here. A tile with no cached data keeps what it shows.
            ShellTileData shellTileData = tileCacheManager.GetUnexpiredTileUpdateData(tileId);

            if (tileToUpdate != null && shellTileData != null)
            {
                tileToUpdate.Update(shellTileData);
            }
        }
        public static string DecodeFrom64(string encodedData)
        {
            // Expects Base64 of UTF-16 (Encoding.Unicode) text; other encodings decode to garbage.
            byte[] encodedDataAsBytes = Convert.FromBase64String(encodedData);
            return Encoding.Unicode.GetString(encodedDataAsBytes, 0, encodedDataAsBytes.Length);
        }
        /// <summary>
        /// Returns the decoded relative URI when the marker is present, otherwise, or on any
        /// decoding failure, the input unchanged.
        /// </summary>
        public static Uri getDecodedString(Uri encodedUri)
        {
            try
            {
                string uriString = System.Net.HttpUtility.UrlDecode(encodedUri.ToString());
                if (uriString.Contains(ContextStr))
                {
                    // Drops the first character, which must precede the Base64 payload, then
                    // removes the marker, leaving only Base64.
                    uriString = uriString.Substring(1);
                    uriString = uriString.Replace(ContextStr, string.Empty);
                    return new Uri(DecodeFrom64(uriString), UriKind.Relative);
                }
            }
            catch (Exception)
            { }

            return encodedUri;
        }
        /// <summary>
        /// Resets a tile to the flip template images from WMAppManifest.xml with empty back
        /// content; other template types are ignored.
        /// </summary>
        public static void SetDefaultTile(string tileId, TileTemplateType tileType)
        {
            ShellTile tileToUpdate;

            XDocument deploymentFile = XDocument.Load("WMAppManifest.xml");

            if (tileId.Equals(TileConfigConstants.PrimaryTileId))
            {
                tileToUpdate = ShellTile.ActiveTiles.FirstOrDefault();
            }
            else
            {
                // As in UpdateTile, the tileId of the decoded navigation URI is matched.
                tileToUpdate = ShellTile.ActiveTiles.FirstOrDefault(x => tileId.Equals(TileManager.ExtractTileId(x.NavigationUri)));
            }

            if (tileToUpdate != null && tileType == TileTemplateType.FLIP)
            {
                FlipTileData tileData = new FlipTileData();
                XElement templateData = deploymentFile.Descendants("Tokens").First().Element("PrimaryToken").Element("TemplateFlip");

                tileData.SmallBackgroundImage = new Uri(templateData.Element("SmallImageURI").Value, System.UriKind.Relative);
                tileData.BackgroundImage = new Uri(templateData.Element("BackgroundImageURI").Value, System.UriKind.Relative);
                tileData.WideBackgroundImage = new Uri(templateData.Element("LargeBackgroundImageURI").Value, System.UriKind.Relative);

                tileData.BackContent = string.Empty;
                // The back faces reuse the front images so the tile looks the same when flipped.
                tileData.BackBackgroundImage = tileData.BackgroundImage;

                tileData.WideBackContent = string.Empty;
                tileData.WideBackBackgroundImage = tileData.WideBackgroundImage;

                tileToUpdate.Update(tileData);
            }
        }
                    

    }
}

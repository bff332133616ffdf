/*
 * Defines the cached form of a tile: an abstract wrapper with a title and template type, a cyclic
 * subtype with a count and an image list, and a flip subtype with texts and per-face images, each
 * image a URI plus an expiry time.
 */
using BackgroundServices.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BackgroundServices.TileMgmt
{
    /// <summary>
    /// The KnownType attributes let a data contract serializer read and write both subtypes
    /// wherever TileDataWrapper is the declared type, as in the cache dictionary.
    /// </summary>
    [KnownType(typeof(CyclicTileDataWrapper))]
    [KnownType(typeof(FlipTileDataWrapper))]
    public abstract class TileDataWrapper
    {
        public string Title { get; set; }
        
        public TileTemplateType TileTemplateType { get; set; }
    }

    public class CyclicTileDataWrapper : TileDataWrapper
    {
        public int Count { get; set; }

        public ImageInfo SmallBackgroundImageInfo { get; set; }

        public IEnumerable<ImageInfo> ImageInfos { get; set; }
    }

    public class FlipTileDataWrapper : TileDataWrapper
    {
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public string WideBackContent { get; set; }

        public ImageInfo SmallBackgroundImageInfo { get; set; }
        public ImageInfo BackgroundImageInfo { get; set; }
        public ImageInfo BackBackgroundImageInfo { get; set; }
        public ImageInfo GetWideBackgroundImageInfo { get; set; }
        public ImageInfo WideBackBackgroundImageInfo { get; set; }
        public ImageInfo WideBackgroundImageInfo { get; set; }
    }

    public class ImageInfo
    {
        public Uri ImageUri { get; set; }
        public DateTime ExpiresAt { get; set; }
    }
}

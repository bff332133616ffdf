// Stand-in for the phone's start screen tiles: the pinned tiles and the data they last showed.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Phone.Shell
{
    public class ShellTile
    {
        private static readonly List<ShellTile> Tiles = new List<ShellTile> { new ShellTile { NavigationUri = new Uri("/", UriKind.Relative) } };

        /// <summary>The primary tile first, then the secondary tiles in the order they were pinned.</summary>
        public static IEnumerable<ShellTile> ActiveTiles
        {
            get
            {
                lock (Tiles)
                {
                    return Tiles.ToArray();
                }
            }
        }

        public Uri NavigationUri { get; private set; }

        /// <summary>The data of the last Create or Update.</summary>
        public ShellTileData Data { get; private set; }

        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile = false)
        {
            lock (Tiles)
            {
                // supportsWideTile is ignored, and a navigation uri already pinned is added again,
                // where the phone throws InvalidOperationException.
                Tiles.Add(new ShellTile { NavigationUri = navigationUri, Data = initialData });
            }
        }

        /// <summary>When the last Update came.</summary>
        public DateTime Updated { get; private set; }

        public void Update(ShellTileData data)
        {
            // The new data replaces the old whole, whereas the phone keeps every property that the
            // update leaves unset.
            Data = data;
            Updated = DateTime.Now;
        }

        /// <summary>The navigation uri, then each property of the tile's data that is set.</summary>
        public override string ToString()
        {
            var text = NavigationUri + (Data == null ? " (no data)" : " " + Data.GetType().Name + (Updated == default(DateTime) ? string.Empty : ", updated " + Updated.ToString("HH:mm:ss.fff")));
            foreach (var property in Data == null ? new PropertyInfo[0] : Data.GetType().GetProperties())
            {
                var value = property.GetValue(Data);
                var list = value as IEnumerable<Uri>;
                if (value != null)
                {
                    text += "\n    " + property.Name + ": " + (list == null ? value : string.Join(", ", list));
                }
            }

            return text;
        }

        public void Delete()
        {
            lock (Tiles)
            {
                Tiles.Remove(this);
            }
        }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class FlipTileData : ShellTileData
    {
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public string WideBackContent { get; set; }
        public int? Count { get; set; }
        public Uri SmallBackgroundImage { get; set; }
        public Uri BackgroundImage { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public Uri WideBackgroundImage { get; set; }
        public Uri WideBackBackgroundImage { get; set; }
    }

    public class CycleTileData : ShellTileData
    {
        public int? Count { get; set; }
        public Uri SmallBackgroundImage { get; set; }
        public IEnumerable<Uri> CycleImages { get; set; }
    }
}

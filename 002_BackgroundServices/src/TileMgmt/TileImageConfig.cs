/*
 * Sets the storage root for tile images to /Shared/ShellContent/TILES.
 */
using BackgroundServices.UI;

namespace BackgroundServices.TileMgmt
{
    public class TileImageConfig : ImageConfig
    {
        public override string ImageRootDir
        {
            get { return "/Shared/ShellContent/TILES"; }
        }
    }
}

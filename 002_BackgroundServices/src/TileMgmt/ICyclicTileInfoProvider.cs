/*
 * Adds to the title contract an image count, per-index image lookup and a small background image.
 */
using BackgroundServices.UI;

namespace BackgroundServices.TileMgmt
{
    public interface ICyclicTileInfoProvider : ITileInfoProvider
    {
        int GetCount();

        UIElementInfo GetNthImageUIElementInfo(int n);

        UIElementInfo GetSmallBackgroundImageUIElementInfo();
    }
}

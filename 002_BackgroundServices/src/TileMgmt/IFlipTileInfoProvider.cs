/*
 * Adds to the title contract back-side text, wide back content, and front, back, small and wide
 * background images, each returned as UIElementInfo.
 */
using BackgroundServices.UI;

namespace BackgroundServices.TileMgmt
{
    public interface IFlipTileInfoProvider : ITileInfoProvider
    {
        string GetBackTitle();

        string GetBackContent();

        string GetWideBackContent();

        UIElementInfo GetSmallBackgroundImageUIElementInfo();

        UIElementInfo GetBackgroundImageUIElementInfo();

        UIElementInfo GetBackBackgroundImageUIElementInfo();

        UIElementInfo GetWideBackgroundImageUIElementInfo();

        UIElementInfo GetWideBackBackgroundImageUIElementInfo();
    }
}

/*
 * Supplies a tile title; the cyclic and flip provider contracts extend it.
 */
namespace BackgroundServices.TileMgmt
{
    public interface ITileInfoProvider
    {
        string GetTitle();
    }
}

/*
 * Distinguishes whether a UI element targets a tile or the lock screen.
 */
namespace BackgroundServices.UI
{
    public enum UIElementType
    {
        Tile,
        LockScreen
    }
}
